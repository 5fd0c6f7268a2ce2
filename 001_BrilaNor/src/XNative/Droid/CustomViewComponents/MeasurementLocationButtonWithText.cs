/*
 * Draws a tappable marker for a named location on an image: two orange discs separated by a thin
 * white ring, with the name centred on top. Setup maps the coordinate's X and Y fractions onto the
 * image as fitted inside an image view, allowing for the bars left around it. It then places the
 * marker with SetX and SetY. Selection enlarges the marker 1.5 times, darkens the orange and
 * enlarges the text. A click selects the marker and reports the location's name through the
 * optional callback.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using BrilaNor.Core.Models;

namespace BrilaNor.XNative.Droid.CustomViewComponents;

public sealed class MeasurementLocationButtonWithText : View, View.IOnClickListener
{
    public string Name => coordinate.Name;

    private readonly Paint orangeCirclePaint;
    private readonly Paint selectedOrangePaint;
    private readonly Paint whiteCirclePaint;
    private readonly Paint whiteTextPaint;

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            isSelected = value;
            Invalidate();
        }
    }

    private XYCoordinate coordinate;

    private readonly Action<string>? onMeasurementLocationClick;
    /// <summary>
    /// Unselected radii are 30, 32 and 34, giving a 2 px white ring. Selected radii are the int
    /// parts of 45, 48 and 51, giving a 3 px ring.
    /// </summary>
    private float sizeRatio => IsSelected ? 1.5f : 1f;
    private int OrangeInnerRadius => (int)(30f * sizeRatio);
    private int WhiteRadius => (int)(32f * sizeRatio);
    private int OrangeOuterRadius => (int)(34f * sizeRatio);

    private double xPos;
    private double yPos;
    private bool isSelected;

    public MeasurementLocationButtonWithText(Context context, Action<string>? onMeasurementLocationClick = null) : base(context)
    {
        this.onMeasurementLocationClick = onMeasurementLocationClick;
        orangeCirclePaint = new Paint
        {
            Color = Color.Rgb(255, 128, 4),
        };
        selectedOrangePaint = new Paint
        {
            Color = Color.Rgb(255, 80, 4),
        };
        whiteCirclePaint = new Paint
        {
            Color = Color.White
        };

        whiteTextPaint = new Paint
        {
            Color = Color.White,
            TextAlign = Paint.Align.Center,
            Flags = PaintFlags.AntiAlias
        };

        // The size is fixed at construction, while the marker is unselected: 34 × 2 × 1.5 = 102
        // px. That equals the diameter of the selected outer circle, so the enlarged marker still
        // fits its box.
        var size = (int)(OrangeOuterRadius * 2 * 1.5f);
        LayoutParameters = new ViewGroup.LayoutParams(size, size);
        Elevation = 10f;

        // Without a callback no click listener is set, so tapping does not select the marker.
        if (onMeasurementLocationClick != null)
        {
            SetOnClickListener(this);
        }
    }

    protected override void OnDraw(Canvas? canvas)
    {
        base.OnDraw(canvas);
        whiteTextPaint.TextSize = isSelected ? 45 : 30;
        canvas!.DrawCircle(canvas.Width / 2, canvas.Height / 2, OrangeOuterRadius, IsSelected ? selectedOrangePaint : orangeCirclePaint);
        canvas.DrawCircle(canvas.Width / 2, canvas.Height / 2, WhiteRadius, whiteCirclePaint);
        canvas.DrawCircle(canvas.Width / 2, canvas.Height / 2, OrangeInnerRadius, IsSelected ? selectedOrangePaint : orangeCirclePaint);
        if (!string.IsNullOrEmpty(coordinate.Name))
        {
            // Ascent is negative, so subtracting half of descent plus ascent moves the baseline
            // down and centres the glyphs vertically on the circles.
            var yPos = canvas.Height / 2 - (whiteTextPaint.Descent() + whiteTextPaint.Ascent()) / 2f;
            canvas.DrawText(coordinate.Name, canvas.Width / 2, yPos, whiteTextPaint);
        }
    }

    internal void Setup(int bmpWidth, int bmpHeight, int ivWidth, int ivHeight, XYCoordinate coordinate)
    {
        var ivAspectRation = ivWidth / (float)ivHeight;
        var bmpAspectRation = bmpWidth / (float)bmpHeight;
        float realWidth = 0;
        float realHeight = 0;
        xPos = 0;
        yPos = 0;
        float scalar = 0;
        var centre = LayoutParameters!.Width / 2f;

        this.coordinate = coordinate;

        // A portrait view (width/height below 1) compares the bitmap's ratio with the view's to
        // decide whether height or width limits the fitted image. Square and landscape views use
        // the mirrored test below.
        if (ivAspectRation < 1)
        {
            if (bmpAspectRation <= ivAspectRation)
            {
                // Example: view 600×800, bitmap 300×600 → scale 800/600, width 400, side offset
                // 100, so X 0.5 lands at 100+200−51 = 249.
                scalar = ivHeight / (float)bmpHeight;
                realWidth = bmpWidth * scalar;
                realHeight = ivHeight;
                // Half the view box is subtracted to move from centre to corner, so the circle
                // is centred on the point.
                yPos = realHeight * coordinate.Y - centre;
                var offset = (ivWidth - realWidth) / 2;
                xPos = offset + realWidth * coordinate.X - centre;
            }
            else
            {
                scalar = ivWidth / (float)bmpWidth;
                realHeight = bmpHeight * scalar;
                realWidth = ivWidth;
                xPos = realWidth * coordinate.X - centre;
                var offset = (ivHeight - realHeight) / 2;
                yPos = offset + realHeight * coordinate.Y - centre;
            }
        }
        else
        {
            // Example: view 800×600 and bitmap 400×200. The bitmap is wider, so the scale is 2,
            // the height 400 and the top offset 100. Y 0.5 lands at 100+200−51 = 249.
            if (bmpAspectRation >= ivAspectRation)
            {
                scalar = ivWidth / (float)bmpWidth;
                realHeight = bmpHeight * scalar;
                realWidth = ivWidth;
                xPos = realWidth * coordinate.X - centre;
                var offset = (ivHeight - realHeight) / 2;
                yPos = offset + realHeight * coordinate.Y - centre;
            }
            else
            {
                scalar = ivHeight / (float)bmpHeight;
                realWidth = bmpWidth * scalar;
                realHeight = ivHeight;
                yPos = realHeight * coordinate.Y - centre;
                var offset = (ivWidth - realWidth) / 2;
                xPos = offset + realWidth * coordinate.X - centre;
            }
        }
        SetX((float)xPos);
        SetY((float)yPos);
    }

    public void OnClick(View v)
    {
        // Selection is switched on only here; clearing it is left to the caller through
        // IsSelected.
        IsSelected = true;
        onMeasurementLocationClick?.Invoke(coordinate.Name);
        Invalidate();
    }
}
