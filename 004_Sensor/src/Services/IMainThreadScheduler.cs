using System.Reactive.Concurrency;

namespace Sensor.Services;

/// <summary>
/// Schedules work on the app's main (UI) thread.
/// </summary>
public interface IMainThreadScheduler : IScheduler
{
}
