// Stand-in for CEcMasterDotNet, the master object of the .NET wrapper of the native EtherCAT master.
// It drives the in-memory bus of EcBus: init, configuration (ENI data or generated from the bus), bus
// scan, master and slave states, slave information and statistics (the ESC error counters), the
// slaves' process variables of the ENI, CoE object dictionaries, ESC registers, EEPROM, the master's
// own objects and the process image; it measures the time of its own job calls. A remote master
// (RAS) whose address names this machine is the in-memory bus, run as the local master; services
// that need a real network, another remote master or the native tools (mailbox gateway, monitor
// status, DAQ, AoE, FoE, SoE, EoE, error injection) answer EC_E_NOTSUPPORTED; a monitor (inspector)
// runs on the bus as the master does. A live packet capture writes the frames the master exchanges
// with the in-memory bus to a pcap file; the backtrace writes the last of them; a pcap file is
// replayed frame by frame, one per job cycle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace EcWrapperDotNet
{
    public class CEcMasterDotNet : CEcWrapperDotNet, IDisposable
    {
        public delegate void EcNotificationHandler(DN_NotifyType type, DN_NotifyCode code, object data, string[] descriptions);
        public delegate void RasNotificationHandler(DN_NotifyType type, DN_RasNotifyCode code, object data, string[] descriptions);
        public delegate void PerfNotificationHandler(string name, uint numOfCalls);
        public delegate void DbgMsgNotificationHandler(DN_EC_LOG_TYPE type, DN_EC_LOG_LEVEL level, string message);
        public delegate void TranslateNotificationHandler(uint code, ref string text);

        public event EcNotificationHandler OnEcNotification;
        public event RasNotificationHandler OnRasNotification;
        public event PerfNotificationHandler OnPerfNotification;
        public event DbgMsgNotificationHandler OnDbgMsgNotification;
        public event TranslateNotificationHandler OnTranslateNotification;

        private class CfgSlave
        {
            public string Name;
            public ushort StationAddress;
            public uint VendorId;
            public uint ProductCode;
            public uint RevisionNo;
            public ushort PrevStationAddress;
            public ushort PrevPort;
            public List<EniVariable> Inputs = new List<EniVariable>();
            public List<EniVariable> Outputs = new List<EniVariable>();
        }

        /// <summary>The time measurement of one kind of job call, in Stopwatch ticks.</summary>
        private class PerfMeas
        {
            public string Name;
            public ulong Count;
            public ulong Current;
            public ulong Min;
            public ulong Max;
            public ulong Sum;
            public uint[] Bins;
        }

        private class MbxTfer
        {
            public byte[] Data = new byte[0];
        }

        private bool m_initialized;
        private DN_EC_T_INIT_MASTER_PARMS m_parms;
        private DN_EC_T_STATE m_state = DN_EC_T_STATE.eEcatState_UNKNOWN;
        private List<CfgSlave> m_config;
        private byte[] m_configData;
        private uint m_inputSize;
        private uint m_outputSize;
        private List<CfgSlave> m_pendingConfig;
        private readonly List<ushort> m_excluded = new List<ushort>();
        private List<EcBusSlave> m_busSlaves = new List<EcBusSlave>();
        private DN_EC_T_SB_STATUS_NTFY_DESC m_scanStatus;
        private DN_EC_T_REGISTERRESULTS m_client;
        private uint m_nextClientId = 1;
        private readonly Dictionary<DN_NotifyCode, uint> m_throttle = new Dictionary<DN_NotifyCode, uint>();
        private readonly Dictionary<DN_NotifyCode, DateTime> m_lastNotified = new Dictionary<DN_NotifyCode, DateTime>();
        private readonly Dictionary<IntPtr, MbxTfer> m_mbxTfers = new Dictionary<IntPtr, MbxTfer>();
        private int m_nextMbxTfer;
        private FileStream m_capture;
        private DN_EC_T_PACKETCAPTURE_PARMS m_captureParms;
        private uint m_capturedFrames;
        private byte m_frameIndex;
        /// <summary>The last frames exchanged with the bus, as pcap records, for the backtrace.</summary>
        private readonly Queue<byte[]> m_backtrace = new Queue<byte[]>();
        private const int BacktraceFrames = 1000;
        /// <summary>The records of the pcap file being replayed; null when none is open.</summary>
        private List<byte[]> m_replayFrames;
        private int m_replayNext;
        private ulong m_replayFileSize;
        private ulong m_replayBytes;
        /// <summary>The measured kinds of job calls, in the order of their first call.</summary>
        private readonly List<PerfMeas> m_perfMeas = new List<PerfMeas>();

        #region Init and wrapper services

        /// <summary>
        /// A remote master is up when its address names this machine (a loopback address or one of
        /// this machine's own): that is the in-memory bus. No other address is reachable.
        /// </summary>
        public static bool IsRemoteServerUp(byte[] ipAddress, ushort port)
        {
            if (ipAddress == null || (ipAddress.Length != 4 && ipAddress.Length != 16))
            {
                return false;
            }
            IPAddress address = new IPAddress(ipAddress);
            return IPAddress.IsLoopback(address) || NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Any(a => a.Address.Equals(address));
        }

        public ECError Init(uint dwInstance, DN_EC_T_INIT_MASTER_PARMS pMasterParms, DN_EC_T_INITRASPARAMS pRasParms, DN_EC_T_INIT_MBXGATEWAY_PARMS pMbxGatewayParms, bool bStartTimingTask)
        {
            return Init(dwInstance, pMasterParms, pRasParms, pMbxGatewayParms, false, null, null, null, bStartTimingTask);
        }

        /// <summary>
        /// Without any parameters only the wrapper services (error texts, string conversion) are
        /// set up; with master parameters, or remote (RAS) parameters naming this machine, the
        /// master runs on the in-memory bus.
        /// </summary>
        public ECError Init(uint dwInstance, DN_EC_T_INIT_MASTER_PARMS pMasterParms, DN_EC_T_INITRASPARAMS pRasParms, DN_EC_T_INIT_MBXGATEWAY_PARMS pMbxGatewayParms,
            bool bIoApiAsyncMode, DN_EC_T_SIMULATOR_INIT_PARMS pSimulatorParms, DN_EC_T_MONITOR_INIT_PARMS pMonitorParms, DN_EC_T_DAQ_INIT_PARMS pDaqParms, bool bStartTimingTask)
        {
            if (m_initialized)
            {
                return ECError.EC_E_INVALIDSTATE;
            }
            if (pRasParms != null && pMasterParms == null && IsRemoteServerUp(pRasParms.abyIpAddr, pRasParms.wPort))
            {
                // the remote master on this machine is the in-memory bus, run as the local one
                pMasterParms = new DN_EC_T_INIT_MASTER_PARMS { dwSignature = s_ATECAT_SIGNATURE };
                pRasParms = null;
            }
            if (pRasParms != null || pMbxGatewayParms != null || pSimulatorParms != null || pDaqParms != null)
            {
                return ECError.EC_E_NOTSUPPORTED;
            }
            if (pMonitorParms != null && pMasterParms == null)
            {
                // a monitor watches the in-memory bus (or replays a pcap file) as the master would run it
                pMasterParms = new DN_EC_T_INIT_MASTER_PARMS { dwSignature = s_ATECAT_SIGNATURE, dwBusCycleTimeUsec = pMonitorParms.dwBusCycleTimeUsec, oLinkParms = pMonitorParms.oLinkParms };
            }
            if (pMasterParms != null)
            {
                if (pMasterParms.dwSignature != s_ATECAT_SIGNATURE)
                {
                    return ECError.EC_E_INVALIDPARM;
                }
                DN_EC_T_LINK_PARMS link = pMasterParms.oLinkParms;
                if (link != null && link.oSimulator != null && link.oSimulator.szEniFilename != null && File.Exists(link.oSimulator.szEniFilename))
                {
                    try
                    {
                        EcBus.Load(link.oSimulator.szEniFilename);
                    }
                    catch (Exception ex) when (ex is System.Xml.XmlException || ex is FormatException || ex is OverflowException)
                    {
                        return ECError.EC_E_INVALIDPARM;
                    }
                }
                m_state = DN_EC_T_STATE.eEcatState_INIT;
            }
            m_parms = pMasterParms;
            m_initialized = true;
            return ECError.EC_E_NOERROR;
        }

        public ECError Deinit()
        {
            if (!m_initialized)
            {
                return ECError.EC_E_INVALIDSTATE;
            }
            UnregisterClient();
            StopLivePacketCapture();
            m_initialized = false;
            m_parms = null;
            m_config = null;
            m_perfMeas.Clear();
            m_busSlaves = new List<EcBusSlave>();
            m_scanStatus = null;
            m_state = DN_EC_T_STATE.eEcatState_UNKNOWN;
            return ECError.EC_E_NOERROR;
        }

        public void Dispose()
        {
            if (m_initialized)
            {
                Deinit();
            }
            OnEcNotification = null;
            OnRasNotification = null;
            OnPerfNotification = null;
            OnDbgMsgNotification = null;
            OnTranslateNotification = null;
        }

        public ECError GetVersion(out uint pdwVersion, out uint pdwRevision)
        {
            pdwVersion = s_EC_VERSION;
            pdwRevision = 0;
            return ECError.EC_E_NOERROR;
        }

        public ECError GetMasterInfo(out DN_EC_T_MASTER_INFO pMasterInfo)
        {
            pMasterInfo = new DN_EC_T_MASTER_INFO { dwMasterVersion = s_EC_VERSION };
            return ECError.EC_E_NOERROR;
        }

        /// <summary>The EC_E_ name of the code, or the code in hexadecimal when it has none.</summary>
        public string GetErrorText(ECError dwErrorCode)
        {
            string name = Enum.GetNames(typeof(ECError)).FirstOrDefault(n => n.StartsWith("EC_E_") && (ECError)Enum.Parse(typeof(ECError), n) == dwErrorCode);
            return name ?? string.Format("0x{0:X8}", (uint)dwErrorCode);
        }

        /// <summary>A zero-terminated string of at most nMaxLength bytes from nOffset.</summary>
        public string ConvertMasterStringFromBytes(byte[] abyData, int nOffset, int nMaxLength)
        {
            if (abyData == null || nOffset >= abyData.Length)
            {
                return string.Empty;
            }
            int length = Math.Min(nMaxLength, abyData.Length - nOffset);
            int end = Array.IndexOf(abyData, (byte)0, nOffset, length);
            return Encoding.UTF8.GetString(abyData, nOffset, (end < 0 ? nOffset + length : end) - nOffset);
        }

        public ECError ThrottleNotification(DN_NotifyCode code, uint dwThrottleTimeMs)
        {
            m_throttle[code] = dwThrottleTimeMs;
            return ECError.EC_E_NOERROR;
        }

        /// <summary>
        /// The stand-in reports no call counts (OnPerfNotification); its job measurements (PerfMeas*)
        /// follow the master's init parameters.
        /// </summary>
        public void EnablePerformanceMeasuring(bool bEnable)
        {
        }

        public ECError IoControl(uint dwCode, byte[] pbyInBuf, uint dwInBufSize, out byte[] pbyOutBuf, uint dwOutBufSize, out uint pdwNumOutData)
        {
            // Every control code is refused here, while the native master carries out the codes it
            // defines through this call.
            pbyOutBuf = null;
            pdwNumOutData = 0;
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError NotifyApp(uint dwCode, byte[] pbyInBuf, ushort wInBufSize, out byte[] pbyOutBuf, ushort wOutBufSize, out uint pdwNumOutData)
        {
            pbyOutBuf = null;
            pdwNumOutData = 0;
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError GetMemoryUsage(out uint pdwCurrentUsage, out uint pdwMaxUsage)
        {
            pdwCurrentUsage = 0;
            pdwMaxUsage = 0;
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError GetSrcMacAddress(out DN_ETHERNET_ADDRESS pMacAddress)
        {
            // This stub has no network adapter, so it gives null. The native master gives the MAC
            // address of the adapter it sends from.
            pMacAddress = null;
            return ECError.EC_E_NOTSUPPORTED;
        }

        #endregion

        #region Configuration

        public ECError ConfigureNetwork(DN_EC_T_CNF_TYPE eCnfType, Stream oStream)
        {
            byte[] data = null;
            if (oStream != null)
            {
                MemoryStream copy = new MemoryStream();
                oStream.CopyTo(copy);
                data = copy.ToArray();
            }
            return ConfigureNetwork(eCnfType, data, data == null ? 0u : (uint)data.Length);
        }

        /// <summary>
        /// ENI data gives the configured slaves; eCnfType_GenPreopENI configures the slaves the bus
        /// holds now, at their station addresses.
        /// </summary>
        public ECError ConfigureNetwork(DN_EC_T_CNF_TYPE eCnfType, byte[] pbyCnfData, uint dwCnfDataLen)
        {
            ECError result = ConfigLoad(eCnfType, pbyCnfData, dwCnfDataLen);
            return result != ECError.EC_E_NOERROR ? result : ConfigApply();
        }

        public ECError ConfigLoad(DN_EC_T_CNF_TYPE eCnfType, byte[] pbyCnfData, uint dwCnfDataLen)
        {
            ECError result = CheckMaster();
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            m_excluded.Clear();
            if (eCnfType == DN_EC_T_CNF_TYPE.eCnfType_GenPreopENI)
            {
                m_pendingConfig = EcBus.Reachable().Select(s => new CfgSlave
                {
                    Name = s.Name,
                    StationAddress = s.StationAddress,
                    VendorId = s.VendorId,
                    ProductCode = s.ProductCode,
                    RevisionNo = s.RevisionNo,
                    PrevStationAddress = s.Parent == null ? (ushort)0 : s.Parent.StationAddress,
                    PrevPort = (ushort)(s.Parent == null ? 0 : s.ParentPort)
                }).ToList();
                m_configData = Encoding.UTF8.GetBytes(string.Join(";", m_pendingConfig.Select(c => c.StationAddress + ":" + c.VendorId + ":" + c.ProductCode + ":" + c.RevisionNo)));
                m_inputSize = 0;
                m_outputSize = 0;
                return ECError.EC_E_NOERROR;
            }
            if (pbyCnfData == null || dwCnfDataLen > pbyCnfData.Length)
            {
                return ECError.EC_E_INVALIDPARM;
            }
            EniConfig eni;
            try
            {
                eni = EniConfig.Read(new MemoryStream(pbyCnfData, 0, (int)dwCnfDataLen));
            }
            catch (Exception ex) when (ex is System.Xml.XmlException || ex is FormatException || ex is OverflowException)
            {
                return ECError.EC_E_INVALIDPARM;
            }
            m_pendingConfig = eni.Slaves.Select(s => new CfgSlave
            {
                Name = s.Name,
                StationAddress = s.PhysAddr,
                VendorId = s.VendorId,
                ProductCode = s.ProductCode,
                RevisionNo = s.RevisionNo,
                PrevStationAddress = s.PrevPhysAddr,
                PrevPort = (ushort)(s.PrevPort ?? EEscPort.PORT_A),
                Inputs = s.Inputs,
                Outputs = s.Outputs
            }).ToList();
            m_configData = pbyCnfData.Take((int)dwCnfDataLen).ToArray();
            m_inputSize = eni.InputSize;
            m_outputSize = eni.OutputSize;
            return ECError.EC_E_NOERROR;
        }

        public ECError ConfigExcludeSlave(ushort wStationAddress)
        {
            if (m_pendingConfig == null)
            {
                return ECError.EC_E_INVALIDSTATE;
            }
            if (!m_pendingConfig.Any(c => c.StationAddress == wStationAddress))
            {
                return ECError.EC_E_NOTFOUND;
            }
            m_excluded.Add(wStationAddress);
            return ECError.EC_E_NOERROR;
        }

        public ECError ConfigApply()
        {
            if (m_pendingConfig == null)
            {
                return ECError.EC_E_INVALIDSTATE;
            }
            m_config = m_pendingConfig.Where(c => !m_excluded.Contains(c.StationAddress)).ToList();
            m_pendingConfig = null;
            return ECError.EC_E_NOERROR;
        }

        /// <summary>The scan of the stand-in reads the identity from the bus model, whatever SII property is named.</summary>
        public ECError SetBusCnfReadProp(DN_ESC_SII_REG eSiiReg, uint dwSize)
        {
            return CheckMaster();
        }

        /// <summary>The in-memory bus has no clocks to control; any mode is accepted.</summary>
        public ECError DcmConfigure(ref DN_EC_T_DCM_CONFIG pDcmConfig, uint dwInSyncTimeout)
        {
            return CheckMaster();
        }

        /// <summary>The stand-in runs no cyclic tasks of its own.</summary>
        public ECError GetCyclicConfigInfo(out DN_EC_T_CYC_CONFIG_DESC[] pCycConfig)
        {
            pCycConfig = new DN_EC_T_CYC_CONFIG_DESC[0];
            return CheckMaster();
        }

        #endregion

        #region Bus scan and topology

        /// <summary>
        /// Takes the slaves the bus holds now and compares them, position by position, with the
        /// configured ones.
        /// </summary>
        public ECError ScanBus(uint dwTimeout)
        {
            ECError result = CheckMaster();
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            m_busSlaves = EcBus.Reachable();
            CaptureFrame(7, 0, 0x0000, new byte[2], (ushort)m_busSlaves.Count);
            DN_EC_T_SB_MISMATCH_DESC mismatch = FindMismatch();
            result = mismatch == null ? ECError.EC_E_NOERROR : ECError.EC_E_BUSCONFIG_MISMATCH;
            m_scanStatus = new DN_EC_T_SB_STATUS_NTFY_DESC { dwResultCode = (uint)result, dwSlaveCount = (uint)m_busSlaves.Count };
            if (mismatch != null)
            {
                Notify(DN_NotifyCode.SlaveIdentificationMismatch, mismatch);
            }
            Notify(DN_NotifyCode.ScanBusStatus, m_scanStatus);
            return result;
        }

        public ECError RescueScan(uint dwTimeout)
        {
            return ScanBus(dwTimeout);
        }

        public ECError SelfTestScan(DN_EC_T_SELFTESTSCAN_PARMS pParms)
        {
            return ScanBus(pParms == null ? 0 : pParms.dwTimeout);
        }

        /// <summary>The in-memory bus has no bad connections to find.</summary>
        public ECError BadConnectionsDetect(bool bStart, uint dwTimeout)
        {
            return CheckMaster();
        }

        public ECError GetScanBusStatus(out DN_EC_T_SB_STATUS_NTFY_DESC pStatus)
        {
            pStatus = m_scanStatus ?? new DN_EC_T_SB_STATUS_NTFY_DESC { dwResultCode = unchecked((uint)ECError.EC_E_NOTREADY) };
            return CheckMaster();
        }

        public uint GetNumConnectedSlaves()
        {
            return (uint)m_busSlaves.Count;
        }

        public uint GetNumConfiguredSlaves()
        {
            return m_config == null ? 0u : (uint)m_config.Count;
        }

        /// <summary>The id of the slave at a station address; all ones when there is none.</summary>
        public uint GetSlaveId(ushort wStationAddress)
        {
            EcBusSlave slave = BusSlave(true, wStationAddress);
            if (slave != null)
            {
                return EcBus.IdOf(slave);
            }
            CfgSlave cfg = Configured(true, wStationAddress);
            return cfg != null ? CfgId(cfg) : uint.MaxValue;
        }

        public ECError GetSlaveFixedAddr(uint dwSlaveId, out ushort pwStationAddress)
        {
            pwStationAddress = 0;
            EcBusSlave slave = m_busSlaves.FirstOrDefault(s => EcBus.IdOf(s) == dwSlaveId);
            CfgSlave cfg = m_config == null ? null : m_config.FirstOrDefault(c => CfgId(c) == dwSlaveId);
            if (slave == null && cfg == null)
            {
                return ECError.EC_E_NOTFOUND;
            }
            pwStationAddress = slave != null ? slave.StationAddress : cfg.StationAddress;
            return ECError.EC_E_NOERROR;
        }

        public ECError GetSlaveInfo(bool bFixedAddressing, ushort wSlaveAddress, out DN_EC_T_GET_SLAVE_INFO pSlaveInfo)
        {
            pSlaveInfo = null;
            ECError result = CheckMaster();
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            EcBusSlave slave = BusSlave(bFixedAddressing, wSlaveAddress);
            if (slave != null)
            {
                CfgSlave cfg = Configured(true, slave.StationAddress);
                pSlaveInfo = new DN_EC_T_GET_SLAVE_INFO
                {
                    dwSlaveId = EcBus.IdOf(slave),
                    wPhysAddress = slave.StationAddress,
                    wCfgPhyAddress = cfg == null ? (ushort)0 : cfg.StationAddress,
                    aPortSlaveIds = slave.PortSlaveIds()
                };
                return ECError.EC_E_NOERROR;
            }
            CfgSlave absent = bFixedAddressing ? Configured(true, wSlaveAddress) : null;
            if (absent == null)
            {
                return ECError.EC_E_NOTFOUND;
            }
            pSlaveInfo = new DN_EC_T_GET_SLAVE_INFO
            {
                dwSlaveId = CfgId(absent),
                wCfgPhyAddress = absent.StationAddress,
                aPortSlaveIds = new uint[] { uint.MaxValue, uint.MaxValue, uint.MaxValue, uint.MaxValue }
            };
            return ECError.EC_E_NOERROR;
        }

        public ECError GetCfgSlaveInfo(bool bFixedAddressing, ushort wSlaveAddress, out DN_EC_T_CFG_SLAVE_INFO pSlaveInfo)
        {
            pSlaveInfo = null;
            ECError result = CheckMaster();
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            CfgSlave cfg = Configured(bFixedAddressing, wSlaveAddress);
            if (cfg == null)
            {
                return ECError.EC_E_NOTFOUND;
            }
            EcBusSlave slave = BusSlave(true, cfg.StationAddress);
            pSlaveInfo = new DN_EC_T_CFG_SLAVE_INFO
            {
                dwSlaveId = CfgId(cfg),
                abyDeviceName = cfg.Name,
                wStationAddress = cfg.StationAddress,
                byPortDescriptor = slave == null ? (byte)0 : slave.PortDescriptor,
                bIsPresent = slave != null,
                wPrevStationAddress = cfg.PrevStationAddress,
                wPrevPort = cfg.PrevPort
            };
            return ECError.EC_E_NOERROR;
        }

        public ECError GetBusSlaveInfo(bool bFixedAddressing, ushort wSlaveAddress, out DN_EC_T_BUS_SLAVE_INFO pSlaveInfo)
        {
            pSlaveInfo = null;
            ECError result = CheckMaster();
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            EcBusSlave slave = BusSlave(bFixedAddressing, wSlaveAddress);
            if (slave == null)
            {
                return ECError.EC_E_NOTFOUND;
            }
            pSlaveInfo = new DN_EC_T_BUS_SLAVE_INFO
            {
                dwSlaveId = EcBus.IdOf(slave),
                adwPortSlaveIds = slave.PortSlaveIds(),
                wDlStatus = slave.DlStatus(),
                byPortDescriptor = slave.PortDescriptor,
                wStationAddress = slave.StationAddress,
                wAliasAddress = slave.AliasAddress,
                wAutoIncAddress = (ushort)(0 - m_busSlaves.IndexOf(slave))
            };
            return ECError.EC_E_NOERROR;
        }

        public ECError GetSlaveInpVarInfoNumOf(bool bFixedAddressing, ushort wSlaveAddress, out ushort pwNumOf)
        {
            List<EniVariable> variables;
            ECError result = SlaveVariables(bFixedAddressing, wSlaveAddress, true, out variables);
            pwNumOf = (ushort)variables.Count;
            return result;
        }

        public ECError GetSlaveOutpVarInfoNumOf(bool bFixedAddressing, ushort wSlaveAddress, out ushort pwNumOf)
        {
            List<EniVariable> variables;
            ECError result = SlaveVariables(bFixedAddressing, wSlaveAddress, false, out variables);
            pwNumOf = (ushort)variables.Count;
            return result;
        }

        public ECError GetSlaveInpVarInfo(bool bFixedAddressing, ushort wSlaveAddress, ushort wNumOfVarsToRead, out DN_EC_T_PROCESS_VAR_INFO[] pVarInfos, out ushort pwReadEntries)
        {
            return VarInfos(bFixedAddressing, wSlaveAddress, true, wNumOfVarsToRead, VarInfo, out pVarInfos, out pwReadEntries);
        }

        public ECError GetSlaveOutpVarInfo(bool bFixedAddressing, ushort wSlaveAddress, ushort wNumOfVarsToRead, out DN_EC_T_PROCESS_VAR_INFO[] pVarInfos, out ushort pwReadEntries)
        {
            return VarInfos(bFixedAddressing, wSlaveAddress, false, wNumOfVarsToRead, VarInfo, out pVarInfos, out pwReadEntries);
        }

        public ECError GetSlaveInpVarInfoEx(bool bFixedAddressing, ushort wSlaveAddress, ushort wNumOfVarsToRead, out DN_EC_T_PROCESS_VAR_INFO_EX[] pVarInfos, out ushort pwReadEntries)
        {
            return VarInfos(bFixedAddressing, wSlaveAddress, true, wNumOfVarsToRead, VarInfoEx, out pVarInfos, out pwReadEntries);
        }

        public ECError GetSlaveOutpVarInfoEx(bool bFixedAddressing, ushort wSlaveAddress, ushort wNumOfVarsToRead, out DN_EC_T_PROCESS_VAR_INFO_EX[] pVarInfos, out ushort pwReadEntries)
        {
            return VarInfos(bFixedAddressing, wSlaveAddress, false, wNumOfVarsToRead, VarInfoEx, out pVarInfos, out pwReadEntries);
        }

        private static DN_EC_T_PROCESS_VAR_INFO VarInfo(EniVariable v, bool input)
        {
            return new DN_EC_T_PROCESS_VAR_INFO { szName = v.Name, wDataType = v.DataType, bIsInputData = input, nBitSize = v.BitSize, nBitOffs = v.BitOffs };
        }

        private static DN_EC_T_PROCESS_VAR_INFO_EX VarInfoEx(EniVariable v, bool input)
        {
            return new DN_EC_T_PROCESS_VAR_INFO_EX
            {
                szName = v.Name,
                wDataType = v.DataType,
                bIsInputData = input,
                nBitSize = v.BitSize,
                nBitOffs = v.BitOffs,
                wIndex = v.Index,
                wSubIndex = v.SubIndex,
                wPdoIndex = v.PdoIndex
            };
        }

        /// <summary>At most wNumOf of the slave's input (or output) variables, as info of the caller's kind.</summary>
        private ECError VarInfos<T>(bool bFixedAddressing, ushort wAddress, bool bInputs, ushort wNumOf, Func<EniVariable, bool, T> info, out T[] pVarInfos, out ushort pwReadEntries)
        {
            List<EniVariable> variables;
            ECError result = SlaveVariables(bFixedAddressing, wAddress, bInputs, out variables);
            pVarInfos = variables.Take(wNumOf).Select(v => info(v, bInputs)).ToArray();
            pwReadEntries = (ushort)pVarInfos.Length;
            return result;
        }

        public ECError PowerSlave(ushort wStationAddress, bool bPowerOn)
        {
            EcBusSlave slave = EcBus.Slaves.FirstOrDefault(s => s.StationAddress == wStationAddress);
            if (slave == null)
            {
                return ECError.EC_E_NOTFOUND;
            }
            slave.PoweredOn = bPowerOn;
            return ECError.EC_E_NOERROR;
        }

        /// <summary>Unplugs the cable at a port of a slave.</summary>
        public ECError DisconnectPort(ushort wStationAddress, byte byPort)
        {
            EcBusSlave slave = EcBus.Slaves.FirstOrDefault(s => s.StationAddress == wStationAddress);
            EcBusSlave cabled = slave == null ? null : byPort == 0 ? slave : slave.ChildAt((EEscPort)byPort);
            if (cabled == null)
            {
                return ECError.EC_E_NOTFOUND;
            }
            cabled.Connected = false;
            return ECError.EC_E_NOERROR;
        }

        /// <summary>Plugs a cable between two ports; one of them has to be a port A.</summary>
        public ECError ConnectPorts(ushort wStationAddressA, byte byPortA, ushort wStationAddressB, byte byPortB)
        {
            EcBusSlave slaveA = EcBus.Slaves.FirstOrDefault(s => s.StationAddress == wStationAddressA);
            EcBusSlave slaveB = EcBus.Slaves.FirstOrDefault(s => s.StationAddress == wStationAddressB);
            if (slaveA == null || slaveB == null)
            {
                return ECError.EC_E_NOTFOUND;
            }
            EcBusSlave child = byPortB == 0 ? slaveB : byPortA == 0 ? slaveA : null;
            if (child == null)
            {
                return ECError.EC_E_NOTSUPPORTED;
            }
            child.Parent = child == slaveB ? slaveA : slaveB;
            child.ParentPort = (EEscPort)(child == slaveB ? byPortA : byPortB);
            child.Connected = true;
            return ECError.EC_E_NOERROR;
        }

        public ECError SetErrorAtSlavePort(ushort wStationAddress, byte byPort, bool bActivate)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError SetErrorGenerationAtSlavePort(ushort wStationAddress, byte byPort, bool bActivate, uint dwFrames, uint dwFrameRate, uint dwTimeout)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError ResetErrorGenerationAtSlavePorts(ushort wStationAddress)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError SetLinkDownAtSlavePort(ushort wStationAddress, byte byPort, bool bActivate, uint dwTimeout)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError SetLinkDownGenerationAtSlavePort(ushort wStationAddress, byte byPort, uint dwLinkDownTime, uint dwLinkUpTime, uint dwRepeatCount)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError ResetLinkDownGenerationAtSlavePorts(ushort wStationAddress)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        #endregion

        #region States

        public DN_EC_T_STATE GetMasterState()
        {
            return m_state;
        }

        /// <summary>
        /// Leaving INIT needs a configuration and scans the bus when it was not scanned yet; the
        /// configured slaves on the bus take the new state.
        /// </summary>
        public ECError SetMasterState(uint dwTimeout, DN_EC_T_STATE eState)
        {
            ECError result = CheckMaster();
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            if (eState != DN_EC_T_STATE.eEcatState_INIT && m_config == null)
            {
                return ECError.EC_E_INVALIDSTATE;
            }
            if (m_scanStatus == null && eState != DN_EC_T_STATE.eEcatState_INIT)
            {
                ScanBus(dwTimeout);
            }
            // dwTimeout is never waited on: every slave takes the new state at once, so this call
            // never ends in a timeout. The native master waits up to dwTimeout for the bus to
            // reach the state and can fail with one.
            foreach (EcBusSlave slave in m_busSlaves)
            {
                if (eState == DN_EC_T_STATE.eEcatState_INIT || Configured(true, slave.StationAddress) != null)
                {
                    slave.AlState = (ushort)eState;
                    CaptureFrame(5, slave.StationAddress, 0x0120, BitConverter.GetBytes((ushort)eState), 1);
                }
            }
            DN_EC_T_STATE old = m_state;
            m_state = eState;
            if (old != eState)
            {
                Notify(DN_NotifyCode.STATECHANGED, new DN_EC_T_STATECHANGE { oldState = old, newState = eState });
            }
            return ECError.EC_E_NOERROR;
        }

        public ECError GetSlaveState(uint dwSlaveId, out ushort pwCurrState, out ushort pwReqState)
        {
            pwCurrState = 0;
            pwReqState = 0;
            EcBusSlave slave;
            ECError result = PresentSlave(dwSlaveId, out slave);
            if (result == ECError.EC_E_NOERROR)
            {
                pwCurrState = slave.AlState;
                // The requested state is given as the current one, so a transition never shows as
                // pending here. The native master reports the state it has asked for apart from
                // the state the slave has reached.
                pwReqState = slave.AlState;
            }
            return result;
        }

        public ECError SetSlaveState(uint dwSlaveId, ushort wNewState, uint dwTimeout)
        {
            EcBusSlave slave;
            ECError result = PresentSlave(dwSlaveId, out slave);
            if (result == ECError.EC_E_NOERROR && slave.AlState != wNewState)
            {
                slave.AlState = wNewState;
                Notify(DN_NotifyCode.SLAVE_STATECHANGED, new DN_EC_T_SLAVE_STATECHANGED_NTFY_DESC { SlaveProp = PropOf(slave), newState = (DN_EC_T_STATE)wNewState });
            }
            return result;
        }

        public ECError ForceSlvStatCollection()
        {
            return CheckMaster();
        }

        /// <summary>
        /// The slave's ESC error counters (registers 0x0300-0x0313: invalid-frame and RX-error
        /// counter of each port, forwarded RX errors, processing unit and PDI errors, lost links),
        /// read at the call.
        /// </summary>
        public ECError GetSlvStatistics(uint dwSlaveId, out DN_EC_T_SLVSTATISTICS_DESC pStatistics)
        {
            pStatistics = null;
            EcBusSlave slave;
            ECError result = PresentSlave(dwSlaveId, out slave);
            if (result == ECError.EC_E_NOERROR)
            {
                byte[] counters = slave.ReadRegisters(0x0300, 0x14);
                pStatistics = new DN_EC_T_SLVSTATISTICS_DESC
                {
                    abyInvalidFrameCnt = new[] { counters[0], counters[2], counters[4], counters[6] },
                    abyRxErrorCnt = new[] { counters[1], counters[3], counters[5], counters[7] },
                    abyFwdRxErrorCnt = counters.Skip(0x08).Take(4).ToArray(),
                    byProcessingUnitErrorCnt = counters[0x0C],
                    byPdiErrorCnt = counters[0x0D],
                    abyLostLinkCnt = counters.Skip(0x10).Take(4).ToArray(),
                    wAlStatusCode = slave.AlStatusCode,
                    qwReadTime = (ulong)DateTime.Now.Ticks
                };
            }
            return result;
        }

        #endregion

        #region Master object dictionary

        /// <summary>The master's own objects as the classes of the 0x2002 ... 0xF000 ranges.</summary>
        public ECError SdoUploadMasterOd(ushort wIndex, uint dwTimeout, out object pObject)
        {
            pObject = null;
            ECError result = CheckMaster();
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            List<CfgSlave> config = m_config ?? new List<CfgSlave>();
            int n = wIndex & 0x0FFF;
            switch (wIndex & 0xF000)
            {
                case 0x3000:
                    if (m_config != null ? n >= config.Count : n >= m_busSlaves.Count)
                    {
                        return ECError.EC_E_NOTFOUND;
                    }
                    pObject = SlaveObject(m_config != null ? config[n] : null, m_config != null ? BusSlave(true, config[n].StationAddress) : m_busSlaves[n]);
                    return ECError.EC_E_NOERROR;
                case 0x8000:
                    if (n >= config.Count)
                    {
                        return ECError.EC_E_NOTFOUND;
                    }
                    pObject = new DN_EC_T_OBJ8XXX
                    {
                        wFixedStationAddr = config[n].StationAddress,
                        szName = config[n].Name,
                        dwVendorID = config[n].VendorId,
                        dwProductCode = config[n].ProductCode,
                        dwRevision = config[n].RevisionNo
                    };
                    return ECError.EC_E_NOERROR;
                case 0x9000:
                case 0xA000:
                    if (n >= m_busSlaves.Count)
                    {
                        return ECError.EC_E_NOTFOUND;
                    }
                    EcBusSlave slave = m_busSlaves[n];
                    if ((wIndex & 0xF000) == 0xA000)
                    {
                        pObject = new DN_EC_T_OBJAXXX { wALStatus = slave.AlState, wALControl = slave.AlState };
                        return ECError.EC_E_NOERROR;
                    }
                    pObject = new DN_EC_T_OBJ9XXX
                    {
                        wFixedStationAddr = slave.StationAddress,
                        dwVendorID = slave.VendorId,
                        dwProductCode = slave.ProductCode,
                        dwRevision = slave.RevisionNo,
                        dwSerial = slave.SerialNo,
                        wDLStatus = slave.DlStatus()
                    };
                    return ECError.EC_E_NOERROR;
            }
            switch (wIndex)
            {
                case 0x2002:
                    pObject = new DN_EC_T_OBJ2002
                    {
                        dwCRC32ConfigCheckSum = Crc32(m_configData),
                        dwNumSlavesFound = (uint)m_busSlaves.Count,
                        dwNumCfgSlaves = (uint)config.Count,
                        dwNumMbxSlaves = (uint)m_busSlaves.Count(s => s.Objects.Count > 0)
                    };
                    return ECError.EC_E_NOERROR;
                case 0x2020:
                    pObject = new DN_EC_T_OBJ2020 { dwBusCycleTimeUsec = m_parms.dwBusCycleTimeUsec };
                    return ECError.EC_E_NOERROR;
                case 0x2200:
                    pObject = new DN_EC_T_OBJ2200();
                    return ECError.EC_E_NOERROR;
                case 0xF000:
                    pObject = new DN_EC_T_OBJF000 { dwGeneralCfg = (uint)config.Count, dwGeneralInfo = (uint)m_busSlaves.Count };
                    return ECError.EC_E_NOERROR;
            }
            return ECError.EC_E_NOTFOUND;
        }

        private DN_EC_T_OBJ3XXX SlaveObject(CfgSlave cfg, EcBusSlave slave)
        {
            ushort protocols = (ushort)(slave != null && slave.Objects.Count > 0 ? 4 : 0);
            // the ESC error counters (registers 0x0300-0x0313) of a present slave
            byte[] counters = slave != null ? slave.ReadRegisters(0x0300, 0x14) : new byte[0x14];
            return new DN_EC_T_OBJ3XXX
            {
                bEntryValid = true,
                dwVendorID = cfg != null ? cfg.VendorId : slave.VendorId,
                dwProductCode = cfg != null ? cfg.ProductCode : slave.ProductCode,
                dwRevisionNo = cfg != null ? cfg.RevisionNo : slave.RevisionNo,
                szDeviceName = cfg != null ? cfg.Name : slave.Name,
                wPhysAddr = slave != null ? slave.StationAddress : cfg.StationAddress,
                wConfigPhysAddr = cfg != null ? cfg.StationAddress : (ushort)0,
                byPortDescriptor = slave != null ? slave.PortDescriptor : (byte)0,
                wMbxSupportedProtocols = protocols,
                bMailboxSupport = protocols != 0,
                bSlaveIsPresent = slave != null,
                dwCurState = slave != null ? slave.AlState : 0u,
                dwReqState = slave != null ? slave.AlState : 0u,
                dwErrorCode = slave != null ? slave.AlStatusCode : 0u,
                wRxErrorCounter0 = BitConverter.ToUInt16(counters, 0),
                wRxErrorCounter1 = BitConverter.ToUInt16(counters, 2),
                wRxErrorCounter2 = BitConverter.ToUInt16(counters, 4),
                wRxErrorCounter3 = BitConverter.ToUInt16(counters, 6),
                byFwdRxErrorCounter0 = counters[0x08],
                byFwdRxErrorCounter1 = counters[0x09],
                byFwdRxErrorCounter2 = counters[0x0A],
                byFwdRxErrorCounter3 = counters[0x0B],
                byEcatProcUnitErrorCounter = counters[0x0C],
                byPDIErrorCounter = counters[0x0D],
                byLostLinkCounter0 = counters[0x10],
                byLostLinkCounter1 = counters[0x11],
                byLostLinkCounter2 = counters[0x12],
                byLostLinkCounter3 = counters[0x13]
            };
        }

        /// <summary>Objects 0x1008 (name), 0x100A (version) and 0x2001 (state) of the master as mailbox bytes.</summary>
        private byte[] MasterObjectBytes(ushort wIndex)
        {
            switch (wIndex)
            {
                case 0x1008:
                    return Encoding.UTF8.GetBytes(typeof(CEcMasterDotNet).Namespace);
                case 0x100A:
                    return Encoding.UTF8.GetBytes(string.Format("V{0}.{1}.{2}.{3}", s_EC_VERSION >> 24, (s_EC_VERSION >> 16) & 0xFF, (s_EC_VERSION >> 8) & 0xFF, s_EC_VERSION & 0xFF));
                case 0x2001:
                    bool allInState = m_config != null && m_config.All(c => { EcBusSlave s = BusSlave(true, c.StationAddress); return s != null && s.AlState == (ushort)m_state; });
                    return GetBytesOfObject(new DN_EC_T_COE_OBJ2001
                    {
                        dwMasterState = (uint)m_state,
                        dwLinkUp = m_busSlaves.Count > 0 ? 1u : 0u,
                        dwDCInSync = 1,
                        dwBusScanMatch = m_scanStatus != null && m_scanStatus.dwResultCode == 0 ? 1u : 0u,
                        dwSlaveInReqState = allInState ? 1u : 0u
                    });
            }
            return null;
        }

        #endregion

        #region CoE

        public ECError CoeSdoUpload(uint dwSlaveId, ushort wObIndex, byte byObSubIndex, byte[] pbyData, uint dwDataLen, out uint pdwOutDataLen, uint dwTimeout, uint dwFlags)
        {
            pdwOutDataLen = 0;
            byte[] value;
            // dwTimeout is not used, because the value comes at once from the in-memory
            // dictionary. The native master waits up to dwTimeout for the slave's mailbox reply.
            if (dwSlaveId == s_MASTER_SLAVE_ID)
            {
                ECError ready = CheckMaster();
                if (ready != ECError.EC_E_NOERROR)
                {
                    return ready;
                }
                value = MasterObjectBytes(wObIndex);
                if (value == null)
                {
                    return ECError.EC_E_NOTFOUND;
                }
            }
            else
            {
                EcBusObject obj;
                ECError result = CoeObject(dwSlaveId, wObIndex, out obj);
                if (result != ECError.EC_E_NOERROR)
                {
                    return result;
                }
                if ((dwFlags & 1) != 0)
                {
                    // complete access: the entries from the given sub-index on, one after the other
                    value = obj.Entries.Values.Where(e => e.SubIndex >= byObSubIndex).SelectMany(e => e.Value ?? new byte[0]).ToArray();
                }
                else if (!obj.Entries.ContainsKey(byObSubIndex))
                {
                    return ECError.EC_E_NOTFOUND;
                }
                else
                {
                    value = obj.Entries[byObSubIndex].Value ?? new byte[0];
                }
            }
            if (pbyData == null || value.Length > Math.Min(dwDataLen, pbyData.Length))
            {
                return ECError.EC_E_INVALIDSIZE;
            }
            Array.Copy(value, pbyData, value.Length);
            pdwOutDataLen = (uint)value.Length;
            return ECError.EC_E_NOERROR;
        }

        public ECError CoeSdoDownload(uint dwSlaveId, ushort wObIndex, byte byObSubIndex, byte[] pbyData, uint dwDataLen, uint dwTimeout, uint dwFlags)
        {
            EcBusObject obj;
            ECError result = CoeObject(dwSlaveId, wObIndex, out obj);
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            EcBusEntry entry;
            if (!obj.Entries.TryGetValue(byObSubIndex, out entry))
            {
                return ECError.EC_E_NOTFOUND;
            }
            if (pbyData == null || dwDataLen > pbyData.Length)
            {
                return ECError.EC_E_INVALIDPARM;
            }
            DN_EC_T_DEFTYPE type = (DN_EC_T_DEFTYPE)entry.DataType;
            bool variableLength = type == DN_EC_T_DEFTYPE.ECT_DEFTYPE_VARSTRING || type == DN_EC_T_DEFTYPE.ECT_DEFTYPE_OCTETSTRING || type == DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNICODE_STRING;
            if (!variableLength && dwDataLen != (entry.BitLength + 7) / 8)
            {
                return ECError.EC_E_SDO_ABORTCODE_DATA_SIZE;
            }
            entry.Value = pbyData.Take((int)dwDataLen).ToArray();
            return ECError.EC_E_NOERROR;
        }

        /// <summary>
        /// The object indices of a list type (1 all, 2 RxPDO, 3 TxPDO, 4 backup, 5 settings), or
        /// for eODListType_Lengths the number of objects in each of these lists.
        /// </summary>
        public ECError CoeGetODList(uint dwSlaveId, DN_EC_T_COE_ODLIST_TYPE eListType, out ushort[] pwODList, uint dwMaxElements, out uint pdwNumOfElements, uint dwTimeout)
        {
            pwODList = new ushort[0];
            pdwNumOfElements = 0;
            EcBusSlave slave = null;
            ECError result = dwSlaveId == s_MASTER_SLAVE_ID ? CheckMaster() : CoeSlave(dwSlaveId, out slave);
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            List<ushort> list;
            if (eListType == DN_EC_T_COE_ODLIST_TYPE.eODListType_Lengths)
            {
                list = Enumerable.Range(1, 5).Select(t => (ushort)IndicesOfList(slave, t).Count()).ToList();
            }
            else
            {
                list = IndicesOfList(slave, (int)eListType).ToList();
            }
            pwODList = list.Take((int)dwMaxElements).ToArray();
            pdwNumOfElements = (uint)pwODList.Length;
            return ECError.EC_E_NOERROR;
        }

        /// <summary>
        /// The indices of a list type; the master's (no slave) are the objects its uploads answer
        /// (MasterObjectBytes), in the list of all objects only.
        /// </summary>
        private static IEnumerable<ushort> IndicesOfList(EcBusSlave slave, int listType)
        {
            if (slave == null)
            {
                return listType == 1 ? new ushort[] { 0x1008, 0x100A, 0x2001 } : new ushort[0];
            }
            return ObjectsOfList(slave, listType).Select(o => o.Index);
        }

        private static IEnumerable<EcBusObject> ObjectsOfList(EcBusSlave slave, int listType)
        {
            switch (listType)
            {
                case 1:
                    return slave.Objects.Values;
                case 2:
                    return slave.Objects.Values.Where(o => o.Entries.Values.Any(e => e.RxPdoMapping));
                case 3:
                    return slave.Objects.Values.Where(o => o.Entries.Values.Any(e => e.TxPdoMapping));
                case 4:
                    return slave.Objects.Values.Where(o => o.Entries.Values.Any(e => e.Backup));
                case 5:
                    return slave.Objects.Values.Where(o => o.Entries.Values.Any(e => e.Settings));
            }
            return Enumerable.Empty<EcBusObject>();
        }

        public ECError CoeGetObjectDesc(uint dwSlaveId, ushort wObIndex, out DN_EC_T_COE_OBDESC pObDesc, uint dwTimeout)
        {
            pObDesc = null;
            EcBusObject obj;
            ECError result = CoeObject(dwSlaveId, wObIndex, out obj);
            if (result == ECError.EC_E_NOERROR)
            {
                pObDesc = new DN_EC_T_COE_OBDESC
                {
                    wObIndex = obj.Index,
                    wDataType = obj.DataType,
                    byObjCode = obj.ObjectCode,
                    byMaxNumSubIndex = obj.Entries.Count == 0 ? (byte)0 : obj.Entries.Keys.Max(),
                    pchObName = obj.Name
                };
            }
            return result;
        }

        public ECError CoeGetEntryDesc(uint dwSlaveId, ushort wObIndex, byte byObSubIndex, byte byValueInfo, out DN_EC_T_COE_ENTRYDESC pEntryDesc, uint dwTimeout)
        {
            pEntryDesc = null;
            EcBusObject obj;
            ECError result = CoeObject(dwSlaveId, wObIndex, out obj);
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            EcBusEntry entry;
            if (!obj.Entries.TryGetValue(byObSubIndex, out entry))
            {
                return ECError.EC_E_NOTFOUND;
            }
            pEntryDesc = new DN_EC_T_COE_ENTRYDESC
            {
                wObIndex = obj.Index,
                byObSubIndex = entry.SubIndex,
                byValueInfo = byValueInfo,
                wDataType = entry.DataType,
                wBitLen = entry.BitLength,
                byObAccess = entry.Access,
                bRxPdoMapping = entry.RxPdoMapping,
                bTxPdoMapping = entry.TxPdoMapping,
                bObCanBeUsedForBackup = entry.Backup,
                bObCanBeUsedForSettings = entry.Settings,
                szObName = entry.Name
            };
            return ECError.EC_E_NOERROR;
        }

        public ECError MbxGatewayCoeSdoUpload(ushort wStationAddress, ushort wObIndex, byte byObSubIndex, byte[] pbyData, uint dwDataLen, out uint pdwOutDataLen, uint dwTimeout, uint dwFlags)
        {
            pdwOutDataLen = 0;
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError MbxGatewayCoeSdoDownload(ushort wStationAddress, ushort wObIndex, byte byObSubIndex, byte[] pbyData, uint dwDataLen, uint dwTimeout, uint dwFlags)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError MbxTferCreate(uint dwMaxDataLen, uint dwSlaveId, out IntPtr pMbxTfer)
        {
            pMbxTfer = new IntPtr(++m_nextMbxTfer);
            m_mbxTfers[pMbxTfer] = new MbxTfer();
            return ECError.EC_E_NOERROR;
        }

        public ECError MbxTferCopyTo(IntPtr pMbxTfer, byte[] pbyData, uint dwDataLen)
        {
            MbxTfer tfer;
            if (!m_mbxTfers.TryGetValue(pMbxTfer, out tfer))
            {
                return ECError.EC_E_NOTFOUND;
            }
            tfer.Data = pbyData.Take((int)dwDataLen).ToArray();
            return ECError.EC_E_NOERROR;
        }

        public ECError MbxTferCopyFrom(IntPtr pMbxTfer, byte[] pbyData, uint dwDataLen, out uint pdwOutDataLen)
        {
            pdwOutDataLen = 0;
            MbxTfer tfer;
            if (!m_mbxTfers.TryGetValue(pMbxTfer, out tfer))
            {
                return ECError.EC_E_NOTFOUND;
            }
            pdwOutDataLen = (uint)Math.Min(Math.Min(dwDataLen, pbyData.Length), tfer.Data.Length);
            Array.Copy(tfer.Data, pbyData, pdwOutDataLen);
            return ECError.EC_E_NOERROR;
        }

        /// <summary>Transfers of the stand-in finish at once.</summary>
        public ECError MbxTferWait(IntPtr pMbxTfer)
        {
            return m_mbxTfers.ContainsKey(pMbxTfer) ? ECError.EC_E_NOERROR : ECError.EC_E_NOTFOUND;
        }

        public ECError MbxTferAbort(IntPtr pMbxTfer)
        {
            return m_mbxTfers.ContainsKey(pMbxTfer) ? ECError.EC_E_NOERROR : ECError.EC_E_NOTFOUND;
        }

        public void MbxTferDelete(IntPtr pMbxTfer)
        {
            m_mbxTfers.Remove(pMbxTfer);
        }

        #endregion

        #region Other mailbox protocols

        public ECError SoeRead(uint dwSlaveId, byte byDriveNo, byte[] pbyElementFlags, ushort wIDN, byte[] pbyData, uint dwDataLen, out uint pdwOutDataLen, uint dwTimeout)
        {
            pdwOutDataLen = 0;
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError SoeWrite(uint dwSlaveId, byte byDriveNo, byte[] pbyElementFlags, ushort wIDN, byte[] pbyData, uint dwDataLen, uint dwTimeout)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError FoeFileUpload(uint dwSlaveId, string szFileName, uint dwPassword, byte[] pbyData, uint dwDataLen, out uint pdwOutDataLen, uint dwTimeout, uint dwFileBufferSize)
        {
            pdwOutDataLen = 0;
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError FoeFileDownload(uint dwSlaveId, string szFileName, uint dwPassword, byte[] pbyData, uint dwDataLen, uint dwTimeout, uint dwFileBufferSize)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError FoeUploadReq(IntPtr pMbxTfer, uint dwSlaveId, string szFileName, uint dwPassword, uint dwTimeout, uint dwFileBufferSize)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError FoeDownloadReq(IntPtr pMbxTfer, uint dwSlaveId, string szFileName, uint dwPassword, uint dwTimeout, uint dwFileBufferSize)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError AoeGetSlaveNetId(uint dwSlaveId, out DN_EC_T_AOE_NETID pNetId)
        {
            pNetId = null;
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError AoeRead(uint dwSlaveId, ref DN_EC_T_AOE_NETID pNetId, ushort wPort, uint dwIndexGroup, uint dwIndexOffset, uint dwDataLen, byte[] pbyData,
            out uint pdwErrorCode, out uint pdwOutDataLen, out uint pdwCmdResult, uint dwTimeout)
        {
            pdwErrorCode = 0;
            pdwOutDataLen = 0;
            pdwCmdResult = 0;
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError AoeWrite(uint dwSlaveId, ref DN_EC_T_AOE_NETID pNetId, ushort wPort, uint dwIndexGroup, uint dwIndexOffset, uint dwDataLen, byte[] pbyData,
            out uint pdwErrorCode, out uint pdwCmdResult, uint dwTimeout)
        {
            pdwErrorCode = 0;
            pdwCmdResult = 0;
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError AoeReadWrite(uint dwSlaveId, ref DN_EC_T_AOE_NETID pNetId, ushort wPort, uint dwIndexGroup, uint dwIndexOffset, uint dwReadDataLen, uint dwWriteDataLen, byte[] pbyData,
            out uint pdwErrorCode, out uint pdwOutDataLen, out uint pdwCmdResult, uint dwTimeout)
        {
            pdwErrorCode = 0;
            pdwOutDataLen = 0;
            pdwCmdResult = 0;
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError EoeInstallEndpoint(bool bSynchronMac, string szMacAddress, string szIpAddress)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError EoeUninstallEndpoint()
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public void EoeTriggerTxEvent()
        {
        }

        #endregion

        #region Registers, EEPROM and raw commands

        public ECError ReadSlaveRegister(bool bFixedAddressing, ushort wSlaveAddress, ushort wRegisterOffset, byte[] pbyData, ushort wLen, uint dwTimeout)
        {
            EcBusSlave slave;
            ECError result = RegisterAccess(bFixedAddressing, wSlaveAddress, wRegisterOffset, pbyData, wLen, out slave);
            if (result == ECError.EC_E_NOERROR)
            {
                Array.Copy(slave.ReadRegisters(wRegisterOffset, wLen), pbyData, wLen);
                CaptureFrame(bFixedAddressing ? (byte)4 : (byte)1, wSlaveAddress, wRegisterOffset, pbyData.Take(wLen).ToArray(), 1);
            }
            return result;
        }

        public ECError WriteSlaveRegister(bool bFixedAddressing, ushort wSlaveAddress, ushort wRegisterOffset, byte[] pbyData, ushort wLen, uint dwTimeout)
        {
            EcBusSlave slave;
            ECError result = RegisterAccess(bFixedAddressing, wSlaveAddress, wRegisterOffset, pbyData, wLen, out slave);
            if (result == ECError.EC_E_NOERROR)
            {
                slave.WriteRegisters(wRegisterOffset, pbyData, wLen);
                CaptureFrame(bFixedAddressing ? (byte)5 : (byte)2, wSlaveAddress, wRegisterOffset, pbyData.Take(wLen).ToArray(), 1);
            }
            return result;
        }

        /// <summary>The identification value: the word in the register the caller names.</summary>
        public ECError ReadSlaveIdentification(bool bFixedAddressing, ushort wSlaveAddress, ushort wAdo, out ushort pwValue, uint dwTimeout)
        {
            pwValue = 0;
            byte[] data = new byte[2];
            ECError result = ReadSlaveRegister(bFixedAddressing, wSlaveAddress, wAdo, data, 2, dwTimeout);
            if (result == ECError.EC_E_NOERROR)
            {
                pwValue = BitConverter.ToUInt16(data, 0);
            }
            return result;
        }

        /// <summary>Reads dwReadLen bytes of the EEPROM from word address wEepromStartOffset.</summary>
        public ECError ReadSlaveEEPRom(bool bFixedAddressing, ushort wSlaveAddress, ushort wEepromStartOffset, byte[] pbyData, uint dwReadLen, out uint pdwNumOutData, uint dwTimeout)
        {
            pdwNumOutData = 0;
            EcBusSlave slave;
            ECError result = SlaveOnBus(bFixedAddressing, wSlaveAddress, out slave);
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            byte[] image = slave.EepromImage();
            int start = wEepromStartOffset * 2;
            if (pbyData == null || start > image.Length)
            {
                return ECError.EC_E_INVALIDSIZE;
            }
            pdwNumOutData = (uint)Math.Min(Math.Min(dwReadLen, pbyData.Length), image.Length - start);
            Array.Copy(image, start, pbyData, 0, pdwNumOutData);
            return ECError.EC_E_NOERROR;
        }

        public ECError WriteSlaveEEPRom(bool bFixedAddressing, ushort wSlaveAddress, ushort wEepromStartOffset, byte[] pbyData, uint dwWriteLen, uint dwTimeout)
        {
            EcBusSlave slave;
            ECError result = SlaveOnBus(bFixedAddressing, wSlaveAddress, out slave);
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            if (pbyData == null || dwWriteLen > pbyData.Length)
            {
                return ECError.EC_E_INVALIDPARM;
            }
            byte[] image = slave.EepromImage();
            int end = wEepromStartOffset * 2 + (int)dwWriteLen;
            if (end > image.Length)
            {
                Array.Resize(ref image, end);
            }
            Array.Copy(pbyData, 0, image, wEepromStartOffset * 2, dwWriteLen);
            slave.Eeprom = image;
            return ECError.EC_E_NOERROR;
        }

        /// <summary>
        /// One register command: APRD (1) and APWR (2) by position, FPRD (4) and FPWR (5) by station
        /// address, where dwAddress holds the register offset in the high and the slave address in the
        /// low word; BWR (8) writes to every slave on the bus, at the register offset dwAddress.
        /// </summary>
        public ECError TferSingleRawCmd(byte byCmd, uint dwAddress, byte[] pbyData, ushort wLen, uint dwTimeout)
        {
            ushort slave = (ushort)dwAddress;
            ushort offset = (ushort)(dwAddress >> 16);
            switch (byCmd)
            {
                case 1:
                case 4:
                    return ReadSlaveRegister(byCmd == 4, slave, offset, pbyData, wLen, dwTimeout);
                case 2:
                case 5:
                    return WriteSlaveRegister(byCmd == 5, slave, offset, pbyData, wLen, dwTimeout);
                case 8:
                    ECError result = CheckMaster();
                    if (result != ECError.EC_E_NOERROR)
                    {
                        return result;
                    }
                    if (pbyData == null || wLen > pbyData.Length || dwAddress + wLen > 0x1000)
                    {
                        return ECError.EC_E_INVALIDSIZE;
                    }
                    List<EcBusSlave> reached = EcBus.Reachable();
                    foreach (EcBusSlave busSlave in reached)
                    {
                        busSlave.WriteRegisters((ushort)dwAddress, pbyData, wLen);
                    }
                    CaptureFrame(byCmd, 0, (ushort)dwAddress, pbyData.Take(wLen).ToArray(), (ushort)reached.Count);
                    return ECError.EC_E_NOERROR;
            }
            return ECError.EC_E_NOTSUPPORTED;
        }

        #endregion

        #region Process data and cyclic jobs

        public ECError RegisterClient(out DN_EC_T_REGISTERRESULTS pRegisterResults)
        {
            pRegisterResults = null;
            ECError result = CheckMaster();
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            UnregisterClient();
            m_client = new DN_EC_T_REGISTERRESULTS
            {
                dwClntId = m_nextClientId++,
                dwPDInSize = m_inputSize,
                pbyPDIn = AllocImage(m_inputSize),
                dwPDOutSize = m_outputSize,
                pbyPDOut = AllocImage(m_outputSize)
            };
            pRegisterResults = m_client;
            return ECError.EC_E_NOERROR;
        }

        public ECError UnregisterClient()
        {
            if (m_client == null)
            {
                return ECError.EC_E_INVALIDSTATE;
            }
            if (m_client.pbyPDIn != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_client.pbyPDIn);
            }
            if (m_client.pbyPDOut != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_client.pbyPDOut);
            }
            m_client = null;
            return ECError.EC_E_NOERROR;
        }

        private static IntPtr AllocImage(uint size)
        {
            if (size == 0)
            {
                return IntPtr.Zero;
            }
            IntPtr image = Marshal.AllocHGlobal((int)size);
            Marshal.Copy(new byte[size], 0, image, (int)size);
            return image;
        }

        /// <summary>Copies dwSize bytes of the input (or output) image from byte dwOffset.</summary>
        public ECError GetProcessData(bool bOutputData, uint dwOffset, byte[] pbyData, uint dwSize, uint dwTimeout)
        {
            IntPtr image;
            uint imageSize;
            ECError result = ProcessImage(bOutputData, out image, out imageSize);
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            if (pbyData == null || dwOffset + dwSize > imageSize || dwSize > pbyData.Length)
            {
                return ECError.EC_E_INVALIDSIZE;
            }
            if (dwSize > 0)
            {
                Marshal.Copy(new IntPtr(image.ToInt64() + dwOffset), pbyData, 0, (int)dwSize);
            }
            return ECError.EC_E_NOERROR;
        }

        /// <summary>Writes dwBitLength bits of pbyData into the input (or output) image from bit dwBitOffset.</summary>
        public ECError SetProcessDataBits(bool bOutputData, uint dwBitOffset, byte[] pbyData, uint dwBitLength, uint dwTimeout)
        {
            IntPtr image;
            uint imageSize;
            ECError result = ProcessImage(bOutputData, out image, out imageSize);
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            if (pbyData == null || dwBitOffset + dwBitLength > imageSize * 8L || dwBitLength > pbyData.Length * 8L)
            {
                return ECError.EC_E_INVALIDSIZE;
            }
            byte[] copy = new byte[imageSize];
            Marshal.Copy(image, copy, 0, (int)imageSize);
            CopyBits(pbyData, 0, copy, dwBitOffset, dwBitLength);
            Marshal.Copy(copy, 0, image, (int)imageSize);
            return ECError.EC_E_NOERROR;
        }

        public ECError ForceProcessDataBits(uint dwClientId, bool bOutputData, uint dwBitOffset, ushort wBitLength, byte[] pbyData, uint dwTimeout)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError ReleaseProcessDataBits(uint dwClientId, bool bOutputData, uint dwBitOffset, ushort wBitLength, uint dwTimeout)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError ReleaseAllProcessDataBits(uint dwClientId, uint dwTimeout)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        /// <summary>The stand-in has no frames to send or receive, so every job is done at once.</summary>
        public ECError ExecJob(DN_EC_T_USER_JOB eUserJob)
        {
            return Measured(nameof(ExecJob) + " " + eUserJob, CheckMaster);
        }

        /// <summary>While a pcap file is replayed, each call processes its next frame.</summary>
        public ECError ExecJobProcessAllRxFrames(out bool pbAreAllCycFramesProcessed)
        {
            pbAreAllCycFramesProcessed = true;
            return Measured(nameof(ExecJobProcessAllRxFrames), () =>
            {
                if (m_replayFrames != null && m_replayNext < m_replayFrames.Count)
                {
                    m_replayBytes += (ulong)m_replayFrames[m_replayNext++].Length;
                }
                return CheckMaster();
            });
        }

        public ECError ExecJobSendCycFramesByTaskId(uint dwTaskId)
        {
            return Measured(nameof(ExecJobSendCycFramesByTaskId) + " " + dwTaskId, CheckMaster);
        }

        /// <summary>
        /// Runs a job call and, while the master's init parameters switch the measurement on, adds
        /// its time to the measurement of its kind (current, minimum, maximum, average, histogram).
        /// </summary>
        private ECError Measured(string name, Func<ECError> job)
        {
            long start = Stopwatch.GetTimestamp();
            ECError result = job();
            ulong ticks = (ulong)(Stopwatch.GetTimestamp() - start);
            DN_EC_T_INIT_MASTER_PARMS masterParms = m_parms;
            DN_EC_T_PERF_MEAS_INTERNAL_PARMS parms = masterParms == null ? null : masterParms.PerfMeasInternalParms;
            if (parms == null || !parms.bEnabled)
            {
                return result;
            }
            ulong min, max;
            HistogramRange(masterParms, out min, out max);
            lock (m_perfMeas)
            {
                PerfMeas meas = m_perfMeas.FirstOrDefault(m => m.Name == name);
                if (meas == null)
                {
                    meas = new PerfMeas { Name = name, Bins = new uint[parms.HistogramParms == null ? 0 : parms.HistogramParms.dwBinCount] };
                    m_perfMeas.Add(meas);
                }
                meas.Min = meas.Count == 0 ? ticks : Math.Min(meas.Min, ticks);
                meas.Max = Math.Max(meas.Max, ticks);
                meas.Current = ticks;
                meas.Sum += ticks;
                meas.Count++;
                if (meas.Bins.Length > 0)
                {
                    ulong bin = max > min ? (Math.Max(ticks, min) - min) * (ulong)meas.Bins.Length / (max - min) : 0;
                    meas.Bins[Math.Min(bin, (ulong)meas.Bins.Length - 1)]++;
                }
            }
            return result;
        }

        /// <summary>The histogram's tick range: that of the init parameters, up to one bus cycle when they give no end.</summary>
        private static void HistogramRange(DN_EC_T_INIT_MASTER_PARMS parms, out ulong min, out ulong max)
        {
            DN_EC_T_PERF_MEAS_HISTOGRAM_PARMS histogram = parms.PerfMeasInternalParms == null ? null : parms.PerfMeasInternalParms.HistogramParms;
            min = histogram == null ? 0 : histogram.qwMinTicks;
            max = histogram != null && histogram.qwMaxTicks != 0 ? histogram.qwMaxTicks : (ulong)(parms.dwBusCycleTimeUsec * Stopwatch.Frequency / 1000000);
        }

        /// <summary>Waits one bus cycle; false when no master is running.</summary>
        public bool WaitForTimingTaskEvent()
        {
            if (m_parms == null)
            {
                return false;
            }
            Thread.Sleep((int)Math.Max(1, m_parms.dwBusCycleTimeUsec / 1000));
            return true;
        }

        #endregion

        #region Performance measurement, DAQ, packet capture, monitor

        /// <summary>The number of kinds of job calls measured so far; the stand-in runs its jobs in one task, whatever id is named.</summary>
        public ECError PerfMeasGetNumOfByTaskId(uint dwTaskId, out uint pdwNumOf)
        {
            lock (m_perfMeas)
            {
                pdwNumOf = (uint)m_perfMeas.Count;
            }
            return CheckMaster();
        }

        /// <summary>Name, tick frequency and histogram bin count of dwNumOf measurements from dwIndex (0xFFFFFFFF: from the first).</summary>
        public ECError PerfMeasGetInfoByTaskId(uint dwTaskId, uint dwIndex, out DN_EC_T_PERF_MEAS_INFO[] pInfos, uint dwNumOf)
        {
            lock (m_perfMeas)
            {
                List<PerfMeas> selected;
                ECError result = SelectPerfMeas(dwIndex, dwNumOf, out selected);
                pInfos = selected.Select(m => new DN_EC_T_PERF_MEAS_INFO { szName = m.Name, qwFrequency = (ulong)Stopwatch.Frequency, dwBinCountHistogram = (uint)m.Bins.Length }).ToArray();
                return result;
            }
        }

        /// <summary>
        /// The values (current, minimum, maximum, average ticks) of dwNumOf measurements from dwIndex
        /// into pValues and, when given, their histograms (bins of the range each histogram asks for).
        /// </summary>
        public ECError PerfMeasGetRawByTaskId(uint dwTaskId, uint dwIndex, DN_EC_T_PERF_MEAS_VAL[] pValues, DN_EC_T_PERF_MEAS_HISTOGRAM[] pHistograms, uint dwNumOf)
        {
            lock (m_perfMeas)
            {
                List<PerfMeas> selected;
                ECError result = SelectPerfMeas(dwIndex, dwNumOf, out selected);
                if (result != ECError.EC_E_NOERROR)
                {
                    return result;
                }
                if (pValues == null || pValues.Length < dwNumOf || (pHistograms != null && pHistograms.Length < dwNumOf))
                {
                    return ECError.EC_E_INVALIDSIZE;
                }
                ulong min, max;
                HistogramRange(m_parms, out min, out max);
                for (int i = 0; i < selected.Count; i++)
                {
                    PerfMeas meas = selected[i];
                    pValues[i] = new DN_EC_T_PERF_MEAS_VAL { qwCurrTicks = meas.Current, qwMinTicks = meas.Min, qwMaxTicks = meas.Max, qwAvgTicks = meas.Count == 0 ? 0 : meas.Sum / meas.Count };
                    if (pHistograms != null && pHistograms[i] != null)
                    {
                        pHistograms[i].aBinsObj = meas.Bins.Take((int)pHistograms[i].dwBinCount).ToArray();
                        pHistograms[i].qwMinTicks = min;
                        pHistograms[i].qwMaxTicks = max;
                    }
                }
                return ECError.EC_E_NOERROR;
            }
        }

        /// <summary>Starts the measurement dwIndex (0xFFFFFFFF: all) anew.</summary>
        public ECError PerfMeasResetByTaskId(uint dwTaskId, uint dwIndex)
        {
            lock (m_perfMeas)
            {
                List<PerfMeas> selected;
                ECError result = SelectPerfMeas(dwIndex, dwIndex == uint.MaxValue ? (uint)m_perfMeas.Count : 1, out selected);
                foreach (PerfMeas meas in selected)
                {
                    meas.Count = meas.Current = meas.Min = meas.Max = meas.Sum = 0;
                    Array.Clear(meas.Bins, 0, meas.Bins.Length);
                }
                return result;
            }
        }

        /// <summary>dwNumOf measurements from dwIndex, 0xFFFFFFFF standing for the first; none when there are fewer.</summary>
        private ECError SelectPerfMeas(uint dwIndex, uint dwNumOf, out List<PerfMeas> selected)
        {
            selected = new List<PerfMeas>();
            ECError result = CheckMaster();
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            long start = dwIndex == uint.MaxValue ? 0 : dwIndex;
            if (start + dwNumOf > m_perfMeas.Count)
            {
                return ECError.EC_E_INVALIDPARM;
            }
            selected = m_perfMeas.Skip((int)start).Take((int)dwNumOf).ToList();
            return result;
        }

        public ECError DaqConfigLoadFromMemory(byte[] pbyData, ushort wDataLen)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError DaqConfigApply()
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError DaqGetStatistic(out DN_EC_T_DAQ_REC_STATISTIC pStatistic)
        {
            pStatistic = null;
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError DaqRecStart(uint dwRecorderId)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError DaqRecStop(uint dwRecorderId)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError DaqProcessRt()
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError DaqMemoryGetInfo(out DN_EC_T_DAQ_MEMORY_INFO pInfo)
        {
            pInfo = null;
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError DaqMemoryGetVariables(out DN_EC_T_DAQ_MEMORY_VARIABLE[] pVariables, uint dwCount)
        {
            pVariables = null;
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError DaqMemoryGetData(uint dwIndex, byte[] pbyData, uint dwDataLen)
        {
            return ECError.EC_E_NOTSUPPORTED;
        }

        public ECError DaqMemoryGetVariableValue(DN_EC_T_DAQ_MEMORY_VARIABLE pVariable, byte[] pbyData, out string szValue, uint dwValueLen)
        {
            szValue = null;
            return ECError.EC_E_NOTSUPPORTED;
        }

        /// <summary>
        /// Opens szFileName (a pcap file) for replay: each job cycle (ExecJobProcessAllRxFrames)
        /// takes its next frame, until all are processed.
        /// </summary>
        public ECError OpenPacketCapture(DN_EC_T_PACKETCAPTURE_PARMS pParms)
        {
            ECError result = CheckMaster();
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            if (pParms == null || string.IsNullOrEmpty(pParms.szFileName) || !File.Exists(pParms.szFileName))
            {
                return ECError.EC_E_INVALIDPARM;
            }
            byte[] data = File.ReadAllBytes(pParms.szFileName);
            if (data.Length < 24 || BitConverter.ToUInt32(data, 0) != 0xA1B2C3D4u)
            {
                return ECError.EC_E_INVALIDPARM;
            }
            List<byte[]> frames = new List<byte[]>();
            for (int offset = 24; offset + 16 <= data.Length;)
            {
                int length = (int)Math.Min(BitConverter.ToUInt32(data, offset + 8), (uint)(data.Length - offset - 16));
                frames.Add(data.Skip(offset).Take(16 + length).ToArray());
                offset += 16 + length;
            }
            m_replayFrames = frames;
            m_replayNext = 0;
            m_replayFileSize = (ulong)data.Length;
            m_replayBytes = 24;
            return ECError.EC_E_NOERROR;
        }

        public ECError ClosePacketCapture()
        {
            if (m_replayFrames == null)
            {
                return ECError.EC_E_INVALIDSTATE;
            }
            m_replayFrames = null;
            return ECError.EC_E_NOERROR;
        }

        /// <summary>Status 1 while frames are left to replay, 3 when all are processed.</summary>
        public ECError GetPacketCaptureInfo(out DN_EC_T_PACKETCAPTURE_INFO pInfo)
        {
            pInfo = null;
            if (m_replayFrames == null)
            {
                return ECError.EC_E_INVALIDSTATE;
            }
            pInfo = new DN_EC_T_PACKETCAPTURE_INFO
            {
                eStatus = (DN_EC_T_PACKETCAPTURE_STATUS)(m_replayNext < m_replayFrames.Count ? 1 : 3),
                qwFileSize = m_replayFileSize,
                qwBytesProcessed = m_replayBytes,
                qwFrameNumberCur = (ulong)m_replayNext,
                dwCyclesProcessed = (uint)m_replayNext
            };
            return ECError.EC_E_NOERROR;
        }

        /// <summary>
        /// Creates szFileName with the pcap global header (LINKTYPE_ETHERNET); until the capture is
        /// stopped every frame the master exchanges with the bus goes into it as one record, up to
        /// dwMaxFrameCnt frames or dwMaxFileSize bytes when they are set (a full file takes no more).
        /// </summary>
        public ECError StartLivePacketCapture(DN_EC_T_PACKETCAPTURE_PARMS pParms)
        {
            ECError result = CheckMaster();
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            if (m_capture != null)
            {
                return ECError.EC_E_INVALIDSTATE;
            }
            if (pParms == null || string.IsNullOrEmpty(pParms.szFileName))
            {
                return ECError.EC_E_INVALIDPARM;
            }
            try
            {
                m_capture = new FileStream(pParms.szFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return ECError.EC_E_INVALIDPARM;
            }
            m_captureParms = pParms;
            m_capturedFrames = 0;
            WritePcapHeader(m_capture);
            m_capture.Flush();
            return ECError.EC_E_NOERROR;
        }

        public ECError StopLivePacketCapture()
        {
            if (m_capture == null)
            {
                return ECError.EC_E_INVALIDSTATE;
            }
            m_capture.Dispose();
            m_capture = null;
            m_captureParms = null;
            return ECError.EC_E_NOERROR;
        }

        /// <summary>Writes the last frames exchanged with the bus (at most BacktraceFrames) to szFileName as a pcap file.</summary>
        public ECError BacktracePacketCapture(DN_EC_T_PACKETCAPTURE_PARMS pParms)
        {
            ECError result = CheckMaster();
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            if (pParms == null || string.IsNullOrEmpty(pParms.szFileName))
            {
                return ECError.EC_E_INVALIDPARM;
            }
            try
            {
                using (FileStream file = new FileStream(pParms.szFileName, FileMode.Create, FileAccess.Write))
                {
                    WritePcapHeader(file);
                    foreach (byte[] record in m_backtrace)
                    {
                        file.Write(record, 0, record.Length);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return ECError.EC_E_INVALIDPARM;
            }
            return ECError.EC_E_NOERROR;
        }

        public ECError GetMonitorStatus(out DN_EC_T_MONITOR_STATUS pStatus)
        {
            pStatus = null;
            return ECError.EC_E_NOTSUPPORTED;
        }

        #endregion

        #region Helpers

        /// <summary>A master runs: Init was given master parameters.</summary>
        private ECError CheckMaster()
        {
            return m_initialized && m_parms != null ? ECError.EC_E_NOERROR : ECError.EC_E_INVALIDSTATE;
        }

        /// <summary>A slave found by the last scan, by station address or by auto-increment address (0, -1, -2 ...).</summary>
        private EcBusSlave BusSlave(bool bFixedAddressing, ushort wAddress)
        {
            if (bFixedAddressing)
            {
                return m_busSlaves.FirstOrDefault(s => s.StationAddress == wAddress);
            }
            int position = (ushort)(0 - wAddress);
            return position < m_busSlaves.Count ? m_busSlaves[position] : null;
        }

        private CfgSlave Configured(bool bFixedAddressing, ushort wAddress)
        {
            if (m_config == null)
            {
                return null;
            }
            if (bFixedAddressing)
            {
                return m_config.FirstOrDefault(c => c.StationAddress == wAddress);
            }
            int position = (ushort)(0 - wAddress);
            return position < m_config.Count ? m_config[position] : null;
        }

        /// <summary>The id of the bus slave at the configured address, else one after all bus slaves.</summary>
        private uint CfgId(CfgSlave cfg)
        {
            EcBusSlave slave = EcBus.Slaves.FirstOrDefault(s => s.StationAddress == cfg.StationAddress);
            return slave != null ? EcBus.IdOf(slave) : (uint)(EcBus.Slaves.Count + m_config.IndexOf(cfg));
        }

        private ECError PresentSlave(uint dwSlaveId, out EcBusSlave slave)
        {
            slave = null;
            ECError result = CheckMaster();
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            slave = m_busSlaves.FirstOrDefault(s => EcBus.IdOf(s) == dwSlaveId);
            if (slave != null)
            {
                return ECError.EC_E_NOERROR;
            }
            bool configured = m_config != null && m_config.Any(c => CfgId(c) == dwSlaveId);
            return configured || EcBus.ById(dwSlaveId) != null ? ECError.EC_E_SLAVE_NOT_PRESENT : ECError.EC_E_NOTFOUND;
        }

        private ECError SlaveOnBus(bool bFixedAddressing, ushort wAddress, out EcBusSlave slave)
        {
            slave = null;
            ECError result = CheckMaster();
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            slave = BusSlave(bFixedAddressing, wAddress);
            return slave != null ? ECError.EC_E_NOERROR : ECError.EC_E_NOTFOUND;
        }

        /// <summary>
        /// The input (or output) variables of a slave on the bus or in the configuration: those the
        /// configuration's process image gives the configured slave at its address; none for a slave
        /// that is not configured.
        /// </summary>
        private ECError SlaveVariables(bool bFixedAddressing, ushort wAddress, bool bInputs, out List<EniVariable> variables)
        {
            variables = new List<EniVariable>();
            ECError result = CheckMaster();
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            EcBusSlave slave = BusSlave(bFixedAddressing, wAddress);
            CfgSlave cfg = slave != null ? Configured(true, slave.StationAddress) : Configured(bFixedAddressing, wAddress);
            if (slave == null && cfg == null)
            {
                return ECError.EC_E_NOTFOUND;
            }
            if (cfg != null)
            {
                variables = bInputs ? cfg.Inputs : cfg.Outputs;
            }
            return result;
        }

        private ECError RegisterAccess(bool bFixedAddressing, ushort wAddress, ushort wOffset, byte[] pbyData, ushort wLen, out EcBusSlave slave)
        {
            ECError result = SlaveOnBus(bFixedAddressing, wAddress, out slave);
            if (result == ECError.EC_E_NOERROR && (pbyData == null || wLen > pbyData.Length || wOffset + wLen > 0x1000))
            {
                return ECError.EC_E_INVALIDSIZE;
            }
            return result;
        }

        /// <summary>A present slave with a CoE mailbox; its mailbox works from PREOP on.</summary>
        private ECError CoeSlave(uint dwSlaveId, out EcBusSlave slave)
        {
            ECError result = PresentSlave(dwSlaveId, out slave);
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            if (slave.Objects.Count == 0)
            {
                return ECError.EC_E_NOTSUPPORTED;
            }
            return slave.AlState == (ushort)DN_EC_T_STATE.eEcatState_INIT ? ECError.EC_E_INVALIDSTATE : ECError.EC_E_NOERROR;
        }

        private ECError CoeObject(uint dwSlaveId, ushort wIndex, out EcBusObject obj)
        {
            obj = null;
            EcBusSlave slave;
            ECError result = CoeSlave(dwSlaveId, out slave);
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            return slave.Objects.TryGetValue(wIndex, out obj) ? ECError.EC_E_NOERROR : ECError.EC_E_NOTFOUND;
        }

        private ECError ProcessImage(bool bOutputData, out IntPtr image, out uint size)
        {
            image = IntPtr.Zero;
            size = 0;
            if (m_client == null)
            {
                return ECError.EC_E_INVALIDSTATE;
            }
            image = bOutputData ? m_client.pbyPDOut : m_client.pbyPDIn;
            size = bOutputData ? m_client.dwPDOutSize : m_client.dwPDInSize;
            return ECError.EC_E_NOERROR;
        }

        /// <summary>The first position where the bus differs from the configuration; null when they agree.</summary>
        private DN_EC_T_SB_MISMATCH_DESC FindMismatch()
        {
            if (m_config == null)
            {
                return null;
            }
            for (int i = 0; i < Math.Max(m_config.Count, m_busSlaves.Count); i++)
            {
                CfgSlave cfg = i < m_config.Count ? m_config[i] : null;
                EcBusSlave slave = i < m_busSlaves.Count ? m_busSlaves[i] : null;
                if (cfg != null && slave != null && cfg.VendorId == slave.VendorId && cfg.ProductCode == slave.ProductCode
                    && (cfg.RevisionNo == 0 || cfg.RevisionNo == slave.RevisionNo))
                {
                    continue;
                }
                EcBusSlave previous = i > 0 && i - 1 < m_busSlaves.Count ? m_busSlaves[i - 1] : null;
                return new DN_EC_T_SB_MISMATCH_DESC
                {
                    wPrevFixedAddress = previous == null ? (ushort)0 : previous.StationAddress,
                    wPrevAIncAddress = (ushort)(1 - i),
                    wPrevPort = (ushort)(slave == null ? 0 : slave.ParentPort),
                    dwBusVendorId = slave == null ? 0 : slave.VendorId,
                    dwBusProdCode = slave == null ? 0 : slave.ProductCode,
                    dwBusRevisionNo = slave == null ? 0 : slave.RevisionNo,
                    dwCfgVendorId = cfg == null ? 0 : cfg.VendorId,
                    dwCfgProdCode = cfg == null ? 0 : cfg.ProductCode,
                    dwCfgRevisionNo = cfg == null ? 0 : cfg.RevisionNo
                };
            }
            return null;
        }

        private DN_EC_T_SLAVE_PROP PropOf(EcBusSlave slave)
        {
            return new DN_EC_T_SLAVE_PROP
            {
                wStationAddress = slave.StationAddress,
                wAutoIncAddr = (ushort)(0 - m_busSlaves.IndexOf(slave)),
                achName = slave.Name
            };
        }

        /// <summary>Raises a notification, unless the same code was raised within its throttle time.</summary>
        private void Notify(DN_NotifyCode code, object data)
        {
            uint throttle;
            DateTime last;
            if (m_throttle.TryGetValue(code, out throttle) && m_lastNotified.TryGetValue(code, out last)
                && DateTime.Now - last < TimeSpan.FromMilliseconds(throttle))
            {
                return;
            }
            m_lastNotified[code] = DateTime.Now;
            EcNotificationHandler handler = OnEcNotification;
            if (handler != null)
            {
                handler(DN_NotifyType.Notify, code, data, null);
            }
        }

        private static void WritePcapHeader(Stream stream)
        {
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                writer.Write(0xA1B2C3D4u);
                writer.Write((ushort)2);
                writer.Write((ushort)4);
                writer.Write(0);
                writer.Write(0u);
                writer.Write(65535u);
                writer.Write(1u);
            }
        }

        /// <summary>
        /// Keeps one frame for the backtrace and writes it to a running live capture: the EtherCAT
        /// frame (broadcast Ethernet header, EtherType 0x88A4) with one datagram as it comes back
        /// to the master, with the data and working counter the bus gave it.
        /// </summary>
        private void CaptureFrame(byte byCmd, ushort wAdp, ushort wAdo, byte[] pbyData, ushort wWkc)
        {
            MemoryStream frame = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(frame))
            {
                writer.Write(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00, 0x88, 0xA4 });
                writer.Write((ushort)(0x1000 | (12 + pbyData.Length)));
                writer.Write(byCmd);
                writer.Write(m_frameIndex++);
                writer.Write(wAdp);
                writer.Write(wAdo);
                writer.Write((ushort)pbyData.Length);
                writer.Write((ushort)0);
                writer.Write(pbyData);
                writer.Write(wWkc);
                while (frame.Length < 60)
                {
                    writer.Write((byte)0);
                }
            }
            byte[] bytes = frame.ToArray();
            long ticks = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
            MemoryStream record = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(record))
            {
                writer.Write((uint)(ticks / TimeSpan.TicksPerSecond));
                writer.Write((uint)(ticks % TimeSpan.TicksPerSecond / 10));
                writer.Write((uint)bytes.Length);
                writer.Write((uint)bytes.Length);
                writer.Write(bytes);
            }
            byte[] recordBytes = record.ToArray();
            m_backtrace.Enqueue(recordBytes);
            if (m_backtrace.Count > BacktraceFrames)
            {
                m_backtrace.Dequeue();
            }
            if (m_capture == null
                || (m_captureParms.dwMaxFrameCnt != 0 && m_capturedFrames >= m_captureParms.dwMaxFrameCnt)
                || (m_captureParms.dwMaxFileSize != 0 && m_capture.Length + 16 + bytes.Length > m_captureParms.dwMaxFileSize))
            {
                return;
            }
            m_capture.Write(recordBytes, 0, recordBytes.Length);
            m_capture.Flush();
            m_capturedFrames++;
        }

        private static uint Crc32(byte[] data)
        {
            if (data == null)
            {
                return 0;
            }
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }

        #endregion
    }
}
