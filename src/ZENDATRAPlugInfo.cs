namespace MelveVo.Plugin.Misc.HistoryofChanges
{
    /// <summary>
    /// Represents the names of the plugin's scheduled task
    /// </summary>
    public static class ZENDATRAPlugInfo
    {
        public const string SENDEMAIL_FULLNAME = HistoryofChangesDefaults.TaskType;
    }
}
