/*
 * Draws a linear level gauge on a SkiaSharp canvas, as a vertical bar filled from the bottom or a
 * horizontal bar filled from the left. The base animated gauge drives drawing through the
 * overridden hooks. DrawingBounds pads and centers the bar, SetupParameters sets its thickness,
 * and then ranges, needle and labels are placed along it by mapping values to fractions between
 * MinValue and MaxValue. GaugeValueOf reverses that mapping, turning a point back into a value.
 */
using System;
using System.Collections.Generic;
using BrilaNor.Core.Extensions;
using BrilaNor.Core.Utils;
using SkiaSharp;

namespace BrilaNor.Core.Gauges
{
    public class CoreLevelGauge : CoreAnimatedGauge
    {
        public enum GaugeOrientation
        {
            BottomToTop,
            LeftToRight
        }

        /// <summary>
        /// Given in display points and converted with ToPixels when used.
        /// </summary>
        private const float HorizontalGaugeThickness = 20f;

        /// <summary>
        /// Vertical labels sit to the left of the bar, the thickness plus 4 pixels away; horizontal
        /// labels sit 25 display points below it.
        /// </summary>
        private float LabelOffset => (Orientation == GaugeOrientation.BottomToTop) ? -GaugeThickness - 4f : ToPixels(25f);

        private float Padding => (Orientation == GaugeOrientation.BottomToTop) ? ToPixels(30f) : ToPixels(10f);

        public GaugeOrientation Orientation { get; set; }

        public bool OnlyShowThresholdLabels { get; set; }

        public CoreLevelGauge(float pixelsPerDisplayPoint)
            : base(pixelsPerDisplayPoint)
        {
        }

        /// <summary>
        /// Linear position of a value between the limits, for example 50 on a 0 to 200 gauge gives
        /// 0.25; values outside the limits give fractions below 0 or above 1.
        /// </summary>
        private float FractionOf(double gaugeValue)
        {
            return (float)((gaugeValue - MinValue) / (MaxValue - MinValue));
        }

        private SKRect Pad(SKImageInfo imageInfo, float padding)
        {
            SKRect result = new SKRect
            {
                Left = padding,
                Top = padding,
                Right = imageInfo.Width - padding,
                Bottom = RectHeight(imageInfo.Height - padding)
            };
            // The horizontal bar's bounds are extended downward by the label offset.
            if (Orientation == GaugeOrientation.LeftToRight)
            {
                result.Bottom += LabelOffset;
            }
            return result;
        }

        /// <summary>
        /// Keeps the rect's size but centers it in the image, limited to the image size; an image
        /// 300 high with a rect 200 high gives top 50 and bottom 250.
        /// </summary>
        private SKRect CenterRect(SKRect rect, SKImageInfo info)
        {
            float val = Math.Min(rect.Height, (float)info.Height);
            rect.Top = Math.Max(0f, ((float)info.Height - rect.Height) / 2f);
            rect.Bottom = rect.Top + val;
            float val2 = Math.Min(rect.Width, (float)info.Width);
            rect.Left = Math.Max(0f, ((float)info.Width - rect.Width) / 2f);
            rect.Right = rect.Left + val2;
            return rect;
        }

        protected override SKRect DrawingBounds(SKImageInfo imageInfo)
        {
            return CenterRect(Pad(imageInfo, Padding), imageInfo);
        }

        private SKPoint LabelPosition(SKRect rect, double label)
        {
            SKPoint sKPoint = Point(rect, FractionOf(label));
            if (Orientation == GaugeOrientation.LeftToRight)
            {
                sKPoint.Y += LabelOffset - TextPaint.FontMetrics.Top / 2f;
            }
            else
            {
                sKPoint.X += LabelOffset;
                sKPoint.Y -= TextPaint.FontMetrics.Top / 2f;
            }
            return sKPoint;
        }

        private SKPoint Point(SKRect rect, float fraction)
        {
            // Horizontal points lie at mid-thickness below the rect's top; vertical points lie on
            // the centre line, measured up from the bottom.
            if (Orientation == GaugeOrientation.LeftToRight)
            {
                return new SKPoint
                {
                    X = rect.Left + rect.Width * fraction,
                    Y = rect.Top + GaugeThickness / 2f
                };
            }
            return new SKPoint
            {
                X = rect.MidX,
                Y = rect.Bottom - rect.Height * fraction
            };
        }

        /// <summary>
        /// Reads a value from the position along the bar, clamped to the rect: vertically Bottom gives
        /// MinValue and Top gives MaxValue; horizontally Left gives MinValue and Right gives MaxValue.
        /// A zero-length rect returns 0 rather than dividing by zero.
        /// </summary>
        protected override double GaugeValueOf(SKPoint point, SKRect rect)
        {
            if (Orientation == GaugeOrientation.LeftToRight)
            {
                if (rect.Width.Equals(0f))
                {
                    return 0.0;
                }
                float fraction = (Math.Max(Math.Min(point.X, rect.Right), rect.Left) - rect.Left) / (rect.Right - rect.Left);
                return MinValue + (MaxValue - MinValue) * (double)fraction;
            }
            if (rect.Height.Equals(0f))
            {
                return 0.0;
            }
            // For example Top 10, Bottom 110 and point Y 35 give 0.25, flipped to 0.75, which is
            // 150 on a 0 to 200 gauge.
            float val = (Math.Max(Math.Min(point.Y, rect.Bottom), rect.Top) - rect.Top) / (rect.Bottom - rect.Top);
            val = 1f - val;
            return MinValue + (MaxValue - MinValue) * (double)val;
        }

        protected override void SetupParameters(SKRect rect)
        {
            // The vertical bar is one seventeenth of the rect height thick, so a height of 340
            // gives 20.
            GaugeThickness = ((Orientation == GaugeOrientation.BottomToTop) ? (rect.Height / 17f) : ToPixels(HorizontalGaugeThickness));
        }

        protected override void DrawRanges(SKCanvas canvas, SKRect rect, List<GaugeRange> ranges)
        {
            foreach (GaugeRange range in ranges)
            {
                SKPath path = new SKPath();
                // Each range is one straight segment from its start to its end, using the range
                // paint in the range's color.
                path.MoveTo(Point(rect, FractionOf(range.Start)));
                path.LineTo(Point(rect, FractionOf(range.End)));
                canvas.DrawPath(path, RangePaint.WithColor(range.Color));
            }
        }

        protected override void DrawNeedle(SKCanvas canvas, SKRect rect)
        {
            double? gaugeValue = GaugeValue;
            // With no value, the needle sits at MinValue, drawn in a different color; values are
            // clamped so the needle stays on the bar.
            double num = (gaugeValue.HasValue ? gaugeValue.GetValueOrDefault() : MinValue);
            num = Math.Clamp(num, MinValue, MaxValue);
            // Scale per display point; the outline stroke is 4 times this, rounded to whole
            // pixels.
            float val = 0.35f * PixelsPerDisplayPoint;
            SKPaint sKPaint = new SKPaint
            {
                Color = SKColor.Parse(GaugeValue.HasValue ? "#676F7C" : "#AAAFB8"),
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            };
            SKPaint SKPaint2 = new SKPaint
            {
                Color = SKColor.Parse("#ffffff"),
                StrokeWidth = (int)MathF.Round(4f * val),
                Style = SKPaintStyle.Stroke,
                IsAntialias = true
            };
            // The needle outline is defined in a 60 by 56 unit box, then scaled.
            SKPath sKPath = new SKPath();
            sKPath.MoveTo(0f, 50f);
            sKPath.LineTo(0f, 41.174828f);
            sKPath.CubicTo(0f, 38.639874f, 0.8027663f, 36.170033f, 2.2931747f, 34.119507f);
            sKPath.LineTo(25.146587f, 2.6774049f);
            sKPath.CubicTo(27.09486f, -0.003060873f, 30.847195f, -0.59662056f, 33.52766f, 1.3516523f);
            sKPath.CubicTo(34.03632f, 1.721367f, 34.4837f, 2.1687453f, 34.853413f, 2.6774049f);
            sKPath.LineTo(57.706825f, 34.119507f);
            sKPath.CubicTo(59.197235f, 36.170033f, 60f, 38.639874f, 60f, 41.174828f);
            sKPath.LineTo(60f, 50f);
            sKPath.CubicTo(60f, 53.31371f, 57.31371f, 56f, 54f, 56f);
            sKPath.LineTo(6f, 56f);
            sKPath.CubicTo(2.6862915f, 56f, 0f, 53.31371f, 0f, 50f);
            sKPath.Close();
            sKPath.Transform(SKMatrix.CreateScale(1f * val, 1f * val));
            float num2 = 60f * val;
            float num3 = 56f * val;
            // For the vertical bar the outline is rotated a quarter turn and shifted down by half
            // its unscaled-box height. For the horizontal bar it is shifted left by half its
            // width. In both cases it is then moved to the value's point.
            if (Orientation == GaugeOrientation.BottomToTop)
            {
                sKPath.Transform(SKMatrix.CreateRotation(-(float)Math.PI / 2f));
                sKPath.Offset(new SKPoint(0f, num3 / 2f));
            }
            else
            {
                sKPath.Offset(new SKPoint((0f - num2) / 2f, 0f));
            }
            sKPath.Offset(Point(rect, FractionOf(num)));
            // Filled first, then stroked, so the outline is drawn over the fill.
            canvas.DrawPath(sKPath, sKPaint);
            canvas.DrawPath(sKPath, SKPaint2);
        }

        protected override void DrawLabels(SKCanvas canvas, SKRect rect, List<double> labels)
        {
            if (Orientation == GaugeOrientation.LeftToRight)
            {
                // In threshold mode with exactly four labels, only the inner two are drawn: the
                // second right-aligned and the third left-aligned.
                if (OnlyShowThresholdLabels && labels.Count == 4)
                {
                    DrawLabel(canvas, rect, labels[1]);
                    DrawLabel(canvas, rect, labels[2], SKTextAlign.Left);
                    return;
                }
                // The first label is left-aligned, middle labels are centered and the last is
                // right-aligned, so the end labels extend inward from the bar ends.
                labels.Each(delegate(double label)
                {
                    DrawLabel(canvas, rect, label, SKTextAlign.Left);
                }, delegate(double label)
                {
                    DrawLabel(canvas, rect, label, SKTextAlign.Center);
                }, delegate(double label)
                {
                    DrawLabel(canvas, rect, label);
                });
                return;
            }
            // Vertical labels use the default right alignment, so their text ends at the label
            // position.
            foreach (double label in labels)
            {
                DrawLabel(canvas, rect, label);
            }
        }

        private void DrawLabel(SKCanvas canvas, SKRect rect, double label, SKTextAlign textAlign = SKTextAlign.Right)
        {
            // TextAlign is set on the shared TextPaint, so it stays in effect until the next label
            // sets it again.
            SKPaint textPaint = TextPaint;
            textPaint.TextAlign = textAlign;
            // Up to three decimals with no trailing zeros: 12.34567 becomes "12.346" and 5.0
            // becomes "5".
            string text = $"{label:0.###}";
            SKPoint point = LabelPosition(rect, label);
            canvas.DrawText(text, point, textPaint);
        }
    }
}
