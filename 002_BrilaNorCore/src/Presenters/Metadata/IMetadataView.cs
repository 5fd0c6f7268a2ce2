namespace BrilaNor.Core.Presenters.Metadata
{
	/// <summary>
	/// Screen contract for the photo, audio and note counts of a node.
	/// </summary>
	public interface IMetadataView
	{
		/// <summary>
		/// Set the photo count, default if 0
		/// </summary>
		/// <param name="count">Display count</param>
		void SetPhotoCount(string count);

		/// <summary>
		/// Set the audio count, default if 0
		/// </summary>
		/// <param name="count">Display count</param>
		void SetAudioCount(string count);

		/// <summary>
		/// Set the note count, default if 0
		/// </summary>
		/// <param name="count">Display count</param>
		void SetNoteCount(string count);

		/// <summary>
		/// When tapped it should open the notes view
		/// </summary>
		void ShowNotes();

		/// <summary>
		/// When tapped it should open the audio view
		/// </summary>
		void ShowAudio();

		/// <summary>
		/// When tapped it should open the photo view
		/// </summary>
		void ShowPhotos();
		/// <summary>
		/// The ids are given in the same order as the three count setters above.
		/// </summary>
		void SetAutomationIds(string photoCountValueId, string audioCountValueId, string noteCountValueId);
	}
}
