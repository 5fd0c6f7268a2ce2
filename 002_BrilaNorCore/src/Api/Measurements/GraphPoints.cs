using System.Collections.Generic;

namespace BrilaNor.Core.Api.Measurements
{
    /// <summary>
    /// Asks for the latest Amount values of a node.
    /// </summary>
    public class GetGraphPointsRequest
    {
        public string RequestID { get; set; }
        public string NodeID { get; set; }
        public int Amount { get; set; }
    }

    public class GetGraphPointResponse
    {
        public List<GraphPoint> Points { get; set; }
    }

    /// <summary>
    /// One value of a trend; X is the time in Unix milliseconds.
    /// </summary>
    public class GraphPoint
    {
        public long X { get; set; }
        public double Y { get; set; }
        public string YUnit { get; set; }
    }
}
