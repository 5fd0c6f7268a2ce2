/*
 * Stores app settings as string key-value pairs in MAUI Preferences, plus two typed settings.
 * UseMetricUnit is false only when the stored value is exactly "IMPERIAL", so a missing key means
 * metric. CheckForAppUpdates defaults to true.
 */
using Microsoft.Maui.Storage;
using BrilaNor.Core.Services.Users;

namespace BrilaNor.Core.Services;

public class AppSettings : IAppSettings
{
    public bool UseMetricUnit => GetValue("USER_PREFERRED_UNIT") != "IMPERIAL";

    public bool CheckForAppUpdates
    {
        get => Preferences.Get("CHECK_FOR_UPDATES", true);
        set => Preferences.Set("CHECK_FOR_UPDATES", value);
    }

    /// <summary>
    /// Virtual, and UseMetricUnit reads through it, so an override also changes the unit setting.
    /// </summary>
    public virtual string GetValue(string key, string defaultValue = null)
    {
        return Preferences.Get(key, defaultValue);
    }

    public bool Contains(string key)
    {
        return Preferences.ContainsKey(key);
    }

    public void SetValue(string key, string value)
    {
        Preferences.Set(key, value);
    }

    public void Remove(string key)
    {
        Preferences.Remove(key);
    }
}
