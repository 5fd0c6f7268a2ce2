/*
 * Callbacks a device info adapter gets when sensor info settings are edited or long-pressed.
 */
namespace BrilaNor.XNative.Droid.Fragments.Sensors.SensorInfo
{
    public interface IDeviceInfoAdapter
    {
        void OnDeviceNameChanged(string deviceName);
        void OnLubricantChanged(string lubricant);
        void OnGreaseDensityChanged(string density);
        void SwitchChanged(bool isChecked);
        void OnSettingsTitleLongClick();
    }
}
