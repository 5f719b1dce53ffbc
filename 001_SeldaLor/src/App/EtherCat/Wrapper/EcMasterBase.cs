/*
 * Wraps one CEcMasterDotNet object, created and initialised in the constructor and released in
 * Dispose, behind a large set of virtual and non-virtual methods. Only DescribeError, DecodeText
 * and Dispose touch that object. DescribeError gets the wrapper's error text and, when
 * EcTextManager has a table loaded, lets it rewrite that text. Most other methods set their out
 * parameters to zero or null and return the fixed ECError value 0x9811000C. A few return UNKNOWN,
 * false or 0 instead, and GetSlaveExtendedInfo returns 0 with an empty descriptor. Apart from the
 * wrapper field no state is kept, so no method's result depends on earlier calls to this class
 * other than Dispose.
 */
using System;
using EcWrapperDotNet;
using System.IO;
using EcResources;
using SeldaLor;
using EniImport;

namespace App.EtherCat.Wrapper
{
    /// <summary>
    /// For internal usage only
    /// </summary>
    internal class EcMasterBase : NativeMaster, IDisposable
    {
        /// <summary>
        /// Non-null from the constructor until Dispose. DescribeError and DecodeText dereference it
        /// without a check, so they must be called before Dispose.
        /// </summary>
        private CEcMasterDotNet m_EcMaster = null;

        /* ctor */
        public EcMasterBase() {
          // Created and initialised here rather than in Initialize, so the wrapper is ready as
          // soon as the object exists.
          m_EcMaster = new CEcMasterDotNet();

          // Passes 0 as the first argument and null for the three parameter objects, and takes the
          // last flag from EcDefaultSettings.StartWrapperTimingTask, so callers cannot choose
          // these values per instance.
          m_EcMaster.Init(0, null, null, null, EcDefaultSettings.StartWrapperTimingTask);
        }

        /* <exclude/> */
        public virtual ECError Initialize(uint dwInstance, DN_EC_T_INIT_MASTER_PARMS pInitMasterParms, DN_EC_T_INITRASPARAMS pInitRasParms, DN_EC_T_INIT_MBXGATEWAY_PARMS pInitMbxGWParms,
          bool bStartTimingTask, DN_EC_T_SIMULATOR_INIT_PARMS pSimulatorInitParms, DN_EC_T_MONITOR_INIT_PARMS pMonitorInitParms, DN_EC_T_DAQ_INIT_PARMS pDaqInitPanrms
          ) {
          // None of the arguments reach m_EcMaster, bStartTimingTask included. The constructor's
          // Init call is the only initialisation of the wrapper, and this method just returns the
          // fixed code 0x9811000C.
          return unchecked((ECError)0x9811000C);
        }

        /* <exclude/> */
        public virtual void Dispose() {
          // Deinit runs before Dispose so the wrapper is deinitialised while it is still alive.
          // Because the field is nulled afterwards, Dispose is to be called once, and the text
          // methods only before it.
          m_EcMaster.Deinit();
          m_EcMaster.Dispose();
          m_EcMaster = null;
        }

        /// <summary>
        /// Does not call Deinit or touch m_EcMaster; the wrapper is released only in Dispose.
        /// </summary>
        public virtual ECError Shutdown() {
          return unchecked((ECError)0x9811000C);
        }

        /* <exclude/> */
        public virtual void SetDataBuffers(CycleTask[] _cycleTasks) {
        }

        /* <exclude/> */
        public virtual ECError GetVersion(out uint pdwVersion, out uint pdwRevision) {
          // C# requires out parameters to be set on every path, so both are zeroed. A caller gets
          // version 0 and revision 0 together with the fixed code.
          pdwVersion = 0;
          pdwRevision = 0;
          return unchecked((ECError)0x9811000C);
        }

        /* EcErrorText */
        public virtual string DescribeError(ECError dwErrorCode) {
          // The native text comes first and is then handed by reference to the translator, which
          // can replace it. For example, when no table is loaded, the text from GetErrorText is
          // returned unchanged.
          string resultStr = m_EcMaster.GetErrorText(dwErrorCode);
          if (EcTextManager.Instance.IsLoaded) {
            // The code is cast to UInt32 for the translator call, and resultStr is passed by ref
            // so a translated text replaces the native one in place.
            EcTextManager.Instance.TranslateMessage((UInt32)dwErrorCode, ref resultStr);
          }
          return resultStr;
        }

        public virtual ECError ExchangeMailbox(uint dwCode, byte[] pbyInBuf, uint dwInBufSize, out byte[] pbyOutBuf, uint dwOutBufSize, out uint pdwNumOutData) {
          // No buffer is allocated, so pbyOutBuf is null and dwOutBufSize is ignored. Callers must
          // check the returned code before reading the output.
          pbyOutBuf = null;
          pdwNumOutData = 0;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatGetText */
        public virtual string DecodeText(byte[] arrText, int off, int len) {
          // Buffer, offset and length go to the wrapper unchanged, with no range check here.
          return m_EcMaster.ConvertMasterStringFromBytes(arrText, off, len);
        }

        /* ecatThreadSetPriority */
        public virtual void SetEnabled(bool bSetToDefault) {
        }

        /* ecatThreadYield */
        public virtual void SetRecording(bool bSwitchToRunnableThread) {
        }

        /// <summary>
        /// Like SetEnabled and SetRecording above, the body is empty and the argument is ignored.
        /// </summary>
        public virtual void SetTracing(bool bSleep) {
        }

        /* AtEmUsChangedToMs */
        public virtual void TryGetFlag(bool _bChangeToMs, out bool _bValue) {
          // Reports false whatever _bChangeToMs is.
          _bValue = false;
        }

        public virtual ECError ReadObject(ushort _btSlaveAddress, uint _dwCyclicEntryIndex, out object oUserArg) {
          oUserArg = null;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatCoeSdoDownload */
        public virtual ECError TransferSdo(uint dwOid, ushort wSubIndex, byte bCompleteAccess, byte[] pbyData, uint dwDataLen,
            out uint pdwOutDataLen, uint dwTimeout, uint dwFlags) {
          // The output length is zero, and pbyData is neither read nor written here.
          pdwOutDataLen = 0;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatCoeSdoDownload */
        public virtual ECError WriteSdoSegment(uint dwOid, ushort wSubIndex, byte bCompleteAccess, byte[] pbyData, uint dwDataLen,
            uint dwTimeout, uint dwFlags) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError ReadOdList(uint dwSlaveId, DN_EC_T_COE_ODLIST_TYPE eListType, out ushort[] pwOdList, uint dwOdListLen, out uint pdwOutLen, uint dwTimeout) {
          // Leaves the list null and the count zero; dwOdListLen and dwTimeout are not used.
          pwOdList = null;
          pdwOutLen = 0;
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError GetHandle(uint dwMaxDataLen, out IntPtr pMbxTfer) {
          // Returns IntPtr.Zero as the handle. The methods that take pMbxTfer (SendFrame,
          // ReceiveFrame, Attach, Detach, Unregister, the descriptor getters and the SetNamedValue
          // pair) all ignore the handle they get, so no handle is created or tracked.
          pMbxTfer = IntPtr.Zero;
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError SendFrame(IntPtr pMbxTfer, byte[] pbyData, uint dwDataLen) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError ReceiveFrame(IntPtr pMbxTfer, byte[] pbyData, uint dwDataLen, out uint pdwOutDataLen) {
          pdwOutDataLen = 0;
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError Attach(IntPtr pMbxTfer) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError Detach(IntPtr pMbxTfer) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual void Unregister(IntPtr pMbxTfer) {
        }

        public virtual ECError GetObjectDescription(IntPtr pMbxTfer, uint dwSlaveId, ushort wObIndex, out DN_EC_T_COE_OBDESC pObDesc, uint dwTimeout) {
          // Both descriptor lookups give a null descriptor with the fixed code, whatever slave,
          // index or timeout is passed.
          pObDesc = null;
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError GetEntryDescription(IntPtr pMbxTfer, uint dwSlaveId, ushort wObIndex, byte byObSubIndex, byte byValueInfo, out DN_EC_T_COE_ENTRYDESC pEntryDesc, uint dwTimeout) {
          pEntryDesc = null;
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError WriteFoeFile(uint dwSlaveId, byte byDriveNo, byte[] pbyElementFlags, ushort wIdn, byte[] pbyData, uint dwDataLen, uint dwTimeout) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError ReadFoeFile(uint dwSlaveId, byte byDriveNo, byte[] pbyElementFlags, ushort wIdn, byte[] pbyData, uint dwDataLen, out uint pdwOutDataLen, uint dwTimeout) {
          pdwOutDataLen = 0;
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError LoadConfiguration(DN_EC_T_CNF_TYPE eCnfType, Stream oConfigStream) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError LoadConfigurationBytes(DN_EC_T_CNF_TYPE eCnfType, byte[] abyBuffer, uint dwBufferSize) {
          return unchecked((ECError)0x9811000C);
        }

        /// <summary>
        /// Unlike LoadConfigurationBytes this is not virtual, so a derived class cannot override
        /// it. abyBuffer is left untouched.
        /// </summary>
        public ECError SaveConfigurationBytes(DN_EC_T_CNF_TYPE eCnfType, byte[] abyBuffer, uint dwBufferSize) {
          return unchecked((ECError)0x9811000C);
        }

        /*  ecatSetMaster */
        public ECError SelectSlave(ushort wSlaveAddress) {
          return unchecked((ECError)0x9811000C);
        }

        /*  ecatResetMaster */
        public ECError Start() {
          return unchecked((ECError)0x9811000C);
        }

        /*  ecatPacketCaptureStart */
        public virtual ECError StartPacketCapture(DN_EC_T_PACKETCAPTURE_PARMS pPacketCaptureParms) {
          return unchecked((ECError)0x9811000C);
        }

        /*  ecatPacketCaptureStop */
        public virtual ECError StopPacketCapture() {
          return unchecked((ECError)0x9811000C);
        }

        /*  ecatPacketCaptureGetInfo */
        public virtual ECError GetPacketCaptureInfo(out DN_EC_T_PACKETCAPTURE_INFO pPacketCaptureInfo) {
          // No capture state is kept. Starting, stopping, configuring, applying and clearing each
          // return the fixed code, and the info here is null.
          pPacketCaptureInfo = null;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatMonitorGetStatus */
        public ECError GetMonitorStatus(out DN_EC_T_MONITOR_STATUS pMonitorStatus) {
          // Non-virtual, like SelectSlave and Start above; the status is null.
          pMonitorStatus = null;
          return unchecked((ECError)0x9811000C);
        }

        /*  ecatPacketCaptureStart */
        public virtual ECError ConfigurePacketCapture(DN_EC_T_PACKETCAPTURE_PARMS pPacketCaptureParms) {
          return unchecked((ECError)0x9811000C);
        }

        /*  ecatPacketCaptureStop */
        public virtual ECError ClearPacketCapture() {
          return unchecked((ECError)0x9811000C);
        }

        /*  ecatPacketCaptureReleaseFrame */
        public virtual ECError ApplyPacketCapture(DN_EC_T_PACKETCAPTURE_PARMS pPacketCaptureParms) {
          return unchecked((ECError)0x9811000C);

        }

        /*  ecatSetDcmConfig */
        public virtual ECError ConfigureDcm(ref DN_EC_T_DCM_CONFIG pDcmConfig, uint dwCycleTicks) {
          // pDcmConfig is taken by ref but never assigned, so the caller's value stays as it was.
          // dwCycleTicks is not used.
          return unchecked((ECError)0x9811000C);
        }

        /* ecatGetCycCfgDescs */
        public virtual ECError GetCyclicConfigs(out DN_EC_T_CYC_CONFIG_DESC[] _ppDescs) {
          // The result is null, not an empty array, so callers iterating it must check for null
          // first.
          _ppDescs = null;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatGetRegisterResults */
        public virtual ECError GetRegisterResults(out DN_EC_T_REGISTERRESULTS ppDesc) {
          ppDesc = null;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatReadStatus */
        public virtual ECError Stop() {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError GetSlaveAddresses(uint dwTimeout, out ushort pwState, out ushort pwAlStatusCode) {
          // State and AL status code are both zero, so only the returned code tells a caller that
          // no real value was read.
          pwState = 0;
          pwAlStatusCode = 0;
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError SetSlaveTimeout(uint dwTimeout, ushort wReqState, uint dwFlags) {
          return unchecked((ECError)0x9811000C);
        }

        /* ecatGetMasterStateMachState */
        public virtual DN_EC_T_STATE GetState() {
          // No state is stored, so this is UNKNOWN even after RequestState has been called.
          return DN_EC_T_STATE.eEcatState_UNKNOWN;
        }

        /* ecatSetMasterStateMachState */
        public virtual ECError RequestState(uint dwTimeout, DN_EC_T_STATE eState) {
          return unchecked((ECError)0x9811000C);
        }

        /* AtEmIsMasterStatemachineInJoin */
        public bool IsOperational() {
          // Always false and not virtual. A derived class can only hide it with new, and calls
          // through an EcMasterBase reference still get false.
          return false;
        }

        public virtual ECError SetNetworkAddress(bool _bSet, string _sWord1, string _sWord2) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError Reset() {
          return unchecked((ECError)0x9811000C);
        }

        /* ecatNotifyAppStatus */
        public virtual ECError SendPayload(bool _bSet, uint _nSlaveId, byte[] _abyData, uint _nDataLen, uint _dwTimeout) {
          return unchecked((ECError)0x9811000C);
        }

        /* ecatEvaluateAppStatus */
        public virtual ECError SendPayloadRaw(bool _bSet, uint _nSlaveId, byte[] _abyData, uint _nDataLen, uint _dwTimeout) {
          return unchecked((ECError)0x9811000C);
        }

        /* ecatSetSlaveInitCmd */
        public virtual ECError ReadSlaveRegister(uint dwSlaveDevId, bool bTransferSingleCmd, uint dwTimeout, ushort wCmd, byte[] abyData,
            uint dwDataLen) {
          return unchecked((ECError)0x9811000C);
        }

        /* ecatSetSlaveInitCmdDone */
        public virtual ECError ReadSlaveRegisterCount(uint dwSlaveDevId, bool bTransferSingleCmd, uint dwTimeout, ushort wCmd, uint dwWaitMSec) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError SetCycleTime(uint dwSlaveDevId, uint dwValue) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError WriteMailbox(byte byCmd, uint dwMemoryAddress, byte[] pbyData, ushort wLen, uint dwTimeout) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError Enable() {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError GetSlaveStatistics(uint dwSlaveDevId, out DN_EC_T_SLVSTATISTICS_DESC ppDesc) {
          ppDesc = null;
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError GetSlaveExtendedInfo(uint dwSlaveDevId, out EcSlaveInfoDesc pDesc) {
          // This is the only method here that returns ECError 0 instead of 0x9811000C. The
          // descriptor is a new EcSlaveInfoDesc whose Values hold four zeros and whose Flags is 0,
          // the same for any dwSlaveDevId.
          pDesc = new EcSlaveInfoDesc();
          return (ECError)0;
        }

        public virtual ECError WriteSlaveData(bool bFixedAddressing, ushort wSlaveAddress, ushort wMbxAddress, byte[] pbyData, ushort wDataLen, uint dwTimeout) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError ReadSlaveWord(bool bFixedAddressing, ushort wSlaveAddress, ushort wRegisterOffset, out ushort pwValue, uint dwTimeout) {
          // pwValue is zero regardless of wRegisterOffset.
          pwValue = 0;
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError WriteSlaveDataFast(bool bFixedAddressing, ushort wSlaveAddress, ushort wMbxAddress, byte[] pbyData, ushort wDataLen, uint dwTimeout) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError ReadSlaveData(bool bFixedAddressing, ushort wSlaveAddress, ushort wEepromStartOffset, byte[] pbyData, uint dwDataLen, out uint pdwOutDataLen, uint dwTimeout) {
          // pbyData is not filled and the out length is zero, so the caller's buffer keeps its
          // prior contents.
          pdwOutDataLen = 0;
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError WriteSlaveDataAsync(bool bFixedAddressing, ushort wSlaveAddress, ushort wEepromStartOffset, byte[] pbyData, uint dwDataLen, uint dwTimeout) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError ExchangeNamedData(uint dwSlaveId, string szFileName, uint dwFileNameLen, byte[] pbyData, uint dwDataLen, out uint pdwOutDataLen, uint dwPassword, uint dwTimeout) {
          // szFileName and dwPassword are not used; the out length is zero.
          pdwOutDataLen = 0;
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError SetNamedValue(IntPtr pMbxTfer, uint dwSlaveId, string szFileName, uint dwFileNameLen, uint dwPassword, uint dwTimeout) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError WriteNamedData(uint dwSlaveId, string szFileName, uint dwFileNameLen, byte[] pbyData, uint dwDataLen, uint dwPassword, uint dwTimeout) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError SetNamedValueAsync(IntPtr pMbxTfer, uint dwSlaveId, string szFileName, uint dwFileNameLen, uint dwPassword, uint dwTimeout) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError WriteSiiRegister(DN_ESC_SII_REG eSiiReg, uint dwSlaveId) {
          return unchecked((ECError)0x9811000C);
        }

        /* ecatSetEmergencyDiagMsgPeriod */
        public virtual ECError SelectDevice(uint dwSlaveDevId) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError StartSelfTestScan(DN_EC_T_SELFTESTSCAN_PARMS pSelfTestScanParms) {
          return unchecked((ECError)0x9811000C);
        }
        public virtual ECError CancelSelfTest(uint dwId) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError SetOption(bool _bEnabled, uint _dwPollingCycle) {
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError GetStatusNotification(out DN_EC_T_SB_STATUS_NTFY_DESC pSBStatus) {
          pSBStatus = null;
          return unchecked((ECError)0x9811000C);
        }

        public virtual uint GetSlaveStateCode(ushort wSlaveAddress) {
          // Returns a plain 0 with no error code alongside, as GetCycleCounter and
          // GetWorkingCounter below also do.
          return 0;
        }

        public virtual ECError GetSlaveCount(uint dwSlaveDevId, out ushort pwStationAddress) {
          // pwStationAddress is zero for any dwSlaveDevId.
          pwStationAddress = 0;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatGetSlaveInfo */
        public virtual ECError GetSlaveInfo(bool bMasterIsConfigured, ushort wFixedAddress, out DN_EC_T_GET_SLAVE_INFO pSlaveInfo) {
          // All three slave-info getters return null descriptors with the fixed code for any
          // address.
          pSlaveInfo = null;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatGetCfgSlaveInfo */
        public virtual ECError GetConfiguredSlaveInfo(bool bMasterIsConfigured, ushort wFixedAddress, out DN_EC_T_CFG_SLAVE_INFO pSlaveInfo) {
          pSlaveInfo = null;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatGetBusSlaveInfo */
        public virtual ECError GetBusSlaveInfo(bool bMasterIsConfigured, ushort wFixedAddress, out DN_EC_T_BUS_SLAVE_INFO ppSlaveInfo) {
          ppSlaveInfo = null;
          return unchecked((ECError)0x9811000C);
        }

        public virtual uint GetCycleCounter() {
          return 0;
        }

        public virtual uint GetWorkingCounter() {
          return 0;
        }

        public virtual ECError GetSlaveAlStatus(bool bMasterIsConfigured, ushort wFixedAddress, out ushort pwStatus) {
          pwStatus = 0;
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError GetSlaveAlStatusCode(bool bMasterIsConfigured, ushort wFixedAddress, out ushort pwStatus) {
          pwStatus = 0;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatGetSlaveProcessImageInfoEx */
        public virtual ECError GetProcessVarsEx(bool bMasterIsConfigured, ushort wFixedAddress, ushort wMaxSyncMans, out DN_EC_T_PROCESS_VAR_INFO_EX[] pSlaveProcessVarInfoMappedOut, out ushort pwSlaveProcessVarInfoNumMappedOut) {
          // The array is null and its count is zero. wMaxSyncMans is not used, so no array of that
          // size is allocated, and the same holds for the three variants below.
          pSlaveProcessVarInfoMappedOut = null;
          pwSlaveProcessVarInfoNumMappedOut = 0;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatGetSlaveProcessImageInfoExEx */
        public virtual ECError GetProcessVarsExAsync(bool _bMasterIsConfigured, ushort _wFixedAddress, ushort _wMaxSyncMans, out DN_EC_T_PROCESS_VAR_INFO_EX[] _pSlaveProcessVarInfoMappedOut, out ushort _pwSlaveProcessVarInfoNumMappedOut) {
          _pSlaveProcessVarInfoMappedOut = null;
          _pwSlaveProcessVarInfoNumMappedOut = 0;
          return unchecked((ECError)0x9811000C);
        }


        /* ecatGetSlaveProcessImageInfo */
        public virtual ECError GetProcessVars(bool bMasterIsConfigured, ushort wFixedAddress, ushort wMaxSyncMans, out DN_EC_T_PROCESS_VAR_INFO[] pSlaveProcessVarInfoMappedOut, out ushort pwSlaveProcessVarInfoNumMappedOut) {
          pSlaveProcessVarInfoMappedOut = null;
          pwSlaveProcessVarInfoNumMappedOut = 0;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatGetSlaveProcessImageInfoEx */
        public virtual ECError GetProcessVarsAsync(bool bMasterIsConfigured, ushort wFixedAddress, ushort wMaxSyncMans, out DN_EC_T_PROCESS_VAR_INFO[] pSlaveProcessVarInfoMappedOut, out ushort pwSlaveProcessVarInfoNumMappedOut) {
          pSlaveProcessVarInfoMappedOut = null;
          pwSlaveProcessVarInfoNumMappedOut = 0;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatGetNetId */
        public virtual ECError GetAoeNetId(uint dwDevId, out DN_EC_T_AOE_NETID oNetId) {
          oNetId = null;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatAoeRead */
        public virtual ECError ExchangeAoeRequest(uint dwSlave, ref DN_EC_T_AOE_NETID pNetId, ushort usPort, uint dwIndexGroup, uint dwIndexOffset, uint dwReadLen, byte[] pbyReadData, out uint dwOutDataLen, out uint pdwErrorCode, out uint pdwErrorLocation, uint dwTimeout) {
          // All three out values are zero. pNetId is taken by ref but left unchanged, and
          // pbyReadData is not filled.
          dwOutDataLen = 0;
          pdwErrorCode = 0;
          pdwErrorLocation = 0;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatAoeReadWrite */
        public virtual ECError SendAoeRequest(uint dwSlave, DN_EC_T_AOE_NETID pNetId, ushort usPort, uint dwIndexGroup, uint dwIndexOffset, uint dwReadLen, byte[] pbyReadData, out uint dwOutDataLen, out uint pdwErrorCode, uint dwTimeout) {
          // pbyReadData is not filled, and the two outputs are zero.
          dwOutDataLen = 0;
          pdwErrorCode = 0;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatAoeWrite */
        public virtual ECError SendAoeCommand(uint dwSlave, DN_EC_T_AOE_NETID pNetId, ushort usPort, uint dwIndexGroup, uint dwIndexOffset, uint dwReadLen, uint dwWriteLen, byte[] pbyWriteData, out uint dwOutDataLen, out uint pdwErrorCode,out uint pdwErrorLocation, uint dwTimeout) {
          // pbyWriteData is not read, and the three outputs are zero.
          dwOutDataLen = 0;
          pdwErrorCode = 0;
          pdwErrorLocation = 0;
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError GetMacAddress(out DN_ETHERNET_ADDRESS pAddress) {
          // The address is null; m_EcMaster is not asked for it.
          pAddress = null;
          return unchecked((ECError)0x9811000C);
        }

        /* ecatGetpMasterInfo */
        public virtual ECError GetMasterInfo(out DN_EC_T_MASTER_INFO ppMasterInfo) {
          ppMasterInfo = null;
          return unchecked((ECError)0x9811000C);
        }

        public virtual ECError SetSlaveFlag(ushort _wSlaveAddress, bool _bEnable) {
          return unchecked((ECError)0x9811000C);
        }

        /// <summary>
        /// From here to the end every method is non-virtual, so derived classes cannot override
        /// them. Each returns 0x9811000C after nulling or zeroing any out parameter.
        /// </summary>
        public ECError SetSlaveByte(ushort _wSlaveAddress,byte _byEmergencyOption) {
          return unchecked((ECError)0x9811000C);
        }

        public ECError SetSlaveRegister(ushort _wSlaveAddress, byte _byEmergencyOption, ushort _wCanOpenMbxSndMode, byte _bySoEMbxSndMode) {
          return unchecked((ECError)0x9811000C);
        }

        public ECError SetSlaveBitFlag(ushort _wSlaveAddress, byte _byEmergencyOption, bool _bMbxRdPolling) {
          return unchecked((ECError)0x9811000C);
        }

        public ECError ConfigureSlaveAccess(ushort _wSlaveAddress, byte _byEmergencyOption, bool _bOverwriteRcvMbxMode, uint _dwCycNoOfRetries, uint _dwCycSendRetryTimeout, uint _dwCycRecvRetryTimeout) {
          return unchecked((ECError)0x9811000C);
        }

        public ECError ResetSlave(ushort _wSlaveAddress) {
          return unchecked((ECError)0x9811000C);
        }

        public ECError SetSlaveTimeoutFlag(ushort _wSlaveAddress, byte _byEmergencyOption, bool _bMbxRdPolling, uint _dwPollingTime) {
          return unchecked((ECError)0x9811000C);
        }

        public ECError SetSlaveCounters(ushort _wSlaveAddress, byte _byEmergencyOption, uint _dwCycNoOfRetries, uint _dwCycSendRetryTimeout, uint _dwCycRecvRetryTimeout) {
          return unchecked((ECError)0x9811000C);
        }

        public ECError ClearSlaveErrors(ushort _usDriveNumber) {
          return unchecked((ECError)0x9811000C);
        }

        public ECError ExchangeSlaveData(uint _dwSlaveId, byte[] _abyElementFlags, ushort _usIdn, out byte[] _pbyBuffer, ushort _usBufferSize, out uint _dwOutBufSize) {
          // The buffer is null and its size zero; _usBufferSize does not drive any allocation.
          _pbyBuffer = null;
          _dwOutBufSize = 0;
          return unchecked((ECError)0x9811000C);
        }

        public ECError WriteSlaveBuffer(byte[] _abyFlags, ushort _usFlags) {
          return unchecked((ECError)0x9811000C);
        }

        public ECError Connect() {
          return unchecked((ECError)0x9811000C);
        }

        public ECError GetDaqRecordStatistics(out DN_EC_T_DAQ_REC_STATISTIC _pStatistic) {
          _pStatistic = null;
          return unchecked((ECError)0x9811000C);
        }

        public ECError StartDaq(uint _dwRecorderId) {
          return unchecked((ECError)0x9811000C);
        }

        public ECError StopDaq(uint _dwRecorderId) {
          return unchecked((ECError)0x9811000C);
        }

        public ECError Flush() {
          return unchecked((ECError)0x9811000C);
        }

        public ECError GetDaqMemoryInfo(out DN_EC_T_DAQ_MEMORY_INFO _pMemoryInfo) {
          _pMemoryInfo = null;
          return unchecked((ECError)0x9811000C);
        }

        /// <summary>
        /// Null array; _dwNumEntries does not size any allocation.
        /// </summary>
        public ECError GetDaqMemoryVariables(out DN_EC_T_DAQ_MEMORY_VARIABLE[] _aVariables, uint _dwNumEntries) {
          _aVariables = null;
          return unchecked((ECError)0x9811000C);
        }

        /// <summary>
        /// _pbyData is not filled.
        /// </summary>
        public ECError ReadDaqMemory(uint _dwOffset, byte[] _pbyData, uint _dwDataLen) {
          return unchecked((ECError)0x9811000C);
        }

        public ECError WriteDaqVariable(DN_EC_T_DAQ_MEMORY_VARIABLE _oVariable, byte[] _pbyData, out string _sValue, uint _dwFlags) {
          // _sValue is null and _pbyData is not read.
          _sValue = null;
          return unchecked((ECError)0x9811000C);
        }

      public ECError SetDaqSampling(uint _dwInstanceID, uint _dwIndex)
      {
          return unchecked((ECError)0x9811000C);
      }

      public ECError GetPerfMeasurements(uint _dwInstanceID, uint _dwIndex, DN_EC_T_PERF_MEAS_VAL[] _paPerfMeasVals, DN_EC_T_PERF_MEAS_HISTOGRAM[] _paPerfMeasHistograms, uint _dwCount)
      {
          // The two caller-supplied arrays are not written, so they keep whatever they held before
          // the call.
          return unchecked((ECError)0x9811000C);
      }

      public ECError GetPerfMeasurementInfo(uint _dwInstanceID, uint _dwStartIndex, out DN_EC_T_PERF_MEAS_INFO[] _aInstanceInfos, uint _dwNumEntries)
      {
          // Null array for any start index or entry count.
          _aInstanceInfos = null;
          return unchecked((ECError)0x9811000C);
      }

      public ECError GetPerfCounter(uint _dwInstanceID, out uint _dwNumMeas)
      {
          _dwNumMeas = 0;
          return unchecked((ECError)0x9811000C);
      }

      public ECError GetTimestamps(out uint _dwNumInstances, out uint _dwMaxInstances)
      {
          // Both instance counts are zero alongside the fixed code.
          _dwNumInstances = 0;
          _dwMaxInstances = 0;
          return unchecked((ECError)0x9811000C);
      }
    }
}
