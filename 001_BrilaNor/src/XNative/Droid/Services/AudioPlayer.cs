/*
 * Plays recorded audio on Android. The factory writes the bytes to a uniquely named temp .mp4
 * file, and each AudioPlayer plays that file through a new MediaPlayer created on every Play call.
 * Completion is reported through the finished callback, and failures are logged rather than
 * thrown.
 */
using Android.Media;
using Foundation;
using BrilaNor.Core.Services.MetaData;
using BrilaNor.Core.TinyIoC;
using System;
using System.IO;

namespace BrilaNor.XNative.Droid.Services
{
    public class AudioPlayerFactory : IAudioPlayerFactory
    {
        public IAudioPlayer Create(byte[] audioData, Action<double> onPlaybackTimeChanged, Action<IAudioPlayer> onPlaybackFinished)
        {
            // Every player gets its own temp file, so earlier players keep their audio.
            var tempFilePath = Path.Combine(Path.GetTempPath(), "temp_playback_" + Guid.NewGuid().ToString("N") + ".mp4");
            File.WriteAllBytes(tempFilePath, audioData);
            return new AudioPlayer(tempFilePath, onPlaybackTimeChanged, onPlaybackFinished);
        }
    }

    public class AudioPlayer : IAudioPlayer
    {
        MediaPlayer mediaPlayer;
        private readonly string path;
        private readonly Action<double> onPlaybackTimeChanged;
        private readonly Action<IAudioPlayer> onPlaybackFinished;
        private readonly ILogger logger;

        public AudioPlayer(string path, Action<double> onPlaybackTimeChanged, Action<IAudioPlayer> onPlaybackFinished)
        {
            this.path = path;
            this.onPlaybackFinished = onPlaybackFinished;
            this.onPlaybackTimeChanged = onPlaybackTimeChanged;
            this.logger = CoreIocContainer.Resolve<ILogger>();
        }

        public void Play()
        {
            // A player that is still playing is released before a new one is created, so a second
            // Play starts again from the beginning.
            if (mediaPlayer?.IsPlaying ?? false) { Stop(); }
            mediaPlayer = new MediaPlayer();

            try
            {
                mediaPlayer.SetDataSource(path);
                mediaPlayer.Completion += (s, e) => onPlaybackFinished?.Invoke(this);
                // Prepare runs synchronously, so Start follows only once the file is loaded;
                // errors from the path or from decoding land in the catch below.
                mediaPlayer.Prepare();
                mediaPlayer.Start();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed playback of audio: " + ex.Message);
            }
        }

        public void Stop()
        {
            // After Release the instance is dropped, and the next Play builds a new one.
            mediaPlayer?.Release();
            mediaPlayer = null;
        }

        public void Cleanup()
        {
            
        }
    }
}
