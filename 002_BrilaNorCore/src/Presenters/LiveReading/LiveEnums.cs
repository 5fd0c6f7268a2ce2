namespace BrilaNor.Core.Presenters.LiveReading
{
	/// <summary>
	/// The three kinds of reading that can have thresholds.
	/// </summary>
	public enum ThresholdTypes
	{
		Velocity,
		Ge,
		Temp
	}

	/// <summary>
	/// The levels that could exist in thresholds, use index when updating gauges
	/// </summary>
	public enum ThresholdLevels
	{
		/// <summary>
		/// The sensor has not been updated
		/// </summary>
		None = 0,

		/// <summary>
		/// Good has index 1
		/// </summary>
		Good,

		/// <summary>
		/// Alert has index 2
		/// </summary>
		Alert,

		/// <summary>
		/// Danger has index 3
		/// </summary>
		Danger
	}
	
	/// <summary>
	/// Row kinds of the temperature settings list; Section marks a header row.
	/// </summary>
	public enum TempSettingTypes
	{
		Danger,
		Alert,
		Section
	}
}
