using System.Xml;
using App.Engine.Codec;
using Localization;
using Topology;
namespace App.Outline
{
    // Output record of a single variable element
    internal class Record
    {
        // Raw data
        private VariableElement item;

        // Calculated data
        private uint offset;
        public VariableElement Item { get { return item; } set { item = value; } }
        public uint Offset { get { return offset; } set { offset = value; } }

        // Constructor
        public Record(VariableElement element)
        {
            // Store data
            Item = element;
        }

        // Save as XML
        public void WriteXml(XmlWriter writer)
        {
            // Write element
            writer.WriteStartElement(Messages.iD());
            writer.WriteElementString(Messages.Cp(), EniFileWriter.A(Item.d()));
            // A zero d() suppresses the CW, Cb and CM elements below; Cp, mT and a non-empty CI
            // are written for every record.
            if (Item.E().HasValue && (Item.d() != 0)) { writer.WriteElementString(Messages.CW(), Item.E().ToString()); }
            writer.WriteElementString(Messages.mT(), Item.e().ToString());
            if ((Item.d() != 0) && (!string.IsNullOrEmpty(Item.b()))) { writer.WriteElementString(Messages.Cb(), Item.b()); }
            // CI text is written as CDATA instead of escaped text; null or empty text omits the
            // element.
            if (!string.IsNullOrEmpty(Item.F())) { writer.WriteStartElement(Messages.CI()); writer.WriteCData(Item.F()); writer.WriteEndElement(); }
            if ((Item.d() != 0) && (Item.f() != null))
            {
                writer.WriteStartElement(Messages.CM());
                if (Item.a() != null) { writer.WriteAttributeString(Messages.mt(), Item.a()); }
                // Region.First is left implicit; other kinds are written as their numeric value.
                if (Item.B() != Region.First) { writer.WriteAttributeString(Messages.mU(), ((uint)Item.B()).ToString()); }
                writer.WriteString(Item.f());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
