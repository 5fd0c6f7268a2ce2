/*
 * Contract for a company picker: the company list, an empty state, enabling the OK button and a
 * logged-out signal.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.More;

public interface ISelectCompanyView
{
	void OnUpdateView(List<SelectCompanyItem> companies);
	void ShowEmptyState(XString title, XString label);
	void HideEmptyState();
	void SetOkButtonEnabled(bool enabled);
	void LoggedOut();
}
