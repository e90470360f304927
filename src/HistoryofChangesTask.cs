/*
 * Scheduled task that emails the change log only when the plugin is installed and its enabled
 * setting is true. The plugin and setting services come through the constructor, while the email
 * service and logger are resolved from the engine on each run, and a send failure is logged
 * instead of thrown.
 */
using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HistoryofChanges.Services;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace MelveVo.Plugin.Misc.HistoryofChanges;

public class HistoryofChangesTask : IScheduleTask
{
    private readonly IPluginService _pluginService;
    private readonly ISettingService _settingService;

    public HistoryofChangesTask(IPluginService pluginService, ISettingService settingService)
    {
        _pluginService = pluginService;
        _settingService = settingService;
    }

    public async Task ExecuteAsync()
    {
        var plugin = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);

        if (plugin == null || !plugin.Installed)
            return;

        // A missing setting reads as false, so sending stays off until the setting is explicitly
        // enabled.
        var activate = await _settingService.GetSettingByKeyAsync<bool>("HistoryofChangesSettings.Enabled", false);

        if (activate)
            try
            {
                await EngineContext.Current.Resolve<IHistoryofChangesEmailService>()
                                 .EmailLogAsync();
            }
            catch (Exception ex)
            {
                // The empty catch keeps a failing logger from throwing again out of this handler.
                try { await EngineContext.Current.Resolve<ILogger>().ErrorAsync("HistoryofChangesTask", ex); } catch { }
            }
    }
}
