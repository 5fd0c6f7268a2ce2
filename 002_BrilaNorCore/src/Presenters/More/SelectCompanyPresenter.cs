/*
 * Lets the user pick one accessible company, keeping the stored choice and the current pick
 * separate. Populate loads the companies and the stored id and marks the matching row.
 * CompanySelected moves the mark, ConfirmCompanySelected saves the pick, and CompanyDidChange
 * compares the pick with the id that Populate loaded, so Populate must run before
 * CompanyDidChange.
 */
using BrilaNor.Core.Utils;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;


namespace BrilaNor.Core.Presenters.More;

public class SelectCompanyPresenter
{
    private readonly ISelectCompanyView view;
    private readonly ISQLiteHierarchyAccessRepository hierarchyAccessRepository;
    private readonly IUserSettings userSettings;
    private readonly IAuthService authService;
    /// <summary>
    /// Id read from settings by Populate; null when settings hold no selection.
    /// </summary>
    private string previousCompanyId;
    private SelectCompanyItem selectedCompany;

    private List<SelectCompanyItem> Companies { get; } = new List<SelectCompanyItem>();

    public SelectCompanyPresenter(ISelectCompanyView view)
        : this(view, CoreIocContainer.Resolve<ISQLiteHierarchyAccessRepository>(), CoreIocContainer.Resolve<IUserSettings>(), CoreIocContainer.Resolve<IAuthService>())
    {
    }

    public SelectCompanyPresenter(ISelectCompanyView view, ISQLiteHierarchyAccessRepository hierarchyAccessRepository, IUserSettings userSettings, IAuthService authService)
    {
        this.view = view;
        this.hierarchyAccessRepository = hierarchyAccessRepository;
        this.userSettings = userSettings;
        this.authService = authService;
    }

    public async Task Populate()
    {
        var braretoAccessCompanies = (await this.hierarchyAccessRepository.GetUserAccessibleCompanies()).ToList();
        // With no accessible companies, the empty state is shown and the stored id is not read, so
        // previousCompanyId keeps its earlier value.
        if (!braretoAccessCompanies.Any())
        {
            this.view.ShowEmptyState(TK.More.NoCompanyFoundTitle, TK.More.NoCompanyFoundText);
            return;
        }
        this.previousCompanyId = await this.userSettings.GetSelectedCompanyId();
        this.view.HideEmptyState();
        // The OK button starts disabled when no company is stored, so a company must be picked
        // before confirming.
        this.view.SetOkButtonEnabled(this.previousCompanyId != null);
        this.Companies.Clear();

        foreach (var access in braretoAccessCompanies)
            this.Companies.Add(new SelectCompanyItem()
            {
                Name = access.Name,
                Id = access.NodeId,
                Selected = access.NodeId.Equals(this.previousCompanyId)
            });

        this.view.OnUpdateView(this.Companies);
    }

    public void CompanySelected(SelectCompanyItem selectedCompany)
    {
        this.selectedCompany = selectedCompany;

        // Only rows whose Id equals the picked Id stay selected, which gives single-choice
        // behaviour.
        foreach (var item in this.Companies)
            item.Selected = item.Id.Equals(selectedCompany.Id);

        this.view.OnUpdateView(this.Companies);
        this.view.SetOkButtonEnabled(true);
    }

    public async Task ConfirmCompanySelected()
    {
        // If no company was picked, nothing is saved.
        if (this.selectedCompany != null)
            await this.userSettings.SetSelectedCompany(this.selectedCompany.Id, this.selectedCompany.Name);
    }

    public bool CompanyDidChange()
    {
        // Example: with no stored id it returns true even before any pick; with stored "A" and no
        // pick it returns false; with stored "A" and pick "B" it returns true.
        if (this.previousCompanyId == null)
            return true;
        if (selectedCompany == null)
            return false;
        return !previousCompanyId.Equals(selectedCompany?.Id);
    }

    public async Task Logout()
    {
        CoreIocContainer.Resolve<IMainAppStart>().ResetStarted(); // Until fully logged out, indicate we're not started
        await this.authService.Logout();
        this.view.LoggedOut();
    }
}
