using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.LiveReading
{
	/// <summary>
	/// Screen contract for the detailed results of a live reading.
	/// </summary>
	public interface ILiveReadingResultsView
	{
		/// <summary>
		/// Set whether the measured velocity gauge should be shown
		/// </summary>
		/// <param name="visible">Visibility state</param>
		void OnShowVelocityGauge(bool visible);

		/// <summary>
		/// Set whether the measured gE gauge should be shown
		/// </summary>
		/// <param name="visible">Visibility state</param>
		void OnShowGeGauge(bool visible);

		/// <summary>
		/// Set whether the measured temperature gauge should be shown
		/// </summary>
		/// <param name="visible">Visibility state</param>
		void OnShowTempGauge(bool visible);

		/// <summary>
		/// Updates the velocity gauge with new status
		/// </summary>
		/// <param name="value">Rounded value display in gauge</param>
		/// <param name="unit">Unit display on top of meter</param>
		/// <param name="level">Which level it is on meter</param>
		void OnUpdateVelocityStatus(string value, XString unit, ThresholdLevels level);

		/// <summary>
		/// Updates the gE gauge with new status
		/// </summary>
		/// <param name="value">Rounded value display in gauge</param>
		/// <param name="unit">Unit display on top of meter</param>
		/// <param name="level">Which level it is on meter</param>
		void OnUpdateGeStatus(string value, XString unit, ThresholdLevels level);

		/// <summary>
		/// Updates the temp gauge with new status
		/// </summary>
		/// <param name="value">Rounded value display in gauge</param>
		/// <param name="unit">Unit display on top of meter</param>
		/// <param name="level">Which level it is on meter</param>
		void OnUpdateTempStatus(string value, XString unit, ThresholdLevels level);

		/// <summary>
		/// Updates the collected timestamp
		/// </summary>
		/// <param name="collected">Collected prefix</param>
		/// <param name="timeStamp">Full timestamp of collection</param>
		void OnUpdateTimeStamp(XString collected, string timeStamp);

		/// <summary>
		/// Close the results page
		/// </summary>
		void OnCloseTapped();
		/// <summary>
		/// Tells the user that sending the results by email failed.
		/// </summary>
		void OnEmailFailed(XString title, XString message);
		/// <summary>
		/// The prefix keeps this screen's automation ids apart from the ids of other screens.
		/// </summary>
		void SetAutomationIdPrefix(string prefix);
	}
}
