namespace BrilaNor.Core.Models;

using System.Collections.Generic;
using BrilaNor.Core.Models.SQLite;

/// <summary>
/// One node of the plant hierarchy, from company down to measurement location; many fields only
/// apply to some node and point types.
/// </summary>
public interface INode
{
    public string Id { get; set; }
    string Name { get; set; }
    string Label { get; set; }
    string ComplianceStatus { get; set; }
    /// <summary>
    /// Null for nodes that are not points, as are PointType and the visualization fields.
    /// </summary>
    MeasurementType? MeasurementType { get; set; }
    NodeType Type { get; set; }
    PointType? PointType { get; set; }
    int Bearing { get; set; }
    string Angular { get; set; }
    string Shaft { get; set; }
    string ShaftSide { get; set; }
    string Tags { get; set; }
    VisualizationType? VisualizationType { get; set; }
    /// <summary>
    /// The min and max bound the gauge chosen by VisualizationType and are null when no
    /// visualization is set.
    /// </summary>
    double? VisualizationMinValue { get; set; }
    double? VisualizationMaxValue { get; set; }
    string QuickCollectTag { get; set; }
    string ParentId { get; set; }

    /// <summary>
    /// Special fields for lubrication point
    /// </summary>
    string Lubricant { get; set; }

    /// <summary>
    /// Read together with LubricantUnit; the number alone has no unit.
    /// </summary>
    double LubricantVolume { get; set; }

    string LubricantUnit { get; set; }

    MachineState? LubricationMachineState { get; set; }

    string LubricateInstructions { get; set; }

    /// <summary>
    /// Special fields for multichoice point
    /// </summary>
    List<string> Answers { get; set; }

    /// <summary>
    /// Special fields for numeric point and vibration point
    /// </summary>
    string Unit { get; set; }

    /// <summary>
    /// Fixed Speed in RPM (for Numeric point and Signature point)
    /// </summary>
    double FixedSpeedRPM { get; set; }

    string FunctionalLocationId { get; set; }

    /// <summary>
    /// Set for points this app cannot collect, so views can warn instead of opening them.
    /// </summary>
    bool IsUnsupported { get; set; }

    public string LocationId { get; set; }
}
