/*
 * Asynchronously writes a byte array to a GATT characteristic without waiting for a response.
 */
using System.Threading.Tasks;
using Plugin.BluetoothLE;
namespace Sensor.Services;

public interface IFastWriteWithoutResponse
{
    public Task WriteWithoutResponse(IGattCharacteristic characteristic, byte[] data);
}
