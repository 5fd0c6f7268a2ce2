/*
 * Implements IAudioRecorder with Plugin.AudioRecorder's AudioRecorderService, set to stop after
 * maxRecordingLength and never on silence. When the service reports a finished recording, the
 * whole file is read into RecordedAudio, the MIME type is set, and OnFinishedRecording is posted
 * to the main thread. StartRecording also starts a one-second timer that counts ElapsedSeconds and
 * reports each tick on the main thread; StopRecording disposes that timer.
 */
using System;
using System.IO;
using System.Timers;
using Timer = System.Timers.Timer;
using Microsoft.Maui.ApplicationModel;
using Plugin.AudioRecorder;
using BrilaNor.Core.Services.MetaData;

namespace BrilaNor.XNative.Droid.Services
{
    public class AudioRecorder : IAudioRecorder
    {
        private readonly AudioRecorderService ars;
        private Timer timer;

        public Action OnFinishedRecording { get; set; }
        public Action<double> OnElapsedSeconds { get; set; }
        public string AudioMimeType { get; set; }
        public byte[] RecordedAudio { get; set; }
        public double ElapsedSeconds { get; set; }

        public AudioRecorder(TimeSpan maxRecordingLength)
        {
            ars = new AudioRecorderService()
            {
                StopRecordingAfterTimeout = true,
                StopRecordingOnSilence = false,
                TotalAudioTimeout = maxRecordingLength
            };

            // Raised by the service once a recording ends. Results are filled in before
            // OnFinishedRecording is posted, so the callback sees them.
            ars.AudioInputReceived += (sender, path) =>
            {
                RecordedAudio = GetBytes(ars.GetAudioFileStream());
                AudioMimeType = "audio/wav";
                MainThread.BeginInvokeOnMainThread(() => this.OnFinishedRecording?.Invoke());
            };
        }

        public async void StartRecording()
        {
            // async void, so callers cannot await the start. Zero is reported right away so a
            // display shows 0 before the first tick.
            await ars.StartRecording();
            this.OnElapsedSeconds?.Invoke(0);
            this.StartTimer();
        }

        public async void StopRecording()
        {
            await ars.StopRecording();
            this.timer?.Dispose();
        }

        private void StartTimer()
        {
            // Any previous timer is disposed so a restart never leaves two timers counting.
            this.timer?.Dispose();
            this.ElapsedSeconds = 0.0;
            this.timer = new Timer { Interval = 1000 };
            this.timer.Elapsed += (sender, args) =>
            {
                // The increment runs inside the main-thread callback, so the counter only changes
                // on the main thread. Three ticks report 1, 2 and 3.
                MainThread.BeginInvokeOnMainThread(() => this.OnElapsedSeconds?.Invoke(++this.ElapsedSeconds));
            };
            this.timer.Start();
        }

        private static byte[] GetBytes(Stream s)
        {
            using (var memoryStream = new MemoryStream())
            {
                // Copies from the stream's current position to its end into memory.
                s.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
