/*
 * Describes a photo, audio or note attachment as a measurement, with its note, audio length, kind
 * and MIME type.
 */
namespace BrilaNor.Core.Models;
public interface IMetaData : IBraretoMeasurement
{
    string Note { get; set; }
    string AudioLength { get; set; }
    MetaDataType Type { get; set; }
    string MIMEType { get; set; }
}
