/*
 * Gives the threshold title for danger and alert statuses. Every other status returns null, so
 * callers must handle a missing title.
 */
using BrilaNor.Core.Models.Enums;

namespace BrilaNor.Core.Utils
{
    public static class AlarmStatusStrings
    {
        public static XString GetTitle(this AlarmStatus alarmStatus)
        {
            switch (alarmStatus)
            {
                case AlarmStatus.DANGER:
                    return TK.Points.PointPastDangerThreshold;
                case AlarmStatus.ALERT:
                    return TK.Points.PointPastAlertThreshold;
            }

            return null;
        }
    }
}
