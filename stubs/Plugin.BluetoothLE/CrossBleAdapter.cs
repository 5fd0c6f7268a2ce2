// Stands in for the Plugin.BluetoothLE package, which no package registry serves: the static entry
// point to the platform's Bluetooth adapter.
namespace Plugin.BluetoothLE;

public static class CrossBleAdapter
{
    /// <summary>
    /// The adapter in use: the simulated radio unless the host sets another before the first sensor
    /// service is made.
    /// </summary>
    public static IAdapter Current { get; set; } = new Simulation.SimulatedAdapter();
}
