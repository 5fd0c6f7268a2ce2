/*
 * Stores and reads equipment measurements in SQLite. Each measurement has one main row, and some
 * types also have sibling rows in the multi-choice and signature tables that share the
 * measurement's Id. Signature-style types keep their waveform and spectrum as JSON files under the
 * documents folder, and the signature row holds the paths to those files. The read methods go
 * through GetExtraDataForMeasurement to attach answers and waveform data to the loaded rows. The
 * write methods go through ToEntities and InsertAll so that a measurement and its sibling rows are
 * inserted in one transaction. Adds and deletes are pushed to subscribers through two Rx subjects.
 */
using System.Reactive.Subjects;
using System.Text.Json;
using Foundation;
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using BrilaNor.Core.Utils;
using BrilaNor.Core.ViewHelpers;

namespace BrilaNor.Core.SQLite.Repositories
{
    /// <summary>
    /// Repository for measurement rows. The base class supplies Connection, and Init must have
    /// created the tables before any query here runs.
    /// </summary>
    public class SQLiteMeasurementRepository
        : SQLiteDbRepositoryBase<SQLiteMeasurement>,
            ISQLiteMeasurementRepository
    {
        /// <summary>
        /// Used only to log JSON failures when waveform or spectrum files are read back.
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        /// Backed by a Subject that NotifyMeasurementAdded casts back to push values, so the
        /// property must keep returning a Subject&lt;IMeasurement&gt;. Subscribers are called
        /// synchronously on the thread that made the change.
        /// </summary>
        public IObservable<IMeasurement> OnMeasurementAdded { get; } = new Subject<IMeasurement>();

        /// <summary>
        /// Same pattern as OnMeasurementAdded. It fires from DeleteById, DeleteMeasurementsOfType
        /// and, through DeleteById, DeleteMeasurements.
        /// </summary>
        public IObservable<IMeasurement> OnMeasurementDeleted { get; } = new Subject<IMeasurement>();

        public SQLiteMeasurementRepository(
            ISQLiteDatabaseSourceProvider databaseSourceProvider,
            IObjectFileRepository objectFileRepository,
            ISessionUserService sessionUserService,
            ILogger logger
        )
            : base(databaseSourceProvider, objectFileRepository, sessionUserService)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Creates the main table and its three sibling tables in turn. Every read and write below
        /// assumes all four exist.
        /// </summary>
        public override async Task Init()
        {
            _ = await Connection.CreateTableAsync<SQLiteMeasurement>().ConfigureAwait(false);
            _ = await Connection
                .CreateTableAsync<SQLiteMultiChoiceMeasurement>()
                .ConfigureAwait(false);
            _ = await Connection
                .CreateTableAsync<SQLiteQuickCollectFFTData>()
                .ConfigureAwait(false);
            _ = await Connection
                .CreateTableAsync<SQLiteSignatureMeasurement>()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns an unsaved row with only Type set. Nothing is written until Add or AddOrUpdate
        /// is called.
        /// </summary>
        public IMeasurement CreateMeasurement(MeasurementType type)
        {
            switch (type)
            {
                case MeasurementType.AlarmList:
                case MeasurementType.Note:
                case MeasurementType.Qualitative:
                case MeasurementType.Signature:
                case MeasurementType.SignatureWithMultichoice:
                case MeasurementType.Stethoscope:
                case MeasurementType.GreaseDispenser:
                case MeasurementType.Numeric:
                case MeasurementType.MultiChoice:
                case MeasurementType.SingleChoice:
                case MeasurementType.Compliance:
                case MeasurementType.Temperature:
                case MeasurementType.Lubrication:
                case MeasurementType.Acceleration:
                case MeasurementType.Velocity:
                case MeasurementType.Envelope2:
                case MeasurementType.Envelope3:
                    return new SQLiteMeasurement { Type = type };

                // Any enum value not listed above, including types that GetExtraDataForMeasurement
                // knows, lands here and throws. The message carries the enum name.
                default:
                    throw new Exception(
                        $"Invalid measurement type '{Enum.GetName(typeof(MeasurementType), type)}'"
                    );
            }
        }

        /// <summary>
        /// Fills in sibling data on an already loaded row, and the extra fields depend on Type. A
        /// null row is ignored, so callers can pass a FirstOrDefault result straight in.
        /// </summary>
        private async Task GetExtraDataForMeasurement(SQLiteMeasurement? measurement)
        {
            if (measurement == null)
            {
                return;
            }

            switch (measurement.Type)
            {
                case MeasurementType.MultiChoice:
                    // All multi-choice rows with this measurement's Id hold one answer each. They
                    // are collected in table order into the Answers array.
                    var multiChoiceEntities = await Connection
                        .Table<SQLiteMultiChoiceMeasurement>()
                        .Where(x => x.Id == measurement.Id)
                        .ToListAsync()
                        .ConfigureAwait(false);

                    measurement.Answers = multiChoiceEntities.Select(x => x.Answer).ToArray();

                    break;
                case MeasurementType.Signature:
                case MeasurementType.SignatureWithMultichoice:
                case MeasurementType.Stethoscope:
                case MeasurementType.AlarmList:
                case MeasurementType.Acceleration:
                case MeasurementType.Velocity:
                case MeasurementType.Envelope2:
                case MeasurementType.Envelope3:
                    // At most one signature row is used per measurement, and it may be null.
                    // File.Exists returns false for a null path, so a missing row skips both file
                    // reads below.
                    var data = await Connection
                        .Table<SQLiteSignatureMeasurement>()
                        .Where(x => x.Id == measurement.Id)
                        .FirstOrDefaultAsync()
                        .ConfigureAwait(false);

                    // The waveform is read only when its file is present. A missing file leaves
                    // TimeWaveForm untouched rather than failing the whole load.
                    if (File.Exists(data?.TimeWaveFormPath))
                    {
                        try
                        {
                            using var fileStream = new FileStream(
                                data.TimeWaveFormPath,
                                FileMode.Open
                            );
                            measurement.TimeWaveForm = Json.Deserialize<
                                List<Sensor.Sensors.QuickCollectShared.SensorDataValuePair>
                            >(fileStream);
                        }
                        catch (JsonException ex)
                        {
                            logger.Error(ex, "Failed when deserializing TWF data.");
                        }
                    }

                    // A missing spectrum file ends this case, and any waveform already loaded
                    // above is kept.
                    if (!File.Exists(data?.SpectrumPath))
                    {
                        break;
                    }

                    try
                    {
                        using var fileStream = new FileStream(
                            data.SpectrumPath,
                            FileMode.Open
                        );
                        measurement.Spectrum = Json.Deserialize<
                            List<Sensor.Sensors.QuickCollectShared.SensorDataValuePair>
                        >(fileStream);
                    }
                    catch (JsonException ex)
                    {
                        logger.Error(ex, "Failed when deserializing spectrum data.");
                    }

                    break;
                case MeasurementType.GreaseDispenser:
                case MeasurementType.Numeric:
                case MeasurementType.Qualitative:
                case MeasurementType.Note:
                // The listed types have no sibling data. The default branch also covers every
                // other type, so unknown types load as bare rows.
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the newest measurement for a point within one route, with sibling data attached.
        /// A null id returns null without a query.
        /// </summary>
        public async Task<IMeasurement?> GetLatestByPointId(string pointId, string routeId)
        {
            if (pointId == null || routeId == null)
                return null;

            // Sorting descending with LIMIT 1 keeps only the newest row by timestamp. For example,
            // rows from 09:00 and 10:30 give the 10:30 one.
            var tmp = await Connection
                .QueryAsync<SQLiteMeasurement>(
                    @"
                SELECT * FROM measurements
                WHERE PointId = ? AND RouteId = ?
                ORDER BY MeasurementTimeStamp DESC
                LIMIT 1
            ",
                    pointId,
                    routeId
                )
                .ConfigureAwait(false);
            var result = tmp.FirstOrDefault();
            if (result != null)
            {
                await GetExtraDataForMeasurement(result).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Returns every row of the route without calling GetExtraDataForMeasurement, so answers
        /// and waveform fields are not filled.
        /// </summary>
        public async Task<List<IMeasurement>> GetRouteMeasurement(string routeId)
        {
            return new List<IMeasurement>(
                await Connection
                    .Table<SQLiteMeasurement>()
                    .Where(x => x.RouteId == routeId)
                    .ToListAsync()
                    .ConfigureAwait(false)
            );
        }

        public async Task<DateTimeOffset?> GetFirstCollectionTimestamp(string routeId)
        {
            // Sorted ascending with LIMIT 1, so this returns the oldest timestamp for the route.
            // An empty route gives null.
            const string sql =
                @"
                SELECT MeasurementTimestamp
                FROM measurements
                WHERE RouteId = ?
                ORDER BY MeasurementTimestamp ASC
                LIMIT 1
            ";

            // Reads the single column as DateTimeOffset values. The list has zero or one entries
            // because of the LIMIT.
            var d = await Connection
                .QueryScalarsAsync<DateTimeOffset>(sql, routeId)
                .ConfigureAwait(false);
            DateTimeOffset? result = d.Any() ? d.First() : null;

            return result;
        }

        /// <summary>
        /// SQLite's EXISTS yields 0 or 1, which maps to false or true. FirstOrDefault gives false
        /// if no scalar comes back.
        /// </summary>
        public async Task<bool> HasMeasurements(string routeId)
        {
            return (
                await Connection
                    .QueryScalarsAsync<bool>(
                        "select exists(select 1 from measurements where routeId = ?)",
                        routeId
                    )
                    .ConfigureAwait(false)
            ).FirstOrDefault();
        }

        /// <summary>
        /// Rows whose RouteId is in ignoreRouteIds are skipped. Take(1) stops after the first
        /// match, so the check stays cheap on large tables.
        /// </summary>
        public async Task<bool> ExistsUnsynced(List<string> ignoreRouteIds)
        {
            return (
                await Connection
                    .Table<SQLiteMeasurement>()
                    .Where(x => !x.Synced && !ignoreRouteIds.Contains(x.RouteId))
                    .Take(1)
                    .ToListAsync()
                    .ConfigureAwait(false)
            ).Any();
        }

        /// <summary>
        /// Loads every unsynced row across all routes, then attaches sibling data one measurement
        /// at a time. The cost grows with the number of signature files to read.
        /// </summary>
        public async Task<IEnumerable<IMeasurement>> GetAllUnsynced()
        {
            var result = await Connection
                .Table<SQLiteMeasurement>()
                .Where(x => !x.Synced)
                .ToListAsync()
                .ConfigureAwait(false);

            foreach (var measurement in result)
            {
                await GetExtraDataForMeasurement(measurement).ConfigureAwait(false);
            }

            return new List<IMeasurement>(result);
        }

        /// <summary>
        /// Same as the overload above but limited to one type. The List&lt;SQLiteMeasurement&gt; is
        /// returned directly through interface covariance.
        /// </summary>
        public async Task<IEnumerable<IMeasurement>> GetAllUnsynced(MeasurementType type)
        {
            var result = await Connection
                .Table<SQLiteMeasurement>()
                .Where(m => !m.Synced && m.Type == type)
                .ToListAsync()
                .ConfigureAwait(false);

            foreach (var measurement in result)
            {
                await GetExtraDataForMeasurement(measurement).ConfigureAwait(false);
            }
            return result;
        }

        /// <summary>
        /// Counted in SQL, so no rows or sibling data are loaded.
        /// </summary>
        public async Task<int> GetUnsyncedCountWithRouteId(string routeId)
        {
            return await Connection
                .Table<SQLiteMeasurement>()
                .Where(x => !x.Synced && x.RouteId == routeId)
                .CountAsync()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Removes the JSON files a signature row points to. Empty or nonexistent paths are
        /// skipped, and any delete exception is swallowed so that row deletion can go on.
        /// </summary>
        private void DeleteMeasurementFiles(SQLiteSignatureMeasurement measurement)
        {
            if (
                !string.IsNullOrEmpty(measurement.SpectrumPath)
                && File.Exists(measurement.SpectrumPath)
            )
            {
                try
                {
                    File.Delete(measurement.SpectrumPath);
                }
                catch
                {
                    // Ignore
                }
            }

            if (
                !string.IsNullOrEmpty(measurement.TimeWaveFormPath)
                && File.Exists(measurement.TimeWaveFormPath)
            )
            {
                try
                {
                    File.Delete(measurement.TimeWaveFormPath);
                }
                catch
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Deletes every measurement of one type for a point and route, together with their
        /// signature rows and files. Returns how many main rows were found before the transaction.
        /// </summary>
        public async Task<int> DeleteMeasurementsOfType(
            string nodeId,
            string routeId,
            MeasurementType measurementType
        )
        {
            var objectsToDelete = await Connection
                .Table<SQLiteMeasurement>()
                .Where(
                    x =>
                        x.Type == measurementType && x.PointId == nodeId && x.RouteId == routeId
                )
                .ToListAsync()
                .ConfigureAwait(false);

            // Connection.RunInTransactionAsync takes a non-async Action...
            await Connection
                .RunInTransactionAsync(connection =>
                {
                    // Each row is deleted by Id, then its signature rows and their files, then
                    // subscribers are told. All of this happens inside the synchronous transaction
                    // callback.
                    foreach (var obj in objectsToDelete)
                    {
                        _ = connection.Delete<SQLiteMeasurement>(obj.Id);

                        var db = connection
                            .Table<SQLiteSignatureMeasurement>()
                            .Where(x => x.Id == obj.Id)
                            .ToList();

                        foreach (var i in db)
                        {
                            DeleteMeasurementFiles(i);
                            _ = connection.Delete<SQLiteSignatureMeasurement>(i.Id);
                        }

                        NotifyMeasurementDeleted(obj);
                    }
                })
                .ConfigureAwait(false);

            return objectsToDelete.Count;
        }

        /// <summary>
        /// Unsynced rows for a single route, with sibling data attached to each one.
        /// </summary>
        public async Task<IEnumerable<IMeasurement>> GetUnsyncedMeasurementInRoute(string routeId)
        {
            var result = await Connection
                .Table<SQLiteMeasurement>()
                .Where(x => x.RouteId == routeId && !x.Synced)
                .ToListAsync()
                .ConfigureAwait(false);

            foreach (var measurement in result)
            {
                await GetExtraDataForMeasurement(measurement).ConfigureAwait(false);
            }

            return new List<IMeasurement>(result);
        }

        /// <summary>
        /// Same as the overload above, narrowed to one type, and it returns the concrete list
        /// through covariance.
        /// </summary>
        public async Task<IEnumerable<IMeasurement>> GetUnsyncedMeasurementInRoute(
            string routeId,
            MeasurementType type
        )
        {
            var result = await Connection
                .Table<SQLiteMeasurement>()
                .Where(m => m.RouteId == routeId && !m.Synced && m.Type == type)
                .ToListAsync()
                .ConfigureAwait(false);

            foreach (var measurement in result)
            {
                await GetExtraDataForMeasurement(measurement).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Writes the waveform to a new file named twf_ plus a fresh GUID plus .json in the
        /// documents folder, and returns the full path. With no waveform it writes nothing and
        /// returns an empty string.
        /// </summary>
        private string StoreTimeWaveForm(ISignatureMeasurement measurement)
        {
            var twfPath = string.Empty;
            if (measurement.TimeWaveForm != null)
            {
                var fileName = $"twf_{Guid.NewGuid().ToString()!}.json";
                twfPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    fileName
                );
                var twfJson = Json.Serialize(measurement.TimeWaveForm);
                File.WriteAllText(twfPath, twfJson);
            }

            return twfPath;
        }

        /// <summary>
        /// Mirrors StoreTimeWaveForm with an spc_ prefix. A null spectrum yields an empty string
        /// and no file.
        /// </summary>
        private string StoreSpectrum(ISignatureMeasurement measurement)
        {
            var spcPath = string.Empty;
            if (measurement.Spectrum != null)
            {
                var fileName = $"spc_{Guid.NewGuid().ToString()!}.json";
                spcPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    fileName
                );
                var spcJson = Json.Serialize(measurement.Spectrum);
                File.WriteAllText(spcPath, spcJson);
            }

            return spcPath;
        }

        /// <summary>
        /// SelectMany is lazy, so ToEntities, including its file writes, runs only when InsertAll
        /// enumerates inside the transaction. This method raises no added notifications.
        /// </summary>
        public async Task AddAll(IEnumerable<IMeasurement> measurements)
        {
            var objectsToInsert = measurements.SelectMany(ToEntities);

            await InsertAll(objectsToInsert).ConfigureAwait(false);
        }

        /// <summary>
        /// Always returns true. An insert failure comes out as an exception instead, and the
        /// notification below is raised only after the transaction call completes.
        /// </summary>
        public async Task<bool> Add(IMeasurement measurement)
        {
            // Add data from the sibling tables
            await InsertAll(ToEntities(measurement)).ConfigureAwait(false);

            NotifyMeasurementAdded(measurement);

            return true;
        }

        /// <summary>
        /// The sequence is enumerated once inside the transaction, so all of its rows are inserted
        /// in that one transaction.
        /// </summary>
        private async Task InsertAll(IEnumerable<object> entities)
        {
            // Connection.RunInTransactionAsync takes a non-async Action...
            await Connection
                .RunInTransactionAsync(t =>
                {
                    foreach (var entity in entities)
                    {
                        _ = t.Insert(entity);
                    }
                })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Yields the main row first, then any sibling rows keyed by the same Id. For example, a
        /// MultiChoice measurement with answers "A" and "B" gives three entities: the measurement
        /// row and two answer rows.
        /// </summary>
        private IEnumerable<object> ToEntities(IMeasurement measurement)
        {
            yield return measurement.FromInterface();
            switch (measurement.Type)
            {
                case MeasurementType.MultiChoice:
                    // The type check guards against a Type that does not match the object's
                    // interface. A mismatch yields only the main row.
                    if (measurement is IMultiChoiceMeasurement multiChoice)
                    {
                        foreach (var answer in multiChoice.Answers)
                        {
                            yield return new SQLiteMultiChoiceMeasurement
                            {
                                Id = measurement.Id,
                                Answer = answer,
                            };
                        }
                    }

                    break;
                case MeasurementType.Signature:
                case MeasurementType.SignatureWithMultichoice:
                case MeasurementType.AlarmList:
                case MeasurementType.Stethoscope:
                case MeasurementType.Acceleration:
                case MeasurementType.Velocity:
                case MeasurementType.Envelope2:
                case MeasurementType.Envelope3:
                    // Both files are written as the iterator reaches this point, which is before
                    // the signature row is yielded and inserted.
                    if (measurement is ISignatureMeasurement signature)
                    {
                        var twfPath = StoreTimeWaveForm(signature);
                        var spcPath = StoreSpectrum(signature);

                        yield return new SQLiteSignatureMeasurement
                        {
                            Id = measurement.Id,
                            TimeWaveFormData = twfPath,
                            SpectrumData = spcPath,
                        };
                    }

                    break;
                case MeasurementType.Numeric:
                    break;
                case MeasurementType.Qualitative:
                    break;
            }
        }

        /// <summary>
        /// A missing Id gives null, which GetExtraDataForMeasurement ignores, so null is returned.
        /// </summary>
        public async Task<IMeasurement?> GetById(string id)
        {
            var result = await Connection
                .Table<SQLiteMeasurement>()
                .Where(x => x.Id == id)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
            await GetExtraDataForMeasurement(result).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Updates only the main row by its key, and sibling rows and files are left as they are.
        /// </summary>
        public async Task Update(IMeasurement measurement)
        {
            _ = await Connection
                .UpdateAsync(measurement.FromInterface())
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces or inserts only the main row. The affected row count tells whether anything was
        /// written.
        /// </summary>
        public async Task<bool> AddOrUpdate(IMeasurement measurement)
        {
            var count = await Connection
                .InsertOrReplaceAsync(measurement.FromInterface())
                .ConfigureAwait(false);
            return count > 0;
        }

        /// <summary>
        /// The row is fetched before deletion so the notification can carry it. The return value
        /// reflects only whether the main row was deleted.
        /// </summary>
        public async Task<bool> DeleteById(string id)
        {
            var deletedMeasurement = await Connection
                .FindAsync<SQLiteMeasurement>(id)
                .ConfigureAwait(false);
            var deleted = await Connection
                .DeleteAsync<SQLiteMeasurement>(id)
                .ConfigureAwait(false);

            var dbMeasurements = await Connection
                .Table<SQLiteSignatureMeasurement>()
                .Where(x => x.Id == id)
                .ToListAsync()
                .ConfigureAwait(false);

            // Signature rows are looked up by the same Id, and their files are removed before the
            // matching rows are deleted.
            foreach (var m in dbMeasurements)
            {
                DeleteMeasurementFiles(m);
                _ = await Connection
                    .ExecuteAsync("DELETE FROM signature_measurement WHERE id = ?", id)
                    .ConfigureAwait(false);
            }

            // Subscribers are told only when a main row was actually removed.
            if (deleted > 0)
                NotifyMeasurementDeleted(deletedMeasurement);
            return deleted > 0;
        }

        /// <summary>
        /// Deletes all rows of the main measurements table in one call.
        /// </summary>
        public async Task Clear()
        {
            _ = await Connection
                .DeleteAllAsync<SQLiteMeasurement>()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Total row count of the main table across all routes.
        /// </summary>
        public async Task<int> Count()
        {
            return await Connection
                .Table<SQLiteMeasurement>()
                .CountAsync()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Every measurement for a point across all routes, each with sibling data attached.
        /// </summary>
        public async Task<IEnumerable<IMeasurement>> Query(string pointId)
        {
            var measurements = await Connection
                .Table<SQLiteMeasurement>()
                .Where(measurement => measurement.PointId == pointId)
                .ToListAsync()
                .ConfigureAwait(false);

            foreach (var measurement in measurements)
            {
                await GetExtraDataForMeasurement(measurement).ConfigureAwait(false);
            }

            return measurements;
        }

        /// <summary>
        /// Casts the exposed observable back to its backing Subject to push the value.
        /// </summary>
        private void NotifyMeasurementAdded(IMeasurement m)
        {
            ((Subject<IMeasurement>)OnMeasurementAdded)?.OnNext(m);
        }

        private void NotifyMeasurementDeleted(IMeasurement m)
        {
            ((Subject<IMeasurement>)OnMeasurementDeleted)?.OnNext(m);
        }

        /// <summary>
        /// Uses a SQL COUNT with both filters, and any nonzero count means true.
        /// </summary>
        public async Task<bool> HasMeasurementForPoint(string pointId, string routeId)
        {
            return await Connection
                    .Table<SQLiteMeasurement>()
                    .CountAsync(row => row.PointId == pointId && row.RouteId == routeId)
                    .ConfigureAwait(false)
                > 0;
        }

        /// <summary>
        /// Checks each node in turn and stops at the first one with a measurement. An empty node
        /// list returns false.
        /// </summary>
        public async Task<bool> HasMeasurementForPoint(MultiNode multiNode, string routeId)
        {
            foreach (var nodeId in multiNode.AllNodeIds)
            {
                if (await HasMeasurementForPoint(nodeId, routeId).ConfigureAwait(false))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each row goes through DeleteById, so its files are removed and a deleted notification
        /// fires per measurement.
        /// </summary>
        public async Task DeleteMeasurements(RouteId routeId)
        {
            var measurements = await Connection
                .Table<SQLiteMeasurement>()
                .Where(measurement => measurement.RouteId == routeId.Id)
                .ToListAsync()
                .ConfigureAwait(false);

            foreach (var measurement in measurements)
            {
                await DeleteById(measurement.Id!).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Both Where calls combine into a single filter on route and on membership in the
        /// location's node ids. Rows come back without sibling data.
        /// </summary>
        public async Task<List<IMeasurement>> GetMeasurements(
            MeasurementLocation mloc,
            RouteId routeId
        )
        {
            return (
                    await Connection
                        .Table<SQLiteMeasurement>()
                        .Where(m => m.RouteId == routeId.Id)
                        .Where(m => mloc.AllNodeIds.Contains(m.PointId))
                        .ToListAsync()
                        .ConfigureAwait(false)
                )
                .Cast<IMeasurement>()
                .ToList();
        }

        /// <summary>
        /// Keeps a single Numeric measurement per point and route by deleting existing Numeric rows
        /// before inserting the new one, all in one transaction.
        /// </summary>
        public async Task SetNumericMeasurement(
            string pointId,
            string routeId,
            double value,
            string unit,
            AlarmStatus alarmStatus
        )
        {
            // Assigned inside the transaction callback and read after it returns, so the
            // notification carries the inserted row.
            IMeasurement measurement = null!;

            await Connection
                .RunInTransactionAsync(t =>
                {
                    _ = t.Table<SQLiteMeasurement>()
                        .Delete(row =>
                            row.RouteId == routeId
                            && row.PointId == pointId
                            && row.Type == MeasurementType.Numeric
                        );

                    // A fresh GUID is used each time, so the new row never reuses the Id of a
                    // deleted one.
                    var guid = Guid.NewGuid().ToString();
                    var m = new SQLiteMeasurement
                    {
                        Id = guid,
                        Type = MeasurementType.Numeric,
                        PointId = pointId,
                        RouteId = routeId,
                        Value = value,
                        Unit = unit,
                        MeasurementAlarmStatus = alarmStatus,
                        TimeStamp = System.DateTimeOffset.Now,
                    };

                    measurement = m;
                    _ = t.InsertOrReplace(m);
                })
                .ConfigureAwait(false);
            // Raised after the transaction call returns, never from inside the callback.
            NotifyMeasurementAdded(measurement);
        }
    }
}
