/*
 * Maps the auth service's storage calls onto the SQLite repositories for credentials, users,
 * hierarchy access and settings. Most methods forward one call each. Hierarchy access is the
 * exception: API nodes are converted into setter actions that the repository applies to its own
 * records.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Interfaces;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.SQLite;

namespace BrilaNor.Core.Services;

public class AuthServiceDbAccess : IAuthServiceDbAccess
{
    private readonly ISQLiteAuthCredentialsRepository sqLiteAuthCredentialsRepository;
    private readonly ISQLiteUserRepository sqLiteUserRepository;
    private readonly ISQLiteHierarchyAccessRepository hierarchyAccessRepository;
    private readonly ISQLiteSettingsRepository settingsRepository;

    public AuthServiceDbAccess(ISQLiteUserRepository sqLiteUserRepository, ISQLiteHierarchyAccessRepository hierarchyAccessRepository, 
        ISQLiteSettingsRepository settingsRepository, ISQLiteAuthCredentialsRepository sqLiteAuthCredentialsRepository)
    {
        this.sqLiteUserRepository = sqLiteUserRepository;
        this.sqLiteAuthCredentialsRepository = sqLiteAuthCredentialsRepository;
        this.settingsRepository = settingsRepository;
        this.hierarchyAccessRepository = hierarchyAccessRepository;
    }

    /// <summary>
    /// Both overloads create through CreateCredentials; this one drops the returned credentials.
    /// </summary>
    public Task AddOrUpdateCredentials(IAuthCredentials credentials)
    {
        return sqLiteAuthCredentialsRepository.CreateCredentials(credentials.Username, credentials.IdentityToken, credentials.AccessToken, credentials.RefreshToken);
    }

    public Task<IAuthCredentials> AddOrUpdateCredentials(string username, string idToken, string accessToken, string refreshToken)
    {
        return sqLiteAuthCredentialsRepository.CreateCredentials(username, idToken, accessToken, refreshToken);
    }

    public Task AddOrUpdateUser(IUser user)
    {
        return sqLiteUserRepository.AddOrUpdate(user);
    }

    public Task<IAuthCredentials> GetCredentials(string email)
    {
        return sqLiteAuthCredentialsRepository.GetByUsername(email);
    }

    public Task InsertOrReplaceHierarchyAccess(List<HierarchyAccessNode> nodes)
    {
        // The Select is lazy. Each node becomes an action that fills a record supplied by the
        // repository, and it runs only when the repository enumerates the sequence.
        var sqlNodes = nodes.Select<HierarchyAccessNode, Action<IHierarchyAccess>>(node => accessNode =>
        {
            accessNode.Name = node.Label;
            accessNode.NodeId = node.Id;
            accessNode.ParentNodeId = node.ParentId;
            // A node type that does not parse is stored as null instead of failing the whole
            // insert.
            accessNode.NodeType = NodeTypeUtils.TryParse(node.NodeType, out var nodeType) ? nodeType : null;
        });
        return hierarchyAccessRepository.InsertOrReplace(sqlNodes, true);
    }

    public Task ResetActiveUser()
    {
        return settingsRepository.ResetActiveUsername();
    }

    public Task<bool> SetActiveUser(string email)
    {
        return settingsRepository.SetActiveUsername(email);
    }

    public Task UpdateRefreshTokenTimestamp(string email, DateTime timestamp)
    {
        return settingsRepository.UpdateRefreshTokenTimestamp(email, timestamp);
    }
}
