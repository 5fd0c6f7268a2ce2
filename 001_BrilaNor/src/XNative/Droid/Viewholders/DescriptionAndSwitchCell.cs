/*
 * Recycler cell with a label and a switch; each checked change is forwarded to OnSwitchChanged.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace BrilaNor.XNative.Droid.Viewholders
{
    public class DescriptionAndSwitchCell : RecyclerView.ViewHolder
    {
        public readonly TextView TextLabel;
        public readonly Switch Switch;

        public Action<bool> OnSwitchChanged;

        public static DescriptionAndSwitchCell Create(ViewGroup parent)
        {
            return new DescriptionAndSwitchCell(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.cell_description_and_switch, parent, false));
        }

        private DescriptionAndSwitchCell(View parent) : base(parent)
        {
            TextLabel = ItemView.FindViewById<TextView>(Resource.Id.textview);
            Switch = ItemView.FindViewById<Switch>(Resource.Id.switchView);

            // Subscribed once, in the constructor. The handler reads OnSwitchChanged at every
            // event, so a handler reassigned on rebind takes effect.
            Switch.CheckedChange += Switch_CheckedChange;
        }

        private void Switch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            OnSwitchChanged?.Invoke(e.IsChecked);
        }

        /// <summary>
        /// Android raises CheckedChange whenever the state actually changes. This call therefore
        /// also triggers OnSwitchChanged if a handler is already set.
        /// </summary>
        public void SetChecked(bool isChecked)
        {
            Switch.Checked = isChecked;
        }
    }
}
