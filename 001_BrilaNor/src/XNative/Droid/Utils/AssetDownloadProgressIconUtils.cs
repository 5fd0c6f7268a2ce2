/*
 * Turns a fractional progress value into one of 21 icon resources, one for each five percent, with
 * one set for downloads and one for uploads. Both methods snap the value the same way: scale it to
 * a percentage, divide by five, round to the nearest whole step and multiply back. The switch
 * therefore only has to match multiples of five.
 */
namespace BrilaNor.XNative.Droid.Utils
{
    public static class AssetDownloadProgressIconUtils
    {
        /// <summary>
        /// Expects progress as a fraction, with 0 meaning none and 1 meaning complete. For 0.37: 37
        /// / 5.0 = 7.4, which rounds to 7, giving step 35 and progress_35.
        /// </summary>
        public static int IconForProgress(float progress)
        {
            // Math.Round sends halves to the even neighbour. For 0.125: 12.5 / 5.0 = 2.5, which
            // rounds to 2, so the step is 10 rather than 15.
            var step = (int)Math.Round(progress * 100 / 5.0) * 5;
            switch (step)
            {
                case 0:
                    return Resource.Mipmap.progress_0;
                case 5: 
                    return Resource.Mipmap.progress_5;
                case 10: 
                    return Resource.Mipmap.progress_10;
                case 15: 
                    return Resource.Mipmap.progress_15;
                case 20: 
                    return Resource.Mipmap.progress_20;
                case 25: 
                    return Resource.Mipmap.progress_25;
                case 30: 
                    return Resource.Mipmap.progress_30;
                case 35: 
                    return Resource.Mipmap.progress_35;
                case 40: 
                    return Resource.Mipmap.progress_40;
                case 45: 
                    return Resource.Mipmap.progress_45;
                case 50: 
                    return Resource.Mipmap.progress_50;
                case 55: 
                    return Resource.Mipmap.progress_55;
                case 60: 
                    return Resource.Mipmap.progress_60;
                case 65: 
                    return Resource.Mipmap.progress_65;
                case 70: 
                    return Resource.Mipmap.progress_70;
                case 75: 
                    return Resource.Mipmap.progress_75;
                case 80: 
                    return Resource.Mipmap.progress_80;
                case 85: 
                    return Resource.Mipmap.progress_85;
                case 90: 
                    return Resource.Mipmap.progress_90;
                case 95: 
                    return Resource.Mipmap.progress_95;
                // Catches every step that is not a listed multiple. That covers step 100 and
                // above, which includes progress from about 0.975 up and any value over 1. It also
                // covers negative steps, which appear once progress drops below about -0.025. All
                // of these show the full icon.
                default:
                    return Resource.Mipmap.progress_100;
            }
        }

        /// <summary>
        /// Uses the same snapping as IconForProgress but returns the upload icon set. For 0.5 the
        /// step is 50, so upload_progress_50 is returned.
        /// </summary>
        public static int IconForUploadProgress(float progress)
        {
            var step = (int)Math.Round(progress * 100 / 5.0) * 5;
            switch (step)
            {
                case 0:
                    return Resource.Mipmap.upload_progress_0;
                case 5:
                    return Resource.Mipmap.upload_progress_5;
                case 10:
                    return Resource.Mipmap.upload_progress_10;
                case 15:
                    return Resource.Mipmap.upload_progress_15;
                case 20:
                    return Resource.Mipmap.upload_progress_20;
                case 25:
                    return Resource.Mipmap.upload_progress_25;
                case 30:
                    return Resource.Mipmap.upload_progress_30;
                case 35:
                    return Resource.Mipmap.upload_progress_35;
                case 40:
                    return Resource.Mipmap.upload_progress_40;
                case 45:
                    return Resource.Mipmap.upload_progress_45;
                case 50:
                    return Resource.Mipmap.upload_progress_50;
                case 55:
                    return Resource.Mipmap.upload_progress_55;
                case 60:
                    return Resource.Mipmap.upload_progress_60;
                case 65:
                    return Resource.Mipmap.upload_progress_65;
                case 70:
                    return Resource.Mipmap.upload_progress_70;
                case 75:
                    return Resource.Mipmap.upload_progress_75;
                case 80:
                    return Resource.Mipmap.upload_progress_80;
                case 85:
                    return Resource.Mipmap.upload_progress_85;
                case 90:
                    return Resource.Mipmap.upload_progress_90;
                case 95:
                    return Resource.Mipmap.upload_progress_95;
                // As in the download mapping, steps of 100 or more and negative steps all land
                // here.
                default:
                    return Resource.Mipmap.upload_progress_100;
            }
        }
    }
}
