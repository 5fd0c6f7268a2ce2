/*
 * Fetches QC firmware metadata from the firmware API and downloads firmware files from S3 storage.
 * Callers that use the cached path share a single metadata request.
 */
using Foundation;
using BrilaNor.Core.Api.QCFirmware;
using BrilaNor.Core.Api.S3;
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Services;

public class QcFirmwareService : IQcFirmwareService
{
    private readonly IQCFirmwareApi firmwareApi;
    private readonly IS3Client s3Client;
    private readonly ILogger logger;

    private Task<GetQcFirmwareInfo> qcFirmwareInfoTask;
    private readonly object getFirmwareInfoLock = new();

    public QcFirmwareService(IQCFirmwareApi firmwareApi, IS3Client s3Client,  ILogger logger)
    {
        this.firmwareApi = firmwareApi;
        this.s3Client = s3Client;
        this.logger = logger;
    }

    public Task<GetQcFirmwareInfo> GetLatestFirmwareInfo()
    {
        return firmwareApi.GetQcFirmwareInfo();
    }

    /// <inheritdoc/>
    public Task<GetQcFirmwareInfo> GetLatestFirmwareInfoCached()
    {
        lock (getFirmwareInfoLock)
        {
            // The first call starts the request; later calls, including concurrent ones, get the
            // same task whatever its outcome, for the life of this service.
            qcFirmwareInfoTask ??= firmwareApi.GetQcFirmwareInfo();
            return qcFirmwareInfoTask;
        }
    }

    public async Task<byte[]> GetFileFromUrl(string url)
    {
        try
        {
            var data = await s3Client.Get(url, CancellationToken.None);
            return data.Data;
        }
        catch (Exception e)
        {
            // Any failure is logged and turned into null, so callers must check for null instead
            // of catching.
            logger.Error(e, "failed to download firmware file");
            return null;
        }
    }
}
