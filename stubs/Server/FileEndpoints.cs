// Stand-in for the app's backend: file storage (asset images, additional files, firmware images,
// support uploads) at {BRILANOR_BACKEND_URL}/files/..., and the help center article pages.
using System.Net;
using Microsoft.AspNetCore.StaticFiles;

namespace BrilaNor.StubServer;

internal static class FileEndpoints
{
    private static readonly FileExtensionContentTypeProvider ContentTypes = new();

    public static void Map(WebApplication app, BackendServer server)
    {
        // No Authorization header, as with pre-signed storage URLs.
        app.MapGet("/files/uploads/{token}/{name}", (string token, string name) =>
            server.Store.Uploads.FirstOrDefault(u => u.Token == token && u.FileName == name) is { } upload
                ? Results.File(upload.Data, upload.ContentType)
                : BackendServer.Error(404, "file not found"));

        app.MapGet("/files/{name}", (string name) =>
        {
            var path = Path.Combine(server.FilesDirectory, Path.GetFileName(name));
            if (!File.Exists(path)) return BackendServer.Error(404, "file not found");
            return Results.File(path, ContentTypes.TryGetContentType(path, out var type) ? type : "application/octet-stream");
        });

        app.MapGet("/hc/articles/{id:long}", (long id) =>
        {
            SeedArticle article;
            lock (server.Sync) article = server.Data.Articles.FirstOrDefault(a => a.Id == id);
            if (article == null) return BackendServer.Error(404, "article not found");
            return Results.Content($"<html><head><title>{WebUtility.HtmlEncode(article.Title)}</title></head><body><h1>{WebUtility.HtmlEncode(article.Title)}</h1>{article.Body}</body></html>", "text/html");
        });
    }
}
