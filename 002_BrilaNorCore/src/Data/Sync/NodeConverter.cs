/*
 * Copies the fields of an ad hoc route point or an ad hoc measurement location onto an existing
 * INode. Each method also sets the node type. Members of the target that a method does not assign
 * keep the value they already had, so the caller decides what state the node starts in.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.Data.Sync
{
    public static class NodeConverter
    {
        /// <summary>
        /// Overwrites identity, placement, lubrication, visualization and location fields on the
        /// target and marks it as a point node.
        /// </summary>
        public static void CopyPointNode(AdHocRoutePoint from, INode to)
        {
            to.Id = from.Id;
            to.Name = from.Name;
            to.Label = from.Label;
            to.Bearing = from.Bearing;
            // The source's Orientation value is stored in the node's Angular member.
            to.Angular = from.Orientation;
            to.Shaft = from.Shaft;
            to.ShaftSide = from.ShaftSide;
            to.QuickCollectTag = from.QuickCollectTag;
            to.ParentId = from.ParentId;

            to.Type = NodeType.Point;
            to.PointType = from.PointType;
            to.MeasurementType = from.MeasurementType;
            to.LubricantVolume = from.LubricantVolume;
            to.Lubricant = from.Lubricant;
            to.LubricantUnit = from.LubricantUnit;
            to.LubricateInstructions = from.LubricateInstructions;
            to.LubricationMachineState = from.LubricationMachineState;
            to.FixedSpeedRPM = from.FixedSpeedRPM;
            to.Answers = from.Answers;
            to.Unit = from.Unit;
            to.VisualizationType = from.VisualizationType;
            to.VisualizationMinValue = from.VisualizationMinValue;
            to.VisualizationMaxValue = from.VisualizationMaxValue;
            to.LocationId = from.LocationId;
        }

        /// <summary>
        /// Sets only identity, the two text fields, speed and shaft, and marks the target as a
        /// measurement location; other node members are left untouched.
        /// </summary>
        public static void CopyMeasurementLocationNode(AdHocRouteMeasurementLocation from, INode to)
        {
            to.Id = from.Id;
            to.ParentId = from.ParentId;
            // The two text fields are swapped: the source Description goes into the node Label and
            // the source Label into the node Name.
            to.Label = from.Description;
            to.Name = from.Label;

            to.Type = NodeType.MeasurementLocation;
            // The location's Rpm becomes the node's fixed speed and ShaftId becomes the node's
            // Shaft.
            to.FixedSpeedRPM = from.Rpm;
            to.Shaft = from.ShaftId;
        }
    }
}
