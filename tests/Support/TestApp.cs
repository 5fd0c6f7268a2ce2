using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using Microsoft.Extensions.DependencyInjection;

namespace BrilaNor.Tests.Support;

/// <summary>
/// Builds the app's container as the app does (SQLite and core registrations, then the platform
/// classes) on a fresh data folder, and runs the app's start.
/// </summary>
public sealed class TestApp
{
    public IServiceProvider Services { get; private set; }

    public T Get<T>() => Services.GetRequiredService<T>();

    public static async Task<TestApp> StartAsync(Action<IServiceCollection> platform = null)
    {
        var dir = Path.Combine(Path.GetTempPath(), "brilanor-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("BRILANOR_APPDATA", dir);

        var services = new ServiceCollection();
        SQLiteBootstrapper.Bootstrap(services);
        CoreBootstrapper.Bootstrap(services);
        TestPlatform.Register(services);
        platform?.Invoke(services);

        var app = new TestApp
        {
            Services = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true })
        };
        await CoreBootstrapper.Start(app.Services);
        return app;
    }
}
