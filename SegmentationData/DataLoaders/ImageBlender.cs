/*
 * Decodes a greyscale image and a label image from encoded bytes, tints each labelled pixel with
 * the colour its label value indexes in the list, and blends that over the grey image, returning
 * the result re-encoded as bytes. CreateOverlay does the blending and ColorizeLabelImage builds
 * the colour layer.
 */
using OpenCvSharp;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows;
using System;
using System.Windows.Controls;

namespace SegmentationData.DataLoaders
{
    public class ImageBlender
    {
        public static byte[] blendImages(byte[] greyImageData, byte[] labelImageData, List<System.Windows.Media.Color> colors)
        {


            Mat grey = Cv2.ImDecode(greyImageData, ImreadModes.Grayscale);
            Mat label = Cv2.ImDecode(labelImageData, ImreadModes.Grayscale);
            
            var blendedImg= CreateOverlay(grey,label,colors);
            grey.Dispose();
            label.Dispose();
     
            using (blendedImg)
                return blendedImg.ToBytes();

        }
        private static Mat CreateOverlay(Mat grey, Mat label, List<System.Windows.Media.Color> colors)
        {
            Mat colored = ColorizeLabelImage(label, colors);
            Mat grey3 = grey.CvtColor(ColorConversionCodes.GRAY2BGR);

            // BinaryInv gives 255 where the label is 0 and 0 elsewhere, so only unlabelled pixels
            // copy grey into mult. After the 50/50 weighting a labelled pixel is half grey, half
            // colour: grey 100 with red (255,0,0) gives about (178,50,50) in RGB.
            Mat mask = label.Threshold(0.5, 255, ThresholdTypes.BinaryInv);
            Mat mult = new Mat(grey.Rows, grey.Cols, grey3.Type());
            mult.SetTo(0);
            grey3.CopyTo(mult, mask);
            Mat added = new Mat(grey.Rows, grey.Cols, mult.Type());
            Cv2.Add(mult, colored, added);
            double a = 0.5;
            double b = 1.0 - a;
            Mat result = new Mat();
            Cv2.AddWeighted(grey3, a, added, b, 0, result);
            colored.Dispose();
            grey3.Dispose();
            mask.Dispose();
            mult.Dispose();
            added.Dispose();
            return result;
        }
        private static Mat ColorizeLabelImage(Mat label, List<System.Windows.Media.Color> colors)
        {
            Mat channels = new Mat(label.Height, label.Width, MatType.CV_8UC3);
            var indexer = label.GetGenericIndexer<byte>();
            var intensity = channels.GetGenericIndexer<Vec3b>();
            for (int row = 0; row < label.Height; row++)
                for (int col = 0; col < label.Width; col++)
                {
                    // The label byte indexes the colour list, so colors needs an entry for every
                    // value present; channels are stored B, G, R as OpenCV expects.
                    var colint = colors[indexer[row, col]];
                    intensity[row, col] = new Vec3b{
                        Item0=colint.B,
                        Item1=colint.G,
                        Item2=colint.R };
                }
            return channels;
        }
    }
}
