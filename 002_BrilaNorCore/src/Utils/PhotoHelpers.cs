using System;

namespace BrilaNor.Core.Utils
{
    /// <summary>
    /// Shrinks photos so neither side exceeds 800 px, keeping the aspect ratio.
    /// </summary>
    public static class PhotoHelpers
    {
        private const int MaxSize = 800;
        public const int JpegQuality = 70;

        /// <summary>
        /// Calculates how to resize the current image dimensions based on the configured max size
        /// </summary>
        /// <param name="currentWidth">Current image width</param>
        /// <param name="currentHeight">Current image height</param>
        /// <returns>(Should resize?, new width, new height)</returns>
        public static (bool, int, int) CalculateImageSize(int currentWidth, int currentHeight)
        {
            // Zero or negative sizes also fall here and are returned unchanged.
            if (currentWidth <= MaxSize && currentHeight <= MaxSize)
                return (false, currentWidth, currentHeight);
            
            var scaleWidth = (double)MaxSize / currentWidth;
            var scaleHeight = (double)MaxSize / currentHeight;

            // The smaller ratio fits the longer side to 800 px: 4000×3000 gives 0.2 and 800×600,
            // and 1200×500 gives 800×333 after truncation.
            var scale = Math.Min(scaleWidth, scaleHeight);

            var newWidth = (int)(currentWidth * scale);
            var newHeight = (int)(currentHeight * scale);

            return (true, newWidth, newHeight);
        }
    }
}
