/*
 * Holds one changed value: the key naming what changed, entity and language ids, old and new
 * values as strings, and HistoryRecId.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Domain
{
    /// <summary>
    /// HistoryRecItem
    /// </summary>
    public class HistoryRecItem : BaseEntity
    {
        public const string TableName = "FSHistoryofChanges_HistoryRecItem";

        public int HistoryRecId { get; set; }
        public string EntityKey { get; set; }
        public int EntityId { get; set; }
        public int LanguageId { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }
}
