/*
 * Holds one settings record of a CommandQueue and converts it to and from XML. The constructor
 * stores the owning queue and then calls Reset. WriteXml and ReadXml mirror each other over the
 * same parts: a Sequence child, an optional pair of nested elements carrying either the
 * MinValue/MaxValue bounds or Priority, a required IsHidden flag and an optional ProfileExtension
 * child. ReadXml reports each missing required child through EniFileWriter.ReportError and keeps
 * going, so an instance can end up holding a mix of earlier and newly read values.
 */
namespace App.Diagnostics
{
    using System.Xml;
    using System.Xml.XPath;
    using Topology;

    internal class Profile
    {
        public Profile(CommandQueue owner)
        {
            this.Details = owner;
            // Reset runs after Details is assigned and leaves Details, IsLocked, Width, Height and
            // Label untouched, so those keep their type defaults after construction.
            this.Reset();
        }

        /// <summary>
        /// Restores the serialized fields to defaults: the nested block is off, both bounds are
        /// cleared and there is no extension. IsVisible starts true, so enabling the block without
        /// setting any bound writes an empty inner element.
        /// </summary>
        public void Reset()
        {
            this.Sequence = 0;
            this.Priority = 0;
            this.MinValue = null;
            this.MaxValue = null;
            this.IsEnabled = false;
            this.IsVisible = true;
            this.IsHidden = true;
            this.Extension = null;
        }

        internal void WriteXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(Localization.Messages.kC());
            xmlWriter.WriteElementString(Localization.Messages.kc(), this.Sequence.ToString());
            // The nested block is written only when IsEnabled is set, and ReadXml sets IsEnabled
            // from the mere presence of the outer element.
            if (this.IsEnabled)
            {
                xmlWriter.WriteStartElement(Localization.Messages.kD());
                xmlWriter.WriteStartElement(Localization.Messages.kd());
                // IsVisible picks what goes inside: either the bounds, each written only if it has
                // a value, or Priority alone. With IsVisible true and neither bound set, the inner
                // element is empty, and ReadXml then reads IsVisible back as false.
                if (this.IsVisible)
                {
                    if (this.MinValue.HasValue)
                    {
                        xmlWriter.WriteElementString(Localization.Messages.kE(), this.MinValue.ToString());
                    }
                    if (this.MaxValue.HasValue)
                    {
                        xmlWriter.WriteElementString(Localization.Messages.ke(), this.MaxValue.ToString());
                    }
                }
                else
                {
                    xmlWriter.WriteElementString(Localization.Messages.by(), this.Priority.ToString());
                }
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            // IsHidden is written as one of two message strings and is read back through
            // EniFileWriter.ParseBool.
            xmlWriter.WriteElementString(Localization.Messages.kF(), this.IsHidden ? Localization.Messages.kG() : Localization.Messages.kf());
            if (this.Extension != null)
            {
                this.Extension.WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// ReadXml does not call Reset, so any field whose element is absent keeps whatever it held
        /// before.
        /// </summary>
        internal void ReadXml(EsiContext bEvCb, System.Xml.XPath.XPathNavigator v)
        {
            System.Xml.XPath.XPathNavigator navigator = v.SelectSingleNode(Localization.Messages.kc());
            if (navigator == null)
            {
                EniFileWriter.ReportError(bEvCb, v, Localization.Messages.kg());
            }
            else
            {
                this.Sequence = EniFileWriter.ReadUInt(bEvCb, navigator);
            }
            System.Xml.XPath.XPathNavigator n = v.SelectSingleNode(Localization.Messages.kD());
            if (n != null)
            {
                this.IsEnabled = true;
                System.Xml.XPath.XPathNavigator navigator3 = n.SelectSingleNode(Localization.Messages.kd());
                if (navigator3 == null)
                {
                    EniFileWriter.ReportError(bEvCb, n, Localization.Messages.kH());
                }
                else
                {
                    System.Xml.XPath.XPathNavigator navigator4 = navigator3.SelectSingleNode(Localization.Messages.by());
                    System.Xml.XPath.XPathNavigator navigator5 = navigator3.SelectSingleNode(Localization.Messages.kE());
                    System.Xml.XPath.XPathNavigator navigator6 = navigator3.SelectSingleNode(Localization.Messages.ke());
                    if (navigator4 != null)
                    {
                        this.Priority = EniFileWriter.ReadUInt(bEvCb, navigator4);
                    }
                    // IsVisible ends true only if at least one bound is present. Priority is read
                    // whenever it is present, even alongside bounds. Example: an inner element
                    // holding only the max bound gives IsVisible true and sets MaxValue, while
                    // MinValue stays unchanged.
                    this.IsVisible = false;
                    if (navigator5 != null)
                    {
                        this.IsVisible = true;
                        this.MinValue = EniFileWriter.ReadUInt(bEvCb, navigator5);
                    }
                    if (navigator6 != null)
                    {
                        this.IsVisible = true;
                        this.MaxValue = EniFileWriter.ReadUInt(bEvCb, navigator6);
                    }
                }
            }
            navigator = v.SelectSingleNode(Localization.Messages.kF());
            if (navigator == null)
            {
                EniFileWriter.ReportError(bEvCb, v, Localization.Messages.kh());
            }
            else
            {
                this.IsHidden = EniFileWriter.ParseBool(bEvCb, navigator.Value);
            }
            // A new ProfileExtension replaces the earlier one only when its element is present;
            // otherwise Extension keeps its old value.
            navigator = v.SelectSingleNode(Localization.Messages.kI());
            if (navigator != null)
            {
                this.Extension = new ProfileExtension(this);
                this.Extension.ReadXml(bEvCb, navigator);
            }
        }

        public CommandQueue Details { get; set; }

        public uint Sequence { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsVisible { get; set; }

        public uint Priority { get; set; }

        public uint? MinValue { get; set; }

        public uint? MaxValue { get; set; }

        /// <summary>
        /// IsLocked, Width, Height and Label take no part in WriteXml or ReadXml.
        /// </summary>
        public bool IsLocked { get; set; }

        public bool IsHidden { get; set; }

        public ProfileExtension Extension { get; set; }

        public ushort Width { get; set; }

        public ushort Height { get; set; }

        public string Label { get; set; }
    }
}
