/*
 * Holds a start, length, offset, limit and validity flag tied to a Context, and writes or reads
 * them as one XML element with one child per value. ReadXml looks up the same child names that
 * WriteXml writes. It reports each missing child through EniFileWriter.ReportError and leaves that
 * property unchanged. Both methods do their work only after argument checks through
 * EcResources.Logger.InternalError.AssertArgument.
 */
namespace App.Diagnostics
{
    using System.Xml;
    using System.Xml.XPath;
    using Topology;

    internal class RangeSpec
    {
        public RangeSpec(Context owner)
        {
            this.Source = owner;
        }

        public void WriteXml(XmlWriter xmlWriter)
        {
            // Writing goes ahead only when AssertArgument returns false for the non-null check on
            // xmlWriter; otherwise nothing is written.
            if (!EcResources.Logger.InternalError.AssertArgument(xmlWriter != null, Localization.Messages.kL()))
            {
                xmlWriter.WriteStartElement(Localization.Messages.kl());
                xmlWriter.WriteElementString(Localization.Messages.kM(), this.Start.ToString());
                xmlWriter.WriteElementString(Localization.Messages.cu(), this.Length.ToString());
                xmlWriter.WriteElementString(Localization.Messages.cV(), this.Offset.ToString());
                xmlWriter.WriteElementString(Localization.Messages.Cl(), this.Limit.ToString());
                // IsValid is written with bool.ToString, giving "True" or "False", which
                // EniFileWriter.ParseBool must accept on reading.
                xmlWriter.WriteElementString(Localization.Messages.gz(), this.IsValid.ToString());
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// The text includes Length, Offset and Limit but leaves out Start and IsValid.
        /// </summary>
        public override string ToString()
        {
            return (Localization.Messages.kj() + this.Length + Localization.Messages.kK() + this.Offset + Localization.Messages.kk() + this.Limit);
        }

        public void ReadXml(EsiContext bEvCb, XPathNavigator n)
        {
            // Both AssertArgument calls must return false for reading to happen. Because &&
            // short-circuits, the check on n is skipped when the check on bEvCb returns true.
            if (!EcResources.Logger.InternalError.AssertArgument(bEvCb != null, Localization.Messages.km()) && !EcResources.Logger.InternalError.AssertArgument(n != null, Localization.Messages.kN()))
            {
                // Each child is looked up on its own, in the order WriteXml writes them, so one
                // missing child does not stop the rest from being read.
                XPathNavigator navigator = n.SelectSingleNode(Localization.Messages.kM());
                if (navigator == null)
                {
                    EniFileWriter.ReportError(bEvCb, n, Localization.Messages.kn());
                }
                else
                {
                    this.Start = EniFileWriter.ReadUInt(bEvCb, navigator);
                }
                navigator = n.SelectSingleNode(Localization.Messages.cu());
                if (navigator == null)
                {
                    EniFileWriter.ReportError(bEvCb, n, Localization.Messages.kO());
                }
                else
                {
                    this.Length = EniFileWriter.ReadUInt(bEvCb, navigator);
                }
                navigator = n.SelectSingleNode(Localization.Messages.cV());
                if (navigator == null)
                {
                    EniFileWriter.ReportError(bEvCb, n, Localization.Messages.ko());
                }
                else
                {
                    this.Offset = EniFileWriter.ReadUInt(bEvCb, navigator);
                }
                navigator = n.SelectSingleNode(Localization.Messages.Cl());
                if (navigator == null)
                {
                    EniFileWriter.ReportError(bEvCb, n, Localization.Messages.kP());
                }
                else
                {
                    this.Limit = EniFileWriter.ReadUInt(bEvCb, navigator);
                }
                navigator = n.SelectSingleNode(Localization.Messages.gz());
                if (navigator == null)
                {
                    EniFileWriter.ReportError(bEvCb, n, Localization.Messages.kp());
                }
                else
                {
                    this.IsValid = EniFileWriter.ParseBool(bEvCb, navigator.Value);
                }
            }
        }

        /// <summary>
        /// Source is set once in the constructor and is neither written to nor read from XML.
        /// </summary>
        public Context Source { get; private set; }

        public uint Start { get; set; }

        public uint Length { get; set; }

        public uint Offset { get; set; }

        public uint Limit { get; set; }

        public bool IsValid { get; set; }
    }
}
