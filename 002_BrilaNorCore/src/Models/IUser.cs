/*
 * Describes a user account with username, names and email, a version number, and the time and
 * version of the last sync. FullName returns a display name.
 */
namespace BrilaNor.Core.Models;

using System;

public interface IUser
{
    string Id { get; set; }

    string Username { get; set; }

    string Email { get; set; }

    string FirstName { get; set; }

    string LastName { get; set; }

    long Version { get; set; }

    DateTime? LastSynced { get; set; }

    long? LastSyncedVersion { get; set; }

    string UserStatus { get; set; }

    string FullName();
}
