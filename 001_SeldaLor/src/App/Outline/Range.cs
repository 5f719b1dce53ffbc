using System;
using System.Xml;
using Localization;
namespace App.Outline
{
    // Address range
    internal class Range
    {
        // Raw data
        private uint start;
        private uint end;
        public uint Start { get { return start; } set { start = value; } }
        /// <summary>
        /// An End of 0 marks an unused range: WriteRange then writes nothing, even when Start is
        /// nonzero.
        /// </summary>
        public uint End { get { return end; } set { end = value; } }

        // Save to XML
        public void WriteRange(XmlWriter writer, string elementName)
        {
            // Stop if empty
            if (End == 0) { return; }

            // Write start
            writer.WriteStartElement(elementName);

            // Write data
            writer.WriteElementString(Messages.my(), Start.ToString());
            // Both bounds are written as decimal text.
            writer.WriteElementString(Messages.mZ(), End.ToString());

            // Write end
            writer.WriteEndElement();
        }
    }
}
