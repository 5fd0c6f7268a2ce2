/*
 * Creates the presenter and adapter in the constructor and sends the adapter's row, button and
 * info callbacks to the presenter. The presenter then drives the screen through ISelectPlantView:
 * SetPlants replaces the sections, UpdatePlant refreshes one row, and the empty-state label and
 * list swap visibility. Listeners are connected only from OnResume to OnPause, and each resume
 * runs Populate again. The info callback goes through the presenter, which calls ShowPlantInfo,
 * and that pushes a new PlantDetailsFragment.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Text;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using View = Android.Views.View;

namespace BrilaNor.XNative.Droid.Fragments.Hierarchy
{
    /// <summary>
    /// The company's plants in sections (SelectPlantAdapter): a tap selects a downloaded plant, the
    /// row button downloads or cancels, the info button opens the plant's details.
    /// </summary>
    public class SelectPlantFragment : BaseFragment, ISelectPlantView
    {
        private readonly SelectPlantPresenter presenter;
        private readonly SelectPlantAdapter adapter;
        private ProgressBar loadingSpinner;
        private RecyclerView recyclerView;
        private TextView emptyStateLabel;

        public SelectPlantFragment()
        {
            presenter = new SelectPlantPresenter(this);
            adapter = new SelectPlantAdapter();
            adapter.OnPlantClicked = async plant => await presenter.SelectPlant(plant);
            adapter.OnPlantButtonClicked = plant =>
            {
                // The same row button cancels when the row shows CancelButton; any other accessory
                // type starts a download of that plant.
                if (plant.AccessoryType == AccessoryType.CancelButton)
                {
                    // No plant is passed, so the presenter decides which download gets cancelled.
                    presenter.CancelSelectedPlantDownload();
                }
                else
                {
                    presenter.DownloadPlant(plant);
                }
            };
            adapter.OnPlantInfoButtonClicked = plant => presenter.ShowInfo(plant);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_select_plant, container, false);
            loadingSpinner = view.FindViewById<ProgressBar>(Resource.Id.loading_spinner);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.SetLayoutManager(new LinearLayoutManager(view.Context));
            emptyStateLabel = view.FindViewById<TextView>(Resource.Id.empty_state_label);
            // The translated title goes inside an h1 and the text follows it. Both are parsed as
            // HTML in legacy mode, so any markup in the translations is rendered.
            emptyStateLabel.TextFormatted = HtmlCompat.FromHtml("<h1>" + TK.Assets.PlantsEmptyStateTitle.Translate() + "</h1>" + TK.Assets.PlantsEmptyStateText.Translate(),
                HtmlCompat.FromHtmlModeLegacy);
            // InitView hands the adapter its sections, which it needs before the list reads
            // ItemCount.
            presenter.InitView();
            recyclerView.SetAdapter(adapter);
            // Set once, when the view is created, not on each resume.
            Title = TK.Assets.SelectPlant.Translate();

            return view;
        }

        public override async void OnResume()
        {
            base.OnResume();
            presenter.ConnectListeners();
            await presenter.Populate();
        }

        public override void OnPause()
        {
            base.OnPause();
            presenter.DisconnectListeners();
        }

        #region ISelectPlantView

        public void SetPlants(List<PlantsSectionViewModel> sections)
        {
            // Unlike UpdatePlant, this does not switch threads, so it has to be called on the UI
            // thread.
            adapter.DataSetChanged(sections);
        }

        /// <summary>
        /// Download progress may come from any thread.
        /// </summary>
        public void UpdatePlant(PlantViewModel plant)
        {
            // With no Activity, as after detaching, the row update is dropped.
            Activity?.RunOnUiThread(() => adapter.ItemChanged(plant));
        }

        public void SetEmptyStateVisibility(bool visible)
        {
            emptyStateLabel.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            // The label and the list always take opposite states, so exactly one of them is shown.
            recyclerView.Visibility = visible ? ViewStates.Gone : ViewStates.Visible;
        }

        public void ShowPlantInfo()
        {
            // A new fragment on each call; the details fragment builds its own presenter.
            NavigationService.NavigateTo(new PlantDetailsFragment());
        }

        public void ShowAlert(XString title, XString message)
        {
            Context?.ShowAlert(title, message);
        }

        public void SetLoadingSpinnerVisible(bool visible)
        {
            // Gone, so the hidden spinner leaves no gap above the list.
            loadingSpinner.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        #endregion
    }
}
