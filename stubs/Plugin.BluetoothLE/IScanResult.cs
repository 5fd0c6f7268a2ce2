// Stands in for the Plugin.BluetoothLE package, which no package registry serves: one scan result
// and its advertisement.
namespace Plugin.BluetoothLE;

public interface IScanResult
{
    IDevice Device { get; }

    IAdvertisementData AdvertisementData { get; }
}

public interface IAdvertisementData
{
    /// <summary>
    /// May be null or empty when the advertisement carries no service UUIDs.
    /// </summary>
    Guid[] ServiceUuids { get; }

    /// <summary>
    /// Starts with the two bytes of the company id, least significant first; may be null.
    /// </summary>
    byte[] ManufacturerData { get; }

    string LocalName { get; }
}
