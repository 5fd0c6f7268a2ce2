/*
 * Covers two support paths against the test backend. In the first, a user opens My requests from
 * the dashboard and taps create ticket on the no-requests screen, and each view must get its
 * navigation call. In the second, a ticket with a temporary file attached is sent with
 * Connectivity set to no access. The test checks the confirmation screen's failure message and an
 * empty backend, restores the network, then waits for the ticket to arrive.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Services;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Zendesk;
using BrilaNor.Tests.Support;
using Microsoft.Maui.Networking;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// Support's branches the screen tests (Screens/SupportScreenTests) do not take: a user with no requests
// is led to a new ticket, and a ticket made offline waits in the outbox until the network returns.
public class SupportTests
{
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
    public async Task TicketMadeOfflineGoesUpWhenTheNetworkReturns()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        var presenter = new CreateTicketPresenter(FakeView.Create<ICreateTicketView>().View) { Subject = "Offline", Description = "Sent from the basement." };
        presenter.AttachFile(Photo(), "image/jpeg");
        // Connectivity is shared static state, so finally restores it even if an assert fails and
        // later tests are not left offline.
        Connectivity.NetworkAccess = NetworkAccess.None;
        try
        {
            await presenter.SendReport();
            Assert.Equal("RequestFailedInfo", Confirmation().Key);
            Assert.Empty(app.Backend.Store.Tickets);
        }
        finally { Connectivity.NetworkAccess = NetworkAccess.Internet; }

        // No second send is made; the ticket goes up by itself once the network returns, so the
        // test polls the backend's store for it.
        await Until(() => app.Backend.Store.Tickets.Any(t => t.Subject == "Offline" && t.UploadTokens.Count >= 2));
    }

    private static string Photo()
    {
        // A fresh GUID folder keeps the file name fixed while runs do not collide.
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
