/*
 * Decides, from a remotely fetched version document, whether to suggest an update, whether the
 * installed app meets the minimum version, and where to download it, picking the iOS or Android
 * entry by the running platform. All three public checks go through FetchAppVersionIfNeeded, which
 * keeps the last response and its UTC fetch time and refetches only when forced or after four
 * hours. Being offline, and failures to fetch or parse, are turned into fixed return values rather
 * than thrown.
 */
using BrilaNor.Core.Api.AppVersion;
using Foundation;

namespace BrilaNor.Core.Services;

public interface IAppVersionService
{
    Task<bool> ShouldShowUpdateAvailableAlert(bool force);
    Task<bool> IsCurrentVersionAboveMinimum(bool force);
    Task<string?> GetAppDownloadUrl(bool force);
}

public class AppVersionService : IAppVersionService
{
    private readonly IAppVersionApi appVersionApi;
    private readonly INetwork network;
    private readonly IPlatformInfo platformInfo;
    
    /// <summary>
    /// Cached response shared by every lookup; null until the first fetch assigns it.
    /// </summary>
    private AppVersionApi.AppVersionResponse? response;
    private DateTime responseTimestamp;

    public AppVersionService(IAppVersionApi appVersionApi, INetwork network, IPlatformInfo platformInfo)
    {
        this.appVersionApi = appVersionApi;
        this.network = network;
        this.platformInfo = platformInfo;
    }

    private async ValueTask FetchAppVersionIfNeeded(bool force)
    {
        // Reuses the cache while it is younger than four hours: fetched at 10:00 UTC, it serves
        // calls until 14:00. Passing force skips this check.
        if (!force && response is not null && responseTimestamp.AddHours(4) > DateTime.UtcNow)
        {
            return;
        }

        response = await appVersionApi.GetAppVersion();
        responseTimestamp = DateTime.UtcNow;
    }

    private async Task<string> GetLatestVersion(bool force)
    {
        await FetchAppVersionIfNeeded(force);
        // The null-forgiving access relies on the fetch above having assigned response.
        return platformInfo.PlatformOS == PlatformOS.iOS ? response!.iOS.version.latest : response!.android.version.latest;
    }

    private async Task<string> GetMinimumAllowedVersion(bool force)
    {
        await FetchAppVersionIfNeeded(force);
        return platformInfo.PlatformOS == PlatformOS.iOS ? response!.iOS.version.min : response!.android.version.min;
    }

    private async Task<string> GetStoreUri(bool force)
    {
        await FetchAppVersionIfNeeded(force);
        return platformInfo.PlatformOS == PlatformOS.iOS ? response!.iOS.downloadUri : response!.android.downloadUri;
    }

    public async Task<bool> ShouldShowUpdateAvailableAlert(bool force)
    {
        // Runs started by Appium never get the alert.
        if (AppFeatureFlags.StartedByAppium)
        {
            return false;
        }
        if (!network.IsConnected)
        {
            return false;
        }

        try
        {
            // Version parsing throws on malformed strings; the empty catch below turns that, and
            // any fetch failure, into false.
            var currentVersion = new Version(platformInfo.AppVersion);
            var remoteVersion = new Version(await GetLatestVersion(force));
            // Only major and minor are compared: installed 2.3.1 against latest 2.3.9 gives false,
            // against 2.4.0 or 3.0 gives true.
            if (remoteVersion.Major > currentVersion.Major)
            {
                return true;
            }

            if (remoteVersion.Major == currentVersion.Major &&
                remoteVersion.Minor > currentVersion.Minor)
            {
                return true;
            }
        }
        catch (Exception)
        {
        }

        return false;
    }

    public async Task<bool> IsCurrentVersionAboveMinimum(bool force)
    {
        // Offline, the check passes and returns true.
        if (!network.IsConnected)
        {
            return true;
        }

        try
        {
            var version = platformInfo.AppVersion;
            if (AppFeatureFlags.OverrideAppVersion)
            {
                // The override forces a very low version, so the check fails against any minimum
                // above 0.0.1.
                version = "0.0.1";
            }

            var currentVersion = new Version(version);
            var remoteVersion = new Version(await GetMinimumAllowedVersion(force));
            // An installed version equal to the minimum counts as allowed.
            if (currentVersion.CompareTo(remoteVersion) >= 0)
            {
                return true;
            }
        }
        catch (Exception)
        {
            // Fetch or parse failures also let the check pass.
            return true;
        }

        return false;
    }

    public async Task<string?> GetAppDownloadUrl(bool force)
    {
        if (!network.IsConnected)
        {
            // Null is returned both offline and on failure, so callers cannot tell the two apart.
            return null;
        }

        try
        {
            return await GetStoreUri(force);
        }
        catch (Exception)
        {
        }

        return null;
    }
}
