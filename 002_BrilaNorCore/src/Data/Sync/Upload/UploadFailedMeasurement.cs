/*
 * Carries one failed measurement upload: the measurement, its error code and message, and flags
 * for deletion and ad hoc status.
 */
using BrilaNor.Core.Api.Measurements;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;

namespace BrilaNor.Core.Data.Sync.Upload;

public class UploadFailedMeasurement
{
    public IBraretoMeasurement Measurement { get; set; }
    public MeasurementUploadError Error { get; set; }
    public string ErrorMessage { get; set; }
    public bool ShouldDelete { get; set; }
    public bool IsAdHoc { get; set; }
}
