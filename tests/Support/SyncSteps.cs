using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;

namespace BrilaNor.Tests.Support;

/// <summary>
/// The routes tab as one view (RoutesFragment implements all four), and the steps the upload and
/// sync jobs start from: signing in as the login screen does, and the route download.
/// </summary>
public static class SyncSteps
{
    public const string Email = "ida.inspector@example.com", Password = "Inspect#2024";

    public static async Task SignIn(TestApp app)
    {
        Assert.True(await app.Get<IAuthService>().Login(Email, Password));
    }

    public interface IRoutesScreen : IRoutesView, IDownloadRoutesView, IUploadControl, IUploadView { }

    /// <summary>Signs in (AuthService.Login as LoginPresenter calls it) and downloads the routes from the routes tab.</summary>
    public static async Task<(RouteListPresenter Presenter, FakeView Screen)> SignInAndDownload(TestApp app)
    {
        await SignIn(app);
        return await Download(app);
    }

    /// <summary>Opens the routes tab and taps Download.</summary>
    public static async Task<(RouteListPresenter Presenter, FakeView Screen)> Download(TestApp app)
    {
        var (view, screen) = FakeView.Create<IRoutesScreen>();
        var presenter = new RouteListPresenter(view, view, view, view);
        presenter.ConnectListeners();
        presenter.InitView();
        await presenter.Populate();
        await presenter.Download();
        return (presenter, screen);
    }
}
