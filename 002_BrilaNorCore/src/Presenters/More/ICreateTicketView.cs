using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.More;

/// <summary>
/// Screen contract for writing a new support request or replying to one.
/// </summary>
public interface ICreateTicketView
{
	/// <summary>
	/// New request and reply set up the same fields with different texts.
	/// </summary>
	void OnInitNewRequest(XString subject, XString description, XString attachFiles, XString send);
	void OnInitReply(XString subject, XString description, XString attachFiles, XString send);

	/// <summary>
	/// Refresh the list of attached files, and show/hide upload button
	/// </summary>
	void OnRefreshAttachedFiles(List<string> items);

	/// <summary>
	/// Enable/disable the specified value when fields are empty/filled
	/// </summary>
	/// <param name="isEnabled">Enable/disable - true=enable, false=disable</param>
	void SetSendButtonEnabled(bool isEnabled);

	/// <summary>
	/// Whether the user can interact with the menus and fields
	/// </summary>
	/// <param name="enabled">Enabled/disabled</param>
	void OnEnableControls(bool enabled);

	/// <summary>
	/// When tapped on attach file, select how to attach a file. Act as a context menu.
	/// </summary>
	/// <param name="takePhoto">Take a photo to attach</param>
	/// <param name="photoLibrary">Select a photo from the photo library</param>
	/// <param name="cancel">Cancel and dismiss</param>
	void OnPromptAttachFile(XString takePhoto, XString photoLibrary, XString cancel);

	/// <summary>
	/// Clear the items and data needed to update a ticket
	/// </summary>
	void OnTicketUpdated();

	/// <summary>
	/// Prompt the user about deleting an attachment
	/// </summary>
	/// <param name="title">Title of the prompt</param>
	/// <param name="message">Content of the prompt</param>
	/// <param name="delete">Delete button</param>
	/// <param name="cancel">Cancel/dismiss button</param>
	/// <param name="index">Index of item to remove</param>
	/// <param name="deleteAction">Action to run after delete is tapped</param>
	void OnPromptRemoveAttachmentAtIndex(XString title, XString message, XString delete, XString cancel, int index, Action<int> deleteAction);

	/// <summary>
	/// Maximum number of attachments has been reached,
	/// or file size is to big to upload
	/// </summary>
	/// <param name="limitReached">Max limit reached</param>
	/// <param name="uploadLimitReached">Cannot attach due to file size</param>
	void OnShowMaximumAttachmentsReached(XString limitReached, XString uploadLimitReached);

	/// <summary>
	/// Set while a ticket is being sent, so a send is not repeated.
	/// </summary>
	void SetIsSending(bool isSending);

	/// <summary>
	/// Set whether to include logs as switch state
	/// </summary>
	void SetIncludeLogs(bool include);

	/// <summary>
	/// The ids are given in the order send, subject, include-logs switch, description.
	/// </summary>
	void SetAutomationIds(string sendButtonId, string subjectFieldId, string includeLogsSwitchId, string descriptionFieldId);
}
