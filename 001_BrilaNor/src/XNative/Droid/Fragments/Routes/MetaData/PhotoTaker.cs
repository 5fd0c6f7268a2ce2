/*
 * Turns a picked or captured image into JPEG bytes small enough to store, while keeping a fixed
 * set of EXIF tags. GetJpegData reads the file three times. The first pass reads only the bounds,
 * to choose a power-of-two sample size against a 1300 by 1300 limit. The second is a downsampled
 * decode, and the third reads the EXIF. It then compresses to a temporary JPEG, writes the EXIF
 * back and returns that file's bytes. GetImageDataScaledDownIfNeeded returns the original bytes
 * unless the input is a JPEG that PhotoHelpers says needs scaling. In that case it rescales,
 * recompresses and restores the EXIF the same way.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using AndroidX.ExifInterface.Media;
using Java.IO;
using Foundation;
using File = Java.IO.File;
using Context = Android.Content.Context;
using Android;
using Microsoft.Maui.Storage;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using Stream = System.IO.Stream;
using BrilaNor.XNative.Droid.Services;

namespace BrilaNor.XNative.Droid.Fragments.Routes.MetaData
{
    /// <summary>
    /// Pixel size read from an image header without decoding its pixels.
    /// </summary>
    public struct PhotoDimensions
    {
        public int Width { get; init; }
        public int Height { get; init; }
    }

    public class PhotoHelper
    {
        private readonly ILogger logger;

        public PhotoHelper()
        {
            logger = CoreIocContainer.Resolve<ILogger>();
        }

        public async Task<byte[]?> GetJpegData(FileResult fileResult)
        {
            // Each stage opens its own stream because each decode or EXIF read consumes the stream
            // it is given.
            await using (var stream = await fileResult.OpenReadAsync().ConfigureAwait(false))
            {
                // Calculate options
                var metaData = await GetMetadata(stream).ConfigureAwait(false);
                // The same 1300 limit applies to width and height. CalculateSampleSize explains
                // how the factor is chosen.
                var sampleSize = CalculateSampleSize(metaData.Width, metaData.Height, 1300, 1300);
                var bitmapOptions = new BitmapFactory.Options()
                {
                    InSampleSize = sampleSize
                };

                // Create bitmap
                await using var photoStream = await fileResult.OpenReadAsync().ConfigureAwait(false);
                var photo = await BitmapFactory.DecodeStreamAsync(photoStream, null, bitmapOptions).ConfigureAwait(false);
                if (photo == null)
                {
                    logger.WithParam("file", fileResult.FullPath).Error("bitmap was null from file");
                    return null;
                }

                // Copy Exif bits from source
                await using var exifStream = await fileResult.OpenReadAsync().ConfigureAwait(false);
                var exifData = ReadExifData(exifStream);

                // Save the scaled bitmap
                var tempJpgFilename = CreateFile(System.Guid.NewGuid().ToString()).Path;
                await using (var fs = new System.IO.FileStream(tempJpgFilename, System.IO.FileMode.Create))
                {
                    // Quality is 70 out of 100, the same value GetImageDataScaledDownIfNeeded
                    // uses.
                    await photo.CompressAsync(Bitmap.CompressFormat.Jpeg, 70, fs).ConfigureAwait(false);
                }

                // Data was lost when creating bitmap, rewrite from source
                WriteExifData(tempJpgFilename, exifData, logger);

                // Get file as byte[]
                byte[] jpgFileBytes;
                await using (var fs = new System.IO.FileStream(tempJpgFilename, System.IO.FileMode.Open))
                {
                    jpgFileBytes = new byte[fs.Length];
                    fs.Read(jpgFileBytes, 0, (int)fs.Length);
                }

                // Cleanup
                AndroidFileUtils.DeleteFile(fileResult.FullPath);

                return jpgFileBytes;
            }
        }

        private static async Task<PhotoDimensions> GetMetadata(Stream fileStream)
        {
            var options = new BitmapFactory.Options()
            {
                InJustDecodeBounds = true
            };
            // With InJustDecodeBounds set, no bitmap is allocated. The decode only fills OutWidth
            // and OutHeight.
            await BitmapFactory.DecodeStreamAsync(fileStream, null, options);

            return new PhotoDimensions { Width = options.OutWidth, Height = options.OutHeight };
        }

        private static int CalculateSampleSize(int imageWidth, int imageHeight, int maxWidth, int maxHeight)
        {
            // Calculate sample size to avoid out of memory exceptions.
            // Rough guess to get better performance for larger images.
            int sampleSize = 1;
            if (imageHeight > maxHeight || imageWidth > maxWidth)
            {
                // The loop keeps doubling only while both reduced sides stay at or above their
                // limits. For example, 4000 by 3000 goes from 1 to 2 (2000 by 1500), then to 4
                // (1000 by 750), and stops. An image of 1000 by 2000 stays at 1 because its width
                // is already under 1300.
                while ((imageHeight / sampleSize) >= maxHeight && (imageWidth / sampleSize) >= maxWidth)
                {
                    sampleSize *= 2;
                }
            }

            return sampleSize;
        }

        private static File CreateFile(string fileName)
        {
            var storageDir = new File(System.IO.Path.GetTempPath());
            var image = AndroidFileUtils.CreateTemporaryFile(fileName, storageDir, ".jpg");
            return image;
        }

        private static File CreateTempFile(string fileExtension)
        {
            var storageDir = new File(System.IO.Path.GetTempPath());
            return AndroidFileUtils.CreateTemporaryFile(new System.Guid().ToString(), storageDir, fileExtension);
        }

        /// <summary>
        /// Copies only the tags in MigratedExifAttributes that the source actually has, so tags it
        /// lacks are never written.
        /// </summary>
        private static Dictionary<string, string?> ReadExifData(Stream stream)
        {
            var sourceExif = new ExifInterface(stream);
            return MigratedExifAttributes.Aggregate(new Dictionary<string, string?>(),
                (res, attribute) =>
                {
                    var value = sourceExif.GetAttribute(attribute);
                    if (value != null) res[attribute] = value;
                    return res;
                }
            );
        }

        /// <summary>
        /// Failures are swallowed and are logged only when a logger is passed, so the caller still
        /// gets its JPEG without the copied tags.
        /// </summary>
        private static void WriteExifData(string filename, Dictionary<string, string?> data, ILogger? logger = null)
        {
            try
            {
                var exif = new ExifInterface(filename);
                foreach (var attribute in data.Keys)
                {
                    exif.SetAttribute(attribute, data[attribute]);
                }

                // SaveAttributes rewrites the file on disk with the new tag values.
                exif.SaveAttributes();
            }
            catch (System.Exception e)
            {
                logger?.Error(e, "Could not write EXIF: " + e.Message);
            }
        }

        public static async Task<(byte[]?, string)> GetImageDataScaledDownIfNeeded(FileResult fileResult)
        {
            using (var stream = await fileResult.OpenReadAsync())
            {
                // BitmapOpts decodes at a quarter of the width and height, using RGB565 pixels,
                // and CalculateImageSize receives those reduced sizes.
                var bitmap = await BitmapFactory.DecodeStreamAsync(stream, null, BitmapOpts);
                if (bitmap == null)
                {
                    // An undecodable image yields null bytes but still reports the file's content
                    // type.
                    return (null, fileResult.ContentType);
                }

                var (needsScaling, width, height) = PhotoHelpers.CalculateImageSize(bitmap.Width, bitmap.Height);
                // Non-JPEG files, and images that need no scaling, are returned as their original
                // bytes. The stream is rewound because the decode has already read it.
                if (fileResult.ContentType != "image/jpeg" || !needsScaling)
                {
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    var bytes = new byte[stream.Length];
                    await stream.ReadAsync(bytes);
                    return (bytes, fileResult.ContentType);
                }

                stream.Seek(0, System.IO.SeekOrigin.Begin);
                // The EXIF is read from the rewound original stream before the bitmap is replaced
                // by its scaled copy.
                var exifData = ReadExifData(stream);
                bitmap = Bitmap.CreateScaledBitmap(bitmap, width, height, true);
                var tmpFile = CreateTempFile("jpg");
                await using (var fileStream = new System.IO.FileStream(tmpFile.Path, System.IO.FileMode.Create))
                {
                    await bitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, 70, fileStream);
                }

                WriteExifData(tmpFile.Path, exifData);

                await using (var scaledFileStream = new System.IO.FileStream(tmpFile.Path, System.IO.FileMode.Open))
                {
                    var scaledBytes = new byte[scaledFileStream.Length];
                    await scaledFileStream.ReadAsync(scaledBytes, 0, (int)scaledFileStream.Length);
                    AndroidFileUtils.DeleteFile(tmpFile.Path);
                    // The content type is always reported as image/jpeg here, because the scaled
                    // copy was compressed as JPEG.
                    return (scaledBytes, "image/jpeg");
                }
            }
        }

        /// <summary>
        /// Names of the EXIF tags copied from source to output. Orientation is among them, so
        /// rotation information survives recompression.
        /// </summary>
        private static readonly List<string> MigratedExifAttributes = new List<string>()
        {
            "Orientation",
            "ApertureValue",
            "BrightnessValue",
            "ColorSpace",
            "Compression",
            "Contrast",
            "DateTime",
            "DigitalZoomRatio",
            "ExifVersion",
            "ExposureBiasValue",
            "ExposureIndex",
            "ExposureMode",
            "ExposureProgram",
            "ExposureTime",
            "Flash",
            "FlashEnergy",
            "FocalLength",
            "GPSLatitude",
            "GPSLongitude",
            "ImageWidth",
            "ImageDescription",
            "ImageLength",
            "Model",
            "PixelXDimension",
            "PixelYDimension",
            "WhiteBalance",
            "XResolution",
            "YResolution"
        };

        /// <summary>
        /// Shared static decode options: downsample by 4 in each dimension and store pixels as
        /// 16-bit RGB565 to cut memory use.
        /// </summary>
        private static readonly BitmapFactory.Options BitmapOpts = new BitmapFactory.Options()
        {
            InSampleSize = 4,
            InPreferredConfig = Bitmap.Config.Rgb565
        };
    }
}
