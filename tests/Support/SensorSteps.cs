using Plugin.BluetoothLE;
using Plugin.BluetoothLE.Simulation;

namespace BrilaNor.Tests.Support;

/// <summary>
/// The step the sensor jobs start from: a simulated sensor switched on within range of the app's radio.
/// </summary>
public static class SensorSteps
{
    public static T SwitchOn<T>(T device) where T : SimulatedDevice
    {
        ((SimulatedAdapter)CrossBleAdapter.Current).Add(device);
        return device;
    }
}
