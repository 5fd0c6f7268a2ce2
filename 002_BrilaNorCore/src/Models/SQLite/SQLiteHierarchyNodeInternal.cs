/*
 * Extends the hierarchy node row with indexed text columns that stand in for its enum properties.
 * Each getter converts the enum to text through its Utils class, and each setter parses the text
 * back. Three of the setters clear the property when the text is null or unknown; NodeType behaves
 * differently.
 */
using SQLite;


namespace BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.HierarchyNodes)]
    public class SQLiteHierarchyNodeInternal : SQLiteHierarchyNode
    {
        [Indexed, Column("measurement_type")]
        public string? MeasurementTypeStringValue
        {
            get
            {
                return MeasurementType == null ? null : MeasurementTypeUtils.ToString(MeasurementType.Value);
            }
            set
            {
                // A null or unparseable value sets MeasurementType to null rather than failing.
                MeasurementType = value == null || !MeasurementTypeUtils.TryParse(value, out MeasurementType mt) ? null : mt;
            }
        }

        [Indexed, Column("node_type")]
        public string? NodeTypeStringValue
        {
            get
            {
                // Has no null check, unlike the other three getters.
                return NodeTypeUtils.ToString(Type);
            }
            set
            {
                // On a failed parse Type is left unchanged, so unknown text never clears it.
                if (NodeTypeUtils.TryParse(value, out NodeType nt)) Type = nt;
            }
        }

        [Indexed, Column("point_type")]
        public string? PointTypeStringValue
        {
            get
            {
                return PointType == null ? null : PointTypeUtils.ToString(PointType.Value);
            }
            set
            {
                PointType = value == null || !PointTypeUtils.TryParse(value, out PointType pt) ? null : pt;
            }
        }

        [Indexed, Column("visualization_type")]
        public string? VisualizationTypeStringValue
        {
            get
            {
                return VisualizationType == null ? null : VisualizationTypeUtils.ToString(VisualizationType.Value);
            }
            set
            {
                VisualizationType = value == null || !VisualizationTypeUtils.TryParse(value, out VisualizationType vt) ? null : vt;
            }
        }
    }
}
