using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Services;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// J5: a user with two companies picks one from the access list the sign-in brought.
public class SelectCompanyTests
{
    [Fact]
    public async Task UserWithTwoCompaniesPicksOne()
    {
        var app = await TestApp.StartWithBackendAsync();
        Assert.True(await app.Get<IAuthService>().Login("ole.operator@example.com", "Operate#2024"));
        var (view, screen) = FakeView.Create<ISelectCompanyView>();
        var presenter = new SelectCompanyPresenter(view);

        await presenter.Populate();
        var companies = screen.Last<List<SelectCompanyItem>>(nameof(ISelectCompanyView.OnUpdateView));
        Assert.Equal(new[] { "Fjordline Foods", "Nordvik Paper" }, companies.Select(c => c.Name).Order());
        Assert.False(screen.Last<bool>(nameof(ISelectCompanyView.SetOkButtonEnabled)));

        presenter.CompanySelected(companies.Single(c => c.Id == "c-2"));
        await presenter.ConfirmCompanySelected();

        Assert.True(presenter.CompanyDidChange());
        Assert.Equal("c-2", await app.Get<IUserSettings>().GetSelectedCompanyId());
        Assert.Equal("c-2", app.Get<ISessionUserService>().CurrentlySelectedCompanyId);
    }
}
