/*
 * Converts PointType values to and from their stored snake_case strings; the reverse dictionary is
 * built from the forward one, so every listed type round-trips.
 */
using System.Collections.Generic;
using System.Linq;
using Sensor;

namespace BrilaNor.Core.Models.SQLite
{
    public static class PointTypeUtils
    {
        public const string InspectionPoint = "inspection_point";
        public const string LubricationPoint = "lubrication_point";
        public const string MeasurementPoint = "measurement_point";
        
        private static readonly Dictionary<PointType, string> StringValues = new Dictionary<PointType, string>
        {
            { PointType.InspectionPoint, InspectionPoint },
            { PointType.MeasurementPoint, MeasurementPoint },
            { PointType.LubricationPoint, LubricationPoint }
        };

        private static readonly Dictionary<string, PointType> EnumValues = StringValues.ToDictionary(entry => entry.Value, entry => entry.Key);

        public static string ToString(PointType enumValue)
        {
            // Throws KeyNotFoundException for a PointType that has no entry in StringValues.
            return StringValues[enumValue];
        }

        public static bool TryParse(string stringValue, out PointType pointType)
        {
            // Null is handled first because Dictionary.TryGetValue throws on a null key; it
            // returns false with InspectionPoint as the out value.
            if(stringValue == null)
            {
                pointType = PointType.InspectionPoint;
                return false;
            }

            return EnumValues.TryGetValue(stringValue, out pointType);
        }
    }
}
