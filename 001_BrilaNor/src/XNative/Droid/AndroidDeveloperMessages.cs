/*
 * Builds the platform notices for Android devices. On a device older than Android 8.0 (API level
 * O) the sequence holds one upgrade warning, and on newer devices it is empty.
 */
using System.Collections.Generic;
using Android.OS;
using BrilaNor.Core.Data.Repository;

namespace BrilaNor.XNative.Droid
{
    public class AndroidDeveloperMessages
    {
        public static IEnumerable<DeveloperMessage> Messages()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                yield return new DeveloperMessage()
                {
                    Id = "WarnWillRequireAndroid_8",
                    Message = $"Future versions of BrilaNor will require Android {BuildVersionCodes.O} or newer.",
                    Title = "Upgrade Android"
                };
            }
            // Ends the iterator, so newer devices get an empty sequence rather than null.
            yield break;
        }
    }
}
