using System.IO;
using MLWS;

namespace SegmenterZoom.Utilities
{
    public static class ReduceImage
    {
        private const string ImageCacheFolder = "ImageCache";

        /// <summary>
        /// Writes the image reduced to the given size into the ImageCache folder beside it, with its hash file,
        /// and returns the hash of the reduced image.
        /// </summary>
        public static string Create(string imageFileName, out string reducedImageFileName, uint width, uint height)
        {
            string cacheFolder = Path.Combine(Path.GetDirectoryName(imageFileName), ImageCacheFolder);
            Directory.CreateDirectory(cacheFolder);
            reducedImageFileName = Path.Combine(cacheFolder, Path.GetFileName(imageFileName));

            string imageHash = string.Empty;
            WebService.ReduceImageSize(imageFileName, reducedImageFileName, width, height, ref imageHash, Status.WriteSimple);
            return imageHash;
        }
    }
}
