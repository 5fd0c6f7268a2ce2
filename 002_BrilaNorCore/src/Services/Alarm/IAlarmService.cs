/*
 * Derives an AlarmStatus for a node on a route from a numeric value, a single answer or a list of
 * answers. It also fetches the AlarmThreshold for that node.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.Services.Alarm;

public interface IAlarmService
{
    Task<AlarmStatus> CalculateAlarmStatus(string nodeId, string routeId, double measurementValue);
    /// <summary>
    /// measurementType is optional, and isMetric defaults to true unless the caller passes false.
    /// </summary>
    Task<AlarmThreshold> GetAlarmThreshold(string nodeId, string routeId, MeasurementType? measurementType = null, bool isMetric = true);

    Task<AlarmStatus> GetAlarmStatusByAnswer(string nodeId, string routeId, string answer);
    Task<AlarmStatus> GetAlarmStatusByAnswers(string nodeId, string routeId, List<string> answers);
}
