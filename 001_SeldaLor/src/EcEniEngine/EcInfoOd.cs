using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace EcEniEngine
{
    /// <summary>
    /// An object dictionary as a description file gives it: its data types by name and its objects
    /// by index.
    /// </summary>
    public class EcInfoOd
    {
        public EcInfoOdDataTypeMap DataTypes { get; private set; }

        /// <summary>
        /// Sorted by object index.
        /// </summary>
        public SortedDictionary<uint, EcInfoOdObject> Objects { get; private set; }

        public EcInfoOd()
        {
            this.DataTypes = new EcInfoOdDataTypeMap();
            this.Objects = new SortedDictionary<uint, EcInfoOdObject>();
        }

        /// <summary>
        /// Reads the DataTypes/DataType and Objects/Object children of a dictionary node. A data
        /// type's kind follows its children: ArrayInfo makes an array, EnumInfo an enum, SubItem
        /// a complex type, none of these a simple type. A profile node holding a Dictionary is read
        /// through that Dictionary. False when there is no node to read.
        /// </summary>
        public bool DeserializeXml(EcSerializationInfo serInfo, XPathNavigator dictionaryNode)
        {
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && dictionaryNode != null, "EcInfoOd.DeserializeXml: Invalid 'serInfo' or 'dictionaryNode' argument.")) return false;

            dictionaryNode = dictionaryNode.SelectSingleNode("Dictionary") ?? dictionaryNode;

            XPathNodeIterator dataTypes = dictionaryNode.Select("DataTypes/DataType");
            while (dataTypes.MoveNext())
            {
                XPathNavigator node = dataTypes.Current;
                EcInfoOdDataType dataType;
                if (node.SelectSingleNode("ArrayInfo") != null)
                    dataType = new EcInfoOdDataTypeArray(this);
                else if (node.SelectSingleNode("EnumInfo") != null)
                    dataType = new EcInfoOdDataTypeEnum(this);
                else if (node.SelectSingleNode("SubItem") != null)
                    dataType = new EcInfoOdDataTypeComplex(this);
                else
                    dataType = new EcInfoOdDataTypeSimple(this);
                dataType.DeserializeXml(serInfo, node);
                // A repeated name keeps the first type.
                if (dataType.Name != null && !this.DataTypes.ContainsKey(dataType.Name))
                {
                    this.DataTypes.Add(dataType.Name, dataType);
                }
            }

            XPathNodeIterator objects = dictionaryNode.Select("Objects/Object");
            while (objects.MoveNext())
            {
                var obj = new EcInfoOdObject(this);
                obj.DeserializeXml(serInfo, objects.Current);
                if (!this.Objects.ContainsKey(obj.Index))
                {
                    this.Objects.Add(obj.Index, obj);
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the dictionary as a device profile (DeviceProfile/Dictionary with its data types
        /// and objects), the form DeserializeXml reads.
        /// </summary>
        public void SerializeXml(XmlWriter writer)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, "EcInfoOd.SerializeXml: Invalid 'writer' argument.")) return;

            writer.WriteStartElement("DeviceProfile");
            writer.WriteStartElement("Dictionary");
            writer.WriteStartElement("DataTypes");
            foreach (EcInfoOdDataType dataType in this.DataTypes.Entries)
            {
                dataType.SerializeToXml(writer);
            }
            writer.WriteEndElement();
            writer.WriteStartElement("Objects");
            foreach (EcInfoOdObject obj in this.Objects.Values)
            {
                obj.SerializeXml(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// One object of an object dictionary; its type is looked up by TypeName in the data types of
    /// the parent dictionary.
    /// </summary>
    public class EcInfoOdObject
    {
        public EcInfoOd Parent { get; private set; }
        public uint Index { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
        public uint BitSize { get; set; }
        public EcInfoOdObjectInfo Info { get; set; }
        public EcInfoOdFlags Flags { get; set; }
        public bool DependOnSlot { get; set; }
        public bool DependOnSlotGroup { get; set; }
        public bool OverwrittenByModule { get; set; }

        public EcInfoOdObject(EcInfoOd parent)
        {
            this.Parent = parent;
        }

        /// <summary>
        /// Index, Name, Type and BitSize are required; Info and Flags are optional. The Index
        /// element may carry DependOnSlot.
        /// </summary>
        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator objectNode)
        {
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && objectNode != null, "EcInfoOdObject.DeserializeXml: Invalid 'serInfo' or 'objectNode' argument.")) return;

            XPathNavigator node = objectNode.SelectSingleNode("Index");
            this.Index = EcXmlUtility.ParseHexUInt32(serInfo, node);
            if (node != null)
            {
                this.DependOnSlot = EcXmlUtility.ParseBoolean(node.GetAttribute("DependOnSlot", string.Empty));
                this.DependOnSlotGroup = EcXmlUtility.ParseBoolean(node.GetAttribute("DependOnSlotGroup", string.Empty));
                this.OverwrittenByModule = EcXmlUtility.ParseBoolean(node.GetAttribute("OverwrittenByModule", string.Empty));
            }

            node = objectNode.SelectSingleNode("Name");
            if (node != null) this.Name = node.Value;

            node = objectNode.SelectSingleNode("Type");
            if (node != null) this.TypeName = node.Value;

            node = objectNode.SelectSingleNode("BitSize");
            this.BitSize = EcXmlUtility.ParseUint(serInfo, node);

            node = objectNode.SelectSingleNode("Info");
            if (node != null)
            {
                this.Info = new EcInfoOdObjectInfo();
                this.Info.DeserializeXml(serInfo, node);
            }

            node = objectNode.SelectSingleNode("Flags");
            if (node != null)
            {
                this.Flags = new EcInfoOdFlags();
                this.Flags.DeserializeXml(serInfo, node);
            }
        }

        /// <summary>
        /// Writes the object in the form DeserializeXml reads.
        /// </summary>
        public void SerializeXml(XmlWriter writer)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, "EcInfoOdObject.SerializeXml: Invalid 'writer' argument.")) return;

            writer.WriteStartElement("Object");
            writer.WriteStartElement("Index");
            if (this.DependOnSlot)
                writer.WriteAttributeString("DependOnSlot", "true");
            if (this.DependOnSlotGroup)
                writer.WriteAttributeString("DependOnSlotGroup", "true");
            if (this.OverwrittenByModule)
                writer.WriteAttributeString("OverwrittenByModule", "true");
            writer.WriteValue(string.Format("#x{0:X4}", this.Index));
            writer.WriteEndElement();
            if (this.Name != null)
                writer.WriteElementString("Name", this.Name);
            if (this.TypeName != null)
                writer.WriteElementString("Type", this.TypeName);
            writer.WriteElementString("BitSize", this.BitSize.ToString());
            if (this.Info != null)
                this.Info.SerializeToXml(writer);
            if (this.Flags != null)
                this.Flags.SerializeToXml(writer);
            writer.WriteEndElement();
        }

        public override string ToString() { return Name; }
    }

    public enum EcInfoOdAccessFlags
    {
        ERo,
        ERw,
        EWo
    }

    /// <summary>
    /// The states in which an access is allowed; ENoRestrictions (zero) allows it in every state.
    /// </summary>
    public enum EcInfoOdAccessRestrictions
    {
        ENoRestrictions,
        EPreOp,
        ESafeOp,
        EOp,
        EPreOpSafeOp,
        EPreOpOp,
        ESafeOpOp
    }

    public enum EcInfoOdCategory
    {
        EMandatory,
        EOptional,
        EConditional
    }

    public enum EcInfoOdPdoMapping
    {
        ENone,
        ERxPdo,
        ETxPdo,
        ETxOrRxPdo
    }

    /// <summary>
    /// Whether an object may be mapped into safety process data.
    /// </summary>
    public enum EcInfoOdSafetyMapping
    {
        NotSet,
        Allowed,
        Forbidden,
        SrcMappingOnly,
        xSRCForbidden
    }

    /// <summary>
    /// How an object is accessed by SDO: as a whole (complete access) or sub index by sub index.
    /// </summary>
    public enum EcInfoOdSdoAccess
    {
        NotSet,
        Single,
        Array
    }

    /// <summary>
    /// The texts of the object flags in description files. Parse gives the passed default for a
    /// text it does not know.
    /// </summary>
    public static class EcInfoOdFlagsHelper
    {
        private static readonly string[] AccessFlagNames = { "ro", "rw", "wo" };
        private static readonly string[] RestrictionNames = { "", "PreOP", "SafeOP", "OP", "PreOP_SafeOP", "PreOP_OP", "SafeOP_OP" };
        private static readonly string[] CategoryNames = { "m", "o", "c" };
        private static readonly string[] PdoMappingNames = { "", "R", "T", "RT" };

        private static int Find(string[] names, string text)
        {
            if (text == null)
                return -1;
            return Array.FindIndex(names, n => n.Length > 0 && n.Equals(text.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public static string GetName(EcInfoOdAccessFlags input) { return AccessFlagNames[(int)input]; }
        public static string GetName(EcInfoOdAccessRestrictions input) { return RestrictionNames[(int)input]; }
        public static string GetName(EcInfoOdCategory input) { return CategoryNames[(int)input]; }
        public static string GetName(EcInfoOdPdoMapping input) { return PdoMappingNames[(int)input]; }

        public static EcInfoOdAccessFlags Parse(EcInfoOdAccessFlags input, string text)
        {
            int i = Find(AccessFlagNames, text);
            return i < 0 ? input : (EcInfoOdAccessFlags)i;
        }

        public static EcInfoOdAccessRestrictions Parse(EcInfoOdAccessRestrictions input, string text)
        {
            int i = Find(RestrictionNames, text);
            return i < 0 ? input : (EcInfoOdAccessRestrictions)i;
        }

        public static EcInfoOdCategory Parse(EcInfoOdCategory input, string text)
        {
            int i = Find(CategoryNames, text);
            return i < 0 ? input : (EcInfoOdCategory)i;
        }

        /// <summary>
        /// "TR" is read as "RT".
        /// </summary>
        public static EcInfoOdPdoMapping Parse(EcInfoOdPdoMapping input, string text)
        {
            if (text != null && text.Trim().Equals("TR", StringComparison.OrdinalIgnoreCase))
                return EcInfoOdPdoMapping.ETxOrRxPdo;
            int i = Find(PdoMappingNames, text);
            return i < 0 ? input : (EcInfoOdPdoMapping)i;
        }
    }
}
