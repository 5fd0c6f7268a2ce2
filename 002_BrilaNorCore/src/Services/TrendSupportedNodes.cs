/*
 * Extension methods that decide whether a node, or a measurement location grouping several nodes,
 * can show a trend.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.ViewHelpers;

namespace BrilaNor.Core.Services
{
    public static class TrendSupportedNodes
    {
        private static readonly HashSet<MeasurementType> SupportedMeasurementTypes = new HashSet<MeasurementType>
        {
            MeasurementType.Acceleration,
            MeasurementType.Envelope2,
            MeasurementType.Envelope3,
            MeasurementType.Numeric,
            MeasurementType.Temperature,
            MeasurementType.Velocity,
        };

        /// <summary>
        /// A location qualifies when any of its nodes does; an empty Nodes collection yields false.
        /// </summary>
        public static bool IsTrendSupported(this MultiNode measurementLocation) =>
            measurementLocation.Nodes.Any(node => node.IsTrendSupported());

        public static bool IsTrendSupported(this INode node)
        {
            // Lubrication points qualify regardless of measurement type; other nodes need a type
            // in the set, and a null type returns false.
            if (node.PointType == PointType.LubricationPoint)
                return true;
            else if (node.MeasurementType != null)
                return SupportedMeasurementTypes.Contains((MeasurementType)node.MeasurementType);

            return false;
        }
    }
}
