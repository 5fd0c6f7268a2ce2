/*
 * Gets a speed for a shaft on a route from a measurement location and its point ids, and caches a
 * speed per route and shaft.
 */
namespace BrilaNor.Core.Services
{
    public interface INodeSpeedService
    {
        Task<double> GetSpeed(string routeId, string shaftId, string measurementLocationId, IEnumerable<string> measurementPointIds);
        void SetCachedSpeed(string routeId, string shaftId, double speed);
    }
}
