/*
 * Reuses SetComplianceFragment with a layout that adds a toolbar, which shows the title in white
 * on the primary colour and closes by popping the activity's fragment back stack.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Foundation;
using BrilaNor.Droid.Utils;

namespace BrilaNor.XNative.Droid.Fragments.Routes
{
    public class SetComplianceFragmentWithToolbar : SetComplianceFragment
    {
        private Toolbar toolbar;

        /// <summary>
        /// The replacement layout must keep every id the base class looks up, plus fragmentToolbar.
        /// </summary>
        protected override int Layout => Resource.Layout.fragment_set_compliance_with_toolbar;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            this.toolbar = view.FindViewById<Toolbar>(Resource.Id.fragmentToolbar);
            toolbar.SetBackgroundColor(Colors.Primary600CALNORABlue.ToNativeColor());
            toolbar.SetTitleTextColor(Android.Graphics.Color.White);

            return view;
        }

        /// <summary>
        /// Requires OnCreateView to have run first, since that is where toolbar is assigned.
        /// </summary>
        public override void SetTitle(string title)
        {
            toolbar.Title = title;
        }

        public override void Close()
        {
            Activity?.SupportFragmentManager.PopBackStack();
        }
    }
}
