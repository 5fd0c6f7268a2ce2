using System.Collections.Concurrent;
using System.Reactive.Linq;
using BrilaNor.Tests.Support;
using Plugin.BluetoothLE;
using Plugin.BluetoothLE.Simulation;
using Sensor.Sensors;
using Sensor.Sensors.TLGB20;
using Sensor.Sensors.TLGB20.TLGB20Models;

namespace BrilaNor.Tests.Sensors;

public class TLGB20SensorTests
{
    [Fact]
    public async Task Grease_gun_sends_settings_and_reports_the_dispensed_quantity_and_done()
    {
        var (gun, sensor) = await ConnectedGun();
        var statuses = new ConcurrentQueue<LubricationStatus>();
        var totals = new ConcurrentQueue<double>();
        sensor.OnLubricationStatusAction(statuses.Enqueue);
        sensor.OnDataAction(data => totals.Enqueue(data.TotalQuantity));

        await sensor.SendLubricationSettings(5f, LubricationUnit.Gram);
        await Wait.Until(() => statuses.Contains(LubricationStatus.Ready));
        gun.PullTrigger(3);
        await Wait.Until(() => statuses.Contains(LubricationStatus.Done));

        Assert.Equal("TL-20-0042", sensor.SerialNumber);
        Assert.Equal(
            new[] { LubricationStatus.Initialized, LubricationStatus.Ready, LubricationStatus.Lubricating, LubricationStatus.Done },
            statuses);
        // 3 strokes of 1.3 cm³ at 0.90 g/cm³.
        Assert.Equal(3, totals.Count);
        Assert.Equal(3.51, totals.Last(), 3);
        sensor.Disconnect();
    }

    [Fact]
    public async Task Grease_density_goes_to_the_gun_in_rounded_hundredths_and_outside_0_01_to_2_55_is_refused()
    {
        var (gun, sensor) = await ConnectedGun();

        // 1.17f * 100 is 116.99999 in float: truncating would send 1.16.
        await sensor.SetGreaseDensity(1.17f);
        // 2.56 would wrap the byte to 0.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => sensor.SetGreaseDensity(2.56f));

        Assert.Equal(1.17f, gun.GreaseDensity);
        Assert.Equal(1.17f, await sensor.GetGreaseDensity());
        sensor.Disconnect();
    }

    static async Task<(TLGB20Device gun, TLGB20Sensor sensor)> ConnectedGun()
    {
        var adapter = new SimulatedAdapter();
        CrossBleAdapter.Current = adapter;
        var gun = new TLGB20Device(Guid.NewGuid(), "TLGB20 Bay 3", "TL-20-0042");
        adapter.Add(gun);

        var device = await CrossBleAdapter.Current.GetKnownDevice(gun.Uuid);
        var sensor = new TLGB20Sensor(device, new BrilaNor.XNative.Droid.Extensions.MainThreadSchedulerAndroid());
        sensor.Connect();
        Assert.True(await sensor.DeviceFullyConnectedSource.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal(ConnectionStatus.Connected, sensor.ConnectionStatus);
        return (gun, sensor);
    }
}
