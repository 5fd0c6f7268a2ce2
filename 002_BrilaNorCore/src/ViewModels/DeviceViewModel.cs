/*
 * Turns an IBluetoothSensor into a snapshot for the device list. The constructor copies the
 * sensor's ID, name and connection state once and classifies its family; after that the row
 * changes only through its settable properties. ConvertDeviceStatus maps the plugin's status onto
 * the view's own State, and StateEqualsDeviceState uses the same mapping to tell whether a row is
 * out of date.
 */
using BrilaNor.Core.Utils;
using Plugin.BluetoothLE;
using Sensor.Sensors;
using Sensor.Sensors.QuickCollectShared;
using Sensor.Sensors.TLGB20;

namespace BrilaNor.Core.ViewModels
{
    /// <summary>
    /// One row of the devices list: a found sensor with its connection state and default flag.
    /// </summary>
    public class DeviceViewModel
    {
        public enum State
        {
            NotConnected,
            Connecting,
            Connected,
            Disconnecting
        }

        public DeviceViewModel(IBluetoothSensor sensor)
        {
            Id = sensor.ID;
            SerialNumber = sensor.Name;
            VmState = ConvertDeviceStatus(sensor.ConnectionStatus);
            IsQuickCollectSensor = sensor is IQuickCollectSensor;
            // Arms are tried top to bottom, so a QuickCollect whose model is one of the three
            // CMDT_392 variants becomes QuickCollect2 before the general QuickCollect arm can
            // match it.
            Family = sensor switch
            {
                ITLGB20Sensor => DeviceFamily.GreaseGun,
                IQuickCollectSensor { ModelNumber: QuickCollectModelNumber.CMDT_392 or QuickCollectModelNumber.CMDT_392_EX or QuickCollectModelNumber.CMDT_392W3 } => DeviceFamily.QuickCollect2,
                IQuickCollectSensor => DeviceFamily.QuickCollect1,
                _ => DeviceFamily.Unknown
            };
            // Only two types come out here: every sensor that is not a QuickCollect, including one
            // of Unknown family, is labelled a grease gun.
            DeviceType = IsQuickCollectSensor ? TK.Devices.QuickCollect : TK.Devices.GreaseGun;
        }

        public Guid Id { get; private set; }
        public string SerialNumber { get; set; }
        public bool IsDefault { get; set; }
        public DeviceFamily Family { get; private set; }
        public XString DeviceType { get; private set; }
        public State VmState { get; set; }
        public bool IsQuickCollectSensor { get; private set; }
        public bool HasValidFirmwareVersion { get; set; } = true;
        public bool NewerMK24FirmwareRevisionExists { get; set; }

        public string AutomationId => $"Device_{SerialNumber}";
        public string ConnectedImageAutomationId => $"DeviceConnected_{SerialNumber}";

        /// <summary>
        /// Any status without its own arm, such as a disconnected one, reads as NotConnected.
        /// </summary>
        public static State ConvertDeviceStatus(ConnectionStatus status) => status switch
        {
            ConnectionStatus.Connected => State.Connected,
            ConnectionStatus.Connecting => State.Connecting,
            ConnectionStatus.Disconnecting => State.Disconnecting,
            _ => State.NotConnected
        };

        public bool StateEqualsDeviceState(ConnectionStatus status) => VmState == ConvertDeviceStatus(status);

        /// <summary>
        /// A shallow copy: value properties are independent, but reference properties such as
        /// DeviceType point to the same objects as the original.
        /// </summary>
        public DeviceViewModel Copy() => (DeviceViewModel)MemberwiseClone();
    }
}
