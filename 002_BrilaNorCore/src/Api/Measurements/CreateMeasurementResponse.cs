/*
 * Models the upload reply: per item it says whether the item synced and, if not, a server error
 * code that the Error property turns into a MeasurementUploadError value. The constants are the
 * code strings the mapping recognises.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BrilaNor.Core.Api.Measurements
{
    public class CreateMeasurementResponse
    {
        public const string ErrorStringMissingPermission = "MISSING_PERMISSION";
        public const string ErrorStringNodeDoesNotExist = "NODE_DOES_NOT_EXIST";
        public const string ErrorStringMissingYUnit = "MISSING_Y_UNIT";
        public const string ErrorStringInvalidRequest = "INVALID_REQUEST";
        public const string ErrorStringUnknownMeasurementType = "UNKNOWN_MEASUREMENT_TYPE";
        public const string ErrorStringUnknownError = "UNKNOWN_ERROR";
        public const string ErrorStringMetadataTooLarge = "METADATA_TOO_LARGE";
        public const string ErrorStringForbidden = "FORBIDDEN";
        
        public string PointID { get; set; }
        public long Timestamp { get; set; }
        public string MeasurementDataID { get; set; }
        public List<Measurement> Measurements { get; set; }

        public class Measurement
        {
            public string RequestID { get; set; }
            public long Timestamp { get; set; }
            public bool Synced { get; set; }
            /// <summary>
            /// The JSON field "Error" is read into ErrorString so that the name Error is free for
            /// the typed property below.
            /// </summary>
            [JsonPropertyName("Error")]
            public string ErrorString { get; set; }
            
            public string ErrorMessage { get; set; }

            /// <summary>
            /// Computed from ErrorString on each read and left out of serialization.
            /// </summary>
            [JsonIgnore]
            public MeasurementUploadError Error
            {
                get
                {
                    // Any code not listed, including null, maps to UnknownError; for example
                    // "FORBIDDEN" gives Forbidden and "TIMEOUT" gives UnknownError.
                    return ErrorString switch
                    {
                        ErrorStringMissingPermission => MeasurementUploadError.MissingPermission,
                        ErrorStringNodeDoesNotExist => MeasurementUploadError.NodeDoesNotExist,
                        ErrorStringMissingYUnit => MeasurementUploadError.MissingYUnit,
                        ErrorStringInvalidRequest => MeasurementUploadError.InvalidRequest,
                        ErrorStringUnknownMeasurementType => MeasurementUploadError.UnknownMeasurementType,
                        ErrorStringMetadataTooLarge => MeasurementUploadError.MetadataTooLarge,
                        ErrorStringUnknownError => MeasurementUploadError.UnknownError,
                        ErrorStringForbidden => MeasurementUploadError.Forbidden,
                        _ => MeasurementUploadError.UnknownError,
                    };
                }
            }
        }
    }
}
