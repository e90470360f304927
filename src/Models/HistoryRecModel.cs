using System;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Models
{
    /// <summary>
    /// Модель истории изменений.
    /// </summary>
    public record HistoryRecModel : BaseNopEntityModel
    {
        #region Properties

        /// <summary>
        /// Группа сущности
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.EntityGroup")]
        public string EntityGroup { get; set; }

        /// <summary>
        /// Идентификатор сущности
        /// </summary>
        public int EntityId { get; set; }

        /// <summary>
        /// Название сущности
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.EntityName")]
        public string EntityName { get; set; }

        /// <summary>
        /// URL сущности
        /// </summary>
        public string EntityUrl { get; set; }

        /// <summary>
        /// Тип события
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.HistoryType")]
        public string HistoryType { get; set; }

        /// <summary>
        /// Флаг отправлено
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.OldValue")]
        public bool IsSend { get; set; }

        /// <summary>
        /// Дата-время создания
        /// </summary>
        [NopResourceDisplayName("Admin.Customers.ActivityLog.Fields.CreatedOn")]
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Идентификатор клиента
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.Customer")]
        public int CustomerId { get; set; }

        /// <summary>
        /// Email клиента
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.Customer")]
        public string CustomerEmail { get; set; }

        /// <summary>
        /// IP Адрес
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.IpAddress")]
        public string IpAddress { get; set; }

        #endregion
    }
}
