/*
 * Groups pending measurements and metadata by point id and decides whether a group can go into a
 * batched upload. Each group holds a list that is built once. Measurements and Metadatas filter
 * that list by interface every time they are enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.Data.Sync.Upload;

public class MeasurementGroup
{
    /// <summary>
    /// Batching VELOCITY, ACCELERATION breaks the Azure 32 mb http body limit.
    /// We should solve this on API-side.
    /// Batching ENVELOPE2, ENVELOPE3 breaks on API-side.
    /// </summary>
    private static readonly HashSet<MeasurementType> nonBatchableTypes = 
    [
        MeasurementType.Acceleration,
        MeasurementType.Velocity, 
        MeasurementType.Envelope2,
        MeasurementType.Envelope3,
    ];

    /// <summary>
    /// The constructor is private, so groups can only be made through GroupByPointId.
    /// </summary>
    private MeasurementGroup(IEnumerable<IBraretoMeasurement> measurements)
    {
        BraretoMeasurements = measurements;
    }
    
    private readonly IEnumerable<IBraretoMeasurement> BraretoMeasurements;

    public IEnumerable<IMeasurement> Measurements =>
        BraretoMeasurements.Where(m => m is IMeasurement).Cast<IMeasurement>();

    public IEnumerable<IMetaData> Metadatas =>
        BraretoMeasurements.Where(m => m is IMetaData).Cast<IMetaData>();

    /// <summary>
    /// Metadata items do not affect this check. A group that holds only metadata, or nothing,
    /// counts as batchable.
    /// </summary>
    public static bool IsBatchable(MeasurementGroup group)
        => !group.Measurements.Any(m => nonBatchableTypes.Contains(m.Type));

    /// <summary>
    /// For items with points A, B, A, this gives two groups, A with two items and B with one.
    /// Groups follow the order in which each point first appears, and the final ToList makes the
    /// grouping run only once.
    /// </summary>
    public static IEnumerable<MeasurementGroup> GroupByPointId(IEnumerable<IBraretoMeasurement> measurements)
        => measurements
            .GroupBy(m => m.PointId)
            .Select(ms => new MeasurementGroup(ms.ToList()))
            .ToList();
}
