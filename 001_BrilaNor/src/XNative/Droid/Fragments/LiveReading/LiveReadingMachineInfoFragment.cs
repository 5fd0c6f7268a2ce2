/*
 * Shows three translated texts supplied by a MachineInfoPresenter. OnCreateView finds the
 * description, rigid and flexible text views, sets the title and creates the presenter.
 * OnViewCreated then calls InitView, and the presenter supplies the texts through OnUpdateView.
 */
namespace BrilaNor.XNative.Droid.Fragments.LiveReading;

using Android.OS;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Presenters.LiveReading;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;

public class LiveReadingMachineInfoFragment : BaseFragment, IMachineInfoView
{
    private MachineInfoPresenter presenter;

    private TextView descriptionTextView { get; set; }
    private TextView rigidTextView { get; set; }
    private TextView flexibleTextView { get; set; }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
        Bundle savedInstanceState)
    {
        var view = inflater.Inflate(Resource.Layout.fragment_live_reading_machine_info, container, false);

        descriptionTextView = view.FindViewById<TextView>(Resource.Id.text_description);
        rigidTextView = view.FindViewById<TextView>(Resource.Id.text_rigid);
        flexibleTextView = view.FindViewById<TextView>(Resource.Id.text_flexible);


        Title = MachineInfoPresenter.Title.Translate();
        presenter = new MachineInfoPresenter(this);
        return view;
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        // Runs after OnCreateView, so the text views exist before the presenter can call
        // OnUpdateView.
        presenter.InitView();
    }

    /// <summary>
    /// Unlike the other screens' callbacks, this writes on the calling thread, so the caller must
    /// be on the UI thread.
    /// </summary>
    public void OnUpdateView(XString content, XString rigidText, XString flexibleText)
    {
        descriptionTextView.Text = content.Translate();
        rigidTextView.Text = rigidText.Translate();
        flexibleTextView.Text = flexibleText.Translate();
    }
}
