using Microsoft.Extensions.DependencyInjection;

namespace BrilaNor.Core.TinyIoC
{
    /// <summary>
    /// Static front over the app's service provider, which the app builds once at start from the
    /// core's and the SQLite layer's registrations.
    /// </summary>
    public static class CoreIocContainer
    {
        public static IServiceProvider Provider { get; set; }

        public static T Resolve<T>() => Provider.GetRequiredService<T>();

        public static object Resolve(Type type) => Provider.GetService(type);
    }
}
