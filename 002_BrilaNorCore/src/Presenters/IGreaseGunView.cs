/*
 * View contract for a grease gun: show grease type or hide sensor info, show errors and progress,
 * toggle navigation and the flashlight button, and move to the next point.
 */
namespace BrilaNor.Core.Presenters;
using System;
using BrilaNor.Core.Utils;

public interface IGreaseGunView
{
	void SetGreaseType(XString sensorInfo);
	void HideSensorInfo();
	/// <summary>
	/// onDismissed defaults to null, so callers may skip a follow-up action.
	/// </summary>
	void ShowErrorMessage(XString title, XString message, XString okText, Action onDismissed = null);
	void HideKeyboard();
	void SetNavigationEnabled(bool enabled);
	void ShowProgress(XString title);
	void HideProgress();
	void NavigateToNextPoint();
	void ShowToggleFlashlightButton(bool show);
}
