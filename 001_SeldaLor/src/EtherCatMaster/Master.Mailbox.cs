/*
 * Gives one Master object mailbox access (CoE SDO upload and download, object dictionary lists and
 * descriptions, file-style block transfers), slave register access, EtherCAT state requests and
 * the connect sequence, all through BusService. Many public methods turn a device key into a bus
 * address with objectDictionary.GetValue, call BusService with a timeout scaled by
 * GetMailboxTimeout, and return null or false on failure; some first call ResetErrorState and pass
 * failures to ReportError, while others only return null or raise a notification. Configure runs
 * the connect steps in a fixed order: stop any live connection, load the configuration, set cycle
 * buffers and DCM, register cycle tasks, connect channels, wait for INIT, then scan the bus. The
 * instance fields isConnectionLive, doc, jobStopped and captureMode are shared between these steps
 * and the timeout scaling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SeldaLor;
using EcEniEngine;
using EcWrapperDotNet;
using EniImport;
using Localization;

namespace EtherCatMaster
{
    internal partial class Master : IDisposable, IDeviceMonitor
    {
        /// <summary>
        /// Error codes that are compared as int against ECError results. BusyErrorCode makes
        /// ReadRegisters sleep and retry. NotReadyErrorCode makes ReadRegisters halve the length
        /// and makes ReadRegisterBlock skip a block. The two size codes make ReadMailbox retry once
        /// with a 512-byte buffer.
        /// </summary>
        private const int BusyErrorCode = unchecked((int)0x98110008);
        private const int NotReadyErrorCode = unchecked((int)0x98110007);
        private const int SizeRetryErrorCode = unchecked((int)0x98110042);
        private const int LargeBufferRetryErrorCode = unchecked((int)0x98110050);

        /// <summary>EC-Master Version</summary>
        public object GetMasterVersion(out object exception)
        {
            // On success the boxed EC_E_NOERROR is returned and the out parameter named exception
            // carries the formatted version text. On failure null is returned and that parameter
            // carries the unknown-error message instead.
            ResetErrorState();
            DN_EC_T_MASTER_INFO oMstInfo;
            if (BusService.GetMasterInfo(out oMstInfo) == ECError.EC_E_NOERROR)
            {
                // dwMasterVersion packs four bytes, from lowest to highest: patch, minor, major
                // and the byte held in byteVerb. For example 0x03010A05 gives byteVerb 3, byteMaj
                // 1, byteMin 10 and bytePatch 5.
                byte bytePatch = (byte)oMstInfo.dwMasterVersion;
                byte byteMin = (byte)(oMstInfo.dwMasterVersion >> 8);
                byte byteMaj = (byte)(oMstInfo.dwMasterVersion >> 16);
                byte byteVerb = (byte)(oMstInfo.dwMasterVersion >> 24);

                string strVersionType;
                // Type codes 1 to 4 select the beta, RC, internal and release texts. Any other
                // value, including 0, gives the unknown text.
                switch (oMstInfo.dwMasterVersionType)
                {
                    case 1:
                        strVersionType = Messages.UIstring_VersionBeta();
                        break;
                    case 2:
                        strVersionType = Messages.UIstring_VersionRc();
                        break;
                    case 3:
                        strVersionType = Messages.UIstring_VersionInternal();
                        break;
                    case 4:
                        strVersionType = Messages.UIstring_VersionRelease();
                        break;
                    default:
                        strVersionType = Messages.UIstring_VersionUnknown();
                        break;
                }
                // Only the patch byte is formatted with the SwdNumberFormat string. The other
                // three bytes use default formatting.
                exception = string.Format(Messages.MasterGetVersion(), byteVerb, byteMaj, byteMin, bytePatch.ToString(Messages.UIstring_SwdNumberFormat()), strVersionType);
                return ECError.EC_E_NOERROR;
            }
            exception = Messages.ErrorCodeUnknown();
            return null;
        }

        /// <summary>Reads a CoE SDO from the device with the specified key</summary>
        public byte[] ReadMailboxByKey(uint slaveAddress, ushort index, byte subIndex, uint length, bool isBlockingCall = true)
        {
            // Translates the device key to a bus address and then uses the ReadMailbox contract
            // unchanged: a byte array, or null on any failure.
            return ReadMailbox(objectDictionary.GetValue(slaveAddress), index, subIndex, length, isBlockingCall);
        }

        /// <summary>Reads a CoE SDO from EC-Master</summary>
        public byte[] ReadMailbox(uint slaveAddress, ushort index, byte subIndex, uint length, bool isBlockingCall = true)
        {
            // This path never calls ResetErrorState or ReportError, so a failure is visible to the
            // caller only as a null result.
            if (BusService == null)
            {
                return null;
            }
            uint uMailboxTransferCnt;
            // The zero-filled buffer of the requested length is the upload target. Its size is
            // also the maximum the service may return.
            byte[] sendData = new byte[length];
            // The last argument is 1 for a blocking transfer and 0 for a non-blocking one. The
            // timeout is the default mailbox timeout, possibly doubled by GetMailboxTimeout.
            ECError ecerr = BusService.TransferSdo(slaveAddress, index, subIndex,
                sendData, (uint)sendData.Length, out uMailboxTransferCnt, GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout), (uint)(isBlockingCall ? 1 : 0));
            // A size-related error is retried exactly once with a fixed 512-byte buffer, whatever
            // length was requested. A caller asking for 2 bytes can therefore get up to 512 bytes
            // back.
            if ((int)ecerr == LargeBufferRetryErrorCode || (int)ecerr == SizeRetryErrorCode)
            {
                sendData = new byte[512];
                ecerr = BusService.TransferSdo(slaveAddress, index, subIndex,
                    sendData, (uint)sendData.Length, out uMailboxTransferCnt, GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout), (uint)(isBlockingCall ? 1 : 0));
            }
            // Any error left after the optional retry gives null.
            if (ecerr != ECError.EC_E_NOERROR)
            {
                return null;
            }
            // cut additional bytes
            if (uMailboxTransferCnt > 0 && uMailboxTransferCnt != (long)sendData.Length)
            {
                // The buffer is trimmed only when the transfer count is non-zero and differs from
                // the buffer size. For example, a 4-byte buffer with 2 bytes transferred returns a
                // 2-byte array. A count of 0 returns the whole zero-filled buffer.
                byte[] returnData = new byte[uMailboxTransferCnt];
                Array.Copy(sendData, returnData, (long)uMailboxTransferCnt);
                return returnData;
            }
            return sendData;
        }

        /// <summary>Reads all sub-indices of object 0x10F3 from the master</summary>
        public List<byte[]> ReadSdoInfoList()
        {
            // Subindex 0 is read first (2 bytes, non-blocking) at the
            // objectDictionary.WorkingCounter address. Its first byte is used as the highest
            // subindex. Each subindex from 0 to that value is then read with up to 512 bytes.
            var returnData = new List<byte[]>();
            // Get Number of available Objects
            var data = ReadMailbox(objectDictionary.WorkingCounter, 0x10F3, (byte)0, 2, false);
            if (data == null)
            {
                return null;
            }

            // The loop includes subindex 0 again, so data[0] = 5 gives six reads (0 to 5) and six
            // list entries. A failed single read adds a null entry and does not stop the loop.
            // Because data[0] is a byte, i never exceeds 255, so the byte cast cannot wrap.
            for (int i = 0; i < data[0] + 1; i++)
            {
                var loopdata = ReadMailbox(objectDictionary.WorkingCounter, 0x10F3, (byte)i, 512, false);
                returnData.Add(loopdata);
            }
            return returnData;
        }

        /// <summary>Reads all sub-indices of object 0x10F3 from the specified device</summary>
        public List<byte[]> ReadSdoInfoListFor(uint salveAddress)
        {
            // Same sequence as ReadSdoInfoList, but every read goes through ReadMailboxByKey, so
            // salveAddress is a device key that is translated on each call.
            var returnData = new List<byte[]>();
            // Get Number of available Objects
            var data = ReadMailboxByKey(salveAddress, 0x10F3, (byte)0, 2, false);
            if (data == null)
            {
                return null;
            }

            // One list entry per subindex from 0 to data[0]. A failed read stores null at its
            // position.
            for (int i = 0; i < data[0] + 1; i++)
            {
                var loopdata = ReadMailboxByKey(salveAddress, 0x10F3, (byte)i, 512, false);
                returnData.Add(loopdata);
            }
            return returnData;
        }

        /// <summary>Reads a CoE SDO from EC-Master</summary>
        public bool TryReadMailbox(uint slaveAddress, ushort index, byte subIndex, uint maxLength, bool isBlockingCall, out byte[] returnData)
        {
            // Unlike ReadMailbox, this resets the error state, reports failures through
            // ReportError, rejects maxLength 0 and does not retry on size errors.
            ResetErrorState();
            returnData = null;
            if (BusService == null || maxLength == 0)
            {
                return false;
            }
            uint uMailboxTransferCnt;
            byte[] sendData = new byte[maxLength];

            // The device key is translated here, so callers pass the key, not the bus address.
            ECError err = BusService.TransferSdo(objectDictionary.GetValue(slaveAddress), index, subIndex,
                sendData, (uint)sendData.Length, out uMailboxTransferCnt, GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout), (uint)(isBlockingCall ? 1 : 0));
            if (err != ECError.EC_E_NOERROR)
            {
                ReportError(err, null);
                return false;
            }

            // The result is always trimmed to the transfer count, so a count of 0 yields an empty
            // array, not null.
            returnData = new byte[uMailboxTransferCnt];
            Array.Copy(sendData, 0, returnData, 0, (long)uMailboxTransferCnt);
            return true;
        }

        /// <summary>Sends a CoE SDO download command to EC-Master</summary>
        public bool WriteMailbox(uint slaveAddress, ushort index, byte subIndex, bool isBlockingCall, byte[] sendData)
        {
            // A null or empty payload is rejected before any bus call, so a zero-length download
            // is never sent.
            ResetErrorState();

            if (BusService == null || sendData == null || sendData.Length == 0)
            {
                return false;
            }

            /* download SDO */
            ECError ecerr = BusService.WriteSdoSegment(objectDictionary.GetValue(slaveAddress), index, subIndex,
                sendData, (uint)sendData.Length, GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout), (uint)(isBlockingCall ? 1 : 0));
            if (ecerr != ECError.EC_E_NOERROR)
            {
                ReportError(ecerr, null);
                return false;
            }

            return true;
        }

        /// <summary>Returns the object dictionary index list of a device</summary>
        public ushort[] GetOdIndexList(uint slaveAddress)
        {
            // Translates the device key before fetching the list.
            return FetchOdList(objectDictionary.GetValue(slaveAddress));
        }

        /// <summary>
        /// Takes an already translated bus address. Returns null when there is no BusService or the
        /// service reports an error.
        /// </summary>
        private ushort[] FetchOdList(uint device)
        {
            if (BusService == null)
            {
                return null;
            }
            ushort[] odList;
            uint ODListSize;
            // Requests the full list type with room for 4096 indices. A failure raises only a
            // debug notification with the described error and does not go through ReportError.
            ECError err = BusService.ReadOdList(device, DN_EC_T_COE_ODLIST_TYPE.eODListType_ALL, out odList, 4096u, out ODListSize, this.GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout));
            if (err != ECError.EC_E_NOERROR)
            {
                GetAppInstance().RaiseCoreNotification(SeldaLorCode.EDebug, new object[] { String.Format(Messages.EcMasterErrorCodeGetOdList(), BusService.DescribeError(err), err) });
                return null;
            }
            // Copies only the ODListSize valid entries, so the returned array length equals the
            // number of reported objects.
            ushort[] returnData = new ushort[ODListSize];
            Array.Copy(odList, 0, returnData, 0, (long)ODListSize);
            return returnData;
        }

        /// <summary>Returns whether the object dictionary list of a device can be read</summary>
        public bool HasOdList(uint slaveAddress)
        {
            if (BusService == null)
            {
                return false;
            }
            ushort[] odList;
            uint ODListSize;
            // Probes with the Lengths list type and keeps only the success flag. The returned list
            // is discarded.
            return BusService.ReadOdList(objectDictionary.GetValue(slaveAddress), DN_EC_T_COE_ODLIST_TYPE.eODListType_Lengths, out odList, 4096u, out ODListSize, this.GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout)) == ECError.EC_E_NOERROR;
        }

        /// <summary>Creates a mailbox transfer buffer for SDO requests</summary>
        public bool TryAllocateTransferBuffer(uint slaveAddress, out IntPtr mailboxBuffer)
        {
            // The out handle is IntPtr.Zero on every failure path. The address is passed to
            // GetHandle without key translation. A handle obtained here is given back through
            // ReleaseTransferBuffer.
            mailboxBuffer = IntPtr.Zero;

            if (BusService == null)
            {
                return false;
            }
            ECError err = BusService.GetHandle(slaveAddress, out mailboxBuffer);
            if (err != ECError.EC_E_NOERROR)
            {
                // Failure raises the specific create-buffer notification with the translated error
                // text and the raw code.
                GetAppInstance().RaiseCoreNotification(SeldaLorCode.EErrCreateMailboxTransferBufferFailed, new object[] { TranslateError(err), err });
                return false;
            }
            return true;
        }

        /// <summary>Destroys a mailbox transfer buffer for SDO requests</summary>
        public void ReleaseTransferBuffer(IntPtr mailboxBuffer)
        {
            if (BusService == null)
            {
                return;
            }
            // Unregisters the handle from TryAllocateTransferBuffer. With no BusService nothing
            // happens.
            BusService.Unregister(mailboxBuffer);
        }

        #region Slave communication
        /// <summary>Reads the description of an object from a specific device.</summary>
        internal DictionaryObject ReadObjectDescription(IntPtr mailboxBuffer, ushort address, ushort index, EniImport.ObjectDictionary dictionary)
        {
            // The 16-bit device key is widened, translated to a bus address and passed on together
            // with the transfer buffer handle.
            return FetchObjectDescription(mailboxBuffer, objectDictionary.GetValue((uint)address), index, dictionary);
        }

        private DictionaryObject FetchObjectDescription(IntPtr mailboxBuffer, uint slaveAddress, ushort index, EniImport.ObjectDictionary dictionary)
        {
            if (BusService == null)
            {
                return null;
            }
            DN_EC_T_COE_OBDESC objectDesc;
            // A failure here raises a debug notification and returns null, so the caller cannot
            // tell a missing object from a transport error.
            ECError err = BusService.GetObjectDescription(mailboxBuffer, slaveAddress, index, out objectDesc, GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout));
            if (err != ECError.EC_E_NOERROR)
            {
                GetAppInstance().RaiseCoreNotification(SeldaLorCode.EDebug, new object[] { String.Format(Messages.EcMasterErrorCodeGetObjectDesc(), BusService.DescribeError(err), err) });
                return null;
            }
            DictionaryObject dictionaryObject = new DictionaryObject(dictionary) { CoEDataTypeIdx = objectDesc.wDataType, Name = objectDesc.pchObName, Index = objectDesc.wObIndex };
            // The declared count is the maximum subindex plus one because subindex 0 is counted.
            // byMaxNumSubIndex 3 gives 4.
            dictionaryObject.SetDeclaredCount(objectDesc.byMaxNumSubIndex + 1u);
            return dictionaryObject;
        }

        /// <summary>Reads the description of an object entry from a specific device.</summary>
        internal DictionaryEntry ReadObjectEntry(IntPtr mailboxBuffer, ushort address, ushort index, byte subIndex, DictionaryObject parent)
        {
            // Translates the key and delegates. Returns null on any failure.
            return FetchObjectEntry(mailboxBuffer, objectDictionary.GetValue((uint)address), index, subIndex, parent);
        }

        private DictionaryEntry FetchObjectEntry(IntPtr mailboxBuffer, uint slaveAddress, ushort index, byte subIndex, DictionaryObject parent)
        {
            if (BusService == null)
            {
                return null;
            }
            DN_EC_T_COE_ENTRYDESC entryDesc;
            // The request mask 0x0F is passed unchanged. A failed call returns null without any
            // notification, unlike FetchObjectDescription.
            if (BusService.GetEntryDescription(mailboxBuffer, slaveAddress, index, subIndex, 0x0F, out entryDesc, GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout)) != ECError.EC_E_NOERROR)
            {
                return null;
            }
            // All three access flags come from the single byObAccess byte, mapped per EtherCAT
            // state (PREOP, SAFEOP, OP) by AccessMapper. The value type is derived from the CoE
            // data type through DataTypeMapper.
            return new DictionaryEntry(parent)
            {
                BitSize = entryDesc.wBitLen,
                CoEDataTypeIdx = entryDesc.wDataType,
                Value = { Type = DataTypeMapper.ToOdDataType((DN_EC_T_DEFTYPE)entryDesc.wDataType) },
                Name = entryDesc.szObName,
                SubIndex = entryDesc.byObSubIndex,
                Flags =
                {
                    RxPdoMapping = entryDesc.bRxPdoMapping,
                    TxPdoMapping = entryDesc.bTxPdoMapping,
                    Backup = entryDesc.bObCanBeUsedForBackup,
                    Setting = entryDesc.bObCanBeUsedForSettings,
                    PreOpAccess = AccessMapper.GetAccessFlags(EcEniCoeOdEthercatState.EPreop, entryDesc.byObAccess),
                    SafeOpAccess = AccessMapper.GetAccessFlags(EcEniCoeOdEthercatState.ESafeop, entryDesc.byObAccess),
                    OpAccess = AccessMapper.GetAccessFlags(EcEniCoeOdEthercatState.EOp, entryDesc.byObAccess)
                }
            };
        }

        /// <summary>
        /// Returns all objects found in the object dictionary of the specified device.
        /// </summary>
        /// <param name="slaveAddress">Id of the device</param>
        public List<uint> ReadSubIndexKeys(uint slaveAddress, bool useTsdo, ushort objIndex)
        {
            // Passes no target dictionary and the Entry list kind to ReadIndexList. A null result
            // is passed through to the caller.
            return ReadIndexList((Dictionary<ushort, List<uint>>)null, slaveAddress, useTsdo, objIndex, ObjectListKind.Entry);
        }

        /// <summary>Returns objects with actually available slot index.</summary>
        /// <param name="slaveAddress">Id of the slave device</param>
        /// <returns>Dictionary{Key: slot index, Value: object index}</returns>
        public Dictionary<uint, uint> ReadPdoMapping(uint slaveAddress, bool useTsdo, ushort objIndex, uint slaveIndex)
        {
            // The default mapping numbers slots from 1 in list order. It is returned whenever the
            // slot-number objects cannot be used.
            var actualMdpSlotIndex = new Dictionary<UInt32, UInt32>();

            // A null result (read failure) is returned as null. An empty list yields an empty
            // dictionary.
            var indizes = ReadSubIndexKeys(slaveAddress, useTsdo, objIndex);

            if (indizes == null)
            {
                return null;
            }

            if (indizes.Count == 0)
            {
                return actualMdpSlotIndex;
            }

            // For example, indices [0x6000, 0x6010] give {1: 0x6000, 2: 0x6010}.
            for (int idx = 0; idx < indizes.Count; idx++)
            {
                actualMdpSlotIndex.Add((uint)(idx + 1), indizes[idx]);
            }

            // 0xF000:01 is used as the stride between consecutive module objects. Without it the
            // default numbering is kept.
            var differenceMdpUsed = ReadEntryValue(slaveAddress, 0xf000, 0x01, ObjectListKind.SubIndex);
            if (differenceMdpUsed.HasValue)
            {
                // 0xF000:04 must be readable and at least the number of found indices. Otherwise
                // the default numbering is kept.
                var maximumMdpsUsed = ReadEntryValue(slaveAddress, 0xf000, 0x04, ObjectListKind.Entry);
                if (maximumMdpsUsed.HasValue && maximumMdpsUsed.Value >= indizes.Count)
                {
                    var mdpSlotIndizes = new Dictionary<uint, uint>();
                    for (int idx = 0; idx < indizes.Count; idx++)
                    {
                        // Reads subindex 0x0B of object 0x9000 plus idx times the stride. With a
                        // stride of 0x10 and idx 2 this is 0x9020. The ushort cast keeps only the
                        // low 16 bits of the sum.
                        var mdpSlotIndex = ReadEntryValue(slaveAddress, (ushort)(0x9000 + idx * (long)differenceMdpUsed.Value), 0x0b, ObjectListKind.SubIndex);
                        // A single failed read discards the slot numbers gathered so far and
                        // returns the default numbering.
                        if (!mdpSlotIndex.HasValue)
                        {
                            return actualMdpSlotIndex;
                        }
                        // A slot number of 0 raises a warning carrying slaveIndex and falls back
                        // to the default numbering.
                        if (mdpSlotIndex.Value == 0)
                        {
                            // mdpSlotIndex can't be 0
                            GetAppInstance().RaiseCoreNotification(SeldaLorCode.EWrnWrongMdpSlotNr, new object[] { slaveIndex });
                            return actualMdpSlotIndex;
                        }
                        // Dictionary.Add throws if two modules report the same slot number.
                        mdpSlotIndizes.Add(mdpSlotIndex.Value, indizes[idx]);
                    }
                    return mdpSlotIndizes;
                }
            }
            return actualMdpSlotIndex;
        }

        /// <summary>
        /// Triggers the module identification of the device at the specified address
        /// and returns the list of identified slot ids
        /// </summary>
        /// <param name="slaveAddress">Id of the slave device</param>
        /// <param name="first">If true, the identification is not triggered and the list is read directly.</param>
        /// <returns>mdp slot id list</returns>
        public List<int> ReadSyncManagerPdoList(uint slaveAddress, byte devType, bool first = false)
        {
            // When first is true the detection step is skipped and up to 4000 bytes are read
            // directly. Otherwise detection is triggered and the limit is 3000 bytes.
            uint maxLength = 4000;
            if (!first)
            {
                maxLength = 3000;
                // Writes the two bytes 127 and devType, non-blocking, to 0xF002:01. A failed write
                // returns null before any polling.
                var data = new byte[2];
                data[0] = 127;
                data[1] = devType;
                // trigger mdp slot detection
                if (!WriteMailbox(slaveAddress, 0xF002, 0x01, false, data))
                {
                    return null;
                }
                using (var progressBar = EcProgressBar.Create(100))
                {
                    // Polls the status byte at 0xF002:02 every 100 ms until it is 0, 1 or 3. There
                    // is no time limit, only the cancel button or a failed read ends the wait
                    // early.
                    int state = -1;
                    while (state != 0 && state != 1 && state != 3)
                    {
                        Thread.Sleep(100);
                        var stateData = ReadMailboxByKey(slaveAddress, 0xF002, 0x02, 1, false);
                        if (stateData == null)
                        {
                            return null;
                        }
                        state = stateData[0];

                        // Status values above 100 drive the progress bar as status minus 100. A
                        // status of 150 shows 50. Values of 100 or less leave the bar unchanged.
                        var perc = state - 100;
                        if (perc > 0)
                        {
                            progressBar.Set(perc);
                        }
                        // abort detection if cancel button was pressed
                        if (EcProgressBar.WasCancelPressed())
                        {
                            // Cancelling returns null. The using block disposes the progress bar
                            // on this and every other exit.
                            return null;
                        }
                    }
                }
            }
            // The result comes from 0xF002:03. Byte 2 holds the record count and records are 9
            // bytes apart, with the slot id taken from offset 4 plus i times 9. Entry 1 is
            // therefore byte 13.
            var list = ReadMailboxByKey(slaveAddress, 0xF002, 0x03, maxLength, false);
            if (list == null)
            {
                return null;
            }
            var length = list[2];
            var returnList = new List<int>();
            for (int i = 0; i < length; i++)
            {
                returnList.Add((int)list[4 + i * 9]);
            }
            return returnList;
        }

        /// <summary>
        /// Reads the module objects of the specified slave device for all slots in the list
        /// </summary>
        public Dictionary<int, byte[]> ReadPdoContents(uint slaveAddress, List<int> mdpList, bool rxMdp)
        {
            // Received modules use base object 0x9008 and others 0x9006. Each list position
            // advances the object by 16, so the third slot for receive reads 0x9008 + 32 = 0x9028,
            // whatever its slot id.
            int mdpListObj = rxMdp ? 0x9008 : 0x9006;
            var slaveMdps = new Dictionary<int, byte[]>();
            int count = 0;
            foreach (var slotId in mdpList)
            {
                // Blocking reads of subindex 0 with up to 4000 bytes. A failed read stores null
                // for that slot. A repeated slot id makes Add throw.
                var queryMdpData = ReadMailboxByKey(slaveAddress, (ushort)(mdpListObj + count * 16), 0, 4000, true);
                slaveMdps.Add(slotId, queryMdpData);
                count++;
            }
            return slaveMdps;
        }

        /// <summary>Reads a SoE parameter from EC-Master</summary>
        public bool TryReadEepromBlock(uint slaveAddress, byte driveNo, ushort idn, uint maxLength, out byte[] returnData)
        {
            // Both the out array and the result stay unset on failure, and errors are reported
            // through ReportError. On success the data is trimmed to the transfer count.
            ResetErrorState();
            returnData = null;

            if (BusService == null)
            {
                return false;
            }
            uint uMailboxTransferCnt;
            // A single element byte of 0x40 is passed with the drive number and idn on every read.
            Byte[] elems = new Byte[1] { 0x40 };

            byte[] sendData = new byte[maxLength];

            // The device key is translated, and the buffer of maxLength bytes bounds the amount
            // read.
            ECError ecerr = BusService.ReadFoeFile(objectDictionary.GetValue(slaveAddress), driveNo, elems,
                idn, sendData, (uint)sendData.Length, out uMailboxTransferCnt, GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout));
            if (ecerr != ECError.EC_E_NOERROR)
            {
                ReportError(ecerr, null);
                return false;
            }

            returnData = new byte[uMailboxTransferCnt];
            Array.Copy(sendData, 0, returnData, 0, (long)uMailboxTransferCnt);
            return true;
        }

        /// <summary>Writes a SoE parameter via EC-Master</summary>
        public bool WriteEepromBlock(uint slaveAddress, byte driveNo, ushort idn, byte[] sendData)
        {
            // Rejects a null or empty payload before calling the service. It uses the same element
            // byte, drive number and idn layout as TryReadEepromBlock.
            ResetErrorState();
            if (BusService == null || sendData == null || sendData.Length == 0)
            {
                return false;
            }
            Byte[] elems = new Byte[1] { 0x40 };
            // The whole payload is sent in one call with the scaled default mailbox timeout. Any
            // error goes to ReportError.
            ECError ecerr = BusService.WriteFoeFile(objectDictionary.GetValue(slaveAddress), driveNo, elems,
                idn, sendData, (uint)sendData.Length, GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout));
            if (ecerr != ECError.EC_E_NOERROR)
            {
                ReportError(ecerr, null);
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>Connects to EC-Master service</summary>
        public bool ApplyConfiguration(Stream config, bool activateEcInspect)
        {
            // With activateEcInspect the stream is loaded as the diagnostic data type, otherwise
            // as the plain data type.
            return Configure(activateEcInspect ? DN_EC_T_CNF_TYPE.eCnfType_Datadiag : DN_EC_T_CNF_TYPE.eCnfType_Data, config);
        }

        /// <summary>Connects to EC-Master service with a generated configuration</summary>
        public bool ApplyDefaultConfiguration()
        {
            // Uses the generated PREOP configuration type and passes no stream.
            return Configure(DN_EC_T_CNF_TYPE.eCnfType_GenPreopENI, null);
        }

        /// <summary>Connects to EC-Master service</summary>
        private bool Configure(DN_EC_T_CNF_TYPE confType, Stream config)
        {
            // Returns false at once when no BusService exists, before any state change.
            if (BusService == null) return false;

            ResetErrorState();

            // The unit state is set to EConnected before loading. It is raised to
            // EConnectedAndBusScanned only after a successful scan at the end.
            SetMasterUnitState(EcMasterUnitState.EConnected);

            // Unregister from asynchronous messages
            UnregisterCycleTasks();

            // UnregisterCycleTasks has just stopped the service if a previous connection was live,
            // so loading starts from a stopped master.
            ECError ecErr;

            // In inspector mode with a clean scan, the stream is copied to bytes and saved, each
            // disabled slave is selected, the service is started and, for a locked scan, packet
            // capture begins. Each failure before capture is reported and ends with false.
            if (EcEniEngineDefaults.ActivateInspectorHandling && !GetCurrentScan().IsDirty)
            {
                var data = ReadStreamBytes(config);
                ecErr = BusService.SaveConfigurationBytes(confType, data, (uint)data.Length);
                if (ecErr != ECError.EC_E_NOERROR)
                {
                    ReportError(ecErr, null);
                    return false;
                }

                foreach (EcSlave slave in Device.DisabledSlaves)
                {
                    ecErr = BusService.SelectSlave((ushort)slave.Address);
                    if (ecErr != ECError.EC_E_NOERROR)
                    {
                        ReportError(ecErr, null);
                        return false;
                    }
                }

                ecErr = BusService.Start();
                if (ecErr != ECError.EC_E_NOERROR)
                {
                    ReportError(ecErr, null);
                    return false;
                }

                // start PacketCapturing
                if (GetCurrentScan().IsLocked)
                {
                    // The capture file name comes from the scan alias. Reading multiple files
                    // follows IsSimulated.
                    DN_EC_T_PACKETCAPTURE_PARMS pparms = new DN_EC_T_PACKETCAPTURE_PARMS() { szFileName = GetCurrentScan().Alias, bReadMultipleFiles = GetCurrentScan().IsSimulated };

                    // The capture result stays in ecErr and is checked with the shared check
                    // below. jobStopped and captureMode are set whatever the result.
                    ecErr = BusService.StartPacketCapture(pparms);
                    jobStopped = true;
                    captureMode = 1;
                }
            }
            else
            {
                // Without inspector handling, or with a dirty scan, the configuration is loaded
                // straight from the stream.
                ecErr = BusService.LoadConfiguration(confType, config);
            }

            if (ecErr == ECError.EC_E_NOERROR)
            {
                // Cycle buffers and DCM are set up only when a bus scan is needed, meaning the
                // scan is neither dirty nor recording.
                if (IsBusScanNeeded())
                {
                    // check cycle times of all available cycle settings
                    DN_EC_T_CYC_CONFIG_DESC[] cycCfgInfo;
                    // Cycle factors are computed only when more than one cyclic configuration
                    // exists. With one configuration doc keeps its earlier value.
                    if (BusService.GetCyclicConfigs(out cycCfgInfo) == ECError.EC_E_NOERROR && cycCfgInfo != null && cycCfgInfo.Length > 1)
                    {
                        // The base cycle is the smallest cycle time. Times 1000, 2000 and 4000
                        // give a base of 1000 and factors 1, 2 and 4. The base is kept in doc,
                        // which GetMailboxTimeout reads later.
                        uint cycleGCT = 0;
                        CycleTask[] ecCycleConfigs = new CycleTask[cycCfgInfo.Length];
                        // calculate GCT
                        for (int iIdx = 0; iIdx < cycCfgInfo.Length; iIdx++)
                        {
                            var current = new CycleTask();
                            // AllocatorType receives the task id and BuffersAllocated the cycle
                            // time. BuffersInUse then holds the integer ratio to the base cycle.
                            current.AllocatorType = cycCfgInfo[iIdx].dwTaskId;
                            current.BuffersAllocated = cycCfgInfo[iIdx].dwCycleTime;
                            ecCycleConfigs[iIdx] = current;
                            if (cycleGCT == 0 || cycleGCT > current.BuffersAllocated)
                            {
                                cycleGCT = current.BuffersAllocated;
                            }
                        }
                        // calculate cycle factors
                        doc = (int)cycleGCT;
                        foreach (var element in ecCycleConfigs)
                        {
                            element.BuffersInUse = element.BuffersAllocated / cycleGCT;
                            element.BytesInUse = 1;
                        }
                        // Worker threads are stopped while the data buffers are replaced and
                        // started again afterwards.
                        ControlWorkerThreads(false);
                        BusService.SetDataBuffers(ecCycleConfigs);
                        ControlWorkerThreads(true);
                    }

                    // DCM is configured only outside inspector mode, not for the generated
                    // configuration type, and only when a reference clock exists.
                    if (!EcEniEngineDefaults.ActivateInspectorHandling && confType != DN_EC_T_CNF_TYPE.eCnfType_GenPreopENI &&
                        Device.ProcessImage.GetReferenceClock() != null)
                    {
                        DN_EC_T_DCM_CONFIG DCMConfig;
                        // The mode is chosen by comparing the settings string with localized
                        // message texts. Any other text switches DCM off.
                        if (Device.SettingsData.Settings.DiagDcmMode == Messages.DcmModeMasterRefClock())
                        {
                            DCMConfig = new DN_EC_T_DCM_CONFIG()
                            {
                                eMode = DN_EC_T_DCM_MODE.eDcmMode_MasterRefClock,
                                MasterRefClock = new DN_EC_T_DCM_CONFIG_MASTERREFCLOCK()
                                {
                                    pGetHostTimeContext = new IntPtr(-1),
                                }
                            };
                        }
                        else if (Device.SettingsData.Settings.DiagDcmMode == Messages.DcmModeBusShift())
                        {
                            DCMConfig = new DN_EC_T_DCM_CONFIG()
                            {
                                eMode = DN_EC_T_DCM_MODE.eDcmMode_BusShift
                            };
                        }
                        else
                        {
                            DCMConfig = new DN_EC_T_DCM_CONFIG()
                            {
                                eMode = DN_EC_T_DCM_MODE.eDcmMode_Off
                            };
                        }

                        // A DCM error is reported and ends the connect with false, leaving the
                        // unit state at EConnected.
                        ECError reterr = BusService.ConfigureDcm(ref DCMConfig, 0u);
                        if (reterr != ECError.EC_E_NOERROR)
                        {
                            ReportError(reterr, null);
                            return false;
                        }
                    }
                }

                // The result of SelectDevice is replaced by the next assignment, so
                // RegisterCycleTasks alone decides this failure check.
                ecErr = BusService.SelectDevice(GetMailboxTimeout(EcDefaultSettings.MasterUnitScanBusTimeout));

                // Sets isConnectionLive and stores the register results. If fetching the results
                // fails, the stored results stay null.
                ecErr = RegisterCycleTasks();

                if (ecErr != ECError.EC_E_NOERROR)
                {
                    ReportError(ecErr, null);
                    return false;
                }

                // configure MDM elements
                foreach (NativeMaster command in Channels)
                {
                    // The channel index also selects the matching dump. Connect and StartDaq
                    // errors only raise debug notifications and never fail the connect. StartDaq
                    // runs only for a valid dump.
                    int cmdIdx = Channels.IndexOf(command);
                    ecErr = command.Connect();
                    if (ecErr != ECError.EC_E_NOERROR)
                    {
                        GetAppInstance().RaiseCoreNotification(SeldaLorCode.EDebug, new object[] { string.Format(Messages.DeviceMdpMappingError(), GetCurrentScan().Dumps[cmdIdx].FileName, BusService.DescribeError(ecErr), ecErr) });
                    }
                    else if (GetCurrentScan().Dumps[cmdIdx].IsValid)
                    {
                        ecErr = command.StartDaq(0);
                        if (ecErr != ECError.EC_E_NOERROR)
                        {
                            GetAppInstance().RaiseCoreNotification(SeldaLorCode.EDebug, new object[] { string.Format(Messages.DeviceMdpGenerateInfoError(), GetCurrentScan().Dumps[cmdIdx].FileName, BusService.DescribeError(ecErr), ecErr) });
                        }
                    }
                }

                // Outside inspector mode, if INIT is not reached the method still returns true but
                // skips the scan, so the unit stays EConnected.
                if (!EcEniEngineDefaults.ActivateInspectorHandling && !WaitForState(EcEtherCatState.EInit))
                {
                    return true;
                }
                ScanBus();
                SetMasterUnitState(EcMasterUnitState.EConnectedAndBusScanned);
                return true;
            }

            // Reached when loading, saving, starting or capture failed.
            ReportError(ecErr, null);
            return false;
        }

        private byte[] ReadStreamBytes(Stream config)
        {
            // Copies from the stream's current position to its end. The position is left at the
            // end afterwards.
            using (var ms = new MemoryStream())
            {
                config.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private bool WaitForState(EcEtherCatState state)
        {
            // A request is sent only when the master is below the target. The check relies on the
            // ordering of EcEtherCatState values.
            if (GetCurrentState() < state && !RequestState(state))
            {
                return false;
            }

            // Polls up to 60 times with 300 ms pauses, about 18 seconds, before giving up.
            for (int iWait = 0; iWait < 60; iWait++)
            {
                if (GetCurrentState() >= state)
                {
                    return true;
                }

                Thread.Sleep(300);
            }

            // no success
            return false;
        }

        /// <summary>Returns whether the bus scan is needed</summary>
        public bool IsBusScanNeeded()
        {
            // A dirty scan never needs a bus scan. Otherwise a scan is needed exactly when the
            // scan is not recording.
            if (GetCurrentScan().IsDirty)
            {
                return false;
            }
            return !GetCurrentScan().IsRecording;
        }

        /// <summary>Returns whether the process data buffer is used</summary>
        public bool UsesProcessDataBuffer()
        {
            // Returns false only when defaults disable the buffer or the scan is dirty. For a
            // clean scan the inspector flag, a needed bus scan or recording returns true, and one
            // of the last two always holds.
            if (EcEniEngineDefaults.DisableProcessDataBuffer) return false;

            if (GetCurrentScan().IsDirty) return false;
            if (EcEniEngineDefaults.ActivateInspectorHandling) return true;

            if (IsBusScanNeeded()) return true;
            if (GetCurrentScan().IsRecording) return true;
            return false;
        }

        /// <summary>Returns whether the process data buffer is available</summary>
        public bool IsDataBufferAvailable()
        {
            // Like UsesProcessDataBuffer, except that a recording scan without inspector handling
            // gives false.
            if (EcEniEngineDefaults.DisableProcessDataBuffer) return false;

            if (GetCurrentScan().IsDirty) return false;
            if (EcEniEngineDefaults.ActivateInspectorHandling) return true;

            if (IsBusScanNeeded()) return true;
            return false;
        }

        /// <summary>
        /// True only for a clean, recording scan whose StatusInfo is LinkDirection.None.
        /// </summary>
        public bool IsInInitState()
        {
            if (GetCurrentScan().IsDirty) return false;
            return GetCurrentScan().IsRecording && GetCurrentScan().StatusInfo == LinkDirection.None;
        }

        /// <summary>
        /// True only for a clean, recording scan whose StatusInfo is LinkDirection.Input.
        /// </summary>
        public bool IsInOperationalState()
        {
            if (GetCurrentScan().IsDirty) return false;
            return GetCurrentScan().IsRecording && GetCurrentScan().StatusInfo == LinkDirection.Input;
        }

        /// <summary>
        /// A clean, recording scan with StatusInfo 0 counts as locked when the WriteVersion string
        /// passes MasterSnapshot.IsCoeOnlyMode.
        /// </summary>
        public bool IsBackupLocked()
        {
            if (GetCurrentScan().IsDirty) return false;
            return GetCurrentScan().IsRecording && (int)GetCurrentScan().StatusInfo == 0 && MasterSnapshot.IsCoeOnlyMode((string)objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.WriteVersion, new object[0]));
        }

        /// <summary>
        /// Same conditions as IsBackupLocked, but the WriteVersion string is checked with
        /// MasterSnapshot.IsFoeOnlyMode.
        /// </summary>
        public bool IsBackupUnlocked()
        {
            if (GetCurrentScan().IsDirty) return false;
            return GetCurrentScan().IsRecording && (int)GetCurrentScan().StatusInfo == 0 && MasterSnapshot.IsFoeOnlyMode((string)objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.WriteVersion, new object[0]));
        }

        public bool IsUnavailable()
        {
            return GetCurrentScan().IsDirty;
        }

        protected ECError RegisterCycleTasks()
        {
            // Unregistering first stops a live connection. The live flag is set before results are
            // fetched, so it stays true even when fetching fails.
            UnregisterCycleTasks();
            isConnectionLive = true;

            // Results are cleared first so a failed fetch leaves null instead of stale results.
            SetRegisterResults(null);
            DN_EC_T_REGISTERRESULTS oRegResults;
            ECError ecErr = BusService.GetRegisterResults(out oRegResults);

            if (ecErr != ECError.EC_E_NOERROR)
            {
                return ecErr;
            }
            SetRegisterResults(oRegResults);

            return ECError.EC_E_NOERROR;
        }

        /// <summary>
        /// Guarded by isConnectionLive, so repeated calls stop the service only once per
        /// registration.
        /// </summary>
        protected void UnregisterCycleTasks()
        {
            if (!isConnectionLive)
            {
                return;
            }
            isConnectionLive = false;
            SetRegisterResults(null);
            BusService.Stop();
        }

        #region Slave communication
        /// <summary>Returns the current and requested EtherCAT state of a slave</summary>
        public bool TryReadSlaveStatesByAddress(ushort address, out EcEtherCatState currentState, out EcEtherCatState targetState)
        {
            // Both states come from objectDictionary handle requests, not from the bus. The method
            // always returns true.
            targetState = (EcEtherCatState)objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.WriteCounter, new object[] { address });
            currentState = (EcEtherCatState)objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.ReadErrorCount, new object[] { address });
            return true;
        }

        /// <summary>Returns the current EtherCAT state of a slave</summary>
        public EcEtherCatState GetSlaveCurrentState(ushort address)
        {
            // Reads the state through the ReadErrorCount request with the raw address and makes no
            // bus call.
            return (EcEtherCatState)objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.ReadErrorCount, new object[] { address });
        }

        /// <summary>Returns the current and requested EtherCAT state of a slave</summary>
        public bool TryGetSlaveStates(ushort address, out EcEtherCatState currentState, out EcEtherCatState targetState)
        {
            // Passes the address without key translation, unlike GetSlaveState.
            return TryReadStates((uint)address, out currentState, out targetState);
        }

        /// <summary>Returns the EtherCAT state of a slave</summary>
        public EcEtherCatState GetSlaveState(ushort address)
        {
            return GetState(objectDictionary.GetValue((uint)address));
        }

        /// <summary>Returns the EtherCAT state of a slave</summary>
        public EcEtherCatState GetState(uint slaveAddress)
        {
            // Returns EUnknown when the states cannot be read.
            EcEtherCatState curState;
            EcEtherCatState targetState;
            if (!TryReadStates(slaveAddress, out curState, out targetState))
            {
                return EcEtherCatState.EUnknown;
            }
            return curState;
        }

        /// <summary>Returns the current and requested EtherCAT state of a slave</summary>
        public bool TryReadStates(uint slaveAddress, out EcEtherCatState currentState, out EcEtherCatState targetState)
        {
            // Both out values default to EUnknown, so callers see EUnknown on every false return.
            targetState = EcEtherCatState.EUnknown;
            currentState = EcEtherCatState.EUnknown;

            if (BusService == null)
            {
                return false;
            }
            ushort curState;
            ushort reqState;
            if (BusService.GetSlaveAddresses(slaveAddress, out curState, out reqState) != ECError.EC_E_NOERROR)
            {
                return false;
            }
            // Raw values above OP are clamped to UNKNOWN before mapping, so unexpected codes never
            // reach DataTypeMapper.
            if (curState > (ushort)DN_EC_T_STATE.eEcatState_OP) curState = (ushort)DN_EC_T_STATE.eEcatState_UNKNOWN;
            if (reqState > (ushort)DN_EC_T_STATE.eEcatState_OP) reqState = (ushort)DN_EC_T_STATE.eEcatState_UNKNOWN;

            currentState = DataTypeMapper.ToEtherCatState((DN_EC_T_STATE)curState);
            targetState = DataTypeMapper.ToEtherCatState((DN_EC_T_STATE)reqState);

            return true;
        }

        /// <summary>Sets a slave EtherCAT state</summary>
        public bool SetSlaveState(ushort address, EcEtherCatState ecState)
        {
            return ChangeState(objectDictionary.GetValue((uint)address), ecState);
        }

        /// <summary>Sets a slave EtherCAT state</summary>
        public bool ChangeState(uint slaveAddress, EcEtherCatState ecState)
        {
            if (BusService == null)
            {
                return false;
            }
            // Uses the state-change timeout, doubled by GetMailboxTimeout for long cycle times.
            ECError ecErr = BusService.SetSlaveTimeout(slaveAddress, (ushort)DataTypeMapper.ToDeviceState(ecState), GetMailboxTimeout(EcDefaultSettings.MasterUnitStateChangeTimeout));
            if (ecErr == ECError.EC_E_NOERROR)
            {
                // After a successful change the master snapshot is fetched. The slave-state
                // command is dispatched only when ResetStates reports true.
                MasterSnapshot snapshot = (MasterSnapshot)objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.ReadMasterState, new object[0]);
                if (snapshot.ResetStates(this))
                {
                    objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.ProcessSlaveStateA, new object[] { snapshot });
                }

                return true;
            }

            ReportError(ecErr, null);
            return false;
        }

        /// <summary>Returns the requested EC-Master state</summary>
        public EcEtherCatState GetRequestedState()
        {
            // Returns the requested state through the ReadLinkState request. RequestState uses it
            // to plan its steps.
            return (EcEtherCatState)objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.ReadLinkState, new object[0]);
        }

        /// <summary>Returns current EC-Master state</summary>
        public EcEtherCatState GetCurrentState()
        {
            // Returns EUnknown when there is no BusService. Otherwise the master's own state is
            // mapped.
            if (BusService == null)
            {
                return EcEtherCatState.EUnknown;
            }

            return DataTypeMapper.ToEtherCatState(BusService.GetState());
        }

        /// <summary>Sets EC-Master state</summary>
        public bool RequestState(EcEtherCatState ecState)
        {
            if (BusService == null)
            {
                return false;
            }

            // The path is planned from the requested state, not the current one, and steps through
            // intermediate states. With INIT requested and OP as target, three requests follow:
            // PREOP, SAFEOP, OP.
            EcEtherCatState currentMasterState = GetRequestedState();

            if (currentMasterState <= EcEtherCatState.EInit && ecState == EcEtherCatState.ESafeop)
            {
                return SetStates(new DN_EC_T_STATE[] { DN_EC_T_STATE.eEcatState_PREOP, DN_EC_T_STATE.eEcatState_SAFEOP });
            }
            else if (currentMasterState <= EcEtherCatState.EInit && ecState == EcEtherCatState.EOp)
            {
                return SetStates(new DN_EC_T_STATE[] { DN_EC_T_STATE.eEcatState_PREOP, DN_EC_T_STATE.eEcatState_SAFEOP, DN_EC_T_STATE.eEcatState_OP });
            }
            else if (currentMasterState == EcEtherCatState.EPreop && ecState == EcEtherCatState.EOp)
            {
                // From PREOP to OP the master first passes SAFEOP.
                return SetStates(new DN_EC_T_STATE[] { DN_EC_T_STATE.eEcatState_SAFEOP, DN_EC_T_STATE.eEcatState_OP });
            }
            else
            {
                // Every other combination, including a move down, is sent as one request.
                return SetStates(new DN_EC_T_STATE[] { DataTypeMapper.ToDeviceState(ecState) });
            }
        }

        private bool SetStates(DN_EC_T_STATE[] ecStates)
        {
            if (BusService == null)
            {
                return false;
            }

            // Requests are sent in array order and stop at the first failure, so earlier steps
            // stay in effect.
            foreach (var ecState in ecStates)
            {
                uint tmeout = EcDefaultSettings.MasterUnitStateChangeTimeout;
                // PREOP with a reference clock gets at least 15000 before scaling. A default of
                // 5000 becomes 15000, and 30000 when GetMailboxTimeout doubles it.
                if (ecState == DN_EC_T_STATE.eEcatState_PREOP && Device.ProcessImage.GetReferenceClock() != null && tmeout < 15000)
                {
                    // increase timeout if needed
                    tmeout = 15000;
                }

                ECError ecErr = BusService.RequestState(GetMailboxTimeout(tmeout), ecState);
                if (ecErr != ECError.EC_E_NOERROR)
                {
                    ReportError(ecErr, null);
                    return false;
                }
            }

            return true;
        }

        /// <summary>Clears the error counter registers of all slaves</summary>
        public bool ClearAllSlaveRegisters()
        {
            if (BusService == null)
            {
                return false;
            }

            // Nineteen zero bytes are written at register 0x300 with a fixed 2000 timeout. Enable
            // is called only after success.
            Byte[] rData = new byte[19];

            ECError ecErr = BusService.WriteMailbox(8, 0x300, rData, (ushort)rData.Length, 2000);
            if (ecErr != ECError.EC_E_NOERROR)
            {
                ReportError(ecErr, null);
                return false;
            }
            BusService.Enable();
            return true;
        }

        /// <summary>Writes object 0x2002:14 of the master</summary>
        public bool SendBroadcastWrite()
        {
            if (BusService == null)
            {
                return false;
            }

            // Writes the four bytes ff 00 00 00 to 0x2002:0x0E at the WorkingCounter address,
            // non-blocking, with a fixed 5000 timeout that GetMailboxTimeout does not scale.
            byte[] sendData = new byte[] { 0xff, 0x00, 0x00, 0x00 };
            ECError ecErr = BusService.WriteSdoSegment(objectDictionary.WorkingCounter, 0x2002, 0x0e, sendData, 4, 5000, 0);
            if (ecErr != ECError.EC_E_NOERROR)
            {
                ReportError(ecErr, null);
                return false;
            }
            return true;
        }

        /// <summary>Clears the error counter registers of a slave</summary>
        public bool ClearSlaveRegisters(ushort salveAddress)
        {
            if (BusService == null)
            {
                return false;
            }
            // Writes 19 zero bytes at register 0x300 of one slave. Enable runs only if the write
            // succeeds.
            Byte[] wData = new Byte[19];
            if (TryWriteRegisters(salveAddress, 0x300, wData))
            {
                BusService.Enable();
                return true;
            }
            return false;
        }

        /// <summary>Reads a register block of a slave in portions of up to 256 bytes</summary>
        public bool ReadRegisterBlock(ushort slaveAddress, ushort regAddress, ref byte[] data)
        {
            if (BusService == null)
            {
                return false;
            }
            ResetErrorState();
            // offset tracks the register address being read and done the number of bytes already
            // handled in data. Each pass reads at most 256 bytes.
            int offset = regAddress;
            int done = 0;
            while (done < data.Length)
            {
                int size = 256;
                if (size > data.Length - done)
                {
                    size = data.Length - done;
                }
                byte[] part;
                ECError ecErr = ReadRegisters(slaveAddress, (ushort)offset, size, out part);
                if ((int)ecErr == NotReadyErrorCode)
                {
                    // skip to the next 256 byte block
                    int next = (offset + 256) / 256 * 256;
                    done += next - offset;
                    offset += next - offset;
                }
                else
                {
                    if (ecErr != ECError.EC_E_NOERROR)
                    {
                        ReportError(ecErr, null);
                        return false;
                    }
                    // part may be shorter than size when ReadRegisters halved the length. Only the
                    // bytes received are copied, and the next pass continues right after them.
                    Array.Copy(part, 0, data, offset - regAddress, part.Length);
                    done += part.Length;
                    offset += part.Length;
                }
            }
            return true;
        }

        /// <summary>Reads registers of a slave</summary>
        public bool TryReadRegisters(ushort slaveAddress, ushort regAddress, int length, out Byte[] data)
        {
            // Resets the error state and reports any final error. On failure data is null.
            ResetErrorState();
            ECError ecErr = ReadRegisters(slaveAddress, regAddress, length, out data);
            if (ecErr == ECError.EC_E_NOERROR)
            {
                return true;
            }
            ReportError(ecErr, null);
            return false;
        }

        private ECError ReadRegisters(ushort slaveAddress, ushort regAddress, int length, out Byte[] data)
        {
            // A fresh buffer is created on each attempt, so a shorter retry never returns stale
            // bytes.
            data = null;
            int retries = 0;
            Byte[] rData;
            ECError ecErr;
            while (true)
            {
                rData = new Byte[length];
                // rData is handed to WriteSlaveData with true as the first argument and is
                // returned as the data on success. The timeout is the scaled register timeout.
                ecErr = BusService.WriteSlaveData(true, slaveAddress, regAddress, rData, (ushort)rData.Length, GetMailboxTimeout(EcDefaultSettings.MasterUnitRegisterTimeout));
                // A busy result is retried up to 30 times with 300 ms pauses, about 9 seconds.
                // After that the busy code falls through and ends the loop.
                if ((int)ecErr == BusyErrorCode)
                {
                    if (retries++ < 30)
                    {
                        Thread.Sleep(300);
                        continue;
                    }
                }
                // A not-ready result halves the length while the half is at least 4: 256, 128, 64,
                // 32, 16, 8, 4. After 4 the error is returned. Any other result ends the loop at
                // once.
                if ((int)ecErr != NotReadyErrorCode || length / 2 < 4)
                {
                    break;
                }
                length /= 2;
            }
            if (ecErr == ECError.EC_E_NOERROR)
            {
                data = rData;
            }
            return ecErr;
        }

        /// <summary>Reads a register word of a slave</summary>
        public bool TryReadRegisterWord(ushort slaveAddress, ushort regAddress, out ushort value, uint timeout)
        {
            // value is 0 on every failure. The caller's timeout is used as given, without
            // GetMailboxTimeout scaling.
            value = 0;
            if (BusService == null)
            {
                return false;
            }
            ResetErrorState();
            ECError ecErr = BusService.ReadSlaveWord(true, slaveAddress, regAddress, out value, timeout);
            if (ecErr == ECError.EC_E_NOERROR)
            {
                return true;
            }
            ReportError(ecErr, null);
            return false;
        }

        /// <summary>Writes registers of a slave</summary>
        public bool TryWriteRegisters(ushort slaveAddress, ushort regAddress, Byte[] data)
        {
            if (BusService == null)
            {
                return false;
            }
            ResetErrorState();
            // The payload length is cast to ushort, so only lengths up to 65535 are sent in full.
            ECError ecErr = BusService.WriteSlaveDataFast(true, slaveAddress, regAddress, data, (ushort)data.Length, GetMailboxTimeout(EcDefaultSettings.MasterUnitRegisterTimeout));
            if (ecErr == ECError.EC_E_NOERROR)
            {
                return true;
            }
            ReportError(ecErr, null);
            return false;
        }

        /// <summary>
        /// Doubles the timeout for cycle times above 4000. While a bus scan is needed the cycle
        /// comes from the settings, otherwise from doc, the base cycle stored by Configure. A
        /// setting of 5000 turns a timeout of 2000 into 4000.
        /// </summary>
        private uint GetMailboxTimeout(uint timeout)
        {
            if (IsBusScanNeeded())
            {
                if (Device.SettingsData.Settings.DiagCycleTimeUs > 4000u)
                {
                    return timeout * 2u;
                }
                return timeout;
            }
            if (doc > 4000)
            {
                return timeout * 2u;
            }
            return timeout;
        }

        /// <summary>Reads a data block of a device</summary>
        public bool TryReadEeprom(uint slaveAddress, ushort index, uint length, out byte[] data)
        {
            // Delegates to UploadSdoBuffer with the EEPROM timeout, scaled by GetMailboxTimeout.
            return UploadSdoBuffer(slaveAddress, index, length, out data, GetMailboxTimeout(EcDefaultSettings.MasterUnitEepromTimeout));
        }
        #endregion
    }
}
