/*
 * Runs a fixed-length eased animation between two values of T, and subclasses supply the
 * interpolation. Start runs an Rx timer at about 60 ticks per second that advances a frame counter
 * and calls the given action. CurrentValue passes the counter's progress through the ease curve
 * into Interpolate. After 12 frames, or once disposed, the animation reports Complete and further
 * ticks do nothing.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace BrilaNor.Core.Gauges;

public abstract class CoreAnimatedProperty<T>: IDisposable 
{

    public const int FrameRate = 60;
    public const double AnimationDuration = 0.2;
    protected T startValue;
    protected T endValue;
    public bool Complete => disposed || CompletedFrames >= MaxFrameCount;
    private bool disposed = false;

    private System.IDisposable timerSub;
    public abstract T Interpolate(double animationProgress);

    public T CurrentValue => Interpolate(QuadraticEaseFunction(Progress));
    private int CompletedFrames { get; set; }
    private double Progress => (double)CompletedFrames/MaxFrameCount;
    /// <summary>
    /// 12 frames at one tick per 1/60 s last about 0.2 s.
    /// </summary>
    private int MaxFrameCount { get; } =  (int)Math.Floor(12.0);

    protected CoreAnimatedProperty(T startValue, T endValue)
    {
        this.startValue = startValue;
        this.endValue = endValue;
    }

    public void Start(Action animationAction)
    {
        // Schedule the timer to start immediately and subsequently every (1/60)s
        timerSub?.Dispose();
        timerSub = Observable
            .Timer(TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(1000.0/60.0), DefaultScheduler.Instance)
            .Subscribe(x =>
            {
                if (Complete)
                {
                    return;
                }
                CompletedFrames++;
                animationAction?.Invoke();
            });
    }

    /// <summary>
    /// This is an ease-in-out curve. x = 0.25 gives 0.125, x = 0.5 gives 0.5 from both branches,
    /// and x = 1 gives 1.
    /// </summary>
    private double QuadraticEaseFunction(double x)
    {
        if (x < 0.5)
        {
            return 2 * Math.Pow(x, 2);
        }
        x -= 0.5;
        return 2 * x * (1-x) + 0.5;
    }

    public void Dispose()
    {
        timerSub?.Dispose();
        disposed = true;
    }
}
