/*
 * Lists the alarm states, from not configured and no data up to danger.
 */
namespace BrilaNor.Core.Models.Enums;

public enum AlarmStatus
{
    NOT_CONFIGURED,
    NO_DATA,
    GOOD,
    ALERT,
    DANGER,
}
