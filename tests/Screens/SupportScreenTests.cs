/*
 * Drives the support section through the app's screens against the test backend, then checks the
 * backend's store for what the screens sent. OnSupport signs in, opens the tabs, switches to the
 * More tab and opens the support row, so each test starts on the dashboard. The first test browses
 * the knowledge base, goes back, opens one of my requests and posts a typed reply. The second
 * fills in a new request, attaches a photo and submits it.
 */
using Android.App;
using Google.Android.Material.BottomNavigation;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Screens;

// Support on the host: the More tab's support: the dashboard, the knowledge base, my requests, a
// ticket's details with a reply typed, and a new ticket typed with a photo taken.
public class SupportScreenTests
{
    /// <summary>Signed in against the backend's stand-in, on the support dashboard of the More tab.</summary>
    static async Task<TestApp> OnSupport()
    {
        // Signing in first matters: with no stored user the launcher opens login, and LaunchToTabs
        // would then wait for the on-boarding screen until it times out.
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        await OnHost.LaunchToTabs();
        await OnHost.SelectTab("tab_more");
        // The section's title reads Support too; its row comes after the title's.
        await OnHost.Shows("Debug support");
        // PerformClick returns false when the row has no click listener, so the assert fails here
        // and not at the next wait; Last throws if no row shows Support.
        Host.Run(() => Assert.True(OnHost.View<AndroidX.RecyclerView.Widget.RecyclerView>("more_fragment_list").Holders
            .Last(h => Host.Texts(h.ItemView).Contains("Support")).ItemView.PerformClick()));
        await OnHost.Shows("My requests");
        return app;
    }

    [Fact]
    public async Task KnowledgeBaseAndATicketsDetailsWithATypedReply()
    {
        var app = await OnSupport();
        OnHost.Tap("faqButton");
        await OnHost.Shows("Download your routes");
        await OnHost.Shows("Connect a vibration sensor");
        // Back leaves the knowledge base, and the wait below makes sure the dashboard is on screen
        // again before its button is tapped.
        OnHost.Back();

        await OnHost.Shows("My requests");
        OnHost.Tap("myRequestsButton");
        await OnHost.TapRow("support_my_requests_list", "Sensor does not connect");
        await OnHost.Shows("Please check that Bluetooth is on");
        OnHost.Tap("updateRequestsButton");
        // The reply form appears after the tap; typing earlier would find no field and throw.
        await Wait.Until(() => OnHost.View<Android.Widget.EditText>("support_create_ticket_message") != null);
        OnHost.Type("support_create_ticket_message", "Restarted the sensor, it shows up now.");
        OnHost.Tap("support_create_ticket_send_button");
        await OnHost.Shows("Your request 5001 has been updated.");

        // Single also proves that the reply was stored once, not twice.
        var reply = Assert.Single(app.Backend.Store.Comments);
        Assert.Equal((5001L, "Restarted the sensor, it shows up now."), (reply.RequestId, reply.Body));
    }

    [Fact]
    public async Task NewTicketTypedWithAPhotoTakenIsSubmitted()
    {
        var app = await OnSupport();
        OnHost.Tap("submitARequestButton");
        await Wait.Until(() => OnHost.View<Android.Widget.EditText>("support_create_ticket_field") != null);
        // On the empty form the send button is off; it is checked again after the fields and the
        // photo.
        Assert.False(OnHost.View<Android.Widget.Button>("support_create_ticket_send_button").Enabled);
        OnHost.Type("support_create_ticket_field", "Upload hangs");
        OnHost.Type("support_create_ticket_message", "The upload stays at 80 % in the basement.");
        OnHost.Tap("support_create_ticket_attach_button");
        await OnHost.Shows("Take photo");
        await OnHost.Pick("Take photo");
        // One child in the attachments layout for the one photo taken.
        await Wait.Until(() => OnHost.View<Android.Widget.LinearLayout>("support_create_ticket_attachments_layout").ChildCount == 1);
        Assert.True(OnHost.View<Android.Widget.Button>("support_create_ticket_send_button").Enabled);
        OnHost.Tap("support_create_ticket_send_button");
        // The request's id is set by the backend, so only the fixed end of the message is awaited;
        // the full text is checked once the id is read from the store.
        await OnHost.Shows("has been submitted.");

        var sent = app.Backend.Store.Tickets.Single();
        Assert.Contains($"Your request {sent.Id} has been submitted.", OnHost.Screen);
        Assert.Equal(("Upload hangs", "The upload stays at 80 % in the basement."), (sent.Subject, sent.Comment));
        // Only uploads whose token the new request holds count; files[0] throws if none matched.
        var files = app.Backend.Store.Uploads.Where(u => sent.UploadTokens.Contains(u.Token)).Select(u => u.FileName).ToList();
        Assert.EndsWith(".jpg", files[0]);
    }
}
