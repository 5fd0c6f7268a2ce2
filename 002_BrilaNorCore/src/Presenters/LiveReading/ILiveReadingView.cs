using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.LiveReading
{
	/// <summary>
	/// Screen contract for the live sensor reading, with gauges for velocity, gE and temperature.
	/// </summary>
	public interface ILiveReadingView
		:IBannerView
	{
		/// <summary>
		/// When sensor has been connected change some settings
		/// </summary>
		/// <param name="connected">Connected indication</param>
		void OnSensorConnected(bool connected);
		/// <summary>
		/// Shows or hides each gauge separately, depending on which readings are turned on.
		/// </summary>
		void VelocityGaugeVisibility(bool visible);
		void TempGaugeVisibility(bool visible);
		void GeGaugeVisibility(bool visible);

		/// <summary>
		/// Updates the velocity gauge with new status
		/// </summary>
		/// <param name="value">Rounded last measured value display in gauge</param>
		/// <param name="unit">Unit display on top of meter</param>
		/// <param name="level">Which level it is on meter</param>
		void OnUpdateVelocityStatus(string value, XString unit, ThresholdLevels level);

		/// <summary>
		/// Updates the gE gauge with new status
		/// </summary>
		/// <param name="value">Rounded last measured value display in gauge</param>
		/// <param name="unit">Unit display on top of meter</param>
		/// <param name="level">Which level it is on meter</param>
		void OnUpdateGeStatus(string value, XString unit, ThresholdLevels level);

		/// <summary>
		/// Updates the temp gauge with new status
		/// </summary>
		/// <param name="value">Rounded last measured value display in gauge</param>
		/// <param name="unit">Unit display on top of meter</param>
		/// <param name="level">Which level it is on meter</param>
		void OnUpdateTempStatus(string value, XString unit, ThresholdLevels level);

		/// <summary>
		/// Open screen to see more results from reading
		/// </summary>
		void OnOpenResultsView();

		/// <summary>
		/// Set whether to show progress depending on connection and connected status
		/// </summary>
		/// <param name="show">Show progress indicator</param>
		/// <param name="connected">Connected indication</param>
		void OnShowProgress(bool show, bool connected);
		/// <summary>
		/// The prefix keeps these automation ids apart from those of the results screen.
		/// </summary>
		void SetAutomationIdPrefix(string prefix);
	}
}
