/*
 * Defines annotation categories, each with a name, numeric label, colors, stroke width and anchor
 * size, plus a template that lists them for XML serialization and offers a name lookup built from
 * that list.
 */
using SegmentationData.CVAlgorithms;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Serialization;
using IO = System.IO;

namespace SegmentationData.Containers
{
    [Serializable]
    public class AnnotationTemplate
    {
        public List<AnnotationType> AnnotationTypes { get; set; }
        /// <summary>
        /// Not serialized; after deserialization through the parameterless constructor it stays
        /// null until PopulationDictFromList is called.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, AnnotationType> AnnotationDict { get; private set; }

        public AnnotationTemplate() { }

        public AnnotationTemplate(List<AnnotationType> annotationTypes)
        {
            AnnotationTypes = annotationTypes;
            PopulationDictFromList();
        }

        /// <summary>
        /// Rebuilds the lookup from AnnotationTypes; a repeated name makes Dictionary.Add throw,
        /// and a null AnnotationTypes list throws too.
        /// </summary>
        public void PopulationDictFromList()
        {
            AnnotationDict = new Dictionary<string, AnnotationType>();
            foreach (AnnotationType annoType in AnnotationTypes)
            {
                AnnotationDict.Add(annoType.Name, annoType);
            }
        }
    }

    [Serializable]
    public class AnnotationType
    {
        public string Name;
        public uint Label;
        public Color FillBrush;
        public Color StrokeBrush;
        public int StrokeThickness;
        public double AnchorSize;

        public AnnotationType() { }

        public AnnotationType(string name, uint label, double anchorSize, Color fill, Color stroke)
        {
            Name = name;
            Label = label;
            FillBrush = fill;
            StrokeBrush = stroke;
            AnchorSize = anchorSize;
            // This constructor always sets the stroke thickness to 2.
            StrokeThickness = 2;

        }

        public override string ToString()
        {
            return Name;
        }
    }
}
