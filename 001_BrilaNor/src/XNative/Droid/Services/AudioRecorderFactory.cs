/*
 * Supplies the core layer with recorders from the AudioRecorder plugin, each capped at the given
 * maximum recording length.
 */
using Plugin.AudioRecorder;
using BrilaNor.Core.Services.MetaData;
using System;

namespace BrilaNor.XNative.Droid.Services
{
    public class AudioRecorderFactory : IAudioRecorderFactory
	{
        public IAudioRecorder Create(TimeSpan maxRecordingLength)
        {
            return new AudioRecorder(maxRecordingLength);
        }
    }
}
