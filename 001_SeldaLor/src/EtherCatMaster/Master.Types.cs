/*
 * Collects the Master's performance-measurement calls, a lock-guarded ring of process-data
 * snapshots, and the plain data holders used for slaves, variables, triggers, recordings and scan
 * settings. ReadPerfMeasurements and ResetPerfMeasurements share one pattern: clear the error
 * state, make one BusService call, return true on SUCCESS, or pass the code to ReportError and
 * return false. ProcessDataRing copies input and output images from register results into a
 * fixed-size circular array. It then returns bit slices from every stored snapshot in order from
 * oldest to newest, or from the newest snapshot alone. Most other nested classes only hold fields
 * or properties, with ToString overrides and a port mapping as their only logic.
 */
using EcEniEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EtherCatMaster
{
    partial class Master : IDisposable, EniImport.IDeviceMonitor
    {
        /// <summary>
        /// Fills count measurement slots and, when binCount is non-zero, count histograms of
        /// binCount bins each through BusService.GetPerfMeasurements. Both out lists are assigned
        /// before the native call, so on failure callers get empty lists rather than null. On
        /// success with binCount 0, histos comes back null, not empty.
        /// </summary>
        public bool ReadPerfMeasurements(uint count, uint binCount, out List<SeldaLor.PerfMeasValue> values, out List<SeldaLor.PerfMeasHisto> histos)
        {
            ResetErrorState();
            values = new List<SeldaLor.PerfMeasValue>();
            histos = new List<SeldaLor.PerfMeasHisto>();
            // Both arrays are sized by count, and count is also passed to the native call as the
            // slot count. With count 0 the call still runs and success yields an empty values
            // list.
            var measValues = new EcWrapperDotNet.DN_EC_T_PERF_MEAS_VAL[count];
            var histograms = new EcWrapperDotNet.DN_EC_T_PERF_MEAS_HISTOGRAM[count];
            for (var i = 0; i < count; i++)
            {
                // The bin count is stored in every histogram element before the call. When
                // binCount is 0 this work is discarded by the next step.
                histograms[i] = new EcWrapperDotNet.DN_EC_T_PERF_MEAS_HISTOGRAM();
                histograms[i].dwBinCount = binCount;
            }
            // A zero bin count sends null instead of a histogram array, and that null later makes
            // histos null too.
            if (binCount == 0)
            {
                histograms = null;
            }
            EcWrapperDotNet.ECError result = this.BusService.GetPerfMeasurements(0, 0xffffffff, measValues, histograms, count);
            if (result == EcWrapperDotNet.ECError.SUCCESS)
            {
                // One PerfMeasValue per slot in slot order, copying current, min, max and average
                // ticks, so values ends with exactly count items.
                foreach (var perfMeasVal in measValues)
                {
                    var val = new SeldaLor.PerfMeasValue { CurrTicks = perfMeasVal.qwCurrTicks, MinTicks = perfMeasVal.qwMinTicks, MaxTicks = perfMeasVal.qwMaxTicks, AvgTicks = perfMeasVal.qwAvgTicks };
                    values.Add(val);
                }
                if (histograms != null)
                {
                    foreach (var perfMeasHistogram in histograms)
                    {
                        // Each histogram maps to a PerfMeasHisto with its bins taken from aBinsObj
                        // and its min and max ticks.
                        SeldaLor.PerfMeasHisto item = new SeldaLor.PerfMeasHisto { Bins = perfMeasHistogram.aBinsObj, MinTicks = perfMeasHistogram.qwMinTicks, MaxTicks = perfMeasHistogram.qwMaxTicks };
                        histos.Add(item);
                    }
                }
                else
                {
                    // This is reached only when binCount was 0, so a successful call can still
                    // leave histos null, and callers must check for it.
                    histos = null;
                }
                return true;
            }
            // On any non-SUCCESS code the lists filled so far stay empty and the code goes to
            // ReportError.
            this.ReportError(result, null);
            return false;
        }
        /// <summary>
        /// Calls BusService.SetDaqSampling with 0 and 0xFFFFFFFF and follows the same clear, call,
        /// report pattern as ReadPerfMeasurements. It returns true only on SUCCESS.
        /// </summary>
        public bool ResetPerfMeasurements()
        {
            ResetErrorState();
            EcWrapperDotNet.ECError result = this.BusService.SetDaqSampling(0, 0xFFFFFFFF);
            if (result == EcWrapperDotNet.ECError.SUCCESS)
            {
                return true;
            }
            this.ReportError(result, null);
            return false;
        }
        /// <summary>
        /// Static, so the ten flags are shared by every Master instance, and all start false.
        /// </summary>
        private static readonly bool[] PendingFlags = new bool[10];
        /// <summary>
        /// Fixed-size circular store of NamedBuffer snapshots. Data holds the input image and Mask
        /// holds the output image. writeIndex is the next slot to overwrite and lastIndex the slot
        /// written most recently. Every public reader and CaptureRegisterResult take syncRoot, so
        /// they serialize against each other.
        /// </summary>
        internal class ProcessDataRing
        {
            /// <summary>
            /// The length comes from EcDefaultSettings.AmountOfBufferEntries. Slots stay null until
            /// first written and are never cleared afterwards.
            /// </summary>
            private readonly NamedBuffer[] entries = new NamedBuffer[SeldaLor.EcDefaultSettings.AmountOfBufferEntries];
            private readonly object syncRoot = new object();
            /// <summary>
            /// Scratch arrays that each capture overwrites. StoreProcessData copies them into fresh
            /// arrays, so stored entries never share these arrays.
            /// </summary>
            private byte[] inputBytes;
            private byte[] outputBytes;
            private int writeIndex;
            /// <summary>
            /// Stays 0 until the first store, so before then GetLatestFrame reads an empty slot.
            /// </summary>
            private int lastIndex;
            /// <summary>
            /// Stores nothing and returns null when either process-data pointer is zero. Otherwise
            /// it reads dwPDInSize input bytes and dwPDOutSize output bytes from the native
            /// addresses and stores them as one new ring entry, all while holding syncRoot.
            /// </summary>
            public NamedBuffer CaptureRegisterResult(EcWrapperDotNet.DN_EC_T_REGISTERRESULTS registerResults)
            {
                lock (syncRoot)
                {
                    if (registerResults.pbyPDIn == IntPtr.Zero)
                    {
                        return null;
                    }
                    if (registerResults.pbyPDOut == IntPtr.Zero)
                    {
                        return null;
                    }
                    EcWrapperDotNet.CEcWrapperDotNet.ReadPdBytesFromAddress(registerResults.pbyPDIn, 0, registerResults.dwPDInSize, out inputBytes);
                    EcWrapperDotNet.CEcWrapperDotNet.ReadPdBytesFromAddress(registerResults.pbyPDOut, 0, registerResults.dwPDOutSize, out outputBytes);
                    // StoreProcessData takes no lock of its own, so here it runs under the lock
                    // already held.
                    return this.StoreProcessData(inputBytes, outputBytes);
                }
            }
            /// <summary>
            /// Builds an entry named with the current UTC time, formatted by the aEl() pattern with
            /// the invariant culture. It copies input into Data and output into Mask as new arrays,
            /// so later changes to the arguments don't reach the stored entry. A null argument
            /// throws when its Length is read.
            /// </summary>
            public NamedBuffer StoreProcessData(byte[] input, byte[] output)
            {
                var buffer = new NamedBuffer();
                buffer.Name = DateTime.UtcNow.ToString(Localization.Messages.aEl(), System.Globalization.CultureInfo.InvariantCulture);
                buffer.Data = new byte[input.Length];
                buffer.Mask = new byte[output.Length];
                var entry = buffer;
                Array.Copy(input, entry.Data, input.Length);
                Array.Copy(output, entry.Mask, output.Length);
                // Once the ring has wrapped, this replaces the oldest entry. lastIndex is set
                // before writeIndex advances, so it names the entry just written.
                entries[writeIndex] = entry;
                lastIndex = writeIndex;
                writeIndex++;
                // writeIndex stays within 0 to entries.Length - 1. For example, with 8
                // entries, storing at slot 7 moves writeIndex back to 0.
                if (writeIndex >= entries.Length)
                {
                    writeIndex = 0;
                }
                return entry;
            }
            /// <summary>
            /// Extracts bitLength bits starting at bitOffset from every stored entry, oldest first,
            /// using Mask when output is true and Data otherwise. If nothing has been stored, the
            /// list is empty.
            /// </summary>
            public List<byte[]> GetBufferedFrames(bool output, uint bitOffset, uint bitLength)
            {
                lock (syncRoot)
                {
                    var results = new List<byte[]>();
                    var filled = new List<NamedBuffer>();
                    if (entries == null)
                    {
                        return results;
                    }
                    // Non-null slots are gathered in array order. Slots fill from 0 upward and are
                    // never cleared, so gaps only exist before the first wrap, and the gathered
                    // positions still match ring positions.
                    foreach (var pdOut in entries)
                    {
                        if (pdOut != null)
                        {
                            filled.Add(pdOut);
                        }
                    }
                    // The walk starts one past lastIndex and wraps at filled.Count. With 8 slots
                    // and 3 stored, lastIndex is 2, so pdInd becomes 3, wraps to 0, then goes 1
                    // and 2. With all 8 filled and lastIndex 4, the order is 5, 6, 7, 0, 1, 2, 3,
                    // 4, oldest to newest either way.
                    var pdInd = lastIndex;
                    for (var i = 0; i < filled.Count; i++)
                    {
                        pdInd++;
                        if (pdInd == filled.Count)
                        {
                            pdInd = 0;
                        }
                        byte[] value = output ? filled[pdInd].Mask : filled[pdInd].Data;
                        // An entry with no array for the chosen side adds nothing, so the result
                        // can be shorter than the number of stored entries.
                        if (value != null)
                        {
                            EcWrapperDotNet.CEcWrapperDotNet.ReadPdBitsFromBytes(value, bitOffset, bitLength, out var result);
                            results.Add(result);
                        }
                    }
                    return results;
                }
            }
            /// <summary>
            /// Same walk and bit extraction as GetBufferedFrames, but each slice is paired with its
            /// entry's Name, the UTC time string set when it was stored. If one method's ordering
            /// changes, the other must change to match.
            /// </summary>
            public List<KeyValuePair<string, byte[]>> GetBufferedFramesWithNames(bool output, uint bitOffset, uint bitLength)
            {
                lock (syncRoot)
                {
                    var results = new List<KeyValuePair<string, byte[]>>();
                    var filled = new List<NamedBuffer>();
                    if (entries == null)
                    {
                        return results;
                    }
                    foreach (var pdOut in entries)
                    {
                        if (pdOut != null)
                        {
                            filled.Add(pdOut);
                        }
                    }
                    // Starts one past the newest entry so the first pair is the oldest snapshot,
                    // as traced in GetBufferedFrames.
                    var pdInd = lastIndex;
                    for (var i = 0; i < filled.Count; i++)
                    {
                        pdInd++;
                        if (pdInd == filled.Count)
                        {
                            pdInd = 0;
                        }
                        byte[] value = output ? filled[pdInd].Mask : filled[pdInd].Data;
                        if (value != null)
                        {
                            EcWrapperDotNet.CEcWrapperDotNet.ReadPdBitsFromBytes(value, bitOffset, bitLength, out var result);
                            results.Add(new KeyValuePair<string, byte[]>(filled[pdInd].Name, result));
                        }
                    }
                    return results;
                }
            }
            /// <summary>
            /// Looks only at the slot at lastIndex, skipping the ring walk. It returns null before
            /// anything is stored, or when the chosen side has no array.
            /// </summary>
            public byte[] GetLatestFrame(bool output, uint bitOffset, uint bitLength)
            {
                lock (syncRoot)
                {
                    var c = entries[lastIndex];
                    if (c == null)
                    {
                        return null;
                    }
                    byte[] value = output ? c.Mask : c.Data;
                    if (value != null)
                    {
                        EcWrapperDotNet.CEcWrapperDotNet.ReadPdBitsFromBytes(value, bitOffset, bitLength, out var result);
                        return result;
                    }
                    return null;
                }
            }
        }
        /// <summary>
        /// Plain holder for one emergency record: an index, a command byte, a payload and a length.
        /// No link between Length and Payload's size is enforced.
        /// </summary>
        public class CoeEmergencyInfo
        {
            public ushort Index;
            public byte Command;
            public byte[] Payload;
            public ushort Length;
        }
        /// <summary>
        /// Plain holder for cycle timing figures, with a bin count and a version.
        /// ExtendedTimingInfo only adds a Label.
        /// </summary>
        public class CyclicTimingInfo
        {
            public uint CurrTicks;
            public uint MinTicks;
            public uint MaxTicks;
            public uint AvgTicks;
            public ushort BinCount;
            public ushort Version;
        }
        public class ExtendedTimingInfo : CyclicTimingInfo
        {
            public string Label;
        }
        /// <summary>
        /// Mutable description of one slave. Every property reads and writes its backing field with
        /// no checks. ParentSlave points at another SlaveInfo, so instances can form a tree, and
        /// PortLinks lists the ports that can carry links.
        /// </summary>
        public class SlaveInfo
        {
            /// <summary>
            /// Seeds PortLinks with ports B, C and D but not A. Each link's Owner is left null for
            /// the caller to set.
            /// </summary>
            public SlaveInfo()
            {
                PortLinks = new List<PortLink> { new PortLink(SeldaLor.EcSlave.SlavePort.PortName.EPortB), new PortLink(SeldaLor.EcSlave.SlavePort.PortName.EPortC), new PortLink(SeldaLor.EcSlave.SlavePort.PortName.EPortD) };
            }
            private string name;
            private ushort addressIndex;
            private uint physicalAddress;
            private uint aliasAddress;
            private uint receiveOffset;
            private uint sendOffset;
            private uint mailboxSize;
            private string description;
            private ushort configuredStation;
            /// <summary>
            /// Both arrays start null, and nothing here fixes their lengths or ties them to each
            /// other.
            /// </summary>
            private bool[] enabledFlags;
            private uint[] syncTimes;
            private bool isEnabled;
            private string groupName;
            private bool isRedundant;
            private bool isOptional;
            private uint priority;
            private SeldaLor.EcSlave.SlavePort.PortName primaryPort;
            private SeldaLor.EcSlave.RedConnectionInfo redundancyConnection;
            private SlaveInfo parentSlave;
            private SeldaLor.EcSlave.SlavePort.PortName secondaryPort;
            private List<PortLink> portLinks;
            private bool hasLinks;
            public string Name
            {
                get { return name; }
                set { name = value; }
            }
            public ushort AddressIndex
            {
                get { return addressIndex; }
                set { addressIndex = value; }
            }
            public uint PhysicalAddress
            {
                get { return physicalAddress; }
                set { physicalAddress = value; }
            }
            public uint AliasAddress
            {
                get { return aliasAddress; }
                set { aliasAddress = value; }
            }
            public uint ReceiveOffset
            {
                get { return receiveOffset; }
                set { receiveOffset = value; }
            }
            public uint SendOffset
            {
                get { return sendOffset; }
                set { sendOffset = value; }
            }
            public uint MailboxSize
            {
                get { return mailboxSize; }
                set { mailboxSize = value; }
            }
            public string Description
            {
                get { return description; }
                set { description = value; }
            }
            public ushort ConfiguredStation
            {
                get { return configuredStation; }
                set { configuredStation = value; }
            }
            public bool[] EnabledFlags
            {
                get { return enabledFlags; }
                set { enabledFlags = value; }
            }
            public uint[] SyncTimes
            {
                get { return syncTimes; }
                set { syncTimes = value; }
            }
            public bool IsEnabled
            {
                get { return isEnabled; }
                set { isEnabled = value; }
            }
            public string GroupName
            {
                get { return groupName; }
                set { groupName = value; }
            }
            public bool IsRedundant
            {
                get { return isRedundant; }
                set { isRedundant = value; }
            }
            public bool IsOptional
            {
                get { return isOptional; }
                set { isOptional = value; }
            }
            public uint Priority
            {
                get { return priority; }
                set { priority = value; }
            }
            public SeldaLor.EcSlave.SlavePort.PortName PrimaryPort
            {
                get { return primaryPort; }
                set { primaryPort = value; }
            }
            public SeldaLor.EcSlave.RedConnectionInfo RedundancyConnection
            {
                get { return redundancyConnection; }
                set { redundancyConnection = value; }
            }
            public SlaveInfo ParentSlave
            {
                get { return parentSlave; }
                set { parentSlave = value; }
            }
            public SeldaLor.EcSlave.SlavePort.PortName SecondaryPort
            {
                get { return secondaryPort; }
                set { secondaryPort = value; }
            }
            public List<PortLink> PortLinks
            {
                get { return portLinks; }
                set { portLinks = value; }
            }
            public bool HasLinks
            {
                get { return hasLinks; }
                set { hasLinks = value; }
            }
            /// <summary>
            /// Falls back to the physical address when Name is null or empty. For example, Name ""
            /// with PhysicalAddress 4097 gives "4097".
            /// </summary>
            public override string ToString()
            {
                if (String.IsNullOrEmpty(this.Name))
                {
                    return this.PhysicalAddress.ToString();
                }
                return this.Name;
            }
            /// <summary>
            /// One port of a slave. The port name is fixed by the constructor through the private
            /// setter, while Owner stays freely settable.
            /// </summary>
            public class PortLink
            {
                private SeldaLor.EcSlave.SlavePort.PortName port;
                private SlaveInfo owner;
                public PortLink(SeldaLor.EcSlave.SlavePort.PortName portName)
                {
                    this.Port = portName;
                }
                /// <summary>
                /// Maps ESC ports A to D one to one onto PortName values. Any other value,
                /// including out-of-range enum values, yields EPortUndef rather than throwing.
                /// </summary>
                public static SeldaLor.EcSlave.SlavePort.PortName PortFromEscPort(EcWrapperDotNet.EEscPort escPort)
                {
                    if (escPort == EcWrapperDotNet.EEscPort.PORT_A)
                    {
                        return SeldaLor.EcSlave.SlavePort.PortName.EPortA;
                    }
                    if (escPort == EcWrapperDotNet.EEscPort.PORT_B)
                    {
                        return SeldaLor.EcSlave.SlavePort.PortName.EPortB;
                    }
                    if (escPort == EcWrapperDotNet.EEscPort.PORT_C)
                    {
                        return SeldaLor.EcSlave.SlavePort.PortName.EPortC;
                    }
                    if (escPort == EcWrapperDotNet.EEscPort.PORT_D)
                    {
                        return SeldaLor.EcSlave.SlavePort.PortName.EPortD;
                    }
                    return SeldaLor.EcSlave.SlavePort.PortName.EPortUndef;
                }
                public SeldaLor.EcSlave.SlavePort.PortName Port
                {
                    get { return port; }
                    private set { port = value; }
                }
                public SlaveInfo Owner
                {
                    get { return owner; }
                    set { owner = value; }
                }
            }
        }
        /// <summary>
        /// Holds a start and an end value. Nothing checks that Start is not above End.
        /// </summary>
        public class HotConnectGroup
        {
            public uint Start;
            public uint End;
        }
        /// <summary>
        /// Result holder for a request: error code, data size, native handle and source. The Handle
        /// is only stored here, and nothing in this class releases it.
        /// </summary>
        public class PendingRequest
        {
            public EcWrapperDotNet.ECError Error;
            public uint DataSize;
            public IntPtr Handle;
            public ProcessImageSource Source;
        }
        /// <summary>
        /// Describes one object-dictionary or process-data entry by index, subindex, type, bit
        /// length, flags and offset. ExtendedOdEntry adds only a Size.
        /// </summary>
        public class ProcessVariable
        {
            public bool IsReadable;
            public int Index;
            public int SubIndex;
            public string Name;
            public EcEniCoeOdDataType DataType;
            public ushort BitLength;
            public ushort Flags;
            public ushort Offset;
            public bool IsPdo;
            public bool IsMapped;
        }
        public class ExtendedOdEntry : ProcessVariable
        {
            public uint Size;
        }
        /// <summary>
        /// Plain record of identity and process-image figures for a device, with no logic.
        /// </summary>
        public class BadConnectionInfo
        {
            public string VendorName;
            public ushort VendorId;
            public ushort ProductCode;
            public ushort RevisionNo;
            public string ProductName;
            public ushort ProcessImageOffset;
            public ushort ProcessImageSize;
            public ushort MailboxCount;
        }
        /// <summary>
        /// Ties a ProcessVariable to a trigger operator with enable, invert and latch flags.
        /// Variable may be left null, since nothing checks it.
        /// </summary>
        public class DeviceTrigger
        {
            public uint TriggerId;
            public ProcessVariable Variable;
            public string Description;
            public bool IsEnabled;
            public SeldaLor.EcDeviceCfgTrigger.ETriggerOperator Operator;
            public bool IsInverted;
            public bool IsLatched;
        }
        /// <summary>
        /// One logged trigger event with a level, message, error flag, time and source.
        /// </summary>
        public class TriggerEvent
        {
            public int Level;
            public string Message;
            public bool IsError;
            public DateTime Timestamp;
            public string Source;
        }
        /// <summary>
        /// TriggerIndex is nullable, so null is how a group with no trigger index is expressed.
        /// Channels starts null until assigned.
        /// </summary>
        public class RecordingGroup
        {
            public string Name;
            public uint SampleCount;
            public bool IsRunning;
            public uint? TriggerIndex;
            public List<RecorderChannel> Channels;
        }
        /// <summary>
        /// Locates one recorded signal by bit offset and bit length, plus its display unit and
        /// comment.
        /// </summary>
        public class RecorderChannel
        {
            public string Name;
            public uint BitOffset;
            public uint BitLength;
            public uint Index;
            public string Unit;
            public string Comment;
        }
        /// <summary>
        /// Pairs a primary channel with an optional secondary one for display.
        /// </summary>
        private class ChannelSelection
        {
            public RecorderChannel Primary;
            public RecorderChannel Secondary;
            /// <summary>
            /// Primary must be set, because its Name is read unconditionally. An empty primary name
            /// is replaced by aEM(). With a secondary, the parent name and the secondary's name are
            /// passed in that order as format arguments to aCd().
            /// </summary>
            public override string ToString()
            {
                var parentName = String.IsNullOrEmpty(this.Primary.Name) ? Localization.Messages.aEM() : this.Primary.Name;
                if (this.Secondary != null)
                {
                    return String.Format(Localization.Messages.aCd(), parentName, this.Secondary.Name);
                }
                return parentName;
            }
        }
        /// <summary>
        /// Holds the raw bytes of one recorder dump with its validity flag, file name, memory info
        /// and variable list. No consistency between them is enforced.
        /// </summary>
        public class RecorderDump
        {
            private byte[] data;
            private bool isValid;
            private string fileName;
            private SeldaLor.RecorderMemoryInfo memoryInfo;
            private SeldaLor.RecorderVariable[] variables;
            public byte[] Data
            {
                get { return data; }
                set { data = value; }
            }
            public bool IsValid
            {
                get { return isValid; }
                set { isValid = value; }
            }
            public string FileName
            {
                get { return fileName; }
                set { fileName = value; }
            }
            public SeldaLor.RecorderMemoryInfo MemoryInfo
            {
                get { return memoryInfo; }
                set { memoryInfo = value; }
            }
            public SeldaLor.RecorderVariable[] Variables
            {
                get { return variables; }
                set { variables = value; }
            }
        }
        /// <summary>
        /// Mutable bag of scan settings and status: link layer, polling, timeout, retries, flags,
        /// dumps and a raw buffer. Each property only reads and writes its field, so any range or
        /// consistency rules are up to callers.
        /// </summary>
        public class ScanContext
        {
            private SeldaLor.EcLinkLayer linkLayer;
            private ushort pollInterval;
            private bool isOnline;
            private RecorderDump[] dumps;
            private bool isRecording;
            private byte[] rawBuffer;
            private ushort errorCount;
            private uint timeout;
            private string label;
            private LinkDirection statusInfo;
            private bool isDirty;
            private string path;
            private uint revision;
            private bool isLocked;
            private string alias;
            private uint retries;
            private bool isSimulated;
            private bool isReady;
            private string comment;
            private ushort port;
            public SeldaLor.EcLinkLayer LinkLayer
            {
                get { return linkLayer; }
                set { linkLayer = value; }
            }
            public ushort PollInterval
            {
                get { return pollInterval; }
                set { pollInterval = value; }
            }
            public bool IsOnline
            {
                get { return isOnline; }
                set { isOnline = value; }
            }
            public RecorderDump[] Dumps
            {
                get { return dumps; }
                set { dumps = value; }
            }
            public bool IsRecording
            {
                get { return isRecording; }
                set { isRecording = value; }
            }
            public byte[] RawBuffer
            {
                get { return rawBuffer; }
                set { rawBuffer = value; }
            }
            public ushort ErrorCount
            {
                get { return errorCount; }
                set { errorCount = value; }
            }
            public uint Timeout
            {
                get { return timeout; }
                set { timeout = value; }
            }
            public string Label
            {
                get { return label; }
                set { label = value; }
            }
            public LinkDirection StatusInfo
            {
                get { return statusInfo; }
                set { statusInfo = value; }
            }
            public bool IsDirty
            {
                get { return isDirty; }
                set { isDirty = value; }
            }
            public string Path
            {
                get { return path; }
                set { path = value; }
            }
            public uint Revision
            {
                get { return revision; }
                set { revision = value; }
            }
            public bool IsLocked
            {
                get { return isLocked; }
                set { isLocked = value; }
            }
            public string Alias
            {
                get { return alias; }
                set { alias = value; }
            }
            public uint Retries
            {
                get { return retries; }
                set { retries = value; }
            }
            public bool IsSimulated
            {
                get { return isSimulated; }
                set { isSimulated = value; }
            }
            public bool IsReady
            {
                get { return isReady; }
                set { isReady = value; }
            }
            public string Comment
            {
                get { return comment; }
                set { comment = value; }
            }
            public ushort Port
            {
                get { return port; }
                set { port = value; }
            }
        }
        public partial class AccessRule
        {
            /// <summary>
            /// Every new rule starts with Mask 0 and Level AccessLevel.None.
            /// </summary>
            public AccessRule()
            {
                this.Mask = 0;
                this.Level = AccessRule.AccessLevel.None;
            }
            private uint cycleCount;
            private AccessRule.AccessLevel level;
            /// <summary>
            /// Exposes the cycleCount field through a method rather than a property, so callers
            /// invoke it with parentheses.
            /// </summary>
            public uint CycleCount()
            {
                return cycleCount;
            }
        }
    }
}
