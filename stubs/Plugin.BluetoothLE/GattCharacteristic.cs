// Stands in for the plugin's Android characteristic class: its native characteristic and the
// device context it writes through sit in the private fields "native" and "context" (the app reads
// them by reflection for its fast write). The platform makes them (stubs/Android does).
namespace Plugin.BluetoothLE;

public abstract class GattCharacteristic
{
    /// <summary>Makes the platform's native characteristic and device context for a characteristic.</summary>
    public static Func<IGattCharacteristic, (object Native, object Context)> Platform { get; set; }

    private readonly object native;
    private readonly object context;

    protected GattCharacteristic()
    {
        if (Platform != null)
        {
            (native, context) = Platform((IGattCharacteristic)this);
        }
    }
}
