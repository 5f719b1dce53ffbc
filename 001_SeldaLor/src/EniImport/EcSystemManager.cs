/*
 * Builds an in-memory CoE object dictionary for one EtherCAT slave from its ENI data, and moves
 * single entry values between that dictionary and the slave's EEPROM through the master. Create
 * hands the slave to DictionaryBuilder, which gets the master from the slave's device, creates the
 * ENI object dictionary and copies each object into a DictionaryObject2 and each entry into a
 * DictionaryEntry2. Each entry reaches its slave through back-references from entry to object to
 * dictionary, and the dictionary holds the master and the slave address. WriteAll and WriteEntry
 * pass a byte down to the objects, and each object passes it to one entry. That entry's Write
 * fills its raw value from an EEPROM block, while Read sends the raw value back with
 * WriteEepromBlock.
 */
using System.Collections.Generic;

using SeldaLor;
using EcEniEngine;
using EtherCatMaster;

namespace EniImport
{
    /// <summary>
    /// Holds the objects of one slave, keyed by the keys of the ENI object dictionary they were
    /// copied from. The constructor is private, so instances come only from Create through
    /// DictionaryBuilder.Build.
    /// </summary>
    internal class SlaveDictionary
    {
        // ---------- Attributes ---------

        private SortedDictionary<uint, DictionaryObject2> _Aux_Objects;

        private EcAppInstance _Aux_AppInstance;

        /// <summary>
        /// Entries narrow this address to ushort before every EEPROM call.
        /// </summary>
        private uint _Aux_SlaveAddress;

        /// <summary>
        /// Entries reach the master only through this field, so a null master makes their Write and
        /// Read return false.
        /// </summary>
        private Master _Aux_Master;

        // -------- Operations -----------

        // Attribute Objects

        public SortedDictionary<uint, DictionaryObject2> Objects()
        {
            return _Aux_Objects;
        }

        private void SetObjects(SortedDictionary<uint, DictionaryObject2> iv)
        {
            _Aux_Objects = iv;
        }

        // Attribute AppInstance

        public EcAppInstance AppInstance()
        {
            return _Aux_AppInstance;
        }

        public void SetAppInstance(EcAppInstance iv)
        {
            _Aux_AppInstance = iv;
        }

        // Attribute SlaveAddress

        public uint SlaveAddress()
        {
            return _Aux_SlaveAddress;
        }

        private void SetSlaveAddress(uint iv)
        {
            _Aux_SlaveAddress = iv;
        }

        // Attribute Master

        public Master Master()
        {
            return _Aux_Master;
        }

        private void SetMaster(Master iv)
        {
            _Aux_Master = iv;
        }

        // ---------- Constructors ------------

        private SlaveDictionary(EcAppInstance aAppInstance, uint aIndex, Master aMaster)
        {
            // The object map starts empty and is filled by DictionaryBuilder after construction.
            SetObjects(new SortedDictionary<uint, DictionaryObject2>());
            SetAppInstance(aAppInstance);
            SetSlaveAddress(aIndex);
            SetMaster(aMaster);
        }

        // ---------- Implementations --------------

        // Operation Create

        public static SlaveDictionary Create(EcSlave aSlave, bool aHasComplete = false)
        {
            // The builder takes the address from the same slave it is then given to build, so the
            // dictionary's slave address matches that slave.
            DictionaryBuilder builder = new DictionaryBuilder(aSlave.Device, aSlave.Address);

            return builder.Build(aSlave, aHasComplete);
        }

        // Operation WriteAll

        public void WriteAll(byte aValue)
        {
            // No result is returned, so a failed entry in one object does not stop the loop or
            // show to the caller.
            foreach (KeyValuePair<uint, DictionaryObject2> it in Objects())
            {
                it.Value.WriteValue(aValue);
            }
        }

        /// <summary>
        /// Returns false only when the key is missing or maps to null. Otherwise it returns true
        /// whatever happens inside WriteValue, including a failed EEPROM call.
        /// </summary>
        public bool WriteEntry(byte aValue, uint aObjectEntryIndex)
        {
            // Is there obj-entry with index?

            if (!Objects().ContainsKey(aObjectEntryIndex))
            {
                return false;
            }

            DictionaryObject2 objectVal = Objects()[aObjectEntryIndex];
            if (objectVal == null)
            {
                return false;
            }

            // pass function call on
            objectVal.WriteValue(aValue);

            return true;
        }

        // ---------- Helper classes --------------
        private class DictionaryBuilder
        {
            // ---------- Attributes ---------

            private readonly EcDevice _Aux_Device;
            /// <summary>
            /// Becomes the slave address of the built dictionary.
            /// </summary>
            private readonly uint _Aux_DeviceAddress;

            // ---------- Constructors ------------

            public DictionaryBuilder(EcDevice aDevice, uint aDeviceAddress)
            {
                _Aux_Device = aDevice;
                _Aux_DeviceAddress = aDeviceAddress;
            }

            // ------- Implementations ---------
            public SlaveDictionary Build(EcSlave aSlave, bool aHasComplete = false)
            {
                // A true result from AssertArgument for a null slave ends the build with null
                // before the device is used.
                if (EcResources.Logger.InternalError.AssertArgument(aSlave != null, Localization.Messages.yo())) { return null; }

                EcAppInstance aAppInstance = _Aux_Device.AppInstance;
                Master master = _Aux_Device.GetMasterUnit();
                if (master == null)
                {
                    return null;
                }
                
                // Null results from here and from GetMasterUnit both make Build return null, so
                // callers of Create must check for null.
                EcEniCoeOd eniOd = new EcEniCoeOdCreator(aSlave.EniSlave).CreateOd(aHasComplete);
                if (eniOd == null)
                {
                    return null;
                }

                // The dictionary is created before the objects because each DictionaryObject2
                // keeps a reference to it.
                SlaveDictionary tDictionary = new SlaveDictionary(aAppInstance, _Aux_DeviceAddress, master);

                // Objects keep the keys of the ENI dictionary. LoadFrom runs before Add, so only a
                // fully loaded object is stored.
                foreach (KeyValuePair<uint, EcEniCoeOdObject> it in eniOd.Objects)
                {
                    DictionaryObject2 tObject = new DictionaryObject2(tDictionary);
                    tObject.LoadFrom(it.Value, aHasComplete);
                    tDictionary.Objects().Add(it.Key, tObject);
                }

                return tDictionary;
            }
        }
    }

    /// <summary>
    /// An object dictionary entry that knows its SlaveDictionary, so its entries can reach the
    /// master and slave address.
    /// </summary>
    internal class DictionaryObject2 : EcEniCoeOdObject
    {
        // ------- Attributes ---------

        private SlaveDictionary _Aux_SlaveDictionary;

        // ------- Operations ---------

        // Attribute SlaveDictionary
        public SlaveDictionary SlaveDictionary()
        {
            return _Aux_SlaveDictionary;
        }

        protected void SetSlaveDictionary(SlaveDictionary iv)
        {
            _Aux_SlaveDictionary = iv;
        }


        // -------------- Constructors -----------------

        public DictionaryObject2(SlaveDictionary aSlaveDictionary) : base(null)
        {
            SetSlaveDictionary(aSlaveDictionary);
        }

        // --------- Implementations -----------

        // Operation ToString

        public override string ToString()
        {
            return string.Format(Localization.Messages.Ju(), Index, Name);
        }

        /// <summary>
        /// Only the first entry that is a DictionaryEntry2 is written. After it, the loop ends by
        /// break on success or by return on failure, so later entries are never touched.
        /// </summary>
        public void WriteValue(byte aValue)
        {
            foreach (KeyValuePair<uint, EcEniCoeOdEntry> it in Entries)
            {
                DictionaryEntry2 sObjEntry = it.Value as DictionaryEntry2;
                if (sObjEntry != null)
                {
                    // Size is in whole bytes from BitSize, rounded up, e.g. 16 bits gives 2 bytes
                    // and 12 bits gives 2. Sizes from 1 to 8 bits give 1.
                    if(sObjEntry.Write(aValue, (sObjEntry.BitSize + 7) / 8))
                    {
                        break;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Copies index, name and data type from the ENI object, then wraps each entry in a
        /// DictionaryEntry2 owned by this object.
        /// </summary>
        internal void LoadFrom(EcEniCoeOdObject aEniOdObject, bool aHasComplete)
        {
            if (EcResources.Logger.InternalError.AssertArgument(aEniOdObject != null, Localization.Messages.Hn())) { return; }

            Index = aEniOdObject.Index;
            Name = aEniOdObject.Name;
            CoEDataTypeIdx = aEniOdObject.CoEDataTypeIdx;

            foreach (KeyValuePair<uint, EcEniCoeOdEntry> it in aEniOdObject.Entries)
            {
                DictionaryEntry2 tEntry = new DictionaryEntry2(this);
                tEntry.CopyFrom(it.Value);

                Entries.Add(it.Key, tEntry);

                // if there is a complete entry, create a dummy sub index
                if (aHasComplete && aEniOdObject.Entries.Count > 1)
                {
                    // The placeholder has no owner, so its Write and Read return false and
                    // ConvertMasterString falls back to the base class.
                    DictionaryEntry2 tCompleteEntry = new DictionaryEntry2(null)
                    {
                        BitSize = 0,
                        CoEDataTypeIdx = 0,
                        Name = Localization.Messages.HM(),
                        SubIndex = 1
                    };

                    // Moves the placeholder to 2 when the copied entry already uses key 1, so the
                    // two keys never clash.
                    if (it.Key == 1)
                    {
                        tCompleteEntry.SubIndex = 2;
                    }

                    Entries.Add(tCompleteEntry.SubIndex, tCompleteEntry);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// An entry that can reach its slave through Owner, then SlaveDictionary, then Master, to move
    /// its raw value to and from EEPROM.
    /// </summary>
    internal class DictionaryEntry2 : EcEniCoeOdEntry
    {
        // ------- Attributes ---------

        private DictionaryObject2 _Aux_Owner;

        // ------- Operations ---------

        // Attribute Owner

        public DictionaryObject2 Owner()
        {
            return _Aux_Owner;
        }

        protected void SetOwner(DictionaryObject2 iv)
        {
            _Aux_Owner = iv;
        }


        // -------------- Constructors -----------------

        public DictionaryEntry2(DictionaryObject2 aOwner)
        {
            SetOwner(aOwner);
            // Ensures Value is never null for new entries. CopyFrom then replaces it with the
            // source entry's value.
            Value = new EcEniCoeOdValue();
         }

        /// <summary>
        /// Returns false without calling the master if any link from owner to master is null.
        /// </summary>
        public bool Write(byte aValue, uint aSize)
        {
            if (Owner() == null) { return false; }
            SlaveDictionary tSlaveDictionary = Owner().SlaveDictionary();
            if (tSlaveDictionary == null) { return false; }
            Master eMaster = tSlaveDictionary.Master();
            if (eMaster == null) { return false; }
            uint uIndex = tSlaveDictionary.SlaveAddress();

            byte[] Buffer;

            // Passes the slave address, the given byte, the owner's object index and the byte
            // size. On failure the previous raw value is kept.
            if (!eMaster.TryReadEepromBlock((ushort)uIndex, aValue, (ushort)Owner().Index, aSize, out Buffer))
            {
                return false;
            }

            // The raw value is updated only after a successful block read.
            Value.RawValue = Buffer;

            return true; 
        }

        internal void CopyFrom(EcEniCoeOdEntry aEniOdEntry)
        {
            if (EcResources.Logger.InternalError.AssertArgument(aEniOdEntry != null, Localization.Messages.HO())) { return; }

            SubIndex = aEniOdEntry.SubIndex;
            Name = aEniOdEntry.Name;
            CoEDataTypeIdx = aEniOdEntry.CoEDataTypeIdx;
            CoeOdEnumDescription = aEniOdEntry.CoeOdEnumDescription;
            BitSize = aEniOdEntry.BitSize;
            Value = aEniOdEntry.Value;
        }

        // Operation Read

        public bool Read(byte value, out uint aAbortCode, out string aAbortText)
        {
            // Early false returns leave the abort code at 0 and the default text. Only a failed
            // WriteEepromBlock fills them from the master.
            aAbortCode = 0;
            aAbortText = Localization.Messages.N();

            if (Owner() == null) return false;

            SlaveDictionary tSlaveDictionary = Owner().SlaveDictionary();
            if (tSlaveDictionary == null) return false;

            ushort uiIndex = (ushort)tSlaveDictionary.SlaveAddress();

            Master lMaster = tSlaveDictionary.Master();
            if (lMaster == null) return false;

            // Sends the entry's current raw value, which is the buffer from the last successful
            // Write or the value copied from ENI.
            if (lMaster.WriteEepromBlock((uint)uiIndex, value, (ushort)Owner().Index, Value.RawValue))
            {
                return true;
            }

            aAbortCode = lMaster.GetErrorCode();
            aAbortText = lMaster.GetErrorMessage();

            return false;
        }

        // Operation ConvertMasterStringFromBytes

        public override string ConvertMasterString(byte[] aValue, bool aBigEndian)
        {
            // Null and empty input return the default text without checking the owner.
            if (aValue == null || aValue.Length == 0) return Localization.Messages.N();

            if (Owner() != null)
            {
                SlaveDictionary tSlaveDictionary = Owner().SlaveDictionary();
                if (tSlaveDictionary == null || tSlaveDictionary.Master() == null)
                {
                    return base.ConvertMasterString(aValue, aBigEndian);
                }

                // Decoding goes to the master when owner, dictionary and master are all set.
                // Otherwise the base conversion is used.
                return tSlaveDictionary.Master().DecodeBytes(aValue, aBigEndian);
            }

            return base.ConvertMasterString(aValue, aBigEndian);
        }
    }
}
