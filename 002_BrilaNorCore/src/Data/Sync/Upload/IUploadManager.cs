/*
 * Upload coordinator: StartUpload returns whether an upload began, and InProgress and Progress
 * expose its state. Callbacks report start, finish, progress changes, sync errors and failed
 * measurements.
 */
using System;
using System.Collections.Generic;

namespace BrilaNor.Core.Data.Sync.Upload
{
    public interface IUploadManager
    {
        bool StartUpload();

        bool InProgress { get; }

        Action? OnUploadStarted { get; set; }

        Action? OnUploadFinished { get; set; }

        Action<double> ProgressChanged { get; set; }

        Action<List<SyncErrorObject>>? OnError { get; set; }

        Action<List<UploadFailedMeasurement>>? OnMeasurementUploadFailed { get; set; }

        double Progress { get; }
    }
}
