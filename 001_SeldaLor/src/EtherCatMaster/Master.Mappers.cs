/*
 * Translates between the native wrapper's data types, EtherCAT states and access bytes and the ENI
 * engine's enums, and keeps a MasterSnapshot of the bus: master identity, master diagnostics and
 * one entry per slave with its states, errors and process variables. A snapshot is built by Create
 * and filled with AddSlave. It is then refreshed by UpdateMasterInfo and by RefreshSlaveStates,
 * RefreshStates or ResetStates, which read through the Master instance and report whether anything
 * changed. The master name stored at Create drives later choices: IsVersionOlder compares it with
 * localized minimum versions to decide which objects are read for cycle time and slave statistics.
 * Slave lookups match on station address and take the first matching entry, and in TryGetObjects
 * and GetFirstSlaveIdByIndex station address 0 selects master-level data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using SeldaLor;
using EcEniEngine;
using EcResources;
using EcWrapperDotNet;
using EniImport;

namespace EtherCatMaster
{
    internal partial class Master : IDisposable, IDeviceMonitor
    {
        public partial class AccessRule
        {
            /// <summary>
            /// Bit flags: Read and Write are separate bits, so ReadWrite equals Read | Write and
            /// None has neither bit set.
            /// </summary>
            public enum AccessLevel
            {
                None = 0x00,
                Read = 0x01,
                Write = 0x02,
                ReadWrite = 0x03
            }

            public uint Mask
            {
                set { this.cycleCount = value; }
            }

            /// <summary>
            /// Plain get and set over the level field with no validation.
            /// </summary>
            public AccessLevel Level
            {
                get { return this.level; }
                set { this.level = value; }
            }
        }

        /// <summary>
        /// Static conversions between the native wrapper enums and the ENI engine enums. ToDefType
        /// is built on ToOdDataType, so a case added to the forward switch also becomes reachable
        /// in the reverse direction.
        /// </summary>
        public static class DataTypeMapper
        {
            /// <summary>
            /// One case per native CoE data type, each returning a distinct object-dictionary type.
            /// Any native value without a case returns ENoEntry rather than EUnknown, so callers
            /// can tell a missing mapping from the explicit ECT_DEFTYPE_UNKNOWN.
            /// </summary>
            public static EcEniCoeOdDataType ToOdDataType(DN_EC_T_DEFTYPE dwDataType)
            {
                switch (dwDataType)
                {
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNKNOWN:
                        return EcEniCoeOdDataType.EUnknown;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BOOLEAN:
                        return EcEniCoeOdDataType.EBoolean;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BYTE:
                        return EcEniCoeOdDataType.EByte;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_WORD:
                        return EcEniCoeOdDataType.EWord;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_DWORD:
                        return EcEniCoeOdDataType.EDword;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER8:
                        return EcEniCoeOdDataType.EInteger8;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER16:
                        return EcEniCoeOdDataType.EInteger16;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER24:
                        return EcEniCoeOdDataType.EInteger24;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER32:
                        return EcEniCoeOdDataType.EInteger32;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER40:
                        return EcEniCoeOdDataType.EInteger40;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER48:
                        return EcEniCoeOdDataType.EInteger48;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER56:
                        return EcEniCoeOdDataType.EInteger56;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER64:
                        return EcEniCoeOdDataType.EInteger64;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED8:
                        return EcEniCoeOdDataType.EUnsigned8;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED16:
                        return EcEniCoeOdDataType.EUnsigned16;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED24:
                        return EcEniCoeOdDataType.EUnsigned24;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED32:
                        return EcEniCoeOdDataType.EUnsigned32;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED40:
                        return EcEniCoeOdDataType.EUnsigned40;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED48:
                        return EcEniCoeOdDataType.EUnsigned48;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED56:
                        return EcEniCoeOdDataType.EUnsigned56;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED64:
                        return EcEniCoeOdDataType.EUnsigned64;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_REAL32:
                        return EcEniCoeOdDataType.EReal32;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_REAL64:
                        return EcEniCoeOdDataType.EReal64;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT1:
                        return EcEniCoeOdDataType.EBit1;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT2:
                        return EcEniCoeOdDataType.EBit2;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT3:
                        return EcEniCoeOdDataType.EBit3;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT4:
                        return EcEniCoeOdDataType.EBit4;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT5:
                        return EcEniCoeOdDataType.EBit5;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT6:
                        return EcEniCoeOdDataType.EBit6;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT7:
                        return EcEniCoeOdDataType.EBit7;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT8:
                        return EcEniCoeOdDataType.EBit8;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT9:
                        return EcEniCoeOdDataType.EBit9;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT10:
                        return EcEniCoeOdDataType.EBit10;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT11:
                        return EcEniCoeOdDataType.EBit11;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT12:
                        return EcEniCoeOdDataType.EBit12;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT13:
                        return EcEniCoeOdDataType.EBit13;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT14:
                        return EcEniCoeOdDataType.EBit14;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT15:
                        return EcEniCoeOdDataType.EBit15;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT16:
                        return EcEniCoeOdDataType.EBit16;
                    // The variable-length string type maps to the visible-string object type.
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_VARSTRING:
                        return EcEniCoeOdDataType.EVisibleString;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_OCTETSTRING:
                        return EcEniCoeOdDataType.EOctetString;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNICODE_STRING:
                        return EcEniCoeOdDataType.EUnicodeString;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_TIME_OF_DAY:
                        return EcEniCoeOdDataType.ETimeOfDay;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_TIME_DIFFERENCE:
                        return EcEniCoeOdDataType.ETimeDifference;
                    // Array types map by element width: INT to 16-bit, SINT to 8-bit, DINT to
                    // 32-bit signed and UDINT to 32-bit unsigned integer arrays.
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_ARRAY_OF_INT:
                        return EcEniCoeOdDataType.EArrayOfInteger16;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_ARRAY_OF_SINT:
                        return EcEniCoeOdDataType.EArrayOfInteger8;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_ARRAY_OF_DINT:
                        return EcEniCoeOdDataType.EArrayOfInteger32;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_ARRAY_OF_UDINT:
                        return EcEniCoeOdDataType.EArrayOfUnsigned32;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BITARR8:
                        return EcEniCoeOdDataType.EBitArr8;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BITARR16:
                        return EcEniCoeOdDataType.EBitArr16;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BITARR32:
                        return EcEniCoeOdDataType.EBitArr32;
                    default:
                        return EcEniCoeOdDataType.ENoEntry;
                }
            }

            /// <summary>
            /// Reverse lookup by brute force: it walks every value of DN_EC_T_DEFTYPE in
            /// Enum.GetValues order, maps each one with ToOdDataType and returns the first match,
            /// so each call costs a pass over the whole enum. No two forward cases share a result,
            /// so a listed type has exactly one match; for example, EWord finds ECT_DEFTYPE_WORD.
            /// If no native value maps to the requested type, ECT_DEFTYPE_UNKNOWN is returned.
            /// </summary>
            public static DN_EC_T_DEFTYPE ToDefType(EcEniCoeOdDataType type)
            {
                IEnumerable values = Enum.GetValues(typeof(DN_EC_T_DEFTYPE));
                foreach (object value in values)
                {
                    DN_EC_T_DEFTYPE dwDataType = (DN_EC_T_DEFTYPE)value;
                    if (ToOdDataType(dwDataType) == type)
                    {
                        return dwDataType;
                    }
                }
                return DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNKNOWN;
            }

            /// <summary>
            /// Maps the five concrete native states; any other value, including the native unknown
            /// state, becomes EUnknown.
            /// </summary>
            public static EcEtherCatState ToEtherCatState(DN_EC_T_STATE state)
            {
                switch (state)
                {
                    case DN_EC_T_STATE.eEcatState_INIT:
                        return EcEtherCatState.EInit;
                    case DN_EC_T_STATE.eEcatState_PREOP:
                        return EcEtherCatState.EPreop;
                    case DN_EC_T_STATE.eEcatState_SAFEOP:
                        return EcEtherCatState.ESafeop;
                    case DN_EC_T_STATE.eEcatState_OP:
                        return EcEtherCatState.EOp;
                    case DN_EC_T_STATE.eEcatState_BOOTSTRAP:
                        return EcEtherCatState.EBootstrap;
                }
                return EcEtherCatState.EUnknown;
            }

            /// <summary>
            /// Inverse of ToEtherCatState for the same five states, so a round trip preserves them;
            /// anything else becomes eEcatState_UNKNOWN.
            /// </summary>
            public static DN_EC_T_STATE ToDeviceState(EcEtherCatState state)
            {
                switch (state)
                {
                    case EcEtherCatState.EInit:
                        return DN_EC_T_STATE.eEcatState_INIT;
                    case EcEtherCatState.EPreop:
                        return DN_EC_T_STATE.eEcatState_PREOP;
                    case EcEtherCatState.ESafeop:
                        return DN_EC_T_STATE.eEcatState_SAFEOP;
                    case EcEtherCatState.EOp:
                        return DN_EC_T_STATE.eEcatState_OP;
                    case EcEtherCatState.EBootstrap:
                        return DN_EC_T_STATE.eEcatState_BOOTSTRAP;
                }
                return DN_EC_T_STATE.eEcatState_UNKNOWN;
            }
        }

        /// <summary>
        /// Converts between the packed CoE access byte and per-state access flags. The byte holds
        /// three read bits (0x1 for INIT, 0x2 for PREOP, 0x4 for other states) and three write bits
        /// (0x8, 0x10 and 0x20 in the same order). GetAccessFlags and ToAccessByte use the same
        /// layout, so the two round-trip.
        /// </summary>
        internal static class AccessMapper
        {
            /// <summary>
            /// Picks the read/write bit pair for the given state and folds it into flags, with
            /// read-and-write expressed as EReadOnly | EWriteOnly. Example: access 0x0D (0x1 | 0x4
            /// | 0x8) in EInit has read 0x1 and write 0x8, so both flags. In EPreop neither 0x2 nor
            /// 0x10 is set, so the result is ENoAccess. In any other state only 0x4 applies, so the
            /// result is EReadOnly.
            /// </summary>
            public static EcEniCoeOdAccessFlags GetAccessFlags(EcEniCoeOdEthercatState state, byte access)
            {
                bool readInit = (access & 0x1) != 0;
                bool writeInit = (access & 0x8) != 0;
                bool readPreOp = (access & 0x2) != 0;
                bool writePreOp = (access & 0x10) != 0;
                bool readOther = (access & 0x4) != 0;
                bool writeOther = (access & 0x20) != 0;

                // Starts from the "other" bits, so every state except EInit and EPreop uses 0x4
                // and 0x20.
                bool canRead = readOther;
                bool canWrite = writeOther;
                switch (state)
                {
                    case EcEniCoeOdEthercatState.EInit:
                        canRead = readInit;
                        canWrite = writeInit;
                        break;

                    case EcEniCoeOdEthercatState.EPreop:
                        canRead = readPreOp;
                        canWrite = writePreOp;
                        break;
                }

                if ((canRead) && (canWrite))
                {
                    return EcEniCoeOdAccessFlags.EReadOnly | EcEniCoeOdAccessFlags.EWriteOnly;
                }
                if (canRead)
                {
                    return EcEniCoeOdAccessFlags.EReadOnly;
                }
                if (canWrite)
                {
                    return EcEniCoeOdAccessFlags.EWriteOnly;
                }
                return EcEniCoeOdAccessFlags.ENoAccess;
            }

            /// <summary>
            /// Builds the access byte from three flag values, one per state group. Each flag is
            /// compared for exact equality with EReadOnly, EWriteOnly or their combination, and any
            /// other value, such as ENoAccess, contributes no bits. Example: (EReadOnly, EReadOnly
            /// | EWriteOnly, ENoAccess) gives 0x1 | 0x2 | 0x10 = 0x13.
            /// </summary>
            public static byte ToAccessByte(EcEniCoeOdAccessFlags initAccess, EcEniCoeOdAccessFlags preOpAccess, EcEniCoeOdAccessFlags otherAccess)
            {
                byte result = 0;
                if (initAccess == EcEniCoeOdAccessFlags.EReadOnly || initAccess == (EcEniCoeOdAccessFlags.EReadOnly | EcEniCoeOdAccessFlags.EWriteOnly))
                {
                    result |= 0x1;
                }
                if (initAccess == EcEniCoeOdAccessFlags.EWriteOnly || initAccess == (EcEniCoeOdAccessFlags.EReadOnly | EcEniCoeOdAccessFlags.EWriteOnly))
                {
                    result |= 0x8;
                }
                if (preOpAccess == EcEniCoeOdAccessFlags.EReadOnly || preOpAccess == (EcEniCoeOdAccessFlags.EReadOnly | EcEniCoeOdAccessFlags.EWriteOnly))
                {
                    result |= 0x2;
                }
                if (preOpAccess == EcEniCoeOdAccessFlags.EWriteOnly || preOpAccess == (EcEniCoeOdAccessFlags.EReadOnly | EcEniCoeOdAccessFlags.EWriteOnly))
                {
                    result |= 0x10;
                }
                if (otherAccess == EcEniCoeOdAccessFlags.EReadOnly || otherAccess == (EcEniCoeOdAccessFlags.EReadOnly | EcEniCoeOdAccessFlags.EWriteOnly))
                {
                    result |= 0x4;
                }
                if (otherAccess == EcEniCoeOdAccessFlags.EWriteOnly || otherAccess == (EcEniCoeOdAccessFlags.EReadOnly | EcEniCoeOdAccessFlags.EWriteOnly))
                {
                    result |= 0x20;
                }
                return result;
            }
        }

        public partial class MasterSnapshot
        {
            /// <summary>
            /// Master-level state. The readonly modifier only fixes the reference; Create,
            /// UpdateMasterInfo, Reset and Clone overwrite its contents.
            /// </summary>
            public readonly BusState2 BusState;
            /// <summary>
            /// One entry per AddSlave call, in insertion order. Lookups scan linearly and stop at
            /// the first entry with a matching station address, so any duplicates after it are
            /// never found by station address.
            /// </summary>
            private readonly List<SlaveEntry> slaves;
            /// <summary>
            /// Byte lengths of inputBuffer and entryData. Clone allocates its arrays from these and
            /// copies that many bytes, so they must not exceed the source arrays' lengths when
            /// those arrays are set.
            /// </summary>
            private uint inputSize;
            private uint entryCount;
            private byte[] inputBuffer;
            private byte[] entryData;
            /// <summary>
            /// Set by Clone to the moment the copy is taken; Reset does not clear it.
            /// </summary>
            private DateTime timestamp;

            public DateTime Timestamp
            {
                get { return timestamp; }
                protected set { timestamp = value; }
            }

            /// <summary>
            /// The bus state and the slave list are allocated before Reset because Reset calls into
            /// both.
            /// </summary>
            public MasterSnapshot()
            {
                BusState = new BusState2();
                slaves = new List<SlaveEntry>();
                Reset();
            }

            /// <summary>
            /// Builds a fresh snapshot that identifies the master. The slave-count field is seeded
            /// with the wrapper's master-slave id, which GetFirstSlaveIdByIndex returns for station
            /// 0. The master index takes the configuration checksum, the name comes from the master
            /// version unless the device is a standalone simulator unit, and the description comes
            /// from the device name. No slaves are added here.
            /// </summary>
            public static MasterSnapshot Create(Master master, NativeMaster nativeMaster)
            {
                var snapshot = new MasterSnapshot();
                snapshot.BusState.slaveCount = CEcWrapperDotNet.s_MASTER_SLAVE_ID;
                snapshot.BusState.SetMasterIndex(ReadConfigChecksum(master));

                if (!master.Device.IsStandaloneSimulatorUnit)
                {
                    snapshot.BusState.SetMasterName(ReadMasterVersion(master));
                }

                // Falls back to the software version when the master version was skipped or came
                // back empty, so later IsVersionOlder checks have a name whenever either source
                // answers.
                if (string.IsNullOrEmpty(snapshot.BusState.GetMasterName()))
                {
                    snapshot.BusState.SetMasterName(ReadSoftwareVersion(master));
                }

                snapshot.BusState.SetMasterDescription(ReadDeviceName(master));
                return snapshot;
            }

            /// <summary>
            /// Returns the configuration CRC32 converted to int, so in an unchecked context values
            /// above int.MaxValue come out negative. Returns 0 when the object can't be read as
            /// DN_EC_T_OBJ2002.
            /// </summary>
            private static int ReadConfigChecksum(Master master)
            {
                DN_EC_T_OBJ2002 obj2002 = master.ReadMasterObject(8194) as DN_EC_T_OBJ2002;
                if (obj2002 != null)
                {
                    return (int)obj2002.dwCRC32ConfigCheckSum;
                }
                return 0;
            }

            /// <summary>
            /// The "as string" cast yields null when the object isn't a string, which Create treats
            /// like an empty name.
            /// </summary>
            private static string ReadSoftwareVersion(Master master)
            {
                return master.ReadMasterObject(4106) as string;
            }

            /// <summary>
            /// Only the method's return value is used; the out value is discarded.
            /// </summary>
            private static string ReadMasterVersion(Master master)
            {
                object version;
                return master.GetMasterVersion(out version) as string;
            }

            private static string ReadDeviceName(Master master)
            {
                return master.ReadMasterObject(4104) as string;
            }

            /// <summary>
            /// Copies the sizes and buffer contents into new arrays, copies the bus state through
            /// CopyFrom and rebuilds slaveInfos as a new dictionary, so adding or removing keys on
            /// one snapshot doesn't affect the other. The SlaveEntry objects are shared: the
            /// clone's list holds the same entries, so a later refresh on either snapshot changes
            /// both. The clone's Timestamp is the time of cloning, not the source's.
            /// </summary>
            public object Clone()
            {
                var temp = new MasterSnapshot();
                temp.inputSize = inputSize;
                temp.entryCount = entryCount;

                // The arrays are allocated even when the source buffers are null, which gives
                // zero-filled arrays of the recorded sizes. After a Reset both sizes are 0, so the
                // clone gets empty arrays.
                temp.inputBuffer = new byte[inputSize];
                temp.entryData = new byte[entryCount];

                var clone = temp;
                clone.BusState.CopyFrom(BusState);

                if (inputBuffer != null)
                {
                    Array.Copy(inputBuffer, 0L, clone.inputBuffer, 0L, inputSize);
                }

                if (entryData != null)
                {
                    Array.Copy(entryData, 0L, clone.entryData, 0L, entryCount);
                }

                foreach (SlaveEntry item in slaves)
                {
                    clone.slaves.Add(item);
                }

                // Whatever CopyFrom left in slaveInfos is replaced by a new dictionary holding the
                // same keys and the same Od0X3000 values.
                if (BusState.slaveInfos != null)
                {
                    clone.BusState.slaveInfos = new Dictionary<uint, Od0X3000>();
                    foreach (KeyValuePair<uint, Od0X3000> pair in BusState.slaveInfos)
                    {
                        clone.BusState.slaveInfos.Add(pair.Key, pair.Value);
                    }
                }

                clone.Timestamp = DateTime.Now;

                return clone;
            }

            /// <summary>
            /// Clears sizes, buffers, bus state and slaves but leaves Timestamp alone. The
            /// constructor relies on this to start from a known empty state.
            /// </summary>
            public void Reset()
            {
                inputSize = 0;
                entryCount = 0;
                inputBuffer = null;
                entryData = null;

                BusState.Reset();
                slaves.Clear();
            }

            /// <summary>
            /// Appends without checking for an existing entry with the same station address. The
            /// variables array is stored as given and the trigger list starts empty. States and
            /// error keep their defaults until a refresh sets them.
            /// </summary>
            public void AddSlave(uint stationAddress, uint alias, uint physicalAddress, bool isReady, bool isActive, ProcessVariable[] variables)
            {
                SlaveEntry entry = new SlaveEntry();
                entry.stationAddress = stationAddress;
                entry.alias = alias;
                entry.physicalAddress = physicalAddress;
                entry.isActive = isActive;
                entry.isReady = isReady;
                entry.variables = variables;
                entry.triggers = new List<DeviceTrigger>();
                var slaveInputVariable = entry;
                slaves.Add(slaveInputVariable);
            }

            /// <summary>
            /// Returns the error that RefreshSlaveStates last stored on the first matching entry.
            /// The result is true only when an error is present, so a slave whose last status read
            /// failed reports false, just like an unknown address.
            /// </summary>
            public bool TryGetSlaveError(uint stationAddress, out SlaveErr slaveError)
            {
                slaveError = null;
                foreach (SlaveEntry item in slaves)
                {
                    if (item.stationAddress == stationAddress)
                    {
                        slaveError = item.slaveError;
                        return slaveError != null;
                    }
                }
                return false;
            }

            /// <summary>
            /// Reports the cached states from the last refresh, not a live read. The result is true
            /// for any known station address, even one that has never been refreshed.
            /// </summary>
            public bool TryGetSlaveStates(ushort stationAddress, out EcEtherCatState currentState, out EcEtherCatState requestedState)
            {
                currentState = EcEtherCatState.EUnknown;
                requestedState = EcEtherCatState.EUnknown;
                foreach (SlaveEntry item in slaves)
                {
                    if (item.stationAddress == stationAddress)
                    {
                        currentState = item.currentState;
                        requestedState = item.requestedState;
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Stores the newly read info, or null when the read failed, and returns false only
            /// when the read failed and the state is unchanged. If TryReadMasterInfo fails after
            /// the first object, masterState still holds the state it read, so a state change is
            /// applied even though the info is cleared. If the first read fails, the state becomes
            /// EUnknown, and the method returns true if it wasn't EUnknown already.
            /// </summary>
            public bool UpdateMasterInfo(Master master)
            {
                MasterInfo masterInfo;
                EcEtherCatState masterState;
                BusState.SetMasterInfo(this.TryReadMasterInfo(master, out masterInfo, out masterState) ? masterInfo : null);
                if ((masterState == BusState.state) && (BusState.GetMasterInfo() == null))
                {
                    return false;
                }
                BusState.state = masterState;
                return true;
            }

            /// <summary>
            /// Reads master objects in a fixed order and stops at the first that can't be read. The
            /// order is bus status (state, DC sync, topology, link), then slave and frame counts,
            /// then bus load per cycle and per second. On masters whose name is not older than
            /// BusCycleTimeMinVersion it then reads the bus cycle time. masterInfo stays null
            /// unless every step succeeds.
            /// </summary>
            private bool TryReadMasterInfo(Master master, out MasterInfo masterInfo, out EcEtherCatState masterState)
            {
                masterInfo = null;
                masterState = EcEtherCatState.EUnknown;
                var info = new MasterInfo();

                var obj2001 = master.ReadMasterObject(8193) as DN_EC_T_COE_OBJ2001_DESC;
                if (obj2001 == null)
                {
                    return false;
                }

                info.DcInSync = obj2001.bDCInSync;
                info.TopologyOk = obj2001.bBusScanMatch;
                info.LinkConnected = obj2001.bLinkUp;
                info.SlavesInMasterState = obj2001.bSlaveInReqState;
                // Set before the later reads, so UpdateMasterInfo sees this state even when a
                // later object fails.
                masterState = DataTypeMapper.ToEtherCatState(obj2001.masterState);
                var obj2002 = master.ReadMasterObject(8194) as DN_EC_T_OBJ2002;
                if (obj2002 == null)
                {
                    return false;
                }

                info.NumOfBusSlaves = obj2002.dwNumSlavesFound;
                info.NumOfCfgSlaves = obj2002.dwNumCfgSlaves;
                info.NumOfDcSlaves = obj2002.dwNumDCSlavesFound;
                info.NumOfTxFrames = obj2002.dwTXFrames;
                info.NumOfLostFrames = obj2002.dwLostFrames;
                info.NumOfCyclicFrames = obj2002.dwCyclicFrames;
                info.NumOfAcyclicFrames = obj2002.dwAcyclicFrames;
                var obj2200 = master.ReadMasterObject(8704) as DN_EC_T_OBJ2200;
                if (obj2200 == null)
                {
                    return false;
                }

                info.BytesPerCycleAct = obj2200.dwBytesPerCycleAct;
                info.BytesPerCycleMax = obj2200.dwBytesPerCycleMax;
                info.BytesPerCycleMin = obj2200.dwBytesPerCycleMin;
                info.BytesPerSecondAct = obj2200.dwBytesPerSecondAct;
                info.BytesPerSecondMin = obj2200.dwBytesPerSecondMin;
                info.BytesPerSecondMax = obj2200.dwBytesPerSecondMax;

                // An empty master name counts as not older here (the default is false), so the
                // cycle-time object is required and its absence fails the whole read.
                if (!IsVersionOlder(BusState.GetMasterName(), Localization.Messages.BusCycleTimeMinVersion(), false))
                {
                    var obj2020 = master.ReadMasterObject(8224) as DN_EC_T_OBJ2020;
                    if (obj2020 == null)
                    {
                        return false;
                    }

                    info.CycleTime = obj2020.dwBusCycleTimeUsec;
                }

                masterInfo = info;
                return true;
            }

            /// <summary>
            /// Polls status and error counters for each slave whose cached requested state is not
            /// zero, and returns true if any current or requested state changed. A failed read
            /// clears the slave's error but keeps its states. On masters whose backup is unlocked
            /// and whose name matches the slave-presence name, isReady is also refreshed. A cancel
            /// press returns false at once, which leaves later slaves untouched and skips the bus
            /// service reset, even if states already changed.
            /// </summary>
            public bool RefreshSlaveStates(Master master)
            {
                bool changed = false;
                foreach (SlaveEntry slave in slaves)
                {
                    // Slaves with requested state zero are skipped entirely, including the
                    // presence update and the cancel check.
                    if (slave.requestedState != 0)
                    {
                        SlaveErr slaveError;
                        EcEtherCatState currentState;
                        EcEtherCatState requestedState;
                        if (this.TryReadSlaveStatus(master, slave.stationAddress, out slaveError, out currentState, out requestedState))
                        {
                            // The error is replaced on every successful read, but change detection
                            // covers only the two states, so a new error alone doesn't make the
                            // method return true.
                            slave.slaveError = slaveError;
                            if (slave.currentState != currentState)
                            {
                                slave.currentState = currentState;
                                changed = true;
                            }
                            if (slave.requestedState != requestedState)
                            {
                                slave.requestedState = requestedState;
                                changed = true;
                            }
                        }
                        else
                        {
                            slave.slaveError = null;
                        }
                        if ((master.IsBackupUnlocked()) && (master.MatchMasterName(Localization.Messages.SlavePresenceMasterName(), false)))
                        {
                            slave.isReady = master.IsSlavePresent(slave.stationAddress);
                        }
                        if (EcProgressBar.WasCancelPressed())
                        {
                            return false;
                        }
                    }
                }
                // The bus service is reset only when inspector handling is off, the master isn't
                // operational and the inspection flag reads 0. GetInspectionFlag returns 0 for the
                // no-inspection master name, so such masters are reset whenever the other two
                // conditions hold.
                if ((!EcEniEngineDefaults.ActivateInspectorHandling) && (!master.IsInOperationalState()) && (GetInspectionFlag(master) == 0))
                {
                    master.BusService.Reset();
                }
                return changed;
            }

            /// <summary>
            /// Returns 0 without any bus traffic when the master name matches the no-inspection
            /// name. Otherwise it asks the bus service through a mailbox exchange and reads the
            /// first four bytes of the returned buffer as a UInt32 in machine byte order. A null
            /// buffer also gives 0.
            /// </summary>
            private uint GetInspectionFlag(Master master)
            {
                if (master.MatchMasterName(Localization.Messages.NoInspectionMasterName(), true))
                {
                    return 0;
                }
                var buffer = new byte[4];
                uint length;
                // The out parameter replaces the preallocated array with whatever the call
                // returns, which is why the buffer is checked for null afterwards.
                master.BusService.ExchangeMailbox(0x42, null, 0, out buffer, (uint)buffer.Length, out length);
                if (buffer != null)
                {
                    return BitConverter.ToUInt32(buffer, 0);
                }
                return 0;
            }

            /// <summary>
            /// Reads states by each slave's physical address rather than its station address, and
            /// returns true if any changed. A failed read leaves that slave's cached states as they
            /// were. Cancel is checked after every slave and returns false, even though the entries
            /// already updated stay updated.
            /// </summary>
            public bool RefreshStates(Master master)
            {
                bool changed = false;
                foreach (SlaveEntry slave in slaves)
                {
                    EcEtherCatState currentState;
                    EcEtherCatState requestedState;
                    if (master.TryReadStates(slave.physicalAddress, out currentState, out requestedState))
                    {
                        if (slave.currentState != currentState)
                        {
                            slave.currentState = currentState;
                            changed = true;
                        }
                        if (slave.requestedState != requestedState)
                        {
                            slave.requestedState = requestedState;
                            changed = true;
                        }
                    }
                    if (EcProgressBar.WasCancelPressed())
                    {
                        return false;
                    }
                }
                return changed;
            }

            public static bool IsVersionOlder(string version, string minVersion, bool defaultValue)
            {
                if (string.IsNullOrEmpty(version))
                {
                    return defaultValue;
                }
                
                string[] minParts = minVersion.Split(new char[] { '.' });
                string[] versionParts = version.Split(new char[] { '.' });
                if (minParts.Length == 4 && versionParts.Length == 4)
                {
                    if (int.Parse(versionParts[0]) < int.Parse(minParts[0]))
                    {
                        return true;
                    }
                    
                    if (int.Parse(versionParts[0]) == int.Parse(minParts[0]))
                    {
                        if (int.Parse(versionParts[1]) < int.Parse(minParts[1]))
                        {
                            return true;
                        }

                        if (int.Parse(versionParts[1]) == int.Parse(minParts[1]))
                        {
                            if (int.Parse(versionParts[2]) < int.Parse(minParts[2]))
                            {
                                return true;
                            }

                            if (int.Parse(versionParts[2]) == int.Parse(minParts[2]))
                            {
                                // A fourth field longer than two characters may carry a suffix
                                // after a space, so only the text before the first space is
                                // compared; "5 beta" compares as 5. In this branch the result is
                                // final either way.
                                if (versionParts[3].Length > 2)
                                {
                                    if(int.Parse(versionParts[3].Split(new char[]{' '})[0]) < int.Parse(minParts[3]))
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else if (int.Parse(versionParts[3]) < int.Parse(minParts[3]))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    // Reached when some field is greater than its counterpart, or when all four
                    // fields are equal.
                    return false;
                }
                return defaultValue;
            }

            /// <summary>
            /// Exact, case-sensitive comparison with the localized CoE-only name; null or empty
            /// names never match.
            /// </summary>
            public static bool IsCoeOnlyMode(string name)
            {
                if (string.IsNullOrEmpty(name))
                {
                    return false;
                }
                if (name.Equals(Localization.Messages.CoeOnlyModeName()))
                {
                    return true;
                }
                return false;
            }
            
            /// <summary>
            /// Same rule as IsCoeOnlyMode, applied to the localized FoE-only name.
            /// </summary>
            public static bool IsFoeOnlyMode(string name)
            {
                if (string.IsNullOrEmpty(name))
                {
                    return false;
                }

                if (name.Equals(Localization.Messages.FoeOnlyModeName()))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Builds a SlaveErr and the slave's states by one of two routes, chosen by master
            /// version. Masters older than SlaveStatisticsMinVersion, or with no known name since
            /// the default is true, read the per-slave master object at 0x3000 plus the slave id.
            /// Newer masters use the native state, statistics and diagnostics calls. Both routes
            /// fill the working-counter and CRC counters from GetSlaveDiagnostics' Flags and
            /// Values. RefreshSlaveStates ignores the out values whenever this returns false.
            /// </summary>
            private bool TryReadSlaveStatus(Master master, uint stationAddress, out SlaveErr slaveError, out EcEtherCatState currentState, out EcEtherCatState requestedState)
            {
                slaveError = null;
                currentState = EcEtherCatState.EUnknown;
                requestedState = EcEtherCatState.EUnknown;
                if (IsVersionOlder(BusState.GetMasterName(), Localization.Messages.SlaveStatisticsMinVersion(), true))
                {
                    EcSlaveInfoDesc slaveInfo;
                    // The diagnostics id is the physical address of the first slave with this
                    // station address, or the master-slave id for station 0.
                    if (master.GetSlaveDiagnostics(GetFirstSlaveIdByIndex(stationAddress), out slaveInfo) != ECError.EC_E_NOERROR)
                    {
                        return false;
                    }

                    var od2 = this.GetSlaveInfo(master, stationAddress);
                    if (od2 == null)
                    {
                        return false;
                    }

                    var dwSlaveId = od2.SlaveId;
                    // The direct cast throws if the object comes back as a different non-null
                    // type. A null result, or an entry not flagged valid, makes the method return
                    // false.
                    var obj2 = (DN_EC_T_OBJ3XXX)master.ReadMasterObject((ushort)(0x3000 + dwSlaveId));
                    if ((obj2 != null) && obj2.bEntryValid)
                    {
                        var err = new SlaveErr();
                        // This object carries no read or change time, so both are set to the fixed
                        // value 1.
                        err.ReadTime = 1L;
                        err.ChangeTime = 1L;
                        err.ProcUnitErrCntr = obj2.byEcatProcUnitErrorCounter;
                        err.PdiErrorCntr = obj2.byPDIErrorCounter;
                        err.ErrCode = obj2.dwErrorCode;
                        err.LostLinkCntr = new[]
                        {
                            obj2.byLostLinkCounter0,
                            obj2.byLostLinkCounter1,
                            obj2.byLostLinkCounter2,
                            obj2.byLostLinkCounter3
                        };

                        err.FwdRxErrCntr = new[]
                        {
                            obj2.byFwdRxErrorCounter0,
                            obj2.byFwdRxErrorCounter1,
                            obj2.byFwdRxErrorCounter2,
                            obj2.byFwdRxErrorCounter3
                        };

                        // Each 16-bit receive counter is split: the low byte goes to
                        // InvalidFrameCntr and the high byte to RxErrCntr, so 0x0203 gives an
                        // invalid-frame count of 3 and a receive-error count of 2.
                        err.InvalidFrameCntr = new[]
                        {
                            (byte) (obj2.wRxErrorCounter0 & 255),
                            (byte) (obj2.wRxErrorCounter1 & 255),
                            (byte) (obj2.wRxErrorCounter2 & 255),
                            (byte) (obj2.wRxErrorCounter3 & 255)
                        };

                        err.RxErrCntr = new byte[] {
                        (byte)((obj2.wRxErrorCounter0 & 0xff00) >> 8),
                            (byte)((obj2.wRxErrorCounter1 & 0xff00) >> 8),
                            (byte)((obj2.wRxErrorCounter2 & 0xff00) >> 8),
                            (byte)((obj2.wRxErrorCounter3 & 0xff00) >> 8)
                        };

                        err.CyclicWcErrorCounter = slaveInfo.Flags;
                        err.CrcPortErrorCounter = slaveInfo.Values;

                        slaveError = err;
                        // The raw state words are cast to the native state enum first, so values
                        // outside the five known states come out as EUnknown.
                        currentState = DataTypeMapper.ToEtherCatState((DN_EC_T_STATE)obj2.dwCurState);
                        requestedState = DataTypeMapper.ToEtherCatState((DN_EC_T_STATE)obj2.dwReqState);
                        return true;
                    }

                    return false;
                }

                DN_EC_T_SLVSTATISTICS_DESC obj3;
                EcSlaveInfoDesc slaveInfo2;
                // All three calls must succeed. They are evaluated left to right with
                // short-circuiting, and each one recomputes the slave id from the station address.
                if (master.TryGetSlaveStates((ushort)this.GetFirstSlaveIdByIndex(stationAddress), out currentState, out requestedState) && (master.GetSlaveStatistics(this.GetFirstSlaveIdByIndex(stationAddress), out obj3) == ECError.EC_E_NOERROR) && (master.GetSlaveDiagnostics(this.GetFirstSlaveIdByIndex(stationAddress), out slaveInfo2) == ECError.EC_E_NOERROR))
                {
                    var slaveErr = new SlaveErr();
                    slaveErr.ProcUnitErrCntr = obj3.byProcessingUnitErrorCnt;
                    slaveErr.PdiErrorCntr = obj3.byPdiErrorCnt;
                    slaveErr.ErrCode = obj3.wAlStatusCode;
                    // Missing counter arrays become four zero bytes, matching the fixed four-entry
                    // arrays built on the older route.
                    slaveErr.LostLinkCntr = obj3.abyLostLinkCnt ?? new byte[4];
                    slaveErr.FwdRxErrCntr = obj3.abyFwdRxErrorCnt ?? new byte[4];
                    slaveErr.InvalidFrameCntr = obj3.abyInvalidFrameCnt ?? new byte[4];
                    slaveErr.RxErrCntr = obj3.abyRxErrorCnt ?? new byte[4];
                    slaveErr.CyclicWcErrorCounter = slaveInfo2.Flags;
                    slaveErr.CrcPortErrorCounter = slaveInfo2.Values;
                    slaveErr.ReadTime = obj3.qwReadTime;
                    slaveErr.ChangeTime = obj3.qwChangeTime;
                    slaveError = slaveErr;

                    // Masters older than StatisticsTimeMinVersion, or with no known name, get the
                    // same fixed times of 1 as the older route instead of the reported ones.
                    if (IsVersionOlder(BusState.GetMasterName(), Localization.Messages.StatisticsTimeMinVersion(), true))
                    {
                        slaveError.ReadTime = 1L;
                        slaveError.ChangeTime = 1L;
                    }
                    return true;
                }
                return false;
            }   

            /// <summary>
            /// Re-reads every slave's states by physical address, with no cancel check. Unlike
            /// RefreshStates, a failed read sets both states to EUnknown, so afterwards each entry
            /// reflects either the bus or EUnknown. Returns true if any entry changed.
            /// </summary>
            public bool ResetStates(Master master)
            {
                bool changed = false;
                foreach (SlaveEntry slave in slaves)
                {
                    EcEtherCatState currentState;
                    EcEtherCatState requestedState;
                    if (!master.TryReadStates(slave.physicalAddress, out currentState, out requestedState))
                    {
                        currentState = EcEtherCatState.EUnknown;
                        requestedState = EcEtherCatState.EUnknown;
                    }
                    if (slave.currentState != currentState)
                    {
                        slave.currentState = currentState;
                        changed = true;
                    }
                    if (slave.requestedState != requestedState)
                    {
                        slave.requestedState = requestedState;
                        changed = true;
                    }
                }
                return changed;
            }

            /// <summary>
            /// Flattens the process variables of active slaves into one array, in slave order and
            /// then variable order, copying each variable's fields into a new ExtendedOdEntry.
            /// Inactive slaves and slaves without variables contribute nothing. An empty result
            /// still returns true with an empty array.
            /// </summary>
            public bool GetObjectInfos(out ExtendedOdEntry[] entries)
            {
                entries = null;
                if (slaves == null)
                {
                    return false;
                }
                var list = new List<ExtendedOdEntry>();
                foreach (SlaveEntry slave in slaves)
                {
                    if (slave.isActive && (slave.variables != null))
                    {
                        foreach (ProcessVariable variable in slave.variables)
                        {
                            var item = new ExtendedOdEntry
                            {
                                Size = slave.stationAddress
                            };
                            item.IsReadable = variable.IsReadable;
                            item.Index = variable.Index;
                            item.SubIndex = variable.SubIndex;
                            item.Name = variable.Name;
                            item.DataType = variable.DataType;
                            item.BitLength = variable.BitLength;
                            item.Flags = variable.Flags;
                            item.Offset = variable.Offset;
                            item.IsPdo = variable.IsPdo;
                            item.IsMapped = variable.IsMapped;
                            var entry = item;
                            list.Add(entry);
                        }
                    }
                }
                entries = list.ToArray();
                return true;
            }

            /// <summary>
            /// Station address 0 returns the master-level variables from BusState, even if they are
            /// null. Otherwise the first slave with that station address supplies its array, and
            /// that same array is returned rather than a copy. Unknown addresses return false.
            /// </summary>
            public bool TryGetObjects(ushort stationAddress, out ProcessVariable[] variables)
            {
                variables = null;
                if (slaves == null)
                {
                    return false;
                }
                if (stationAddress == 0)
                {
                    variables = BusState.variables;
                    return true;
                }
                foreach (SlaveEntry slave in slaves)
                {
                    if (slave.stationAddress == stationAddress)
                    {
                        variables = slave.variables;
                        return true;
                    }
                }
                return false;
            }

            private uint GetMaxObjectBytes(bool isReadable)
            {
                if (slaves == null)
                {
                    return 0;
                }
                uint maxBits = 0;
                foreach (SlaveEntry slave in slaves)
                {
                    if (slave.variables == null)
                    {
                        continue;
                    }
                    foreach (ProcessVariable variable in slave.variables)
                    {
                        if (variable.IsReadable != isReadable)
                        {
                            continue;
                        }
                        uint end = (uint)(variable.Index + variable.SubIndex);
                        if (end > maxBits)
                        {
                            maxBits = end;
                        }
                    }
                }
                return (maxBits + 7) / 8;
            }

            /// <summary>
            /// Counts every stored entry, including inactive slaves and duplicate station
            /// addresses.
            /// </summary>
            public uint GetSlaveCount()
            {
                return (uint)slaves.Count;
            }

            /// <summary>
            /// Maps a station address to the physical address stored by AddSlave, which
            /// TryReadSlaveStatus passes to the native calls as the slave id. Station 0 returns
            /// BusState.slaveCount, which Create seeds with the wrapper's master-slave id. An
            /// unknown address returns 0, the same as a slave stored with physical address 0.
            /// </summary>
            public uint GetFirstSlaveIdByIndex(uint stationAddress)
            {
                if (stationAddress == 0)
                {
                    return BusState.slaveCount;
                }
                
                var ids = from slave in slaves
                          where slave.stationAddress == stationAddress
                          select slave.physicalAddress;
                return ids.FirstOrDefault<uint>();
            }

            /// <summary>
            /// Same lookup but returns the alias. Station 0 and unknown addresses both give 0, so
            /// the result can't tell them apart from a slave whose alias is 0.
            /// </summary>
            public uint GetFirstSlaveId(uint stationAddress)
            {
                if (stationAddress == 0)
                {
                    return 0;
                }
                
                var ids = from slave in slaves
                          where slave.stationAddress == stationAddress
                          select slave.alias;
                
                return ids.FirstOrDefault<uint>();
            }
        }
    }
}
