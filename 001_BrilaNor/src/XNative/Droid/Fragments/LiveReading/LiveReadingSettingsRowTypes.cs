/*
 * Kinds of rows on the live reading settings list.
 */
namespace BrilaNor.XNative.Droid.Fragments.LiveReading
{
    public enum LiveReadingSettingsRowTypes
    {
        Section,
        MachineId,
        Accessory,
        Threshold,
        Reset
    }
}
