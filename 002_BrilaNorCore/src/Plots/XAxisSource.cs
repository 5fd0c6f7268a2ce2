/*
 * Turns a Unix millisecond timestamp into a short UTC date label for an x axis.
 */
namespace BrilaNor.Core.Plots;

public class XAxisSource
{
    public string DateLabel { get; set; }

    public static XAxisSource FromTimestamp(long timestamp) =>
        new() { DateLabel = DateTimeOffset.FromUnixTimeMilliseconds(timestamp).DateTime.ToShortDateString() };
}
