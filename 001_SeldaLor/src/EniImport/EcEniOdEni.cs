/*
 * Wraps CoE objects and their sub-index entries so that each one can reach the EtherCAT master
 * through its owning ObjectDictionary. DictionaryObject copies an object's header and entries from
 * another object. With a full profile it collapses a multi-entry object into its first entry plus
 * a "Complete Access" placeholder. DictionaryEntry reads its raw value from the device over the
 * mailbox, writes it back and decodes strings through the master. Device access needs a chain of
 * parent, owner and master. When any link is missing, the calls return false or fall back to the
 * base conversion.
 */
using System;

namespace EniImport
{
    using SeldaLor;
    using EcEniEngine;
    using EcResources;

    /// <summary>
    /// <para>The class is used to represent a CoE object of an object dictionary</para>
    /// </summary>
    internal class DictionaryObject : EcEniCoeOdObject
    {
        # region properties
        /// <summary>
        /// Owning dictionary; its address and master are used for every device read and write made
        /// by the entries.
        /// </summary>
        private ObjectDictionary _od;
        /// <summary>
        /// Declared sub-index count. ObjectDictionary.ReadEntries reads sub-indices 0 up to this
        /// value minus one, so zero reads no entries.
        /// </summary>
        private uint _maxSubIndex;

        #endregion properties

        # region methods
        public ObjectDictionary GetOwner()
        {
            return _od;
        }

        protected void SetOwner(ObjectDictionary od)
        {
            _od = od;
        }

        public uint GetDeclaredCount()
        {
            return _maxSubIndex;
        }

        public void SetDeclaredCount(uint maxSubIndex)
        {
            _maxSubIndex = maxSubIndex;
        }

        public DictionaryObject(ObjectDictionary od) : base(null)
        {
            SetOwner(od);
        }

        public override string ToString()
        {
            return string.Format(Localization.Messages.HN(), Index, Name, Entries.Count);
        }

        /// <summary>
        /// Reloads the entry values and clears those that cannot be read.
        /// </summary>
        public void ClearRawValues()
        {
            // Each DictionaryEntry is read again from the device, and entries of other types are
            // left alone. A failed read only nulls the raw value when the engine's
            // inspector-handling default is on; otherwise the previous bytes stay.
            foreach( var pair in this.Entries)
            {
                var objectEntry = pair.Value as DictionaryEntry;
                if (objectEntry != null)
                {
                    if ( objectEntry.LoadRawValue() == false && EcEniEngineDefaults.ActivateInspectorHandling)
                    {
                        objectEntry.Value.RawValue = null;
                    }
                }
            }
        }

        /// <summary>
        /// Update the Object from another object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="createFullProfile"></param>
        internal void CopyFrom(EcEniCoeOdObject obj, bool createFullProfile)
        {
            if (EcResources.Logger.InternalError.AssertArgument(obj != null, AppStrings.ResourceStrings.EcInfOdObjectNull))
            {
                return;
            }

            Index = obj.Index;
            Name = obj.Name;
            CoEDataTypeIdx = obj.CoEDataTypeIdx;

            foreach (var subIndexPair in obj.Entries)
            {
                DictionaryEntry newObjectEntry = new DictionaryEntry(this);

                newObjectEntry.CopyFrom(subIndexPair.Value);

                Entries.Add(subIndexPair.Key, newObjectEntry);
                // add "Complete Access" entry

                if (createFullProfile)
                {
                    // With a full profile and a multi-entry source, the loop ends after copying
                    // the first entry and adds a placeholder under sub-index 1. Example: source
                    // keys 0, 1 and 2 give entry 0 (copied) and entry 1 ("Complete Access").
                    // ObjectDictionary.ResetObject recognises this two-entry shape.
                    if (obj.Entries.Count > 1)
                    {
                        // The placeholder has no parent, so LoadRawValue on it returns false
                        // without reaching the device.
                        DictionaryEntry byteArrayEntry = new DictionaryEntry(null)
                        {
                            BitSize = 0,
                            CoEDataTypeIdx = 0,
                            Name = "Complete Access",
                            SubIndex = 1,
                        };
                        Entries.Add(byteArrayEntry.SubIndex, byteArrayEntry);

                        return;
                    }
                }
            }
        }
        # endregion methods
    }


    /// <summary>
    /// One sub-index of a DictionaryObject; it reaches the device through parent, then owning
    /// dictionary, then master.
    /// </summary>
    internal class DictionaryEntry : EcEniCoeOdEntry
    {
        private DictionaryObject _object;

        public DictionaryObject GetParent()
        {
            return _object;
        }

        protected void SetParent(DictionaryObject origin)
        {
            _object = origin;
        }

        public DictionaryEntry(DictionaryObject origin)
        {
            SetParent(origin);
            Value = new EcEniCoeOdValue();
            Flags = new EcEniCoeOdFlags();
        }

        /// <summary>
        /// Reads the value from the slave itself
        /// </summary>
        /// <returns></returns>
        public bool LoadRawValue()
        {
            // Without a parent, owner or master, nothing is read and the raw value is left
            // unchanged.
            if (GetParent() == null)
                return false;

            ObjectDictionary od = GetParent().GetOwner();

            if (od == null)
                return false;

            global::EtherCatMaster.Master api = od.GetMaster();

            if (api == null)
                return false;

            // On a non-zero address, a sub-index whose declared bit size is zero is not read.
            if (od.GetIndex() != 0)
            {
                if ( GetParent().Entries.Count > SubIndex && GetParent().Entries[SubIndex].BitSize == 0)
                    return false;
            }

            // large objects other than strings are not read
            uint size = (GetParent().Entries.Count > SubIndex ? (uint)(GetParent().Entries[SubIndex].BitSize / 8) : 0);

            // Size is the declared bit size in bytes. Entries over 128 bytes that are not visible
            // strings are skipped with a null raw value, and the call still counts as success.
            // Example: 2048 bits is 256 bytes, so the entry is skipped unless it is a string.
            if (size > 128 && GetParent().Entries[SubIndex].Value != null && GetParent().Entries[SubIndex].Value.Type != EcEniCoeOdDataType.EVisibleString)
            {
                Value.RawValue = null;
                return true;
            }
            uint address = od.GetIndex();

            // At least 32 bytes are requested, so a 16-bit entry (2 bytes) still asks for 32.
            byte[] data = api.ReadMailboxByKey(address, (ushort)GetParent().Index, (byte)SubIndex, Math.Max(32u, size), false);

            if (data == null)
                return false;

            Value.RawValue = data;

            return true;
        }

        internal void CopyFrom(EcEniCoeOdEntry objEntry)
        {
            // The source's Value and Flags replace the ones set by the constructor; the parent
            // stays as it was.
            if (EcResources.Logger.InternalError.AssertArgument(objEntry != null, AppStrings.ResourceStrings.EcInfOdObjectNull))
            {
                return;
            }

            SubIndex = objEntry.SubIndex;
            Name = objEntry.Name;
            CoEDataTypeIdx = objEntry.CoEDataTypeIdx;
            CoeOdEnumDescription = objEntry.CoeOdEnumDescription;

            BitSize = objEntry.BitSize;
            Value = objEntry.Value;
            Flags = objEntry.Flags;
        }


        /// <summary>
        /// Writes the value to the slave
        /// </summary>
        /// <param name="errorId"></param>
        /// <param name="errorText"></param>
        /// <returns></returns>
        public bool TryGetLastError(out uint errorId, out string errorText)
        {
            // Writes the raw value to the owner's address. errorId and errorText are filled from
            // the master only when that write fails. A missing parent, owner or master gives false
            // with errorId 0 and an empty text.
            errorId = 0;
            errorText = EcStringUtility.GetEmptyString();

            if (EcResources.Logger.InternalError.Assert(GetParent() != null, AppStrings.ResourceStrings.EcErrOdEntryHandling) == true)
            {
                return false;
            }

            ObjectDictionary od = GetParent().GetOwner();

            if (od == null)
                return false;

            ushort destAddress = (ushort)od.GetIndex();

            global::EtherCatMaster.Master api = od.GetMaster();

            if (api == null)
                return false;

            if (api.WriteMailbox(destAddress, (ushort)GetParent().Index, (byte)SubIndex, false , Value.RawValue) == false)
            {
                errorId = api.GetErrorCode();
                errorText = api.GetErrorMessage();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts the bytes to a string, using the EtherCAT master if available
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="bigEndian"></param>
        /// <returns></returns>
        public override string ConvertMasterString(byte[] bytes, bool bigEndian)
        {
            // The master decodes the bytes only when parent, owner and master all exist; otherwise
            // the base conversion runs.
            if (bytes == null || bytes.Length == 0)
            {
                return EcStringUtility.GetEmptyString();
            }

            if (GetParent() != null)
            {
                ObjectDictionary od = GetParent().GetOwner();
                if (od == null || od.GetMaster() == null)
                {
                    return base.ConvertMasterString(bytes, bigEndian);
                }

                return od.GetMaster().DecodeBytes(bytes, bigEndian);
            }

            return base.ConvertMasterString(bytes, bigEndian);
        }
    }
}
