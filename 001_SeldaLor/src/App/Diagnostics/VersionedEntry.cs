/*
 * Pairs a numeric Version with a ModeCode Key and serializes both inside one XML element.
 * FileKindExtensions.ToName writes Key as a name, and FileKindExtensions.Parse turns it back.
 * ToString joins the same two parts with a separator message: Version 3 gives "3", then the
 * separator, then the name of Key.
 */
namespace App.Diagnostics
{
    using System;
    using System.Xml;
    using System.Xml.XPath;
    using Topology;

    internal class VersionedEntry
    {
        /// <summary>
        /// With no constructor, an entry starts with Version 0 and the default ModeCode until
        /// ReadXml or a setter changes them.
        /// </summary>
        public void WriteXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(Localization.Messages.kA());
            xmlWriter.WriteElementString(Localization.Messages.ka(), this.Version.ToString());
            xmlWriter.WriteElementString(Localization.Messages.gq(), FileKindExtensions.ToName(this.Key));
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// A missing child is reported through EniFileWriter.ReportError and the property keeps its prior
        /// value, so reading goes on after a gap.
        /// </summary>
        public void ReadXml(EsiContext bEvCb, XPathNavigator n)
        {
            XPathNavigator navigator = n.SelectSingleNode(Localization.Messages.ka());
            if (navigator == null)
            {
                EniFileWriter.ReportError(bEvCb, n, Localization.Messages.kB());
            }
            else
            {
                this.Version = EniFileWriter.ReadUInt(bEvCb, navigator);
            }
            navigator = n.SelectSingleNode(Localization.Messages.gq());
            if (navigator == null)
            {
                EniFileWriter.ReportError(bEvCb, n, Localization.Messages.kb());
            }
            else
            {
                // Parse receives the current Key together with the element text, and its result
                // replaces Key.
                this.Key = FileKindExtensions.Parse(this.Key, navigator.Value);
            }
        }

        public uint Version { get; set; }

        internal ModeCode Key { get; set; }

        public override string ToString()
        {
            return (this.Version.ToString() + Localization.Messages.Kz() + FileKindExtensions.ToName(this.Key));
        }
    }
}
