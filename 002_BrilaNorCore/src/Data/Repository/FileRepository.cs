/*
 * Saves, reads, checks and deletes asset image files in an "AdditionalFiles" folder under the
 * user's documents directory. The extension methods turn a file's id and extension into one flat
 * local file name. The repository methods resolve that name against RootPath, which is overridden
 * to point at that folder.
 */
using BrilaNor.Core.Data.FileStorage;
using BrilaNor.Core.Models;
using Foundation;


namespace BrilaNor.Core.Data.Repository {
    public static class FileInfoFSExtensions {
        /// <summary>
        /// A null file info gives false and an empty name.
        /// </summary>
        public static bool TryGetLocalFilename(this IFileInfo fileInfo, out string fileName) {
            if (fileInfo == null) {
                fileName = String.Empty;
                return false;
            }
            return TryGetLocalFilename(fileInfo.Id, fileInfo.FilenameExtension, out fileName);
        }

        public static bool TryGetLocalFilename(string fileId, string fileExtension, out string fileName) {
            if (string.IsNullOrEmpty(fileId) || string.IsNullOrEmpty(fileExtension)) {
                fileName = String.Empty;
                return false;
            }
            // Slashes become underscores, so the id never makes subfolders. ChangeExtension also
            // replaces any extension already in the id: id "a/b" with "png" gives "a_b.png", and
            // id "x.jpg" with "png" gives "x.png".
            fileName = Path.ChangeExtension(fileId.Replace('/', '_'), fileExtension);
            return true;
        }
    }
    public class FileRepository : FileStorageBase, IFileRepository {

        const string FolderName = "AdditionalFiles";

        public FileRepository(ILogger logger) : base(logger) {
            // Moves an older "AssetImages" folder to the new location, but only when the new
            // folder does not exist yet, so existing images are kept and an existing new folder is
            // never replaced.
            var oldPath = FolderPath("AssetImages");
            if (Directory.Exists(oldPath) && !Directory.Exists(RootPath())) {
                Directory.Move(oldPath, RootPath());
            }
        }

        public string GetFullPath(string fileName) {
            return Path.Combine(RootPath(), fileName);
        }

        protected override string RootPath() {
            return FolderPath();
        }

        /// <summary>
        /// With no argument this gives the AdditionalFiles folder; the constructor passes the old
        /// folder name to find that folder.
        /// </summary>
        string FolderPath(string? folder = null) {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                folder ?? FolderName);
        }

        /// <summary>
        /// The file name is used as given, so it must match what TryGetLocalFilename produces for
        /// AssetImage, HasAssetImage and DeleteAssetImage to find the file.
        /// </summary>
        public bool StoreAssetImage(byte[] imageData, string filename) {
            return Store(filename, imageData, true);
        }

        /// <summary>
        /// Returns null when no name can be built or the file is absent.
        /// </summary>
        public byte[]? AssetImage(IFileInfo info) {
            if (FileInfoFSExtensions.TryGetLocalFilename(info, out var filename)) {
                var fullPath = GetFullPath(filename);
                if (File.Exists(fullPath)) {
                    return File.ReadAllBytes(fullPath);
                }
            }
            return null;
        }

        public bool HasAssetImage(IFileInfo info) {
            if (FileInfoFSExtensions.TryGetLocalFilename(info, out var filename) && File.Exists(GetFullPath(filename))) {
                return true;
            }
            return false;
        }

        public void DeleteAssetImage(IFileInfo info) {
            if (FileInfoFSExtensions.TryGetLocalFilename(info, out var filename)) {
                Delete(filename);
            }
        }
    }
}
