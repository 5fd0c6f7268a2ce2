/*
 * Builds an upload badge bitmap: the cloud icon on the left, with a white pill-shaped bubble
 * overlapping its right edge that holds the asset count in blue. The bitmap keeps the cloud's
 * height. Its width is the cloud width plus the text width plus the bubble margin, minus the
 * overlap.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using BrilaNor.Droid.Utils;

namespace BrilaNor.XNative.Droid.Utils
{
    public static class AssetsUploadIcon
    {
        public static Bitmap DrawImage(int numberOfAssets, Resources resources, Context context)
        {
            var bubbleRadiusMargin = ConvertDpToPixel(8, context);
            var bubbleXOverlap = ConvertDpToPixel(3, context);

            string text = numberOfAssets.ToString();
            var rect = new Rect();

            var textPaintBlue = new Paint
            {
                Color = Foundation.Colors.CALNORABlue.ToNativeColor(),
                TextSize = 30
            };
            textPaintBlue.SetStyle(Paint.Style.Fill);

            textPaintBlue.GetTextBounds(text, 0, text.Length, rect);
            // Widening the measured text bounds by 3 pixels on each side gives the number
            // horizontal padding inside the bubble. It also adds room to the bitmap width.
            rect.Inset(-3, 0);

            var cloudBitmap = BitmapFactory.DecodeResource(resources, Resource.Mipmap.cloud_icon);

            var resizedBitmap = Bitmap.CreateBitmap(cloudBitmap.Width + rect.Width() + (int)bubbleRadiusMargin - (int)bubbleXOverlap, cloudBitmap.Height, Bitmap.Config.Argb8888);

            var canvas = new Canvas(resizedBitmap);

            //make transparent canvas
            canvas.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);

            //draw cloud
            canvas.DrawBitmap(cloudBitmap, 0, 0, null);

            //draw white bubble background
            var bubbleWhitePaint = new Paint
            {
                Color = Color.White
            };
            bubbleWhitePaint.SetStyle(Paint.Style.Fill);

            var bubbleDiameter = rect.Height() + bubbleRadiusMargin;
            var bubbleWidth = rect.Width() + bubbleRadiusMargin;
            var xOffset = cloudBitmap.Width - bubbleXOverlap;
            // The corner radius is half the bubble height, so both short ends are fully round. The
            // bubble sits at the top and starts 3 dp left of the cloud's right edge.
            canvas.DrawRoundRect(new RectF(0 + xOffset, 0, bubbleWidth + xOffset, bubbleDiameter), bubbleDiameter / 2, bubbleDiameter / 2, bubbleWhitePaint);

            //draw number
            canvas.DrawText(text, (bubbleWidth - rect.Width()) / 2 + xOffset, (rect.Bottom + rect.Height()) + (bubbleDiameter - rect.Height()) / 2, textPaintBlue);

            return resizedBitmap;
        }

        public static float ConvertDpToPixel(float dp, Context context)
        {
            // 160 dpi is Android's baseline density. At 480 dpi the factor is 3, so 8 dp becomes
            // 24 pixels.
            return dp * ((int)context.Resources.DisplayMetrics.DensityDpi / 160f);
        }
    }
}
