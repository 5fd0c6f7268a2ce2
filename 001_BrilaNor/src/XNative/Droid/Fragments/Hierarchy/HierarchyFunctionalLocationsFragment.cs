/*
 * Shows the selected plant's header and its functional locations. A presenter for the tab and a
 * second presenter for the waiting-for-upload popup both take this fragment as their view and are
 * created with it. Each resume initializes the view, connects the tab presenter's listeners and
 * populates; each pause disconnects them. A tapped row goes from the adapter to FlcTapped, and
 * ShowFunctionalLocation opens that location's assets. The header's download and upload icons are
 * updated from progress calls, and the upload icon also shows the count of waiting assets.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Text;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Activities;
using BrilaNor.XNative.Droid.CustomViewComponents;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using BrilaNor.XNative.Droid.Viewholders;
using View = Android.Views.View;

namespace BrilaNor.XNative.Droid.Fragments.Hierarchy
{
    /// <summary>
    /// Root of the Hierarchy tab: the selected plant with its download and upload state, and the
    /// plant's functional locations; a location opens its assets. The upload icon opens the
    /// waiting-for-upload popup.
    /// </summary>
    public class HierarchyFunctionalLocationsFragment : BaseFragment, IHierarchyFunctionalLocationsView, IHierarchyAssetsWaitingView
    {
        private readonly HierarchyFunctionalLocationsPresenter presenter;
        private readonly HierarchyAssetsWaitingPopupPresenter waitingPopupPresenter;
        /// <summary>
        /// Created with the fragment rather than with its view, so a recreated view attaches the
        /// same adapter and keeps the items it already holds.
        /// </summary>
        private readonly HierarchyFunctionalLocationsAdapter adapter;
        private AlertBanner alertBanner;
        private View selectedPlantLayout;
        private TextView selectedPlantName;
        private TextView plantUpdatedAtLabel;
        private ImageView downloadProgressImage;
        private ImageView uploadImage;
        private Button updatePlantButton;
        private RecyclerView recyclerView;
        private TextView emptyStateLabel;
        /// <summary>
        /// Row taps are not disabled by SetUserInteractionEnabled, so the click handler checks this
        /// flag instead; it starts true.
        /// </summary>
        private bool userInteractionEnabled = true;

        /// <summary>
        /// The presenter listens for banners from its constructor, so it is created once per
        /// fragment instance.
        /// </summary>
        public HierarchyFunctionalLocationsFragment()
        {
            presenter = new HierarchyFunctionalLocationsPresenter(this);
            waitingPopupPresenter = new HierarchyAssetsWaitingPopupPresenter(this);
            adapter = new HierarchyFunctionalLocationsAdapter();
            // Set once for the fragment's lifetime; the flag is read at tap time, so a tap while
            // interaction is disabled is ignored.
            adapter.OnFlcClicked = flcId =>
            {
                if (userInteractionEnabled) presenter.FlcTapped(flcId);
            };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_hierarchy_functional_locations, container, false);
            alertBanner = view.FindViewById<AlertBanner>(Resource.Id.alertBanner);
            selectedPlantLayout = view.FindViewById<View>(Resource.Id.selected_plant_layout);
            selectedPlantLayout.Click += (s, e) => NavigateTo(new SelectPlantFragment());
            view.FindViewById<TextView>(Resource.Id.selected_plant_title).Text = TK.Assets.SelectedPlant.Translate();
            selectedPlantName = view.FindViewById<TextView>(Resource.Id.selected_plant_name);
            plantUpdatedAtLabel = view.FindViewById<TextView>(Resource.Id.plant_updated_at_label);
            downloadProgressImage = view.FindViewById<ImageView>(Resource.Id.download_progress_image);
            uploadImage = view.FindViewById<ImageView>(Resource.Id.upload_image);
            // The popup presenter answers through SetDescriptionText, which shows the text popup.
            uploadImage.Click += (s, e) => waitingPopupPresenter.InitView();
            updatePlantButton = view.FindViewById<Button>(Resource.Id.update_plant_button);
            updatePlantButton.Text = TK.Assets.AssetsPlantDetailsUpdateButtonTitle.Translate();
            updatePlantButton.Click += async (s, e) => await presenter.UpdatePlant();
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.SetLayoutManager(new LinearLayoutManager(view.Context));
            recyclerView.SetAdapter(adapter);
            emptyStateLabel = view.FindViewById<TextView>(Resource.Id.empty_state_label);
            // Hidden until the presenter calls ShowEmptyState.
            emptyStateLabel.Visibility = ViewStates.Gone;
            Title = TK.Assets.Title.Translate();

            return view;
        }

        /// <summary>
        /// Async void, so OnResume returns before Populate finishes; the listeners are connected
        /// before populating.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();
            presenter.InitView();
            presenter.ConnectListeners();
            await presenter.Populate();
        }

        public override void OnPause()
        {
            base.OnPause();
            // Pairs with ConnectListeners in OnResume, so each resume and pause cycle connects and
            // disconnects once.
            presenter.DisconnectListeners();
        }

        #region IHierarchyFunctionalLocationsView

        public void SetSelectedPlant(string plantName)
        {
            selectedPlantName.Text = plantName;
        }

        public void SetSelectedPlantPlaceholder(XString placeholder)
        {
            selectedPlantName.Text = placeholder.Translate();
        }

        /// <summary>
        /// Download events may come from any thread. The progress icon shows only while the plant
        /// downloads.
        /// </summary>
        public void SetDownloadProgress(PlantDownloadState state, float progress)
        {
            // Activity is null once the fragment is detached, and the update is then dropped.
            Activity?.RunOnUiThread(() =>
            {
                downloadProgressImage.SetImageResource(AssetDownloadProgressIconUtils.IconForProgress(progress));
                // The icon is chosen even while hidden, so it is already right when downloading
                // starts.
                downloadProgressImage.Visibility = state == PlantDownloadState.Downloading ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        public void SetFlcs(List<HierarchyFlcViewModel> flcs)
        {
            adapter.DataSetChanged(flcs);
        }

        public void ShowEmptyState(XString title, XString label)
        {
            // The title is set as an h1 heading with the label after it, both rendered from HTML
            // with the legacy mode.
            emptyStateLabel.TextFormatted = HtmlCompat.FromHtml("<h1>" + title.Translate() + "</h1>" + label.Translate(),
                HtmlCompat.FromHtmlModeLegacy);
            emptyStateLabel.Visibility = ViewStates.Visible;
            // The label and the list replace each other; HideEmptyState swaps them back.
            recyclerView.Visibility = ViewStates.Gone;
        }

        public void HideEmptyState()
        {
            emptyStateLabel.Visibility = ViewStates.Gone;
            recyclerView.Visibility = ViewStates.Visible;
        }

        public void ShowFunctionalLocation(string flcId)
        {
            var fragment = new HierarchyAssetsFragment();
            var args = new Bundle();
            // The location id travels in the fragment's arguments under the key flocId, which
            // Android keeps if it recreates the fragment.
            args.PutString("flocId", flcId);
            fragment.Arguments = args;
            NavigationService.NavigateTo(fragment);
        }

        public void ShowUploadProgress(double progress)
        {
            // The upload progress is narrowed to float for the icon lookup.
            uploadImage.SetImageResource(AssetDownloadProgressIconUtils.IconForUploadProgress((float)progress));
            uploadImage.Visibility = ViewStates.Visible;
        }

        public void HideUploadProgress()
        {
            uploadImage.Visibility = ViewStates.Gone;
        }

        public void ShowNumberOfAssetsWaiting(int numberOfAssets)
        {
            // Shares uploadImage with the upload progress, so whichever of the two is called last
            // decides what the icon shows.
            uploadImage.SetImageBitmap(AssetsUploadIcon.DrawImage(numberOfAssets, Resources, Context));
            uploadImage.Visibility = ViewStates.Visible;
        }

        public void SetAutomationIds(string emptyStateMessageId)
        {
            emptyStateLabel.ContentDescription = emptyStateMessageId;
        }

        public void ShowAlert(XString alertTitle, XString alertMessage)
        {
            // No alert is shown while the fragment has no context.
            Context?.ShowAlert(alertTitle, alertMessage);
        }

        public void SetUserInteractionEnabled(bool enabled)
        {
            // The list is guarded by the flag, while the plant header and the update button are
            // disabled directly.
            userInteractionEnabled = enabled;
            selectedPlantLayout.Enabled = enabled;
            updatePlantButton.Enabled = enabled;
        }

        public void SetPlantUpdatedAtText(XString text, string dateText)
        {
            // For example, a translated text of "Updated" with a dateText of "yesterday" shows
            // "Updated: yesterday".
            plantUpdatedAtLabel.Text = $"{text.Translate()}: {dateText}";
        }

        public async Task PlantUpdateFailed(XString errorTitle, XString errorText)
        {
            // Detached from its context, the fragment shows nothing and the task completes at
            // once.
            if (Context == null) return;

            await Context.ShowOKAlert(errorTitle.Translate(), errorText.Translate());
        }

        public void ShowUpdatePlantView(bool show)
        {
            updatePlantButton.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        #endregion

        #region IHierarchyAssetsWaitingView

        public void SetDescriptionText(XString text)
        {
            (Activity as PopupActivity)?.ShowTextPopup(View, text.Translate(), TK.OKButtonTitle.Translate(), TK.Assets.WaitingForUploadTitle.Translate());
        }

        #endregion

        #region IBannerView

        public void ShowBanner(BannerMessage message)
        {
            // Banners can arrive before OnCreateView has set alertBanner, and the null check drops
            // them then.
            alertBanner?.Show(message);
        }

        public void HideBanner()
        {
            alertBanner?.Hide();
        }

        #endregion
    }

    /// <summary>
    /// One row per functional location with its name, description and an arrow; a tap reports the
    /// location's id.
    /// </summary>
    public class HierarchyFunctionalLocationsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Null until the first DataSetChanged, when ItemCount reports zero rows.
        /// </summary>
        private List<HierarchyFlcViewModel> items;

        public Action<string> OnFlcClicked { get; set; }

        public override int ItemCount => items?.Count ?? 0;

        public void DataSetChanged(List<HierarchyFlcViewModel> items)
        {
            // The list reference is replaced, not copied, and the whole list is redrawn.
            this.items = items;
            NotifyDataSetChanged();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vm = items[position];

            if (holder is TitleAndDescriptionVerticalCell cell)
            {
                cell.TitleLabel.Text = vm.Name;
                cell.DescriptionLabel.Text = vm.Description;
                // The cell passes an index that is looked up in items at tap time, so the id comes
                // from the current list rather than from the row's binding.
                cell.OnRowClicked = c => OnFlcClicked?.Invoke(items[c].FlcId);
                // The arrow is always shown; a row whose description is null or empty gets
                // HasArrowButton | Default, any other gets HasArrowButton | SubTextExists.
                cell.Configuration = TitleAndDescriptionCellConfiguration.HasArrowButton |
                    (string.IsNullOrEmpty(vm.Description)
                        ? TitleAndDescriptionCellConfiguration.Default
                        : TitleAndDescriptionCellConfiguration.SubTextExists);
                cell.RightImageView.SetImageResource(Resource.Drawable.ic_chevron_right);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // viewType is not used, so every row gets the same cell.
            return TitleAndDescriptionVerticalCell.Create(parent);
        }
    }
}
