using BrilaNor.Core.Models;
using System.Reflection;
using System.Text.RegularExpressions;

namespace BrilaNor.Core.Data.Repository;

/// <summary>
/// Generates a resonable node name for a quick collect object, based on attributes of the nodes
/// present on it.
/// </summary>
public static class QuickCollectNodeLabelUtils {
    private static readonly PropertyInfo NameProperty = typeof(INode).GetProperty("Name");
    private static readonly PropertyInfo AngularProperty = typeof(INode).GetProperty("Angular");
    private static readonly PropertyInfo BearingProperty = typeof(INode).GetProperty("Bearing");
    private static readonly PropertyInfo ShaftProperty = typeof(INode).GetProperty("Shaft");
    private static readonly PropertyInfo ShaftSideProperty = typeof(INode).GetProperty("ShaftSide");

    /// <summary>
    /// Uses the common name of the nodes if there is one, otherwise tries to create a human
    /// readable string based off the "Bearing", "Angular", "Shaft" and "Shaft Side" properties
    /// of the node collection, or else from the node names.
    /// </summary>
    public static string CommonQuickCollectNodeName(params INode[] nodes) {
        // Tries each rule in order and returns the first that yields a name, or null if none does.
        return IdenticalName(nodes) ??
            FormalBearingNameByProperties(nodes) ??
            FormalBearingNameByParsing(nodes);
    }

    /// <summary>
    /// Needs exactly one distinct bearing, angular and shaft side value; the shaft is included only
    /// when it too is the same for all nodes.
    /// </summary>
    static string FormalBearingNameByProperties(IEnumerable<INode> nodes) {
        var hasShaft = TryGetDistinctProperty<string>(nodes, ShaftProperty, out var shaft);
        if (TryGetDistinctProperty<int>(nodes, BearingProperty, out var bearing) &&
            TryGetDistinctProperty<string>(nodes, AngularProperty, out var angular) &&
            TryGetDistinctProperty<string>(nodes, ShaftSideProperty, out var shaftSide)) {
            // E.g. bearing 1, angular "horizontal", shaft "A", side "de" gives "01H A DE".
            return hasShaft ?
                $"{bearing:D2}{angular.Substring(0, 1).ToUpper()} {shaft} {shaftSide.ToUpper()}" :
                $"{bearing:D2}{angular.Substring(0, 1).ToUpper()} {shaftSide.ToUpper()}";
        }
        return null;
    }

    static string FormalBearingNameByParsing(IEnumerable<INode> nodes) {
        // Takes the bearing number and direction letter from the start of each name and the side
        // from its end, e.g. "1H Motor DE" gives "1H DE".
        var angularPart = TryMatchNameDistinct(@"^(\d+[AHRV])", nodes);
        var sidePart = TryMatchNameDistinct(@"(DE|NDE)$", nodes);
        if (angularPart == null || sidePart == null) {
            return null;
        }
        return $"{angularPart} {sidePart}";
    }

    /// <summary>
    /// Nulls and empty strings are ignored, so nodes without the value do not block a match;
    /// succeeds only with exactly one distinct value left.
    /// </summary>
    static bool TryGetDistinctProperty<T>(IEnumerable<INode> nodes, PropertyInfo p, out T result) {
        var distinctValues = nodes
            .Select(node => p.GetValue(node))        // Select property
            .Where(prop => prop != null)             // Drop null values
            .Where(prop => !(prop is string s && s.Length == 0))       // Drop empty strings
            .Distinct()                              // Distinct
            .Cast<T>().ToList();                 // Cast to T as list

        if (distinctValues.Count == 1) {
            result = distinctValues[0];
            return true;
        }
        result = default;
        return false;

    }

    static string TryMatchNameDistinct(string regex, IEnumerable<INode> nodes) {
        var distinctNames = nodes
            .Select(node => FirstMatchOrNull(node?.Name?.Trim(), @regex)) // Try match name
            .Where(match => match != null) // Drop null values
            .Distinct()                // Distinct
            .ToList();                 // As list

        if (distinctNames.Count != 1) {
            return null;
        }
        return distinctNames[0];
    }

    static string IdenticalName(IEnumerable<INode> nodes) {
        if (!TryGetDistinctProperty<string>(nodes, NameProperty, out var name)) {
            return null;
        }
        return name;
    }

    static string FirstMatchOrNull(string input, string regex) {
        if (input == null) {
            return null;
        }
        var r = new Regex(@regex);
        var m = r.Match(input);
        // Returns the first capture group, so each pattern must contain one.
        if (!m.Success || m.Groups.Count <= 1) {
            return null;
        }
        return m.Groups[1].Value;

    }
}
