/*
 * Backs a support screen that lists measurements not yet synced and exposes a slow BLE workaround
 * switch. Populate fills the table and sets the switch state. SetSlowBleEnabled writes the switch
 * back, and ShareData exports the debug data as CSV text through the platform share sheet.
 */
using Microsoft.Maui.ApplicationModel.DataTransfer;
using BrilaNor.Core.Services.DebugSupport;
using BrilaNor.Core.TinyIoC;
using Sensor.Services;

namespace BrilaNor.Core.Presenters.More;

public class MeasurementSupportPresenter
{
    private readonly IMeasurementSupportView view;
    private readonly IDebugSupportService debugSupportService;
    private readonly IQuickCollectWorkaroundSettings workaroundSettings;

    public MeasurementSupportPresenter(IMeasurementSupportView view)
    {
        this.view = view;
        this.debugSupportService = CoreIocContainer.Resolve<IDebugSupportService>();
        this.workaroundSettings = CoreIocContainer.Resolve<IQuickCollectWorkaroundSettings>();
    }

    public async Task Populate()
    {
        var unsyncedMeasurements = await this.debugSupportService.GetUnsyncedMeasurements();
        this.view.PopulateMeasurementTable(unsyncedMeasurements);
        this.view.SetSlowBleEnabled(this.workaroundSettings.GetIsSlowBleEnabled());
    }

    public void SetSlowBleEnabled(bool enabled) =>
        this.workaroundSettings.SetIsSlowBleEnabled(enabled);

    public async Task ShareData()
    {
        string text = await this.debugSupportService.GetCSV();
        var shareRequest = new ShareTextRequest { Text = text, Title = "Debug info" };
        // Hands the CSV text to the MAUI Share API, which opens the system share UI titled "Debug
        // info".
        await Share.RequestAsync(shareRequest);
    }
}
