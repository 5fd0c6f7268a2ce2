/*
 * Grades a measured value against an alarm threshold's four bounds, choosing the rules by
 * threshold type. Any type other than the two window types is NOT_CONFIGURED.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;

namespace BrilaNor.Core.Services.Alarm;

public static class AlarmStatusUtils
{
    public static AlarmRanges RangeFromAlarmThreshold(this AlarmThreshold alarmThreshold)
    {
        return new AlarmRanges
        {
            OuterHigh = alarmThreshold.OuterHigh,
            InnerHigh = alarmThreshold.InnerHigh,
            OuterLow = alarmThreshold.OuterLow,
            InnerLow = alarmThreshold.InnerLow
        };
    }

    public static AlarmStatus GetAlarmStatus(this AlarmThreshold alarmThreshold, double value)
    {
        return alarmThreshold.Type switch
        {
            ThresholdType.OVERALL_IN_WINDOW => AlarmStatusInWindow(RangeFromAlarmThreshold(alarmThreshold), value),
            ThresholdType.OVERALL_OUT_OF_WINDOW => AlarmStatusOutOfWindow(RangeFromAlarmThreshold(alarmThreshold),
                value),
            _ => AlarmStatus.NOT_CONFIGURED
        };
    }

    /// <summary>
    /// Severity rises toward the middle. A value at or beyond an outer bound is GOOD, a value at or
    /// beyond an inner bound is ALERT, and a value strictly inside both inner bounds is DANGER. A
    /// null bound compares false, so it never triggers.
    /// </summary>
    private static AlarmStatus AlarmStatusInWindow(AlarmRanges ranges, double value)
    {
        if (ranges.OuterHigh <= value || ranges.OuterLow >= value)
        {
            return AlarmStatus.GOOD;
        }

        if (ranges.InnerHigh <= value || ranges.InnerLow >= value)
        {
            return AlarmStatus.ALERT;
        }

        return AlarmStatus.DANGER;
    }

    /// <summary>
    /// This is the inverse grading. With InnerHigh 5, OuterHigh 10 and no low bounds, 7 is ALERT,
    /// 10 is DANGER because bounds are inclusive, and 3 is GOOD.
    /// </summary>
    private static AlarmStatus AlarmStatusOutOfWindow(AlarmRanges ranges, double value)
    {
        if (ranges.OuterHigh <= value || ranges.OuterLow >= value)
        {
            return AlarmStatus.DANGER;
        }

        if (ranges.InnerHigh <= value || ranges.InnerLow >= value)
        {
            return AlarmStatus.ALERT;
        }

        return AlarmStatus.GOOD;
    }
}
