using System.Text.Json;
using Polly;

namespace BrilaNor.Core.Services;

/// <summary>
/// These are process-wide flags. SetFlags only ever turns flags on, so calling it again never
/// clears a flag set earlier.
/// </summary>
public static class AppFeatureFlags
{
    public static bool StartedByAppium { get; private set; } = false;
    public static bool OverrideQcFirmwareVersionCheck { get; set; } = false;
    public static bool UseMockCGG { get; private set; } = false;
    public static bool EnableOnBoarding { get; private set; } = true;
    public static bool OverrideAppVersion { get; private set; } = false;
    private static bool IsBeta { get; set; } = false;

    public static bool IsLaunchPerfWatchEnabled { get; set; } = false;
    /// <summary>
    /// Function to parse the app feature flags from environment variables based on bundle id
    /// </summary>
    /// <param name="bundleId">
    /// Pass Bundle ID
    /// </param>
    public static void SetFlags(string bundleId, ICollection<string> arguments)
    {
        if (arguments == null)
        {
            arguments = new List<string>();
        }

        // Matches any bundle id containing ".beta". A null bundleId throws here.
        if (bundleId.Contains(".beta"))
        {
            IsBeta = true;
        }

        // Argument matching is a case-sensitive substring test, so any argument containing
        // "Appium" counts.
        if (arguments.Any(arg => arg.Contains("Appium"))) // Disables tooltips from appearing, won't require tapping to dismiss at the start of the tests
        {
            StartedByAppium = true;
            EnableOnBoarding = false; // Disabling onboarding for Appium feature flag.
        }

        if (arguments.Any(arg => arg.Contains("OverrideAppVersion")))
        {
            OverrideAppVersion = true;
        }

        // This check runs after the Appium check, so passing both arguments leaves onboarding
        // enabled.
        if (arguments.Any(arg => arg.Contains("EnableOnBoarding"))) // Enables on-boarding flags to appear, requires tapping to dismiss at the start of the tests
        {
            EnableOnBoarding = true;
        }

        if (arguments.Any(arg => arg.Contains("UseMockCGG")))
        {
            UseMockCGG = true;
        }
    }

    /// <summary>
    /// IsBeta and IsLaunchPerfWatchEnabled are not included in this list.
    /// </summary>
    public static List<(string, bool)> GetFeatureFlagsForLog()
    {
        return new List<(string, bool)>
        {
            ("startedByAppium", StartedByAppium),
            ("overrideQcFirmwareVersionCheck", OverrideQcFirmwareVersionCheck),
            ("useMockCGG", UseMockCGG),
            ("enableOnBoarding", EnableOnBoarding),
            ("overrideAppVersion", OverrideAppVersion),
        };
    }
}
