using BrilaNor.Core.Presenters;
using BrilaNor.Tests.Support;
using Foundation;

namespace BrilaNor.Tests.Jobs;

// J44: the app's own log entries reach the server in the background (one entry per 15 s round).
public class LogUploadTests
{
    [Fact]
    public async Task SignInLogReachesTheServerWithItsParameters()
    {
        var app = await TestApp.StartWithBackendAsync();
        var (view, _) = FakeView.Create<ILoginView>();
        await new LoginPresenter(view) { Username = "ida.inspector@example.com", Password = "Inspect#2024" }.OnLoginTapped();

        for (var i = 0; i < 80 && app.Backend.Store.Logs.Count == 0; i++) await Task.Delay(500);

        var log = Assert.Single(app.Backend.Store.Logs);
        Assert.Equal(("INFO", "User logged in"), (log.LogLevel, log.Message));
        Assert.Equal(ILogger.AppSessionId, log.SessionId);
        Assert.Equal(app.Get<IPlatformInfo>().AppVersion, log.Device.AppVersion);
        var parameters = log.Params.ToDictionary(p => p.Name, p => p.Value);
        Assert.Equal("u-1", parameters["userId"]);
        Assert.Equal("c-1", parameters["companyId"]);
        Assert.True(Guid.TryParse(parameters["log.id"], out _));
    }
}
