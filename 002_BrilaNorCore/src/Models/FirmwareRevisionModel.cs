/*
 * Describes one firmware release by its revision number, version text and Uri.
 */
namespace BrilaNor.Core.Models;

public class FirmwareRevisionModel
{
    public int Revision { get; init; }
    public string Version { get; init; }
    public string Uri { get; init; }
}
