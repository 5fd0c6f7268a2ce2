/*
 * Keeps login credentials (username plus identity, access and optional refresh tokens) in one
 * SQLite table: CreateCredentials writes a row and GetByUsername reads the first row for a
 * username.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models.Interfaces;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;

namespace BrilaNor.Core.SQLite.Repositories;

public class SQLiteAuthCredentialsRepository(
    ISQLiteDatabaseSourceProvider databaseSourceProvider,
    IObjectFileRepository objectFileRepository,
    ISessionUserService sessionUserService
)
    : SQLiteDbRepositoryBase<SQLiteAuthCredentials>(databaseSourceProvider, objectFileRepository, sessionUserService),
        ISQLiteAuthCredentialsRepository
{
    protected override bool IsMaster() => true;

    public override async Task Init()
    {
        // No CreateFlags are passed, so keys and indexes come only from the attributes on
        // SQLiteAuthCredentials.
        await Connection.CreateTablesAsync(global::SQLite.CreateFlags.None, typeof(SQLiteAuthCredentials))
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<IAuthCredentials?> GetByUsername(string username) =>
        await Connection.Table<SQLiteAuthCredentials>()
            .Where(x => x.Username == username).FirstOrDefaultAsync().ConfigureAwait(false);

    /// <summary>
    /// InsertOrReplace overwrites any row with the same primary key. The returned object is the
    /// in-memory instance, not a row read back from the table.
    /// </summary>
    public async Task<IAuthCredentials> CreateCredentials(string username, string idToken, string accessToken, string?
        refreshToken)
    {
        var credentialsObject = new SQLiteAuthCredentials()
        {
            AccessToken = accessToken,
            IdentityToken = idToken,
            RefreshToken = refreshToken,
            Username = username,
        };
        await Connection.InsertOrReplaceAsync(credentialsObject).ConfigureAwait(false);
        return credentialsObject;
    }
}
