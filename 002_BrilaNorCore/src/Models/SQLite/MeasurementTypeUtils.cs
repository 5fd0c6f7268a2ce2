/*
 * Converts MeasurementType values to and from their stored snake_case strings through a pair of
 * dictionaries, and adds unit text, translated names and a quick collect sort order. StringValues
 * is the single mapping; EnumValues is derived from it, so ToString and TryParse stay consistent.
 * ToStringUnit and ToXString only cover the envelope, velocity, temperature and acceleration
 * types: the first throws for any other type and the second returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Models.SQLite
{
    public static class MeasurementTypeUtils
    {
        public static readonly string Acceleration = "acceleration";
        public static readonly string Compliance = "compliance";
        public static readonly string Media = "media";
        public static readonly string Envelope2 = "envelope_2";
        public static readonly string Envelope3 = "envelope_3";
        public static readonly string MultiChoice = "multi_choice";
        public static readonly string Numeric = "numeric";
        public static readonly string SingleChoice = "single_choice";
        public static readonly string Temperature = "temperature";
        public static readonly string Velocity = "velocity";
        public static readonly string Lubrication = "lubrication";
        /// <summary>
        /// Gram, Ounce and Cm3 have no entry in StringValues, so TryParse returns false for them
        /// and ToString never produces them.
        /// </summary>
        public static readonly string Gram = "gram";
        public static readonly string Ounce = "ounce";
        public static readonly string Cm3 = "cm3";

        /// <summary>
        /// Static initialisers run in textual order, so this dictionary must stay below the string
        /// fields it reads and above EnumValues, which is built from it.
        /// </summary>
        private static readonly Dictionary<MeasurementType, string> StringValues = new Dictionary<MeasurementType, string>
        {
            { MeasurementType.Acceleration, Acceleration},
            { MeasurementType.Compliance, Compliance},
            { MeasurementType.Envelope2, Envelope2},
            { MeasurementType.Envelope3, Envelope3},
            { MeasurementType.Media, Media},
            { MeasurementType.MultiChoice, MultiChoice},
            { MeasurementType.Numeric, Numeric},
            { MeasurementType.SingleChoice, SingleChoice},
            { MeasurementType.Temperature, Temperature},
            { MeasurementType.Velocity, Velocity},
            { MeasurementType.Lubrication, Lubrication}
        };

        /// <summary>
        /// ToDictionary throws on a repeated value, so each string in StringValues must be unique;
        /// lookups here are case-sensitive, so "Velocity" does not match "velocity".
        /// </summary>
        private static readonly Dictionary<string, MeasurementType> EnumValues = StringValues.ToDictionary(entry => entry.Value, entry => entry.Key);

        public static string ToStringUnit(MeasurementType type)
        {
            // Only these types have a unit; any other, such as Numeric or Compliance, throws
            // NotImplementedException.
            switch (type)
            {
                case MeasurementType.Envelope2:
                case MeasurementType.Envelope3:
                    return "gE";
                case MeasurementType.Velocity:
                    return "mm/s";
                case MeasurementType.Temperature:
                    return "C";
                case MeasurementType.Acceleration:
                    return "g";
                default:
                    throw new NotImplementedException();
            }
        }

        public static string ToString(MeasurementType enumValue)
        {
            // The indexer throws KeyNotFoundException for any type that has no entry in
            // StringValues.
            return StringValues[enumValue];
        }

        public static XString ToXString(this MeasurementType type)
        {
            // Types without a translation key return null, so callers must handle a null XString.
            switch (type)
            {
                case MeasurementType.Acceleration:
                    return TK.MeasurementTypes.Acceleration;
                case MeasurementType.Envelope2:
                    return TK.MeasurementTypes.EnvelopedAcceleration2;
                case MeasurementType.Envelope3:
                    return TK.MeasurementTypes.EnvelopedAcceleration3;
                case MeasurementType.Temperature:
                    return TK.MeasurementTypes.Temperature;
                case MeasurementType.Velocity:
                    return TK.MeasurementTypes.Velocity;
                default: 
                    return null;
            }
        }

        public static bool TryParse(string stringValue, out MeasurementType measurementType)
        {
            // Null or empty input returns false with Numeric as the out value; any other string
            // with no match returns false with the enum's default value.
            if (string.IsNullOrEmpty(stringValue))
            {
                measurementType = MeasurementType.Numeric;
                return false;
            }
            return EnumValues.TryGetValue(stringValue, out measurementType);
        }

        public static int CompareByQuickCollectOrder(MeasurementType m1, MeasurementType m2)
        {
            // Negative when m1 sorts first: Velocity (0), then Envelope3 (1), then every other
            // type (2). For example, Velocity against Acceleration gives 0 - 2 = -2, and two types
            // that both rank 2 compare as equal.
            return Order(m1) - Order(m2);
        }

        private static int Order(MeasurementType measurementType)
        {
            switch (measurementType)
            {
                case MeasurementType.Velocity:
                    return 0;
                case MeasurementType.Envelope3:
                    return 1;
                default:
                    return 2;
            }
        }
    }
}
