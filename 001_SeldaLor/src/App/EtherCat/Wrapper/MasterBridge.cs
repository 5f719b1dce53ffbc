/*
 * Wraps one CEcMasterDotNet instance and exposes its operations through the NativeMaster members.
 * Nearly every public method passes its arguments unchanged to a single master call and returns
 * the ECError it produces. The constructor creates the master, routes its five notification events
 * to the IDeviceMonitor and throttles two notification codes; Dispose undoes this and clears both
 * references, so no member may be used afterwards. TryGetFlag drives one bus cycle and sends
 * cyclic frames either for all tasks or per task, depending on the CycleTask array stored by
 * SetDataBuffers. The EoE flag, set by SetNetworkAddress and cleared by Reset, decides whether
 * each cycle triggers the EoE transmit.
 */
using System;
using System.IO;

using EcWrapperDotNet;
using SeldaLor;
using EcResources;
using EniImport;

namespace App.EtherCat.Wrapper
{
    /// <summary>
    /// EtherCAT Core implementation.
    /// </summary>
    internal class MasterBridge : NativeMaster, IDisposable
    {
        /// <summary>
        /// Returned by Initialize in place of a master result when the remote server check fails;
        /// the fixed negative value is cast unchecked into the error enum.
        /// </summary>
        private const EcWrapperDotNet.ECError RemoteServerNotUpError = unchecked((EcWrapperDotNet.ECError)(-1743715951));
        /// <summary>
        /// Returned by ReadObject whenever the upload of object 0x1008 or 0x100A fails, replacing
        /// whatever error TransferSdo gave.
        /// </summary>
        private const EcWrapperDotNet.ECError ObjectUploadError = unchecked((EcWrapperDotNet.ECError)(-1743716340));
        /// <summary>
        /// Compared as an int against job results in TryGetFlag and ExecUserJob. Only a result
        /// equal to this value is passed to the device monitor's ReportError; any other result goes
        /// on without action.
        /// </summary>
        private const int CycUserErrorCode = -1743716296;

        /// <summary>
        /// Target of every forwarded notification and error report; the handlers dereference it
        /// without a null check, so it must be non-null from construction until Dispose clears it.
        /// </summary>
        private IDeviceMonitor m_deviceMonitor;
        /// <summary>
        /// Becomes true only after EoeInstallEndpoint succeeds and false only after
        /// EoeUninstallEndpoint succeeds, so a failed call leaves the previous value; read on every
        /// TryGetFlag call.
        /// </summary>
        private bool m_EoeInstalled;
        /// <summary>
        /// All members reach the master through the Master() accessor, which returns null once
        /// Dispose has run.
        /// </summary>
        private CEcMasterDotNet m_master;
        /// <summary>
        /// Per-task send schedule read by TryGetFlag; while it is null every cyclic frame is sent
        /// on each synchronous cycle.
        /// </summary>
        private CycleTask[] m_cyclicFrames;

        #region Constructor, Destructor, Disposing

        /// <summary>
        /// Method-style getter and setter for the master field; the constructor and Dispose are the
        /// only callers of the setter.
        /// </summary>
        private CEcMasterDotNet Master() { return m_master; }
        private void Master(CEcMasterDotNet value) { m_master = value; }

        /// <summary>
        /// Returns the stored array itself, not a copy, so callers see the same entries whose
        /// counters TryGetFlag rewrites.
        /// </summary>
        public CycleTask[] GetCyclicFrames()
        {
            return m_cyclicFrames;
        }
        /// <summary>
        /// Keeps the caller's reference; later changes to the array or its entries take effect on
        /// the next cycle.
        /// </summary>
        public void SetCyclicFrames(CycleTask[] value)
        {
            m_cyclicFrames = value;
        }

        /// <summary>
        /// Creates the master before subscribing to its events, because every subscription and the
        /// throttle calls go through Master().
        /// </summary>
        public MasterBridge(IDeviceMonitor deviceMonitor)
        {
            Master(new CEcMasterDotNet());
            m_deviceMonitor = deviceMonitor;

            Master().OnEcNotification += this.EcNotification;
            Master().OnRasNotification += this.RasNotification;
			Master().OnPerfNotification += this.PerfMeasNotification;
			Master().OnDbgMsgNotification += this.DbgMsgNotification;
            Master().OnTranslateNotification += this.TranslateNotification;

            // throttle notifications: set any throttletime >0 (in ms) for the following notifications
            Master().ThrottleNotification(DN_NotifyCode.eEcNotification_CYCCMD_WKC_ERROR, 1000);
            // The second throttled code is given as a raw notification value; both codes receive
            // the same 1000 ms throttle time.
            Master().ThrottleNotification((DN_NotifyCode)0x1000F, 1000);
        }
        
        /// <summary>
        /// Handlers are removed before the master is disposed and its reference cleared; after
        /// this, every member that calls Master() dereferences null.
        /// </summary>
        public void Dispose()
        {
            Master().OnEcNotification -= this.EcNotification;
            Master().OnRasNotification -= this.RasNotification;
            Master().OnPerfNotification -= this.PerfMeasNotification;
            Master().OnDbgMsgNotification -= this.DbgMsgNotification;
            Master().OnTranslateNotification -= this.TranslateNotification;

            Master().Dispose();

            Master(null);
            m_deviceMonitor = null;
        }

        /// <summary>
        /// Passes the notification type, code, user data and description strings to the monitor
        /// unchanged.
        /// </summary>
        private void EcNotification(DN_NotifyType dwNotifyType, DN_NotifyCode dwNotification, object user_data, string[] sDescriptions)
        {
            m_deviceMonitor.OnNotify(dwNotifyType, dwNotification, user_data, sDescriptions);
        }

        /// <summary>
        /// Same forwarding as EcNotification, for remote-access notification codes.
        /// </summary>
        private void RasNotification(DN_NotifyType dwNotifyType, DN_RasNotifyCode dwNotification, object user_data, string[] sDescriptions)
        {
            m_deviceMonitor.OnRasNotify(dwNotifyType, dwNotification, user_data, sDescriptions);
        }

        /// <summary>
        /// Hands the performance measurement name and call count to the monitor's HandleStatus.
        /// </summary>
        private void PerfMeasNotification(string sPerfMeasName, uint dwNumOfCalls)
        {
            m_deviceMonitor.HandleStatus(sPerfMeasName, dwNumOfCalls);
        }

        /// <summary>
        /// Forwards debug log output, with its type and level, to the monitor's WriteLog.
        /// </summary>
        private void DbgMsgNotification(DN_EC_LOG_TYPE eLogType, DN_EC_LOG_LEVEL eLogLevel, string sMsg)
        {
            m_deviceMonitor.WriteLog(eLogType, eLogLevel, sMsg);
        }

        /// <summary>
        /// The monitor can replace msg through the ref parameter, which is how the master receives
        /// the translated text.
        /// </summary>
        private void TranslateNotification(uint dwMsg, ref string msg)
        {
            m_deviceMonitor.GetStringById(dwMsg, ref msg);
        }

        #endregion

        /// <summary>
        /// Either returns the remote server error straight away or returns the result of the
        /// master's Init, which also receives the StartWrapperTimingTask default.
        /// </summary>
        public EcWrapperDotNet.ECError Initialize(uint dwCycleTimeUs, DN_EC_T_INIT_MASTER_PARMS pMasterParms, DN_EC_T_INITRASPARAMS pRasParams, DN_EC_T_INIT_MBXGATEWAY_PARMS pMbxGwInitParms, bool ioApiAsyncMode, DN_EC_T_SIMULATOR_INIT_PARMS pSimInitParms, DN_EC_T_MONITOR_INIT_PARMS pMonitorParms, DN_EC_T_DAQ_INIT_PARMS pDaqParms)
        {
            // Check if a remote server is up, otherwise return
            // Note: We can do that here since pMasterParms is mandatory and pRasParams is optional
            if ((pMasterParms == null) && (pRasParams != null) && !(EcDefaultSettings.DisableCheckIfRemoteServerIsUp))
            {
                // The server check runs only when no master parameters are given, remote access
                // parameters are present and the check is not disabled in EcDefaultSettings; in
                // every other case Init runs without it.
                if (CEcMasterDotNet.IsRemoteServerUp(pRasParams.abyIpAddr, pRasParams.wPort) == false)
                {
                    return RemoteServerNotUpError;
                }
            }

            // All eight parameter objects are passed as received; ioApiAsyncMode should match the
            // mode later given to TryGetFlag.
            return Master().Init(dwCycleTimeUs, pMasterParms, pRasParams, pMbxGwInitParms, ioApiAsyncMode, pSimInitParms, pMonitorParms, pDaqParms, EcDefaultSettings.StartWrapperTimingTask);
        }

        public EcWrapperDotNet.ECError Shutdown()
        {
            // Undoes Initialize through the master's Deinit; the event subscriptions stay in place
            // until Dispose.
            return Master().Deinit();
        }

        public void SetDataBuffers(CycleTask[] cyclicFrames)
        {
            // Same effect as SetCyclicFrames; passing null switches TryGetFlag back to sending all
            // cyclic frames each cycle.
            SetCyclicFrames(cyclicFrames);
        }

        public EcWrapperDotNet.ECError GetVersion(out uint pdwVersion, out uint pdwRevision)
        {
            // Version and revision come back through the out parameters, with the master's result
            // code.
            return Master().GetVersion(out pdwVersion, out pdwRevision);
        }
        
        public string DescribeError(EcWrapperDotNet.ECError dwErrorCode)
        {
            // Starts from the master's own text for the code; when the text manager is loaded,
            // TranslateMessage may overwrite it through ref, keyed by the code's numeric value.
            string errorText = Master().GetErrorText(dwErrorCode);

            if (EcTextManager.Instance.IsLoaded)
            {
                EcTextManager.Instance.TranslateMessage((uint)dwErrorCode, ref errorText);
            }

            return errorText;
        }

        public EcWrapperDotNet.ECError ExchangeMailbox(uint dwSlaveId, byte[] pInBuf, uint dwInBufSize, out byte[] pOutBuf, uint dwOutBufSize, out uint pdwNumOutData)
        {
            // Mailbox exchange through the master's IoControl; the output buffer is produced by
            // the call, and its used length comes back in pdwNumOutData.
            return Master().IoControl(dwSlaveId, pInBuf, dwInBufSize, out pOutBuf, dwOutBufSize, out pdwNumOutData);
        }

        public string DecodeText(byte[] abyData, int nOffset, int nMaxLength)
        {
            // Converts master-encoded bytes into a string, reading from nOffset up to nMaxLength
            // bytes; ReadObject uses it for the text objects.
            return Master().ConvertMasterStringFromBytes(abyData, nOffset, nMaxLength);
        }

        public void SetEnabled(bool bEnable)
        {
            // Switches the master's performance measuring on or off; results are reported back
            // through PerfMeasNotification.
            Master().EnablePerformanceMeasuring(bEnable);
        }

        #region NativeMaster Methods

        /// <summary>
        /// Accepts the value and does nothing with it, as does SetTracing.
        /// </summary>
        public void SetRecording(bool value)
        { }

        public void SetTracing(bool value)
        { }

        /// <summary>
        /// Runs one cycle of master work. pbJobWorkDone is set only on the synchronous path, by the
        /// receive step.
        /// </summary>
        public void TryGetFlag(bool ioApiAsyncMode, out bool pbJobWorkDone)
        {
            pbJobWorkDone = false;

            // In async mode this call does no job work; it only triggers the EoE transmit when an
            // endpoint is installed, and pbJobWorkDone stays false.
            if (ioApiAsyncMode)
            {
                if (m_EoeInstalled)
                {
                    Master().EoeTriggerTxEvent(); // Trigger EOE driver transmit
                }
                return;
            }
            else
            {
                // The synchronous steps run in this order: user job 12, receiving all frames, the
                // EoE trigger, sending cyclic frames, then jobs 4, 6 and 13. The raw job values
                // are passed as given.
                ExecUserJob((DN_EC_T_USER_JOB)12);

                // Called directly instead of through ExecUserJob because this job also yields the
                // work-done flag; the same single error code is checked and reported.
                EcWrapperDotNet.ECError dwRes = Master().ExecJobProcessAllRxFrames(out pbJobWorkDone);
                if ((int)dwRes == CycUserErrorCode)
                {
                    m_deviceMonitor.ReportError(dwRes, Localization.Messages.WU());
                }

                if (m_EoeInstalled)
                {
                    Master().EoeTriggerTxEvent(); // Trigger EOE driver transmit
                }

                // is frame triggering needed ?
                if (this.GetCyclicFrames() != null)
                {
                    // GetCyclicFrames returns the same field on every call, so the length and the
                    // indexed entries refer to one array throughout the loop.
                    for (int i = 0; i < this.GetCyclicFrames().Length; i++)
                    {
                        CycleTask cycleTask = this.GetCyclicFrames()[i];

                        // Each entry counts down one per cycle and sends only when it reaches
                        // zero. With BuffersInUse set to 4, the task's frames go out on every fourth cycle.
                        // If the counter is ever 0 on entry, the uint subtraction wraps to
                        // 4294967295, and that task will not send again for about four billion
                        // cycles.
                        uint dwNumOfCycCalls = cycleTask.BytesInUse - 1u;
                        // Writes the decremented count back on the entry taken from the array.
                        cycleTask.BytesInUse = dwNumOfCycCalls;

                        // Example: when BuffersInUse is 2, the reload sets the counter to 2; the
                        // next cycle leaves it at 1 and the one after at 0, which sends and
                        // reloads, so this task sends on every second cycle.
                        if (dwNumOfCycCalls == 0)
                        {
                            // send next cyclic frames
                            Master().ExecJobSendCycFramesByTaskId(this.GetCyclicFrames()[i].AllocatorType);
                            // fetch value from config for next cycle
                            this.GetCyclicFrames()[i].BytesInUse = this.GetCyclicFrames()[i].BuffersInUse;
                        }
                    }
                }
                else
                {
                    // Without a schedule, all cyclic frames go out on every synchronous cycle.
                    ExecUserJob(DN_EC_T_USER_JOB.eUsrJob_SendAllCycFrames);
                }

                // These three jobs run after the frames have been sent and in this fixed order,
                // each one checked by ExecUserJob.
                ExecUserJob((DN_EC_T_USER_JOB)4);
                ExecUserJob((DN_EC_T_USER_JOB)6);
                ExecUserJob((DN_EC_T_USER_JOB)13);
            }
        }

        /// <summary>
        /// Runs one master job and passes only the CycUserErrorCode result on to the monitor; the
        /// result is not returned to the caller.
        /// </summary>
        private void ExecUserJob(DN_EC_T_USER_JOB eUserJob)
        {
            EcWrapperDotNet.ECError dwRes = Master().ExecJob(eUserJob);
            if ((int)dwRes == CycUserErrorCode)
            {
                m_deviceMonitor.ReportError(dwRes, Localization.Messages.WU());
            }
        }

		/// <summary>
		/// Three object indices are handled here by reading them through TransferSdo from the
		/// master's own slave id, subindex 0. Every other index goes to the master's object
		/// dictionary upload.
		/// </summary>
		public EcWrapperDotNet.ECError ReadObject(ushort dwIndex, uint dwContext, out object pObject)
		{
			pObject = null;

			// dwContext is passed in TransferSdo's timeout position and flags are 0. The whole
			// 32-byte buffer is decoded regardless of nResultLength, then whitespace is trimmed
			// from both ends.
			if (dwIndex == 0x1008)
			{
				uint nResultLength;
				byte[] abyInBuf = new byte[32];
				EcWrapperDotNet.ECError dwRetVal;
				// nResultLength is received but not used to limit the decode; DecodeText decides
				// where the text ends within the 32 bytes.
				dwRetVal = TransferSdo(CEcWrapperDotNet.s_MASTER_SLAVE_ID, (ushort)0x1008, (byte)0, abyInBuf, (uint)abyInBuf.Length, out nResultLength, dwContext, 0);
				if (dwRetVal == EcWrapperDotNet.ECError.DNERR_NOERROR)
				{
					pObject = DecodeText(abyInBuf, 0, abyInBuf.Length).Trim();
					return EcWrapperDotNet.ECError.DNERR_NOERROR;
				}
				return ObjectUploadError;
			}
			
			// Read and decoded the same way as 0x1008, but 'V' characters are first trimmed from
			// both ends: "V1.2.3 " becomes "1.2.3 " and then "1.2.3".
			if (dwIndex == 0x100A)
			{
				uint nResultLength;
				byte[] abyInBuf = new byte[32];
				EcWrapperDotNet.ECError dwRetVal;
				dwRetVal = TransferSdo(CEcWrapperDotNet.s_MASTER_SLAVE_ID, (ushort)0x100A, (byte)0, abyInBuf, (uint)abyInBuf.Length, out nResultLength, dwContext, 0);
				if (dwRetVal == EcWrapperDotNet.ECError.DNERR_NOERROR)
				{
					pObject = DecodeText(abyInBuf, 0, abyInBuf.Length).Trim(new char[] { 'V' }).Trim();
					return EcWrapperDotNet.ECError.DNERR_NOERROR;
				}
				return ObjectUploadError;
			}
			
			// The buffer size comes from the managed struct's size. The uploaded bytes are turned
			// back into that struct and wrapped by DN_EC_T_COE_OBJ2001_DESC.Create; each of the
			// three steps returns its own error unchanged, leaving pObject null.
			if (dwIndex == 0x2001)
			{
				uint dwSize = 0;
				var dwRes = CEcWrapperDotNet.GetSizeOfObject(new DN_EC_T_COE_OBJ2001(), out dwSize);
				if (dwRes != 0)
				{
					return dwRes;
				}

				uint nResultLength;
				byte[] binMasterDiagMem = new byte[dwSize];

				dwRes = TransferSdo(CEcWrapperDotNet.s_MASTER_SLAVE_ID, (ushort)0x2001, (byte)0, binMasterDiagMem, (uint)binMasterDiagMem.Length, out nResultLength, dwContext, 0);
				if (dwRes != 0)
				{
					return dwRes;
				}

				// Seeded with a fresh instance so CreateObjectFromBytes, which takes it by ref,
				// knows which type to fill.
				object objMasterDiagMem = new DN_EC_T_COE_OBJ2001();
				dwRes = CEcWrapperDotNet.CreateObjectFromBytes(binMasterDiagMem, ref objMasterDiagMem);
				if (dwRes != 0)
				{
					return dwRes;
				}
				
				pObject = DN_EC_T_COE_OBJ2001_DESC.Create((DN_EC_T_COE_OBJ2001)objMasterDiagMem);
				return EcWrapperDotNet.ECError.DNERR_NOERROR;
			}
			
			// Any index other than the three above is left entirely to the master, which also sets
			// pObject.
			return Master().SdoUploadMasterOd(dwIndex, dwContext, out pObject);
		}

		public EcWrapperDotNet.ECError TransferSdo(uint dwSlaveId, ushort wObIdx, byte bySubIdx, byte[] pData, uint dwDataBufSize, out uint pdwOutDataLen, uint dwTimeout, uint dwFlags)
		{
			// Uploads, meaning it reads the object into pData, up to dwDataBufSize bytes, with the
			// received length returned in pdwOutDataLen.
			return Master().CoeSdoUpload(dwSlaveId, wObIdx, bySubIdx, pData, dwDataBufSize, out pdwOutDataLen, dwTimeout, dwFlags);
		}

        public EcWrapperDotNet.ECError WriteSdoSegment(uint dwSlaveId, ushort wObIdx, byte bySubIdx, byte[] pData, uint dwDataLen, uint dwTimeout, uint dwFlags)
		{
            // Downloads dwDataLen bytes from pData to the slave's object through CoeSdoDownload.
            return Master().CoeSdoDownload(dwSlaveId, wObIdx, bySubIdx, pData, dwDataLen, dwTimeout, dwFlags);
		}

		public EcWrapperDotNet.ECError ReadOdList(uint dwSlaveId, DN_EC_T_COE_ODLIST_TYPE eListType, out ushort[] pwListData, uint dwListMaxElements, out uint dwListElements, uint dwTimeout)
		{
            // Object dictionary list of the requested type, up to dwListMaxElements indices; the
            // count actually returned comes back in dwListElements.
            return Master().CoeGetODList(dwSlaveId, eListType, out pwListData, dwListMaxElements, out dwListElements, dwTimeout);
		}

		public EcWrapperDotNet.ECError GetHandle(uint dwSlaveId, out IntPtr ppMailboxTfer)
		{
            // Creates a mailbox transfer handle with 0 as the first argument. SendFrame,
            // ReceiveFrame, Attach, Detach and Unregister take this handle and map to the master's
            // copy-to, copy-from, wait, abort and delete calls.
            return Master().MbxTferCreate(0, dwSlaveId, out ppMailboxTfer);
		}

		public EcWrapperDotNet.ECError SendFrame(IntPtr pMailboxTfer, byte[] pbInBuf, uint dwInBufSize)
		{
            return Master().MbxTferCopyTo(pMailboxTfer, pbInBuf, dwInBufSize);
		}

		public EcWrapperDotNet.ECError ReceiveFrame(IntPtr pMailboxTfer, byte[] pbOutBuf, uint dwOutBufSize, out uint pdwNumOutData)
		{
			return Master().MbxTferCopyFrom(pMailboxTfer, pbOutBuf, dwOutBufSize, out pdwNumOutData);
		}

		public EcWrapperDotNet.ECError Attach(IntPtr pMailboxTfer)
		{
			return Master().MbxTferWait(pMailboxTfer);
		}

        public EcWrapperDotNet.ECError Detach(IntPtr pMailboxTfer)
		{
			return Master().MbxTferAbort(pMailboxTfer);
		}

		public void Unregister(IntPtr pMailboxTfer)
		{
			// Deletes the transfer through the master, so the handle must not be passed to any of
			// the transfer methods afterwards.
			Master().MbxTferDelete(pMailboxTfer);
		}

        public EcWrapperDotNet.ECError GetObjectDescription(IntPtr pContext, uint dwSlaveId, ushort wObIndex, out DN_EC_T_COE_OBDESC pObDesc, uint dwTimeout)
		{
			// Object description lookup through CoeGetObjectDesc, using the slave id, index and
			// timeout.
			return Master().CoeGetObjectDesc(dwSlaveId, wObIndex, out pObDesc, dwTimeout);
		}

        public EcWrapperDotNet.ECError GetEntryDescription(IntPtr pContext, uint dwSlaveId, ushort wObIndex, byte bySubIndex, byte byDescMask, out DN_EC_T_COE_ENTRYDESC pEntryDesc, uint dwTimeout)
		{
			return Master().CoeGetEntryDesc(dwSlaveId, wObIndex, bySubIndex, byDescMask, out pEntryDesc, dwTimeout);
		}

        public EcWrapperDotNet.ECError WriteFoeFile(uint dwSlaveId, byte byDriveNo, byte[] pbyElementFlags, ushort wIDN, byte[] pbyData, uint dwDataLen, uint dwTimeout)
		{
			// Forwards to the master's SoeWrite with drive number, element flags and IDN;
			// ReadFoeFile uses SoeRead in the same way.
			return Master().SoeWrite(dwSlaveId, byDriveNo, pbyElementFlags, wIDN, pbyData, dwDataLen, dwTimeout);
		}

        public EcWrapperDotNet.ECError ReadFoeFile(uint dwSlaveId, byte byDriveNo, byte[] pbyElementFlags, ushort wIDN, byte[] pbyData, uint dwBufferLen, out uint pdwOutDataLen, uint dwTimeout)
		{
			return Master().SoeRead(dwSlaveId, byDriveNo, pbyElementFlags, wIDN, pbyData, dwBufferLen, out pdwOutDataLen, dwTimeout);
		}
		
		public EcWrapperDotNet.ECError LoadConfiguration(DN_EC_T_CNF_TYPE eCnfType, Stream oStream)
		{
			// Configures the network from a stream; LoadConfigurationBytes does the same from the
			// first dwCnfDataLen bytes of an array.
			return Master().ConfigureNetwork(eCnfType, oStream);
		}
		public EcWrapperDotNet.ECError LoadConfigurationBytes(DN_EC_T_CNF_TYPE eCnfType, byte[] pbyCnfData, uint dwCnfDataLen)
		{
			return Master().ConfigureNetwork(eCnfType, pbyCnfData, dwCnfDataLen);
		}

        public EcWrapperDotNet.ECError SaveConfigurationBytes(DN_EC_T_CNF_TYPE eCnfType, byte[] pbyCnfData, uint dwCnfDataLen)
		{
			// Forwards to the master's ConfigLoad with the same three arguments the byte overload
			// of ConfigureNetwork takes.
			return Master().ConfigLoad(eCnfType, pbyCnfData, dwCnfDataLen);
		}	
			
		public EcWrapperDotNet.ECError SelectSlave(ushort wFixedAddr)
		{
			// Forwards the fixed address to ConfigExcludeSlave.
			return Master().ConfigExcludeSlave(wFixedAddr);
		}

        public EcWrapperDotNet.ECError Start()
		{
			// Forwards to ConfigApply.
			return Master().ConfigApply();
		}

		public EcWrapperDotNet.ECError StartPacketCapture(DN_EC_T_PACKETCAPTURE_PARMS pPcapParams)
		{
			// Start and Stop map to OpenPacketCapture and ClosePacketCapture; the configure, clear
			// and apply methods below map to live start, live stop and backtrace capture.
			return Master().OpenPacketCapture(pPcapParams);
		}

        public EcWrapperDotNet.ECError StopPacketCapture()
		{
			return Master().ClosePacketCapture();
		}

		public EcWrapperDotNet.ECError GetPacketCaptureInfo(out DN_EC_T_PACKETCAPTURE_INFO pPcapInfo)
		{
			return Master().GetPacketCaptureInfo(out pPcapInfo);
		}

		public EcWrapperDotNet.ECError GetMonitorStatus(out DN_EC_T_MONITOR_STATUS pMonitorStatus)
		{
			return Master().GetMonitorStatus(out pMonitorStatus);
		}

		public EcWrapperDotNet.ECError ConfigurePacketCapture(DN_EC_T_PACKETCAPTURE_PARMS pPcapParams)
		{
			return Master().StartLivePacketCapture(pPcapParams);
		}

		public EcWrapperDotNet.ECError ClearPacketCapture()
		{
			return Master().StopLivePacketCapture();
		}

		public EcWrapperDotNet.ECError ApplyPacketCapture(DN_EC_T_PACKETCAPTURE_PARMS pPcapParams)
		{
			return Master().BacktracePacketCapture(pPcapParams);
		}

        public EcWrapperDotNet.ECError ConfigureDcm(ref DN_EC_T_DCM_CONFIG pDcmConfig, uint dwDcmConfigSize)
		{
			// The DCM configuration is passed by ref together with its size, so the master may
			// change the caller's struct.
			return Master().DcmConfigure(ref pDcmConfig, dwDcmConfigSize);
		}

		public EcWrapperDotNet.ECError GetCyclicConfigs(out DN_EC_T_CYC_CONFIG_DESC[] pCycConfig)
		{
			return Master().GetCyclicConfigInfo(out pCycConfig);
		}

		public EcWrapperDotNet.ECError GetRegisterResults(out DN_EC_T_REGISTERRESULTS pRegisterResults)
		{
			// Forwards to RegisterClient, which fills the registration results; Stop undoes it
			// with UnregisterClient.
			return Master().RegisterClient(out pRegisterResults);
		}

        public EcWrapperDotNet.ECError Stop()
        {
			return Master().UnregisterClient();
		}

		public EcWrapperDotNet.ECError GetSlaveAddresses(uint dwSlaveId, out ushort wState, out ushort wErrorCode)
		{
			// Returns the slave state and error code through the out parameters, using
			// GetSlaveState.
			return Master().GetSlaveState(dwSlaveId, out wState, out wErrorCode);
		}

        public EcWrapperDotNet.ECError SetSlaveTimeout(uint dwSlaveId, ushort wState, uint nTimeout)
		{
			// Asks the master to put the slave into wState, waiting up to nTimeout.
			return Master().SetSlaveState(dwSlaveId, wState, nTimeout);
		}

		public DN_EC_T_STATE GetState()
		{
			// Returns the master state directly rather than an error code.
			return Master().GetMasterState();
		}

		public EcWrapperDotNet.ECError RequestState(uint dwTimeout, DN_EC_T_STATE eState)
		{
			// Requests master state eState, waiting up to dwTimeout.
			return Master().SetMasterState(dwTimeout, eState);
		}

		public bool IsOperational()
		{
			// Returns the result of waiting for the master's timing task event.
			return Master().WaitForTimingTaskEvent();
		}

        public EcWrapperDotNet.ECError SetNetworkAddress(bool bSynchronMac, string MacAddress, string IpAddress)
        {
            // Installs the EoE endpoint with the given MAC and IP strings; only a successful
            // install turns on the per-cycle EoE trigger.
            EcWrapperDotNet.ECError res = Master().EoeInstallEndpoint(bSynchronMac, MacAddress, IpAddress);
            if (res == EcWrapperDotNet.ECError.DNERR_NOERROR)
            {
                m_EoeInstalled = true;
            }
            return res;
        }

        public EcWrapperDotNet.ECError Reset()
        {
            // Uninstalls the EoE endpoint; the trigger is turned off only if the uninstall
            // succeeds.
            EcWrapperDotNet.ECError res = Master().EoeUninstallEndpoint();
            if (res == EcWrapperDotNet.ECError.DNERR_NOERROR)
            {
                m_EoeInstalled = false;
            }
            return res;
        }

        /// <summary>
        /// Direct process data access
        /// </summary>
        public EcWrapperDotNet.ECError SendPayload(bool bOutputData, uint dwOffset, byte[] pbyData, uint dwSize, uint dwFlags)
		{
			// Forwards to the master's GetProcessData, which works on pbyData at dwOffset for
			// dwSize with the given flags; SendPayloadRaw uses SetProcessDataBits.
			return Master().GetProcessData(bOutputData, dwOffset, pbyData, dwSize, dwFlags);
		}

        public EcWrapperDotNet.ECError SendPayloadRaw(bool bOutputData, uint dwOffset, byte[] pbyData, uint dwSize, uint dwFlags)
		{
			return Master().SetProcessDataBits(bOutputData, dwOffset, pbyData, dwSize, dwFlags);
		}

		public EcWrapperDotNet.ECError ReadSlaveRegister(uint dwSlaveId, bool bOutputData, uint dwOffset, ushort wSize, byte[] pbyInData, uint dwTimeOut)
		{
			// Forwards to ForceProcessDataBits; the next two methods release forced bits for a
			// range or for all of a slave.
			return Master().ForceProcessDataBits(dwSlaveId, bOutputData, dwOffset, wSize, pbyInData, dwTimeOut);
		}

        public EcWrapperDotNet.ECError ReadSlaveRegisterCount(uint dwSlaveId, bool bOutputData, uint dwOffset, ushort wSize, uint dwTimeOut)
		{
			return Master().ReleaseProcessDataBits(dwSlaveId, bOutputData, dwOffset, wSize, dwTimeOut);
		}

        public EcWrapperDotNet.ECError SetCycleTime(uint dwSlaveId, uint dwTimeOut)
		{
			return Master().ReleaseAllProcessDataBits(dwSlaveId, dwTimeOut);
		}
		
		/// <summary>
		/// Bus Access
		/// </summary>
        public EcWrapperDotNet.ECError WriteMailbox(byte byCmd, uint dwAddr, byte[] pbyData, ushort wLen, uint dwTimeout)
		{
			// Sends a single raw bus command with the given command byte, address, data and
			// length.
			return Master().TferSingleRawCmd(byCmd, dwAddr, pbyData, wLen, dwTimeout);
		}

        public EcWrapperDotNet.ECError Enable()
		{
			// Forwards to ForceSlvStatCollection; GetSlaveStatistics then reads the collected
			// statistics for a device.
			return Master().ForceSlvStatCollection();
		}

        public EcWrapperDotNet.ECError GetSlaveStatistics(uint dwDevice, out DN_EC_T_SLVSTATISTICS_DESC pStatistics)
		{
			return Master().GetSlvStatistics(dwDevice, out pStatistics);
		}

		///////////////////////////////////////////////////////
		// Slave Access
		public EcWrapperDotNet.ECError GetSlaveExtendedInfo(uint nSlaveId, out EcSlaveInfoDesc slaveInfoDesc)
		{
            slaveInfoDesc = new EcSlaveInfoDesc();
			return EcWrapperDotNet.ECError.DNERR_NOERROR;
		}

        public EcWrapperDotNet.ECError WriteSlaveData(bool bFixedAddress, ushort wRegOffset, ushort wSlavePhysAddrOrAlias, byte[] pbyData, ushort wSize, uint dwTimeout)
		{
			// Register and EEPROM access: this method and the four after it forward the address
			// mode, offset and slave address to the register read, identification read, register
			// write, EEPROM read and EEPROM write.
			return Master().ReadSlaveRegister(bFixedAddress, wRegOffset, wSlavePhysAddrOrAlias, pbyData, wSize, dwTimeout);
		}

        public EcWrapperDotNet.ECError ReadSlaveWord(bool bFixedAddress, ushort wRegOffset, ushort wSlavePhysAddrOrAlias, out ushort pwSlaveId, uint dwTimeout)
		{
            return Master().ReadSlaveIdentification(bFixedAddress, wRegOffset, wSlavePhysAddrOrAlias, out pwSlaveId, dwTimeout);
		}

        public EcWrapperDotNet.ECError WriteSlaveDataFast(bool bFixedAddress, ushort wRegOffset, ushort wSlavePhysAddrOrAlias, byte[] pbyData, ushort wSize, uint dwTimeout)
		{
            return Master().WriteSlaveRegister(bFixedAddress, wRegOffset, wSlavePhysAddrOrAlias, pbyData, wSize, dwTimeout);
		}

        public EcWrapperDotNet.ECError ReadSlaveData(bool bFixedAddress, ushort wRegOffset, ushort wSlavePhysAddrOrAlias, byte[] pbyData, uint dwSize, out uint pdwOutDataLen, uint dwTimeout)
		{
            return Master().ReadSlaveEEPRom(bFixedAddress, wRegOffset, wSlavePhysAddrOrAlias, pbyData, dwSize, out pdwOutDataLen, dwTimeout);
		}

        public EcWrapperDotNet.ECError WriteSlaveDataAsync(bool bFixedAddress, ushort wRegOffset, ushort wSlavePhysAddrOrAlias, byte[] pbyData, uint dwSize, uint dwTimeout)
		{
            return Master().WriteSlaveEEPRom(bFixedAddress, wRegOffset, wSlavePhysAddrOrAlias, pbyData, dwSize, dwTimeout);
		}
		
		//FoE
		public EcWrapperDotNet.ECError ExchangeNamedData(uint dwSlaveId, string szFileName, uint dwPassword, byte[] pbyData, uint dwDataBufferSize, out uint pdwOutDataLen, uint dwTimeout, uint dwFileBufferSize)
		{
			// FoE file upload into pbyData, with the received length in pdwOutDataLen; the next
			// three methods map to upload request, download and download request.
			return Master().FoeFileUpload(dwSlaveId, szFileName, dwPassword, pbyData, dwDataBufferSize, out pdwOutDataLen, dwTimeout, dwFileBufferSize);
		}
		
		public EcWrapperDotNet.ECError SetNamedValue(IntPtr pMbxTfer, uint dwSlaveId, string szFileName, uint dwPassword, uint dwTimeout, uint dwFileBufferSize)
		{
			return Master().FoeUploadReq(pMbxTfer, dwSlaveId, szFileName, dwPassword, dwTimeout, dwFileBufferSize);
		}

        public EcWrapperDotNet.ECError WriteNamedData(uint dwSlaveId, string szFileName, uint dwPassword, byte[] pbyData, uint dwDataLen, uint dwTimeout, uint dwFileBufferSize)
		{
			return Master().FoeFileDownload(dwSlaveId, szFileName, dwPassword, pbyData, dwDataLen, dwTimeout, dwFileBufferSize);
		}
		
		public EcWrapperDotNet.ECError SetNamedValueAsync(IntPtr pMbxTfer, uint dwSlaveId, string szFileName, uint dwPassword, uint dwTimeout, uint dwFileBufferSize)
		{
			return Master().FoeDownloadReq(pMbxTfer, dwSlaveId, szFileName, dwPassword, dwTimeout, dwFileBufferSize);
		}
		
		//Bus Scan
		public EcWrapperDotNet.ECError WriteSiiRegister(DN_ESC_SII_REG SiiReg, uint dwSize)
		{
			// Sets the SII register and size read during bus scan; SelectDevice then runs ScanBus
			// with the timeout.
			return Master().SetBusCnfReadProp(SiiReg, dwSize);
		}
		public EcWrapperDotNet.ECError SelectDevice(uint dwTimeout)
		{
            return Master().ScanBus(dwTimeout);
		}
		
		// Self test
		public EcWrapperDotNet.ECError StartSelfTestScan(DN_EC_T_SELFTESTSCAN_PARMS pSelfTestParms)
		{
			// Self test scan with the given parameters; CancelSelfTest forwards to RescueScan.
			return Master().SelfTestScan(pSelfTestParms);
		}
		
		/// <summary>
		/// Rescue Scan
		/// </summary>
		public EcWrapperDotNet.ECError CancelSelfTest(uint dwTimeout)
		{
            return Master().RescueScan(dwTimeout);
		}

        public EcWrapperDotNet.ECError SetOption(bool bStartDetection, uint dwTimeout)
		{
            // Starts or stops bad connection detection, depending on bStartDetection.
            return Master().BadConnectionsDetect(bStartDetection, dwTimeout);
		}

        public EcWrapperDotNet.ECError GetStatusNotification(out DN_EC_T_SB_STATUS_NTFY_DESC pNotifyData)
		{
            // Returns the current bus scan status notification data.
            return Master().GetScanBusStatus(out pNotifyData);
		}

		/// <summary>
		/// Slave information
		/// </summary>

        public uint GetSlaveStateCode(ushort wSlaveFixedAddr)
		{
			// Returns the slave id the master has for a fixed address, not an error code;
			// GetSlaveCount maps the other way, from id to fixed address.
			return Master().GetSlaveId(wSlaveFixedAddr);
		}

        public EcWrapperDotNet.ECError GetSlaveCount(uint dwSlaveId, out ushort pwSlaveFixedAddr)
		{
            return Master().GetSlaveFixedAddr(dwSlaveId, out pwSlaveFixedAddr);
		}

        public EcWrapperDotNet.ECError GetSlaveInfo(bool bOnlyConnSlaves, ushort wSlaveFixedAddr, out DN_EC_T_GET_SLAVE_INFO pGetSlaveInfo)
		{
            // The three slave info methods forward to the general, configured and bus-level
            // queries, each limited to connected slaves when bOnlyConnSlaves is set.
            return Master().GetSlaveInfo(bOnlyConnSlaves, wSlaveFixedAddr, out pGetSlaveInfo);
		}

        public EcWrapperDotNet.ECError GetConfiguredSlaveInfo(bool bOnlyConnSlaves, ushort wSlaveFixedAddr, out DN_EC_T_CFG_SLAVE_INFO pGetSlaveInfo)
		{
            return Master().GetCfgSlaveInfo(bOnlyConnSlaves, wSlaveFixedAddr, out pGetSlaveInfo);
		}

        public EcWrapperDotNet.ECError GetBusSlaveInfo(bool bOnlyConnSlaves, ushort wSlaveFixedAddr, out DN_EC_T_BUS_SLAVE_INFO pGetSlaveInfo)
		{
            return Master().GetBusSlaveInfo(bOnlyConnSlaves, wSlaveFixedAddr, out pGetSlaveInfo);
		}

        public uint GetCycleCounter()
		{
			// Returns the number of connected slaves; GetWorkingCounter returns the number of
			// configured slaves.
			return Master().GetNumConnectedSlaves();
		}
		
		public uint GetWorkingCounter()
		{
			return Master().GetNumConfiguredSlaves();
		}

        public EcWrapperDotNet.ECError GetSlaveAlStatus(bool bOnlyConnSlaves, ushort wSlaveFixedAddr, out ushort pwNumOf)
		{
            // Number of input variables of the slave; GetSlaveAlStatusCode returns the number of
            // output variables.
            return Master().GetSlaveInpVarInfoNumOf(bOnlyConnSlaves, wSlaveFixedAddr, out pwNumOf);
		}

        public EcWrapperDotNet.ECError GetSlaveAlStatusCode(bool bOnlyConnSlaves, ushort wSlaveFixedAddr, out ushort pwNumOf)
		{
            return Master().GetSlaveOutpVarInfoNumOf(bOnlyConnSlaves, wSlaveFixedAddr, out pwNumOf);
		}

		public EcWrapperDotNet.ECError GetProcessVarsEx(bool bOnlyConnSlaves, ushort wSlaveFixedAddr, ushort wSize, out DN_EC_T_PROCESS_VAR_INFO_EX[] pProcessVarInfoUser, out ushort pwNumOfProcessVarInfo)
		{
            // Extended input variable info, up to wSize entries; the Async variant returns the
            // output variables instead.
            return Master().GetSlaveInpVarInfoEx(bOnlyConnSlaves, wSlaveFixedAddr, wSize, out pProcessVarInfoUser, out pwNumOfProcessVarInfo);
		}

		public EcWrapperDotNet.ECError GetProcessVarsExAsync(bool bOnlyConnSlaves, ushort wSlaveFixedAddr, ushort wSize, out DN_EC_T_PROCESS_VAR_INFO_EX[] pProcessVarInfoUser, out ushort pwNumOfProcessVarInfo)
		{
            return Master().GetSlaveOutpVarInfoEx(bOnlyConnSlaves, wSlaveFixedAddr, wSize, out pProcessVarInfoUser, out pwNumOfProcessVarInfo);
		}

        public EcWrapperDotNet.ECError GetProcessVars(bool bOnlyConnSlaves, ushort wSlaveFixedAddr, ushort wSize, out DN_EC_T_PROCESS_VAR_INFO[] pProcessVarInfoUser, out ushort pwNumOfProcessVarInfo)
		{
            // Input variable info, up to wSize entries; the Async variant returns the output
            // variables.
            return Master().GetSlaveInpVarInfo(bOnlyConnSlaves, wSlaveFixedAddr, wSize, out pProcessVarInfoUser, out pwNumOfProcessVarInfo);
		}

        public EcWrapperDotNet.ECError GetProcessVarsAsync(bool bOnlyConnSlaves, ushort wSlaveFixedAddr, ushort wSize, out DN_EC_T_PROCESS_VAR_INFO[] pProcessVarInfoUser, out ushort pwNumOfProcessVarInfo)
		{
            return Master().GetSlaveOutpVarInfo(bOnlyConnSlaves, wSlaveFixedAddr, wSize, out pProcessVarInfoUser, out pwNumOfProcessVarInfo);
		}

        public EcWrapperDotNet.ECError GetAoeNetId(uint dwSlaveId, out DN_EC_T_AOE_NETID pAoeNetId)
		{
			// Reads the slave's AoE net id.
			return Master().AoeGetSlaveNetId(dwSlaveId, out pAoeNetId);
		}

        public EcWrapperDotNet.ECError ExchangeAoeRequest(uint dwSlaveId, ref DN_EC_T_AOE_NETID pAoeNetId, ushort nPort, uint dwIndexGroup, uint dwIndexOffset, uint nLength, byte[] pbyData, out uint pdwErrorCode, out uint pdwReadLength, out uint pdwAmsErrorCode, uint dwTimeout)
		{
			// AoE read; the net id is passed by ref, so the master may update the caller's value.
			return Master().AoeRead(dwSlaveId, ref pAoeNetId, nPort, dwIndexGroup, dwIndexOffset, nLength, pbyData, out pdwErrorCode, out pdwReadLength, out pdwAmsErrorCode, dwTimeout);
		}
		
        public EcWrapperDotNet.ECError SendAoeRequest(uint dwSlaveId, DN_EC_T_AOE_NETID pAoeNetId, ushort nPort, uint dwIndexGroup, uint dwIndexOffset, uint nLength, byte[] pbyData, out uint pdwErrorCode, out uint pdwAmsErrorCode, uint dwTimeout)
        {
			// AoE write; the net id parameter is passed to the master by ref, so any change the
			// master makes stays in this method's copy.
			return Master().AoeWrite(dwSlaveId, ref pAoeNetId, nPort, dwIndexGroup, dwIndexOffset, nLength, pbyData, out pdwErrorCode, out pdwAmsErrorCode, dwTimeout);
		}

        public EcWrapperDotNet.ECError SendAoeCommand(uint dwSlaveId, DN_EC_T_AOE_NETID pAoeNetId, ushort nPort, uint dwIndexGroup, uint dwIndexOffset, uint nReadLength, uint nWriteLength, byte[] pbyData, out uint pdwErrorCode, out uint pdwReadLength, out uint pdwAmsErrorCode, uint dwTimeout)
		{
			// AoE combined read and write, with separate read and write lengths over the same
			// pbyData buffer.
			return Master().AoeReadWrite(dwSlaveId, ref pAoeNetId, nPort, dwIndexGroup, dwIndexOffset, nReadLength, nWriteLength, pbyData, out pdwErrorCode, out pdwReadLength, out pdwAmsErrorCode, dwTimeout);
		}
		
		public EcWrapperDotNet.ECError GetMacAddress(out DN_ETHERNET_ADDRESS macAddr)
		{
            // Returns the master's source MAC address.
            return Master().GetSrcMacAddress(out macAddr);
		}

		public EcWrapperDotNet.ECError GetMasterInfo(out DN_EC_T_MASTER_INFO pMasterInfo)
		{
			return Master().GetMasterInfo(out pMasterInfo);
		}

		public EcWrapperDotNet.ECError SetSlaveFlag(ushort wDstFixedAddr, bool bPowerOn)
		{
            // Switches slave power according to bPowerOn; the methods below disconnect or connect
            // ports and set, generate or reset port errors and link-down events.
            return Master().PowerSlave(wDstFixedAddr, bPowerOn);
		}

        public EcWrapperDotNet.ECError SetSlaveByte(ushort wDstFixedAddr, byte bPortIndex)
		{
			return Master().DisconnectPort(wDstFixedAddr, bPortIndex);
		}

        public EcWrapperDotNet.ECError SetSlaveRegister(ushort wDstFixedAddr, byte bPortIndexA, ushort wDstFixedAddrB, byte bPortIndexB)
		{
			return Master().ConnectPorts(wDstFixedAddr, bPortIndexA, wDstFixedAddrB, bPortIndexB);
		}
		
		public EcWrapperDotNet.ECError SetSlaveBitFlag(ushort wDstFixedAddr, byte bPortIndex, bool bActivate)
		{
			return Master().SetErrorAtSlavePort(wDstFixedAddr, bPortIndex, bActivate);
		}

        public EcWrapperDotNet.ECError ConfigureSlaveAccess(ushort wDstFixedAddr, byte bPortIndex, bool bActivate, uint dwFrames, uint dwFramerate, uint dwTimeout)
		{
			return Master().SetErrorGenerationAtSlavePort(wDstFixedAddr, bPortIndex, bActivate, dwFrames, dwFramerate, dwTimeout);
		}

        public EcWrapperDotNet.ECError ResetSlave(ushort wDstFixedAddr)
		{
			return Master().ResetErrorGenerationAtSlavePorts(wDstFixedAddr);
		}		

        public EcWrapperDotNet.ECError SetSlaveTimeoutFlag(ushort wDstFixedAddr, byte bPortIndex, bool bActivate, uint dwTimeout)
		{
			return Master().SetLinkDownAtSlavePort(wDstFixedAddr, bPortIndex, bActivate, dwTimeout);
		}
		
        public EcWrapperDotNet.ECError SetSlaveCounters(ushort wDstFixedAddr, byte bPortIndex, uint dwLinkDownTime,uint dwLinkUpTime, uint dwRepeatCount)
		{
			return Master().SetLinkDownGenerationAtSlavePort(wDstFixedAddr, bPortIndex, dwLinkDownTime, dwLinkUpTime, dwRepeatCount);
		}

        public EcWrapperDotNet.ECError ClearSlaveErrors(ushort wDstFixedAddr)
		{
			return Master().ResetLinkDownGenerationAtSlavePorts(wDstFixedAddr);
		}
		
		public EcWrapperDotNet.ECError ExchangeSlaveData(uint dwCode, byte[] pbyInBuf, ushort wInBufSize, out byte[] ppOutBuf, ushort wOutBufSize, out uint pdwNumOutData)
		{
			// Forwards an application notification code with in and out buffers to the master's
			// NotifyApp.
			return Master().NotifyApp(dwCode, pbyInBuf, wInBufSize, out ppOutBuf, wOutBufSize, out pdwNumOutData);
		}

		/////////////////////
		/// DAQ functions

		public EcWrapperDotNet.ECError WriteSlaveBuffer(byte[] pbyUIFile, ushort dwUIFileLen)
		{
			// Loads a DAQ configuration from the first dwUIFileLen bytes; Connect applies it
			// through DaqConfigApply.
			return Master().DaqConfigLoadFromMemory(pbyUIFile, dwUIFileLen);
		}

		public EcWrapperDotNet.ECError Connect()
		{
			return Master().DaqConfigApply();
		}

		public EcWrapperDotNet.ECError GetDaqRecordStatistics(out DN_EC_T_DAQ_REC_STATISTIC pDaqRecStats)
		{
			// DAQ recording statistics; StartDaq and StopDaq begin and end recording, and Flush
			// runs DaqProcessRt.
			return Master().DaqGetStatistic(out pDaqRecStats);
		}
		
		public EcWrapperDotNet.ECError StartDaq(uint dwDaqRecCnt)
		{
			return Master().DaqRecStart(dwDaqRecCnt);
		}
		
		public EcWrapperDotNet.ECError StopDaq(uint bFlushRecBuffer)
		{
			return Master().DaqRecStop(bFlushRecBuffer);
		}

		public EcWrapperDotNet.ECError Flush()
		{
			return Master().DaqProcessRt();
		}

		////////////////////////////////////////////////////////////////////////////
		// Direct mem access functions

		public EcWrapperDotNet.ECError GetDaqMemoryInfo(out DN_EC_T_DAQ_MEMORY_INFO pMemLogInfo)
		{
			// Memory logging info; the next three methods read variable descriptions, raw log data
			// and a single variable's value as text.
			return Master().DaqMemoryGetInfo(out pMemLogInfo);
		}

		public EcWrapperDotNet.ECError GetDaqMemoryVariables(out DN_EC_T_DAQ_MEMORY_VARIABLE[] aMemLogDesc, uint dwMemLogDescCount)
		{
			return Master().DaqMemoryGetVariables(out aMemLogDesc, dwMemLogDescCount);
		}
		
		public EcWrapperDotNet.ECError ReadDaqMemory(uint dwMemLogIdx, byte[] pbyDest, uint dwDestSize)
		{
			return Master().DaqMemoryGetData(dwMemLogIdx, pbyDest, dwDestSize);
		}

		public EcWrapperDotNet.ECError WriteDaqVariable(DN_EC_T_DAQ_MEMORY_VARIABLE pMemLogInfo, byte[] pbyMemLogData, out string sValue, uint dwValueBufSize)
		{
			return Master().DaqMemoryGetVariableValue(pMemLogInfo, pbyMemLogData, out sValue, dwValueBufSize);
		}

        public EcWrapperDotNet.ECError SetDaqSampling(uint dwTaskObjectId, uint dwPerfMeasObjectId)
		{
            // Resets the performance measurement identified by task and object id.
            return Master().PerfMeasResetByTaskId(dwTaskObjectId, dwPerfMeasObjectId);
		}

        public EcWrapperDotNet.ECError GetPerfMeasurements(uint dwTaskObjectId, uint dwPerfMeasObjectId, DN_EC_T_PERF_MEAS_VAL[] pValues, DN_EC_T_PERF_MEAS_HISTOGRAM[] pHistogram, uint dwArraySize)
		{
            // Raw values and histograms are copied into caller arrays of dwArraySize; the next two
            // methods return info and the number of measurements for a task.
            return Master().PerfMeasGetRawByTaskId(dwTaskObjectId, dwPerfMeasObjectId, pValues, pHistogram, dwArraySize);
		}

        public EcWrapperDotNet.ECError GetPerfMeasurementInfo(uint dwTaskObjectId, uint dwPerfMeasObjectId, out DN_EC_T_PERF_MEAS_INFO[] pInfo, uint dwArraySize)
		{
            return Master().PerfMeasGetInfoByTaskId(dwTaskObjectId, dwPerfMeasObjectId, out pInfo, dwArraySize);
		}

        public EcWrapperDotNet.ECError GetPerfCounter(uint dwTaskObjectId, out uint pdwNumOf)
		{
            return Master().PerfMeasGetNumOfByTaskId(dwTaskObjectId, out pdwNumOf);
		}

        public EcWrapperDotNet.ECError GetTimestamps(out uint dwMemLimit, out uint dwMemUsed)
		{
            // Returns the master's memory limit and current usage.
            return Master().GetMemoryUsage(out dwMemLimit, out dwMemUsed);
		}
		#endregion
    }
}
