using System.Collections.Generic;

namespace BrilaNor.Core.Presenters.OnBoarding
{
	/// <summary>
	/// Screen contract for the onboarding pages.
	/// </summary>
	public interface IOnBoardingView
	{
		/// <summary>
		/// Updates the view with the passed view models
		/// </summary>
		/// <param name="vm">List of view models</param>
		void SetViewModel(List<OnBoardingViewModel> vm);
		/// <summary>
		/// Ids for the title and the next button.
		/// </summary>
		void SetAutomationIds(string titleId, string nextButtonId);
	}
}
