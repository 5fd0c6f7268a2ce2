/*
 * Kinds of metadata a point can carry: photo, audio, note or live audio.
 */
namespace BrilaNor.Core.Models;
public enum MetaDataType
{
    Photo,
    Audio,
    Note,
    LiveAudio,
}
