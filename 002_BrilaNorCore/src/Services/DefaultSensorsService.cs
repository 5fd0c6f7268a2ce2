/*
 * Remembers which Bluetooth sensors should auto-connect by keeping a JSON-serialized
 * DefaultSensors list under one app-settings key. Each operation reads and deserializes the whole
 * list, edits it and writes it back; each entry holds the sensor's id, name and runtime type name.
 * Adding replaces an existing entry of the same type, the default check matches on type and id,
 * and removing matches on id alone. An exception during any of these steps deletes the stored key,
 * so a corrupt value resets to having no defaults.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Services;

public interface IDefaultSensorsService
{
    void AddOrUpdateDefaultSensor(Sensor.Sensors.IBluetoothSensor sensor);
    DefaultSensors? GetDefaultSensors();
    void RemoveDefaultSensor(Sensor.Sensors.IBluetoothSensor sensor);
}

public class DefaultSensorsService : IDefaultSensorsService
{
    /// <summary>
    /// The single settings key that holds the whole serialized list.
    /// </summary>
    private const string AutoConnectPreferenceKey = "AutoConnectPreference";

    private readonly IAppSettings settings;
    
    public DefaultSensorsService(IAppSettings settings)
    {
        this.settings = settings;
    }

    public void AddOrUpdateDefaultSensor(Sensor.Sensors.IBluetoothSensor sensor)
    {
        try
        {
            // A sensor already stored with the same type and id needs no write.
            if (IsDefaultSensor(sensor))
            {
                return;
            }

            DefaultSensorModel sensorModel = new DefaultSensorModel
            {
                ID = sensor.ID.ToString(),
                Name = sensor.Name,
                Type = sensor.GetType().ToString()
            };

            if (settings.Contains(AutoConnectPreferenceKey))
            {
                DefaultSensors defaultSensors = Json.Deserialize<DefaultSensors>(
                    settings.GetValue(AutoConnectPreferenceKey, null));
                // Only the first entry of the same type is replaced. Storing sensor id 2 of a type
                // whose default is id 1 swaps id 1 for id 2.
                DefaultSensorModel defaultSensor = defaultSensors.Sensors.FirstOrDefault(
                    s => s.Type.Equals(sensorModel.Type));
                if(defaultSensor != null)
                    defaultSensors.Sensors.Remove(defaultSensor);
                defaultSensors.Sensors.Add(sensorModel);
                string serialized = Json.Serialize(defaultSensors);
                settings.SetValue(AutoConnectPreferenceKey, serialized);
            }
            else
            {
                string serialized = Json.Serialize(new DefaultSensors
                {
                    Sensors = new List<DefaultSensorModel> { sensorModel }
                });
                settings.SetValue(AutoConnectPreferenceKey, serialized);
            }
        }
        catch
        {
            // A failure discards all stored defaults instead of leaving a partial value.
            settings.Remove(AutoConnectPreferenceKey);
        }
    }

    public DefaultSensors? GetDefaultSensors()
    {
        DefaultSensors? defaultSensors;
        // A missing key returns null; an unparsable value is deleted and also yields null.
        if (settings.Contains(AutoConnectPreferenceKey))
        {
            try
            {
                defaultSensors = Json.Deserialize<DefaultSensors>(
                    settings.GetValue(AutoConnectPreferenceKey, null));
            }
            catch
            {
                settings.Remove(AutoConnectPreferenceKey);
                return null;
            }
        }
        else
        {
            return null;
        }

        return defaultSensors;
    }

    private bool IsDefaultSensor(Sensor.Sensors.IBluetoothSensor sensor)
    {
        try
        {
            if (settings.Contains(AutoConnectPreferenceKey))
            {
                var defaultSensors = Json.Deserialize<DefaultSensors>(
                    settings.GetValue(AutoConnectPreferenceKey, null));
                var defaultSensor = defaultSensors.Sensors.FirstOrDefault(s =>
                {
                    var type = sensor.GetType().ToString();
                    // Both type and id must match, so the same id under another class is not a
                    // default.
                    return s.Type.Equals(type) && s.ID.Equals(sensor.ID.ToString());
                });
                return defaultSensor != null;
            }
        }
        catch
        {
            // Clearing the key here makes AddOrUpdateDefaultSensor fall through to writing a fresh
            // one-entry list.
            settings.Remove(AutoConnectPreferenceKey);
        }

        return false;
    }

    public void RemoveDefaultSensor(Sensor.Sensors.IBluetoothSensor sensor)
    {
        try
        {
            if (settings.Contains(AutoConnectPreferenceKey))
            {
                DefaultSensors sensors = Json.Deserialize<DefaultSensors>(
                    settings.GetValue(AutoConnectPreferenceKey, null));
                DefaultSensorModel defaultSensor =
                    sensors.Sensors.FirstOrDefault(s => s.ID.Equals(sensor.ID.ToString()));
                // Nothing is written when no entry matches.
                if (defaultSensor != null)
                {
                    sensors.Sensors.Remove(defaultSensor);
                    string serialized = Json.Serialize(sensors);
                    settings.SetValue(AutoConnectPreferenceKey, serialized);
                }
            }
        }
        catch
        {
            settings.Remove(AutoConnectPreferenceKey);
        }
    }
}
