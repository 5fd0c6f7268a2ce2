/*
 * Holds the route and optional point that collected data belongs to, and the values behind one
 * reading display: a numeric or text value, title, alarm threshold and level, and gauge bounds.
 * The view model adds a failure flag.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Presenters.LiveReading;

namespace BrilaNor.Core.Presenters;

public interface ICollectedDataPayload
{
    string RouteId { get; }
    string? PointId { get; }
    void Populate(string routeId, string? pointId);
}

public class CollectedDataPayload : ICollectedDataPayload
{
    /// <summary>
    /// Null at runtime until Populate is first called, despite the non-nullable type.
    /// </summary>
    public string RouteId { get; private set; } = default!;
    public string? PointId { get; private set; }

    public void Populate(string routeId, string? pointId)
    {
        // Each call overwrites both values, so a null pointId clears an earlier point.
        RouteId = routeId;
        PointId = pointId;
    }
}

public class CollectedData
{
    public AlarmThreshold? AlarmThreshold { get; set; }
    public double NumericValue { get; set; }
    public XString Title { get; set; } = default!;
    public string? StringValue { get; set; }
    public ThresholdLevels AlarmLevel { get; set; }
    public double MinGaugeValue { get; set; }
    public double MaxGaugeValue { get; set; }
}

public class MeasurementViewModel : CollectedData
{
    public bool Failed { get; set; }
}
