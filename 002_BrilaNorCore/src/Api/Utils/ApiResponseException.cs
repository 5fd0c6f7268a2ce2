using System.Net;
using System.Net.Http;

namespace BrilaNor.Core.Api.Utils
{
    /// <summary>
    /// A non-success answer from the backend. Message is the server's error text, Reason the HTTP
    /// reason phrase and Body the raw response body.
    /// </summary>
    public class ApiResponseException : HttpRequestException
    {
        public ApiResponseException(HttpStatusCode statusCode, string reason, string message, string body)
            : base(message, null, statusCode)
        {
            Reason = reason;
            Body = body;
        }

        public string Reason { get; }
        public string Body { get; }
    }
}
