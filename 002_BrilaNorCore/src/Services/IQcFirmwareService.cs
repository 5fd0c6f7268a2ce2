/*
 * Gets Qc firmware info either cached or fresh, and downloads a file from a URL as bytes.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Services
{
    public interface IQcFirmwareService
    {
        Task<GetQcFirmwareInfo> GetLatestFirmwareInfoCached ();
        Task<GetQcFirmwareInfo> GetLatestFirmwareInfo ();
        Task<byte[]> GetFileFromUrl(string url);
    }
}
