/*
 * Builds the More menu: a list of items supplied by a presenter, a banner area, and navigation to
 * the screens those items open. The presenter and adapter are both created in the constructor, so
 * the adapter's update-switch callback points at the presenter before any view exists. OnResume
 * repopulates each time the fragment resumes. OnUpdateView takes the resulting items, and OnClick
 * maps a tapped row back to its item for MoreItemSelected. The other view callbacks navigate to
 * fragments, open the privacy policy URL through an intent, log out through MainActivity, or show
 * alerts and prompts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Utils;
using BrilaNor.Droid.Fragments.More.Zendesk;
using BrilaNor.XNative.Droid;
using BrilaNor.XNative.Droid.CustomViewComponents;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments;
using static Android.Views.View;
using AndroidX.Fragment.App;
using BrilaNor.XNative.Droid.Utils;
using static BrilaNor.Core.Utils.TK;
using static BrilaNor.Core.Utils.TK.More;

namespace BrilaNor.Droid.Fragments.More;

public class MoreFragment : BaseFragment, IMoreView, IBannerView
{
    readonly MorePresenter presenter;

    AlertBanner alertBanner;

    MoreListAdapter Adapter { get; set; }

    RecyclerView RecyclerView { get; set; }

    public MoreFragment()
    {
        presenter = new MorePresenter(this);
        Adapter = new MoreListAdapter(this)
        {
            OnCheckForAppUpdatesChanged = enabled => { presenter.SetCheckForAppUpdates(enabled); }
        };
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var view = inflater.Inflate(Resource.Layout.more_fragment, container, false);

        Title = MoreTitle.Translate();
        RecyclerView = view.FindViewById<RecyclerView>(Resource.Id.more_fragment_list);
        alertBanner = view.FindViewById<AlertBanner>(Resource.Id.alert_banner);
        RecyclerView.SetAdapter(Adapter);
        RecyclerView.SetLayoutManager(new LinearLayoutManager(container!.Context));

        // thin divider decoration
        var dividerItemDecoration = new DividerItemDecoration(Context, LinearLayoutManager.Vertical);
        dividerItemDecoration.Drawable = Context.GetDrawable(Resource.Drawable.line_divider);

        RecyclerView.AddItemDecoration(dividerItemDecoration);

        return view;
    }

    public override async void OnResume()
    {
        base.OnResume();

        // run every time we change the language
        await presenter.Populate();
    }

    public override void OnClick(View v)
    {
        // Null only before OnCreateView sets RecyclerView; the child position is used directly as
        // an index into Adapter.Items.
        var position = RecyclerView?.GetChildLayoutPosition(v);
        if (position != null)
        {
            var i = (int)position;
            var selectedItem = Adapter.Items[i];
            presenter.MoreItemSelected(selectedItem);
        }
    }

    #region Presenter IView

    public void OnUpdateView(IEnumerable<MoreItem> items)
    {
        Adapter.Items = items.ToList();
        Adapter.NotifyDataSetChanged();
    }

    public void OnLoggedOut()
    {
        // Does nothing when the hosting activity is not MainActivity.
        var mainActivity = Activity as MainActivity;
        mainActivity?.GoToInitialActivity();
    }

    public void OnOpenCompanySelector()
    {
        (Activity as MainActivity)?.ShowCompanySelector();
    }

    public void OnOpenDownloadSettings()
    {
        NavigateTo(new DownloadSettingsFragment());
    }

    public void OnOpenUnitSelection()
    {
        NavigateTo(new UnitSelectionFragment());
    }

    public void OnOpenUserLicenseAgreement()
    {
        var fragment = new WebViewFragment { WebPageType = WebPageTypes.EULA };
        NavigateTo(fragment);
    }

    public void OnOpenPrivacyPolicy(string privacyPolicyUrl)
    {
        // ActionView with the parsed URL hands the page to whichever app handles it, outside this
        // fragment.
        var openUrl = new Intent(Intent.ActionView);
        openUrl.SetData(Android.Net.Uri.Parse(privacyPolicyUrl));
        StartActivity(openUrl);
    }

    public void OnOpenAcknowledgments()
    {
        var fragment = new WebViewFragment { WebPageType = WebPageTypes.Acknowledgements };
        NavigateTo(fragment);
    }

    public void OnOpenSupport()
    {
        NavigateTo(new ZendeskDashboardFragment());
    }

    public void OnOpenMeasurementSupport()
    {
        NavigateTo(new MeasurementSupportFragment());
    }

    public void OnShowDialog(XString title, XString message)
    {
        // Skips the alert when the fragment is detached or hosted by an activity that is not a
        // FragmentActivity.
        if (Activity is not FragmentActivity context) return;

        DialogExtensions.ShowAlert(context, title, message, null, null);
    }

    public void OnRequestLogout(XString title, XString message, XString logout, XString cancel, Action logoutAction)
    {
        if (Context is not { } context) return;

        // The positive action wraps logoutAction, so a null action does nothing; cancel is given
        // no action.
        DialogExtensions.ShowPromptDialogPositiveNegative(context, title, message, logout, cancel, positiveAction: () => logoutAction?.Invoke(), negativeAction: null);
    }

    public void OnPromptCannotLogoutWhenDownloading(XString title, XString message)
    {
        if (Activity is not FragmentActivity context) return;

        DialogExtensions.ShowAlert(context, title.Translate(), message.Translate(), OKButtonTitle.Translate(), null);
    }

    public void OnShareFile(string path)
    {
    }
    #endregion

    #region banners
    public void ShowBanner(BannerMessage message)
    {
        // alertBanner is null until OnCreateView, so banner calls made before then are ignored.
        alertBanner?.Show(message);
    }

    public void HideBanner()
    {
        alertBanner?.Hide();
    }
    #endregion
}
