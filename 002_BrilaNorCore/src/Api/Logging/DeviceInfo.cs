/*
 * This holds only data: the identity, platform and app version of a device, with no behaviour.
 */
namespace BrilaNor.Core.Api.Logging
{
    /// <summary>
    /// The device a log entry comes from.
    /// </summary>
    public class DeviceInfo
    {
        public string Id { get; set; }
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string DeviceName { get; set; }
        public string PlatformVersion { get; set; }
        public string AppVersion { get; set; }
        public string AppBuild { get; set; }
        public string Platform { get; set; }
    }
}
