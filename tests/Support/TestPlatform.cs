using System.Reactive.Concurrency;
using System.Reactive.Linq;
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Services;
using BrilaNor.Core.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Client;
using Plugin.BluetoothLE;
using Plugin.BluetoothLE.Simulation;
using Sensor.Services;

namespace BrilaNor.Tests.Support;

/// <summary>
/// What the Android app registers from its own platform classes, in test form.
/// </summary>
public static class TestPlatform
{
    public static readonly List<DeveloperMessage> DeveloperMessages = new();

    public static void Register(IServiceCollection services)
    {
        // The radio: a simulated one, to which tests add simulated sensors.
        CrossBleAdapter.Current = new SimulatedAdapter();
        services.AddSingleton<ITranslationProvider, KeyTranslationProvider>();
        services.AddSingleton<IMainThreadScheduler, PoolScheduler>();
        services.AddSingleton<IMsalPlatformAppBuilder, PlainMsalBuilder>();
        services.AddSingleton(_ => DeveloperMessages);
        services.AddSingleton<IFastWriteWithoutResponse, PlainFastWrite>();
    }

    /// <summary>Shows each text as its key and arguments.</summary>
    public class KeyTranslationProvider : ITranslationProvider
    {
        public string Translate(XString key) =>
            key.Args == null || key.Args.Length == 0 ? key.Key : key.Key + ":" + string.Join(",", key.Args);
    }

    public class PoolScheduler : IMainThreadScheduler
    {
        public DateTimeOffset Now => Scheduler.Default.Now;
        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) => Scheduler.Default.Schedule(state, action);
        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action) => Scheduler.Default.Schedule(state, dueTime, action);
        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) => Scheduler.Default.Schedule(state, dueTime, action);
    }

    /// <summary>The characteristic's own write without response.</summary>
    public class PlainFastWrite : IFastWriteWithoutResponse
    {
        public async Task WriteWithoutResponse(IGattCharacteristic characteristic, byte[] data) => await characteristic.WriteWithoutResponse(data);
    }

    public class PlainMsalBuilder : IMsalPlatformAppBuilder
    {
        public PublicClientApplicationBuilder WithPlatformSetup(PublicClientApplicationBuilder builder) => builder;
    }
}
