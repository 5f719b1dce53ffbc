/*
 * Reads and writes a complex object-dictionary data type as XML. Deserializing first fills the
 * shared data-type fields through the simple-type helper. It then builds one sub-item per matching
 * child node and stores it in SubItems, keyed by sub-index. Serializing writes the name and bit
 * size, then every stored sub-item in the map's enumeration order, then the properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;


namespace EcEniEngine
{
    public class EcInfoOdDataTypeComplex : EcInfoOdDataType
    {
        public EcInfoOdDataTypeSubItemMap SubItems { get; private set; }

        public EcInfoOdDataTypeComplex(EcInfoOd od) : base(od)
        {
            this.SubItems = new EcInfoOdDataTypeSubItemMap();
        }

        public override void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator dtNode)
        {
            if (EcResources.Logger.InternalError.AssertArgument((null != serInfo) && (null != dtNode))) return;

            EcInfoOdDataTypeSimple.DeserializeXml(serInfo, this, dtNode);

            XPathNodeIterator subItemNodes = dtNode.Select(SchemaLocation.ESI_XPATH_ES_SUBITEM);

            // This key is used for sub-items that carry no SubIndex. It advances once for every
            // sub-item read, whether or not that item has its own index, so a third node without
            // an index gets 0x00010002.
            UInt32 nextAutoIndex = 0x00010000;
            while (subItemNodes.MoveNext())
            {
                EcInfoOdDataTypeSubItem subItem = new EcInfoOdDataTypeSubItem(this);
                subItem.DeserializeXml(serInfo, subItemNodes.Current);

                UInt32 subIndex = subItem.SubIndex ?? nextAutoIndex;
                if (this.SubItems.ContainsKey(subIndex))
                {
                    EcXmlUtility.ReportEsiError(serInfo, subItemNodes.Current, SchemaLocation.ESCOMPLEXDATATYPE_SUBINDEX_DUPLICATED);
                    // Reading stops at the first duplicate key, and sub-items added before it stay
                    // in the map.
                    return;
                }
                this.SubItems.Add(subIndex, subItem);
                nextAutoIndex++;
            }
        }

        public override void SerializeToXml(XmlWriter writer)
        {
            if (EcResources.Logger.InternalError.AssertArgument(null != writer)) return;

            writer.WriteStartElement(SchemaLocation.ESI_XPATH_ES_DATATYPE);

            writer.WriteElementString(SchemaLocation.ESI_XPATH_ES_DATATYPE_NAME, Name);
            writer.WriteElementString(SchemaLocation.ESI_XPATH_ES_BITSIZE, BitSize.ToString());

            foreach (KeyValuePair<UInt32, EcInfoOdDataTypeSubItem> subItemsIter in this.SubItems)
            {
                EcInfoOdDataTypeSubItem subItem = subItemsIter.Value;
                subItem.SerializeToXml(writer);
            }

            // Properties are written after all sub-items, inside the same data type element.
            EcInfoOdDataTypeSimple.SerializeProperties(writer, this.Properties);

            writer.WriteEndElement();
        }
    }
}
