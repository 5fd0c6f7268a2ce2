#pragma warning disable 1591

namespace BrilaNor.Droid {
	
	
	/// <summary>Fallback partial class, used when library linking causes all resource references to be dropped.</summary>
	[global::Android.Runtime.ResourceDesignerAttribute("BrilaNor.Droid.Resource", IsApplication=true)]
    public partial class Resource : global::Microsoft.Android.Resource.Designer.ResourceConstant {
    }
}
#pragma warning restore 1591
