using System.Collections.Generic;
using System.Xml;
using App.Diagnostics;

namespace App.Outline
{
    /// <summary>
    /// A reserved extent of the process image together with the bit offset the layout gave it.
    /// </summary>
    internal class Report
    {
        public Report(Extent extent)
        {
            Extent = extent;
        }

        public Extent Extent { get; private set; }

        public uint BitOffset { get; set; }

        /// <summary>
        /// Writes each extent as a variable of the image: its size and offset in bits.
        /// </summary>
        public static void WriteAll(XmlWriter writer, List<Report> reports)
        {
            foreach (Report report in reports)
            {
                writer.WriteStartElement(Localization.Messages.VariableElement());
                writer.WriteElementString(Localization.Messages.SizeElement(), report.Extent.BitLength.ToString());
                writer.WriteElementString(Localization.Messages.OffsetElement(), report.BitOffset.ToString());
                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// The closing part of an image description of the process image.
    /// </summary>
    internal static class Summary
    {
        /// <summary>
        /// Writes the entries that close the description of the first (second false) or the second
        /// image. The project holds no entries beyond the slaves' variables and the extents, so
        /// nothing is written.
        /// </summary>
        public static void Write(XmlWriter writer, Project project, bool second)
        {
        }
    }
}
