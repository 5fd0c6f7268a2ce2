/*
 * Declares creating a Route from a template id and a long due date, and posting such instances.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Services.RouteTemplates
{
    public interface IRouteTemplateService
    {
        Task<Route> CreateRouteInstance(string routeTemplateId, long dueDate);
        Task<IList<string>> PostNewInstances(IList<Route> instances);
    }
}
