/*
 * Lists unsynced measurements for debug support, shows their count, lets the user export them and
 * toggles a slow BLE mode through a presenter. The presenter, created with this fragment as its
 * view, is asked to populate when the view is created and on every pull-to-refresh.
 * PopulateMeasurementTable then fills the adapter, updates the count text and picks between a
 * message and the list in a ViewSwitcher. The refresh and export handlers are attached only while
 * the fragment is resumed. The slow BLE switch sends user taps to the presenter, while
 * SetSlowBleEnabled sets its state from the presenter's side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Services.DebugSupport;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments;
using static BrilaNor.Core.Utils.TK.More;

namespace BrilaNor.Droid.Fragments.More;

public class MeasurementSupportAdapter : RecyclerView.Adapter
{
    /// <summary>
    /// Starts empty so ItemCount is 0 before any data arrives. SetUnsyncedMeasurements may replace
    /// it with null, which ItemCount also reads as 0.
    /// </summary>
    IList<UnsyncedMeasurement> unsyncedMeasurements = new List<UnsyncedMeasurement>();

    public override int ItemCount => unsyncedMeasurements?.Count ?? 0;

    public void SetUnsyncedMeasurements(IList<UnsyncedMeasurement> measurements)
    {
        // Stores the caller's list as it is; rows only redraw once the caller calls
        // NotifyDataSetChanged.
        unsyncedMeasurements = measurements;
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        // Holders of any other type are left unbound.
        if (holder is not UnsyncedMeasurementRow row) return;

        row.SupportText.Text = unsyncedMeasurements[position].Description;
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var view = LayoutInflater.FromContext(parent.Context)!
            .Inflate(Resource.Layout.measurement_support_fragment_row, parent, false);

        return new UnsyncedMeasurementRow(view);
    }
}

/// <summary>
/// A RecyclerView row to display an unsynced measurement in debug/support fragment
/// </summary>
public class UnsyncedMeasurementRow : RecyclerView.ViewHolder
{
    public TextView SupportText { get; }

    /// <inheritdoc />
    public UnsyncedMeasurementRow(View itemView) : base(itemView)
    {
        SupportText = itemView.FindViewById<TextView>(Resource.Id.measurement_support_fragment_row_text);
    }
}

public class MeasurementSupportFragment : BaseFragment, IMeasurementSupportView
{
    readonly MeasurementSupportPresenter presenter;
    MeasurementSupportAdapter listAdapter;
    SwipeRefreshLayout swipeRefreshLayout;
    ViewSwitcher viewSwitcher;
    TextView unsyncedCountText;
    Button exportButton;
    TextView slowBleText;
    Switch slowBleSwitch;

    public MeasurementSupportFragment()
    {
        presenter = new MeasurementSupportPresenter(this);
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var view = inflater.Inflate(Resource.Layout.measurement_support_fragment, container, false);
        Title = DebugSupport.Translate();
        swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.measurement_support_swipe_refresh);
        unsyncedCountText =
            view.FindViewById<TextView>(Resource.Id.measurement_support_overview_information);
        exportButton = view.FindViewById<Button>(Resource.Id.export_unsynced_measurements);
        slowBleText = view.FindViewById<TextView>(Resource.Id.measurement_support_slow_ble);
        slowBleSwitch = view.FindViewById<Switch>(Resource.Id.measurement_support_slow_ble_switch);
        // Click fires only on user taps and reads Checked after the toggle, so the presenter gets
        // the new state. Setting Checked in SetSlowBleEnabled does not raise Click, so the
        // presenter's own update does not loop back to it.
        slowBleSwitch.Click += (sender, _) =>
        {
            var switchSender = sender as Android.Widget.Switch;
            var isChecked = switchSender!.Checked;
            presenter.SetSlowBleEnabled(isChecked);
        };

        viewSwitcher = view.FindViewById<ViewSwitcher>(Resource.Id.view_switcher);
        // These fade animations play when PopulateMeasurementTable switches between the empty
        // message and the list.
        viewSwitcher.SetInAnimation(Context, Resource.Animation.abc_fade_in);
        viewSwitcher.SetOutAnimation(Context, Resource.Animation.abc_fade_out);

        var list = view.FindViewById<RecyclerView>(Resource.Id.measurements_recyclerview);
        listAdapter = new MeasurementSupportAdapter();
        list.SetAdapter(listAdapter);
        list.SetLayoutManager(new LinearLayoutManager(container!.Context));

        return view;
    }

    public override async void OnViewCreated(View view, Bundle savedInstanceState)
    {
        base.OnViewCreated(view, savedInstanceState);
        await presenter.Populate();
    }

    public override void OnResume()
    {
        base.OnResume();
        // Handlers are added here and removed in OnPause, so each resume leaves exactly one
        // subscription and nothing is handled while paused.
        swipeRefreshLayout.Refresh += Refresh;
        exportButton.Click += ExportButtonOnClick;
    }

    public override void OnPause()
    {
        base.OnPause();
        swipeRefreshLayout.Refresh -= Refresh;
        exportButton.Click -= ExportButtonOnClick;
    }

    async void ExportButtonOnClick(object _, EventArgs __)
    {
        await presenter.ShareData();
    }

    async void Refresh(object _, EventArgs __)
    {
        await presenter.Populate();
        // The spinner is cleared only after Populate finishes, so it stays visible for the whole
        // reload.
        swipeRefreshLayout.Refreshing = false;
    }

    #region IMeasurementSupportView

    public void PopulateMeasurementTable(IEnumerable<UnsyncedMeasurement> unsyncedMeasurements)
    {
        // Materialised once because the sequence is read four times: for the adapter, for the
        // count and for two Any checks.
        var unsyncedMeasurementsList = unsyncedMeasurements.ToList();
        listAdapter.SetUnsyncedMeasurements(unsyncedMeasurementsList);
        unsyncedCountText.Text =
            $"{NumberOfUnsynced.Translate()}: {unsyncedMeasurementsList.Count}";

        slowBleText.Text = SensorDebugMode.Translate();

        // If we toggled between a message and a list to a state where we find new data, we should switch to the list first.
        if (unsyncedMeasurementsList.Any() && viewSwitcher.CurrentView is TextView)
        {
            viewSwitcher.ShowNext();
        }

        // else if we toggled to a situation where we don't have any data to show, we should show the message.
        if (!unsyncedMeasurementsList.Any() && viewSwitcher.CurrentView is RecyclerView)
        {
            viewSwitcher.ShowPrevious();
        }

        // Runs after the switch so the list rebinds against the list just stored in the adapter.
        listAdapter.NotifyDataSetChanged();
    }

    public void SetSlowBleEnabled(bool enabled)
    {
        slowBleSwitch.Checked = enabled;
    }

    #endregion
}
