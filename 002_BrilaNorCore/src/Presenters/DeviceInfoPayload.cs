/*
 * Stores the sensor id given to Populate and exposes it read-only through SensorId; it is null
 * until Populate runs.
 */
namespace BrilaNor.Core.Presenters
{
    public class DeviceInfoPayload : IDeviceInfoPayload
    {
        string sensorId { get; set; }
        public string SensorId => sensorId;

        public void Populate(string sensorId)
        {
            this.sensorId = sensorId;
        }
    }
}
