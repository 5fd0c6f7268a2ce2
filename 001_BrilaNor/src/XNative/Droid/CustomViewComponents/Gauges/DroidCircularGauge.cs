/*
 * Android view that hosts a CoreCircularGauge. Every constructor calls Init, which creates the
 * core gauge using the display density, routes the gauge's redraw requests to InvalidateSurface,
 * and hands the gauge to the base class for painting and touch handling.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using BrilaNor.Core.Gauges;

namespace BrilaNor.XNative.Droid.CustomViewComponents.Gauges
{
    public partial class DroidCircularGauge : DroidGaugeBase
    {
        public CoreCircularGauge CoreGauge { get; private set; }
        public DroidCircularGauge(Context context) : base(context) { Init(); }
        public DroidCircularGauge(Context context, IAttributeSet attrs) : base(context, attrs) { Init(); }
        public DroidCircularGauge(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(); }
        protected DroidCircularGauge(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Init(); }
        
        private void Init()
        {
            // Density is pixels per dp; for example, 2.0 means each dp is drawn as two pixels.
            CoreGauge = new CoreCircularGauge(Resources.DisplayMetrics.Density);
            CoreGauge.InvalidateSurfaceAction += InvalidateSurface;
            Gauge = CoreGauge;
        }
    }
}
