/*
 * Contract for a reachability check that returns true or false.
 */
using System.Threading.Tasks;

namespace BrilaNor.Core.Api.Ping
{
    public interface IPingApi
    {
        Task<bool> Ping();
    }
}
