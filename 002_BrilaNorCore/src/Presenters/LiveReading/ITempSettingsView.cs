using System.Collections.Generic;

namespace BrilaNor.Core.Presenters.LiveReading
{
	/// <summary>
	/// Screen contract for temperature threshold settings.
	/// </summary>
	public interface ITempSettingsView
	{
		/// <summary>
		/// Refresh the view with new settings items
		/// </summary>
		/// <param name="items">Survey items to display</param>
		void OnRefreshView(List<TempSectionItem> items);
	}
}
