/*
 * Model numbers with fixed explicit values; UNKNOWN is 0, so an unset field of this enum type
 * reads as UNKNOWN.
 */
namespace Sensor.Sensors.QuickCollectShared;

public enum QuickCollectModelNumber
{
	UNKNOWN = 0,
    CMDT_390 = 1,
    CMDT_391 = 2,
    CMDT_391_EX = 3,
    CMDT_392 = 4,
    CMDT_392_EX = 5,
    Uc = 6,
    UcMaxx = 7,
    CMDT_392W3 = 8,
    Model339 = 9,
    Model346 = 10
}
