using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.SQLite
{
	/// <summary>
	/// Log storage on its own database connection; Init must run before Insert, Peek or Delete.
	/// </summary>
	public interface IDbLogRepository
	{
		/// <summary>
		/// Initializes values with dbFilePath
		/// </summary>
		/// <param name="dbFilePath">path to initialize ISQLiteAsyncConnection</param>
		void Init(string dbFilePath);

		/// <summary>
		/// Closes a seperate connection to a database used for logging
		/// </summary>
		void Close();

		/// <summary>
		/// Adds a DbLog to the database file
		/// </summary>
		/// <param name="log">DbLog to be persisted to database file</param>
		void Insert(DbLog log);

		/// <summary>
		/// Deletes a DbLog in the database file
		/// </summary>
		void Delete(DbLog log);

		/// <summary>
		/// Get a DbLog from the database file
		/// </summary>
		/// <returns>A DbLog from the file</returns>
		DbLog Peek();
	}
}
