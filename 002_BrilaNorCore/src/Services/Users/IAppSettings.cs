/*
 * Declares string key-value settings with an optional default on read, plus a read-only unit
 * preference and an update-check flag.
 */
namespace BrilaNor.Core.Services.Users
{
    public interface IAppSettings
    {
        string GetValue(string key, string defaultValue = null);
        void SetValue(string key, string value);
        bool Contains(string key);
        void Remove(string key);

        bool UseMetricUnit { get; }
        bool CheckForAppUpdates { get; set; }
    }
}
