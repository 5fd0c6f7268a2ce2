using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Com.Ixnenex.Zoomage
{
    /// <summary>
    /// The zoomable image view of the zoomage library: an ImageView that the user can pinch and
    /// pan. The app sets its bitmap like any ImageView's.
    /// </summary>
    [global::Android.Runtime.Register ("com/ixnenex/zoomage/ZoomageView", DoNotGenerateAcw=true)]
    public class ZoomageView : global::Android.Widget.ImageView {

        protected ZoomageView (nint javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

        [Register (".ctor", "(Landroid/content/Context;)V", "")]
        public ZoomageView (Context context) : base (context) {}

        [Register (".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;)V", "")]
        public ZoomageView (Context context, IAttributeSet attrs) : base (context, attrs) {}
    }

    [global::Android.Runtime.Register ("com/ixnenex/zoomage/AutoResetMode", DoNotGenerateAcw=true)]
    internal partial class IAutoResetModeInvoker : global::Java.Lang.Object, IAutoResetMode {

        public IAutoResetModeInvoker (nint handle, JniHandleOwnership transfer) : base (handle, transfer) {}
    }
}
