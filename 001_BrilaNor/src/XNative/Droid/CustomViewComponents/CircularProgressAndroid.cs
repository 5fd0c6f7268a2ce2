/*
 * Hosts a CircularProgressCore on a SkiaSharp canvas view. Property setters and progress calls are
 * forwarded to the core, and the core requests redraws through InvalidateAction. Each PaintSurface
 * hands the canvas back to the core to draw. State changes reported by the core are applied on the
 * main thread through ButtonState.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Runtime;
using Java.Lang;
using Microsoft.Maui.ApplicationModel;
using BrilaNor.Core.Components;
using SkiaSharp.Views.Android;

namespace BrilaNor.XNative.Droid.CustomViewComponents;

public class CircularProgressAndroid : SKCanvasView
{
    private CircularProgressCore? circularProgressCore;

    public SyncButtonType ButtonType
    {
        get => circularProgressCore!.SyncButtonType;
        set =>circularProgressCore!.SyncButtonType = value;
    }

    private SyncButtonState buttonState;
    
    public SyncButtonState ButtonState
    {
        get => buttonState;
        // The value is pushed to the core and cached for the getter. The view accepts clicks only
        // in SyncButtonStateInitial.
        set
        {
            circularProgressCore!.SetSyncButtonState(value);
            buttonState = value;
            Clickable = (value == SyncButtonState.SyncButtonStateInitial);
        }
    }

    public void SetProgress(double progress)
    {
        circularProgressCore!.SetProgress(progress);
    }

    public void AnimateTo(double targetValue)
    {
        circularProgressCore!.AnimateTo(targetValue);
    }

    public CircularProgressAndroid(Context context) : base(context)
    {
        Init();
    }

    public CircularProgressAndroid(Context context, IAttributeSet attrs) : base(context, attrs)
    {
        Init();
    }

    public CircularProgressAndroid(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
    {
        Init();
    }

    protected CircularProgressAndroid(nint javaReference, JniHandleOwnership transfer) 
        : base(javaReference, transfer)
    {
        // Init also runs here, so a wrapper the runtime creates for an existing Java view still
        // gets a core.
        Init();
    }

    private void Init()
    {
        // Posting the update to the main thread means the ButtonState setter, which changes
        // Clickable, runs on the UI thread whatever thread the core reports from.
        circularProgressCore = new CircularProgressCore
        {
            UpdateStateAction = state => MainThread.BeginInvokeOnMainThread(() => ButtonState = state),
        };
        circularProgressCore.InvalidateAction += Invalidate;

        PaintSurface += OnPaintSurface;
    }

    private void OnPaintSurface(object? sender, SKPaintSurfaceEventArgs e)
    {
        circularProgressCore!.RenderComponent(e.Surface.Canvas, e.Info);
    }
}
