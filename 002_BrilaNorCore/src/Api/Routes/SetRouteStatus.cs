using System.Text.Json.Serialization;

namespace BrilaNor.Core.Api.Routes
{
    /// <summary>
    /// CreatedAt (Unix milliseconds) is the time the status took effect, when known.
    /// </summary>
    public class SetRouteStatusRequest
    {
        public string RequestID { get; set; }
        public string RouteID { get; set; }
        [JsonConverter(typeof(JsonStringEnumConverter<ApiRouteStatus>))]
        public ApiRouteStatus Status { get; set; }
        public long? CreatedAt { get; set; }
    }

    public class SetRouteStatusResponse
    {
        public bool IsRecieved { get; set; }
    }
}
