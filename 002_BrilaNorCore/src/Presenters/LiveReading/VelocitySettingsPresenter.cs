/*
 * Drives the velocity settings screen: machine size and mounting choices, plus read-only danger
 * and alert thresholds. InitView and ItemSelected both fetch the machine from IMachineService and
 * rebuild the three sections through GetItems; ItemSelected first writes the chosen size or mount.
 * InfoTapped records the tapped size in IMachineInfoPayload before asking the view to show the
 * matching machine, and MachineInfoPresenter later reads that flag.
 */
using System.Collections.Generic;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.LiveReading
{
    public class VelocitySectionItem
    {
        public XString SectionName { get; set; }

        public XString Footer { get; set; }

        public List<VelocitySettingsItem> Items { get; set; }
    }

    /// <summary>
    /// One row of the screen. IsChecked marks the current size or mount, while Value and
    /// ImageResource are set only on threshold rows.
    /// </summary>
    public class VelocitySettingsItem
    {
        public VelocityCellTypes ItemType { get; set; }

        public bool IsChecked { get; set; }

        public XString Text{ get; set; }

        public string Value { get; set; }

        public string ImageResource { get; set; }
    }

    public class VelocitySettingsPresenter
    {
        private readonly IVelocitySettingsView view;

        private readonly IMachineService machineService;
        /// <summary>
        /// Written by InfoTapped so the machine info screen knows which size was tapped.
        /// </summary>
        private readonly IMachineInfoPayload payload;
        private readonly IAppSettings appSettings;
        public static XString Title => TK.MeasurementTypes.Velocity;

        public VelocitySettingsPresenter(IVelocitySettingsView view)
        {
            this.view = view;
            machineService = CoreIocContainer.Resolve<IMachineService>();
            appSettings = CoreIocContainer.Resolve<IAppSettings>();
            payload = CoreIocContainer.Resolve<IMachineInfoPayload>();
        }

        public async void InitView()
        {
            view.OnUpdateView(GetItems(await machineService.GetMachine()));
        }

        public async void ItemSelected(VelocitySettingsItem item)
        {
            // Size and mount rows each map to one service call. Any other row type, such as a
            // threshold row, returns before the view is rebuilt.
            switch (item.ItemType)
            {
                case VelocityCellTypes.LargeMachine: await machineService.SetMachineSize(StandAloneModeMachine.MachineSizeGroup.MachineSizeGroupLarge); break;
                case VelocityCellTypes.MediumMachine: await machineService.SetMachineSize(StandAloneModeMachine.MachineSizeGroup.MachineSizeGroupMedium); break;
                case VelocityCellTypes.RigidMount: await machineService.SetMachineMount(StandAloneModeMachine.MachineMountType.MachineMountTypeRigid); break;
                case VelocityCellTypes.FlexibleMount: await machineService.SetMachineMount(StandAloneModeMachine.MachineMountType.MachineMountTypeFlexible); break;
                default: return;
            }

            // Re-fetching after the write makes the checkmarks reflect what the service now holds,
            // not just the tapped item.
            view.OnUpdateView(GetItems(await machineService.GetMachine()));
        }

        public void InfoTapped(VelocityCellTypes cellType)
        {
            // Only the two size rows have info. The payload flag is set before the view call so
            // the next screen reads the new value; other cell types do nothing.
            switch (cellType)
            {
                case VelocityCellTypes.LargeMachine :
                    payload.IsMediumSize = false;
                    view.OnShowLargeMachine();
                    break;
                case VelocityCellTypes.MediumMachine :
                    payload.IsMediumSize = true;
                    view.OnShowMediumMachine();
                    break;
            }
        }

        private List<VelocitySectionItem> GetItems(StandAloneModeMachine machine)
        {
            // Same formatting as the live-reading settings screen: metric values with up to two
            // decimals (5.0 shows as "5"), and imperial values converted by
            // MetricRmsToImperialPeak with up to three. A missing threshold gives an empty string.
            string dangerValueAsString = machine.VelocityThresholds.OuterHigh is null ? string.Empty : appSettings.UseMetricUnit ? $"{machine.VelocityThresholds.OuterHigh:0.##}" : $"{MetricImperialConverter.MetricRmsToImperialPeak(machine.VelocityThresholds.OuterHigh):0.###}";

            string alertValueAsString = machine.VelocityThresholds.InnerHigh is null ? string.Empty : appSettings.UseMetricUnit ? $"{machine.VelocityThresholds.InnerHigh:0.##}" : $"{MetricImperialConverter.MetricRmsToImperialPeak(machine.VelocityThresholds.InnerHigh):0.###}";

            return new List<VelocitySectionItem>()
            {
                new VelocitySectionItem
                {
                    // In each of the first two sections, a row is checked only when the machine's
                    // size or mount equals that row's value. If the machine matches neither listed
                    // value, neither row is checked.
                    SectionName = TK.LiveReading.MachineSizeTitle,
                    Items = new List<VelocitySettingsItem>
                    {
                        new VelocitySettingsItem { ItemType = VelocityCellTypes.LargeMachine, IsChecked = machine.MachineSize == StandAloneModeMachine.MachineSizeGroup.MachineSizeGroupLarge, Text = TK.LiveReading.LargeMachine },
                        new VelocitySettingsItem { ItemType = VelocityCellTypes.MediumMachine, IsChecked = machine.MachineSize == StandAloneModeMachine.MachineSizeGroup.MachineSizeGroupMedium, Text = TK.LiveReading.MediumSizedMachine }
                    }
                },
                new VelocitySectionItem
                {
                    SectionName = TK.LiveReading.MountingTitle,
                    Items = new List<VelocitySettingsItem>
                    {
                        new VelocitySettingsItem { ItemType = VelocityCellTypes.RigidMount, IsChecked = machine.MachineMount == StandAloneModeMachine.MachineMountType.MachineMountTypeRigid, Text = TK.LiveReading.Rigid },
                        new VelocitySettingsItem { ItemType = VelocityCellTypes.FlexibleMount, IsChecked = machine.MachineMount == StandAloneModeMachine.MachineMountType.MachineMountTypeFlexible, Text = TK.LiveReading.Flexible}
                    }
                },
                new VelocitySectionItem
                {
                    SectionName = TK.Empty,
                    Footer = TK.LiveReading.VelocityDescription,
                    Items = new List<VelocitySettingsItem>
                    {
                        new VelocitySettingsItem { ItemType = VelocityCellTypes.DangerThresholds, Text = TK.LiveReading.Danger, Value = dangerValueAsString, ImageResource = "ic_alarm_danger_red"},
                        new VelocitySettingsItem { ItemType = VelocityCellTypes.AlertThresholds, Text = TK.LiveReading.Alert, Value = alertValueAsString, ImageResource = "ic_alarm_alert_yellow"}
                    }
                }
            };
        }
    }
}
