/*
 * Names the threshold kinds: none, overall in or out of window, and inspection.
 */
namespace BrilaNor.Core.Models.Enums;

public enum ThresholdType
{
    NONE,
    OVERALL_IN_WINDOW,
    OVERALL_OUT_OF_WINDOW,
    INSPECTION
}
