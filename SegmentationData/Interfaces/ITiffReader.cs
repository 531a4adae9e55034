/*
 * Internal contract for loading an image file by name and then exposing its bitmap, an optional
 * pixel size and an XML metadata document.
 */
using System;
using System.Windows;
using System.Xml;
using System.Windows.Media.Imaging;

namespace SegmentationData.Interfaces
{
    interface ITiffReader
    {
        Size? PixelSize { get; }
        XmlDocument FeiMetaData { get; }

        BitmapImage Image { get; }
        String FileName { get; }

        void LoadImage(String filename);
    }
}
