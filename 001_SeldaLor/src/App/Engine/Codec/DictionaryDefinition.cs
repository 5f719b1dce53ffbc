namespace App.Engine.Codec
{
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.XPath;
    using App.Engine.Models;
    using Topology;
    using Messages = global::Localization.Messages;

    /// <summary>
    /// An object dictionary: the data types keyed by name and the objects keyed by index.
    /// </summary>
    internal class DictionaryDefinition
    {
        public DictionaryDefinition()
        {
            this.Layouts = new LayoutHelper();
            this.Objects = new ConnectorCollection();
        }

        public LayoutHelper Layouts { get; set; }

        public ConnectorCollection Objects { get; set; }

        /// <summary>
        /// Returns null for a null node. Data types are read before objects.
        /// </summary>
        internal static DictionaryDefinition Read(EsiContext context, XPathNavigator nav)
        {
            // A null node gives null, not an empty dictionary, so callers must check for it.
            if (nav == null)
            {
                return null;
            }

            DictionaryDefinition dictionary = new DictionaryDefinition();
            XPathNodeIterator types = nav.Select(Messages.CM());
            while (types.MoveNext())
            {
                // The factory picks the kind before reading, and the name is only known after
                // ReadFrom.
                LayoutItem item = LayoutItemFactory(dictionary, types.Current);
                item.ReadFrom(context, types.Current);
                // Unnamed types are dropped, and a repeated name keeps the first definition; later
                // ones are read and discarded.
                if (item.Name != null && !dictionary.Layouts.ContainsKey(item.Name))
                {
                    dictionary.Layouts.Add(item.Name, item);
                }
            }

            XPathNodeIterator objects = nav.Select(Messages.DictionaryObject());
            while (objects.MoveNext())
            {
                ObjectDefinition definition = new ObjectDefinition(dictionary);
                definition.ReadFrom(context, objects.Current);
                // A repeated index keeps the first object. Objects is sorted by index, so file
                // order is not kept.
                if (!dictionary.Objects.ContainsKey(definition.Index))
                {
                    dictionary.Objects.Add(definition.Index, definition);
                }
            }

            return dictionary;
        }

        /// <summary>
        /// A data type with array bounds is an array, with sub items a record, with enum items an
        /// enumeration; any other is a primitive type.
        /// </summary>
        private static LayoutItem LayoutItemFactory(DictionaryDefinition dictionary, XPathNavigator nav)
        {
            // The checks run in this order, so a node that matches several takes the first: one
            // with both Messages.SM() and sub items becomes a PageLayout, not a RecordType.
            if (nav.SelectSingleNode(Messages.SM()) != null)
            {
                return new PageLayout(dictionary);
            }

            if (nav.SelectSingleNode(Messages.DictionarySubItem()) != null)
            {
                return new RecordType(dictionary);
            }

            if (nav.SelectSingleNode(Messages.Sm()) != null)
            {
                return new EnumerationType(dictionary);
            }

            return new PrimitiveType(dictionary);
        }

        public void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.FA());
            // Types are written before objects, the same order Read reads them in.
            foreach (KeyValuePair<string, LayoutItem> layout in this.Layouts)
            {
                layout.Value.WriteTo(writer);
            }

            foreach (KeyValuePair<uint, ObjectDefinition> definition in this.Objects)
            {
                definition.Value.WriteTo(writer);
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Sorted by object index, so iteration, and with it WriteTo, always runs in ascending index
    /// order.
    /// </summary>
    internal class ConnectorCollection : SortedDictionary<uint, ObjectDefinition>
    {
    }

    /// <summary>
    /// One object of a dictionary: index, name, data type name, bit size, flags and default value.
    /// </summary>
    internal class ObjectDefinition
    {
        public ObjectDefinition(DictionaryDefinition dictionary)
        {
            this.Dictionary = dictionary;
        }

        public DictionaryDefinition Dictionary { get; set; }

        public uint Index { get; set; }

        public string Name { get; set; }

        public string DataType { get; set; }

        public uint BitSize { get; set; }

        /// <summary>
        /// Access bits of the object as a whole; 0 unless a caller sets them.
        /// </summary>
        public uint AccessFlags { get; set; }

        /// <summary>
        /// Whether the object index moves with the slot row or the slot column when its module is
        /// placed into a slot.
        /// </summary>
        public bool FollowsRow { get; set; }

        public bool FollowsColumn { get; set; }

        public ObjectFlags Flags { get; set; }

        public DefaultValueDefinition DefaultValue { get; set; }

        public ObjectDefinition Clone()
        {
            // This is a shallow copy: Dictionary, DefaultValue and Flags are shared with the
            // original, so changing them through the clone changes the original too.
            return (ObjectDefinition)this.MemberwiseClone();
        }

        internal void ReadFrom(EsiContext context, XPathNavigator nav)
        {
            this.Index = EniFileWriter.ReadIndex(context, nav.SelectSingleNode(Messages.Cp()));
            XPathNavigator node = nav.SelectSingleNode(Messages.Cb());
            // A missing name or data type element leaves null; a missing bit size leaves 0.
            this.Name = node != null ? node.Value : null;
            node = nav.SelectSingleNode(Messages.CM());
            this.DataType = node != null ? node.Value : null;
            node = nav.SelectSingleNode(Messages.Cl());
            if (node != null)
            {
                this.BitSize = EniFileWriter.ReadUInt32(context, node);
            }

            string text = nav.GetAttribute(Messages.DictionaryFollowsRow(), string.Empty);
            // GetAttribute gives an empty string for a missing attribute, so a missing and an
            // empty attribute are both treated as absent and leave the flag false.
            if (text != string.Empty)
            {
                this.FollowsRow = EniFileWriter.ParseBool(context, text);
            }

            text = nav.GetAttribute(Messages.DictionaryFollowsColumn(), string.Empty);
            if (text != string.Empty)
            {
                this.FollowsColumn = EniFileWriter.ParseBool(context, text);
            }

            node = nav.SelectSingleNode(Messages.DictionaryInfo());
            if (node != null)
            {
                this.DefaultValue = DefaultValueDefinition.Read(context, node);
            }

            node = nav.SelectSingleNode(Messages.DictionaryFlags());
            if (node != null)
            {
                this.Flags = ObjectFlags.Read(context, node);
            }
        }

        internal void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.DictionaryObject());
            // False is passed as null rather than false; reading treats a missing attribute as
            // false.
            EniFileWriter.WriteAttribute(writer, Messages.DictionaryFollowsRow(), this.FollowsRow ? (bool?)true : null);
            EniFileWriter.WriteAttribute(writer, Messages.DictionaryFollowsColumn(), this.FollowsColumn ? (bool?)true : null);
            writer.WriteElementString(Messages.Cp(), EniFileWriter.FormatIndex(this.Index));
            // Written even when null, as an empty element, which reads back as an empty string
            // rather than null.
            writer.WriteElementString(Messages.Cb(), this.Name);
            if (this.DataType != null)
            {
                writer.WriteElementString(Messages.CM(), this.DataType);
            }

            // Always written, 0 included.
            writer.WriteElementString(Messages.Cl(), this.BitSize.ToString());
            if (this.DefaultValue != null)
            {
                this.DefaultValue.WriteTo(writer);
            }

            if (this.Flags != null)
            {
                this.Flags.WriteTo(writer);
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// The default value of an object or sub item, given as text, bytes or number, plus the
    /// default values of its sub items.
    /// </summary>
    internal class DefaultValueDefinition
    {
        public DefaultValueDefinition()
        {
            this.SubItems = new List<SubItemDefinition>();
        }

        public string DefaultString { get; set; }

        public byte[] DefaultData { get; set; }

        public ulong? DefaultNumber { get; set; }

        public uint? MinValue { get; set; }

        public List<SubItemDefinition> SubItems { get; private set; }

        /// <summary>
        /// The name the default value gives its element in place of the sub item's name; null
        /// (the sub item's name is kept) unless set.
        /// </summary>
        public string DisplayName { get; set; }

        internal static DefaultValueDefinition Read(EsiContext context, XPathNavigator nav)
        {
            DefaultValueDefinition value = new DefaultValueDefinition();
            // Each of the four values is optional and stays null when its element is missing.
            XPathNavigator node = nav.SelectSingleNode(Messages.DictionaryDefaultString());
            if (node != null)
            {
                value.DefaultString = node.Value;
            }

            node = nav.SelectSingleNode(Messages.DictionaryDefaultData());
            if (node != null)
            {
                value.DefaultData = EniFileWriter.DecodeBytes(node.Value);
            }

            node = nav.SelectSingleNode(Messages.DictionaryDefaultValue());
            if (node != null)
            {
                // Parsed with ulong.Parse, so text that is not a whole number in ulong range
                // throws instead of going through the context.
                value.DefaultNumber = ulong.Parse(node.Value);
            }

            node = nav.SelectSingleNode(Messages.DictionaryMinValue());
            if (node != null)
            {
                value.MinValue = EniFileWriter.ReadUInt32(context, node);
            }

            XPathNodeIterator subItems = nav.Select(Messages.DictionarySubItem());
            while (subItems.MoveNext())
            {
                // Each sub item reads its own info node through Read, so nesting goes as deep as
                // the file does.
                SubItemDefinition subItem = new SubItemDefinition(value);
                XPathNavigator name = subItems.Current.SelectSingleNode(Messages.Cb());
                subItem.Name = name != null ? name.Value : null;
                XPathNavigator info = subItems.Current.SelectSingleNode(Messages.DictionaryInfo());
                if (info != null)
                {
                    subItem.DefaultValue = Read(context, info);
                }

                value.SubItems.Add(subItem);
            }

            return value;
        }

        internal void WriteTo(XmlWriter writer)
        {
            // Element order is string, data, number, minimum, then sub items; each of the first
            // four is written only when set.
            writer.WriteStartElement(Messages.DictionaryInfo());
            if (this.DefaultString != null)
            {
                writer.WriteElementString(Messages.DictionaryDefaultString(), this.DefaultString);
            }

            if (this.DefaultData != null)
            {
                writer.WriteElementString(Messages.DictionaryDefaultData(), EniFileWriter.EncodeBytes(this.DefaultData));
            }

            if (this.DefaultNumber.HasValue)
            {
                writer.WriteElementString(Messages.DictionaryDefaultValue(), this.DefaultNumber.Value.ToString());
            }

            if (this.MinValue.HasValue)
            {
                writer.WriteElementString(Messages.DictionaryMinValue(), this.MinValue.Value.ToString());
            }

            foreach (SubItemDefinition subItem in this.SubItems)
            {
                writer.WriteStartElement(Messages.DictionarySubItem());
                // A null sub item name is written as an empty element.
                writer.WriteElementString(Messages.Cb(), subItem.Name);
                if (subItem.DefaultValue != null)
                {
                    subItem.DefaultValue.WriteTo(writer);
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// The name and default value of one sub item of an object.
    /// </summary>
    internal class SubItemDefinition
    {
        public SubItemDefinition(DefaultValueDefinition owner)
        {
            this.Owner = owner;
        }

        public DefaultValueDefinition Owner { get; private set; }

        public string Name { get; set; }

        public DefaultValueDefinition DefaultValue { get; set; }
    }

    /// <summary>
    /// The flags of an object or record member: access rights, category, PDO mapping and two
    /// optional switches.
    /// </summary>
    internal class ObjectFlags
    {
        public AccessRights Access { get; set; }

        public Severity Category { get; set; }

        public Encoding2? PdoMapping { get; set; }

        public bool? IsArchived { get; set; }

        public bool? IsTemporary { get; set; }

        internal static ObjectFlags Read(EsiContext context, XPathNavigator nav)
        {
            ObjectFlags flags = new ObjectFlags();
            // Category keeps its default (the enum value 0) when the attribute is missing, while
            // PdoMapping, IsArchived and IsTemporary stay null.
            string text = nav.GetAttribute(Messages.DictionaryCategory(), string.Empty);
            if (text != string.Empty)
            {
                flags.Category = (Severity)EniFileWriter.ParseUInt32(text, context, nav);
            }

            text = nav.GetAttribute(Messages.DictionaryPdoMapping(), string.Empty);
            if (text != string.Empty)
            {
                flags.PdoMapping = (Encoding2)EniFileWriter.ParseUInt32(text, context, nav);
            }

            text = nav.GetAttribute(Messages.DictionaryArchived(), string.Empty);
            if (text != string.Empty)
            {
                flags.IsArchived = EniFileWriter.ParseBool(context, text);
            }

            text = nav.GetAttribute(Messages.DictionaryTemporary(), string.Empty);
            if (text != string.Empty)
            {
                flags.IsTemporary = EniFileWriter.ParseBool(context, text);
            }

            XPathNavigator access = nav.SelectSingleNode(Messages.DictionaryAccess());
            if (access != null)
            {
                flags.Access = new AccessRights();
                // The access level comes from the element text; a missing restriction attribute
                // keeps the enum value 0.
                flags.Access.Access = (Priority)EniFileWriter.ParseUInt32(access.Value, context, access);
                text = access.GetAttribute(Messages.DictionaryReadRestriction(), string.Empty);
                if (text != string.Empty)
                {
                    flags.Access.ReadRestriction = (DataType)EniFileWriter.ParseUInt32(text, context, access);
                }

                text = access.GetAttribute(Messages.DictionaryWriteRestriction(), string.Empty);
                if (text != string.Empty)
                {
                    flags.Access.WriteRestriction = (DataType)EniFileWriter.ParseUInt32(text, context, access);
                }
            }

            return flags;
        }

        internal void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.DictionaryFlags());
            // Category and both restrictions are always written as numbers, so values that were
            // never read come out as 0, which reads back the same.
            writer.WriteAttributeString(Messages.DictionaryCategory(), ((uint)this.Category).ToString());
            // PdoMapping, IsArchived and IsTemporary are passed as null when unset.
            EniFileWriter.WriteAttribute(writer, Messages.DictionaryPdoMapping(), this.PdoMapping.HasValue ? (uint?)this.PdoMapping.Value : null);
            EniFileWriter.WriteAttribute(writer, Messages.DictionaryArchived(), this.IsArchived);
            EniFileWriter.WriteAttribute(writer, Messages.DictionaryTemporary(), this.IsTemporary);
            if (this.Access != null)
            {
                writer.WriteStartElement(Messages.DictionaryAccess());
                writer.WriteAttributeString(Messages.DictionaryReadRestriction(), ((uint)this.Access.ReadRestriction).ToString());
                writer.WriteAttributeString(Messages.DictionaryWriteRestriction(), ((uint)this.Access.WriteRestriction).ToString());
                writer.WriteString(((uint)this.Access.Access).ToString());
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Access rights: which sides may be accessed, and the restriction of each side.
    /// </summary>
    internal class AccessRights
    {
        public Priority Access { get; set; }

        public DataType ReadRestriction { get; set; }

        public DataType WriteRestriction { get; set; }
    }

    /// <summary>
    /// A data type made of members keyed by sub-index.
    /// </summary>
    internal class RecordType : LayoutItem
    {
        public RecordType(DictionaryDefinition definition) : base(definition)
        {
            this.Elements = new SortedDictionary<uint, StructDefinition>();
        }

        public SortedDictionary<uint, StructDefinition> Elements { get; private set; }

        public override void ReadFrom(EsiContext context, XPathNavigator navigator)
        {
            PrimitiveType.ReadCommon(context, this, navigator);
            XPathNodeIterator members = navigator.Select(Messages.DictionarySubItem());
            while (members.MoveNext())
            {
                StructDefinition member = new StructDefinition(this);
                member.ReadFrom(context, members.Current);
                // A member without a sub-index is keyed by the number of members stored so far:
                // after two stored members it gets key 2. Such a key can equal a later explicit
                // sub-index, and any duplicate key keeps the first member.
                uint key = member.SubIndex ?? (uint)this.Elements.Count;
                if (!this.Elements.ContainsKey(key))
                {
                    this.Elements.Add(key, member);
                }
            }
        }

        public override void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.CM());
            writer.WriteElementString(Messages.Cb(), this.Name);
            writer.WriteElementString(Messages.Cl(), this.Depth.ToString());
            // Members come out in ascending key order, not file order, and a member keyed by
            // position still writes no sub-index.
            foreach (KeyValuePair<uint, StructDefinition> member in this.Elements)
            {
                member.Value.WriteTo(writer);
            }

            // Child properties are written after the members.
            PrimitiveType.WriteChildren(writer, this.Children);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// One member of a record type.
    /// </summary>
    internal class StructDefinition
    {
        public StructDefinition(RecordType record)
        {
            this.Record = record;
        }

        public RecordType Record { get; private set; }

        public uint? SubIndex { get; set; }

        public string Name { get; set; }

        public string TypeName { get; set; }

        public uint BitSize { get; set; }

        public uint BitOffset { get; set; }

        /// <summary>
        /// The resolved data type of the member, where the builder has it at hand.
        /// </summary>
        public LayoutItem Type { get; set; }

        public ObjectFlags Flags { get; set; }

        internal void ReadFrom(EsiContext context, XPathNavigator nav)
        {
            XPathNavigator node = nav.SelectSingleNode(Messages.CW());
            if (node != null)
            {
                // SubIndex stays null when the element is missing; RecordType then keys the member
                // by position.
                this.SubIndex = EniFileWriter.ReadUInt32(context, node);
            }

            node = nav.SelectSingleNode(Messages.Cb());
            this.Name = node != null ? node.Value : null;
            node = nav.SelectSingleNode(Messages.CM());
            this.TypeName = node != null ? node.Value : null;
            node = nav.SelectSingleNode(Messages.Cl());
            if (node != null)
            {
                this.BitSize = EniFileWriter.ReadUInt32(context, node);
            }

            node = nav.SelectSingleNode(Messages.DictionaryBitOffset());
            if (node != null)
            {
                this.BitOffset = EniFileWriter.ReadUInt32(context, node);
            }

            node = nav.SelectSingleNode(Messages.DictionaryFlags());
            if (node != null)
            {
                this.Flags = ObjectFlags.Read(context, node);
            }
        }

        internal void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.DictionarySubItem());
            if (this.SubIndex.HasValue)
            {
                writer.WriteElementString(Messages.CW(), this.SubIndex.Value.ToString());
            }

            writer.WriteElementString(Messages.Cb(), this.Name);
            // TypeName and Name are written even when null, as empty elements.
            writer.WriteElementString(Messages.CM(), this.TypeName);
            writer.WriteElementString(Messages.Cl(), this.BitSize.ToString());
            // Always written; an offset that was missing was read as 0 and comes out as 0.
            writer.WriteElementString(Messages.DictionaryBitOffset(), this.BitOffset.ToString());
            if (this.Flags != null)
            {
                this.Flags.WriteTo(writer);
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// A plain data type: only a name and a bit size.
    /// </summary>
    internal class PrimitiveType : LayoutItem
    {
        public PrimitiveType(DictionaryDefinition definition) : base(definition)
        {
        }

        /// <summary>
        /// Reads what every data type has: name, bit size and the child elements.
        /// </summary>
        internal static void ReadCommon(EsiContext context, LayoutItem item, XPathNavigator navigator)
        {
            XPathNavigator node = navigator.SelectSingleNode(Messages.Cb());
            if (node != null)
            {
                item.Name = node.Value;
            }

            node = navigator.SelectSingleNode(Messages.Cl());
            if (node != null)
            {
                // The value under Messages.Cl() is kept in Depth and written back under the same
                // element; it stays 0 when missing.
                item.Depth = EniFileWriter.ReadUInt32(context, node);
            }

            // Children are appended, so they add to any children the item already has.
            XPathNodeIterator children = navigator.Select(Messages.DictionaryProperty());
            while (children.MoveNext())
            {
                LayoutElement element = new LayoutElement();
                element.ReadFrom(children.Current);
                item.Children.Add(element);
            }
        }

        internal static void WriteChildren(XmlWriter writer, List<LayoutElement> children)
        {
            foreach (LayoutElement element in children)
            {
                element.WriteTo(writer);
            }
        }

        public override void ReadFrom(EsiContext context, XPathNavigator navigator)
        {
            ReadCommon(context, this, navigator);
        }

        public override void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.CM());
            writer.WriteElementString(Messages.Cb(), this.Name);
            writer.WriteElementString(Messages.Cl(), this.Depth.ToString());
            WriteChildren(writer, this.Children);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// A data type whose values are named.
    /// </summary>
    internal class EnumerationType : LayoutItem
    {
        public EnumerationType(DictionaryDefinition definition) : base(definition)
        {
            this.Items = new List<ColumnInfo>();
        }

        public string BaseType { get; set; }

        public List<ColumnInfo> Items { get; private set; }

        public override void ReadFrom(EsiContext context, XPathNavigator navigator)
        {
            PrimitiveType.ReadCommon(context, this, navigator);
            XPathNavigator node = navigator.SelectSingleNode(Messages.aCj());
            // BaseType is null when missing, and is then not written.
            this.BaseType = node != null ? node.Value : null;
            XPathNodeIterator items = navigator.Select(Messages.Sm());
            while (items.MoveNext())
            {
                ColumnInfo item = new ColumnInfo();
                item.ReadFrom(context, items.Current);
                this.Items.Add(item);
            }
        }

        public override void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.CM());
            writer.WriteElementString(Messages.Cb(), this.Name);
            if (this.BaseType != null)
            {
                writer.WriteElementString(Messages.aCj(), this.BaseType);
            }

            // Unlike the other types, the base type element comes before the Messages.Cl() element
            // here.
            writer.WriteElementString(Messages.Cl(), this.Depth.ToString());
            // Items keep file order; duplicates are not removed.
            foreach (ColumnInfo item in this.Items)
            {
                item.WriteTo(writer);
            }

            PrimitiveType.WriteChildren(writer, this.Children);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// A named property of a data type.
    /// </summary>
    internal class LayoutElement
    {
        public string Name { get; set; }

        public string Value { get; set; }

        internal void ReadFrom(XPathNavigator navigator)
        {
            // A missing name attribute gives an empty string, not null, and is written back as an
            // empty attribute.
            this.Name = navigator.GetAttribute(Messages.Cb(), string.Empty);
            // Value is the text of the whole node, including any nested text.
            this.Value = navigator.Value;
        }

        internal void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.DictionaryProperty());
            writer.WriteAttributeString(Messages.Cb(), this.Name);
            writer.WriteString(this.Value);
            writer.WriteEndElement();
        }
    }
}
