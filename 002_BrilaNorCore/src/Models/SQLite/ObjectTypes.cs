namespace BrilaNor.Core.Models.SQLite;

using System;

/// <summary>
/// Tells how a stored setting value must be parsed.
/// </summary>
public enum ObjectTypes
{
    Integer = 0,
    String = 1,
    File = 2,
    Json = 3,
    /// <summary>
    /// This is a legacy object type that will not match with the enum RouteSession. 
    /// When we pulled the object we parsed it into the newer RouteSession-object, 
    /// so any updates to properties wont be available when trying to deserialize the object
    /// This problem also lies in the fact that we where serializing Routes to JSON from the Keystore
    /// the object type no longer serves a purpose as an AppSetting-stored object.
    /// </summary>
    [Obsolete("Do not use")]
    ObjectTypeRouteSession = 4,
    /// <summary>
    /// Value 4 stays reserved by the obsolete entry, so new entries must skip it.
    /// </summary>
    StandAloneModeMachine = 5,
    Boolean = 6,
}
