/*
 * Holds a list of default sensors, each given by its name, ID and type.
 */
namespace BrilaNor.Core.Models;

public class DefaultSensors
{
    public List<DefaultSensorModel> Sensors { get; set; }
}

public class DefaultSensorModel
{
    public string Name { get; set; }
    
    public string ID { get; set; }
    
    public string Type { get; set; }
}
