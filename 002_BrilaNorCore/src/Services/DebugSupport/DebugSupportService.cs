/*
 * Collects the measurement and metadata records that are still unsynced, marks each one by whether
 * its route is ad hoc, and returns them either as display records or as CSV text.
 * GetUnsyncedMeasurements reads both repositories and asks the routes repository which of the
 * combined route ids are ad hoc. It then builds UnsyncedMeasurement records from both sources.
 * GetCSV calls GetUnsyncedMeasurements and writes one row per record.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;
using System.Text;

namespace BrilaNor.Core.Services.DebugSupport;

public class DebugSupportService : IDebugSupportService
{
    private readonly ISQLiteMeasurementRepository measurementRepository;
    private readonly ISQLiteMetadataRepository metadataRepository;
    private readonly ISQLiteRoutesRepository routesRepository;

    public DebugSupportService(ISQLiteMeasurementRepository measurementRepository, ISQLiteMetadataRepository metadataRepository, ISQLiteRoutesRepository routesRepository)
    {
        this.measurementRepository = measurementRepository;
        this.metadataRepository = metadataRepository;
        this.routesRepository = routesRepository;
    }

    public async Task<IEnumerable<UnsyncedMeasurement>> GetUnsyncedMeasurements()
    {
        // The list is enumerated twice: once for the route ids and once for the final projection.
        var unsyncedMeasurements = (await measurementRepository.GetAllUnsynced()).ToList();
        var unsyncedMetadata = await metadataRepository.GetAllUnsynced();

        // Distinct makes the routes repository see each route id only once, whichever source it
        // came from.
        var ids = unsyncedMeasurements.Select(u => u.RouteId).Concat(unsyncedMetadata.Select(m => m.RouteId)).Distinct();
        var idsAdHoc = await routesRepository.FilterForAdHocRoutes(ids);
        // The dictionary serves only as a lookup set. ToDictionary needs the returned ids to be
        // distinct.
        var adHocIdsDict = idsAdHoc.ToDictionary(i => i, i => true);

        // Metadata rows carry no sensor, so the serial is "-". A null route id is looked up as the
        // literal "null".
        var measurementsFromMetaData = unsyncedMetadata.Select(m => new UnsyncedMeasurement(m.Id, m.RouteId, m.PointId, "-", m.Type.ToString(), $"{m.TimeStamp:u}", adHocIdsDict.ContainsKey(m.RouteId ?? "null")));
        // Measurements flagged SkipUpload are dropped. Measurements come before metadata rows. The
        // result is deferred and is rebuilt each time it is enumerated.
        return unsyncedMeasurements.Where(m => !m.SkipUpload).Select(m => new UnsyncedMeasurement(m.Id, m.RouteId, m.PointId, m.SensorSerialNumber, m.Type.ToString(), $"{m.TimeStamp:u}", adHocIdsDict.ContainsKey(m.RouteId ?? "null"))).Concat(measurementsFromMetaData);
    }

    public async Task<string> GetCSV()
    {
        var unsyncedMeasurements = await GetUnsyncedMeasurements();

        // The header order must match the append order used for each row below.
        var csvBuilder = new StringBuilder("pointId,type,takenAt,routeId,isAdHoc,sensorSerialNr")
            .AppendLine();

        foreach (var measurement in unsyncedMeasurements)
        {
            // Fields are written as they are, without quoting. IsAdHoc prints as True or False,
            // and a null PointId or RouteId leaves an empty field.
            csvBuilder.Append(measurement.PointId).Append(',').Append(measurement.Type).Append(',').Append(measurement.TakenAt).Append(',').Append(measurement.RouteId).Append(',').Append(measurement.IsAdHoc).Append(',').Append(measurement.SensorSerialNumber ?? "-")
                .AppendLine();
        }

        return csvBuilder.ToString();
    }
}

/// <summary>
/// Values arrive already formatted as strings, so CSV rows and Description show them unchanged.
/// </summary>
public class UnsyncedMeasurement(string id, string? routeId, string? pointId, string? sensorSerialNumber, string type, string takenAt, bool isAdHoc)
{
    public string? Id { get; } = id;
    public string? RouteId { get; } = routeId; 
    public string? PointId { get; } = pointId;
    public string? SensorSerialNumber { get; } = sensorSerialNumber;
    public string Type { get; } = type;
    public string TakenAt { get; } = takenAt;
    public bool IsAdHoc { get; } = isAdHoc;

    private static string FormatIsAdHocString(bool isAdHoc) => isAdHoc ? "Hierarchy" : "Route";

    /// <summary>
    /// Produces three lines. For example, type Velocity, point P1, no sensor, taken-at T, not ad
    /// hoc and route R gives "Velocity P1", "- T" and "Route R".
    /// </summary>
    public string Description => $"{Type} {PointId}\n{SensorSerialNumber ?? "-"} {TakenAt}\n{FormatIsAdHocString(IsAdHoc)} {RouteId}";
}
