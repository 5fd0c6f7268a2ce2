/*
 * Builds the asset list, then creates the presenter, whose InitView fills the list through
 * SetAssetGroups. The adapter reports a tapped asset to OnSelected, which forwards it to the
 * presenter, and the presenter closes the screen through DismissModalView.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;

namespace BrilaNor.XNative.Droid.Activities.Routes
{
    /// <summary>
    /// A scanned QR code is linked to several assets of the route: lists them by parent location
    /// (AssetsAdapter) and hands the picked one to the scan session.
    /// </summary>
    [Activity(Label = "SelectAssetActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SelectAssetActivity : BaseCompatActivity, ISelectAssetView, AssetsAdapter.ISelectedAssetListener
    {
        SelectAssetPresenter presenter;
        AssetsAdapter adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_select_asset);
            Title = TK.FunctionalLocations.QRScanSelectAssetToMeasure.Translate();

            // The activity is the adapter's listener, so a tapped asset arrives in OnSelected.
            adapter = new AssetsAdapter { Listener = this };
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.assetsRecyclerView);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            recyclerView.SetAdapter(adapter);

            // The adapter must already exist here, because SetAssetGroups, which the presenter
            // uses to deliver the groups, writes into it.
            presenter = new SelectAssetPresenter(this);
            presenter.InitView();
        }

        public void SetAssetGroups(List<AssetGroup> assetGroups)
        {
            adapter.SetAssetGroups(assetGroups);
            // The groups are replaced as a whole, so the full list is redrawn.
            adapter.NotifyDataSetChanged();
        }

        public void DismissModalView()
        {
            Finish();
        }

        public void OnSelected(INode asset)
        {
            presenter.AssetSelected(asset);
        }
    }
}
