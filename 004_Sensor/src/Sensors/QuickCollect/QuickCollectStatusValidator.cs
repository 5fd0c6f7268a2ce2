/*
 * Checks an external ICP sensor's reported status against the requested usage and the model,
 * returning the first error found or null when all checks pass. The checks run in order: model
 * support first, then a usage and status mismatch, then a faulty attached sensor. The extension
 * overload reads the status from the sensor itself and returns null, meaning no error, when the
 * sensor or its status is null.
 */
namespace Sensor.Sensors.QuickCollect;

using Sensor.Sensors.QuickCollectShared;

public static class QuickCollectStatusValidator
{
    public static QuickCollectICPStatusError? Validate(
        this IQuickCollectSensor sensor,
        QuickCollectConstants.ExternalSensorUsage usage
    )
    {
        // A null sensor makes status null, so sensor.ModelNumber is read only once the sensor is
        // known to be non-null.
        var status = sensor?.GetExternalSensorICPStatus();
        return status is not null
            ? Validate(status.Value, usage, sensor.ModelNumber)
            : null;
    }

    /// <summary>
    /// The ?? chain stops at the first non-null error, so a CMDT_390 with usage Enabled reports
    /// only the model error, whatever its ICP status.
    /// </summary>
    public static QuickCollectICPStatusError? Validate(
        QuickCollectConstants.ExternalSensorICPStatus icpStatus,
        QuickCollectConstants.ExternalSensorUsage usage,
        QuickCollectModelNumber modelNumber
    ) =>
        ValidateSensorModelNumber(modelNumber, usage)
            ?? ValidateSensorMode(icpStatus, usage)
            ?? ValidateAttachedICPStatus(icpStatus)
            ?? null;

    /// <summary>
    /// Only the pairing of usage Enabled with CMDT_390 fails; Disabled passes on every model.
    /// </summary>
    private static QuickCollectICPStatusError? ValidateSensorModelNumber(
        QuickCollectModelNumber modelNumber,
        QuickCollectConstants.ExternalSensorUsage usage
    ) =>
        usage == QuickCollectConstants.ExternalSensorUsage.Enabled
        && modelNumber == QuickCollectModelNumber.CMDT_390
            ? QuickCollectICPStatusError.Create(
                Types.SensorModelNumber,
                "390_EXTENSION_SENSOR_UNSUPPORTED",
                modelNumber
            )
            : null;

    /// <summary>
    /// Disabled passes only when the status is NotConnectedSensorDisabled, so even ConnectedOk
    /// fails it; Enabled fails only on that same status; any other usage value passes.
    /// </summary>
    private static QuickCollectICPStatusError? ValidateSensorMode(
        QuickCollectConstants.ExternalSensorICPStatus icpStatus,
        QuickCollectConstants.ExternalSensorUsage usage
    ) =>
        usage switch
        {
            QuickCollectConstants.ExternalSensorUsage.Disabled
                when icpStatus != QuickCollectConstants.ExternalSensorICPStatus.NotConnectedSensorDisabled
                => QuickCollectICPStatusError.Create(
                    Types.SensorMode,
                    QuickCollectConstants.ExternalSensorUsage.Disabled,
                    QuickCollectConstants.ExternalSensorUsage.Enabled
                ),
            QuickCollectConstants.ExternalSensorUsage.Enabled
                when icpStatus == QuickCollectConstants.ExternalSensorICPStatus.NotConnectedSensorDisabled
                => QuickCollectICPStatusError.Create(
                    Types.SensorMode,
                    QuickCollectConstants.ExternalSensorUsage.Enabled,
                    QuickCollectConstants.ExternalSensorUsage.Disabled
                ),
            _ => null
        };

    /// <summary>
    /// Runs only after the earlier checks pass; it reports expected ConnectedOk against the actual
    /// status for the three fault states. Under Disabled, the status has already been proven
    /// NotConnectedSensorDisabled, so this check always passes there.
    /// </summary>
    private static QuickCollectICPStatusError? ValidateAttachedICPStatus(
        QuickCollectConstants.ExternalSensorICPStatus icpStatus
    ) =>
        icpStatus is
            QuickCollectConstants.ExternalSensorICPStatus.NotConnected
            or QuickCollectConstants.ExternalSensorICPStatus.OpenCircuit
            or QuickCollectConstants.ExternalSensorICPStatus.CurrentOutOfRange
                ? QuickCollectICPStatusError.Create(
                    Types.ICPStatus,
                    QuickCollectConstants.ExternalSensorICPStatus.ConnectedOk,
                    icpStatus
                )
                : null;
}
