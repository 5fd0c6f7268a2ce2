/*
 * Converts interface-typed models into SQLite row classes by copying their properties into new
 * objects. The measurement conversion first copies the fields every measurement shares, then uses
 * the measurement's Type to copy the fields that only one kind has.
 */
using BrilaNor.Core.Models.SQLite;
using SQLite;

namespace BrilaNor.Core.Models;

public static class ModelExtensions
{
    /// <summary>
    /// Copies only Key and Value into a new SQLiteSetting.
    /// </summary>
    public static SQLiteSetting FromInterface(this ISQLiteSetting setting)
    {
        return new SQLiteSetting
        {
            Key = setting.Key,
            Value = setting.Value
        };
    }

    /// <summary>
    /// Copies identity, status, name and sync-version fields into a new SQLiteUser.
    /// </summary>
    public static SQLiteUser FromInterface(this IUser user)
    {
        return new SQLiteUser
        {
            Username = user.Username,
            Id = user.Id,
            Email = user.Email,
            UserStatus = user.UserStatus,
            FirstName = user.FirstName,
            LastName = user.LastName,
            LastSynced = user.LastSynced,
            LastSyncedVersion = user.LastSyncedVersion,
            Version = user.Version
        };
    }

    /// <summary>
    /// Common fields are set for every type; type-specific fields are filled by the switch below.
    /// </summary>
    public static SQLiteMeasurement FromInterface(this IMeasurement measurement)
    {
        SQLiteMeasurement sqliteMeasurement = new SQLiteMeasurement
        {
            RouteId = measurement.RouteId,
            Id = measurement.Id,
            Synced = measurement.Synced,
            PointId = measurement.PointId,
            Type = measurement.Type,
            ExternalSensorUsed = measurement.ExternalSensorUsed,
            MeasurementAlarmStatus = measurement.MeasurementAlarmStatus,
            TimeStamp = measurement.TimeStamp,
            SensorSerialNumber = measurement.SensorSerialNumber,
            SyncedTimestamp = measurement.SyncedTimestamp,
            SkipUpload = measurement.SkipUpload
        };

        // Types not listed here keep the type-specific columns at their defaults.
        switch (measurement.Type)
        {
            case MeasurementType.SingleChoice:
                // Precondition: a measurement whose Type is SingleChoice must implement
                // ISingleChoiceMeasurement; otherwise `as` yields null and this member access
                // throws NullReferenceException. The same holds for every case below.
                sqliteMeasurement.Answer = (measurement as ISingleChoiceMeasurement).Answer;
                break;
            case MeasurementType.MultiChoice:
                sqliteMeasurement.Answers = (measurement as IMultiChoiceMeasurement).Answers;
                break;
            case MeasurementType.Compliance:
                sqliteMeasurement.NodeID = (measurement as IComplianceMeasurement).NodeID;
                sqliteMeasurement.ComplianceStatus = (measurement as IComplianceMeasurement).ComplianceStatus;
                break;
            // Temperature and Numeric share INumericValueMeasurement, so both store Unit and
            // Value.
            case MeasurementType.Temperature:
            case MeasurementType.Numeric:
                sqliteMeasurement.Unit = (measurement as INumericValueMeasurement).Unit;
                sqliteMeasurement.Value = (measurement as INumericValueMeasurement).Value;
                break;
            // The four signature types all store spectrum, time waveform, RPM and overall value.
            case MeasurementType.Acceleration:
            case MeasurementType.Velocity:
            case MeasurementType.Envelope2:
            case MeasurementType.Envelope3:
                ISignatureMeasurement signatureMeasurement = measurement as ISignatureMeasurement;
                sqliteMeasurement.Spectrum = signatureMeasurement.Spectrum;
                sqliteMeasurement.TimeWaveForm = signatureMeasurement.TimeWaveForm;
                sqliteMeasurement.SpeedRPM = signatureMeasurement.SpeedRPM;
                sqliteMeasurement.Overall = signatureMeasurement.Overall;
                break;
        }

        return sqliteMeasurement;
    }

    /// <summary>
    /// Copies ids, name, extension, modification time, metadata and tags into a new SQLiteFileInfo.
    /// </summary>
    public static SQLiteFileInfo FromInterface(this IFileInfo fileInfo)
    {
        return new SQLiteFileInfo()
        {
            Id = fileInfo.Id,
            BrilaNorLocalId = fileInfo.BrilaNorLocalId,
            NodeId = fileInfo.NodeId,
            FileName = fileInfo.FileName,
            FilenameExtension = fileInfo.FilenameExtension,
            LastModified = fileInfo.LastModified,
            MetaData = fileInfo.MetaData,
            Tags = fileInfo.Tags
        };
    }

    /// <summary>
    /// Copies every IMetaData field into a new SQLiteMetadata row.
    /// </summary>
    public static SQLiteMetadata FromInterface(this IMetaData metadata)
    {
        return new SQLiteMetadata()
        {
            Id = metadata.Id,
            RouteId = metadata.RouteId,
            Type = metadata.Type,
            PointId = metadata.PointId,
            SyncedTimestamp = metadata.SyncedTimestamp,
            TimeStamp = metadata.TimeStamp,
            AudioLength = metadata.AudioLength,
            MIMEType = metadata.MIMEType,
            Note = metadata.Note,
            Synced = metadata.Synced
        };
    }
}
