/*
 * Carries the filters for a change-history search: an optional creation date range, an entity
 * group, an entity id and an IP address. It also holds the entity group choices for a select list
 * and a nested search model for the items of one history record. The constructor creates both of
 * these empty, so neither starts out null. Paging fields come from BaseSearchModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Models
{
    /// <summary>
    /// Модель поиска истории изменений
    /// </summary>
    public record HistoryRecSearchModel : BaseSearchModel
    {
        #region Ctor

        public HistoryRecSearchModel()
        {
            // Starts with no options; an empty list rather than null can be enumerated without a
            // null check.
            this.EntityGroupList = new List<SelectListItem>();
            // The nested model starts with HistoryRecId 0 until a record id is assigned.
            this.HistoryRecItemSearchModel = new();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Дата создания "От"
        /// </summary>
        [NopResourceDisplayName("Admin.Customers.ActivityLog.Fields.CreatedOnFrom")]
        [UIHint("DateNullable")]
        public DateTime? CreatedOnFrom { get; set; }

        /// <summary>
        /// Дата создания "До"
        /// </summary>
        [NopResourceDisplayName("Admin.Customers.ActivityLog.Fields.CreatedOnTo")]
        [UIHint("DateNullable")]
        public DateTime? CreatedOnTo { get; set; }

        /// <summary>
        /// Группа сущности
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.EntityGroup")]
        public string EntityGroup { get; set; }

        /// <summary>
        /// Идентификатор сущности
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.EntityId")]
        public int EntityId { get; set; }

        /// <summary>
        /// Список групп сущностей
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.EntityGroup")]
        public IList<SelectListItem> EntityGroupList { get; set; }

        /// <summary>
        /// IP Адрес
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HistoryofChanges.Fields.IpAddress")]
        public string IpAddress { get; set; }

        /// <summary>
        /// Holds the id of the history record whose items are searched.
        /// </summary>
        public HistoryRecItemSearchModel HistoryRecItemSearchModel { get; set; }

        #endregion
    }
}
