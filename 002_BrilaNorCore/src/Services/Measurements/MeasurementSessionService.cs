/*
 * Holds one session flag recording whether the device-not-connected alert was shown.
 */
namespace BrilaNor.Core.Services.Measurements;

public class MeasurementSessionService : IMeasurementSessionService
{
    public bool DidShowDeviceNotConnectedAlert { get; set; }
}
