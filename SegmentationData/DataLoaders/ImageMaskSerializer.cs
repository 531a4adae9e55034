/*
 * Rasterizes all annotations of an image, anchors included, into one single-channel mask whose
 * filled regions carry each annotation's label value, and writes it beside the image under the
 * ClassPostfix setting; DeleteImageMask removes that file.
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
    public class ImageMaskSerializer : IImageMaskSerializer
    {
        private string classificationPostfix = ConfigurationManager.AppSettings["ClassPostfix"];

        public void MakeImageMask(System.Windows.Size imgSize, List<AnnotationContainer> annotations, string fileName)
        {
            // From here on fileName is the mask path, not the image path.
            fileName = GetTIFFileNameFromImage(fileName);

            // Starts at 0, the value left for unannotated pixels.
            Mat img = Mat.Zeros(new OpenCvSharp.Size(imgSize.Width, imgSize.Height), MatType.CV_8U);
            foreach (AnnotationContainer annotation in annotations)
            {
                // Parse the points to OpenCV
                var polys = new List<System.Windows.Media.PointCollection>();
                var hierarchy = new List<HierarchyIndex>();
                annotation.PolygonHierarchys.ToOpenCV(polys, hierarchy);
                // Points are scaled from ScalingFactor units to pixels the same way as in
                // ImageMaskKPTSerializer.
                var ptz = polys.Select(
                    p => p.Select(x => new OpenCvSharp.Point(x.X * imgSize.Width / AnnotationContainer.ScalingFactor, x.Y * imgSize.Height / AnnotationContainer.ScalingFactor))
                );

                // All contours are filled using the hierarchy; where annotations overlap, the
                // later one's label wins.
                Cv2.DrawContours(img, ptz, -1, (Scalar)annotation.Label,-1,LineTypes.Link8, hierarchy);
            }

            Cv2.ImWrite(fileName, img);
            img.Dispose();
        }

        public void MakeImageMask(System.Windows.Size imgSize, List<SegShape> segShapes, string fileName)
        {
        }

        public void DeleteImageMask(string fileName)
        {

            fileName = GetTIFFileNameFromImage(fileName);
            if (File.Exists(fileName))
                File.Delete(fileName);
        }

        private string GetTIFFileNameFromImage(string imageFileName)
        {
            string fileName = Path.GetFileNameWithoutExtension(imageFileName);
            string path = Path.GetDirectoryName(imageFileName);

            string basepath = Path.Combine(path, fileName);

            // Same naming as ImageMaskKPTSerializer's class mask, so both serializers target the
            // same file for an image.
            return $"{basepath}{classificationPostfix}";
        }


    }
}
