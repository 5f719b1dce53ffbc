/*
 * Builds an in-memory object dictionary for one slave from the CoE profile in its configuration.
 * BuildDictionary makes one FileRecord per object definition and hands it to AddObject, which
 * resolves the declared data type. AddByType then dispatches to AddPrimitive, AddEnumeration,
 * AddElements or AddArrayElements. Record members and array elements are expanded into Segments
 * keyed by sub-index, and default values are matched by sub-item name. ResolveAccess and
 * CreateEntryFlags convert between the profile's access and PDO-mapping flags and the segment or
 * entry flag model. Failures go to the master's error service, and the affected object is left
 * partly or wholly unexpanded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Engine;
using App.Engine.Codec;
using App.Engine.Models;
using EcEniEngine;
using EcResources;
using Localization;
using Topology;
using Logger = EcResources.Logger;

namespace App.Outline
{
    /// <summary>
    /// Reads the dictionary of the single slave given at construction. Every error report and
    /// lookup below goes through that slave or the folder built for it.
    /// </summary>
    internal class OdReader
    {
        private readonly EcEniSlave slave;

        public OdReader(EcEniSlave slave)
        {
            this.slave = slave;
        }

        /// <summary>
        /// Returns null when the slave or any link in its configuration chain down to the CoE
        /// profile body is missing. It also returns null when the progress scope stops the loop. In
        /// that case the folder built so far is discarded, and the current record, already
        /// expanded, is never added.
        /// </summary>
        public Folder BuildDictionary(bool refresh = false)
        {
            if (slave == null)
            {
                return null;
            }
            if (slave.GetSlaveContext() == null) { return null; }
            if (slave.GetSlaveContext().Configuration == null) { return null; }
            if (slave.GetSlaveContext().Configuration.CoeProfile == null) { return null; }
            if (slave.GetSlaveContext().Configuration.CoeProfile.Body == null) { return null; }

            CoreSession session = slave.GetEniDocument().GetSession();
            DictionaryDefinition dictionary = slave.GetSlaveContext().Configuration.CoeProfile.Body;
            Folder folder = new Folder(session, slave.GetSlaveContext().Configuration.Address, dictionary);

            // The scope is sized to the object count, so each Next call below advances it by one
            // object.
            using (ProfileScope scope = ProfileScope.Begin(dictionary.Objects.Count))
                foreach (KeyValuePair<uint, ObjectDefinition> pair in dictionary.Objects)
                {
                    ObjectDefinition definition = pair.Value;

                    FileRecord record = new FileRecord(folder);
                    record.Key = pair.Key;
                    record.Name = definition.Name;
                    record.IsCompressed = definition.FollowsColumn;
                    record.Checksum = definition.BitSize;

                    // Expands the object into segments before the record is stored. A
                    // type-resolution failure inside still leaves the record with whatever
                    // segments were added, and it is then added to the folder anyway.
                    AddObject(record, definition);

                    if (!scope.Next()) return null;

                    folder.Entries.Add(pair.Key, record);
                }
            return folder;
        }

        /// <summary>
        /// Turns an access description into one of four DateStamp values by deciding, for the read
        /// side and the write side separately, whether the side is allowed under the given mode.
        /// Example: mode Enabled, Access Priority.Second, ReadRestriction Fifth, WriteRestriction
        /// First gives firstAllowed true and secondAllowed true, so Pending. The same input under
        /// mode Disabled makes firstAllowed false, so Failure.
        /// </summary>
        internal static DateStamp ResolveAccess(ToggleMode mode, AccessRights access)
        {
            if (access == null)
            {
                return DateStamp.Warning;
            }
            // Each restriction value belongs to a fixed subset of modes: Third is in Disabled and
            // Enabled, Fourth in Disabled and Toggled, Sixth in Enabled and Toggled. Second, Fifth
            // and Seventh each belong to one mode only.
            bool firstDisabled = access.ReadRestriction == DataType.Second || access.ReadRestriction == DataType.Third || access.ReadRestriction == DataType.Fourth;
            bool secondDisabled = access.WriteRestriction == DataType.Second || access.WriteRestriction == DataType.Third || access.WriteRestriction == DataType.Fourth;
            bool firstEnabled = access.ReadRestriction == DataType.Third || access.ReadRestriction == DataType.Fifth || access.ReadRestriction == DataType.Sixth;
            bool secondEnabled = access.WriteRestriction == DataType.Third || access.WriteRestriction == DataType.Fifth || access.WriteRestriction == DataType.Sixth;
            bool firstToggled = access.ReadRestriction == DataType.Fourth || access.ReadRestriction == DataType.Sixth || access.ReadRestriction == DataType.Seventh;
            bool secondToggled = access.WriteRestriction == DataType.Fourth || access.WriteRestriction == DataType.Sixth || access.WriteRestriction == DataType.Seventh;
            // Any mode other than Disabled or Enabled keeps these Toggled results, because the
            // switch has no default branch.
            bool firstMatch = firstToggled;
            bool secondMatch = secondToggled;
            switch (mode)
            {
                case ToggleMode.Disabled:
                    firstMatch = firstDisabled;
                    secondMatch = secondDisabled;
                    break;
                case ToggleMode.Enabled:
                    firstMatch = firstEnabled;
                    secondMatch = secondEnabled;
                    break;
            }
            // Priority.Second permits both sides, First the read side only and Third the write
            // side only. Any other priority permits neither side.
            bool firstAllowed = access.Access == Priority.Second || access.Access == Priority.First;
            // A restriction of DataType.First means the side is unrestricted, so the mode check is
            // skipped for it.
            if (access.ReadRestriction != DataType.First)
            {
                firstAllowed &= firstMatch;
            }
            bool secondAllowed = access.Access == Priority.Second || access.Access == Priority.Third;
            if (access.WriteRestriction != DataType.First)
            {
                secondAllowed &= secondMatch;
            }
            // Both sides allowed gives Pending, read only gives Warning, write only gives Failure,
            // and neither gives Success. A null access also gives Warning.
            if (firstAllowed && secondAllowed)
            {
                return DateStamp.Pending;
            }
            if (firstAllowed)
            {
                return DateStamp.Warning;
            }
            if (secondAllowed)
            {
                return DateStamp.Failure;
            }
            return DateStamp.Success;
        }

        /// <summary>
        /// Builds profile-style ObjectFlags from segment FileFlags. The PdoMapping choice is the
        /// exact inverse of the decoding in AddPrimitive. Fourth sets hidden and read-only, Third
        /// hidden only, Second read-only only, and First neither.
        /// </summary>
        internal static ObjectFlags CreateEntryFlags(FileFlags flags)
        {
            ObjectFlags created = new ObjectFlags();
            created.Category = Severity.First;
            created.Access = new AccessRights();
            ObjectFlags result = created;
            if (flags.IsHidden && flags.IsReadOnly)
            {
                result.PdoMapping = Encoding2.Fourth;
            }
            else if (flags.IsHidden)
            {
                result.PdoMapping = Encoding2.Third;
            }
            else if (flags.IsReadOnly)
            {
                result.PdoMapping = Encoding2.Second;
            }
            else
            {
                result.PdoMapping = Encoding2.First;
            }
            // Only two DateStamp combinations set access rights. All three Pending gives
            // Priority.Second with no restriction, and Pending with Accessed and Modified both
            // Warning also adds ReadRestriction Second. Every other combination leaves the freshly
            // created AccessRights unchanged.
            if ((flags.Created == DateStamp.Pending && flags.Accessed == DateStamp.Pending) && flags.Modified == DateStamp.Pending)
            {
                result.Access.Access = Priority.Second;
            }
            else if ((flags.Created == DateStamp.Pending && flags.Accessed == DateStamp.Warning) && flags.Modified == DateStamp.Warning)
            {
                result.Access.Access = Priority.Second;
                result.Access.ReadRestriction = DataType.Second;
            }
            result.IsArchived = flags.IsArchived;
            result.IsTemporary = flags.IsTemporary;
            return result;
        }

        /// <summary>
        /// Creates one Segment for a scalar descriptor. The Segment is keyed by descriptor.Index
        /// and holds its kind, depth, name, flags and optional default bytes. It is returned even
        /// when that key already exists in the record and the new segment is not stored.
        /// </summary>
        private Segment AddPrimitive(FileRecord record, IObjectDescriptor descriptor)
        {
            DataKind kind = DataKind.a;
            // The kind comes from the data type's name, with DataKind.a passed in as the starting
            // value.
            kind = DataKindExtensions.ParseDataKind(kind, descriptor.DataType.Name);


            Encoding2 encoding;
            Segment segment;
            {
                Encoding2? declared = descriptor.Flags.PdoMapping;
                // A missing PDO mapping is treated as Encoding2.First, which clears both the
                // hidden and read-only flags below.
                encoding = declared.HasValue ? declared.Value : Encoding2.First;
            }


            Segment created = new Segment();
            created.Offset = (uint)descriptor.Index;
            created.Alignment = descriptor.DataType.Depth;
            created.Header.SetKind(kind);
            created.Description = descriptor.Name;

            created.Flags.IsHidden = ((encoding == Encoding2.Third || encoding == Encoding2.Fourth));
            created.Flags.IsReadOnly = encoding == Encoding2.Second || encoding == Encoding2.Fourth;
            // The same access rights are resolved once per mode, so each of the three stamps
            // records one mode's outcome.
            created.Flags.Created = ResolveAccess(ToggleMode.Disabled, descriptor.Flags.Access);
            created.Flags.Modified = ResolveAccess(ToggleMode.Enabled, descriptor.Flags.Access);
            created.Flags.Accessed = ResolveAccess(ToggleMode.Toggled, descriptor.Flags.Access);
            created.Flags.IsArchived = descriptor.Flags.IsArchived.GetValueOrDefault();
            created.Flags.IsTemporary = descriptor.Flags.IsTemporary.GetValueOrDefault();
            segment = created;

            if (descriptor.Limit != null)
            {
                try
                {
                    // Only one default source is used, checked in this order: a string encoded as
                    // ASCII, then raw bytes, then a number.
                    if (descriptor.Limit.DefaultString != null)
                    {
                        ASCIIEncoding ascii = new ASCIIEncoding();
                        segment.Header.SetBytes(ascii.GetBytes(descriptor.Limit.DefaultString));
                    }
                    else if (descriptor.Limit.DefaultData != null)
                    {
                        segment.Header.SetBytes(descriptor.Limit.DefaultData);
                    }
                    else if (descriptor.Limit.DefaultNumber.HasValue)
                    {
                        // For kind S the number is narrowed to float before conversion, so a
                        // 4-byte value is stored. Any other kind uses the byte width of the
                        // number's own type.
                        segment.Header.SetBytes(kind == DataKind.S ? BitConverter.GetBytes((float)descriptor.Limit.DefaultNumber.Value)
                                            : BitConverter.GetBytes(descriptor.Limit.DefaultNumber.Value));
                    }
                    if (descriptor.Limit.MinValue.HasValue)
                    {
                        // MinValue is copied independently of which default source applied. An
                        // exception anywhere in this block leaves the segment with whatever was
                        // set before it.
                        segment.OptionalId = descriptor.Limit.MinValue;
                    }
                }
                catch { }
            }
            uint key = (uint)descriptor.Index;
            // The first segment added for a sub-index wins, and later duplicates are dropped
            // without a report.
            if (record.Segments.ContainsKey(key) == false)
            {
                record.Segments.Add(key, segment);
            }
            return segment;
        }

        /// <summary>
        /// Adds the scalar segment for an enumeration, then attaches one label per enumeration
        /// item, using the item's name as text and its index as the number.
        /// </summary>
        private void AddEnumeration(FileRecord record, IObjectDescriptor descriptor)
        {
            EnumerationType enumeration = descriptor.DataType as EnumerationType;
            Segment segment = AddPrimitive(record, descriptor);

            if (segment != null)
            {
                segment.Labels = new LabelList();
                foreach (ColumnInfo column in enumeration.Items)
                {
                    Label created = new Label();
                    created.Text = column.Name;
                    created.Number = column.Index;
                    Label label = created;
                    segment.Labels.Items.Add(label);
                }
            }
        }

        /// <summary>
        /// Expands a record type member by member. Each member becomes a descriptor that goes back
        /// through AddByType, so nested records, arrays and enumerations are expanded recursively
        /// into the same FileRecord.
        /// </summary>
        internal void AddElements(FileRecord record, ObjectDefinition definition, IObjectDescriptor descriptor)
        {
            if (Logger.InternalError.AssertArgument(record != null && definition != null && descriptor != null, Messages.nk())) { return; }

            RecordType recordType = descriptor.DataType as RecordType;
            ObjectFlags flags = descriptor.Flags;
            int count = 0;
            foreach (KeyValuePair<uint, StructDefinition> pair in recordType.Elements)
            {
                StructDefinition member = pair.Value;
                ObjectDescriptor created = new ObjectDescriptor();
                created.Flags = descriptor.Flags;
                created.Name = definition.Name;
                ObjectDescriptor item = created;
                // A member without a sub-index is placed at 1, so several such members share key 1
                // and only the first keeps its segment.
                item.Index = ((member.SubIndex != null) ? ((int)member.SubIndex) : 1);
                LayoutItem itemType;
                if (!definition.Dictionary.Layouts.TryGetValue(member.TypeName, out itemType))
                {
                    record.Folder.Source.GetConfigHandle().Master.Services.AddError(EcEniEngineCode.EWrnCoeOdDatatypeIsNotDeclared, new object[] { slave.Name, member.TypeName });
                    // An undeclared member type stops the whole loop. Members already processed
                    // keep their segments, and the remaining ones are skipped.
                    return;
                }
                item.DataType = itemType;
                item.Name = member.Name;
                // A member's own flags take precedence, and the parent descriptor's flags are only
                // a fallback.
                item.Flags = member.Flags ?? flags;
                if (definition.DefaultValue != null)
                {
                    string targetName = item.Name;
                    // A member whose name equals Messages.nL() is matched against a sub-item named
                    // from Messages.nl() and its position. With count 2, that is the name
                    // formatted with 2.
                    if (item.Name.Equals(Messages.nL()))
                    {
                        targetName = string.Format(Messages.nl(), count);
                    }
                    SubItemDefinition entry = definition.DefaultValue.SubItems.FirstOrDefault(new Func<SubItemDefinition, bool>(delegate(SubItemDefinition candidate) { return candidate.Name.Equals(targetName); }));
                    if (entry != null && entry.DefaultValue != null)
                        item.Limit = entry.DefaultValue;
                }


                AddByType(record, definition, item);
                count++;
            }
        }
        /// <summary>
        /// Prepends a sub-index-zero default whose number is the sub-item count before insertion.
        /// For 4 sub-items it inserts 4, giving 5 entries. The count is cast to byte, so 256 items
        /// would store 0. It reads SubItems[0], so the list must not be empty.
        /// </summary>
        private void InsertSubIndexZero(ObjectDefinition definition)
        {
            // Leaves the list untouched when the first entry already carries the Messages.nM()
            // name, so repeated calls insert it at most once.
            if (definition.DefaultValue.SubItems[0].Name.Equals(Messages.nM()))
            {
                return;
            }
            
            DefaultValueDefinition value = new DefaultValueDefinition();
            value.DefaultNumber = (ulong)((byte)definition.DefaultValue.SubItems.Count);

            SubItemDefinition created = new SubItemDefinition(definition.DefaultValue);
            created.Name = Messages.nM();
            created.DefaultValue = value;

            SubItemDefinition entry = created;
            definition.DefaultValue.SubItems.Insert(0, entry);
        }
        /// <summary>
        /// Expands an array-like layout into consecutive scalar segments starting at
        /// descriptor.Index. Only one dimension is handled; any other PageSizes length reports an
        /// error and adds nothing.
        /// </summary>
        internal void AddArrayElements(FileRecord record, ObjectDefinition definition, IObjectDescriptor descriptor)
        {
            if (Logger.InternalError.AssertArgument(record != null && definition != null && descriptor != null, Messages.nk())) { return; }

            PageLayout layout = descriptor.DataType as PageLayout;

            if (layout.PageSizes.Length != 1)
            {
                record.Folder.Source.GetConfigHandle().Master.Services.AddError(EcEniEngineCode.EInfUnableToHandleCoeOdObject, new object[] { record.Folder.Id, record.Size });
                return;
            }
            uint elementCount;
            DataKind kind = DataKind.a;
            kind = DataKindExtensions.ParseDataKind(kind, descriptor.DataType.Name);
            // A layout whose kind is not A is treated as one element of the layout itself. For
            // kind A, the count comes from the single page size.
            if (kind != DataKind.A)
            {
                elementCount = 1U;
            }
            else
            {
                //Handling arrays
                elementCount = layout.PageSizes[0].Tma;
            }
            
            int index = descriptor.Index;
            for (int i = 0; i < elementCount; i++)
            {
                // These checks run inside the loop, so a missing base type name or undeclared type
                // returns on the first iteration before any element is added.
                if (layout.FamilyName == null)
                {
                    record.Folder.Source.GetConfigHandle().Master.Services.AddError(EcEniEngineCode.EWrnCoeOdBaseTypeNameIsNotDeclared, new object[] { slave.Address, ((LayoutItem)layout).Name });
                    return;
                }
                LayoutItem itemType;
                if (!definition.Dictionary.Layouts.TryGetValue(layout.FamilyName, out itemType))
                {
                    record.Folder.Source.GetConfigHandle().Master.Services.AddError(EcEniEngineCode.EWrnCoeOdDatatypeIsNotDeclared, new object[] { slave.Address, layout.FamilyName });
                    return;
                }
                // Inserts sub-index zero only when the sub-items match the element count exactly.
                // With 3 elements and 3 sub-items, the first pass inserts one, the count becomes
                // 4, and later passes skip it.
                if (definition.DefaultValue != null && definition.DefaultValue.SubItems.Count > 0 && definition.DefaultValue.SubItems.Count == elementCount)
                {
                    InsertSubIndexZero(definition);
                }
                string elementName = string.Format(Messages.nl(), index);
                ObjectDescriptor created = new ObjectDescriptor();
                created.Flags = descriptor.Flags;
                created.Name = descriptor.Name;
                // Array elements use the declared base type, while the single-element case passes
                // the layout itself to AddPrimitive.
                created.DataType = (kind == DataKind.A ? itemType : layout);
                created.Index = index;
                ObjectDescriptor item = created;
                if (definition.DefaultValue != null)
                {
                    string targetName = descriptor.Name;
                    // The element's positional name is used for the lookup only for multi-element
                    // arrays whose name equals Messages.nL(). Otherwise the descriptor's own name
                    // is matched.
                    if (descriptor.Name.Equals(Messages.nL()) && elementCount > 1U)
                    {
                        targetName = elementName;
                    }
                    SubItemDefinition entry = definition.DefaultValue.SubItems.FirstOrDefault(new Func<SubItemDefinition, bool>(delegate(SubItemDefinition candidate)
                    {
                        return candidate.Name.Equals(targetName);
                    }));
                    if (entry != null && entry.DefaultValue != null)
                    {
                        item.Limit = entry.DefaultValue;
                        elementName = entry.Name;
                        // A matched sub-item supplies the limit and the display name, and a
                        // non-empty DisplayName takes precedence over the sub-item's name.
                        if (entry.DefaultValue != null && !string.IsNullOrEmpty(entry.DefaultValue.DisplayName))
                        {
                            elementName = entry.DefaultValue.DisplayName;
                        }
                    }
                }
                if (item.Name.Equals(Messages.nL()))
                {
                    item.Name = elementName;
                }
                // Multi-element arrays, or any element with a matched default, always take the
                // computed element name. A single element without a default keeps the descriptor's
                // name unless it is the Messages.nL() name.
                if ((elementCount != 1 || item.Limit != null))
                {
                    item.Name = elementName;
                }
                // Elements go straight to AddPrimitive rather than AddByType, so an element type
                // is never expanded as a record, array or enumeration.
                AddPrimitive(record, item);
                index++;
            }
        }
        /// <summary>
        /// Routes a descriptor by the runtime class of its data type, and the first matching check
        /// wins. A type that matches none of the four reports EInfDatatypeNotFound and adds
        /// nothing.
        /// </summary>
        private void AddByType(FileRecord record, ObjectDefinition definition, IObjectDescriptor descriptor)
        {
            if (descriptor.DataType is PrimitiveType)
            {
                AddPrimitive(record, descriptor);
                return;
            }
            if (descriptor.DataType is PageLayout)
            {
                AddArrayElements(record, definition, descriptor);
                return;
            }
            if (descriptor.DataType is EnumerationType)
            {
                AddEnumeration(record, descriptor);
                return;
            }
            if (descriptor.DataType is RecordType)
            {
                AddElements(record, definition, descriptor);
                return;
            }
            record.Folder.Source.GetConfigHandle().Master.Services.AddError(EcEniEngineCode.EInfDatatypeNotFound, new object[] { record.Folder.Id, record.Size });
        }
        /// <summary>
        /// Starts expansion of one top-level object. The object's data type name must be declared
        /// in its dictionary's layouts; otherwise a warning is reported and the record gets no
        /// segments.
        /// </summary>
        private void AddObject(FileRecord record, ObjectDefinition definition)
        {
            LayoutItem dataType;
            if (!definition.Dictionary.Layouts.TryGetValue(definition.DataType, out dataType))
            {
                record.Folder.Source.GetConfigHandle().Master.Services.AddError(EcEniEngineCode.EWrnCoeOdDatatypeIsNotDeclared, new object[] { slave.Name, definition.DataType });
                return;
            }
            ObjectDescriptor created = new ObjectDescriptor();
            created.Flags = definition.Flags;
            created.Limit = definition.DefaultValue;
            // The top-level descriptor starts at sub-index 0, and its default is the whole
            // object's default value. Arrays count their element indices up from this value.
            created.Index = 0;
            created.Name = definition.Name;
            created.DataType = dataType;
            ObjectDescriptor descriptor = created;
            AddByType(record, definition, descriptor);
        }

        /// <summary>
        /// Mutable descriptor built by this reader for objects, record members and array elements.
        /// Its setters are used only while it is being filled, and it is then passed on through the
        /// read-only IObjectDescriptor view.
        /// </summary>
        internal class ObjectDescriptor : IObjectDescriptor
        {
            private string name;
            private int index;
            private DefaultValueDefinition limit;
            private LayoutItem dataType;
            private ObjectFlags flags;

            public string Name
            {
                get { return name; }
                set { name = value; }
            }
            public int Index
            {
                get { return index; }
                set { index = value; }
            }
            public DefaultValueDefinition Limit
            {
                get { return limit; }
                set { limit = value; }
            }
            public LayoutItem DataType
            {
                get { return dataType; }
                set { dataType = value; }
            }
            public ObjectFlags Flags
            {
                get { return flags; }
                set { flags = value; }
            }
        }
        /// <summary>
        /// Read-only view that the Add methods take. It lets them treat a top-level object, a
        /// record member and an array element alike.
        /// </summary>
        internal interface IObjectDescriptor
        {
            string Name { get; }
            int Index { get; }
            DefaultValueDefinition Limit { get; }
            LayoutItem DataType { get; }
            ObjectFlags Flags { get; }
        }
    }
}
