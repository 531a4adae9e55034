using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SegmentationData.Containers;
using System;

namespace SegmentationData.DataLoaders
{
    public class AnnotationSerializer
    {
        /// <summary>
        /// Any failure is rethrown as an IOException, with the original error as the inner
        /// exception.
        /// </summary>
        public void SerializeAnnotations(List<AnnotationContainer> annotations, string fileName)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(List<SerializedAnnotation>));

                using (StreamWriter wr = new StreamWriter(fileName))
                {
                    xs.Serialize(wr, annotations.Select(a => new SerializedAnnotation
                    {
                        Type = new AnnotationType(a.Name, a.Label, 0, a.FillBrush, a.StrokeBrush),
                        IsAnchor = a.IsAnchor,
                        Polygons = a.PolygonHierarchys
                    }).ToList());
                }
            }
            catch (Exception ex)
            {
                throw new IOException("Cannot serialize annotations", ex);
            }
        }

        /// <summary>
        /// Returns null when the file does not hold annotations in this format (e.g. the legacy polygon format)
        /// </summary>
        public List<AnnotationContainer> DeSerializeAnnotations(AnnotationTemplate template, string fileName)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(List<SerializedAnnotation>));
                using (FileStream rd = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    var list = (List<SerializedAnnotation>)xs.Deserialize(rd);
                    return list.Select(a =>
                    {
                        // Parent links are not stored, so they are rebuilt before the container
                        // uses them.
                        SetParents(a.Polygons);
                        AnnotationType type = a.Type;
                        // A template entry with the same name overrides the stored type. When the
                        // lookup fails, TryGetValue sets type to null, so it falls back to a.Type.
                        template?.AnnotationDict?.TryGetValue(a.Type.Name, out type);
                        return new AnnotationContainer(a.Polygons, type ?? a.Type) { IsAnchor = a.IsAnchor };
                    }).ToList();
                }
            }
            catch (Exception)
            {
                // Any read or parse error gives null instead of an exception.
                return null;
            }
        }

        public string GetXMLFileNameFromImage(string imageFileName)
        {
            // For example, "img.png" becomes "img.xml" in the same folder.
            return Path.ChangeExtension(imageFileName, ".xml");
        }

        private static void SetParents(PolygonHierarchy node)
        {
            foreach (PolygonHierarchy child in node.Children)
            {
                child.Parent = node;
                SetParents(child);
            }
        }
    }

    public class SerializedAnnotation
    {
        public AnnotationType Type { get; set; }
        public bool IsAnchor { get; set; }
        public PolygonHierarchy Polygons { get; set; }
    }
}
