/*
 * Shows the machine-type descriptions, picking the medium or large size text from IsMediumSize on
 * the resolved IMachineInfoPayload. VelocitySettingsPresenter.InfoTapped sets that flag before
 * asking the view to show a machine. The rigid and flexible texts are always passed.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.LiveReading
{
    public class MachineInfoPresenter
    {
        private readonly IMachineInfoView view;
        private readonly IMachineInfoPayload payload;

        public static XString Title => TK.LiveReading.MachineInfoTitle;

        public MachineInfoPresenter(IMachineInfoView view)
        {
            this.view = view;
            payload = CoreIocContainer.Resolve<IMachineInfoPayload>();
        }

        public void InitView()
        {
            view.OnUpdateView(payload.IsMediumSize ? TK.LiveReading.MediumMachineDescription : TK.LiveReading.LargeMachineDescription,
                TK.LiveReading.RigidMachineDescription, TK.LiveReading.FlexibleMachineDescription);
        }
    }
}
