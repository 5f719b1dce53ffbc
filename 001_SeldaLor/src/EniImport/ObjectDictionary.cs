/*
 * Builds and keeps the CoE object dictionary of one EtherCAT device or slave, keyed by object
 * index. It is built either by reading over the master's mailbox or by copying objects generated
 * from the slave's ENI description. The static Create methods use a nested builder that returns
 * null when the device has no master. The live path reads the index list, filters it, then reads
 * each object's description and its entries through ReadEntries, which also fetches enum
 * descriptions. ResetObject later rereads or recopies a single object, using the ENI source
 * whenever the dictionary was built from it. Master reads use a 256-byte transfer buffer that is
 * allocated and released around each batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace EniImport
{
    using SeldaLor;
    using EcEniEngine;
    using EcResources;

    /// <summary>
    /// <para>The class is used to create the CoE object dictionary of a device or slave</para>
    /// </summary>
    internal class ObjectDictionary
    {
        #region  Class properties
        /// <summary>
        /// Objects keyed by CoE index; the SortedDictionary enumerates them in ascending index
        /// order.
        /// </summary>
        private SortedDictionary<uint, DictionaryObject> _objects;

        private EcAppInstance _appInstance;
        /// <summary>
        /// Address returned by GetIndex. Zero is the case FilterObjectIndexWithDevice treats as the
        /// master; non-zero values come from a slave.
        /// </summary>
        private uint _address;
        /// <summary>
        /// Set only when the dictionary was built from the ENI; while it is non-null, ResetObject
        /// recopies from it instead of reading the device.
        /// </summary>
        private readonly EcEniCoeOd _eniOd;
        private global::EtherCatMaster.Master _apiInstance;
        #endregion Class properties

        public SortedDictionary<uint, DictionaryObject> GetObjects()
        {
            return _objects;
        }

        public EcAppInstance GetAppInstance()
        {
            return _appInstance;
        }

        public void SetAppInstance(EcAppInstance appInstance)
        {
            _appInstance = appInstance;
        }

        public uint GetIndex()
        {
            return _address;
        }

        public global::EtherCatMaster.Master GetMaster()
        {
            return _apiInstance;
        }

        /// <summary>
        /// Private; instances come only from DictionaryBuilder through the two Create methods.
        /// </summary>
        private ObjectDictionary(EcAppInstance appInstance, uint address, global::EtherCatMaster.Master apiInstance, EcEniCoeOd eniOd)
        {
            _objects = new SortedDictionary<uint, DictionaryObject>();

            _appInstance = appInstance;
            _address = address;
            _apiInstance = apiInstance;
            _eniOd = eniOd;
        }

        /// <summary>
        /// Creates the object dictionary of the device by reading it through the EtherCAT master
        /// </summary>
        /// <param name="device"></param>
        /// <param name="createFullProfile"></param>
        /// <returns></returns>
        public static ObjectDictionary CreateFromDevice(EcDevice device, bool createFullProfile = false )
        {
            DictionaryBuilder apiObject = new DictionaryBuilder(device, 0);

            return apiObject.BuildFromDevice(createFullProfile);
        }

        /// <summary>
        /// Creates the object dictionary of the slave by reading it through the EtherCAT master or from the ENI
        /// </summary>
        /// <param name="slave"></param>
        /// <param name="fromEni"></param>
        /// <param name="createFullProfile"></param>
        /// <returns></returns>
        public static ObjectDictionary CreateFromSlave(EcSlave slave, bool fromEni, bool createFullProfile = false )
        {
            // With fromEni false, the slave's dictionary is read live at the slave's address; with
            // true, it is built from the slave's ENI description.
            DictionaryBuilder apiObject = new DictionaryBuilder(slave.Device, slave.Address);

            if (fromEni == false)
            {
                return apiObject.BuildFromDevice(createFullProfile);
            }
            else
            {
                return apiObject.BuildFromSlave(slave, createFullProfile);   
            }
        }

        /// <summary>
        /// Every entry of every object is read again from the device;
        /// DictionaryObject.ClearRawValues decides what a failed read leaves behind.
        /// </summary>
        public void ReleaseRawValues()
        {
            foreach (KeyValuePair<uint, DictionaryObject> pair in _objects)
            {
                pair.Value.ClearRawValues();
            }
        }

        /// <summary>
        /// <para>Recreates the entries of the object</para>
        /// </summary>
        /// <param name="index"></param>
        /// <param name="forceCompleteAccess"></param>
        /// <param name="createFullProfile"></param>
        /// <returns></returns>
        public bool ResetObject(uint index, bool forceCompleteAccess, bool createFullProfile = false)
        {
            // Both paths act only on an index already present; an unknown index returns false.
            if (_eniOd != null)
            {
                return UpdateValueInAppTarget(index, forceCompleteAccess);
            }

            if (!_objects.ContainsKey(index))
            {
                return false;
            }

            DictionaryObject theObject = _objects[index];
            if (theObject == null)
            {
                return false;
            }


            // detect object index of complete access
            if (forceCompleteAccess)
            {
                // A forced complete access rebuilds the object only in its collapsed form: exactly
                // two entries, one of them the "Complete Access" placeholder. Any other shape
                // returns false unchanged.
                if (theObject.Entries.Count == 2)
                {
                    foreach (KeyValuePair<uint, EcEniCoeOdEntry> subIndexPair in theObject.Entries)
                    {
                        if (subIndexPair.Value.Name.Equals("Complete Access"))
                        {
                            theObject.Entries.Clear();

                            IntPtr scopeHandle;
                            if (_apiInstance.TryAllocateTransferBuffer(256, out scopeHandle))
                            {
                                // All declared sub-indices are read, replacing the first entry and
                                // the placeholder with the full set.
                                ReadEntries(scopeHandle, theObject, (ushort)index, false, createFullProfile);
                                _apiInstance.ReleaseTransferBuffer(scopeHandle);

                                return true;
                            }
                        }

                    }
                }
            }
            else
            {
                // Without forceCompleteAccess, the object is cleared and fully reread whatever its
                // current shape.
                theObject.Entries.Clear();

                IntPtr scopeHandle;
                if (_apiInstance.TryAllocateTransferBuffer(256, out scopeHandle))
                {
                    ReadEntries(scopeHandle, theObject, (ushort)index, false, false);
                    _apiInstance.ReleaseTransferBuffer(scopeHandle);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the entries of the object through the EtherCAT master
        /// </summary>
        /// <param name="scopeHandle"></param>
        /// <param name="theObject"></param>
        /// <param name="objectIndex"></param>
        /// <param name="createObjectListOnly"></param>
        /// <param name="createFullProfile"></param>
        /// <returns></returns>
        public bool ReadEntries(IntPtr scopeHandle, DictionaryObject theObject, ushort objectIndex, bool createObjectListOnly = false, bool createFullProfile = false)
        {
            // Adds each readable entry under its sub-index, from 0 up to the declared count minus
            // one. Returns false when no master exists or the user cancels. Entries added before a
            // cancel remain in the object.
            if (_apiInstance == null)
            {
                return false;
            }

            bool isInInitState = _apiInstance.IsInInitState();

            using (EcProgressBar progressBar = EcProgressBar.Create((int)theObject.GetDeclaredCount()))
            {
                // create entries
                for (uint objectSubIndex = 0; objectSubIndex < theObject.GetDeclaredCount(); objectSubIndex++)
                {
                    DictionaryEntry objectEntry = _apiInstance.ReadObjectEntry(scopeHandle, (ushort)_address, objectIndex, (byte)objectSubIndex, theObject);

                    // Null results and unknown types are skipped without advancing the progress
                    // bar.
                    if (objectEntry == null || objectEntry.Value.Type == EcEniCoeOdDataType.EUnknown)
                    {
                        continue;
                    }

                    // An enum entry is added even when its description cannot be read; only a
                    // notification is raised.
                    if (objectEntry.Value.Type == EcEniCoeOdDataType.EEnum)
                    {
                        // handle enum
                        bool res = UpdateOdEntryEnumDescription(_apiInstance, this, objectEntry);

                        if (res == false)
                        {
                            _appInstance.RaiseCoreNotification(
                                SeldaLorCode.EInfUnableToHandleCoeOdType,
                                new object[] { _address, objectEntry.CoEDataTypeIdx, objectIndex, objectSubIndex });
                        }
                    }

                    theObject.Entries.Add(objectSubIndex, objectEntry);

                    if (progressBar.Update() == false)
                    {
                        return false;	// break out if user cancels
                    }

                    // With createObjectListOnly, the loop stops after the first added entry, such
                    // as sub-index 0 when it is readable.
                    if (createObjectListOnly && (theObject.Entries.Count >= 1))
                    {
                        break;
                    }

                    // In the init state, each read is followed by a 20 ms pause.
                    if (isInInitState)
                        Thread.Sleep(20);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the enum description of the entry's data type
        /// </summary>
        /// <param name="master"></param>
        /// <param name="owner"></param>
        /// <param name="theObjectEntry"></param>
        /// <returns></returns>
        private bool UpdateOdEntryEnumDescription(global::EtherCatMaster.Master master, ObjectDictionary owner, DictionaryEntry theObjectEntry)
        {
            // Reads the description at the entry's CoE data type index on the same device. The
            // first byte of sub-index 0 is the constant count, and sub-indices 1 to count hold one
            // constant each; a count byte of 3 reads sub-indices 1, 2 and 3. Any failed read or
            // short record returns false and keeps the entry's old description, because the new
            // one is assigned only at the end.
            EcEniCoeOdEnumDtor enumDescription = new EcEniCoeOdEnumDtor();
            byte[] enumDtor = master.ReadMailboxByKey(owner.GetIndex(), (ushort)theObjectEntry.CoEDataTypeIdx, 0, 256, false);

            if (enumDtor == null)
            {
                return false;
            }

            byte count = enumDtor[0];

            if (count < 1)
            {
                return false;
            }

            for (uint i = 1; i <= count; i++)
            {
                enumDtor = master.ReadMailboxByKey(owner.GetIndex(), (ushort)theObjectEntry.CoEDataTypeIdx, (byte)i, 256, false);

                if (enumDtor == null)
                {
                    return false;
                }

                EcEniCoeOdEnumConstant enumConstant = new EcEniCoeOdEnumConstant();

                try
                {
                    if (enumDtor.Length < 4)
                    {
                        return false;
                    }

                    // The first four bytes are the value, converted by BitConverter in the
                    // platform's byte order.
                    enumConstant.Value = System.BitConverter.ToInt32(enumDtor, 0);

                    // Default name, kept when the record has no text after the value.
                    enumConstant.Name = Localization.Messages.Hm() + i;

                    if (enumDtor.Length > 4)
                    {
                        ASCIIEncoding enc = new ASCIIEncoding();
                        // Remaining bytes are ASCII with trailing NULs trimmed: four value bytes
                        // followed by "On" and two NULs give the name "On".
                        string toConvert = enc.GetString(enumDtor, 4, enumDtor.Length - 4);
                        enumConstant.Name = toConvert.TrimEnd(char.MinValue);
                    }
                }
                catch
                {
                    return false;
                }

                enumDescription.Constants.Add(enumConstant);
            }

            theObjectEntry.CoeOdEnumDescription = enumDescription;

            return true;
        }

        /// <summary>
        /// Recreates the object entries from the ENI object dictionary
        /// </summary>
        /// <param name="index"></param>
        /// <param name="forceCompleteAccess"></param>
        /// <returns></returns>
        private bool UpdateValueInAppTarget(uint index, bool forceCompleteAccess)
        {
            // ENI counterpart of ResetObject with the same shape check. The object is refilled
            // from the ENI object at the same index with createFullProfile false, so all its
            // entries return without a placeholder.
            if (!_objects.ContainsKey(index))
            {
                return false;
            }

            DictionaryObject theObject = _objects[index];
            if (theObject == null)
            {
                return false;
            }

            if (forceCompleteAccess)
            {
                if (theObject.Entries.Count == 2)
                {
                    if (theObject.Entries.Any(pair => pair.Value.Name.Equals("Complete Access")))
                    {
                        theObject.Entries.Clear();
                        theObject.CopyFrom(_eniOd.Objects[index], false);

                        return true;
                    }
                }
            }
            else
            {
                theObject.Entries.Clear();
                theObject.CopyFrom(_eniOd.Objects[index], false);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Holds the device and address a dictionary is built for; both build methods return null
        /// when the device has no master.
        /// </summary>
        private class DictionaryBuilder
        {
            private readonly EcDevice _device;
            private readonly uint _address;

            public DictionaryBuilder(EcDevice device, uint address)
            {
                _device = device;
                _address = address;
            }


            // creates the object dictionary from the ENI description of the slave
            public ObjectDictionary BuildFromSlave(EcSlave slave, bool createFullProfile = false)
            {
                if ( EcResources.Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.EcErrInvalidArgumentOne))
                {
                    return null;
                }

                EcAppInstance appInstance = _device.AppInstance;
                                               
                global::EtherCatMaster.Master api = _device.GetMasterUnit();
 
                // API not yet initialized
                if (api == null)
                {
                    return null;
                }

                // Each object of the OD generated from the slave's ENI data is wrapped in a
                // DictionaryObject owned by the new dictionary. With a full profile, multi-entry
                // objects are collapsed as in DictionaryObject.CopyFrom.
                EcEniCoeOd objectOd = new EcEniCoeOdCreator(slave.EniSlave).CreateOd(createFullProfile);

                if (objectOd == null)
                {
                    return null;
                }

                ObjectDictionary obj = new ObjectDictionary(appInstance, _address, api, objectOd);

                foreach (KeyValuePair<uint, EcEniCoeOdObject> pair in objectOd.Objects)
                {
                    DictionaryObject theObject = new DictionaryObject(obj);
                    theObject.CopyFrom(pair.Value, createFullProfile);
                    obj.GetObjects().Add(pair.Key, theObject);
                }

                return obj;
            }


            /// <summary>
            /// Creates the object dictionary by reading it through the EtherCAT master
            /// </summary>
            /// <returns>ObjectDictionary</returns>
            public ObjectDictionary BuildFromDevice(bool createFullProfile = false)
            {
                // A null description or a false from ReadEntries stops the loop, and the objects
                // read so far are returned. Only a cancel between objects returns null.
                if ( _device == null)
                {
                    return null;
                }

                EcAppInstance appInstance = _device.AppInstance;

                global::EtherCatMaster.Master api = _device.GetMasterUnit();

                // API not yet initialized
                if (api == null)
                {
                    return null;
                }

                // Read once; while in the init state, every object read is followed by a 20 ms
                // pause.
                bool isInInitState = api.IsInInitState();

                IntPtr scopeHandle;
              
                // The buffer is released before each return below.
                if (!api.TryAllocateTransferBuffer(256, out scopeHandle))
                {
                    return null;
                }

                ObjectDictionary obj = new ObjectDictionary(appInstance, _address, api, null);

                ushort[] objectIndexes = api.GetOdIndexList((ushort)obj.GetIndex());

                if (objectIndexes == null)
                {
                    api.ReleaseTransferBuffer(scopeHandle);
                    return null;
                }
                else
                {
                    objectIndexes = FilterObjectIndexWithDevice((ushort)obj.GetIndex(), objectIndexes);
                }


                using (EcProgressBar progressBar = EcProgressBar.Create(objectIndexes.Length))
                {
                    foreach (ushort objectIndex in objectIndexes)
                    {
                        DictionaryObject newObject = api.ReadObjectDescription(scopeHandle, (ushort)obj.GetIndex(), objectIndex, obj);

                        if (newObject == null)
                        {
                            break;
                        }

                        // will create the entries
                        if (!obj.ReadEntries(scopeHandle, newObject, objectIndex, createFullProfile, false))
                        {
                            break;
                        }

                        // createFullProfile is passed to ReadEntries as createObjectListOnly, so a
                        // full profile reads only the first entry. For objects declaring more than
                        // one sub-index, a placeholder at sub-index 1 marks the collapsed form
                        // that ResetObject later expands. This placeholder, unlike the ENI one,
                        // has the object as its parent.
                        if (createFullProfile && newObject.Entries.Count == 1 && newObject.GetDeclaredCount() > 1)
                        {
                            // add "Complete Access" entry
                            DictionaryEntry byteArrayEntry = new DictionaryEntry(newObject)
                            {
                                BitSize = 0,
                                CoEDataTypeIdx = 0,
                                Name = "Complete Access",
                                SubIndex = 1,
                            };
                            newObject.Entries.Add(byteArrayEntry.SubIndex, byteArrayEntry);
                        }

                        if (progressBar.Update() == false)
                        {
                            // A cancel releases the buffer and discards the partial dictionary.
                            api.ReleaseTransferBuffer(scopeHandle);
                            return null;	// break out if user cancels
                        }

                        obj.GetObjects().Add((uint)objectIndex, newObject);

                        if (isInInitState)
                            Thread.Sleep(20);
                    }


                    api.ReleaseTransferBuffer(scopeHandle);
                    
                    return obj;
                }
            }


            /// <summary>
            /// Filters the object indexes to be read for the given address.
            /// </summary>
            /// <param name="address"></param>
            /// <param name="objectIndexes"></param>
            /// <returns></returns>
            private ushort[] FilterObjectIndexWithDevice(ushort address, ushort[] objectIndexes)
            {
                // Slaves keep every non-zero index. For the master, indexes in 0x3000–0x3FFF,
                // 0x8000–0x8FFF and 0x9000–0xAFFF are dropped when their low 12 bits reach limits
                // taken from the master's general info. All other indexes are kept.
                if (address != 0)
                {
                    return objectIndexes.Where(value => value != 0).ToArray();
                }

                ////////////////////////////////////
                // Handling the master case

                int firstStdReadIndex;
                int lastStdReadIndex;

                _device.GetMasterUnit().TryGetGeneralInfo(out firstStdReadIndex, out lastStdReadIndex);

                List<ushort> objectIndexWithSlaveMain = new List<ushort>();

                foreach (ushort checkIndex in objectIndexes)
                {
                    if (checkIndex == 0)
                    {
                        continue;
                    }

                    // limitHigh is the last limit when it exceeds the first; otherwise it is the
                    // first.
                    int limitHigh = firstStdReadIndex;
                    if (lastStdReadIndex > firstStdReadIndex)
                    {
                        limitHigh = lastStdReadIndex;
                    }

                    // Example with first 4 and last 10: 0x3005 stays and 0x300A is dropped; 0x8009
                    // stays and 0x800A is dropped; 0x9003 stays and 0x9004 is dropped; 0x1000 lies
                    // outside all ranges and stays.
                    if (((checkIndex & 0x0fff) < limitHigh) || (checkIndex < 0x3000) || (checkIndex > 0x3fff))
                    {
                        if (((checkIndex & 0x0fff) < lastStdReadIndex) || (checkIndex < 0x8000) || (checkIndex > 0x8fff))
                        {
                            // 0x9nnn, 0xAnnn
                            if (((checkIndex & 0x0fff) < firstStdReadIndex) || (((checkIndex < 0x9000) || (checkIndex > 0x9fff)) && ((checkIndex < 0xa000) || (checkIndex > 0xafff))))
                            {
                                objectIndexWithSlaveMain.Add(checkIndex);
                            }
                        }
                    }

                }

                return objectIndexWithSlaveMain.ToArray();
            }
        }
    }
}
