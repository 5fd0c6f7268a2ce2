using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Services;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Zendesk;
using BrilaNor.Tests.Support;
using Microsoft.Maui.Networking;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J39: support: the dashboard, the knowledge base, my requests (or none), a ticket with its comments
// and a reply, and a new ticket with a photo and the app's logs, sent at once or from the outbox.
public class SupportTests
{
    [Fact]
    public async Task DashboardActionsOpenTheirScreens()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        var (view, screen) = FakeView.Create<IZendeskDashboardView>();
        var presenter = new ZendeskDashboardPresenter(view);
        presenter.InitView();
        app.Get<ICreateTicketPayload>().RequestType = ZendeskRequestType.Reply;

        await presenter.ActionSelected(ZendeskDashboardActions.FAQ);
        await presenter.ActionSelected(ZendeskDashboardActions.SubmitARequest);
        await presenter.ActionSelected(ZendeskDashboardActions.MyRequests);

        var shown = screen.Calls.Select(c => c.Method).Where(m => m.StartsWith("On")).ToList();
        Assert.Equal(new[] { "OnFAQSelected", "OnSubmitARequestSelected", "OnMyRequestsSelected" }, shown);
        Assert.Equal(ZendeskRequestType.NewRequest, app.Get<ICreateTicketPayload>().RequestType);
        Assert.False(screen.Last<bool>(nameof(IZendeskDashboardView.IsLoading)));
    }

    [Fact]
    public async Task KnowledgeBaseListsArticlesBySectionAndOpensOne()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        var (view, screen) = FakeView.Create<IKnowledgeBaseView>();

        await new KnowledgeBasePresenter(view).PopulateArticles();

        var rows = screen.Last<List<KnowledgeBaseArticle>>(nameof(IKnowledgeBaseView.OnRefreshView));
        Assert.Equal(new[] { "Getting started", "Download your routes", "Upload collected data", "Sensors", "Connect a vibration sensor" }, rows.Select(r => r.Title));
        Assert.Equal(KnowledgeBaseArticleType.Header, rows[3].ArticleType);
        using var web = new HttpClient();
        Assert.Contains("Open Routes and tap Download.", await web.GetStringAsync(rows[1].Url));
    }

    [Fact]
    public async Task MyRequestsListsTheUsersTicketsAndOpensOne()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        var (view, screen) = FakeView.Create<IMyRequestsView>();
        var presenter = new MyRequestsPresenter(view);

        await presenter.Populate();
        var ticket = Assert.Single(screen.Last<List<ZendeskTicket>>(nameof(IMyRequestsView.OnRefreshView)));
        presenter.TicketTapped(ticket);

        Assert.Equal((5001L, "Sensor does not connect", "open"), (ticket.Id, ticket.Subject, ticket.Status));
        Assert.Single(screen.Of(nameof(IMyRequestsView.OnNavigateToTicketDetails)));
        Assert.Same(ticket, app.Get<ITicketDetailsPayload>().Ticket);
    }

    [Fact]
    public async Task NoRequestsLeadsToANewTicket()
    {
        var app = await TestApp.StartWithBackendAsync();
        Assert.True(await app.Get<IAuthService>().Login("ole.operator@example.com", "Operate#2024"));
        var (dashboard, dashboardScreen) = FakeView.Create<IZendeskDashboardView>();
        var (view, screen) = FakeView.Create<INoRequestsView>();

        await new ZendeskDashboardPresenter(dashboard).ActionSelected(ZendeskDashboardActions.MyRequests);
        new NoRequestsPresenter(view).CreateTicketTapped();

        Assert.Single(dashboardScreen.Of(nameof(IZendeskDashboardView.OnNoRequests)));
        Assert.Single(screen.Of(nameof(INoRequestsView.OnCreateTicketTapped)));
    }

    [Fact]
    public async Task TicketDetailsShowCommentsAndTakeAReply()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        app.Get<ITicketDetailsPayload>().Ticket = new ZendeskTicket { Id = 5001, Subject = "Sensor does not connect" };
        var (view, screen) = FakeView.Create<ITicketDetailsView>();
        var presenter = new TicketDetailsPresenter(view);

        await presenter.Populate();
        presenter.UpdateRequestTapped();
        var reply = new CreateTicketPresenter(FakeView.Create<ICreateTicketView>().View) { Description = "Charged it, still not found." };
        await reply.SendReport();
        Assert.Equal("RequestUpdated", Confirmation().Key);
        await presenter.Populate();

        Assert.Equal("Sensor does not connect", screen.Last<string>(nameof(ITicketDetailsView.OnSetTitle)));
        var pages = screen.Of(nameof(ITicketDetailsView.OnHtmlReceived)).Select(a => (string)a[0]).ToList();
        Assert.Contains("Please check that Bluetooth is on", pages[0]);
        Assert.DoesNotContain("Charged it", pages[0]);
        Assert.Contains("Charged it, still not found.", pages[1]);
        Assert.Equal(3, app.Backend.Data.Tickets.Single(t => t.Id == 5001).Comments.Count);
    }

    [Fact]
    public async Task NewTicketGoesUpWithPhotoAndLogsOnceTheSubjectIsFilled()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        var (view, screen) = FakeView.Create<ICreateTicketView>();
        var presenter = new CreateTicketPresenter(view);
        presenter.InitView();

        presenter.Subject = "";
        presenter.Description = "The app stops when I open a route.";
        Assert.False(screen.Last<bool>(nameof(ICreateTicketView.SetSendButtonEnabled)));
        presenter.Subject = "App stops";
        Assert.True(screen.Last<bool>(nameof(ICreateTicketView.SetSendButtonEnabled)));
        presenter.AttachFile(Photo(), "image/jpeg");
        await presenter.SendReport();

        var ticket = app.Backend.Store.Tickets.Single();
        Assert.Equal(("App stops", "The app stops when I open a route."), (ticket.Subject, ticket.Comment));
        var files = app.Backend.Store.Uploads.Where(u => ticket.UploadTokens.Contains(u.Token)).Select(u => u.FileName).ToList();
        Assert.Equal("photo.jpg", files[0]);
        Assert.StartsWith("session-log-", files[1]);
        Assert.StartsWith("unsyncedMeasurements-log-", files[2]);
        Assert.Equal(ticket.Id, Confirmation().Args[0]);
    }

    [Fact]
    public async Task TicketMadeOfflineGoesUpWhenTheNetworkReturns()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        var presenter = new CreateTicketPresenter(FakeView.Create<ICreateTicketView>().View) { Subject = "Offline", Description = "Sent from the basement." };
        presenter.AttachFile(Photo(), "image/jpeg");
        Connectivity.NetworkAccess = NetworkAccess.None;
        try
        {
            await presenter.SendReport();
            Assert.Equal("RequestFailedInfo", Confirmation().Key);
            Assert.Empty(app.Backend.Store.Tickets);
        }
        finally { Connectivity.NetworkAccess = NetworkAccess.Internet; }

        await Until(() => app.Backend.Store.Tickets.Any(t => t.Subject == "Offline" && t.UploadTokens.Count >= 2));
    }

    private static string Photo()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "photo.jpg");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0x4A, 0x46, 0x49, 0x46, 0, 1, 0xFF, 0xD9 });
        return path;
    }

    /// <summary>The message the confirmation screen shows.</summary>
    private static XString Confirmation()
    {
        var (view, screen) = FakeView.Create<ICreateTicketConfirmationView>();
        new CreateTicketConfirmationPresenter(view).PopulateView();
        return (XString)screen.Of(nameof(ICreateTicketConfirmationView.OnUpdateView)).Single()[1];
    }
}
