// Stand-in for the app's backend: what the app has posted to it, kept in memory for tests to read.
using BrilaNor.Core.Api.Logging;
using BrilaNor.Core.Api.Measurements;
using BrilaNor.Core.Api.Routes;

namespace BrilaNor.StubServer;

/// <summary>
/// Accepted posts in arrival order. Each property returns a copy taken under the lock.
/// </summary>
public sealed class BackendStore
{
    private readonly object sync = new();
    private readonly List<MeasurementRequest> measurements = new();
    private readonly List<SetRouteStatusRequest> routeStatuses = new();
    private readonly List<RouteInstance> routeInstances = new();
    private readonly List<QRCodeUpdate> qrCodes = new();
    private readonly List<LogMessageRequest> logs = new();
    private readonly List<StoredTicket> tickets = new();
    private readonly List<StoredComment> comments = new();
    private readonly List<StoredUpload> uploads = new();

    /// <summary>
    /// Measurements the server accepted (Synced), including missing values and notes and media.
    /// </summary>
    public IReadOnlyList<MeasurementRequest> Measurements => Copy(measurements);
    /// <summary>
    /// Status changes of server routes; RouteID is the id of the path.
    /// </summary>
    public IReadOnlyList<SetRouteStatusRequest> RouteStatuses => Copy(routeStatuses);
    /// <summary>
    /// Route instances the app created (rewalks) and the server accepted.
    /// </summary>
    public IReadOnlyList<RouteInstance> RouteInstances => Copy(routeInstances);
    public IReadOnlyList<QRCodeUpdate> QRCodes => Copy(qrCodes);
    public IReadOnlyList<LogMessageRequest> Logs => Copy(logs);
    /// <summary>
    /// Support requests the app created.
    /// </summary>
    public IReadOnlyList<StoredTicket> Tickets => Copy(tickets);
    /// <summary>
    /// Replies the app posted to support requests.
    /// </summary>
    public IReadOnlyList<StoredComment> Comments => Copy(comments);
    public IReadOnlyList<StoredUpload> Uploads => Copy(uploads);

    internal void Add(MeasurementRequest item) => Add(measurements, item);
    internal void Add(SetRouteStatusRequest item) => Add(routeStatuses, item);
    internal void Add(RouteInstance item) => Add(routeInstances, item);
    internal void Add(QRCodeUpdate item) => Add(qrCodes, item);
    internal void Add(LogMessageRequest item) => Add(logs, item);
    internal void Add(StoredTicket item) => Add(tickets, item);
    internal void Add(StoredComment item) => Add(comments, item);
    internal void Add(StoredUpload item) => Add(uploads, item);

    private void Add<T>(List<T> list, T item)
    {
        lock (sync) list.Add(item);
    }

    private IReadOnlyList<T> Copy<T>(List<T> list)
    {
        lock (sync) return list.ToArray();
    }
}

/// <summary>
/// One QR code PUT; DidUpdate is false when the server kept a newer code.
/// </summary>
public record QRCodeUpdate(string AssetId, string QRCode, DateTimeOffset UpdatedAt, bool DidUpdate);

/// <summary>
/// CustomFields is the JSON the app sent for them, if any.
/// </summary>
public record StoredTicket(long Id, string UserId, string Subject, string Comment, IReadOnlyList<string> UploadTokens, string CustomFields);

public record StoredComment(long RequestId, string UserId, string Body, IReadOnlyList<string> UploadTokens);

/// <summary>
/// A file uploaded for a support request; it is served at /files/uploads/{Token}/{FileName}.
/// </summary>
public record StoredUpload(string Token, string UserId, string FileName, string ContentType, byte[] Data);
