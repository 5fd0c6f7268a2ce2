/*
 * Two shared string keys, "path" and "title", kept as constants.
 */
namespace BrilaNor.XNative.Droid.Activities
{
    public record AdditionalFilesConstants
    {
        public const string Path = "path";
        public const string FileTitle = "title";
    }
}
