/*
 * Turns raw device packets into combined overall readings. HandlePacket parses each byte array and
 * passes packets with identifier 0x5001 to AddOverallPacket. Any other identifier, or a parse
 * exception, is reported through onError, and every later packet is then dropped. AddOverallPacket
 * matches the packet path to a request, skips packets whose measurement id differs, and stores the
 * velocity RMS or the envelope peak-to-peak value. When both values are present, one reading goes
 * to dataCallback and both are cleared. SetCompleted also stops all processing.
 */
namespace Sensor.Sensors.QuickCollect2
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Foundation;
  using Sensor.Sensors.QuickCollect2.Parsers;
  using Sensor.Sensors.QuickCollectShared;

  public class Valyrian2LiveReadingMeasurement : IValyrian2Measurement
  {
    /// <summary>
    /// Each holds the newest value of its kind until its partner arrives; null means nothing has
    /// been received since the last emitted reading.
    /// </summary>
    private float? lastVelocity;
    private float? lastEnvelope3;
    /// <summary>
    /// Unlike the pair above, this is never reset, so each reading carries the temperature from the
    /// latest accepted packet of either type.
    /// </summary>
    private float lastTemperature = float.NaN;

    private readonly Action<QuickCollectOverallData> dataCallback;
    private readonly Action<Valyrian2Exception> onError;

    private bool failed = false;
    private bool completed = false;

    private readonly IList<Valyrian2MeasurementRequest> requests;
    private readonly ILogger logger;

    public Valyrian2LiveReadingMeasurement(
        IList<Valyrian2MeasurementRequest> requests,
        Action<QuickCollectOverallData> dataCallback,
        Action<Valyrian2Exception> onError,
        ILogger logger)
    {
      this.requests = requests;
      this.logger = logger;
      this.dataCallback = dataCallback;
      this.onError = onError;
    }

    ~Valyrian2LiveReadingMeasurement()
    {
    }

    public void SetCompleted()
    {
      completed = true;
    }

    public void HandlePacket(byte[] data)
    {
      // Once failed or completed, packets are discarded silently, so this method raises at most
      // one error.
      if (failed || completed)
      {
        return;
      }

      try
      {
        Valyrian2Packet packet = Valyrian2Packet.Parse(data);
        Valyrian2PacketHeader header = packet.Header;
        if (header.Identifier == 0x5001)
        {
          AddOverallPacket(packet);
          return;
        }

        throw new Exception($"Unhandled identifier: {header.Identifier}");
      }
      catch (Exception e)
      {
        failed = true;
        onError(new Valyrian2Exception
        {
          Exception = e,
          BluetoothDeviceErrorCode = BluetoothDeviceErrorCode.InvalidDataFormat
        });
      }
    }

    private void AddOverallPacket(Valyrian2Packet packet)
    {
      if (!Enum.IsDefined(typeof(Valyrian2MeasurementRequestType), packet.Path))
      {
        onError(new Valyrian2Exception
        {
          BluetoothDeviceErrorCode = BluetoothDeviceErrorCode.InvalidDataFormat,
          Exception = new Exception($"Unexpected measurement packet path: {packet.Path}")
        });
      }

      Valyrian2MeasurementRequestType type = (Valyrian2MeasurementRequestType)packet.Path;
      // The first request with the packet's type wins; later requests of the same type are never
      // consulted.
      Valyrian2MeasurementRequest request = requests.FirstOrDefault(r => r.Type == type);

      if (request == null)
      {
        onError(new Valyrian2Exception
        {
          BluetoothDeviceErrorCode = BluetoothDeviceErrorCode.InvalidDataFormat,
          Exception = new Exception($"Unexpected measurement type: {type}")
        });
        return;
      }

      // A packet from another measurement, for example id 6 when the request expects 7, is logged
      // and dropped without touching stored values.
      if (request.MeasurementId != packet.Config.MeasurementId)
      {
        logger.Debug($"Request {request.MeasurementId} ignoring packet with id {packet.Config.MeasurementId}");
        return;
      }

      Valyrian2Overall overall = Valyrian2Overall.Parse(packet.Data);

      if (type == Valyrian2MeasurementRequestType.Velocity)
      {
        lastVelocity = overall.Rms;
      }

      if (type == Valyrian2MeasurementRequestType.Envelope3)
      {
        lastEnvelope3 = overall.TruePeak2Peak;
      }

      lastTemperature = overall.Temperature;

      // Example: the sequence velocity, velocity, envelope yields one reading that uses the second
      // velocity; arrival order between the two types does not matter.
      if (lastVelocity.HasValue && lastEnvelope3.HasValue)
      {
        dataCallback(new QuickCollectOverallData
        {
          Velocity = lastVelocity.Value,
          Ge = lastEnvelope3.Value,
          Temperature = lastTemperature,
          Overload = false,
        });

        // Clearing both means the next reading needs a fresh value of each type.
        lastVelocity = null;
        lastEnvelope3 = null;
      }
    }
  }
}
