/*
 * Builds the MSAL public client for sign-in from a shared base builder with client ID, redirect
 * URI, B2C authority and a logging callback that drops every message. The platform builder then
 * adds its own setup before Build.
 */
using Microsoft.Identity.Client;

namespace BrilaNor.Core.Services;

public static class MsalApp
{
    public static IPublicClientApplication Create(IMsalPlatformAppBuilder platformBuilder)
    {
        var defaultAppBuilder = PublicClientApplicationBuilder
            .Create("00000000-0000-0000-0000-000000000000") // Application ID
            .WithLogging((_, _, _) => { }, null, false, false)
            .WithRedirectUri("msauth.com.example.inspect://auth")
            .WithB2CAuthority("https://login.example/tfp/00000000-0000-0000-0000-000000000000/B2C_1A_PROD-SIGNUP_SIGNIN");

        return platformBuilder
            .WithPlatformSetup(defaultAppBuilder)
            .Build();
    }
}
