/*
 * Carries the point, note and route ids a metadata screen works on, its kind, and a callback for
 * count changes.
 */
namespace BrilaNor.Core.Models;

using System;

public interface IMetadataPayload
{
    string PointId { get; set; }
    string NoteId { get; set; }
    string RouteId { get; set; }
    Action OnCountChanged { get; set; }
    MetaDataType Type { get; set; }
}
