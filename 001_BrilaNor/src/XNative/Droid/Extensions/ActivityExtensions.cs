/*
 * Builds and shows full-screen popups on a PopupActivity from one shared popup_layout. Each Show
 * method inflates the layout into static fields, hides the parts it does not use and wires the
 * buttons. It then hands the view to ShowPopup, which records a new PopupWindow on the activity
 * and shows it after a short delay. Because the view references and handlers are static, they
 * describe only the most recently inflated popup. ClosePopup dismisses the activity's window and
 * clears them.
 */
using System;
using Android.Runtime;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using BrilaNor.XNative.Droid.Activities;
using Google.Android.Material.Card;
using Android.Widget;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using Java.Util;

namespace BrilaNor.XNative.Droid.Extensions;

public static class ActivityExtensions
{
    /// <summary>
    /// These are shared by every activity. InflateLayout overwrites them and ClearLayout nulls
    /// them, so they refer to the last popup built.
    /// </summary>
    private static View? popup;
    private static ConstraintLayout? content;
    private static ConstraintLayout? graphicsContent;
    private static ProgressBar? spinner;
    private static ImageView? imageView;
    private static TextView? textView;
    private static TextView? titleTextView;
    private static TextView? textCenterView;
    private static Button? cancelButton;
    /// <summary>
    /// Kept so ClearLayout can unsubscribe exactly the delegate that was added.
    /// </summary>
    private static EventHandler? cancelEventHandler;
    private static Button? okButton;
    private static EventHandler? okEventHandler;

    /// <summary>
    /// The static fields are cleared even when the activity had no window, so a second call just
    /// finds nothing to dismiss.
    /// </summary>
    public static void ClosePopup(this PopupActivity baseActivity)
    {
        baseActivity.PopupWindow?.Dismiss();
        baseActivity.PopupWindow = null;
        ClearLayout();
    }

    /// <summary>
    /// A null button text hides the cancel button; otherwise the handler closes the popup first and
    /// then runs the caller's callback.
    /// </summary>
    private static void SetupCancelButton(this PopupActivity popupActivity, string? buttonText, EventHandler? eventHandler)
    {
        if (buttonText == null)
        {
            cancelButton!.Visibility = ViewStates.Gone;
        }
        else
        {
            cancelButton!.Text = buttonText;
            cancelEventHandler = (s, e) =>
            {
                // Closing first matters because ClosePopup clears the static fields. If the
                // callback opened a new popup first, this close would dismiss that new window and
                // wipe its fields.
                popupActivity.ClosePopup();
                eventHandler?.Invoke(s, e);
            };
            cancelButton.Click += cancelEventHandler;
        }
    }

    /// <summary>
    /// Same rule as the cancel button: null text hides the OK button, and a click closes the popup
    /// and then runs the callback.
    /// </summary>
    private static void SetupOKButton(this PopupActivity popupActivity, string? buttonText, EventHandler? eventHandler)
    {
        if (buttonText == null)
        {
            okButton!.Visibility = ViewStates.Gone;
        }
        else
        {
            okButton!.Text = buttonText;
            okEventHandler = (s, e) =>
            {
                popupActivity.ClosePopup();
                eventHandler?.Invoke(s, e);
            };
            okButton.Click += okEventHandler;
        }
    }

    /// <summary>
    /// Text confirmation popup: the spinner, image and centred text are hidden, and a null or empty
    /// title or body hides that line.
    /// </summary>
    public static void ShowTitleTextPopupWithButtonsAndCallbacks(this PopupActivity popupActivity, View root,
        string titleText, string bodyText, string okButtonText, string cancelButtonText,
        EventHandler okEvent, EventHandler cancelEvent)
    {
        InflateLayout(popupActivity, Resource.Layout.popup_layout);

        spinner!.Visibility = ViewStates.Gone;
        imageView!.Visibility = ViewStates.Gone;

        SetText(titleTextView, titleText);

        SetText(textView, bodyText);
        textCenterView!.Visibility = ViewStates.Gone;

        popupActivity.SetupCancelButton(cancelButtonText, cancelEvent);
        popupActivity.SetupOKButton(okButtonText, okEvent);

        ShowPopup(root, popupActivity);
    }

    public static void ShowImagePopup(
        this PopupActivity baseActivity,
        View rootView,
        int? resourceId = null,
        string? title = null,
        string? text = null,
        string? cancelButtonText = null,
        string? okButtonText = null,
        EventHandler? cancelEvent = null,
        EventHandler? okEvent = null,
        bool indeterminate = true)
    {
        InflateLayout(baseActivity, Resource.Layout.popup_layout);

        spinner!.Indeterminate = indeterminate;
        spinner.Visibility = ViewStates.Gone;

        // With no resource id the image view is hidden, leaving only the texts and buttons.
        if (resourceId.HasValue)
        {
            imageView!.SetImageResource(resourceId.Value);
        }
        else
        {
            imageView!.Visibility = ViewStates.Gone;
        }

        SetText(titleTextView, title);
        SetText(textView, text);

        baseActivity.SetupCancelButton(cancelButtonText, cancelEvent);
        baseActivity.SetupOKButton(okButtonText, okEvent);

        ShowPopup(rootView, baseActivity);
    }

    public static void ShowTextPopup(
        this PopupActivity baseActivity,
        View rootView,
        string body,
        string buttonText,
        string? titleText = null)
    {
        InflateLayout(baseActivity, Resource.Layout.popup_layout);

        imageView!.Visibility = ViewStates.Gone;
        spinner!.Visibility = ViewStates.Gone;

        SetText(titleTextView, titleText);

        SetText(textView, body);


        // A single OK button with no callback, so tapping it only closes the popup.
        baseActivity.SetupCancelButton(null, null);
        baseActivity.SetupOKButton(buttonText, null);

        ShowPopup(rootView, baseActivity);
    }

    /// <summary>
    /// Progress popup: the spinner stays visible and both buttons are hidden. It stays up until
    /// code calls ClosePopup or another popup replaces it.
    /// </summary>
    public static void ShowSpinnerPopup(
        this PopupActivity baseActivity,
        View rootView,
        string? text = null,
        bool indeterminate = true,
        string? accessibilityId = null
    )
    {
        InflateLayout(baseActivity, Resource.Layout.popup_layout);

        spinner!.Indeterminate = indeterminate;

        // An empty id leaves the body view's content description unchanged.
        if (!string.IsNullOrEmpty(accessibilityId))
            textView!.ContentDescription = accessibilityId;

        titleTextView!.Visibility = ViewStates.Gone;
        imageView!.Visibility = ViewStates.Gone;

        baseActivity.SetupCancelButton(null, null);
        baseActivity.SetupOKButton(null, null);

        SetText(textView, text);

        ShowPopup(rootView, baseActivity);
    }

    /// <summary>
    /// Null or empty text hides the view rather than showing a blank line, and a missing view is
    /// skipped.
    /// </summary>
    private static void SetText(TextView? tw, string? text)
    {
        if (tw == null) return;

        if (string.IsNullOrEmpty(text))
        {
            tw.Visibility = ViewStates.Gone;
        }
        else
        {
            tw.Text = text;
        }
    }

    private static void ShowPopup(View rootView, PopupActivity baseActivity)
    {
        const int width = ViewGroup.LayoutParams.MatchParent;
        const int height = ViewGroup.LayoutParams.MatchParent;

        // Any window already on the activity is dismissed first, so a new popup replaces the old
        // one.
        baseActivity.PopupWindow?.Dismiss();

        if (rootView != null)
        {
            // MatchParent in both directions covers the screen. The last argument makes the window
            // focusable, so it takes input focus while shown.
            var window = new PopupWindow(popup, width, height, true);
            baseActivity.PopupWindow = window;

            // The window is shown 250 ms later on the root view's thread, and only if it has not
            // been closed or replaced meanwhile and the activity is still alive then, since showing
            // a window over a finishing or destroyed activity fails.
            Java.Lang.Runnable r = new Java.Lang.Runnable(() =>
            {
                if (baseActivity.PopupWindow == window && !baseActivity.IsDestroyed && !baseActivity.IsFinishing)
                {
                    window.ShowAtLocation(rootView, GravityFlags.Center, 0, 0);
                }
            });
            rootView.PostDelayed(r, 250);
        }
    }

    private static void InflateLayout(PopupActivity baseActivity, int layout = Resource.Layout.popup_layout)
    {
        // The layout is inflated with no parent because the view becomes a PopupWindow's content.
        // "layout_inflater" is the standard layout inflater service name.
        popup = baseActivity.GetSystemService("layout_inflater")!.JavaCast<Android.Views.LayoutInflater>()!.Inflate(layout, null!);

        content = popup.FindViewById<ConstraintLayout>(Resource.Id.popup_content)!;

        graphicsContent = content.FindViewById<ConstraintLayout>(Resource.Id.popup_graphics_content)!;
        // The spinner and image sit inside the graphics container, so they are looked up there
        // rather than in content.
        spinner = graphicsContent.FindViewById<ProgressBar>(Resource.Id.popup_spinner)!;
        imageView = graphicsContent.FindViewById<ImageView>(Resource.Id.popup_image_view)!;

        textCenterView = content.FindViewById<TextView>(Resource.Id.popup_text_center)!;
        textView = content.FindViewById<TextView>(Resource.Id.popup_text)!;
        titleTextView = content.FindViewById<TextView>(Resource.Id.popup_title)!;

        cancelButton = content.FindViewById<Button>(Resource.Id.popup_cancel_button)!;

        okButton = content.FindViewById<Button>(Resource.Id.popup_ok_button)!;
    }

    private static void ClearLayout()
    {
        popup = null;
        content = null;
        graphicsContent = null;
        spinner = null;
        imageView = null;
        textView = null;
        titleTextView = null;
        textCenterView = null;

        // Handlers are removed before the references are dropped, so the buttons no longer hold
        // closures over the closed popup's activity.
        if (cancelButton != null && cancelEventHandler != null)
        {
            cancelButton.Click -= cancelEventHandler;
        }

        cancelButton = null;
        cancelEventHandler = null;

        if (okButton != null && okEventHandler != null)
        {
            okButton.Click -= okEventHandler;
        }

        okButton = null;
        okEventHandler = null;
    }
}
