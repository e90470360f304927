// Stand-in for the host platform's core library (Nop.Core): only the members that the plugin calls.
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IPagedList<T> : IList<T>
    {
        int PageIndex { get; }
        int PageSize { get; }
        int TotalCount { get; }
    }

    public class PagedList<T> : List<T>, IPagedList<T>
    {
        public PagedList(IList<T> source, int pageIndex, int pageSize, int? totalCount = null)
        {
            PageIndex = Math.Max(pageIndex, 0);
            PageSize = Math.Max(pageSize, 1);
            TotalCount = totalCount ?? source.Count;
            AddRange(totalCount == null ? source.Skip(PageIndex * PageSize).Take(PageSize) : source);
        }

        public int PageIndex { get; }
        public int PageSize { get; }
        public int TotalCount { get; }
    }

    public static class MimeTypes
    {
        public const string TextPlain = "text/plain";
    }

    public interface IWebHelper
    {
        string GetStoreLocation();
        string GetThisPageUrl(bool includeQueryString);
        string GetCurrentIpAddress();
        string GetStoreHost(bool useSsl);
    }

    /// <summary>Answers from the current request, else from the store's URL with empty values.</summary>
    public class WebHelper(IHttpContextAccessor httpContextAccessor, Configuration.AppSettings appSettings) : IWebHelper
    {
        private HttpRequest Request => httpContextAccessor.HttpContext?.Request is { Host.HasValue: true } request ? request : null;

        public string GetStoreHost(bool useSsl) =>
            Request == null ? appSettings.StoreUrl : $"{Request.Scheme}://{Request.Host}{Request.PathBase}/";

        public string GetStoreLocation() => GetStoreHost(false);

        public string GetThisPageUrl(bool includeQueryString) => Request == null ? string.Empty
            : $"{Request.Scheme}://{Request.Host}{Request.PathBase}{Request.Path}{(includeQueryString ? Request.QueryString.Value : "")}";

        public string GetCurrentIpAddress() =>
            httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString() ?? string.Empty;
    }

    public interface IWorkContext
    {
        Task<Domain.Customers.Customer> GetCurrentCustomerAsync();
    }

    /// <summary>The current customer is the host's admin customer: sign-in is not rebuilt.</summary>
    public class WorkContext(Data.IRepository<Domain.Customers.Customer> customerRepository, Configuration.AppSettings appSettings) : IWorkContext
    {
        public Task<Domain.Customers.Customer> GetCurrentCustomerAsync() =>
            Task.FromResult(customerRepository.Table.FirstOrDefault(c => c.Email == appSettings.AdminEmail));
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings
    {
    }

    /// <summary>The host's settings from appsettings.json, section "Nop".</summary>
    public class AppSettings
    {
        public string DataPath { get; set; } = "App_Data";
        public string StoreUrl { get; set; }
        public string AdminEmail { get; set; }
        public List<string> Permissions { get; set; } = [];
    }
}

namespace Nop.Core.Http
{
    public static class NopHttpDefaults
    {
        public const string DefaultHttpClient = "default";
    }
}

namespace Nop.Core.Events
{
    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    public class EntityInsertedEvent<T>(T entity) where T : BaseEntity
    {
        public T Entity { get; } = entity;
    }

    public class EntityUpdatedEvent<T>(T entity) where T : BaseEntity
    {
        public T Entity { get; } = entity;
    }

    public class EntityDeletedEvent<T>(T entity) where T : BaseEntity
    {
        public T Entity { get; } = entity;
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey(string key, params string[] prefixes)
    {
        public string Key { get; protected set; } = key;
        public List<string> Prefixes { get; protected set; } = [.. prefixes];

        public CacheKey Create(Func<object, object> createCacheKeyParameters, params object[] keyObjects)
        {
            var parameters = keyObjects.Select(createCacheKeyParameters).ToArray();
            return new CacheKey(string.Format(Key, parameters), Prefixes.Select(p => string.Format(p, parameters)).ToArray());
        }
    }

    public interface IShortTermCacheManager
    {
    }

    public class ShortTermCacheManager : IShortTermCacheManager
    {
    }

    public interface IStaticCacheManager
    {
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
        Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);
    }

    /// <summary>An in-memory cache whose keys are removed by prefix.</summary>
    public class MemoryCacheManager : IStaticCacheManager
    {
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, (object Value, List<string> Prefixes)> _items = new();

        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) =>
            cacheKey.Create(p => p?.ToString()?.ToLowerInvariant(), cacheKeyParameters);

        public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
        {
            if (_items.TryGetValue(key.Key, out var item))
                return (T)item.Value;
            var value = await acquire();
            _items[key.Key] = (value, key.Prefixes);
            return value;
        }

        public Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
        {
            prefix = string.Format(prefix, prefixParameters);
            foreach (var pair in _items.Where(i => i.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                || i.Value.Prefixes.Any(p => p.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))).ToList())
                _items.TryRemove(pair.Key, out _);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Core.Infrastructure
{
    /// <summary>Resolves from the current request's services, else from the root provider.</summary>
    public class EngineContext
    {
        private IServiceProvider _root;
        private IHttpContextAccessor _httpContextAccessor;

        public static EngineContext Current { get; } = new();

        public void Initialize(IServiceProvider root)
        {
            _root = root;
            _httpContextAccessor = root.GetService<IHttpContextAccessor>();
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type) =>
            (_httpContextAccessor?.HttpContext?.RequestServices ?? _root).GetService(type);
    }

    public interface ITypeFinder
    {
        IEnumerable<Type> FindClassesOfType(Type assignTypeFrom);
    }

    /// <summary>Finds classes in the host's assemblies and those of the loaded plugins.</summary>
    public class TypeFinder(IEnumerable<System.Reflection.Assembly> assemblies) : ITypeFinder
    {
        public IEnumerable<Type> FindClassesOfType(Type assignTypeFrom) =>
            assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract
                && (assignTypeFrom.IsAssignableFrom(t) || (assignTypeFrom.IsGenericTypeDefinition
                    && t.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == assignTypeFrom))));
    }

    public interface INopFileProvider
    {
        string MapPath(string path);
        bool FileExists(string filePath);
        long FileLength(string path);
        void DeleteFile(string filePath);
        Task<byte[]> ReadAllBytesAsync(string filePath);
        Task<string> ReadAllTextAsync(string path, System.Text.Encoding encoding);
        Task WriteAllTextAsync(string path, string contents, System.Text.Encoding encoding);
    }

    /// <summary>Files under the host's content root; "~/App_Data" is the data folder that appsettings names.</summary>
    public class NopFileProvider(string contentRoot, string dataPath) : INopFileProvider
    {
        public string MapPath(string path)
        {
            path = path.Replace("~/", "").TrimStart('~', '/');
            return path.StartsWith("App_Data", StringComparison.OrdinalIgnoreCase)
                ? Path.Combine(dataPath, path["App_Data".Length..].TrimStart('/'))
                : Path.Combine(contentRoot, path);
        }

        public bool FileExists(string filePath) => File.Exists(filePath);
        public long FileLength(string path) => File.Exists(path) ? new FileInfo(path).Length : -1;
        public void DeleteFile(string filePath) => File.Delete(filePath);
        public Task<byte[]> ReadAllBytesAsync(string filePath) => File.ReadAllBytesAsync(filePath);
        public Task<string> ReadAllTextAsync(string path, System.Text.Encoding encoding) => File.ReadAllTextAsync(path, encoding);
        public Task WriteAllTextAsync(string path, string contents, System.Text.Encoding encoding) => File.WriteAllTextAsync(path, contents, encoding);
    }
}

namespace Nop.Core.Infrastructure.DependencyManagement
{
    public interface IDependencyRegistrar
    {
        void Register(IServiceCollection services, ITypeFinder typeFinder, Configuration.AppSettings appSettings);
        int Order { get; }
    }
}

namespace Nop.Core.Infrastructure.Mapper
{
    public interface IOrderedMapperProfile
    {
        int Order { get; }
    }

    /// <summary>The mapper over the AutoMapper profiles found, in their order.</summary>
    public static class AutoMapperConfiguration
    {
        public static AutoMapper.IMapper Mapper { get; private set; }

        public static void Init(IEnumerable<AutoMapper.Profile> profiles)
        {
            var config = new AutoMapper.MapperConfiguration(cfg =>
            {
                foreach (var profile in profiles.OrderBy(p => (p as IOrderedMapperProfile)?.Order ?? 0))
                    cfg.AddProfile(profile);
            });
            Mapper = config.CreateMapper();
        }
    }
}
