/*
 * Binds collected measurement rows for the RecyclerView on the collected-data screen. Each row is
 * one list of view models, and GetItemViewType chooses its layout. A list containing any failed
 * entry becomes a failure row, a list of more than one becomes a quick-collect row, and anything
 * else becomes a single card row. OnCreateViewHolder inflates the matching layout.
 * OnBindViewHolder picks the binding by holder type: a single card goes through CardViewHolder,
 * which shows the value and, when a threshold applies, an alarm icon and a level gauge.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Android.Graphics;
using Java.Lang;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Models;
using System;
using System.Collections.Generic;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Presenters.LiveReading;
using System.Linq;
using BrilaNor.Core.Gauges;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.CustomViewComponents.Gauges;
using AndroidX.Core.Text;

namespace BrilaNor.XNative.Droid.Activities.Routes
{
    /// <summary>
    /// Wraps one measurement card view: value, unit label, alarm icon and gauge. Setup shows or
    /// hides these parts for a CollectedData entry.
    /// </summary>
    public class CardViewHolder
    {
        readonly View view;
        readonly DroidLevelGauge gauge;
        readonly ImageView imageView;
        readonly TextView unitTextView;
        readonly TextView valueTextView;

        public CardViewHolder(View view)
        {
            this.view = view;
            gauge = view.FindViewById<DroidLevelGauge>(Resource.Id.gauge_view);
            imageView = view.FindViewById<ImageView>(Resource.Id.alarm);
            unitTextView = view.FindViewById<TextView>(Resource.Id.unitLabel);
            valueTextView = view.FindViewById<TextView>(Resource.Id.valueLabel);
            // The orientation is set once per inflated card, so reused cards keep left-to-right
            // without resetting it on each bind.
            gauge.CoreGauge.Orientation = CoreLevelGauge.GaugeOrientation.LeftToRight;
        }

        public void Hide()
        {
            view.Visibility = ViewStates.Gone;
        }

        public void Show()
        {
            view.Visibility = ViewStates.Visible;
        }

        public void Setup(CollectedData data)
        {
            // A null entry hides the whole card. SingleOrDefault in the adapter gives null for an
            // empty row list.
            if (data == null)
            {
                view.Visibility = ViewStates.Gone;
                return;
            }

            view.Visibility = ViewStates.Visible;
            unitTextView.Text = data.Title?.Translate();
            valueTextView.Text = data.StringValue;

            // The gauge and alarm icon appear only when a threshold exists and its type is not
            // NONE. Otherwise both are removed from the layout.
            if (data.AlarmThreshold != null && data.AlarmThreshold.Type != Core.Models.Enums.ThresholdType.NONE)
            {
                imageView.SetImageResource(ResourceIdForAlarmStatus(data.AlarmLevel));
                imageView.Visibility = ViewStates.Visible;
                gauge.Visibility = ViewStates.Visible;
                gauge.CoreGauge.MinValue = data.MinGaugeValue;
                gauge.CoreGauge.MaxValue = data.MaxGaugeValue;
                gauge.CoreGauge.AlarmThreshold = data.AlarmThreshold;
                gauge.CoreGauge.GaugeValue = data.NumericValue;
                // Forces a redraw so the gauge shows the new range, threshold and value.
                gauge.Invalidate();
            }
            else
            {
                imageView.Visibility = ViewStates.Gone;
                gauge.Visibility = ViewStates.Gone;
            }
        }


        /// <summary>
        /// Alert maps to level 2 and Danger to level 3. Every other level, including ones added
        /// later, falls back to level 1.
        /// </summary>
        private int ResourceIdForAlarmStatus(ThresholdLevels status)
        {
            switch (status)
            {
                case ThresholdLevels.Alert:
                    return Resource.Drawable.level2Alarm;
                case ThresholdLevels.Danger:
                    return Resource.Drawable.level3Alarm;
                default:
                    return Resource.Drawable.level1Alarm;
            }
        }
    }

    public class CollectedDataAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Row data, one inner list per row. The outer index is the adapter position. Add inserts
        /// into this list, and ItemCount reports 0 while it is null.
        /// </summary>
        public List<List<MeasurementViewModel>> Measurements { get; set; }

        /// <summary>
        /// View type codes returned by GetItemViewType and switched on in OnCreateViewHolder; the
        /// two must stay in sync.
        /// </summary>
        const int FailedMeasurementRow = 0;
        const int QuickCollectRow = 1;
        const int SingleMeasurementRow = 2;

        public void Add(int index, List<MeasurementViewModel> measurements)
        {
            Measurements.Insert(index, measurements);
        }

        public override int ItemCount
        {
            get
            {
                return Measurements?.Count ?? 0;
            }
        }

        public override int GetItemViewType(int position)
        {
            // The failure check runs first, so a three-entry quick-collect list with one failed
            // entry is shown as a failure row, not a quick-collect row.
            if (Measurements[position].Any(m => m.Failed))
            {
                return FailedMeasurementRow;
            }

            // Example: two or more entries give QuickCollectRow, while one entry, or an empty
            // list, gives SingleMeasurementRow.
            if (Measurements[position].Count > 1)
            {
                return QuickCollectRow;
            }
            else
            {
                return SingleMeasurementRow;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var list = Measurements[position];
            // Holders are matched by runtime type, in the order quick-collect, single, failed.
            if (holder is QuickCollectMeasurementViewHolder qCHolder)
            {
                qCHolder.Setup(list);
            }
            else if (holder is MeasurementViewHolder normalHolder)
            {
                // SingleOrDefault() gives null for an empty list, which hides the card. Empty lists land here
                // as single rows.
                var viewModel = list.SingleOrDefault();
                normalHolder.Setup(viewModel);
            }
            else if (holder is FailedMeasurementViewHolder failedHolder)
            {
                // The row shows the title of the first failed entry, and the subtitle is always
                // the generic failed label.
                var viewModel = list.First(m => m.Failed);
                // For failed rows, the failed entry must be a CollectedData.
                failedHolder.Title = ((CollectedData)viewModel).Title.Translate();
                failedHolder.Subtitle = TK.Points.CollectedDataFailedLabel.Translate();
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case QuickCollectRow:
                    return new QuickCollectMeasurementViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.collected_data_row_multiple, parent, false));
                case SingleMeasurementRow:
                    return new MeasurementViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.collected_data_row_single, parent, false));
                case FailedMeasurementRow:
                    return new FailedMeasurementViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.collected_data_row_failed, parent, false));
                default:
                    // Any code other than the three row constants is rejected here.
                    throw new System.ArgumentException($"unknown viewType: {viewType}");
            }
        }
    }

    /// <summary>
    /// Holder for a single-card row; it passes the bound entry to a CardViewHolder on the same
    /// view.
    /// </summary>
    public class MeasurementViewHolder : RecyclerView.ViewHolder
    {
        readonly CardViewHolder innerViewHolder;

        public MeasurementViewHolder(View view) : base(view)
        {
            innerViewHolder = new CardViewHolder(view);
        }

        public void Setup(MeasurementViewModel data)
        {
            innerViewHolder.Setup(data);
        }
    }

    /// <summary>
    /// Holder for a failure row. Title and Subtitle are write-only and set the two labels directly.
    /// </summary>
    public class FailedMeasurementViewHolder : RecyclerView.ViewHolder
    {
        readonly TextView titleLabel;
        readonly TextView subtitleLabel;

        public string Title { set => titleLabel.Text = value; }

        public string Subtitle { set => subtitleLabel.Text = value; }

        public FailedMeasurementViewHolder(View view) : base(view)
        {
            titleLabel = view.FindViewById<TextView>(Resource.Id.failedTitle);
            subtitleLabel = view.FindViewById<TextView>(Resource.Id.failedSubtitle);
        }
    }
}
