/*
 * Saves and loads lists of PolygonContainer as XML with XmlSerializer, and derives the XML path
 * that sits beside an image; any failure in saving or loading is rethrown as an IOException
 * wrapping the cause.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SegmentationData.Containers;
using System;

namespace SegmentationData.DataLoaders
{
    public class PolygonSerializer
    {

        /// <summary>
        /// StreamWriter overwrites an existing file at this path.
        /// </summary>
        public void SerializePolygons(List<PolygonContainer> polygons, string fileName)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(List<PolygonContainer>));

                using (StreamWriter wr = new StreamWriter(fileName))
                {
                    xs.Serialize(wr, polygons);
                }
            }
            catch (Exception ex)
            {
                throw new IOException("Cannot serialize polygons", ex);
            }
        }

        /// <summary>
        /// Returns null when the file is missing and drops polygons with no points.
        /// </summary>
        public List<PolygonContainer> DeSerializePolygons(string fileName)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(List<PolygonContainer>));
                if (File.Exists(fileName))
                {
                    using (FileStream rd = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        var list = (List<PolygonContainer>)xs.Deserialize(rd);
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i].PolygonPoints.Count == 0)
                            {
                                list.RemoveAt(i);
                                // Stepping back re-checks the element that shifted into slot i:
                                // for point counts [0, 0, 3] both empty entries go and the third
                                // stays.
                                i--;
                            }
                        }
                        return list;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw new IOException("Cannot deserialize polygons", ex);
            }
        }

        public string GetXMLFileNameFromImage(string imageFileName)
        {
            string fileName = Path.GetFileNameWithoutExtension(imageFileName);
            string path = Path.GetDirectoryName(imageFileName);

            string basepath = Path.Combine(path, fileName);

            // C:\img\a.tif becomes C:\img\a.xml.
            return $"{basepath}.xml";
        }

    }
}
