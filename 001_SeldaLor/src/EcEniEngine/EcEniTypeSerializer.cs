using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace EcEniEngine
{
    /// <summary>
    /// XML serialization of engine types with one cached serializer per type.
    /// </summary>
    public class EcEniTypeSerializer
    {
        /// <summary>
        /// Created on the first read of Instance and shared after that.
        /// </summary>
        private static EcEniTypeSerializer s_Instance;

        private readonly Dictionary<Type, XmlSerializer> m_Serializers = new Dictionary<Type, XmlSerializer>();

        public static EcEniTypeSerializer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new EcEniTypeSerializer();
                }
                return s_Instance;
            }
        }

        private XmlSerializer GetSerializer(Type type)
        {
            // The lock guards the dictionary, so two callers asking for one type get the same
            // serializer; each one is kept because building it is costly.
            lock (m_Serializers)
            {
                XmlSerializer serializer;
                if (!m_Serializers.TryGetValue(type, out serializer))
                {
                    serializer = new XmlSerializer(type);
                    m_Serializers.Add(type, serializer);
                }
                return serializer;
            }
        }

        /// <summary>
        /// Writes the object as UTF-8 XML; indent follows the engine's XML indentation setting.
        /// </summary>
        public void Serialize(Stream stream, object data, bool indent)
        {
            var settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                Indent = indent,
                IndentChars = EcEniEngineDefaults.IndentCharsForXmlFiles
            };
            // CloseOutput keeps its default of false, so disposing the writer flushes it but
            // leaves the caller's stream open.
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                // The serializer is picked by the runtime type of data, so a derived object is
                // written with its own root; data must not be null.
                GetSerializer(data.GetType()).Serialize(writer, data);
            }
        }

        public object Deserialize(Stream stream, Type type)
        {
            // type has to match the root element in the stream; the caller casts the result back.
            return GetSerializer(type).Deserialize(stream);
        }
    }
}
