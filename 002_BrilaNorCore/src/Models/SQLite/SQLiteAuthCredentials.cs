/*
 * Keeps one row of identity, access and refresh tokens per username in auth_credentials, with the
 * username as primary key.
 */
using BrilaNor.Core.Models.Interfaces;
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table("auth_credentials")]
    public class SQLiteAuthCredentials : IAuthCredentials
    {
        [PrimaryKey]
        public string Username { get; set; }
        public string IdentityToken { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
