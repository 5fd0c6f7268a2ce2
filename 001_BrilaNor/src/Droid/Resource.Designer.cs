#pragma warning disable 1591
[assembly: global::Android.Runtime.ResourceDesignerAttribute("BrilaNor.Droid.Resource", IsApplication=true)]

namespace BrilaNor.Droid {
	
	
	/// <summary>Fallback partial class, used when library linking causes all resource references to be dropped.</summary>
    public partial class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
    }
}
#pragma warning restore 1591
