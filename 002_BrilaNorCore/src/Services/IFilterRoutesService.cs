/*
 * Asynchronously filters a sequence of rewalkable route templates into a list.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Services
{
	public interface IFilterRoutesService
	{
		Task<List<IRouteTemplate>> FilterRewalkableRoutes(IEnumerable<IRouteTemplate> rewalkableRoutes);
	}
}
