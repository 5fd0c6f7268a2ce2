using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Services.Users;
using BrilaNor.Tests.Support;

namespace BrilaNor.Tests.Jobs;

// J38: choose metric or imperial units on the More tab.
public class UnitSelectionTests
{
    private class View : IUnitSelectView
    {
        public List<UnitSelectItem> Items = new();
        public void OnUpdateView(List<UnitSelectItem> items) => Items = items;
    }

    [Fact]
    public async Task ImperialChoiceIsStoredAndShownOnTheNextVisit()
    {
        var app = await TestApp.StartAsync();
        var view = new View();
        var presenter = new UnitSelectPresenter(view);
        presenter.Populate();
        Assert.Equal(UnitTypes.Metric, view.Items.Single(i => i.Selected).UnitType);

        presenter.UnitSelected(view.Items.Single(i => i.UnitType == UnitTypes.Imperial));
        Assert.False(app.Get<IAppSettings>().UseMetricUnit);

        var again = new View();
        new UnitSelectPresenter(again).Populate();
        Assert.Equal(UnitTypes.Imperial, again.Items.Single(i => i.Selected).UnitType);
    }
}
