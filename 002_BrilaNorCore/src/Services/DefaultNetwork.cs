/*
 * Reports connected only when the device has full internet access.
 */
using Microsoft.Maui.Networking;

namespace BrilaNor.Core.Services;

public class DefaultNetwork : INetwork
{
    public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;
}
