/*
 * Packs the platform details into the four custom fields sent with a support request, each keyed
 * by one of the constants below.
 */
using Foundation;

namespace BrilaNor.Core.Zendesk
{
    /// <summary>
    /// A request field with the app and device details.
    /// </summary>
    public class ZendeskCustomField
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The Id strings that the request's custom fields are keyed by.
    /// </summary>
    public static class ZendeskCustomFields
    {
        public const string AppVersion = "app_version";
        public const string Platform = "platform";
        public const string PlatformVersion = "platform_version";
        public const string Device = "device";

        /// <summary>
        /// AppVersion 2.1 with build 45 gives "2.1 (45)"; a null PlatformVersion leaves that
        /// field's Value null.
        /// </summary>
        public static ZendeskCustomField[] ToArray(IPlatformInfo platformInfo) => new[]
        {
            new ZendeskCustomField { Id = AppVersion, Value = $"{platformInfo.AppVersion} ({platformInfo.AppBuild})" },
            new ZendeskCustomField { Id = Platform, Value = platformInfo.PlatformOS.ToString() },
            new ZendeskCustomField { Id = PlatformVersion, Value = platformInfo.PlatformVersion?.ToString() },
            new ZendeskCustomField { Id = Device, Value = $"{platformInfo.Manufacturer} {platformInfo.Model}" },
        };
    }
}
