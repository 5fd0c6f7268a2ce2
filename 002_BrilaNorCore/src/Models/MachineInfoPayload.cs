/*
 * Payload carrying a single flag that says whether the machine is medium size.
 */
namespace BrilaNor.Core.Models;

public class MachineInfoPayload : IMachineInfoPayload
{
    public bool IsMediumSize { get; set; }
}
