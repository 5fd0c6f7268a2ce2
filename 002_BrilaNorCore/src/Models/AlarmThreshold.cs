/*
 * Models alarm limits for one node. AlarmThreshold holds up to four optional bounds, a threshold
 * type and inspection choices, and converts to and from JSON through Json. GetAllThresholds yields
 * whichever bounds are set, in the order OuterHigh, InnerHigh, InnerLow, OuterLow. AlarmRanges
 * keeps only the four bounds: FromAlarm copies them out of a threshold, IsSet reports whether any
 * of them is present, and Copy clones them.
 */
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Models;

public class AlarmThreshold()
{
    public string NodeID { get; set; } = null; // Either MeasurementLocation ID or Point ID

    /// <summary>
    /// A threshold built in code without a type set starts as OVERALL_OUT_OF_WINDOW.
    /// </summary>
    public ThresholdType Type { get; set; } = ThresholdType.OVERALL_OUT_OF_WINDOW;

    public double? OuterHigh { get; set; }

    public double? InnerHigh { get; set; }

    public double? InnerLow { get; set; }

    public double? OuterLow { get; set; }

    public List<InspectionChoice> Choices { get; set; }

    public string ToJson() => Json.Serialize(this);

    public static AlarmThreshold FromJson(string jsonString) => Json.Deserialize<AlarmThreshold>(jsonString);
}

public static class AlarmThresholdRange
{
    /// <summary>
    /// The sequence is lazy: the bounds are read when it is enumerated, not when this is called.
    /// With all four bounds null it yields nothing, and a threshold with only InnerLow = 2 and
    /// OuterLow = 1 yields 2, then 1.
    /// </summary>
    public static IEnumerable<double> GetAllThresholds(this AlarmThreshold alarmThreshold)
    {
        double value;
        if (alarmThreshold.OuterHigh is not null)
        {
            value = (double) alarmThreshold.OuterHigh;
            yield return value;
        }

        if (alarmThreshold.InnerHigh is not null)
        {
            value = (double) alarmThreshold.InnerHigh;
            yield return value;
        }

        if (alarmThreshold.InnerLow is not null)
        {
            value = (double) alarmThreshold.InnerLow;
            yield return value;
        }

        if (alarmThreshold.OuterLow is not null)
        {
            value = (double) alarmThreshold.OuterLow;
            yield return value;
        }
    }
}

public class AlarmRanges
{
    public double? OuterHigh { get; set; }

    public double? InnerHigh { get; set; }

    public double? InnerLow { get; set; }

    public double? OuterLow { get; set; }

    /// <summary>
    /// True as soon as any one of the four bounds is non-null, whatever its value.
    /// </summary>
    public bool IsSet() => OuterHigh != null ||
                           OuterLow != null ||
                           InnerLow != null ||
                           InnerHigh != null;

    /// <summary>
    /// Every member is a nullable double, so the shallow MemberwiseClone already gives a fully
    /// independent copy.
    /// </summary>
    public AlarmRanges Copy() => (AlarmRanges)MemberwiseClone();
}

public static class AlarmExtensions
{
    public static AlarmRanges FromAlarm(this AlarmThreshold alarm) => new() {
        OuterHigh = alarm.OuterHigh,
        OuterLow = alarm.OuterLow,
        InnerHigh = alarm.InnerHigh,
        InnerLow = alarm.InnerLow
    };
}
