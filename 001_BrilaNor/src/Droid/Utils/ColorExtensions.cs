namespace BrilaNor.Droid.Utils;

/// <summary>
/// Turns the shared colours (System.Drawing) into Android colours.
/// </summary>
public static class ColorExtensions
{
    public static Android.Graphics.Color ToNativeColor(this System.Drawing.Color color)
    {
        return new Android.Graphics.Color(color.R, color.G, color.B, color.A);
    }
}
