/*
 * Stores one alarm threshold per node and route template in alarm_thresholds and converts it to
 * and from AlarmThreshold. Choices are marked Ignore, so this table holds only the four bounds and
 * the type.
 */
using System.Linq;
using SQLite;
using BrilaNor.Core.Models.Enums;
using System.Collections.Generic;

namespace BrilaNor.Core.Models.SQLite
{
    [Table("alarm_thresholds")]
    public class SQLiteAlarmThreshold
    {
        [Indexed]
        public string NodeID { get; set; }
        [Indexed]
        public string RouteTemplateId { get; set; }
        public ThresholdType Type { get; set; }
        [Ignore]
        public List<SQLiteInspectionChoice> Choices { get; set; }
        /// <summary>
        /// Creates a new AlarmThreshold on each read; null Choices stays null instead of becoming
        /// an empty list.
        /// </summary>
        public AlarmThreshold BusinessObject => new AlarmThreshold {
            NodeID = NodeID,
            Type = Type,
            OuterHigh = OuterHigh,
            InnerHigh = InnerHigh,
            InnerLow = InnerLow,
            OuterLow = OuterLow,
            Choices = Choices?.Select(choice => choice.BusinessObject).ToList()
        };

        /// <summary>
        /// The same routeTemplateId is passed to every converted choice, so a threshold and its
        /// choices carry one template id.
        /// </summary>
        public static SQLiteAlarmThreshold FromBusinessObject(AlarmThreshold alarmThreshold, string routeTemplateId)
        {
            return new SQLiteAlarmThreshold {
                NodeID = alarmThreshold.NodeID,
                RouteTemplateId = routeTemplateId,
                Type = alarmThreshold.Type,
                OuterHigh = alarmThreshold.OuterHigh,
                InnerHigh = alarmThreshold.InnerHigh,
                InnerLow = alarmThreshold.InnerLow,
                OuterLow = alarmThreshold.OuterLow,
                Choices = alarmThreshold.Choices?.Select(choice => SQLiteInspectionChoice.FromBusinessObject(choice, routeTemplateId)).ToList()
            };
        }

        /// <summary>
        /// An unset high bound defaults to double.MaxValue and an unset low bound to
        /// double.MinValue, the far ends of the double range.
        /// </summary>
        public double? OuterHigh { get; set; } = double.MaxValue;
        public double? InnerHigh { get; set; } = double.MaxValue;
        public double? InnerLow { get; set; } = double.MinValue;
        public double? OuterLow { get; set; } = double.MinValue;
    }
}
