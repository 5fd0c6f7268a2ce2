using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.More
{
	/// <summary>
	/// Screen contract for one support ticket shown as HTML.
	/// </summary>
	public interface ITicketDetailsView
	{
		/// <summary>
		/// Adding to webview with html content data from server
		/// </summary>
		/// <param name="html">HTML content from server</param>
		void OnHtmlReceived(string html);

		/// <summary>
		/// Failed to download ticket
		/// </summary>
		/// <param name="message">Display a message modal stating to go nack and try again later</param>
		void OnShowFailedToGetTicket(XString message);

		/// <summary>
		/// Set current ticket title
		/// </summary>
		/// <param name="title">Title of the ticket</param>
		void OnSetTitle(string title);

		/// <summary>
		/// Update the existing ticket and navigate back to all tickets
		/// </summary>
		void OnUpdateRequest();
		/// <summary>
		/// Id of the button that adds a reply.
		/// </summary>
		void SetAutomationIds(string updateRequestButtonId);
	}
}
