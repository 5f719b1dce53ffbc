/*
 * Stores a single Rank value attached to a Profile and serializes it as an element wrapping one
 * child. Profile writes and reads it through its Extension property.
 */
namespace App.Diagnostics
{
    using System.Xml;
    using System.Xml.XPath;
    using Topology;

    internal class ProfileExtension
    {
        public ProfileExtension(Profile owner)
        {
            this.Owner = owner;
        }

        internal void WriteXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(Localization.Messages.kI());
            xmlWriter.WriteElementString(Localization.Messages.ki(), this.Rank.ToString());
            xmlWriter.WriteEndElement();
        }

        internal void ReadXml(EsiContext bEvCb, XPathNavigator per_)
        {
            XPathNavigator navigator = per_.SelectSingleNode(Localization.Messages.ki());
            if (navigator == null)
            {
                EniFileWriter.ReportError(bEvCb, per_, Localization.Messages.kJ());
            }
            else
            {
                // The uint that is read is cast to ushort without a range check. In the default
                // unchecked context only the low 16 bits remain, so 70000 becomes 4464.
                this.Rank = (ushort)EniFileWriter.ReadUInt(bEvCb, navigator);
            }
        }

        public Profile Owner { get; protected set; }

        public ushort Rank { get; set; }
    }
}
