/*
 * Asks the server whether the device clock is acceptable, as true or false.
 */
using System.Threading.Tasks;

namespace BrilaNor.Core.Api.TimeCheck
{
    public interface ITimeCheckApi
    {
        Task<bool> GetIsTimeOK();
    }
}
