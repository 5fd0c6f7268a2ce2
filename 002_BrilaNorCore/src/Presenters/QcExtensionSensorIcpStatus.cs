/*
 * ICP status of an extension sensor: ok, connect or disconnect it, or one of two connected faults.
 */
namespace BrilaNor.Core.Presenters;

public enum QcExtensionSensorIcpStatus
{
    Ok,
    ConnectExtension,
    DisconnectExtension,
    ConnectedOcFault,
    ConnectedScFault,
}
