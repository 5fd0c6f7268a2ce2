/*
 * Metadata record for a route point, with an optional note, audio length and MIME type and sync
 * state; each new instance gets a fresh id and a timestamp.
 */
namespace BrilaNor.Core.Models;

public class MetaData : IMetaData, IBraretoMeasurement
{
    public string? Note { get; set; }
    public string Id { get; set; }
    public string RouteId { get; set; }
    public string PointId { get; set; }
    public string? AudioLength { get; set; }
    public bool Synced { get; set; }
    public DateTime? SyncedTimestamp { get; set; }
    public MetaDataType Type { get; set; }
    public string? MIMEType { get; set; }
    public DateTimeOffset TimeStamp { get; set; }

    public MetaData(string routeId, string pointId, MetaDataType type, string? note = null, string? audioLength = null)
    {
        RouteId = routeId;
        PointId = pointId;
        Type = type;
        Note = note;
        AudioLength = audioLength;
        // Each construction gets a new random GUID, so two calls with the same arguments give
        // distinct records.
        Id = Guid.NewGuid().ToString();
        // DateTime.Now is converted implicitly to DateTimeOffset, which keeps the local UTC
        // offset.
        TimeStamp = DateTime.Now;
    }
}
