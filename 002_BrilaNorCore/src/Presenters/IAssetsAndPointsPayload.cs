/*
 * Carries FlocId and RouteId, which Populate sets together.
 */
namespace BrilaNor.Core.Presenters;
public interface IAssetsAndPointsPayload
{
    string FlocId { get; }
    string RouteId { get; }
    void Populate(string flocId, string routeId);
}
