using BrilaNor.Core.Services;

namespace BrilaNor.Tests.Support;

/// <summary>
/// Sign-in against the backend's stand-in as the login screen does it (AuthService.Login with the
/// trimmed, lower-cased user name), for the sync jobs.
/// </summary>
public static class SyncAData
{
    public const string Username = "ida.inspector@example.com", Password = "Inspect#2024";

    public static async Task SignIn(TestApp app)
    {
        Assert.True(await app.Get<IAuthService>().Login(Username, Password));
    }
}
