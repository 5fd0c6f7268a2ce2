using Foundation;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace BrilaNor.Core.Services;

/// <summary>
/// The app's version and the device it runs on, as MAUI Essentials reports them.
/// </summary>
public class PlatformInfo : IPlatformInfo
{
    public string AppVersion => AppInfo.VersionString;
    public string AppBuild => AppInfo.BuildString;
    public string DeviceName => DeviceInfo.Name;
    public string Manufacturer => DeviceInfo.Manufacturer;
    public string Model => DeviceInfo.Model;
    public Version PlatformVersion => DeviceInfo.Version;

    public PlatformOS PlatformOS =>
        DeviceInfo.Platform == DevicePlatform.Android ? PlatformOS.Android
        : DeviceInfo.Platform == DevicePlatform.iOS ? PlatformOS.iOS
        : PlatformOS.Unknown;
}
