using System.Globalization;
using BrilaNor.Core.Gauges;
using BrilaNor.Core.Presenters.LiveReading;
using BrilaNor.Tests.Support;
using Microsoft.Maui.ApplicationModel.Communication;
using Plugin.BluetoothLE.Simulation;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J34: the machine is set up on the live-reading settings screens (id; medium size, rigid mount;
// bore 50 mm at 1480 rpm; temperature alert 35 °C) and the connected QuickCollect's readings are
// shown against those limits. J35: the readings taken open the results screen, whose e-mail
// reaches the mail stand-in with the velocity and gE spectra as CSV.
public class LiveReadingTests
{
    [Fact]
    public async Task ReadingsAreShownAgainstTheMachineSettingsChosen()
    {
        var (_, live, screen) = await LiveReading();
        // 5.3 mm/s past the medium rigid danger limit 4.5; 0.54 gE under the 1.9 gE alert limit for
        // bore 50 mm at 1480 rpm; 38.2 °C past the alert limit 35.
        await Until(() => screen.Of(nameof(ILiveReadingView.OnUpdateTempStatus)).Count > 3);
        Assert.Equal(ThresholdLevels.Danger, (ThresholdLevels)screen.Of(nameof(ILiveReadingView.OnUpdateVelocityStatus)).Last()[2]);
        Assert.Equal(ThresholdLevels.Good, (ThresholdLevels)screen.Of(nameof(ILiveReadingView.OnUpdateGeStatus)).Last()[2]);
        Assert.Equal(ThresholdLevels.Alert, (ThresholdLevels)screen.Of(nameof(ILiveReadingView.OnUpdateTempStatus)).Last()[2]);
        live.StopLiveReadings();
    }

    [Fact]
    public async Task ResultsOfTheReadingsTakenAreMailedAsCsv()
    {
        var (device, live, screen) = await LiveReading();
        live.CollectDataTapped();
        await Until(() => screen.Of(nameof(ILiveReadingView.OnOpenResultsView)).Any());
        var (view, results) = FakeView.Create<ILiveReadingResultsView>();
        var presenter = new LiveReadingResultsPresenter(view, new CoreLevelGauge(1), new CoreLevelGauge(1), new CoreLevelGauge(1));
        presenter.InitView();
        Assert.Equal(ThresholdLevels.Danger, (ThresholdLevels)results.Of(nameof(ILiveReadingResultsView.OnUpdateVelocityStatus)).Last()[2]);

        await presenter.SendEmailTapped();
        var mail = Email.LastMessage;
        Assert.StartsWith("Live reading: Danger (Machine ID: Pump 7)", mail.Subject);
        var csv = mail.Attachments.Select(a => File.ReadAllLines(a.FullPath)).ToList();
        Assert.Equal(new[] { "Pump_7_StatusGood_gE.csv", "Pump_7_StatusDanger_Velocity.csv" }, mail.Attachments.Select(a => Path.GetFileName(a.FullPath)));
        // The velocity spectrum's largest line is the running speed, 24.75 Hz (2.5 Hz lines).
        var velocity = csv[1].Where(l => l.Length > 0 && char.IsDigit(l[0])).Select(l => l.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToList();
        Assert.Equal(801, velocity.Count);
        Assert.Equal(25.0, velocity.MaxBy(v => v[1])[0]);
    }

    /// <summary>Connects the sensor, sets the machine up on the settings screens and opens the live reading.</summary>
    static async Task<(QuickCollect1Device, LiveReadingPresenter, FakeView)> LiveReading()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        var device = SensorSteps.SwitchOn(new QuickCollect1Device(Guid.NewGuid()) { Velocity = 5 });
        await SensorSteps.Connect("CMDT-391 100123");

        var (settingsView, settings) = FakeView.Create<ILiveReadingSettingsView>();
        var machine = new LiveReadingSettingsPresenter(settingsView);
        await machine.InitView();
        await machine.SetMachineId("Pump 7");
        machine.OpenVelocitySettings();
        var (velocityView, velocityScreen) = FakeView.Create<IVelocitySettingsView>();
        var velocity = new VelocitySettingsPresenter(velocityView);
        velocity.InitView();
        velocity.ItemSelected(new VelocitySettingsItem { ItemType = VelocityCellTypes.MediumMachine });
        await Until(() => velocityScreen.Of(nameof(IVelocitySettingsView.OnUpdateView)).Count == 2);
        velocity.ItemSelected(new VelocitySettingsItem { ItemType = VelocityCellTypes.RigidMount });
        await Until(() => velocityScreen.Of(nameof(IVelocitySettingsView.OnUpdateView)).Count == 3);
        velocity.InfoTapped(VelocityCellTypes.MediumMachine);
        var (infoView, info) = FakeView.Create<IMachineInfoView>();
        new MachineInfoPresenter(infoView).InitView();
        Assert.Equal("MediumMachineDescription", info.Last<Core.Utils.XString>(nameof(IMachineInfoView.OnUpdateView)).Key);
        var (geView, ge) = FakeView.Create<IGeSettingsView>();
        var gePresenter = new GeSettingsPresenter(geView, false);
        gePresenter.UpdateValue("50", GeSettingTypes.BoreSize);
        await Until(() => ge.Of(nameof(IGeSettingsView.OnValuesChanged)).Count == 1);
        gePresenter.UpdateValue("1480", GeSettingTypes.Rpm);
        await Until(() => ge.Of(nameof(IGeSettingsView.OnValuesChanged)).Count == 2);
        await new TempSettingsPresenter(FakeView.Create<ITempSettingsView>().View).ChangeValue("35", TempSettingTypes.Alert);
        await machine.InitView();
        var shown = settings.Last<List<LiveSectionItem>>(nameof(ILiveReadingSettingsView.OnRefreshView)).SelectMany(s => s.Items).Select(i => i.Value);
        Assert.Equal(new[] { "Pump 7", null, "4.5", "2.8", null, "5.589", "1.869", null, "82", "35", null }, shown);

        var (view, screen) = FakeView.Create<ILiveReadingView>();
        var live = new LiveReadingPresenter(view, new CoreLevelGauge(1), new CoreLevelGauge(1), new CoreLevelGauge(1));
        await live.InitView();
        return (device, live, screen);
    }
}
