/*
 * Builds the summary list for one asset's measurements on an ad hoc route, and handles saving that
 * route. Route and asset ids come from a payload resolved once in the constructor. Populate
 * gathers the asset's points, its measurement locations, the route's measurements grouped by point
 * and the ids of points with metadata. It turns each direct child point and each measurement
 * location into a SummaryMeasurement and sorts them by position. OnSaveTapped marks the route
 * saved, then uses a user setting as a one-time flag, so the saved popup appears only once and
 * later saves close the view.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;

namespace BrilaNor.Core.Presenters.Hierarchy;

/// <summary>
/// One row of the summary: either a single point or a whole measurement location. Skipped means no
/// measurement was found for it, and Position drives the final sort.
/// </summary>
public class SummaryMeasurement
{
    public string Name { get; set; }
    public bool Skipped { get; set; }
    public AlarmStatus AlarmStatus { get; set; }
    public bool HasAttachments { get; set; }
    public long Position { get; set; }
    
}

public class HierarchySummaryPresenter : IPresenterLifecycleAsync
{
    private readonly IHierarchySummaryView view;
    private readonly ISQLiteMeasurementRepository measurementRepository;
    private readonly ISQLiteAdHocRouteHierarchyRepository hierarchyRepository;
    private readonly ISQLiteMetadataRepository metadataRepository;
    private readonly ISQLiteUserSettingsRepository userSettingsRepository;
    private readonly ISQLiteRoutesRepository routesRepository;
    private readonly string routeId;
    private readonly string assetId;

    public HierarchySummaryPresenter(IHierarchySummaryView view)
    {
        measurementRepository = CoreIocContainer.Resolve<ISQLiteMeasurementRepository>();
        hierarchyRepository = CoreIocContainer.Resolve<ISQLiteAdHocRouteHierarchyRepository>();
        metadataRepository = CoreIocContainer.Resolve<ISQLiteMetadataRepository>();
        userSettingsRepository = CoreIocContainer.Resolve<ISQLiteUserSettingsRepository>();
        routesRepository = CoreIocContainer.Resolve<ISQLiteRoutesRepository>();
        var payload = CoreIocContainer.Resolve<IPointsPagePayload>();
        routeId = payload.RouteId;
        assetId = payload.AssetId;

        this.view = view;
    }
    
    /// <summary>
    /// This is async void, so the caller cannot await it. The route is marked saved before the
    /// popup-or-close decision is made.
    /// </summary>
    public async void OnSaveTapped()
    {
        await routesRepository.SetAdHocRouteSaved(routeId);
        if (await SetDidShowMeasurementSavedPopupIfNotSet())
        {
            view.ShowMeasurementsSavedPopup();
        }
        else
        {
            view.Close();
        }
    }

    /// <summary>
    /// Returns true only when the setting is absent or its value is null, and stores "true" in the
    /// same step. The first call therefore returns true, and later calls return false while the
    /// stored value stays non-null.
    /// </summary>
    async Task<bool> SetDidShowMeasurementSavedPopupIfNotSet()
    {
        var didShowMeasurementsSavedPopup = await userSettingsRepository.GetById("didShowMeasurementsSavedPopup");
        if (didShowMeasurementsSavedPopup?.Value == null)
        {
            await userSettingsRepository.AddOrUpdate(new SQLiteSetting
            {
                Key = "didShowMeasurementsSavedPopup",
                Value = "true"
            });
            return true;
        }

        return false;
    }
    

    public void ConnectListeners()
    {
        
    }

    public void DisconnectListeners()
    {
    }

    public void InitView()
    {
    }

    public async Task<bool> Populate()
    {
        view.SetSummary(await GetMeasurementSummaries());
        return true;
    }

    private async Task<List<SummaryMeasurement>> GetMeasurementSummaries()
    {
        var assetPoints = (await hierarchyRepository.GetPointsForAsset(assetId)).ToList();
        var measurementLocations = await hierarchyRepository.GetMeasurementLocations(assetId);
        // Grouping by point id maps each point to all of its measurements. A point with no group
        // is treated as skipped.
        var groupedMeasurements = (await measurementRepository.GetRouteMeasurement(routeId)).AsEnumerable().GroupBy(m => m.PointId);
        var measurementsByPointId = groupedMeasurements.ToDictionary(g => g.Key);
        // Points are keyed by parent id. The asset id key gives the points directly under the
        // asset, and each measurement location id gives the points under that location.
        var pointsByParentId = assetPoints.GroupBy(p => p.ParentId).ToDictionary(g => g.Key);
        var pointIdsWithMetadata = (await metadataRepository.GetPointIdsWithMetadata(routeId));
        var pointsWithMetadata = pointIdsWithMetadata;
        // For a direct point, AlarmStatus is the Max over its measurements' statuses, which
        // compares the enum's underlying values, so the largest value wins. A point with no
        // measurements gets NOT_CONFIGURED.
        var pointSummaries = (pointsByParentId.TryGetValue(assetId, out var asset) ? asset.ToList() : new List<AdHocRoutePoint>())
            .Select(ip => new SummaryMeasurement()
            {
                Name = ip.Name, 
                Position = ip.Position ?? 0, 
                Skipped = !measurementsByPointId.ContainsKey(ip.Id), 
                HasAttachments = pointsWithMetadata.Contains(ip.Id), 
                AlarmStatus = measurementsByPointId.TryGetValue(ip.Id, out var pointGrouping) ? pointGrouping.Select(m => m.MeasurementAlarmStatus).DefaultIfEmpty(AlarmStatus.NOT_CONFIGURED).Max() : AlarmStatus.NOT_CONFIGURED
            });

        // Each location aggregates only its direct child points. It is skipped only if none of
        // them has a measurement, has attachments if any child point has metadata, and takes the
        // highest alarm value across all child measurements. Example: two child points, one
        // measured and one not, give Skipped false.
        var locationSummaries = measurementLocations.Select(ml =>
        {
            var pointIds = pointsByParentId.TryGetValue(ml.Id, out var location) ? location.Select(p => p.Id).ToList() : new List<string>();
            var measurements = (pointIds.SelectMany(pointId => measurementsByPointId.TryGetValue(pointId, out var measurementGroup) ? measurementGroup : Enumerable.Empty<IMeasurement>())).ToList();
            return new SummaryMeasurement()
            {
                Name = ml.Label, 
                Position = ml.Position ?? 0, 
                Skipped = !measurements.Any(), 
                HasAttachments = pointIds.Any(pointId => pointsWithMetadata.Contains(pointId)), 
                AlarmStatus = measurements.Select(m => m.MeasurementAlarmStatus).DefaultIfEmpty(AlarmStatus.NOT_CONFIGURED).Max()
            };
        });
        // Locations come before points in the concatenation, and OrderBy is stable, so on equal
        // Position a location stays ahead of a point. A missing position counts as 0.
        return locationSummaries.Concat(pointSummaries).OrderBy(sm => sm.Position).ToList();
    }
}
