using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using Nop.Core;
using Nop.Data;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Services;

public class HistoryofChangesService : IHistoryofChangesService
{
    #region Fields

    private readonly IRepository<HistoryRec> _historyRecRepository;
    private readonly IRepository<HistoryRecItem> _historyRecItemRepository;
    private readonly IRepository<AuditProperty> _auditPropertyRepository;

    private readonly HistoryofChangesSettings _historyofChangesSettings;

    #endregion

    #region Ctor

    public HistoryofChangesService(IRepository<HistoryRec> historyRecRepository,
        IRepository<HistoryRecItem> historyRecItemRepository,
        IRepository<AuditProperty> auditPropertyRepository,
        HistoryofChangesSettings historyofChangesSettings)
    {
        _historyRecRepository = historyRecRepository;
        _historyRecItemRepository = historyRecItemRepository;
        _auditPropertyRepository = auditPropertyRepository;

        _historyofChangesSettings = historyofChangesSettings;
    }

    #endregion

    #region Methods HistoryRec

    /// <summary>
    /// Gets all log items
    /// </summary>
    /// <param name="createdOnFrom">Log item creation from; null to load all records</param>
    /// <param name="createdOnTo">Log item creation to; null to load all records</param>
    /// <param name="entityGroup">Entity group; empty to load all records</param>
    /// <param name="entityId">Entity identifier; nullable</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <param name="ipAddress">Ip address; null or empty to load all records</param>
    /// <returns>Log item items</returns>
    public virtual async Task<IPagedList<HistoryRec>> GetAllHistoryRecsAsync(DateTime? createdOnFrom = null,
        DateTime? createdOnTo = null, string entityGroup = "",
        int? entityId = null, int pageIndex = 0, int pageSize = int.MaxValue, string? ipAddress = null)
    {
        var historyRecs = _historyRecRepository.Table;

        if (!string.IsNullOrEmpty(ipAddress))
            historyRecs = historyRecs.Where(ar => ar.IpAddress.Contains(ipAddress));

        if (createdOnFrom.HasValue)
            historyRecs = historyRecs.Where(ar => createdOnFrom.Value <= ar.CreatedOnUtc);

        if (createdOnTo.HasValue)
            historyRecs = historyRecs.Where(ar => createdOnTo.Value >= ar.CreatedOnUtc);

        if (!string.IsNullOrEmpty(entityGroup) && entityGroup != "All")
        {
            switch (entityGroup)
            {
                case "HomePage":
                    historyRecs = historyRecs.Where(ar => ar.EntityGroup == "HomePage" || ar.EntityGroup == "HomePageTopics" || ar.EntityGroup == "HomePageCategories" || ar.EntityGroup == "HomePageBestsellers" || ar.EntityGroup == "HomePageProducts");
                    break;

                case "SimpleProduct":
                    historyRecs = historyRecs.Where(ar => ar.EntityGroup == "SimpleProduct" || ar.EntityGroup == "DownloadableProduct");
                    break;

                default:
                    historyRecs = historyRecs.Where(ar => ar.EntityGroup == entityGroup);
                    break;
            }
            if (entityId.HasValue && entityId.Value > 0)
                historyRecs = historyRecs.Where(ar => ar.EntityId == entityId.Value);
        }

        //ar => ar.CreatedOnUtc descending
        historyRecs = historyRecs.OrderByDescending(ar => ar.CreatedOnUtc);

        return await historyRecs.ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Inserts an log item item
    /// </summary>
    /// <param name="historyRec">Log item item</param>
    public virtual async Task InsertHistoryRecAsync(HistoryRec historyRec)
    {
        if (historyRec == null)
            throw new ArgumentNullException(nameof(historyRec));

        await _historyRecRepository.InsertAsync(historyRec, false);
    }

    /// <summary>
    /// Gets a log items
    /// </summary>
    /// <param name="historyRecId">Log item item identifier</param>
    /// <returns>Information about item</returns>
    public virtual async Task<HistoryRec> GetHistoryRecByIdAsync(int historyRecId)
    {
        if (historyRecId == 0)
            return null;

        return await _historyRecRepository.GetByIdAsync(historyRecId);
    }

    /// <summary>
    /// Updates the log item item
    /// </summary>
    /// <param name="historyRec">Log item item</param>
    public virtual async Task UpdateHistoryRecAsync(HistoryRec historyRec)
    {
        if (historyRec == null)
            throw new ArgumentNullException(nameof(historyRec));

        await _historyRecRepository.UpdateAsync(historyRec, false);
    }

    /// <summary>
    /// Delete the item
    /// </summary>
    /// <param name="historyRec">Log item</param>
    public virtual async Task DeleteHistoryRecAsync(HistoryRec historyRec)
    {
        if (historyRec == null)
            throw new ArgumentNullException(nameof(historyRec));

        await _historyRecRepository.DeleteAsync(historyRec, false);
    }

    /// <summary>
    /// Clear Log
    /// </summary>
    public virtual async Task ClearAllLogAsync(bool clearalldata = true)
    {
        if (clearalldata)
        {
            //we use the "Truncate" method because it'll be faster.
            await _historyRecItemRepository.TruncateAsync(true);

            var query = from hs in _historyRecRepository.Table
                        select hs;
            var historyRecs = await query.ToListAsync();
            await _historyRecRepository.DeleteAsync(historyRecs, false);
        }
        else
        {
            //clear old Log
            var oldRecords = await _historyRecRepository.Table
                 .Where(hs => hs.CreatedOnUtc < DateTime.UtcNow.AddDays(-_historyofChangesSettings.SaveLogDays))
                 .ToListAsync();
            foreach (var oldRecord in oldRecords)
            {
                await _historyRecRepository.DeleteAsync(oldRecord, true);
            }
            //clear count is more than Boundary
            var count = await _historyRecRepository.Table.CountAsync();
            if (count > _historyofChangesSettings.MaximumRecords)
            {
                var oldestRecords = await _historyRecRepository.Table
                    .OrderBy(hs => hs.CreatedOnUtc)
                    .Take(count - _historyofChangesSettings.MaximumRecords)
                    .ToListAsync();
                foreach (var record in oldestRecords)
                {
                    await _historyRecRepository.DeleteAsync(record, true);
                }
            }
        }
    }
    #endregion

    #region Methods  HistoryRecItem

    /// <summary>
    /// Gets all log item item
    /// </summary>
    /// <param name="historyRecId">Log itemid</param>
    /// <returns>Information about item item</returns>
    public virtual async Task<IList<HistoryRecItem>> GetAllHistoryRecItemsAsync(int historyRecId)
    {
        return await _historyRecItemRepository.Table
            .Where(lis => lis.HistoryRecId == historyRecId).ToListAsync();
    }

    /// <summary>
    /// Inserts an log item item
    /// </summary>
    /// <param name="historyRecItem">Log item item</param>
    public virtual async Task InsertHistoryRecItemAsync(HistoryRecItem historyRecItem)
    {
        if (historyRecItem == null)
            throw new ArgumentNullException(nameof(historyRecItem));

        await _historyRecItemRepository.InsertAsync(historyRecItem, false);
    }

    /// <summary>
    /// Gets a log item item
    /// </summary>
    /// <param name="historyRecItemId">Log itemid</param>
    /// <returns>Information about item</returns>
    public virtual async Task<HistoryRecItem> GetHistoryRecItemByIdAsync(int historyRecItemId)
    {
        if (historyRecItemId == 0)
            return null;

        return await _historyRecItemRepository.GetByIdAsync(historyRecItemId);
    }

    /// <summary>
    /// Updates the log item item
    /// </summary>
    /// <param name="historyRecItem">Log item item</param>
    public virtual async Task UpdateHistoryRecItemAsync(HistoryRecItem historyRecItem)
    {
        if (historyRecItem == null)
            throw new ArgumentNullException(nameof(historyRecItem));

        await _historyRecItemRepository.UpdateAsync(historyRecItem, false);
    }

    /// <summary>
    /// Delete the item item
    /// </summary>
    /// <param name="historyRecItem">Log item item</param>
    public virtual async Task DeleteHistoryRecItemAsync(HistoryRecItem historyRecItem)
    {
        if (historyRecItem == null)
            throw new ArgumentNullException(nameof(historyRecItem));

        await _historyRecItemRepository.DeleteAsync(historyRecItem, false);
    }

    #endregion

    #region Methods AuditProperty
    /// <summary>
    /// Inserts an Audit Property item
    /// </summary>
    /// <param name="auditProperty">Audit Property item</param>
    public virtual async Task InsertAuditPropertyAsync(AuditProperty auditProperty)
    {
        if (auditProperty == null)
            throw new ArgumentNullException(nameof(auditProperty));

        await _auditPropertyRepository.InsertAsync(auditProperty);
    }

    /// <summary>
    /// Delete the Audit Property item
    /// </summary>
    /// <param name="auditProperty">Audit Property item</param>
    public virtual async Task DeleteAuditPropertyAsync(AuditProperty auditProperty)
    {
        if (auditProperty == null)
            throw new ArgumentNullException(nameof(auditProperty));

        await _auditPropertyRepository.DeleteAsync(auditProperty);
    }

    /// <summary>
    /// Gets all Audit Properties item
    ///</summary>
    /// <param name="pattern">Audit Properties item</param>
    /// <returns>Audit Properties lists</returns>
    public virtual async Task<IList<AuditProperty>> GetAllAuditPropertiesAsync(string pattern = "")
    {
        var auditProperties = _auditPropertyRepository.Table;

        // Filter search
        if (!string.IsNullOrEmpty(pattern) && pattern != "--SEARCH--")
            auditProperties = auditProperties.Where(ap => (ap.Property ?? "").StartsWith(pattern, StringComparison.InvariantCultureIgnoreCase));

        auditProperties = auditProperties.OrderBy(ap => ap.Property);

        return await auditProperties.ToListAsync();
    }
    #endregion

}
