/*
 * Builds an in-memory object dictionary for one slave from its CoE profile and gives typed access
 * to each entry's stored bytes. DictionaryBuilder.Build walks the profile's object definitions and
 * makes one Entry2 per index. It resolves each object's data type name through the profile's
 * layout table and dispatches on the resolved kind: primitives get a data type and default bytes,
 * enumerations also get a list of choice options, and records and arrays recurse through the same
 * dispatch onto the same entry. A BuildContext carries the current type, name and default value
 * down that recursion and is rewritten at each step. DataValue keeps raw bytes plus a RegisterKind
 * and converts them on read, returning fixed fallback values when the bytes are missing or the
 * wrong size.
 */
namespace App.Engine
{
    using App.Engine.Codec;
    using App.Engine.Models;
    using EcEniEngine;
    using EcResources;
    using Logger = EcResources.Logger;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Topology;

    /// <summary>
    /// Turns the CoE profile of one slave into an ObjectDictionary; the slave is fixed at
    /// construction and also supplies the name and address used in published warnings.
    /// </summary>
    internal class DictionaryBuilder
    {
        private readonly EcEniSlave slave;

        public DictionaryBuilder(EcEniSlave slave)
        {
            this.slave = slave;
        }

        /// <summary>
        /// Returns null when any link from the slave to the profile body is missing, or when the
        /// progress scope stops the walk part-way; in both cases no partial dictionary is returned.
        /// </summary>
        public ObjectDictionary Build(bool reserved = false)
        {
            if (this.slave == null)
            {
                return null;
            }
            if (this.slave.GetSlaveContext() == null)
            {
                return null;
            }
            if (this.slave.GetSlaveContext().Configuration == null)
            {
                return null;
            }
            if (this.slave.GetSlaveContext().Configuration.CoeProfile == null)
            {
                return null;
            }
            if (this.slave.GetSlaveContext().Configuration.CoeProfile.Body == null)
            {
                return null;
            }
            // The session comes from the slave's ENI document, while the module id given to the
            // dictionary is the slave's configured address.
            CoreSession session = this.slave.GetEniDocument().GetSession();
            DictionaryDefinition header = this.slave.GetSlaveContext().Configuration.CoeProfile.Body;
            ObjectDictionary dictionary = new ObjectDictionary(session, this.slave.GetSlaveContext().Configuration.Address, header);
            // The scope is sized to the object count so each Next call advances it by one object;
            // disposing it at the end of the block happens on both the normal path and the early
            // return.
            using (ProfileScope scope = ProfileScope.Begin(header.Objects.Count))
            {
                foreach (KeyValuePair<uint, ObjectDefinition> pair in header.Objects)
                {
                    ObjectDefinition definition = pair.Value;
                    // Each entry starts with an empty DataValue from the Entry2 constructor, so an
                    // object whose type cannot be resolved is still added, just with no data type
                    // or bytes filled in.
                    Entry2 entry = new Entry2(dictionary);
                    entry.Index(pair.Key);
                    entry.Name(definition.Name);
                    entry.Access(definition.AccessFlags);
                    Entry2 item = entry;
                    this.BuildEntry(item, definition);
                    // The entry is fully built before Next is checked, but it is added only
                    // afterwards, so when Next returns false the object just built is dropped
                    // together with the rest.
                    if (!scope.Next())
                    {
                        return null;
                    }
                    // SortedDictionary.Add throws if the same index is added twice, and it keeps
                    // the entries ordered by index whatever order the profile lists them in.
                    dictionary.Entries().Add(pair.Key, item);
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Seeds a fresh context from the object definition and resolves its data type name;
        /// TryGetValue writes the found layout straight into the context's Definition field.
        /// </summary>
        private void BuildEntry(Entry2 entry, ObjectDefinition definition)
        {
            BuildContext context = new BuildContext {
                InitialValue = definition.DefaultValue,
                Size = definition.BitSize,
                Name = definition.Name
            };
            if (!definition.Dictionary.Layouts.TryGetValue(definition.DataType, out context.Definition))
            {
                object[] args = new object[] { this.slave.Name, definition.DataType };
                // An undeclared type only publishes a warning naming the slave and the type; the
                // entry is left as created and Build still adds it.
                entry.Owner().Device().GetRoot().Publish(EcEniEngineCode.EWrnCoeOdDatatypeIsNotDeclared, args);
            }
            else
            {
                this.BuildValue(entry, definition, context);
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of the resolved layout in a fixed order, so the first
        /// matching kind wins; it is reached both from BuildEntry and recursively from BuildRecord.
        /// </summary>
        private void BuildValue(Entry2 entry, ObjectDefinition definition, BuildContext context)
        {
            if (context.Definition is PrimitiveType)
            {
                this.ApplyPrimitive(entry, context);
            }
            else if (context.Definition is PageLayout)
            {
                this.BuildIndexedValues(entry, definition, context);
            }
            else if (context.Definition is EnumerationType)
            {
                this.BuildEnumeration(entry, context);
            }
            else if (context.Definition is RecordType)
            {
                this.BuildRecord(entry, definition, context);
            }
            else
            {
                // Entries made by Build never have SubIndex set, so the sub-index in this message
                // is 0 for them.
                object[] args = new object[] { entry.Owner().ModuleId(), entry.SubIndex() };
                entry.Owner().Device().GetRoot().Publish(EcEniEngineCode.EInfDatatypeNotFound, args);
            }
        }

        /// <summary>
        /// The body runs only when the argument assert call returns false. Each record member is
        /// looked up by its type name and built onto the same entry through BuildValue, so nested
        /// records recurse further and each member overwrites the entry's data type and may
        /// overwrite its bytes.
        /// </summary>
        internal void BuildRecord(Entry2 entry, ObjectDefinition definition, BuildContext context)
        {
            if (!Logger.InternalError.AssertArgument((entry != null) && ((definition != null) && (context != null)), Localization.Messages.nk()))
            {
                foreach (KeyValuePair<uint, StructDefinition> pair in (context.Definition as RecordType).Elements)
                {
                    StructDefinition member = pair.Value;
                    // The shared context is overwritten here, so after the loop Definition and
                    // Name hold the values of the last member processed, not the record itself.
                    if (!definition.Dictionary.Layouts.TryGetValue(member.TypeName, out context.Definition))
                    {
                        object[] args = new object[] { this.slave.Name, member.TypeName };
                        entry.Owner().Device().GetRoot().Publish(EcEniEngineCode.EWrnCoeOdDatatypeIsNotDeclared, args);
                        // The first undeclared member ends the whole record: the remaining members
                        // are not built, and only this one warning is published.
                        return;
                    }
                    context.Name = member.Name;
                    this.BuildValue(entry, definition, context);
                }
            }
        }

        /// <summary>
        /// Only reached when the layout is an EnumerationType, so the cast succeeds. The entry
        /// first gets the enumeration's data type and default bytes like a primitive, then a new
        /// option list that replaces any earlier children.
        /// </summary>
        private void BuildEnumeration(Entry2 entry, BuildContext context)
        {
            EnumerationType enumeration = context.Definition as EnumerationType;
            entry = this.ApplyPrimitive(entry, context);
            if (entry != null)
            {
                EntryList children = new EntryList();
                entry.Children(children);
                foreach (ColumnInfo column in enumeration.Items)
                {
                    ChoiceOption option = new ChoiceOption();
                    option.Label(column.Name);
                    // Each option pairs the column's name with its index, so a two-item
                    // enumeration gives two options whose values are the two column indices.
                    option.Value(column.Index);
                    children.Items().Add(option);
                }
            }
        }

        /// <summary>
        /// Sets the entry's data type from the current layout's name and, when a default exists,
        /// its bytes. It always returns the same entry it was given.
        /// </summary>
        private Entry2 ApplyPrimitive(Entry2 entry, BuildContext context)
        {
            // Register1 is the starting value handed to ParseKeyword along with the layout name.
            RegisterKind dataType = RegisterKind.Register1;
            dataType = KeywordExtensions.ParseKeyword(dataType, context.Definition.Name);
            entry.Value().DataType(dataType);
            if (context.InitialValue != null)
            {
                // Default sources are tried in a fixed priority: text, then raw data, then a
                // number; only the first one present is used.
                try
                {
                    if (context.InitialValue.DefaultString != null)
                    {
                        // ASCIIEncoding replaces any character outside 7-bit ASCII with '?', so
                        // non-ASCII default text is stored lossy.
                        ASCIIEncoding encoding = new ASCIIEncoding();
                        entry.Value().Bytes(encoding.GetBytes(context.InitialValue.DefaultString));
                    }
                    else if (context.InitialValue.DefaultData != null)
                    {
                        entry.Value().Bytes(context.InitialValue.DefaultData);
                    }
                    else if (context.InitialValue.DefaultNumber.HasValue)
                    {
                        // For Register34 the number is narrowed to float so exactly 4 bytes are
                        // stored, which is the only length AsFloat accepts; any other kind stores
                        // the bytes of the number in its own width.
                        entry.Value().Bytes((dataType == RegisterKind.Register34) ? BitConverter.GetBytes((float) context.InitialValue.DefaultNumber.Value) : BitConverter.GetBytes(context.InitialValue.DefaultNumber.Value));
                    }
                }
                catch
                {
                }
            }
            return entry;
        }

        /// <summary>
        /// The body runs only when the argument assert call returns false. Only layouts with
        /// exactly one page size are handled; any other count publishes an info message and leaves
        /// the entry untouched.
        /// </summary>
        internal void BuildIndexedValues(Entry2 entry, ObjectDefinition definition, BuildContext context)
        {
            if (!Logger.InternalError.AssertArgument((entry != null) && ((definition != null) && (context != null)), Localization.Messages.nk()))
            {
                PageLayout layout = context.Definition as PageLayout;
                if (layout.PageSizes.Length != 1)
                {
                    object[] args = new object[] { entry.Owner().ModuleId(), entry.SubIndex() };
                    entry.Owner().Device().GetRoot().Publish(EcEniEngineCode.EInfUnableToHandleCoeOdObject, args);
                }
                else
                {
                    RegisterKind dataType = RegisterKind.Register1;
                    dataType = KeywordExtensions.ParseKeyword(dataType, context.Definition.Name);
                    // When ParseKeyword yields the zero kind the loop runs once per element from
                    // the first page size's Tma, otherwise once. Example: zero kind and Tma 4
                    // gives four passes, each applying the base type to the same entry, so the
                    // entry keeps the type from the last pass.
                    uint count = ((dataType != 0) ? ((uint) 1) : layout.PageSizes[0].Tma);
                    for (int i = 0; i < count; i++)
                    {
                        LayoutItem baseType;
                        DefaultValueDefinition initialValue = null;
                        // The family name and its lookup do not change between passes, so a
                        // missing or undeclared base type stops on the first pass with a single
                        // warning.
                        if (layout.FamilyName == null)
                        {
                            object[] args = new object[] { this.slave.Address, ((LayoutItem) layout).Name };
                            entry.Owner().Device().GetRoot().Publish(EcEniEngineCode.EWrnCoeOdBaseTypeNameIsNotDeclared, args);
                            return;
                        }
                        if (!definition.Dictionary.Layouts.TryGetValue(layout.FamilyName, out baseType))
                        {
                            object[] args = new object[] { this.slave.Address, layout.FamilyName };
                            entry.Owner().Device().GetRoot().Publish(EcEniEngineCode.EWrnCoeOdDatatypeIsNotDeclared, args);
                            return;
                        }
                        string name = Localization.Messages.Cp();
                        // The zero kind builds from the base type; any other kind keeps the layout
                        // itself as the current definition.
                        context.Definition = (dataType == 0) ? baseType : ((LayoutItem) layout);
                        // initialValue is null on every pass, so ApplyPrimitive sets only the data
                        // type and leaves the entry's bytes as they were; the name below is
                        // replaced only when count is not 1.
                        context.InitialValue = initialValue;
                        if ((count != 1) || (initialValue != null))
                        {
                            context.Name = name;
                        }
                        this.ApplyPrimitive(entry, context);
                    }
                }
            }
        }

        /// <summary>
        /// State passed down the build recursion and mutated as it goes. Definition is a field
        /// rather than a property so it can be filled directly by TryGetValue's out argument.
        /// </summary>
        internal class BuildContext
        {
            public string Name;
            public uint Size;
            public DefaultValueDefinition InitialValue;
            internal LayoutItem Definition;
        }
    }

    /// <summary>
    /// Holds the built entries keyed by object index in ascending order, together with the session,
    /// module id and profile body used to build them. The entry map, module id and header have
    /// private setters and are fixed by the constructor, while the session can be replaced.
    /// </summary>
    internal class ObjectDictionary
    {
        private SortedDictionary<uint, Entry2> entries;
        private CoreSession device;
        private uint moduleId;
        private DictionaryDefinition header;

        [System.Runtime.CompilerServices.SpecialName]
        public SortedDictionary<uint, Entry2> Entries() => 
            this.entries;

        [System.Runtime.CompilerServices.SpecialName]
        private void Entries(SortedDictionary<uint, Entry2> value)
        {
            this.entries = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal CoreSession Device() => 
            this.device;

        [System.Runtime.CompilerServices.SpecialName]
        internal void Device(CoreSession value)
        {
            this.device = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal uint ModuleId() => 
            this.moduleId;

        [System.Runtime.CompilerServices.SpecialName]
        private void ModuleId(uint value)
        {
            this.moduleId = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal DictionaryDefinition Header() => 
            this.header;

        [System.Runtime.CompilerServices.SpecialName]
        private void Header(DictionaryDefinition value)
        {
            this.header = value;
        }

        internal ObjectDictionary(CoreSession device, uint moduleId, DictionaryDefinition header)
        {
            this.Entries(new SortedDictionary<uint, Entry2>());
            this.Device(device);
            this.ModuleId(moduleId);
            this.Header(header);
        }

        /// <summary>
        /// The base version does nothing and IsWritable always reports false, so any reset or write
        /// support has to come from a subclass.
        /// </summary>
        public virtual void Reset()
        {
        }

        public virtual bool IsWritable(uint index, bool complete) => 
            false;
    }

    /// <summary>
    /// One object of the dictionary. The constructor always gives it a DataValue, while Children
    /// stays null unless an enumeration build attaches options.
    /// </summary>
    internal class Entry2
    {
        private ObjectDictionary owner;
        private uint index;
        private string name;
        private uint subIndex;
        private EntryList children;
        private DataValue value;
        private uint access;

        [System.Runtime.CompilerServices.SpecialName]
        internal ObjectDictionary Owner() => 
            this.owner;

        [System.Runtime.CompilerServices.SpecialName]
        internal void Owner(ObjectDictionary value)
        {
            this.owner = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public uint Index() => 
            this.index;

        [System.Runtime.CompilerServices.SpecialName]
        public void Index(uint value)
        {
            this.index = value;
        }

        /// <summary>
        /// Splits the 16-bit index into three parts: bit 15 picks one of two labels, bits 12 to 14
        /// give a value from 0 to 7, and the low 12 bits give 0 to 4095. Example: index 0x9ABC
        /// gives bit 15 set, 1 and 2748; bits above 15 are ignored.
        /// </summary>
        public string FormatAddress()
        {
            uint num = this.Index() & ((uint) 0x8000);
            uint num2 = (this.Index() >> 12) & 7;
            uint num3 = this.Index() & ((uint) 0xfff);
            return string.Format(Localization.Messages.QI(), new object[] { (num != 0) ? Localization.Messages.QJ() : Localization.Messages.Qi(), num2, num3 });
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string Name() => 
            this.name;

        [System.Runtime.CompilerServices.SpecialName]
        public void Name(string value)
        {
            this.name = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public uint SubIndex() => 
            this.subIndex;

        [System.Runtime.CompilerServices.SpecialName]
        public void SubIndex(uint value)
        {
            this.subIndex = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public EntryList Children() => 
            this.children;

        [System.Runtime.CompilerServices.SpecialName]
        public void Children(EntryList value)
        {
            this.children = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public DataValue Value() => 
            this.value;

        [System.Runtime.CompilerServices.SpecialName]
        public void Value(DataValue value)
        {
            this.value = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public uint Access() => 
            this.access;

        [System.Runtime.CompilerServices.SpecialName]
        public void Access(uint value)
        {
            this.access = value;
        }

        public Entry2(ObjectDictionary owner)
        {
            this.Owner(owner);
            this.Value(new DataValue());
        }

        /// <summary>
        /// Base segment and description operations do nothing and report failure, with a zero
        /// length and the shared fallback text; subclasses supply real behaviour.
        /// </summary>
        public virtual void WriteSegment(byte subIndex, uint length)
        {
        }

        public virtual bool TryReadSegment(byte subIndex, uint length) => 
            false;

        public virtual bool TryReadDescription(byte subIndex, out uint length, out string description)
        {
            length = 0;
            description = Localization.Messages.N();
            return false;
        }

        public override string ToString() => 
            this.Name();

        /// <summary>
        /// Returns the shared fallback text for null or empty input and otherwise cuts the decoded
        /// text at the first NUL. Example: bytes 41 42 00 43 give "AB".
        /// </summary>
        public virtual string DecodeString(byte[] data, bool isUnicode)
        {
            if ((data == null) || (data.Length == 0))
            {
                return Localization.Messages.N();
            }
            if (isUnicode)
            {
                // UTF-16 input is converted to UTF-8 and then read as ASCII, so plain characters
                // survive but each byte of a multi-byte character becomes '?'. Example: UTF-16 41
                // 00 42 00 00 00 becomes 41 42 00 and decodes to "AB".
                Encoding unicode = Encoding.Unicode;
                Encoding uTF8 = Encoding.UTF8;
                data = Encoding.Convert(unicode, uTF8, data);
            }
            string s = new ASCIIEncoding().GetString(data);
            if (s.IndexOf('\0') == -1)
            {
                return s;
            }
            return s.Substring(0, s.IndexOf('\0'));
        }
    }

    /// <summary>
    /// A label and integer value pair used as one choice of an enumeration; ToString gives the
    /// label so lists of options display by name.
    /// </summary>
    internal class ChoiceOption
    {
        private string label;
        private int value;

        [System.Runtime.CompilerServices.SpecialName]
        public string Label() => 
            this.label;

        [System.Runtime.CompilerServices.SpecialName]
        public void Label(string value)
        {
            this.label = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int Value() => 
            this.value;

        [System.Runtime.CompilerServices.SpecialName]
        public void Value(int value)
        {
            this.value = value;
        }

        public override string ToString() => 
            this.Label();
    }

    /// <summary>
    /// Wraps the option list of an enumerated entry; the constructor guarantees Items is never null
    /// for a new instance.
    /// </summary>
    internal class EntryList
    {
        private List<ChoiceOption> items;

        [System.Runtime.CompilerServices.SpecialName]
        public List<ChoiceOption> Items() => 
            this.items;

        [System.Runtime.CompilerServices.SpecialName]
        public void Items(List<ChoiceOption> value)
        {
            this.items = value;
        }

        public EntryList()
        {
            this.Items(new List<ChoiceOption>());
        }
    }

    /// <summary>
    /// Raw bytes plus the RegisterKind that says how to read them. Readers treat byte 0 as least
    /// significant, as BitConverter does on little-endian hosts, and return fixed fallbacks instead
    /// of throwing when the bytes are missing or the wrong size.
    /// </summary>
    internal class DataValue
    {
        private byte[] bytes;
        private RegisterKind dataType;

        [System.Runtime.CompilerServices.SpecialName]
        public byte[] Bytes() => 
            this.bytes;

        [System.Runtime.CompilerServices.SpecialName]
        public void Bytes(byte[] value)
        {
            this.bytes = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public RegisterKind DataType() => 
            this.dataType;

        [System.Runtime.CompilerServices.SpecialName]
        public void DataType(RegisterKind value)
        {
            this.dataType = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool AsBool()
        {
            if ((this.Bytes() == null) || (this.Bytes().Length == 0))
            {
                return false;
            }
            return (this.Bytes()[0] != 0);
        }

        /// <summary>
        /// A one-byte array is reused; any other length, including null, is replaced by a new
        /// single byte, so earlier longer data is discarded.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void AsBool(bool value)
        {
            if ((this.Bytes() == null) || (this.Bytes().Length != 1))
            {
                this.Bytes(new byte[1]);
            }
            this.Bytes()[0] = value ? ((byte) 1) : ((byte) 0);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string AsAscii()
        {
            if (this.Bytes() == null)
            {
                return Localization.Messages.N();
            }
            return new ASCIIEncoding().GetString(this.Bytes());
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void AsAscii(string value)
        {
            // The bytes are replaced only when the assert call returns false; otherwise the
            // previous bytes stay.
            if (!Logger.InternalError.Assert(value != null, Localization.Messages.nP()))
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                this.Bytes(encoding.GetBytes(value));
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string AsUnicode()
        {
            if (this.Bytes() == null)
            {
                return Localization.Messages.N();
            }
            return new UnicodeEncoding().GetString(this.Bytes());
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void AsUnicode(string value)
        {
            if (!Logger.InternalError.Assert(value != null, Localization.Messages.np()))
            {
                UnicodeEncoding encoding = new UnicodeEncoding();
                this.Bytes(encoding.GetBytes(value));
            }
        }

        /// <summary>
        /// Needs exactly 4 bytes and returns NaN otherwise, so a 2-byte or 8-byte value is not
        /// widened or narrowed; AsDouble does the same with exactly 8 bytes.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public float AsFloat()
        {
            if ((this.Bytes() == null) || (this.Bytes().Length != 4))
            {
                return float.NaN;
            }
            return BitConverter.ToSingle(this.Bytes(), 0);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void AsFloat(float value)
        {
            this.Bytes(BitConverter.GetBytes(value));
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double AsDouble()
        {
            if ((this.Bytes() == null) || (this.Bytes().Length != 8))
            {
                return double.NaN;
            }
            return BitConverter.ToDouble(this.Bytes(), 0);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void AsDouble(double value)
        {
            this.Bytes(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// An empty or missing value reads as 0xFF, which cannot be told apart from a stored 0xFF;
        /// longer arrays return just their first byte.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public byte AsByte()
        {
            if ((this.Bytes() != null) && (this.Bytes().Length >= 1))
            {
                return this.Bytes()[0];
            }
            return 0xff;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void AsByte(byte value)
        {
            if ((this.Bytes() == null) || (this.Bytes().Length != 1))
            {
                this.Bytes(new byte[1]);
            }
            this.Bytes()[0] = value;
        }

        /// <summary>
        /// Unsigned reads pad short data with zeros and return all-ones when there is no data, for
        /// example 0xFFFF here and uint.MaxValue for 32 bits.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ushort AsUInt16()
        {
            byte[] numArray = this.ReadPadded(2, false);
            if (numArray != null)
            {
                return BitConverter.ToUInt16(numArray, 0);
            }
            return 0xffff;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public uint AsUInt32()
        {
            byte[] numArray = this.ReadPadded(4, false);
            if (numArray != null)
            {
                return BitConverter.ToUInt32(numArray, 0);
            }
            return uint.MaxValue;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public ulong AsUInt64()
        {
            byte[] numArray = this.ReadPadded(8, false);
            if (numArray != null)
            {
                return BitConverter.ToUInt64(numArray, 0);
            }
            return ulong.MaxValue;
        }

        /// <summary>
        /// The fallback for missing data is 127, while the wider signed readers fall back to -1.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public sbyte AsSByte()
        {
            if ((this.Bytes() != null) && (this.Bytes().Length >= 1))
            {
                return (sbyte) this.Bytes()[0];
            }
            return 0x7f;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void AsSByte(sbyte value)
        {
            if ((this.Bytes() == null) || (this.Bytes().Length != 1))
            {
                this.Bytes(new byte[1]);
            }
            this.Bytes()[0] = (byte) value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public short AsInt16()
        {
            byte[] numArray = this.ReadPadded(2, true);
            if (numArray != null)
            {
                return BitConverter.ToInt16(numArray, 0);
            }
            return -1;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int AsInt32()
        {
            byte[] numArray = this.ReadPadded(4, true);
            if (numArray != null)
            {
                return BitConverter.ToInt32(numArray, 0);
            }
            return -1;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public long AsInt64()
        {
            byte[] numArray = this.ReadPadded(8, true);
            if (numArray != null)
            {
                return BitConverter.ToInt64(numArray, 0);
            }
            return -1L;
        }

        /// <summary>
        /// Chooses a reader by data type and returns the result boxed. Several kinds share one
        /// reader, and any kind not listed, such as Register1, returns the raw byte array, which
        /// may itself be null.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public object ToTypedValue()
        {
            switch (this.DataType())
            {
                case RegisterKind.Register18:
                    return this.AsSByte();

                case RegisterKind.Register19:
                    return this.AsInt16();

                case RegisterKind.Register20:
                case RegisterKind.Register21:
                    return this.AsInt32();

                case RegisterKind.Register22:
                case RegisterKind.Register23:
                case RegisterKind.Register24:
                case RegisterKind.Register25:
                    return this.AsInt64();

                case RegisterKind.Register26:
                    return this.AsByte();

                case RegisterKind.Register27:
                    return this.AsUInt16();

                case RegisterKind.Register28:
                case RegisterKind.Register29:
                    return this.AsUInt32();

                case RegisterKind.Register30:
                case RegisterKind.Register31:
                case RegisterKind.Register32:
                case RegisterKind.Register33:
                    return this.AsUInt64();

                case RegisterKind.Register34:
                    return this.AsFloat();

                case RegisterKind.Register35:
                    return this.AsDouble();

                case RegisterKind.Register36:
                    return this.AsAscii();

                case RegisterKind.Register38:
                    return this.AsUnicode();

                case RegisterKind.Register2:
                case RegisterKind.Register3:
                    return this.AsBool();

                case RegisterKind.Register4:
                    return this.AsByte();

                case RegisterKind.Register5:
                case RegisterKind.Register16:
                    return this.AsUInt16();

                case RegisterKind.Register6:
                case RegisterKind.Register17:
                    return this.AsUInt32();

                case RegisterKind.Register7:
                case RegisterKind.Register8:
                case RegisterKind.Register9:
                case RegisterKind.Register10:
                case RegisterKind.Register11:
                case RegisterKind.Register12:
                case RegisterKind.Register13:
                case RegisterKind.Register14:
                case RegisterKind.Register15:
                    return this.AsByte();

                default:
                    return this.Bytes();
            }
        }

        /// <summary>
        /// ToTypedValue runs twice here; null arises when the default case returns no bytes, and a
        /// raw array prints as its type name rather than its contents.
        /// </summary>
        public override string ToString()
        {
            if (this.ToTypedValue() == null)
            {
                return Localization.Messages.N();
            }
            return this.ToTypedValue().ToString();
        }

        /// <summary>
        /// Returns a copy exactly length bytes long, or null when there are no bytes or more than 8
        /// are asked for. Signed reads fill with 0xFF first when the top bit of the last stored
        /// byte is set. Example: stored FE read as signed 16 bits gives FE FF, which is -2; read
        /// unsigned it gives FE 00, which is 254.
        /// </summary>
        private byte[] ReadPadded(uint length, bool signed)
        {
            if (((this.Bytes() == null) || (this.Bytes().Length < 1)) || (length > 8))
            {
                return null;
            }
            byte[] array = new byte[length];
            if (signed && ((this.Bytes()[this.Bytes().Length - 1] & 0x80) != 0))
            {
                for (int i = 0; i < length; i++)
                {
                    array[i] = 0xff;
                }
            }
            // Extra stored bytes beyond length are dropped from the high end, for example 34 12 01
            // read as 16 bits gives 0x1234; the sign test above still looks at the last stored
            // byte even when it is cut off here.
            Buffer.BlockCopy(this.Bytes(), 0, array, 0, Math.Min(this.Bytes().Length, (int) length));
            return array;
        }

        /// <summary>
        /// Replaces the bytes with a new array of length bytes only when both the source and the
        /// length are between 1 and 8; on failure the old bytes are kept and false is returned.
        /// </summary>
        private bool TrySetBytes(byte[] source, uint length)
        {
            if ((((source == null) || (source.Length < 1)) || (source.Length > 8)) || ((length < 1) || (length > 8)))
            {
                return false;
            }
            this.Bytes(new byte[length]);
            // A longer target is zero-filled past the source and a shorter one keeps only the low
            // bytes. Example: SetUInt32Bits with 0x12345678 and length 2 stores 78 56, and with
            // length 8 stores 78 56 34 12 followed by four zeros.
            Buffer.BlockCopy(source, 0, this.Bytes(), 0, Math.Min(source.Length, (int) length));
            return true;
        }

        public bool SetUInt64Bits(ulong value, uint length) => 
            this.TrySetBytes(BitConverter.GetBytes(value), length);

        public bool SetUInt32Bits(uint value, uint length) => 
            this.TrySetBytes(BitConverter.GetBytes(value), length);

        public bool SetInt64Bits(long value, uint length) => 
            this.TrySetBytes(BitConverter.GetBytes(value), length);

        public bool SetInt32Bits(int value, uint length) => 
            this.TrySetBytes(BitConverter.GetBytes(value), length);
    }
}
