// Stands in for Microsoft.Maui.Essentials on non-Android builds (its net10.0 assembly throws
// NotImplementedInReferenceAssemblyException off-device): the photo picker. The host has a camera
// (the Android stand-in's PackageManager says so) that takes blank photos, and no picker screen.
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Media;

public static class MediaPicker
{
    public static bool IsCaptureSupported => true;

    /// <summary>Returns null, as when the user closes the picker without choosing.</summary>
    public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);

    /// <summary>A photo taken at once: a blank 8 x 8 JPEG in a new file of the app's data folder.</summary>
    public static async Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
    {
        var path = Path.Combine(FileSystem.AppDataDirectory, Guid.NewGuid().ToString("N") + ".jpg");
        await File.WriteAllBytesAsync(path, Convert.FromBase64String(BlankJpeg));
        return new FileResult(path, "image/jpeg");
    }

    const string BlankJpeg = "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDABALDA4MChAODQ4SERATGCgaGBYWGDEjJR0oOjM9PDkzODdASFxOQERXRTc4UG1RV19iZ2hnPk1xeXBkeFxlZ2P/2wBDARESEhgVGC8aGi9jQjhCY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2P/wAARCAAIAAgDASIAAhEBAxEB/8QAFQABAQAAAAAAAAAAAAAAAAAAAAf/xAAUEAEAAAAAAAAAAAAAAAAAAAAA/8QAFAEBAAAAAAAAAAAAAAAAAAAAAP/EABQRAQAAAAAAAAAAAAAAAAAAAAD/2gAMAwEAAhEDEQA/AKAAD//Z";
}

public class MediaPickerOptions { }
