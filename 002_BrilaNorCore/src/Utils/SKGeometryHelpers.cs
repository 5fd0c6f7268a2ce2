/*
 * Sums the absolute X and Y differences between two points, so (1,2) to (4,6) gives 7.
 */
using SkiaSharp;

namespace BrilaNor.Core.Utils;

public static class SKGeometryHelpers
{
    public static double ManhattanDistanceTo(this SKPoint fromPoint, SKPoint toPoint)
    {
        return Math.Abs(fromPoint.X - toPoint.X) + Math.Abs(fromPoint.Y - toPoint.Y);
    }
}
