/*
 * Holds an optional exact size and optional minimum and maximum sizes, read from XML attributes
 * and written back as XML. Read fills a new instance from attributes of the navigator's current
 * node. Write emits the same three attribute names on a new element, so each value keeps its
 * attribute.
 */
namespace App.Engine.Codec {
    using System.Xml;
    using System.Xml.XPath;

    internal class SizeSpec {
        /// <summary>
        /// A null field means the matching attribute was absent or never set. All three fields
        /// follow this rule.
        /// </summary>
        private uint? size;

        private uint? minSize;

        private uint? maxSize;

        public uint? Size {
            get {
                return this.size;
            }
            set {
                this.size = value;
            }
        }

        public uint? MinSize {
            get {
                return this.minSize;
            }
            set {
                this.minSize = value;
            }
        }

        public uint? MaxSize {
            get {
                return this.maxSize;
            }
            set {
                this.maxSize = value;
            }
        }

        /// <summary>
        /// Each attribute is handled on its own, so any combination may be present. A reported
        /// value does not stop reading the next attribute.
        /// </summary>
        public static SizeSpec Read(global::Topology.EsiContext context, XPathNavigator navigator) {
            SizeSpec spec = new SizeSpec();
            string sizeText = navigator.GetAttribute(global::Localization.Messages.To(), global::Localization.Messages.N());

            // XPathNavigator.GetAttribute returns an empty string for a missing attribute, so Size
            // stays null then.
            if (sizeText != string.Empty) {
                spec.Size = global::EcEniEngine.EcXmlUtility.ParseUint(sizeText, context, navigator);

                // The parsed value is stored before this check, so a reported uint.MaxValue still
                // remains in Size.
                if (spec.Size == uint.MaxValue) {
                    global::Topology.EniFileWriter.ReportError(context, navigator, global::Localization.Messages.TP());
                }
            }

            string minText = navigator.GetAttribute(global::Localization.Messages.LI(), global::Localization.Messages.N());

            if (minText != string.Empty) {
                // The bounds are parsed by a different method than Size.
                spec.MinSize = global::Topology.EniFileWriter.ReadUInt(minText, context, navigator);

                if (spec.MinSize == uint.MaxValue) {
                    global::Topology.EniFileWriter.ReportError(context, navigator, global::Localization.Messages.Tp());
                }
            }

            string maxText = navigator.GetAttribute(global::Localization.Messages.Li(), global::Localization.Messages.N());

            if (maxText != string.Empty) {
                spec.MaxSize = global::Topology.EniFileWriter.ReadUInt(maxText, context, navigator);

                if (spec.MaxSize == uint.MaxValue) {
                    global::Topology.EniFileWriter.ReportError(context, navigator, global::Localization.Messages.TQ());
                }
            }

            return spec;
        }

        public void Write(XmlWriter writer) {
            writer.WriteStartElement(global::Localization.Messages.Sb());
            // Size is written with WriteAttribute (hex) but the bounds with
            // WriteDecimalAttribute, so their output may differ.
            global::Topology.EniFileWriter.WriteAttribute(writer, global::Localization.Messages.To(), this.Size);
            global::Topology.EniFileWriter.WriteDecimalAttribute(writer, global::Localization.Messages.LI(), this.MinSize);
            global::Topology.EniFileWriter.WriteDecimalAttribute(writer, global::Localization.Messages.Li(), this.MaxSize);
            // Attributes must be written between the start and end calls.
            writer.WriteEndElement();
        }
    }
}
