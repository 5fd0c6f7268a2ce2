namespace BrilaNor.Core.SQLite
{
    /// <summary>
    /// The same settings store, kept in the signed-in user's database.
    /// </summary>
    public interface ISQLiteUserSettingsRepository : ISQLiteSettingsRepository
    {
    }
}
