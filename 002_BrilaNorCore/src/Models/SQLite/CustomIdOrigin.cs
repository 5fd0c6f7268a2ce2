namespace BrilaNor.Core.Models.SQLite;

/// <summary>
/// Used to keep track of which custom id's that are local, and which that
/// are from the remote database. It is used when an ID is created, which is then used
/// to set the origin. The serverdb knows the difference of what is an actual id, and what
/// is a customid. 
/// </summary>
public enum CustomIdOrigin
{
    /// <summary>
    /// Unknown covers ids whose origin could not be determined when created.
    /// </summary>
    Local,
    Remote,
    Unknown,
}
