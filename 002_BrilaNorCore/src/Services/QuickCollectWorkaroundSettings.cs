/*
 * Stores a single slow-BLE flag in the platform preferences store, so it survives app restarts; it
 * reads as false until first set.
 */
using Microsoft.Maui.Storage;
using Sensor.Services;

namespace BrilaNor.Core.Services
{
    public class QuickCollectWorkaroundSettings : IQuickCollectWorkaroundSettings
    {
        public bool GetIsSlowBleEnabled()
        {
            return Preferences.Get("slowBleEnabled", false);
        }

        public void SetIsSlowBleEnabled(bool enabled)
        {
            Preferences.Set("slowBleEnabled", enabled);
        }
    }
}
