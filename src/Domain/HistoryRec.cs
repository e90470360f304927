/*
 * Entity for one recorded change event: the entity group and id, the acting customer, IP address,
 * history type, UTC creation time and a sent flag.
 */
using System;
using Nop.Core;

namespace MelveVo.Plugin.Misc.HistoryofChanges.Domain
{
    /// <summary>
    /// HistoryRec
    /// </summary>
    public class HistoryRec : BaseEntity
    {
        public const string TableName = "FSHistoryofChanges_HistoryRec";

        public string EntityGroup { get; set; }
        public int EntityId { get; set; }
        public int CustomerId { get; set; }
        public string IpAddress { get; set; }
        public int HistoryTypeId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public bool IsSend { get; set; }
        /// <summary>
        /// Wraps HistoryTypeId with casts both ways, so any stored integer reads back as a
        /// HistoryType, even one without a named member.
        /// </summary>
        public HistoryType HistoryType
        {
            get => (HistoryType)HistoryTypeId;
            set => HistoryTypeId = (int)value;
        }
    }
}
