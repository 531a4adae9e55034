using System;

namespace SegmentationData.Exceptions
{
    public class OperationTimeoutException : Exception
    {
        public OperationTimeoutException(string message) : base(message)
        {
        }
    }
}
