/*
 * Android view for AssetAndPointsPresenter. It lists asset groups and their points in a
 * RecyclerView through AssetGroupAdapter and has a toolbar menu and a continue button. The
 * presenter is created with the fragment and drives the screen through the IAssetAndPointsView
 * callbacks: full list updates, single-group replacement, title, button visibility and navigation.
 * Click handlers are attached in OnResume and removed in OnPause, around the presenter's Resume
 * and Pause. The list's scroll state is kept across view destruction and recreation of the same
 * fragment instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core;
using AndroidX.Core.View;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.CustomViewComponents;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using MenuItemCompat = AndroidX.Core.View.MenuItemCompat;

namespace BrilaNor.XNative.Droid.Fragments.Routes
{
    public class AssetAndPointsFragment : BaseFragment, IAssetAndPointsView, IMenuProvider
    {
        private const string SavedLayoutManagerState = "savedLayoutManagerState";
        private AssetGroupAdapter adapter;
        private readonly AssetAndPointsPresenter presenter;
        private RecyclerView recyclerView;
        private Button continueButton;
        /// <summary>
        /// Held on the fragment instance rather than the saved-instance bundle. It carries the
        /// layout manager state from OnDestroyView to the next OnCreateView of this same instance.
        /// </summary>
        private readonly Bundle scrollBundle = new Bundle();

        public AssetAndPointsFragment()
        {
            this.presenter = new AssetAndPointsPresenter(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.assetandpoints_fragment, null);
            // A fresh, empty adapter is made per view. Its data arrives when the presenter's
            // InitView runs in OnResume.
            this.adapter = new AssetGroupAdapter();

            this.recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            this.recyclerView.SetLayoutManager(new LinearLayoutManager(view.Context));
            this.recyclerView.SetAdapter(this.adapter);

            // On the first creation the bundle holds nothing, GetParcelable returns null, and no
            // state is restored.
            if (this.scrollBundle.GetParcelable(SavedLayoutManagerState) is IParcelable recyclerViewState)
            {
                this.recyclerView.GetLayoutManager().OnRestoreInstanceState(recyclerViewState);
            }

            this.continueButton = view.FindViewById<Button>(Resource.Id.assetpoints_continue_button);
            // Hidden until the presenter calls OnSetContinueButtonVisible(true).
            this.continueButton.Visibility = ViewStates.Gone;

            (this.Activity as AndroidX.Activity.ComponentActivity)?.AddMenuProvider(this, this, Lifecycle.State.Resumed);

            return view;
        }

        public override void OnDestroyView()
        {
            // Saved before base.OnDestroyView while the recycler view and its layout manager still
            // exist.
            this.scrollBundle.PutParcelable(SavedLayoutManagerState, this.recyclerView.GetLayoutManager().OnSaveInstanceState());
            base.OnDestroyView();
        }

        public void OnCreateMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menu_toolbar, menu);
        }

        /// <summary>
        /// Because the provider was added for the Resumed state, this menu is active only while the
        /// fragment is resumed.
        /// </summary>
        public bool OnMenuItemSelected(IMenuItem item)
        {
            if (!IsAdded)
            {
                return false;
            }

            if (item.ItemId == Resource.Id.main_menu_toolbar_button_more)
            {
                // The presenter supplies the option labels and a selection callback. This lambda
                // translates the labels, awaits the dialog and passes the chosen result back.
                this.presenter.OnMoreButtonTapped((async (options, onSelected) =>
                {
                    var result = await this.Context.ShowOptionsDialog(options.Select(x => x.Translate()).ToArray());
                    onSelected(result);
                }));
                return true;
            }
            return false;
        }

        private void ContinueButtonClicked(object sender, EventArgs args)
        {
            this.presenter.OnContinueButtonClicked();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Resume runs before InitView, so the presenter is active when it first pushes data to
            // the view.
            this.presenter.Resume();
            this.presenter.InitView();

            // Subscribed on every resume and removed in OnPause, so handlers are never attached
            // twice.
            this.continueButton.Click += this.ContinueButtonClicked;

            if (this.adapter != null)
            {
                // Point rows go straight to OnNodeSelected(assetId, pointId). Header rows go
                // through AssetClicked, which passes a null point id.
                this.adapter.OnPointClick += this.presenter.OnNodeSelected;
                this.adapter.OnAssetClick += this.AssetClicked;
            }
        }

        public override void OnPause()
        {
            if (this.continueButton != null)
            {
                this.continueButton.Click -= this.ContinueButtonClicked;
            }

            if (this.adapter != null)
            {
                this.adapter.OnPointClick -= this.presenter.OnNodeSelected;
                this.adapter.OnAssetClick -= this.AssetClicked;
            }

            this.presenter.Pause();

            base.OnPause();
        }

        public void OnAlertPointUnsupported()
        {
            // The snackbar needs an attached root view to anchor to.
            if (this.View == null || !this.IsAdded)
            {
                return;
            }

            SnackbarExtensions
                .MakeWithShortDuration(this.View, TK.Points.UnsupportedMessage.Translate())
                .Show();
        }

        public void OnBeginSetCompliance()
        {
            this.NavigationService?.NavigateTo(new SetComplianceFragment());
        }

        private void AssetClicked(string assetId)
        {
            this.presenter.OnNodeSelected(assetId, null);
        }

        public void OnShowPointsView()
        {
            // Only MainActivity can launch the points screen, so other hosts ignore the request.
            if (!this.IsAdded || !(this.Activity is MainActivity mainActivity))
            {
                return;
            }

            mainActivity.LaunchPointsActivity();
        }

        public void OnGroupsUpdated(List<AssetPointGroup> groups)
        {
            // Replaces the whole flattened list and rebinds every row.
            this.adapter.SetAssetGroups(groups);
            this.adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// To refresh a group without updating the entire list.
        /// </summary>
        public void OnReplaceGroup(AssetPointGroup group)
        {
            // Worked example: a group at index 3 with 3 points occupies 4 rows, and the new group
            // with 5 points needs 6. Rows 3–6 are reported removed, then rows 3–8 inserted.
            // Nothing changes if the asset id is not in the list.
            if (this.adapter.ReplaceAssetGroup(group, out var startIndex, out var lengthBefore, out var lengthAfter))
            {
                this.adapter.NotifyItemRangeRemoved(startIndex, lengthBefore);
                this.adapter.NotifyItemRangeInserted(startIndex, lengthAfter);
            }
        }

        public void OnGoBack()
        {
            this.NavigationService.NavigateBack();
        }

        public void OnSetContinueButtonVisible(bool visible)
        {
            // Gone also removes the button's space from the layout.
            this.continueButton.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        public void OnSetTitle(string title)
        {
            this.Title = title;
        }

        /// <summary>
        /// Content descriptions double as automation ids for the button and the list.
        /// </summary>
        public void SetAutomationIds(string continueButtonId, string listId)
        {
            this.continueButton.ContentDescription = continueButtonId;
            this.recyclerView.ContentDescription = listId;
        }
    }
}
