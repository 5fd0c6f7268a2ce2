using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services.AssetImage;
using BrilaNor.Core.Utils;
using BrilaNor.Core.ViewHelpers;
using BrilaNor.XNative.Droid.CustomViewComponents;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments.Routes;
using BrilaNor.XNative.Droid.Fragments.Routes.PointContainers;
using BrilaNor.XNative.Droid.Utils;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace BrilaNor.XNative.Droid.Activities.Routes
{
    /// <summary>
    /// Steps through the asset and point pages of a functional location (the points page payload).
    /// Each node is shown by the fragment for its kind; the header, metadata bar and navigation
    /// buttons belong to this activity.
    /// </summary>
    [Activity(Label = "PointsActivity", Theme = "@style/AppTheme.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PointsActivity : BaseCompatActivity, INodesView
    {
        PointsPresenter presenter;
        Fragment currentFragment;

        TextView titleText;
        TextView assetNameText;
        TextView pointNameText;
        TextView pointDescriptionText;
        ProgressBar progressBar;
        ImageButton moreButton;
        Button doneButton;
        ImageButton additionalFileButton;
        ProgressBar additionalFileProgress;
        View metadataBar;
        Button photoButton;
        Button audioButton;
        Button noteButton;
        ImageButton previousButton;
        ImageButton nextButton;
        Button continueButton;

        /// <summary>
        /// Raised by the additional-information button; the shown point fragment subscribes while
        /// it is resumed.
        /// </summary>
        public event Action AdditionalInfoClickedAction;

        /// <summary>
        /// The RPM last entered at a measurement location, with its asset.
        /// </summary>
        public string ParentAssetId { get; set; }
        public string PreviousFixedSpeedRpm { get; set; }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_points);

            titleText = FindViewById<TextView>(Resource.Id.titleText);
            assetNameText = FindViewById<TextView>(Resource.Id.assetNameText);
            pointNameText = FindViewById<TextView>(Resource.Id.pointNameText);
            pointDescriptionText = FindViewById<TextView>(Resource.Id.pointDescriptionText);
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            moreButton = FindViewById<ImageButton>(Resource.Id.moreButton);
            doneButton = FindViewById<Button>(Resource.Id.doneButton);
            additionalFileButton = FindViewById<ImageButton>(Resource.Id.additionalFileButton);
            additionalFileProgress = FindViewById<ProgressBar>(Resource.Id.additionalFileProgress);
            metadataBar = FindViewById<View>(Resource.Id.metadataBar);
            photoButton = FindViewById<Button>(Resource.Id.photoButton);
            audioButton = FindViewById<Button>(Resource.Id.audioButton);
            noteButton = FindViewById<Button>(Resource.Id.noteButton);
            previousButton = FindViewById<ImageButton>(Resource.Id.previousButton);
            nextButton = FindViewById<ImageButton>(Resource.Id.nextButton);
            continueButton = FindViewById<Button>(Resource.Id.continueButton);

            doneButton.Text = TK.Done.Translate();
            continueButton.Text = TK.Continue.Translate();
            SetMetaDataCount(string.Empty, string.Empty, string.Empty);
            additionalFileButton.Visibility = ViewStates.Gone;
            additionalFileProgress.Visibility = ViewStates.Gone;

            // The lambdas read the presenter when tapped, so it can be created last.
            doneButton.Click += (s, a) => presenter.DoneTapped();
            moreButton.Click += (s, a) => presenter.MoreTapped();
            previousButton.Click += (s, a) => presenter.PreviousPointTapped();
            nextButton.Click += (s, a) => presenter.NextPointTapped();
            continueButton.Click += (s, a) => Continue();
            photoButton.Click += (s, a) => presenter.PhotoMetadataButtonTapped();
            audioButton.Click += (s, a) => presenter.AudioMetadataButtonTapped();
            noteButton.Click += (s, a) => presenter.NotesMetadataButtonTapped();
            additionalFileButton.Click += (s, a) => AdditionalInfoClickedAction?.Invoke();

            presenter = new PointsPresenter(this);
            await presenter.InitView();
        }

        protected override void OnDestroy()
        {
            presenter?.DisposeSubs();
            base.OnDestroy();
        }

        /// <summary>
        /// Up on the edit-asset toolbar closes that screen.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                SupportFragmentManager.PopBackStack();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Moves on to the next node; the last node closes the page.
        /// </summary>
        public void Continue()
        {
            presenter.NextPointTapped();
        }

        /// <summary>
        /// Closes after the summary was saved; the caller then shows the collected measurements.
        /// </summary>
        public void Close()
        {
            var data = new Intent();
            data.PutExtra("resultViewMeasurements", true);
            SetResult(Result.Ok, data);
            Finish();
        }

        /// <summary>
        /// The presenter closes on Done or after the last node, with nothing to show afterwards.
        /// </summary>
        void INodesView.Close()
        {
            Finish();
        }

        public void SetPointDescription(string pointDescription)
        {
            pointDescriptionText.Text = pointDescription;
            pointDescriptionText.Visibility = string.IsNullOrEmpty(pointDescription) ? ViewStates.Gone : ViewStates.Visible;
        }

        public void SetWindowInputMode(SoftInput inputMode)
        {
            Window.SetSoftInputMode(inputMode);
        }

        /// <summary>
        /// Point fragments block the navigation while they measure.
        /// </summary>
        public void EnableNavigation(bool enable)
        {
            previousButton.Enabled = enable;
            nextButton.Enabled = enable;
            continueButton.Enabled = enable;
            doneButton.Enabled = enable;
        }

        public void SetLoadingAdditionalFiles(bool loading)
        {
            RunOnUiThread(() =>
            {
                additionalFileProgress.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
                additionalFileButton.Enabled = !loading;
            });
        }

        public void ShowAdditionalFile(AdditionalFileVM additionalFile)
        {
            var intent = new Intent(this, additionalFile.IsPDF ? typeof(PdfViewer) : typeof(ViewAdditionalFile));
            intent.PutExtra(AdditionalFilesConstants.Path, additionalFile.Path);
            intent.PutExtra(AdditionalFilesConstants.FileTitle, additionalFile.Title);
            StartActivity(intent);
        }

        #region INodesView

        /// <summary>
        /// The payload for the node is already set, so a new fragment reads it when it resumes.
        /// </summary>
        public void SetNode(MegaNode node, Direction direction)
        {
            // The additional-file button is shown again if the new point has files.
            additionalFileButton.Visibility = ViewStates.Gone;

            var fragment = CreatePointFragment(node);
            var transaction = SupportFragmentManager.BeginTransaction();
            if (direction != Direction.None)
            {
                transaction.SetCustomAnimations(Resource.Animation.slide_in, Resource.Animation.slide_out);
            }

            if (fragment is null)
            {
                // No fragment handles this kind of point.
                if (currentFragment != null)
                {
                    transaction.Remove(currentFragment);
                }
                SetPointDescription(TK.Points.UnsupportedMessage.Translate());
            }
            else
            {
                transaction.Replace(Resource.Id.pointContainer, fragment);
            }
            transaction.CommitAllowingStateLoss();
            currentFragment = fragment;
        }

        static Fragment CreatePointFragment(MegaNode node)
        {
            if (node.IsSummary)
            {
                return new HierarchySummaryFragment();
            }
            if (node.Node is AssetNode)
            {
                return new AssetFragment();
            }
            // Checked in the order PayloadUtil fills the payloads.
            if (PointsPresenter.IsMeasurementLocationNode(node.Node))
            {
                return new MeasurementLocationFragment();
            }
            if (node.Node.Node.PointType == PointType.LubricationPoint)
            {
                return new LubricationPointFragment();
            }
            return node.Node.Node.MeasurementType switch
            {
                MeasurementType.MultiChoice => new PointMultipleChoiceFragment(),
                MeasurementType.SingleChoice => new PointSingleChoiceFragment(),
                MeasurementType.Numeric => new NumericPointFragment(),
                _ => null,
            };
        }

        /// <summary>
        /// Each node gets its own fragment in SetNode, so the list itself is not kept.
        /// </summary>
        public void SetNodes(List<MegaNode> nodes)
        {
        }

        public void SetTitle(string title)
        {
            titleText.Text = title;
        }

        public void SetPointPageTexts(string assetName, string pointName)
        {
            assetNameText.Text = assetName;
            pointNameText.Text = pointName;
        }

        public void SetSummaryAssetNameTitle(string assetName)
        {
            assetNameText.Text = assetName;
            pointNameText.Text = TK.Points.SummaryTitle.Translate();
        }

        public void SetMetaDataCount(string photoCount, string audioCount, string noteCount)
        {
            RunOnUiThread(() =>
            {
                photoButton.Text = $"{TK.Metadata.Photos.Translate()} {photoCount}";
                audioButton.Text = $"{TK.Metadata.Audio.Translate()} {audioCount}";
                noteButton.Text = $"{TK.Metadata.Notes.Translate()} {noteCount}";
            });
        }

        public void PresentMoreOptions(List<XString> options, Action<int> onResult)
        {
            this.ShowOptionsDialogWithAction(options.Select(x => x.Translate()).ToArray(), onResult);
        }

        /// <summary>
        /// The edit screen covers the page and has its own toolbar; back or up returns here.
        /// </summary>
        public void BeginEditingAsset()
        {
            SupportFragmentManager
                .BeginTransaction()
                .Replace(Android.Resource.Id.Content, new EditAssetFragment())
                .AddToBackStack("editAsset")
                .Commit();
        }

        /// <summary>
        /// progress runs from 0 to 1.
        /// </summary>
        public void SetFunctionalLocationProgress(double progress, bool animated)
        {
            progressBar.SetProgress((int)(progress * 100), animated);
        }

        /// <summary>
        /// The presenter has set the metadata payload for the shown point.
        /// </summary>
        public void ShowMetadataView()
        {
            new MetaDataDialog().Show(SupportFragmentManager, "MetaDataDialog");
        }

        /// <summary>
        /// Called from measurement and compliance events as well, so it runs on the UI thread.
        /// </summary>
        public void SetShowContinueButton(bool show)
        {
            RunOnUiThread(() => continueButton.Visibility = show ? ViewStates.Visible : ViewStates.Invisible);
        }

        /// <summary>
        /// The trend screen reads the route and point from the points page payload.
        /// </summary>
        public void ShowTrend(List<string> pointIds, string routeId)
        {
            StartActivity(typeof(TrendHistoryActivity));
        }

        public void SetMoreButtonVisible(bool visible)
        {
            moreButton.Visibility = visible ? ViewStates.Visible : ViewStates.Invisible;
        }

        public void SetNextButtonHidden(bool hide)
        {
            RunOnUiThread(() => nextButton.Visibility = hide ? ViewStates.Invisible : ViewStates.Visible);
        }

        public void SetPreviousButtonHidden(bool hide)
        {
            previousButton.Visibility = hide ? ViewStates.Invisible : ViewStates.Visible;
        }

        public void SetMetadataBarHidden(bool hide)
        {
            metadataBar.Visibility = hide ? ViewStates.Gone : ViewStates.Visible;
        }

        public void SetPointNameLabelHidden(bool hide)
        {
            pointNameText.Visibility = hide ? ViewStates.Gone : ViewStates.Visible;
        }

        public void ShowErrorAlert(XString title, XString message)
        {
            this.ShowAlert(title, message);
        }

        /// <summary>
        /// Without a route and location there is nothing to show, so OK closes the page.
        /// </summary>
        public void ShowInsufficientDataErrorAlert(XString title, XString message)
        {
            this.ShowAlert(title, message, null, Finish, false);
        }

        public void SetShowAdditionalFileButton()
        {
            RunOnUiThread(() => additionalFileButton.Visibility = ViewStates.Visible);
        }

        public async Task<bool> ConfirmCloseAndDeleteMeasurements()
        {
            var button = await this.ShowAlertWithResult(
                TK.Points.PointsCancelMeasurementTitle.Translate(),
                TK.Points.PointsCancelMeasurementDescription.Translate(),
                TK.Points.PointsCancelMeasurementStay.Translate(),
                TK.Delete.Translate());
            return button == (int)DialogButtonType.Positive;
        }

        public void SetAutomationIds(string continueButtonId, string cameraButtonId, string audioButtonId, string noteButtonId, string doneButtonId)
        {
            continueButton.ContentDescription = continueButtonId;
            photoButton.ContentDescription = cameraButtonId;
            audioButton.ContentDescription = audioButtonId;
            noteButton.ContentDescription = noteButtonId;
            doneButton.ContentDescription = doneButtonId;
        }

        #endregion
    }
}
