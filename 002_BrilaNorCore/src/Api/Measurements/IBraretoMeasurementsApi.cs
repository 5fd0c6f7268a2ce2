/*
 * Measurement contract: read graph points, post a measurement, and post a missing value for a node
 * on a route with a reason and time. The error enum names upload failure kinds, from missing
 * permission or y-unit to oversized metadata and forbidden.
 */
using System;
using System.Threading.Tasks;

namespace BrilaNor.Core.Api.Measurements
{
    public enum MeasurementUploadError
    {
        MissingPermission,
        NodeDoesNotExist,
        MissingYUnit,
        InvalidRequest,
        UnknownMeasurementType,
        MetadataTooLarge,
        UnknownError,
        Forbidden,
    }

    public interface IBraretoMeasurementsApi
    {
        Task<GetGraphPointResponse?> GetGraphPoints(GetGraphPointsRequest? req);
        Task<CreateMeasurementResponse> PostMeasurement(CreateMeasurementRequest m);
        Task<CreateMeasurementResponse?> PostMissingValue(string nodeId, string reason, DateTimeOffset createdAt, string routeId);
    }
}
