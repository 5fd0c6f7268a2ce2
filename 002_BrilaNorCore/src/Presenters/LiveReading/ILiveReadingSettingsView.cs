using BrilaNor.Core.Utils;
using System;
using System.Collections.Generic;

namespace BrilaNor.Core.Presenters.LiveReading
{
	/// <summary>
	/// Screen contract for the thresholds used by the live reading.
	/// </summary>
	public interface ILiveReadingSettingsView
	{
		/// <summary>
		///  Refresh the displayed section items
		/// </summary>
		/// <param name="items">Items to display</param>
		void OnRefreshView(List<LiveSectionItem> items);

		/// <summary>
		/// When tapped open velocity settings
		/// </summary>
		void OnOpenVelocitySettings();
		
		/// <summary>
		/// When tapped open the gE settings
		/// </summary>
		void OnOpenGeSettings();

		/// <summary>
		/// When tapped open the Temperature settings
		/// </summary>
		void OnOpenTempSettings();

		/// <summary>
		/// Prompt the user to confirm resetting the machine
		/// </summary>
		/// <param name="title">Title of the prompt</param>
		/// <param name="message">Content of the prompt</param>
		/// <param name="positive">Text for the positive button</param>
		/// <param name="negative">Text for the negative button</param>
		/// <param name="performDeleteAction">Action to perform deletion when confirmed</param>
		void OnPromptResetMachine(XString title, XString message, XString positive, XString negative, Action performDeleteAction);
	}
}
