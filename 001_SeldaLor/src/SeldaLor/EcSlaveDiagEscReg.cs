/*
 * Reads a block of one slave's ESC register memory through the master unit and decodes it against
 * a register catalog that is loaded once from an embedded XML resource. Each catalog register
 * found in the block becomes an Entry with typed value, display string and enum list, and each of
 * its bit fields becomes a SubEntry. Read stores the raw bytes and their base address as a
 * snapshot. The WriteEscReg overloads follow the owner links from SubEntry to Entry to this object
 * to reach that snapshot, encode the new value into it, and write the resulting bytes back to the
 * slave. For that reason a successful Read must come before any such write, while ReadEscRegister
 * and WriteEscRegister move raw bytes without touching the catalog or the snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using EcEniEngine;
using System.Collections.ObjectModel;

using EcResources;
using EcWrapperDotNet;
using EtherCatMaster;
using Logger = EcResources.Logger;

namespace SeldaLor
{
    /// <summary>
    /// The constructor is private, so instances come only from Create. Each instance stays bound to
    /// one slave.
    /// </summary>
    public class EcSlaveDiagEscReg
    {
        /// <summary>
        /// Supplies the station address and the master unit for every register read and write.
        /// </summary>
        private readonly EcSlave slave;

        /// <summary>
        /// Raw bytes from the last successful Read. Index 0 corresponds to register address Offset.
        /// </summary>
        private byte[] m_Data;
        private uint m_Offset;
        private uint m_Length;
        /// <summary>
        /// When true, bytes that no catalog register covers produce no Entry.
        /// </summary>
        private bool m_Compact;
        /// <summary>
        /// Starts as an empty read-only list and is replaced as a whole on every successful Read.
        /// </summary>
        private ReadOnlyCollection<Entry> m_Entries;

        public byte[] Data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }

        public uint Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }

        public uint Length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }

        public bool Compact
        {
            get { return m_Compact; }
            set { m_Compact = value; }
        }


        public ReadOnlyCollection<Entry> Entries
        {
            get { return m_Entries; }
            set { m_Entries = value; }
        }


        private EcSlaveDiagEscReg(EcSlave slave)
        {
            this.slave = slave;
            this.Entries = new List<Entry>().AsReadOnly();
        }

        /// <summary>
        /// The catalog lives in static state, so every instance in the process shares it.
        /// </summary>
        internal class EscRegisterCatalog
        {
            /// <summary>
            /// Stays null until a load finds the resource stream, then holds the parsed registers
            /// for later calls.
            /// </summary>
            private static List<CatalogRegister> m_EscObjects;

            /// <summary>
            /// Returns the cached list when there is one. Otherwise it parses the XML in one
            /// forward pass, tracking the open register, the open bit and the last element name,
            /// then caches the result.
            /// </summary>
            public static List<CatalogRegister> LoadCatalog()
            {
                if (m_EscObjects != null)
                {
                    return m_EscObjects;
                }

                Stream stream = EcResourcesHelper.GetEmbeddedResourceStream("SeldaLor.Resources.EscRegisters.xml", AppStrings.ResourceStrings.aaD());
                // A missing resource returns null without caching anything, so the next call tries
                // to load again.
                if (stream == null)
                {
                    return null;
                }


                List<CatalogRegister> escObjects = new List<CatalogRegister>();
                try
                {
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        // Moves onto the root element so that the loop reads its descendants.
                        reader.MoveToContent();
                        CatalogRegister currentObject = null;
                        CatalogSubRegister currentBit = null;
                        string currentNode = null;

                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                // Starts a new register. Clearing currentBit sends the following
                                // text back to register fields until the next bit element.
                                if (reader.Name.Equals("escobject"))
                                {
                                    currentObject = new CatalogRegister();
                                    currentObject.SubRegisters = new List<CatalogSubRegister>();
                                    currentBit = null;
                                    escObjects.Add(currentObject);
                                }
                                else if (reader.Name.Equals("bit"))
                                {
                                    // A bit that appears before any escobject is still filled from
                                    // its text but is attached to no register.
                                    currentBit = new CatalogSubRegister();

                                    if (currentObject != null)
                                    {
                                        currentObject.SubRegisters.Add(currentBit);

                                        // With a ref attribute, the register takes the same list
                                        // instance as the first earlier register whose index
                                        // equals ref. Bits added to this register afterwards land
                                        // in that shared list, and registers later in the file are
                                        // not searched.
                                        string sRef = reader.GetAttribute("ref");
                                        if (!string.IsNullOrEmpty(sRef))
                                        {
                                            uint index = (uint)EcTypeConverter.ConvertNum(sRef, false);

                                            // For MFC registers we reuse the Bit list from the original object in order
                                            // to get the description updated when changing Extd parameters.
                                            foreach (CatalogRegister currObject in escObjects)
                                            {
                                                if (currObject.ByteOffset2 == index)
                                                {
                                                    currentObject.SubRegisters = currObject.SubRegisters;
                                                    break;
                                                }
                                            }
                                        }
                                    }                                
                                }
                                else
                                {
                                    // Any other element name, known or not, is remembered so that
                                    // the next text node can be routed by it.
                                    currentNode = reader.Name;
                                }
                            }
                            else if (reader.NodeType == XmlNodeType.Text)
                            {
                                // Text goes to the current bit while one is open in the current
                                // register, else to the register; each switch ignores names it
                                // does not know.
                                if (currentNode != null)
                                {
                                    if (currentObject != null && currentBit == null)
                                    {
                                        UpdateEscObject(currentNode, reader.Value, currentObject);
                                    }

                                    if (currentBit != null)
                                    {
                                        UpdateBit(currentNode, reader.Value, currentBit);
                                    }
                                }
                                // The name is cleared after every text node, so only the first
                                // text node after an element start is applied.
                                currentNode = null;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A parse error is only reported through the assert. The registers read up to
                    // that point are still cached and returned.
                    Logger.InternalError.Assert(false, e.Message);
                }

                m_EscObjects = escObjects;
                return m_EscObjects;
            }

            /// <summary>
            /// Fills register fields from element text. The index value becomes the byte address
            /// that CreateEscEntries matches against.
            /// </summary>
            private static void UpdateEscObject(string node, string value, CatalogRegister currentObject)
            {                
                switch (node)
                {
                    case "name":
                        currentObject.Name5 = value;
                        break;

                    case "comment":
                        currentObject.Description = value;
                        break;

                    case "index":
                        currentObject.ByteOffset2 = (uint)EcTypeConverter.ConvertNum(value, false);
                        break;

                    case "bitlen":
                        // The catalog gives the size in bytes and it is stored in bits: a bitlen
                        // of 2 becomes 16, and the type is generated for 16 bits.
                        currentObject.BitLength3 = (uint)EcTypeConverter.ConvertNum(value, false) * 8;
                        currentObject.Type4 = EcTypeConverter.GenerateTypeByLength(currentObject.BitLength3, false);
                        break;
                }
            }

            private static void UpdateBit(string node, string value, CatalogSubRegister currentBit)
            {
                switch (node)
                {
                    // The defaults describe a single bit, which is then refined from the text.
                    case "bits":
                        currentBit.Bits2 = value;
                        currentBit.BitOffset2 = 0;
                        currentBit.BitLength2 = 1;
                        currentBit.Type3 = EcTypeConverter.GenerateTypeByLength(currentBit.BitLength2, false);

                        // A range is written msb:lsb, so "7:4" gives BitOffset2 4 and BitLength2 7
                        // - 4 + 1 = 4, and the type is regenerated for that length.
                        if (currentBit.Bits2.IndexOf(':') != -1)
                        {
                            String msb = currentBit.Bits2.Substring(0, currentBit.Bits2.IndexOf(':'));
                            String lsb = currentBit.Bits2.Substring(currentBit.Bits2.IndexOf(':') + 1);
                            currentBit.BitOffset2 = (uint)EcTypeConverter.ConvertNum(lsb, false);
                            currentBit.BitLength2 = (uint)EcTypeConverter.ConvertNum(msb, false) - (uint)EcTypeConverter.ConvertNum(lsb, false) + 1;
                            currentBit.Type3 = EcTypeConverter.GenerateTypeByLength(currentBit.BitLength2, currentBit.BitOffset2 % 8 > 1);
                        }
                        else
                        {
                            // A single number such as "3" gives bit offset 3 and keeps length 1.
                            currentBit.BitOffset2 = (uint)EcTypeConverter.ConvertNum(currentBit.Bits2, false);
                        }

                        break;

                    case "name":
                        currentBit.Name4 = value;
                        break;

                    case "comment":
                        // Comment text is kept as value=name pairs, which ParseBitEnumString
                        // splits later.
                        currentBit.EnumValues2 = value;
                        break;

                    case "access":
                        // Access text goes to ReadAccess and default text to WriteAccess.
                        // IsReadOnly reads both.
                        currentBit.ReadAccess = value;
                        break;

                    case "default":
                        currentBit.WriteAccess = value;
                        break;

                    case "bitvalues":
                        currentBit.Remarks = value;
                        break;
                }       
            }

            public class CatalogRegister
            {
                public string Name5 { get; set; }
                public string Description { get; set; }
                public uint ByteOffset2 { get; set; }
                public uint BitLength3 { get; set; }
                public string Type4 { get; set; }
                public List<CatalogSubRegister> SubRegisters { get; set; }
            }

            public class CatalogSubRegister
            {
                public string Name4 { get; set; }
                public string EnumValues2 { get; set; }
                public uint BitOffset2 { get; set; }
                public uint BitLength2 { get; set; }
                public string Type3 { get; set; }
                public string Bits2 { get; set; }
                public string ReadAccess { get; set; }
                public string WriteAccess { get; set; }
                public string Remarks { get; set; }

                /// <summary>
                /// Returns false when either access string is null or empty. Otherwise it returns
                /// true only when neither string contains the text from
                /// AppStrings.ResourceStrings.aaC().
                /// </summary>
                public bool IsReadOnly()
                {
                    if (string.IsNullOrEmpty(ReadAccess) || string.IsNullOrEmpty(WriteAccess))
                    {
                        return false;
                    }

                    return ReadAccess.IndexOf(AppStrings.ResourceStrings.aaC()) == -1 && WriteAccess.IndexOf(AppStrings.ResourceStrings.aaC()) == -1;
                }
            }
        }

        #region Class Entry

        /// <summary>
        /// Splits on ';' and then on '='. "0=Off;1=On" gives Value "0" with Name "Off" and Value
        /// "1" with Name "On". Pieces without exactly one '=' are skipped, and null input gives an
        /// empty list.
        /// </summary>
        private static List<EnumEntry> ParseBitEnumString(string str)
        {
            List<EnumEntry> list = new List<EnumEntry>();
            if (str != null)
            {
                string[] values = str.Split(new[] { ';' });

                if (values.Length > 0)
                {
                    foreach(string val in values)
                    {
                        string[] temp = val.Split(new[] { '=' });
                        if(temp.Length == 2)
                        {
                            EnumEntry entry = new EnumEntry();
                            entry.Name = temp[1].Trim();
                            entry.Value = temp[0].Trim();
                            list.Add(entry);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// refOffset is the address of buffer byte 0, so dataOffset - refOffset is the register's
        /// position in the buffer. A Read at 0x100 puts register 0x110 at byte 0x10.
        /// </summary>
        private static object GetBitValue(uint refOffset, byte[] data, uint dataOffset, uint bitOffset, uint bitLength, string type, string enumValue)
        {
            object retVal;
            // When this length check fails, the result is 0 instead of a decoded value.
            if (data.Length >= dataOffset - refOffset + bitLength/8)
            {
                retVal = Master.ReadTypedValue(data, dataOffset - refOffset, bitOffset, bitLength, type, false);

                // With enum text, the result is the position of the first pair whose value text
                // equals the decoded value's text, not the decoded value itself. For "0=Off;1=On"
                // and decoded 1 the result is 1, and no match gives 0.
                if (!string.IsNullOrEmpty(enumValue))
                {
                    List<EnumEntry> entriesList = ParseBitEnumString(enumValue);
                    if (entriesList != null)
                    {
                        for (int i = 0; i < entriesList.Count; i++)
                        {
                            if (entriesList[i].Value.Equals(retVal.ToString()))
                            {
                                return i;
                            }
                        }

                        return 0;
                    }
                }
            }
            else
            {
                retVal = 0;
            }

            return retVal;
        }

        /// <summary>
        /// Uses the same position and length check as GetBitValue, and returns "????" when the
        /// check fails.
        /// </summary>
        private static string GetBitValueAsString(uint refOffset, byte[] data, uint dataOffset, uint bitOffset, uint bitLength, string type)
        {
            return data.Length >= dataOffset - refOffset + bitLength/8 ? Master.FormatValue(data, dataOffset - refOffset, bitOffset, bitLength, type) : "????";
        }

        /// <summary>
        /// Returns null instead of an instance when AssertArgument returns true for the check that
        /// slave is non-null.
        /// </summary>
        public static EcSlaveDiagEscReg Create(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "slave"))
            {
                return null;
            }

            return new EcSlaveDiagEscReg(slave);
        }

        /// <summary>
        /// Reads length bytes starting at offset from the slave.
        /// </summary>
        public bool Read(ushort offset, ushort length, bool compact)
        {
            byte[] temp = new byte[(int)length];

            // On a failed read the previous Data, Offset, Length, Compact and Entries stay
            // unchanged.
            if(!slave.Device.GetMasterUnit().ReadRegisterBlock((ushort)slave.Address, offset, ref temp))
            {
                return false;
            }

            Data = temp;
            Offset = offset;
            Length = length;
            Compact = compact;

            // Entries are decoded from the same buffer stored in Data, so values and snapshot
            // agree.
            Entries = CreateEscEntries(temp, offset, length, compact).AsReadOnly();
            return true;
        }

        /// <summary>
        /// Walks the addresses from offset up to offset plus the smaller of length and the buffer
        /// size. At each address it takes the first catalog register starting there; an uncovered
        /// byte gets a plain UINT8 entry unless compact is set.
        /// </summary>
        public List<Entry> CreateEscEntries(byte[] escRegisters, ushort offset, ushort length, bool compact)
        {
            List<Entry> tempEntries = new List<Entry>();

            for (uint j = offset; j < offset + Math.Min(length, escRegisters.Length); j++)
            {
                bool found = false;

                // Find entries.
                foreach (EscRegisterCatalog.CatalogRegister eSCObject in EscRegisterCatalog.LoadCatalog())
                {
                    // There may be several entriesList with the same offset, always use the first one.
                    if (eSCObject.ByteOffset2 == j)
                    {
                        found = true;

                        // The register is read from bit 0 over its full length, with no enum
                        // mapping, so Value is the raw typed value.
                        Entry tempEntry = new Entry();
                        tempEntry.SetOwner(this);
                        tempEntry.ByteOffset = eSCObject.ByteOffset2;
                        tempEntry.BitLength = eSCObject.BitLength3;
                        tempEntry.Name = eSCObject.Name5;
                        tempEntry.Value = GetBitValue((uint)offset, escRegisters, eSCObject.ByteOffset2, 0, eSCObject.BitLength3, eSCObject.Type4, null);
                        // The register's enum list comes from its catalog Description, which is
                        // the comment element.
                        tempEntry.EnumValues = ParseBitEnumString(eSCObject.Description);
                        tempEntry.ValueAsString = GetBitValueAsString((uint) offset, escRegisters, eSCObject.ByteOffset2, 0, eSCObject.BitLength3, eSCObject.Type4);
                        tempEntry.Type = eSCObject.Type4;
                        Entry entry = tempEntry;

                        tempEntries.Add(entry);

                        // Counts read-only sub-entries. The entry becomes ReadOnly when this
                        // equals the catalog's sub-register count, so a register with no
                        // sub-registers is ReadOnly.
                        int hiddenDownCount = 0;

                        foreach (EscRegisterCatalog.CatalogSubRegister bit in eSCObject.SubRegisters)
                        {
                            // Bit fields are skipped when they extend past the end of the buffer,
                            // and all later bits of that register go with them.
                            if (escRegisters.Length * 8 < (eSCObject.ByteOffset2 - offset) * 8 + bit.BitOffset2 + bit.BitLength2)
                            {
                                break;
                            }

                            SubEntry tempSubEntry = new SubEntry();

                            tempSubEntry.SetOwner(entry);
                            tempSubEntry.Bits = bit.Bits2;
                            tempSubEntry.Name = bit.Name4;
                            tempSubEntry.BitOffset = bit.BitOffset2;
                            tempSubEntry.BitLength = bit.BitLength2;
                            tempSubEntry.ReadOnly = bit.IsReadOnly();
                            // Passing the bit's enum text makes Value the enum position from
                            // GetBitValue, while ValueAsString holds the formatted raw value.
                            tempSubEntry.Value = GetBitValue((uint)offset, escRegisters, eSCObject.ByteOffset2, bit.BitOffset2, bit.BitLength2, bit.Type3, bit.EnumValues2);
                            tempSubEntry.EnumValues = ParseBitEnumString(bit.EnumValues2);
                            tempSubEntry.ValueAsString = GetBitValueAsString((uint) offset, escRegisters, eSCObject.ByteOffset2, bit.BitOffset2, bit.BitLength2, bit.Type3);
                            tempSubEntry.Type = bit.Type3;

                            SubEntry subEntry = tempSubEntry;

                            entry.SubEntries.Add(subEntry);

                            // Keep track of ReadOnly subentries in entry.
                            if (subEntry.ReadOnly)
                            {
                                hiddenDownCount++;
                            }
                        }

                        // Hide entry if all containing bit are readonly.
                        entry.ReadOnly = eSCObject.SubRegisters.Count == hiddenDownCount;

                        // Skips the register's remaining bytes. A 32-bit register gives byteCount
                        // 4, j += 3, and the loop increment then lands on the first address after
                        // it.
                        var byteCount = eSCObject.BitLength3 / 8;
                        if (byteCount <= 1) break;
                        j += (ushort)(byteCount - 1);
                        // Stops scanning the catalog after the first register at this address.
                        break;
                    } 
                }

                // In non-compact mode each uncovered byte gets an unnamed one-byte UINT8 entry.
                if (!compact && !found)
                {
                    Entry tempEntry = new Entry();
                    tempEntry.SetOwner(this);
                    tempEntry.ByteOffset = j;
                    tempEntry.BitLength = 8;
                    tempEntry.Name = String.Empty;
                    tempEntry.Value = GetBitValue((uint) offset, escRegisters, j, 0, 8, EcEniObjectDefines.TYPE_UINT8, String.Empty);
                    tempEntry.ValueAsString = GetBitValueAsString((uint) offset, escRegisters, j, 0, 8, EcEniObjectDefines.TYPE_UINT8);
                    tempEntry.Type = EcEniObjectDefines.TYPE_UINT8;
                    Entry tempEntry2 = tempEntry;


                    tempEntries.Add(tempEntry2);

                }
            }

            return tempEntries;
        }

        /// <summary>
        /// Writes through the snapshot of the Read that produced the entry, so the entry must come
        /// from this object's Entries.
        /// </summary>
        public bool WriteEscReg(Entry escRegEntry, object newValue)
        {
            return WriteOldEscRegisters(slave, escRegEntry.GetOwner().Data, escRegEntry.GetOwner().Offset, escRegEntry.ByteOffset, 0, escRegEntry.BitLength, escRegEntry.Type, newValue.ToString());
        }

        /// <summary>
        /// Reaches the snapshot through the parent entry's owner and writes only this bit field's
        /// range.
        /// </summary>
        public bool WriteEscReg(SubEntry escRegSubEntry, object newValue)
        {
            Entry escRegEntry = escRegSubEntry.GetOwner();
            return WriteOldEscRegisters(slave, escRegEntry.GetOwner().Data, escRegEntry.GetOwner().Offset, escRegEntry.ByteOffset, escRegSubEntry.BitOffset, escRegSubEntry.BitLength, escRegSubEntry.Type, newValue.ToString());
        }

        /// <summary>
        /// Encodes the text value into the snapshot bytes at registerOffset - baseOffset. If
        /// encoding returns null, nothing is written and the result is false.
        /// </summary>
        private static bool WriteOldEscRegisters(EcSlave eniSlave, byte[] escRegistersData, uint baseOffset, uint registerOffset, uint bitOffset, uint bitLength, string type, string value)
        {
            byte[] writeData = Master.EncodeTextValue(escRegistersData, registerOffset - baseOffset, bitOffset, bitLength, type, value);

            if (writeData != null)
            {
                // Write data back to ESC.
                uint offset = registerOffset;
                // Whole bytes of bitOffset move the write address forward. Register 0x120 with
                // bitOffset 10 is written at 0x121, and bitOffset values below 8 keep the register
                // start.
                if (bitOffset >= 8)
                {
                    uint offsetIncrease = bitOffset / 8;
                    offset += offsetIncrease;
                }

                // Returns true only when the master unit accepts the write.
                if (eniSlave.Device.GetMasterUnit().TryWriteRegisters((ushort) eniSlave.Address, (ushort) offset, writeData))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Raw read into a new buffer of dataSize bytes. The snapshot and Entries are left
        /// unchanged.
        /// </summary>
        public bool ReadEscRegister(ushort wRegisterOffset, uint dataSize, out byte[] data)
        {
            data = new byte[(int) dataSize];
            return this.slave.Device.GetMasterUnit().ReadRegisterBlock((ushort) this.slave.Address, wRegisterOffset, ref data);
        }

       /// <summary>
       /// Raw write of the given bytes at wRegisterOffset, with no encoding and no snapshot update.
       /// </summary>
       public bool WriteEscRegister(ushort wRegisterOffset, byte[] data)
        {
            return slave.Device.GetMasterUnit().TryWriteRegisters((ushort) slave.Address, wRegisterOffset, data);
        }

        /// <summary>
        /// One catalog register, or one uncovered byte, decoded from a Read. The owner link is what
        /// the write path uses to find the snapshot.
        /// </summary>
        public class Entry
        {
            private EcSlaveDiagEscReg m_Parent;
            private string m_Name;
            private string m_Type;
            private uint m_ByteOffset;
            private uint m_BitLength;
            private bool m_ReadOnly;
            private object m_Value;
            private string m_ValueAsString;
            private List<EnumEntry> m_EnumValues;
            private List<SubEntry> m_SubEntries;

            /// <summary>
            /// Returns the object that created this entry; CreateEscEntries sets it through
            /// SetOwner.
            /// </summary>
            internal EcSlaveDiagEscReg GetOwner()
            {
                return this.m_Parent;
            }

            internal void SetOwner(EcSlaveDiagEscReg newParent)
            {
                this.m_Parent = newParent;
            }

            public string Name
            {
                get { return this.m_Name; }
                set { this.m_Name = value; }
            }

            public string Type
            {
                get { return this.m_Type; }
                set { this.m_Type = value; }
            }

            public uint ByteOffset
            {
                get { return this.m_ByteOffset; }
                set { this.m_ByteOffset = value; }
            }

            public uint BitLength
            {
                get { return this.m_BitLength; }
                set { this.m_BitLength = value; }
            }

            public bool ReadOnly
            {
                get { return this.m_ReadOnly; }
                set { this.m_ReadOnly = value; }
            }

            public object Value
            {
                get { return this.m_Value; }
                set { this.m_Value = value; }
            }

            public string ValueAsString
            {
                get { return this.m_ValueAsString; }
                set { this.m_ValueAsString = value; }
            }

            public List<EnumEntry> EnumValues
            {
                get { return this.m_EnumValues; }
                set { this.m_EnumValues = value; }
            }

            /// <summary>
            /// Only the setter is private. The list itself is mutable, and CreateEscEntries appends
            /// to it.
            /// </summary>
            public List<SubEntry> SubEntries
            {
                get { return this.m_SubEntries; }
                private set { this.m_SubEntries = value; }
            }

            public Entry()
            {
                this.EnumValues = new List<EnumEntry>();
                this.SubEntries = new List<SubEntry>();
            }
        }

        /// <summary>
        /// One bit field of a register. The owner link leads back to the parent Entry.
        /// </summary>
        public class SubEntry
        {
            private Entry m_Parent;
            private string m_Name;
            private string m_Bits;
            private string m_Type;
            private uint m_BitOffset;
            private uint m_BitLength;
            private bool m_ReadOnly;
            private object m_Value;
            private string m_ValueAsString;
            private List<EnumEntry> m_EnumValues;

            internal Entry GetOwner()
            {
                return this.m_Parent;
            }

            internal void SetOwner(Entry newParent)
            {
                this.m_Parent = newParent;
            }

            public string Name
            {
                get { return this.m_Name; }
                set { this.m_Name = value; }
            }

            public string Bits
            {
                get { return this.m_Bits; }
                set { this.m_Bits = value; }
            }

            public string Type
            {
                get { return this.m_Type; }
                set { this.m_Type = value; }
            }

            public uint BitOffset
            {
                get { return this.m_BitOffset; }
                set { this.m_BitOffset = value; }
            }

            public uint BitLength
            {
                get { return this.m_BitLength; }
                set { this.m_BitLength = value; }
            }

            public bool ReadOnly
            {
                get { return this.m_ReadOnly; }
                set { this.m_ReadOnly = value; }
            }

            public object Value
            {
                get { return this.m_Value; }
                set { this.m_Value = value; }
            }

            public string ValueAsString
            {
                get { return this.m_ValueAsString; }
                set { this.m_ValueAsString = value; }
            }

            public List<EnumEntry> EnumValues
            {
                get { return this.m_EnumValues; }
                set { this.m_EnumValues = value; }
            }

            public SubEntry()
            {
                this.EnumValues = new List<EnumEntry>();
            }
        }

        /// <summary>
        /// ToString returns Name, so a list of these shows the names and not the values.
        /// </summary>
        public class EnumEntry
        {
            private string m_Name;
            private string m_Value;

            public string Name
            {
                get { return this.m_Name; }
                set { this.m_Name = value; }
            }

            public string Value
            {
                get { return this.m_Value; }
                set { this.m_Value = value; }
            }

            public override string ToString()
            {
                return Name;
            }
        }

        #endregion
    }
}
