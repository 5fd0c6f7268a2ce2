/*
 * Opens the devices screen as a modal: it hosts a DevicesFragment in the content root with an
 * IsInModal argument and asks it to finish this activity once a device connects. The up button in
 * the action bar also finishes it, returning to the activity that started it.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments.Sensors;

namespace BrilaNor.XNative.Droid.Activities
{
    [Activity(Label = "SensorsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SensorsActivity : BaseCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            var arguments = new Bundle();
            arguments.PutBoolean("IsInModal", true);

            Title = Core.Utils.TK.Devices.DevicesTitle.Translate();
            SupportFragmentManager
                .BeginTransaction()
                .Replace(Android.Resource.Id.Content, new DevicesFragment { FinishActivityOnDeviceConnected = true, Arguments = arguments })
                .Commit();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // Home is the up arrow enabled in OnCreate; it closes the modal and consumes the
                // event.
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
