using System.Collections.Generic;

namespace BrilaNor.Core.Presenters.LiveReading
{
	/// <summary>
	/// Screen contract for velocity threshold settings, which depend on the machine group.
	/// </summary>
	public interface IVelocitySettingsView
	{
		/// <summary>
		/// Updates the list with velocity setting cell items.
		/// </summary>
		void OnUpdateView(List<VelocitySectionItem> items);

		/// <summary>
		/// Sets three or two sections based on machine group.
		/// </summary>
		void OnShowLargeMachine();

		/// <summary>
		/// Sets two sections based on machine group.
		/// </summary>
		void OnShowMediumMachine();
	}
}
