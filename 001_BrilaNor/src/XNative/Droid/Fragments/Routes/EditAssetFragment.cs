/*
 * Hosts the edit-asset screen. It inflates a list whose adapter shows the asset name and a link or
 * unlink action, and it routes the adapter's buttons to EditAssetPresenter. The presenter then
 * drives the screen through IEditAssetView, IPermissionView and ICameraAvailabilityCheck. The
 * presenter is built in the constructor, but the adapter only exists after OnViewCreated, so the
 * view callbacks that write to the adapter depend on that order. Callbacks that need a Context or
 * Activity return quietly when the fragment has none.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.Droid.Utils;
using BrilaNor.XNative.Droid.Activities.Routes;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid.Fragments.Routes;

public class EditAssetFragment : BaseFragment, IEditAssetView, IPermissionView, ICameraAvailabilityCheck
{
    #region Properties
    /// <summary>
    /// Created in the constructor with this fragment as its view, so it exists before any view or
    /// adapter does.
    /// </summary>
    private readonly EditAssetPresenter presenter;
    private EditAssetAdapter adapter;
    #endregion
    #region Constructor
    public EditAssetFragment()
    {
        presenter = new EditAssetPresenter(this);
    }
    #endregion

    #region Lifecycle
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        return inflater.Inflate(Resource.Layout.EditAssetFragment, container, false);
    }

    public async override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        base.OnViewCreated(view, savedInstanceState);
        var listView = view.FindViewById<RecyclerView>(Resource.Id.asset_list);
        var toolbar  = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar_header);

        // When the layout has a toolbar, it gets the translated title. If the host is an
        // AppCompatActivity, the toolbar also becomes the action bar with an up arrow. The
        // fragment Title below is set either way.
        if (toolbar is not null)
        {
            toolbar.Title = TK.AssetPage.EditAssetTitle.Translate();
            if(Activity is AppCompatActivity activity)
            {
                activity.SetSupportActionBar(toolbar);
                activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
        }

        Title = TK.AssetPage.EditAssetTitle.Translate();

        adapter = new EditAssetAdapter();
        // The adapter's buttons only forward to the presenter; the presenter decides what linking
        // or unlinking does.
        adapter.OnLinkButtonTapped += () => presenter.Link();
        adapter.OnUnlinkButtonTapped += () => presenter.Unlink();

        listView.SetAdapter(adapter);
        listView.SetLayoutManager(new LinearLayoutManager(Context));

        // Awaited last, after the adapter is created and attached, because SetAssetName and
        // SetLinkAction write straight to the adapter and would throw on a null one.
        await presenter.InitView();
    }
    #endregion

    #region IEditAssetView

    public void SetAssetName(string assetName)
    {
        adapter.AssetName = assetName;
    }

    public void SetLinkAction(LinkAction linkAction)
    {
        adapter.LinkAction = linkAction;
    }

    public void ShowMessage(XString title, XString message)
    {
        // The fragment may be detached when the presenter calls back, so the alert is skipped
        // rather than shown without a Context.
        if(Context is null)
        {
            return;
        }
        Context.ShowAlert(title.Translate(), message.Translate());
    }

    public void BeginScanningQR()
    {
        if(Activity is null)
        {
            return;
        }
        StartActivity(new Intent(Activity, typeof(QRScannerActivity)));
    }

    #endregion

    #region IPermissionView

    public Task OnShowRationaleForPermissionRequest(XString rationale)
    {
        if(Activity is null)
        {
            return Task.CompletedTask;
        }
        return PermissionViewHelper.ShowPermissionRationale(Activity, rationale);
    }

    /// <summary>
    /// Unlike ShowMessage, the XStrings are passed to ShowAlert untranslated.
    /// </summary>
    public void OnShowPermissionDeniedAlert(XString title, XString message)
    {
        if(Activity is null)
        {
            return;
        }
        Activity.ShowAlert(title, message);
    }
    #endregion

    #region ICameraAvailabilityCheck
    public bool IsCameraAvailable()
    {
        // True when the device has any camera, front or back. With no host activity or package
        // manager the null-conditional chain yields false.
        return Activity?.PackageManager?.HasSystemFeature(PackageManager.FeatureCameraAny) ?? false;
    }

    public void ShowNoCameraAvailableAlert()
    {
        if(Activity is null)
        {
            return;
        }

        Activity.ShowAlert(TK.Unsorted.CameraUnavailable);
    }
    #endregion
}
