/*
 * Wraps the standard entity repository so that every single or batch insert, update and delete can
 * also write an audit trail of changed property values. Each public override pairs the base write
 * with CheckHistoryAsync, which reads the plugin settings, picks an entity group by entity type,
 * and loads the audited property names for that group from AuditProperty rows through the static
 * cache. It then builds HistoryRecItem values (new values on insert, old values on delete,
 * differing pairs on update) and hands them to InsertHistory. InsertHistory stores one HistoryRec
 * header and then its items, linked by the header's Id.
 */
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using MelveVo.Plugin.Misc.HistoryofChanges.Infrastructure.Cache;
using MelveVo.Plugin.Misc.HistoryofChanges.Logger;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Logging;
using System.Linq.Expressions;
using System.Reflection;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Data
{
    public partial class HistoryEfRepository<TEntity> : EntityRepository<TEntity> where TEntity : BaseEntity
    {
        /// <summary>
        /// Takes only the services the base repository needs; the settings, web helper, work
        /// context, logger and other repositories are resolved on demand through EngineContext.
        /// </summary>
        public HistoryEfRepository(IEventPublisher eventPublisher, INopDataProvider dataProvider,
            IShortTermCacheManager shortTermCacheManager, IStaticCacheManager staticCacheManager,
            AppSettings appSettings) : base(eventPublisher, dataProvider, shortTermCacheManager, staticCacheManager, appSettings)
        {
        }

        /// <summary>
        /// History is recorded after the base insert so that the identifier produced by the insert
        /// is available for the history rows.
        /// </summary>
        public override async Task InsertAsync(TEntity entity, bool publishEvent = true)
        {
            await InsertPrAsync(entity, publishEvent);

            await CheckHistoryAsync(entity, HistoryType.Insert);
        }

        /// <summary>
        /// Batch insert writes every entity first and then audits each one in turn through the
        /// enumerable overload of CheckHistoryAsync.
        /// </summary>
        public override async Task InsertAsync(IList<TEntity> entities, bool publishEvent = true)
        {
            await InsertPrAsync(entities, publishEvent);

            await CheckHistoryAsync(entities, HistoryType.Insert);
        }

        /// <summary>
        /// History is checked before the base update, because the update branch reloads the stored
        /// entity by Id to get the old values to compare against.
        /// </summary>
        public override async Task UpdateAsync(TEntity entity, bool publishEvent = true)
        {
            await CheckHistoryAsync(entity, HistoryType.Update);

            await UpdatePrAsync(entity, publishEvent);
        }

        /// <summary>
        /// All entities in the batch are audited before any of them is written, so each comparison
        /// still sees the stored row.
        /// </summary>
        public override async Task UpdateAsync(IList<TEntity> entities, bool publishEvent = true)
        {
            await CheckHistoryAsync(entities, HistoryType.Update);

            await UpdatePrAsync(entities, publishEvent);
        }

        /// <summary>
        /// Auditing runs before the delete so the entity's values are captured as old values while
        /// the row still exists.
        /// </summary>
        public override async Task DeleteAsync(TEntity entity, bool publishEvent = true)
        {
            await CheckHistoryAsync(entity, HistoryType.Deleted);

            await DeletePrAsync(entity, publishEvent);
        }

        public override async Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true)
        {
            await CheckHistoryAsync(entities, HistoryType.Deleted);

            await DeletePrAsync(entities, publishEvent);
        }

        /// <summary>
        /// Reads a public instance property by name through reflection. It returns null when the
        /// source is null or no such property exists, so callers that format the result get an
        /// empty string.
        /// </summary>
        private object? GetPropValue(object src, string propName)
        {
            return src?.GetType()?.GetProperty(propName)?.GetValue(src, null);
        }

        /// <summary>
        /// These helpers call the base implementations directly, so the overrides can order the
        /// base write relative to the history check without recursing into themselves.
        /// </summary>
        private Task InsertPrAsync(TEntity entity, bool publishEvent = true) => base.InsertAsync(entity, publishEvent);
        private Task InsertPrAsync(IList<TEntity> entities, bool publishEvent = true) => base.InsertAsync(entities, publishEvent);
        private Task UpdatePrAsync(TEntity entity, bool publishEvent = true) => base.UpdateAsync(entity, publishEvent);
        private Task UpdatePrAsync(IList<TEntity> entities, bool publishEvent = true) => base.UpdateAsync(entities, publishEvent);
        private Task DeletePrAsync(TEntity entity, bool publishEvent = true) => base.DeleteAsync(entity, publishEvent);
        private Task DeletePrAsync(IList<TEntity> entities, bool publishEvent = true) => base.DeleteAsync(entities, publishEvent);

        /// <summary>
        /// Returns the audited property names for one entity group. Each AuditProperty.Property
        /// holds "Group.Property", and this strips the group prefix case-insensitively; for
        /// example, pattern "Product" turns "product.Name" into "Name".
        /// </summary>
        private async Task<IList<string>> GetAuditPropertiesAsync(string pattern)
        {
            // The cache key is built from the pattern before the dot is appended below, so the key
            // differs per group only by the bare group name.
            var defaultCacheKey = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.AuditProperty_Key_CacheKey, pattern);

            // The factory runs only on a cache miss. The result is cached, so edits to
            // AuditProperty rows take effect only once this key is cleared or expires.
            return await _staticCacheManager.GetAsync(defaultCacheKey, async () =>
            {
                var repository = EngineContext.Current.Resolve<IRepository<AuditProperty>>();

                var list = new List<string>();

                // Appending the dot keeps one group from matching another whose name merely starts
                // the same. With pattern "Product." a row "ProductCategory.X" is excluded, while
                // "Product.Name" matches.
                pattern += ".";

                // Loads the whole AuditProperty table and filters it in memory.
                foreach (var item in await repository.Table.ToListAsync())
                {
                    if (string.IsNullOrWhiteSpace(item.Property))
                        continue;

                    if (!item.Property.StartsWith(pattern, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    // A row equal to just the prefix, such as "Product.", yields an empty name,
                    // which the next check drops.
                    var propertyName = item.Property.Substring(pattern.Length);

                    if (!string.IsNullOrWhiteSpace(propertyName))
                        list.Add(propertyName);
                }

                return list;
            });
        }

        /// <summary>
        /// Audits each entity one after another, awaiting each check before starting the next.
        /// </summary>
        private async Task CheckHistoryAsync(IEnumerable<TEntity> entities, HistoryType historyType)
        {
            foreach (var entity in entities)
                await CheckHistoryAsync(entity, historyType);
        }

        /// <summary>
        /// Builds and stores history for one entity, or returns without writing anything when the
        /// entity, settings or audited property list rule it out. Errors inside the main block are
        /// logged rather than rethrown, so a failure in auditing never fails the data operation
        /// that called it.
        /// </summary>
        private async Task CheckHistoryAsync(TEntity? entity, HistoryType historyType)
        {
            // The type list below skips auditing for these entity types when the current page URL
            // starts with the store location followed by "admin/". Customers are included in that
            // skip only when the operation is not an insert and the customer is active.
            if (entity is null) return;

            //blacklist 
            if ((entity is Product || entity is Category || entity is Manufacturer || entity is ProductCategory
                || entity is ProductManufacturer || entity is ProductPicture || entity is ProductAttributeCombination
                || entity is Address || entity is LocalizedProperty || (entity is Customer
                            && historyType != HistoryType.Insert && (entity as Customer)?.Active == true))
                && EngineContext.Current.Resolve<IWebHelper>()
                .GetThisPageUrl(false)
                .StartsWith(EngineContext.Current.Resolve<IWebHelper>().GetStoreLocation()
                            + "admin/", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            try
            {
                // Settings are resolved on every call, so changes to the switches apply to the
                // next repository write.
                var settings = EngineContext.Current.Resolve<HistoryofChangesSettings>();

                if (settings == null || !settings.Enabled)
                    return;

                // The type checks below are independent ifs, each setting the group pattern and
                // returning early when its logging switch is off. Product mappings, pictures and
                // attribute combinations use the product switch, and addresses use the customer
                // switch.
                var pattern = "";
                if (entity is Product)
                {
                    if (!settings.LoggingProduct)
                        return;

                    pattern = SPHISTORYPRODUCTPROPERTY_AUDIT;
                }

                if (entity is Category)
                {
                    if (!settings.LoggingCategory)
                        return;

                    pattern = SPHISTORYCATEGORYPROPERTY_AUDIT;
                }

                if (entity is Manufacturer)
                {
                    if (!settings.LoggingManufacturer)
                        return;

                    pattern = SPHISTORYMANUFACTURERPROPERTY_AUDIT;
                }

                if (entity is Customer)
                {
                    if (!settings.LoggingCustomer)
                        return;

                    pattern = SPHISTORYCUSTOMERPROPERTY_AUDIT;
                }

                if (entity is ProductCategory)
                {
                    if (!settings.LoggingProduct)
                        return;

                    pattern = SPHISTORYPRODUCTPROPERTY_CATEGORYPRODUCT_AUDIT;
                }

                if (entity is ProductManufacturer)
                {
                    if (!settings.LoggingProduct)
                        return;

                    pattern = SPHISTORYPRODUCTPROPERTY_MANUFACTURERPRODUCT_AUDIT;
                }

                if (entity is ProductPicture)
                {
                    if (!settings.LoggingProduct)
                        return;

                    pattern = SPHISTORYPRODUCTPROPERTY_PICTURE_AUDIT;
                }

                if (entity is ProductAttributeCombination)
                {
                    if (!settings.LoggingProduct)
                        return;

                    pattern = SPHISTORYPRODUCTPROPERTY_AUDIT_PRODUCTATTRIBUTECOMBINATION;
                }

                if (entity is Address)
                {
                    if (!settings.LoggingCustomer)
                        return;

                    pattern = SPHISTORYCUSTOMERPROPERTY_ADDRESS_AUDIT;
                }

                // Collects the per-property changes that InsertHistory will attach to one header
                // record.
                var historyRecItems = new List<HistoryRecItem>();

                var entityId = 0;

                // Localized values are audited under the group of the entity they translate,
                // matched by LocaleKeyGroup, and only for the product, category and manufacturer
                // groups with their switches on.
                if (entity is LocalizedProperty)
                {
                    // Clears any pattern chosen above so that only a LocaleKeyGroup match below
                    // can set one.
                    pattern = "";
                    var lp = entity as LocalizedProperty;
                    if (lp == null)
                        return;

                    if (string.IsNullOrWhiteSpace(lp.LocaleKeyGroup))
                        return;

                    if (lp.LocaleKeyGroup == SPHISTORYPRODUCTPROPERTY_AUDIT && settings.LoggingProduct)
                        pattern = SPHISTORYPRODUCTPROPERTY_AUDIT;

                    if (lp.LocaleKeyGroup == SPHISTORYCATEGORYPROPERTY_AUDIT && settings.LoggingCategory)
                        pattern = SPHISTORYCATEGORYPROPERTY_AUDIT;

                    if (lp.LocaleKeyGroup == SPHISTORYMANUFACTURERPROPERTY_AUDIT && settings.LoggingManufacturer)
                        pattern = SPHISTORYMANUFACTURERPROPERTY_AUDIT;

                    if (string.IsNullOrWhiteSpace(pattern))
                        return;

                    var localizedProps = await GetAuditPropertiesAsync(pattern);

                    if (!localizedProps.Any())
                        return;

                    //check property
                    if (!localizedProps.Contains(lp.LocaleKey))
                        return;

                    switch (historyType)
                    {
                        case HistoryType.Insert:
                            historyRecItems.Add(new HistoryRecItem()
                            {
                                EntityId = entity.Id,
                                EntityKey = lp.LocaleKey,
                                LanguageId = lp.LanguageId,
                                NewValue = lp.LocaleValue,
                            });
                            break;
                        case HistoryType.Deleted:
                            historyRecItems.Add(new HistoryRecItem()
                            {
                                EntityId = entity.Id,
                                EntityKey = lp.LocaleKey,
                                LanguageId = lp.LanguageId,
                                OldValue = lp.LocaleValue,
                            });
                            break;
                        case HistoryType.Update:
                            {
                                // The stored copy is fetched by the localized property's own Id,
                                // and nothing is recorded when the stored and new values are
                                // equal.
                                var storedLp = await GetByIdAsync(entity.Id) as LocalizedProperty;
                                if (storedLp == null)
                                    return;

                                if (lp.LocaleValue.Equals(storedLp.LocaleValue))
                                    return;

                                historyRecItems.Add(new HistoryRecItem()
                                {
                                    EntityId = entity.Id,
                                    EntityKey = lp.LocaleKey,
                                    LanguageId = lp.LanguageId,
                                    NewValue = lp.LocaleValue,
                                    OldValue = storedLp.LocaleValue,
                                });
                            }
                            break;
                    }

                    if (!historyRecItems.Any())
                        return;

                    // The header uses lp.EntityId, the translated entity's Id, while each item
                    // keeps the localized property's own Id in its EntityId field.
                    await InsertHistory(historyType, pattern, lp.EntityId, historyRecItems);
                    return;
                }

                if (string.IsNullOrWhiteSpace(pattern))
                    return;

                // The debug logger is created only when debug info is enabled, which is why the
                // later calls can use the null-forgiving operator under the same condition.
                ZENDATRALogger? zendatraLogger = null;
                if (settings.showDebugInfo)
                    zendatraLogger = new ZENDATRALogger(settings.showDebugInfo);

                // An empty list means no properties are configured for this group, so no history
                // is written.
                var props = await GetAuditPropertiesAsync(pattern);

                if (!props.Any())
                    return;

                switch (historyType)
                {
                    case HistoryType.Insert:
                        foreach (var prop in props)
                        {
                            // Values are stored as strings formatted by interpolation, so a null
                            // property becomes an empty string.
                            var val = $"{GetPropValue(entity, prop)}";

                            // Logs each captured value only when debug info is enabled.
                            if (settings.showDebugInfo)
                                await zendatraLogger!.LogMessageAsync($"{historyType} {prop} = {val}");

                            historyRecItems.Add(new HistoryRecItem()
                            {
                                EntityId = entity.Id,
                                EntityKey = prop,
                                LanguageId = 0,
                                NewValue = val
                            });
                        }
                        break;
                    // Deletes record every audited property as an old value with no new value.
                    case HistoryType.Deleted:
                        if (entity == null)
                            return;

                        foreach (var prop in props)
                        {
                            var val = $"{GetPropValue(entity, prop)}";

                            if (settings.showDebugInfo)
                                await zendatraLogger!.LogMessageAsync($"{historyType} {prop} = {val}");

                            historyRecItems.Add(new HistoryRecItem()
                            {
                                EntityId = entity.Id,
                                EntityKey = prop,
                                LanguageId = 0,
                                OldValue = val
                            });
                        }
                        break;
                    case HistoryType.Update:
                        // The stored entity is loaded by Id to serve as the old state. If no
                        // stored row is found, nothing is recorded.
                        var storedEntity = await GetByIdAsync(entity.Id);

                        if (storedEntity == null)
                            return;

                        foreach (var prop in props)
                        {
                            var val = $"{GetPropValue(entity, prop)}";
                            var storedVal = $"{GetPropValue(storedEntity, prop)}";
                            // Identical formatted strings mean the property is unchanged and is
                            // skipped.
                            if (val == storedVal)
                                continue;

                            // Decimal properties can format differently while holding the same
                            // value. For example, 10.50 and 10.5 give different strings, but both
                            // parse to an equal decimal, so the change is skipped.
                            if (storedEntity?.GetType()?.GetProperty(prop)?.PropertyType == typeof(decimal))
                            {
                                decimal decimal1, decimal2;
                                if (decimal.TryParse(val, out decimal1)
                                    && decimal.TryParse(storedVal, out decimal2) && decimal1 == decimal2)
                                    continue;
                            }

                            if (settings.showDebugInfo)
                                await zendatraLogger!.LogMessageAsync($"{historyType} {prop} {val} != {storedVal}");

                            historyRecItems.Add(new HistoryRecItem()
                            {
                                EntityId = entity.Id,
                                EntityKey = prop,
                                LanguageId = 0,
                                NewValue = val,
                                OldValue = storedVal
                            });
                        }
                        break;
                }

                // An update in which no audited property changed produces no history at all.
                if (!historyRecItems.Any())
                    return;

                // The header normally points at the entity itself. The remapping below attaches
                // mappings, pictures and combinations to their product and addresses to their
                // customer.
                entityId = entity.Id;

                //get Product ID if the entity is a product mapping, a ProductPicture or a ProductAttributeCombination
                if (pattern == SPHISTORYPRODUCTPROPERTY_CATEGORYPRODUCT_AUDIT ||
                    pattern == SPHISTORYPRODUCTPROPERTY_MANUFACTURERPRODUCT_AUDIT ||
                    pattern == SPHISTORYPRODUCTPROPERTY_PICTURE_AUDIT ||
                    pattern == SPHISTORYPRODUCTPROPERTY_AUDIT_PRODUCTATTRIBUTECOMBINATION)
                {
                    try
                    {
                        // The cast throws when the entity has no ProductId value, and the catch
                        // below then logs the error and writes no history.
                        entityId = (int)GetPropValue(entity, "ProductId");
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            await EngineContext.Current.Resolve<ILogger>().ErrorAsync(ex.Message, ex);
                        }
                        catch
                        {
                            // ignored
                        }
                        return;
                    }
                }

                //get Customer ID if the entity is an Address
                if (pattern == SPHISTORYCUSTOMERPROPERTY_ADDRESS_AUDIT)
                {
                    try
                    {
                        var repository = EngineContext.Current.Resolve<IRepository<CustomerAddressMapping>>();
                        // Finds the customer linked to this address through the mapping table,
                        // taking the first match. If no mapping is found, the Id becomes 0 and
                        // auditing stops.
                        entityId = repository.Table.FirstOrDefault(cam => cam.AddressId == entityId)
                            ?.CustomerId ?? 0;
                        if (entityId == 0)
                            return;
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            await EngineContext.Current.Resolve<ILogger>().ErrorAsync(ex.Message, ex);
                        }
                        catch
                        {
                            // ignored
                        }
                        return;
                    }
                }

                // Reached only when at least one item exists and the owning entity Id has been
                // resolved.
                await InsertHistory(historyType, pattern, entityId, historyRecItems);
            }
            catch (Exception ex)
            {
                // Logging failures are swallowed as well, so the caller's write never fails
                // because of auditing.
                try
                {
                    await EngineContext.Current.Resolve<ILogger>().ErrorAsync(ex.Message, ex);
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Writes one HistoryRec header for the operation and then each item linked to it. The
        /// items passed in already carry their keys and values, and only HistoryRecId is set here.
        /// </summary>
        private async Task InsertHistory(HistoryType historyType, string pattern,
            int id, IList<HistoryRecItem> historyRecItems)
        {
            var recHistory = new HistoryRec();
            recHistory.EntityGroup = pattern;
            recHistory.EntityId = id;

            try
            {
                // If the IP address cannot be read, the record gets an empty string instead of an
                // exception.
                recHistory.IpAddress = EngineContext.Current.Resolve<IWebHelper>().GetCurrentIpAddress();
            }
            catch
            {
                recHistory.IpAddress = "";
            }

            recHistory.CreatedOnUtc = DateTime.UtcNow;
            // The acting customer is taken from the current work context, or 0 when there is none.
            recHistory.CustomerId = (await EngineContext.Current.Resolve<IWorkContext>().GetCurrentCustomerAsync())?.Id ?? 0;

            recHistory.HistoryType = historyType;

            var historyRecRepository = EngineContext.Current.Resolve<IRepository<HistoryRec>>();
            var historyRecItemRepository = EngineContext.Current.Resolve<IRepository<HistoryRecItem>>();

            // Nothing is written unless both repositories resolve.
            if (historyRecRepository != null && historyRecItemRepository != null)
            {
                // The header is inserted first so that its Id is available before the items
                // referencing it are inserted.
                await historyRecRepository.InsertAsync(recHistory);

                foreach (var item in historyRecItems)
                {
                    item.HistoryRecId = recHistory.Id;
                    await historyRecItemRepository.InsertAsync(item);
                }
            }
        }
    }
}
