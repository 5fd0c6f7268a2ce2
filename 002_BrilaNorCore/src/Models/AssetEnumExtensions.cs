/*
 * Converts Criticality to its XString text, and parses a lowercase string back into a Criticality.
 */
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Models;

public static class AssetEnumExtensions
{
    /// <summary>
    /// Any value other than the three named ones gives null rather than a fallback text.
    /// </summary>
    public static XString ToXString(this Criticality c) =>
        c switch {
            Criticality.High => TK.Assets.High,
            Criticality.Medium => TK.Assets.Medium,
            Criticality.Low => TK.Assets.Low,
            _ => null
        };

    /// <summary>
    /// Matching is exact and case-sensitive, so "High", null or any other string becomes Low.
    /// </summary>
    public static Criticality ToCriticality(this string s) =>
        s switch {
            "high" => Criticality.High,
            "medium" => Criticality.Medium,
            _ => Criticality.Low
        };
}
