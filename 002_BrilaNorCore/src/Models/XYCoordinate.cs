/*
 * JSON-mapped XY coordinate: X and Y are written as "x" and "y", and Name is left out of JSON.
 * Reading goes through XYCoordinateValuesConverter, so non-numeric x or y values become 0.
 */
using System.Text.Json.Serialization;

namespace BrilaNor.Core.Models;

public class XYCoordinate : IXYCoordinate
{
    [JsonIgnore]
    public string Name { get; set; }

    [JsonPropertyName("x")]
    [JsonConverter(typeof(XYCoordinateValuesConverter))]
    public double X { get; set; }

    [JsonPropertyName("y")]
    [JsonConverter(typeof(XYCoordinateValuesConverter))]
    public double Y { get; set; }

    /// <summary>
    /// Copies only X and Y; Name is left null.
    /// </summary>
    internal static XYCoordinate FromInterface(IXYCoordinate value)
    {
        return new XYCoordinate
        {
            X = value.X,
            Y = value.Y
        };
    }

    /// <summary>
    /// An overload, not an override of object.Equals. It compares with exact ==, so 0.1 + 0.2 does
    /// not equal 0.3, and NaN never matches.
    /// </summary>
    public bool Equals(XYCoordinate coordinate)
    {
        return
            X == coordinate.X &&
            Y == coordinate.Y;
    }
}
