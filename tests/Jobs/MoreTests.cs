using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J36: the More tab shows the user and the company, opens its screens and asks before logging out.
public class MoreTests
{
    private static async Task<TestApp> UserWithTwoCompanies()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await app.Get<ISQLiteHierarchyAccessRepository>().InsertOrReplace(new Action<IHierarchyAccess>[]
        {
            a => { a.NodeId = "company-2"; a.Name = "Harbour"; a.NodeType = NodeType.Company; },
        }, false);
        return app;
    }

    private static List<MoreItem> Menu(FakeView screen) =>
        screen.Last<IEnumerable<MoreItem>>(nameof(IMoreView.OnUpdateView)).ToList();

    [Fact]
    public async Task MenuShowsUserAndCompanyAndOpensItsScreens()
    {
        var app = await UserWithTwoCompanies();
        var (view, screen) = FakeView.Create<IMoreView>();
        var presenter = new MorePresenter(view);

        await presenter.Populate();
        var user = Menu(screen).Single(i => i.Command == MoreCommand.UserInfo);
        // TestData stores the user through CreateUser, which keeps the first name only.
        Assert.Equal("Ina", user.Title.Key);
        Assert.Equal(TestData.Email, user.Value);
        Assert.Equal("Company", Menu(screen).Single(i => i.Command == MoreCommand.SelectCompany).Value);

        await app.Get<IUserSettings>().SetSelectedCompany("company-2", "Harbour");
        await presenter.Populate();
        Assert.Equal("Harbour", Menu(screen).Single(i => i.Command == MoreCommand.SelectCompany).Value);

        foreach (var command in new[] { MoreCommand.SelectCompany, MoreCommand.DownloadSettings, MoreCommand.UserLicenseAgreement, MoreCommand.PrivacyPolicy, MoreCommand.DebugSupport })
        {
            presenter.MoreItemSelected(Menu(screen).Single(i => i.Command == command));
        }
        Assert.Single(screen.Of(nameof(IMoreView.OnOpenCompanySelector)));
        Assert.Single(screen.Of(nameof(IMoreView.OnOpenDownloadSettings)));
        Assert.Single(screen.Of(nameof(IMoreView.OnOpenUserLicenseAgreement)));
        Assert.StartsWith("https://", screen.Last<string>(nameof(IMoreView.OnOpenPrivacyPolicy)));
        Assert.Single(screen.Of(nameof(IMoreView.OnOpenMeasurementSupport)));
    }

    [Fact]
    public async Task LogoutAsksFirstAndConfirmedLeavesTheAppNotStarted()
    {
        var app = await UserWithTwoCompanies();
        app.Get<IMainAppStart>().SetStarted();
        var (view, screen) = FakeView.Create<IMoreView>();
        var presenter = new MorePresenter(view);
        await presenter.Populate();

        presenter.MoreItemSelected(Menu(screen).Single(i => i.Command == MoreCommand.Logout));
        var ask = Assert.Single(screen.Of(nameof(IMoreView.OnRequestLogout)));
        Assert.Same(TK.More.ConfirmLogoutTitle, ask[0]);
        Assert.True(app.Get<IMainAppStart>().IsStarted);
        // The user confirms the dialog; what the logout does after that is LoginTests'.
        ((Action)ask[4])();
        Assert.False(app.Get<IMainAppStart>().IsStarted);
        await Until(() => screen.Of(nameof(IMoreView.OnLoggedOut)).Any());
    }
}
