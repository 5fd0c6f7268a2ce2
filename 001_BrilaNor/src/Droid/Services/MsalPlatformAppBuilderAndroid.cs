/*
 * Sets up an MSAL client builder on Android to use the app's current activity as the parent for
 * sign-in screens.
 */
using Android.App;
using Microsoft.Identity.Client;
using BrilaNor.Core.Services;
using Microsoft.Maui.ApplicationModel;

namespace BrilaNor.Droid.Services
{
    public class MsalPlatformAppBuilderAndroid : IMsalPlatformAppBuilder
    {
        public PublicClientApplicationBuilder WithPlatformSetup(PublicClientApplicationBuilder builder)
        {
            // The lambda is evaluated when MSAL asks for it, so it returns the activity current at
            // that moment.
            return builder.WithParentActivityOrWindow(() => Platform.CurrentActivity);
        }
    }
}
