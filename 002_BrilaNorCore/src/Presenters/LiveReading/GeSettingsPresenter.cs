/*
 * Runs the enveloped-acceleration settings screen for the stand-alone machine. It reads the
 * machine from IMachineService and turns bore size, rotational speed, alarm thresholds and bearing
 * designation into sectioned rows, then writes edited values back. InitView fills the screen once.
 * UpdateValue then stores each edit and either rebuilds every row or sends only the two threshold
 * strings, as chosen at construction. Bore size is stored in millimetres and converted to and from
 * inches when imperial units are selected.
 */
using System;
using System.Collections.Generic;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.LiveReading
{
    public class GeSettingsPresenter
    {
        private readonly IGeSettingsView view;
        private readonly IMachineService machineService;
        private readonly IAppSettings appSettings;
        /// <summary>
        /// When true, each edit rebuilds the whole item list; when false, only the danger and alert
        /// strings are sent to the view.
        /// </summary>
        private readonly bool updateViewOnValueChanges;

        public static XString Title => TK.MeasurementTypes.EnvelopedAcceleration;

        public GeSettingsPresenter(IGeSettingsView view, bool updateViewOnValueChanges)
        {
            this.view = view;
            this.updateViewOnValueChanges = updateViewOnValueChanges;

            // Both services are resolved from the core container, so they must be registered
            // before the presenter is built.
            this.machineService = CoreIocContainer.Resolve<IMachineService>();
            this.appSettings = CoreIocContainer.Resolve<IAppSettings>();
        }

        /// <summary>
        /// Receives the raw text of an edited row. Text that does not parse as a number is ignored
        /// for bore size and rpm, and no service call is made when the value equals the stored one.
        /// </summary>
        public async void UpdateValue(string newValue, GeSettingTypes itemType)
        {
            var machine = await machineService.GetMachine();
            switch (itemType)
            {
                case GeSettingTypes.BoreSize:
                    if (double.TryParse(newValue, out double value))
                    {
                        // Imperial input is converted to millimetres before the comparison and the
                        // save, so both use the unit the machine stores.
                        if (!appSettings.UseMetricUnit)
                        {
                            value = (double)MetricImperialConverter.InchToMillimeter(value);
                        }

                        if (value != machine.BoreSize)
                        {
                            await machineService.SetBoreSize(value);
                        }
                    }
                    break;
                case GeSettingTypes.Rpm:
                    if (double.TryParse(newValue, out double rpm) && rpm != machine.RotationalSpeed)
                    {
                        await machineService.SetRotationalSpeed(rpm);
                    }
                    break;
                case GeSettingTypes.BearingDesignation:
                    // string.Equals(string) compares ordinally and case-sensitively, so a change
                    // in letter case counts as a new designation.
                    if (!newValue.Equals(machine.BearingDesignation))
                    {
                        await machineService.SetBearingDesignationSize(newValue);
                    }
                    break;
                // Danger and Alert rows reach this branch, and nothing is stored for them.
                default: break;
            }
            // The refresh is built from the machine read at the start of this call.
            if (updateViewOnValueChanges)
            {
                view.OnSetItems(CreateItems(machine, GetDangerValue(machine), GetAlertValue(machine)));
            }
            else
            {
                view.OnValuesChanged(GetDangerValue(machine), GetAlertValue(machine));
            }
        }

        public async void InitView()
        {
            var machine = await machineService.GetMachine();
            view.OnSetItems(CreateItems(machine, GetDangerValue(machine), GetAlertValue(machine)));
        }

        /// <summary>
        /// Formats the outer-high threshold with up to three decimals, so 12.34567 becomes "12.346"
        /// and 5 becomes "5". An unset threshold gives an empty string.
        /// </summary>
        private string GetDangerValue(StandAloneModeMachine machine)
        {
            return machine.AccelerationEnvelopeThresholds.OuterHigh.HasValue ? string.Format("{0:0.###}", machine.AccelerationEnvelopeThresholds.OuterHigh) : string.Empty;
        }

        /// <summary>
        /// Uses the same formatting as GetDangerValue, applied to the inner-high threshold.
        /// </summary>
        private string GetAlertValue(StandAloneModeMachine machine)
        {
            return machine.AccelerationEnvelopeThresholds.InnerHigh.HasValue ? string.Format("{0:0.###}", machine.AccelerationEnvelopeThresholds.InnerHigh) : string.Empty;
        }

        /// <summary>
        /// Builds four sections in a fixed order: bore size, rotational speed, thresholds (danger,
        /// then alert) and bearing designation. Each row carries the type the view passes back to
        /// UpdateValue.
        /// </summary>
        private List<GeSectionItem> CreateItems(StandAloneModeMachine machine, string dangerValue, string alertValue)
        {
            var format = "{0:0.###}";
            // Converted to inches for display under imperial units, the reverse of the conversion
            // in UpdateValue.
            var boreSize = string.Format(format, (appSettings.UseMetricUnit ? machine.BoreSize : MetricImperialConverter.MillimeterToInch(machine.BoreSize)));
            return new List<GeSectionItem>
            {
                new GeSectionItem
                {
                    SectionName = appSettings.UseMetricUnit ? TK.LiveReading.BearingBoreSizeTitleMetric : TK.LiveReading.BearingBoreSizeTitleImperial,
                    Items = new List<GeSettingsItem>
                    {
                        new GeSettingsItem
                        {
                            ItemType = GeSettingTypes.BoreSize,
                            Value = machine.BoreSize is { } ? boreSize : string.Empty
                        }
                    }
                },
                new GeSectionItem
                {
                    SectionName = TK.LiveReading.RotationalSpeedTitle,
                    Items = new List<GeSettingsItem>
                    {
                        new GeSettingsItem
                        {
                            // Rpm uses default number formatting, unlike the three-decimal format
                            // used for bore size and thresholds.
                            ItemType = GeSettingTypes.Rpm,
                            Value = machine.RotationalSpeed is { } rpm ? rpm.ToString() : string.Empty,
                        }
                    }
                },
                new GeSectionItem
                {
                    SectionName = TK.LiveReading.Thresholds,
                    Items = new List<GeSettingsItem>
                    {
                        new GeSettingsItem { ItemType = GeSettingTypes.Danger, Title = TK.LiveReading.Danger, Value = dangerValue, ImageResource = "ic_alarm_danger_red" },
                        new GeSettingsItem { ItemType = GeSettingTypes.Alert, Title = TK.LiveReading.Alert, Value = alertValue, ImageResource = "ic_alarm_alert_yellow" }
                    }
                },
                new GeSectionItem()
                {
                    SectionName = TK.LiveReading.BearingDesignationTitle,
                    Items = new List<GeSettingsItem>
                    {
                       new GeSettingsItem()
                        {
                            ItemType = GeSettingTypes.BearingDesignation,
                            Value = machine.BearingDesignation ?? string.Empty
                        }
                    }
                }
            };
        }
    }

    public class GeSectionItem
    {
        public XString SectionName { get; set; }
        public List<GeSettingsItem> Items { get; set; }
    }

    /// <summary>
    /// Only the threshold rows built in CreateItems set Title and ImageResource.
    /// </summary>
    public class GeSettingsItem
    {
        public GeSettingTypes ItemType { get; set; }
        public XString Title { get; set; }
        public string Value { get; set; }
        public string ImageResource { get; set; }
    }
}
