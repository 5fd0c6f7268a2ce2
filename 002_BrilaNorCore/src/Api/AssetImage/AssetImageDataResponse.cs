using System.Net;

namespace BrilaNor.Core.Api.AssetImage
{
    /// <summary>
    /// Downloaded file content; FileExtension is taken from the response.
    /// </summary>
    public class AssetImageDataResponse
    {
        public byte[] Data { get; set; }
        public string FileExtension { get; set; }
    }

    /// <summary>
    /// Download result with the failure given as a value; Response is set only for OK.
    /// </summary>
    public class AssetImageResponseWithResult
    {
        public AssetImageResponseError Error { get; set; }
        public HttpStatusCode? StatusCode { get; set; }
        public string Message { get; set; }
        public AssetImageDataResponse Response { get; set; }
    }
}
