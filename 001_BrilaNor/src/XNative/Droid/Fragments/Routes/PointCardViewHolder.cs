/*
 * Caches the point row's views and reports each tap with the current layout position and the
 * support flag set during the latest bind. The adapter supplies the callback and resolves the
 * position to a point.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using BrilaNor.Core.Presenters;

namespace BrilaNor.XNative.Droid.Fragments.Routes
{
    public class PointCardViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Rewritten on every bind, because recycled holders move between points.
        /// </summary>
        public bool IsSupported;
        public readonly View LeftBlock;
        public readonly ImageView AlarmIcon;
        public readonly TextView PointName;
        public readonly ImageView CheckedIcon;
        private readonly Action<int, bool> clickAction;

        public PointCardViewHolder(View view, Action<int, bool> clickAction) : base(view)
        {
            this.LeftBlock = view.FindViewById<View>(Resource.Id.alarm_leftblock);
            this.AlarmIcon = view.FindViewById<ImageView>(Resource.Id.alarm_icon);
            this.PointName = view.FindViewById<TextView>(Resource.Id.point_name);
            this.CheckedIcon = view.FindViewById<ImageView>(Resource.Id.checked_icon);
            this.clickAction = clickAction;

            view.Click += View_Click;
        }

        private void View_Click(object sender, EventArgs e)
        {
            // The position is read when tapped; clickAction may be null, and then nothing is sent.
            this.clickAction?.Invoke(this.LayoutPosition, this.IsSupported);
        }
    }
}
