/*
 * Visual styles a cell can use.
 */
namespace BrilaNor.XNative.Droid.Viewholders
{
    public enum CellStyle
    {
        GrayTitle,
        Normal
    }
}
