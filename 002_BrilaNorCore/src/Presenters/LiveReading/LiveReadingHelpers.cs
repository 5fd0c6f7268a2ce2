/*
 * Maps a reading to an alarm level using a range's inner-high and outer-high limits.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Presenters.LiveReading
{
    public static class LiveReadingHelpers
    {
        public static ThresholdLevels LevelFromThreshold(float value, AlarmRanges ranges)
        {
            if (!ranges.IsSet())
                return ThresholdLevels.None;

            // Both comparisons are strict. With InnerHigh 2 and OuterHigh 5, a reading of 6 is
            // Danger, 3 is Alert, exactly 5 is Alert and 2 is Good.
            if (value > ranges.OuterHigh)
                return ThresholdLevels.Danger;

            if (value > ranges.InnerHigh)
                return ThresholdLevels.Alert;

            return ThresholdLevels.Good;
        }
    }
}
