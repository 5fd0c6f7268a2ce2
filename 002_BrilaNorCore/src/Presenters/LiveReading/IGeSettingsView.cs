using System.Collections.Generic;

namespace BrilaNor.Core.Presenters.LiveReading
{
	/// <summary>
	/// Screen contract for gE threshold settings.
	/// </summary>
	public interface IGeSettingsView
	{
		/// <summary>
		/// Replaces every row of the gE settings list.
		/// </summary>
		void OnSetItems(List<GeSectionItem> items);

		/// <summary>
		/// Update the danger and alert fields with given values
		/// </summary>
		/// <param name="dangerValue">Danger threshold value</param>
		/// <param name="alertValue">Alert threshold value</param>
		void OnValuesChanged(string dangerValue, string alertValue);
	}
}
