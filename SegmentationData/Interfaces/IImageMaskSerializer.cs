using System;
using System.Collections.Generic;
using SegmentationData.Containers;

namespace SegmentationData.Interfaces
{
    /// <summary>
    /// Writes and deletes image masks by file name. The two MakeImageMask overloads differ only in
    /// whether the shapes arrive as annotation containers or as SegShape lists.
    /// </summary>
    public interface IImageMaskSerializer
    {
        /// <summary>
        /// creates a mask for an image and serializes it where an image is
        /// stored in the database
        /// </summary>
        /// <param name="imgSize"></param>
        /// <param name="annotations"></param>
        /// <param name="fileName"></param>
        void MakeImageMask(System.Windows.Size imgSize, List<AnnotationContainer> annotations, String fileName);

        /// <summary>
        /// creates a mask for an image and serializes it where an image is
        /// stored in the database
        /// </summary>
        /// <param name="imgSize"></param>
        /// <param name="segShapes"></param>
        /// <param name="fileName"></param>
        void MakeImageMask(System.Windows.Size imgSize, List<SegShape> segShapes, String fileName);

        void DeleteImageMask(String fileName);
    }
}
