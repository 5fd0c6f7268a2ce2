/*
 * Builds a trend plot for one point. It fetches graph points from the remote measurement service,
 * orders them by X, and combines them with the point's node data and alarm threshold into a
 * PlotModelBuilder.
 */
using BrilaNor.Core.Api.Measurements;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Plots;
using BrilaNor.Core.Services.Alarm;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.SQLite;

namespace BrilaNor.Core.Services
{
    public class TrendHistoryService : ITrendHistoryService
    {
        private readonly IMeasurementService measurementService;
        private readonly IAlarmService alarmService;
        private readonly ISQLiteHierarchyRepository hierarchyRepository;

        public TrendHistoryService(IMeasurementService measurementService, IAlarmService alarmService, ISQLiteHierarchyRepository hierarchyRepository)
        {
            this.measurementService = measurementService;
            this.alarmService = alarmService;
            this.hierarchyRepository = hierarchyRepository;
        }

        public async Task<PlotModelBuilder> GetTrend(string pointId, string routeId)
        {
            var graphPoints = await measurementService.GetLatestGraphPointsFromRemote(pointId);
            // Null or empty remote data yields null rather than an empty plot.
            if (graphPoints == null || graphPoints.Count < 1)
            {
                return null;
            }

            // Sorts the fetched list in place, ascending by X.
            graphPoints.Sort((l, r) => l.X.CompareTo(r.X));

            var point = await hierarchyRepository.GetNodeById(pointId, routeId);
            var threshold = await alarmService.GetAlarmThreshold(pointId, routeId, point.MeasurementType, true);

            // Numeric points get no title.
            var title = point.MeasurementType != MeasurementType.Numeric ? point.Name : null;
            // The node's unit wins; otherwise the first non-empty YUnit among the sorted points is
            // used, or null if there is none.
            var unit = point.Unit ?? graphPoints.Select(p => p.YUnit).FirstOrDefault(unit => !string.IsNullOrEmpty(unit));
            var numDecimals = NumberOfDecimals(point.MeasurementType);

            return new PlotModelBuilder(title, unit, graphPoints, threshold, numDecimals);
        }

        /// <summary>
        /// Decimal places passed to the plot: 4 for acceleration and envelope types, 1 for
        /// temperature, and 2 for everything else, including null; Velocity, for example, gives 2.
        /// </summary>
        private int NumberOfDecimals(MeasurementType? measurementType)
        {
            if (measurementType is not null)
            {
                switch (measurementType)
                {
                    case MeasurementType.Acceleration:
                    case MeasurementType.Envelope2:
                    case MeasurementType.Envelope3:
                        return 4;
                    case MeasurementType.Temperature:
                        return 1;
                }
            }

            return 2;
        }
    }
}
