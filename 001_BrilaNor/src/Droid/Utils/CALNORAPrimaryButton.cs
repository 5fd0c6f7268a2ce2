/*
 * Material button with a white, upper-case, centred label and a rounded background that can show a
 * spinning indicator in place of its label. Setting Loading to true saves the label, clears it,
 * shows the indicator and turns off clicks. Setting it back restores the label and clicks and
 * disposes the indicator. Every constructor runs Init, so the styling applies whether the button
 * is made from code, from a layout or from a JNI handle.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Google.Android.Material.Button;
using Google.Android.Material.ProgressIndicator;

namespace BrilaNor.Droid.Utils;

public class CALNORAPrimaryButton : MaterialButton
{
	string text;
	private IndeterminateDrawable? circularProgressIndicator;
	private bool loading;

	public bool Loading
	{
		get => loading;
		set
		{
			// True while already loading runs StartLoading again, and false does nothing unless
			// loading; the field is updated afterwards so StartLoading still sees the old state.
			if (value)
				StartLoading();
			else if (loading)
				StopLoading();

			loading = value;
		}
	}

	protected CALNORAPrimaryButton(nint javaReference, JniHandleOwnership transfer) : base(
		javaReference, transfer)
	{
		Init();
	}

	public CALNORAPrimaryButton(Context? context) : base(context)
	{
		Init();
	}

	public CALNORAPrimaryButton(Context? context, IAttributeSet? attrs) : base(context, attrs)
	{
		Init();
	}

	public CALNORAPrimaryButton(Context? context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs,
		defStyleAttr)
	{
		Init();
	}

	void Init()
	{
		SetTextColor(Color.White);
		SetAllCaps(true);
		TextAlignment = TextAlignment.Center;
		SetBackgroundResource(Resource.Drawable.rounded_solid_button);
		InsetBottom = 32;
		InsetTop = 32;
		// Initial label; StartLoading captures the current label again before clearing it.
		text = Text;
	}

	private void StartLoading()
	{
		if (Context == null)
			return;

		if (circularProgressIndicator == null)
		{
			var spec = new
				CircularProgressIndicatorSpec(Context, null)
			{
				IndicatorSize = 50,
				IndicatorInset = 0
			};
			circularProgressIndicator = IndeterminateDrawable
				.CreateCircularDrawable(Context, spec);
		}

		circularProgressIndicator.SetColorFilter(new PorterDuffColorFilter(Color.White, PorterDuff.Mode.DstAtop));

		// Skipped on repeat calls, because Text is already empty then and would overwrite the
		// saved label.
		if (!loading)
			text = Text;
		Text = string.Empty;
		Icon = circularProgressIndicator;
		IconGravity = IconGravityTextEnd;
		Clickable = false;
	}

	private void StopLoading()
	{
		Icon = null;
		Text = text;
		Clickable = true;

		// The indicator is stopped, disposed and cleared here, so the next StartLoading builds a
		// new one.
		circularProgressIndicator?.Stop();
		circularProgressIndicator?.Dispose();
		circularProgressIndicator = null;
	}
}
