/*
 * Maps the Java package to the managed namespace and declares delegate shapes for JNI native
 * callbacks, each taking the JNI environment and a class or object handle first.
 */
[assembly:global::Android.Runtime.NamespaceMapping (Java = "com.ixnenex.zoomage", Managed="Com.Ixnenex.Zoomage")]
internal delegate void _JniMarshal_PPFF_V (nint jnienv, nint klass, float p0, float p1);
internal delegate void _JniMarshal_PPF_V (nint jnienv, nint klass, float p0);
internal delegate void _JniMarshal_PPI_V (nint jnienv, nint klass, int p0);
internal delegate void _JniMarshal_PPL_V (nint jnienv, nint klass, nint p0);
internal delegate bool _JniMarshal_PPL_Z (nint jnienv, nint klass, nint p0);
internal delegate void _JniMarshal_PPZ_V (nint jnienv, nint klass, bool p0);
internal delegate float _JniMarshal_PP_F (nint jnienv, nint klass);
internal delegate int _JniMarshal_PP_I (nint jnienv, nint klass);
internal delegate nint _JniMarshal_PP_L (nint jnienv, nint klass);
internal delegate void _JniMarshal_PP_V (nint jnienv, nint klass);
internal delegate bool _JniMarshal_PP_Z (nint jnienv, nint klass);
