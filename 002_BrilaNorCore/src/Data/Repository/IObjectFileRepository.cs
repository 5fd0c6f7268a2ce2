/*
 * Stores, reads and deletes raw byte objects by file name; reading may return null.
 */
namespace BrilaNor.Core.Data.Repository
{
    public interface IObjectFileRepository
    {
        bool StoreObject(byte[] data, string filename);
        byte[]? ReadObject(string filename);
        void DeleteObject(string filename);
    }
}
