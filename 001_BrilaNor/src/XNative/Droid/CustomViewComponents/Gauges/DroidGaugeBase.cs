/*
 * SkiaSharp canvas view that delegates drawing and touch handling to a CoreAnimatedGauge supplied
 * by a subclass. Each constructor subscribes the paint handler, which passes the canvas and
 * surface info to the gauge. Touch input is translated from Android actions into core motion
 * events before being forwarded.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using BrilaNor.Core.Gauges;
using SkiaSharp.Views.Android;

namespace BrilaNor.XNative.Droid.CustomViewComponents.Gauges
{
    public class DroidGaugeBase : SKCanvasView
    {
        /// <summary>
        /// The gauge is null until a subclass assigns it, and painting and touch handling skip it
        /// while it is null.
        /// </summary>
        protected CoreAnimatedGauge Gauge { get; set; }

        // Android Constructors
        public DroidGaugeBase(Context context) : base(context) { SetupComponent(); }
        public DroidGaugeBase(Context context, IAttributeSet attrs) : base(context, attrs) { SetupComponent(); }
        public DroidGaugeBase(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { SetupComponent(); }
        protected DroidGaugeBase(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { SetupComponent(); }

        /// <summary>
        /// Every constructor calls this method. Calling it again would subscribe a second handler
        /// and paint the gauge twice.
        /// </summary>
        public void SetupComponent() {
            PaintSurface += OnPaintSurface;
        }

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            Gauge?.RenderComponent(e.Surface.Canvas, e.Info); 
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // The base handler runs for its side effects, but its return value is ignored.
            base.OnTouchEvent(e);
            if (Gauge != null) {
                // Any action not listed in the switch falls back to Cancel.
                CoreMotionEvent motionEvent = CoreMotionEvent.Cancel;
                switch(e.Action) {
                    case MotionEventActions.Cancel: motionEvent = CoreMotionEvent.Cancel; break;
                    case MotionEventActions.Up: motionEvent = CoreMotionEvent.Up; break;
                    case MotionEventActions.Down: motionEvent = CoreMotionEvent.Down; break;
                    case MotionEventActions.Move: motionEvent = CoreMotionEvent.Move; break;
                }
                // The gauge decides whether the touch is consumed. With no gauge, the view always
                // claims the touch.
                return Gauge.OnTouchEvent(motionEvent, e.GetX(), e.GetY());
            }
            return true;
        }
    }
}
