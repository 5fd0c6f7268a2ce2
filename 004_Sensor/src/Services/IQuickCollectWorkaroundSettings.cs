/*
 * Getter and setter pair for a single boolean slow-BLE workaround flag.
 */
namespace Sensor.Services;

public interface IQuickCollectWorkaroundSettings
{
    public bool GetIsSlowBleEnabled();
    public void SetIsSlowBleEnabled(bool enabled);
}
