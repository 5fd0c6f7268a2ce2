using BrilaNor.Core.Utils;
using BrilaNor.Core.Zendesk;

namespace BrilaNor.Core.Presenters.More;

/// <summary>
/// Screen contract for the user's support tickets.
/// </summary>
public interface IMyRequestsView
{
	/// <summary>
	/// Refresh the list with tickets
	/// </summary>
	/// <param name="tickets">List of tickets to display</param>
	void OnRefreshView(List<ZendeskTicket> tickets);

	/// <summary>
	/// Navigate to the ticket that was just created
	/// </summary>
	void OnNavigateToTicketDetails();
	/// <summary>
	/// Shown when the tickets cannot be loaded without an internet connection.
	/// </summary>
	void OnNoInternetMessage(XString title, XString message);
}
