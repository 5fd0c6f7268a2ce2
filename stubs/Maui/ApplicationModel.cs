// Stands in for Microsoft.Maui.Essentials on non-Android builds (its net10.0 assembly throws
// NotImplementedInReferenceAssemblyException off-device): MainThread, Permissions, PermissionStatus
// and FeatureNotSupportedException. Platform is left to stubs/Android, since its members are
// Android types.
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Mono.Android.Stub")]

namespace Microsoft.Maui.ApplicationModel;

/// <summary>
/// One dedicated "Main" thread runs the queued actions in order, with a synchronization context
/// so that awaits inside them resume on it, as on Android's main looper. An action that throws
/// ends the process, as an exception on the Android main thread does.
/// </summary>
/// <summary>The running program's version, from its entry assembly.</summary>
public static class AppInfo
{
    static Version EntryVersion => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0);

    public static string VersionString => EntryVersion.ToString(3);

    public static string BuildString => EntryVersion.Revision.ToString();
}

public static class MainThread
{
    static readonly BlockingCollection<Action> queue = new();
    static MainThreadContext context = new();
    static readonly Thread thread = Start();

    /// <summary>
    /// A new process: what the earlier one left to resume on its main thread never runs, and what
    /// the new one awaits there resumes in its own context.
    /// </summary>
    internal static void NewProcess()
    {
        var next = new MainThreadContext();
        Interlocked.Exchange(ref context, next).Retired = true;
        queue.Add(() => SynchronizationContext.SetSynchronizationContext(next));
    }

    static Thread Start()
    {
        var t = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex) when (UnhandledException?.Invoke(ex) == true)
                {
                }
            }
        }) { IsBackground = true, Name = "Main" };
        t.Start();
        return t;
    }

    public static bool IsMainThread => Thread.CurrentThread == thread;

    /// <summary>The platform's last chance for an exception on the main thread: true when handled.</summary>
    internal static Func<Exception, bool> UnhandledException { get; set; }

    /// <summary>Queues behind what is already waiting, even on the main thread (Android's Handler.Post).</summary>
    internal static void Enqueue(Action action) => queue.Add(action);

    /// <summary>Runs at once when already on the main thread, else queues and returns.</summary>
    public static void BeginInvokeOnMainThread(Action action)
    {
        if (IsMainThread)
        {
            action();
        }
        else
        {
            queue.Add(action);
        }
    }

    public static Task InvokeOnMainThreadAsync(Action action) =>
        InvokeOnMainThreadAsync(() =>
        {
            action();
            return Task.CompletedTask;
        });

    /// <summary>Completes when the task the function returns has completed, with its fault.</summary>
    public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
    {
        if (IsMainThread)
        {
            return funcTask();
        }

        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        queue.Add(async () =>
        {
            try
            {
                await funcTask();
                done.SetResult();
            }
            catch (Exception ex)
            {
                done.SetException(ex);
            }
        });
        return done.Task;
    }

    sealed class MainThreadContext : SynchronizationContext
    {
        internal volatile bool Retired;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => { if (!Retired) d(state); });
    }
}

public class FeatureNotSupportedException : NotSupportedException
{
    public FeatureNotSupportedException(string message) : base(message) { }
}

public enum PermissionStatus
{
    Denied = 1,
    Granted = 3
}

/// <summary>A desktop or CI host asks nobody: every permission is granted.</summary>
public static class Permissions
{
    public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
        new TPermission().CheckStatusAsync();

    public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
        new TPermission().RequestAsync();

    public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() =>
        new TPermission().ShouldShowRationale();

    public abstract class BasePermission
    {
        public abstract Task<PermissionStatus> CheckStatusAsync();

        public abstract Task<PermissionStatus> RequestAsync();

        public abstract bool ShouldShowRationale();
    }

    public abstract class BasePlatformPermission : BasePermission
    {
        /// <summary>The Android manifest permissions; read only on Android.</summary>
        public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => [];

        public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

        public override Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);

        public override bool ShouldShowRationale() => false;
    }

    public class Camera : BasePlatformPermission { }

    public class Microphone : BasePlatformPermission { }

    public class LocationWhenInUse : BasePlatformPermission { }
}
