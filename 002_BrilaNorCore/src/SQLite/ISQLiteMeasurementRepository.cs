/*
 * Contract for measurement storage: creating, adding, updating, querying and deleting measurements
 * by id, point, route or measurement type, and counting or listing those not yet synced.
 * CreateMeasurement builds an object for a given measurement type, which callers then pass to Add
 * or AddOrUpdate. Two observables let subscribers react to added and deleted measurements without
 * polling.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.ViewHelpers;

namespace BrilaNor.Core.SQLite;

public interface ISQLiteMeasurementRepository
{
	Task<IMeasurement> GetLatestByPointId(string pointId, string routeId);
	Task<List<IMeasurement>> GetRouteMeasurement(string routeId);
	Task<bool> HasMeasurements(string routeId);
	/// <summary>
	/// The list passed in names routes to leave out of the unsynced check.
	/// </summary>
	Task<bool> ExistsUnsynced(List<string> ignoreRouteIds);
	Task<IEnumerable<IMeasurement>> GetAllUnsynced();
	Task<IEnumerable<IMeasurement>> GetAllUnsynced(MeasurementType type);
	Task<int> GetUnsyncedCountWithRouteId(string routeId);
	Task<int> DeleteMeasurementsOfType(string nodeId, string routeId, MeasurementType measurementType);
	Task<IEnumerable<IMeasurement>> GetUnsyncedMeasurementInRoute(string routeId);
	Task<IEnumerable<IMeasurement>> GetUnsyncedMeasurementInRoute(string routeId, MeasurementType type);
	IMeasurement CreateMeasurement(MeasurementType type);
	Task<bool> Add(IMeasurement measurement);
	Task AddAll(IEnumerable<IMeasurement> measurements);
	Task<IMeasurement> GetById(string id);
	Task Update(IMeasurement measurement);
	Task<bool> AddOrUpdate(IMeasurement measurement);
	/// <summary>
	/// Takes a raw value, unit and alarm status for a point and route, rather than a measurement
	/// object built with CreateMeasurement.
	/// </summary>
	Task SetNumericMeasurement(string pointId, string routeId, double value, string unit, AlarmStatus alarmStatus);
	Task<bool> DeleteById(string id);
	Task Clear();
	Task<int> Count();
	Task<IEnumerable<IMeasurement>> Query(string pointId);
	/// <summary>
	/// The result is nullable, so callers must handle a null timestamp.
	/// </summary>
	Task<DateTimeOffset?> GetFirstCollectionTimestamp(string routeId);

	IObservable<IMeasurement> OnMeasurementAdded { get; }
	IObservable<IMeasurement> OnMeasurementDeleted { get; }
	Task<bool> HasMeasurementForPoint(MultiNode multiNode, string routeId);
	Task DeleteMeasurements(RouteId routeId);
	Task<List<IMeasurement>> GetMeasurements(MeasurementLocation mloc, RouteId routeId);
}
