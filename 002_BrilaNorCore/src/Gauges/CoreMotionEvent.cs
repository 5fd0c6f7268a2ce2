/*
 * Touch event kinds: up, down, move and cancel.
 */
namespace BrilaNor.Core.Gauges
{
    public enum CoreMotionEvent
    {
        Up,
        Down,
        Move,
        Cancel
    }
}
