/*
 * Maps a row of hierarchy_nodes holding a node's identity, parent, position and measurement,
 * lubrication and visualisation settings. Id is only indexed, not a primary key, so the table
 * accepts several rows with the same Id, for example under different RouteTemplateId values. The
 * enum-typed Type, MeasurementType, VisualizationType and PointType, along with Answers, are
 * marked Ignore, so this class does not store them.
 */
using SQLite;
using System.Collections.Generic;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Models.SQLite
{
    [Table("hierarchy_nodes")]
    public class SQLiteHierarchyNode : INode
    {
        [Indexed]
        public string Id { get; set; }
        [Indexed]
        public string ParentId { get; set; }
        [Indexed]
        public string QuickCollectTag { get; set; }
        /// <summary>
        /// Ignored by SQLite, so a row read back from the table leaves Type at its default value.
        /// </summary>
        [Ignore]
        public NodeType Type { get; set; }
        [Ignore]
        public MeasurementType? MeasurementType { get; set; }
        [Ignore]
        public VisualizationType? VisualizationType { get; set; }
        [Ignore]
        public PointType? PointType { get; set; }

        public string Name { get; set; }
        public string Label { get; set; }
        public int Bearing { get; set; }
        public string Angular { get; set; }
        public string Shaft { get; set; }
        public string ShaftSide { get; set; }
        public string ComplianceStatus { get; set; }
        public long? Position { get; set; }
        public string Tags { get; set; }

        public double? VisualizationMinValue { get; set; }
        public double? VisualizationMaxValue { get; set; }

        public string Lubricant { get; set; }
        public double LubricantVolume { get; set; }
        public string LubricantUnit { get; set; }
        /// <summary>
        /// Not marked Ignore, so sqlite-net stores this nullable enum as its integer value.
        /// </summary>
        public MachineState? LubricationMachineState { get; set; }
        public string LubricateInstructions { get; set; }

        /// <summary>
        /// A list cannot be a column, so Answers is ignored and not persisted by this class.
        /// </summary>
        [Ignore]
        public List<string> Answers { get; set; }
        public string Unit { get; set; }
        public double FixedSpeedRPM { get; set; }
        public string CustomerAssetId { get; set; }
        [Indexed]
        public string RouteTemplateId { get; set; }
        [Indexed]
        public string FunctionalLocationId { get; set; }
        /// <summary>
        /// Indexed so queries can filter out unsupported nodes without scanning every row.
        /// </summary>
        [Indexed]
        public bool IsUnsupported { get; set; }
        [Indexed]
        public string LocationId { get; set; }
    }
}
