// Stands in for the Plugin.BluetoothLE package, which no package registry serves: scan settings.
namespace Plugin.BluetoothLE;

public class ScanConfig
{
    public BleScanType ScanType { get; set; }
}
