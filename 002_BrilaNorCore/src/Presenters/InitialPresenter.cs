/*
 * Picks the first screen at startup. It sends the user to login when there is no last active user
 * or when that user's session cannot be resumed. Otherwise it creates the user's database tables
 * and then opens the tab view.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using BrilaNor.Core.Api;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Utils.ErrorHandling.Exceptions;
using static BrilaNor.Core.Utils.TK;

namespace BrilaNor.Core.Presenters;

public class InitialPresenter
{
    private readonly IInitialView view;
    private readonly IAuthService authService;
    private readonly ISQLiteSettingsRepository settingsRepository;
    private readonly IUserService userService;
    private readonly INetwork network;

    /// <summary>
    /// Resolves every dependency from the IoC container; the second constructor accepts them
    /// directly.
    /// </summary>
    public InitialPresenter(IInitialView view) : 
        this(view, CoreIocContainer.Resolve<IAuthService>(), CoreIocContainer.Resolve<ISQLiteSettingsRepository>(), CoreIocContainer.Resolve<IUserService>(), CoreIocContainer.Resolve<INetwork>())
    {
    }

    public InitialPresenter(IInitialView view, IAuthService authService, ISQLiteSettingsRepository settingsRepository, IUserService userService, INetwork network)
    {
        this.view = view;
        this.authService = authService;
        this.settingsRepository = settingsRepository;
        this.userService = userService;
        this.network = network;
    }

    public async Task ResolveNavigation()
    {
        var lastActiveUser = await userService.GetLastActiveUser();
        if (lastActiveUser == null)
        {
            view.NavigateToLoginView();
            return;
        }

        // A null token response means the stored session could not be resumed, so the user must
        // log in again.
        var tokenResponse = await authService.ResumeUserSession();
        if (tokenResponse == null)
        {
            view.NavigateToLoginView();
            return;
        }
        
        // The user tables are created only after the session is resumed, and before any tab can
        // use them.
        await CoreIocContainer.Resolve<ISQLiteDatabaseCreationService>().CreateUserTables();
        view.NavigateToTabView();
    }
}
