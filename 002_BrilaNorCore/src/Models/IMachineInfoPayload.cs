/*
 * Payload flag telling whether a machine is medium size.
 */
namespace BrilaNor.Core.Models
{
    public interface IMachineInfoPayload
    {
        bool IsMediumSize { get; set; }
    }
}
