/*
 * Stores user records and offers lookups by id and email, several write styles and bulk deletion.
 * Writes either convert an IUser with FromInterface or copy its fields into a new SQLiteUser
 * before reaching the connection.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrilaNor.Core.SQLite.Repositories
{
    public class SQLiteUserRepository : SQLiteDbRepositoryBase<SQLiteUser>, ISQLiteUserRepository
    {
        public SQLiteUserRepository(
            ISQLiteDatabaseSourceProvider databaseSourceProvider,
            IObjectFileRepository objectFileRepository,
            ISessionUserService sessionUserService)
            : base(databaseSourceProvider, objectFileRepository, sessionUserService)
        {
        }

        /// <summary>
        /// Answers true, like SQLiteSettingsRepository.
        /// </summary>
        protected override bool IsMaster()
        {
            return true;
        }

        public override async Task Init()
        {
            await Connection.CreateTableAsync<SQLiteUser>().ConfigureAwait(false);
        }

        public async Task<IUser> GetById(string id)
        {
            // Returns null when no user has the id.
            return await Connection.Table<SQLiteUser>().Where(x => x.Id == id).FirstOrDefaultAsync().ConfigureAwait(false);
        }

        public async Task<IUser> CreateUser(IUser user)
        {
            // Only these five fields are copied, and the new SQLiteUser is returned instead of the
            // argument.
            var newUser = new SQLiteUser
            {
                Id = user.Id,
                Email = user.Email,
                Username = user.Username,
                UserStatus = user.UserStatus,
                FirstName = user.FirstName,
            };

            await Connection.InsertOrReplaceAsync(newUser).ConfigureAwait(false);

            return newUser;
        }

        public async Task<IUser> GetByEmail(string email)
        {
            // When several rows share the email only the first one found is returned; null when
            // none matches.
            return await Connection.Table<SQLiteUser>().Where(x => x.Email == email).FirstOrDefaultAsync().ConfigureAwait(false);
        }

        public async Task AddOrUpdate(IUser user)
        {
            await Connection.InsertOrReplaceAsync(user.FromInterface()).ConfigureAwait(false);
        }

        public async Task<List<IUser>> GetAllUsers()
        {
            // Copies the base GetAll result into a new list typed as IUser.
            return new List<IUser>((await GetAll().ConfigureAwait(false)));
        }

        public async Task Update(IUser user)
        {
            // Unlike AddOrUpdate, this only changes an existing row matched by primary key and
            // inserts nothing when none matches.
            await Connection.UpdateAsync(user.FromInterface()).ConfigureAwait(false);
        }

        public async Task<int> Delete(IUser user)
        {
            // Returns the number of rows removed, 0 when no row matched.
            return await Connection.DeleteAsync(user.FromInterface()).ConfigureAwait(false);
        }

        public async Task DeleteAllRecords()
        {
            var query = "DELETE FROM user";
            // Removes every user row in one statement.
            await Connection.ExecuteAsync(query).ConfigureAwait(false);
        }
    }
}
