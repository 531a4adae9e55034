using System;

namespace SegmentationData.Exceptions
{
    public class SaveImageException : Exception
    {
        public SaveImageException(string message) : base(message)
        {
        }
    }
}
