/*
 * Defines the route point record and the string constants for compliance status. A point carries
 * its measurement, lubrication, inspection and sensor settings, and stores its compliance status
 * as one of the raw strings in ComplianceStatus. The static class sorts those strings into
 * categories: GetCategory maps a status to its category, GetComplianceStatusesOfCategory maps a
 * category back to its statuses, and the two XString methods map a status or a category to its
 * XString from TK, falling back to TK.Empty for anything they don't know.
 */
using Sensor.Sensors.QuickCollect;

using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.Models;

public class AdHocRoutePoint
{
    public string Id { get; set; }
    public string MeasurementLocationCoordinateId { get; set; }
    public string Name { get; set; }
    public string Label { get; set; }
    /// <summary>
    /// Holds one of the ComplianceStatus constants as a plain string; nothing here checks that the
    /// value is one of them.
    /// </summary>
    public string ComplianceStatus { get; set; }
    public MeasurementType? MeasurementType { get; set; }
    public NodeType Type { get; set; }
    public PointType? PointType { get; set; }
    public VisualizationType? VisualizationType { get; set; }
    public double? VisualizationMinValue { get; set; }
    public double? VisualizationMaxValue { get; set; }
    public string QuickCollectTag { get; set; }
    public string ParentId { get; set; }
    public long? Position { get; set; }
    public string Lubricant { get; set; }
    public double LubricantVolume { get; set; }
    public string LubricantUnit { get; set; }
    public MachineState? LubricationMachineState { get; set; }
    public string LubricateInstructions { get; set; }
    public List<string> Answers { get; set; }
    public string Unit { get; set; }
    public double FixedSpeedRPM { get; set; }
    public AlarmThreshold AlarmThreshold { get; set; }
    public QuickCollectSensorSettings Configuration { get; set; }
    public int Bearing { get; set; }
    public string Orientation { get; set; }
    public string Shaft { get; set; }
    public string ShaftSide { get; set; }
    public string LocationId { get; set; }
}

public static class ComplianceStatus
{
    public const string OK = "OK";
    public const string UNSAFE_ACCESS = "unsafe_access";
    public const string GUARDING_HAZARD = "guarding_hazard";
    public const string ROTATING_COMPONENT_EXPOSED = "rotating_component_exposed";
    public const string COMO_SYSTEM_MALFUNCTION = "como_system_malfunction";
    public const string NOT_OPERATING = "not_operating";
    public const string UNDER_MAINTENANCE = "under_maintenance";
    public const string OUT_OF_OPERATING_REGIME = "out_of_operating_regime";
    public const string IN_STANDBY = "in_standby";
    public const string NO_OPERATOR_TO_START_EQUIPMENT = "no_operator_to_start_equipment";
    /// <summary>
    /// Only OK sits here; GetComplianceStatusesOfCategory returns this list for NONE and for any
    /// category it does not name.
    /// </summary>
    static readonly List<string> NoneStatuses = new List<string> { OK };
    /// <summary>
    /// The two category lists share no entry, and every constant except OK is in exactly one of
    /// them, so GetCategory gets the same answer whichever list it checks first.
    /// </summary>
    static readonly List<string> NotMonitoredStatuses = new List<string> { COMO_SYSTEM_MALFUNCTION, GUARDING_HAZARD, ROTATING_COMPONENT_EXPOSED, UNSAFE_ACCESS };
    static readonly List<string> OutOfServiceStatuses = new List<string> { IN_STANDBY, NO_OPERATOR_TO_START_EQUIPMENT, NOT_OPERATING, OUT_OF_OPERATING_REGIME, UNDER_MAINTENANCE };

    /// <summary>
    /// Returns the static list itself rather than a copy, so adding or removing items through the
    /// result changes it for every later caller.
    /// </summary>
    public static List<string> GetComplianceStatusesOfCategory(ComplianceCategory category) =>
        category switch
        {
            ComplianceCategory.NOT_MONITORED => NotMonitoredStatuses,
            ComplianceCategory.OUT_OF_SERVICE => OutOfServiceStatuses,
            _ => NoneStatuses
        };

    /// <summary>
    /// Matches the exact, case-sensitive string; null or any unlisted value, including a
    /// differently cased one, falls through to TK.Empty.
    /// </summary>
    public static Utils.XString XStringFromStatus(string name) => name switch
    {
        OK => Utils.TK.Compliance.OK,
        UNSAFE_ACCESS => Utils.TK.Compliance.ComplianceStatusUnsafeAccess,
        COMO_SYSTEM_MALFUNCTION => Utils.TK.Compliance.ComplianceStatusComoSystemMalfunction,
        GUARDING_HAZARD => Utils.TK.Compliance.ComplianceStatusGuardingHazard,
        IN_STANDBY => Utils.TK.Compliance.ComplianceStatusInStandBy,
        NOT_OPERATING => Utils.TK.Compliance.ComplianceStatusNotOperating,
        NO_OPERATOR_TO_START_EQUIPMENT => Utils.TK.Compliance.ComplianceStatusNoOperator,
        OUT_OF_OPERATING_REGIME => Utils.TK.Compliance.ComplianceStatusOutOfOperatingRegime,
        ROTATING_COMPONENT_EXPOSED => Utils.TK.Compliance.ComplianceStatusRotatingComponentExposed,
        UNDER_MAINTENANCE => Utils.TK.Compliance.ComplianceStatusUnderMaintenance,
        _ => Utils.TK.Empty
    };
    
    /// <summary>
    /// NONE, and any value not named here, maps to TK.Empty.
    /// </summary>
    public static Utils.XString XStringFromCategory(ComplianceCategory category) => category switch
    {
        ComplianceCategory.NOT_MONITORED => Utils.TK.Compliance.ComplianceNotMonitored,
        ComplianceCategory.OUT_OF_SERVICE => Utils.TK.Compliance.ComplianceOutOfService,
        _ => Utils.TK.Empty
    };
    
    /// <summary>
    /// For example, "in_standby" is not in NotMonitoredStatuses but is in OutOfServiceStatuses, so
    /// the result is OUT_OF_SERVICE; "OK", null or an unlisted string falls through to NONE.
    /// </summary>
    public static ComplianceCategory GetCategory(string complianceStatus)
    {
        if (NotMonitoredStatuses.Contains(complianceStatus))
        {
            return ComplianceCategory.NOT_MONITORED;
        }

        if (OutOfServiceStatuses.Contains(complianceStatus)) {
            return ComplianceCategory.OUT_OF_SERVICE;
        }

        return ComplianceCategory.NONE;
    }

}
