namespace BrilaNor.Core.Presenters.More;

/// <summary>
/// Screen contract shown when the user has no tickets.
/// </summary>
public interface INoRequestsView
{
	/// <summary>
	/// Create ticket tapped
	/// </summary>
	void OnCreateTicketTapped();
}
