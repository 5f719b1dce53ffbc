using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.IO;
using System.Linq;
using System.Xml;
using EcEniEngine;
using EcResources;
using EtherCatMaster;
using Logger = EcResources.Logger;

namespace SeldaLor
{
    /// <summary>
    /// Addresses the EtherCAT Slavecontroller Special Function Register(SFR) that
    /// are located in I2C(International Industry Code - IIC) - EEPROM(Electrical
    /// Erasable Programmable Read-Only Memory).
    /// </summary>
    public class EcSlaveDiagEeprom
    {
        #region class fields

        /// <summary>
        /// EEPROM word address of the first word to be read(address is word-wise).
        /// </summary>
        private const ushort EEPROM_ARRAY_WORD_BASE_ADDRESS = 0x0000;

        /// <summary>
        /// Size of the EEPROM image in 16-bit words. 0x86 is 134 words, which is 268 bytes.
        /// </summary>
        private const ushort EEPROM_ARRAY_SIZE_IN_WORD = 0x86;

        /// <summary>
        /// Access to the EthernetSlaveController. The methods provided by this class
        /// will forward all read/write accesses to the I2C-EEPROM.
        /// </summary>
        private readonly EcSlave m_oSlave = null;

        /// <summary>
        /// The EEPROM-data
        /// </summary>
        private byte[] m_aEepromData;

        /// <summary>
        /// The EEPROM-entries
        /// </summary>
        private ReadOnlyCollection<Entry> m_oEntries;

        #endregion

        #region properties

        /// <summary>
        /// The EEPROM-data
        /// </summary>
        public byte[] Data
        {
            get { return m_aEepromData; }
            set { m_aEepromData = value; }
        }

        /// <summary>
        /// The read-only-list of the entries in the EEPROM
        /// </summary>
        public ReadOnlyCollection<Entry> Entries
        {
            get { return m_oEntries; }
            private set { m_oEntries = value; }
        }

        #endregion properties

        #region c'tors/d'tor

        /// <summary>
        /// Initializes a new instance of the <see cref="EcSlaveDiagEeprom"/> class.
        /// 
        /// Note: The 'Create' method is used to create the
        /// instance of the <see cref="EcSlaveDiagEeprom"/> class.
        /// </summary>
        /// <param name="slave">The EtherCAT slave which is accessed.</param>
        private EcSlaveDiagEeprom(EcSlave slave)
        {
            // The slave is stored without a null check here. Create rejects a null slave before
            // this constructor runs.
            this.m_oSlave = slave;
            // initialize the read-only list
            Entries = new List<Entry>().AsReadOnly();
        }

        #endregion

        #region methods

        /// <summary>
        /// Method to create the instance of the <see cref="EcSlaveDiagEeprom"/>
        /// class.
        /// </summary>
        /// <param name="slave">The EtherCAT slave which is accessed.</param>
        /// <returns>Returns the instance of the <see cref="EcSlaveDiagEeprom"/>
        /// class or null in case of an error.</returns>
        public static EcSlaveDiagEeprom Create(EcSlave slave)
        {
            // asserts
            if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.Jc()))
                return null;

            EcSlaveDiagEeprom instance = new EcSlaveDiagEeprom(slave);
            return instance;
        }

        /// <summary>
        /// Reads the EEPROM data from the specified
        /// <see cref="EEPROM_ARRAY_WORD_BASE_ADDRESS" /> on and stores the result
        /// in the private field <see cref="m_aEepromData"/>.
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        public bool Read()
        {
            byte[] aEepromData = null;

            // get all data
            if (!m_oSlave.Device.GetMasterUnit().TryReadEeprom((UInt16)m_oSlave.Address,
                    EEPROM_ARRAY_WORD_BASE_ADDRESS, EEPROM_ARRAY_SIZE_IN_WORD * 2,
                    out aEepromData))
            {
                return false;
            }

            // A null result means either the buffer or the definition table was unavailable. In
            // that case the method still returns true, and the previous Data and Entries are kept
            // unchanged.
            if (CreateEepromEntries(aEepromData) == null)
            {
                return true;
            }

            // stored the data
            Data = aEepromData;

            // stored the entries
            Entries = CreateEepromEntries(aEepromData).AsReadOnly();

            return true;
        }

        /// <summary>
        /// Creates the entries.
        /// </summary>
        /// <param name="eepromData">The eeprom data.
        /// Note: This parameter is used to avoid reloading the complete eeprom data.</param>
        /// <returns>Returns the list of entries.</returns>
        public List<Entry> CreateEepromEntries(byte[] eepromData)
        {
            List<Entry> entryList = new List<Entry>();
            // The shared cached definition list is returned here. Changes to its items affect
            // every instance.
            List<EepromDefinitionLoader.EepromDefinition> entries = EepromDefinitionLoader.LoadDefinitions();

            // check if data and entries are readable
            if ((eepromData == null) ||
                (entries == null) ||
                (entries.Count == 0))
            {
                // nothing to evaluate
                return null;
            }

            // The loop index is compared to word offsets, but it runs over the byte length of the
            // buffer. Each definition is matched at most once. The break stops the inner scan
            // after the first definition whose offset equals the index.
            for (UInt16 i = 0; i < (eepromData.Length); i++)
            {
                foreach (EepromDefinitionLoader.EepromDefinition entry in entries)
                {
                    // if it matches the direct address, use it to find the correct name
                    if (entry.Offset2 == i)
                    {
                        Entry newEntry = new Entry
                        {
                            Offset = entry.Offset2,
                            Length = entry.Length2,
                            Name = entry.Name3,
                            Value = Master.ReadTypedValue(eepromData, entry.Offset2 * 2, 0, entry.Length2, entry.Type2, false),
                            ReadOnly = entry.ReadOnly2,
                            Type = entry.Type2
                        };
                        newEntry.SetOwner(this);
                        // The text form uses the entry's bit length for formatting.
                        newEntry.ValueAsString = EcTypeConverter.ConvertNumericValueToString(newEntry.Value, entry.Length2);
                        entryList.Add(newEntry);

                        // skip to next entry, cause there might be duplicates of this offset, but not the offset, which leads to invalid data
                        break;
                    }
                }
            }

            return entryList;
        }

        /// <summary>
        /// Writes the entry to the slave.
        /// </summary>
        /// <param name="eepromEntry">The eeprom entry to write.</param>
        /// <param name="newValue">The new value.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        public bool Write(Entry eepromEntry, object newValue)
        {
            // The new value is encoded against the owner's current Data at the entry's byte
            // position (word offset times 2). The offset passed to the device stays in words. A
            // null result from the encoder skips the device write, and the method returns false.
            byte[] data = Master.EncodeTextValue(eepromEntry.GetOwner().Data, eepromEntry.Offset * 2, 0,
                eepromEntry.Length, eepromEntry.Type, newValue.ToString());

            if (data != null &&
                m_oSlave.Device.GetMasterUnit().WriteSdo((UInt16)m_oSlave.Address,
                    (UInt16)eepromEntry.Offset, data))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the eeprom from the slave.
        /// Note: 16-bit mode access: the eeprom is addressed in WORD not in BYTE!
        /// </summary>
        /// <param name="wEepromStartOffset">Start address in I2C-EEPROM in word.</param>
        /// <param name="dataSize">Size of the data to read in byte.</param>
        /// <param name="data">The complete data on success.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>
        /// Returns true in case of success otherwise false.
        /// </returns>
        public bool ReadCompleteEeprom(UInt16 wEepromStartOffset, UInt32 dataSize, out byte[] data, UInt32 timeout)
        {
            // wEepromStartOffset is a word address and dataSize is in bytes.
            return m_oSlave.Device.GetMasterUnit().UploadSdoBuffer((UInt16)m_oSlave.Address, wEepromStartOffset, dataSize,
                out data, timeout);
        }

        /// <summary>
        /// Writes the eeprom from the slave.
        /// Note: 16-bit mode access: the eeprom is addressed in WORD not in BYTE!
        /// </summary>
        /// <param name="wEepromStartOffset">The start offset.</param>
        /// <param name="data">The data to write.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>
        /// Returns true in case of success otherwise false.
        /// </returns>
        public bool WriteCompleteEeprom(UInt16 wEepromStartOffset, byte[] data, UInt32 timeout)
        {
            return m_oSlave.Device.GetMasterUnit().WriteSdoWithTimeout((UInt16)m_oSlave.Address, wEepromStartOffset, data, timeout);
        }

        /// <summary>
        /// Reads the slave alias address.
        /// </summary>
        /// <param name="address">The address read.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        public bool ReadStationAliasAddress(out ushort address)
        {
            // The output is set to 0 first, so the caller sees 0 whenever the read fails.
            address = 0;
            byte[] aTemp = null;

            // Reads the EtherCAT configured slave address
            if (!m_oSlave.Device.GetMasterUnit().TryReadEeprom((UInt16)m_oSlave.Address, 0x0004, 0x0004,
                 out aTemp))
            {
                return false;
            }

            // The two words starting at word address 4 are read. The alias is decoded from the
            // first 16 bits of the returned buffer.
            address = (UInt16)Master.ReadTypedValue(aTemp, 0, 0, 16, AppStrings.ResourceStrings.et(), false);
            return true;
        }

        /// <summary>
        /// Writes the slave alias address.
        /// </summary>
        /// <param name="address">Address to write.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        public bool WriteStationAliasAddress(ushort address)
        {
            // The alias write is passed to the device as one call for this slave. The raw buffer
            // in Data is not updated here.
            return m_oSlave.Device.WriteIdentificationValueToEeprom(m_oSlave, address);
        }
        #endregion methods


        #region inner classes

        /// <summary>
        /// Loads the EEPROM entry definitions from the embedded resource.
        /// </summary>
        internal class EepromDefinitionLoader
        {
            private static List<EepromDefinition> eepromEntries;

            public static List<EepromDefinition> LoadDefinitions()
            {
                // The definition table is parsed once and cached in a static field, so every
                // instance shares the same list and the same offsets. A missing resource returns
                // null and is not cached, so the load is tried again on the next call.
                if (eepromEntries != null)
                {
                    return eepromEntries;
                }

                // Determine path
                Stream resourceStream = EcResourcesHelper.GetEmbeddedResourceStream(AppStrings.ResourceStrings.iA(), AppStrings.ResourceStrings.aaA());

                if (resourceStream == null)
                {
                    return null;
                }

                List<EepromDefinition> tempList = new List<EepromDefinition>();

                try
                {
                    // Open the XML File for reading      
                    using (XmlReader xmlReader = XmlReader.Create(resourceStream))
                    {
                        xmlReader.MoveToContent();

                        EepromDefinition entry = null;
                        string nodeString = null;
                        while (xmlReader.Read())
                        {
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                if (xmlReader.Name.Equals(AppStrings.ResourceStrings.aaa()))
                                {
                                    // Each entry element starts a new definition. Child text nodes
                                    // that follow it are applied to the most recent definition.
                                    entry = new EepromDefinition();
                                    tempList.Add(entry);
                                }
                                else
                                {
                                    nodeString = xmlReader.Name;
                                }
                            }
                            else if (xmlReader.NodeType == XmlNodeType.Text)
                            {
                                if (nodeString != null && entry != null)
                                {
                                    FillEntry(nodeString, xmlReader.Value, entry);
                                }
                                // The element name is cleared after its text has been used. Text
                                // that appears without a preceding named child element is
                                // therefore ignored.
                                nodeString = null;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A parse error is only asserted and logged. The definitions collected before
                    // the error are still given offsets, cached and returned.
                    Logger.InternalError.Assert(false, ex.Message);
                }

                UInt32 counter = 0;

                foreach (EepromDefinition newEntry in tempList)
                {
                    newEntry.Offset2 = counter;
                    // Each definition's offset is the running sum of the word counts of the
                    // definitions before it, taken in file order. Length2 is in bits, so dividing
                    // by 8 and then by 2 turns it into 16-bit words. Two bytes give 16 bits, which
                    // is 1 word. Four bytes give 32 bits, which is 2 words. A definition of one
                    // byte gives 0 words, so the next definition gets the same offset.
                    uint length = newEntry.Length2 / 8 / 2;
                    counter += length;
                }

                eepromEntries = tempList;
                return eepromEntries;
            }

            private static void FillEntry(string node, string value, EepromDefinition entry)
            {
                if (node.Equals(AppStrings.ResourceStrings.jE()))
                {
                    // Name
                    entry.Name3 = value;
                }
                else if (node.Equals(AppStrings.ResourceStrings.aaB()))
                {
                    // Length
                    entry.Length2 = (UInt32)EcTypeConverter.ConvertNum(value, false) * 8;
                    // generate the type by length
                    entry.Type2 = EcTypeConverter.GenerateTypeByLength(entry.Length2, false);
                }
                else if (node.Equals(AppStrings.ResourceStrings.aab()))
                {
                    // Read Only - true or false
                    entry.ReadOnly2 = !value.Equals(AppStrings.ResourceStrings.aaC());
                }
            }

            public class EepromDefinition
            {
                public string Name3;
                public UInt32 Offset2;
                public UInt32 Length2;
                public string Type2;
                public bool ReadOnly2;
            }
        }

        /// <summary>
        /// Represents one Entry in the Eeprom of an EtherCAT Device.
        /// </summary>
        public class Entry
        {
            private EcSlaveDiagEeprom m_oOwner;

            internal EcSlaveDiagEeprom GetOwner()
            {
                return m_oOwner;
            }

            internal void SetOwner(EcSlaveDiagEeprom value)
            {
                m_oOwner = value;
            }

            /// <summary>
            /// Name of the Entry.
            /// </summary>
            public string Name
            {
                get;
                set;
            }

            /// <summary>
            /// The type name is derived from the bit length when the definitions are loaded.
            /// </summary>
            public string Type
            {
                get; set;
            }

            /// <summary>
            /// Offset is in 16-bit words, not bytes.
            /// </summary>
            public uint Offset
            {
                get;
                set;
            }

            /// <summary>
            /// Length of the Entry in Bit.
            /// </summary>
            public uint Length
            {
                get;
                set;
            }

            /// <summary>
            /// Indicates a Read/Write access or Read only Access to the Entry.
            /// </summary>
            public bool ReadOnly
            {
                get;
                set;
            }

            /// <summary>
            /// Value of the entry (not necessarily a string).
            /// </summary>
            public object Value
            {
                get;
                set;
            }

            public string ValueAsString
            {
                get; set;
            }
        }
    }
    #endregion inner classes
}
