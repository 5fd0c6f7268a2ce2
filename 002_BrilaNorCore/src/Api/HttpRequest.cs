namespace BrilaNor.Core.Api
{
    /// <summary>
    /// One request for the Client: verb, absolute URL and the named HttpClient to send it with.
    /// </summary>
    public class HttpRequest
    {
        public HttpRequest(HttpType type, string url, NamedHttpClient namedHttpClient)
        {
            Type = type;
            Url = url;
            NamedHttpClient = namedHttpClient;
        }

        public HttpType Type { get; }
        public string Url { get; }
        public NamedHttpClient NamedHttpClient { get; }

        /// <summary>
        /// No token refresh and second attempt after a 401.
        /// </summary>
        public bool NoRetry { get; set; }

        /// <summary>
        /// Sent as JSON, or as raw bytes when it is a byte[] and ContentType is given.
        /// </summary>
        public object Body { get; set; }
        public string ContentType { get; set; }
        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// The URL path without host and query, for logs.
        /// </summary>
        public string Path => Uri.TryCreate(Url, UriKind.Absolute, out var uri) ? uri.AbsolutePath : Url;
    }
}
