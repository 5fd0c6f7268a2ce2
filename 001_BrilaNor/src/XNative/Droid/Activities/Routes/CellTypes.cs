/*
 * Kinds of cells a routes list can show.
 */
namespace BrilaNor.XNative.Droid.Activities.Routes
{
    internal enum CellTypes
    {
        Default,
        Header,
        ButtonCell
    }
}
