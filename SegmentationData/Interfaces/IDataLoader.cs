/*
 * Declares what an image loader exposes: a list of images with a current one (name, pixel data,
 * index, nullable pixel size) and the ways to step or jump between them, plus loading, saving and
 * rasterizing annotations against an annotation template, with a settable image cache.
 */
using System;
using System.Collections.Generic;
using SegmentationData.Containers;
using SegmentationData.DataLoaders.DataLoaderDS;
using System.Windows;
using System.Windows.Media;

namespace SegmentationData.Interfaces
{
    public interface IDataLoader
    {
        AnnotationTemplate AnnotationModel { get; set; }
        string CurrentImageName { get; }
        IImage CurrentImage { get; }
        ImageSource CurrentImageData { get; }
        int CurrentImageIndex { get; set; }
        /// <summary>
        /// Nullable, so a loader can report that no pixel size is known for the current image.
        /// </summary>
        Size? CurrentPixelSize { get; }
        int TotalImages { get; }
        List<String> Images { get; }
        ImageCache ImageCache { get; set; }

        void GetNextQuery();
        void SelectNextImage();
        void SelectPreviousImage();
        void SelectImage(int index);
        void SaveAnnotations(List<AnnotationContainer> annotations);
        void RasterizeAnnotations(List<AnnotationContainer> annotations);
        /// <summary>
        /// Unlike RasterizeAnnotations, this returns a bool, so callers can branch on the outcome
        /// of rasterizing plain shapes.
        /// </summary>
        bool RasterizeShapes(List<SegShape> shapes);
        List<AnnotationContainer> LoadAnnotations();
        void LoadImagesList(String folder);
        void LoadAnnotationTemplate();
    }
}
