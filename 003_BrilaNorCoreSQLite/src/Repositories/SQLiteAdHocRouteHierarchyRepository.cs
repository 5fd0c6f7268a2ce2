/*
 * Stores and queries an ad-hoc route hierarchy in SQLite: plants per company and, per plant,
 * functional locations, assets, measurement locations and points. Init creates the five tables.
 * The InsertOrReplace overloads write one level each inside a transaction, and the Get methods
 * read rows back and map them to business objects. DeleteHierarchy removes one plant's data by
 * walking from its assets down to their points. A point's ParentId may name either an asset or a
 * measurement location, so point queries check both parent kinds, and plant rows keep a
 * per-company selected flag and an assets-last-downloaded time across plant list refreshes.
 */
using Microsoft.Extensions.DependencyInjection;
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using BrilaNor.Core.Utils;
using SQLite;

namespace BrilaNor.Core.SQLite.Repositories;

public class SQLiteAdHocRouteHierarchyRepository(
    ISQLiteDatabaseSourceProvider databaseSourceProvider,
    IObjectFileRepository objectFileRepository,
    ISessionUserService sessionUserService
) : SQLiteDbRepositoryBase<SQLiteAdHocRouteAsset>(databaseSourceProvider, objectFileRepository, sessionUserService), ISQLiteAdHocRouteHierarchyRepository
{
    /// <summary>
    /// Creates each table that does not exist yet; every query below assumes these five tables are
    /// present, so this must run before them.
    /// </summary>
    public override async Task Init()
    {
        await Connection.CreateTableAsync<SQLiteAdHocRouteAsset>().ConfigureAwait(false);
        await Connection.CreateTableAsync<SQLiteAssetsPoint>().ConfigureAwait(false);
        await Connection.CreateTableAsync<SQLiteAdHocRoutePlant>().ConfigureAwait(false);
        await Connection.CreateTableAsync<SQLiteAssetsFunctionalLocationNode>().ConfigureAwait(false);
        await Connection.CreateTableAsync<SQLiteAssetsMeasurementLocation>().ConfigureAwait(false);
    }

    /// <summary>
    /// Finds points whose parent is an asset or a measurement location of the plant, with plantId
    /// bound twice because each UNION branch has its own placeholder. For example, with asset A and
    /// measurement location M both in plant P, points with parentId A or M are returned.
    /// </summary>
    public async Task<List<string>> GetPlantPointIds(string plantId)
    {
        var pointIds = await Connection.QueryScalarsAsync<string>(@"
                SELECT p.id
                FROM adhoc_route_point AS p
                WHERE p.parentId IN (
                    SELECT Id FROM adhoc_route_asset AS a WHERE a.plantId = ?
                    UNION
                    SELECT Id FROM adhoc_route_measurement_location AS ml WHERE ml.plantId = ?
                )",
            plantId,
            plantId
        ).ConfigureAwait(false);

        return pointIds;
    }

    public async Task<IEnumerable<AdHocRouteAsset>> GetAssetsForPlant(string plantId)
    {
        var nodes = await Connection.Table<SQLiteAdHocRouteAsset>()
            .Where(row => row.PlantId == plantId).ToListAsync().ConfigureAwait(false);
        return nodes.Select(row => row.BusinessObject);
    }

    /// <summary>
    /// Here the parent of an asset is the functional location id, so this returns the assets
    /// directly under that node.
    /// </summary>
    public async Task<IEnumerable<AdHocRouteAsset>> GetAssetsForFunctionalLocation(string flcId)
    {
        var nodes = await Connection.Table<SQLiteAdHocRouteAsset>().Where(row => row.ParentId == flcId)
            .ToListAsync().ConfigureAwait(false);
        return nodes.Select(row => row.BusinessObject);
    }

    /// <summary>
    /// Returns an empty list when the company has no stored plants.
    /// </summary>
    public async Task<IEnumerable<AdHocRoutePlant>> GetPlantsForCompany(string companyId)
    {
        var plants = await Connection.Table<SQLiteAdHocRoutePlant>().Where((row) => row.CompanyId == companyId)
            .ToListAsync().ConfigureAwait(false);
        var plantsData = new List<AdHocRoutePlant>();
        foreach (var plant in plants)
        {
            var p = plant.ToBusinessObject();
            plantsData.Add(p);
        }

        return plantsData;
    }

    /// <summary>
    /// The affected-row count is not checked, so an unknown plantId silently updates nothing.
    /// </summary>
    public async Task SetLastDownloadedUtcNow(string plantId)
    {
        var count = await Connection.ExecuteAsync(@"
                UPDATE adhoc_route_plant
                SET AssetsLastDownloaded = ?
                WHERE Id = ?", DateTime.UtcNow, plantId)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Works in two steps: first the ids of measurement locations under the asset, then the points
    /// parented by one of those ids or by the asset itself. For example, asset A with locations M1
    /// and M2 yields the points whose ParentId is M1, M2 or A; with no locations, only A's direct
    /// points are returned.
    /// </summary>
    public async Task<IEnumerable<AdHocRoutePoint>> GetPointsForAsset(string assetId)
    {
        var mlIds = await Connection.QueryScalarsAsync<string>(@"
                    SELECT arml.Id
                    FROM adhoc_route_measurement_location AS arml
                    WHERE arml.parentId = ?", assetId)
            .ConfigureAwait(false);

        var points = await Connection.Table<SQLiteAssetsPoint>()
            .Where(p => mlIds.Contains(p.ParentId) || p.ParentId == assetId)
            .ToListAsync().ConfigureAwait(false);
        return points.Select(n => n.ToAssetsPointNode());
    }

    /// <summary>
    /// Each row is deleted by primary key and then inserted, all in one transaction, so a failure
    /// rolls back the whole batch.
    /// </summary>
    public async Task InsertOrReplace(IEnumerable<FunctionalLocation> fls, string plantId)
    {
        await Connection.RunInTransactionAsync(t =>
        {
            foreach (var fl in fls)
            {
                var sqlLiteFl = SQLiteAssetsFunctionalLocationNode.FromFunctionalLocation(fl, plantId);
                t.Delete(sqlLiteFl);
                t.InsertOrReplace(sqlLiteFl);
            }
        }).ConfigureAwait(false);
    }

    public async Task InsertOrReplace(IEnumerable<AdHocRouteAsset> assets, string plantId)
    {
        await Connection.RunInTransactionAsync(t =>
        {
            foreach (var asset in assets)
            {
                var sqLiteAsset = SQLiteAdHocRouteAsset.FromNode(asset, plantId);
                t.Delete(sqLiteAsset);
                t.InsertOrReplace(sqLiteAsset);
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Replaces the company's whole plant list but keeps two per-plant values from the old rows:
    /// the selected flag and AssetsLastDownloaded. For example, with old rows P1 (selected) and P2
    /// (downloaded) and a new list of P2 and P3, P2 keeps its download time and no plant is
    /// selected, because P1 is gone.
    /// </summary>
    public async Task InsertOrReplace(IEnumerable<AdHocRoutePlant> plants, string companyId)
    {
        await Connection.RunInTransactionAsync(t =>
        {
            var selectedPlantId =
                t.QueryScalars<string>(
                    "SELECT id FROM adhoc_route_plant WHERE companyId = ? AND selected = true LIMIT 1",
                    companyId)
                .FirstOrDefault();
            var downloadedPlants =
                t.Query<SQLiteAdHocRoutePlant>(@"
                        SELECT Id, AssetsLastDownloaded
                        FROM adhoc_route_plant WHERE companyId = ?
                        AND AssetsLastDownloaded IS NOT NULL", companyId);

            // The delete must come after the two reads above, or the selection and the download
            // times would already be lost.
            t.Table<SQLiteAdHocRoutePlant>().Delete((row) => row.CompanyId == companyId);

            plants.Select(p =>
                {
                    var plant = SQLiteAdHocRoutePlant.FromPlant(p, companyId);
                    plant.Selected = plant.Id == selectedPlantId;
                    plant.AssetsLastDownloaded =
                        downloadedPlants.FirstOrDefault(dp => dp.Id == plant.Id)?.AssetsLastDownloaded;
                    return plant;
                })
                .Each(plant => { t.Insert(plant); });
        }).ConfigureAwait(false);
    }

    public async Task InsertOrReplace(IEnumerable<AdHocRouteMeasurementLocation> measurementLocations, string plantId)
    {
        await Connection.RunInTransactionAsync(t =>
        {
            foreach (var ml in measurementLocations)
            {
                var sqlLiteMeasurementLocationNode = SQLiteAssetsMeasurementLocation.FromMeasurementLocation(ml, plantId);
                t.Delete(sqlLiteMeasurementLocationNode);
                t.InsertOrReplace(sqlLiteMeasurementLocationNode);
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Unlike the other overloads, this takes no plant id; each row is removed by its Id and then
    /// inserted from the point itself.
    /// </summary>
    public async Task InsertOrReplace(IEnumerable<AdHocRoutePoint> points)
    {
        await Connection.RunInTransactionAsync(t =>
        {
            foreach (var point in points)
            {
                var sqLitePoint = SQLiteAssetsPoint.FromBusinessObject(point);
                t.Table<SQLiteAssetsPoint>().Delete(p => p.Id == sqLitePoint.Id);
                t.InsertOrReplace(sqLitePoint);
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// GetAsync throws when no row has that key, unlike GetSelectedPlant, which returns null.
    /// </summary>
    public async Task<AdHocRoutePlant> GetPlant(string plantId)
    {
        return (await Connection.GetAsync<SQLiteAdHocRoutePlant>(plantId).ConfigureAwait(false)).ToBusinessObject();
    }

    /// <summary>
    /// Returns null when no plant of the company is marked selected.
    /// </summary>
    public async Task<AdHocRoutePlant?> GetSelectedPlant(string companyId)
    {
        var q = Connection.Table<SQLiteAdHocRoutePlant>().Where(row => row.CompanyId == companyId
                                                                 && row.Selected == true)
            .FirstOrDefaultAsync();
        return (await q.ConfigureAwait(false))?.ToBusinessObject();
    }

    /// <summary>
    /// Clears every selection flag of the company and then sets the one for plantId, inside a
    /// transaction, so at most one plant per company ends up selected. If plantId is not among the
    /// company's plants, none is selected afterwards.
    /// </summary>
    public async Task SetSelectedPlant(string companyId, string plantId)
    {
        await Connection.RunInTransactionAsync(t =>
        {
            t.Execute("UPDATE adhoc_route_plant SET selected = false WHERE companyId = ?", companyId);
            t.Execute("UPDATE adhoc_route_plant SET selected = true WHERE companyId = ? AND id = ?", companyId,
                plantId);
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns null when the asset id is unknown.
    /// </summary>
    public async Task<AdHocRouteAsset?> GetAsset(string assetId)
    {
        return (await Connection.Table<SQLiteAdHocRouteAsset>()
            .Where(row => row.Id == assetId).FirstOrDefaultAsync().ConfigureAwait(false))?.BusinessObject;
    }

    /// <summary>
    /// Covers points of all plants; the type values are the strings PointTypeUtils produces, so
    /// they must match how point_type was written.
    /// </summary>
    public Task<List<string>> GetInspectionAndLubricationPointIds()
    {
        return Connection.QueryScalarsAsync<string>(@"
                SELECT DISTINCT arp.id
                FROM adhoc_route_point AS arp
                WHERE arp.point_type IN (?, ?)
            ", PointTypeUtils.ToString(PointType.InspectionPoint), PointTypeUtils.ToString(PointType.LubricationPoint));
    }

    /// <summary>
    /// Returns the total number of rows removed across all tables. For example, one asset with 2
    /// direct points and 1 measurement location holding 3 points adds 2 + 3 + 1 + 1 = 7, plus the
    /// functional location rows and, unless keepPlant is set, the plant row.
    /// </summary>
    public async Task<int> DeleteHierarchy(string plantId, bool keepPlant = false)
    {
        // Captured by the transaction lambda and updated inside it; it is read only after the
        // transaction finishes.
        var sumDeleted = 0;
        await Connection.RunInTransactionAsync(t =>
        {
            sumDeleted += t.Table<SQLiteAssetsFunctionalLocationNode>().Delete(fl => fl.PlantId == plantId);


            foreach (var asset in t.Table<SQLiteAdHocRouteAsset>().Where(row => row.PlantId == plantId))
            {
                sumDeleted += t.Table<SQLiteAssetsPoint>().Delete(row => row.ParentId == asset.Id);

                foreach (var ml in t.Table<SQLiteAssetsMeasurementLocation>().Where(ml => ml.ParentId == asset.Id))
                {
                    sumDeleted += t.Table<SQLiteAssetsPoint>().Delete(row => row.ParentId == ml.Id);
                }

                sumDeleted += t.Table<SQLiteAssetsMeasurementLocation>().Delete(ml => ml.ParentId == asset.Id);
                sumDeleted += t.Delete(asset);
            }

            // With keepPlant, the plant row stays, and with it its selected flag and last-download
            // time.
            if (!keepPlant)
            {
                sumDeleted += t.Delete<SQLiteAdHocRoutePlant>(plantId);
            }
        }).ConfigureAwait(false);
        return sumDeleted;
    }

    public async Task<IEnumerable<string>> GetAllAssetIds()
    {
        return await Connection.QueryScalarsAsync<string>("SELECT DISTINCT id FROM adhoc_route_asset").ConfigureAwait(false);
    }

    public async Task<IEnumerable<AdHocRouteMeasurementLocation>> GetMeasurementLocations(string assetId)
    {
        var nodes = await Connection.Table<SQLiteAssetsMeasurementLocation>().Where(ml => ml.ParentId == assetId)
            .ToListAsync().ConfigureAwait(false);
        return nodes.Select(ml => ml.ToBusinessObject());
    }

    public async Task<List<FunctionalLocation>> GetFunctionalLocations(string plantId)
    {
        var nodes = await Connection.Table<SQLiteAssetsFunctionalLocationNode>().Where(row => row.PlantId == plantId)
            .ToListAsync().ConfigureAwait(false);
        return nodes.Select(fl => fl.ToBusinessObject()).ToList();
    }
    
    /// <summary>
    /// FindAsync yields null for a missing key, so this returns null rather than throwing.
    /// </summary>
    public async Task<FunctionalLocation?> GetFunctionalLocation(string nodeId)
    {
        return (await Connection.FindAsync<SQLiteAssetsFunctionalLocationNode>(nodeId).ConfigureAwait(false))?.ToBusinessObject();
    }
}
