/*
 * Resolves a shaft's running speed in RPM from three sources in order: the latest measurement of
 * each given point, then an in-memory cache keyed by route and shaft, then the measurement
 * location's fixed speed. The cache lives only in this instance and is filled through
 * SetCachedSpeed.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;

namespace BrilaNor.Core.Services;

public class NodeSpeedService : INodeSpeedService
{
    private readonly ISQLiteHierarchyRepository hierarchyRepository;
    private readonly ISQLiteMeasurementRepository measurementRepository;

    private readonly Dictionary<SpeedKey, double> cachedSpeeds = new();

    public NodeSpeedService(
        ISQLiteHierarchyRepository hierarchyRepository,
        ISQLiteMeasurementRepository measurementRepository)
    {
        this.hierarchyRepository = hierarchyRepository;
        this.measurementRepository = measurementRepository;
    }

    public async Task<double> GetSpeed(string routeId, string shaftId, string measurementLocationId, IEnumerable<string> measurementPointIds)
    {
        var measurements = await GetMeasurements(routeId, measurementPointIds);

        // First use speed from measurements
        foreach (var measurement in measurements)
        {
            // Null measurements and non-signature types fail the pattern; the first positive
            // SpeedRPM in point order wins, so points reporting 0 and 1480 give 1480.
            if (measurement is ISignatureMeasurement sigMeasurement && sigMeasurement.SpeedRPM > 0)
            {
                return sigMeasurement.SpeedRPM;
            }
        }

        // Then use cached speed
        double cachedSpeed;
        // A null shaftId skips the cache, matching SetCachedSpeed, which never stores one; zero or
        // negative cached values fall through.
        if (shaftId != null && cachedSpeeds.TryGetValue(new SpeedKey(routeId, shaftId), out cachedSpeed) && cachedSpeed > 0)
        {
            return cachedSpeed;
        }

        // Finally use fixed speed
        var measurementLocation = await hierarchyRepository.GetNodeById(measurementLocationId, routeId);
        // Returns 0 when the node is missing or has no fixed speed.
        return measurementLocation?.FixedSpeedRPM ?? 0;
    }

    public void SetCachedSpeed(string routeId, string shaftId, double speed)
    {
        if (shaftId != null)
        {
            cachedSpeeds[new SpeedKey(routeId, shaftId)] = speed;
        }
    }

    private async Task<List<IMeasurement>> GetMeasurements(string routeId, IEnumerable<string> pointIds)
    {
        var measurements = new List<IMeasurement>();

        foreach (var pointId in pointIds)
        {
            var measurement = await measurementRepository.GetLatestByPointId(pointId, routeId);
            measurements.Add(measurement);
        }

        return measurements;
    }

    /// <summary>
    /// A record, so two keys built from the same route and shaft strings compare equal as
    /// dictionary keys.
    /// </summary>
    private record SpeedKey(string RouteId, string ShaftId);
}
