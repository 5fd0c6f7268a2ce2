// Stands in for Microsoft.Maui.Essentials on non-Android builds (its net10.0 assembly throws
// NotImplementedInReferenceAssemblyException off-device): the share sheet. No share sheet exists
// on the host, so the request is only recorded for tests to read.
namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public static class Share
{
    /// <summary>Stand-in only: the request last passed to RequestAsync.</summary>
    public static ShareTextRequest LastRequest { get; set; }

    public static Task RequestAsync(ShareTextRequest request)
    {
        LastRequest = request;
        return Task.CompletedTask;
    }
}

public class ShareTextRequest
{
    public string Text { get; set; }

    public string Title { get; set; }
}
