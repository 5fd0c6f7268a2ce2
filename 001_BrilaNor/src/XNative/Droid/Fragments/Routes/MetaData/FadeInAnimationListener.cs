/*
 * Animator listener that makes a view visible at alpha 0 when its animation starts, so a fade
 * toward 1 begins from nothing.
 */
using Android.Animation;
using Android.Views;

namespace BrilaNor.XNative.Droid.Fragments.Routes.MetaData;

internal class FadeInAnimationListener : AnimatorListenerAdapter {
    readonly View animatingView;

    public FadeInAnimationListener(View view)
    {
        animatingView = view;
    }

    public override void OnAnimationStart(Animator animation)
    {
        animatingView.Visibility = ViewStates.Visible;
        animatingView.Alpha = 0;
        base.OnAnimationStart(animation);
    }
}
