using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services;
using BrilaNor.StubServer;
using System.Security.Cryptography;
using System.Text;

namespace BrilaNor.Tests.Support;

/// <summary>
/// The routes tab as one view (RoutesFragment implements all four), and the steps the upload and
/// sync jobs start from: signing in as the login screen does, and the route download.
/// </summary>
public static class SyncBData
{
    public const string Email = "ida.inspector@example.com", Password = "Inspect#2024";

    public interface IRoutesScreen : IRoutesView, IDownloadRoutesView, IUploadControl, IUploadView { }

    /// <summary>Signs in (AuthService.Login as LoginPresenter calls it) and downloads the routes from the routes tab.</summary>
    public static async Task<(RouteListPresenter Presenter, FakeView Screen)> SignInAndDownload(TestApp app)
    {
        Assert.True(await app.Get<IAuthService>().Login(Email, Password));
        return await Download(app);
    }

    /// <summary>Opens the routes tab and taps Download.</summary>
    public static async Task<(RouteListPresenter Presenter, FakeView Screen)> Download(TestApp app)
    {
        var (view, screen) = FakeView.Create<IRoutesScreen>();
        var presenter = new RouteListPresenter(view, view, view, view);
        presenter.ConnectListeners();
        presenter.InitView();
        await presenter.Populate();
        await presenter.Download();
        return (presenter, screen);
    }

    /// <summary>The GUID a seed node named name gets from <see cref="GuidNodeIds"/>.</summary>
    public static string Id(string name) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name))).ToString();

    /// <summary>
    /// The app takes point and asset ids for GUIDs (DefaultMeasurementService.ValidatePointId
    /// refuses others); the seed's hierarchy nodes have readable ids. This gives each hierarchy
    /// node of the live data the GUID <see cref="Id"/> makes of its name, wherever it is referred to.
    /// </summary>
    public static void GuidNodeIds(BackendServer server)
    {
        var data = server.Data;
        var names = data.Hierarchy.Select(n => n.Id).ToHashSet();
        string Map(string id) => id != null && names.Contains(id) ? Id(id) : id;
        foreach (var node in data.Hierarchy)
        {
            (node.Id, node.ParentId) = (Map(node.Id), Map(node.ParentId));
            if (node.AssetImage is { } image)
            {
                image.NodeId = Map(image.NodeId);
                image.Metadata.NodeId = Map(image.Metadata.NodeId);
                image.Metadata.MeasurementLocations = image.Metadata.MeasurementLocations?.ToDictionary(l => Map(l.Key), l => l.Value);
            }
        }
        foreach (var point in data.Templates.SelectMany(t => t.PointOrder ?? new()).Concat(data.Instances.SelectMany(i => i.PointOrder ?? new())))
        {
            point.Id = Map(point.Id);
        }
        data.Measurements.ForEach(m => m.PointID = Map(m.PointID));
    }

    public static async Task Until(Func<bool> done, int seconds = 10)
    {
        for (var i = 0; i < seconds * 50 && !done(); i++) await Task.Delay(20);
        Assert.True(done());
    }
}
