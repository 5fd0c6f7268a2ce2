/*
 * Switches one panel between a list of notes and a note editor, using two presenters. The notes
 * presenter handles listing, adding, tapping and deleting. The edit presenter validates and saves
 * the text being typed. BeginAddingNote and BeginEditingNote fade the list out and the editor in,
 * show the matching save button, and then initialise the edit presenter. DismissEditNoteView fades
 * back to the list and initialises the notes presenter again. The shared ObservableCollection
 * refreshes the adapter whenever it changes.
 */
using AndroidX.RecyclerView.Widget;
using Android.OS;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Presenters.Metadata;
using BrilaNor.XNative.Droid;
using System.Collections.ObjectModel;
using BrilaNor.XNative.Droid.Utils;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;

namespace BrilaNor.XNative.Droid.Fragments.Routes.MetaData;

public class NoteFragment : BaseFragment, INotesView, IEditNoteView
{
    readonly NotesMetadataPresenter presenter;
    readonly EditNoteMetadataPresenter editNotePresenter;

    /// <summary>
    /// Milliseconds; every fade in both directions uses it, so the list and the editor cross-fade
    /// in step.
    /// </summary>
    const int FadeInOutAnimationDuration = 200;
    
    ImageButton addNoteButton;
    EditText noteEditText;
    LinearLayout buttonContainerLayout;
    Button cancelButton;
    Button saveNewButton;
    Button saveEditButton;

    RecyclerView recyclerView;
    /// <summary>
    /// Passed to the adapter, and every change to it triggers a full NotifyDataSetChanged.
    /// </summary>
    ObservableCollection<Note>? ThumbnailItems;
    NoteCollectionAdapter mAdapter;
    
    public NoteFragment()
    {
        presenter = new NotesMetadataPresenter(this);
        editNotePresenter = new EditNoteMetadataPresenter(this);

        ThumbnailItems = new ObservableCollection<Note>();
        ThumbnailItems.CollectionChanged += (_, _) => mAdapter?.NotifyDataSetChanged();
    }
    
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var view = inflater.Inflate(Resource.Layout.fragment_note, container, false)!;
        
        addNoteButton = view.FindViewById<ImageButton>(Resource.Id.add_note_button)!;
        recyclerView = view.FindViewById<RecyclerView>(Resource.Id.note_recycler_view)!;
        noteEditText = view.FindViewById<EditText>(Resource.Id.note_edit_text)!;
        buttonContainerLayout = view.FindViewById<LinearLayout>(Resource.Id.button_container_linear_layout)!;
        cancelButton = view.FindViewById<Button>(Resource.Id.cancel_save_note_button)!;
        saveNewButton = view.FindViewById<Button>(Resource.Id.save_new_note_button)!;
        saveEditButton = view.FindViewById<Button>(Resource.Id.save_edit_note_button)!;
        
        addNoteButton.Click += (s, a) => presenter.AddNote();
        // Both save buttons send the same text; only one of them is visible at a time, depending
        // on whether a note is being added or edited.
        saveNewButton.Click += (s, a) => editNotePresenter.NoteChanged(noteEditText.Text);
        saveEditButton.Click += (s, a) => editNotePresenter.NoteChanged(noteEditText.Text);
        cancelButton.Click += (_, _) => DismissEditNoteView();
        // Stays disabled until the edit presenter enables it through SaveButtonEnabled;
        // saveEditButton is never disabled here.
        saveNewButton.Enabled = false;
        
        // Every text change is checked, and the result comes back through SaveButtonEnabled.
        noteEditText.TextChanged += (s, e) => editNotePresenter.ValidateNote(noteEditText.Text);

        recyclerView = view.FindViewById<RecyclerView>(Resource.Id.note_recycler_view)!;
        recyclerView.HasFixedSize = true;
        recyclerView.SetLayoutManager(new LinearLayoutManager(Context));

        // The adapter passes the tapped note's metadata id straight to presenter.NoteTapped.
        mAdapter = new NoteCollectionAdapter(ref ThumbnailItems, (presenter.NoteTapped));

        recyclerView.SetAdapter(mAdapter);
        
        presenter.InitView();

        return view;
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        // Full screen width by half screen height, replacing the params from inflation.
        View.LayoutParameters = new Android.Widget.FrameLayout.LayoutParams(Activity!.ScreenWidth(), Activity!.ScreenHeight() / 2);
        base.OnViewCreated(view, savedInstanceState);
    }

    void ShowThumbnailList()
    {
        // Fade-in listeners make the view visible at alpha 0 when the fade starts; fade-out
        // listeners set the view Invisible when it ends. Each SetListener replaces the one left by
        // the previous fade on that view.
        recyclerView.Animate().Alpha(1).SetDuration(FadeInOutAnimationDuration)
            .SetListener(new FadeInAnimationListener(recyclerView));


        buttonContainerLayout.Animate().Alpha(0).SetDuration(FadeInOutAnimationDuration)
            .SetListener(new FadeOutAnimationListener(buttonContainerLayout));

        noteEditText.Animate().Alpha(0).SetDuration(FadeInOutAnimationDuration)
            .SetListener(new FadeOutAnimationListener(noteEditText));
        
        // Cleared at once, without waiting for the fade-out to end.
        noteEditText.Text = string.Empty;
    }

    void ShowSaveNewNoteView()
    {
        HideListAndShowButtonContainerLayout();
        // Gone takes the hidden save button out of the layout, leaving only the visible one.
        saveNewButton.Visibility = ViewStates.Visible;
        saveEditButton.Visibility = ViewStates.Gone;
    }

    void ShowEditNoteView()
    {
        HideListAndShowButtonContainerLayout();
        saveNewButton.Visibility = ViewStates.Gone;
        saveEditButton.Visibility = ViewStates.Visible;
    }

    void HideListAndShowButtonContainerLayout()
    {
        recyclerView.Animate().Alpha(0).SetDuration(FadeInOutAnimationDuration)
            .SetListener(new FadeOutAnimationListener(recyclerView));
        
        buttonContainerLayout.Animate().Alpha(1).SetDuration(FadeInOutAnimationDuration)
            .SetListener(new FadeInAnimationListener(buttonContainerLayout));
        
        noteEditText.Animate().Alpha(1).SetDuration(FadeInOutAnimationDuration)
            .SetListener(new FadeInAnimationListener(noteEditText));
    }

    public void SetNotes(List<Note> notes)
    {
        // Each Add raises a refresh, so n notes cause n + 1 full refreshes.
        ThumbnailItems.Clear();
        notes.ForEach(ThumbnailItems.Add);
    }

    public void BeginEditingNote()
    {
        ShowEditNoteView();
        // The editor is shown before the edit presenter initialises.
        editNotePresenter.InitView();
    }

    public void RemoveNote(string noteMetadataId)
    {
        // Only the first matching note is removed; an unknown id changes nothing.
        var item = ThumbnailItems.FirstOrDefault(item => item.MetadataId == noteMetadataId);
        if (item != null) ThumbnailItems.Remove(item);
    }

    public void BeginAddingNote()
    {
        ShowSaveNewNoteView();
        editNotePresenter.InitView();
    }

    public void SetNote(string note)
    {
        noteEditText.Text = note;
    }

    public void ShowAlert(XString message)
    {
        // Context is null once the fragment is detached, and then no alert is shown.
        Context?.ShowAlert(null, message, TK.OKButtonTitle);
    }

    public void SelectNoteAction(List<XString> actions, Action<int> selectedOption)
    {
        Context.ShowOptionsDialogWithAction(actions.TranslateToArray(), selectedOption, "");
    }

    public void DismissEditNoteView()
    {
        ShowThumbnailList();
        this.presenter.InitView();
    }

    public void ConfirmDelete(XString title, XString deleteTitle, XString cancelTitle, Action<bool> onSelected)
    {
        // The positive button gives true and the negative gives false; a null callback is skipped.
        Context.ShowPromptDialogPositiveNegative(title, null, deleteTitle, cancelTitle, () => onSelected?.Invoke(true), () => onSelected?.Invoke(false));
    }

    public void SetAutomationIds(string nodeButtonId)
    {
        addNoteButton.ContentDescription = nodeButtonId;
    }

    public void SaveButtonEnabled(bool enabled)
    {
        // Only the save-new button follows validation.
        saveNewButton.Enabled = enabled;
    }
}
