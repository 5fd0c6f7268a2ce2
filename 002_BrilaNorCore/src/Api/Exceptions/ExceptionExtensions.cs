using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Utils.ErrorHandling.Exceptions;

namespace BrilaNor.Core.Api.Exceptions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// True for failures of the connection itself (no host, refused or dropped connection,
        /// timeout, gateway timeout), looking through inner exceptions; false for null and for
        /// errors the server answered with.
        /// </summary>
        public static bool IsUnstableNetwork(this Exception? exception)
        {
            return exception switch
            {
                null => false,
                ApiResponseException apiException => apiException.StatusCode == HttpStatusCode.GatewayTimeout,
                HttpRequestException or SocketException or IOException or TimeoutException
                    or OperationCanceledException or NoSuchHostException => true,
                _ => exception.InnerException.IsUnstableNetwork()
            };
        }
    }
}
