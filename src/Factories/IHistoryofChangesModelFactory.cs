using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HistoryofChanges.Models;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Factories
{
    /// <summary>
    /// Represents HistoryofChanges models factory
    /// </summary>
    public partial interface IHistoryofChangesModelFactory
    {
        /// <summary>
        /// Prepare search model for HistoryRec activity log
        /// </summary>
        /// <param name="searchModel">Search model</param>
        /// <returns>Search model for HistoryRec activity log</returns>
        Task<HistoryRecSearchModel> PrepareHistoryRecSearchModelAsync(HistoryRecSearchModel searchModel);
        
        /// <summary>
        /// Prepare paged HistoryRec list model
        /// </summary>
        /// <param name="searchModel">Search model</param>
        /// <returns>HistoryRec list model</returns>
        Task<HistoryRecListModel> PrepareHistoryRecListModelAsync(HistoryRecSearchModel searchModel);

        /// <summary>
        /// Prepare paged HistoryRec item list model
        /// </summary>
        /// <param name="searchModel">Search model</param>
        /// <returns>HistoryRec list model</returns>
        Task<HistoryRecItemListModel> PrepareHistoryRecItemListModelAsync(HistoryRecItemSearchModel searchModel);

        /// <summary>
        /// Prepare tab content search model for given entity group and id.
        /// </summary>
        /// <param name="searchModel">Tab content search model.</param>
        /// <returns>Tab content search model with prepared values.</returns>
        Task<TabContentSearchModel> PrepareTabContentSearchModelAsync(TabContentSearchModel searchModel);

        /// <summary>
        /// Prepare HistoryRec list model for Tab content
        /// </summary>
        /// <param name="searchModel">Tab content search model</param>
        /// <returns>HistoryRec list model</returns>
        Task<HistoryRecListModel> PrepareHistoryRecListModelAsync(TabContentSearchModel searchModel);

    }
}
