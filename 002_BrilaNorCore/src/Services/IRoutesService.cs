/*
 * Deletes local routes, posts route status changes with or without a createdAt value, marks a
 * route in progress, and force-completes it.
 */
using BrilaNor.Core.Api.Routes;

namespace BrilaNor.Core.Services
{
	public interface IRoutesService
	{
		Task<bool> DeleteLocalRoute (string id);
		Task<bool> PostRouteStatus(string routeId, ApiRouteStatus newStatus);
		Task SetInProgressStatusForRoute (string routeId);
		Task<bool> PostRouteStatus (string routeId, ApiRouteStatus newStatus, long createdAt);
		Task ForceCompleteRoute (string routeId);
	}
}
