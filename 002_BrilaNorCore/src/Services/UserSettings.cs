/*
 * Persists settings as string key/value rows, storing booleans as their ToString text and parsing
 * them back, and manages the selected company. Selecting a company first updates the session user
 * service, then writes the id to storage, then notifies the registered listeners synchronously in
 * the order they were added. The company name goes to the listeners but is not stored.
 */
using Foundation;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.SQLite;

namespace BrilaNor.Core.Services;

public class UserSettings : IUserSettings
{
    /// <summary>
    /// Used when a download setting has no row or its stored text does not parse as a bool.
    /// </summary>
    private const bool DownloadAssetImagesDefault = true;
    private const bool DownloadAdditionalFilesDefault = true;

    /// <summary>
    /// nameof makes each stored key the constant's own name, so renaming a constant changes the key
    /// and leaves older stored values unread.
    /// </summary>
    private const string DownloadAssetImages = nameof(DownloadAssetImages);
    private const string DownloadAdditionalFiles = nameof(DownloadAdditionalFiles);

    //key for selected company
    private const string CurrentCompany = nameof(CurrentCompany);
    /// <summary>
    /// Unlike the other keys this one is public, so callers can pass it to GetBool and SetBool
    /// directly.
    /// </summary>
    public const string HasShownOnBoarding = nameof(HasShownOnBoarding);

    private readonly ISQLiteUserSettingsRepository userSettingsRepo;
    private readonly ISQLiteHierarchyAccessRepository hierarchyAccessRepository;
    private readonly ISessionUserService sessionUserService;
    private readonly List<ICompanyChangedListener> listeners = [];

    public UserSettings(ISQLiteUserSettingsRepository userSettingsRepo,
        ISQLiteHierarchyAccessRepository hierarchyAccessRepository, ISessionUserService sessionUserService)
    {
        this.userSettingsRepo = userSettingsRepo;
        this.hierarchyAccessRepository = hierarchyAccessRepository;
        this.sessionUserService = sessionUserService;
    }
    
    public Task SetBool(string key, bool value)
    {
        // bool.ToString writes "True" or "False", which bool.TryParse in GetBool reads back
        // without regard to case.
        return userSettingsRepo.AddOrUpdate(new SQLiteSetting { Key = key, Value = value.ToString() });
    }

    public async Task<bool> GetBool(string id, bool? orDefault = default)
    {
        ISQLiteSetting entity = await userSettingsRepo.GetById(id).ConfigureAwait(false);
        if (bool.TryParse(entity?.Value, out bool value))
        {
            return value;
        }

        // A missing row, a null value or unparsable text returns orDefault, which is false when no
        // default is passed.
        return orDefault.GetValueOrDefault();
    }

    private Task SetString(string key, string value)
    {
        return userSettingsRepo.AddOrUpdate(new SQLiteSetting { Key = key, Value = value });
    }

    private async Task<string> GetString(string id)
    {
        ISQLiteSetting entity = await userSettingsRepo.GetById(id).ConfigureAwait(false);
        // Null when no row exists for the key.
        return entity?.Value;
    }

    /// <summary>
    /// Should asset images be downloaded.
    /// </summary>
    public Task<bool> GetDownloadAssetImages()
    {
        return GetBool(DownloadAssetImages, DownloadAssetImagesDefault);
    }

    /// <summary>
    /// Set if asset images should be downloaded.
    /// </summary>
    public Task SetDownloadAssetImages(bool value)
    {
        return SetBool(DownloadAssetImages, value);
    }

    /// <summary>
    /// Should additional files be downloaded.
    /// </summary>
    public Task<bool> GetDownloadAdditionalFiles()
    {
        return GetBool(DownloadAdditionalFiles, DownloadAdditionalFilesDefault);
    }

    /// <summary>
    /// Set if additional files should be downloaded.
    /// </summary>
    public Task SetDownloadAdditionalFiles(bool value)
    {
        return SetBool(DownloadAdditionalFiles, value);
    }

    public async Task<string> GetSelectedCompanyId()
    {
        // Returns only what SetSelectedCompany last stored and does not fall back to
        // GetFirstCompany.
        return await GetString(CurrentCompany).ConfigureAwait(false);
    }

    public async Task<(string id, string name)> GetFirstCompany()
    {
        // Returns (null, null) when the repository has no first entry.
        IHierarchyAccess access = await hierarchyAccessRepository.GetFirst().ConfigureAwait(false);
        if (access is not null)
        {
            return (access.NodeId, access.Name);
        }

        return (null, null);
    }

    public async Task SetSelectedCompany(string id, string name)
    {
        // The in-memory id is set before the write is awaited, so if the write throws, the session
        // already holds the new id and no listener is notified.
        sessionUserService.CurrentlySelectedCompanyId = id;
        await SetString(CurrentCompany, id);
        NotifyCompanyChangedListeners(id, name);
    }

    public void AddCompanyChangedListener(ICompanyChangedListener listener)
    {
        // Duplicates are not checked, so a listener added twice is notified twice.
        listeners.Add(listener);
    }

    public void RemoveAllCompanyChangedListeners()
    {
        listeners.Clear();
    }

    private void NotifyCompanyChangedListeners(string id, string name)
    {
        // Iterating a snapshot lets a listener add or clear listeners during notification without
        // breaking the loop; such changes take effect on the next notification.
        foreach (ICompanyChangedListener listener in listeners.ToArray())
        {
            listener.OnCompanyChanged(id, name);
        }
    }
}
