/*
 * Binds a list of settings items to recycled rows, each showing a translated title and a switch;
 * flipping a switch writes the new state back into its item and passes that item to
 * SettingChangedAction. OnCreateViewHolder inflates the row layout and wraps it in a
 * DownloadSettingsRow. OnBindViewHolder stores each row's current switch handler on the row
 * itself. A null Items list counts as zero rows.
 */
using BrilaNor.Core.Models;
using BrilaNor.XNative.Droid.Extensions;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;

namespace BrilaNor.Droid.Fragments.More;

public class DownloadSettingsAdapter : RecyclerView.Adapter
    {
        private readonly View.IOnClickListener clickListener;
        public List<DownloadSettingsItem> Items { get; set; }

        public Action<DownloadSettingsItem> SettingChangedAction { get; set; }

        public DownloadSettingsAdapter(View.IOnClickListener onClickListener) 
        {
            this.clickListener = onClickListener;    
        }

        public override int ItemCount => Items?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            DownloadSettingsRow itemHolder = holder as DownloadSettingsRow;

            if (itemHolder != null) 
            {
                var item = Items[position];
                itemHolder.SettingName.Text = item.Title.Translate();
                // Detaching the handler left from the row's previous item keeps that item's
                // handler from firing on the next assignment and stops handlers piling up on
                // reuse.
                if (itemHolder.CheckedChangeHandler != null)
                    itemHolder.Selected.CheckedChange -= itemHolder.CheckedChangeHandler;
                // The state is set before the new handler is attached, so binding itself never
                // calls SettingChangedAction.
                itemHolder.Selected.Checked = item.Selected;

                itemHolder.CheckedChangeHandler = (s, a) => 
                {
                    item.Selected = (s as Switch)?.Checked == true;
                    SettingChangedAction?.Invoke(item);
                    };
                itemHolder.Selected.CheckedChange += itemHolder.CheckedChangeHandler;
                itemHolder.ItemView.SetOnClickListener(clickListener);  
            }
        }
    
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View row = LayoutInflater.FromContext(parent.Context)
                .Inflate(Resource.Layout.download_settings_cell, parent, false);
            return new DownloadSettingsRow(row);
        }
    }
