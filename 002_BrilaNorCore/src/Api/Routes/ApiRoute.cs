using System.Collections.Generic;

namespace BrilaNor.Core.Api.Routes
{
    /// <summary>
    /// A route assigned to the user; ExternalTaskID is its template id, DueDate Unix milliseconds
    /// and Status the wire status (e.g. "SENT").
    /// </summary>
    public class ApiRoute
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ExternalTaskID { get; set; }
        public long DueDate { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Null leaves the stored points as they are.
        /// </summary>
        public List<string>? PointIds { get; set; }
    }
}
