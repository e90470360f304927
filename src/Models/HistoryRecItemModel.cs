using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Models
{
    /// <summary>
    /// Модель элемента истории изменений
    /// </summary>
    public record HistoryRecItemModel : BaseNopEntityModel
    {
        #region Properties

        /// <summary>
        /// Ключ свойства
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.EntityKey")]
        public string EntityKey { get; set; }

        /// <summary>
        /// Язык
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.Language")]
        public string Language { get; set; }

        /// <summary>
        /// Старое значение
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.OldValue")]
        public string OldValueHtml { get; set; }

        /// <summary>
        /// Новое значение
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.NewValue")]
        public string NewValueHtml { get; set; }

        #endregion
    }
}
