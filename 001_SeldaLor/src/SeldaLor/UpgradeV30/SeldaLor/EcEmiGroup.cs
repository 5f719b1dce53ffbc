/*
 * Holds a named set of EMI properties with Visible and Fixed flags, kept in a dictionary keyed by
 * property name. EcEmi fills groups through AddProperty, writes them with WriteXml and refills
 * them with ReadXml. ReadXml updates only properties that already exist, except in the Params
 * group, where names the file brings are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using EcResources;
using Topology;
using Logger = EcResources.Logger;

namespace SeldaLor.UpgradeV30.SeldaLor {
    public class EcEmiGroup {
        public string Name { get; set; }
        public bool Visible { get; set; }
        public bool Fixed { get; set; }
        public System.Collections.Generic.Dictionary<string, EcEmiProperty> Properties { get; private set; }

        /// <summary>
        /// A missing or null key throws inside the dictionary lookup. The exception is caught, a
        /// warning is logged and null is returned, so callers must check for null.
        /// </summary>
        public EcEmiProperty this[string propertyName] {
            get {
                try {
                    return Properties[propertyName];
                } catch (Exception) {
                    Logger.LogManager.GlobalLogger.LogWarn(string.Format(
                        EcResources.Resources.EMI_PROPERTY_NOT_FOUND_EXCEPTION, propertyName));

                    return null;
                }
            }
        }

        /// <summary>
        /// The property at the given position, in the order the properties were added.
        /// </summary>
        public EcEmiProperty this[int index] {
            // ElementAt walks the values on each call, so cost grows with the index. An index
            // outside 0 to Count-1 throws ArgumentOutOfRangeException.
            get { return Properties.Values.ElementAt(index); }
        }

        public EcEmiGroup() {
            Properties = new System.Collections.Generic.Dictionary<string, EcEmiProperty>();
        }

        /// <summary>
        /// MemberwiseClone copies Name, Visible and Fixed, but would share the dictionary. It is
        /// replaced with a new one holding each property's Clone, so the copies share no property
        /// objects.
        /// </summary>
        internal EcEmiGroup Duplicate() {
            var temp = (EcEmiGroup) MemberwiseClone();

            temp.Properties = new System.Collections.Generic.Dictionary<string, EcEmiProperty>();
            foreach (KeyValuePair<string, EcEmiProperty> property in Properties) {
                temp.Properties.Add(property.Key, property.Value.Clone());
            }

            return temp;
        }

        public void AddProperty(string propertyName, EcEmiProperty property) {
            if (Logger.InternalError.AssertArgument(!((property == null) || (propertyName == null)),
                "property and propertyName parameters cannot be null in the AddProperty method")) {
                return;
            }

            // The property's Name is set to its key so the two stay equal. A duplicate name makes
            // Dictionary.Add throw.
            property.Name = propertyName;
            Properties.Add(property.Name, property);
        }

        internal void WriteXml(XmlWriter xmlWriter, string groupName) {
            if (Logger.InternalError.AssertArgument(xmlWriter != null, "xmlWriter can not be null")) {
                return;
            }

            xmlWriter.WriteStartElement(EcResources.Resources.XML_GROUP_NAME);
            xmlWriter.WriteAttributeString(EcResources.Resources.XML_NAME_FIELD, groupName);

            EniFileWriter.WriteBoolAttribute(xmlWriter, EcResources.Resources.XML_VISIBLE_FIELD, Visible);
            EniFileWriter.WriteBoolAttribute(xmlWriter, EcResources.Resources.XML_FIXED_FIELD, Fixed);

            foreach (var property in Properties) {
                property.Value.WriteXml(xmlWriter, property.Key);
            }

            xmlWriter.WriteEndElement();
        }

        internal void ReadXml(XPathNavigator navigator) {
            if (Logger.InternalError.AssertArgument((navigator != null), "Navigator can not be null in the Read method")) {
                return;
            }

            var attribValue = navigator.GetAttribute(EcResources.Resources.XML_VISIBLE_FIELD, String.Empty);
            Visible = EniFileWriter.ValueConvert(attribValue);

            attribValue = navigator.GetAttribute(EcResources.Resources.XML_FIXED_FIELD, String.Empty);
            Fixed = EniFileWriter.ValueConvert(attribValue);

            // The path is relative to this group's element, so properties of other groups are not
            // picked up.
            var rootnodeiterator = navigator.Select(EcResources.Resources.XML_PROPERTY_NAME);

            while (rootnodeiterator.MoveNext()) {
                var propertyName = rootnodeiterator.Current.GetAttribute(EcResources.Resources.XML_NAME_FIELD, String.Empty);

                if (string.IsNullOrEmpty(propertyName)) {
                    continue;
                }

                if (!Properties.ContainsKey(propertyName)) {
                    // Name is dereferenced here, so the group must have been named, as AddGroup
                    // does, before ReadXml runs.
                    if (!Name.Equals(EcEmi.ParamsGrpName)) {
                        continue;
                    }
                    Properties.Add(propertyName, new EcEmiProperty());
                }

                Properties[propertyName].ReadXml(rootnodeiterator.Current, propertyName);
            }
        }
    }
}
