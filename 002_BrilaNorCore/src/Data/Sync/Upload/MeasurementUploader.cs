/*
 * Uploads unsynced measurements and metadata from the local SQLite store to the remote
 * measurements API and marks each accepted item as synced. Prepare (every non ad hoc route, run
 * later through the returned delegate) and UploadMeasurements (one route, run at once) gather
 * items the same way: they drop compliance and media measurements, delete empty notes, and group
 * the rest by point. Both then call UploadBatched, which splits the groups into batches and runs
 * them through AsyncUtils.RunWithConcurrency. Upload posts items one at a time and reports
 * failures through the caller's onFail callback together with a delete recommendation.
 */
using System.Text.Json;
using Polly;
using Polly.Retry;
using BrilaNor.Core.Api.Measurements;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services.Device;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Extensions;

namespace BrilaNor.Core.Data.Sync.Upload
{
    /// <summary>
    /// The primary constructor parameters are captured as the class's dependencies; platformInfo
    /// supplies the app version, build and OS stamped on every request.
    /// </summary>
    public class MeasurementUploader(
        ISQLiteMeasurementRepository measurementRepository,
        ISensorSettingsService sensorDeviceService,
        IBraretoMeasurementsApi measurementsApi,
        ISQLiteSensorSettingsRepository sensorSettingsRepository,
        ISQLiteRoutesRepository routesRepository,
        ISQLiteRoutePointRepository routePointRepository,
        ISQLiteAdHocRouteHierarchyRepository adHocRouteHierarchyRepository,
        ISQLiteMetadataRepository metadataRepository,
        ISQLiteObjectRepository objectRepository,
        Foundation.ILogger logger,
        Foundation.IPlatformInfo platformInfo
    ) : IMeasurementUploader
    {
        /// <summary>
        /// Splits groups into two partitions by the predicate. The batchable partition is chunked
        /// into batches of maxBatchSize, and every other group becomes a batch of one. With 65
        /// batchable groups, 2 others and a max of 30, the batches are 30, 30, 5, 1, 1, with the
        /// partitions in the order their key first appears. Batches are produced lazily through
        /// yield.
        /// </summary>
        private static IEnumerable<IEnumerable<MeasurementGroup>> GroupByBatchable(
            IEnumerable<MeasurementGroup> measurementGroups,
            int maxBatchSize,
            Func<MeasurementGroup, bool> batchable
        )
        {
            var groups = measurementGroups.GroupBy(batchable);

            foreach (var group in groups)
            {
                int batchSize = group.Key ? maxBatchSize : 1;

                foreach (var batch in group.Batch(batchSize))
                {
                    yield return batch;
                }
            }
        }

        /// <summary>
        /// Deletes note metadata whose Note is null or empty from the repository, so it is never
        /// uploaded, and returns the remaining metadata. The emptyNotes query is lazy, so it is
        /// evaluated in the delete loop and again by Except.
        /// </summary>
        private async Task<IEnumerable<IMetaData>> FilterOutAndRemoveEmptyNotes(IEnumerable<IMetaData> metadatas)
        {
            var emptyNotes = metadatas.Where(m => m.Type == MetaDataType.Note && String.IsNullOrEmpty(m.Note));

            foreach (var m in emptyNotes)
            {
                await metadataRepository.DeleteById(m.Id);
            }
            return metadatas.AsEnumerable().Except(emptyNotes);
        }

        /// <summary>
        /// Nothing is uploaded here: the returned delegate does the upload when the caller invokes
        /// it, using the items gathered now. Ad hoc routes are excluded from both measurements and
        /// metadata, so the delegate always passes isAdHoc as false.
        /// </summary>
        public async Task<Func<Task>> Prepare(int concurrency, Progress progress, Action<UploadFailedMeasurement> onFail)
        {
            var adhocRouteIds = await routesRepository.GetAdHocRouteIds();

            var measurements = await measurementRepository.GetAllUnsynced();
            measurements = measurements.Where(m => !adhocRouteIds.Contains(m.RouteId));
            measurements = this.SkipMediaAndCompliance(measurements);
            var metadatas = await metadataRepository.GetAllUnsynced();
            var nonEmptyMetadata = await FilterOutAndRemoveEmptyNotes(metadatas);
            nonEmptyMetadata = nonEmptyMetadata.Where(meta => !adhocRouteIds.Contains(meta.RouteId));

            List<IBraretoMeasurement> mixedBraretoMeasurements = new List<IBraretoMeasurement>();

            mixedBraretoMeasurements.AddRange(measurements);
            mixedBraretoMeasurements.AddRange(nonEmptyMetadata);
            // ExpectedCount is the item total before grouping and matches the later increments.
            // Skipped items also reach the success callback, which increments progress once per
            // item.
            progress.ExpectedCount = mixedBraretoMeasurements.Count;
            var measurementGroups = MeasurementGroup.GroupByPointId(mixedBraretoMeasurements);

            return async () => await UploadBatched(measurementGroups, concurrency, progress, false, onFail);
        }
        /// <summary>
        /// Uploads one route right away and does not filter out ad hoc routes; the caller's isAdHoc
        /// flag is used for both the request and the log fields. Unlike Prepare, this does not set
        /// progress.ExpectedCount.
        /// </summary>
        public async Task UploadMeasurements(string routeId, int concurrency, bool isAdHoc, Progress progress, Action<UploadFailedMeasurement> onFailed)
        {
            var measurements = await measurementRepository.GetUnsyncedMeasurementInRoute(routeId);
            measurements = SkipMediaAndCompliance(measurements);

            var unsyncedMetadata = await metadataRepository.GetUnsyncedByRouteId(routeId);
            var nonEmptyMetadata = await FilterOutAndRemoveEmptyNotes(unsyncedMetadata);

            List<IBraretoMeasurement> mixedBraretoMeasurements = new List<IBraretoMeasurement>();
            mixedBraretoMeasurements.AddRange(measurements);
            mixedBraretoMeasurements.AddRange(nonEmptyMetadata);
            var measurementGroups = MeasurementGroup.GroupByPointId(mixedBraretoMeasurements);

            await UploadBatched(measurementGroups, concurrency, progress, isAdHoc, onFailed);
        }

        private async Task UploadBatched(IEnumerable<MeasurementGroup> measurementGroups, int concurrency, Progress p, bool isAdHoc, Action<UploadFailedMeasurement> onFail = null)
        {
            // Batchable groups are sent in batches of up to 30 groups; non-batchable groups go one
            // per batch.
            var measurementsIncMetadata = GroupByBatchable(measurementGroups, 30, MeasurementGroup.IsBatchable);
            await AsyncUtils.RunWithConcurrency(concurrency, measurementsIncMetadata, async (batch) =>
            {
                // The success callback sets the Synced flag and timestamp and persists the item.
                // For a measurement it also deletes its stored sensor settings, which ToRequest
                // reads only while building the request. Items that are neither IMeasurement nor
                // IMetaData are not persisted, but they still increment progress.
                await Upload(batch, onFail, async (measurement) =>
                {
                    if (measurement is IMeasurement m)
                    {
                        m.Synced = true;
                        m.SyncedTimestamp = DateTime.UtcNow;
                        await measurementRepository.Update(m);
                        await sensorSettingsRepository.DeleteByMeasurementId(m.Id);
                    }
                    else if (measurement is IMetaData metadata)
                    {
                        metadata.Synced = true;
                        metadata.SyncedTimestamp = DateTime.UtcNow;
                        await metadataRepository.Update(metadata);
                    }

                    p?.Increment(1);
                }, isAdHoc);
            });
        }

        /// <summary>
        /// Per-route counters used only for the summary log written at the end of Upload.
        /// </summary>
        private class UploadRouteLogInfo
        {
            public int Total;
            public int Uploaded;
        }

        private async Task Upload(IEnumerable<MeasurementGroup> measurementGroups, Action<UploadFailedMeasurement> onFail, Func<IBraretoMeasurement, Task> onSuccess, bool isAdHoc)
        {
            // Materialises the batch so that the counting pass and the upload pass enumerate the
            // same groups.
            var batches = measurementGroups.ToList();
            var uploadRouteLogInfos = new Dictionary<string, UploadRouteLogInfo>();
            // Total counts only non-skipped measurements, not metadata. Any exception raised while
            // counting is swallowed so that logging can never stop the upload; GetValueOrDefault,
            // for example, throws on a null RouteId.
            try
            {
                foreach (var batch in batches)
                {
                    foreach (var measurement in batch.Measurements.Where(m => !m.SkipUpload).ToList())
                    {
                        var rId = measurement.RouteId;
                        var info = uploadRouteLogInfos.GetValueOrDefault(rId);
                        if (info == null)
                        {
                            info = new UploadRouteLogInfo();
                            uploadRouteLogInfos[rId] = info;
                        }
                        uploadRouteLogInfos[rId].Total++;
                    }
                }
            }
            catch (Exception) { }


            foreach (var measurementGroup in batches)
            {
                // Measurements with skip should still be marked as synced
                // so it can be deleted when deleting old measurements
                var skippedMeasurements = measurementGroup.Measurements.Where(m => m.SkipUpload);
                var nonSkippedMeasurements = measurementGroup.Measurements.Where(m => !m.SkipUpload);
                // Skipped measurements are passed to onSuccess without being posted.
                foreach (var skippedMeasurement in skippedMeasurements)
                {
                    await onSuccess(skippedMeasurement);
                }

                List<IBraretoMeasurement> ms = new();
                ms.AddRange(nonSkippedMeasurements);
                ms.AddRange(measurementGroup.Metadatas);
                // Measurements and metadata for the point are posted together, oldest first.
                var mixed = ms.OrderBy(x => x.TimeStamp);

                foreach (var braretoMeasurement in mixed)
                {
                    var measurementRequest = await ToRequest(braretoMeasurement, isAdHoc);

                    // This GUID identifies the envelope only and appears in the failure log. The
                    // inner MeasurementRequest keeps the item's own Id as its RequestID.
                    var requestId = Guid.NewGuid().ToString();
                    // Each item is posted in its own request, and only the first measurement in
                    // the response is read.
                    var response = (await measurementsApi.PostMeasurement(new CreateMeasurementRequest()
                    {
                        RequestID = requestId,
                        Measurements = new List<MeasurementRequest> {
                                measurementRequest
                            }
                    })).Measurements.FirstOrDefault();

                    if (response.Synced)
                    {
                        try
                        {
                            // Metadata whose route was never counted has no dictionary entry. The
                            // lookup then throws, and the exception is swallowed, so that item is
                            // not counted.
                            uploadRouteLogInfos[braretoMeasurement.RouteId].Uploaded++;
                        }
                        catch (Exception) { }
                        await onSuccess(braretoMeasurement);
                    }
                    else
                    {
                        var shouldDeleteMeasurement = false;

                        // Null error strings become empty strings so that the log parameters
                        // always carry a value.
                        var error = string.IsNullOrEmpty(response.ErrorString) ? "" : response.ErrorString;
                        var errorMessage = string.IsNullOrEmpty(response.ErrorMessage) ? "" : response.ErrorMessage;

                        // For ad hoc uploads the route id is logged as empty and the collection
                        // type as adhoc.
                        var l = logger
                            .WithParam("error", error)
                            .WithParam("errorMessage", errorMessage)
                            .WithParam("pointId", braretoMeasurement.PointId)
                            .WithParam("requestId", requestId)
                            .WithParam("routeId", isAdHoc ? "" : braretoMeasurement.RouteId)
                            .WithParam("collectionType", isAdHoc ? "adhoc" : "route")
                            .WithParam("measurementTimeStamp", braretoMeasurement.TimeStamp);

                        if (braretoMeasurement is IMeasurement mm)
                        {
                            l = l.WithParam("measurementType", mm.Type.ToString());
                        }
                        else if (braretoMeasurement is IMetaData md)
                        {
                            l = l.WithParam("metadataType", md.Type.ToString());
                        }

                        // NodeDoesNotExist logs at info level and recommends deletion.
                        // MissingYUnit, InvalidRequest and UnknownMeasurementType log errors and
                        // recommend deletion. MissingPermission, UnknownError and MetadataTooLarge
                        // keep the item. Any other value logs nothing and keeps the item.
                        switch (response.Error)
                        {
                            case MeasurementUploadError.NodeDoesNotExist:
                                l.Info("MeasurementUploader: failed to upload measurement, will delete it");
                                shouldDeleteMeasurement = true;
                                break;
                            case MeasurementUploadError.MissingYUnit:
                            case MeasurementUploadError.InvalidRequest:
                            case MeasurementUploadError.UnknownMeasurementType:
                                l.Error("MeasurementUploader: failed to upload measurement, will delete it");
                                shouldDeleteMeasurement = true;
                                break;
                            case MeasurementUploadError.MissingPermission:
                                l.Warn("MeasurementUploader: failed to upload measurement");
                                shouldDeleteMeasurement = false;
                                break;
                            case MeasurementUploadError.UnknownError:
                                l.Error("MeasurementUploader: failed to upload measurement");
                                shouldDeleteMeasurement = false;
                                break;
                            case MeasurementUploadError.MetadataTooLarge:
                                l.Error("MeasurementUploader: failed to upload measurement, too large metadata");
                                shouldDeleteMeasurement = false;
                                break;
                        }

                        // The failed item is not marked synced or deleted here. Acting on
                        // ShouldDelete is left to the onFail handler.
                        var failedMeasurement = new UploadFailedMeasurement()
                        {
                            Measurement = braretoMeasurement,
                            Error = response.Error,
                            ErrorMessage = response.ErrorMessage,
                            IsAdHoc = isAdHoc,
                            ShouldDelete = shouldDeleteMeasurement,
                        };
                        onFail?.Invoke(failedMeasurement);
                    }
                }
            }

            // Builds one entry per route, such as "r1 [3/4]" for three uploaded out of four
            // counted. Uploaded includes metadata while Total does not.
            var routeIdToLogString = new List<string>();
            foreach (var rid in uploadRouteLogInfos.Keys)
            {
                routeIdToLogString.Add($"{rid} [{uploadRouteLogInfos[rid].Uploaded}/{uploadRouteLogInfos[rid].Total}]");
            }
            logger
                .WithParam("routeIds", routeIdToLogString)
                .WithParam("collectionType", isAdHoc ? "adhoc" : "route")
                .Info("Measurements uploaded");
        }

        /// <summary>
        /// Dispatches on the runtime type; an item that is neither IMeasurement nor IMetaData
        /// yields null.
        /// </summary>
        private async Task<MeasurementRequest> ToRequest(IBraretoMeasurement braretoMeasurement, bool isAdHoc)
        {
            if (braretoMeasurement is IMeasurement mm)
            {
                return await ToRequest(mm, isAdHoc);
            }
            else if (braretoMeasurement is IMetaData md)
            {
                return await ToRequest(md, isAdHoc);
            }

            return null;
        }

        private async Task<MeasurementRequest> ToRequest(IMeasurement measurement, bool isAdHoc)
        {
            // When no settings are stored for this measurement, GetDefaultSettings supplies
            // QuickCollect defaults for its point.
            var measurementSettings = await sensorDeviceService.GetByMeasurementId(measurement.Id);
            var appVersion = platformInfo.AppVersion;
            var appBuild = platformInfo.AppBuild;
            var platform = platformInfo.PlatformOS.ToString();
            // A numeric measurement with an empty Unit is only logged and is still sent. The
            // server may reject it with MissingYUnit.
            if (measurement.AsNumeric(out var numericMeasurement) && String.IsNullOrEmpty(numericMeasurement.Unit))
            {
                logger
                    .WithParam("pointId", numericMeasurement.PointId)
                    .Error("Trying to post numeric measurement with null or empty Unit");
            }
            var request = CreateMeasurementRequest.ToRequest(measurement, (measurementSettings ?? GetDefaultSettings(measurement.PointId)), appVersion, appBuild, platform, isAdHoc);
            // Overrides the request id with the local measurement Id.
            request.RequestID = measurement.Id;
            return request;
        }

        private async Task<byte[]> GetData(string metadataId)
        {
            // The object must exist and be a BinaryFileObjectEntity; otherwise the Data access
            // throws a NullReferenceException.
            return (await objectRepository.GetById(metadataId) as BinaryFileObjectEntity).Data;
        }

        private async Task<MeasurementRequest> ToRequest(IMetaData metadata, bool isAdHoc)
        {
            var appVersion = platformInfo.AppVersion;
            var appBuild = platformInfo.AppBuild;
            var platform = platformInfo.PlatformOS.ToString();
            
            byte[] data = null;
            // Photo, Audio and LiveAudio metadata load binary data; every other type is sent with
            // null data.
            if (metadata.Type == MetaDataType.Photo || metadata.Type == MetaDataType.Audio || metadata.Type == MetaDataType.LiveAudio)
            {
                data = await GetData(metadata.Id);
            }

            var request = CreateMeasurementRequest.ToRequest(metadata, appVersion, appBuild, platform, isAdHoc, data);
            // As with measurements, the request id is the local metadata Id.
            request.RequestID = metadata.Id;
            return request;
        }

        /// <summary>
        /// Fallback settings sent when no sensor settings are stored for the measurement.
        /// </summary>
        private Sensor.Sensors.QuickCollect.QuickCollectSensorSettings GetDefaultSettings(string pointId)
        {
            return new Sensor.Sensors.QuickCollect.QuickCollectSensorSettings
            {
                PointId = pointId,
                WindowType = "WINDOW_HANNING",
                EnvelopeSelectionBand = 2,
                ExternalSensorUsage = "ExternalSensorUsage_DISABLED",
                HighPassFilter = 0,
                DetectionType = "DETECTION_RMS",
                InputRange = 100,
                SampleAmount = 256,
                SampleRate = 256
            };
        }

        /// <summary>
        /// Compliance and media measurements are never uploaded through this class and are never
        /// marked synced here.
        /// </summary>
        private IEnumerable<IMeasurement> SkipMediaAndCompliance(IEnumerable<IMeasurement> measurements)
        {
            return measurements.Where(m => m.Type != MeasurementType.Compliance && m.Type != MeasurementType.Media);
        }
    }
}
