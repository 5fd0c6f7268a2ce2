using SQLite;

namespace BrilaNor.Core.SQLite.Versions;

public static class UserVersionHelper
{
    public static int GetUserVersion(this SQLiteConnection c)
    {
        return c.ExecuteScalar<int>("PRAGMA user_version;");
    }

    public static void SetUserVersion(this SQLiteConnection c, int userVersion)
    {
        c.Execute($"PRAGMA user_version = {userVersion};");
    }

    public static async Task SetUserVersionAsync(this SQLiteAsyncConnection c, int userVersion)
    {
        await c.ExecuteAsync($"PRAGMA user_version = {userVersion};").ConfigureAwait(false);
    }

    public static async Task<int> GetUserVersionAsync(this SQLiteAsyncConnection c)
    {
        return await c.ExecuteScalarAsync<int>("PRAGMA user_version;").ConfigureAwait(false);
    }
}
