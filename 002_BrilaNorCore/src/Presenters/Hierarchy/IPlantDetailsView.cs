/*
 * Contract for a plant details screen: a title, labelled value rows, a delete flow answered
 * through a callback, alerts and a busy spinner.
 */
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.Hierarchy;

public interface IPlantDetailsView
{
	void SetTitle(string title);
	void SetItems(params (XString, string)[] items);
	void SetDeleteButtonEnabled(bool enabled);
	void ConfirmDelete(XString title, XString message, Action<bool> onResult);
	void GoBack();
	void ShowAlert(XString title, XString message);
	void ShowLoadingSpinner(bool show);
}
