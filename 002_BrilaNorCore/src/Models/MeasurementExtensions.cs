/*
 * Try-style extension methods that turn an IMeasurement into a specific measurement interface.
 * Most of them check for null, then check the measurement's Type, then try an `as` cast. They
 * return true only when that cast succeeds, and the out value is null whenever they return false.
 * Callers can write `if (m.AsNumeric(out var n)) use(n.Value);` without checking for null first.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.Models;

public static class MeasurementExtensions
{
    /// <summary>
    /// True only for Acceleration, Velocity, Envelope2 or Envelope3 measurements whose object also
    /// implements ISignatureMeasurement; a matching Type on an object without that interface still
    /// returns false.
    /// </summary>
    public static bool AsSignature(this IMeasurement? measurement, out ISignatureMeasurement? signatureMeasurement)
    {
        // Set before any check so that every false path leaves the out value null.
        signatureMeasurement = null;

        if (measurement is not null
            && (measurement.Type is MeasurementType.Acceleration or MeasurementType.Velocity or MeasurementType.Envelope2 or MeasurementType.Envelope3))
        {
            signatureMeasurement = measurement as ISignatureMeasurement;

            return signatureMeasurement is not null;
        }

        return false;
    }

    /// <summary>
    /// Narrower than AsSignature: only the Acceleration type passes, but the result has the same
    /// ISignatureMeasurement interface.
    /// </summary>
    public static bool AsAcceleration(this IMeasurement? measurement, out ISignatureMeasurement? accelerationMeasurement)
    {
        accelerationMeasurement = null;

        if (measurement is not null
            && measurement.Type is MeasurementType.Acceleration)
        {
            accelerationMeasurement = measurement as ISignatureMeasurement;

            return accelerationMeasurement is not null;
        }

        return false;
    }

    /// <summary>
    /// Same pattern as AsAcceleration, restricted to the Velocity type.
    /// </summary>
    public static bool AsVelocity(this IMeasurement? measurement, out ISignatureMeasurement? mMeasurement)
    {
        mMeasurement = null;

        if (measurement is not null
            && measurement.Type is MeasurementType.Velocity)
        {
            mMeasurement = measurement as ISignatureMeasurement;

            return mMeasurement is not null;
        }

        return false;
    }

    public static bool AsEnvelope(this IMeasurement? measurement, out ISignatureMeasurement? envelopeMeasurement)
    {
        envelopeMeasurement = null;

        if (measurement is not null)
        {
            envelopeMeasurement = measurement as ISignatureMeasurement;

            return envelopeMeasurement is not null;
        }

        return false;
    }

    /// <summary>
    /// Both Numeric and Temperature measurements are read through INumericValueMeasurement, so a
    /// temperature reading passes here.
    /// </summary>
    public static bool AsNumeric(this IMeasurement? measurement, out INumericValueMeasurement? numericMeasurement)
    {
        numericMeasurement = null;

        if (measurement is  null)
        {
            return false;
        }

        if(measurement.Type is not (MeasurementType.Numeric or MeasurementType.Temperature))
        {
            return false;
        }

        numericMeasurement = measurement as INumericValueMeasurement;

        return numericMeasurement is not null;
    }

    /// <summary>
    /// Passes only for the Compliance type whose object implements IComplianceMeasurement.
    /// </summary>
    public static bool AsCompliance(this IMeasurement? measurement, out IComplianceMeasurement? complianceMeasurement)
    {
        complianceMeasurement = null;

        if (measurement is null)
        {
            return false;
        }

        if (measurement.Type is not MeasurementType.Compliance)
        {
            return false;
        }

        complianceMeasurement = measurement as IComplianceMeasurement;

        return complianceMeasurement is not null;
    }

    /// <summary>
    /// Passes only for the SingleChoice type whose object implements ISingleChoiceMeasurement.
    /// </summary>
    public static bool AsSingleChoice(this IMeasurement? measurement, out ISingleChoiceMeasurement? singleChoiceMeasurement)
    {
        singleChoiceMeasurement = null;

        if (measurement is null)
        {
            return false;
        }

        if (measurement.Type is not MeasurementType.SingleChoice)
        {
            return false;
        }

        singleChoiceMeasurement = measurement as ISingleChoiceMeasurement;

        return singleChoiceMeasurement is not null;
    }

    /// <summary>
    /// Passes only for the MultiChoice type whose object implements IMultiChoiceMeasurement.
    /// </summary>
    public static bool AsMultiChoice(this IMeasurement? measurement, out IMultiChoiceMeasurement? multiChoiceMeasurement)
    {
        multiChoiceMeasurement = null;

        if (measurement is null)
        {
            return false;
        }

        if (measurement.Type is not MeasurementType.MultiChoice)
        {
            return false;
        }

        multiChoiceMeasurement = measurement as IMultiChoiceMeasurement;

        return multiChoiceMeasurement is not null;
    }
}
