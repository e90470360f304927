using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using Nop.Core;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Services
{
    /// <summary>
    /// Represents a service for managing HistoryofChanges
    /// </summary>
    public partial interface IHistoryofChangesService
    {
        /// <summary>
        /// Gets all HistoryRecs
        /// </summary>
        /// <param name="createdOnFrom">Log item creation from; null to load all records</param>
        /// <param name="createdOnTo">Log item creation to; null to load all records</param>
        /// <param name="entityGroup">Entity Group[table]; null to load all entries</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>HistoryRecs</returns>
        Task<IPagedList<HistoryRec>> GetAllHistoryRecsAsync(DateTime? createdOnFrom = null, DateTime? createdOnTo = null,
            string entityGroup = "", int? entityId = null,
            int pageIndex = 0, int pageSize = int.MaxValue, string ipAddress = null);

        /// <summary>
        /// Inserts a HistoryRec
        /// </summary>
        /// <param name="historyRec">HistoryRec item</param>
        Task InsertHistoryRecAsync(HistoryRec historyRec);

        /// <summary>
        /// Gets a HistoryRec
        /// </summary>
        /// <param name="historyRecId">HistoryRec identifier</param>
        /// <returns>HistoryRec</returns>
        Task<HistoryRec> GetHistoryRecByIdAsync(int historyRecId);


        /// <summary>
        /// Updates the HistoryRec
        /// </summary>
        /// <param name="historyRec">HistoryRec item</param>
        Task UpdateHistoryRecAsync(HistoryRec historyRec);

        /// <summary>
        /// Deletes a HistoryRec
        /// </summary>
        /// <param name="historyRec">HistoryRec item</param>
        Task DeleteHistoryRecAsync(HistoryRec historyRec);
        
        /// <summary>
        /// Clears all log
        /// </summary>
        Task ClearAllLogAsync(bool clearalldata);


        /// <summary>
        /// Gets all HistoryRecItems
        /// </summary>
        /// <returns>HistoryRecItems</returns>
        Task<IList<HistoryRecItem>> GetAllHistoryRecItemsAsync(int historyRecId);

        /// <summary>
        /// Inserts a HistoryRecItem
        /// </summary>
        /// <param name="historyRecItem">HistoryRecItem item</param>
        Task InsertHistoryRecItemAsync(HistoryRecItem historyRecItem);

        /// <summary>
        /// Gets a HistoryRecItem
        /// </summary>
        /// <param name="historyRecItemId">HistoryRecItem identifier</param>
        /// <returns>HistoryRecItem</returns>
        Task<HistoryRecItem> GetHistoryRecItemByIdAsync(int historyRecItemId);


        /// <summary>
        /// Updates the HistoryRecItem
        /// </summary>
        /// <param name="historyRecItem">HistoryRecItem item</param>
        Task UpdateHistoryRecItemAsync(HistoryRecItem historyRecItem);

        /// <summary>
        /// Deletes a HistoryRecItem
        /// </summary>
        /// <param name="historyRecItem">HistoryRecItem item</param>
        Task DeleteHistoryRecItemAsync(HistoryRecItem historyRecItem);
        

        /// <summary>
        /// Inserts a AuditProperty
        /// </summary>
        /// <param name="auditProperty">AuditProperty item</param>
        Task InsertAuditPropertyAsync(AuditProperty auditProperty);

        /// <summary>
        /// Deletes a AuditProperty
        /// </summary>
        /// <param name="auditProperty">AuditProperty item</param>
        Task DeleteAuditPropertyAsync(AuditProperty auditProperty);


        /// <summary>
        /// Gets all filteres audit properties
        /// </summary>
        Task<IList<AuditProperty>> GetAllAuditPropertiesAsync(string pattern = "");

    }
}
