/*
 * Contract for fetching QC firmware information from the server.
 */
using System.Threading.Tasks;
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Api.QCFirmware
{
    public interface IQCFirmwareApi
    {
        Task<GetQcFirmwareInfo> GetQcFirmwareInfo();
    }
}
