/*
 * Reads and edits the stand-alone mode machine returned by GetMachine, which takes no id. Each
 * setter stores one property asynchronously: id, size group, mount type, danger and alert
 * temperatures, bore size, bearing designation or rotational speed. ResetMachine takes no
 * arguments.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Services
{
    public interface IMachineService
    {

        Task<StandAloneModeMachine> GetMachine();

        Task SetMachineId(string id);

        Task SetMachineSize(StandAloneModeMachine.MachineSizeGroup size);

        Task SetMachineMount(StandAloneModeMachine.MachineMountType mountType);

        Task SetDangerTemp(double value);

        Task SetAlertTemp(double value);

        Task SetBoreSize(double result);

        Task SetBearingDesignationSize(string text);

        Task SetRotationalSpeed(double result);

        Task ResetMachine();
    }
}
