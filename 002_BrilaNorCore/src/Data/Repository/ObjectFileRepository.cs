/*
 * Keeps raw byte blobs as files in an "Objects" folder under the user's documents directory,
 * addressed by file names that callers supply. Writes and deletes go through the base class's
 * Store and Delete. ReadObject resolves the path with the base FullPath and returns null when the
 * file is absent.
 */
using BrilaNor.Core.Data.FileStorage;
using Foundation;

namespace BrilaNor.Core.Data.Repository {
    public class ObjectFileRepository : FileStorageBase, IObjectFileRepository {

        const string FolderName = "Objects";

        public ObjectFileRepository(ILogger logger) : base(logger) {
        }

        protected override string RootPath() {
            return FolderPath();
        }

        string FolderPath(string? folder = null) {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                folder ?? FolderName);
        }

        public bool StoreObject(byte[] data, string filename) {
            return Store(filename, data, true);
        }

        public byte[]? ReadObject(string filename) {
            var fullPath = FullPath(filename);
            if (File.Exists(fullPath)) {
                return File.ReadAllBytes(fullPath);
            }
            return null;
        }

        public void DeleteObject(string filename) {
            Delete(filename);
        }
    }
}
