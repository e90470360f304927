/*
 * Entity holding one property name string, stored in the table named by TableName.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Domain
{

    /// <summary>
    /// AuditProperty
    /// </summary>
    public class AuditProperty : BaseEntity
    {
        public const string TableName = "FSHistoryofChanges_AuditProperty";

        public string Property { get; set; }
    }
}
