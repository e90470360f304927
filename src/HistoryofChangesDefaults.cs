namespace MelveVo.Plugin.Misc.HistoryofChanges
{
    /// <summary>
    /// Represents default values related to the HistoryofChanges tasks
    /// </summary>
    public static class HistoryofChangesDefaults
    {
        public const string TaskType = "MelveVo.Plugin.Misc.HistoryofChanges.HistoryofChangesTask";
        public const string OldTaskType = "MelveVo.Plugin.Misc.HistoryofChanges.HistoryofChangesTask, MelveVo.Plugin.Misc.HistoryofChanges";
        public const string TaskName = "History of Changes";
    }
}
