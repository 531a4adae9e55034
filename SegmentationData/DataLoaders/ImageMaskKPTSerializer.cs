/*
 * Rasterizes annotations into two single-channel masks per image, one holding anchor annotations
 * and one holding all others, with each filled region set to its annotation's label value. Mask
 * paths are the image path without its extension plus a postfix from app settings. One overload
 * scales stored annotation coordinates to pixels; the other takes shapes already in pixel
 * coordinates. DeleteImageMask removes both files.
 */
using OpenCvSharp;
using SegmentationData.Containers;
using SegmentationData.DataLoaders.DataLoaderDS;
using SegmentationData.Interfaces;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using static OpenCvSharp.Stitcher;


namespace SegmentationData.DataLoaders
{
    public class ImageMaskKPTSerializer : IImageMaskSerializer {
        /// <summary>
        /// Read from app settings at construction; the postfix is appended as-is, so any extension
        /// it carries picks the format ImWrite uses.
        /// </summary>
        private string classificationPostfix = ConfigurationManager.AppSettings["ClassPostfix"];
        private string keyPointPostfix = ConfigurationManager.AppSettings["KeyPointPostfix"];

        public ImageMaskKPTSerializer()
        {

        }

        public void MakeImageMask(System.Windows.Size imgSize, List<AnnotationContainer> annotations, string fileName) {
            string fnClass = GetTIFFileNameFromImage(fileName, classificationPostfix);
            string fnKey = GetTIFFileNameFromImage(fileName, keyPointPostfix);

            // Zero-filled, so pixels outside every annotation read 0 in the written mask.
            Mat classMask = Mat.Zeros(new OpenCvSharp.Size(imgSize.Width, imgSize.Height),MatType.CV_8U);
            Mat keyPointMask = Mat.Zeros(new OpenCvSharp.Size(imgSize.Width, imgSize.Height), MatType.CV_8U);
            foreach (AnnotationContainer annotation in annotations) {
                var polys = new List<System.Windows.Media.PointCollection>();
                var hierarchy = new List<HierarchyIndex>();

                annotation.PolygonHierarchys.ToOpenCV(polys, hierarchy);
                // Stored points are relative to AnnotationContainer.ScalingFactor: a point whose x
                // is half of it lands at x 500 in a 1000-pixel-wide image.
                var ptz = polys.Select(
                    p => p.Select(x => new OpenCvSharp.Point(x.X *imgSize.Width/AnnotationContainer.ScalingFactor, x.Y * imgSize.Height / AnnotationContainer.ScalingFactor))
                );

                if (annotation.IsAnchor)
                {
                    // Index -1 draws every contour and thickness -1 fills them, using the
                    // hierarchy for nesting; the label becomes the pixel value, and later
                    // annotations overwrite earlier ones where they overlap.
                    Cv2.DrawContours(keyPointMask, ptz, -1,  (Scalar) annotation.Label, -1, LineTypes.Link8, hierarchy);
                }
                else
                {
                    Cv2.DrawContours(classMask, ptz, -1, (Scalar)annotation.Label, -1, LineTypes.Link8, hierarchy);
                }
                
            }

            // Both files are written on every call, even when one mask is empty.
            Cv2.ImWrite(fnClass, classMask);
            Cv2.ImWrite(fnKey, keyPointMask);
            classMask.Dispose();
            keyPointMask.Dispose();
        }

        public void MakeImageMask(System.Windows.Size imgSize, List<SegShape> segShapes, string fileName)
        {
            string fnClass = GetTIFFileNameFromImage(fileName, classificationPostfix);
            string fnKey = GetTIFFileNameFromImage(fileName, keyPointPostfix);

            Mat classMask = Mat.Zeros(new OpenCvSharp.Size(imgSize.Width, imgSize.Height), MatType.CV_8U);
            Mat keyPointMask = Mat.Zeros(new OpenCvSharp.Size(imgSize.Width, imgSize.Height), MatType.CV_8U);
            foreach (var segShape in segShapes)
            {
                var hierarchy = new List<HierarchyIndex>();
                foreach(var hitem in segShape.Hierarchy)
                {
                    // Copies each hierarchy entry in the Next, Previous, Child, Parent order
                    // HierarchyIndex takes.
                    hierarchy.Add(new HierarchyIndex(hitem.Next, hitem.Previous, hitem.Child, hitem.Parent));
                }
                // Shape points are used as pixels directly, with no ScalingFactor conversion.
                var ptz = segShape.Polygons.Select(
                    p => p.Select(x => new OpenCvSharp.Point(x.X, x.Y))
                );
                if (segShape.IsAnchor)
                    Cv2.DrawContours(keyPointMask, ptz, -1, (Scalar)segShape.Label, -1, LineTypes.Link8, hierarchy);
                else
                    Cv2.DrawContours(classMask, ptz, -1, (Scalar)segShape.Label, -1, LineTypes.Link8, hierarchy);

            }

            Cv2.ImWrite(fnClass, classMask);
            Cv2.ImWrite(fnKey, keyPointMask);
            classMask.Dispose();
            keyPointMask.Dispose();
        }

        public void DeleteImageMask(string fileName) {
            string fnClass = GetTIFFileNameFromImage(fileName,classificationPostfix);
            string fnKey = GetTIFFileNameFromImage(fileName, keyPointPostfix);
            // Missing files are skipped, so deleting with no masks present does nothing.
            if (File.Exists(fnClass))
                File.Delete(fnClass);
            if (File.Exists(fnKey))
                File.Delete(fnKey);
        }

        private string GetTIFFileNameFromImage(string imageFileName, string postFix) {
            string fileName = Path.GetFileNameWithoutExtension(imageFileName);
            string path = Path.GetDirectoryName(imageFileName);

            string basepath = Path.Combine(path, fileName);

            // For dir/a.tif and postfix _k.png this gives dir/a_k.png.
            return $"{basepath}{postFix}";
        }

    }

}
