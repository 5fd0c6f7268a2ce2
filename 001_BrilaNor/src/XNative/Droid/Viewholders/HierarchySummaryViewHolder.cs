/*
 * Holds the views of a hierarchy summary row. SetAlarmIcon picks the alarm icon and status bar
 * color for a status, or hides the alarm area when the status has no icon.
 */
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Models.Enums;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid.Viewholders
{
    public class HierarchySummaryViewHolder : RecyclerView.ViewHolder
    {
        ImageView AlertStatusImageView { get; set; }
        public TextView NameTextView { get; set; }
        public ImageView AttachmentImageView { get; set; }
        public TextView SkippedTextView { get; set; }
        View AlarmColorView { get; }
        View AlarmWrapperView { get;}

        public HierarchySummaryViewHolder(View itemView) : base(itemView)
        {
            AlertStatusImageView = itemView.FindViewById<ImageView>(Resource.Id.alarmImage);
            NameTextView = itemView.FindViewById<TextView>(Resource.Id.nameTextView);
            AttachmentImageView = itemView.FindViewById<ImageView>(Resource.Id.attachmentImageView);
            SkippedTextView = itemView.FindViewById<TextView>(Resource.Id.skippedTextView);
            AlarmColorView = itemView.FindViewById<View>(Resource.Id.summaryStatusBar);
            AlarmWrapperView = itemView.FindViewById<View>(Resource.Id.alarmWrapper);
        }

        /// <summary>
        /// Icon and color both come from AlarmIconUtils. A null icon, which any status other than
        /// GOOD, DANGER or ALERT produces, hides the wrapper. Both branches set visibility, so a
        /// recycled row that was hidden shows again when rebound with a status that has an icon.
        /// </summary>
        public void SetAlarmIcon(AlarmStatus alarmStatus)
        {
            var alarmIcon = AlarmIconUtils.AlarmIconByStatus(ItemView.Context, alarmStatus);

            if (alarmIcon != null)
            {
                AlertStatusImageView.SetImageDrawable(alarmIcon);
                AlarmColorView.SetBackgroundColor(AlarmIconUtils.ColorByAlarmStatus(alarmStatus));
                AlarmWrapperView.Visibility = ViewStates.Visible;
            }
            else
            {
                AlarmWrapperView.Visibility = ViewStates.Gone;
            }
        }
    }
}
