/*
 * Shows one asset's details: its image, name and description, a sectioned list of detail rows, and
 * either a collect-data button or a no-point notice. The presenter is created in the constructor
 * and pushes data in through the IHierarchyAssetView methods, reloading on every resume. Tapping
 * collect data asks the presenter, which calls back NavigateToMeasurementView to launch
 * PointsActivity through the launcher registered in OnCreateView. An OK result carrying the
 * view-measurements flag, or a tap on a clickable detail row routed through the presenter, leads
 * to HierarchyStatusFragment. Tapping the image opens it full screen.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.RecyclerView.Widget;
using Microsoft.Maui.Devices;
using BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Activities.Routes;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using BrilaNor.XNative.Droid.Viewholders;
using View = Android.Views.View;

namespace BrilaNor.XNative.Droid.Fragments.Hierarchy
{
    public class HierarchyAssetFragment : BaseFragment, IHierarchyAssetView, IActivityResultCallback
    {
        /// <summary>
        /// Share of the display height given to the asset image, before the action bar height is
        /// taken off.
        /// </summary>
        private const float HeightMultiplier = 0.3f;
        private ImageView assetImageView;
        private TextView assetNameLabel;
        private TextView assetDescriptionLabel;
        private FrameLayout noPointView;
        private TextView noPointText;
        private Button collectDataButton;
        /// <summary>
        /// Created once per fragment instance, so it outlives any single view created by
        /// OnCreateView.
        /// </summary>
        private readonly HierarchyAssetPresenter presenter;
        private ActivityResultLauncher launchPointsActivity;
        private HierarchyAssetsDetailsAdapter adapter;
        /// <summary>
        /// Latest section list from the presenter; the adapter is handed the same list reference.
        /// </summary>
        private List<AssetDetailsSectionViewModel> sections;

        public HierarchyAssetFragment()
        {
            this.presenter = new HierarchyAssetPresenter(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_hierarchy_asset, container, false);
            assetImageView = view.FindViewById<ImageView>(Resource.Id.asset_image_view);
            assetNameLabel = view.FindViewById<TextView>(Resource.Id.asset_name_label);
            noPointView = view.FindViewById<FrameLayout>(Resource.Id.no_point_view);
            noPointText = view.FindViewById<TextView>(Resource.Id.no_point_text);
            assetDescriptionLabel = view.FindViewById<TextView>(Resource.Id.asset_description_label);
            collectDataButton = view.FindViewById<Button>(Resource.Id.collect_data_button);
            var detailsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.details_recycler_view);
            var layoutManager = new LinearLayoutManager(view.Context);
            adapter = new HierarchyAssetsDetailsAdapter();
            detailsRecyclerView.SetLayoutManager(layoutManager);
            detailsRecyclerView.SetAdapter(adapter);
            // Detail-row taps are not acted on here; the presenter decides what a tap on a
            // collected-data row does.
            adapter.OnDetailsClicked = () => presenter.OnSelectedViewCollectedDataRow();
            collectDataButton.Click += OnCollectDataClicked;
            assetImageView.Click += OnAssetImageViewClicked;
            // Both stay hidden until the presenter calls SetCollectionEnabled, which then shows
            // exactly one of them.
            collectDataButton.Visibility = ViewStates.Gone;
            noPointView.Visibility = ViewStates.Gone;
            this.Title = TK.Assets.AssetDetails.Translate();
            // The launcher's result comes back to this fragment's OnActivityResult, because the
            // fragment itself is passed as the callback.
            launchPointsActivity = RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult(), this);

            return view;
        }

        private void OnAssetImageViewClicked(object sender, EventArgs e)
        {
            FullScreenAssetImageHelper.OpenFullScreenImage(Activity.SupportFragmentManager, assetImageView);
        }

        /// <summary>
        /// Removes the click handlers added in OnCreateView, so the old views hold no handlers once
        /// the view is destroyed; the null checks cover a destroy where the views were never found.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            if (collectDataButton != null)
            {
                collectDataButton.Click -= OnCollectDataClicked;
            }

            if (assetImageView != null)
            {
                assetImageView.Click -= OnAssetImageViewClicked;
            }
        }

        private void OnCollectDataClicked(object sender, EventArgs args)
        {
            presenter.OnCollectDataButtonTapped();
        }

        /// <summary>
        /// Populate runs on every resume, not just the first, so the screen reloads when the user
        /// comes back from PointsActivity or a pushed fragment.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();
            await presenter.Populate();
        }

        public void NavigateToMeasurementView()
        {
            // With no Context the intent cannot be built, so the launch is silently skipped.
            if (Context == null) return;

            var intent = new Intent(Context, typeof(PointsActivity));

            launchPointsActivity.Launch(intent);
        }


        public void SetAssetImage(BrilaNor.Core.Services.AssetImage.AssetImage assetImage)
        {
            // Presenter callbacks can arrive after the fragment has left its activity; the view is
            // then left untouched.
            if (Activity == null)
            {
                return;
            }

            var imageData = assetImage?.ImageData;
            // A missing asset or missing bytes hides the image view entirely rather than showing
            // an empty box.
            if (assetImage == null || imageData == null)
            {
                assetImageView.Visibility = ViewStates.Gone;
                return;
            }

            var bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            assetImageView.Visibility = ViewStates.Visible;
            assetImageView.SetImageBitmap(bitmap);
            // The height is set each time an image is shown, so the image keeps a fixed height
            // rather than its decoded size.
            SetImageHeight();
        }

        /// <summary>
        /// Example: a display height of 2400 px and a resolved action bar of 168 px gives 2400 *
        /// 0.3 - 168 = 552 px, truncated to an int.
        /// </summary>
        private void SetImageHeight()
        {
            var typedValue = new TypedValue();
            var actionBarHeight = 0;

            // If the theme does not define actionBarSize, actionBarHeight stays 0 and the image
            // gets the full 30 percent.
            if (Activity.Theme.ResolveAttribute(Resource.Attribute.actionBarSize, typedValue, true))
            {
                actionBarHeight =
                    TypedValue.ComplexToDimensionPixelSize(typedValue.Data, Resources.DisplayMetrics);
            }

            var height = DeviceDisplay.MainDisplayInfo.Height * HeightMultiplier - actionBarHeight;
            assetImageView.LayoutParameters =
                new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int) height);
        }

        public void SetAssetName(string assetName)
        {
            if (Activity == null)
            {
                return;
            }

            assetNameLabel.Text = assetName;
        }

        public void SetAssetDescription(string description)
        {
            if (Activity == null)
            {
                return;
            }

            assetDescriptionLabel.Text = description;
        }

        public void ViewCollectedData()
        {
            NavigationService.NavigateTo(new HierarchyStatusFragment(), false);
        }

        public void SetCollectionEnabled(bool isEnabled)
        {
            if (isEnabled)
            {
                noPointView.Visibility = ViewStates.Gone;
                collectDataButton.Visibility = ViewStates.Visible;
            }
            else
            {
                noPointView.Visibility = ViewStates.Visible;
                collectDataButton.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Navigates only when the launched activity finished with OK and set the boolean extra
        /// "resultViewMeasurements" to true; any other result leaves the screen as it is.
        /// </summary>
        public void OnActivityResult(Java.Lang.Object p0)
        {
             if(p0 is ActivityResult activityResult
               && activityResult.ResultCode == (int)Android.App.Result.Ok
               && activityResult.Data.GetBooleanExtra("resultViewMeasurements", false))
            {
                // Posting puts the navigation on the view's message queue, so it runs after this
                // callback has returned rather than inside it.
                View.Post(ViewCollectedData);
            }
        }

        public void SetSection(List<AssetDetailsSectionViewModel> vm)
        {
            sections = vm;
            // The adapter keeps this list and rebinds every row from it.
            adapter.DataSetChanged(sections);
        }

        public void SetAutomationIds(string nameId, string noPointId, string assetImageId)
        {
            if (Activity == null)
            {
                return;
            }

            assetNameLabel.ContentDescription = nameId;
            noPointText.ContentDescription = noPointId;
            assetImageView.ContentDescription = assetImageId;
        }

        /// <summary>
        /// Flattens the presenter's sections into one RecyclerView list of header cells and
        /// title-and-value rows.
        /// </summary>
        public class HierarchyAssetsDetailsAdapter : SectionAdapter
        {
            /// <summary>
            /// Negative so it cannot clash with 0, the view type used for detail rows.
            /// </summary>
            private const int SectionCellViewType = -1;

            /// <summary>
            /// Before the first SetSection call, items is null and the list shows no sections.
            /// </summary>
            protected override int NumberOfSections => items?.Count ?? 0;

            public Action OnDetailsClicked { get; set; }

            private List<AssetDetailsSectionViewModel> items;

            public void DataSetChanged(List<AssetDetailsSectionViewModel> items)
            {
                this.items = items;
                NotifyDataSetChanged();
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // GetSectionRow splits the flat position into a section index, a row index within
                // it, and whether the position is the section header.
                GetSectionRow(position, out var section, out var row, out var isSection);

                if (isSection && holder is SectionHeaderCell sectionHeaderCell)
                {
                    sectionHeaderCell.Title.Text = items[section].Title.Translate();
                    return;
                }

                if (holder is TitleAndDescriptionHorizontalCell itemViewHolder)
                {
                    var vm = items[section].RowViewModels[row];
                    itemViewHolder.TitleLabel.Text = vm.Title.Translate();
                    itemViewHolder.DescriptionLabel.Text = vm?.Value?.Translate();
                    itemViewHolder.ItemView.ContentDescription = vm.AccessibilityId;

                    // Only clickable rows get a click handler, and every tap simply forwards to
                    // OnDetailsClicked with no row information.
                    if (vm.IsClickable)
                    {
                        itemViewHolder.OnRowClicked = by => OnDetailsClicked?.Invoke();
                    }

                    // Clickable rows get the arrow; otherwise, a row whose translated value is
                    // null or empty uses Default, and any other row uses
                    // SubTextExistsNoArrowButton.
                    itemViewHolder.Configuration =
                        (vm.IsClickable
                            ? TitleAndDescriptionCellConfiguration.HasArrowButton
                            : (string.IsNullOrEmpty(vm?.Value?.Translate())
                                ? TitleAndDescriptionCellConfiguration.Default
                                : TitleAndDescriptionCellConfiguration
                                    .SubTextExistsNoArrowButton));

                    itemViewHolder.RightImageView.SetImageResource(Resource.Drawable.ic_chevron_right);
                }
            }

            /// <summary>
            /// Headers get SectionCellViewType and all other positions get 0, which
            /// OnCreateViewHolder uses to pick the cell type.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                GetSectionRow(position, out var section, out var row, out var isSection);
                if (isSection)
                {
                    return SectionCellViewType;
                }

                return 0;
            }

            protected override int NumberOfRowsInSection(int section)
            {
                return items[section].RowViewModels.Count;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                if (viewType == SectionCellViewType)
                {
                    return SectionHeaderCell.Create(parent);
                }

                return TitleAndDescriptionHorizontalCell.Create(parent);
            }
        }
    }
}
