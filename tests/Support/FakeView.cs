using System.Collections.Concurrent;
using System.Reflection;

namespace BrilaNor.Tests.Support;

/// <summary>
/// A screen's view interface that records each call the presenter makes, for the test to read.
/// Methods answer with a completed task or the default value.
/// </summary>
public class FakeView : DispatchProxy
{
    public ConcurrentQueue<(string Method, object[] Args)> Calls { get; } = new();

    public static (T View, FakeView Recorder) Create<T>() where T : class
    {
        var view = Create<T, FakeView>();
        return (view, (FakeView)(object)view);
    }

    /// <summary>The arguments of every call to the named method, in order.</summary>
    public List<object[]> Of(string method) => Calls.Where(c => c.Method == method).Select(c => c.Args).ToList();

    /// <summary>The first argument of the last call to the named method.</summary>
    public T Last<T>(string method) => (T)Of(method).Last()[0];

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        Calls.Enqueue((targetMethod.Name, args));
        var type = targetMethod.ReturnType;
        if (type == typeof(void)) return null;
        if (type == typeof(Task)) return Task.CompletedTask;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            var inner = type.GetGenericArguments()[0];
            return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(inner)
                .Invoke(null, new[] { inner.IsValueType ? Activator.CreateInstance(inner) : null });
        }
        return type.IsValueType ? Activator.CreateInstance(type) : null;
    }
}
