/*
 * Binds a list of DeviceViewModel items to RecyclerView rows. Each row shows the serial number
 * with a default or incompatible-firmware marker, the device type, connection progress and a
 * firmware-update notice. Callers replace the whole list through DataSetChanged or refresh a
 * single row through ItemInDataSetChanged. Row taps go to the fragment given to the constructor,
 * which is the one click listener shared by all rows.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Utils;
using BrilaNor.Core.ViewModels;
using BrilaNor.XNative.Droid.Extensions;

namespace BrilaNor.XNative.Droid.Fragments.Sensors
{
    public class DevicesAdapter : RecyclerView.Adapter, IUpdateRecyclerViewAdapter<DeviceViewModel>
    {
        private List<DeviceViewModel> listItems;
        private readonly View.IOnClickListener clickListener;

        public DevicesAdapter(BaseFragment baseFragment)
        {
            listItems = new List<DeviceViewModel>();
            // Every row shares this one listener, so the fragment must work out which row was
            // tapped from the clicked view.
            clickListener = baseFragment;
        }

        /// <summary>
        /// Returns 0 when there are no items.
        /// </summary>
        public override int ItemCount =>listItems?.Count ?? 0;
        
        public void DataSetChanged(List<DeviceViewModel> viewModels)
        {
            // Copies the list so later changes to the caller's list don't alter the rows until the
            // next call; the items themselves are shared, not copied.
            listItems = new List<DeviceViewModel>(viewModels);
            NotifyDataSetChanged();
        }

        public void ItemInDataSetChanged(DeviceViewModel newViewModel)
        {
            // The position comes from IndexOf, so the model passed in must match an entry by
            // Equals, which by default means the same instance.
            var position = listItems.IndexOf(newViewModel);
            NotifyItemChanged(position);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Ignores holders of any other type; this adapter only creates DeviceViewHolder.
            DeviceViewHolder deviceViewHolder = holder as DeviceViewHolder;
            if (deviceViewHolder is null)
            {
                return;
            }

            var item = listItems[position];
            // Default wins over the firmware check: a default device shows its serial with the
            // translated default label in parentheses, even if its firmware is invalid. A
            // non-default device with invalid firmware shows its serial followed by the
            // incompatible-version text.
            deviceViewHolder.SensorName.Text = item.IsDefault ? $"{item.SerialNumber} ({TK.Devices.Default.Translate()})" :
                item.HasValidFirmwareVersion ? item.SerialNumber :
                $"{item.SerialNumber} {TK.Devices.IncompatibleVersion.Translate()}";
            deviceViewHolder.DeviceType.Text = item.DeviceType.Translate();
            deviceViewHolder.SensorName.ContentDescription = item.AutomationId;
            deviceViewHolder.SensorConnectedImage.ContentDescription = item.ConnectedImageAutomationId;
            // Invisible rather than Gone keeps the spinner's space, so the row layout doesn't
            // shift as the connection state changes.
            deviceViewHolder.Spinner.Visibility = item.VmState == DeviceViewModel.State.Connecting ||
                                                  item.VmState == DeviceViewModel.State.Disconnecting
                ? ViewStates.Visible
                : ViewStates.Invisible;
            // The chained assignment gives the connected image and the more icon the same
            // visibility, shown only while connected.
            deviceViewHolder.SensorConnectedImage.Visibility = deviceViewHolder.MoreIcon.Visibility =
                (item.VmState == DeviceViewModel.State.Connected) ? ViewStates.Visible : ViewStates.Invisible;
            // The update notice appears only for a connected device with a newer firmware
            // revision; Gone removes its space otherwise.
            if (item.VmState == DeviceViewModel.State.Connected)
            {
                deviceViewHolder.FirmwareUpdateAvailableText.Visibility = item.NewerMK24FirmwareRevisionExists ? ViewStates.Visible : ViewStates.Gone;
            }
            else
            {
                deviceViewHolder.FirmwareUpdateAvailableText.Visibility = ViewStates.Gone;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.FromContext(parent.Context)
                .Inflate(Resource.Layout.device_item, parent, false);
            var viewHolder = new DeviceViewHolder(view);
            // The listener is set once per created holder, and recycled holders keep it, so
            // OnBindViewHolder never has to set it again.
            viewHolder.ItemView.SetOnClickListener(clickListener);
            return viewHolder;
        }

        class DeviceViewHolder : RecyclerView.ViewHolder
        {
            public readonly ProgressBar Spinner;
            public readonly ImageView SensorConnectedImage;
            public readonly TextView SensorName;
            public readonly TextView DeviceType;
            public readonly ImageView MoreIcon;
            public readonly TextView FirmwareUpdateAvailableText;

            public DeviceViewHolder(View view) : base(view)
            {
                Spinner = view.FindViewById<ProgressBar>(Resource.Id.sensor_spinner);
                SensorConnectedImage = view.FindViewById<ImageView>(Resource.Id.sensor_connecteded);
                SensorName = view.FindViewById<TextView>(Resource.Id.sensor_name);
                DeviceType = view.FindViewById<TextView>(Resource.Id.device_type);
                MoreIcon = view.FindViewById<ImageView>(Resource.Id.sensor_more);
                FirmwareUpdateAvailableText = view.FindViewById<TextView>(Resource.Id.firmwareUpdateAvailableText);
            }
        }
    }
}
