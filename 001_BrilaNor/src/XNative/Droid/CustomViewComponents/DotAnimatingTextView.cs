/*
 * Shows a text followed by an ellipsis that animates every half second. StartDotAnimation creates
 * a main-looper Handler and, on that thread, a repeating System.Timers.Timer. Each tick is raised
 * on a thread-pool thread and posts back through the handler to advance the dots. StopDotAnimation
 * posts clearing and timer disposal, then releases the handler; detaching from the window disposes
 * any remaining timer.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Java.Lang;
using System.Timers;

namespace BrilaNor.XNative.Droid.CustomViewComponents;

public class DotAnimatingTextView : ConstraintLayout
{
    public TextView? MainText { get; set; }
    private TextView? dotText;

    private System.Timers.Timer? timer;

    private readonly Color enabledColor = Color.ParseColor("#0253D9");
    private readonly Color disabledColor = Color.ParseColor("#AAAFB8");
    /// <summary>
    /// Position in the dot cycle, from 0 to 3. It is not reset by start or stop, so a restarted
    /// animation continues where the last one left off.
    /// </summary>
    private int invokeCounter;
    private Handler? handler;

    protected DotAnimatingTextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    public DotAnimatingTextView(Context context) : base(context)
    {
        Init(context);
    }

    public DotAnimatingTextView(Context context, IAttributeSet attrs) : base(context, attrs)
    {
        Init(context);
    }

    public DotAnimatingTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
    {
        Init(context);
    }

    protected override void OnDetachedFromWindow()
    {
        base.OnDetachedFromWindow();

        timer?.Dispose();
    }

    private void Init(Context context)
    {
        var view = View.Inflate(context, Resource.Layout.dot_animating_textview, this);
        MainText = view.FindViewById<TextView>(Resource.Id.main_text);
        dotText = view.FindViewById<TextView>(Resource.Id.dot_text);
    }

    /// <summary>
    /// Applies the same enabled or disabled colour to both the main text and the dots, so they
    /// match.
    /// </summary>
    public void SetEnabledState(bool enabled)
    {
        MainText!.SetTextColor(enabled ? enabledColor : disabledColor);
        dotText!.SetTextColor(enabled ? enabledColor : disabledColor);
    }

    public void StartDotAnimation()
    {
        handler = new Handler(Looper.MainLooper);
        handler.Post(() =>
        {
            // Disposing any earlier timer before creating a new one keeps repeated starts from
            // leaving two timers ticking.
            timer?.Dispose();
            timer = new System.Timers.Timer()
            {
                Interval = 500,
                AutoReset = true
            };

            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        });
    }

    public void StopDotAnimation()
    {
        handler?.Post(() =>
        {
            dotText!.Text = "";
            timer?.Stop();
            try
            {
                timer?.Dispose();
                timer = null;
            }
            catch (ObjectDisposedException)
            { }
        });
        handler?.Dispose();
        handler = null;
    }
    
    private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        // Elapsed fires off the UI thread, so the TextView change is posted to the main looper.
        // Counter values 0, 1, 2 and 3 give "", ".", ".." and "...", then the counter wraps to 0.
        handler!.Post(() =>
        {
            switch (invokeCounter)
            {
                case 0:
                    dotText!.Text = "";
                    break;
                case 1:
                    dotText!.Text = ".";
                    break;
                case 2:
                    dotText!.Text = "..";
                    break;
                case 3:
                    dotText!.Text = "...";
                    break;
            }
            invokeCounter++;
            if (invokeCounter > 3)
            {
                invokeCounter = 0;
            }
        });
    }
}
