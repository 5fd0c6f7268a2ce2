using BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.Core.Services.AssetImage;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils;
using BrilaNor.Tests.Support;
using static BrilaNor.Tests.Support.Wait;

namespace BrilaNor.Tests.Jobs;

// J27: choose a plant from the server's list, download its hierarchy (with asset image and
// files), see its details, update it after the server changed, and delete it.
public class PlantDownloadTests
{
    [Fact]
    public async Task ChooseDownloadUpdateAndDeleteAPlant()
    {
        var app = await TestApp.StartWithBackendAsync();
        await SyncSteps.SignIn(app);
        var repository = app.Get<ISQLiteAdHocRouteHierarchyRepository>();
        var files = app.Get<IFileService>();

        var (selectView, selectScreen) = FakeView.Create<ISelectPlantView>();
        var select = new SelectPlantPresenter(selectView);
        select.InitView();
        select.ConnectListeners();
        await select.Populate();
        var available = selectScreen.Last<List<PlantsSectionViewModel>>(nameof(ISelectPlantView.SetPlants))
            .Single(s => s.Type == PlantsSectionType.AvailableFirst);
        var plant = Assert.Single(available.Plants);
        Assert.Equal(("p-1", "PM3 Paper Machine", "Nordvik Mill"), (plant.Id, plant.Name, plant.Site));

        select.DownloadPlant(plant);
        await Until(async () => (await repository.GetPlant("p-1")).AssetsLastDownloaded != null);
        Assert.Equal("p-1", (await repository.GetSelectedPlant("c-1")).Id);
        Assert.Equal(new[] { "Drying section", "Pulp preparation" }, (await repository.GetFunctionalLocations("p-1")).Select(f => f.Name).OrderBy(n => n));
        Assert.Equal(8, (await repository.GetPointsForAsset(Seed.Asset1)).Count());
        Assert.NotNull(await files.LocalAssetImage(Seed.Asset1));
        Assert.True(files.ExistsLocally(Assert.Single(await files.GetFileInfos(Seed.PtNum))));

        select.ShowInfo(plant);
        var (detailsView, detailsScreen) = FakeView.Create<IPlantDetailsView>();
        var details = new HierarchyPlantDetailsPresenter(detailsView);
        details.InitView();
        details.ConnectListeners();
        await details.Populate();
        Assert.Equal("PM3 Paper Machine", detailsScreen.Last<string>(nameof(IPlantDetailsView.SetTitle)));
        string AssetCount() => ((ValueTuple<XString, string>[])detailsScreen.Of(nameof(IPlantDetailsView.SetItems)).Last()[0])[1].Item2;
        Assert.Equal("2", AssetCount());

        // The dryer fan is removed on the server; the update drops it.
        app.Backend.Data.Hierarchy.RemoveAll(n => n.Id is Seed.Asset2 or Seed.PtCurrent);
        await details.UpdatePlant();
        await Until(() => Task.FromResult(AssetCount() == "1"));
        Assert.Equal(new[] { Seed.Asset1 }, (await repository.GetAssetsForPlant("p-1")).Select(a => a.Id));
        Assert.Empty(detailsScreen.Of(nameof(IPlantDetailsView.ShowAlert)));

        details.DeleteDownloadedPlant();
        ((Action<bool>)detailsScreen.Of(nameof(IPlantDetailsView.ConfirmDelete)).Single()[2])(true);
        await Until(() => Task.FromResult(detailsScreen.Of(nameof(IPlantDetailsView.GoBack)).Count == 1));
        Assert.Empty(await repository.GetAssetsForPlant("p-1"));
        Assert.Empty(await repository.GetPlantsForCompany("c-1"));
        Assert.Null(await files.LocalAssetImage(Seed.Asset1));
        Assert.Empty(await files.GetFileInfos(Seed.PtNum));
    }
}
