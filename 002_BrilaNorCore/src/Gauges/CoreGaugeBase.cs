/*
 * Holds the shared state, sizing helpers and render pipeline of a SkiaSharp gauge, and leaves
 * geometry and drawing to subclasses through abstract hooks. RenderComponent clears the canvas and
 * builds colored ranges from the alarm threshold. While touching, it converts the touch point into
 * GaugeValue. It then lets the subclass size itself and draws labels, ranges and needle in that
 * order. Paints are built anew on each access, so they pick up the thickness and text size
 * computed for the current frame. Static helpers derive a padded value range from thresholds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Utils;
using SkiaSharp;

namespace BrilaNor.Core.Gauges;

public abstract class CoreGaugeBase
{

    protected readonly float PixelsPerDisplayPoint;
    
    protected abstract SKRect DrawingBounds(SKImageInfo imageInfo);
    protected abstract void SetupParameters(SKRect rect);
    protected abstract void DrawLabels(SKCanvas canvas, SKRect rect, List<double> labels);
    protected abstract void DrawRanges(SKCanvas canvas, SKRect rect, List<GaugeRange> ranges);
    protected abstract void DrawNeedle(SKCanvas canvas, SKRect rect);
    protected abstract double GaugeValueOf(SKPoint point, SKRect rect);
    /// <summary>
    /// Holds the last drag position, written by the touch handler in CoreAnimatedGauge and
    /// converted into a value during rendering while Touching.
    /// </summary>
    protected SKPoint TouchPoint;
    /// <summary>
    /// Sets the stroke width of the range arcs. SetupParameters assigns it each render before
    /// RangePaint reads it.
    /// </summary>
    protected float GaugeThickness;
    
    public float TextSize = 12.0f;
    
    
    // public
    public AlarmThreshold AlarmThreshold { get; set; }
    public double MinValue { get; set; }
    public double MaxValue { get; set; }
    public bool InputEnabled { get; set; }
    protected bool Touching { get; set; }
    public bool ColorMatchNeedle {get; set;}
    /// <summary>
    /// Used to invalidate the underlying `SKCanvasView` for redrawing.
    /// </summary>
    public Action InvalidateSurfaceAction { get; set; }
    /// <summary>
    /// Executed whenever the gauge value has changed.
    /// </summary>
    public Action<double> OnGaugeValueUpdated { get; set; }
    /// <summary>
    /// Executed whenever the gauge updated a user touch event.
    /// </summary>
    public Action<double> OnGaugeTouchCompleted { get; set; }

    public CoreGaugeBase(float pixelsPerDisplayPoint)
    {
        PixelsPerDisplayPoint = pixelsPerDisplayPoint;
    }

    /// <summary>
    /// Converts a display point value to a pixel value for use in `SKPoint` calculations.
    /// </summary>
    /// <param name="displayPoints">The number of display points to convert to pixels.</param>
    /// <returns></returns>
    protected float ToPixels(float displayPoints)
    {
        return displayPoints * (float)PixelsPerDisplayPoint;
    }

    public void RenderComponent(SKCanvas canvas, SKImageInfo imageInfo)
    {
        canvas.Clear();
        var ranges = GaugeRanges.Ranges(AlarmThreshold, MinValue, MaxValue);
        var drawingBounds = DrawingBounds(imageInfo);
        if (Touching)
        {
            // This runs before any drawing, so this frame's labels, ranges and needle all use the
            // value under the finger.
            GaugeValue = GaugeValueOf(TouchPoint, drawingBounds);
        }
        // This must come before the draw calls, because it sets the sizes that RangePaint and
        // TextPaint read.
        SetupParameters(drawingBounds);
        var labels = Labels(ranges);
        DrawLabels(canvas, drawingBounds, labels);
        DrawRanges(canvas, drawingBounds, ranges);
        DrawNeedle(canvas, drawingBounds);
    }

    public virtual double? GaugeValue { get; set; }

    public static void CalculateGaugeRange(AlarmThreshold threshold, double gaugeValue, out double min, out double max, bool allowNegativeValues = true)
    {
        var values = threshold.GetAllThresholds().ToList();

        // Thresholds equal to double.MinValue or double.MaxValue are left out, and 0 is used if
        // none remain. The gauge value itself is always included in the range.
        min = Math.Min(values.Where(x => x > double.MinValue && x < double.MaxValue).DefaultIfEmpty(0).Min(), gaugeValue);
        max = Math.Max(values.Where(x => x > double.MinValue && x < double.MaxValue).DefaultIfEmpty(0).Max(), gaugeValue);

        // add 20% margin left and right
        var margin = (max - min) * 0.2;
        // Example: thresholds 10 and 50 with value 30 give a margin of 8, so min = floor(2) = 2
        // and max = ceil(58) = 58.
        min = Math.Floor(min - margin);
        max = Math.Ceiling(max + margin);

        // Example: thresholds -5 and 5 with value 0 give -7..7, which becomes 0..7 here.
        if (!allowNegativeValues)
        {
            min = Math.Max(0, min);
            max = Math.Max(0, max);
        }
    }

    protected int DecimalPlaces 
    {
        get 
        {
            // Example: MinValue -0.5 and MaxValue 0.8 give 0.8, so 2 decimal places. A range of
            // 0..100 gives 0 places.
            var maxValue = Math.Max(Math.Abs(MinValue), Math.Abs(MaxValue));
            if (maxValue > 10)
            {
                return 0;
            }
            if (maxValue > 1)
            {
                return 1;
            }
            return 2;
        }
    }

    public static bool ShouldRangeContainNegativeValues(MeasurementType measurementType)
    {
         // Only these four types return false; every other type returns true.
         if (measurementType == MeasurementType.Vibration ||
             measurementType == MeasurementType.VibrationAndTemperature ||
             measurementType == MeasurementType.Velocity || 
             measurementType == MeasurementType.DoubleUFOVibration)
         {
             return false;
         }
         return true;
    }

    protected float RectHeight(float height)
    {
        var heightInDisplayPoints = height / PixelsPerDisplayPoint;
        return ToPixels(heightInDisplayPoints);
    }

    /// <summary>
    /// Built anew on each access, so it uses the GaugeThickness of the current frame.
    /// </summary>
    protected SKPaint RangePaint =>
        new SKPaint {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = GaugeThickness,
            IsAntialias = true
        };

    protected SKPaint TextPaint =>
        new SKPaint {
            TextSize = ToPixels(TextSize),
            TextAlign = SKTextAlign.Center,
            IsAntialias = true
        };

    protected SKPaint NeedlePaint
    {
        get
        {
            var needlePaint = new SKPaint {
                Color = SKColor.Parse("#676F7C"),
                Style = SKPaintStyle.StrokeAndFill,
                StrokeJoin = SKStrokeJoin.Round,
                IsAntialias = true
            };
            if (ColorMatchNeedle)
            {
                // A null GaugeValue makes both lifted comparisons false, so no range matches and
                // the default color stays. At a shared boundary, the first range in the list wins.
                var rangeInValue = GaugeRanges.Ranges(AlarmThreshold, MinValue, MaxValue).Find(r => r.Start <= GaugeValue && GaugeValue <= r.End);
                if(rangeInValue != null)
                {
                    needlePaint.Color = rangeInValue.Color;
                }
            }
            return needlePaint;
        }
    }
    
    /// <summary>
    /// Each range contributes its start and end. For ranges 0..20 and 20..50, the labels are 0, 20
    /// and 50.
    /// </summary>
    private List<double> Labels(List<GaugeRange> ranges) {
        return ranges
            .SelectMany(r => new List<double> {r.Start, r.End})
            .Distinct()
            .OrderBy(d => d)
            .ToList();
    }
}
