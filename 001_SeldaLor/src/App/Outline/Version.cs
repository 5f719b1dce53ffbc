/*
 * Holds a major and a minor version number as unsigned 32-bit values, both zero until a setter is
 * called, and writes them as one XML element.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace App.Outline
{
    // The WatchDog element class
    internal class Version
    {
        private UInt32 majorVersion;
        private UInt32 minorVersion;

        public UInt32 MajorVersion()
        {
            return majorVersion;
        }

        public void MajorVersion(UInt32 value)
        {
            majorVersion = value;
        }

        public UInt32 MinorVersion()
        {
            return minorVersion;
        }

        public void MinorVersion(UInt32 value)
        {
            minorVersion = value;
        }

        /// <summary>
        /// Writes major before minor as decimal text; for example, major 2 and minor 5 produce
        /// child values "2" and "5" inside the version element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(Localization.Messages.VersionElement());

            writer.WriteElementString(Localization.Messages.MajorVersionElement(), MajorVersion().ToString());
            writer.WriteElementString(Localization.Messages.MinorVersionElement(), MinorVersion().ToString());

            writer.WriteEndElement();
        }
    }
}
