// Stands in for Microsoft.Maui.Essentials on non-Android builds (its net10.0 assembly throws
// NotImplementedInReferenceAssemblyException off-device): network state. It reports Internet
// until a test sets another value.
namespace Microsoft.Maui.Networking;

public static class Connectivity
{
    static NetworkAccess networkAccess = NetworkAccess.Internet;

    /// <summary>
    /// Stand-in only: the setter, which the real property lacks. A test sets it to lose or regain
    /// the network; a change raises ConnectivityChanged on the setting thread.
    /// </summary>
    public static NetworkAccess NetworkAccess
    {
        get => networkAccess;
        set
        {
            if (networkAccess == value)
            {
                return;
            }

            networkAccess = value;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
        }
    }

    public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
}

public enum NetworkAccess
{
    None = 1,
    Internet = 4
}

public class ConnectivityChangedEventArgs : EventArgs
{
    internal ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

    public NetworkAccess NetworkAccess { get; }
}
