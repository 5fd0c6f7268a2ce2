using System;
using System.Collections.Generic;
using System.Linq;
using BrilaNor.Core.Api.AdditionalFiles;
using BrilaNor.Core.Api.AssetImage;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using Sensor.Sensors.QuickCollect;

namespace BrilaNor.Core.Api.GraphQL
{
    /// <summary>
    /// A hierarchy node: functional location, asset, measurement location or point. Label is the
    /// node's name and Description its label text; Type is the wire type ("asset",
    /// "inspection_point", ...).
    /// </summary>
    public class GraphQLNodeV2
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string Type { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string CreatedAt { get; set; }
        /// <summary>
        /// "high", "medium" or "low" for assets.
        /// </summary>
        public string Criticality { get; set; }
        public string Orientation { get; set; }
        public long? Position { get; set; }
        public List<GraphQLShaft> Shafts { get; set; }
        public string MeasurementType { get; set; }
        public string InspectionType { get; set; }
        public string Unit { get; set; }
        public List<GraphQLChoice> Choices { get; set; }
        public GraphQLVisualization Visualization { get; set; } = new();
        public GraphQLAlarm Alarm { get; set; }
        public GraphQLLubricantQuantity LubricantQuantity { get; set; }
        public string Lubricant { get; set; }
        public string LubricateInstructions { get; set; }
        /// <summary>
        /// "must_be_off" or "must_be_on".
        /// </summary>
        public string LubricationActivityAssetState { get; set; }
        public List<GraphQLMetadata> Metadata { get; set; } = new();
        public GraphQLConfig Config { get; set; }
        /// <summary>
        /// Reference image of an asset; null when it has none.
        /// </summary>
        public Thing AssetImage { get; set; }
        public List<AdditionalFile> AdditionalFiles { get; set; }

        /// <summary>
        /// The measurement type, or the inspection type when there is none.
        /// </summary>
        private string PointMeasurementType => string.IsNullOrEmpty(MeasurementType) ? InspectionType : MeasurementType;

        public bool IsPoint() => PointTypeUtils.TryParse(Type, out _);

        /// <summary>
        /// Lubrication points need no measurement type; other points need one that parses.
        /// </summary>
        public bool HasValidPointMeasurementType() =>
            (PointTypeUtils.TryParse(Type, out var pointType) && pointType == PointType.LubricationPoint)
            || MeasurementTypeUtils.TryParse(PointMeasurementType, out _);

        public AssetImageInfo GetAssetImageInfo() => new()
        {
            NodeID = Id,
            FileID = AssetImage.FileId,
            LastModified = AssetImage.LastModified,
            ImageUrl = AssetImage.ContentUrl,
            MetaData = AssetImage.Metadata
        };

        /// <summary>
        /// The files are changed in place to carry this node's id and the BrilaNorInfo tag.
        /// </summary>
        public IEnumerable<AdditionalFile> GetAdditionalFiles() =>
            AdditionalFiles?.Select(file =>
            {
                file.NodeId = Id;
                file.Tags = AdditionalFileTypes.BrilaNorInfo;
                return file;
            }) ?? Enumerable.Empty<AdditionalFile>();

        /// <summary>
        /// The threshold type is read by name (NONE when missing or unknown); each choice carries
        /// the alarm status its answer gives.
        /// </summary>
        public AlarmThreshold ToAlarmThreshold() => new()
        {
            NodeID = Id,
            Type = Enum.TryParse(Alarm?.Type, out ThresholdType type) ? type : ThresholdType.NONE,
            OuterHigh = Alarm?.OuterHigh,
            InnerHigh = Alarm?.InnerHigh,
            InnerLow = Alarm?.InnerLow,
            OuterLow = Alarm?.OuterLow,
            Choices = Choices?.Select(choice => new InspectionChoice
            {
                NodeID = Id,
                Answer = choice.Answer,
                Instruction = choice.Instruction,
                Status = Enum.TryParse(choice.Status, out AlarmStatus status) ? status : AlarmStatus.NOT_CONFIGURED
            }).ToList()
        };

        public FunctionalLocation ToFunctionalLocation() => new()
        {
            Id = Id,
            Name = Label,
            Description = Description
        };

        public AdHocRouteAsset ToAsset() => new()
        {
            Id = Id,
            ParentId = ParentId,
            NodeType = NodeType.Asset,
            CreatedAt = CreatedAt,
            Label = Label,
            Description = Description,
            Position = Position?.ToString(),
            Criticality = Criticality?.ToCriticality()
        };

        /// <summary>
        /// Speed and shaft come from the first shaft; 0 rpm without one.
        /// </summary>
        public AdHocRouteMeasurementLocation ToMeasurementLocation() => new()
        {
            Id = Id,
            ParentId = ParentId,
            Label = Label,
            Description = Description,
            Position = Position,
            Rpm = Shafts?.FirstOrDefault()?.Rpm ?? 0,
            ShaftId = Shafts?.FirstOrDefault()?.Id
        };

        /// <summary>
        /// measurementLocation is the parent measurement location, or null when the parent is
        /// not one; a point under a measurement location takes its id and position.
        /// </summary>
        public AdHocRoutePoint ToPoint((string Id, long? Position)? measurementLocation)
        {
            PointTypeUtils.TryParse(Type, out var pointType);
            var shaft = Shafts?.FirstOrDefault();
            return new AdHocRoutePoint
            {
                Id = Id,
                ParentId = ParentId,
                Name = Label,
                Label = Description,
                Type = NodeType.Point,
                PointType = pointType,
                MeasurementType = MeasurementTypeUtils.TryParse(PointMeasurementType, out var measurementType) ? measurementType : null,
                Unit = Unit,
                Answers = Choices?.Select(choice => choice.Answer).ToList(),
                VisualizationType = VisualizationTypeUtils.TryParse(Visualization.Type, out var visualizationType) ? visualizationType : null,
                VisualizationMinValue = Visualization.MinValue,
                VisualizationMaxValue = Visualization.MaxValue,
                Lubricant = Lubricant,
                LubricantVolume = LubricantQuantity?.Value ?? 0,
                LubricantUnit = LubricantQuantity?.Unit,
                LubricationMachineState = MachineStateConverter.Parse(LubricationActivityAssetState),
                LubricateInstructions = LubricateInstructions,
                QuickCollectTag = Metadata.FirstOrDefault(m => m.Key.StartsWith("__quickCollect_point-", StringComparison.Ordinal))?.Key,
                Orientation = Orientation,
                Shaft = shaft?.Id,
                FixedSpeedRPM = shaft?.Rpm ?? 0,
                Position = measurementLocation.HasValue ? measurementLocation.Value.Position : Position,
                LocationId = measurementLocation?.Id,
                AlarmThreshold = ToAlarmThreshold(),
                Configuration = Config?.ToSensorSettings(Id)
            };
        }
    }

    public class GraphQLShaft
    {
        public string Id { get; set; }
        public double Rpm { get; set; }
    }

    /// <summary>
    /// A possible answer; Status is the AlarmStatus name the answer gives and Instruction what to
    /// do then.
    /// </summary>
    public class GraphQLChoice
    {
        public string Answer { get; set; }
        public string? Instruction { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Type is e.g. "VISUALIZATION_LEVEL_GAUGE".
    /// </summary>
    public class GraphQLVisualization
    {
        public string Type { get; set; }
        public double? MinValue { get; set; }
        public double? MaxValue { get; set; }
    }

    /// <summary>
    /// Alarm limits of a point; Type is a ThresholdType name.
    /// </summary>
    public class GraphQLAlarm
    {
        public string Type { get; set; }
        public double? OuterHigh { get; set; }
        public double? InnerHigh { get; set; }
        public double? InnerLow { get; set; }
        public double? OuterLow { get; set; }
    }

    public class GraphQLLubricantQuantity
    {
        public double? Value { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>
    /// Sensor configuration of a point: the fields of QuickCollectSensorSettings.
    /// ExternalSensorUsage is e.g. "ExternalSensorUsage_ENABLED".
    /// </summary>
    public class GraphQLConfig : QuickCollectSensorSettings
    {
        public QuickCollectSensorSettings? ToSensorSettings(string pointId)
        {
            PointId = pointId;
            return this;
        }
    }
}
