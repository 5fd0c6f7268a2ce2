/*
 * Stores per-user settings asynchronously. These include the asset image and additional file
 * download flags, the selected company, boolean values by key, and the first company as an id-name
 * tuple. Company change listeners are added one by one and removed all at once.
 */
namespace BrilaNor.Core.Services
{
    public interface IUserSettings
    {
        void AddCompanyChangedListener(ICompanyChangedListener listener);
        void RemoveAllCompanyChangedListeners();

        Task<bool> GetDownloadAssetImages();
        Task SetDownloadAssetImages(bool value);

        Task<bool> GetDownloadAdditionalFiles();
        Task SetDownloadAdditionalFiles(bool value);

        Task<string> GetSelectedCompanyId();
        Task SetSelectedCompany(string id, string name);

        /// <summary>
        /// orDefault is nullable and omitted by default.
        /// </summary>
        Task<bool> GetBool(string id, bool? orDefault = null);
        Task SetBool (string key, bool value);

        Task<(string id, string name)> GetFirstCompany();
    }
}
