namespace MelveVo.Plugin.Misc.HistoryofChanges
{
    /// <summary>
    /// Represents the permission that the plugin's pages and tab check
    /// </summary>
    public static class HistoryofChangesPermissionProvider
    {
        public const string ManageHistoryofChanges = "Customers.ActivityLogView";
    }
}
