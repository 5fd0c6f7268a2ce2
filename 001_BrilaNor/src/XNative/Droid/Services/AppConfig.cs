/*
 * Request codes for photo capture and pick results, and image orientation codes. Values 5 and 7
 * are not defined here.
 */
namespace BrilaNor.XNative.Droid.Services
{
    public static class AppConfig
    {
        public const int REQUEST_PHOTO_CAPTURE = 1;
        public const int REQUEST_PHOTO_PICK = 7;

        public const int ORIENTATION_FLIP_HORIZONTAL = 2;
        public const int ORIENTATION_FLIP_VERTICAL = 4;
        public const int ORIENTATION_NORMAL = 1;
        public const int ORIENTATION_ROTATE_180 = 3;
        public const int ORIENTATION_ROTATE_270 = 8;
        public const int ORIENTATION_ROTATE_90 = 6;
    }
}
