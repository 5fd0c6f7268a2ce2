/*
 * Tabs of the bottom navigation bar.
 */
namespace BrilaNor.XNative.Droid.Services
{
    public enum BottomTab
    {
        Routes,
        Hierarchy,
        LiveReading,
        Sensors,
        More
    }
}
