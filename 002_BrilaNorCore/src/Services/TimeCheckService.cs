/*
 * Asks a remote API whether the device clock is acceptable. It answers true without asking when
 * the app was started by Appium or there is no network connection, and also answers true when the
 * call throws, after logging the exception. Only an API response can produce false.
 */
using BrilaNor.Core.Api.TimeCheck;
using Foundation;

namespace BrilaNor.Core.Services;

public class TimeCheckService : ITimeCheckService
{
    private readonly ITimeCheckApi timeCheckApi;
    private readonly INetwork network;
    private readonly ILogger logger;

    public TimeCheckService(ITimeCheckApi timeCheckApi, INetwork network, ILogger logger)
    {
        this.timeCheckApi = timeCheckApi;
        this.network = network;
        this.logger = logger;
    }

    public async Task<bool> IsTimeOK()
    {
        if (AppFeatureFlags.StartedByAppium)
        {
            return true;
        }

        if (network.IsConnected == false)
        {
            return true;
        }

        try
        {
            return await timeCheckApi.GetIsTimeOK();
        }
        catch (Exception e)
        {
            logger.Error(e, $"Could not check time");
            return true;
        }
    }
}
