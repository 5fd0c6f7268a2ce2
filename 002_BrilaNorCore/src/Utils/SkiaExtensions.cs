/*
 * Small SkiaSharp helpers: the centre of a rect, and copies of a paint with one setting changed.
 */
using SkiaSharp;

namespace BrilaNor.Core.Utils
{
    public static class SkiaExtensions
    {
        public static SKPoint Center(this SKRect rect)
        {
            return new SKPoint { X = rect.MidX, Y = rect.MidY };
        }

        public static SKPaint WithColor(this SKPaint paint, SKColor color)
        {
            // The paint is cloned, so the caller's paint is left as it was. The returned SKPaint
            // is a new disposable object that the caller owns.
            paint = paint.Clone();
            paint.Color = color;
            return paint;
        }

        public static SKPaint WithAlignment(this SKPaint paint, SKTextAlign align)
        {
            paint = paint.Clone();
            paint.TextAlign = align;
            return paint;
        }
    }
}
