/*
 * Stands in for a group element that carries no data. It keeps only the settings context and
 * writes back an empty element.
 */
using System.Xml;
using System.Xml.XPath;
using App.Diagnostics;
using Topology;

namespace App.Engine.Codec
{
    internal class PlaceholderGroup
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

        public PlaceholderGroup(Context node)
        {
            SetNode(node);
        }

        #endregion

        #region Methods

        public void WriteXml(XmlWriter xmlWriter)
        {
            // write
            xmlWriter.WriteStartElement(Localization.Messages.PlaceholderGroupTag());

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Takes nothing from the element, since the navigator is unused. Any content inside the
        /// element is not kept, and writing back produces an empty group element.
        /// </summary>
        public static PlaceholderGroup ReadPlaceholderGroup(EsiContext settings, XPathNavigator plugin)
        {
            // create
            PlaceholderGroup response = new PlaceholderGroup(settings.GetContext());

            // done
            return response;
        }

        #endregion
    }
}
