/*
 * Builds the live-reading settings screen from the stand-alone machine that IMachineService
 * returns, formatting thresholds for the unit system chosen in IAppSettings. Every refresh goes
 * through the cached machine field: fetchMachine loads it, then the Items property turns it into
 * sections for the view. InitView and the reset action both follow that fetch-then-refresh order.
 * The Open methods only forward navigation to the view, and SetMachineId writes through the
 * service without refreshing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.LiveReading
{
    public class LiveReadingSettingsPresenter
    {
        private readonly ILiveReadingSettingsView view;
        private readonly IMachineService machineService;
        private readonly IAppSettings appSettings;

        /// <summary>
        /// Last machine returned by the service. It is null until fetchMachine has completed, and
        /// until then Items shows empty values.
        /// </summary>
        private StandAloneModeMachine machine { get; set; }

        public static XString Title => TK.LiveReading.Settings;

        public LiveReadingSettingsPresenter(ILiveReadingSettingsView view)
        {
            this.view = view;

            // Services come from the shared container rather than the constructor, so they must be
            // registered before this constructor runs.
            machineService = CoreIocContainer.Resolve<IMachineService>();
            appSettings = CoreIocContainer.Resolve<IAppSettings>();
        }

        public void ResetTapped()
        {
            // The prompt receives the reset as a callback. Its three awaits run in order because
            // Items reads the cached machine: refreshing before fetchMachine finishes would redraw
            // the thresholds from before the reset.
            view.OnPromptResetMachine(TK.LiveReading.ResetSettings, TK.LiveReading.ResetMessage,TK.OKButtonTitle, TK.CancelButtonTitle,
                async () => 
                {
                    await machineService.ResetMachine();
                    await fetchMachine();
                    view.OnRefreshView(Items);
                });
        }

        public async Task InitView()
        { 
            // The fetch must complete first, because Items reads the machine field and renders
            // every value as empty while it is still null.
            await fetchMachine();
            view.OnRefreshView(Items);
        }

        public async Task SetMachineId(string text)
        {
            // Only the service is updated. The cached machine keeps its previous MachineID until
            // the next fetchMachine, so Items rebuilt without a fetch would still show the old ID.
            await machineService.SetMachineId(text);
        }

        public void OpenVelocitySettings()
        {
            view.OnOpenVelocitySettings();
        }

        public void OpenGeSettings()
        {
            view.OnOpenGeSettings();
        }

        public void OpenTempSettings()
        {
            view.OnOpenTempSettings();
        }

        private async Task fetchMachine()
        {
            machine = await machineService.GetMachine();
        }

        /// <summary>
        /// Rebuilt on every read, so each call returns new lists that reflect the current machine
        /// and the current unit setting. It produces five sections in a fixed order: machine ID,
        /// velocity, acceleration, temperature and a reset row.
        /// </summary>
        private List<LiveSectionItem> Items
        {
            get
            {
                // These defaults keep every row present when no machine has been fetched; such
                // rows show empty strings instead of being dropped.
                string velocityDangerValue = string.Empty;
                string velocityAlertValue = string.Empty;
                string machineId = string.Empty;

                if(machine != null)
                {
                    // OuterHigh feeds the danger row and InnerHigh the alert row. Metric values
                    // are printed as stored with up to two decimals (7.128 becomes "7.13", 7.0
                    // becomes "7"). Otherwise the value goes through MetricRmsToImperialPeak and
                    // is printed with up to three decimals. Interpolation uses the current
                    // culture, so the decimal separator follows the device locale.
                    velocityDangerValue = machine.VelocityThresholds?.OuterHigh is null ? string.Empty :
                       appSettings.UseMetricUnit ? $"{machine.VelocityThresholds.OuterHigh:0.##}" :
                       $"{MetricImperialConverter.MetricRmsToImperialPeak(machine.VelocityThresholds.OuterHigh):0.###}";

                    velocityAlertValue = machine.VelocityThresholds?.InnerHigh is null ? string.Empty :
                       appSettings.UseMetricUnit ? $"{machine.VelocityThresholds.InnerHigh:0.##}" :
                       $"{MetricImperialConverter.MetricRmsToImperialPeak(machine.VelocityThresholds.InnerHigh):0.###}";

                    // A missing ID is shown as an empty string rather than null.
                    machineId = machine.MachineID ?? string.Empty;
                }

                List<LiveSectionItem> items = new List<LiveSectionItem>
                {
                    new LiveSectionItem
                    {
                        SectionName = TK.LiveReading.MachineId,
                        Items = new List<LiveItem>
                        {
                            new LiveItem
                            {
                                ItemType = LiveItemTypes.MachineId,
                                Value = machineId
                            }
                        }
                    },
                    new LiveSectionItem
                    {
                        SectionName = TK.LiveReading.Thresholds,
                        Items = new List<LiveItem>
                        {
                            new LiveItem
                            {
                                // The header text switches with the unit setting, matching the
                                // conversion applied to the velocity values below it.
                                ItemType = LiveItemTypes.SubGroupTitle,
                                GroupType = LiveGroupTypes.Velocity,
                                Text = appSettings.UseMetricUnit ? TK.LiveReading.StandAloneVelocityMetric : TK.LiveReading.StandAloneVelocityImperial
                            },
                            new LiveItem
                            {
                                ItemType = LiveItemTypes.Threshold,
                                Text = TK.LiveReading.Danger,
                                Value = velocityDangerValue,
                                ImageResource = "ic_alarm_danger_red"
                            },
                            new LiveItem
                            {
                                ItemType = LiveItemTypes.Threshold,
                                Text = TK.LiveReading.Alert,
                                Value = velocityAlertValue,
                                ImageResource = "ic_alarm_alert_yellow"
                            }
                        }
                    },
                    new LiveSectionItem
                    {
                        SectionName = TK.Empty,
                        Items = new List<LiveItem>
                        {
                            new LiveItem
                            {
                                // Acceleration thresholds are printed as stored, with up to three
                                // decimals, in both unit systems; no conversion is applied.
                                ItemType = LiveItemTypes.SubGroupTitle,
                                GroupType = LiveGroupTypes.Acceleration,
                                Text = TK.LiveReading.EnvelopedAccelerationGe
                            },
                            new LiveItem
                            {
                                ItemType = LiveItemTypes.Threshold,
                                Text = TK.LiveReading.Danger,
                                Value = machine?.AccelerationEnvelopeThresholds.OuterHigh is null ? string.Empty : $"{machine.AccelerationEnvelopeThresholds.OuterHigh:0.###}",
                                ImageResource = "ic_alarm_danger_red"
                            },
                            new LiveItem
                            {
                                ItemType = LiveItemTypes.Threshold,
                                Text = TK.LiveReading.Alert,
                                Value = machine?.AccelerationEnvelopeThresholds.InnerHigh is null ? string.Empty : $"{machine.AccelerationEnvelopeThresholds.InnerHigh:0.###}",
                                ImageResource = "ic_alarm_alert_yellow"
                            }
                        }
                    },
                    new LiveSectionItem
                    {
                        SectionName = TK.Empty,
                        Items = new List<LiveItem>
                        {
                            new LiveItem
                            {
                                // Temperature thresholds go through CelciusToFahrenheit only when
                                // the metric setting is off. Both branches print at most one
                                // decimal, so 21.04 shows as "21".
                                ItemType = LiveItemTypes.SubGroupTitle,
                                GroupType = LiveGroupTypes.Temperature,
                                Text = appSettings.UseMetricUnit ? TK.LiveReading.StandAloneTemperatureMetric : TK.LiveReading.StandAloneTemperatureImperial
                            },
                            new LiveItem
                            {
                                ItemType = LiveItemTypes.Threshold,
                                Text = TK.LiveReading.Danger,
                                Value = machine?.TemperatureThresholds.OuterHigh is null ? string.Empty : appSettings.UseMetricUnit ? $"{machine.TemperatureThresholds.OuterHigh:0.#}" : $"{MetricImperialConverter.CelciusToFahrenheit(machine.TemperatureThresholds.OuterHigh):0.#}",
                                ImageResource = "ic_alarm_danger_red"
                            },
                            new LiveItem
                            {
                                ItemType = LiveItemTypes.Threshold,
                                Text = TK.LiveReading.Alert,
                                Value = machine?.TemperatureThresholds.InnerHigh is null ? string.Empty : appSettings.UseMetricUnit ? $"{machine.TemperatureThresholds.InnerHigh:0.#}" : $"{MetricImperialConverter.CelciusToFahrenheit(machine.TemperatureThresholds.InnerHigh):0.#}",
                                ImageResource = "ic_alarm_alert_yellow"
                            },
                        }
                    },
                    new LiveSectionItem
                    {
                        SectionName = TK.Empty,
                        Items = new List<LiveItem>
                        {
                            new LiveItem {
                                // The last section holds only the reset row, which has text but no
                                // value.
                                ItemType = LiveItemTypes.Reset,
                                Text = TK.LiveReading.ResetSettings
                            }
                        }
                    }
                }; ;
                return items;
            }
        }
    }
}
