/*
 * User row keyed by Id, holding profile fields, sync version data and a display-name helper.
 */
using SQLite;
using System;

namespace  BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.User)]
    public class SQLiteUser:IUser
    {
        [PrimaryKey]
        public string Id { get;set; }

        public string Username { get; set; }


        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public long Version { get; set; }

        public DateTime? LastSynced { get; set; }

        public long? LastSyncedVersion { get; set; }

        public string UserStatus { get; set; }

        /// <summary>
        /// FirstName "X" with LastName "Y" gives "X Y", and with an empty LastName gives "X". An
        /// empty FirstName returns Username, even when LastName is set.
        /// </summary>
        public string FullName()
        {
            string fullName = null;
            if (!string.IsNullOrEmpty(FirstName))
            {
                // Appending to a null string yields just FirstName.
                fullName += FirstName;
                if (!string.IsNullOrEmpty(LastName))
                    fullName += " " + LastName;
            }
            else
                fullName = Username;
            return fullName;
        }
    }
}
