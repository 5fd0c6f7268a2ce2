using BrilaNor.Core.Models.Interfaces;
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    /// <summary>
    /// This objec is just an indicator of which nodes we have access to based on what nodes are available on the local cache (hierarchy_nodes table)
    /// </summary>
    [Table("hierarchy_access")]
    public class SQLiteHierarchyAccess : IHierarchyAccess
    {
        [PrimaryKey, Column("node_id")]
        public string NodeId { get; set; }

        [Column("parent_node_id")]
        public string ParentNodeId { get; set; }

        [Column("node_name")]
        public string Name { get; set; }

        [Ignore]
        public NodeType? NodeType { get; set; }

        [Column("node_type")]
        public string NodeTypeString 
        {
            get { return NodeType == null ? null : NodeTypeUtils.ToString(NodeType ?? default(NodeType)); }
            set
            {
                // Unknown or null text sets NodeType to null instead of throwing.
                NodeType = value != null && NodeTypeUtils.TryParse(value, out var nodeType) ? nodeType : null as NodeType?;
            }
        }

        /// <summary>
        /// Identity is NodeId only; rows with a null NodeId never equal anything, not even
        /// themselves.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(NodeId != null)
            {
                var other = obj as SQLiteHierarchyAccess;
                return other?.NodeId == this.NodeId;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Kept consistent with Equals, which only compares NodeId.
            return NodeId?.GetHashCode() ?? 0;
        }
    }
}
