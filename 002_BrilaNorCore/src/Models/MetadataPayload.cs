/*
 * Passes a point id, note id, route id and metadata type, plus a parameterless OnCountChanged
 * callback.
 */
using System;

namespace BrilaNor.Core.Models;

public class MetadataPayload :  IMetadataPayload
{
    public string PointId { get; set; }
    public string NoteId { get; set; }
    public string RouteId { get; set; }
    public Action OnCountChanged { get; set; }
    public MetaDataType Type { get; set; }
}
