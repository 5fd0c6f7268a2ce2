/*
 * Builds the MeasurementRequest items uploaded for route or ad hoc collection. Three ToRequest
 * overloads handle photo, audio or note metadata, sensor or questionnaire measurements, and a
 * missing-data report for a node. The measurement overload tries numeric, single choice and multi
 * choice first, which need no settings, and only then needs QuickCollect settings to resolve
 * detection type, window type and x-axis unit for acceleration, velocity or envelope.
 * ToBraretoMeasurement picks the MeasurementType string from the one payload passed in, and
 * ToSignatureData fills the shared SensorData shape used by the three signature types.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.TinyIoC;
using Sensor.Sensors.QuickCollect;
using Sensor.Sensors.QuickCollectShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace BrilaNor.Core.Api.Measurements
{
    public class CreateMeasurementRequest
    {
        /// <summary>
        /// Used as the time waveform y unit in ToSignatureData whatever the settings give as
        /// YAxisUnit.
        /// </summary>
        private const string EU_G = "g";
        private const string NUMERIC_TYPE = "numeric";
        private const string SINGLE_CHOICE_TYPE = "single_choice";
        private const string MULTI_CHOICE_TYPE = "multi_choice";
        private const string ACCELERATION_TYPE = "acceleration";
        private const string ENVELOPE_TYPE = "envelope";
        private const string VELOCITY_TYPE = "velocity";
        private const string MISSING_DATA = "missing_data";
        private const string NOTE = "note";
        /// <summary>
        /// Public, unlike the other type strings, and set for both photo and audio metadata.
        /// </summary>
        public const string MEDIA = "media";

        /// <summary>
        /// Holds a request id and a list of items; the static builders below return single
        /// MeasurementRequest items, not this wrapper.
        /// </summary>
        public string RequestID { get; set; }
        public List<MeasurementRequest> Measurements { get; set; }

        /// <summary>
        /// Of the three overloads only this one assigns a RequestID, a new Guid per call. For Photo
        /// or Audio, media must not be null, since Convert.ToBase64String throws
        /// ArgumentNullException on null. For any other type except Note, MeasurementType stays
        /// null.
        /// </summary>
        public static MeasurementRequest ToRequest(IMetaData metaData, string appVersion, string appBuild, string platform, bool isAdHoc = false, byte[] media = null)
        {
            MeasurementRequest request = new()
            {
                RequestID = Guid.NewGuid().ToString(),
                PointID = metaData.PointId,
                Timestamp = metaData.TimeStamp.ToUnixTimeMilliseconds(),
            };

            // Same collection type rule as the other builders: "adhoc" when isAdHoc is true,
            // otherwise "route".
            string collectionType = isAdHoc ? "adhoc" : "route";

            request.Tags = new MeasurementTags
            {
                BrilaNorVersion = appVersion,
                BrilaNorBuild = appBuild,
                BrilaNorPlatform = platform,
                BrilaNorCollectionType = collectionType,
            };
            // Ad hoc collections carry no route, so RouteId is null even when the metadata has
            // one.
            request.Tags.RouteId = isAdHoc ? null : metaData.RouteId;

            if (metaData.Type.Equals(MetaDataType.Photo) || metaData.Type.Equals(MetaDataType.Audio))
            {
                // Bytes go into the JSON as base64 text; for example 3 bytes become 4 characters.
                request.Media = Convert.ToBase64String(media);
                request.MeasurementType = MEDIA;
                request.MIMEType = metaData.MIMEType;
            }

            if (metaData.Type.Equals(MetaDataType.Note))
            {
                request.Note = metaData.Note;
                request.MeasurementType = NOTE;
            }

            return request;
        }

        /// <summary>
        /// Returns null when the measurement is none of the known kinds, or when it is a signature
        /// kind and settings is null. Order of the checks matters: the first As* call that succeeds
        /// decides the payload.
        /// </summary>
        public static MeasurementRequest? ToRequest(IMeasurement measurement, QuickCollectSensorSettings? settings, string appVersion, string appBuild, string platform, bool isAdHoc = false)
        {
            // Fist check if the measurement is Numeric
            if (measurement.AsNumeric(out INumericValueMeasurement? numeric))
            {
                var data = ToNumericData(numeric!.Value, numeric!.Unit);
                string collectionType = isAdHoc ? "adhoc" : "route";
                // ToBraretoMeasurement sets MeasurementType to numeric because only numericData is
                // passed.
                MeasurementRequest request = ToBraretoMeasurement(measurement.PointId, measurement.TimeStamp.ToUnixTimeMilliseconds(), numericData: data);
                request.Tags = new MeasurementTags
                {
                    BrilaNorVersion = appVersion,
                    BrilaNorBuild = appBuild,
                    BrilaNorPlatform = platform,
                    BrilaNorCollectionType = collectionType,
                    RouteId = isAdHoc ? null : measurement.RouteId,
                    SensorSerialNumber = numeric.SensorSerialNumber
                };
                return request;
            }
            // ... or SingleChoice
            if (measurement.AsSingleChoice(out ISingleChoiceMeasurement? singleChoice))
            {
                var singleChoiceData = ToSingleChoiceData(singleChoice!.Answer);
                string collectionType = isAdHoc ? "adhoc" : "route";
                MeasurementRequest request = ToBraretoMeasurement(measurement.PointId, measurement.TimeStamp.ToUnixTimeMilliseconds(), singleChoiceData: singleChoiceData);
                request.Tags = new MeasurementTags
                {
                    BrilaNorVersion = appVersion,
                    BrilaNorBuild = appBuild,
                    BrilaNorPlatform = platform,
                    BrilaNorCollectionType = collectionType,
                    RouteId = isAdHoc ? null : measurement.RouteId
                };
                return request;
            }
            // ... or MultiChoice
            if (measurement.AsMultiChoice(out IMultiChoiceMeasurement? multiChoice))
            {
                var multiChoiceData = ToMultiChoiceData(multiChoice!.Answers);
                string collectionType = isAdHoc ? "adhoc" : "route";
                MeasurementRequest request = ToBraretoMeasurement(measurement.PointId, measurement.TimeStamp.ToUnixTimeMilliseconds(), multiChoiceData: multiChoiceData);
                request.Tags = new MeasurementTags
                {
                    BrilaNorVersion = appVersion,
                    BrilaNorBuild = appBuild,
                    BrilaNorPlatform = platform,
                    BrilaNorCollectionType = collectionType,
                    RouteId = isAdHoc ? null : measurement.RouteId
                };
                return request;
            }
                            
            // Everything below needs settings for axis and window descriptions, so without them no
            // signature request can be built.
            if (settings is null)
                return null;

            QuickCollectConstants.DetectionType? detectionType = null;
            try
            {
                // It is okay to not have a detectionType as QC1 can "emulate" it when inputting the configId & versionId (some models do not have the setting)
                detectionType = QuickCollectConstants.GetEnumByDescription<QuickCollectConstants.DetectionType>(settings.DetectionType);
            }
            catch (ArgumentException ae)
            {
                // A failed lookup is logged and detectionType stays null, so the request is still
                // built without it.
                CoreIocContainer.Resolve<Foundation.ILogger>().Error(ae, "Detection type missing for measurement");
            }


            // Unlike detection type, these two lookups are not inside a try, so any exception they
            // raise reaches the caller.
            QuickCollectConstants.WindowType windowType = QuickCollectConstants.GetEnumByDescription<QuickCollectConstants.WindowType>(settings.WindowType);
            QuickCollectConstants.X_AxisUnits xAxisUnits = QuickCollectConstants.GetEnumByDescription<QuickCollectConstants.X_AxisUnits>(settings.XAxisUnit);
            // Acceleration is tried before velocity and envelope; the null-forgiving operators
            // rely on ToSignatureData checking both lists for null itself.
            if (measurement.AsAcceleration(out ISignatureMeasurement? acceleration))
            {

                var data = ToSignatureData<AccelerationData>(
                    acceleration!.TimeWaveForm!,
                    acceleration.Spectrum!,
                    acceleration.Overall,
                    settings.YAxisUnit,
                    xAxisUnits.DisplayName(),
                    windowType.DisplayName(),
                    acceleration.SpeedRPM
                    );
                MeasurementRequest request = ToBraretoMeasurement(measurement.PointId, measurement.TimeStamp.ToUnixTimeMilliseconds(), accelerationData: data);

                // MeasurementInfo fills RouteId from the measurement, so it is overwritten below
                // to null for ad hoc collections; the app tags are added after because
                // MeasurementInfo does not set them.
                request.Tags = MeasurementInfo(acceleration, settings.ConfigId, settings.VersionId, detectionType);
                request.Tags.BrilaNorPlatform = platform;
                request.Tags.BrilaNorVersion = appVersion;
                request.Tags.BrilaNorBuild = appBuild;
                request.Tags.BrilaNorCollectionType = isAdHoc ? "adhoc" : "route";
                request.Tags.RouteId = isAdHoc ? null : measurement.RouteId;
                return request;
            }
            else if (measurement.AsVelocity(out ISignatureMeasurement? velocity))
            {
                var data = ToSignatureData<VelocityData>(
                    velocity!.TimeWaveForm!,
                    velocity.Spectrum!,
                    velocity.Overall,
                    settings.YAxisUnit,
                    xAxisUnits.DisplayName(),
                    windowType.DisplayName(),
                    velocity.SpeedRPM
                    );
                MeasurementRequest request = ToBraretoMeasurement(measurement.PointId, measurement.TimeStamp.ToUnixTimeMilliseconds(), velocityData: data);

                request.Tags = MeasurementInfo(velocity, settings.ConfigId, settings.VersionId, detectionType);
                request.Tags.BrilaNorPlatform = platform;
                request.Tags.BrilaNorVersion = appVersion;
                request.Tags.BrilaNorBuild = appBuild;
                request.Tags.BrilaNorCollectionType = isAdHoc ? "adhoc" : "route";
                request.Tags.RouteId = isAdHoc ? null : measurement.RouteId;
                return request;
            }
            else if (measurement.AsEnvelope(out ISignatureMeasurement? envelope))
            {
                var data = ToSignatureData<EnvelopeData>(
                    envelope!.TimeWaveForm!,
                    envelope.Spectrum!,
                    envelope.Overall,
                    settings.YAxisUnit,
                    xAxisUnits.DisplayName(),
                    windowType.DisplayName(),
                    envelope.SpeedRPM
                    );
                MeasurementRequest request = ToBraretoMeasurement(measurement.PointId, measurement.TimeStamp.ToUnixTimeMilliseconds(), envelopeData: data);

                request.Tags = MeasurementInfo(envelope, settings.ConfigId, settings.VersionId, detectionType);
                request.Tags.BrilaNorPlatform = platform;
                request.Tags.BrilaNorVersion = appVersion;
                request.Tags.BrilaNorBuild = appBuild;
                request.Tags.BrilaNorCollectionType = isAdHoc ? "adhoc" : "route";
                request.Tags.RouteId = isAdHoc ? null : measurement.RouteId;
                return request;
            }
            // Reached when settings exist but the measurement is not acceleration, velocity or
            // envelope.
            return null;

        }

        /// <summary>
        /// Reports that no reading was taken at a node; unlike the other overloads it sets no
        /// RequestID and no app version, build, platform or collection type tags, and routeId is
        /// stored as given.
        /// </summary>
        public static MeasurementRequest ToRequest(string nodeId, string reason, DateTimeOffset createdAt, string routeId)
        {
            return new()
            {
                PointID = nodeId,
                Timestamp = createdAt.ToUnixTimeMilliseconds(),
                MeasurementType = MISSING_DATA,
                MissingData = new()
                {
                    Reason = reason
                },
                Tags = new()
                {
                    RouteId = routeId
                }
            };
        }

        /// <summary>
        /// Callers pass exactly one payload; if several were set, the first non-null in the order
        /// numeric, single choice, multi choice, acceleration, envelope, velocity wins, and with
        /// none MeasurementType stays null.
        /// </summary>
        private static MeasurementRequest ToBraretoMeasurement(
            string pointId,
            long timestamp,
            NumericData? numericData = null,
            SingleChoiceData? singleChoiceData = null,
            MultiChoiceData? multiChoiceData = null,
            AccelerationData? accelerationData = null,
            VelocityData? velocityData = null,
            EnvelopeData? envelopeData = null)
        {
            MeasurementRequest request = new()
            {
                PointID = pointId,
                Timestamp = timestamp
            };
            if (numericData != null)
            {
                request.MeasurementType = NUMERIC_TYPE;
                request.NumericData = numericData;
            }
            else if (singleChoiceData != null)
            {
                request.MeasurementType = SINGLE_CHOICE_TYPE;
                request.SingleChoiceData = singleChoiceData;
            }
            else if (multiChoiceData != null)
            {
                request.MeasurementType = MULTI_CHOICE_TYPE;
                request.MultiChoiceData = multiChoiceData;
            }
            else if (accelerationData != null)
            {
                request.MeasurementType = ACCELERATION_TYPE;
                request.AccelerationData = accelerationData;
            }
            else if (envelopeData != null)
            {
                request.MeasurementType = ENVELOPE_TYPE;
                request.EnvelopeData = envelopeData;
            }
            else if (velocityData != null)
            {
                request.MeasurementType = VELOCITY_TYPE;
                request.VelocityData = velocityData;
            }

            return request;
        }

        /// <summary>
        /// Builds only the sensor-related tags; callers add platform, version, build and collection
        /// type, and replace RouteId for ad hoc collections.
        /// </summary>
        public static MeasurementTags MeasurementInfo(IMeasurement measurement, string? configID = null, string? versionID = null, QuickCollectConstants.DetectionType? detectionType = null)
        {
            return new MeasurementTags
            {
                ConfigurationId = configID,
                ConfigurationVersionId = versionID,
                RouteId = measurement.RouteId,
                SensorSerialNumber = measurement.SensorSerialNumber,
                UsingExtensionSensor = measurement.ExternalSensorUsed,
                DetectionType = detectionType,
            };
        }

        private static NumericData ToNumericData(double value, string unit)
        {
            return new NumericData()
            {
                Value = value,
                Unit = unit
            };
        }

        private static SingleChoiceData ToSingleChoiceData(string answer)
        {
            return new SingleChoiceData()
            {
                Answer = answer
            };
        }

        /// <summary>
        /// The array is assigned by reference, so later changes to it show in the request.
        /// </summary>
        private static MultiChoiceData ToMultiChoiceData(string[] answers)
        {
            return new MultiChoiceData()
            {
                Answers = answers
            };
        }

        /// <summary>
        /// One generic method serves all three SensorData subclasses since they share the same
        /// fields. Empty or null lists leave TimeWaveForm or Spectrum null rather than holding an
        /// empty coordinate list.
        /// </summary>
        private static T ToSignatureData<T>(List<SensorDataValuePair> twfPairs, List<SensorDataValuePair>? spectrumPairs, double? spectrumOverall, string? yUnit, string? spectrumXUnit, string? windowType, double speedRPM) where T : SensorData, new()
        {
            // Always create all the new SensorData types(Accel, Envelope, Velocity) as they are the same
            T data = new();

            // The waveform is always in g over seconds; for example two pairs become two
            // coordinates with YUnit "g" and XUnit "s".
            if (twfPairs != null && twfPairs.Any())
            {
                data.TimeWaveForm = new TimeWaveForm
                {
                    YUnit = EU_G,
                    XUnit = "s",
                    Coordinates = twfPairs.Select(s => s.ToCoordinate()).ToList(),
                };
            }

            // With no overall value, OverallValue stays 0 and Unit stays null, even when yUnit is
            // given.
            if (spectrumOverall != null)
            {
                data.OverallValue = spectrumOverall.Value;
                data.Unit = yUnit;
            }

            if (spectrumPairs != null && spectrumPairs.Any())
            {
                // The spectrum takes yUnit from the settings and is the only place speedRPM is
                // stored.
                data.Spectrum = new
                    SpectrumData
                {
                    YUnit = yUnit,
                    XUnit = spectrumXUnit,
                    WindowType = windowType,
                    Coordinates = spectrumPairs.Select(s => s.ToCoordinate()).ToList(),
                    SpeedRPM = speedRPM
                };
            }


            return data;
        }
    }
}
