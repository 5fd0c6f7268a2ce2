/*
 * JSON converter for coordinate doubles: number tokens are read as doubles, and any other token
 * reads as 0. Writing always emits a plain JSON number.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BrilaNor.Core.Models;

public class XYCoordinateValuesConverter : JsonConverter<double>
{
    public override double Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Example: "x": "2.5" or "x": null both read as 0 rather than failing.
        if (reader.TokenType != JsonTokenType.Number)
        {
            return 0;
        }

        return reader.GetDouble();
    }

    public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options)
    {
        writer.WriteNumberValue(value);
    }
}
