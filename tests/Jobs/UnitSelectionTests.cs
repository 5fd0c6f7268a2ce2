using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.Services;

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
    public void ImperialChoiceIsStoredAndShownOnTheNextVisit()
    {
        var settings = new AppSettings();
        var view = new View();
        var presenter = new UnitSelectPresenter(view, settings);
        presenter.Populate();
        Assert.Equal(UnitTypes.Metric, view.Items.Single(i => i.Selected).UnitType);

        presenter.UnitSelected(view.Items.Single(i => i.UnitType == UnitTypes.Imperial));
        Assert.False(settings.UseMetricUnit);

        var again = new View();
        new UnitSelectPresenter(again, new AppSettings()).Populate();
        Assert.Equal(UnitTypes.Imperial, again.Items.Single(i => i.Selected).UnitType);
    }
}
