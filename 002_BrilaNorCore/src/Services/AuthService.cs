/*
 * Signs users in and keeps their session alive, either by username and password with a refresh
 * token or by MSAL single sign-on whose ID token is exchanged for the app's own tokens. Each
 * successful path decodes the identity token into a user, stores the credentials, reloads the
 * hierarchy access list through GraphQL, marks the user active and settles the selected company.
 * CurrentCredentials is the shared state: a null RefreshToken marks an MSAL session and picks the
 * refresh path in RequestAuthentication, and the GraphQL client reads its tokens back through
 * AuthTokenProvider. Refreshes run through TokenRefreshFactory, so callers that arrive together
 * share one attempt, and pendingResponse keeps a challenged sign-in until CompleteSignInChallenge.
 */
using System.Net.Http;
using Foundation;
using Microsoft.Identity.Client;
using BrilaNor.Core.Api.Auth;
using BrilaNor.Core.Api.GraphQL;
using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Interfaces;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Utils.ErrorHandling;
using BrilaNor.Core.Utils.ErrorHandling.Exceptions;
using TK = BrilaNor.Core.Utils.TK;

namespace BrilaNor.Core.Services
{
    public class AuthService : IAuthService
    {
        /// <summary>
        /// Query names passed to GraphQLApi.GetAccessNodes by RefreshHierarchyAccess; within this
        /// class only the login name is passed.
        /// </summary>
        public const string GQLQueryNameHierarchyGetAccessList = "hierarchyGetAccessList";
        public const string GQLQueryNameLoginGetAccessList = "loginGetAccessList";
        
        private readonly IBraretoAuthApi authApi;
        private readonly IUserService userService;
        private readonly INetwork network;
        private readonly IUserSettings userSettings;
        private readonly ITokenRefreshFactory tokenRefreshFactory;
        private readonly IAuthServiceDbAccess dbAccess;
        private readonly ISessionUserService sessionUserService;
        private readonly ISQLiteHierarchyAccessRepository hierarchyAccessRepository;
        private readonly IMsalPlatformAppBuilder platformAppBuilder;
        private readonly IPlatformInfo platformInfo;
        private readonly IBannerMessageService bannerMessageService;
        /// <summary>
        /// Set by AuthenticateWithAuthService when sign-in returns a NEW_PASSWORD_REQUIRED or
        /// EULA_ACCEPTANCE_REQUIRED challenge, and read by CompleteSignInChallenge, which therefore
        /// has to follow such a login.
        /// </summary>
        private BraretoAuthResponse pendingResponse;
        
        private readonly IGraphQLApi graphQLApi;
        
        private readonly ILogger logger;

        public AuthService(IHttpClientFactory httpClientFactory, ILogger logger, IBraretoAuthApi authApi, IAuthServiceDbAccess dbAccess, IUserService userService, INetwork network, IUserSettings userSettings,
            ITokenRefreshFactory tokenRefreshFactory, ISessionUserService sessionUserService, ISQLiteHierarchyAccessRepository hierarchyAccessRepository, IMsalPlatformAppBuilder platformAppBuilder, IPlatformInfo platformInfo,
            IBannerMessageService bannerMessageService)
        {
            this.logger = logger;
            this.authApi = authApi;
            this.userService = userService;
            this.network = network;
            this.userSettings = userSettings;
            this.tokenRefreshFactory = tokenRefreshFactory;
            this.sessionUserService = sessionUserService;
            this.dbAccess = dbAccess;
            this.hierarchyAccessRepository = hierarchyAccessRepository;
            this.platformAppBuilder = platformAppBuilder;
            this.platformInfo = platformInfo;
            this.bannerMessageService = bannerMessageService;
            // The token provider wraps this instance, so GraphQL calls read tokens from
            // CurrentCredentials and refresh through RequestAuthentication.
            graphQLApi = new GraphQLApi(httpClientFactory, new AuthTokenProvider(this), logger);
        }

        public static TimeSpan RefreshTokenPeriod = TimeSpan.FromDays(6);

        public IAuthCredentials CurrentCredentials { get; private set; }

        public bool IsLoggedInWithMsal
        {
            get
            {
                // True only when credentials exist and carry no refresh token: LoginWithMsalToken
                // and RefreshMsalUserSession store none, while a password login cannot store an
                // empty one because AuthenticateWithAuthService throws first.
                return CurrentCredentials is { RefreshToken: null };
            }
        }

        public Task<bool> RequestAuthentication()
        {
            // With no credentials at all this is false, and LoginWithRefreshToken returns false
            // for null credentials.
            if (IsLoggedInWithMsal)
            {
                return RefreshWithMsal();
            }

            return LoginWithRefreshToken(CurrentCredentials);
        }

        private async Task<bool> RefreshWithMsal()
        {
            // The lambda runs only when no refresh is already in flight; otherwise the caller
            // awaits the running task. The number is the refresh counter and is used only for
            // logging.
            return await tokenRefreshFactory.RefreshToken(async (number) =>
            {
                logger.Debug($"RefreshWithMsal for refresh {number}");
                
                if (!network.IsConnected)
                {
                    return false;
                }

                var app = MsalApp.Create(platformAppBuilder);
                var scopes = new[] { "openid" };

                var accounts = (await app.GetAccountsAsync()).ToList();

                AuthenticationResult result = null;
                try
                {
                    // Silent acquisition uses the first cached account, or null when MSAL has
                    // none.
                    result = await app.AcquireTokenSilent(scopes, accounts.FirstOrDefault()).ExecuteAsync();
                }
                catch (MsalUiRequiredException)
                {
                    // Instead of failing loudly, the banner's action starts interactive login;
                    // result stays null, so this refresh returns false below.
                    bannerMessageService.ShowBanner(new BannerMessage("LoginExpired", TK.LoginExpired, BannerType.Info,
                        new BannerAction
                        {
                            Title = TK.Login.LoginButtonTitle,
                            OnTap = RefreshMsalLoginInteractive
                        }, false));
                }

                if (result == null)
                {
                    return false;
                }

                return await RefreshMsalUserSession(result);
            });
        }

        /// <summary>
        /// Exchanges the MSAL ID token for app tokens and rebuilds the session. A token for a
        /// different username throws SwitchedMsalUserException, which RefreshMsalLoginInteractive
        /// handles by clearing the MSAL accounts.
        /// </summary>
        private async Task<bool> RefreshMsalUserSession(AuthenticationResult result)
        {
            var response = await authApi.ExchangeMsalToken(result.IdToken);
            if (response == null)
            {
                logger.Error("Token exchange returned null");
               return false;
            }

            var user = GetAuthenticatedUser(response.IdentityToken);
            if (user == null)
            {
               return false;
            }
            
            if (user.Username != CurrentCredentials.Username)
            {
                throw new SwitchedMsalUserException();
            }

            // The null refresh token keeps IsLoggedInWithMsal true, so later refreshes come back
            // to the MSAL path.
            CurrentCredentials = await dbAccess.AddOrUpdateCredentials(user.Username, response.IdentityToken, response.AccessToken, null);

            // Access is reloaded before ReloadSelectedCompany, which checks the stored company
            // against hierarchy access records.
            await RefreshHierarchyAccess(GQLQueryNameLoginGetAccessList);

            await SetActiveUser(user);
            
            await ReloadSelectedCompany();
            
            return true;
        }
        
        /// <summary>
        /// Refreshes a password session. A response with no challenge type is taken as tokens
        /// issued, and any challenge makes the refresh return false.
        /// </summary>
        private async Task<bool> LoginWithRefreshToken(IAuthCredentials credentials)
        {
            return await tokenRefreshFactory.RefreshToken(async (number) =>
            {
                if (string.IsNullOrEmpty(credentials?.RefreshToken))
                {
                    return false;
                }

                logger.Debug($"InitiateSignIn for refresh {number}");
                var authResponse = await authApi.InitiateSignIn(credentials.RefreshToken);

                if (string.IsNullOrEmpty(authResponse?.Data?.Challenge?.Type))
                {
                    var user = GetAuthenticatedUser(authResponse.Data.Tokens.IdentityToken);
                    if (user == null)
                    {
                        return false;
                    }

                    // A refresh token in the response replaces the stored one; otherwise the one
                    // used for this request is kept.
                    var creds = await dbAccess.AddOrUpdateCredentials(user.Username, authResponse.Data.Tokens.IdentityToken, authResponse.Data.Tokens.AccessToken, authResponse.Data.Tokens.RefreshToken ?? credentials.RefreshToken);

                    CurrentCredentials = creds;

                    await RefreshHierarchyAccess(GQLQueryNameLoginGetAccessList);
                    
                    await SetActiveUser(user);
                    await ReloadSelectedCompany();
                    
                    return true;
                }

                return false;                      
            });     
        }
        
        /// <summary>
        /// Async void so it fits the banner's OnTap callback. Cancelling returns without a banner,
        /// leaving the LoginExpired banner in place.
        /// </summary>
        private async void RefreshMsalLoginInteractive()
        {
            var scopes = new[] { "openid" };
            
            var app = MsalApp.Create(platformAppBuilder);
            var nonRetryAction = 0;

            try
            {
                // The embedded web view is used only on iOS.
                var result = await app.AcquireTokenInteractive(scopes).WithUseEmbeddedWebView(platformInfo.PlatformOS == PlatformOS.iOS).ExecuteAsync();
                bannerMessageService.ShowBanner(new BannerMessage("LoggingIn", TK.LoggingIn, BannerType.Info));
                var success = await RefreshMsalUserSession(result);
                // These banners are removed before success is checked; on failure the exception
                // below is logged and the CouldNotLogin banner is shown again with a retry action.
                bannerMessageService.RemoveMessages(new[] { "LoginExpired", "CouldNotLogin", "LoggingIn" });
                if (!success)
                {
                    throw new Exception("Could not refresh SSO session");
                }

                return;
            }
            catch (MsalClientException exception) when (exception.ErrorCode == "authentication_canceled")
            {
                // ignore, user canceled login
                return;
            }
            catch (SwitchedMsalUserException)
            {
                // The flag defers account removal to after the try, since it needs awaiting
                // outside the catch chain.
                nonRetryAction = 1;
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to login interactive with Msal");
            }

            // Only value 1 has extra handling; a generic failure leaves it at 0 and goes straight
            // to the error banner.
            switch (nonRetryAction)
                {
                case 1:
                    logger.Error("Refreshed SSO login with a different user than what was already logged in");
                    await RemoveMsalAccounts(app);
                    break;
            }
            bannerMessageService.ShowBanner(new BannerMessage("CouldNotLogin", TK.Login.CouldNotLoginTitle, BannerType.Error, new BannerAction{Title = TK.Login.LoginButtonTitle, OnTap = RefreshMsalLoginInteractive}, false));
        }

        private async Task RemoveMsalAccounts(IPublicClientApplication app)
        {
            // The accounts are listed once into a list, and each one is then removed.
            var accounts = (await app.GetAccountsAsync()).ToList();
            foreach (var account in accounts)
            {
                await app.RemoveAsync(account);
            }
        }

        /// <summary>
        /// A null user clears both the in-memory and the stored active user and returns false.
        /// Otherwise the result is whether storing the email as the active username succeeded.
        /// </summary>
        private async Task<bool> SetActiveUser(IUser user)
        {
            if (user == null)
            {
                sessionUserService.ClearActiveUser(logger);
                await dbAccess.ResetActiveUser();
                return false;
            }
            
            sessionUserService.SetActiveUser(user, logger);
            
            return await dbAccess.SetActiveUser(user.Email);
        }

        public async Task InitiateForgotPassword(string email)
        {
            try
            {
                // Other ApiResponseExceptions, and any other failure, reach the caller.
                await authApi.InitiateForgotPasswordRequest(email);            
            }
            catch (ApiResponseException exception) when (exception.Message.Contains("user is in status pending"))
            {
                // Pass brareto status pending as successful for user to go to page to type in security code
                return;
            }
        }

        public async Task CompleteForgotPassword(string code, string password, string email)
        {
            await authApi.CompleteForgotPasswordRequest(code, password, email);
        }
        
        /// <summary>
        /// Restores the last session from local storage without any network call. It returns null
        /// and leaves CurrentCredentials untouched when there is no last active user. The stored
        /// company is taken as is, without the access check that ReloadSelectedCompany makes.
        /// </summary>
        public async Task<IUser> ResumeUserSession()
        {
            var user = await userService.GetLastActiveUser();
            if (user == null)
            {
                return null;
            }

            CurrentCredentials = await dbAccess.GetCredentials(user.Email);
            
            await SetActiveUser(user);   
            
            var selectedCompanyId = await userSettings.GetSelectedCompanyId();
            sessionUserService.CurrentlySelectedCompanyId = selectedCompanyId;
            
            return user;
        }

        public async Task<List<HierarchyAccessNode>> RefreshHierarchyAccess(string queryName)
        {
            var cancellationTokenSource = new CancellationTokenSource();

            var accessibleNodes = new List<HierarchyAccessNode>();
            try
            {
                // Only GraphQLException is caught, so other failures propagate before anything is
                // stored.
                accessibleNodes = await graphQLApi.GetAccessNodes(queryName, cancellationTokenSource.Token);
            }
            catch (GraphQLApi.GraphQLException exception)
            {
                logger.WithParam("gqlErrors", exception.ErrorsAsString).Error(exception, "Error getting access list");
            }
            finally
            {
                cancellationTokenSource.Dispose();
            }

            // After a GraphQL error the empty list is still stored and returned; SetLoggedInUser
            // then sees no companies and throws BraretoRoleException.
            await dbAccess.InsertOrReplaceHierarchyAccess(accessibleNodes);

            return accessibleNodes;
        }

        /// <summary>
        /// Returns false when offline, when the exchange returns null or when the token lacks a
        /// required claim. The credentials have no refresh token, so the session is in MSAL mode.
        /// </summary>
        public async Task<bool> LoginWithMsalToken(string msalToken, bool resetSelectedCompany)
        {
            if (!network.IsConnected)
            {
                return false;
            }

            var response = await authApi.ExchangeMsalToken(msalToken);
            if (response == null)
            {
                logger.Error("Token exchange returned null");
                return false;
            }

            var user = GetAuthenticatedUser(response.IdentityToken);
            if (user == null)
            {
                logger.Error("Failed to parse Brareto token from exchange");
                return false;
            }

            var creds = new SQLiteAuthCredentials
            {
                Username = user.Username,
                IdentityToken = response.IdentityToken,
                AccessToken = response.AccessToken
            };
            
            // The refresh-token timestamp is now plus 20 years, where a password login stores now.
            await SetLoggedInUser(user, creds, DateTime.UtcNow.AddYears(20), resetSelectedCompany);
            
            logger.Info("User logged in with SSO");
            return true;
        }

        public Task<bool> Login(string username, string password)
        {
            return LoginInternal(username, password, true);
        }

        public Task<bool> RefreshLogin(string password)
        {
            // Re-authenticates the active user and keeps the company selection
            // (resetSelectedCompany is false); it needs an active user in the session.
            return LoginInternal(sessionUserService.ActiveUser.Username, password, false);
        }

        /// <summary>
        /// Returns false when offline, for a wrong password or for an undecodable token. Challenge
        /// responses and invalid responses surface as exceptions from AuthenticateWithAuthService.
        /// </summary>
        private async Task<bool> LoginInternal(string username, string password, bool resetSelectedCompany)
        {
            if (!network.IsConnected)
            {
                return false;
            }

            var credentials = await TryAuthenticateWithAuthService(username, password);

            if (credentials == null)
            {
                return false;
            }
            
            var user = GetAuthenticatedUser(credentials.IdentityToken);
            if (user == null)
            {
                logger.Error("Failed to parse token from Brareto");
                return false;
            }
            
            await SetLoggedInUser(user, credentials, DateTime.UtcNow, resetSelectedCompany);

            logger.Info("User logged in");
            return true;
        }

        /// <summary>
        /// Credentials and active user are set first because the access query below gets its token
        /// from CurrentCredentials through AuthTokenProvider. The user tables are created before
        /// anything user-specific is written.
        /// </summary>
        private async Task SetLoggedInUser(IUser user, IAuthCredentials credentials, DateTime refreshTokenTimestamp, bool resetSelectedCompany)
        {
            CurrentCredentials = credentials;
            
            sessionUserService.SetActiveUser(user, logger);
            await dbAccess.SetActiveUser(user.Email);

            await CoreIocContainer.Resolve<ISQLiteDatabaseCreationService>().CreateUserTables();
            
            var accessibleNodes = await RefreshHierarchyAccess(GQLQueryNameLoginGetAccessList);
            
            await dbAccess.AddOrUpdateUser(user);
            await dbAccess.UpdateRefreshTokenTimestamp(user.Email, refreshTokenTimestamp);
            await dbAccess.AddOrUpdateCredentials(credentials);

            var accessibleCompanies = accessibleNodes.FindAll(n => n.NodeType == "company");
            // The user and credential rows written above stay, but the session is cleared and the
            // login fails.
            if (accessibleCompanies.IsNullOrEmpty())
            {
                sessionUserService.ClearActiveUser(logger);
                await dbAccess.ResetActiveUser();
                throw new BraretoRoleException("User has no company access");
            }

            // Two or more companies on a fresh login clear the selection so one can be chosen. One
            // company, or a refresh login, goes through ReloadSelectedCompany, which keeps a
            // still-accessible selection or picks the first company.
            if (resetSelectedCompany && accessibleCompanies.Count > 1)
            {
                await userSettings.SetSelectedCompany(null, null);
            }
            else
            {
                await ReloadSelectedCompany();
            }
        }

        /// <summary>
        /// Clears the in-memory credentials, the stored and session active user, then every cached
        /// MSAL account. Stored credential rows are left in place.
        /// </summary>
        public async Task Logout()
        {
            CurrentCredentials = null;
            await dbAccess.ResetActiveUser();
            sessionUserService.ClearActiveUser(logger);
            
            var app = MsalApp.Create(platformAppBuilder);
            await RemoveMsalAccounts(app);
        }

        /// <summary>
        /// Turns a token into a user only when decoding succeeds and all five claims are non-empty.
        /// The first missing claim is logged by name and gives null, as does any decode exception,
        /// so callers treat null as a failed login.
        /// </summary>
        private IUser GetAuthenticatedUser(string token)
        {
            var decoder = new BraretoJwtToken();

            try
            {
                if (!decoder.Decode(token))
                {
                    logger.Debug("No decoded jwt information available");
                    return null;
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to decode jwt token");
                return null;
            }

            var userId = decoder.BraretoUserId;
            if (string.IsNullOrEmpty(userId))
            {
                logger.Error("Missing/Invalid 'braretoUserId' from jwt token");
                return null;
            }

            var username = decoder.CognitoUsername;
            if (string.IsNullOrEmpty(username))
            {
                logger.Error("Missing/Invalid 'cognito:username' from jwt token");
                return null;
            }

            var email = decoder.BraretoEmail;
            if (string.IsNullOrEmpty(email))
            {
                logger.Error("Missing/Invalid 'braretoEmail' from jwt token");
                return null;
            }

            var userStatus = decoder.BraretoStatus;
            if (string.IsNullOrEmpty(userStatus))
            {
                logger.Error("Missing/Invalid 'braretoStatus' from jwt token");
                return null;
            }

            var firstName = decoder.BraretoName;
            if (string.IsNullOrEmpty(firstName))
            {
                logger.Error("Missing/Invalid 'braretoName' from jwt token");
                return null;
            }

            return new SQLiteUser { Id = userId, Email = email, Username = username, UserStatus = userStatus, FirstName = firstName };
        }

        public async Task CompleteSignInChallenge(string username, string newPassword)
        {
            // Uses the challenge saved by the last challenged sign-in.
            await authApi.CompleteSignInChallenge(pendingResponse.Data.Challenge, username, newPassword);
        }

        private async Task<IAuthCredentials> TryAuthenticateWithAuthService(string username, string password)
        {
            try
            {
                return await AuthenticateWithAuthService(username, password);
            }
            catch (ApiResponseException exception)
            {
                // Only this exact message maps to a null result (a normal failed login); any other
                // API error is rethrown with its stack intact.
                if (exception.Message == "incorrect username or password")
                {
                    logger.Info(exception, "Login failed, incorrect username or password");
                    return null;
                }

                throw;
            }
        }
        
        private async Task<IAuthCredentials> AuthenticateWithAuthService(string username, string password)
        {
            var authResponse = await authApi.InitiateSignIn(username, password);

            // The new-password check comes before the token check, so such a challenge is reported
            // even when its response has no tokens. The exception message carries the challenge
            // type for the caller to match.
            if (authResponse?.Data?.Challenge != null && authResponse.Data.Challenge.Type.Equals("NEW_PASSWORD_REQUIRED"))
            {
                pendingResponse = authResponse;
                throw new Exception("NEW_PASSWORD_REQUIRED");
            }

            if (authResponse == null || string.IsNullOrEmpty(authResponse.Data?.Tokens?.RefreshToken))
            {
                throw new Exception("Invalid auth response");
            }

            // This check comes after the token check, so a EULA challenge without a refresh token
            // surfaces as "Invalid auth response".
            if (authResponse.Data.Challenge != null && authResponse.Data.Challenge.Type.Equals("EULA_ACCEPTANCE_REQUIRED"))
            {
                pendingResponse = authResponse;
                throw new Exception("EULA_ACCEPTANCE_REQUIRED");
            }

            return new SQLiteAuthCredentials
            {
                Username = username,
                IdentityToken = authResponse.Data.Tokens.IdentityToken,
                AccessToken = authResponse.Data.Tokens.AccessToken,
                RefreshToken = authResponse.Data.Tokens.RefreshToken
            };
        }

        /// <summary>
        /// Shares one refresh among concurrent callers. The lock makes the check and the start
        /// atomic: while a task is unfinished, every caller gets that same task and the factory is
        /// not called. Once it completes, whether it succeeded or failed, the next call starts a
        /// new one. The factory is invoked inside the lock, so its synchronous part runs while the
        /// lock is held.
        /// </summary>
        public class TokenRefreshFactory : ITokenRefreshFactory
        {
            private readonly object refreshLock = new();
            private Task<bool> refreshTask;
            /// <summary>
            /// Counter handed to each new refresh, starting at 0 and increasing by one per refresh
            /// started.
            /// </summary>
            private int i;

            public Task<bool> RefreshToken(Func<int, Task<bool>> taskFactory)
            {
                lock (refreshLock)
                {
                    if (refreshTask != null && !refreshTask.IsCompleted)
                    {
                        return refreshTask;
                    }

                    refreshTask = taskFactory(i++);
                    return refreshTask;
                }
            }
        }

        public interface ITokenRefreshFactory
        {
            Task<bool> RefreshToken(Func<int, Task<bool>> taskFactory);
        }

        /// <summary>
        /// Keeps the stored company when the hierarchy access repository still has it. For example,
        /// a stored id "A" that is missing there is cleared and replaced by the first company. If
        /// there is no first company, the selection stays null.
        /// </summary>
        private async Task ReloadSelectedCompany()
        {
            var companyId = await userSettings.GetSelectedCompanyId();
            sessionUserService.CurrentlySelectedCompanyId = companyId;

            if (!string.IsNullOrEmpty(companyId))
            {
                var nodeAccess = await hierarchyAccessRepository.Get(companyId);
                if (nodeAccess == null)
                {
                    await userSettings.SetSelectedCompany(null, null);
                    sessionUserService.CurrentlySelectedCompanyId = null;
                    await SelectFirstCompany();
                }
                
                return;
            }

            await SelectFirstCompany();
        }

        private async Task SelectFirstCompany()
        {
            (string nodeId, string locationType) = await userSettings.GetFirstCompany();
            // An empty id leaves the current selection unchanged.
            if (!string.IsNullOrEmpty(nodeId))
            {
                await userSettings.SetSelectedCompany(nodeId, locationType);
                sessionUserService.CurrentlySelectedCompanyId = nodeId;
            }
        }
    }
}
