using System;
using System.Collections.Generic;
using MelveVo.Plugin.Misc.HistoryofChanges.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Data
{
    /// <summary>
    /// Represents a base name plugin compatibility implementation
    /// </summary>
    public class BaseNameCompatibility : INameCompatibility
    {
        /// <summary>
        /// Gets a table with table display names of entities, in the case of use mapping for extender entities
        /// </summary>
        public Dictionary<Type, string> TableNames => new Dictionary<Type, string>
        {
            {typeof(AuditProperty),"FSHistoryofChanges_AuditProperty" },
            {typeof(HistoryRec),"FSHistoryofChanges_HistoryRec" },
            {typeof(HistoryRecItem),"FSHistoryofChanges_HistoryRecItem" },
        };

        /// <summary>
        /// Gets a dictionary of column names of entities, in the case of use mapping for extender entities
        /// </summary>
        public Dictionary<(Type, string), string> ColumnName => new Dictionary<(Type, string), string>();
    }
}
