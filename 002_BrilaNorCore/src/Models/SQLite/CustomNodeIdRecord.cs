/*
 * Maps one row of custom_node_ids, linking a node id to a custom node id with a millisecond
 * timestamp and an origin stored as text.
 */
using System;
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table("custom_node_ids")]
    public class CustomNodeIdRecord
    {
        [Indexed, Column("node_id")]
        public string NodeId { get; set; }

        [Indexed, Column("custom_node_id")]
        public string CustomNodeId { get; set; }

        [Indexed, Column("timestamp")]
        public long TimestampMs { get; set; }

        [Indexed, Column("origin")]
        public string OriginString { get; set; }

        [Ignore]
        public CustomIdOrigin Origin
        {
            // Origin text that is null, empty or fails to parse reads back as Unknown instead of
            // throwing; the setter writes the enum name, which parses back regardless of case.
            get => Enum.TryParse<CustomIdOrigin>(OriginString, ignoreCase: true, out var origin) ? origin : CustomIdOrigin.Unknown;
            set => OriginString = value.ToString();
        }
    }
}
