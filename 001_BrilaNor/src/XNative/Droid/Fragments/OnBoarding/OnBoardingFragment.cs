/*
 * Shows one onboarding page whose title, message and image name come from the fragment's Arguments
 * under the three key constants. Whoever creates the fragment must put those keys into its
 * arguments bundle.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.ImageView;

namespace BrilaNor.XNative.Droid.Fragments.OnBoarding
{
    public class OnBoardingFragment : BaseFragment
    {
        public const string OnBoardingTitleKey = "onBoardingTitle";
        public const string OnBoardingMessageKey = "onBoardingMessage";
        public const string OnBoardingImageKey = "onBoardingImage";

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_onboard, container, false);
            TextView detailTxt1 = view.FindViewById<TextView>(Resource.Id.txt_title);
            TextView detailTxt2 = view.FindViewById<TextView>(Resource.Id.txt_message);
            ShapeableImageView headImg = view.FindViewById<ShapeableImageView>(Resource.Id.img_onboard);

            detailTxt1.Text = Arguments.GetString(OnBoardingTitleKey);
            detailTxt2.Text = Arguments.GetString(OnBoardingMessageKey);
            // The image argument is a resource name, looked up among this app package's mipmap
            // resources. GetIdentifier returns 0 when no resource has that name.
            headImg.SetImageResource(Resources.GetIdentifier(Arguments.GetString(OnBoardingImageKey), "Mipmap".ToLower(), Activity.PackageName));

            return view;
        }
    }
}
