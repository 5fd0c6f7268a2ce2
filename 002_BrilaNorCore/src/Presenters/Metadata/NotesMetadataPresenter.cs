/*
 * Runs the notes tab for one point. It lists the point's notes oldest first, offers edit or delete
 * for each note, and starts new notes. Adding and editing hand off to the note editor by setting
 * NoteId on the shared payload: null for a new note, the note's id for an edit. Deletes update the
 * local list, the view and the shared counts.
 */
using System.Collections.Generic;
using System.Linq;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.Metadata;

public class NotesMetadataPresenter
{
    private readonly INotesView view;
    private readonly ISQLiteMetadataRepository metadataRepository;
    private readonly IMetadataPayload payload;
    private List<IMetaData> notes;

    public NotesMetadataPresenter(INotesView view)
    {
        this.view = view;

        metadataRepository = CoreIocContainer.Resolve<ISQLiteMetadataRepository>();
        payload = CoreIocContainer.Resolve<IMetadataPayload>();
    }

    public async void InitView()
    {
        notes = await metadataRepository.GetAllByPointId(MetaDataType.Note, payload.PointId, payload.RouteId);
        notes = notes.OrderBy(n => n.TimeStamp).ToList();
        view.SetNotes(notes.Select(Note.FromMetadata).ToList());
        view.SetAutomationIds("Metadata.button_note");
    }

    public void NoteTapped(string noteMetadataId)
    {
        var actionList = new List<XString> { TK.Metadata.EditNote, TK.Metadata.DeleteMetadataOfType(TK.Metadata.NoteSmall) };
        view.SelectNoteAction(actionList, result =>
        {
            // Index 0 edits and 1 deletes; any other value is ignored.
            switch (result)
            {
                case 0:
                    EditNote(noteMetadataId);
                    break;
                case 1:
                    DeleteNote(noteMetadataId);
                    break;
            }
        });
    }

    public void AddNote()
    {
        // Clearing NoteId makes the editor start a blank note instead of reloading the last one
        // edited.
        payload.NoteId = null;
        view.BeginAddingNote();
    }

    public async void EditNote(string noteMetadataId)
    {
        var metaData = await metadataRepository.GetById(noteMetadataId);

        // A synced note cannot be edited. The alert is shown and NoteId is left unchanged.
        if (metaData.Synced)
        {
            view.ShowAlert(TK.Metadata.NoteAlreadySynced);
            return;
        }

        payload.NoteId = noteMetadataId;

        view.BeginEditingNote();
    }

    public void DeleteNote(string noteMetadataId)
    {
        view.ConfirmDelete(TK.Metadata.DeleteMetaConfirmation.Invoke(TK.Metadata.NoteSmall), TK.Delete,
            TK.CancelButtonTitle, result =>
            {
                // Only after confirmation is the note removed from storage, the local list and the
                // view, and the counts refreshed.
                if (result)
                {
                    metadataRepository.DeleteById(noteMetadataId);
                    notes.RemoveAll(n => n.Id == noteMetadataId);
                    view.RemoveNote(noteMetadataId);
                    payload.OnCountChanged?.Invoke();
                }
            });
    }
}
