/*
 * Runs the upload as one async method driven by two waits. StartOtaProcess writes to the control
 * characteristic and then waits on the started or finished task, while OnControl, fed by control
 * notifications, completes those tasks and pushes statuses. Progress and status reach the caller
 * through two subjects. Dispose cancels the pacing delays and timeouts, drops the notification
 * subscription and completes both streams, so one instance serves one upload.
 */
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Plugin.BluetoothLE;
using Sensor.Services;

namespace Sensor.Sensors.QuickCollect.Ota;

/// <summary>
/// Uploads one firmware image to a QuickCollect 1. On OTA_CONTROL_CHAR: A0 size(u32) checksum(u32)
/// (sum of the image bytes) starts, the sensor answers A0 00; the image follows in 20-byte writes
/// without response on OTA_DATA_CHAR, one per 90 ms; A1 ends it. The sensor reports A2 status, the
/// status being a QuickCollectConstants.OtaStatus number; after OtaStatusFinished it restarts.
/// </summary>
public class QuickCollectOta : QuickCollectOtaBase, IQuickCollectOta
{
    private const byte OtaStart = 0xA0;
    private const byte OtaEnd = 0xA1;
    private const byte OtaStatusReport = 0xA2;
    private const int ChunkSize = 20;
    private static readonly TimeSpan ChunkInterval = TimeSpan.FromMilliseconds(90);
    private static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan ValidationTimeout = TimeSpan.FromSeconds(60);

    private readonly QuickCollectSensor sensor;
    private readonly IFastWriteWithoutResponse fastWriteWithoutResponse;
    private readonly Subject<OtaProgress> progress = new();
    private readonly Subject<QuickCollectConstants.OtaStatus> status = new();
    private readonly CompositeDisposable subscriptions = new();
    private readonly CancellationTokenSource cancellation = new();
    /// <summary>
    /// Continuations run asynchronously, so the upload does not resume inside the notification
    /// callback that completed the task.
    /// </summary>
    private readonly TaskCompletionSource<bool> started = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly TaskCompletionSource<bool> finished = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public QuickCollectOta(QuickCollectSensor sensor, IFastWriteWithoutResponse fastWriteWithoutResponse)
    {
        this.sensor = sensor;
        this.fastWriteWithoutResponse = fastWriteWithoutResponse;
    }

    public IObservable<OtaProgress> OtaProgressSubscription() => progress;

    public IObservable<QuickCollectConstants.OtaStatus> OtaStatusSubscription() => status;

    public async Task StartOtaProcess(byte[] file)
    {
        try
        {
            var characteristics = sensor.GetAllCharacteristics();
            var control = characteristics.FirstOrDefault(c => c.Uuid == Guid.Parse(QuickCollectSensor.OTA_CONTROL_CHAR));
            var data = characteristics.FirstOrDefault(c => c.Uuid == Guid.Parse(QuickCollectSensor.OTA_DATA_CHAR));
            // Without both characteristics the upload fails at once, before anything is written.
            if (control == null || data == null)
            {
                status.OnNext(QuickCollectConstants.OtaStatus.OtaStatusFail);
                return;
            }

            // Subscribed before notifications are enabled and the start is written, so the A0 00
            // answer can't arrive unheard.
            subscriptions.Add(control.WhenNotificationReceived().Subscribe(r => OnControl(r.Data)));
            await control.EnableNotifications().Timeout(AnswerTimeout);
            var start = new byte[9];
            start[0] = OtaStart;
            // Size and checksum are written in BitConverter's byte order, which is that of the
            // running machine.
            BitConverter.GetBytes(file.Length).CopyTo(start, 1);
            // The sum is unchecked uint arithmetic, so it wraps past 2^32; bytes 1, 2 and 3 give
            // 6.
            BitConverter.GetBytes(file.Aggregate(0u, (sum, b) => sum + b)).CopyTo(start, 5);
            await control.Write(start).Timeout(AnswerTimeout);
            // Nothing more is pushed here: on a timeout Answered has reported OtaErrorTimeout, and
            // on a status that came before the start answer OnControl has already pushed that
            // status.
            if (!await Answered(started.Task, AnswerTimeout))
            {
                return;
            }

            var clock = Stopwatch.StartNew();
            for (var offset = 0; offset < file.Length; offset += ChunkSize)
            {
                // A 45-byte image goes out as 0..20, 20..40 and a final 5-byte chunk 40..45.
                var chunk = file[offset..Math.Min(offset + ChunkSize, file.Length)];
                if (fastWriteWithoutResponse != null)
                {
                    await fastWriteWithoutResponse.WriteWithoutResponse(data, chunk);
                }
                else
                {
                    await data.WriteWithoutResponse(chunk).Timeout(AnswerTimeout);
                }

                var sent = offset + chunk.Length;
                // After the first chunk of that image, sent is 20: progress is 44.4% and the time
                // left is the elapsed time scaled by 25/20.
                progress.OnNext(new OtaProgress
                {
                    Progress = 100.0 * sent / file.Length,
                    RemainingDuration = clock.Elapsed * ((double)(file.Length - sent) / sent)
                });

                // Writes without response are not acknowledged, so the pace keeps the sensor's buffer
                // from overflowing.
                var due = ChunkInterval * (offset / ChunkSize + 1) - clock.Elapsed;
                // Chunk k is due at (k+1)×90 ms from the start; when a write ran late the delay is
                // skipped, so the schedule catches up instead of drifting.
                if (due > TimeSpan.Zero)
                {
                    // Dispose cancels this delay, and the resulting exception lands in the silent
                    // catch.
                    await Task.Delay(due, cancellation.Token);
                }
            }

            await control.Write([OtaEnd]).Timeout(AnswerTimeout);
            // The outcome needs no handling here: OnControl has already pushed the final status,
            // or Answered reports the timeout.
            await Answered(finished.Task, ValidationTimeout);
        }
        catch (Exception) when (!cancellation.IsCancellationRequested)
        {
            // Any failure while not disposed, a write timeout included, is reported as
            // OtaStatusFail.
            status.OnNext(QuickCollectConstants.OtaStatus.OtaStatusFail);
        }
        catch (Exception)
        {
            // Disposed while uploading: the caller has given up on this upload.
        }
    }

    /// <summary>
    /// True when the sensor answered OK in time; a timeout is reported as OtaErrorTimeout.
    /// </summary>
    private async Task<bool> Answered(Task<bool> answer, TimeSpan timeout)
    {
        // The delay also ends on Dispose, which counts as no answer.
        if (await Task.WhenAny(answer, Task.Delay(timeout, cancellation.Token)) == answer)
        {
            return answer.Result;
        }

        status.OnNext(QuickCollectConstants.OtaStatus.OtaErrorTimeout);
        return false;
    }

    private void OnControl(byte[] bytes)
    {
        if (bytes is [OtaStart, 0, ..])
        {
            started.TrySetResult(true);
        }
        else if (bytes is [OtaStatusReport, var value, ..])
        {
            // The byte is cast without a range check, so a number outside the enum still arrives
            // as a status value.
            var reported = (QuickCollectConstants.OtaStatus)value;
            status.OnNext(reported);
            // The two validation-started statuses are progress reports; any other status ends the
            // upload.
            if (reported is not (QuickCollectConstants.OtaStatus.OtaStatusCompleteAsyncImageValidationStarted
                or QuickCollectConstants.OtaStatus.OtaStatusCompleteSyncImageValidationStarted))
            {
                // A final status that comes before the start answer makes the start wait fail;
                // TrySetResult keeps the first outcome, so later notifications can't change it.
                started.TrySetResult(false);
                finished.TrySetResult(reported == QuickCollectConstants.OtaStatus.OtaStatusFinished);
            }
        }
    }

    public void Dispose()
    {
        // Cancelling first means exceptions from the interrupted upload are swallowed instead of
        // being reported as a failure.
        cancellation.Cancel();
        subscriptions.Dispose();
        progress.OnCompleted();
        status.OnCompleted();
    }
}
