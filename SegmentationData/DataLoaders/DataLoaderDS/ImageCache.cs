/*
 * Keeps decoded images in memory keyed by file name, with a timestamp of when each was stored;
 * lookups scan the list linearly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

namespace SegmentationData.DataLoaders.DataLoaderDS
{
    public class ImageCache
    {
        private readonly List<ImageCacheItem> imageCache = new List<ImageCacheItem>();

        public bool IsAvailable(string fileName)
        {
            return imageCache.Any(i => i.FileName == fileName);
        }

        public void Save(string fileName, BitmapImage image)
        {
            // Adds without checking for an existing entry, so callers check IsAvailable first;
            // with two entries for one name, Load's SingleOrDefault throws.
            imageCache.Add(new ImageCacheItem() { DataTime = DateTime.Now, Image = image, FileName = fileName });
        }

        public BitmapImage Load(string fileName)
        {
            var item = imageCache.SingleOrDefault(i => i.FileName == fileName);

            return item?.Image;
        }
    }

    class ImageCacheItem
    {
        public DateTime DataTime { get; set; }
        public BitmapImage Image { get; set; }
        public string FileName { get; set; }
    }
}
