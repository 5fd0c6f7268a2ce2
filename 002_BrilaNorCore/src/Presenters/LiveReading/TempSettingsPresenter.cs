/*
 * Edits the danger and alert temperature thresholds of the stand-alone machine. GetItems turns the
 * fetched machine into one section whose values are in the unit chosen in IAppSettings.
 * ChangeValue takes text typed in that unit, converts it with FahrenheitToCelcius when the metric
 * setting is off, and stores it through the service. ChangeValue does not redraw the view.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.LiveReading
{
    public class TempSectionItem
    {
        public XString SectionName { get; set; }

        public List<TempSettingsItem> Items { get; set; }
    }

    public class TempSettingsItem
    {
        public string ImageResource { get; set; }

        /// <summary>
        /// Numeric threshold in the display unit. A missing threshold appears as 0 rather than as
        /// an empty value.
        /// </summary>
        public double Value { get; set; }

        public TempSettingTypes TempSettingType { get; set; }
    }

    public class TempSettingsPresenter
    {
        private readonly ITempSettingsView view;

        private readonly IMachineService machineService;
        private readonly IAppSettings appSettings;

        public static XString Title => TK.MeasurementTypes.Temperature;

        public TempSettingsPresenter(ITempSettingsView view)
        {
            this.view = view;
            machineService = CoreIocContainer.Resolve<IMachineService>();
            appSettings = CoreIocContainer.Resolve<IAppSettings>();
        }

        public async void InitView()
        {
            view.OnRefreshView(GetItems(await machineService.GetMachine()));
        }

        public async Task ChangeValue(string newValue, TempSettingTypes type)
        {
            // Text that does not parse becomes 0 in the display unit and is stored rather than rejected.
            if (!double.TryParse(newValue, out double result))
                result = 0;

            // With the metric setting off, input is read as Fahrenheit and passed through
            // FahrenheitToCelcius. An unparsed entry that became 0 is therefore stored as the
            // converted value of 0 °F, not as 0.
            if (!appSettings.UseMetricUnit)
                result = MetricImperialConverter.FahrenheitToCelcius(result).Value;

            // Only Danger and Alert are handled; any other type stores nothing.
            switch (type)
            {
                case TempSettingTypes.Danger: await machineService.SetDangerTemp(result); break;
                case TempSettingTypes.Alert: await machineService.SetAlertTemp(result); break;
            }
        }

        private List<TempSectionItem> GetItems(StandAloneModeMachine machine)
        {
            // Both stay null when the service returns no machine, and GetValueOrDefault then shows
            // them as 0.
            double? dangerLimitValue = default;
            double? alertLimitValue = default;
            if (machine is not null)
            {
                // A missing threshold becomes 0 without conversion, so in imperial mode it shows
                // as 0 rather than as a converted value. A present threshold goes through
                // CelciusToFahrenheit only when the metric setting is off.
                dangerLimitValue = machine.TemperatureThresholds.OuterHigh is null ? 0 : (appSettings.UseMetricUnit ? machine.TemperatureThresholds.OuterHigh : MetricImperialConverter.CelciusToFahrenheit(machine.TemperatureThresholds.OuterHigh));

                alertLimitValue = machine.TemperatureThresholds.InnerHigh is null ? 0 : (appSettings.UseMetricUnit ? machine.TemperatureThresholds.InnerHigh : MetricImperialConverter.CelciusToFahrenheit(machine.TemperatureThresholds.InnerHigh));
            }

            return new List<TempSectionItem>()
            {
                new TempSectionItem
                {
                    // The section title carries the unit sign that matches the conversion applied
                    // to the values.
                    SectionName = appSettings.UseMetricUnit ? TK.LiveReading.TemperatureCelciusSign : TK.LiveReading.TemperatureFahrenheitSign,
                    Items = new List<TempSettingsItem>
                    {
                        new TempSettingsItem{ ImageResource = "ic_alarm_danger_red", Value = dangerLimitValue.GetValueOrDefault(), TempSettingType = TempSettingTypes.Danger},
                        new TempSettingsItem{ ImageResource = "ic_alarm_alert_yellow", Value = alertLimitValue.GetValueOrDefault(), TempSettingType = TempSettingTypes.Alert}
                    }
                }
            };
        }
    }
}
