/*
 * Builds the colored bands drawn on a gauge scale. For in-window or out-of-window alarm
 * thresholds, it turns up to four alarm limits into as many as five bands between the scale's
 * minimum and maximum. Otherwise it returns a single grey band from min to max, or no band when
 * either end is missing. A missing scale end is taken from the outermost alarm limit present, and
 * NonEmptyRange drops any band with a null end or equal ends.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Services.Alarm;
using SkiaSharp;

namespace BrilaNor.Core.Utils;

public static class GaugeRanges
{
    public static List<GaugeRange> Ranges(AlarmThreshold alarmThreshold, double? minValue, double? maxValue)
    {
        // The null-conditional check lets a null threshold fall through to the plain min/max band
        // instead of throwing.
        if (alarmThreshold?.Type == ThresholdType.OVERALL_IN_WINDOW)
            return AlarmLevelRanges(AlarmStatusUtils.RangeFromAlarmThreshold(alarmThreshold), RangeColors.InWindow, minValue, maxValue);

        if (alarmThreshold?.Type == ThresholdType.OVERALL_OUT_OF_WINDOW)
            return AlarmLevelRanges(AlarmStatusUtils.RangeFromAlarmThreshold(alarmThreshold), RangeColors.OutOfWindow, minValue, maxValue);

        if (minValue is double minValueDouble && maxValue is double maxValueDouble)
            return MinMaxRange(minValueDouble, maxValueDouble);

        return new List<GaugeRange>();
    }

    private static List<GaugeRange> MinMaxRange(double minValue, double maxValue)
    {
        List<GaugeRange> ranges = new();

        if (NonEmptyRange(minValue, maxValue, "#e3e3e3", out var range))
            ranges.Add(range);

        return ranges;
    }

    private static List<GaugeRange> AlarmLevelRanges(AlarmRanges? ranges, RangeColors colors, double? minValue, double? maxValue)
    {
        var validator = new ThresholdValidator { MinValue = minValue, MaxValue = maxValue };
        double? outerHigh = validator.Validate(ranges?.OuterHigh);
        double? innerHigh = validator.Validate(ranges?.InnerHigh);
        double? innerLow = validator.Validate(ranges?.InnerLow);
        double? outerLow = validator.Validate(ranges?.OuterLow);

        // Example: with no maxValue, outerHigh null and innerHigh 80, the scale top becomes 80,
        // the highest limit present.
        if (maxValue is null)
            maxValue = outerHigh ?? innerHigh ?? innerLow ?? outerLow;

        if (minValue is null)
            minValue = outerLow ?? innerLow ?? innerHigh ?? outerHigh;

        if (maxValue is double maxValueDouble && minValue is double minValueDouble)
            return NonEmptyRanges(outerHigh, innerHigh, innerLow, outerLow, minValueDouble, maxValueDouble, colors);

        return new List<GaugeRange>();
    }

    private static List<GaugeRange> NonEmptyRanges(double? outerHigh, double? innerHigh, double? innerLow, double? outerLow,
        double minValue, double maxValue, RangeColors colors)
    {
        List<GaugeRange> ranges = new();

        // Bands run from top to bottom, and each missing limit falls back to the next limit
        // outward or to the scale end, so adjacent bands share edges. Example: with min 0, max
        // 100, outerHigh null, innerHigh 80, innerLow 20 and outerLow 10, the first band is
        // skipped because outerHigh is null. The remaining bands are 80–100, 20–80, 10–20 and
        // 0–10.
        if (NonEmptyRange(outerHigh, maxValue, colors.OuterHigh, out var range1))
            ranges.Add(range1);

        if (NonEmptyRange(innerHigh, outerHigh ?? maxValue, colors.InnerHigh, out var range2))
            ranges.Add(range2);

        if (NonEmptyRange(innerLow ?? outerLow ?? minValue, innerHigh ?? outerHigh ?? maxValue, colors.Middle, out var range3))
            ranges.Add(range3);

        if (NonEmptyRange(outerLow ?? minValue, innerLow, colors.InnerLow, out var range4))
            ranges.Add(range4);

        if (NonEmptyRange(minValue, outerLow, colors.OuterLow, out var range5))
            ranges.Add(range5);

        return ranges;
    }

    private static bool NonEmptyRange(double? from, double? to, string color, out GaugeRange range)
    {
        // Only zero-width bands are dropped. A band whose start lies above its end is still
        // returned.
        if (from is double fromValue && to is double toValue && !fromValue.Equals(toValue))
        {
            range = new GaugeRange { Start = fromValue, End = toValue, Color = SKColor.Parse(color) };
            return true;
        }

        range = null;
        return false;
    }
}
