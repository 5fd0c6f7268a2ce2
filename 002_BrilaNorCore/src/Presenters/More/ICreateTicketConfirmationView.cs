using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.More
{
	/// <summary>
	/// Screen contract shown after a support ticket has been submitted.
	/// </summary>
	public interface ICreateTicketConfirmationView
	{
		/// <summary>
		/// When tapped navigate back to support
		/// </summary>
		void OnNavigateToSupport();

		/// <summary>
		/// When tapped navigate to the ticket the user was just created in the "My Requests" page
		/// </summary>
		void OnNavigateToMyRequests();

		/// <summary>
		/// Update title and message depending on ticket status
		/// </summary>
		/// <param name="title">Title of the page</param>
		/// <param name="message">Message to display in center</param>
		void OnUpdateView(XString title, XString message);
		/// <summary>
		/// Ids for the back button and the confirmation message.
		/// </summary>
		void SetAutomationIds(string backToSupportButtonId, string confirmationMessageId);
	}
}
