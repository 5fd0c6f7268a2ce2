/*
 * Shows a list of summary measurements and lets the user save them. The fragment builds a
 * presenter and gives it itself as the view. Each resume awaits the presenter's Populate.
 * SetSummary and ShowMeasurementsSavedPopup are the view entry points that fill the list and
 * confirm a save. The save button forwards to the presenter, and either button in the confirmation
 * popup closes the hosting points activity. The adapter binds each item's name, attachment icon,
 * skipped label and alarm icon into a row view holder.
 */
using System.Linq;

namespace BrilaNor.XNative.Droid.Fragments.Routes.PointContainers;

using System.Collections.Generic;
using Android.Graphics;
using Core.Presenters.Hierarchy;
using Core.Utils;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Extensions;
using Viewholders;

public class HierarchySummaryFragment : BaseFragment, IHierarchySummaryView
{
    private readonly HierarchySummaryPresenter presenter;
    private readonly HierarchySummaryAdapter hierarchySummaryAdapter;
    private PopupWindow? measurementsSavedPopup;

    public HierarchySummaryFragment()
    {
        this.presenter = new HierarchySummaryPresenter(this);
        this.hierarchySummaryAdapter = new HierarchySummaryAdapter();
    }

    public override async void OnResume()
    {
        base.OnResume();

        // Runs on every resume, so the list is requested again each time the fragment comes back
        // to the foreground.
        await this.presenter.Populate();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // The field is null when no popup was ever shown, so the call is skipped then.
        this.measurementsSavedPopup?.Dismiss();
    }

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        View view = inflater.Inflate(
            Resource.Layout.FragmentHierarchySummary,
            container,
            false
        )!;

        var route = view.FindViewById<RecyclerView>(Resource.Id.fragment_summary_recyclerview)!;
        route.SetAdapter(this.hierarchySummaryAdapter);
        route.SetLayoutManager(new LinearLayoutManager(view.Context));

        var saveButton = view.FindViewById<Button>(Resource.Id.saveButton)!;
        saveButton.Click += (sender, args) =>
        {
            this.presenter.OnSaveTapped();
        };

        var pointsActivity = (this.Activity as Activities.Routes.PointsActivity);
        // Passes null as the point description to the hosting activity; when the host is not a
        // PointsActivity the cast gives null and nothing is called.
        pointsActivity?.SetPointDescription(null);

        return view;
    }

    public void SetSummary(List<SummaryMeasurement> measurements)
    {
        // The adapter keeps the given list itself rather than a copy, and NotifyDataSetChanged
        // rebinds every visible row.
        this.hierarchySummaryAdapter.SummaryItems = measurements;
        this.hierarchySummaryAdapter.NotifyDataSetChanged();
    }

    public void ShowMeasurementsSavedPopup()
    {
        View popupMessageView = this.LayoutInflater.Inflate(Resource.Layout.PopupMeasurementsSaved, null, false)!;

        var okButton = popupMessageView.FindViewById<Button>(Resource.Id.popupOkButton)!;
        okButton.Text = TK.OKButtonTitle.Translate();
        okButton.Click += (sender, args) =>
        {
            this.Close();
        };

        popupMessageView.FindViewById<ImageButton>(Resource.Id.ibClose)!.Click += (sender, args) =>
        {
            this.Close();
        };

        // The popup fills the screen and is focusable; anchoring on this.View means it can only be
        // shown after the fragment's view exists.
        this.measurementsSavedPopup = new PopupWindow(popupMessageView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, true);
        this.measurementsSavedPopup.ShowAtLocation(this.View, GravityFlags.Center, 0, 0);
    }

    public void Close()
    {
        (this.Activity as Activities.Routes.PointsActivity)?.Close();
    }
}

public class HierarchySummaryAdapter : RecyclerView.Adapter
{
    public List<SummaryMeasurement> SummaryItems { get; set; } = [];

    public override int ItemCount => this.SummaryItems.Count();

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        // The cast assumes every holder comes from OnCreateViewHolder below, which only creates
        // HierarchySummaryViewHolder.
        var viewholder = holder as HierarchySummaryViewHolder;

        var item = this.SummaryItems[position];

        viewholder.NameTextView.Text = item.Name;

        viewholder.AttachmentImageView.Visibility = item.HasAttachments ? ViewStates.Visible : ViewStates.Gone;

        viewholder.SkippedTextView.Visibility = item.Skipped ? ViewStates.Visible : ViewStates.Gone;

        viewholder.SetAlarmIcon(item.AlarmStatus);
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        // attachToRoot is false because the RecyclerView attaches the row itself.
        var view = LayoutInflater.From(parent.Context)!.Inflate(Resource.Layout.ListItemHierarchySummary, parent, false)!;

        return new HierarchySummaryViewHolder(view);
    }
}
