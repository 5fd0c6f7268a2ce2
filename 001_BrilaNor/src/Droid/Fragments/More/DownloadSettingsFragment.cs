/*
 * Shows the download settings as a list, hands setting changes to a presenter and redraws when it
 * is given a new item list. The presenter is built in the constructor with this fragment as its
 * view. OnCreateView wires the list and adapter, then OnViewCreated asks the presenter to
 * populate, and OnUpdateView swaps in the items it receives. A setting change reaches the
 * presenter in one of two ways: through the adapter's SettingChangedAction, or through OnClick,
 * which maps a tapped row back to its item.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments;
using View = Android.Views.View;
using static BrilaNor.Core.Utils.TK.More;

namespace BrilaNor.Droid.Fragments.More;

public class DownloadSettingsFragment : BaseFragment, IDownloadSettingsView
{
    readonly DownloadSettingsPresenter presenter;
    RecyclerView recyclerView;
    DownloadSettingsAdapter adapter;

    public DownloadSettingsFragment()
    {
        presenter = new DownloadSettingsPresenter(this);
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var view = inflater.Inflate(Resource.Layout.download_settings_fragment, container, false);

        // Title
        Title = DownloadSettingsTitle.Translate();

        // Configure the recyclerview for settings
        recyclerView = view.FindViewById<RecyclerView>(Resource.Id.download_settings_fragment_recyclerview);
        adapter = new DownloadSettingsAdapter(this);
        adapter.SettingChangedAction += async item => { await presenter.SettingChanged(item); };
        recyclerView.SetAdapter(adapter);
        // The null-forgiving container assumes the fragment is inflated into a parent view; a null
        // container would throw here.
        recyclerView.SetLayoutManager(new LinearLayoutManager(container!.Context));
        recyclerView.NestedScrollingEnabled = false;
        recyclerView.OverScrollMode = OverScrollMode.Never;

        // Configure the description that relates to the media source
        var downloadMediaSourceDescription = view.FindViewById<TextView>(Resource.Id.download_settings_description);
        downloadMediaSourceDescription.Text = DownloadSettingsDescription.Translate();

        return view;
    }

    public override async void OnViewCreated(View view, Bundle savedInstanceState)
    {
        base.OnViewCreated(view, savedInstanceState);

        // get data
        await presenter.Populate();
    }

    public override async void OnClick(View v)
    {
        // The position is null only while recyclerView is still unset. Otherwise it is used
        // directly as an index into adapter.Items, so Items must line up with the rows on screen.
        var position = recyclerView?.GetChildLayoutPosition(v);
        if (position != null)
        {
            var i = (int)position;
            var selectedItem = adapter.Items[i];
            await presenter.SettingChanged(selectedItem);
        }
    }

    #region IDownloadSettingsView

    public void OnUpdateView(List<DownloadSettingsItem> items)
    {
        // The whole list is replaced and NotifyDataSetChanged rebinds every row; there is no
        // per-item diffing.
        adapter.Items = items;
        adapter.NotifyDataSetChanged();
    }

    #endregion
}
