/*
 * Lists recorded audio clips in a two-column grid and drives recording from one toggle button,
 * acting as the view that the audio presenter calls back into. The constructor creates the
 * presenter and the item collection. Each change to that collection triggers a full adapter
 * refresh, so the presenter's SetAudioItems, AddAudioItem and RemoveAudioItem calls are all it
 * takes to update the grid. OnCreateView binds every widget before calling presenter.InitView. The
 * button's Selected flag, set by ShowRecordButton and ShowStopButton, decides what the next tap
 * does. OnPause stops both recording and playback.
 */
using AndroidX.RecyclerView.Widget;
using Android.OS;
using Android.Views;
using BrilaNor.Core.Presenters.Metadata;
using System.Collections.ObjectModel;
using BrilaNor.XNative.Droid.Utils;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using Android.Widget;
using System.Threading.Tasks;

namespace BrilaNor.XNative.Droid.Fragments.Routes.MetaData;

public class AudioFragment : BaseFragment, IAudioView, IPermissionView
{
    /// <summary>
    /// Created once in the constructor, so it outlives any single view created by OnCreateView.
    /// </summary>
    readonly AudioMetadataPresenter presenter;

    ImageButton recordSwitchButton;
    TextView recordSwitchInfoText;
    TextView recordingDuration;
    RecyclerView recyclerView;
    
    AudioCollectionAdapter mAdapter;
    /// <summary>
    /// The adapter holds this same collection, so items added here appear in the grid without
    /// copying.
    /// </summary>
    ObservableCollection<AudioItem> audioItems;
    
    public AudioFragment()
    {
        presenter = new AudioMetadataPresenter(this);
        audioItems = new ObservableCollection<AudioItem>();
        // Before OnCreateView runs, mAdapter is null, so changes only build up in the collection
        // and show once the adapter is attached.
        audioItems.CollectionChanged += (_, _) => mAdapter?.NotifyDataSetChanged();
    }
    
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var view = inflater.Inflate(Resource.Layout.fragment_audio, container, false)!;
        
        recordSwitchButton = view.FindViewById<ImageButton>(Resource.Id.record_switch_button)!;
        recordSwitchInfoText = view.FindViewById<TextView>(Resource.Id.record_switch_info_text)!;
        recordingDuration = view.FindViewById<TextView>(Resource.Id.audio_recording_duration)!;

        recordSwitchButton.Click += (_, _) =>
        {
            // Selected is the toggle state: ShowStopButton sets it true and ShowRecordButton sets
            // it false, so a tap while selected stops recording and any other tap goes to the
            // presenter.
            if (recordSwitchButton.Selected)
            {
                presenter.StopRecording();
            }
            else
            {
                presenter.OnRecordButtonTapped();
            }
        };
        
        // A tap on a grid item passes that item's metadata id to the presenter.
        mAdapter = new AudioCollectionAdapter(ref audioItems!, (metadataId) => presenter.AudioTapped(metadataId));

        recyclerView = view.FindViewById<RecyclerView>(Resource.Id.audio_grid)!;
        recyclerView.HasFixedSize = true;
        // Two columns per row.
        recyclerView.SetLayoutManager(new GridLayoutManager(container.Context, 2));
        recyclerView.SetAdapter(mAdapter);

        // Called last, so any view method the presenter calls during init finds the widgets and
        // adapter already set.
        presenter.InitView();

        return view;
    }

    public override void OnPause()
    {
        base.OnPause();
        // Leaving the foreground ends any recording or playback in progress.
        presenter.StopRecording();
        presenter.StopPlayback();
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        // Replaces the inflated layout params with full screen width and half screen height; on a
        // 1080 by 2400 screen this gives 1080 by 1200.
        View.LayoutParameters = new Android.Widget.FrameLayout.LayoutParams(Activity!.ScreenWidth(), Activity!.ScreenHeight() / 2);
        base.OnViewCreated(view, savedInstanceState);
    }

    public void SelectNoteAction(List<XString> actions, Action<int> onSelected)
    {
        Context.ShowOptionsDialogWithAction(actions.TranslateToArray(), onSelected, "");
    }

    public void ConfirmDelete(XString title, XString deleteTitle, XString cancelTitle, Action<bool> onResult)
    {
        var options = new[] { deleteTitle.Translate(), cancelTitle.Translate() };
        // Option 0 is delete, so onResult gets true only for the first choice and false for cancel
        // or any other index.
        Context.ShowOptionsDialogWithAction(options, result => onResult(result == 0), title.Translate());
    }

    public void ShowAlert(XString alert, XString okTitle)
    {
        Context.ShowAlert(alert, null, okTitle, null, true);
    }

    public void SetAudioItems(List<AudioItem> audioItems)
    {
        // Each Add raises CollectionChanged, so loading n items causes n + 1 full refreshes,
        // counting the one from Clear.
        this.audioItems.Clear();
        audioItems.ForEach(this.audioItems.Add);
    }

    public void AddAudioItem(AudioItem audioItem)
    {
        this.audioItems.Add(audioItem);
    }

    public void RemoveAudioItem(string metadataId)
    {
        // Removes only the first item with a matching id; an unknown id changes nothing.
        var item = audioItems.FirstOrDefault(item => item.MetadataId == metadataId);
        if (item != null) this.audioItems.Remove(item);
    }

    public void ShowRecordButton()
    {
        this.recordSwitchButton.Selected = false;
        this.recordSwitchInfoText.Text = TK.Metadata.Start.Translate();
        this.recordSwitchButton.SetImageResource(Resource.Mipmap.ic_record);
    }

    public void ShowStopButton()
    {
        this.recordSwitchButton.Selected = true;
        this.recordSwitchInfoText.Text = TK.Metadata.Stop.Translate();
        this.recordSwitchButton.SetImageResource(Resource.Mipmap.ic_stop);
    }

    public void SetRecordingTimeLabel(string elapsedTime)
    {
        recordingDuration.Visibility = ViewStates.Visible;
        recordingDuration.Text = elapsedTime;
    }

    public void HideRecordingTimeLabel()
    {
        // Invisible keeps the label's layout space, so nearby views do not shift when it toggles.
        recordingDuration.Visibility = ViewStates.Invisible;
    }

    public void SetPlaybackElapsedSeconds(string elapsedTime, string metadataId)
    {
    }

    public void HidePlaybackElapsedSeconds(string metadataId)
    {        
    }

    public void OnShowPermissionDeniedAlert(XString title, XString message)
    {
        Activity.ShowAlert(title, message);
    }

    public Task OnShowRationaleForPermissionRequest(XString rationale)
    {
        return Activity.ShowPermissionRationale(rationale);
    }

    public void SetAutomationIds(string audioButtonId)
    {
        // The automation id is stored as the button's content description.
        recordSwitchButton.ContentDescription = audioButtonId;
    }
}
