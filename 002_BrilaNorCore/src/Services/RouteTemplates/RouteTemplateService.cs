/*
 * Turns a stored route template into a locally created route and pushes such routes to the remote
 * routes API. CreateRouteInstance copies the template's id and name into a new Route with a fresh
 * GUID, saves it, then links the template's point ids to the new route id. PostNewInstances later
 * reads those point ids back for each route to build the request payload. API failures are logged
 * at a level chosen by exception type and are always rethrown.
 */
using BrilaNor.Core.Api.Exceptions;
using BrilaNor.Core.Api.Routes;
using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.SQLite;
using Foundation;

namespace BrilaNor.Core.Services.RouteTemplates;

public class RouteTemplateService : IRouteTemplateService
{
    private readonly ISQLiteRoutesRepository routesRepository;
    private readonly ISQLiteRoutePointRepository routePointRepository;
    private readonly IBraretoRoutesApi routesApi;
    private readonly ISQLiteRouteTemplatesRepository routeTemplatesRepository;
    private readonly ISQLiteRouteTemplatePointRepository routeTemplatePointRepository;
    private readonly ILogger logger;

    public RouteTemplateService(ILogger logger, ISQLiteRouteTemplatesRepository routeTemplatesRepository,
        ISQLiteRoutesRepository routesRepository, ISQLiteRoutePointRepository routePointRepository,
        IBraretoRoutesApi routesApi, ISQLiteRouteTemplatePointRepository routeTemplatePointRepository)
    {
        this.logger = logger;
        this.routeTemplatesRepository = routeTemplatesRepository;
        this.routesRepository = routesRepository;
        this.routePointRepository = routePointRepository;
        this.routesApi = routesApi;
        this.routeTemplatePointRepository = routeTemplatePointRepository;
    }

    public async Task<Route> CreateRouteInstance(string routeTemplateId, long dueDate)
    {
        IRouteTemplate template = await routeTemplatesRepository.GetById(routeTemplateId);
        // An unknown template id returns null and creates nothing.
        if (template == null)
        {
            return null;
        }
        
        // Create route instance
        Route route = new Route
        {
            Id = Guid.NewGuid().ToString(),
            TemplateId = template.Id,
            Name = template.Name,
            DueDate = dueDate,
            Status = RouteStatus.Received,
            Created = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            IsLocallyCreated = true
        };
        // Created is in UTC Unix milliseconds and Status starts as Received; the route row is
        // written before any point ids are linked to its new Id.
        await routesRepository.AddOrUpdate(route);

        // Create route instance points
        List<SQLiteRouteTemplatePoint> templatePoints = await routeTemplatePointRepository.GetRouteTemplatePoints(routeTemplateId);
        // Only the PointId of each template point carries over, keyed by the new route Id rather
        // than the template Id.
        await routePointRepository.SetRoutePointIds(route.Id, templatePoints.Select(p => p.PointId));
        return route;
    }

    public async Task<IList<string>> PostNewInstances(IList<Route> routes)
    {
        try
        {
            // Point id lookups for all routes run concurrently through Task.WhenAll, and the
            // resulting array keeps the order of the input routes.
            RouteInstance[] instances = await Task.WhenAll(routes.Select(async r => new RouteInstance
            {
                ID = r.Id,
                TemplateID = r.TemplateId,
                Name = r.Name,
                Status = r.GetBraretoRouteStatus(),
                DueDateTimestamp = r.DueDate,
                CreatedTimestamp = r.Created,
                NodeIds = await routePointRepository.GetRoutePointIds(r.Id)
            }));

            // A null response or a null Instances list collapses to an empty list.
            return (await routesApi.PostNewInstances(instances))?.Instances ?? [];
        }
        catch (UnauthorizedResponseException e)
        {
            // Unauthorized responses are logged only at info level before being rethrown.
            logger.Info(e, "PostNewInstances failed with unauthorized");
            throw;
        }
        catch (ApiResponseException e)
        {
            logger.Error(e, $"PostNewInstances HTTP request failed: {e.StatusCode}");
            throw;
        }
        catch (Exception e) when (e.IsUnstableNetwork())
        {
            // Catch clauses are tried in order, so this one sees only exceptions the earlier
            // clauses did not match and the IsUnstableNetwork filter accepts; these are logged as
            // warnings instead of errors.
            logger.Warn(e, "PostNewInstances failed");
            throw;
        } catch (Exception e)
        {
            logger.Error(e, "PostNewInstances failed");
            throw;
        }
    }
}
