// Stands in for the Java.Lang, Java.IO, Java.Util and Java.Interop parts of Mono.Android: plain
// managed objects, with no Java VM behind them.
namespace Java.Lang
{
    public partial class Object : IDisposable, Android.Runtime.IJavaObject
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) => Handle = handle;
        public IntPtr Handle { get; private set; }
        public virtual Java.Interop.JniPeerMembers JniPeerMembers => null;
        protected virtual IntPtr ThresholdClass => IntPtr.Zero;
        protected virtual System.Type ThresholdType => GetType();
        protected void SetHandle(IntPtr value, Android.Runtime.JniHandleOwnership transfer) => Handle = value;
        public Class Class => new Class(GetType());
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
        public virtual bool Equals(Object obj) => base.Equals(obj);
        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static explicit operator string(Object value) => value?.ToString();
    }

    public class Class : Object
    {
        public Class(System.Type type) => Type = type;
        public System.Type Type { get; }
        public string CanonicalName => Type.FullName;
    }

    /// <summary>A boxed value: the format calls of Resources read it back as its .NET value.</summary>
    public abstract class Boxed : Object
    {
        public abstract object Value { get; }
        public override string ToString() => Value?.ToString();
    }

    public sealed class String : Boxed, ICharSequence
    {
        readonly string value;
        public String(string value) => this.value = value;
        public override object Value => value;
        public override string ToString() => value;
    }

    public sealed class Integer : Boxed
    {
        readonly int value;
        Integer(int value) => this.value = value;
        public static Integer ValueOf(int value) => new Integer(value);
        public override object Value => value;
    }

    public sealed class Long : Boxed
    {
        readonly long value;
        Long(long value) => this.value = value;
        public static Long ValueOf(long value) => new Long(value);
        public override object Value => value;
    }

    public sealed class Float : Boxed
    {
        readonly float value;
        public override object Value => value;
    }

    public sealed class Boolean : Boxed
    {
        readonly bool value;
        public override object Value => value;
    }

    public interface ICharSequence : Android.Runtime.IJavaObject
    {
        string ToString();
    }

    public interface IRunnable : Android.Runtime.IJavaObject
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        readonly Action action;
        public Runnable(Action action) => this.action = action;
        public void Run() => action();
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message) : base(message) { }
    }

}

namespace Java.Lang.Annotation
{
    public interface IAnnotation : Android.Runtime.IJavaObject { }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = System.IO.Path.GetFullPath(path);
        public string AbsolutePath { get; }
        public string Path => AbsolutePath;
        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);
        /// <summary>The file goes when the process ends.</summary>
        public void DeleteOnExit() => AppDomain.CurrentDomain.ProcessExit += (s, e) => Delete();
        public bool Delete() { if (!Exists()) return false; System.IO.File.Delete(AbsolutePath); return true; }
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            var path = System.IO.Path.Combine(directory?.AbsolutePath ?? System.IO.Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N") + (suffix ?? ".tmp"));
            System.IO.File.WriteAllBytes(path, Array.Empty<byte>());
            return new File(path);
        }
        public override string ToString() => AbsolutePath;
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public class UUID : Java.Lang.Object
    {
        readonly Guid value;
        public override string ToString() => value.ToString();
    }
}

namespace Java.Interop
{
    /// <summary>JNI member lookup. There is no Java VM here: a call through it fails plainly.</summary>
    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, System.Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            JniPeerType = new JniType(jniPeerTypeName);
            InstanceMethods = new JniInstanceMethods(this);
            StaticMethods = new JniStaticMethods(this);
        }

        public string JniPeerTypeName { get; }
        public System.Type ManagedPeerType { get; }
        public JniType JniPeerType { get; }
        public JniInstanceMethods InstanceMethods { get; }
        public JniStaticMethods StaticMethods { get; }

        internal NotSupportedException NoVm(string member) =>
            new NotSupportedException($"{JniPeerTypeName}.{member}: no Java VM in this host");
    }

    public class JniType
    {
        public JniType(string name) => Name = name;
        public string Name { get; }
        public JniObjectReference PeerReference => default;
    }

    public struct JniObjectReference
    {
        public IntPtr Handle { get; set; }
    }

    public struct JniArgumentValue
    {
        public JniArgumentValue(int value) => bits = value;
        readonly long bits;
    }

    public class JniInstanceMethods
    {
        readonly JniPeerMembers members;
        internal JniInstanceMethods(JniPeerMembers members) => this.members = members;
        public JniObjectReference StartCreateInstance(string signature, System.Type declaringType, params JniArgumentValue[] parameters) => default;
        public void FinishCreateInstance(string signature, Android.Runtime.IJavaObject self, params JniArgumentValue[] parameters) { }
    }

    public class JniStaticMethods
    {
        readonly JniPeerMembers members;
        internal JniStaticMethods(JniPeerMembers members) => this.members = members;
        public unsafe int InvokeInt32Method(string id, JniArgumentValue* parameters) => throw members.NoVm(id);
    }
}

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable { }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1 }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) => Name = name;
        public RegisterAttribute(string name, string signature, string connector) : this(name) { Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; }
        public string Connector { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) => FullName = fullName;
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class Extensions
    {
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject => (T)instance;
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class NamespaceMappingAttribute : Attribute
    {
        public string Java { get; set; }
        public string Managed { get; set; }
    }

    /// <summary>Peer members of a bound Java class.</summary>
    public class XAPeerMembers : Java.Interop.JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
    }
}

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) => Exception = e;
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    /// <summary>An exception that reaches the main loop is offered to the app's handlers first.</summary>
    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static bool Raise(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }
}
