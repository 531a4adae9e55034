using System.IO;
using System.Xml.Serialization;
using SegmentationData.Containers;
using System;

namespace SegmentationData.DataLoaders
{
    public class AnnotationTemplateSerializer
    {
        /// <summary>
        /// Reads the annotation template of a folder; null when the file is missing or unreadable
        /// </summary>
        public AnnotationTemplate DeAnnotationTemplate(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(AnnotationTemplate));
                    using (FileStream rd = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        var template = (AnnotationTemplate)xs.Deserialize(rd);
                        template.PopulationDictFromList();
                        return template;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GetXMLFileNameFromFolder(string folder)
        {
            // The template has a fixed file name in each folder.
            return Path.Combine(folder, "AnnotationTemplate.xml");
        }
    }
}
