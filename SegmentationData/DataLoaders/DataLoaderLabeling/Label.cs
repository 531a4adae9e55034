/*
 * Holds one label's name, colour text, identifier and index, all set by the constructor, plus a
 * Weight that stays 0 until assigned, exposed through the IDeviceSegment interface.
 */
using System;

namespace SegmentationData.DataLoaders.DataLoaderLabeling
{
    /// <summary>
    /// A Label class used to store the 
    /// individual labels.
    /// </summary>
    public class Label : SegmenterData.Interfaces.IDeviceSegment
    {
        public Label(string name, string color, int identifier, int index)
        {
            this.Name = name;
            this.Color = color;
            this.Identifier = identifier;
            this.Index = index;
        }
        public string Name { get; set; }
        public string Color { get; set; }
        public int Identifier { get; set; }
        public int Index { get; set; }
        public float Weight { get; set; }
    }
}
