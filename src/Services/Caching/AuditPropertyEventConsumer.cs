using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Services.Caching;

/// <summary>
/// Represents event consumer for clear cache
/// </summary>
public class AuditPropertyEventConsumer :
    CacheEventConsumer<AuditProperty>
{
    /// <summary>
    /// Clear cache
    /// </summary>
    /// <param name="entity">Entity</param>
    protected override async Task ClearCacheAsync(AuditProperty entity)
    {
        await RemoveByPrefixAsync(HistoryofChangesDefaults.PropertyPrefixCacheKey);
    }
}
