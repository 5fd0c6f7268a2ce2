/*
 * Pairs a SkiaSharp color with a Start-to-End span of values.
 */
namespace BrilaNor.Core.Utils
{
    public class GaugeRange
    {
        public SkiaSharp.SKColor Color { get; set; }
        public double Start { get; set; }
        public double End { get; set; }
    }
}
