using System.Collections.Generic;

namespace BrilaNor.Core.Api.Routes
{
    /// <summary>
    /// A route made on the device from a template; Status is "COMPLETED", "PARTIALLY_COMPLETED" or
    /// "MISSED" and the timestamps are Unix milliseconds.
    /// </summary>
    public class RouteInstance
    {
        public string ID { get; set; }
        public string TemplateID { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public long DueDateTimestamp { get; set; }
        public long CreatedTimestamp { get; set; }
        public List<string> NodeIds { get; set; }
    }

    /// <summary>
    /// Ids of the instances the server accepted.
    /// </summary>
    public class PostRoutesInstancesResponse
    {
        public List<string>? Instances { get; set; }
    }
}
