/*
 * Fetches from S3 URLs: GetJson deserializes into a reference type and may return null, while Get
 * returns a cancellable raw data response.
 */
using System.Threading.Tasks;

namespace BrilaNor.Core.Api.S3
{
    using global::BrilaNor.Core.Api.AssetImage;
    using System.Threading;

    public interface IS3Client
    {
        Task<T?> GetJson<T>(string url) where T : class;
        Task<S3DataResponse> Get(string url, CancellationToken cancellationToken);
    }
}
