/*
 * Stands in for a section element that carries no data. It keeps only the settings context and
 * writes back an empty element.
 */
using System.Xml;
using System.Xml.XPath;
using App.Diagnostics;
using Topology;

namespace App.Engine.Codec
{
    internal class PlaceholderSection
    {
        #region Fields

        private Context m_node;

        #endregion

        #region Properties

        public Context Node()
        {
            return m_node;
        }

        public void SetNode(Context value)
        {
            m_node = value;
        }

        #endregion

        #region Constructors / Destructor

        public PlaceholderSection(Context node)
        {
            SetNode(node);
        }

        #endregion

        #region Methods

        public void WriteXml(XmlWriter xmlWriter)
        {
            // write
            xmlWriter.WriteStartElement(Localization.Messages.PlaceholderSectionTag());

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Takes nothing from the element, since the navigator is unused. Any content inside the
        /// element is not kept, and writing back produces an empty section element.
        /// </summary>
        public static PlaceholderSection ReadPlaceholderSection(EsiContext settings, XPathNavigator plugin)
        {
            // create
            PlaceholderSection response = new PlaceholderSection(settings.GetContext());

            // done
            return response;
        }

        #endregion
    }
}
