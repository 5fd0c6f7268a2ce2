/*
 * Backs the note editor. When the shared payload carries a NoteId, the existing note is loaded for
 * editing; otherwise a new, empty note is started. Saving writes the text and the current time
 * through the repository, raises OnCountChanged and closes the editor.
 */
using System;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;

namespace BrilaNor.Core.Presenters.Metadata;

public class EditNoteMetadataPresenter
{
    private readonly IEditNoteView view;
    private readonly ISQLiteMetadataRepository metaDataRepository;
    private readonly IMetadataPayload payload;

    public EditNoteMetadataPresenter(IEditNoteView view)
    {
        this.view = view;

        payload = CoreIocContainer.Resolve<IMetadataPayload>();
        metaDataRepository = CoreIocContainer.Resolve<ISQLiteMetadataRepository>();
    }

    public async void InitView()
    {
        if (payload.NoteId != null)
        {
            var noteMetaData = await metaDataRepository.GetById(payload.NoteId);
            view.SetNote(noteMetaData.Note);
            // An existing note already has text, so saving is allowed at once. A new empty note
            // starts with saving disabled.
            view.SaveButtonEnabled(true);
        }
        else
        {
            view.SetNote(string.Empty);
            view.SaveButtonEnabled(false);
        }
    }

    public void ValidateNote(string note)
    {
        // Only null or empty text disables saving; whitespace-only text still enables it.
        view.SaveButtonEnabled(!string.IsNullOrEmpty(note));
    }

    public async void NoteChanged(string newValue)
    {
        IMetaData metaData;
        if (payload.NoteId != null)
        {
            metaData = await metaDataRepository.GetById(payload.NoteId);
        }
        else
        {
            // A new note is attached to the payload's route and point.
            metaData = new MetaData(payload.RouteId, payload.PointId, MetaDataType.Note);
        }

        metaData.Note = newValue;
        // The timestamp is reset on every save, so an edited note moves to the end of the
        // time-sorted notes list.
        metaData.TimeStamp = DateTime.Now;

        await metaDataRepository.AddOrUpdate(metaData);
        payload.OnCountChanged?.Invoke();

        view.DismissEditNoteView();
    }
}
