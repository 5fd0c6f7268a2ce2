/*
 * Adds touch dragging and value animation on top of CoreGaugeBase. OnTouchEvent turns a drag past
 * a small threshold into a stored TouchPoint, which the base render pass turns into GaugeValue,
 * and it reports rounded values to the two callbacks. Setting GaugeValue from code while not
 * touching starts a CoreAnimation from the old value to the new one, and reads return the animated
 * value until it completes. A drag or a new animation disposes the running one.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Utils;
using SkiaSharp;

namespace BrilaNor.Core.Gauges;

public abstract class CoreAnimatedGauge : CoreGaugeBase, IDisposable
{

    /// <summary>
    /// A Move counts as a drag only when its Manhattan distance from the Down point, in the units
    /// of x and y, is more than this.
    /// </summary>
    private const double TouchesMovedThreshold = 10.0;
    
    private CoreAnimation gaugeValueAnimation;
    private SKPoint touchOrigin;
    private bool gaugeWasMoved;
    
    public CoreAnimatedGauge(float pixelsPerDisplayPoint) : base(pixelsPerDisplayPoint)
    {
    }

    public bool OnTouchEvent(CoreMotionEvent motionEvent, float x, float y)
    {
        if (!InputEnabled)
        {
            return false;
        }
        switch (motionEvent)
        {
            case CoreMotionEvent.Down:
                gaugeWasMoved = false;
                Touching = true;
                touchOrigin = new SKPoint(x, y);
                break;
            case CoreMotionEvent.Move:
                var currentTouchPoint = new SKPoint(x, y);
                // The distance is measured from the Down point, not from the last Move, so a
                // finger that drifts back within the threshold stops producing updates.
                if (SKGeometryHelpers.ManhattanDistanceTo(currentTouchPoint, touchOrigin) > TouchesMovedThreshold)
                {
                    gaugeWasMoved = true;
                    TouchPoint = currentTouchPoint;
                    // Disposing the animation makes GaugeValue reads return the stored value. The
                    // new touch point becomes a value only on the next render, so the value
                    // reported below is the one already stored.
                    gaugeValueAnimation?.Dispose();
                    InvalidateSurfaceAction?.Invoke();
                    OnGaugeValueUpdated?.Invoke(Math.Round(GaugeValue.GetValueOrDefault(), DecimalPlaces));
                }
                break;
            case CoreMotionEvent.Up:
            case CoreMotionEvent.Cancel:
                Touching = false;
                // A tap without a drag fires no completion callback.
                if (gaugeWasMoved)
                {
                    gaugeWasMoved = false;
                    OnGaugeTouchCompleted?.Invoke(Math.Round(GaugeValue.GetValueOrDefault(), DecimalPlaces));
                }
                break;
        }
        return true;
    }
    
    public override double? GaugeValue
    {
        get => GetGaugeValue();
        // Only writes made from code are animated. While touching, the render pass writes the
        // value, and the needle must follow the finger at once.
        set => SetGaugeValue(value, !Touching);
    }

    private double? GetGaugeValue()
    {
        var animation = gaugeValueAnimation;
        if (animation is null || animation.Complete)
        {
            return base.GaugeValue;
        }
        return animation.CurrentValue;
    }

    private void SetGaugeValue(double? value, bool animated = false)
    {
        // Both the old and the new value must be non-null to animate. A change from or to null is
        // applied at once and triggers a redraw.
        if (animated && base.GaugeValue is {} oldValue && value is {} newValue)
        {
            StartAnimation(oldValue, newValue);
            base.GaugeValue = value; // this is redundant in the update function, but this way we don't need to compare the two values
            return;
        }
        base.GaugeValue = value;
        InvalidateSurfaceAction?.Invoke();
    }

    private void StartAnimation(double fromValue, double toValue)
    {
        gaugeValueAnimation?.Dispose();
        gaugeValueAnimation = new CoreAnimation(fromValue, toValue);
        gaugeValueAnimation.Start(InvalidateSurfaceAction);
    }
    
    public void Dispose()
    {
        gaugeValueAnimation?.Dispose();
        InvalidateSurfaceAction = null;
        OnGaugeTouchCompleted = null;
        OnGaugeValueUpdated = null;
    }
}
