/*
 * Maps a few file extensions to MIME types; any other input is returned unchanged.
 */
namespace BrilaNor.Core.Utils
{
    public static class MIMEType
    {
        /// <summary>
        /// Matching is case-sensitive, so "PNG" passes through as is. "image/jpg" is normalised to
        /// "image/jpeg".
        /// </summary>
        public static string ToMIMEType(string fileType) =>
            fileType switch
            {
                "wav" => "audio/wav",
                "mp4" => "video/mp4",
                "png" => "image/png",
                "jpg" or "jpeg" or "image/jpg" => "image/jpeg",
                "gif" => "image/gif",
                _ => fileType  
            };
    }
}
