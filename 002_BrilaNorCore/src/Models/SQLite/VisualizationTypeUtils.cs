/*
 * Maps VisualizationType values to their stored text and back. The reverse map is built from the
 * forward one, so adding a value to StringValues makes it parseable too.
 */
using static System.Net.WebRequestMethods;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrilaNor.Core.Models.SQLite
{
    public static class VisualizationTypeUtils
    {
        private const string LevelGauge = "VISUALIZATION_LEVEL_GAUGE";
        private const string CircularGauge = "VISUALIZATION_CIRCULAR_GAUGE";

        private static readonly Dictionary<VisualizationType, string> StringValues = new Dictionary<VisualizationType, string>
        {
            { VisualizationType.CircularGauge, CircularGauge},
            { VisualizationType.LevelGauge, LevelGauge},
        };
        /// <summary>
        /// ToDictionary throws at type initialisation if two enum values ever share a string.
        /// </summary>
        private static readonly Dictionary<string, VisualizationType> EnumValues = StringValues.ToDictionary(entry => entry.Value, entry => entry.Key);

        public static string ToString(VisualizationType enumValue)
        {
            // Throws KeyNotFoundException for an enum value missing from StringValues.
            return StringValues[enumValue];
        }

        /// <summary>
        /// Input is upper-cased, so "visualization_level_gauge" parses to LevelGauge. Null or empty
        /// text sets CircularGauge and returns false. Unknown text returns false with the out value
        /// set to default(VisualizationType).
        /// </summary>
        public static bool TryParse(string stringValue, out VisualizationType measurementType)
        {
            if (string.IsNullOrEmpty(stringValue))
            {
                measurementType = VisualizationType.CircularGauge;
                return false;
            }
            return EnumValues.TryGetValue(stringValue.ToUpper(), out measurementType);
        }
    }
}
