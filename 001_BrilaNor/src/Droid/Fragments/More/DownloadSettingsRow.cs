/*
 * Holds the name label and switch found in one inflated settings row, plus the switch handler
 * currently attached to it, so the adapter can detach that handler when the row is rebound.
 */
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using Android.Views;

namespace BrilaNor.Droid.Fragments.More;

public class DownloadSettingsRow : RecyclerView.ViewHolder
    {
        public TextView SettingName { get; private set; }
        public Switch Selected { get; private set; }
        internal EventHandler<CompoundButton.CheckedChangeEventArgs>? CheckedChangeHandler { get; set; }
        public DownloadSettingsRow(View itemView) : base(itemView)
        {
            SettingName = itemView.FindViewById<TextView>(Resource.Id.downloadSettingsRowName);
            Selected = itemView.FindViewById<Switch>(Resource.Id.downloadSettingsRowSwitch);
        }
    }
