/*
 * Uploads compliance measurements that are stored locally but not yet synced, with one API call
 * per measurement, and marks each one synced in the local repository once the server accepts it.
 * Prepare loads the whole unsynced set and sets the progress total, then returns a deferred
 * upload, so a caller can collect totals from several uploaders before any network work starts.
 * UploadRouteMeasurements does the same for one route and runs at once. Both paths use Upload,
 * which passes each measurement to AsyncUtils.RunWithConcurrency with the given concurrency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Foundation;
using BrilaNor.Core.Api.Exceptions;
using BrilaNor.Core.Api.Measurements;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Data.Sync.Upload;

public class ComplianceStatusUploader : IComplianceStatusUploader
{
    private readonly ISQLiteMeasurementRepository measurementRepository;
    private readonly IBraretoMeasurementsApi measurementsApi;
    private readonly ILogger logger;

    public ComplianceStatusUploader(
        ISQLiteMeasurementRepository measurementRepository,
        IBraretoMeasurementsApi measurementsApi,
        ILogger logger)
    {
        this.measurementRepository = measurementRepository;
        this.measurementsApi = measurementsApi;
        this.logger = logger;
    }

    public async Task<Func<Task>> Prepare(int concurrency, Progress progress)
    {
        var complianceMeasurements = await measurementRepository.GetAllUnsynced(MeasurementType.Compliance);
        // The list is built once, so the count and the later upload use the same set. Measurements
        // recorded after Prepare are not part of the returned work.
        var measurements = complianceMeasurements.ToList();
        progress.ExpectedCount = measurements.Count;

        // Nothing is sent until the caller invokes the returned function.
        return async () => await Upload(measurements, concurrency, progress);
    }

    public async Task UploadRouteMeasurements(string routeId, int concurrency, Progress progress = null)
    {
        var measurements = (await measurementRepository
            .GetUnsyncedMeasurementInRoute(routeId, MeasurementType.Compliance))
            .ToList();
        
        // Progress is optional here, unlike Prepare, which sets ExpectedCount without a null
        // check.
        if (progress != null)
        {
            progress.ExpectedCount = measurements.Count;
        }

        await Upload(measurements, concurrency, progress);
    }

    private async Task Upload(IEnumerable<IMeasurement> measurements, int concurrency, Progress p)
    {
        await AsyncUtils.RunWithConcurrency(concurrency, measurements, async measurement =>
        {
            // This flag stays false when AsCompliance fails or the post fails, so those
            // measurements stay unsynced and are picked up again on the next run.
            var uploaded = false;
            if (measurement.AsCompliance(out var compliance))
            {
                try
                {
                    var res = await measurementsApi.PostMissingValue(
                        compliance.PointId,
                        compliance.ComplianceStatus,
                        compliance.TimeStamp,
                        compliance.RouteId);
                    // Only the first returned item is checked, because each call posts a single
                    // measurement.
                    var item = res?.Measurements?.FirstOrDefault();
                    if (item is { Synced: true })
                    {
                        uploaded = true;
                    }
                    else
                    {
                        var log = logger
                            .WithParam("reason", compliance.ComplianceStatus)
                            .WithParam("nodeId", compliance.PointId)
                            .WithParam("routeId", compliance.RouteId ?? "-");
                        // Any error value not listed, as well as a null response or null item,
                        // falls to the last arm.
                        var error = item?.Error switch
                        {
                            MeasurementUploadError.NodeDoesNotExist => "Node does not exist",
                            MeasurementUploadError.MissingPermission => "Missing permission",
                            MeasurementUploadError.MissingYUnit => "Missing YUnit",
                            MeasurementUploadError.InvalidRequest => "Faulty request",
                            MeasurementUploadError.UnknownMeasurementType => "Unknown measurement type",
                            MeasurementUploadError.MetadataTooLarge => "Metadata too large",
                            MeasurementUploadError.UnknownError => "Unknown error",
                            MeasurementUploadError.Forbidden => "Forbidden",
                            _ => "Response is null"
                        };
                        // A missing node counts as handled: the measurement is marked synced so it
                        // is not retried on every run against a point the server does not have,
                        // and it is logged only as a warning.
                        if (item?.Error == MeasurementUploadError.NodeDoesNotExist)
                        {
                            uploaded = true; // mark it synced if no such node exists
                            log.Warn(error);
                        }
                        else
                        {
                            log.Error(error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception leaves uploaded false, so the measurement is retried later.
                    // Unstable-network failures are logged as warnings and all other failures as
                    // errors.
                    var log = logger
                        .WithParam("reason", compliance.ComplianceStatus)
                        .WithParam("nodeId", compliance.PointId);
                    if (ex.IsUnstableNetwork())
                    {
                        log.Warn(ex, "Could not upload missing value");
                    }
                    else
                    {
                        log.Error(ex, "Could not upload missing value");
                    }
                }
            }

            if (uploaded)
            {
                // SyncedTimestamp uses DateTime.Now, which is local time, not UTC.
                measurement.Synced = true;
                measurement.SyncedTimestamp = DateTime.Now;
                await measurementRepository.Update(measurement);
            }

            // Progress is incremented for every measurement attempted, not only for those that
            // succeed. The combined fraction can therefore reach 1 even when some uploads failed.
            p?.Increment();
        });
    }
}
