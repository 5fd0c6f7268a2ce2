/*
 * Stores asset image bytes under a file name, reads, checks for or deletes an image by its file
 * info, and resolves a name to a full path.
 */
using BrilaNor.Core.Models;

namespace BrilaNor.Core.Data.Repository
{
    public interface IFileRepository
    {
        bool StoreAssetImage(byte[] imageData, string filename);
        byte[]? AssetImage(IFileInfo info);
        bool HasAssetImage(IFileInfo info);
        void DeleteAssetImage(IFileInfo info);
        string GetFullPath(string fileName);
    }
}
