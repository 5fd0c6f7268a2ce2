/*
 * Stores typed objects (integers, strings, JSON text, booleans, files and a stand-alone-mode
 * machine) as rows of one table, with their value flattened to text in Data. File contents are
 * kept outside the table through objectFileRepository, and the row holds only the file name. On
 * write, MapExtraData flattens an entity into a SQLiteObject row. On read, GetById rebuilds the
 * entity subclass chosen by ObjectType. DeleteById reads the object first so it can also remove
 * its file.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using BrilaNor.Core.Utils;
using SQLite;

namespace BrilaNor.Core.SQLite.Repositories;

public class SQLiteObjectRepository(
    ISQLiteDatabaseSourceProvider databaseSourceProvider,
    IObjectFileRepository objectFileRepository,
    ISessionUserService sessionUserService)
    : SQLiteDbRepositoryBase<SQLiteObject>(databaseSourceProvider, objectFileRepository, sessionUserService),
        ISQLiteObjectRepository
{
    /// <summary>
    /// The raw SQL in GetById and DeleteById uses this name, so it has to match the table that
    /// SQLiteObject maps to.
    /// </summary>
    private const string TABLE_NAME = "data_objects";

    public override async Task Init()
    {
        await Connection.CreateTableAsync<SQLiteObject>().ConfigureAwait(false);
    }

    public async Task<ObjectEntityBase> GetById(string id)
    {
        var sql = $"SELECT * FROM {TABLE_NAME} WHERE ID = ?";
        var items = await Connection.QueryAsync<SQLiteObject>(sql, id).ConfigureAwait(false);

        var item = items?.FirstOrDefault();

        if (item == null)
        {
            return null;
        }

        // ObjectType decides both how Data is parsed and which entity subclass is returned.
        switch (item.ObjectType)
        {
            case ObjectTypes.Integer:
                // int.Parse throws if Data does not hold a valid integer.
                return new IntegerObjectEntity
                {
                    Id = item.Id,
                    ObjectType = item.ObjectType,
                    Data = int.Parse(item.Data)
                };
            case ObjectTypes.File:
                // The bytes are read from the object file store under the stored Filename; the
                // Data column is not used for files.
                return new BinaryFileObjectEntity
                {
                    Id = item.Id,
                    ObjectType = item.ObjectType,
                    Data = objectFileRepository.ReadObject(item.Filename),
                    Filename = item.Filename
                };
            case ObjectTypes.String:
            // String and Json share the same storage, and JSON is returned as raw text without
            // being parsed.
            case ObjectTypes.Json:
                return new StringObjectEntity
                {
                    Id = item.Id,
                    ObjectType = item.ObjectType,
                    Data = item.Data
                };
            case ObjectTypes.StandAloneModeMachine:
                var machine = Json.Deserialize<StandAloneModeMachine>(item.Data);
                return new StandAloneModeMachineObjectEntity
                {
                    Id = item.Id,
                    ObjectType = ObjectTypes.StandAloneModeMachine,
                    StandAloneModeMachine = machine
                };
            case ObjectTypes.Boolean:
                // Any positive integer reads as true. For example, "1" or "5" gives true, while
                // "0", "-1", null or non-numeric text gives false.
                return new BooleanObjectEntity
                {
                    Id = item.Id,
                    ObjectType = item.ObjectType,
                    Data = int.TryParse(item.Data, out var res) && res > 0
                };
        }

        // An ObjectType with no case here returns null, the same as a missing row.
        return null;
    }

    private string WellFormedFilename(string filename)
    {
        // Strips every slash, so "a/b.bin" becomes "ab.bin". Names that differ only by slashes
        // therefore map to the same stored file.
        return filename.Replace("/", "");
    }

    /// <summary>
    /// Fills Data or Filename on the row. For files it also writes the bytes to the object file
    /// store before the row itself is inserted.
    /// </summary>
    private void MapExtraData(ObjectEntityBase obj, SQLiteObject item)
    {
        switch (obj.ObjectType)
        {
            case ObjectTypes.Integer:
                // If obj is not the expected subclass, the as-cast gives null and Data is stored
                // as null.
                item.Data = (obj as IntegerObjectEntity)?.Data.ToString();
                break;
            case ObjectTypes.File:
                var file = obj as BinaryFileObjectEntity;
                // The cleaned name is used both in the row and for the stored file, so GetById and
                // DeleteById find the same file.
                item.Filename = WellFormedFilename(file.Filename);
                objectFileRepository.StoreObject(file.Data, item.Filename);
                break;
            case ObjectTypes.String:
            case ObjectTypes.Json:
                item.Data = (obj as StringObjectEntity)?.Data;
                break;
            case ObjectTypes.StandAloneModeMachine:
                var machine = obj as StandAloneModeMachineObjectEntity;
                var json = Json.Serialize(machine.StandAloneModeMachine);
                item.Data = json;
                break;
            case ObjectTypes.Boolean:
                // Stored as "1" or "0", which GetById reads back with TryParse and a
                // greater-than-zero test.
                item.Data = (obj as BooleanObjectEntity).Data == true ? "1" : "0";
                break;
        }
    }

    public async Task<bool> Add(ObjectEntityBase obj, bool update = false)
    {
        var aux = new SQLiteObject()
        {
            Id = obj.Id,
            ObjectType = obj.ObjectType,
        };

        MapExtraData(obj, aux);

        int response;
        // With update set, an existing row with the same key is overwritten; otherwise a plain
        // insert is used.
        if (update)
        {
            response = await Connection.InsertOrReplaceAsync(aux).ConfigureAwait(false);
        }
        else
        {
            response = await Connection.InsertAsync(aux).ConfigureAwait(false);
        }

        return response > 0;
    }

    public async Task<bool> DeleteById(string id)
    {
        // The object is read first to learn its type and file name. For a file this also reads the
        // file's bytes.
        var existingObject = await GetById(id).ConfigureAwait(false);

        if (existingObject == null)
        {
            // A missing id counts as success, since there is nothing left to delete.
            return true;
        }

        const string sql = $"DELETE FROM {TABLE_NAME} WHERE id = ?";

        var result = await Connection.ExecuteAsync(sql, existingObject.Id).ConfigureAwait(false);

        // The stored file is removed after the row delete, using the name read above.
        if (existingObject.ObjectType == ObjectTypes.File)
        {
            objectFileRepository.DeleteObject((existingObject as BinaryFileObjectEntity).Filename);
        }

        return result > 0;
    }

    public async Task<bool> AddOrUpdate(ObjectEntityBase obj)
    {
        return await Add(obj, true).ConfigureAwait(false);
    }


    public async Task<StandAloneModeMachineObjectEntity> GetStandAloneMachine(string id)
    {
        var obj = await GetById(id).ConfigureAwait(false);

        // Returns null both when the id is missing and when it holds another object type.
        if (obj is StandAloneModeMachineObjectEntity entity)
        {
            return entity;
        }

        return null;
    }

    public async Task ClearAll()
    {
        // Only the table rows are removed; objectFileRepository is not called here.
        await Connection.DeleteAllAsync<SQLiteObject>().ConfigureAwait(false);
    }
}
