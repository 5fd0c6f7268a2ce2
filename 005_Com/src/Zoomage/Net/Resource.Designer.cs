namespace Zoomage.Net {
    public class Resource : global::_Microsoft.Android.Resource.Designer.Resource {
    }
}
