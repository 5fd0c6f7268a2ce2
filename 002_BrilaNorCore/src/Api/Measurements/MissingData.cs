/*
 * Holds the reason text sent with a missing_data measurement.
 */
namespace BrilaNor.Core.Api.Measurements
{
    public class MissingData
    { 
        public string Reason { get; set; }
    }
}
