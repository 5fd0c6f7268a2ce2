// Stands in for Microsoft.Maui.Essentials on non-Android builds (its net10.0 assembly throws
// NotImplementedInReferenceAssemblyException off-device): the photo picker. The host has no camera
// and no picker screen.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Media;

public static class MediaPicker
{
    public static bool IsCaptureSupported => false;

    /// <summary>Returns null, as when the user closes the picker without choosing.</summary>
    public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);

    /// <summary>Fails, as the real picker does where capture is not supported.</summary>
    public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) =>
        Task.FromException<FileResult>(new FeatureNotSupportedException("This host has no camera."));
}

public class MediaPickerOptions { }
