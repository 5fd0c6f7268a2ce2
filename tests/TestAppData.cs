using System.Runtime.CompilerServices;

namespace BrilaNor.Tests;

/// <summary>
/// Points the app's data folder (databases, preferences) at a fresh temporary folder for the run.
/// </summary>
internal static class TestAppData
{
    [ModuleInitializer]
    internal static void Init()
    {
        var dir = Path.Combine(Path.GetTempPath(), "brilanor-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("BRILANOR_APPDATA", dir);
    }
}
