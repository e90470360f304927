namespace MelveVo.Plugin.Misc.HistoryofChanges
{
    /// <summary>
    /// Represents the paths of the plugin's views
    /// </summary>
    public static class AuditPluginPathHelper
    {
        public const string AdminView = "~/Views";
    }
}
