/*
 * Animator listener that sets a view to Invisible when its fade ends, so it stops showing while
 * keeping its layout space.
 */
using Android.Animation;
using Android.Views;

namespace BrilaNor.XNative.Droid.Fragments.Routes.MetaData;

internal class FadeOutAnimationListener : AnimatorListenerAdapter {
    readonly View animatingView;

    public FadeOutAnimationListener(View view)
    {
        animatingView = view;
    }

    public override void OnAnimationEnd(Animator animation)
    {
        animatingView.Visibility = ViewStates.Invisible;
        base.OnAnimationEnd(animation);
    }
}
