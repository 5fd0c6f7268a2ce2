// Stands in for the Plugin.BluetoothLE package, which no package registry serves: the status
// enums the sensor library and the core read.
namespace Plugin.BluetoothLE;

public enum AdapterStatus
{
    Unknown,
    PoweredOff,
    PoweredOn
}

public enum ConnectionStatus
{
    Disconnected,
    Disconnecting,
    Connected,
    Connecting
}

public enum BleScanType
{
    LowLatency
}
