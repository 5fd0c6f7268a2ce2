/*
 * Converts NodeType values to and from their stored snake_case strings through a fixed dictionary
 * and a reverse lookup built from it, so every type listed can be both written and parsed back.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrilaNor.Core.Models.SQLite
{
    public static class NodeTypeUtils
    {
        private const string Asset = "asset";
        private const string Company = "company";
        private const string Site = "site";
        private const string Plant = "plant";
        private const string System = "system";
        private const string FunctionalLocation = "functional_location";
        private const string Point = "point";
        private const string MeasurementLocation = "measurement_location";

        private static readonly Dictionary<NodeType, string> StringValues = new Dictionary<NodeType, string>
        {
            { NodeType.Asset, Asset },
            { NodeType.Company, Company },
            { NodeType.Site, Site },
            { NodeType.Plant, Plant },
            { NodeType.System, System },
            { NodeType.FunctionalLocation, FunctionalLocation },
            { NodeType.Point, Point },
            { NodeType.MeasurementLocation, MeasurementLocation }
        };

        /// <summary>
        /// Built from StringValues, so each string must be unique or ToDictionary throws during
        /// static initialisation.
        /// </summary>
        private static readonly Dictionary<string, NodeType> EnumValues  = StringValues.ToDictionary(entry => entry.Value, entry => entry.Key);

        public static string ToString(NodeType enumValue)
        {
            // Throws KeyNotFoundException for any NodeType without an entry in StringValues.
            return StringValues[enumValue];
        }

        public static bool TryParse(string stringValue, out NodeType measurementType)
        {
            // Matching is exact and case-sensitive; there is no null guard, so a null string makes
            // the dictionary throw ArgumentNullException instead of returning false.
            return EnumValues.TryGetValue(stringValue, out measurementType);
        }
    }
}
