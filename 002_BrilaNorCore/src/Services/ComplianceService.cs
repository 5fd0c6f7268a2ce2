/*
 * Records a compliance status per asset and route through the measurement service, and raises
 * OnComplianceChanged once per batch. Resetting removes each asset's compliance measurement;
 * saving removes it and then writes a new one with the given status id. Both walk the assets in
 * list order and publish the ids they processed in a single event. The status "OK" marks a reset,
 * and HasCompliance treats a missing or "OK" measurement as no compliance.
 */
using BrilaNor.Core.Services.Measurements;
using Foundation;

namespace BrilaNor.Core.Services;

public interface IComplianceService
{
    /// <summary>
    /// Deletes the compliance measurement and notifies other views
    /// </summary>
    /// <returns>If the deletion was successful</returns>
    public Task<bool> ResetCompliance(List<string> assetIds, string routeId);

    /// <summary>
    /// Deletes and stores the new compliance measurement, and notifies other views
    /// </summary>
    public Task SaveCompliance(List<string> assetIds, string complianceStatusId, string routeId);

    /// <summary>
    /// Notifies other views that compliance has changed
    /// </summary>
    public event EventHandler<ComplianceChangedEventArgs> OnComplianceChanged;

    public Task<bool> HasCompliance(string assetId, string routeId);
}

public class ComplianceChangedEventArgs : EventArgs
{
    /// <summary>
    /// Assets handled by the batch that raised the event.
    /// </summary>
    public List<string> AssetIds { get; set; }
    public string RouteId { get; set; }
    /// <summary>
    /// Either the status id passed to SaveCompliance, or "OK" after a reset.
    /// </summary>
    public string Status { get; set; }
}

public class ComplianceService : IComplianceService
{
    private readonly IMeasurementService _measurementService;
    private readonly ILogger _logger;

    public event EventHandler<ComplianceChangedEventArgs> OnComplianceChanged;

    public ComplianceService(IMeasurementService measurementService, ILogger logger)
    {
        _measurementService = measurementService;
        _logger = logger;
    }

    public async Task<bool> ResetCompliance(List<string> assetIds, string routeId)
    {
        var resetAssetIds = new List<string>();
        // Assets are removed one at a time, and the first failed removal returns false with no
        // event. For [a, b, c] failing at b, a stays removed and c is never touched.
        foreach (var assetId in assetIds)
        {
            var removed = await _measurementService.RemoveComplianceMeasurement(assetId, routeId);
            if (!removed)
            {
                _logger.Error(
                    $"Failed to delete Compliance when user set compliance to OK. Asset: {assetId} Route: {routeId}");
                return false;
            }

            resetAssetIds.Add(assetId);
        }

        // With an empty list no removal runs, but the event still fires with an empty list and
        // true is returned.
        NotifyComplianceReset(resetAssetIds, routeId);
        return true;
    }

    public async Task SaveCompliance(List<string> assetIds, string complianceStatusId, string routeId)
    {
        // A null or empty list, or a missing status, returns silently without raising an event.
        if (assetIds == null || !assetIds.Any() || string.IsNullOrEmpty(complianceStatusId))
        {
            return;
        }

        var setAssetIds = new List<string>();
        foreach (var assetId in assetIds)
        {
            // Unlike in ResetCompliance, the removal result is ignored here; any existing
            // measurement is cleared before the new one is saved.
            await _measurementService.RemoveComplianceMeasurement(assetId, routeId);
            await _measurementService.SaveCompliance(assetId,
                new BrilaNor.Core.SQLite.RouteId(routeId), complianceStatusId);
            setAssetIds.Add(assetId);
        }

        NotifyComplianceSet(setAssetIds, routeId, complianceStatusId);
    }

    private void NotifyComplianceReset(List<string> assetIds, string routeId)
    {
        // Handlers run synchronously on the calling thread; with no subscribers nothing happens.
        OnComplianceChanged?.Invoke(this,
            new ComplianceChangedEventArgs { AssetIds = assetIds, RouteId = routeId, Status = "OK" });
    }

    private void NotifyComplianceSet(List<string> assetIds, string routeId, string status)
    {
        OnComplianceChanged?.Invoke(this,
            new ComplianceChangedEventArgs { AssetIds = assetIds, RouteId = routeId, Status = status });
    }

    public async Task<bool> HasCompliance(string assetId, string routeId)
    {
        var complianceMeasurement = await _measurementService.GetComplianceByAssetId(assetId, routeId);
        // A measurement whose status is "OK", as a reset announces, counts as no compliance.
        return complianceMeasurement != null && complianceMeasurement.ComplianceStatus != "OK";
    }
}
