using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.MetaData;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Droid.Services;
using BrilaNor.Droid.Utils;
using BrilaNor.XNative.Droid;
using BrilaNor.XNative.Droid.Activities;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Sensor.Services;

namespace BrilaNor.Droid;

/// <summary>
/// Builds the container before any activity runs (after the process is killed, Android restores
/// the top activity directly): the SQLite and core registrations, then the app's own platform
/// classes; then starts the core. An activity that finds itself restored into a new process throws
/// AppKilledException, and the app restarts through InitialActivity.
/// </summary>
[Application(Label = "@string/app_name", Icon = "@mipmap/ic_launcher", Theme = "@style/AppTheme")]
public class MainApplication : Application
{
    public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        Platform.Init(this);
        AndroidEnvironment.UnhandledExceptionRaiser += OnUnhandledException;

        var services = new ServiceCollection();
        SQLiteBootstrapper.Bootstrap(services);
        CoreBootstrapper.Bootstrap(services);
        Register(services);
        // Off the main thread, so the start's awaits don't wait for the blocked main thread.
        Task.Run(() => CoreBootstrapper.Start(services.BuildServiceProvider())).GetAwaiter().GetResult();
    }

    /// <summary>The app's implementations of what the core leaves to the platform.</summary>
    public static void Register(IServiceCollection services)
    {
        services.AddSingleton<ITranslationProvider, AndroidTranslationProvider>();
        services.AddSingleton<IMainThreadScheduler, MainThreadSchedulerAndroid>();
        services.AddSingleton<IMsalPlatformAppBuilder, MsalPlatformAppBuilderAndroid>();
        services.AddSingleton<IAudioPlayerFactory, AudioPlayerFactory>();
        services.AddSingleton<IAudioRecorderFactory, AudioRecorderFactory>();
        services.AddSingleton<IFastWriteWithoutResponse, FastWriteWithoutResponseAndroid>();
        services.AddSingleton(_ => AndroidDeveloperMessages.Messages().ToList());
    }

    static void OnUnhandledException(object sender, RaiseThrowableEventArgs e)
    {
        if (e.Exception is not AppKilledException killed)
        {
            return;
        }

        e.Handled = true;
        var activity = killed.CurrentActivity;
        var intent = new Intent(activity, typeof(InitialActivity));
        intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
        activity.StartActivity(intent);
        activity.Finish();
    }
}
