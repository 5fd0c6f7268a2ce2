using System.Net;
using BrilaNor.Core.Api.Utils;

namespace BrilaNor.Core.Api.Exceptions
{
    /// <summary>
    /// A 401 answer that a token refresh did not cure.
    /// </summary>
    public class UnauthorizedResponseException : ApiResponseException
    {
        public UnauthorizedResponseException(string reason, string message, string body)
            : base(HttpStatusCode.Unauthorized, reason, message, body)
        {
        }
    }
}
