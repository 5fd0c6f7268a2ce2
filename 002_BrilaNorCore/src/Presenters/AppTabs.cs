/*
 * The main tab bar's tabs: routes, hierarchy, live reading, devices and more.
 */
namespace BrilaNor.Core.Presenters;
public enum AppTabs
{
	Routes,
	Hierarchy,
	LiveReading,
	Devices,
	More,
}
