/*
 * Saves, resets and checks compliance status for assets on a route, and exposes an
 * OnComplianceChanged event.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Services
{
    public interface IComplianceService
    {
        Task SaveCompliance(List<string> assetIds, string complianceStatusId, string routeId);
        Task<bool> ResetCompliance(List<string> assetIds, string routeId);
        Task<bool> HasCompliance(string assetId, string routeId);
        event EventHandler<ComplianceChangedEventArgs> OnComplianceChanged;
    }
}
