using System;
using System.IO;

namespace BrilaNor.Core.Data.FileStorage
{
    /// <summary>
    /// Provides base functionality for file storage operations.
    /// </summary>
    public abstract class FileStorageBase
    {
        private string root;
        private readonly Foundation.ILogger logger;

        /// <summary>
        /// Gets the root path for file storage.
        /// </summary>
        /// <returns>
        /// The root path for file storage.
        /// </returns>
        protected abstract string RootPath();

        /// <summary>
        /// Initializes a new instance of the <see cref="FileStorageBase"/> class.
        /// </summary>
        /// <param name="logger">
        /// The logger used for logging errors.
        /// </param>
        protected FileStorageBase(Foundation.ILogger logger)
        {
            this.logger = logger;
            // Initialize calls the abstract RootPath from this constructor, so it runs before any
            // derived constructor body; RootPath must not rely on fields set there.
            Initialize();
        }

        /// <summary>
        /// Stores a file with specified path and byte data.
        /// </summary>
        /// <param name="path">
        /// The path of the file.
        /// </param>
        /// <param name="bytes">
        /// The byte data to be stored.
        /// </param>
        /// <param name="overwrite">
        /// Whether to overwrite the file if it already exists.
        /// </param>
        /// <returns>
        /// A value indicating whether the file is stored or not.
        /// </returns>
        public bool Store(string path, byte[] bytes, bool overwrite = false)
        {
            return StoreWithAbsolutePath(FullPath(path), bytes, overwrite);
        }

        /// <summary>
        /// Stores a file with specified absolute path and byte data.
        /// </summary>
        /// <param name="path">
        /// The absolute path of the file.
        /// </param>
        /// <param name="bytes">
        /// The byte data to be stored.
        /// </param>
        /// <param name="overwrite">
        /// Whether to overwrite the file if it already exists.
        /// </param>
        /// <returns>
        /// A value indicating whether the file is stored or not.
        /// </returns>
        private bool StoreWithAbsolutePath(string path, byte[] bytes, bool overwrite)
        {
            // An existing file with overwrite off returns false without logging.
            if (File.Exists(path) && !overwrite)
            {
                return false;
            }

            // The temporary file sits in the target's directory, so the final Move is a rename on
            // the same volume, and the random name avoids clashing with existing files.
            string temporary = Path.Combine(Path.GetDirectoryName(path), Path.GetRandomFileName());

            try
            {
                File.WriteAllBytes(temporary, bytes);
                // File.Move throws if the target exists, so the old file is removed first; until
                // the Move completes, no file exists at that path.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                File.Move(temporary, path);
            }
            catch (Exception exception)
            {
                // Removes the partial temporary file; if the failure came before the Delete, the
                // original file is left as it was.
                if (File.Exists(temporary))
                {
                    File.Delete(temporary);
                }

                // Only the message is logged; the caller just sees false.
                logger.Error(exception.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Computes the full path of a file.
        /// </summary>
        /// <param name="path">
        /// The relative path of the file.
        /// </param>
        /// <returns>
        /// The full path of the file.
        /// </returns>
        public string FullPath(string path)
        {
            // Rooted paths are used as given and may point outside root.
            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(root, path);
            }

            return path;
        }

        /// <summary>
        /// Deletes a file with the specified path.
        /// </summary>
        /// <param name="path">
        /// The path of the file to be deleted.
        /// </param>
        protected void Delete(string path)
        {
            DeleteWithAbsolutePath(FullPath(path));
        }

        /// <summary>
        /// Deletes a file with the specified full path.
        /// </summary>
        /// <param name="path">
        /// The full path of the file to be deleted.
        /// </param>
        private void DeleteWithAbsolutePath(string path)
        {
            // A missing file does nothing; errors from File.Delete are not caught here.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Initializes the file storage by creating the directory if it does not exist.
        /// </summary>
        private void Initialize()
        {
            root = RootPath();
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
        }
    }
}
