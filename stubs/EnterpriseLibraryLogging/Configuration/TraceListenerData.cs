// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.TraceListenerData and TraceListenerDataCollection: the listeners of the loggingConfiguration section, each "add" element read as the class its listenerDataType attribute names.
using System;
using System.Configuration;
using System.Xml;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    public class TraceListenerData : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name => (string)base["name"];

        [ConfigurationProperty("listenerDataType", IsRequired = true)]
        public string ListenerDataType => (string)base["listenerDataType"];

        internal void Read(XmlReader reader) => DeserializeElement(reader, false);
    }

    public class TraceListenerDataCollection : ConfigurationElementCollection
    {
        public TraceListenerDataCollection()
        {
            // "add" is read by OnDeserializeUnrecognizedElement, which knows the listener's class.
            AddElementName = "listener";
        }

        public TraceListenerData Get(string name) => (TraceListenerData)BaseGet(name);

        protected override ConfigurationElement CreateNewElement() => new TraceListenerData();

        protected override object GetElementKey(ConfigurationElement element) => ((TraceListenerData)element).Name;

        protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
        {
            if (elementName != "add")
                return false;

            var listener = (TraceListenerData)Activator.CreateInstance(Type.GetType(reader.GetAttribute("listenerDataType"), true));
            listener.Read(reader);
            BaseAdd(listener);
            return true;
        }
    }

    public class RollingFlatFileTraceListenerData : TraceListenerData
    {
        [ConfigurationProperty("fileName", IsRequired = true)]
        public string FileName => (string)base["fileName"];
    }
}
