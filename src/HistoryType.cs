/*
 * Names the kind of change a history record stands for.
 */
namespace MelveVo.Plugin.Misc.HistoryofChanges
{
    public enum HistoryType
    {
        Unknown,
        Deleted,
        Insert,
        Update
    }
}
