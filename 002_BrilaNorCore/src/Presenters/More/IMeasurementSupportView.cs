/*
 * Lets a support screen list measurements not yet synced and show the slow BLE setting.
 */
using BrilaNor.Core.Services.DebugSupport;

namespace BrilaNor.Core.Presenters.More;

public interface IMeasurementSupportView
{
	void PopulateMeasurementTable(IEnumerable<UnsyncedMeasurement> unsyncedMeasurements);
	void SetSlowBleEnabled(bool enabled);
}
