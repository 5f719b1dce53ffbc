/*
 * Declares a native master API as one interface. Most members return an ECError status from
 * EcWrapperDotNet instead of a value, and their data comes back through out parameters or through
 * byte arrays the caller supplies. The members cover initialization and loading configuration,
 * start, stop and state requests, slave queries and register access, CoE, FoE and AoE mailbox
 * transfers, raw frames, packet capture, DAQ recording and performance counters. GetHandle is the
 * only member that hands out an IntPtr, and nine other members take an IntPtr as their first
 * argument.
 */
using System;
using EcWrapperDotNet;

namespace EniImport
{
    /// <summary>
    /// It has no access modifier, so it is internal to its assembly, and an implementing class must
    /// make each member public or implement it explicitly.
    /// </summary>
    interface NativeMaster
    {
        /// <summary>
        /// Takes all the init parameter sets in one call, with the bool p4 placed between the
        /// mailbox gateway settings and the simulator settings, and reports failure through the
        /// returned ECError.
        /// </summary>
        ECError Initialize(uint p0, DN_EC_T_INIT_MASTER_PARMS p1, DN_EC_T_INITRASPARAMS p2, DN_EC_T_INIT_MBXGATEWAY_PARMS p3, bool p4, DN_EC_T_SIMULATOR_INIT_PARMS p5, DN_EC_T_MONITOR_INIT_PARMS p6, DN_EC_T_DAQ_INIT_PARMS p7);
        /// <summary>
        /// The interface does not derive from IDisposable, so a NativeMaster-typed variable cannot
        /// go in a using statement, and Dispose has to be called explicitly, for example in a
        /// finally block.
        /// </summary>
        void Dispose();
        ECError Shutdown();
        void SetDataBuffers(CycleTask[] p0);
        ECError GetVersion(out uint p0, out uint p1);
        string DescribeError(ECError p0);
        /// <summary>
        /// The reply array p3 is an out parameter, so the implementation allocates it and the
        /// caller passes no buffer; ReceiveFrame and ReadFoeFile instead take a byte array the
        /// caller owns.
        /// </summary>
        ECError ExchangeMailbox(uint p0, byte[] p1, uint p2, out byte[] p3, uint p4, out uint p5);
        string DecodeText(byte[] p0, int p1, int p2);
        void SetEnabled(bool p0);
        void SetRecording(bool p0);
        void SetTracing(bool p0);
        /// <summary>
        /// Returns neither a value nor an ECError, so its only result is what it writes to p1.
        /// </summary>
        void TryGetFlag(bool p0, out bool p1);
        ECError ReadObject(ushort p0, uint p1, out object p2);
        ECError TransferSdo(uint p0, ushort p1, byte p2, byte[] p3, uint p4, out uint p5, uint p6, uint p7);
        ECError WriteSdoSegment(uint p0, ushort p1, byte p2, byte[] p3, uint p4, uint p5, uint p6);
        /// <summary>
        /// The index array p2 and the uint p4 are both out values, so the implementation creates
        /// the array rather than filling one passed in.
        /// </summary>
        ECError ReadOdList(uint p0, DN_EC_T_COE_ODLIST_TYPE p1, out ushort[] p2, uint p3, out uint p4, uint p5);
        ECError GetHandle(uint p0, out IntPtr p1);
        ECError SendFrame(IntPtr p0, byte[] p1, uint p2);
        /// <summary>
        /// Fills the caller's array p1 in place and reports a uint through p3, unlike
        /// ExchangeMailbox, which allocates its reply.
        /// </summary>
        ECError ReceiveFrame(IntPtr p0, byte[] p1, uint p2, out uint p3);
        ECError Attach(IntPtr p0);
        ECError Detach(IntPtr p0);
        void Unregister(IntPtr p0);
        ECError GetObjectDescription(IntPtr p0, uint p1, ushort p2, out DN_EC_T_COE_OBDESC p3, uint p4);
        ECError GetEntryDescription(IntPtr p0, uint p1, ushort p2, byte p3, byte p4, out DN_EC_T_COE_ENTRYDESC p5, uint p6);
        ECError WriteFoeFile(uint p0, byte p1, byte[] p2, ushort p3, byte[] p4, uint p5, uint p6);
        ECError ReadFoeFile(uint p0, byte p1, byte[] p2, ushort p3, byte[] p4, uint p5, out uint p6, uint p7);
        /// <summary>
        /// Configuration arrives either as a Stream here or as a byte array plus a uint below, and
        /// SaveConfigurationBytes writes into a caller array; each of the three also takes a
        /// DN_EC_T_CNF_TYPE.
        /// </summary>
        ECError LoadConfiguration(DN_EC_T_CNF_TYPE p0, System.IO.Stream p1);
        ECError LoadConfigurationBytes(DN_EC_T_CNF_TYPE p0, byte[] p1, uint p2);
        ECError SaveConfigurationBytes(DN_EC_T_CNF_TYPE p0, byte[] p1, uint p2);
        ECError SelectSlave(ushort p0);
        ECError Start();
        ECError StartPacketCapture(DN_EC_T_PACKETCAPTURE_PARMS p0);
        ECError StopPacketCapture();
        ECError GetPacketCaptureInfo(out DN_EC_T_PACKETCAPTURE_INFO p0);
        ECError GetMonitorStatus(out DN_EC_T_MONITOR_STATUS p0);
        ECError ConfigurePacketCapture(DN_EC_T_PACKETCAPTURE_PARMS p0);
        ECError ClearPacketCapture();
        ECError ApplyPacketCapture(DN_EC_T_PACKETCAPTURE_PARMS p0);
        /// <summary>
        /// The config is passed by ref, so the implementation can write changes back into the
        /// caller's DN_EC_T_DCM_CONFIG, and callers should not assume it is unchanged after the
        /// call.
        /// </summary>
        ECError ConfigureDcm(ref DN_EC_T_DCM_CONFIG p0, uint p1);
        ECError GetCyclicConfigs(out DN_EC_T_CYC_CONFIG_DESC[] p0);
        ECError GetRegisterResults(out DN_EC_T_REGISTERRESULTS p0);
        ECError Stop();
        ECError GetSlaveAddresses(uint p0, out ushort p1, out ushort p2);
        ECError SetSlaveTimeout(uint p0, ushort p1, uint p2);
        /// <summary>
        /// Returns the state value itself with no ECError, as IsOperational, GetSlaveStateCode,
        /// GetCycleCounter and GetWorkingCounter also do.
        /// </summary>
        DN_EC_T_STATE GetState();
        ECError RequestState(uint p0, DN_EC_T_STATE p1);
        bool IsOperational();
        ECError SetNetworkAddress(bool p0, string p1, string p2);
        ECError Reset();
        /// <summary>
        /// SendPayload and SendPayloadRaw have identical signatures, so swapping one call for the
        /// other still compiles, and only the implementation tells them apart.
        /// </summary>
        ECError SendPayload(bool p0, uint p1, byte[] p2, uint p3, uint p4);
        ECError SendPayloadRaw(bool p0, uint p1, byte[] p2, uint p3, uint p4);
        ECError ReadSlaveRegister(uint p0, bool p1, uint p2, ushort p3, byte[] p4, uint p5);
        ECError ReadSlaveRegisterCount(uint p0, bool p1, uint p2, ushort p3, uint p4);
        ECError SetCycleTime(uint p0, uint p1);
        ECError WriteMailbox(byte p0, uint p1, byte[] p2, ushort p3, uint p4);
        ECError Enable();
        ECError GetSlaveStatistics(uint p0, out DN_EC_T_SLVSTATISTICS_DESC p1);
        ECError GetSlaveExtendedInfo(uint p0, out EcSlaveInfoDesc p1);
        ECError WriteSlaveData(bool p0, ushort p1, ushort p2, byte[] p3, ushort p4, uint p5);
        ECError ReadSlaveWord(bool p0, ushort p1, ushort p2, out ushort p3, uint p4);
        ECError WriteSlaveDataFast(bool p0, ushort p1, ushort p2, byte[] p3, ushort p4, uint p5);
        ECError ReadSlaveData(bool p0, ushort p1, ushort p2, byte[] p3, uint p4, out uint p5, uint p6);
        ECError WriteSlaveDataAsync(bool p0, ushort p1, ushort p2, byte[] p3, uint p4, uint p5);
        ECError ExchangeNamedData(uint p0, string p1, uint p2, byte[] p3, uint p4, out uint p5, uint p6, uint p7);
        ECError SetNamedValue(IntPtr p0, uint p1, string p2, uint p3, uint p4, uint p5);
        ECError WriteNamedData(uint p0, string p1, uint p2, byte[] p3, uint p4, uint p5, uint p6);
        ECError SetNamedValueAsync(IntPtr p0, uint p1, string p2, uint p3, uint p4, uint p5);
        ECError WriteSiiRegister(DN_ESC_SII_REG p0, uint p1);
        ECError SelectDevice(uint p0);
        ECError StartSelfTestScan(DN_EC_T_SELFTESTSCAN_PARMS p0);
        ECError CancelSelfTest(uint p0);
        ECError SetOption(bool p0, uint p1);
        ECError GetStatusNotification(out DN_EC_T_SB_STATUS_NTFY_DESC p0);
        uint GetSlaveStateCode(ushort p0);
        ECError GetSlaveCount(uint p0, out ushort p1);
        ECError GetSlaveInfo(bool p0, ushort p1, out DN_EC_T_GET_SLAVE_INFO p2);
        ECError GetConfiguredSlaveInfo(bool p0, ushort p1, out DN_EC_T_CFG_SLAVE_INFO p2);
        ECError GetBusSlaveInfo(bool p0, ushort p1, out DN_EC_T_BUS_SLAVE_INFO p2);
        uint GetCycleCounter();
        uint GetWorkingCounter();
        ECError GetSlaveAlStatus(bool p0, ushort p1, out ushort p2);
        ECError GetSlaveAlStatusCode(bool p0, ushort p1, out ushort p2);
        /// <summary>
        /// These four process-variable queries share one parameter shape. The Ex versions return
        /// DN_EC_T_PROCESS_VAR_INFO_EX elements and the others return DN_EC_T_PROCESS_VAR_INFO, and
        /// each Async version differs from its counterpart only in name. Each one allocates the
        /// array p3 and writes the ushort p4.
        /// </summary>
        ECError GetProcessVarsEx(bool p0, ushort p1, ushort p2, out DN_EC_T_PROCESS_VAR_INFO_EX[] p3, out ushort p4);
        ECError GetProcessVarsExAsync(bool p0, ushort p1, ushort p2, out DN_EC_T_PROCESS_VAR_INFO_EX[] p3, out ushort p4);
        ECError GetProcessVars(bool p0, ushort p1, ushort p2, out DN_EC_T_PROCESS_VAR_INFO[] p3, out ushort p4);
        ECError GetProcessVarsAsync(bool p0, ushort p1, ushort p2, out DN_EC_T_PROCESS_VAR_INFO[] p3, out ushort p4);
        ECError GetAoeNetId(uint p0, out DN_EC_T_AOE_NETID p1);
        /// <summary>
        /// Only ExchangeAoeRequest takes the net id by ref, so it may change the caller's
        /// DN_EC_T_AOE_NETID, while SendAoeRequest and SendAoeCommand take it without ref.
        /// </summary>
        ECError ExchangeAoeRequest(uint p0, ref DN_EC_T_AOE_NETID p1, ushort p2, uint p3, uint p4, uint p5, byte[] p6, out uint p7, out uint p8, out uint p9, uint p10);
        ECError SendAoeRequest(uint p0, DN_EC_T_AOE_NETID p1, ushort p2, uint p3, uint p4, uint p5, byte[] p6, out uint p7, out uint p8, uint p9);
        ECError SendAoeCommand(uint p0, DN_EC_T_AOE_NETID p1, ushort p2, uint p3, uint p4, uint p5, uint p6, byte[] p7, out uint p8, out uint p9, out uint p10, uint p11);
        ECError GetMacAddress(out DN_ETHERNET_ADDRESS p0);
        ECError GetMasterInfo(out DN_EC_T_MASTER_INFO p0);
        ECError SetSlaveFlag(ushort p0, bool p1);
        ECError SetSlaveByte(ushort p0, byte p1);
        ECError SetSlaveRegister(ushort p0, byte p1, ushort p2, byte p3);
        ECError SetSlaveBitFlag(ushort p0, byte p1, bool p2);
        ECError ConfigureSlaveAccess(ushort p0, byte p1, bool p2, uint p3, uint p4, uint p5);
        ECError ResetSlave(ushort p0);
        ECError SetSlaveTimeoutFlag(ushort p0, byte p1, bool p2, uint p3);
        ECError SetSlaveCounters(ushort p0, byte p1, uint p2, uint p3, uint p4);
        ECError ClearSlaveErrors(ushort p0);
        /// <summary>
        /// The ushort p2 and p4 stand where ExchangeMailbox has uint parameters, so neither can
        /// exceed 65535.
        /// </summary>
        ECError ExchangeSlaveData(uint p0, byte[] p1, ushort p2, out byte[] p3, ushort p4, out uint p5);
        ECError WriteSlaveBuffer(byte[] p0, ushort p1);
        ECError Connect();
        ECError GetDaqRecordStatistics(out DN_EC_T_DAQ_REC_STATISTIC p0);
        ECError StartDaq(uint p0);
        ECError StopDaq(uint p0);
        ECError Flush();
        ECError GetDaqMemoryInfo(out DN_EC_T_DAQ_MEMORY_INFO p0);
        ECError GetDaqMemoryVariables(out DN_EC_T_DAQ_MEMORY_VARIABLE[] p0, uint p1);
        ECError ReadDaqMemory(uint p0, byte[] p1, uint p2);
        ECError WriteDaqVariable(DN_EC_T_DAQ_MEMORY_VARIABLE p0, byte[] p1, out string p2, uint p3);
        ECError SetDaqSampling(uint p0, uint p1);
        /// <summary>
        /// Fills caller-supplied arrays of values and histograms, whereas GetPerfMeasurementInfo
        /// allocates its array through an out parameter.
        /// </summary>
        ECError GetPerfMeasurements(uint p0, uint p1, DN_EC_T_PERF_MEAS_VAL[] p2, DN_EC_T_PERF_MEAS_HISTOGRAM[] p3, uint p4);
        ECError GetPerfMeasurementInfo(uint p0, uint p1, out DN_EC_T_PERF_MEAS_INFO[] p2, uint p3);
        ECError GetPerfCounter(uint p0, out uint p1);
        ECError GetTimestamps(out uint p0, out uint p1);
    }
}
