using BrilaNor.Core.Components;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services.RouteTemplates;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// J26: a locally created route is deleted after the user confirms; a downloaded one cannot be.
public class DeleteRouteTests
{
    /// <summary>The route list screen; its delete dialog answers with Confirm.</summary>
    private class View : IRoutesView
    {
        public bool Confirm;
        public List<XString> Asked = new();
        public List<RouteViewModel> Routes = new(), Deleted = new();
        public void OnUpdateAllRoutes(List<RouteViewModel> vms) => Routes = vms;
        public void OnDeleteRoute(RouteViewModel vm) => Deleted.Add(vm);
        public Task<bool> OnDeleteRouteConfirmation(XString title, XString message) { Asked.Add(message); return Task.FromResult(Confirm); }
        public void OnShowFunctionalLocations(Route route) { }
        public void OnRewalkRoute() { }
        public void OnScrollToRoute(RouteViewModel vm) { }
        public void OnSetDownloadAndUploadButtonsVisible(bool isVisible) { }
        public void OnSetRewalkRouteButtonVisible(bool isVisible) { }
        public void OnUpdateSelectedTab(SelectedTab tab) { }
        public void OnUpdateFilterStatus(bool isEmpty) { }
        public void OnUpdateEmptyState(XString header, XString text) { }
        public void OnShowAlert(XString title, XString message) { }
        public void OnSetUserInteractionEnabled(bool enabled) { }
        public void SetAutomationId(string a, string b, string c, string d, string e, string f, string g) { }
        public void ShowBanner(BannerMessage message) { }
        public void HideBanner() { }
    }

    [Fact]
    public async Task OnlyTheLocallyCreatedRouteIsDeletedAndOnlyWhenConfirmed()
    {
        var app = await TestApp.StartAsync();
        await TestData.SignedInUser(app);
        await TestData.Route(app);
        // A rewalk of the same template creates a local route instance.
        await app.Get<ISQLiteRouteTemplatesRepository>().AddTemplate(new SQLiteRouteTemplate { Id = TestData.TemplateId, Name = "Weekly round" }, true);
        var local = await app.Get<IRouteTemplateService>().CreateRouteInstance(TestData.TemplateId, DateTimeOffset.UtcNow.AddDays(3).ToUnixTimeMilliseconds());
        var view = new View();
        var presenter = new RouteListPresenter(view, FakeView.Create<IDownloadRoutesView>().View,
            FakeView.Create<IUploadControl>().View, FakeView.Create<IUploadView>().View);
        await presenter.Populate();
        Assert.Equal(new[] { "Morning round", "Weekly round" }, view.Routes.Select(r => r.Name));

        await presenter.DeleteRoute(view.Routes[0]);
        Assert.Empty(view.Asked);

        await presenter.DeleteRoute(view.Routes[1]);
        Assert.Single(view.Asked);
        Assert.NotNull(await app.Get<ISQLiteRoutesRepository>().GetRouteById(new RouteId(local.Id)));

        view.Confirm = true;
        await presenter.DeleteRoute(view.Routes[1]);
        Assert.Equal(local.Id, Assert.Single(view.Deleted).Id);
        Assert.Equal("Weekly round", view.Asked[1].Args.Single());
        Assert.Null(await app.Get<ISQLiteRoutesRepository>().GetRouteById(new RouteId(local.Id)));

        await presenter.Populate();
        Assert.Equal(TestData.RouteId, Assert.Single(view.Routes).Id);
    }
}
