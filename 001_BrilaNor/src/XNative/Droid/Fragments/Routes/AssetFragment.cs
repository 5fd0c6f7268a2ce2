/*
 * Android view for AssetPresenter. It shows an asset image, a "can collect data" switch and a
 * compliance description. OnResume resumes the presenter and awaits InitView, which pushes state
 * through IAssetView calls, then hooks the switch listener; OnPause unhooks it and pauses the
 * presenter. A flag blocks switch changes made in code, so only user toggles reach the presenter.
 * Tapping the image opens it full screen, and compliance editing replaces the whole content area
 * with its own back-stack entry.
 */
using System;
using System.Linq;
using AndroidX.Fragment.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Activities.Routes;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid.Fragments.Routes
{
    public class AssetFragment : Fragment, IAssetView
    {
        /// <summary>
        /// Fraction of the fragment's root view height given to the image: a 1000 px view gives a
        /// 400 px image.
        /// </summary>
        private const float HeightMultiplier = 0.4F;
        private readonly AssetPresenter presenter;
        private TextView canCollectLabel;
        private Switch canCollectSwitch;
        private ImageView assetImageView;
        private TextView complianceHeaderTextView;
        private TextView complianceBodyTextView;
        /// <summary>
        /// True only while SetCanCollectData is changing the switch in code.
        /// </summary>
        private bool shouldIgnoreCanCollectChanged;

        public AssetFragment()
        {
            this.presenter = new AssetPresenter(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            //View
            var view = inflater.Inflate(Resource.Layout.asset_fragment, container, false);
            //TextView
            this.canCollectLabel = view.FindViewById<TextView>(Resource.Id.cancollect_label);
            this.canCollectLabel.Text = TK.Compliance.CanCollectData.Translate();
            //Switch
            this.canCollectSwitch = view.FindViewById<Switch>(Resource.Id.cancollect_switch);
            // Fixed automation id for the switch.
            this.canCollectSwitch.ContentDescription = "Asset.switch_can_collect_data";
            //ImageView
            this.assetImageView = view.FindViewById<ImageView>(Resource.Id.assetview_image);
            // Paired with the removal in OnDestroyView.
            this.assetImageView.Click += this.OnAssetImageViewClicked;
            //TextViews
            this.complianceHeaderTextView = view.FindViewById<TextView>(Resource.Id.compliance_header_label);
            this.complianceBodyTextView = view.FindViewById<TextView>(Resource.Id.compliance_body_label);


            return view;
        }

        private void OnAssetImageViewClicked(object sender, EventArgs e)
        {
            // SupportFragmentManager exists only on FragmentActivity, so other hosts ignore the
            // tap.
            if (this.Activity is not FragmentActivity fragmentActivity)
            {
                return;
            }

            FullScreenAssetImageHelper.OpenFullScreenImage(fragmentActivity.SupportFragmentManager, this.assetImageView);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            if (this.assetImageView != null)
            {
                this.assetImageView.Click -= this.OnAssetImageViewClicked;
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            // Removed before Pause so no toggle reaches a paused presenter.
            this.canCollectSwitch.CheckedChange -= this.OnCanCollectCheckedChange;
            this.presenter.Pause();
        }

        public override async void OnResume()
        {
            base.OnResume();
            this.presenter.Resume();
            // OnResume is async void, and the fragment can be paused while InitView is awaited.
            // The IsResumed check stops the listener being attached after OnPause has run.
            await this.presenter.InitView();
            if (!this.IsResumed)
            {
                return;
            }

            // Removing first ensures exactly one subscription; removing a handler that is not
            // attached does nothing.
            this.canCollectSwitch.CheckedChange -= this.OnCanCollectCheckedChange;
            this.canCollectSwitch.CheckedChange += this.OnCanCollectCheckedChange;
        }

        private void OnCanCollectCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs args)
        {
            if (this.shouldIgnoreCanCollectChanged)
            {
                return;
            }

            // The presenter decides what happens. When it needs a choice, it gets a callback that
            // shows translated actions and returns the selected index.
            this.presenter.OnCanCollectDataChanged(args.IsChecked, (actions, selectedIndex) =>
            {
                this.Context?.ShowOptionsDialogWithAction(actions.Select(x => x.Translate()).ToArray(),
                                                          selectedIndex,
                                                          string.Empty);
            });
        }

        public void SetUserInteractionEnabled(bool enabled)
        {
            this.canCollectSwitch.Enabled = enabled;
        }

        public void SetCanCollectData(bool canCollect)
        {
            // Posted to the UI thread so the presenter can call this from any thread. Nothing
            // happens when the fragment has no activity.
            this.Activity?.RunOnUiThread(() =>
            {
                // Setting Checked raises CheckedChange at once, so the flag must be set first and
                // cleared after. Otherwise the presenter would be told its own value as a user
                // change.
                this.shouldIgnoreCanCollectChanged = true;
                this.canCollectSwitch.Checked = canCollect;
                // Skips the toggle animation so the switch snaps to the new state.
                this.canCollectSwitch.JumpDrawablesToCurrentState();
                this.shouldIgnoreCanCollectChanged = false;
            });
        }

        public void BeginSetCompliance()
        {
            // Replaces the activity's whole content view and records the step as "setCompliance",
            // so Back returns here.
            this.Activity?.SupportFragmentManager
                .BeginTransaction()
                .Replace(Android.Resource.Id.Content, new SetComplianceFragmentWithToolbar())
                .AddToBackStack("setCompliance")
                .Commit();
        }

        public void SetAssetImage(byte[] imageData)
        {
            if (!this.IsAdded)
            {
                return;
            }

            // Decodes the whole byte array; DecodeByteArray returns null for data it cannot
            // decode.
            var bf = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Count());

            this.assetImageView.Visibility = ViewStates.Visible;
            this.assetImageView.SetImageBitmap(bf);
            this.SetImageHeight();
        }

        private void SetImageHeight()
        {
            // Reads the root view's laid-out height at call time, so the result depends on the
            // view having been measured.
            var height = this.View.Height * HeightMultiplier;
            this.assetImageView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)height);
        }

        public void SetComplianceDescription(XString category, XString status)
        {
            if (!this.IsAdded)
            {
                return;
            }

            this.complianceHeaderTextView.Visibility = ViewStates.Visible;
            this.complianceHeaderTextView.Text = TK.Compliance.ComplianceDataCantBeCollected.Translate();
            this.complianceBodyTextView.Visibility = ViewStates.Visible;
            // Shown as "<category> - <status>", each part translated.
            this.complianceBodyTextView.Text = $"{category.Translate()} - {status.Translate()}";
        }

        public void HideComplianceDescription()
        {
            if (!this.IsAdded) return;
            this.complianceHeaderTextView.Visibility = ViewStates.Gone;
            this.complianceBodyTextView.Visibility = ViewStates.Gone;
        }

        public void SetAssetDescription(string description)
        {
            // The description is shown by the hosting PointsActivity; any other host ignores it.
            if (!(this.Context is PointsActivity pointsActivity)) return;

            pointsActivity.SetPointDescription(description);
        }

        public void SetAutomationIds(string assetImageId)
        {
            this.assetImageView.ContentDescription = assetImageId;
        }
    }
}
