using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace EcEniEngine
{
    /// <summary>
    /// Writes and reads the slave description cache of an engine file: one element per cached
    /// slave holding its unique id and its description data.
    /// </summary>
    internal static class EcEniSlaveCacheSerializer
    {
        private const string RootElement = "EsiSlaveCache";
        private const string SlaveElement = "EsiSlave";
        private const string UniqueIdAttribute = "UniqueId";

        public static XmlDocument Serialize(EcEniFile file)
        {
            var document = new XmlDocument();
            XmlElement root = document.CreateElement(RootElement);
            document.AppendChild(root);
            foreach (EcEniSlave slave in file.EsiSlaveCache.Get())
            {
                XmlElement element = document.CreateElement(SlaveElement);
                // The id is written as decimal text, which is the form uint.TryParse reads back.
                element.SetAttribute(UniqueIdAttribute, slave.UniqueId.ToString());
                element.InnerText = Convert.ToBase64String(slave.GetEsiDataAsBytes());
                root.AppendChild(element);
            }
            return document;
        }

        public static void Serialize(EcEniFile file, Stream stream)
        {
            Serialize(file).Save(stream);
        }

        /// <summary>
        /// The cache in the form this version writes.
        /// </summary>
        public static byte[] UpgradeToV30(EcEniFile file)
        {
            using (var stream = new MemoryStream())
            {
                Serialize(file, stream);
                // ToArray returns every written byte, wherever Save left the stream position.
                return stream.ToArray();
            }
        }

        public static List<EcEniSlave> Deserialize(EcEniFile file, byte[] data)
        {
            var document = new XmlDocument();
            using (var stream = new MemoryStream(data))
            {
                document.Load(stream);
            }
            return Deserialize(file, document);
        }

        /// <summary>
        /// Entries whose data cannot be read are left out.
        /// </summary>
        public static List<EcEniSlave> Deserialize(EcEniFile file, XmlDocument document)
        {
            var slaves = new List<EcEniSlave>();
            // GetElementsByTagName matches slave elements at any depth, so the root element name
            // is never checked when reading.
            foreach (XmlElement element in document.GetElementsByTagName(SlaveElement))
            {
                // Malformed Base64 text throws FormatException out of the loop. A slave the
                // factory cannot build is only skipped.
                EcEniSlave slave = EcEniSlave.CreateSlaveFromEsiDataAsBytes(file.Device, Convert.FromBase64String(element.InnerText), true);
                if (slave == null)
                {
                    continue;
                }
                uint uniqueId;
                // A missing or non-numeric id leaves UniqueId as the factory set it.
                if (uint.TryParse(element.GetAttribute(UniqueIdAttribute), out uniqueId))
                {
                    slave.UniqueId = uniqueId;
                }
                slaves.Add(slave);
            }
            return slaves;
        }
    }
}
