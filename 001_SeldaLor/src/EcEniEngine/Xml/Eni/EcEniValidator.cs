using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace EcEniEngine.Xml.Eni
{
    /// <summary>
    /// Compares ENI documents by content: two documents are similar when they hold the same
    /// elements, attributes and values; comments and layout whitespace do not count.
    /// </summary>
    public class EcEniValidator
    {
        private readonly XmlDocument document;

        private EcEniValidator(XmlDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// A validator for the ENI data, or null when the data is not an XML document.
        /// </summary>
        public static EcEniValidator Create(byte[] eniData)
        {
            if (eniData == null)
            {
                return null;
            }
            try
            {
                var document = new XmlDocument { PreserveWhitespace = false, XmlResolver = null };
                using (var stream = new MemoryStream(eniData))
                {
                    document.Load(stream);
                }
                foreach (XmlNode comment in document.SelectNodes("//comment()").Cast<XmlNode>().ToList())
                {
                    comment.ParentNode.RemoveChild(comment);
                }
                return new EcEniValidator(document);
            }
            catch (XmlException)
            {
                return null;
            }
        }

        public bool IsSimilar(EcEniValidator other)
        {
            if (other == null || document.DocumentElement == null || other.document.DocumentElement == null)
            {
                return false;
            }
            return string.Equals(document.DocumentElement.OuterXml, other.document.DocumentElement.OuterXml, StringComparison.Ordinal);
        }
    }
}
