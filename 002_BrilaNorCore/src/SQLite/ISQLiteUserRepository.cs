/*
 * Declares async persistence of IUser records. Users can be looked up by id or email, created,
 * updated, added or updated, listed, deleted one at a time with an int result, or deleted all
 * together.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.SQLite
{
    public interface ISQLiteUserRepository
    {
        Task<IUser> GetById(string id);
        Task<IUser> CreateUser(IUser user);
        Task<IUser> GetByEmail(string email);
        Task AddOrUpdate(IUser user);
        Task<List<IUser>> GetAllUsers();
        Task Update(IUser user);
        Task<int> Delete(IUser user);
        Task DeleteAllRecords();
    }
}
