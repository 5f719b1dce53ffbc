/*
 * Holds a group of named EcEmiProperty objects with Visible and Fixed flags, and reads and writes
 * them as one XML element. EcEmi owns the groups, sets each Name through AddGroup, and calls
 * WriteXml and ReadXml once per group while saving and loading. Reading updates only properties
 * the group already has, except in the group whose Name matches the params key, where unknown
 * properties are created.
 */
namespace SeldaLor
{
    using EcEniEngine;
    using EcResources;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.XPath;
    using Logger = EcResources.Logger;

    public class EcEmiGroup
    {
        private string name;
        private bool visible;
        private bool isFixed;
        private Dictionary<string, EcEmiProperty> properties;

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public bool Visible
        {
            get { return this.visible; }
            set { this.visible = value; }
        }

        public bool Fixed
        {
            get { return this.isFixed; }
            set { this.isFixed = value; }
        }

        public Dictionary<string, EcEmiProperty> Properties
        {
            get { return this.properties; }
            private set { this.properties = value; }
        }

        /// <summary>
        /// Looks up by name; a missing or null name makes the dictionary throw, which is caught,
        /// logged as a warning and turned into null.
        /// </summary>
        public EcEmiProperty this[string propertyName]
        {
            get
            {
                EcEmiProperty result;
                try
                {
                    result = this.Properties[propertyName];
                }
                catch (Exception)
                {
                    Logger.LogManager.GlobalLogger.LogWarn(string.Format(AppStrings.ResourceStrings.HF(), propertyName));
                    result = null;
                }

                return result;
            }
        }

        /// <summary>
        /// The property at the given position; properties keep the order they were added in.
        /// </summary>
        public EcEmiProperty this[int index]
        {
            // ElementAtOrDefault gives null for an index outside 0 to Count - 1; with three
            // properties, index 3 or -1 returns null.
            get { return this.Properties.Values.ElementAtOrDefault(index); }
        }

        public EcEmiGroup()
        {
            this.Properties = new Dictionary<string, EcEmiProperty>();
        }

        /// <summary>
        /// MemberwiseClone copies name and flags; the properties dictionary is then replaced, so
        /// the copy shares neither the dictionary nor property objects, each entry coming from that
        /// property's own Clone.
        /// </summary>
        internal EcEmiGroup DeepCopy()
        {
            EcEmiGroup ecEmiGroup = (EcEmiGroup)this.MemberwiseClone();
            ecEmiGroup.Properties = new Dictionary<string, EcEmiProperty>();
            foreach (KeyValuePair<string, EcEmiProperty> current in this.Properties)
            {
                ecEmiGroup.Properties.Add(current.Key, current.Value.Clone());
            }

            return ecEmiGroup;
        }

        /// <summary>
        /// Stores the key in property.Name so name and key stay the same. A null argument returns
        /// early; a duplicate key throws ArgumentException from Dictionary.Add.
        /// </summary>
        public void AddProperty(string propertyName, EcEmiProperty property)
        {
            if (Logger.InternalError.AssertArgument(property != null && propertyName != null, AppStrings.ResourceStrings.Hf()))
            {
                return;
            }

            property.Name = propertyName;
            this.Properties.Add(property.Name, property);
        }

        /// <summary>
        /// The name attribute comes from the groupName argument, not Name; EcEmi passes its
        /// dictionary key. XmlConvert writes the flags as lowercase true or false.
        /// </summary>
        internal void WriteXml(XmlWriter writer, string groupName)
        {
            if (Logger.InternalError.AssertArgument(writer != null, AppStrings.ResourceStrings.HG()))
            {
                return;
            }

            writer.WriteStartElement(AppStrings.ResourceStrings.Hd());
            writer.WriteAttributeString(AppStrings.ResourceStrings.Cb(), AppStrings.ResourceStrings.N(), groupName);
            writer.WriteAttributeString(AppStrings.ResourceStrings.Hg(), AppStrings.ResourceStrings.N(), XmlConvert.ToString(this.Visible));
            writer.WriteAttributeString(AppStrings.ResourceStrings.HH(), AppStrings.ResourceStrings.N(), XmlConvert.ToString(this.Fixed));
            foreach (KeyValuePair<string, EcEmiProperty> current in this.Properties)
            {
                current.Value.WriteXml(writer, current.Key);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Unlike EcEmi.ReadXml, a missing Visible or Fixed attribute is not skipped: GetAttribute
        /// returns an empty string and ParseBoolean's result for it is stored anyway.
        /// </summary>
        internal void ReadXml(XPathNavigator navigator)
        {
            if (Logger.InternalError.AssertArgument(navigator != null, AppStrings.ResourceStrings.Hh()))
            {
                return;
            }

            string attribute = navigator.GetAttribute(AppStrings.ResourceStrings.Hg(), AppStrings.ResourceStrings.N());
            this.Visible = EcXmlUtility.ParseBoolean(attribute);
            attribute = navigator.GetAttribute(AppStrings.ResourceStrings.HH(), AppStrings.ResourceStrings.N());
            this.Fixed = EcXmlUtility.ParseBoolean(attribute);
            XPathNodeIterator xPathNodeIterator = navigator.Select(AppStrings.ResourceStrings.HI());
            while (xPathNodeIterator.MoveNext())
            {
                string attribute2 = xPathNodeIterator.Current.GetAttribute(AppStrings.ResourceStrings.Cb(), AppStrings.ResourceStrings.N());
                if (!string.IsNullOrEmpty(attribute2))
                {
                    // Name must already be set when an unknown property appears, or the Equals
                    // call throws; EcEmi.AddGroup sets it.
                    if (!this.Properties.ContainsKey(attribute2))
                    {
                        if (!this.Name.Equals(AppStrings.ResourceStrings.GW()))
                        {
                            continue;
                        }

                        this.Properties.Add(attribute2, new EcEmiProperty());
                    }

                    // Existing or newly added properties read their element, receiving the
                    // attribute name as their key.
                    this.Properties[attribute2].ReadXml(xPathNodeIterator.Current, attribute2);
                }
            }
        }
    }
}
