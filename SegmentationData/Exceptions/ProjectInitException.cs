using SegmentationData.Interfaces;
using System;

namespace SegmentationData.Exceptions
{
    public class ProjectInitException : Exception
    {
        public ProjectInitException(string message, IProject project) : base(message)
        {
        }
    }
}
