/*
 * Static Android helpers for images and files: reading an image's EXIF orientation as a rotation
 * in degrees, creating temp files that the Java runtime removes when it exits, and deleting a file
 * by its path.
 */
using Android.Graphics;
using Android.Media;
using Orientation = Android.Media.Orientation;
using System.IO;

namespace BrilaNor.XNative.Droid.Services
{
    public static class AndroidFileUtils
	{
		public static int GetImageOrientation(byte[] data)
		{
            using (ExifInterface exif = new ExifInterface(new MemoryStream(data)))
            {
                // A missing orientation tag reads as Undefined, which falls to the default case
                // and gives 0.
                int orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Undefined);

                switch (orientation)
                {
                    case (int)Orientation.Rotate180:
                    case (int)Orientation.FlipVertical:
                        return 180;
                    case (int)Orientation.Rotate90:
                        return 90;
                    case (int)Orientation.Rotate270:
                        return -90;
                    default:
                        return 0;
                }
            }
        }

        public static Java.IO.File CreateTemporaryFile(string fileName, Java.IO.File directory, string suffix)
        {
            // Java requires the prefix (fileName) to be at least three characters long;
            // DeleteOnExit then schedules removal when the VM ends.
            var file = Java.IO.File.CreateTempFile(fileName, suffix, directory);
            file.DeleteOnExit();
            return file;
        }

        public static void DeleteFile(string path)
        {
            var file = new Java.IO.File(path);
            // The bool result is ignored, so a missing file is not reported.
            file.Delete();
            file.Dispose();
        }
    }
}
