/*
 * Contract for a notes list screen: a presenter sets or removes notes by metadata id, starts add
 * or edit flows, and receives the user's menu and delete choices through callbacks.
 */
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.Metadata;

public interface INotesView
{
	void SetNotes(List<Note> notes);
	void BeginAddingNote();
	void BeginEditingNote();
	void RemoveNote(string noteMetadataId);
	void ShowAlert(XString message);
	void SelectNoteAction(List<XString> actions, Action<int> selectedOption);
	void ConfirmDelete(XString title, XString deleteTitle, XString cancelTitle, Action<bool> onSelected);
	void SetAutomationIds(string nodeButtonId);
}
