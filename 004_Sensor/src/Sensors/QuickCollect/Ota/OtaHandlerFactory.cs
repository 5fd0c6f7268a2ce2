using Foundation;
using Sensor.Services;

namespace Sensor.Sensors.QuickCollect.Ota;

/// <summary>
/// Picks the OTA handler for a firmware image. A QuickCollect 1 takes its core (MK24) and
/// Bluetooth (BGM113) images the same way and tells them apart itself, so there is one handler.
/// </summary>
public static class OtaHandlerFactory
{
    /// <summary>
    /// The platform's fast write is used on Android only; elsewhere chunks go through the
    /// characteristic's own write without response.
    /// </summary>
    public static IQuickCollectOta GetOtaHandlerForFile(byte[] file, QuickCollectSensor sensor, IFindSensorsService findSensorsService,
        IMainThreadScheduler scheduler, IFastWriteWithoutResponse fastWriteWithoutResponse, IPlatformInfo platformInfo) =>
        new QuickCollectOta(sensor, platformInfo?.PlatformOS == PlatformOS.Android ? fastWriteWithoutResponse : null);
}
