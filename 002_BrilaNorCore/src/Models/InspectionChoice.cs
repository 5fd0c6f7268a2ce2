/*
 * One inspection answer tied to a node, with an optional instruction and an alarm status.
 */
using BrilaNor.Core.Models.Enums;

namespace BrilaNor.Core.Models;

public class InspectionChoice
{
	public string NodeID { get; set; }
	public string Answer { get; set; }
	public string? Instruction { get; set; }
	public AlarmStatus Status { get; set; }
}
