// Stand-in for the app's backend: the Inspect API ({BRILANOR_BACKEND_URL}/api) apart from GraphQL
// and support: routes, measurements, assets, files lists, logs, firmware, version, time, ping.
using BrilaNor.Core.Api.AdditionalFiles;
using BrilaNor.Core.Api.AppVersion;
using BrilaNor.Core.Api.AssetImage;
using BrilaNor.Core.Api.GraphQL;
using BrilaNor.Core.Api.Logging;
using BrilaNor.Core.Api.Measurements;
using BrilaNor.Core.Api.QRCode;
using BrilaNor.Core.Api.Routes;
using BrilaNor.Core.Models;

namespace BrilaNor.StubServer;

internal static class InspectEndpoints
{
    private const string PointTypes = "inspection_point lubrication_point measurement_point";
    private const string MeasurementTypes = "numeric single_choice multi_choice acceleration velocity envelope note media missing_data";
    private const int MaxMediaLength = 20_000_000;

    public static void Map(RouteGroupBuilder api, BackendServer server)
    {
        api.MapGet("/ping", () => Results.Ok());

        api.MapGet("/time", () => BackendServer.Json(new { ServerTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }));

        api.MapGet("/app-version", (HttpContext context) =>
        {
            AppVersionApi.AppVersionResponse version;
            lock (server.Sync) version = BackendServer.Copy(server.Data.AppVersion);
            if (version?.android != null) version.android.downloadUri = BackendServer.Absolute(context, version.android.downloadUri);
            if (version?.iOS != null) version.iOS.downloadUri = BackendServer.Absolute(context, version.iOS.downloadUri);
            return BackendServer.Json(version);
        });

        api.MapGet("/routes", (HttpContext context) =>
        {
            lock (server.Sync)
            {
                return BackendServer.Json(server.OpenRoutes(BackendServer.User(context)).Select(r => new ApiRoute
                {
                    Id = r.Instance.Id,
                    Name = r.Instance.Name,
                    ExternalTaskID = r.Instance.TemplateId,
                    DueDate = DateTimeOffset.TryParse(r.Instance.DueDate, out var due) ? due.ToUnixTimeMilliseconds() : 0,
                    Status = r.Instance.Status,
                    PointIds = (r.Instance.PointOrder ?? r.Template.PointOrder)?.Select(p => p.Id).ToList()
                }).ToList());
            }
        });

        api.MapGet("/route-templates", (HttpContext context) =>
        {
            lock (server.Sync)
            {
                var visible = server.VisibleAccessNodes(BackendServer.User(context));
                return BackendServer.Json(server.Data.Templates.Where(t => visible.Contains(t.PlantId)).Select(t =>
                {
                    var pointIds = t.PointOrder?.Select(p => p.Id).ToList() ?? new List<string>();
                    return new BraretoRouteTemplate
                    {
                        Id = t.Id,
                        Name = t.Name,
                        PointIds = pointIds,
                        ETag = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(
                            System.Text.Encoding.UTF8.GetBytes(t.Name + "|" + string.Join(",", pointIds))))
                    };
                }).ToList());
            }
        });

        api.MapPut("/routes/{routeId}/status", (HttpContext context, string routeId, SetRouteStatusRequest request) =>
        {
            lock (server.Sync)
            {
                var user = BackendServer.User(context);
                var instance = server.Data.Instances.FirstOrDefault(i => i.Id == routeId);
                var template = server.Data.Templates.FirstOrDefault(t => t.Id == instance?.TemplateId);
                if (template == null || !server.VisibleAccessNodes(user).Contains(template.PlantId))
                {
                    return BackendServer.Error(404, "route not found");
                }
                instance.Status = request.Status.ToString();
                request.RouteID = routeId;
                server.Store.Add(request);
                return BackendServer.Json(new SetRouteStatusResponse { IsRecieved = true });
            }
        });

        // Instances the app made from a template (rewalks); accepted when the template is seen, and
        // kept with the route instances (route lists, status updates) for the user who posted them.
        api.MapPost("/routes/instances", (HttpContext context, PostRoutesInstancesRequest request) =>
        {
            lock (server.Sync)
            {
                var user = BackendServer.User(context);
                var visible = server.VisibleAccessNodes(user);
                var accepted = new List<string>();
                foreach (var instance in request.Instances ?? new List<RouteInstance>())
                {
                    var template = server.Data.Templates.FirstOrDefault(t => t.Id == instance.TemplateID);
                    if (string.IsNullOrEmpty(instance.ID) || template == null || !visible.Contains(template.PlantId)) continue;
                    server.Store.Add(instance);
                    server.Data.Instances.Add(new SeedInstance
                    {
                        Id = instance.ID, Name = instance.Name, TemplateId = instance.TemplateID, Status = instance.Status,
                        DueDate = DateTimeOffset.FromUnixTimeMilliseconds(instance.DueDateTimestamp).ToString("o"),
                        CreatedAt = DateTimeOffset.FromUnixTimeMilliseconds(instance.CreatedTimestamp).ToString("o"),
                        PointOrder = instance.NodeIds?.Select(id => new GraphQLPointOrder { Id = id }).ToList(),
                        AssignedTo = new List<string> { user.Id },
                    });
                    accepted.Add(instance.ID);
                }
                return BackendServer.Json(new PostRoutesInstancesResponse { Instances = accepted });
            }
        });

        api.MapPost("/measurements", (HttpContext context, CreateMeasurementRequest request) =>
        {
            lock (server.Sync)
            {
                var user = BackendServer.User(context);
                var nodes = server.Nodes();
                var results = new List<CreateMeasurementResponse.Measurement>();
                foreach (var measurement in request.Measurements ?? new List<MeasurementRequest>())
                {
                    var error = Check(server, user, nodes, measurement);
                    if (error == null && (measurement.RequestID == null || !server.Store.Measurements.Any(m => m.RequestID == measurement.RequestID)))
                    {
                        server.Store.Add(measurement);
                    }
                    results.Add(new CreateMeasurementResponse.Measurement
                    {
                        RequestID = measurement.RequestID,
                        Timestamp = measurement.Timestamp,
                        Synced = error == null,
                        ErrorString = error,
                        ErrorMessage = error == null ? null : $"{error}: point {measurement.PointID}"
                    });
                }
                return BackendServer.Json(new CreateMeasurementResponse
                {
                    PointID = request.Measurements?.FirstOrDefault()?.PointID,
                    Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    MeasurementDataID = Guid.NewGuid().ToString(),
                    Measurements = results
                });
            }
        });

        // The latest Amount values of a node, oldest first, from the data file's and the posted
        // measurements (numeric values and vibration overall values).
        api.MapPost("/measurements/graph-points", (GetGraphPointsRequest request) =>
        {
            lock (server.Sync)
            {
                var points = server.Data.Measurements.Cast<MeasurementRequest>().Concat(server.Store.Measurements)
                    .Where(m => m.PointID == request.NodeID)
                    .Select(m => (m.Timestamp, Value: Value(m)))
                    .Where(m => m.Value != null)
                    .OrderByDescending(m => m.Timestamp)
                    .Take(request.Amount > 0 ? request.Amount : int.MaxValue)
                    .OrderBy(m => m.Timestamp)
                    .Select(m => new GraphPoint { X = m.Timestamp, Y = m.Value.Value.Y, YUnit = m.Value.Value.Unit })
                    .ToList();
                return BackendServer.Json(new GetGraphPointResponse { Points = points });
            }
        });

        // The newer code wins: an older UpdatedAt than the server's leaves the server's code.
        api.MapPut("/assets/{assetId}/qr-code", (HttpContext context, string assetId, SetQRCodeRequest request) =>
        {
            lock (server.Sync)
            {
                var nodes = server.Nodes();
                if (!nodes.TryGetValue(assetId, out var asset) || asset.Type != "asset" || !server.CanSee(BackendServer.User(context), assetId, nodes))
                {
                    return BackendServer.Error(404, "asset not found");
                }
                var code = asset.Metadata.FirstOrDefault(m => m.Key == "customNodeId");
                var stamp = asset.Metadata.FirstOrDefault(m => m.Key == "customNodeIdTimestamp");
                long.TryParse(stamp?.Value, out var current);
                var updatedAt = request.UpdatedAt.ToUnixTimeMilliseconds();
                var didUpdate = stamp == null || updatedAt > current;
                if (didUpdate)
                {
                    asset.Metadata.RemoveAll(m => m.Key is "customNodeId" or "customNodeIdTimestamp");
                    asset.Metadata.Add(new() { Key = "customNodeId", Value = request.QRCode });
                    asset.Metadata.Add(new() { Key = "customNodeIdTimestamp", Value = updatedAt.ToString() });
                    (code, current) = (asset.Metadata[^2], updatedAt);
                }
                server.Store.Add(new QRCodeUpdate(assetId, request.QRCode, request.UpdatedAt, didUpdate));
                return BackendServer.Json(new SetQRCodeResponse(didUpdate, new CurrentQRCode(assetId, code?.Value, DateTimeOffset.FromUnixTimeMilliseconds(current))));
            }
        });

        api.MapGet("/assets/{assetId}/things", (HttpContext context, string assetId) =>
        {
            lock (server.Sync)
            {
                var nodes = server.Nodes();
                if (!nodes.TryGetValue(assetId, out var asset) || asset.Type != "asset" || !server.CanSee(BackendServer.User(context), assetId, nodes))
                {
                    return BackendServer.Error(404, "asset not found");
                }
                var things = new List<Thing>();
                if (asset.AssetImage != null)
                {
                    var image = BackendServer.Copy(asset.AssetImage);
                    image.ContentUrl = BackendServer.Absolute(context, image.ContentUrl);
                    things.Add(image);
                }
                return BackendServer.Json(new AssetThing { Things = things });
            }
        });

        // {"pointId": [files] | null}: null for points without files, unknown or not seen.
        api.MapGet("/additional-files", (HttpContext context, string point_ids) =>
        {
            lock (server.Sync)
            {
                var user = BackendServer.User(context);
                var nodes = server.Nodes();
                var result = new Dictionary<string, List<AdditionalFile>>();
                foreach (var id in (point_ids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    result[id] = nodes.TryGetValue(id, out var node) && node.AdditionalFiles?.Count > 0 && server.CanSee(user, id, nodes)
                        ? Files(context, node.AdditionalFiles)
                        : null;
                }
                return BackendServer.Json(result);
            }
        });

        api.MapPost("/logs", (LogMessageRequest request) =>
        {
            server.Store.Add(request);
            return Results.Ok();
        });

        api.MapGet("/firmware/quickcollect", (HttpContext context) =>
        {
            GetQcFirmwareInfo info;
            lock (server.Sync) info = server.Data.QcFirmware;
            FirmwareRevisionModel Absolute(FirmwareRevisionModel m) => m == null ? null
                : new FirmwareRevisionModel { Revision = m.Revision, Version = m.Version, Uri = BackendServer.Absolute(context, m.Uri) };
            return BackendServer.Json(info == null ? null : new GetQcFirmwareInfo { Mk24 = Absolute(info.Mk24), Bgm = Absolute(info.Bgm), Cmdt392 = Absolute(info.Cmdt392) });
        });
    }

    internal static List<AdditionalFile> Files(HttpContext context, List<AdditionalFile> files)
    {
        var copy = BackendServer.Copy(files);
        copy.ForEach(file => file.URL = BackendServer.Absolute(context, file.URL));
        return copy;
    }

    /// <summary>
    /// The error code the server answers for one measurement, or null when it is accepted.
    /// </summary>
    private static string Check(BackendServer server, SeedUser user, Dictionary<string, Core.Api.GraphQL.GraphQLNodeV2> nodes, MeasurementRequest m)
    {
        // Missing values come for assets too: the app posts an asset's compliance status as one.
        if (m.PointID == null || !nodes.TryGetValue(m.PointID, out var point) ||
            !PointTypes.Split(' ').Contains(point.Type) && !(point.Type == "asset" && m.MeasurementType == "missing_data"))
        {
            return CreateMeasurementResponse.ErrorStringNodeDoesNotExist;
        }
        if (!server.CanSee(user, m.PointID, nodes)) return CreateMeasurementResponse.ErrorStringMissingPermission;
        if (!MeasurementTypes.Split(' ').Contains(m.MeasurementType)) return CreateMeasurementResponse.ErrorStringUnknownMeasurementType;

        SensorData signature = m.MeasurementType switch
        {
            "acceleration" => m.AccelerationData,
            "velocity" => m.VelocityData,
            "envelope" => m.EnvelopeData,
            _ => null
        };
        bool complete = m.MeasurementType switch
        {
            "numeric" => m.NumericData != null,
            "single_choice" => !string.IsNullOrEmpty(m.SingleChoiceData?.Answer),
            "multi_choice" => m.MultiChoiceData?.Answers != null,
            "acceleration" or "velocity" or "envelope" => signature != null,
            "note" => !string.IsNullOrEmpty(m.Note),
            "media" => !string.IsNullOrEmpty(m.Media),
            _ => !string.IsNullOrEmpty(m.MissingData?.Reason)
        };
        if (!complete) return CreateMeasurementResponse.ErrorStringInvalidRequest;
        if (signature != null && string.IsNullOrEmpty(signature.Unit) && string.IsNullOrEmpty(signature.Spectrum?.YUnit))
        {
            return CreateMeasurementResponse.ErrorStringMissingYUnit;
        }
        if (m.Media?.Length > MaxMediaLength) return CreateMeasurementResponse.ErrorStringMetadataTooLarge;
        return null;
    }

    private static (double Y, string Unit)? Value(MeasurementRequest m) => m.MeasurementType switch
    {
        "numeric" when m.NumericData != null => (m.NumericData.Value, m.NumericData.Unit),
        "acceleration" when m.AccelerationData != null => (m.AccelerationData.OverallValue, m.AccelerationData.Unit),
        "velocity" when m.VelocityData != null => (m.VelocityData.OverallValue, m.VelocityData.Unit),
        "envelope" when m.EnvelopeData != null => (m.EnvelopeData.OverallValue, m.EnvelopeData.Unit),
        _ => null
    };

    internal class PostRoutesInstancesRequest
    {
        public List<RouteInstance> Instances { get; set; }
    }

    internal class SetQRCodeRequest
    {
        public string QRCode { get; set; }
        public DateTimeOffset UpdatedAt { get; set; }
    }
}
