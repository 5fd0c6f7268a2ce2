/*
 * Stores a byte array set through Populate and exposes it read-only as File.
 */
namespace BrilaNor.Core.Presenters
{
    public class DeviceOtaPayload : IDeviceOtaPayload
    {
        private byte[] file { get; set; }
        public byte[] File
        {
            get { return file; }
        }

        public void Populate(byte[] file)
        {
            this.file = file;
        }
    }
}
