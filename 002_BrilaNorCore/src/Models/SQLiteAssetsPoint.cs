/*
 * Stores an ad hoc route point in adhoc_route_point, keeping its configuration, alarm threshold
 * and answers as JSON strings beside the inherited node columns. ToAssetsPointNode parses those
 * strings into an AdHocRoutePoint, and FromBusinessObject serialises them back, so the two methods
 * must copy the same fields to round-trip a point.
 */
using System.Collections.Generic;
using BrilaNor.Core.Models.SQLite;
using SQLite;
using Sensor.Sensors.QuickCollect;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Models
{
    [Table("adhoc_route_point")]
    public class SQLiteAssetsPoint : SQLiteHierarchyNodeInternal
    {
        /// <summary>
        /// JSON form of QuickCollectSensorSettings; null means the point has no configuration.
        /// </summary>
        public string Configuration { get; set; }
        /// <summary>
        /// JSON form of an AlarmThreshold; null means no threshold is set.
        /// </summary>
        public string AlarmThreshold { get; set; }
        /// <summary>
        /// JSON array of answer strings, turned into a List&lt;string&gt; when read.
        /// </summary>
        public string Answers { get; set; }
        public string MeasurementLocationCoordinateId { get; set; }

        public AdHocRoutePoint ToAssetsPointNode()
        {
            // Models.AlarmThreshold is written in full because the property AlarmThreshold on this
            // class has the same name as the type.
            var alarmThreshold = this.AlarmThreshold != null ? Models.AlarmThreshold.FromJson(this.AlarmThreshold) : null;
            var configuration = this.Configuration != null ? QuickCollectSensorSettings.FromJson(this.Configuration) : null;
            // A null JSON column gives a null property instead of a parse attempt, and the stored
            // Angular value becomes Orientation.
            AdHocRoutePoint assetsPointNode = new AdHocRoutePoint
            { 
                Id = this.Id, 
                Name = this.Name, 
                Label = this.Label, 
                ComplianceStatus = this.ComplianceStatus,
                Type = this.Type, 
                VisualizationType = this.VisualizationType, 
                VisualizationMaxValue = this.VisualizationMaxValue,
                VisualizationMinValue = this.VisualizationMinValue,
                QuickCollectTag = this.QuickCollectTag, 
                ParentId = this.ParentId, 
                Lubricant = this.Lubricant,
                LubricantVolume = this.LubricantVolume,
                LubricantUnit = this.LubricantUnit,
                LubricationMachineState = this.LubricationMachineState,
                LubricateInstructions = this.LubricateInstructions,
                Answers = this.Answers != null ? Json.Deserialize<List<string>>(this.Answers) : null,
                Unit = this.Unit,
                FixedSpeedRPM = this.FixedSpeedRPM,
                MeasurementType = this.MeasurementType,
                PointType = this.PointType,
                Configuration = configuration,
                AlarmThreshold = alarmThreshold,
                Position = this.Position,
                LocationId = this.LocationId,
                Bearing = this.Bearing,
                Orientation = this.Angular,
                Shaft = this.Shaft,
                ShaftSide = this.ShaftSide,
                MeasurementLocationCoordinateId = this.MeasurementLocationCoordinateId
            };
            return assetsPointNode;
        }

        /// <summary>
        /// Reverses ToAssetsPointNode: Answers, Configuration and AlarmThreshold are serialised to
        /// JSON, null stays null, and Orientation goes back into Angular. A field added to only one
        /// of the two methods is lost on a round trip.
        /// </summary>
        public static SQLiteAssetsPoint FromBusinessObject(AdHocRoutePoint node)
        {
            return new SQLiteAssetsPoint
            {
                Id = node.Id,
                Name = node.Name,
                Label = node.Label,
                ComplianceStatus = node.ComplianceStatus,
                Type = node.Type,
                VisualizationType = node.VisualizationType,
                VisualizationMaxValue = node.VisualizationMaxValue,
                VisualizationMinValue = node.VisualizationMinValue,
                QuickCollectTag = node.QuickCollectTag,
                ParentId = node.ParentId,
                Lubricant = node.Lubricant,
                LubricantVolume = node.LubricantVolume,
                LubricantUnit = node.LubricantUnit,
                LubricationMachineState = node.LubricationMachineState,
                LubricateInstructions = node.LubricateInstructions,
                Answers = node.Answers != null ? Json.Serialize(node.Answers) : null,
                Unit = node.Unit,
                FixedSpeedRPM = node.FixedSpeedRPM,
                Configuration = node.Configuration?.ToJson(),
                MeasurementType = node.MeasurementType,
                AlarmThreshold = node.AlarmThreshold?.ToJson(),
                PointType = node.PointType,
                Position = node.Position,
                LocationId = node.LocationId,
                Shaft = node.Shaft,
                ShaftSide = node.ShaftSide,
                Angular = node.Orientation,
                Bearing = node.Bearing,
                MeasurementLocationCoordinateId = node.MeasurementLocationCoordinateId
            };
        }
    }
}
