// Stand-in for the app's backend: support requests and help center, Zendesk-shaped, under
// {BRILANOR_BACKEND_URL}/api/support.
using System.Net;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using BrilaNor.Core.Api.Support;
using BrilaNor.Core.Zendesk;

namespace BrilaNor.StubServer;

/// <summary>
/// Maps the support routes onto a route group: the user's tickets, new tickets, comments on them,
/// file uploads, and help-center articles and sections. Each handler that reads or changes
/// server.Data holds server.Sync. An uploaded file is stored under a random token. A later ticket
/// or comment names its files by token, or else by the file names in "Attachments", taking the
/// user's latest upload with that name. Tickets are found only by their owner, and another user's
/// id gives 404. New ids follow the largest stored id, starting at 1001. A comment sets the ticket
/// to "open".
/// </summary>
internal static class SupportEndpoints
{
    public static void Map(RouteGroupBuilder support, BackendServer server)
    {
        support.MapGet("/requests", (HttpContext context) =>
        {
            lock (server.Sync)
            {
                var user = BackendServer.User(context);
                return BackendServer.Json(new
                {
                    requests = server.Data.Tickets.Where(t => t.UserId == user.Id).OrderByDescending(t => t.CreatedDate)
                        .Select(t => new ZendeskTicket { Id = t.Id, Subject = t.Subject, Status = t.Status, CreatedDate = t.CreatedDate }).ToList()
                });
            }
        });

        // Raw body with its content type; the token links the file to the next request or reply.
        support.MapPost("/uploads", async (HttpContext context, string filename) =>
        {
            using var body = new MemoryStream();
            await context.Request.Body.CopyToAsync(body);
            var upload = new StoredUpload(Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant(), BackendServer.User(context).Id,
                Path.GetFileName(filename ?? "upload"), context.Request.ContentType ?? "application/octet-stream", body.ToArray());
            server.Store.Add(upload);
            return BackendServer.Json(new
            {
                upload = new
                {
                    token = upload.Token,
                    attachment = new
                    {
                        file_name = upload.FileName,
                        content_url = BackendServer.Absolute(context, UploadUrl(upload)),
                        content_type = upload.ContentType,
                        size = upload.Data.Length
                    }
                }
            });
        });

        support.MapPost("/requests", async (HttpContext context) =>
        {
            var body = Body(await JsonNode.ParseAsync(context.Request.Body));
            lock (server.Sync)
            {
                var user = BackendServer.User(context);
                var (text, uploads) = Comment(server, user, body);
                var ticket = new SeedTicket
                {
                    Id = server.Data.Tickets.Select(t => t.Id).DefaultIfEmpty(1000).Max() + 1,
                    Subject = Get(body, "Subject")?.ToString(),
                    Status = "new",
                    CreatedDate = DateTimeOffset.UtcNow,
                    UserId = user.Id,
                    Comments = { NewComment(text, uploads) }
                };
                server.Data.Tickets.Add(ticket);
                server.Store.Add(new StoredTicket(ticket.Id, user.Id, ticket.Subject, text, uploads.Select(u => u.Token).ToList(),
                    (Get(body, "CustomFields") ?? Get(body, "custom_fields"))?.ToJsonString()));
                return BackendServer.Json(new CreateTicketResponse
                {
                    Ticket = new ZendeskTicket { Id = ticket.Id, Subject = ticket.Subject, Status = ticket.Status, CreatedDate = ticket.CreatedDate }
                });
            }
        });

        support.MapPost("/requests/{id:long}/comments", async (HttpContext context, long id) =>
        {
            var body = Body(await JsonNode.ParseAsync(context.Request.Body));
            lock (server.Sync)
            {
                var user = BackendServer.User(context);
                var ticket = server.Data.Tickets.FirstOrDefault(t => t.Id == id && t.UserId == user.Id);
                if (ticket == null) return BackendServer.Error(404, "request not found");
                var (text, uploads) = Comment(server, user, body);
                ticket.Comments.Add(NewComment(text, uploads));
                ticket.Status = "open";
                server.Store.Add(new StoredComment(id, user.Id, text, uploads.Select(u => u.Token).ToList()));
                return Results.Ok();
            }
        });

        support.MapGet("/requests/{id:long}/comments", (HttpContext context, long id) =>
        {
            lock (server.Sync)
            {
                var user = BackendServer.User(context);
                var ticket = server.Data.Tickets.FirstOrDefault(t => t.Id == id && t.UserId == user.Id);
                if (ticket == null) return BackendServer.Error(404, "request not found");
                var comments = BackendServer.Copy(ticket.Comments);
                foreach (var attachment in comments.SelectMany(c => c.Attachments ?? new()))
                {
                    attachment.ContentUrl = BackendServer.Absolute(context, attachment.ContentUrl);
                }
                return BackendServer.Json(new { comments });
            }
        });

        support.MapGet("/help_center/articles", (HttpContext context) =>
        {
            lock (server.Sync)
            {
                var articles = server.Data.Articles.Select(a => new Core.Models.KnowledgeArticle
                {
                    SectionId = a.SectionId, Id = a.Id, Draft = a.Draft, Title = a.Title, Name = a.Name,
                    HtmlUrl = BackendServer.Absolute(context, a.HtmlUrl ?? $"/hc/articles/{a.Id}")
                }).ToList();
                return BackendServer.Json(new { articles, count = articles.Count });
            }
        });

        support.MapGet("/help_center/sections", () =>
        {
            lock (server.Sync) return BackendServer.Json(new { sections = server.Data.Sections.ToList() });
        });
    }

    /// <summary>
    /// The request itself, also when wrapped Zendesk-style in {"request": {...}}.
    /// </summary>
    private static JsonNode Body(JsonNode root) => Get(root, "request") is JsonObject inner ? inner : root;

    private static JsonNode Get(JsonNode node, string name) =>
        node is JsonObject o ? o.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value : null;

    /// <summary>
    /// The comment text, from "Comment" as text or as {"body"|"html_body", "uploads"}, and the
    /// uploads it names: by token ("uploads"), else by the file names of "Attachments" (the
    /// app's ticket request), among the user's uploads.
    /// </summary>
    private static (string Text, List<StoredUpload> Uploads) Comment(BackendServer server, SeedUser user, JsonNode body)
    {
        var comment = Get(body, "Comment") ?? Get(body, "Body");
        var text = comment is JsonObject ? (Get(comment, "html_body") ?? Get(comment, "body"))?.ToString() : comment?.ToString();
        var mine = server.Store.Uploads.Where(u => u.UserId == user.Id).ToList();
        var tokens = (Get(comment, "uploads") ?? Get(body, "uploads"))?.AsArray().Select(t => t?.ToString()).ToList();
        if (tokens != null) return (text, mine.Where(u => tokens.Contains(u.Token)).ToList());

        var names = (Get(body, "Attachments") as JsonArray ?? new JsonArray())
            .Select(a => (Get(a, "Filename") ?? Get(a, "FilePath"))?.ToString()).Where(n => n != null).Select(Path.GetFileName).ToList();
        return (text, names.Select(n => mine.LastOrDefault(u => u.FileName == n)).Where(u => u != null).ToList());
    }

    private static TicketComment NewComment(string text, List<StoredUpload> uploads) => new()
    {
        HtmlBody = "<p>" + WebUtility.HtmlEncode(text ?? "").Replace("\n", "<br/>") + "</p>",
        CreatedAt = DateTimeOffset.UtcNow,
        Attachments = uploads.Select(u => new TicketCommentAttachment { FileName = u.FileName, ContentUrl = UploadUrl(u) }).ToList()
    };

    internal static string UploadUrl(StoredUpload upload) => $"/files/uploads/{upload.Token}/{Uri.EscapeDataString(upload.FileName)}";
}
