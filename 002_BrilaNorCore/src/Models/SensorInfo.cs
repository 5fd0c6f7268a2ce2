/*
 * Identifying data for a sensor: serial, name and firmware revisions.
 */
namespace BrilaNor.Core.Models;

public class SensorInfo
{
	public string Serial { get; set; }
	public string Name { get; set; }
	public string FirmwareRevision { get; set; }
	public string Mk24CoreFirmwareRevision { get; set; }
}
