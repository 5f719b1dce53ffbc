using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;
using EcEniEngine;

namespace SeldaLor
{
    /// <summary>
    /// Represents a configuration property persisted in an EMI file.
    /// </summary>
    public class EcEmiProperty
    {
        # region Properties

        /// <summary>
        /// Gets or sets a text describing the property.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        private string _description;

        /// <summary>
        /// The name of the software control setting.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _name;

        /// <summary>
        /// Gets or sets whether the property is visible.
        /// </summary>
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }
        private bool _visible;

        /// <summary>
        /// Gets or sets whether the property is fixed.
        /// </summary>
        public bool Fixed
        {
            get { return _fixed; }
            set { _fixed = value; }
        }
        private bool _fixed;

        /// <summary>
        /// True if the Value property contains the default configuration value
        /// </summary>
        public bool Default
        {
            get { return _default; }
            set { _default = value; }
        }
        private bool _default;

        public string Min
        {
            get { return _min; }
            set { _min = value; }
        }
        private string _min;

        public string Max
        {
            get { return _max; }
            set { _max = value; }
        }
        private string _max;

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        private string _value;

        public EDataType DataType
        {
            get { return _datatype; }
            set { _datatype = value; }
        }

        private EDataType _datatype;

        # endregion Member declarations

        # region General methods
        /// <summary>
        /// Creates a new configuration property.
        /// </summary>
        public EcEmiProperty()
        {
            //	Set defaults
            Min = EcStringUtility.GetEmptyString();
            Max = EcStringUtility.GetEmptyString();
            Value = EcStringUtility.GetEmptyString();
            Name = EcStringUtility.GetEmptyString();
            Description = EcStringUtility.GetEmptyString();

        }

        # endregion General methods

        # region Clone

        /// <summary>
        /// create a deep copy of this object
        /// </summary>
        /// <returns>cloned object</returns>
        internal EcEmiProperty Clone()
        {
            // MemberwiseClone gives a shallow copy; here every field is a string, bool or enum, so
            // the clone shares no mutable state.
            return (EcEmiProperty)this.MemberwiseClone();
        }

        # endregion Clone

        # region Object access with datatype conversion
        /// <summary>
        /// Which object should be converted to access function output data
        /// </summary>
        public enum EObject
        {
            /// <summary>
            /// use Min
            /// </summary>
            EMin,
            /// <summary>
            /// use Max
            /// </summary>
            EMax,
            /// <summary>
            /// use Value
            /// </summary>
            EValue
        };

        /// <summary>
        /// Returns the empty string for an EObject value outside the three known members.
        /// </summary>
        string GetAsString(EObject obj)
        {
            string res = EcStringUtility.GetEmptyString();

            switch (obj)
            {
                case EObject.EValue:
                    res = Value;
                    break;
                case EObject.EMin:
                    res = Min;
                    break;
                case EObject.EMax:
                    res = Max;
                    break;
            }

            return res;
        }

        /// <summary>
        /// Get as boolean
        /// </summary>
        /// <param name="obj">Which data object of this property should be converted?</param>
        /// <returns>as boolean</returns>
        public bool GetAsBoolean(EObject obj)
        {
            string value = GetAsString(obj);

            bool val;
            if (bool.TryParse(value, out val))
            {
                return val;
            }

            // Accepts "True"/"False" in any case through bool.TryParse, and falls back to the
            // project's own true and yes strings; any other text, including an empty one, yields
            // false.
            return value.Equals(EcStringUtility.GetBoolStringTrue()) || value.Equals(EcStringUtility.GetBoolStringYes());
        }

        /// <summary>
        /// Get as Uint32
        /// </summary>
        /// <param name="obj">Which data object of this property should be converted?</param>
        /// <returns>uint32 value</returns>
        public uint GetAsUint32(EObject obj)
        {
            if (DataType == EDataType.EBoolean)
            {
                // Boolean properties map to 1 or 0 so they can be read as numbers as well.
                return GetAsBoolean(obj) ? 1u : 0;
            }

            // Non-boolean types go through ConvertNum and the result is cast to uint, so the value
            // must fit in 32 bits.
            return (uint)EcEniEngine.EcTypeConverter.ConvertNum(GetAsString(obj), false);
        }

        /// <summary>
        /// Get converted data (auto-detecting datatype)
        /// </summary>
        /// <param name="obj">Which data object should be converted?</param>
        /// <returns>converted data</returns>
        public object Get(EObject obj)
        {
            switch (DataType)
            {
                case EDataType.EBoolean:
                    return GetAsBoolean(obj);
                case EDataType.EUint32:
                    return GetAsUint32(obj);
                default:
                    return GetAsString(obj);
            }
        }
        #endregion

        # region Support for configuration.xml
        /// <summary>
        /// Enumeration for available datatypes.
        /// </summary>
        public enum EDataType
        {
            /// <summary>
            /// String data type
            /// </summary>
            EString,
            /// <summary>
            /// boolean data type
            /// </summary>
            EBoolean,
            /// <summary>
            /// 32 bit unsigned integer
            /// </summary>
            EUint32
        };
        /// <summary>
        /// This method persists this object in an EMI (*.xml) file.
        /// </summary>
        /// <param name="writer">The XML writer to add the XML section describing the property to.</param>
        /// <param name="name">The name of the current system control property.</param>
        internal void WriteXml(XmlWriter writer, string name)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, "writer is null"))
            {
                return;
            }

            // begin 'Property' section
            writer.WriteStartElement(AppStrings.ResourceStrings.HI());

            // write 'Name' attribute
            writer.WriteAttributeString(AppStrings.ResourceStrings.Cb(), AppStrings.ResourceStrings.N(), name);

            // write 'Visible' attribute (if value exists)
            EcXmlUtility.WriteOptionalBoolAttr(writer, "Visible", this.Visible);

            // write 'Fixed' attribute (if value exists)
            EcXmlUtility.WriteOptionalBoolAttr(writer, "Fixed", this.Fixed);

            // write 'Default' attribute (if value exists)
            EcXmlUtility.WriteOptionalBoolAttr(writer, "Default", this.Default);

            // write 'Description' element
            if (string.IsNullOrEmpty(Description) == false)
            {
                writer.WriteElementString("Description", Description);
            }

            // write 'Min' element
            if (string.IsNullOrEmpty(Min) == false)
            {
                writer.WriteElementString("Min", Min);
            }

            // write 'Max' element
            if (string.IsNullOrEmpty(Max) == false)
            {
                writer.WriteElementString("Max", Max);
            }

            // write 'Value' element (not for default values)
            if (Default == false)
            {
                // An empty Value is also left out, so an empty string and a missing value cannot
                // be told apart after saving.
                if (string.IsNullOrEmpty(Value) == false)
                {
                    writer.WriteStartElement("Value");

                    // write 'Type' element
                    writer.WriteAttributeString("Type", DataType.GetName());

                    writer.WriteValue(Value);

                    writer.WriteEndElement();
                }
            }

            // end 'Property' section
            writer.WriteEndElement();
        }

        /// <summary>
        /// This method restores this object from an EMI (*.xml) file.
        /// </summary>
        /// <param name="navigator">The XPathNavigator pointing to a certain XML section containing the property.</param>
        /// <param name="name">The name of the current system control property.</param>
        internal void ReadXml(XPathNavigator navigator, string name)
        {
            if (EcResources.Logger.InternalError.AssertArgument(navigator != null, "navigator is null"))
            {
                return;
            }

            // restore 'Name' attribute
            Name = name;

            // restore 'Visible' attribute
            string strAttribute = navigator.GetAttribute("Visible", EcStringUtility.GetEmptyString());
            // Attributes missing from the XML come back as an empty string from GetAttribute and
            // are handed to ParseBoolean as such.
            Visible = EcXmlUtility.ParseBoolean(strAttribute);

            // restore 'Fixed' attribute
            strAttribute = navigator.GetAttribute("Fixed", EcStringUtility.GetEmptyString());
            Fixed = EcXmlUtility.ParseBoolean(strAttribute);

            // restore 'Default' attribute
            strAttribute = navigator.GetAttribute("Default", EcStringUtility.GetEmptyString());
            Default = EcXmlUtility.ParseBoolean(strAttribute);

            XPathNavigator sectionNavigator;

            // restore 'Description' element
            sectionNavigator = navigator.SelectSingleNode("Description");
            // Elements that are absent leave the field unchanged, so a property reused for reading
            // keeps any earlier value.
            if (sectionNavigator != null)
            {
                Description = sectionNavigator.Value;
            }

            // restore 'Min' element
            sectionNavigator = navigator.SelectSingleNode("Min");
            if (sectionNavigator != null)
            {
                Min = sectionNavigator.Value;
            }

            // restore 'Max' element
            sectionNavigator = navigator.SelectSingleNode("Max");
            if (sectionNavigator != null)
            {
                Max = sectionNavigator.Value;
            }

            // restore 'Value' element
            sectionNavigator = navigator.SelectSingleNode("Value");
            if (sectionNavigator != null)
            {
                strAttribute = sectionNavigator.GetAttribute("Type", EcStringUtility.GetEmptyString());
                // Only a non-empty Type attribute changes DataType; an unknown name maps to
                // EString in Parse.
                if (string.IsNullOrEmpty(strAttribute) == false)
                {
                    // Parse is an extension method that ignores the instance it is called on and
                    // only looks at the string.
                    DataType = DataType.Parse(strAttribute);
                }
                Value = sectionNavigator.Value;
            }
        }
        # endregion Support for configuration.xml
    }

    public static class EcEmiManagerHelper
    {
        /// <summary>
        /// These names must match Parse exactly, or a saved type reads back as EString.
        /// </summary>
        public static string GetName(this EcEmiProperty.EDataType input)
        {
            switch (input)
            {
                case EcEmiProperty.EDataType.EBoolean:
                    return "XSD.BOOLEAN";
                case EcEmiProperty.EDataType.EUint32:
                    return "XSD.UINT32";

                default:
                    return "XSD.STRING";
            }
        }

        /// <summary>
        /// The comparison is case-sensitive; anything other than the two exact names gives EString.
        /// </summary>
        public static EcEmiProperty.EDataType Parse(this EcEmiProperty.EDataType input, string value)
        {
            if (value == "XSD.BOOLEAN")
                return EcEmiProperty.EDataType.EBoolean;

            if (value == "XSD.UINT32")
                return EcEmiProperty.EDataType.EUint32;

            return EcEmiProperty.EDataType.EString;
        }
    }
}
