// Stands in for the Plugin.BluetoothLE package, which no package registry serves: the error of a
// failed connection or GATT operation.
namespace Plugin.BluetoothLE;

public class BleException : Exception
{
    public BleException(string message) : base(message)
    {
    }
}
