using Android.App;
using BrilaNor.Droid;
using BrilaNor.StubServer;
using BrilaNor.Core.TinyIoC;
using Microsoft.Extensions.DependencyInjection;
using Plugin.BluetoothLE;
using Plugin.BluetoothLE.Simulation;

namespace BrilaNor.Tests.Support;

/// <summary>
/// The app started as the host starts it (MainApplication.OnCreate builds the container from the
/// SQLite, core and the app's own registrations, and starts the core) on a fresh data folder.
/// </summary>
public sealed class TestApp
{
    public IServiceProvider Services => CoreIocContainer.Provider;

    /// <summary>The backend's stand-in (stubs/Server) the app talks to, when started with one.</summary>
    public BackendServer Backend { get; private set; }

    public T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>The app with the backend's stand-in on a free loopback port as its backend.</summary>
    public static async Task<TestApp> StartWithBackendAsync()
    {
        var backend = await BackendServer.StartAsync();
        var app = await StartAsync(backend.BaseUrl);
        app.Backend = backend;
        return app;
    }

    public static async Task<TestApp> StartAsync(string backendUrl = null)
    {
        Environment.SetEnvironmentVariable("BRILANOR_BACKEND_URL", backendUrl);
        var dir = Path.Combine(Path.GetTempPath(), "brilanor-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("BRILANOR_APPDATA", dir);
        // What the host gives: a radio, here a simulated one to which tests add simulated sensors.
        CrossBleAdapter.Current = new SimulatedAdapter();
        await NewStart();
        return new TestApp();
    }

    /// <summary>A new start of the app (a new process) on the same data folder.</summary>
    public static Task NewStart() => Task.Run(() => Host.Create<MainApplication>());
}
