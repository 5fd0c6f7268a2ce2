/*
 * Holds the title, PDF flag and path of one additional file entry.
 */
namespace BrilaNor.Core.Services.AssetImage
{
    public class AdditionalFileVM
    {
        public string? Title { get; set; }
        public bool IsPDF { get; set; }
        public string? Path { get; set; }
    }
}
