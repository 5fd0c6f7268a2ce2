/*
 * Row kinds listed on the gE settings screen, including section headers.
 */
namespace BrilaNor.Core.Presenters.LiveReading
{
	public enum GeSettingTypes
	{
		BoreSize,
		Rpm,
		Danger,
		Alert,
		BearingDesignation,
		Section
	}
}
