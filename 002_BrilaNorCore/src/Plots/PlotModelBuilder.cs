/*
 * Builds an OxyPlot chart of readings with alarm threshold bands. The constructor does the numeric
 * work once: GetRange pads the y range so it covers the readings and the outermost set bounds,
 * each reading becomes a data point at its list index, and the line, value labels and alarm
 * annotations are stored as factories. Build calls those factories, so each chart it returns gets
 * its own series and annotation objects. Readings sit one x step apart whatever their timestamps,
 * which serve only as date labels. The points list must hold at least one reading, because Min and
 * Max in the range helpers throw on an empty sequence.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using BrilaNor.Core.Api.Measurements;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using LineAnnotation = OxyPlot.Annotations.LineAnnotation;
using LineAnnotationType = OxyPlot.Annotations.LineAnnotationType;

namespace BrilaNor.Core.Plots;

public class PlotModelBuilder
{
    private static readonly OxyColor DangerRed = OxyColor.Parse("#cc0000");
    private static readonly OxyColor AlertYellow = OxyColor.Parse("#ffca15");
    
    private static readonly OxyColor CalnoraBlue = OxyColor.FromRgb(15, 88, 214);
    private static readonly OxyColor White = OxyColor.Parse("#FFFFFF");
    private static readonly OxyColor Transparent = OxyColor.FromArgb(0, 0, 0, 0);
    /// <summary>
    /// Screen offset applied to every value label; screen y grows downward, so each label is
    /// shifted 7 units below its point.
    /// </summary>
    private static readonly ScreenVector LabelOffset = new(0, 7);

    private readonly string title;
    private readonly string yUnit;
    private readonly List<GraphPoint> points;
    /// <summary>
    /// Kept as factories rather than finished objects, so that every call to Build creates new
    /// ones.
    /// </summary>
    private readonly Func<LineSeries> lineSeries;
    private readonly double minY;
    private readonly double maxY;
    private readonly Func<List<TextAnnotation>> textAnnotations;
    private readonly Func<List<Annotation>> alarmThresholdAnnotations;

    public PlotModelBuilder(string title, string yUnit, List<GraphPoint> points, AlarmThreshold alarmThreshold, int nrOfDecimals)
    {
        this.title = title;
        this.yUnit = yUnit;
        this.points = points;
        // This runs first because the alarm annotations use maxY and minY as the outer edges of
        // the bands that reach the top and bottom.
        GetRange(points, alarmThreshold, out this.minY, out this.maxY);

        // X is the reading's index, not its time. The query is lazy, so it reads points again each
        // time the line or the labels are built.
        var dataPoints = points.Select((point, i) => new DataPoint(i, point.Y));

        // Define line style
        this.lineSeries = CreateLineSeries(dataPoints);

        this.textAnnotations = () => CreateTextAnnotations(dataPoints, nrOfDecimals).Invoke().ToList();

        // Each yielded Func is invoked here, so every call gives fresh annotation objects.
        this.alarmThresholdAnnotations = () => CreateAlarmThresholdAnnotations(alarmThreshold, this.maxY, this.minY).Select(f => f()).ToList();
    }

    /// <summary>
    /// A new chart on each call: the y axis over the padded range in the unit, one x step per
    /// reading labelled with its date, the line, the alarm bands and the value labels.
    /// </summary>
    public PlotModel Build()
    {
        var model = new PlotModel { Title = title };
        model.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = minY, Maximum = maxY, Title = yUnit });
        // Running from -0.5 to Count - 0.5 leaves half a step on each side of the first and last
        // reading. With 3 readings the axis spans -0.5 to 2.5 and has ticks at 0, 1 and 2, and
        // each tick shows that reading's millisecond timestamp as a local short date.
        model.Axes.Add(new LinearAxis
        {
            Position = AxisPosition.Bottom, Minimum = -0.5, Maximum = points.Count - 0.5, MajorStep = 1, MinorStep = 1,
            LabelFormatter = i => i >= 0 && i < points.Count ? DateTimeOffset.FromUnixTimeMilliseconds(points[(int)i].X).LocalDateTime.ToShortDateString() : string.Empty
        });
        model.Series.Add(lineSeries());
        // The alarm bands are added before the value labels, so the labels are drawn over the
        // bands.
        alarmThresholdAnnotations().ForEach(model.Annotations.Add);
        textAnnotations().ForEach(model.Annotations.Add);
        return model;
    }

    /// <summary>
    /// Works inward from the axis edges. Roof starts at the top of the y range and floor at the
    /// bottom, and each set bound draws a band from the current edge to itself, then becomes the
    /// new edge. For OVERALL_OUT_OF_WINDOW with range 0..100 and bounds 90/80/20/10 this gives red
    /// 90–100, yellow 80–90, red 0–10 and yellow 10–20. For OVERALL_IN_WINDOW the outer bounds only
    /// move the edges, so the result is yellow 80–90 and 10–20 and red 20–80.
    /// </summary>
    public static IEnumerable<Func<Annotation>> CreateAlarmThresholdAnnotations(AlarmThreshold alarmThreshold, double roof, double floor)
    {
        if (alarmThreshold == null || alarmThreshold.Type == ThresholdType.NONE)
        {
            yield break;
        }

        double start;

        // double.MaxValue here, and double.MinValue for the low bounds, count as unset, just like
        // null.
        if (alarmThreshold.OuterHigh is { } outerHigh and not double.MaxValue)
        {
            if (alarmThreshold.Type == ThresholdType.OVERALL_OUT_OF_WINDOW)
            {
                start = outerHigh;
                yield return CreateRectangleAnnotation(DangerRed, start, roof);
                yield return CreateLineAnnotation(start, DangerRed);
            }

            roof = outerHigh;
        }

        if (alarmThreshold.InnerHigh is { } innerHigh and not double.MaxValue)
        {
            start = innerHigh;
            yield return CreateRectangleAnnotation(AlertYellow, start, roof);
            yield return CreateLineAnnotation(start, AlertYellow);
            roof = innerHigh;
        }

        if (alarmThreshold.OuterLow is { } outerLow and not double.MinValue)
        {
            if (alarmThreshold.Type == ThresholdType.OVERALL_OUT_OF_WINDOW)
            {
                start = floor;
                yield return CreateRectangleAnnotation(DangerRed, start, outerLow);
                yield return CreateLineAnnotation(outerLow, DangerRed);
            }

            floor = outerLow;
        }

        if (alarmThreshold.InnerLow is { } innerLow and not double.MinValue)
        {
            start = floor;
            yield return CreateRectangleAnnotation(AlertYellow, start, innerLow);
            yield return CreateLineAnnotation(innerLow, AlertYellow);
            floor = innerLow;
        }

        if (alarmThreshold.Type == ThresholdType.OVERALL_IN_WINDOW)
        {
            start = floor;
            yield return CreateRectangleAnnotation(DangerRed, start, roof);
        }
    }

    /// <summary>
    /// Callers pass the lower edge first. An alpha of 50 out of 255 keeps the band light enough for
    /// the line to show through it.
    /// </summary>
    private static Func<RectangleAnnotation> CreateRectangleAnnotation(OxyColor color, double minY, double maxY)
    {
        return () =>
            new RectangleAnnotation
            {
                Fill = OxyColor.FromAColor(50, color),
                Stroke = OxyColor.FromAColor(50, color),
                MaximumY = maxY,
                MinimumY = minY,
                Layer = AnnotationLayer.AboveSeries
            };
    }

    /// <summary>
    /// Draws a dashed horizontal line at y across the whole plot, marking the edge of a band.
    /// </summary>
    private static Func<LineAnnotation> CreateLineAnnotation(double y, OxyColor color)
    {
        return () => new LineAnnotation
        {
            Color = color,
            LineStyle = LineStyle.LongDash,
            Type = LineAnnotationType.Horizontal,
            Layer = AnnotationLayer.AboveSeries,
            Y = y,
        };
    }

    public static Func<LineSeries> CreateLineSeries(IEnumerable<DataPoint> points)
    {
        // The outline is in marker-size units: a box 4 wide and 2 high, which MarkerSize 12 scales
        // to 48 by 24 screen units.
        ScreenPoint[] boxMarkers =
        [
            new ScreenPoint(-2, -1),
            new ScreenPoint(2, -1),
            new ScreenPoint(2, 1),
            new ScreenPoint(-2, 1)
        ];

        return () =>
        {
            LineSeries series = new()
            {
                MarkerType = MarkerType.Custom,
                MarkerOutline = boxMarkers,
                MarkerSize = 12,
                Color = CalnoraBlue,
                StrokeThickness = 2,
            };

            // The points are enumerated here, each time the factory runs.
            series.Points.AddRange(points);

            return series;
        };
    }

    public static Func<IEnumerable<TextAnnotation>> CreateTextAnnotations(IEnumerable<DataPoint> dataPoints, int nrOfDecimals)
    {
        // Makes one white label per data point, placed at the point and showing its value
        // formatted by YValueLabel.
        return () => dataPoints.Select((dataPoint) =>
            new TextAnnotation
            {
                Text = YValueLabel(dataPoint.Y, nrOfDecimals),
                TextPosition = dataPoint,
                TextColor = White,
                Stroke = Transparent,
                Offset = LabelOffset
            });
    }

    /// <summary>
    /// Builds a custom format of "0" followed by "." and nrOfDecimals zeros. For example, 2 gives
    /// "0.00", so 3.14159 prints as "3.14", while 0 prints whole numbers. The decimal separator
    /// follows the current culture.
    /// </summary>
    private static string YValueLabel(double value, int nrOfDecimals)
    {
        string format = "0";

        if (nrOfDecimals == 0)
        {
            return value.ToString(format);
        }

        format += ".";

        for (int i = 0; i < nrOfDecimals; i++)
        {
            format += "0";
        }

        return value.ToString(format);
    }

    /// <summary>
    /// Pads the spread of the data, then rounds outward to a step that suits its size. A spread of
    /// 1 or more is padded by 10% and rounded to steps of 0.5, a spread from 0.1 up to 1 by 10% in
    /// steps of 0.05, and anything smaller by 100% in steps of 0.005. For example, readings from
    /// 3.2 to 4.8 have a spread of 1.6 and an extra of 0.16, so 4.96 becomes ceil(9.92)/2 = 5 and
    /// 3.04 becomes floor(6.08)/2 = 3.
    /// </summary>
    private static void GetRange(IEnumerable<GraphPoint> points, AlarmThreshold alarmThreshold, out double minY, out double maxY)
    {
        double minValue = GetMinValueForGraph(alarmThreshold, points);
        double maxValue = GetMaxValueForGraph(alarmThreshold, points);

        double diffValue = maxValue - minValue;

        // A flat series takes its spread from its own size: all readings at 5 give 4.5..5.5, and
        // all at 0 fall back to a spread of 10 and give -1..1.
        if (diffValue == 0)
        {
            diffValue = Math.Max(Math.Abs(minValue), Math.Abs(maxValue));
            if (diffValue == 0)
            {
                diffValue = 10;
            }
        }

        double diffRange;
        double diffPercentage;

        if (diffValue >= 1)
        {
            diffRange = 2;
            diffPercentage = 0.1;
        }
        else if (diffValue >= 100e-3)
        {
            diffRange = 20;
            diffPercentage = 0.1;
        }
        else
        {
            diffRange = 200;
            diffPercentage = 1;
        }

        // Make sure that max is higher than highest measurement, and min is lower
        var extra = diffValue * diffPercentage;
        maxValue += extra;
        minValue -= extra;

        maxY = Math.Ceiling(maxValue * diffRange) / diffRange;
        minY = Math.Floor(minValue * diffRange) / diffRange;
    }

    /// <summary>
    /// Lowers the bottom edge to OuterLow if that is set, and otherwise to InnerLow, so the lowest
    /// drawn bound stays on the chart. For example, with a lowest reading of 12 and OuterLow 10 the
    /// result is 10. InnerLow is only used when OuterLow is unset.
    /// </summary>
    private static double GetMinValueForGraph(AlarmThreshold alarmThreshold, IEnumerable<GraphPoint> points)
    {
        double minYpointValue = points.Min(p => p.Y);

        if (alarmThreshold == null || alarmThreshold.Type == ThresholdType.NONE)
        {
            return minYpointValue;
        }

        if (alarmThreshold.OuterLow is { } outerLow and not double.MinValue)
        {
            return outerLow < minYpointValue ? outerLow : minYpointValue;
        }

        if (alarmThreshold.InnerLow is { } innerLow and not double.MinValue)
        {
            return innerLow < minYpointValue ? innerLow : minYpointValue;
        }

        return minYpointValue;
    }
    
    /// <summary>
    /// Mirrors GetMinValueForGraph: raises the top edge to OuterHigh if that is set, and otherwise
    /// to InnerHigh, but never below the highest reading.
    /// </summary>
    private static double GetMaxValueForGraph(AlarmThreshold alarmThreshold, IEnumerable<GraphPoint> points)
    {
        double maxYpointValue = points.Max(p => p.Y);

        if (alarmThreshold == null || alarmThreshold.Type == ThresholdType.NONE)
        {
            return maxYpointValue;
        }

        if (alarmThreshold.OuterHigh is { } outerHigh and not double.MaxValue)
        {
            return outerHigh > maxYpointValue ? outerHigh : maxYpointValue;
        }

        if (alarmThreshold.InnerHigh is { } innerHigh and not double.MaxValue)
        {
            return innerHigh > maxYpointValue ? innerHigh : maxYpointValue;
        }

        return maxYpointValue;
    }
}
