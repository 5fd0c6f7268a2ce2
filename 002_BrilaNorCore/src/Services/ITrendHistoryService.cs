/*
 * Returns a PlotModelBuilder with trend data for a point on a route.
 */
using BrilaNor.Core.Plots;

namespace BrilaNor.Core.Services
{
    public interface ITrendHistoryService
    {
        Task<PlotModelBuilder> GetTrend(string pointId, string routeId);
    }
}
