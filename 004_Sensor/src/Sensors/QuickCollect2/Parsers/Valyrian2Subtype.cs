/*
 * Two-value enum, Standard and Atex, numbered implicitly as 0 and 1.
 */
using Sensor.Sensors.QuickCollect;
using Path = System.IO.Path;

namespace Sensor.Sensors.QuickCollect2.Parsers;
public enum Valyrian2Subtype{Standard, Atex}
