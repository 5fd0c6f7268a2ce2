/*
 * Lets the user pick a compliance status for a set of assets on a route and saves it. Category,
 * asset ids, title and route are read once from the payload in the constructor. Init builds the
 * status options for the category. Select stores the choice and enables Save. Save disables the
 * button, persists the choice and closes the view.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters;

public class ComplianceStatusViewModel
{
    public string Id { get; set; }
    public XString Name { get; set; }
}

public class SetCompliancePresenter
{
    private readonly ComplianceCategory category;
    private readonly ISetComplianceView view;
    private readonly List<string> assetIds;
    private readonly string title;
    private readonly RouteId routeId;
    private string selectedOptionId;
    private readonly IComplianceService complianceService;

    private List<ComplianceStatusViewModel> ComplianceStatuses { get; set; }

    public SetCompliancePresenter(ISetComplianceView view)
    {
        this.view = view;
        var payload = CoreIocContainer.Resolve<ISetCompliancePayload>();
        category = payload.Category;
        assetIds = payload.AssetIds;
        title = payload.Title;
        routeId = payload.RouteId;
        complianceService = CoreIocContainer.Resolve<IComplianceService>();
        ComplianceStatuses = new List<ComplianceStatusViewModel>();
    }

    /// <summary>
    /// Resets the selection and clears the list before rebuilding it, so calling Init again leaves
    /// no stale choice or duplicate options. Saving stays disabled until Select is called.
    /// </summary>
    public void Init()
    {
        selectedOptionId = null;
        ComplianceStatuses.Clear();

        foreach (var status in ComplianceStatus.GetComplianceStatusesOfCategory(category))
        {
            ComplianceStatuses.Add(
                new ComplianceStatusViewModel
                {
                    Id = status,
                    Name = ComplianceStatus.XStringFromStatus(status)
                }
            );
        }

        view?.SetTitle(title);
        view?.SetComplianceStatusOptions(ComplianceStatuses);
        view?.SetSaveButtonEnabled(false);
        // NOT_MONITORED gets the not-monitored label; every other category gets the out-of-service
        // label.
        view?.SetCategoryLabel(category == ComplianceCategory.NOT_MONITORED
            ? TK.Compliance.ComplianceDetailsNotMonitored
            : TK.Compliance.ComplianceDetailsOutOfService);

        view.SetAutomationId("SetCompliance.button_save");
    }

    /// <summary>
    /// A null or empty status id saves nothing. Otherwise the same status is saved for all asset
    /// ids, together with the route's id string.
    /// </summary>
    public async Task SaveButtonPressed(string complianceStatusId)
    {
        if (string.IsNullOrEmpty(complianceStatusId))
        {
            return;
        }

        await complianceService.SaveCompliance(assetIds, complianceStatusId, routeId.Id);
    }

    public void Cancel()
    {
        view.Close();
    }

    /// <summary>
    /// The button is disabled before the save is awaited, which blocks a second tap from saving
    /// twice. If nothing was selected, nothing is saved but the view still closes.
    /// </summary>
    public async void Save()
    {
        view.SetSaveButtonEnabled(false);

        await SaveButtonPressed(selectedOptionId);

        view?.Close();
    }

    public void Select(string selectedOptionId)
    {
        this.selectedOptionId = selectedOptionId;

        view?.SetSaveButtonEnabled(true);
    }
}
