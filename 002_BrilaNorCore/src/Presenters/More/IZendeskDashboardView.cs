/*
 * Contract for the support dashboard: navigation to FAQ, a new request or the request list, plus a
 * loading state.
 */
namespace BrilaNor.Core.Presenters.More;

public interface IZendeskDashboardView
{
	void OnFAQSelected();
	void OnSubmitARequestSelected();
	void OnMyRequestsSelected();
	void OnNoRequests();
	void SetAutomationIds(string faqButtonId, string submitRequestButtonId, string myRequestButtonId);
	void IsLoading(bool loading);
}
