/*
 * Wraps System.Text.Json so every call shares one options instance that matches property names
 * case-insensitively when reading.
 */
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace BrilaNor.Core.Utils
{
    public static class Json
    {
        /// <summary>
        /// Shared across all calls. System.Text.Json locks options after first use, so they cannot
        /// be changed later.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };

        public static string Serialize<T>(T obj) => JsonSerializer.Serialize(obj, Options);

        public static T Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);

        public static T Deserialize<T>(Stream stream) => JsonSerializer.Deserialize<T>(stream, Options);

        /// <summary>
        /// The cancellation token can abort a read part way through the stream.
        /// </summary>
        public static ValueTask<T> DeserializeAsync<T>(Stream stream, CancellationToken cancellationToken)
            => JsonSerializer.DeserializeAsync<T>(stream, Options, cancellationToken);
    }
}
