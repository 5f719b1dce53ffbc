/*
 * Holds one configuration property as text (minimum, maximum and value strings, plus visible,
 * fixed and default flags) and converts it to typed values and to and from XML. Callers read a
 * property through Get, GetAsBoolean or GetAsUint32. These pick the Min, Max or Value string by
 * EObject and interpret it according to DataType. WriteXml emits one element per property, keyed
 * by the group key, and ReadXml fills the same fields from such an element, taking the data type
 * from the type attribute on the value element. The helper class turns the enums into the key and
 * type-name strings that both directions use.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Security.Cryptography;
using EcResources;

using EcWrapperDotNet;
using Topology;

namespace SeldaLor.UpgradeV30.SeldaLor
{
    /// <summary>
    /// Every field is a plain string, bool or enum, so the member-wise copy made by Clone can be
    /// changed without affecting the original.
    /// </summary>
    public class EcEmiProperty
    {
        /// <summary>
        /// The predefined properties of the groups; the text of a name is its key in the group.
        /// </summary>
        public enum EPropertyName
        {
            LocalSyncEnable,
            CycleTime,
            WatchDog,
            RtClockEnable,
            BacnetClockEnable,
            BacnetMasterMac,
            BacnetMasterInstance,
            BacnetMasterPort,
            BacnetMasterNetNumber,
            BacnetEthBroadcastEnable,
            BacnetMstpMaster,
            MasterTcpIp,
            DhcpEnable,
            DhcpMaster,
            DhcpType,
            DhcpProtocol,
            SntpEnable,
            SnmpEnable,
            BacnetModbusSlaveEnable,
            CCModbusEnable,
            CoDeSysOpcServerEnable,
            CoDeSysRtsEnable,
            CoDeSysWebEnable,
            OverrideOnlyAdmin,
            WebEnable,
            WebLoginEnable,
            RemoteSystemEnable,
            RemoteSystemEmail,
            EcmpPort,
            DnsServer,
            RSCIPort,
            AutomaticUploadPeriod,
            DCSyncOffset,
            DCAutoCreate,
            DCSupported,
            DCHighResolution,
            DCUserDefineDistribution
        }

        /// <summary>
        /// Selects which of the three stored strings GetValueStr returns.
        /// </summary>
        public enum EObject
        {
            EMin,
            EMax,
            EValue,
        };

        /// <summary>
        /// Decides how Get interprets the stored text and which type name WriteXml writes; a new
        /// instance starts as EString, the first member.
        /// </summary>
        public enum EDataType
        {
            EString,
            EBoolean,
            EUint32,
        };

        public string Description { get; set;}

        public string Name { get; set; }

        public bool Visible { get; set;}

        public bool Fixed { get; set;}

        public bool Default { get; set;}

        public string Min { get; set;}

        public string Max { get; set;}

        public string Value { get; set;}

        public EDataType DataType { get; set;}

        /// <summary>
        /// Every string starts as the same resource string, so the emptiness checks in WriteXml and
        /// the parsing getters see that text until a setter or ReadXml replaces it.
        /// </summary>
        public EcEmiProperty()
        {
            Min = AppStrings.ResourceStrings.RestString();
            Max = AppStrings.ResourceStrings.RestString();
            Value = AppStrings.ResourceStrings.RestString();
            Name = AppStrings.ResourceStrings.RestString();
            Description = AppStrings.ResourceStrings.RestString();
        }

        internal EcEmiProperty Clone()
        {
            return (EcEmiProperty)MemberwiseClone();
        }

        private string GetValueStr(EObject obj)
        {
            string pValue = AppStrings.ResourceStrings.RestString();

            // An EObject value outside the three members falls through and returns the initial
            // resource string.
            switch (obj)
            {
                case EObject.EValue:
                    pValue = Value;
                    break;

                case EObject.EMin:
                    pValue = Min;
                    break;

                case EObject.EMax:
                    pValue = Max;
                    break;
            }

            return pValue;
        }

        public bool GetAsBoolean(EObject obj)
        {
            string strVal = GetValueStr(obj);

            bool bVal;
            // bool.TryParse accepts true or false in any letter case, with surrounding spaces;
            // other text is then compared exactly with the TRUE and YES resource strings, and
            // anything else counts as false.
            if (bool.TryParse(strVal, out bVal))
            {
                return bVal;
            }

            return strVal.Equals(AppStrings.ResourceStrings.TRUE()) || strVal.Equals(AppStrings.ResourceStrings.YES());
        }

        public uint GetAsUint32(EObject obj)
        {
            // A boolean property reports 1 or 0, so numeric callers can read flags too.
            if (DataType == EDataType.EBoolean)
            {
                return GetAsBoolean(obj) ? ((uint)1) : ((uint)0);
            }

            uint uVal;
            // Text that is not a plain unsigned 32-bit number, such as -5 or 4294967296, fails to
            // parse and yields 0, the same result as a stored 0.
            if (uint.TryParse(GetValueStr(obj), out uVal))
            {
                return uVal;
            }

            return 0;
        }

        public object Get(EObject obj)
        {
            // Returns a boxed bool, a boxed uint or the raw string, so callers must cast according
            // to DataType.
            switch (DataType)
            {
                case EDataType.EBoolean:
                    return GetAsBoolean(obj);

                case EDataType.EUint32:
                    return GetAsUint32(obj);

                default:
                    return GetValueStr(obj);
            }
        }

        internal void WriteXml(XmlWriter writer, string key)
        {
            // The writer is checked with AssertArgument, and nothing is written when that call
            // returns true.
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, AppStrings.ResourceStrings.NULL_WRITER()))
            {
                return;
            }

            writer.WriteStartElement(AppStrings.ResourceStrings.PROPERTY());
            writer.WriteAttributeString(AppStrings.ResourceStrings.KEY(), key);
            EniFileWriter.WriteBooleanAttribute(writer, AppStrings.ResourceStrings.VISIBLE(), Visible);
            EniFileWriter.WriteBooleanAttribute(writer, AppStrings.ResourceStrings.FIXED(), Fixed);
            EniFileWriter.WriteBooleanAttribute(writer, AppStrings.ResourceStrings.DEFAULT(), Default);

            // Optional child elements are written only when non-empty, so for a missing element
            // ReadXml leaves the matching field at its current value.
            if (!string.IsNullOrEmpty(Description))
            {
                writer.WriteElementString(AppStrings.ResourceStrings.DESCRIPTION(), Description);
            }

            if (!string.IsNullOrEmpty(Min))
            {
                writer.WriteElementString(AppStrings.ResourceStrings.MIN(), Min);
            }

            if (!string.IsNullOrEmpty(Max))
            {
                writer.WriteElementString(AppStrings.ResourceStrings.MAX(), Max);
            }

            // A property marked Default writes no value element, so neither its value nor its data
            // type is stored; reading it back keeps whatever Value and DataType the target
            // instance already had.
            if (!Default && !string.IsNullOrEmpty(Value))
            {
                writer.WriteStartElement(AppStrings.ResourceStrings.VALUE());
                // The type attribute uses GetName so that ReadXml can map it back through Parse.
                writer.WriteAttributeString(AppStrings.ResourceStrings.TYPE(), EcEmiManagerHelper.GetName(DataType));
                writer.WriteValue(Value);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        internal void ReadXml(System.Xml.XPath.XPathNavigator xmlReader, string key)
        {
            if (EcResources.Logger.InternalError.AssertArgument(xmlReader != null, AppStrings.ResourceStrings.NULL_READER()))
            {
                return;
            }

            // The key comes from the caller, not from the element, just as WriteXml takes it as a
            // parameter.
            Name = key;

            // XPathNavigator.GetAttribute returns an empty string for a missing attribute, and
            // that is what ParseBoolean then receives.
            string sVal = xmlReader.GetAttribute(AppStrings.ResourceStrings.VISIBLE(), AppStrings.ResourceStrings.RestString());
            Visible = EniFileWriter.ParseBoolean(sVal);

            sVal = xmlReader.GetAttribute(AppStrings.ResourceStrings.FIXED(), AppStrings.ResourceStrings.RestString());
            Fixed = EniFileWriter.ParseBoolean(sVal);

            sVal = xmlReader.GetAttribute(AppStrings.ResourceStrings.DEFAULT(), AppStrings.ResourceStrings.RestString());
            Default = EniFileWriter.ParseBoolean(sVal);

            // SelectSingleNode looks for the child element relative to the navigator's current
            // node, which must therefore be the property element.
            System.Xml.XPath.XPathNavigator node = xmlReader.SelectSingleNode(AppStrings.ResourceStrings.DESCRIPTION());
            if (node != null)
            {
                Description = node.Value;
            }

            node = xmlReader.SelectSingleNode(AppStrings.ResourceStrings.MIN());
            if (node != null)
            {
                Min = node.Value;
            }

            node = xmlReader.SelectSingleNode(AppStrings.ResourceStrings.MAX());
            if (node != null)
            {
                Max = node.Value;
            }

            node = xmlReader.SelectSingleNode(AppStrings.ResourceStrings.VALUE());
            if (node != null)
            {
                sVal = node.GetAttribute(AppStrings.ResourceStrings.TYPE(), AppStrings.ResourceStrings.RestString());
                // Without a type attribute, DataType keeps its previous value.
                if (!string.IsNullOrEmpty(sVal))
                {
                    // Parse decides only from the text, not from the current DataType it is called
                    // on.
                    DataType = DataType.Parse(sVal);
                }

                // The element's string value is taken as is, with no check against DataType, Min
                // or Max.
                sVal = node.Value;
                Value = sVal;
            }
        }
    }

    /// <summary>
    /// Converts the property enums to and from the strings used as group keys and XML type names.
    /// </summary>
    public static class EcEmiManagerHelper
    {
        /// <summary>
        /// The key of the property in its group.
        /// </summary>
        public static string ToStr(this EcEmiProperty.EPropertyName name)
        {
            // The key is the enum member's name; for example, CycleTime gives the text CycleTime,
            // so renaming a member changes the key.
            return name.ToString();
        }

        public static string GetName(this EcEmiProperty.EDataType input)
        {
            // Any value other than EBoolean or EUint32, including EString, maps to the string type
            // name.
            switch (input)
            {
                case EcEmiProperty.EDataType.EBoolean:
                    return AppStrings.ResourceStrings.BOOLEAN();

                case EcEmiProperty.EDataType.EUint32:
                    return AppStrings.ResourceStrings.UINT32();

                default:
                    return AppStrings.ResourceStrings.STRING();
            }
        }

        public static EcEmiProperty.EDataType Parse(this EcEmiProperty.EDataType input, string value)
        {
            // Comparison is exact and case-sensitive; unrecognised text or null yields EString,
            // matching the default in GetName.
            if (value == AppStrings.ResourceStrings.BOOLEAN())
            { 
                return EcEmiProperty.EDataType.EBoolean;
            }

            if (value == AppStrings.ResourceStrings.UINT32())
            {
                return EcEmiProperty.EDataType.EUint32;
            }

            return EcEmiProperty.EDataType.EString;
        }

    }
}
