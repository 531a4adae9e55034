/*
 * Segments an image by marker-based watershed. The caller's inside and outside marker points are
 * kept in a 0–ScalingFactor coordinate space and drawn into a 32-bit label image. The grayscale
 * image is smoothed and flooded from those labels, and the region grown from the inside markers is
 * traced into a polygon tree. Calls go BeginMarkers, then filling of the point lists, then
 * EndMarkers to build the label image, then RunWaterShed, which needs that label image to exist.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;
using SegmentationData.Containers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SegmentationData.CVAlgorithms
{
    public class WaterShed
    {
        public readonly int Radius = 10;
        public readonly Brush InMarkerBrush = Brushes.Green;
        public readonly Brush OutMarkerBrush = Brushes.Red;
        public readonly Pen InMarkerPen = new Pen();
        public readonly Pen OutMarkerPen = new Pen();
        public List<System.Windows.Point> InPoints { get; } = new List<System.Windows.Point>();
        public List<System.Windows.Point> OutPoints { get; } = new List<System.Windows.Point>();
        private Mat markerImage;
        /// <summary>
        /// True between BeginMarkers and EndMarkers; EndMarkers rebuilds the label image only while
        /// this is set.
        /// </summary>
        public bool IsDrawingMarkers { get; private set; }
        /// <summary>
        /// Set by DrawMarkerImage once both marker lists are non-empty; BeginMarkers does not clear
        /// it.
        /// </summary>
        public bool HasMarkers { get; private set; }
        public void BeginMarkers()
        {
            InPoints.Clear();
            OutPoints.Clear();
            IsDrawingMarkers = true;
        }

        public void EndMarkers(BitmapImage image)
        {
            if (IsDrawingMarkers)
            {
                IsDrawingMarkers = false;
                OpenCvSharp.Size cvImageSize = new OpenCvSharp.Size(image.PixelWidth, image.PixelHeight);
                DrawMarkerImage(cvImageSize);
            }
        }

        /// <summary>
        /// Returns null when no contour is found; otherwise a new tree whose points are scaled to
        /// 0–ScalingFactor, with epsilon as the ApproxPolyDP tolerance in pixels and filterSize as
        /// both bilateral sigmas.
        /// </summary>
        public PolygonHierarchy RunWaterShed(BitmapImage currentImage, double epsilon, double filterSize)
        {
            Mat cvImage = currentImage.ToMat();

            //color image for watershed
            Mat colorWatershedInput = new Mat(cvImage.Size(), MatType.CV_8UC3);
            Mat smoothImage = new Mat(cvImage.Size(), cvImage.Type());

            Mat binPolyResult = new Mat(cvImage.Size(), markerImage.Type());

            // Watershed needs an 8-bit three-channel image, so the input is treated as
            // single-channel gray and expanded to BGR.
            Cv2.CvtColor(cvImage, colorWatershedInput, ColorConversionCodes.GRAY2BGR);
            Cv2.BilateralFilter(colorWatershedInput, smoothImage, 15, filterSize, filterSize);
            
            // flood a copy, so that the markers stay as drawn for the next run
            Mat floodedMarkers = markerImage.Clone();
            Cv2.Watershed(smoothImage, floodedMarkers);

            //make into 8bit
            floodedMarkers.ConvertTo(binPolyResult, MatType.CV_8U);
            // The conversion saturates the boundary label -1 to 0; the threshold then maps label 2
            // (inside) to 1 and labels 1 and below to 0, leaving a binary mask of the inside
            // region.
            Cv2.Threshold(binPolyResult, binPolyResult, 1, 1, ThresholdTypes.Binary);
            //find the polygon
            Cv2.FindContours(
                binPolyResult,
                out Point[][] polys,
                out HierarchyIndex[] hierarchy,
                RetrievalModes.Tree,
                ContourApproximationModes.ApproxSimple);
            cvImage.Dispose();
            colorWatershedInput.Dispose();
            smoothImage.Dispose();
            floodedMarkers.Dispose();
            binPolyResult.Dispose();

            if (polys.Length > 0)
            {
                List<System.Windows.Media.PointCollection> newPolygons = new List<System.Windows.Media.PointCollection>();

                for (int i = 0; i < polys.Length; i++)
                {
                    var approxPolys = Cv2.ApproxPolyDP(polys[i], epsilon, true);
                    // Pixel coordinates become fractions of the image size times ScalingFactor;
                    // for example x = 256 in a 512-wide image gives 500.
                    newPolygons.Add(new System.Windows.Media.PointCollection(approxPolys.Select(x => new System.Windows.Point((double)x.X / currentImage.PixelWidth * PolygonContainer.ScalingFactor, (double)x.Y / currentImage.PixelHeight * PolygonContainer.ScalingFactor))));
                }

                var newHierarchy = new Containers.PolygonHierarchy();
                // Starts at contour 0 and follows the OpenCV Next and Child links to build the
                // nesting.
                PolygonHierarchy.FromOpenCV(newPolygons, hierarchy.ToList(), newHierarchy, 0);
                return newHierarchy;
            }
            return null;
        }

        private void DrawMarkerImage(OpenCvSharp.Size cvImageSize)
        {
            // Zero means unlabeled; outside markers get label 1 and inside markers label 2, each
            // drawn as a one-pixel circle outline of Radius pixels.
            markerImage = Mat.Zeros(cvImageSize, MatType.CV_32S);
            foreach (var marker in OutPoints)
            {
                // Inverse of the scaling in RunWaterShed: a marker at 500 on a 512-wide image
                // lands at pixel 256.
                Cv2.Circle(markerImage, (int)(marker.X * cvImageSize.Width / PolygonContainer.ScalingFactor), (int)(marker.Y * cvImageSize.Height / PolygonContainer.ScalingFactor), Radius, new Scalar(1), 1);
            }

            foreach (var marker in InPoints)
            {
                // Drawn after the outside markers, so where circles overlap the inside label 2
                // wins.
                Cv2.Circle(markerImage, (int)(marker.X * cvImageSize.Width / PolygonContainer.ScalingFactor), (int)(marker.Y * cvImageSize.Height / PolygonContainer.ScalingFactor), Radius, new Scalar(2), 1);
            }

            if (OutPoints.Count > 0 && InPoints.Count > 0)
            {
                HasMarkers = true;
            } 
        }
    }
}
