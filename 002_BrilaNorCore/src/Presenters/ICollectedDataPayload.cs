/*
 * Carries the route and point ids, which Populate sets together.
 */
namespace BrilaNor.Core.Presenters;
public interface ICollectedDataPayload
{
    string RouteId { get; }
    string PointId { get; }
    void Populate(string routeId, string pointId);
}
