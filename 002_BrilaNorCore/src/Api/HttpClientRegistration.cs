/*
 * One named HttpClient is registered for each entry of Configurations. The name is the text of the
 * enum member, which is the name Client passes to CreateClient. All entries share the user agent,
 * redirects and decompression and differ only in timeout.
 */
using System.Net;
using BrilaNor.Core.TinyIoC;
using Microsoft.Extensions.DependencyInjection;

namespace BrilaNor.Core.Api
{
    /// <summary>
    /// Registers one HttpClient per NamedHttpClient, under the member's name, for IHttpClientFactory.
    /// </summary>
    public static class HttpClientRegistration
    {
        /// <summary>
        /// The timeouts are 100 seconds for Default, 5 minutes for S3 and 7 seconds for
        /// SevenSecondsTimeout.
        /// </summary>
        private static readonly HttpClientConfiguration[] Configurations =
        {
            new() { NamedHttpClient = NamedHttpClient.Default, Timeout = TimeSpan.FromSeconds(100), UserAgent = "BrilaNor", AllowAutoRedirect = true, AutomaticDecompression = DecompressionMethods.All },
            new() { NamedHttpClient = NamedHttpClient.S3, Timeout = TimeSpan.FromMinutes(5), UserAgent = "BrilaNor", AllowAutoRedirect = true, AutomaticDecompression = DecompressionMethods.All },
            new() { NamedHttpClient = NamedHttpClient.SevenSecondsTimeout, Timeout = TimeSpan.FromSeconds(7), UserAgent = "BrilaNor", AllowAutoRedirect = true, AutomaticDecompression = DecompressionMethods.All },
        };

        public static IServiceCollection AddNamedHttpClients(this IServiceCollection services)
        {
            foreach (var configuration in Configurations)
            {
                // Each loop pass has its own configuration variable, so each lambda keeps its own
                // entry.
                services.AddHttpClient(configuration.NamedHttpClient.ToString(), client =>
                    {
                        client.Timeout = configuration.Timeout;
                        client.DefaultRequestHeaders.UserAgent.ParseAdd(configuration.UserAgent);
                    })
                    .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
                    {
                        AllowAutoRedirect = configuration.AllowAutoRedirect,
                        AutomaticDecompression = configuration.AutomaticDecompression
                    });
            }

            // The collection is returned so that further registrations can be chained.
            return services;
        }
    }
}
