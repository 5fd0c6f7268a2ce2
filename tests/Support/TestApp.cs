using BrilaNor.Core.SQLite;
using BrilaNor.StubServer;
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

    /// <summary>The backend's stand-in (stubs/Server) the app talks to, when started with one.</summary>
    public BackendServer Backend { get; private set; }

    public T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>The app with the backend's stand-in on a free loopback port as its backend.</summary>
    public static async Task<TestApp> StartWithBackendAsync(Action<IServiceCollection> platform = null)
    {
        var backend = await BackendServer.StartAsync();
        var app = await StartAsync(platform, backend.BaseUrl);
        app.Backend = backend;
        return app;
    }

    public static async Task<TestApp> StartAsync(Action<IServiceCollection> platform = null, string backendUrl = null)
    {
        Environment.SetEnvironmentVariable("BRILANOR_BACKEND_URL", backendUrl);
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
