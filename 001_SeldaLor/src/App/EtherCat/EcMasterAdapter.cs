/*
 * Answers master-level queries by reading and writing objects of the master unit through CoE SDO
 * transfers. It connects either straight through the wrapper for remote access, or through a
 * mailbox gateway that addresses slaves by station address. ReadObject is the central method: it
 * first calls TryDoBusScan, then either builds a fixed descriptor or assembles one from typed
 * UploadValue reads. TryDoBusScan fills a shared list that pairs slave indices with station
 * addresses; gateway routing and several getters depend on that list. Initialize must run before
 * any transfer. m_eBusState advances across repeated reads of 0xF000, with a two-second wait after
 * a scan is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.EtherCat.Wrapper;
using EcEniEngine;
using EcResources;
using EcResources.Logger;
using EcWrapperDotNet;
using EniImport;

namespace App.EtherCat
{
    /// <summary>
    /// Holds one wrapper instance, the cached scan results and the scan state. Each public override
    /// goes through ReadObject, the SDO helpers, the cached slave list, or returns a fixed value.
    /// </summary>
    internal class EcMasterAdapter : EcMasterBase
    {
        /// <summary>
        /// Returned unchanged by RequestState, WriteMailbox and WriteSlaveDataFast.
        /// </summary>
        private const ECError ErrorNotSupported = unchecked((ECError)0x98110001);

        /// <summary>
        /// Returned by DownloadValue when the runtime type of the value is not one it can
        /// serialize, before any transfer is attempted.
        /// </summary>
        private const ECError ErrorInvalidParameter = unchecked((ECError)0x9811000B);

        /// <summary>
        /// Returned for object indices ReadObject does not handle and for slave indices missing
        /// from the scanned list. UploadValue also uses it internally when a numeric read returns
        /// the wrong byte count.
        /// </summary>
        private const ECError ErrorNotFound = unchecked((ECError)0x9811000C);

        /// <summary>
        /// Set by TryDoBusScan from the text read at object 0x1008; ReadObject uses it to choose
        /// which master objects back each descriptor. It starts as Unknown, the first enum value,
        /// and keeps its previous value when the text matches neither known protocol.
        /// </summary>
        private BusMode _eMasterMode;

        /// <summary>
        /// Created in Initialize and released in Dispose; every transfer goes through it.
        /// </summary>
        private CEcMasterDotNet _master;

        /// <summary>
        /// True for the duration of a scan in TryDoBusScan. The nested ReadObject calls made during
        /// the scan therefore return from TryDoBusScan at once instead of starting another scan.
        /// </summary>
        private bool _initEmbeddedGatewayFailed;

        /// <summary>
        /// Set when Initialize took the remote-access path. In that mode SDO transfers and slave
        /// statistics go straight to the wrapper with the caller's slave id, instead of through the
        /// mailbox gateway by station address.
        /// </summary>
        private bool _useEmbeddedGateway;

        /// <summary>
        /// Scan state machine. Reads of 0xF000 and TryDoBusScan advance it. Idle or Pending
        /// triggers a probe. A zero probe from Idle requests a scan and moves to Waiting. A
        /// non-zero probe moves to Operational. A zero probe while Pending moves to Failed.
        /// </summary>
        private ScanPhase m_eBusState = ScanPhase.Idle;

        /// <summary>
        /// Deadline set two seconds after a scan request succeeds. Once it has passed, TryDoBusScan
        /// clears it together with the cached results and moves to Pending.
        /// </summary>
        DateTime? m_oBusStateDelayTime;

        /// <summary>
        /// Silences UploadValue's failure log while ReadObject probes 0xF040, where a failed read
        /// simply yields zero and drives the state machine.
        /// </summary>
        private bool _suppressUploadLog;

        /// <summary>
        /// Slave index and station address pairs found by the last scan. An empty list, with the
        /// state not Waiting, is what lets TryDoBusScan run a new scan.
        /// </summary>
        private readonly List<SlaveRecord> m_aoCoeSlaveIds = new List<SlaveRecord>();

        /// <summary>
        /// Chooses the connection type from the mailbox gateway port. Port 6000 initializes the
        /// wrapper for remote access with the gateway's IP address; any other port hands the
        /// gateway parameters to the wrapper. A non-zero init code is returned at once.
        /// </summary>
        public override ECError Initialize(uint dwInstanceID, DN_EC_T_INIT_MASTER_PARMS oInitParms, DN_EC_T_INITRASPARAMS oOverlayInitRasParms, DN_EC_T_INIT_MBXGATEWAY_PARMS oInitMbxGatewayParms, bool AlreadyLoaded, DN_EC_T_SIMULATOR_INIT_PARMS oInitSimuParms, DN_EC_T_MONITOR_INIT_PARMS oInitMonitorParms, DN_EC_T_DAQ_INIT_PARMS oInitDaqParms)
        {
            _master = new CEcMasterDotNet();
            if (oInitMbxGatewayParms.wPort == 6000)
            {
                DN_EC_T_INITRASPARAMS oInitRasParms = new DN_EC_T_INITRASPARAMS
                {
                    abyIpAddr = oInitMbxGatewayParms.abyIpAddr,
                    wPort = 6000
                };
                ECError code2 = _master.Init(dwInstanceID, (DN_EC_T_INIT_MASTER_PARMS)null, oInitRasParms, (DN_EC_T_INIT_MBXGATEWAY_PARMS)null, SeldaLor.EcDefaultSettings.StartWrapperTimingTask);
                if (code2 != 0)
                {
                    return code2;
                }
                // Set only after a successful init, so a failed remote-access init leaves
                // transfers on the gateway path.
                _useEmbeddedGateway = true;
            }
            else
            {
                ECError code = _master.Init(dwInstanceID, (DN_EC_T_INIT_MASTER_PARMS)null, (DN_EC_T_INITRASPARAMS)null, oInitMbxGatewayParms, SeldaLor.EcDefaultSettings.StartWrapperTimingTask);
                if (code != 0)
                {
                    return code;
                }
            }
            return 0u;
        }

        /// <summary>
        /// The null check makes a second call harmless.
        /// </summary>
        public override void Dispose()
        {
            if (_master != null)
            {
                _master.Dispose();
                _master = null;
            }
        }

        /// <summary>
        /// Dereferences _master without a check, so it must run before Dispose.
        /// </summary>
        public override ECError Shutdown()
        {
            return _master.Deinit();
        }

        private void LogDebug(string message)
        {
            LogManager.GlobalLogger.LogDebug(message);
        }

        /// <summary>
        /// Forgetting the slaves and returning to Idle has two effects. The next TryDoBusScan runs
        /// a fresh scan, and the next 0xF000 read probes from Idle, so it can request a scan again.
        /// </summary>
        private void ClearBusScanResult()
        {
            m_aoCoeSlaveIds.Clear();
            m_eBusState = ScanPhase.Idle;
        }

        /// <summary>
        /// Fills m_aoCoeSlaveIds on demand; ReadObject and every lookup of the list call it first.
        /// A full scan reads the protocol text, then 0xF000 for the slave counts, then one 0x8000+n
        /// object per slave.
        /// </summary>
        private void TryDoBusScan()
        {
            // Re-entry guard: the GetObjectOrNull calls below go through ReadObject, which calls
            // back into this method.
            if (_initEmbeddedGatewayFailed)
            {
                return;
            }

            // Results are already cached, or a scan was requested and is still settling, so there
            // is nothing to read now.
            if (m_aoCoeSlaveIds.Count > 0 || m_eBusState == ScanPhase.Waiting)
            {
                // After the two-second wait, the results are dropped and the state moves to
                // Pending. The scan itself runs on the next call, when the list is empty and the
                // state is no longer Waiting. A request made at time t keeps returning here until
                // a call after t plus 2 s.
                if (m_oBusStateDelayTime.HasValue && DateTime.Now > m_oBusStateDelayTime.Value)
                {
                    m_oBusStateDelayTime = null;

                    ClearBusScanResult();
                    m_eBusState = ScanPhase.Pending;
                }

                return;
            }

            _initEmbeddedGatewayFailed = true;
            // With no timeout argument, the default master unit mailbox timeout applies; a failed
            // read yields the None text.
            string strMode = (string)UploadValue(0x1008, 0, Localization.Messages.VisibleString128(), null);

            // No usable protocol text: the guard is released and the list left empty, so the next
            // call tries again.
            if (strMode == null || strMode.Equals(Localization.Messages.None()))
            {
                _initEmbeddedGatewayFailed = false;
                return;
            }
            if (strMode.Equals(Localization.Messages.FullJunctionMailboxProtocol()))
            {
                _eMasterMode = BusMode.Primary;
            }
            else if (strMode.Equals(Localization.Messages.SimpleJunctionMailboxProtocol()))
            {
                _eMasterMode = BusMode.Secondary;
            }

            // When neither protocol string matched, the logged mode is the one kept from before.
            LogDebug(Localization.Messages.LogModeDetected() + GetBusModeText(_eMasterMode));

            // Reading 0xF000 here also advances the scan state machine inside ReadObject. Its
            // nested TryDoBusScan returns early because the guard is set.
            DN_EC_T_OBJF000 oEcT_OBJF000 = (DN_EC_T_OBJF000)GetObjectOrNull(0xF000);

            if (oEcT_OBJF000 == null)
            {
                _initEmbeddedGatewayFailed = false;
                return;
            }

            uint dwGeneralInfo = oEcT_OBJF000.dwGeneralInfo;
            uint dwGeneralCfg = oEcT_OBJF000.dwGeneralCfg;

            // The loop runs up to the larger of the two counts. For example, counts of 3 and 2
            // give reads of 0x8000, 0x8001 and 0x8002, recorded as slave indices 0, 1 and 2.
            uint dwSize = Math.Max(dwGeneralInfo, dwGeneralCfg);

            // The slave index is the loop position, not a value read from the device; the station
            // address comes from the object's fixed station address field.
            for (int dwSlaveId = 0; dwSlaveId < dwSize; dwSlaveId++)
            {
                DN_EC_T_OBJ8XXX oEcT_OBJ8XXX = GetObjectOrNull((ushort)(0x8000 + dwSlaveId)) as DN_EC_T_OBJ8XXX;

                if (oEcT_OBJ8XXX != null)
                {
                    m_aoCoeSlaveIds.Add(new SlaveRecord
                    {
                        SlaveIndex = (ushort)dwSlaveId,
                        StationAddress = oEcT_OBJ8XXX.wFixedStationAddr
                    });
                }
            }

            LogDebug(Localization.Messages.LogModeScanDone());

            // Releasing the guard here lets later calls see the cached list and return early.
            _initEmbeddedGatewayFailed = false;
        }

        /// <summary>
        /// Turns ReadObject's error code into null and uses the default master unit mailbox
        /// timeout. Callers test the result with as-casts, so a descriptor of the wrong type also
        /// becomes null.
        /// </summary>
        private object GetObjectOrNull(ushort wObjGrpType)
        {
            object data;
            if (ReadObject(wObjGrpType, SeldaLor.EcDefaultSettings.MasterUnitMailboxTimeout, out data) == 0u)
            {
                return data;
            }

            return null;
        }

        /// <summary>
        /// Builds a descriptor for a master object index. Some indices get fixed values; the rest
        /// are assembled from typed uploads of master unit objects. Only unhandled indices return
        /// an error. A failed individual upload does not fail the call; its field keeps the zero or
        /// None default that UploadValue returns.
        /// </summary>
        public override ECError ReadObject(ushort wObjGrpType, uint dwTimeout, out object data)
        {
            // Runs first so a scan can take place before any lookup; during a scan the guard makes
            // it return at once.
            TryDoBusScan();
            data = null;

            switch (wObjGrpType)
            {
                case 0x100A:
                    // Fixed version text; nothing is read from the device.
                    data = Localization.Messages.VersionString();
                    break;
                case 0x2001:
                    // Fixed status with the master in OP; GetState reports this state.
                    DN_EC_T_COE_OBJ2001_DESC oEcT_COE_OBJ2001_DESC = new DN_EC_T_COE_OBJ2001_DESC();
                    oEcT_COE_OBJ2001_DESC.bDCInSync = true;
                    oEcT_COE_OBJ2001_DESC.bBusScanMatch = false;
                    oEcT_COE_OBJ2001_DESC.bLinkUp = true;
                    oEcT_COE_OBJ2001_DESC.bSlaveInReqState = true;
                    oEcT_COE_OBJ2001_DESC.masterState = DN_EC_T_STATE.OP;
                    data = oEcT_COE_OBJ2001_DESC;
                    break;
                case 0x2002:
                    DN_EC_T_OBJ2002 oEcT_OBJ2002 = new DN_EC_T_OBJ2002();
                    // The checksum is the constant 1, not a computed value.
                    oEcT_OBJ2002.dwCRC32ConfigCheckSum = 1u;
                    // In this branch both the found and configured counts are the single byte at
                    // 0xF020:0. The other branch reads them as separate 32-bit values from
                    // subindices 4 and 3 of 0x2002.
                    if (_eMasterMode == BusMode.Primary || _eMasterMode == BusMode.Secondary || _eMasterMode == BusMode.Unknown)
                    {
                        oEcT_OBJ2002.dwNumSlavesFound = (byte)UploadValue(0xF020, 0, Localization.Messages.Unsigned8(), dwTimeout);
                        oEcT_OBJ2002.dwNumCfgSlaves = oEcT_OBJ2002.dwNumSlavesFound;
                    }
                    else
                    {
                        oEcT_OBJ2002.dwNumSlavesFound = (uint)UploadValue(wObjGrpType, 0x04, Localization.Messages.Unsigned32(), dwTimeout);
                        oEcT_OBJ2002.dwNumCfgSlaves = (uint)UploadValue(wObjGrpType, 0x03, Localization.Messages.Unsigned32(), dwTimeout);
                    }
                    oEcT_OBJ2002.dwNumDCSlavesFound = 0;
                    oEcT_OBJ2002.dwTXFrames = 0;
                    oEcT_OBJ2002.dwLostFrames = 0;
                    if (_eMasterMode == BusMode.Primary || _eMasterMode == BusMode.Secondary || _eMasterMode == BusMode.Unknown)
                    {
                        // These two reads pass no timeout, so the default master unit mailbox
                        // timeout applies rather than dwTimeout.
                        oEcT_OBJ2002.dwCyclicFrames = (uint)UploadValue(0xF120, 1, Localization.Messages.Unsigned32());
                        oEcT_OBJ2002.dwAcyclicFrames = (uint)UploadValue(0xF120, 2, Localization.Messages.Unsigned32());
                    }
                    else
                    {
                        oEcT_OBJ2002.dwCyclicFrames = (uint)UploadValue(0x2002, 0x0A, Localization.Messages.Unsigned32());
                        oEcT_OBJ2002.dwAcyclicFrames = (uint)UploadValue(0x2002, 0x0C, Localization.Messages.Unsigned32());
                    }
                    data = oEcT_OBJ2002;
                    break;
                case 0x2020:
                    DN_EC_T_OBJ2020 oEcT_OBJ2020 = new DN_EC_T_OBJ2020();
                    // Reported as zero; no cycle time is read.
                    oEcT_OBJ2020.dwBusCycleTimeUsec = 0;
                    data = oEcT_OBJ2020;
                    break;
                case 0x2200:
                    DN_EC_T_OBJ2200 oEcT_OBJ2200 = new DN_EC_T_OBJ2200();
                    oEcT_OBJ2200.dwBytesPerCycleAct = 0;
                    oEcT_OBJ2200.dwBytesPerCycleMax = 0;
                    oEcT_OBJ2200.dwBytesPerCycleMin = 0;
                    oEcT_OBJ2200.dwBytesPerSecondAct = 0;
                    oEcT_OBJ2200.dwBytesPerSecondMin = 0;
                    oEcT_OBJ2200.dwBytesPerSecondMax = 0;
                    data = oEcT_OBJ2200;
                    break;
                case 0xF000:
                    DN_EC_T_OBJF000 oEcT_OBJF000 = new DN_EC_T_OBJF000();

                    // The probe of 0xF040:0 runs only while Idle or Pending. In Waiting,
                    // Operational or Failed the state is left alone and only the counts are read.
                    if (_eMasterMode == BusMode.Primary || _eMasterMode == BusMode.Secondary || _eMasterMode == BusMode.Unknown)
                    {
                        if (m_eBusState == ScanPhase.Idle || m_eBusState == ScanPhase.Pending)
                        {
                            _suppressUploadLog = true;

                            byte dwGeneralCfg = (byte)UploadValue(0xF040, 0, Localization.Messages.Unsigned8(), dwTimeout);
                            _suppressUploadLog = false;

                            // A non-zero probe moves the state to Operational.
                            if (dwGeneralCfg > 0)
                            {
                                m_eBusState = ScanPhase.Operational;
                            }
                            else if (m_eBusState == ScanPhase.Idle)
                            {
                                // From Idle, a zero probe requests a scan by writing the 16-bit
                                // value 1 to 0xF002:01 and then waits two seconds. If that write
                                // fails, the state becomes Failed.
                                if (DownloadValue(0xF002, 0x01, (ushort)1, null) == 0u)
                                {
                                    m_oBusStateDelayTime = DateTime.Now.AddSeconds(2);
                                    m_eBusState = ScanPhase.Waiting;
                                }
                                else
                                {
                                    m_eBusState = ScanPhase.Failed;
                                }
                            }
                            else
                            {
                                // Still zero when probed again in Pending, so the state becomes
                                // Failed and stays there until ClearBusScanResult resets it to
                                // Idle.
                                m_eBusState = ScanPhase.Failed;
                            }

                            LogDebug(Localization.Messages.LogBusState() + GetScanPhaseText(m_eBusState));
                        }

                        oEcT_OBJF000.dwGeneralCfg = (byte)UploadValue(0xF020, 0, Localization.Messages.Unsigned8(), dwTimeout);
                        // When Operational, dwGeneralInfo comes from 0xF040 and dwGeneralCfg from
                        // 0xF020; otherwise both carry the 0xF020 value.
                        oEcT_OBJF000.dwGeneralInfo = m_eBusState == ScanPhase.Operational ? (byte)UploadValue(0xF040, 0, Localization.Messages.Unsigned8(), dwTimeout) : oEcT_OBJF000.dwGeneralCfg;
                    }
                    else
                    {
                        oEcT_OBJF000.dwGeneralCfg = (uint)UploadValue(wObjGrpType, 0x03, Localization.Messages.Unsigned32(), dwTimeout);
                        oEcT_OBJF000.dwGeneralInfo = (uint)UploadValue(wObjGrpType, 0x04, Localization.Messages.Unsigned32(), dwTimeout);
                    }

                    data = oEcT_OBJF000;

                    break;
                default:
                    // Per-slave objects, where n is the slave index: 0x9000+n, 0x8000+n, 0xA000+n
                    // and 0x3000+n.
                    if (wObjGrpType >= 0x9000 && wObjGrpType <= 0x9FFF)
                    {
                        DN_EC_T_OBJ9XXX oEcT_OBJ9XXX = new DN_EC_T_OBJ9XXX();
                        if (_eMasterMode == BusMode.Primary || _eMasterMode == BusMode.Secondary || _eMasterMode == BusMode.Unknown)
                        {
                            // Once Operational, every field comes from the 0x9000+n object itself.
                            // Before that, identity and address come from 0x8000+n, and the link
                            // status from the byte at subindex 4 of 0xA000+n, converted by
                            // ConvertPdoBitsToPortReady. For n = 2 that means reads of 0x8002 and
                            // 0xA002.
                            if (m_eBusState == ScanPhase.Operational)
                            {
                                oEcT_OBJ9XXX.dwVendorID = (uint)UploadValue(wObjGrpType, 0x05, Localization.Messages.Unsigned32(), dwTimeout);
                                oEcT_OBJ9XXX.dwProductCode = (uint)UploadValue(wObjGrpType, 0x06, Localization.Messages.Unsigned32(), dwTimeout);
                                oEcT_OBJ9XXX.dwRevision = (uint)UploadValue(wObjGrpType, 0x07, Localization.Messages.Unsigned32(), dwTimeout);
                                oEcT_OBJ9XXX.dwSerial = (uint)UploadValue(wObjGrpType, 0x08, Localization.Messages.Unsigned32(), dwTimeout);
                                oEcT_OBJ9XXX.wDLStatus = (ushort)UploadValue(wObjGrpType, 0x20, Localization.Messages.Unsigned16(), dwTimeout);
                                oEcT_OBJ9XXX.wFixedStationAddr = (ushort)UploadValue(wObjGrpType, 0x01, Localization.Messages.Unsigned16(), dwTimeout);
                            }
                            else
                            {
                                oEcT_OBJ9XXX.dwVendorID = (uint)UploadValue(wObjGrpType - 0x1000, 0x05, Localization.Messages.Unsigned32(), dwTimeout);
                                oEcT_OBJ9XXX.dwProductCode = (uint)UploadValue(wObjGrpType - 0x1000, 0x06, Localization.Messages.Unsigned32(), dwTimeout);
                                oEcT_OBJ9XXX.dwRevision = (uint)UploadValue(wObjGrpType - 0x1000, 0x07, Localization.Messages.Unsigned32(), dwTimeout);
                                oEcT_OBJ9XXX.dwSerial = (uint)UploadValue(wObjGrpType - 0x1000, 0x08, Localization.Messages.Unsigned32(), dwTimeout);
                                byte wDLStatus = (byte)UploadValue(wObjGrpType + 0x1000, 0x04, Localization.Messages.Unsigned8(), dwTimeout);
                                oEcT_OBJ9XXX.wDLStatus = ConvertPdoBitsToPortReady(wDLStatus);
                                oEcT_OBJ9XXX.wFixedStationAddr = (ushort)UploadValue(wObjGrpType - 0x1000, 0x01, Localization.Messages.Unsigned16(), dwTimeout);
                            }
                        }
                        else
                        {
                            oEcT_OBJ9XXX.dwVendorID = (uint)UploadValue(wObjGrpType, 0x05, Localization.Messages.Unsigned32(), dwTimeout);
                            oEcT_OBJ9XXX.dwProductCode = (uint)UploadValue(wObjGrpType, 0x06, Localization.Messages.Unsigned32(), dwTimeout);
                            oEcT_OBJ9XXX.dwRevision = (uint)UploadValue(wObjGrpType, 0x07, Localization.Messages.Unsigned32(), dwTimeout);
                            oEcT_OBJ9XXX.dwSerial = (uint)UploadValue(wObjGrpType, 0x08, Localization.Messages.Unsigned32(), dwTimeout);
                            oEcT_OBJ9XXX.wDLStatus = (ushort)UploadValue(wObjGrpType, 0x20, Localization.Messages.Unsigned16(), dwTimeout);
                            oEcT_OBJ9XXX.wFixedStationAddr = (ushort)UploadValue(wObjGrpType, 0x01, Localization.Messages.Unsigned16(), dwTimeout);
                        }
                        data = oEcT_OBJ9XXX;
                    }
                    else if (wObjGrpType >= 0x8000 && wObjGrpType <= 0x8FFF)
                    {
                        DN_EC_T_OBJ8XXX oEcT_OBJ8XXX = new DN_EC_T_OBJ8XXX();
                        oEcT_OBJ8XXX.dwVendorID = (uint)UploadValue(wObjGrpType, 0x05, Localization.Messages.Unsigned32(), dwTimeout);
                        oEcT_OBJ8XXX.dwProductCode = (uint)UploadValue(wObjGrpType, 0x06, Localization.Messages.Unsigned32(), dwTimeout);
                        oEcT_OBJ8XXX.dwRevision = (uint)UploadValue(wObjGrpType, 0x07, Localization.Messages.Unsigned32(), dwTimeout);
                        oEcT_OBJ8XXX.dwSerial = (uint)UploadValue(wObjGrpType, 0x08, Localization.Messages.Unsigned32(), dwTimeout);
                        oEcT_OBJ8XXX.szName = (string)UploadValue(wObjGrpType, 0x03, Localization.Messages.VisibleString128(), dwTimeout);
                        oEcT_OBJ8XXX.wFixedStationAddr = (ushort)UploadValue(wObjGrpType, 0x01, Localization.Messages.Unsigned16(), dwTimeout);
                        data = oEcT_OBJ8XXX;
                    }
                    else if (wObjGrpType >= 0xA000 && wObjGrpType <= 0xAFFF)
                    {
                        DN_EC_T_OBJAXXX oEcT_OBJAXXX = new DN_EC_T_OBJAXXX();
                        oEcT_OBJAXXX.wALStatus = (ushort)UploadValue(wObjGrpType, 0x01, Localization.Messages.Unsigned16(), dwTimeout);
                        oEcT_OBJAXXX.wALControl = (ushort)UploadValue(wObjGrpType, 0x02, Localization.Messages.Unsigned16(), dwTimeout);
                        data = oEcT_OBJAXXX;
                    }
                    else if (wObjGrpType >= 0x3000 && wObjGrpType <= 0x3FFF)
                    {
                        DN_EC_T_OBJ3XXX oEcT_OBJ3XXX = new DN_EC_T_OBJ3XXX();
                        oEcT_OBJ3XXX.bEntryValid = true;
                        // Reads the 0x8000+n object through a 0x5000 offset, so 0x3004 reads
                        // 0x8004. Only identity and address are read; every other field is fixed.
                        oEcT_OBJ3XXX.dwVendorID = (uint)UploadValue(wObjGrpType + 0x5000, 0x05, Localization.Messages.Unsigned32(), dwTimeout);
                        oEcT_OBJ3XXX.dwProductCode = (uint)UploadValue(wObjGrpType + 0x5000, 0x06, Localization.Messages.Unsigned32(), dwTimeout);
                        oEcT_OBJ3XXX.dwRevisionNo = (uint)UploadValue(wObjGrpType + 0x5000, 0x07, Localization.Messages.Unsigned32(), dwTimeout);
                        oEcT_OBJ3XXX.wPhysAddr = (ushort)UploadValue(wObjGrpType + 0x5000, 0x01, Localization.Messages.Unsigned16(), dwTimeout);
                        // The configured address is set to the address just read.
                        oEcT_OBJ3XXX.wConfigPhysAddr = oEcT_OBJ3XXX.wPhysAddr;
                        oEcT_OBJ3XXX.wMbxSupportedProtocols = 0;
                        oEcT_OBJ3XXX.byPortDescriptor = 0;
                        oEcT_OBJ3XXX.bDCSupport = false;
                        oEcT_OBJ3XXX.bSyncPulseActive = false;
                        oEcT_OBJ3XXX.dwDCSync0Period = 0;
                        oEcT_OBJ3XXX.dwDCSync1Period = 0;
                        oEcT_OBJ3XXX.bMailboxSupport = false;
                        oEcT_OBJ3XXX.bSlaveIsPresent = true;
                        data = oEcT_OBJ3XXX;
                    }
                    else
                    {
                        // Indices outside every handled range return here with data still null.
                        return ErrorNotFound;
                    }
                    break;
            }

            return 0u;
        }

        /// <summary>
        /// Forwards to DoCoeSdoUpload, so reads by slave id use the same routing as the adapter's
        /// own reads.
        /// </summary>
        public override ECError TransferSdo(uint dwSlaveId, ushort wObjGrpType, byte wObjSubIndex, byte[] pbyInData, uint dwInDataLen, out uint pdwOutDataLen, uint dwTimeout, uint wTimeoutSec)
        {
            return DoCoeSdoUpload(dwSlaveId, wObjGrpType, wObjSubIndex, pbyInData, dwInDataLen, out pdwOutDataLen, dwTimeout, wTimeoutSec);
        }

        /// <summary>
        /// One master write, to object 0x2002 subindex 0x0E, becomes a rescan request. The single
        /// byte 0xFF goes to 0xF200:0x10 instead of the caller's data. Any other write is forwarded
        /// to DoCoeSdoDownload.
        /// </summary>
        public override ECError WriteSdoSegment(uint dwSlaveId, ushort wObjGrpType, byte wObjSubIndex, byte[] pbyInData, uint dwInDataLen, uint dwTimeout, uint wTimeoutSec)
        {
            if (dwSlaveId == CEcMasterDotNet.s_MASTER_SLAVE_ID && wObjGrpType == 0x2002 && wObjSubIndex == 0x0E)
            {
                // Clearing first means the next TryDoBusScan starts over and the next 0xF000 read
                // can request a scan from Idle.
                ClearBusScanResult();

                return DownloadValue(0xF200, 0x10, (byte)0xFF, dwTimeout);
            }

            return DoCoeSdoDownload(dwSlaveId, wObjGrpType, wObjSubIndex, pbyInData, dwInDataLen, dwTimeout, wTimeoutSec);
        }

        /// <summary>
        /// In remote-access mode the slave id goes straight to the wrapper. Otherwise the id is
        /// mapped to a station address through the scanned list, while the master id maps to
        /// address 0 without consulting it. As a result, UploadValue's master reads never start a
        /// scan from here.
        /// </summary>
        private ECError DoCoeSdoUpload(uint dwSlaveId, ushort wObjGrpType, byte wObjSubIndex, byte[] pbyInData, uint dwInDataLen, out uint pdwOutDataLen, uint dwTimeout, uint wTimeoutSec)
        {
            if (_useEmbeddedGateway)
            {
                return _master.CoeSdoUpload(dwSlaveId, wObjGrpType, wObjSubIndex, pbyInData, dwInDataLen, out pdwOutDataLen, dwTimeout, wTimeoutSec);
            }

            // Set before the early return, so the out value is defined when the slave is not
            // found.
            pdwOutDataLen = 0;

            ushort wStationAddress = 0;

            if (dwSlaveId != CEcMasterDotNet.s_MASTER_SLAVE_ID)
            {
                // An unknown slave id fails here with ErrorNotFound, and this lookup may itself
                // run a scan first.
                ECError result = GetSlaveCount(dwSlaveId, out wStationAddress);
                if (result != 0u)
                {
                    return result;
                }
            }

            return _master.MbxGatewayCoeSdoUpload(wStationAddress, wObjGrpType, wObjSubIndex, pbyInData, dwInDataLen, out pdwOutDataLen, dwTimeout, wTimeoutSec);
        }

        /// <summary>
        /// Routes writes the same way DoCoeSdoUpload routes reads: the wrapper directly in
        /// remote-access mode, otherwise the gateway with station address 0 for the master.
        /// </summary>
        private ECError DoCoeSdoDownload(uint dwSlaveId, ushort wObjGrpType, byte wObjSubIndex, byte[] pbyInData, uint dwInDataLen, uint dwTimeout, uint wTimeoutSec)
        {
            if (_useEmbeddedGateway)
            {
                return _master.CoeSdoDownload(dwSlaveId, wObjGrpType, wObjSubIndex, pbyInData, dwInDataLen, dwTimeout, wTimeoutSec);
            }

            ushort wStationAddress = 0;

            if (dwSlaveId != CEcMasterDotNet.s_MASTER_SLAVE_ID)
            {
                ECError result = GetSlaveCount(dwSlaveId, out wStationAddress);
                if (result != 0u)
                {
                    return result;
                }
            }

            return _master.MbxGatewayCoeSdoDownload(wStationAddress, wObjGrpType, wObjSubIndex, pbyInData, dwInDataLen, dwTimeout, wTimeoutSec);
        }

        /// <summary>
        /// Spreads input bits 4 to 7 over a 16-bit value. Each set input bit marks the same
        /// position in the low byte and position 1, 3, 5 or 7 in the high byte. Input bits 0 to 3
        /// are ignored.
        /// </summary>
        private UInt16 ConvertPdoBitsToPortReady(Byte wDLStatus)
        {
            byte wPortReady_Word1 = 0;
            byte wPortReady_Word2 = 0;

            if (EcTypeConverter.GetBit(wDLStatus, 4))
            {
                EcTypeConverter.SetBits(ref wPortReady_Word1, 4, true);
                EcTypeConverter.SetBits(ref wPortReady_Word2, 1, true);
            }
            if (EcTypeConverter.GetBit(wDLStatus, 5))
            {
                EcTypeConverter.SetBits(ref wPortReady_Word1, 5, true);
                EcTypeConverter.SetBits(ref wPortReady_Word2, 3, true);
            }
            if (EcTypeConverter.GetBit(wDLStatus, 6))
            {
                EcTypeConverter.SetBits(ref wPortReady_Word1, 6, true);
                EcTypeConverter.SetBits(ref wPortReady_Word2, 5, true);
            }
            if (EcTypeConverter.GetBit(wDLStatus, 7))
            {
                EcTypeConverter.SetBits(ref wPortReady_Word1, 7, true);
                EcTypeConverter.SetBits(ref wPortReady_Word2, 7, true);
            }

            // The high byte is shifted up and joined with the low byte; for example, a low byte of
            // 0x10 and a high byte of 0x02 give 0x0210.
            UInt16 wPortReady = (UInt16)((wPortReady_Word2 << 8) | wPortReady_Word1);

            return wPortReady;
        }

        /// <summary>
        /// Reads one master object entry as the type named by strDataType and returns it boxed. If
        /// the read fails or returns the wrong length, it returns the type's default: zero, or the
        /// None text for strings. Errors are only logged, so callers cannot tell a failed read from
        /// a real zero. The cast at each call site must match the requested type.
        /// </summary>
        private object UploadValue(int wIndex, int wSubIndex, string strDataType, uint? dwTimeout = null)
        {
            object oData = null;

            int dwSize = 0;

            // Buffer size and fallback value by type: 4, 2, 1 or 128 bytes. A type string that
            // matches none leaves a zero-length buffer and a null result, which ends in
            // ErrorNotFound.
            if (strDataType.Equals(Localization.Messages.Unsigned32()))
            {
                dwSize = sizeof(UInt32);
                oData = (UInt32)0;
            }
            if (strDataType.Equals(Localization.Messages.Unsigned16()))
            {
                dwSize = sizeof(UInt16);
                oData = (UInt16)0;
            }
            if (strDataType.Equals(Localization.Messages.Unsigned8()))
            {
                dwSize = sizeof(Byte);
                oData = (Byte)0;
            }
            if (strDataType.Equals(Localization.Messages.VisibleString128()))
            {
                dwSize = 128;
                oData = Localization.Messages.None();
            }

            byte[] abyMbxData = new byte[dwSize];

            uint dwAbsSizeRead;

            // Always addresses the master id. A null dwTimeout falls back to the default master
            // unit mailbox timeout.
            ECError dwResult = DoCoeSdoUpload(CEcMasterDotNet.s_MASTER_SLAVE_ID,
                (ushort)wIndex,
                (byte)wSubIndex,
                abyMbxData,
                (uint)abyMbxData.Length,
                out dwAbsSizeRead,
                dwTimeout.HasValue ? dwTimeout.Value : SeldaLor.EcDefaultSettings.MasterUnitMailboxTimeout,
                0);

            if (dwResult == 0u)
            {
                if (strDataType.Equals(Localization.Messages.VisibleString128()))
                {
                    // Strings are decoded from however many bytes were read, with no length check.
                    oData = DecodeText(abyMbxData, 0, (int)dwAbsSizeRead);
                }
                else if (strDataType.Equals(Localization.Messages.Unsigned32()) && dwAbsSizeRead == dwSize)
                {
                    oData = BitConverter.ToUInt32(abyMbxData, 0);
                }
                else if (strDataType.Equals(Localization.Messages.Unsigned16()) && dwAbsSizeRead == dwSize)
                {
                    oData = BitConverter.ToUInt16(abyMbxData, 0);
                }
                else if (strDataType.Equals(Localization.Messages.Unsigned8()) && dwAbsSizeRead == dwSize)
                {
                    oData = abyMbxData[0];
                }
                else
                {
                    dwResult = ErrorNotFound;
                }
            }

            // Logs index, subindex, type, error and byte count, unless the 0xF040 probe has
            // silenced logging.
            if (dwResult != 0u && !_suppressUploadLog)
            {
                LogManager.GlobalLogger.LogDebug(string.Format(Localization.Messages.LogNotUploading(), new object[]
                {
                    wIndex,
                    wSubIndex,
                    strDataType,
                    dwResult,
                    dwAbsSizeRead
                }));
            }
            return oData;
        }

        /// <summary>
        /// Serializes oData by its runtime type, so the boxed type decides the byte count: a uint
        /// sends 4 bytes, a ushort 2, a byte 1, a string its UTF-8 bytes. Other types return
        /// ErrorInvalidParameter without a transfer. A failed transfer is logged and its code
        /// returned.
        /// </summary>
        private ECError DownloadValue(int wIndex, int wSubIndex, object oData, uint? dwTimeout = null)
        {
            byte[] abyMbxData;

            if (oData is UInt32)
            {
                abyMbxData = BitConverter.GetBytes((UInt32)oData);
            }
            else if (oData is UInt16)
            {
                abyMbxData = BitConverter.GetBytes((UInt16)oData);
            }
            else if (oData is Byte)
            {
                abyMbxData = new Byte[] { (Byte)oData };
            }
            else if (oData is string)
            {
                abyMbxData = System.Text.Encoding.UTF8.GetBytes((string)oData);
            }
            else
            {
                return ErrorInvalidParameter;
            }

            ECError dwResult = DoCoeSdoDownload(
                CEcMasterDotNet.s_MASTER_SLAVE_ID,
                (ushort)wIndex,
                (byte)wSubIndex,
                abyMbxData,
                (uint)(abyMbxData.Length),
                dwTimeout.HasValue ? dwTimeout.Value : SeldaLor.EcDefaultSettings.MasterUnitMailboxTimeout,
                0);

            if (dwResult != 0u)
            {
                LogManager.GlobalLogger.LogDebug(string.Format(Localization.Messages.LogNotDownloading(), new object[]
                {
                    wIndex,
                    wSubIndex,
                    oData,
                    dwResult
                }
                ));
            }

            return dwResult;
        }

        /// <summary>
        /// Reads 0xA000+n through ReadObject and returns its AL status and control. For example, n
        /// = 5 reads 0xA005, while n = 0x1000 gives 0xB000, which ReadObject rejects, so the result
        /// is ErrorNotFound.
        /// </summary>
        public override ECError GetSlaveAddresses(uint dwSlaveId, out UInt16 pwDevStatus, out UInt16 pwDevControl)
        {
            pwDevStatus = 0;
            pwDevControl = 0;

            DN_EC_T_OBJAXXX oEcT_OBJAXXX = GetObjectOrNull((ushort)(0xA000 + dwSlaveId)) as DN_EC_T_OBJAXXX;

            if (oEcT_OBJAXXX == null)
            {
                return ErrorNotFound;
            }

            pwDevStatus = oEcT_OBJAXXX.wALStatus;
            pwDevControl = oEcT_OBJAXXX.wALControl;

            return 0u;
        }

        /// <summary>
        /// Writes wDevControl as 2 bytes to subindex 2 of 0xA000+n, the entry ReadObject reads back
        /// as wALControl. dwTimeout is used as the mailbox timeout.
        /// </summary>
        public override ECError SetSlaveTimeout(uint dwSlaveId, UInt16 wDevControl, uint dwTimeout)
        {
            return DownloadValue((int)(0xA000 + dwSlaveId), 2, wDevControl, dwTimeout);
        }

        /// <summary>
        /// ReadObject fills 0x2001 with a fixed descriptor in OP, so this returns OP unless that
        /// read fails.
        /// </summary>
        public override DN_EC_T_STATE GetState()
        {
            DN_EC_T_COE_OBJ2001_DESC oEcT_COE_OBJ2001_DESC = GetObjectOrNull(0x2001) as DN_EC_T_COE_OBJ2001_DESC;
            if (oEcT_COE_OBJ2001_DESC == null)
            {
                return DN_EC_T_STATE.UNKNOWN;
            }
            return oEcT_COE_OBJ2001_DESC.masterState;
        }

        /// <summary>
        /// State requests are refused without any transfer.
        /// </summary>
        public override ECError RequestState(uint dwSlaveId, DN_EC_T_STATE eSlaveState)
        {
            return ErrorNotSupported;
        }

        public override ECError WriteMailbox(byte wObjGrpType, uint dwSlaveSourceId, byte[] pbyOutBufSlaveData, UInt16 wOutBufSlaveDataMaxSize, uint dwTimeout)
        {
            return ErrorNotSupported;
        }

        /// <summary>
        /// In remote-access mode the wrapper supplies the statistics. Otherwise only the AL status
        /// code is read, from subindex 3 of 0xA000+n, and every counter is zero. Success is
        /// returned even when that read fails, leaving the code at 0.
        /// </summary>
        public override ECError GetSlaveStatistics(uint dwSlaveId, out DN_EC_T_SLVSTATISTICS_DESC pSlvStatistics)
        {
            if (_useEmbeddedGateway)
            {
                return _master.GetSlvStatistics(dwSlaveId, out pSlvStatistics);
            }

            pSlvStatistics = new DN_EC_T_SLVSTATISTICS_DESC();
            pSlvStatistics.abyInvalidFrameCnt = new byte[4];
            pSlvStatistics.abyRxErrorCnt = new byte[4];
            pSlvStatistics.abyFwdRxErrorCnt = new byte[4];
            pSlvStatistics.byProcessingUnitErrorCnt = 0;
            pSlvStatistics.byPdiErrorCnt = 0;
            pSlvStatistics.wAlStatusCode = (UInt16)UploadValue((int)(0xA000 + dwSlaveId), 3, Localization.Messages.Unsigned16());
            pSlvStatistics.abyLostLinkCnt = new byte[4];

            return 0u;
        }

        /// <summary>
        /// Flags come from subindex 14 and four values from subindices 10 to 13 of 0xA000+n, each
        /// read with the default timeout. Failed reads become 0 and the call still reports success.
        /// </summary>
        public override ECError GetSlaveExtendedInfo(uint dwSlaveId, out EcSlaveInfoDesc pStatistics)
        {
            pStatistics = new EcSlaveInfoDesc();

            pStatistics.Flags = (uint)UploadValue((int)(0xA000 + dwSlaveId), 14, Localization.Messages.Unsigned32());

            pStatistics.Values = new UInt32[]
            {
                (uint)UploadValue((int)(0xA000 + dwSlaveId), 10, Localization.Messages.Unsigned32()),
                (uint)UploadValue((int)(0xA000 + dwSlaveId), 11, Localization.Messages.Unsigned32()),
                (uint)UploadValue((int)(0xA000 + dwSlaveId), 12, Localization.Messages.Unsigned32()),
                (uint)UploadValue((int)(0xA000 + dwSlaveId), 13, Localization.Messages.Unsigned32()),
            };

            return 0u;
        }

        public override ECError WriteSlaveDataFast(bool fOutPdo, UInt16 wPdoLenInBit, ushort wPdoOffsInBits, byte[] aPdoStructDesc, UInt16 wPdoStrDescSize, uint dwSlaveId)
        {
            return ErrorNotSupported;
        }

        /// <summary>
        /// Fixed zero counts and result; nothing is read from the device.
        /// </summary>
        public override ECError GetStatusNotification(out DN_EC_T_SB_STATUS_NTFY_DESC pSBStatus)
        {
            pSBStatus = new DN_EC_T_SB_STATUS_NTFY_DESC();
            pSBStatus.dwSlaveCount = 0;
            pSBStatus.dwResultCode = 0;

            return 0u;
        }

        /// <summary>
        /// Maps a station address back to the slave index from the scan. An unknown address returns
        /// 0, the same value as slave index 0.
        /// </summary>
        public override uint GetSlaveStateCode(ushort wStationAddress)
        {
            TryDoBusScan();

            SlaveRecord oSlaveRecord = m_aoCoeSlaveIds.FirstOrDefault(w => w.StationAddress == wStationAddress);

            if (oSlaveRecord == null)
            {
                return 0u;
            }

            return oSlaveRecord.SlaveIndex;
        }

        /// <summary>
        /// Maps a slave index to its station address, scanning first if needed. DoCoeSdoUpload and
        /// DoCoeSdoDownload depend on it for gateway routing. If several entries match, the first
        /// one wins.
        /// </summary>
        public override ECError GetSlaveCount(uint dwSlaveId, out ushort wStationAddress)
        {
            TryDoBusScan();

            wStationAddress = 0;

            SlaveRecord oCoeSlaveId = m_aoCoeSlaveIds.FirstOrDefault(w => w.SlaveIndex == dwSlaveId);

            if (oCoeSlaveId == null)
            {
                return ErrorNotFound;
            }

            wStationAddress = oCoeSlaveId.StationAddress;

            return 0u;
        }

        /// <summary>
        /// With fUseStationAddress the address is matched directly. Otherwise wSlaveAddr is
        /// compared with the 16-bit negation of the slave index, so index 3 is found by 65533 and
        /// index 0 by 0.
        /// </summary>
        public override ECError GetBusSlaveInfo(bool fUseStationAddress, ushort wSlaveAddr, out DN_EC_T_BUS_SLAVE_INFO pSlaveInfo)
        {
            pSlaveInfo = null;

            TryDoBusScan();

            SlaveRecord oCoeSlaveId = m_aoCoeSlaveIds.FirstOrDefault(w =>
                fUseStationAddress
                ? w.StationAddress == wSlaveAddr
                : w.NegatedSlaveIndex() == wSlaveAddr);

            if (oCoeSlaveId == null)
            {
                return ErrorNotFound;
            }

            DN_EC_T_BUS_SLAVE_INFO oBusSlaveInfo = new DN_EC_T_BUS_SLAVE_INFO();

            oBusSlaveInfo.wStationAddress = oCoeSlaveId.StationAddress;
            oBusSlaveInfo.dwSlaveId = oCoeSlaveId.SlaveIndex;

            pSlaveInfo = oBusSlaveInfo;

            return 0u;
        }

        /// <summary>
        /// Reports the number of slaves from the last scan, not a counter read from the device.
        /// </summary>
        public override uint GetCycleCounter()
        {
            TryDoBusScan();

            return (uint)m_aoCoeSlaveIds.Count;
        }

        /// <summary>
        /// Returns the same slave count as GetCycleCounter.
        /// </summary>
        public override uint GetWorkingCounter()
        {
            TryDoBusScan();

            return (uint)m_aoCoeSlaveIds.Count;
        }

        /// <summary>
        /// Returns success with zero; nothing is read from the device.
        /// </summary>
        public override ECError GetSlaveAlStatus(bool fUseStationAddress, ushort wRequestedAddress, out ushort pwSlaveAddress)
        {
            pwSlaveAddress = 0;

            return 0u;
        }

        /// <summary>
        /// Returns success with zero; nothing is read from the device.
        /// </summary>
        public override ECError GetSlaveAlStatusCode(bool fUseStationAddress, ushort wSlaveAddress, out ushort pwAddressAndBitMask)
        {
            pwAddressAndBitMask = 0;

            return 0u;
        }

        /// <summary>
        /// Text for the scan state log line; any value not listed, including Idle, maps to the idle
        /// text.
        /// </summary>
        private static string GetScanPhaseText(ScanPhase ePhase)
        {
            switch (ePhase)
            {
                case ScanPhase.Operational:
                    return Localization.Messages.PhaseOperationalText();
                case ScanPhase.Waiting:
                    return Localization.Messages.PhaseWaitingText();
                case ScanPhase.Pending:
                    return Localization.Messages.PhasePendingText();
                case ScanPhase.Failed:
                    return Localization.Messages.PhaseFailedText();
                default:
                    return Localization.Messages.PhaseIdleText();
            }
        }

        /// <summary>
        /// Text for the mode log line; any value not listed, including Unknown, maps to the unknown
        /// text.
        /// </summary>
        private static string GetBusModeText(BusMode eMode)
        {
            switch (eMode)
            {
                case BusMode.Primary:
                    return Localization.Messages.BusModePrimaryText();
                case BusMode.Secondary:
                    return Localization.Messages.BusModeSecondaryText();
                default:
                    return Localization.Messages.BusModeUnknownText();
            }
        }

        /// <summary>
        /// One scan result: the loop position used as slave index, and the fixed station address
        /// read from 0x8000 plus that index.
        /// </summary>
        public class SlaveRecord
        {
            public UInt16 SlaveIndex;

            public UInt16 StationAddress;

            [System.Runtime.CompilerServices.SpecialName]
            public UInt16 NegatedSlaveIndex()
            {
                // Unsigned wrap-around: 0 minus 3 cast to UInt16 is 65533, and 0 stays 0.
                return (UInt16)(0 - SlaveIndex);
            }
        }

        /// <summary>
        /// Unknown is the default value, which _eMasterMode holds until a scan detects a protocol.
        /// </summary>
        private enum BusMode
        {
            Unknown,
            Primary,
            Secondary
        }

        /// <summary>
        /// Idle is the default value and the state ClearBusScanResult returns to.
        /// </summary>
        private enum ScanPhase
        {
            Idle,
            Operational,
            Waiting,
            Pending,
            Failed
        }
    }
}
