using Nop.Core.Caching;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Infrastructure.Cache;

/// <summary>
/// Represents the cache keys of the plugin's models
/// </summary>
public partial class ModelCacheEventConsumer
{
    /// <summary>
    /// Key for the audited properties of an entity group
    /// </summary>
    /// <remarks>{0} : entity group</remarks>
    public static CacheKey AuditProperty_Key_CacheKey => new(HistoryofChangesDefaults.PropertyPrefixCacheKey + "{0}", HistoryofChangesDefaults.PropertyPrefixCacheKey);
}
