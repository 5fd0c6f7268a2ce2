namespace BrilaNor.Core.Api.AppVersion
{
    public partial class AppVersionApi
    {
        /// <summary>
        /// Latest and minimum app versions ("2.4.0") and the store link per platform; the member
        /// names are the JSON names.
        /// </summary>
        public class AppVersionResponse
        {
            public AppPlatform iOS { get; set; }
            public AppPlatform android { get; set; }

            public class AppPlatform
            {
                public AppVersions version { get; set; }
                public string downloadUri { get; set; }
            }

            public class AppVersions
            {
                public string latest { get; set; }
                public string min { get; set; }
            }
        }
    }
}
