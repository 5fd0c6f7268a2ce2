/*
 * Describes one uploaded item: MeasurementType names which payload is filled, one of the data
 * objects, Note, Media with MIMEType, or MissingData, and the builders leave the other payloads
 * null.
 */
namespace BrilaNor.Core.Api.Measurements
{
    public class MeasurementRequest 
    {
        public string RequestID { get; set; }
        public string PointID { get; set; }
        public long Timestamp { get; set; }
        public string MeasurementType { get; set; }
        public string MIMEType { get; set; }
        public NumericData NumericData { get; set; }
        public SingleChoiceData SingleChoiceData { get; set; }
        public MultiChoiceData MultiChoiceData { get; set; }
        public AccelerationData AccelerationData { get; set; }
        public VelocityData VelocityData { get; set; }
        public EnvelopeData EnvelopeData { get; set; }
        public MeasurementTags Tags { get; set; }
        public string Note { get; set; }
        public string Media { get; set; }
        public MissingData MissingData { get; set; }
    }
    
}
