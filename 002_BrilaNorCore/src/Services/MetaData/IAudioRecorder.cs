/*
 * Records audio with start and stop calls and exposes the MIME type, recorded bytes, elapsed
 * seconds, and finished and elapsed callbacks. Each recorder is created by a factory with a
 * maximum recording length.
 */
namespace BrilaNor.Core.Services.MetaData;

public interface IAudioRecorder
{
    void StartRecording();
    void StopRecording();

    Action OnFinishedRecording { get; set; }

    string AudioMimeType { get; }
    byte[] RecordedAudio { get; }
    double ElapsedSeconds { get; }
    Action<double> OnElapsedSeconds { get; set; }
}

public interface IAudioRecorderFactory
{
    IAudioRecorder Create(TimeSpan maxRecordingLength);
}
