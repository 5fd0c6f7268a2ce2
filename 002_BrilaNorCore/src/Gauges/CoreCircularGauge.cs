using System;
using System.Collections.Generic;
using System.Drawing;
using BrilaNor.Core.Utils;
using SkiaSharp;

namespace BrilaNor.Core.Gauges;

public class CoreCircularGauge : CoreAnimatedGauge
{
    /// <summary>
    /// Angles are in degrees, clockwise from the positive x axis in screen space; the dial runs
    /// from 135 to 405, leaving a 90 degree gap at the bottom.
    /// </summary>
    private const float StartAngle = 135.0f;
    private const float SweepAngle = 270.0f;
    private float EndAngle => StartAngle + SweepAngle;
    private float NeedleCircleRadius => GaugeThickness/2;
    private const float NeedleLengthFraction = 0.95f;
    private float NeedleHalfWidth => GaugeThickness*0.8f;

    public CoreCircularGauge(float pixelsPerDisplayPoint) : base(pixelsPerDisplayPoint)
    {
    }

    private SKRect SizeToFit(SKImageInfo imageInfo)
    {
        // gauge is a circle, so base drawing bounds on the smaller of the width or height
        var gaugeSize = Math.Min(imageInfo.Width, imageInfo.Height);
        // Leaves 60 display points of room around the dial for the labels drawn outside it.
        gaugeSize -= (int)ToPixels(60f);
        int offsetX = (imageInfo.Width - gaugeSize) / 2;
        int offsetY = (imageInfo.Height - gaugeSize) / 2;
        return new SKRect
        {
            Left = offsetX,
            Top = offsetY,
            Right = offsetX + gaugeSize,
            Bottom = offsetY + gaugeSize,
        };
    }

    private static double SmallestAngle(double angleA, double angleB)
    {
        // Shortest angular distance in 0 to 180, e.g. 350 and 10 give 20.
        return Math.Abs((Math.Abs(angleA - angleB) + 180) % 360 - 180);
    }

    /// <summary>
    /// Returns an angle for the provided value on the gauge
    /// </summary>
    /// <param name="gaugeValue">The gauge value to convert into an angle</param>
    /// <returns>An angle in degrees on the gauge</returns>
    private float AngleOf(double gaugeValue)
    {
        // Equal bounds would divide by zero below.
        if (MinValue.Equals(MaxValue))
        {
            return 0;
        }
        var progress = (gaugeValue - MinValue) / (MaxValue - MinValue);
        // Example: min 0, max 100, value 50 gives 135 + 135 = 270, straight up.
        return StartAngle + SweepAngle * (float)progress;
    }

    private SKTextAlign AlignmentFromAngle(double angle)
    {
        // Labels near the top or bottom are centered; ones on the right are left-aligned so the
        // text grows away from the dial, and ones on the left are right-aligned.
        if (Math.Abs(Math.Cos(angle)) < 0.5)
        {
            return SKTextAlign.Center;
        }

        return Math.Cos(angle) > 0 ? SKTextAlign.Left : SKTextAlign.Right;
    }

    /// <summary>
    /// Returns the absolute position for a label value on the gauge
    /// </summary>
    /// <param name="rect">The bounding rectangle of the gauge</param>
    /// <param name="label">The label value represented by the position</param>
    /// <returns></returns>
    private SKPoint LabelPosition(SKRect rect, double label)
    {
        var angle = AngleOf(label);
        // Labels sit 20 display points outside the dial's outer edge.
        var labelDistFromCenterInPixels = rect.Width/2 + ToPixels(20);
        var point = new SKPoint {
            X = rect.MidX + labelDistFromCenterInPixels*(float)Math.Cos(Radians(angle)),
            Y = rect.MidY + labelDistFromCenterInPixels*(float)Math.Sin(Radians(angle))
        };
        // since positioning uses the text's middle, shift the y value so it will otherwise be centered
        // Note: there is no other way to to this with the current SkiaSharp alignment options
        // without giving up on the dynamic positioning (like setting the vertical alignment to bottom
        // that is ideal for labels above the gauge center like on a circular gauge)
        point.Y = point.Y - TextPaint.FontMetrics.Top/2;
        return point;
    }

    private static double Radians(double degrees)
    {
        return degrees * Math.PI/180.0;
    }

    /// <summary>
    /// Generates the path of the pointing needle for a gauge's bounding rectangle and gauge value
    /// </summary>
    /// <param name="rect">The bounding rectangle of the gauge</param>
    /// <param name="gaugeValue">The value represented by the needle</param>
    /// <returns>The path of the needle</returns>
    private SKPath NeedlePath(SKRect rect, double gaugeValue)
    {
        // The needle is built pointing along +x from the center, then rotated to the value's
        // angle.
        var length = rect.Width/2 * NeedleLengthFraction;
        var center = rect.Center();
        var path = new SKPath();
        path.MoveTo(center);
        path.RLineTo(0, NeedleHalfWidth/2);
        path.RLineTo(length, -NeedleHalfWidth/3);
        path.RLineTo(0, -NeedleHalfWidth/3);
        path.RLineTo(-length, -NeedleHalfWidth/3);
        path.Close();
        var angle = AngleOf(gaugeValue);
        var matrix = SKMatrix.CreateRotationDegrees(angle, center.X, center.Y);
        path.Transform(matrix);
        return path;
    }

    private double GaugeValueOf(float angle)
    {
        // normalize 
        while (angle < StartAngle)
            angle += 360;
        while (angle > EndAngle)
            angle -= 360;
        
        // check if out of bounds
        if (angle < StartAngle || angle > EndAngle)
        {
            // A touch in the bottom gap snaps to whichever end of the dial is nearer.
            angle = SmallestAngle(angle, StartAngle) < SmallestAngle(angle, EndAngle) ? StartAngle : EndAngle;
        }
        // Example: angle 270 on a 0 to 100 dial gives 135 / 270 = 0.5, so 50.
        var progress = (angle - StartAngle) / (EndAngle - StartAngle);
        return MinValue + (MaxValue - MinValue) * progress;
    }

    protected override void DrawRanges(SKCanvas canvas, SKRect rect, List<GaugeRange> ranges)
    {
        // The stroke is centered on the path, so insetting by half the thickness keeps the arc
        // inside the bounds.
        var insetAmount = GaugeThickness/2;
        // Offset moves the rect; the size is then reduced by the full thickness so it stays
        // centered.
        rect.Offset(insetAmount, insetAmount);
        rect.Size = new SKSize(rect.Width - 2*insetAmount, rect.Height - 2*insetAmount);

        foreach (var range in ranges)
        {
            var startAngle = AngleOf(range.Start);
            var endAngle = AngleOf(range.End);
            var sweepAngle = endAngle - startAngle;
            var path = new SKPath();
            path.AddArc(rect, startAngle, sweepAngle);
            canvas.DrawPath(path, RangePaint.WithColor(range.Color));
        }
    }

    protected override void DrawLabels(SKCanvas canvas, SKRect rect, List<double> labels)
    {
        foreach (var label in labels)
        {
            var point = LabelPosition(rect, label);
            var labelText = label.ToString();
            // Converts degrees to radians for the cosine test.
            var alignment = AlignmentFromAngle(AngleOf(label)/180f * Math.PI);
            var paint = TextPaint.WithAlignment(alignment);
            canvas.DrawText(labelText, point, paint);
        }
    }

    protected override void DrawNeedle(SKCanvas canvas, SKRect rect)
    {
        if (GaugeValue is { } gaugeValue)
        {
            // Values outside the range are pinned to the ends of the dial.
            var clampedValue = Math.Min(gaugeValue, MaxValue);
            clampedValue = Math.Max(clampedValue, MinValue);
            // prepare needle points
            canvas.DrawPath(NeedlePath(rect, clampedValue), NeedlePaint);
            // add a stroke
            var displayPointFactor = 0.35f * PixelsPerDisplayPoint;
            var strokePaint = new SKPaint {
                Style = SKPaintStyle.Stroke,
                StrokeJoin = SKStrokeJoin.Round,
                IsAntialias = true,
                Color = SKColor.Parse("#ffffff"),
                StrokeWidth = (int)MathF.Round(4*displayPointFactor)
            };
            // The same needle shape is drawn again as a white outline over the fill.
            canvas.DrawPath(NeedlePath(rect, clampedValue), strokePaint);
            // draw the circle at the pivot of the needle
            canvas.DrawCircle(rect.Center(), NeedleCircleRadius, NeedlePaint);
        }
        else // draw fake needle
        {
            // With no value a grey needle rests at the minimum.
            var value = MinValue;
            var noValueNeedlePaint = new SKPaint {
                Style = SKPaintStyle.Fill,
                StrokeJoin = SKStrokeJoin.Round,
                IsAntialias = true,
                Color = SKColor.Parse("#AAAFB8")
            };
            canvas.DrawCircle(rect.Center(), NeedleCircleRadius, noValueNeedlePaint);
            canvas.DrawPath(NeedlePath(rect, value), noValueNeedlePaint); 
        }
    }

    protected override void SetupParameters(SKRect rect)
    {
        var heightInDisplayPoints = rect.Height/PixelsPerDisplayPoint;
        // Large views use a fixed thickness; smaller ones scale the thickness with height, e.g.
        // 300 points tall gives 20 points.
        if (heightInDisplayPoints > 600)
        {
            TextSize = 16.0f;
            GaugeThickness = ToPixels(40.0f);
        }
        else
        {
            TextSize = 12.0f;
            GaugeThickness =  ToPixels(heightInDisplayPoints / 15.0f);
        }
    }

    protected override SKRect DrawingBounds(SKImageInfo imageInfo)
    {
        return SizeToFit(imageInfo);
    }

    protected override double GaugeValueOf(SKPoint point, SKRect rect)
    {
        var center = rect.Center();
        // Makes the touch point relative to the dial center before taking its angle.
        point.Offset(new SKPoint { X = -center.X, Y = -center.Y });
        return GaugeValueOf((float)(Math.Atan2(point.Y, point.X)*180/Math.PI));
    }
}
