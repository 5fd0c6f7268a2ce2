/*
 * Renders a banner message as a tinted strip with a coloured left border, a translated text line
 * and an optional action button. Each constructor that takes a context inflates the alert_banner
 * layout and keeps its child views. Show fills them from a BannerMessage and makes the banner
 * visible. Hide sets it to Gone, so it takes no layout space.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Interfaces;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using Foundation;
using BrilaNor.Droid.Utils;

namespace BrilaNor.XNative.Droid.CustomViewComponents;

public class AlertBanner : LinearLayout
{
    private LinearLayout? layout;
    private View? leftBorder;
    private TextView? text;
    private Button? button;
    
    
    protected AlertBanner(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    public AlertBanner(Context? context) : base(context)
    {
        Init(context!);
    }

    public AlertBanner(Context? context, IAttributeSet? attrs) : base(context, attrs)
    {
        Init(context!);
    }

    public AlertBanner(Context? context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
    {
        Init(context!);
    }

    private void Init(Context context)
    {
        // Inflating with this as root attaches the layout's children to the banner itself, so the
        // lookups below search inside the banner.
        var view = View.Inflate(context, Resource.Layout.alert_banner, this);
        layout = view.FindViewById<LinearLayout>(Resource.Id.alert_banner_linear_layout);
        leftBorder = view.FindViewById<View>(Resource.Id.alert_banner_left_border);
        text = view.FindViewById<TextView>(Resource.Id.alert_banner_text_view);
        button = view.FindViewById<Button>(Resource.Id.alert_banner_button);
    }

    public void Show(BannerMessage message)
    {
        // The description is built from the enum name and the translated title. For example, a
        // Warning titled "Saved" gives "bannerMessage.Warning.Saved". A null title leaves the last
        // segment empty.
        ContentDescription = $"bannerMessage.{message.Type}.{message.Title?.Translate()}";
        layout!.SetBackgroundColor(GetBackgroundColor(message.Type));
        leftBorder!.SetBackgroundColor(GetListColor(message.Type));
        text!.Text = message.Title!.Translate();
        // Each Show replaces the button's click listener, so only the latest message's OnTap runs.
        // Without an action the button is set Gone rather than left showing the previous label.
        if (message.Action != null)
        {
            button!.Visibility = ViewStates.Visible;
            button.Text = message.Action.Title.Translate();
            button.SetOnClickListener(new ClickListener(message.Action.OnTap));
        }
        else
        {
            button!.Visibility = ViewStates.Gone;
        }
        Visibility = ViewStates.Visible;
    }

    public void Hide()
    {
        Visibility = ViewStates.Gone;
    }

    private static Color GetBackgroundColor(BannerType type)
    {
        // Picks the background tint per type. Any type other than Info, Warning or Error throws
        // ArgumentOutOfRangeException before the child views are changed.
        return type switch
        {
            BannerType.Info => Colors.LightBlue.ToNativeColor(),
            BannerType.Warning => Colors.LightWarning.ToNativeColor(),
            BannerType.Error => Colors.LightDanger.ToNativeColor(),
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }
    
    private static Color GetListColor(BannerType type)
    {
        // Picks the stronger left-border colour, with the same three cases and the same exception
        // for any other type.
        return type switch
        {
            BannerType.Info => Colors.CALNORABlue.ToNativeColor(),
            BannerType.Warning => Colors.Warning500.ToNativeColor(),
            BannerType.Error => Colors.Danger600.ToNativeColor(),
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }
}
