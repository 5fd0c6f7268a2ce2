/*
 * Groups one firmware revision each for Mk24, Bgm and Cmdt392.
 */
namespace BrilaNor.Core.Models;

public class GetQcFirmwareInfo
{
    public FirmwareRevisionModel Mk24 { get; init; }
    public FirmwareRevisionModel Bgm { get; init; }
    public FirmwareRevisionModel Cmdt392 { get; init; }
}
