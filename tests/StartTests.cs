/*
 * Tests installing, uninstalling and updating the plugin at startup by editing the host's
 * plugins.json and restarting it. Tests that change the install state use their own TestHost with
 * a separate data folder, so the class's shared host keeps the freshly installed state that the
 * first test checks.
 */
using System.Net;
using System.Text.Json.Nodes;

namespace HistoryofChanges.Tests;

public class StartTests(TestHost host) : IClassFixture<TestHost>
{
    /// <summary>
    /// Rewrites plugins.json in the host's data folder. The change takes effect only at the next
    /// Restart.
    /// </summary>
    private static void MarkPlugin(TestHost target, Action<JsonObject> change)
    {
        var path = Path.Combine(target.DataPath, "plugins.json");
        var plugins = JsonNode.Parse(File.ReadAllText(path))!.AsObject();
        change(plugins);
        File.WriteAllText(path, plugins.ToJsonString());
    }

    private static long PluginTables(TestHost target) =>
        target.Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name LIKE 'FSHistoryofChanges%'");

    [Fact]
    public void FirstStartInstallsThePlugin()
    {
        // A fresh start installs the plugin: its three tables, settings, seeded audit properties,
        // scheduled task, active widget, locale strings and the installed version entry in
        // plugins.json.
        Assert.Equal(3, PluginTables(host));
        Assert.Equal("True", host.Text("SELECT Value FROM Setting WHERE Name = 'HistoryofChangesSettings.Enabled'"));
        Assert.Equal(55, host.Scalar("SELECT COUNT(*) FROM FSHistoryofChanges_AuditProperty"));
        Assert.Equal(["History of Changes|86400|MelveVo.Plugin.Misc.HistoryofChanges.HistoryofChangesTask|1"],
            host.Rows("SELECT Name, Seconds, Type, Enabled FROM ScheduleTask"));
        Assert.Equal("MelveVo.History", host.Text("SELECT Value FROM Setting WHERE Name = 'WidgetSettings.ActiveWidgetSystemNames'"));
        Assert.Equal("Licence status", host.Text("SELECT ResourceValue FROM LocaleStringResource WHERE ResourceName = 'Admin.MelveVo.Plugin.Misc.HistoryofChanges.LicenseStatus'"));
        Assert.Contains("\"MelveVo.History\": \"3.04\"", File.ReadAllText(Path.Combine(host.DataPath, "plugins.json")));
    }

    [Fact]
    public async Task UninstallRemovesThePluginAndALaterInstallBringsItBack()
    {
        using var target = new TestHost();
        MarkPlugin(target, plugins => plugins["PluginNamesToUninstall"] = new JsonArray("MelveVo.History"));
        // Listing the plugin for uninstall and restarting removes its tables, task, settings and
        // resources, and empties the widget list.
        target.Restart();

        Assert.Equal(0, PluginTables(target));
        Assert.Equal(0, target.Scalar("SELECT COUNT(*) FROM ScheduleTask"));
        Assert.Equal(0, target.Scalar("SELECT COUNT(*) FROM Setting WHERE Name LIKE 'HistoryofChangesSettings.%'"));
        Assert.Equal("", target.Text("SELECT Value FROM Setting WHERE Name = 'WidgetSettings.ActiveWidgetSystemNames'"));
        Assert.Equal(0, target.Scalar("SELECT COUNT(*) FROM LocaleStringResource WHERE ResourceName LIKE '%MelveVo.%'"));

        target.Restart();
        // After one more restart the plugin is still absent, so its configure page is not found.
        Assert.Equal(HttpStatusCode.NotFound, (await target.Client.GetAsync("/Admin/HistoryofChanges/Configure")).StatusCode);

        MarkPlugin(target, plugins => plugins["PluginNamesToInstall"] = new JsonArray("MelveVo.History"));
        target.Restart();
        Assert.Equal(3, PluginTables(target));
        Assert.Equal(55, target.Scalar("SELECT COUNT(*) FROM FSHistoryofChanges_AuditProperty"));
        Assert.Equal(HttpStatusCode.OK, (await target.Client.GetAsync("/Admin/HistoryofChanges/Configure")).StatusCode);
    }

    [Fact]
    public void UpdateFromAnOlderVersionAddsTheProductPropertiesAndSetsVersion304()
    {
        using var target = new TestHost();
        // Marking an older installed version makes the next start run the plugin's update, which
        // adds audit properties and records the new version.
        MarkPlugin(target, plugins => plugins["InstalledPlugins"]!["MelveVo.History"] = "3.00");
        target.Restart();

        Assert.Equal("304", target.Text("SELECT Value FROM Setting WHERE Name = 'HistoryofChangesSettings.Version'"));
        Assert.Equal(61, target.Scalar("SELECT COUNT(*) FROM FSHistoryofChanges_AuditProperty"));
        Assert.Equal(1, target.Scalar("SELECT COUNT(*) FROM FSHistoryofChanges_AuditProperty WHERE Property = 'Product.CallForPrice'"));
        // Spaces are stripped so the check does not depend on how plugins.json was formatted when
        // it was rewritten.
        Assert.Contains("\"MelveVo.History\":\"3.04\"", File.ReadAllText(Path.Combine(target.DataPath, "plugins.json")).Replace(" ", ""));
    }
}
