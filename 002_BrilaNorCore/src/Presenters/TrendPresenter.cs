/*
 * Loads trend plots for the point chosen on the points page and shows them with the point's name.
 * Route and point ids are copied from IPointsPagePayload at construction. InitView asks
 * GetNodesIds which node ids to plot, then fetches one trend per id through ITrendHistoryService
 * concurrently. It passes the non-null results to the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Foundation;
using BrilaNor.Core.Models;
using BrilaNor.Core.Plots;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.ViewHelpers;

namespace BrilaNor.Core.Presenters
{
    public class TrendPresenter
    {
        private readonly ITrendView view;
        private readonly ISQLiteHierarchyRepository hierarchyRepository;
        private readonly ITrendHistoryService trendHistoryService;
        private readonly ILogger logger;

        private List<PlotModelBuilder> trends;

        private readonly string routeId;
        private readonly string pointId;

        public TrendPresenter(ITrendView view)
        {
            this.view = view;
            this.trendHistoryService = CoreIocContainer.Resolve<ITrendHistoryService>();
            this.hierarchyRepository = CoreIocContainer.Resolve<ISQLiteHierarchyRepository>();
            this.logger = CoreIocContainer.Resolve<ILogger>();

            var pointsPagePayload = CoreIocContainer.Resolve<IPointsPagePayload>();
            routeId = pointsPagePayload.RouteId;
            pointId = pointsPagePayload.PointId;
        }

        public async void InitView()
        {
            // The point name is shown before the trends load.
            var (ids, name) = await GetNodesIds();
            view.SetPointName(name);

            // Loads only while trends is null, so later InitView calls reuse the cached list.
            // After a failed load trends stays null, the view is given null, and the next call
            // tries again.
            trends ??= await LoadTrends(ids);

            view.SetTrends(trends);
        }

        private async Task<List<PlotModelBuilder>> LoadTrends(List<string> pointIds)
        {
            try
            {
                var trendTasks = pointIds.Select(id => trendHistoryService.GetTrend(id, routeId));
                // Task.WhenAll faults if any single fetch throws, so one failure discards all
                // trends. The catch below then returns null.
                var trends = await Task.WhenAll(trendTasks);
                return trends.Where(trend => trend != null).ToList();
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to get trend history");
                return null;
            }
        }

        private async Task<(List<string> ids, string pointName)> GetNodesIds()
        {
            var vibrationPointPayload = CoreIocContainer.Resolve<IVibrationPointPayload>();

            // A MeasurementLocation in the vibration payload contributes all its node ids and its
            // own name. Otherwise the single node is looked up by pointId and routeId.
            if (vibrationPointPayload.MultiNode is MeasurementLocation m)
                return (m.AllNodeIds.ToList(), m.Name);

            var node = await hierarchyRepository.GetNodeById(pointId, routeId);
            return (new List<string> { node.Id }, node.Name);
        }
    }
}
