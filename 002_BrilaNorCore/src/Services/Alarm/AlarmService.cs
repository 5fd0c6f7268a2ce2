/*
 * Looks up a stored alarm threshold for a node and route, then either returns it, optionally
 * converted to imperial units, or uses it to grade a reading. Numeric readings are graded by the
 * threshold's own window rules. Inspection answers are matched against the threshold's configured
 * choices and reduced to the most severe status among them. Every lookup goes through the injected
 * repository with the same node and route pair. A null node or a missing threshold yields
 * NOT_CONFIGURED rather than an error.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Services.Alarm;

public class AlarmService : IAlarmService
{
    private readonly ISQLiteAlarmThresholdRepository alarmThresholdRepository;

    public AlarmService(ISQLiteAlarmThresholdRepository alarmThresholdRepository)
    {
        this.alarmThresholdRepository = alarmThresholdRepository;
    }

    /// <summary>
    /// When isMetric is true the stored threshold is returned unchanged. Otherwise velocity bounds
    /// go through MetricRmsToImperialPeak and temperature bounds through CelciusToFahrenheit, and
    /// any other or null measurement type comes back unconverted. The conversion writes into the
    /// fetched object's properties rather than building a new one.
    /// </summary>
    public async Task<AlarmThreshold?> GetAlarmThreshold(string nodeId, string routeId, Models.SQLite.MeasurementType? measurementType = null, bool isMetric = true)
    {
        var alarmThreshold = await alarmThresholdRepository.GetById(nodeId, routeId);
        if (alarmThreshold == null) return null;

        if (isMetric)
        {
            return alarmThreshold;
        }

        if (measurementType == Models.SQLite.MeasurementType.Velocity)
        {
            // Each bound is converted only when it has a value and is not double.MinValue; a null
            // or double.MinValue bound is passed through as stored.
            if (alarmThreshold.OuterHigh.HasValue)
            {
                if (alarmThreshold.OuterHigh != double.MinValue)
                {
                    alarmThreshold.OuterHigh = MetricImperialConverter.MetricRmsToImperialPeak(alarmThreshold.OuterHigh);
                }
            }
            if (alarmThreshold.InnerHigh.HasValue)
            {
                if (alarmThreshold.InnerHigh != double.MinValue)
                {
                    alarmThreshold.InnerHigh = MetricImperialConverter.MetricRmsToImperialPeak(alarmThreshold.InnerHigh);
                }
            }
            if (alarmThreshold.OuterLow.HasValue)
            {
                if (alarmThreshold.OuterLow != double.MinValue)
                {
                    alarmThreshold.OuterLow = MetricImperialConverter.MetricRmsToImperialPeak(alarmThreshold.OuterLow);
                }
            }
            if (alarmThreshold.InnerLow.HasValue)
            {
                if (alarmThreshold.InnerLow != double.MinValue)
                {
                    alarmThreshold.InnerLow = MetricImperialConverter.MetricRmsToImperialPeak(alarmThreshold.InnerLow);
                }
            }
            return alarmThreshold;
        }
        else if (measurementType == Models.SQLite.MeasurementType.Temperature)
        {
            // The same per-bound rule as the velocity branch applies here, so null or
            // double.MinValue bounds are not run through the Fahrenheit conversion.
            if (alarmThreshold.OuterHigh.HasValue)
            {
                if (alarmThreshold.OuterHigh != double.MinValue)
                {
                    alarmThreshold.OuterHigh = MetricImperialConverter.CelciusToFahrenheit(alarmThreshold.OuterHigh);
                }
            }
            if (alarmThreshold.InnerHigh.HasValue)
            {
                if (alarmThreshold.InnerHigh != double.MinValue)
                {
                    alarmThreshold.InnerHigh = MetricImperialConverter.CelciusToFahrenheit(alarmThreshold.InnerHigh);
                }
            }
            if (alarmThreshold.OuterLow.HasValue)
            {
                if (alarmThreshold.OuterLow != double.MinValue)
                {
                    alarmThreshold.OuterLow = MetricImperialConverter.CelciusToFahrenheit(alarmThreshold.OuterLow);
                }
            }
            if (alarmThreshold.InnerLow.HasValue)
            {
                if (alarmThreshold.InnerLow != double.MinValue)
                {
                    alarmThreshold.InnerLow = MetricImperialConverter.CelciusToFahrenheit(alarmThreshold.InnerLow);
                }
            }
            return alarmThreshold;
        }
        else
        {
            return alarmThreshold;
        }
    }

    /// <summary>
    /// A null node, or no threshold stored for the node and route, gives NOT_CONFIGURED. Otherwise
    /// the value is graded by the threshold's own type, so an INSPECTION threshold also comes back
    /// NOT_CONFIGURED here.
    /// </summary>
    public async Task<AlarmStatus> CalculateAlarmStatus(string? nodeId, string? routeId, double value)
    {
        if (nodeId == null)
        {
            return AlarmStatus.NOT_CONFIGURED;
        }
        var alarmThreshold = await alarmThresholdRepository.GetById(nodeId, routeId);
        return alarmThreshold == null
            ? AlarmStatus.NOT_CONFIGURED
            : alarmThreshold.GetAlarmStatus(value);
    }

    /// <summary>
    /// Returns only the configured choices whose Answer is among the given answers. The list is
    /// empty when there is no threshold, when the threshold is not INSPECTION, or when it has no
    /// choices, so callers never receive null.
    /// </summary>
    private async Task<List<InspectionChoice>> GetInspectionChoices(string nodeId, string? routeId, List<string> choiceValue)
    {
        if (nodeId == null) return new List<InspectionChoice>();
        var alarmThreshold = await alarmThresholdRepository.GetById(nodeId, routeId);
        if (alarmThreshold == null) return new List<InspectionChoice>();
        return alarmThreshold.Type == ThresholdType.INSPECTION
            ? alarmThreshold.Choices?.Where(r => choiceValue.Contains(r.Answer)).ToList() ?? new List<InspectionChoice>()
            : new List<InspectionChoice>();
    }

    /// <summary>
    /// Picks the most severe status present, ranking DANGER over ALERT over GOOD, and pairs it with
    /// instructions. DANGER gets the danger instructions followed by the alert ones, ALERT gets
    /// only alert instructions, and GOOD gets only good ones. For matched choices with statuses
    /// GOOD, DANGER and ALERT, the result is DANGER with two instructions, danger first and then
    /// alert, and the GOOD instruction is dropped. An empty list gives NOT_CONFIGURED with no
    /// instructions.
    /// </summary>
    private Tuple<AlarmStatus, List<string>> GetChoiceAlarmStatus(List<InspectionChoice> statuses)
    {
        var criticalStatus = statuses.Where(r => r.Status == AlarmStatus.DANGER);
        if (criticalStatus?.Count() > 0)
        {
            var list = statuses.Where(r => r.Status == AlarmStatus.DANGER).Select(o => o.Instruction).ToList();
            list.AddRange(statuses.Where(r => r.Status == AlarmStatus.ALERT).Select(o => o.Instruction));
            return Tuple.Create(AlarmStatus.DANGER, list);
        }
        var questionableStatus = statuses.Where(r => r.Status == AlarmStatus.ALERT);
        if (questionableStatus?.Count() > 0)
        {
            return Tuple.Create(AlarmStatus.ALERT, statuses.Where(r => r.Status == AlarmStatus.ALERT).Select(o => o.Instruction).ToList());
        }
        var normalStatus = statuses.Where(r => r.Status == AlarmStatus.GOOD);
        if (normalStatus?.Count() > 0)
        {
            return Tuple.Create(AlarmStatus.GOOD, statuses.Where(r => r.Status == AlarmStatus.GOOD).Select(o => o.Instruction).ToList());
        }
        return Tuple.Create(AlarmStatus.NOT_CONFIGURED, new List<string>());
    }

    /// <summary>
    /// The single answer is wrapped in a one-element list so it shares the multi-answer path. The
    /// tuple's instruction list is discarded and only the status is returned. An answer that
    /// matches no choice gives NOT_CONFIGURED.
    /// </summary>
    public async Task<AlarmStatus> GetAlarmStatusByAnswer(string nodeId, string? routeId, string answer)
    {
        var inspectionChoices = await GetInspectionChoices(nodeId, routeId, new List<string>{ answer });
        var alarmStatus = GetChoiceAlarmStatus(inspectionChoices);
        return alarmStatus.Item1;
    }

    /// <summary>
    /// With several answers the status is the worst among all matched choices, so one DANGER answer
    /// outweighs any number of GOOD ones.
    /// </summary>
    public async Task<AlarmStatus> GetAlarmStatusByAnswers(string nodeId, string? routeId, List<string> answers)
    {
        var inspectionChoices = await GetInspectionChoices(nodeId, routeId, answers);
        var alarmStatus = GetChoiceAlarmStatus(inspectionChoices);
        return alarmStatus.Item1;
    }
}
