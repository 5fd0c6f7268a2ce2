/*
 * Holds per-client HTTP settings: the NamedHttpClient, timeout, user agent, redirect following and
 * decompression methods, as a value-type struct.
 */
using System.Net;
using BrilaNor.Core.Api;

namespace BrilaNor.Core.TinyIoC
{
    public struct HttpClientConfiguration
    {
        public NamedHttpClient NamedHttpClient;
        public TimeSpan Timeout;
        public string UserAgent;
        public bool AllowAutoRedirect;
        public DecompressionMethods AutomaticDecompression;
    }
}
