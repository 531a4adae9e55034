using SegmentationData.Interfaces;
using System;

namespace SegmentationData.Exceptions
{
    public class CreateSeriesException : Exception
    {
        public CreateSeriesException(string message, IProject project) : base(message)
        {
        }
    }
}
