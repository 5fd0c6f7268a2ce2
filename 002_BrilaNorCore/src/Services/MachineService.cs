/*
 * Keeps one in-memory stand-alone machine configuration and mirrors it to the object repository
 * under the active user's email. GetMachine loads or creates the configuration and must run before
 * the setters, since they all work on the cached Machine instance. Each setter changes that
 * instance and then calls SaveMachine. SaveMachine writes only when a stored entity already exists
 * for the current user; otherwise the change stays in memory.
 */
using System.Threading.Tasks;
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;

namespace BrilaNor.Core.Services
{
    public class MachineService : IMachineService
    {
        private readonly ISQLiteObjectRepository objectRepository;
        private readonly ISessionUserService userService;

        public MachineService(ISQLiteObjectRepository objectRepository, ISessionUserService userService, Users.IAppSettings appSettings)
        {
            this.objectRepository = objectRepository;
            this.userService = userService;
        }

        /// <summary>
        /// Cached configuration shared by every method; it is null until GetMachine runs and is
        /// replaced wholesale by ResetMachine.
        /// </summary>
        private StandAloneModeMachine Machine { get; set; }

        /// <summary>
        /// Loads from the repository only while the cache is empty, so later calls return the same
        /// instance without touching storage.
        /// </summary>
        public async Task<StandAloneModeMachine> GetMachine()
        {
            if (Machine == null)
            {
                var machineObjEntity = await FetchMachineFromRepo();

                Machine = machineObjEntity?.StandAloneModeMachine;
            }

            if (Machine == null)
            {
                Machine = new StandAloneModeMachine();

                // This path reads ActiveUser.Email directly, so the default is stored only when a
                // user is active.
                if (userService.ActiveUser != null)
                    await objectRepository.AddOrUpdate(new StandAloneModeMachineObjectEntity
                    {
                        StandAloneModeMachine = Machine,
                        Id = userService.ActiveUser.Email
                    });
            }
            return Machine;
        }

        public async Task SetMachineId(string id)
        {
            // SetMachineId and SetMachineSize do nothing until GetMachine has filled the cache.
            if (Machine == null)
                return;

            Machine.MachineID = id;

            await SaveMachine();
        }

        public async Task SetMachineSize(StandAloneModeMachine.MachineSizeGroup size)
        {
            if (Machine == null)
                return;

            // Skips the write when the size is unchanged, which saves a repository round trip.
            if (Machine.MachineSize != size)
            {
                Machine.SetMachineSize(size);
                await SaveMachine();
            }
        }

        public async Task SetMachineMount(StandAloneModeMachine.MachineMountType mountType)
        {
            if (Machine.MachineMount != mountType)
            {
                Machine.SetMachineMount(mountType);
                await SaveMachine();
            }
        }

        public async Task SetDangerTemp(double value)
        {
            Machine.TemperatureThresholds.OuterHigh = value;
            await SaveMachine();
        }

        public async Task SetAlertTemp(double value)
        {
            Machine.TemperatureThresholds.InnerHigh = value;
            await SaveMachine();
        }

        public async Task SetBoreSize(double result)
        {
            Machine.SetBoreSize(result);
            await SaveMachine();
        }

        public async Task SetRotationalSpeed(double result)
        {
            Machine.SetRotationalSpeed(result);
            await SaveMachine();
        }

        public async Task SetBearingDesignationSize(string text)
        {
            Machine.BearingDesignation = text;
            await SaveMachine();
        }

        public async Task ResetMachine()
        {
            // The fresh default instance is persisted through SaveMachine only if the user already
            // has a stored entity.
            Machine = new StandAloneModeMachine();
            await SaveMachine();
        }

        private async Task<StandAloneModeMachineObjectEntity> FetchMachineFromRepo()
        {
            // Returns null when no user is active or the user has no email, which makes
            // SaveMachine a no-op.
            if (userService.ActiveUser == null || string.IsNullOrEmpty(userService.ActiveUser.Email))
            {
                return null;
            }

            return await objectRepository.GetStandAloneMachine(userService.ActiveUser.Email);
        }

        private async Task SaveMachine()
        {
            // Reads the stored entity again on every save and swaps in the cached machine, so the
            // saved record keeps the user's Id; ConfigureAwait(false) lets the write finish off
            // the caller's context.
            var obj = await FetchMachineFromRepo();

            if (obj == null)
            {
                return;
            }

            obj.StandAloneModeMachine = Machine;
            await objectRepository.AddOrUpdate(obj).ConfigureAwait(false);
        }
    }
}
