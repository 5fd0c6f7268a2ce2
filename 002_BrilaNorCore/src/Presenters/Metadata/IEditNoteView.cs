namespace BrilaNor.Core.Presenters.Metadata
{
	/// <summary>
	/// Screen contract for creating or editing a text note.
	/// </summary>
	public interface IEditNoteView
	{
		/// <summary>
		/// Set the note details or empty when create a new one
		/// </summary>
		/// <param name="note">Text of the note or empty</param>
		void SetNote(string note);

		/// <summary>
		/// When the Cancel (or back button) is tapped
		/// </summary>
		void DismissEditNoteView();

		/// <summary>
		/// Whether the save button should enabled
		/// </summary>
		/// <param name="enabled">Enabled or disabled</param>
		void SaveButtonEnabled(bool enabled);
	}
}
