// Stands in for Microsoft.Maui.Essentials on non-Android builds (its net10.0 assembly throws
// NotImplementedInReferenceAssemblyException off-device): the share sheet, which the platform
// (stubs/Android's host) starts as Android does: a chooser over an ACTION_SEND intent with the text.
namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public static class Share
{
    /// <summary>The platform's share sheet.</summary>
    internal static Action<ShareTextRequest> Platform { get; set; }

    public static Task RequestAsync(ShareTextRequest request)
    {
        Platform?.Invoke(request);
        return Task.CompletedTask;
    }
}

public class ShareTextRequest
{
    public string Text { get; set; }

    public string Title { get; set; }
}
