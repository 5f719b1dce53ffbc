/*
 * Holds optional metadata for one described value and reads it from and writes it to XML.
 * DeserializeXml looks up each child with an XPath selector relative to objInfoNode and sets only
 * the properties whose node exists. It then creates one EcInfoOdSubItem for each matching sub-item
 * node and appends it to SubItems. SerializeToXml reuses the same selector strings as element
 * names inside a wrapping element, writing only non-null properties followed by each sub item in
 * list order.
 */
namespace EcEniEngine
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.XPath;
    using EcResources.Logger;
    using za;

    public class EcInfoOdObjectInfo
    {
        #region EcInfoOdObjectInfo Constructor

        /// <summary>
        /// SubItems starts empty, and its private setter means it is never replaced, so callers and
        /// DeserializeXml both add to this one list.
        /// </summary>
        public EcInfoOdObjectInfo()
        {
            SubItems = new List<EcInfoOdSubItem>();
        }
        #endregion


        #region EcInfoOdObjectInfo Properties

        public string DefaultString { get; set; }

        public byte[] MinData { get; set; }

        public byte[] MaxData { get; set; }

        public byte[] DefaultData { get; set; }

        /// <summary>
        /// Null means the element was absent, and SerializeToXml then omits it. A present value is
        /// written with ToString as decimal digits.
        /// </summary>
        public ulong? MinValue { get; set; }

        public ulong? MaxValue { get; set; }

        public ulong? DefaultValue { get; set; }

        public List<EcInfoOdSubItem> SubItems { get; private set; }

        public string DisplayName { get; set; }

        public uint? Unit { get; set; }

        #endregion


        #region EcInfoOdObjectInfo Members

        /// <summary>
        /// Returns (UInt64)Int64.MaxValue, which is 9223372036854775807, when the argument check
        /// fails. Only the prefix test uses the trimmed text; the parsers receive node.Value
        /// unchanged.
        /// </summary>
        private static ulong GetUInt64Value(EcSerializationInfo serInfo, XPathNavigator node)
        {
            if (InternalError.AssertArgument(node != null && node.Value != null,
                aoq.Nv()))
                return (UInt64)Int64.MaxValue;

            if (node.Value.Trim().StartsWith(aoq.NW()))
                return (UInt64)EcXmlUtility.ParseHexInt64(node.Value, serInfo, node); //handle minus values

            return EcXmlUtility.ParseHexUInt64(node.Value, serInfo, node);
        }

        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator objInfoNode)
        {
            if (InternalError.AssertArgument(serInfo != null && objInfoNode != null,
                aoq.Nw()))
                return;

            XPathNavigator defaultStringNode = objInfoNode.SelectSingleNode(aoq.NX());
            XPathNavigator minDataNode = objInfoNode.SelectSingleNode(aoq.Nx());
            XPathNavigator maxDataNode = objInfoNode.SelectSingleNode(aoq.NY());
            XPathNavigator defaultDataNode = objInfoNode.SelectSingleNode(aoq.Ny());
            XPathNavigator minValueNode = objInfoNode.SelectSingleNode(aoq.NZ());
            XPathNavigator maxValueNode = objInfoNode.SelectSingleNode(aoq.Nz());
            XPathNavigator defaultValueNode = objInfoNode.SelectSingleNode(aoq.MN());
            XPathNavigator displayNameNode = objInfoNode.SelectSingleNode(aoq.nA());
            XPathNavigator unitNode = objInfoNode.SelectSingleNode(aoq.na());
            XPathNodeIterator subItemsNodes = objInfoNode.Select(aoq.No());
            // Absent nodes leave existing values in place, so deserializing into an instance that
            // already holds data keeps that data instead of resetting it.
            if (defaultStringNode != null)
                DefaultString = defaultStringNode.Value;
            if (minDataNode != null)
                MinData = EcXmlUtility.ParseHexBinary(minDataNode.Value);
            if (maxDataNode != null)
                MaxData = EcXmlUtility.ParseHexBinary(maxDataNode.Value);
            if (defaultDataNode != null)
                DefaultData = EcXmlUtility.ParseHexBinary(defaultDataNode.Value);

            if (minValueNode != null)
                MinValue = GetUInt64Value(serInfo, minValueNode);
            if (maxValueNode != null)
                MaxValue = GetUInt64Value(serInfo, maxValueNode);
            if (defaultValueNode != null)
                DefaultValue = GetUInt64Value(serInfo, defaultValueNode);

            if (displayNameNode != null)
                DisplayName = displayNameNode.Value;
            if (unitNode != null)
                Unit = EcXmlUtility.ParseHexUInt32(serInfo, unitNode);

            // SubItems is appended to and never cleared, so a second DeserializeXml call on the
            // same instance duplicates the sub items.
            while (subItemsNodes.MoveNext())
            {
                // Each sub item is constructed with this instance before it parses its own node.
                var subItem = new EcInfoOdSubItem(this);
                subItem.DeserializeXml(serInfo, subItemsNodes.Current);
                SubItems.Add(subItem);
            }
        }

        public void SerializeToXml(XmlWriter writer)
        {
            if (InternalError.AssertArgument(writer != null,
                aoq.Np()))
                return;

            // This start element must be closed by the WriteEndElement after the sub items. If a
            // sub item throws, the element is left open.
            writer.WriteStartElement(aoq.hb());
            if (DefaultString != null)
                writer.WriteElementString(aoq.NX(), DefaultString);

            if (MinData != null)
                writer.WriteElementString(aoq.Nx(), EcXmlUtility.ToHexBinary(MinData));

            if (MaxData != null)
                writer.WriteElementString(aoq.NY(), EcXmlUtility.ToHexBinary(MaxData));

            if (DefaultData != null)
                writer.WriteElementString(aoq.Ny(), EcXmlUtility.ToHexBinary(DefaultData));

            if (MinValue != null)
                writer.WriteElementString(aoq.NZ(), MinValue.ToString());

            if (MaxValue != null)
                writer.WriteElementString(aoq.Nz(), MaxValue.ToString());

            if (DefaultValue != null)
                writer.WriteElementString(aoq.MN(), DefaultValue.ToString());

            if (DisplayName != null)
                writer.WriteElementString(aoq.nA(), DisplayName);

            // Unit goes through ToHexDec, unlike the 64-bit values, which use ToString.
            if (Unit != null)
                writer.WriteElementString(aoq.na(), EcXmlUtility.ToHexDec(Unit.Value));

            foreach (var subItem in SubItems)
            {
                subItem.SerializeToXml(writer);
            }

            writer.WriteEndElement();
        }
        #endregion
    }
}
