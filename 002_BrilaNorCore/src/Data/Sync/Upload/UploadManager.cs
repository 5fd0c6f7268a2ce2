/*
 * Runs one upload pass at a time on a background task. Each pass pings the server, then prepares
 * the route status, measurement, compliance and custom node id uploaders, each with its own
 * segment of a ProgressGroup whose combined value is written to Progress. Routes are sent first
 * and the other three run together. Each uploader's exception is caught into a shared error list
 * instead of ending the pass. Afterwards, failed items flagged for deletion are removed, collected
 * errors go to OnError, and failed items go to OnMeasurementUploadFailed. OnUploadStarted and
 * OnUploadFinished bracket every pass.
 */
using BrilaNor.Core.Api.Ping;
using Foundation;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services.Measurements;
using System.Collections.Concurrent;
using BrilaNor.Core.Services.MetaData;

namespace BrilaNor.Core.Data.Sync.Upload {
    public class UploadManager : IUploadManager {
        private const int NewRouteBatchSize = 10;
        private const int Concurrency = 10;

        private readonly IComplianceStatusUploader complianceStatusUploader;
        private readonly IMeasurementUploader measurementUploader;
        private readonly IRouteStatusUploader routeStatusUploader;
        private readonly ICustomNodeIdUploader customNodeIdUploader;
        private readonly IMeasurementService measurementService;
        private readonly IMetaDataService metadataService;
        private readonly ILogger logger;
        private readonly IPingApi pingApi;
        public Action<List<UploadFailedMeasurement>> OnMeasurementUploadFailed { get; set; }

        public UploadManager(
            IComplianceStatusUploader complianceStatusUploader,
            IMeasurementUploader measurementUploader,
            IRouteStatusUploader routeStatusUploader,
            ICustomNodeIdUploader customNodeIdUploader,
            IMeasurementService measurementService,
            IMetaDataService metadataService,
            ILogger logger,
            IPingApi pingApi
        ) {
            this.complianceStatusUploader = complianceStatusUploader;
            this.measurementUploader = measurementUploader;
            this.routeStatusUploader = routeStatusUploader;
            this.customNodeIdUploader = customNodeIdUploader;
            this.measurementService = measurementService;
            this.metadataService = metadataService;
            this.logger = logger;
            this.pingApi = pingApi;
        }

        /// <summary>
        /// False before the first start, because worker is still null.
        /// </summary>
        public bool InProgress => worker != null && !worker.IsCompleted;
        public Action<double> ProgressChanged { get; set; }
        public Action OnUploadStarted { get; set; }
        public Action OnUploadFinished { get; set; }
        public Action<List<SyncErrorObject>> OnError { get; set; }

        private double progress;
        public double Progress {
            get => progress;
            private set {
                progress = value;
                ProgressChanged?.Invoke(progress);
            }
        }

        /// <summary>
        /// Holds the current or most recent upload task; each successful StartUpload replaces it.
        /// </summary>
        private Task worker;

        public bool StartUpload() {
            // A call while a pass is running starts nothing and returns false.
            if (InProgress) {
                return false;
            }
            // Assigns the field directly, so no ProgressChanged is raised for this reset.
            progress = 0;
            worker = Task.Run(async () => {
                var errors = new List<SyncErrorObject>();
                // A ConcurrentBag, because its Add is handed to the measurement uploader, which is
                // prepared with a concurrency of 10.
                var failedMeasurements = new ConcurrentBag<UploadFailedMeasurement>();

                var pingResult = await pingApi.Ping();
                // A failed ping ends the pass before any uploader is prepared, and only the
                // network error is reported. The wrapper below still raises OnUploadFinished.
                if(!pingResult) {
                    errors.Add(new SyncErrorObject {
                        Message = "Unstable network",
                        ErrorType = SyncErrorType.UnstableInternetConnection,
                    });
                    OnError?.Invoke(errors);
                    return;
                }

                await Upload(errors, failedMeasurements);

                var failedMeasurementsList = failedMeasurements.ToList();
                foreach(var failedMeasurement in failedMeasurementsList) {

                    if (failedMeasurement.ShouldDelete && failedMeasurement.Measurement is IMeasurement measurement) {
                        // Delete measurement data because upload failed but application still offers
                        // ability to save the node as checked in order to prevent an infinite sync loop
                        await measurementService.DeleteNodeData(measurement.PointId, measurement.RouteId, measurement.Type);
                        // Items uploaded ad hoc are logged with an empty routeId.
                        logger.WithParam("pointId", measurement.PointId)
                            .WithParam("routeId", failedMeasurement.IsAdHoc ? "" : measurement.RouteId)
                            .WithParam("collectionType", failedMeasurement.IsAdHoc ? "adhoc" : "route")
                            .WithParam("measurementType", measurement.Type.ToString())
                            .WithParam("measurementTimeStamp", measurement.TimeStamp)
                            .Info("Deleted a measurement that could not be uploaded");
                    } else if (failedMeasurement.ShouldDelete && failedMeasurement.Measurement is IMetaData metadata) {
                        await metadataService.DeleteMetaData(metadata.Id);
                        logger.WithParam("pointId", metadata.PointId)
                            .WithParam("routeId", failedMeasurement.IsAdHoc ? "" : metadata.RouteId)
                            .WithParam("collectionType", failedMeasurement.IsAdHoc ? "adhoc" : "route")
                            .WithParam("metadataType", metadata.Type.ToString())
                            .WithParam("measurementTimeStamp", metadata.TimeStamp)
                            .Info("Deleted a metadata that could not be uploaded");
                    }
                }

                // Errors and failures are reported only after the flagged deletions are done.
                if (errors.Any()) {
                    OnError?.Invoke(errors);
                }
                if (failedMeasurementsList.Any()) {
                    OnMeasurementUploadFailed?.Invoke(failedMeasurementsList);
                }
            });

            // Raises the start and finish events around the worker without blocking the caller. An
            // exception escaping the worker is only logged at debug level, and OnUploadFinished
            // fires whether the pass succeeded, failed or stopped at the ping.
            new Action(async () => {
                OnUploadStarted?.Invoke();
                logger.Debug("Started uploading measurements");
                try {
                    await worker;
                } catch (Exception e) {
                    logger.Debug("Uploading measurements failed: " + e.Message);
                }
                logger.Debug("Finished uploading measurements");
                OnUploadFinished?.Invoke();
            })();
            return true;
        }

        private async Task Upload(List<SyncErrorObject> errors, ConcurrentBag<UploadFailedMeasurement> failedMeasurements) {
            // The local progress group below shadows the field name, hence "this".
            this.progress = 0;
            var progress = new ProgressGroup(p => { Progress = p; });
            // All four uploaders are prepared before any upload begins; each returns a task
            // factory that the later calls run.
            var uploadCompliance = await complianceStatusUploader.Prepare(Concurrency, progress.AddSegment());
            var uploadMeasurements = await measurementUploader.Prepare(Concurrency, progress.AddSegment(), failedMeasurements.Add);
            var uploadRoutes = await routeStatusUploader.Prepare(NewRouteBatchSize, Concurrency, progress.AddSegment());
            var uploadCustomNodeIds = await customNodeIdUploader.Prepare(progress.AddSegment());


            // The route upload is awaited on its own before the other three start.
            await UploadAndCatchException(uploadRoutes, errors, SyncErrorType.RouteUpload);
            await Task.WhenAll(
                UploadAndCatchException(uploadMeasurements, errors, SyncErrorType.MeasurementUpload),
                UploadAndCatchException(uploadCompliance, errors, SyncErrorType.ComplianceUpload),
                UploadAndCatchException(uploadCustomNodeIds, errors, SyncErrorType.CustomNodeIdUpload)
                );
        }

        /// <summary>
        /// Turns one uploader's exception into a SyncErrorObject of the given type, so the sibling
        /// uploads in WhenAll keep running and every failure is collected.
        /// </summary>
        async Task UploadAndCatchException(Func<Task> taskFactory, List<SyncErrorObject> errors, SyncErrorType errorType) {
            try {
                await taskFactory();
            } catch (Exception e) {
                errors.Add(new SyncErrorObject { ErrorType = errorType, Message = e.Message });
            }
        }
    }
}
