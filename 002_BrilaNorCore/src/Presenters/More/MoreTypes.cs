/*
 * Web page kinds and the three support dashboard actions.
 */
namespace BrilaNor.Core.Presenters.More;

public enum WebPageTypes
{
	Custom,
	EULA,
	Acknowledgements
}

public enum ZendeskDashboardActions
{
	FAQ,
	SubmitARequest,
	MyRequests
}
