/*
 * Acts as a passive view: it builds the layout, binds the update and remove buttons to the
 * presenter, and lets HierarchyPlantDetailsPresenter fill and change the screen through the
 * IPlantDetailsView methods. The presenter exists from construction, but the spinner, rows layout
 * and delete button are set only in OnCreateView, so the view methods need the layout to be built
 * first. Each resume reinitialises, connects listeners and populates; each pause disconnects, so
 * the presenter's listeners act only while the fragment is shown.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;
using View = Android.Views.View;

namespace BrilaNor.XNative.Droid.Fragments.Hierarchy
{
    /// <summary>
    /// A downloaded plant's site, number of assets and last update, with update and remove
    /// buttons. The plant comes from the PlantDetailsPayload that SelectPlantPresenter.ShowInfo
    /// fills, so the fragment is created after that.
    /// </summary>
    public class PlantDetailsFragment : BaseFragment, IPlantDetailsView
    {
        private readonly HierarchyPlantDetailsPresenter presenter;
        private ProgressBar loadingSpinner;
        private LinearLayout itemsLayout;
        private Button deleteButton;

        public PlantDetailsFragment()
        {
            presenter = new HierarchyPlantDetailsPresenter(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_plant_details, container, false);
            loadingSpinner = view.FindViewById<ProgressBar>(Resource.Id.loading_spinner);
            itemsLayout = view.FindViewById<LinearLayout>(Resource.Id.plant_details_items);
            var updateButton = view.FindViewById<Button>(Resource.Id.update_plant_button);
            updateButton.Text = TK.Assets.AssetsPlantDetailsUpdateButtonTitle.Translate();
            updateButton.Click += async (s, e) => await presenter.UpdatePlant();
            deleteButton = view.FindViewById<Button>(Resource.Id.delete_plant_button);
            deleteButton.Text = TK.Assets.RemoveDownload.Translate();
            deleteButton.Click += (s, e) => presenter.DeleteDownloadedPlant();

            return view;
        }

        public override async void OnResume()
        {
            base.OnResume();
            // Runs on every resume, before listeners connect and before Populate, so the screen is
            // reset each time it returns to the front.
            presenter.InitView();
            presenter.ConnectListeners();
            // OnResume returns to Android at this await; the rows and spinner change later, when
            // Populate calls back.
            await presenter.Populate();
        }

        public override void OnPause()
        {
            base.OnPause();
            presenter.DisconnectListeners();
        }

        #region IPlantDetailsView

        public void SetTitle(string title)
        {
            Title = title;
        }

        /// <summary>
        /// One title and value row per item, in the order given.
        /// </summary>
        public void SetItems(params (XString, string)[] items)
        {
            // Clearing first means that a later Populate, such as the one on the next resume,
            // replaces the rows instead of adding to them: two items give exactly two rows.
            itemsLayout.RemoveAllViews();
            foreach (var (title, value) in items)
            {
                // Inflated with itemsLayout as parent but not attached, so the row gets that
                // layout's parameters and is added just once, on the next line.
                var row = LayoutInflater.From(Context).Inflate(Resource.Layout.row_right_detail, itemsLayout, false);
                itemsLayout.AddView(row);
                RowRightDetail.FindInView(row, Resource.Id.rowrightdetail).Set(title.Translate(), value);
            }
        }

        public void SetDeleteButtonEnabled(bool enabled)
        {
            deleteButton.Enabled = enabled;
        }

        public void ConfirmDelete(XString title, XString message, Action<bool> onResult)
        {
            // With no Context, as when the fragment is detached, no dialog appears and onResult is
            // never called.
            Context?.ShowPromptDialogPositiveNegative(title, message, TK.Remove, TK.CancelButtonTitle,
                () => onResult(true), () => onResult(false));
        }

        public void GoBack()
        {
            NavigationService.NavigateBack();
        }

        public void ShowAlert(XString title, XString message)
        {
            Context?.ShowAlert(title, message);
        }

        public void ShowLoadingSpinner(bool show)
        {
            // Gone rather than Invisible, so the hidden spinner takes no space.
            loadingSpinner.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        #endregion
    }
}
