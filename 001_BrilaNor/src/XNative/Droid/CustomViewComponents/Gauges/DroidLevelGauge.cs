/*
 * Android view that hosts a CoreLevelGauge. Each constructor calls Init, which builds the core
 * gauge with the display density, forwards its redraw requests to InvalidateSurface, and gives it
 * to DroidGaugeBase for painting and touch handling.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using BrilaNor.Core.Gauges;

namespace BrilaNor.XNative.Droid.CustomViewComponents.Gauges
{
    public partial class DroidLevelGauge : DroidGaugeBase
    {
        // Android Constructors
        public DroidLevelGauge(Context context) : base(context) { Init(); }
        public DroidLevelGauge(Context context, IAttributeSet attrs) : base(context, attrs) { Init(); }
        public DroidLevelGauge(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(); }
        protected DroidLevelGauge(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Init(); }

        private void Init()
        {
            // Passing the density lets the core gauge size its drawing in device pixels.
            CoreGauge = new CoreLevelGauge(Resources.DisplayMetrics.Density);
            CoreGauge.InvalidateSurfaceAction += InvalidateSurface;
            Gauge = CoreGauge;
        }
        
        public CoreLevelGauge CoreGauge { get; private set; }
    }
}
