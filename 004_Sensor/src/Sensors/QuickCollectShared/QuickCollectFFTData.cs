using Sensor.Sensors.QuickCollect;

namespace Sensor.Sensors.QuickCollectShared;

/// <summary>
/// Defines the data returned after a successful Spectrum FFT Data request.
/// </summary>
public class QuickCollectFFTData: IQuickCollectMeasurement
{
    /// <summary>
    /// The total acceleration-envelope overall value.
    /// </summary>
    public double OverallGe { get; private set; }

    /// <summary>
    /// The total velocity overall value.
    /// </summary>
    public double OverallVelocity { get; private set; }

    /// <summary>
    /// The temperature reading at the time of measurement
    /// </summary>
    public double Temperature { get; private set; }

    /// <summary>
    /// Mirrors QuickCollectOverallData.Overload, which documents whether the ADC overloaded during
    /// the measurement.
    /// </summary>
    public bool Overload { get; private set; }

    /// <summary>
    /// The frequency spectrum data for velocity.
    /// </summary>
    public QuickCollectFFTSpectrum VelocitySpectrum {get; private set;}

    /// <summary>
    /// The frequency spectrum data for acceleration-envelope.
    /// </summary>
    public QuickCollectFFTSpectrum GeSpectrum {get; private set;}

    public DateTimeOffset MeasurementTimeStamp { get; private set; }
    
    /// <summary>
    /// The parameterless constructor leaves both spectra null and the timestamp at
    /// default(DateTimeOffset). Readers must not assume the spectra are present.
    /// </summary>
    public QuickCollectFFTData() {}
    public QuickCollectFFTData(double gE, double velocity, double temp, QuickCollectFFTSpectrum velocitySpectrum, QuickCollectFFTSpectrum accelerationEnvelopeSpectrum, bool overload)
    {
        OverallGe = gE;
        OverallVelocity = velocity;
        Temperature = temp ;
        VelocitySpectrum = velocitySpectrum;
        GeSpectrum = accelerationEnvelopeSpectrum;
        Overload = overload;
        // The timestamp is set when the object is built, not when the sensor measured.
        // DateTime.Now converts implicitly to a DateTimeOffset carrying the local offset.
        MeasurementTimeStamp = DateTime.Now;
    }


}
