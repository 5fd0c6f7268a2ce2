/*
 * Brings a database to the newest schema version. Upgrade treats a database with no tables as new,
 * stamps it with the latest version and sets IsDatabase.New. It then selects the migrations above
 * the stored user_version, in ascending order, and passes them to ApplyAll. ApplyAll runs each
 * migration in its own transaction and writes its version there. An exception rolls back only that
 * step, stops the remaining ones, and leaves earlier steps applied.
 */
using BrilaNor.Core.Utils;
using SQLite;

namespace BrilaNor.Core.SQLite.Versions;

public static class Upgrader
{
    public static async Task Upgrade(SQLiteAsyncConnection c)
    {
        // Cleared before the check, so only a database found empty in this call sets it to true.
        IsDatabase.New = false;

        // A new database gets the latest version here, so the filter below selects nothing; for
        // example, Latest 9 gives userVersion 9 and no scripts are read.
        if (!await HasTables(c))
        {
            await c.SetUserVersionAsync(Versions.Latest).ConfigureAwait(false);
            IsDatabase.New = true;
        }

        var userVersion = await c.GetUserVersionAsync().ConfigureAwait(false);

        // Lazy query; each Migration is built as ApplyAll enumerates it. For example, a stored
        // version of 6 selects v7, v8 and v9 in that order.
        var updates = Versions.MigrationInfos
            .Where(info => info.Version > userVersion)
            .OrderBy(info => info.Version)
            .Select(info => Migration.FromFile(info.Filename, info.Version, info.NeedsToRun, info.PostMigration));

        await ApplyAll(c, updates).ConfigureAwait(false);
    }

    private static async Task<bool> HasTables(SQLiteAsyncConnection c)
    {
        return await c.ExecuteScalarAsync<int>("select exists(select * from sqlite_master where type = 'table')")
                        .ConfigureAwait(false) > 0;
    }

    public static async Task ApplyAll(SQLiteAsyncConnection c, IEnumerable<Migration> updates)
    {
        foreach (var update in updates)
        {
            await c.RunInTransactionAsync(t =>
                                          {
                                              try
                                              {
                                                  // When the check fails, the statements are skipped
                                                  // but the version below is still written, so that
                                                  // step is not tried again.
                                                  if (update.NeedsToRun(t))
                                                  {
                                                      foreach (var updateStatement in update.Statements)
                                                      {
                                                          var i = t.Execute(updateStatement);
                                                      }

                                                      // The return value is ignored, and the version is
                                                      // written whatever it is.
                                                      update.PostMigration(t);
                                                  }
                                              }
                                              catch (Exception)
                                              {
                                                  throw;
                                              }

                                              t.SetUserVersion(update.Version);
                                          })
                        .ConfigureAwait(false);
        }
    }
}
