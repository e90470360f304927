// Stand-in host app of the shop platform: installs, loads and serves the plugin, and does the host's part for it.
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web;

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseDefaultServiceProvider(options => options.ValidateScopes = false);
var appSettings = builder.Configuration.GetSection("Nop").Get<AppSettings>() ?? new AppSettings();
appSettings.DataPath = Path.GetFullPath(Path.Combine(builder.Environment.ContentRootPath, appSettings.DataPath));
Directory.CreateDirectory(appSettings.DataPath);

var databasePath = Path.Combine(appSettings.DataPath, "nop.db");
var firstStart = !File.Exists(databasePath);
var dataProvider = new SqliteNopDataProvider(SqliteNopDataProvider.CreateConnectionString(databasePath));
var plugins = new PluginManager(appSettings.DataPath);
var loadedPlugins = plugins.Descriptors.Where(plugins.IsLoaded).ToList();
var typeFinder = new TypeFinder(new[] { typeof(BaseEntity).Assembly, typeof(Program).Assembly }
    .Concat(loadedPlugins.Select(d => d.PluginType.Assembly)).Distinct().ToList());

var services = builder.Services;
services.AddHttpContextAccessor();
services.AddHttpClient(Nop.Core.Http.NopHttpDefaults.DefaultHttpClient);
services.AddControllersWithViews().ConfigureApplicationPartManager(manager =>
{
    //the parts of a plugin that is not loaded are left out
    foreach (var part in manager.ApplicationParts.Where(part => plugins.Descriptors
        .Any(d => d.PluginType.Assembly.GetName().Name == part.Name && !plugins.IsLoaded(d))).ToList())
        manager.ApplicationParts.Remove(part);
    foreach (var assembly in loadedPlugins.Select(d => d.PluginType.Assembly).Distinct()
        .Where(a => manager.ApplicationParts.All(part => part.Name != a.GetName().Name)))
    {
        manager.ApplicationParts.Add(new AssemblyPart(assembly));
        manager.ApplicationParts.Add(new Microsoft.AspNetCore.Mvc.ApplicationParts.CompiledRazorAssemblyPart(assembly));
    }
});

services.AddSingleton(appSettings);
services.AddSingleton<ITypeFinder>(typeFinder);
services.AddSingleton<INopFileProvider>(new NopFileProvider(builder.Environment.ContentRootPath, appSettings.DataPath));
services.AddSingleton<INopDataProvider>(dataProvider);
services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
services.AddSingleton<IShortTermCacheManager, ShortTermCacheManager>();
services.AddSingleton(plugins);
services.AddSingleton<IEnumerable<PluginDescriptor>>(plugins.Descriptors);
services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
services.AddScoped<IEventPublisher, EventPublisher>();
services.AddScoped<IWebHelper, WebHelper>();
services.AddScoped<IWorkContext, WorkContext>();
services.AddScoped<ISettingService, SettingService>();
services.AddScoped<ILocalizationService, LocalizationService>();
services.AddScoped<ILanguageService, LanguageService>();
services.AddScoped<CatalogService>();
services.AddScoped<IProductService>(sp => sp.GetRequiredService<CatalogService>());
services.AddScoped<ICategoryService>(sp => sp.GetRequiredService<CatalogService>());
services.AddScoped<IManufacturerService>(sp => sp.GetRequiredService<CatalogService>());
services.AddScoped<ICustomerService, CustomerService>();
services.AddScoped<IStoreService, StoreService>();
services.AddScoped<IPictureService, PictureService>();
services.AddScoped<IEmailAccountService, EmailAccountService>();
services.AddScoped<IQueuedEmailService, QueuedEmailService>();
services.AddScoped<INotificationService, NotificationService>();
services.AddScoped<IScheduleTaskService, ScheduleTaskService>();
services.AddScoped<IPluginService, PluginService>();
services.AddScoped<IPermissionService, PermissionService>();
services.AddScoped<IDateTimeHelper, DateTimeHelper>();
services.AddScoped<Nop.Services.Logging.ILogger, DefaultLogger>();

//each settings class loads its current values when it is resolved
foreach (var settingsType in typeFinder.FindClassesOfType(typeof(ISettings)))
    services.AddTransient(settingsType, sp =>
    {
        var task = (Task)typeof(ISettingService).GetMethod(nameof(ISettingService.LoadSettingAsync))!
            .MakeGenericMethod(settingsType).Invoke(sp.GetRequiredService<ISettingService>(), null)!;
        return task.GetType().GetProperty("Result")!.GetValue(task)!;
    });

foreach (var consumerType in typeFinder.FindClassesOfType(typeof(IConsumer<>)))
    foreach (var consumerInterface in consumerType.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        services.AddScoped(consumerInterface, consumerType);

foreach (var descriptor in loadedPlugins)
    services.AddScoped(descriptor.PluginType, sp =>
    {
        var plugin = (IPlugin)ActivatorUtilities.CreateInstance(sp, descriptor.PluginType);
        plugin.PluginDescriptor = descriptor;
        return plugin;
    });

AutoMapperConfiguration.Init(typeFinder.FindClassesOfType(typeof(AutoMapper.Profile)).Select(t => (AutoMapper.Profile)Activator.CreateInstance(t)!));

foreach (var registrar in typeFinder.FindClassesOfType(typeof(IDependencyRegistrar))
    .Select(t => (IDependencyRegistrar)Activator.CreateInstance(t)!).OrderBy(r => r.Order))
    registrar.Register(services, typeFinder, appSettings);

services.AddHostedService<ScheduleTaskLoop>();

var app = builder.Build();
EngineContext.Current.Initialize(app.Services);

using (var scope = app.Services.CreateScope())
{
    if (firstStart)
        await Installation.InstallShopAsync(scope.ServiceProvider, dataProvider.ConnectionString, appSettings);
    await plugins.ApplyChangesAsync(scope.ServiceProvider, dataProvider.ConnectionString);
}

app.MapControllers();
app.MapControllerRoute("areas", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
app.Run();

public partial class Program;
