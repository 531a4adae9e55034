using System;

namespace SegmentationData.Exceptions
{
    public class ImageLoadingException : Exception
    {
        public ImageLoadingException(string message) : base(message)
        {
        }
    }
}
