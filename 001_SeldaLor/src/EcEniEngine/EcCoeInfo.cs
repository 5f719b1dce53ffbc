/*
 * Reads and writes the XML description of object dictionary metadata: access and mapping flags,
 * name and value properties, object sub items, and data types in plain, array and enum form, plus
 * the members of a structured type. Each class pairs a DeserializeXml, which finds named child
 * elements through an XPathNavigator, with a SerializeToXml, which writes the same element names
 * through an XmlWriter. The array and enum types call the static reader of the plain type first
 * for Name, BitSize and Properties, then read their own extra children. Two sorted dictionary
 * classes hold data types by string key and structured-type members by numeric key.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;

namespace EcEniEngine
{
    /// <summary>
    /// Holds the flag set of an object or member. Apart from Access, every field is nullable, so
    /// null means the element was absent from the XML and the writer leaves it out; a null Access
    /// is skipped the same way. DeserializeXml does not call InitDefaults, so values missing from
    /// the XML stay null.
    /// </summary>
    public class EcInfoOdFlags
    {
        private EcInfoOdAccess access;
        private EcInfoOdCategory? category = null;
        private EcInfoOdPdoMapping? pdoMapping = null;
        private uint? attribute = null;
        private bool? backup = null;
        private bool? setting = null;

        public EcInfoOdAccess Access { get { return this.access; } set { this.access = value; } }
        public EcInfoOdCategory? Category { get { return this.category; } set { this.category = value; } }
        public EcInfoOdPdoMapping? PdoMapping { get { return this.pdoMapping; } set { this.pdoMapping = value; } }
        public uint? Attribute { get { return this.attribute; } set { this.attribute = value; } }
        public bool? Backup { get { return this.backup; } set { this.backup = value; } }
        public bool? Setting { get { return this.setting; } set { this.setting = value; } }
        /// <summary>
        /// SafetyMapping and SdoAccess are auto-properties that neither DeserializeXml nor
        /// SerializeToXml below reads or writes.
        /// </summary>
        public EcInfoOdSafetyMapping? SafetyMapping { get; set; }
        public EcInfoOdSdoAccess? SdoAccess { get; set; }

        /// <summary>
        /// Replaces Access with a fresh EcInfoOdAccess and sets Category and PdoMapping; Attribute,
        /// Backup and Setting keep whatever values they had.
        /// </summary>
        public void InitDefaults()
        {
            this.Access = new EcInfoOdAccess();
            this.Category = EcInfoOdCategory.EOptional;
            this.PdoMapping = EcInfoOdPdoMapping.ENone;
        }

        /// <summary>
        /// Reads each known child of the Flags node on its own. A missing child leaves the matching
        /// property unchanged rather than resetting it, so values set earlier survive. Children are
        /// found by name, so their order in the XML does not matter.
        /// </summary>
        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator flagsNode)
        {
            // Like most readers and writers here, the method returns at once, with nothing read,
            // when AssertArgument returns true for this check of the arguments.
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && flagsNode != null, "EcInfoFlags.DeserializeXml: Invalid 'serInfo' or 'flagsNode' argument.")) return;

            XPathNavigator flagsChild = flagsNode.SelectSingleNode("Access");
            if (flagsChild != null)
            {
                // A new access object replaces any existing one, so restrictions from an earlier
                // value are dropped. ERo is passed to Parse along with the element text, and its
                // type selects the enum that is parsed.
                this.Access = new EcInfoOdAccess();
                this.Access.AccessFlags = EcInfoOdFlagsHelper.Parse(EcInfoOdAccessFlags.ERo, flagsChild.Value);

                // GetAttribute returns the String.Empty passed in when OpR is missing, so an
                // absent or empty attribute leaves ReadRestrictions as the new access object set
                // it.
                String accR = flagsChild.GetAttribute("OpR", String.Empty);
                if (accR != String.Empty)
                {
                    this.Access.ReadRestrictions = EcInfoOdFlagsHelper.Parse(EcInfoOdAccessRestrictions.ENoRestrictions, accR);
                }

                String accW = flagsChild.GetAttribute("OpW", String.Empty);
                if (accW != String.Empty)
                {
                    this.Access.WriteRestrictions = EcInfoOdFlagsHelper.Parse(EcInfoOdAccessRestrictions.ENoRestrictions, accW);
                }
            }

            flagsChild = flagsNode.SelectSingleNode("Category");
            if (flagsChild != null)
            {
                this.Category = EcInfoOdFlagsHelper.Parse(EcInfoOdCategory.EOptional, flagsChild.Value);
            }

            flagsChild = flagsNode.SelectSingleNode("PdoMapping");
            if (flagsChild != null)
            {
                this.PdoMapping = EcInfoOdFlagsHelper.Parse(EcInfoOdPdoMapping.ENone, flagsChild.Value);
            }

            flagsChild = flagsNode.SelectSingleNode("Attribute");
            if (flagsChild != null)
            {
                // Attribute goes through ParseHexInt, which takes the navigator itself rather than
                // its text.
                this.Attribute = EcXmlUtility.ParseHexInt(serInfo, flagsChild);
            }

            flagsChild = flagsNode.SelectSingleNode("Backup");
            if (flagsChild != null)
            {
                this.Backup = EcXmlUtility.ParseBoolean(serInfo, flagsChild.Value);
            }

            flagsChild = flagsNode.SelectSingleNode("Setting");
            if (flagsChild != null)
            {
                this.Setting = EcXmlUtility.ParseBoolean(serInfo, flagsChild.Value);
            }
        }

        /// <summary>
        /// Writes one Flags element whose children come in the order Access, Category, PdoMapping,
        /// Attribute, Backup, Setting, leaving out each one that is null. The reader finds children
        /// by name, so this order is not needed to read them back.
        /// </summary>
        public void SerializeToXml(XmlWriter writer)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, "EcInfoFlags.SerializeToXml: Invalid 'writer' argument.")) return;

            writer.WriteStartElement("Flags");

            if (this.Access != null)
            {
                writer.WriteStartElement("Access");
                // The attributes must be written before the element's text, because XmlWriter
                // cannot add attributes once content has been written. Restrictions equal to
                // ENoRestrictions are left out, and on reading a missing attribute is simply not
                // parsed.
                if (this.Access.ReadRestrictions != EcInfoOdAccessRestrictions.ENoRestrictions)
                {
                    writer.WriteAttributeString("OpR", EcInfoOdFlagsHelper.GetName(this.Access.ReadRestrictions));
                }
                if (this.Access.WriteRestrictions != EcInfoOdAccessRestrictions.ENoRestrictions)
                {
                    writer.WriteAttributeString("OpW", EcInfoOdFlagsHelper.GetName(this.Access.WriteRestrictions));
                }
                writer.WriteValue(EcInfoOdFlagsHelper.GetName(this.Access.AccessFlags));
                writer.WriteEndElement();
            }

            if (this.Category != null)
            {
                writer.WriteElementString("Category", EcInfoOdFlagsHelper.GetName(this.Category.Value));
            }

            if (this.PdoMapping != null)
            {
                // ENone is not written. A reader that starts from InitDefaults therefore gets
                // ENone back when the element is absent, while plain DeserializeXml leaves
                // PdoMapping null.
                if (this.PdoMapping != EcInfoOdPdoMapping.ENone)
                {
                    writer.WriteElementString("PdoMapping", EcInfoOdFlagsHelper.GetName(this.PdoMapping.Value));
                }
            }

            if (this.Attribute != null)
            {
                writer.WriteElementString("Attribute", this.Attribute.ToString());
            }

            if (this.Backup != null)
            {
                // Booleans are written as the lowercase literals true and false, not through
                // bool.ToString, which would give True or False.
                writer.WriteElementString("Backup", this.Backup == true ? "true" : "false");
            }

            if (this.Setting != null)
            {
                writer.WriteElementString("Setting", this.Setting == true ? "true" : "false");
            }

            writer.WriteEndElement();
        }
    }


    /// <summary>
    /// A named property with optional value and description text, stored in a Property element.
    /// </summary>
    public class EcInfoOdProperty
    {
        private String name;
        private String value;
        private String desc;

        public String Name { get { return this.name; } set { this.name = value; } }
        public String Value { get { return this.value; } set { this.value = value; } }
        public String Desc { get { return this.desc; } set { this.desc = value; } }

        public override string ToString() { return Name; }

        /// <summary>
        /// Appends one new property per iterator node to the caller's list. The list is not
        /// cleared, so reading the same nodes twice doubles the entries. A null iterator adds
        /// nothing.
        /// </summary>
        internal static void DeserializeXml(EcSerializationInfo serInfo, List<EcInfoOdProperty> properties, XPathNodeIterator propertyIter)
        {
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && properties != null, "EcInfoDataTypes.DeserializeXmlProperties: Invalid 'serInfo' or 'properties' argument.")) return;

            if (propertyIter == null) return;
            while (propertyIter.MoveNext())
            {
                EcInfoOdProperty ep = new EcInfoOdProperty();
                ep.DeserializeXml(serInfo, propertyIter.Current);
                properties.Add(ep);
            }
        }

        private void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator propertyNode)
        {
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && propertyNode != null, "EcInfoDataTypes.EcInfoDataTypes.DeserializeXmlProperty: Invalid 'serInfo' or 'propertyNode' argument.")) return;

            // A Name child is expected. Without one, child is null and reading Value throws a
            // NullReferenceException. Value and Desc are optional and stay null when missing.
            XPathNavigator child = propertyNode.SelectSingleNode("Name");
            this.Name = child.Value;

            child = propertyNode.SelectSingleNode("Value");
            if (child != null) this.Value = child.Value;

            child = propertyNode.SelectSingleNode("Desc");
            if (child != null) this.Desc = child.Value;
        }

        public void SerializeToXml(XmlWriter writer)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, "EcInfoDataTypes.SerializeToXml: Invalid 'writer' argument.")) return;

            // Name is always written, and Value and Desc only when non-null, matching the optional
            // reads above. A null Value therefore reads back as null.
            writer.WriteStartElement("Property");
            writer.WriteElementString("Name", this.Name);
            if (this.Value != null) writer.WriteElementString("Value", this.Value);
            if (this.Desc != null) writer.WriteElementString("Desc", this.Desc);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// A named sub item of an object, whose details sit in a nested Info element. Parent is set by
    /// the constructor, and its private setter keeps outside code from changing it.
    /// </summary>
    public class EcInfoOdSubItem
    {
        private EcInfoOdObjectInfo parent;
        private String name;
        private EcInfoOdObjectInfo info;

        public EcInfoOdObjectInfo Parent { get { return this.parent; } private set { this.parent = value; } }
        public String Name { get { return this.name; } set { this.name = value; } }
        public EcInfoOdObjectInfo Info { get { return this.info; } set { this.info = value; } }

        public EcInfoOdSubItem(EcInfoOdObjectInfo parent) { this.Parent = parent; }

        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator subitemNode)
        {
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && subitemNode != null, "EcInfoOdSubItem.DeserializeXml: Invalid 'serInfo' or 'subitemNode' argument.")) return;

            XPathNavigator nameNav = subitemNode.SelectSingleNode("Name");
            this.Name = nameNav.Value;

            XPathNavigator objInfoNav = subitemNode.SelectSingleNode("Info");
            // Info is always replaced by a new object before reading, so any earlier Info is
            // discarded.
            this.Info = new EcInfoOdObjectInfo();
            this.Info.DeserializeXml(serInfo, objInfoNav);
        }

        public void SerializeToXml(XmlWriter writer)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, "EcInfoOdSubItem.SerializeToXml: Invalid 'writer' argument.")) return;

            writer.WriteStartElement("SubItem");
            writer.WriteElementString("Name", this.Name);
            // Info writes its own element inside SubItem after Name. A null Info gives a SubItem
            // that holds only a Name.
            if (this.Info != null)
            {
                this.Info.SerializeToXml(writer);
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Base of the data types here. It holds the owning dictionary, name and bit size, plus a
    /// property list that the constructor creates. Because the Properties setter is private and is
    /// only called there, Properties is never null on a constructed instance and keeps the same
    /// list for the object's life.
    /// </summary>
    public abstract class EcInfoOdDataType
    {
        private EcInfoOd od;
        private String name;
        private UInt32 bitSize;
        private List<EcInfoOdProperty> properties;

        public EcInfoOd Od { get { return this.od; } set { this.od = value; } }
        public String Name { get { return this.name; } set { this.name = value; } }
        public UInt32 BitSize { get { return this.bitSize; } set { this.bitSize = value; } }
        public List<EcInfoOdProperty> Properties { get { return this.properties; } private set { this.properties = value; } }

        protected EcInfoOdDataType(EcInfoOd od)
        {
            this.Od = od;
            this.Properties = new List<EcInfoOdProperty>();
        }

        public override string ToString() { return Name; }

        /// <summary>
        /// The base reader and writer do nothing. The plain, array and enum subclasses below
        /// override both with their own element layout.
        /// </summary>
        public virtual void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator dtNode)
        {
        }

        public virtual void SerializeToXml(XmlWriter writer)
        {
        }
    }


    public class EcInfoOdDataTypeSimple : EcInfoOdDataType
    {
        public EcInfoOdDataTypeSimple(EcInfoOd od) : base(od) { }

        /// <summary>
        /// Static so that the array and enum types can run it on themselves. It fills Name, BitSize
        /// and Properties of whichever data type is passed in. Name and BitSize children are
        /// expected, and properties are appended to the existing list rather than replacing it.
        /// </summary>
        public static void DeserializeXml(EcSerializationInfo serInfo, EcInfoOdDataType dt, XPathNavigator dtNode)
        {
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && dt != null && dtNode != null, "EcInfoDataTypeSimple.DeserializeXml: Invalid 'serInfo', 'dt' or 'dtNode' argument.")) return;

            XPathNavigator child = dtNode.SelectSingleNode("Name");
            dt.Name = child.Value;

            child = dtNode.SelectSingleNode("BitSize");
            dt.BitSize = EcXmlUtility.ParseUint(serInfo, child);

            // Properties are selected both as direct Property children of the DataType node and
            // inside the Properties element that SerializeProperties writes, so a file written by
            // this class reads its properties back.
            XPathNodeIterator propertyIter = dtNode.Select("Property | Properties/Property");
            EcInfoOdProperty.DeserializeXml(serInfo, dt.Properties, propertyIter);
        }

        /// <summary>
        /// Delegates to the static reader with this instance, so the plain type reads exactly the
        /// shared fields and nothing more.
        /// </summary>
        public override void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator dtNode)
        {
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && dtNode != null, "EcInfoDataTypeSimple.DeserializeXml: Invalid 'serInfo' or 'dtNode' argument.")) return;

            EcInfoOdDataTypeSimple.DeserializeXml(serInfo, this, dtNode);
        }

        public override void SerializeToXml(XmlWriter writer)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, "EcInfoDataTypes.SerializeToXml: Invalid 'writer' argument.")) return;

            // Writes Name, then BitSize in decimal text, then the Properties block.
            writer.WriteStartElement("DataType");
            writer.WriteElementString("Name", this.Name);
            writer.WriteElementString("BitSize", this.BitSize.ToString());
            SerializeProperties(writer, this.Properties);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Wraps the properties in a Properties element only when the list has entries, so an empty
        /// list writes nothing. Null entries are skipped but still counted, so a list holding only
        /// nulls writes an empty Properties element.
        /// </summary>
        public static void SerializeProperties(XmlWriter writer, List<EcInfoOdProperty> properties)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null && properties != null, "EcInfoDataTypeSimple.SerializeProperties: Invalid 'properties' or 'writer' argument.")) return;

            if (properties.Count > 0) writer.WriteStartElement("Properties");
            foreach (EcInfoOdProperty p in properties)
            {
                if (p != null)
                {
                    p.SerializeToXml(writer);
                }
            }
            if (properties.Count > 0) writer.WriteEndElement();
        }
    }

    /// <summary>
    /// One array dimension: its lower bound and element count, each parsed as an unsigned integer
    /// and written back as decimal text.
    /// </summary>
    public class EcInfoOdDataTypeArrayInfo
    {
        private UInt32 lbound;
        private UInt32 elements;

        public UInt32 LBound { get { return this.lbound; } set { this.lbound = value; } }
        public UInt32 Elements { get { return this.elements; } set { this.elements = value; } }

        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator aiNode)
        {
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && aiNode != null, "EcInfoOdDataTypeArrayInfo.DeserializeXml: Invalid 'serInfo' or 'aiNode' argument.")) return;

            XPathNavigator lbNav = aiNode.SelectSingleNode("LBound");
            this.LBound = EcXmlUtility.ParseUint(serInfo, lbNav);

            XPathNavigator elemNav = aiNode.SelectSingleNode("Elements");
            this.Elements = EcXmlUtility.ParseUint(serInfo, elemNav);
        }

        public void SerializeToXml(XmlWriter writer)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, "EcInfoOdDataTypeArray.SerializeToXml: Invalid 'writer' argument.")) return;

            writer.WriteStartElement("ArrayInfo");
            writer.WriteElementString("LBound", this.LBound.ToString());
            writer.WriteElementString("Elements", this.Elements.ToString());
            writer.WriteEndElement();
        }
    }

    public class EcInfoOdDataTypeArray : EcInfoOdDataType
    {
        private String baseTypeName;
        private EcInfoOdDataTypeArrayInfo[] dim;

        public String BaseTypeName { get { return this.baseTypeName; } set { this.baseTypeName = value; } }
        public EcInfoOdDataTypeArrayInfo[] Dim { get { return this.dim; } protected set { this.dim = value; } }

        /// <summary>
        /// Starts with one default dimension, so Dim already has an entry before any XML is read.
        /// </summary>
        public EcInfoOdDataTypeArray(EcInfoOd od) : base(od)
        {
            this.Dim = new EcInfoOdDataTypeArrayInfo[1];
            this.Dim[0] = new EcInfoOdDataTypeArrayInfo();
        }

        public override void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator dtNode)
        {
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && dtNode != null, "EcInfoOdDataTypeArray.DeserializeXml: Invalid 'serInfo' or 'dtNode' argument.")) return;

            // The shared static reader fills Name, BitSize and Properties first; the array's own
            // BaseType and ArrayInfo children are read after it.
            EcInfoOdDataTypeSimple.DeserializeXml(serInfo, this, dtNode);
            XPathNavigator child = dtNode.SelectSingleNode("BaseType");
            if (child == null)
            {
                // Without a BaseType, the error is reported and reading stops here. Dim keeps what
                // it held before, by default the single entry from the constructor, while Name,
                // BitSize and Properties are already filled.
                EcXmlUtility.ReportEsiError(serInfo, dtNode, String.Format("No baseTypeName given for array datatype '{0}'", this.Name));
                return;
            }
            this.BaseTypeName = child.Value;

            XPathNodeIterator ai = dtNode.Select("ArrayInfo");
            // Count is taken before MoveNext, so the array has one slot per ArrayInfo child and is
            // filled in document order. For example, two ArrayInfo elements give a Dim of length 2
            // with the first at index 0. No ArrayInfo elements give an empty Dim, which replaces
            // the default entry.
            this.Dim = new EcInfoOdDataTypeArrayInfo[ai.Count];
            int i = 0;
            while (ai.MoveNext())
            {
                EcInfoOdDataTypeArrayInfo arrayInfo = new EcInfoOdDataTypeArrayInfo();
                arrayInfo.DeserializeXml(serInfo, ai.Current);
                this.Dim[i] = arrayInfo;
                ++i;
            }
        }

        public override void SerializeToXml(XmlWriter writer)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, "EcInfoDataTypes.SerializeToXml: Invalid 'writer' argument.")) return;

            // Writes Name, an optional BaseType, BitSize, one ArrayInfo per dimension, then
            // Properties. A null BaseTypeName is left out, and the reader reports that as an
            // error.
            writer.WriteStartElement("DataType");
            writer.WriteElementString("Name", this.Name);
            if (this.BaseTypeName != null) writer.WriteElementString("BaseType", this.BaseTypeName);
            writer.WriteElementString("BitSize", this.BitSize.ToString());
            if (this.Dim != null)
            {
                foreach (EcInfoOdDataTypeArrayInfo ai in this.Dim)
                {
                    ai.SerializeToXml(writer);
                }
            }
            EcInfoOdDataTypeSimple.SerializeProperties(writer, this.Properties);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Data types keyed by string in a SortedDictionary, so enumeration runs in key order under the
    /// default string comparer. The key is whatever string the caller adds the type under; nothing
    /// here takes it from the type's Name.
    /// </summary>
    public class EcInfoOdDataTypeMap : SortedDictionary<String, EcInfoOdDataType>
    {
        public EcInfoOdDataTypeMap() { }
        /// <summary>
        /// Copies the key and value pairs into a new map. The data type objects are shared with the
        /// source map, not cloned.
        /// </summary>
        public EcInfoOdDataTypeMap(EcInfoOdDataTypeMap copy) : base(copy) { }

        /// <summary>The data types, ordered by name.</summary>
        public IEnumerable<EcInfoOdDataType> Entries { get { return this.Values; } }
    }

    /// <summary>
    /// One named constant of an enum type. Text and Enum are public fields rather than properties.
    /// </summary>
    public class EcInfoOdDataTypeEnumConstant
    {
        public String Text;
        public int Enum;
        public override string ToString() { return Text; }

        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator eiNode)
        {
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && eiNode != null, "EcInfoDataTypeEnum.DeserializeXmlEnumInfo: Invalid 'serInfo' or 'eiNode' argument.")) return;

            // A Text child is expected; without one, ei is null and reading Value throws. Enum is
            // then parsed by ParseInt from the navigator.
            XPathNavigator ei = eiNode.SelectSingleNode("Text");
            this.Text = ei.Value;

            ei = eiNode.SelectSingleNode("Enum");
            this.Enum = EcXmlUtility.ParseInt(serInfo, ei);
        }

        public void SerializeToXml(XmlWriter writer)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, "EcInfoOdDataTypeEnum.SerializeToXml: Invalid 'writer' argument.")) return;

            writer.WriteStartElement("EnumInfo");
            writer.WriteElementString("Text", this.Text);
            writer.WriteElementString("Enum", this.Enum.ToString());
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Enum data type: the shared fields, an optional base type name, and the constants in document
    /// order.
    /// </summary>
    public class EcInfoOdDataTypeEnum : EcInfoOdDataType
    {
        private String baseTypeName;
        private List<EcInfoOdDataTypeEnumConstant> enumInfos;

        public String BaseTypeName { get { return this.baseTypeName; } set { this.baseTypeName = value; } }
        public List<EcInfoOdDataTypeEnumConstant> Constants { get { return this.enumInfos; } private set { this.enumInfos = value; } }

        public EcInfoOdDataTypeEnum(EcInfoOd od) : base(od)
        {
            this.Constants = new List<EcInfoOdDataTypeEnumConstant>();
        }

        public override void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator dtNode)
        {
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && dtNode != null, "EcInfoDataTypeEnum.DeserializeXml: Invalid 'serInfo' or 'dtNode' argument.")) return;

            EcInfoOdDataTypeSimple.DeserializeXml(serInfo, this, dtNode);
            XPathNavigator baseNode = dtNode.SelectSingleNode("BaseType");
            // BaseType is optional here, unlike the array type, which reports its absence as an
            // error.
            if (baseNode != null) this.BaseTypeName = baseNode.Value;

            // Each EnumInfo child adds one constant to the end of Constants, which is not cleared
            // first.
            XPathNodeIterator eii = dtNode.Select("EnumInfo");
            while (eii.MoveNext())
            {
                EcInfoOdDataTypeEnumConstant enumInfo = new EcInfoOdDataTypeEnumConstant();
                enumInfo.DeserializeXml(serInfo, eii.Current);
                this.Constants.Add(enumInfo);
            }
        }

        public override void SerializeToXml(XmlWriter writer)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, "EcInfoDataTypes.SerializeToXml: Invalid 'writer' argument.")) return;

            // Writes Name, an optional BaseType, BitSize, one EnumInfo per constant, then
            // Properties.
            writer.WriteStartElement("DataType");
            writer.WriteElementString("Name", this.Name);
            if (this.BaseTypeName != null) writer.WriteElementString("BaseType", this.BaseTypeName);
            writer.WriteElementString("BitSize", this.BitSize.ToString());
            foreach (EcInfoOdDataTypeEnumConstant ei in this.Constants)
            {
                ei.SerializeToXml(writer);
            }
            EcInfoOdDataTypeSimple.SerializeProperties(writer, this.Properties);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Member of a structured data type, placed by BitOffs and described by its name, type name and
    /// optional flags. The reader sets only TypeName from the file; Type and Data are left for
    /// other code to fill.
    /// </summary>
    public class EcInfoOdDataTypeSubItem
    {
        private EcInfoOdDataTypeComplex parent;
        private UInt32? subIndex;
        private String name;
        private EcInfoOdDataType type;
        private String typeName;
        private UInt32 bitSize;
        private UInt32 bitOffs;
        private EcInfoOdFlags flags;
        private byte[] data;

        public EcInfoOdDataTypeComplex Parent { get { return this.parent; } set { this.parent = value; } }
        public UInt32? SubIndex { get { return this.subIndex; } set { this.subIndex = value; } }
        public String Name { get { return this.name; } set { this.name = value; } }
        public EcInfoOdDataType Type { get { return this.type; } set { this.type = value; } }
        public String TypeName { get { return this.typeName; } set { this.typeName = value; } }
        public UInt32 BitSize { get { return this.bitSize; } set { this.bitSize = value; } }
        public UInt32 BitOffs { get { return this.bitOffs; } set { this.bitOffs = value; } }
        public EcInfoOdFlags Flags { get { return this.flags; } set { this.flags = value; } }
        public byte[] Data { get { return this.data; } set { this.data = value; } }

        public EcInfoOdDataTypeSubItem(EcInfoOdDataTypeComplex dt) { this.Parent = dt; }

        public override string ToString() { return Name; }

        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator subitemNode)
        {
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && subitemNode != null, "EcInfoOdDataTypeSubItem.Defseralize: Invalid 'serInfo' or 'subitemNode' argument.")) return;

            // SubIdx is optional and parsed as hex. When it is absent, SubIndex stays null and the
            // writer leaves it out.
            XPathNavigator node = subitemNode.SelectSingleNode("SubIdx");
            if (node != null)
            {
                this.SubIndex = EcXmlUtility.ParseHexInt(serInfo, node);
            }

            node = subitemNode.SelectSingleNode("Name");
            this.Name = node.Value;

            node = subitemNode.SelectSingleNode("Type");
            this.TypeName = node.Value;

            node = subitemNode.SelectSingleNode("BitSize");
            // BitSize is optional on read and stays 0 when missing, but the writer always emits
            // it, so reading and then writing turns an absent BitSize into an explicit 0.
            if (node != null) this.BitSize = EcXmlUtility.ParseUint(serInfo, node);

            node = subitemNode.SelectSingleNode("BitOffs");
            this.BitOffs = EcXmlUtility.ParseUint(serInfo, node);

            node = subitemNode.SelectSingleNode("Flags");
            if (node != null)
            {
                // The new flags object does not get InitDefaults. Any flag missing from the XML
                // stays null, including Access when there is no Access child, and the Flags writer
                // then skips it.
                this.Flags = new EcInfoOdFlags();
                this.Flags.DeserializeXml(serInfo, node);
            }
        }

        public void SerializeToXml(XmlWriter writer)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, "EcInfoOdDataTypeSubItem.SerializeToXml: Invalid 'writer' argument.")) return;

            writer.WriteStartElement("SubItem");
            if (this.SubIndex != null)
            {
                writer.WriteElementString("SubIdx", this.SubIndex.ToString());
            }
            writer.WriteElementString("Name", this.Name);
            writer.WriteElementString("Type", this.TypeName);
            // BitSize and BitOffs are always written, even when they are 0.
            writer.WriteElementString("BitSize", this.BitSize.ToString());
            writer.WriteElementString("BitOffs", this.BitOffs.ToString());
            if (this.Flags != null)
            {
                this.Flags.SerializeToXml(writer);
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Members of a structured type keyed by an unsigned integer, so enumeration runs in ascending
    /// numeric order of the key.
    /// </summary>
    public class EcInfoOdDataTypeSubItemMap : SortedDictionary<uint, EcInfoOdDataTypeSubItem>
    {
        public EcInfoOdDataTypeSubItemMap() { }
    }
}
