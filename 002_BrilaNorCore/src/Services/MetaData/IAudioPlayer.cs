/*
 * Plays, stops and cleans up audio. The factory builds a player from bytes with a playback-time
 * callback and a finished callback that receives the player.
 */
namespace BrilaNor.Core.Services.MetaData;

public interface IAudioPlayer
{
    void Play();
    void Stop();

    void Cleanup();
}

public interface IAudioPlayerFactory
{
    IAudioPlayer Create(byte[] audioData, Action<double> onPlaybackTimeChanged, Action<IAudioPlayer> onPlaybackFinished);
}
