/*
 * View holder for a quick-collect row with three measurement cards, filled by position from a
 * list. Index 0 goes to velocity, 1 to e3 and 2 to temperature. The first two cards keep their
 * previous content when their entry is missing. The temperature card and the divider before it are
 * shown or hidden depending on whether a third entry exists.
 */
using System.Collections.Generic;
using System.Linq;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using BrilaNor.Core.Presenters;

namespace BrilaNor.XNative.Droid.Activities.Routes
{
    public class QuickCollectMeasurementViewHolder : RecyclerView.ViewHolder
    {
        private readonly CardViewHolder velocityView;
        private readonly CardViewHolder e3View;
		private readonly CardViewHolder temperatureView;
		private readonly View secondDivider;

        public QuickCollectMeasurementViewHolder(View view) : base(view)
        {
            velocityView = new CardViewHolder(view.FindViewById(Resource.Id.qcVelocityView));
            e3View = new CardViewHolder(view.FindViewById(Resource.Id.qce3View));
            temperatureView = new CardViewHolder(view.FindViewById(Resource.Id.qcTemperatureView));
			secondDivider = view.FindViewById(Resource.Id.secondDivider);
		}

        public void Setup(List<MeasurementViewModel> datas)
        {
            // ElementAtOrDefault returns null past the end of the list. A two-item list therefore
            // sets the first two cards and hides temperature, and a null entry is skipped in the
            // same way.
            var velocityData = datas.ElementAtOrDefault(0);
            if (velocityData != null)
            {
                velocityView.Setup(velocityData);
			}

            var e3Data = datas.ElementAtOrDefault(1);
            if (e3Data != null)
			{
                e3View.Setup(e3Data);
			}

            var temperatureData = datas.ElementAtOrDefault(2);
			if (temperatureData != null)
			{
                temperatureView.Setup(temperatureData);
                SetTemperatureCardVisible(true);
                return;
			}
            SetTemperatureCardVisible(false);
		}

		private void SetTemperatureCardVisible(bool visible)
		{
			if (visible)
			{
				temperatureView.Show();
				secondDivider.Visibility = ViewStates.Visible;
				return;
			}
			temperatureView.Hide();
			// Gone, not Invisible, so the hidden divider takes up no space in the layout.
			secondDivider.Visibility = ViewStates.Gone;
		}
	}
}
