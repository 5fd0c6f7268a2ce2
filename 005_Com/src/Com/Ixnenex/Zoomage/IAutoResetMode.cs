/*
 * Exposes the integer values of a Java annotation type, Under 0, Over 1, Always 2 and Never 3, as
 * constants, and wraps the annotation's nested Java Parser class. Parser reaches its Java class
 * through one static JniPeerMembers object, which supplies both the class handle and the method
 * calls. The public constructor asks JNI to build the Java object and adopts the reference it
 * returns. FromInt passes an int to the Java static fromInt and hands back its result.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Ixnenex.Zoomage
{
    /// <summary>
    /// A class for retaining values for <c>AutoResetMode</c> enum.
    /// </summary>
    [global::Android.Runtime.Register ("com/ixnenex/zoomage/AutoResetMode", "", "Com.Ixnenex.Zoomage.IAutoResetModeInvoker")]
    public interface IAutoResetMode : global::Java.Lang.Annotation.IAnnotation {

        		/// <summary>
		///   <para>The value of AutoResetMode.</para>
		/// </summary>
		[Register ("ALWAYS")]
		const int Always = (int) 2;


		/// <summary>
		///   <para>The value of AutoResetMode.</para>
		/// </summary>
		[Register ("NEVER")]
		const int Never = (int) 3;


		/// <summary>
		///   <para>The value of AutoResetMode.</para>
		/// </summary>
		[Register ("OVER")]
		const int Over = (int) 1;


		/// <summary>
		///   <para>The value of AutoResetMode.</para>
		/// </summary>
		[Register ("UNDER")]
		const int Under = (int) 0;

		
		[global::Android.Runtime.Register ("com/ixnenex/zoomage/AutoResetMode$Parser", DoNotGenerateAcw=true)]
		public class Parser : global::Java.Lang.Object {
			/// <summary>
			/// One lookup object per class, keyed by the Java class name, so that string must match
			/// the Java class or every member lookup fails.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/ixnenex/zoomage/AutoResetMode$Parser", typeof (Parser));

			/// <summary>
			/// Returns the same JNI class handle as ThresholdClass.
			/// </summary>
			internal static nint class_ref {
				get => _members.JniPeerType.PeerReference.Handle;
			}

			/// <summary>
			/// Returns the shared static object so that calls resolve against Parser's Java class
			/// rather than a base class.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Roslynator", "RCS1235:Optimize method call.", Justification = "Required for .NET Core; see xamarin/xamarin-android#4462.")]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Roslynator", "RCS1085:Use auto-implemented property.", Justification = "Required for .NET Core; see xamarin/xamarin-android#4462.")]
				get {
					return _members;
				}
			}

			/// <summary>
			/// Together with ThresholdType, tells the runtime which Java class and which managed
			/// type these peer members belong to.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Roslynator", "RCS1235:Optimize method call.", Justification = "Required for .NET Core; see xamarin/xamarin-android#4462.")]
			protected override nint ThresholdClass {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Roslynator", "RCS1235:Optimize method call.", Justification = "Required for .NET Core; see xamarin/xamarin-android#4462.")]
			protected override global::System.Type ThresholdType {
				get {
					return _members.ManagedPeerType;
				}
			}

			/// <summary>
			/// Wraps an existing Java object, and transfer decides whether this wrapper takes
			/// ownership of the reference.
			/// </summary>
			protected Parser (nint javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}
			[global::Android.Runtime.Register (".ctor", "()V", "")]
			public Parser () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// A nonzero handle means a Java object is already attached, so a second one is not
				// created.
				if (Handle != IntPtr.Zero)
					return;

				try {

					// "()V" selects the Java constructor with no parameters.
					var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
					// The handle must be set here, before FinishCreateInstance, which works on
					// this peer, and TransferLocalRef makes the wrapper the owner of the local
					// reference.
					SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
					_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
				} finally {
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.ixnenex.zoomage']/annotation(@name='AutoResetMode')/method[@name='fromInt' and count(parameter)=1 and parameter[1][@type='int']]"
			[Register ("fromInt", "(I)I", "")]
			public static unsafe int FromInt (int value)
			{
				const string __id = "fromInt.(I)I";

				try {
					// A one-slot argument buffer on the stack, which lasts only until the call
					// returns synchronously.
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (value);
					// The Java result is returned unchecked, so a value outside 0 to 3 passes
					// through as is.
					var __rm = _members.StaticMethods.InvokeInt32Method (__id, __args);
					return __rm;
				} finally {
				}
			}

		}

	}
}
