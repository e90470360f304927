using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Models
{
    /// <summary>
    /// Модель поиска элемента истории изменений по идентификатору истории изменений
    /// </summary>
    public record HistoryRecItemSearchModel : BaseSearchModel
    {
        #region Properties

        /// <summary>
        /// Идентификатор истории изменений
        /// </summary>
        public int HistoryRecId { get; set; }

        #endregion
    }
}
