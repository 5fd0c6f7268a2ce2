// Stand-in for the app's backend: the sign-in service ({BRILANOR_BACKEND_URL}/auth), a plain
// stand-in that checks the users of the data file.
using System.Security.Cryptography;
using BrilaNor.Core.Api.Auth;

namespace BrilaNor.StubServer;

internal static class AuthEndpoints
{
    private const string WrongCredentials = "incorrect username or password";
    private const int MaxResetRequests = 5;

    public static void Map(RouteGroupBuilder auth, BackendServer server)
    {
        // {Username, Password} or {RefreshToken}. A refresh gives no new refresh token.
        auth.MapPost("/sign-in", (SignInRequest request) =>
        {
            lock (server.Sync)
            {
                if (!string.IsNullOrEmpty(request.RefreshToken))
                {
                    var owner = server.Tokens.UserOfRefreshToken(request.RefreshToken);
                    return owner == null
                        ? BackendServer.Error(400, "invalid refresh token")
                        : Answer(server.Tokens.Issue(owner, server.TokenLifetime, false));
                }

                var user = server.FindUser(request.Username);
                if (user == null || user.Password != request.Password) return BackendServer.Error(400, WrongCredentials);
                if (!string.IsNullOrEmpty(user.Challenge))
                {
                    return BackendServer.Json(new BraretoAuthResponse { Data = new BraretoAuthData { Challenge = new AuthChallenge { Type = user.Challenge } } });
                }
                return Answer(server.Tokens.Issue(user, server.TokenLifetime, true));
            }
        });

        // Answers the challenge the user's sign-in gave; NEW_PASSWORD_REQUIRED sets the password.
        auth.MapPost("/sign-in/challenge", (ChallengeRequest request) =>
        {
            lock (server.Sync)
            {
                var user = server.FindUser(request.Username);
                if (user == null || string.IsNullOrEmpty(user.Challenge) || !string.Equals(user.Challenge, request.ChallengeType, StringComparison.Ordinal))
                {
                    return BackendServer.Error(400, "invalid challenge");
                }
                if (user.Challenge == "NEW_PASSWORD_REQUIRED")
                {
                    if (string.IsNullOrEmpty(request.NewPassword)) return BackendServer.Error(400, "new password required");
                    user.Password = request.NewPassword;
                }
                user.Challenge = null;
                return Answer(server.Tokens.Issue(user, server.TokenLifetime, true));
            }
        });

        // Issues a code for a known email (kept in memory; the mail the backend sends it in goes to
        // the console); an unknown email gets 200 and no code.
        auth.MapPost("/forgot-password", (ForgotPasswordRequest request) =>
        {
            lock (server.Sync)
            {
                var user = server.FindUser(request.Email);
                if (user == null) return Results.Ok();
                var count = server.ResetRequests.GetValueOrDefault(user.Email);
                if (count >= MaxResetRequests) return BackendServer.Error(400, "attempt limit exceeded");
                server.ResetRequests[user.Email] = count + 1;
                var code = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6");
                server.ResetCodes[user.Email] = (code, DateTimeOffset.UtcNow + server.ResetCodeLifetime);
                Console.WriteLine($"Mail to {user.Email}: your password reset code is {code}");
                return Results.Ok();
            }
        });

        auth.MapPost("/forgot-password/confirm", (ConfirmForgotPasswordRequest request) =>
        {
            lock (server.Sync)
            {
                var user = server.FindUser(request.Email);
                if (user == null || !server.ResetCodes.TryGetValue(user.Email, out var entry) || entry.Code != request.Code?.Trim())
                {
                    return BackendServer.Error(400, "incorrect verification code");
                }
                if (entry.Expires <= DateTimeOffset.UtcNow) return BackendServer.Error(400, "expired verification code");
                user.Password = request.Password;
                server.ResetCodes.Remove(user.Email);
                server.ResetRequests.Remove(user.Email);
                return Results.Ok();
            }
        });

        // The Microsoft sign-in token is read, not checked: its e-mail claim names the user.
        auth.MapPost("/msal-exchange", (MsalExchangeRequest request) =>
        {
            var claims = Tokens.ReadClaims(request.MsalToken);
            var email = claims?["emails"] is System.Text.Json.Nodes.JsonArray emails ? emails.FirstOrDefault()?.ToString()
                : (claims?["email"] ?? claims?["preferred_username"])?.ToString();
            lock (server.Sync)
            {
                var user = server.FindUser(email);
                if (user == null) return BackendServer.Error(400, "invalid msal token");
                var tokens = server.Tokens.Issue(user, server.TokenLifetime, false);
                return BackendServer.Json(new ExchangeMsalTokenResponse { IdentityToken = tokens.IdentityToken, AccessToken = tokens.AccessToken });
            }
        });
    }

    private static IResult Answer(BraretoAuthTokens tokens) =>
        BackendServer.Json(new BraretoAuthResponse { Data = new BraretoAuthData { Tokens = tokens } });

    internal class SignInRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string RefreshToken { get; set; }
    }

    internal class ChallengeRequest
    {
        public string ChallengeType { get; set; }
        public string Username { get; set; }
        public string NewPassword { get; set; }
    }

    internal class ForgotPasswordRequest
    {
        public string Email { get; set; }
    }

    internal class ConfirmForgotPasswordRequest
    {
        public string Code { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
    }

    internal class MsalExchangeRequest
    {
        public string MsalToken { get; set; }
    }
}
