// Stand-in for the host platform's services (Nop.Services): only the members that the plugin calls,
// over the repositories or the host's settings.
using System.ComponentModel;
using System.Globalization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Events;
using Nop.Services.Plugins;

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    /// <summary>Hands an event to every consumer registered for it.</summary>
    public class EventPublisher(IServiceProvider serviceProvider) : IEventPublisher
    {
        /// <summary>
        /// An exception from a consumer reaches the caller, and the consumers after it are skipped;
        /// the platform's publisher catches and logs each consumer's exception and goes on to the
        /// next.
        /// </summary>
        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            foreach (var consumer in serviceProvider.GetServices<IConsumer<TEvent>>())
                await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Services.Caching
{
    public abstract class CacheEventConsumer<TEntity> : IConsumer<EntityInsertedEvent<TEntity>>,
        IConsumer<EntityUpdatedEvent<TEntity>>, IConsumer<EntityDeletedEvent<TEntity>> where TEntity : BaseEntity
    {
        protected readonly IStaticCacheManager _staticCacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();

        protected virtual Task ClearCacheAsync(TEntity entity) => Task.CompletedTask;

        protected Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters) =>
            _staticCacheManager.RemoveByPrefixAsync(prefix, prefixParameters);

        /// <summary>
        /// These handlers only call ClearCacheAsync; the platform's consumer first removes the
        /// repository's cached entries for the entity type itself.
        /// </summary>
        public virtual Task HandleEventAsync(EntityInsertedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
        public virtual Task HandleEventAsync(EntityUpdatedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
        public virtual Task HandleEventAsync(EntityDeletedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
    }
}

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>() where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default);
        Task<Setting> GetSettingAsync(string key);
        Task InsertSettingAsync(Setting setting);
        Task UpdateSettingAsync(Setting setting);
    }

    /// <summary>Keeps each property of a settings class as the key "{TypeName}.{Property}"; keys are case-insensitive.</summary>
    public class SettingService(IRepository<Setting> settingRepository) : ISettingService
    {
        private static string Key<T>(string property) => $"{typeof(T).Name}.{property}";

        private static object FromString(string value, Type type) => type == typeof(List<string>)
            ? (value ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList()
            : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);

        private static string ToString(object value) =>
            value is IEnumerable<string> list && value is not string ? string.Join(",", list) : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// StoreId is ignored: the first row with the name from any store is read, and
        /// SaveSettingAsync inserts rows with StoreId 0; the platform's service reads and saves
        /// values per store.
        /// </summary>
        public async Task<Setting> GetSettingAsync(string key)
        {
            key = key.Trim().ToLowerInvariant();
            return await settingRepository.Table.Where(s => s.Name.ToLower() == key).FirstOrDefaultAsync();
        }

        public async Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default)
        {
            var setting = await GetSettingAsync(key);
            return setting == null ? defaultValue : (T)FromString(setting.Value, typeof(T));
        }

        public async Task<T> LoadSettingAsync<T>() where T : ISettings, new()
        {
            var settings = new T();
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                var setting = await GetSettingAsync(Key<T>(property.Name));
                if (setting != null)
                    property.SetValue(settings, FromString(setting.Value, property.PropertyType));
            }

            return settings;
        }

        public async Task SaveSettingAsync<T>(T settings) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                var value = ToString(property.GetValue(settings)) ?? "";
                var setting = await GetSettingAsync(Key<T>(property.Name));
                if (setting == null)
                    await InsertSettingAsync(new Setting { Name = Key<T>(property.Name), Value = value });
                else
                {
                    setting.Value = value;
                    await UpdateSettingAsync(setting);
                }
            }
        }

        public async Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties())
                if (await GetSettingAsync(Key<T>(property.Name)) is { } setting)
                    await settingRepository.DeleteAsync(setting);
        }

        public Task InsertSettingAsync(Setting setting) => settingRepository.InsertAsync(setting);

        public Task UpdateSettingAsync(Setting setting) => settingRepository.UpdateAsync(setting);
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources);
        Task DeleteLocaleResourcesAsync(IList<string> resourceNames);
    }

    /// <summary>Resources in the LocaleStringResource table; a missing key comes back as the key.</summary>
    public class LocalizationService(IRepository<LocaleStringResource> resourceRepository, ILanguageService languageService) : ILocalizationService
    {
        /// <summary>
        /// The language with the smallest Id is used, where the platform's service uses the current
        /// customer's working language.
        /// </summary>
        public async Task<string> GetResourceAsync(string resourceKey) =>
            await GetResourceAsync(resourceKey, (await languageService.GetAllLanguagesAsync()).FirstOrDefault()?.Id ?? 0);

        /// <summary>
        /// logIfNotFound is ignored: a missing key is returned as it was passed and never logged,
        /// while the platform's service logs a warning for it.
        /// </summary>
        public async Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true)
        {
            var key = resourceKey.Trim().ToLowerInvariant();
            var resource = await resourceRepository.Table
                .Where(r => r.LanguageId == languageId && r.ResourceName.ToLower() == key).FirstOrDefaultAsync();
            return resource?.ResourceValue ?? resourceKey;
        }

        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources)
        {
            foreach (var language in await languageService.GetAllLanguagesAsync())
            {
                var existing = await resourceRepository.Table.Where(r => r.LanguageId == language.Id).ToListAsync();
                foreach (var (name, value) in resources)
                {
                    var resource = existing.FirstOrDefault(r => r.ResourceName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                    if (resource == null)
                        await resourceRepository.InsertAsync(new LocaleStringResource { LanguageId = language.Id, ResourceName = name, ResourceValue = value });
                    else if (resource.ResourceValue != value)
                    {
                        resource.ResourceValue = value;
                        await resourceRepository.UpdateAsync(resource);
                    }
                }
            }
        }

        public async Task DeleteLocaleResourcesAsync(IList<string> resourceNames)
        {
            var names = resourceNames.Select(n => n.ToLowerInvariant()).ToList();
            await resourceRepository.DeleteAsync((await resourceRepository.Table.ToListAsync())
                .Where(r => names.Contains(r.ResourceName.ToLowerInvariant())).ToList());
        }
    }

    public interface ILanguageService
    {
        Task<IList<Language>> GetAllLanguagesAsync();
        Task<Language> GetLanguageByIdAsync(int languageId);
    }

    public class LanguageService(IRepository<Language> languageRepository) : ILanguageService
    {
        public async Task<IList<Language>> GetAllLanguagesAsync() => await languageRepository.Table.OrderBy(l => l.Id).ToListAsync();
        public Task<Language> GetLanguageByIdAsync(int languageId) => languageRepository.GetByIdAsync(languageId);
    }
}

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
    }

    public interface ICategoryService
    {
        Task<Category> GetCategoryByIdAsync(int categoryId);
    }

    public interface IManufacturerService
    {
        Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId);
    }

    public class CatalogService(IRepository<Product> productRepository, IRepository<Category> categoryRepository,
        IRepository<Manufacturer> manufacturerRepository) : IProductService, ICategoryService, IManufacturerService
    {
        public Task<Product> GetProductByIdAsync(int productId) => productRepository.GetByIdAsync(productId);
        public Task<Category> GetCategoryByIdAsync(int categoryId) => categoryRepository.GetByIdAsync(categoryId);
        public Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId) => manufacturerRepository.GetByIdAsync(manufacturerId);
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<Customer> GetCustomerByIdAsync(int customerId);
    }

    public class CustomerService(IRepository<Customer> customerRepository) : ICustomerService
    {
        public Task<Customer> GetCustomerByIdAsync(int customerId) => customerRepository.GetByIdAsync(customerId);
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
    }

    public class StoreService(IRepository<Store> storeRepository) : IStoreService
    {
        public async Task<IList<Store>> GetAllStoresAsync() => await storeRepository.Table.OrderBy(s => s.Id).ToListAsync();
    }
}

namespace Nop.Services.Media
{
    public interface IPictureService
    {
        Task<Picture> GetPictureByIdAsync(int pictureId);
        Task<(string Url, Picture Picture)> GetPictureUrlAsync(Picture picture, int targetSize = 0, bool showDefaultPicture = true);
    }

    /// <summary>A picture's URL is built from the store's URL, the picture's id and the size.</summary>
    public class PictureService(IRepository<Picture> pictureRepository, Stores.IStoreService storeService) : IPictureService
    {
        public Task<Picture> GetPictureByIdAsync(int pictureId) => pictureRepository.GetByIdAsync(pictureId);

        /// <summary>
        /// showDefaultPicture and the picture's MimeType are ignored: the extension is always jpeg,
        /// size 0 still gives a suffix (picture 42 with the fallback store URL gives
        /// /images/thumbs/0000042_0.jpeg), and a null picture throws; the platform's service picks
        /// the extension from the mime type, leaves the size out at 0 and returns a default
        /// picture's URL for null.
        /// </summary>
        public async Task<(string Url, Picture Picture)> GetPictureUrlAsync(Picture picture, int targetSize = 0, bool showDefaultPicture = true)
        {
            var storeUrl = (await storeService.GetAllStoresAsync()).FirstOrDefault()?.Url ?? "/";
            return ($"{storeUrl}images/thumbs/{picture.Id:0000000}_{targetSize}.jpeg", picture);
        }
    }
}

namespace Nop.Services.Messages
{
    public interface IEmailAccountService
    {
        Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId);
        Task<IList<EmailAccount>> GetAllEmailAccountsAsync();
    }

    public class EmailAccountService(IRepository<EmailAccount> emailAccountRepository) : IEmailAccountService
    {
        public Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId) => emailAccountRepository.GetByIdAsync(emailAccountId);
        public async Task<IList<EmailAccount>> GetAllEmailAccountsAsync() => await emailAccountRepository.Table.OrderBy(e => e.Id).ToListAsync();
    }

    /// <summary>Queued emails are stored; sending them by SMTP is the host's and is not rebuilt.</summary>
    public interface IQueuedEmailService
    {
        Task InsertQueuedEmailAsync(QueuedEmail queuedEmail);
    }

    public class QueuedEmailService(IRepository<QueuedEmail> queuedEmailRepository) : IQueuedEmailService
    {
        public Task InsertQueuedEmailAsync(QueuedEmail queuedEmail) => queuedEmailRepository.InsertAsync(queuedEmail);
    }

    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    /// <summary>Notifications for the admin layout to show on the page that the request renders.</summary>
    public class NotificationService(IHttpContextAccessor httpContextAccessor) : INotificationService
    {
        /// <summary>
        /// Notifications live in HttpContext.Items for the current request only, so they are lost
        /// on a redirect; the platform's service keeps them in TempData for the next request.
        /// Outside a request, Add drops them.
        /// </summary>
        public static List<(string Type, string Message)> GetNotifications(HttpContext context)
        {
            if (context.Items["nop.notifications"] is not List<(string, string)> list)
                context.Items["nop.notifications"] = list = [];
            return list;
        }

        private void Add(string type, string message, bool encode)
        {
            if (httpContextAccessor.HttpContext is { } context)
                GetNotifications(context).Add((type, encode ? System.Net.WebUtility.HtmlEncode(message) : message));
        }

        public void SuccessNotification(string message, bool encode = true) => Add("success", message, encode);
        public void ErrorNotification(string message, bool encode = true) => Add("error", message, encode);
    }
}

namespace Nop.Services.ScheduleTasks
{
    public interface IScheduleTask
    {
        Task ExecuteAsync();
    }

    public interface IScheduleTaskService
    {
        Task<ScheduleTask> GetTaskByTypeAsync(string type);
        Task<IList<ScheduleTask>> GetAllTasksAsync();
        Task InsertTaskAsync(ScheduleTask task);
        Task UpdateTaskAsync(ScheduleTask task);
        Task DeleteTaskAsync(ScheduleTask task);
    }

    public class ScheduleTaskService(IRepository<ScheduleTask> taskRepository) : IScheduleTaskService
    {
        public async Task<ScheduleTask> GetTaskByTypeAsync(string type) =>
            await taskRepository.Table.Where(t => t.Type == type).FirstOrDefaultAsync();

        public async Task<IList<ScheduleTask>> GetAllTasksAsync() => await taskRepository.Table.ToListAsync();
        public Task InsertTaskAsync(ScheduleTask task) => taskRepository.InsertAsync(task);
        public Task UpdateTaskAsync(ScheduleTask task) => taskRepository.UpdateAsync(task);
        public Task DeleteTaskAsync(ScheduleTask task) => taskRepository.DeleteAsync(task);
    }
}

namespace Nop.Services.Plugins
{
    public enum LoadPluginsMode
    {
        All,
        InstalledOnly,
        NotInstalledOnly
    }

    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }

    /// <summary>What the host reads from a plugin's plugin.json, and whether it is installed.</summary>
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public string Group { get; set; }
        public string Version { get; set; }
        public string FileName { get; set; }
        public bool Installed { get; set; }
        [System.Text.Json.Serialization.JsonIgnore]
        public Type PluginType { get; set; }
    }

    public interface IPluginService
    {
        Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin;
    }

    public class PluginService(IEnumerable<PluginDescriptor> descriptors) : IPluginService
    {
        public Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin =>
            Task.FromResult(descriptors.FirstOrDefault(d => d.SystemName.Equals(systemName, StringComparison.InvariantCultureIgnoreCase)
                && typeof(TPlugin).IsAssignableFrom(d.PluginType)
                && (loadMode == LoadPluginsMode.All || d.Installed == (loadMode == LoadPluginsMode.InstalledOnly))));
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : IPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        Type GetWidgetViewComponent(string widgetZone);
        bool HideInWidgetList { get; }
    }
}

namespace Nop.Services.Common
{
    public interface IMiscPlugin : IPlugin
    {
    }
}

namespace Nop.Services.Security
{
    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(string permissionSystemName);
    }

    /// <summary>Grants the permission names that the host's appsettings list: roles and sign-in are not rebuilt.</summary>
    public class PermissionService(AppSettings appSettings) : IPermissionService
    {
        public Task<bool> AuthorizeAsync(string permissionSystemName) => Task.FromResult(appSettings.Permissions.Contains(permissionSystemName));
    }
}

namespace Nop.Services.Helpers
{
    public interface IDateTimeHelper
    {
        Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind);
        DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone);
        Task<TimeZoneInfo> GetCurrentTimeZoneAsync();
    }

    /// <summary>The host has no user time zones: the user's zone is this machine's.</summary>
    public class DateTimeHelper : IDateTimeHelper
    {
        public Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind) =>
            Task.FromResult(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(dt, sourceDateTimeKind), TimeZoneInfo.Local));

        public DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone) =>
            TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone);

        public Task<TimeZoneInfo> GetCurrentTimeZoneAsync() => Task.FromResult(TimeZoneInfo.Local);
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task ErrorAsync(string message, Exception exception = null);
        Task WarningAsync(string message, Exception exception = null);
    }

    /// <summary>Writes to the host's log.</summary>
    public class DefaultLogger(Microsoft.Extensions.Logging.ILogger<DefaultLogger> logger) : ILogger
    {
        /// <summary>
        /// Messages go to Microsoft.Extensions.Logging, not to a Log table in the database as with
        /// the platform's logger.
        /// </summary>
        public Task ErrorAsync(string message, Exception exception = null)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogError(logger, exception, "{Message}", message);
            return Task.CompletedTask;
        }

        public Task WarningAsync(string message, Exception exception = null)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(logger, exception, "{Message}", message);
            return Task.CompletedTask;
        }
    }
}
