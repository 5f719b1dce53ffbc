/*
 * Writes one variable element as an XML child element and carries the bit offset that Section
 * assigns to it. Elements with index zero write only their index, bit length and optional comment;
 * every other field needs a nonzero index.
 */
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
        /// <summary>
        /// Section's Start setter fills this in as a running sum of the bit lengths of the records
        /// before this one.
        /// </summary>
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
            writer.WriteElementString(Messages.Cp(), EniFileWriter.FormatIndex(Item.Index));
            // A subindex is written only when it has a value and the index is nonzero.
            if (Item.SubIndex.HasValue && (Item.Index != 0)) { writer.WriteElementString(Messages.CW(), Item.SubIndex.ToString()); }
            writer.WriteElementString(Messages.mT(), Item.BitLength.ToString());
            if ((Item.Index != 0) && (!string.IsNullOrEmpty(Item.Name))) { writer.WriteElementString(Messages.Cb(), Item.Name); }
            if (!string.IsNullOrEmpty(Item.Comment)) { writer.WriteStartElement(Messages.CI()); writer.WriteCData(Item.Comment); writer.WriteEndElement(); }
            // The data-type element needs both a nonzero index and a data type. Its scale and swap
            // attributes are written before the type text, because XmlWriter needs attributes
            // before content.
            if ((Item.Index != 0) && (Item.DataType != null))
            {
                writer.WriteStartElement(Messages.CM());
                if (Item.DScale != null) { writer.WriteAttributeString(Messages.mt(), Item.DScale); }
                // The swap setting is written as its numeric value, and only when it differs from
                // Alignment.First.
                if (Item.SwapData != Alignment.First) { writer.WriteAttributeString(Messages.mU(), ((uint)Item.SwapData).ToString()); }
                writer.WriteString(Item.DataType);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
