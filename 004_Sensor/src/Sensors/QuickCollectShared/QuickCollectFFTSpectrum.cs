namespace Sensor.Sensors.QuickCollectShared;

/// <summary>
/// Defines the set of data points that are related to each other, such as FFT data.
/// </summary>
public class QuickCollectFFTSpectrum
{
    /// <summary>
    /// The list of descerete points that make up the spectrum
    /// </summary>
    public List<SensorDataValuePair> FFTSpectrum { get; private set; }

    /// <summary>
    /// The size of the frequency steps.
    /// </summary>
    public double FrequencyStep { get; set; }

    /// <summary>
    /// The max point in the given spectrum
    /// </summary>
    public MaxValuePair MaxValue { get; set; }

    public string Detection { get; set; }

    public float ScaleFactor { get; set; }

    /// <summary>
    /// This constructor sets only the points. FrequencyStep and ScaleFactor stay at zero, and
    /// MaxValue and Detection stay null until they are assigned.
    /// </summary>
    public QuickCollectFFTSpectrum(List<SensorDataValuePair> spectrum)
    {
        // The list is stored as passed, so later changes to the caller's list show up in this
        // spectrum.
        FFTSpectrum = spectrum;
    }

    public QuickCollectFFTSpectrum(List<SensorDataValuePair> spectrum, double frequencyStep, MaxValuePair maxValue,
        string detection, float scaleFactor)
    {
        FFTSpectrum = spectrum;
        FrequencyStep = frequencyStep;
        MaxValue = maxValue;
        Detection = detection;
        ScaleFactor = scaleFactor;
    }



}

/// <summary>
/// Defines a coordinate, where X == frequency and Y == value.
/// </summary>
public class MaxValuePair
{
    /// <summary>
    /// The X-axis value of the sensor data point.
    /// </summary>
    public double Frequency { get; private set; }

    /// <summary>
    /// The Y-axis value of the sensor data point.
    /// </summary>
    public double Value { get; private set; }

    /// <summary>
    /// Leaves both coordinates at 0.
    /// </summary>
    public MaxValuePair() {}

    public MaxValuePair(double frequency, double value)
    {
        Frequency = frequency;
        Value = value;
    }
}
