using System;

namespace SegmentationData.Exceptions
{
    public class SaveTaskException : Exception
    {
        public SaveTaskException(string message) : base(message)
        {
        }
    }
}
