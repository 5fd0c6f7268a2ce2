/*
 * Applies platform setup to an MSAL PublicClientApplicationBuilder and returns a builder.
 */
using Microsoft.Identity.Client;

namespace BrilaNor.Core.Services
{
	public interface IMsalPlatformAppBuilder
	{
		PublicClientApplicationBuilder WithPlatformSetup(PublicClientApplicationBuilder builder);
	}
}
