/*
 * Request picks the named HttpClient, sends a message from CreateMessage, and may refresh the
 * token once and resend. It then turns the answer into an exception or a value of T. ErrorMessage
 * supplies the error text, and useAccessToken decides which of the provider's two tokens goes into
 * the header.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using BrilaNor.Core.Api.Exceptions;
using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Utils;
using Foundation;

namespace BrilaNor.Core.Api
{
    /// <summary>
    /// Sends requests with the Bearer token of the token provider (none without a provider or
    /// for S3), refreshes the token and tries once more after a 401, and reads JSON answers.
    /// Non-success answers throw ApiResponseException with the server's {"message": ...} text.
    /// </summary>
    public class Client : IClient
    {
        private readonly IHttpClientFactory httpClientFactory;
        private readonly IAuthTokenProvider authTokenProvider;
        private readonly ILogger logger;
        /// <summary>
        /// True sends the provider's access token and false sends its identity token.
        /// </summary>
        private readonly bool useAccessToken;

        public Client(IHttpClientFactory httpClientFactory, IAuthTokenProvider authTokenProvider, ILogger logger, bool useAccessToken)
        {
            this.httpClientFactory = httpClientFactory;
            this.authTokenProvider = authTokenProvider;
            this.logger = logger;
            this.useAccessToken = useAccessToken;
        }

        public async Task<T> Request<T>(HttpRequest req)
        {
            var httpClient = httpClientFactory.CreateClient(req.NamedHttpClient.ToString());
            // S3 requests never get an Authorization header, even when a provider is set.
            bool sendsToken = authTokenProvider != null && req.NamedHttpClient != NamedHttpClient.S3;

            // A new message is built for each send because an HttpRequestMessage cannot be sent
            // twice.
            var response = await httpClient.SendAsync(CreateMessage(req, sendsToken), req.CancellationToken);
            // A refresh is tried only when a token was sent and the request allows a retry. If the
            // refresh returns false, the first 401 answer is kept and thrown below.
            if (response.StatusCode == HttpStatusCode.Unauthorized && sendsToken && !req.NoRetry
                && await authTokenProvider.RefreshToken_NoThrows_ForRetryPolicy())
            {
                // The first answer is disposed before the variable is replaced, because the using
                // block below covers only the final answer.
                response.Dispose();
                response = await httpClient.SendAsync(CreateMessage(req, sendsToken), req.CancellationToken);
            }

            using (response)
            {
                // The body is read before the status check so that error answers can supply their
                // message.
                string body = await response.Content.ReadAsStringAsync(req.CancellationToken);
                if (!response.IsSuccessStatusCode)
                {
                    // When the body has no JSON "message", such as an HTML page, the text falls
                    // back to the reason phrase.
                    string message = ErrorMessage(body) ?? response.ReasonPhrase;
                    // Debug only: log entries above debug are uploaded, and a failed upload must
                    // not queue another entry.
                    logger.WithParam("path", req.Path).WithParam("statusCode", (int)response.StatusCode).Debug($"Request failed: {message}");
                    // A 401 reaches this point when no retry happened or when the resend also got
                    // a 401.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new UnauthorizedResponseException(response.ReasonPhrase, message, body);
                    }
                    throw new ApiResponseException(response.StatusCode, response.ReasonPhrase, message, body);
                }

                // NoResponse and blank bodies return default without parsing, which is null for
                // reference types.
                if (typeof(T) == typeof(NoResponse) || string.IsNullOrWhiteSpace(body))
                {
                    return default;
                }

                return Json.Deserialize<T>(body);
            }
        }

        private HttpRequestMessage CreateMessage(HttpRequest req, bool sendsToken)
        {
            var method = req.Type switch
            {
                HttpType.Post => HttpMethod.Post,
                HttpType.Put => HttpMethod.Put,
                _ => HttpMethod.Get
            };
            var message = new HttpRequestMessage(method, req.Url);

            // With no provider or for S3 the token is null, and then no header is set.
            string token = !sendsToken ? null
                : useAccessToken ? authTokenProvider.GetAccessToken() : authTokenProvider.GetIdentityToken();
            if (!string.IsNullOrEmpty(token))
            {
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            // Raw bytes are sent only when a content type is given as well. A byte[] without a
            // content type goes through the JSON branch.
            if (req.Body is byte[] bytes && req.ContentType != null)
            {
                message.Content = new ByteArrayContent(bytes);
                message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(req.ContentType);
            }
            else if (req.Body != null)
            {
                // The body is serialized as UTF-8 JSON, and the content type is application/json
                // unless the request sets another.
                message.Content = new StringContent(Json.Serialize(req.Body), Encoding.UTF8, req.ContentType ?? "application/json");
            }

            return message;
        }

        /// <summary>
        /// The "message" of a JSON error body; null when the body is not such JSON.
        /// </summary>
        private static string ErrorMessage(string body)
        {
            // For example, {"message":"Invalid code"} gives "Invalid code", while JSON without the
            // field gives null. Only JsonException is caught.
            try
            {
                return Json.Deserialize<ErrorResponse>(body)?.Message;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private class ErrorResponse
        {
            public string Message { get; set; }
        }
    }
}
