/*
 * Row kinds, measurement groups and alarm icon names for the live reading settings list; the icon
 * constants are resource names, not display text.
 */
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.LiveReading
{
	public enum LiveItemTypes
	{
		MachineId,
		SubGroupTitle,
		Threshold,
		Reset
	}

	public static class LiveReadingIcons
	{
		public const string DangerIcon = "ic_alarm_danger_red";
		public const string AlertIcon = "ic_alarm_alert_yellow";
	}

	public enum LiveGroupTypes
	{
		None,
		Velocity,
		Acceleration,
		Temperature
	}

}
