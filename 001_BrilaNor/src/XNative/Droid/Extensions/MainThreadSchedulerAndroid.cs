/*
 * Implements an Rx scheduler that runs work on Android's main looper. Immediate work runs inline
 * when already on the main thread and is posted otherwise. Delayed work is always posted with a
 * millisecond delay, and absolute due times are converted to one of these two.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Android.OS;
using Sensor.Services;

namespace BrilaNor.XNative.Droid.Extensions;

public class MainThreadSchedulerAndroid : IMainThreadScheduler, IScheduler
{
    private readonly Handler handler;

    public MainThreadSchedulerAndroid()
    {
        handler = new Handler(Looper.MainLooper!);
    }

    public DateTimeOffset Now => DateTimeOffset.Now;

    public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
    {
        if (handler.Looper.IsCurrentThread)
        {
            return action(this, state);
        }

        // Disposing the returned object before the post runs sets the flag, so the action is
        // skipped. Disposing it afterwards disposes whatever the action returned, which the
        // SerialDisposable holds.
        var isCancelled = false;
        var innerDisposable = new SerialDisposable { Disposable = Disposable.Empty };

        handler.Post(() =>
        {
            if (!isCancelled)
            {
                innerDisposable.Disposable = action(this, state);
            }
        });

        return new CompositeDisposable(Disposable.Create(() => isCancelled = true), innerDisposable);
    }

    public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
    {
        var isCancelled = false;
        var innerDisposable = new SerialDisposable { Disposable = Disposable.Empty };

        // The delay is in whole milliseconds; for example, 1.5 s is 15,000,000 ticks / 10,000 =
        // 1500. Any sub-millisecond remainder is dropped.
        handler.PostDelayed(() =>
        {
            if (!isCancelled)
            {
                innerDisposable.Disposable = action(this, state);
            }
        }, dueTime.Ticks / TimeSpan.TicksPerMillisecond);

        return new CompositeDisposable(Disposable.Create(() => isCancelled = true), innerDisposable);
    }

    public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
    {
        // A due time that is now or already past runs as immediate work.
        if (dueTime <= Now)
        {
            return Schedule(state, action);
        }

        return Schedule(state, dueTime - Now, action);
    }
}
