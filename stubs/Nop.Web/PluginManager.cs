// Stand-in for the host's plugin manager: reads each plugin.json and App_Data/plugins.json,
// and installs, uninstalls and updates plugins at start.
using System.Reflection;
using System.Text.Json;
using FluentMigrator;
using Nop.Data.Migrations;
using Nop.Services.Plugins;

namespace Nop.Web;

public class PluginsInfo
{
    public Dictionary<string, string> InstalledPlugins { get; set; } = [];
    public List<string> PluginNamesToInstall { get; set; } = [];
    public List<string> PluginNamesToUninstall { get; set; } = [];
}

public class PluginManager
{
    private readonly string _filePath;

    public PluginManager(string dataPath)
    {
        _filePath = Path.Combine(dataPath, "plugins.json");
        Descriptors = Directory.GetFiles(AppContext.BaseDirectory, "plugin.json", SearchOption.AllDirectories).Select(file =>
        {
            var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file))!;
            var assembly = Assembly.Load(AssemblyName.GetAssemblyName(Path.Combine(Path.GetDirectoryName(file)!, descriptor.FileName)));
            descriptor.PluginType = assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            return descriptor;
        }).ToList();

        //first start: every plugin found is marked to install
        Info = File.Exists(_filePath)
            ? JsonSerializer.Deserialize<PluginsInfo>(File.ReadAllText(_filePath))!
            : new PluginsInfo { PluginNamesToInstall = Descriptors.Select(d => d.SystemName).ToList() };
        foreach (var descriptor in Descriptors)
            descriptor.Installed = Info.InstalledPlugins.ContainsKey(descriptor.SystemName);
        Save();
    }

    public IList<PluginDescriptor> Descriptors { get; }

    public PluginsInfo Info { get; }

    public bool IsLoaded(PluginDescriptor descriptor) =>
        descriptor.Installed || Info.PluginNamesToInstall.Contains(descriptor.SystemName);

    private void Save() =>
        File.WriteAllText(_filePath, JsonSerializer.Serialize(Info, new JsonSerializerOptions { WriteIndented = true }));

    private static void RunInstallationMigrations(PluginDescriptor descriptor, string connectionString, bool up)
    {
        var migrations = descriptor.PluginType.Assembly.GetTypes()
            .Select(t => (Type: t, Attribute: t.GetCustomAttribute<NopMigrationAttribute>()))
            .Where(m => m.Attribute?.TargetMigrationProcess == MigrationProcessType.Installation)
            .OrderBy(m => m.Attribute!.Version).Select(m => (IMigration)Activator.CreateInstance(m.Type)!).ToList();
        if (!up)
            migrations.Reverse();
        foreach (var migration in migrations)
            MigrationManager.Run(connectionString, migration, up);
    }

    public async Task ApplyChangesAsync(IServiceProvider services, string connectionString)
    {
        IPlugin Plugin(PluginDescriptor descriptor) => (IPlugin)services.GetRequiredService(descriptor.PluginType);

        foreach (var descriptor in Descriptors.Where(d => !d.Installed && Info.PluginNamesToInstall.Contains(d.SystemName)))
        {
            RunInstallationMigrations(descriptor, connectionString, true);
            await Plugin(descriptor).InstallAsync();
            Info.InstalledPlugins[descriptor.SystemName] = descriptor.Version;
            descriptor.Installed = true;
        }

        foreach (var descriptor in Descriptors.Where(d => d.Installed && Info.PluginNamesToUninstall.Contains(d.SystemName)))
        {
            await Plugin(descriptor).UninstallAsync();
            RunInstallationMigrations(descriptor, connectionString, false);
            Info.InstalledPlugins.Remove(descriptor.SystemName);
            descriptor.Installed = false;
        }

        foreach (var descriptor in Descriptors.Where(d => d.Installed && Info.InstalledPlugins[d.SystemName] != d.Version))
        {
            await Plugin(descriptor).UpdateAsync(Info.InstalledPlugins[descriptor.SystemName], descriptor.Version);
            Info.InstalledPlugins[descriptor.SystemName] = descriptor.Version;
        }

        Info.PluginNamesToInstall.Clear();
        Info.PluginNamesToUninstall.Clear();
        Save();
    }
}
