/*
 * Wraps another NativeMaster and passes each master call on to it unchanged, adding numbered debug
 * tracing and error reporting around most of them. A traced call takes an id from OpDebugStart,
 * forwards its arguments to m_GlobalInstance, then hands the result to OpDebugEnd, which returns
 * it untouched. Whether trace lines are raised as core notifications depends on the global GUI
 * debug level, read afresh at each check: full level traces starts and ends, and error level
 * traces only failed ends. Separately from the level, a non-OK ECError given to OpDebugEnd is
 * reported to the device monitor under the label before '(' in the end text. Dispose releases the
 * wrapped master and clears every reference, so it must be the last call.
 */
using System;
using System.IO;
using System.Threading;
using EcWrapperDotNet;
using EniImport;

#pragma warning disable CS0419

namespace App.EtherCat.Wrapper
{
    /// <summary>
    /// Exposes the same members as the NativeMaster it holds, so callers can use it in place of
    /// that instance. Members that return ECError mostly pass through the start/end helpers;
    /// members returning void, bool, strings or counters either forward directly or use the text
    /// overload of OpDebugEnd.
    /// </summary>
    class LoggingWrapper : NativeMaster, IDisposable
    {
        #region [private Members]
        /// <summary>
        /// Receives the trace lines: OpDebugMessage raises each one here as an EDebug core
        /// notification. Dispose sets it to null.
        /// </summary>
        SeldaLor.EcAppInstance    m_AppInstance;
        /// <summary>
        /// Source of operation ids. It only changes through Interlocked.Increment, so calls on
        /// different threads get distinct ids. It starts at 0, so the first id is 1, and after
        /// int.MaxValue increments it wraps to int.MinValue.
        /// </summary>
        int        m_nOpCounter;
        /// <summary>
        /// Gets every non-OK ECError passed to the ECError overload of OpDebugEnd, together with a
        /// short label, at any log level, including levels that trace nothing.
        /// </summary>
        IDeviceMonitor          m_DeviceMonitor;
        /// <summary>
        /// The wrapped master that does the real work; every member of the NativeMaster region
        /// calls it. This wrapper owns it: Dispose disposes it.
        /// </summary>
        NativeMaster            m_GlobalInstance;

        /// <summary>
        /// Log Level
        /// </summary>
        private SeldaLor.ELogLevel LogLevel
        {
            // Not cached, so a change to the global GUI debug level takes effect on the next
            // traced call. OpDebugEnd may read it twice in one call, once for each branch test.
            get
            {
                return SeldaLor.EcDefaultSettings.GuiDebugMessageLevel;
            }
        }
        #endregion

        #region [Constructor, Destructor]

        /// <summary>
        /// Only stores the three references; none is checked for null here. A null app instance
        /// fails only when a trace line is raised, and a null monitor fails only on the first
        /// reported failure.
        /// </summary>
        public LoggingWrapper(SeldaLor.EcAppInstance appInstance, IDeviceMonitor deviceMonitor, NativeMaster globalInstance)
        {
            m_AppInstance       = appInstance;
            m_DeviceMonitor     = deviceMonitor;
            m_GlobalInstance    = globalInstance;
        }

        #endregion
        
        #region [Operation Debug Output helpers]

        /// <summary>
        /// Allocates the id that ties the start and end lines of one call together, then, at full
        /// level only, formats strOp with args and raises it. The id is taken even when nothing is
        /// logged, so at error level the failure lines that do appear skip numbers, e.g. #0003 then
        /// #0007. With no args and no braces, as in 'G() - ', String.Format returns strOp
        /// unchanged.
        /// </summary>
        private int OpDebugStart(string strOp, params object[] args)
        {
            // The atomic increment returns the new value, so two threads entering at once still
            // get different ids; a plain ++ on the field could give both the same number.
            int nOpId = Interlocked.Increment(ref m_nOpCounter);
            if (LogLevel == SeldaLor.ELogLevel.EFull)
            {
                // Display Debug Message
                OpDebugMessage(nOpId, String.Format(strOp, args));
            }
          

            return nOpId;
        }
        /// <summary>
        /// Traces the outcome and returns result unchanged, which lets callers write return
        /// OpDebugEnd(...). At full level every outcome is traced, at error level only non-OK
        /// codes, and at other levels nothing. The code is appended after formatting with no
        /// separator, so it prints as its enum name, e.g. 'G() - Result - DN_E_OK'. Formatting only
        /// happens on the paths that log, but callers evaluate the args before this method runs.
        /// </summary>
        private ECError OpDebugEnd(int nOpId, ECError result, string strOp, params object[] args)
        {
            if (LogLevel == SeldaLor.ELogLevel.EFull)
            {
                // Display Debug Message
                OpDebugMessage(nOpId, String.Format(strOp, args) + result);
            }
            else if (LogLevel == SeldaLor.ELogLevel.EError)
            {
                // At error level, successful results are suppressed, so only failures reach the
                // GUI.
                if(result != ECError.DN_E_OK)
                {
                    // Display Debug Message
                    OpDebugMessage(nOpId, String.Format(strOp, args) + result);
                }
            }

            // Update LastError explicitly
            if(result != ECError.DN_E_OK)
            {
                // Keeps only the text before the first '(' as the monitor label, e.g. 'BX() - Succ
                // - DataType:{0}, ...' becomes 'BX'. If strOp had no '(', Split would return it
                // whole. This runs for every failure at any log level, so monitor reporting does
                // not depend on tracing being on.
                strOp = strOp.Split('(')[0];
                // This is the class's only ReportError call, so results that do not pass through
                // this overload never reach the monitor from here. The failure is reported, not
                // thrown; the caller still gets the code back.
                m_DeviceMonitor.ReportError(result, strOp);
            }

            return result;
        }
        /// <summary>
        /// Overload for calls whose result is not an ECError (void, a state enum, raw counters).
        /// The caller passes the result already converted to text. It traces only at full level and
        /// never reports to the monitor. strOp is concatenated rather than formatted, so any braces
        /// in it would print literally.
        /// </summary>
        private void OpDebugEnd(int nOpId, string strOp, string result)
        {
            if (LogLevel == SeldaLor.ELogLevel.EFull)
            {
                // Display Debug Message
                OpDebugMessage(nOpId, strOp + result);
            }

        }

        /// <summary>
        /// Prefixes the message with the id in at least four lowercase hex digits and raises it as
        /// an EDebug notification whose one argument is the finished text. Example: id 26 and 'G()
        /// - ' give '#001a: G() - '. A negative id after the counter wraps prints as eight digits,
        /// e.g. int.MinValue gives '#80000000'.
        /// </summary>
        private void OpDebugMessage(int nOpId, string strDbgMsg)
        {
            m_AppInstance.RaiseCoreNotification(SeldaLor.SeldaLorCode.EDebug, new object[] { String.Format("#{0:x04}: {1}", nOpId, strDbgMsg) });
        }

        #endregion

        #region [IDisposable Members]
        /// <summary>
        /// Disposes the wrapped master and then drops all three references. After this, any
        /// forwarding member, helper or a second Dispose dereferences a null field and throws
        /// NullReferenceException, so Dispose has to be the last call made on the object.
        /// </summary>
        public void Dispose()
        {
            // If the inner Dispose throws, the lines below do not run and all three fields keep
            // their values.
            m_GlobalInstance.Dispose();
            m_GlobalInstance = null;

            m_AppInstance = null;
            m_DeviceMonitor = null;
        }
        #endregion
        #region [NativeMaster Members]

        /// <summary>
        /// Traces the instance id and redundancy flag by value, but shows each parameter object
        /// only as '&lt;null&gt;' or '&lt;set&gt;', so their contents never appear in the log. The
        /// eight ternaries run on every call, even when the level hides the line, because C#
        /// evaluates arguments before OpDebugStart decides whether to log.
        /// </summary>
        public ECError Initialize(uint dwInstanceId, DN_EC_T_INIT_MASTER_PARMS pMasterInitParms, DN_EC_T_INITRASPARAMS pRasInitParms, DN_EC_T_INIT_MBXGATEWAY_PARMS pMbxInitParms, bool bRedundancy, DN_EC_T_SIMULATOR_INIT_PARMS pSimulatorInitParms, DN_EC_T_MONITOR_INIT_PARMS pMonitorInitParms, DN_EC_T_DAQ_INIT_PARMS pDaqInitParms)
        {
            int nOp = OpDebugStart("J({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}) - ",
                    dwInstanceId,
                    pMasterInitParms == null ? "<null>" : "<set>",
                    pRasInitParms == null ? "<null>" : "<set>",
                    pMbxInitParms == null ? "<null>" : "<set>",
                    bRedundancy,
                    pSimulatorInitParms == null ? "<null>" : "<set>",
                    pMonitorInitParms == null ? "<null>" : "<set>",
                    pDaqInitParms == null ? "<null>" : "<set>");
            var result = m_GlobalInstance.Initialize(dwInstanceId, pMasterInitParms, pRasInitParms, pMbxInitParms, bRedundancy, pSimulatorInitParms, pMonitorInitParms, pDaqInitParms);
            // The end text carries no arguments; on failure the monitor receives the label 'J'.
            return OpDebugEnd(nOp, result, "J() - Result - ");
        }

        /// <summary>
        /// This is the pattern most members below follow: take an id, forward unchanged, and pass
        /// the native code through OpDebugEnd. That call traces the code and reports a failure,
        /// here under the label 'G'.
        /// </summary>
        public ECError Shutdown()
        {
            int nOp = OpDebugStart("G() - ");
            var result = m_GlobalInstance.Shutdown();
            return OpDebugEnd(nOp, result, "G() - Result - ");
        }

        /// <summary>
        /// Forwarded with no id, no trace and no monitor report; nothing is returned for OpDebugEnd
        /// to inspect.
        /// </summary>
        public void SetDataBuffers(CycleTask[] aItems)
        {
            m_GlobalInstance.SetDataBuffers(aItems);
        }

        public ECError GetVersion(out uint pdwApiVersion, out uint pdwLightApiVersion)
        {
            int nOp = OpDebugStart("N() - ");
            var result = m_GlobalInstance.GetVersion(out pdwApiVersion, out pdwLightApiVersion);
            // The native result is passed on at every level, and a failure is reported to the
            // monitor.
            return OpDebugEnd(nOp, result, "N() - Result - ");
        }

        /// <summary>
        /// Plain pass-through: it returns text, not an ECError, and takes no operation id, so
        /// describing a code does not advance the counter.
        /// </summary>
        public string DescribeError(ECError dwResultCode)
        {
            return m_GlobalInstance.DescribeError(dwResultCode);
        }

        /// <summary>
        /// Only the instance id and the two sizes are traced; both buffers appear as the literal
        /// 'buf', and the out packet and datagram count are left out of the end line.
        /// </summary>
        public ECError ExchangeMailbox(uint dwInstanceId, byte[] pRcvPacket, uint dwRcvSize, out byte[] pSendPacket, uint dwSendSize, out uint pdwNumDatagrams)
        {
            int nOp = OpDebugStart("I({0}, buf, {1}, buf, {2}, out) - ", dwInstanceId, dwRcvSize, dwSendSize);
            var result = m_GlobalInstance.ExchangeMailbox(dwInstanceId, pRcvPacket, dwRcvSize, out pSendPacket, dwSendSize, out pdwNumDatagrams);
            return OpDebugEnd(nOp, result, "I() - Result - ");
        }

        /// <summary>
        /// Untraced pass-through; the offset and size are handed on exactly as given.
        /// </summary>
        public string DecodeText(byte[] pbyBuf, int nOfs, int nSize)
        {
            return m_GlobalInstance.DecodeText(pbyBuf, nOfs, nSize);
        }

        /// <summary>
        /// This and the next three members forward with no id and no trace, so toggling these flags
        /// or querying one leaves no line in the debug output and cannot report to the monitor.
        /// </summary>
        public void SetEnabled(bool bForce)
        {
            m_GlobalInstance.SetEnabled(bForce);
        }

        public void SetRecording(bool bForce)
        {
            m_GlobalInstance.SetRecording(bForce);
        }

        public void SetTracing(bool bFlag)
        {
            m_GlobalInstance.SetTracing(bFlag);

        }

        public void TryGetFlag(bool bFlag, out bool bRetVal)
        {
            m_GlobalInstance.TryGetFlag(bFlag, out bRetVal);
        }


        /// <summary>
        /// Traces only the invoke id; the timeout and the returned object are not included in
        /// either line.
        /// </summary>
        public ECError ReadObject(ushort wInvokeId, uint dwTimeout, out object ppvNotify)
        {
            int nOp = OpDebugStart("C({0}) - ", wInvokeId);
            var result = m_GlobalInstance.ReadObject(wInvokeId, dwTimeout, out ppvNotify);
            return OpDebugEnd(nOp, result, "C() - Result - ");
        }

        /// <summary>
        /// The start line leads with 'Obj' plus the slave address, then index, subindex, length and
        /// flags, all in decimal; the timeout and the data bytes are not traced. Example: address
        /// 1001, index 8192, subindex 0, length 2, flags 0 give 'Obj1001: Ex(8192, 0, 2, 0) - '.
        /// </summary>
        public ECError TransferSdo(uint dwSlaveAddr, ushort wObIndex, byte bySubIndex, byte[] pbyData, uint dwDataLen, out uint pdwOutDataLen, uint dwTimeout, uint dwFlags)
        {
            int nOp = OpDebugStart("Obj{0}: Ex({1}, {2}, {3}, {4}) - ", dwSlaveAddr, wObIndex, bySubIndex, dwDataLen, dwFlags);
            var result = m_GlobalInstance.TransferSdo(dwSlaveAddr, wObIndex, bySubIndex, pbyData, dwDataLen, out pdwOutDataLen, dwTimeout, dwFlags);
            return OpDebugEnd(nOp, result, "Ex() - Result - ");
        }

        /// <summary>
        /// Traces address, index, subindex and flags; unlike the transfer above, the data length is
        /// not part of the start line.
        /// </summary>
        public ECError WriteSdoSegment(uint dwSlaveAddr, ushort wObIndex, byte bySubIndex, byte[] pbyData, uint dwDataLen, uint dwTimeout, uint dwFlags)
        {
            int nOp = OpDebugStart("Kw({0}, {1}, {2}, {3}) - ", dwSlaveAddr, wObIndex, bySubIndex, dwFlags);
            var result = m_GlobalInstance.WriteSdoSegment(dwSlaveAddr, wObIndex, bySubIndex, pbyData, dwDataLen, dwTimeout, dwFlags);
            return OpDebugEnd(nOp, result, "Kw() - Result - ");
        }

        /// <summary>
        /// The list type is traced by its enum member name; the returned list and the used-entry
        /// count are not.
        /// </summary>
        public ECError ReadOdList(uint dwSlaveAddr, DN_EC_T_COE_ODLIST_TYPE eListType, out ushort[] pawListData, uint dwListEntries, out uint pdwUsedListEntries, uint dwTimeout)
        {
            int nOp = OpDebugStart("Nx({0}, {1}) - ", dwSlaveAddr, eListType);
            var result = m_GlobalInstance.ReadOdList(dwSlaveAddr, eListType, out pawListData, dwListEntries, out pdwUsedListEntries, dwTimeout);
            return OpDebugEnd(nOp, result, "Nx() - Result - ");
        }

        /// <summary>
        /// The returned stream handle is not traced, so the log does not link this call to later
        /// frame calls on that handle.
        /// </summary>
        public ECError GetHandle(uint dwHandle, out nint phStream)
        {
            int nOp = OpDebugStart("D({0}) - ", dwHandle);
            ECError result = m_GlobalInstance.GetHandle(dwHandle, out phStream);
            return OpDebugEnd(nOp, result, "D() - Result - ");
        }

        /// <summary>
        /// Only the length is traced; neither the handle nor the payload bytes are formatted.
        /// </summary>
        public ECError SendFrame(nint hStream, byte[] pbyInData, uint dwDataLen)
        {
            int nOp = OpDebugStart("L({0}) - ", dwDataLen);
            ECError result = m_GlobalInstance.SendFrame(hStream, pbyInData, dwDataLen);
            return OpDebugEnd(nOp, result, "L() - Result - ");
        }

        /// <summary>
        /// Only dwDataLen is substituted; the other parameters appear in the start line as their
        /// names, and the received length is not traced.
        /// </summary>
        public ECError ReceiveFrame(nint hStream, byte[] pbyOutData, uint dwDataLen, out uint pdwOutDataLen)
        {
            int nOp = OpDebugStart("X(hStream, pbyOutData, {0}, out result) - ", dwDataLen);
            ECError result = m_GlobalInstance.ReceiveFrame(hStream, pbyOutData, dwDataLen, out pdwOutDataLen);
            return OpDebugEnd(nOp, result, "X() - Result - ");
        }

        public ECError Attach(nint hStream)
        {
            int nOp = OpDebugStart("O() - ");
            ECError result = m_GlobalInstance.Attach(hStream);
            return OpDebugEnd(nOp, result, "O() - Result - ");
        }

        /// <summary>
        /// Start and end texts name 'CloseHandle', so a failed detach is reported to the monitor
        /// under that label rather than 'Detach'.
        /// </summary>
        public ECError Detach(nint hStream)
        {
            int nOp = OpDebugStart("CloseHandle() - ");
            ECError result = m_GlobalInstance.Detach(hStream);
            return OpDebugEnd(nOp, result, "CloseHandle() - Result - ");
        }

        /// <summary>
        /// Void call, so the end goes through the text overload with an empty result. At full level
        /// it reads 'U() - Result - ', and nothing inside can be reported to the monitor.
        /// </summary>
        public void Unregister(nint hStream)
        {
            int nOp = OpDebugStart("U() - ");
            m_GlobalInstance.Unregister(hStream);
            OpDebugEnd(nOp, "U() - Result - ", "");
        }

        /// <summary>
        /// Picks the end text by whether the out object is non-null, not by the result code. With a
        /// description, it traces data type, object code, category, maximum subindex and name.
        /// Otherwise it traces 'BX() - Failed' plus the code. Both texts start with 'BX(', so a
        /// non-OK code is reported as 'BX' either way.
        /// </summary>
        public ECError GetObjectDescription(nint hStream, uint dwSlaveAddr, ushort wObIndex, out DN_EC_T_COE_OBDESC pObDescInfo, uint dwOpTimeout)
        {
            int nOp = OpDebugStart("BX({0}, {1}) - ", dwSlaveAddr, wObIndex);
            ECError result = m_GlobalInstance.GetObjectDescription(hStream, dwSlaveAddr, wObIndex, out pObDescInfo, dwOpTimeout);
            if (pObDescInfo != null)
            {
                // These five fields are read here, before OpDebugEnd checks the level, so they are
                // evaluated on every call that returns a description, even when nothing is logged.
                return OpDebugEnd(nOp, result, "BX() - Succ - DataType:{0}, Code:{1}, Category:{2}, MaxSubIndex:{3}, Name:{4}", pObDescInfo.wDataType, pObDescInfo.byObjCode, pObDescInfo.byObjCategory, pObDescInfo.byMaxNumSubIndex, pObDescInfo.pchObName);
            }
            return OpDebugEnd(nOp, result, "BX() - Failed");
        }

        /// <summary>
        /// Same choice as the object description above: a non-null entry selects the detailed text
        /// of type, bit length, access, unit type and name, and a null one selects 'BP() - Failed -
        /// '. Either way, the monitor label is 'BP'.
        /// </summary>
        public ECError GetEntryDescription(nint hStream, uint dwSlaveAddr, ushort wObIndex, byte byObAccess, byte bEntryRead, out DN_EC_T_COE_ENTRYDESC pEntryDescInfo, uint dwOpTimeout)
        {
            int nOp = OpDebugStart("BP({0}, {1}, {2}, {3}) - ", dwSlaveAddr, wObIndex, byObAccess, bEntryRead);
            ECError result = m_GlobalInstance.GetEntryDescription(hStream, dwSlaveAddr, wObIndex, byObAccess, bEntryRead, out pEntryDescInfo, dwOpTimeout);
            if (pEntryDescInfo != null)
            {
                return OpDebugEnd(nOp, result, "BP() - Succ - DataType:{0}, BitLen:{1}, Access:{2}, UnitType:{3}, Name:{4}", pEntryDescInfo.wDataType, pEntryDescInfo.wBitLen, pEntryDescInfo.byObAccess, pEntryDescInfo.dwUnitType, pEntryDescInfo.szObName);
            }
            return OpDebugEnd(nOp, result, "BP() - Failed - ");
        }

        /// <summary>
        /// Traces address, subindex and size; the data, check mask, timeout and flags are passed on
        /// untraced.
        /// </summary>
        public ECError WriteFoeFile(uint dwSlaveAddr, byte bySubIndex, byte[] pbyData, ushort wSize, byte[] pbyChkDataMask, uint dwOpTimeout, uint dwFlags)
        {
            int nOp = OpDebugStart("BB({0}, {1}, {2}) - ", dwSlaveAddr, bySubIndex, wSize);
            ECError result = m_GlobalInstance.WriteFoeFile(dwSlaveAddr, bySubIndex, pbyData, wSize, pbyChkDataMask, dwOpTimeout, dwFlags);
            return OpDebugEnd(nOp, result, "BB() - Result - ");
        }

        /// <summary>
        /// wSize is a ushort, so the size handed on is at most 65535; the returned length is not
        /// traced.
        /// </summary>
        public ECError ReadFoeFile(uint dwSlaveAddr, byte bySubIndex, byte[] pbyData, ushort wSize, byte[] pbyChkDataMask, uint dwOpTimeout, out uint pdwOutDataLen, uint dwFlags)
        {
            int nOp = OpDebugStart("BS({0}, {1}, {2}) - ", dwSlaveAddr, bySubIndex, wSize);
            ECError result = m_GlobalInstance.ReadFoeFile(dwSlaveAddr, bySubIndex, pbyData, wSize, pbyChkDataMask, dwOpTimeout, out pdwOutDataLen, dwFlags);
            return OpDebugEnd(nOp, result, "BS() - Result - ");
        }

        /// <summary>
        /// The stream is passed on as is; only the configuration type name is traced, not the
        /// stream's position or length.
        /// </summary>
        public ECError LoadConfiguration(DN_EC_T_CNF_TYPE eCnfType, System.IO.Stream pPortableStream)
        {
            int nOp = OpDebugStart("BK({0}) - ", eCnfType);
            ECError result = m_GlobalInstance.LoadConfiguration(eCnfType, pPortableStream);
            return OpDebugEnd(nOp, result, "BK() - Result - ");
        }

        public ECError LoadConfigurationBytes(DN_EC_T_CNF_TYPE eCnfType, byte[] pbyData, uint dwDataLen)
        {
            // The format names only indices 0 and 2, so the buffer at index 1 is passed but not
            // printed. A 512-byte load traces the type name, the literal 'buf', then 512.
            int nOp = OpDebugStart("BV({0}, buf, {2}) - ", eCnfType, pbyData, dwDataLen);
            ECError result = m_GlobalInstance.LoadConfigurationBytes(eCnfType, pbyData, dwDataLen);
            return OpDebugEnd(nOp, result, "BV() - Result - ");
        }

        public ECError SaveConfigurationBytes(DN_EC_T_CNF_TYPE eCnfType, byte[] pbyData, uint dwDataLen)
        {
            // Same layout as the byte load above: type name, literal 'buf', then the length; the
            // buffer contents are not traced.
            int nOp = OpDebugStart("BM({0}, buf, {2}) - ", eCnfType, pbyData, dwDataLen);
            ECError result = m_GlobalInstance.SaveConfigurationBytes(eCnfType, pbyData, dwDataLen);
            return OpDebugEnd(nOp, result, "BM() - Result - ");
        }

        public ECError SelectSlave(ushort wPhyPort)
        {
            int nOp = OpDebugStart("BO({0}) - ", wPhyPort);
            ECError result = m_GlobalInstance.SelectSlave(wPhyPort);
            return OpDebugEnd(nOp, result, "BO() - Result - ");
        }

        public ECError Start()
        {
            int nOp = OpDebugStart("BQ() - ");
            ECError result = m_GlobalInstance.Start();
            return OpDebugEnd(nOp, result, "BQ() - Result - ");
        }

        /// <summary>
        /// The capture parameter object is passed on untraced, here and in the configure and apply
        /// calls below.
        /// </summary>
        public ECError StartPacketCapture(DN_EC_T_PACKETCAPTURE_PARMS pParms)
        {
            int nOp = OpDebugStart("BR() - ");
            ECError result = m_GlobalInstance.StartPacketCapture(pParms);
            return OpDebugEnd(nOp, result, "BR() - Result - ");
        }

        /// <summary>
        /// The label 'BS' is the same text the file read above uses, so these two failures share
        /// one monitor label.
        /// </summary>
        public ECError StopPacketCapture()
        {
            int nOp = OpDebugStart("BS() - ");
            ECError result = m_GlobalInstance.StopPacketCapture();
            return OpDebugEnd(nOp, result, "BS() - Result - ");
        }

        /// <summary>
        /// Only the code is traced; the capture info returned is not.
        /// </summary>
        public ECError GetPacketCaptureInfo(out DN_EC_T_PACKETCAPTURE_INFO pInfo)
        {
            int nOp = OpDebugStart("BT() - ");
            ECError result = m_GlobalInstance.GetPacketCaptureInfo(out pInfo);
            return OpDebugEnd(nOp, result, "BT() - Result - ");
        }

        public ECError GetMonitorStatus(out DN_EC_T_MONITOR_STATUS pMonitorStatus)
        {
            int nOp = OpDebugStart("BU() - ");
            ECError result = m_GlobalInstance.GetMonitorStatus(out pMonitorStatus);
            return OpDebugEnd(nOp, result, "BU() - Result - ");
        }

        public ECError ConfigurePacketCapture(DN_EC_T_PACKETCAPTURE_PARMS pParms)
        {
            // The label 'BV' matches the byte configuration load above, so both report failures
            // under 'BV'.
            int nOp = OpDebugStart("BV() - ");
            ECError result = m_GlobalInstance.ConfigurePacketCapture(pParms);
            return OpDebugEnd(nOp, result, "BV() - Result - ");
        }

        public ECError ClearPacketCapture()
        {
            int nOp = OpDebugStart("BW() - ");
            ECError result = m_GlobalInstance.ClearPacketCapture();
            return OpDebugEnd(nOp, result, "BW() - Result - ");
        }

        public ECError ApplyPacketCapture(DN_EC_T_PACKETCAPTURE_PARMS pParms)
        {
            // The label 'BX' matches the object description call, so both report failures under
            // 'BX'.
            int nOp = OpDebugStart("BX() - ");
            ECError result = m_GlobalInstance.ApplyPacketCapture(pParms);
            return OpDebugEnd(nOp, result, "BX() - Result - ");
        }

        /// <summary>
        /// eMode is read from the config before the call, so the trace shows the mode passed in;
        /// changes the wrapped call makes through the ref parameter are not traced.
        /// </summary>
        public ECError ConfigureDcm(ref DN_EC_T_DCM_CONFIG pDcmConfig, uint dwTimeout)
        {
            int nOp = OpDebugStart("BY({0}, {1}) - ", pDcmConfig.eMode, dwTimeout);
            ECError result = m_GlobalInstance.ConfigureDcm(ref pDcmConfig, dwTimeout);
            return OpDebugEnd(nOp, result, "BY() - Result - ");
        }

        /// <summary>
        /// The returned array is not traced, so its length does not appear in the log.
        /// </summary>
        public ECError GetCyclicConfigs(out DN_EC_T_CYC_CONFIG_DESC[] pParms)
        {
            int nOp = OpDebugStart("BZ() - ");
            ECError result = m_GlobalInstance.GetCyclicConfigs(out pParms);
            return OpDebugEnd(nOp, result, "BZ() - Result - ");
        }

        public ECError GetRegisterResults(out DN_EC_T_REGISTERRESULTS pRegResults)
        {
            int nOp = OpDebugStart("OA() - ");
            ECError result = m_GlobalInstance.GetRegisterResults(out pRegResults);
            return OpDebugEnd(nOp, result, "OA() - Result - ");
        }

        public ECError Stop()
        {
            int nOp = OpDebugStart("OB() - ");
            ECError result = m_GlobalInstance.Stop();
            return OpDebugEnd(nOp, result, "OB() - Result - ");
        }

        /// <summary>
        /// The out values are boxed into the end-line arguments after the native call, so the trace
        /// shows what it returned. Example: status 8 and count 2 with success give 'OC() - Result -
        /// Status:8, SigCount:2DN_E_OK', with the code appended directly.
        /// </summary>
        public ECError GetSlaveAddresses(uint dwSlaveAddr, out ushort pwStatus, out ushort pwSigCount)
        {
            int nOp = OpDebugStart("OC({0}) - ", dwSlaveAddr);
            ECError result = m_GlobalInstance.GetSlaveAddresses(dwSlaveAddr, out pwStatus, out pwSigCount);
            return OpDebugEnd(nOp, result, "OC() - Result - Status:{0}, SigCount:{1}", pwStatus, pwSigCount);
        }

        public ECError SetSlaveTimeout(uint dwSlaveAddr, ushort wEvalPos, uint dwTimeout)
        {
            int nOp = OpDebugStart("OD({0}, {1}) - ", dwSlaveAddr, wEvalPos);
            ECError result = m_GlobalInstance.SetSlaveTimeout(dwSlaveAddr, wEvalPos, dwTimeout);
            return OpDebugEnd(nOp, result, "OD() - Result - ");
        }

        /// <summary>
        /// Returns a state enum rather than an ECError, so it uses the text overload: the state
        /// name is traced at full level and nothing is reported to the monitor. result.ToString()
        /// runs on every call, even when the level hides the line.
        /// </summary>
        public DN_EC_T_STATE GetState()
        {
            int nOp = OpDebugStart("GetState() - ");
            DN_EC_T_STATE result = m_GlobalInstance.GetState();
            OpDebugEnd(nOp, "GetState() - Result - ", result.ToString());
            return result;
        }

        /// <summary>
        /// Labelled 'SetState', so a failed state request is reported to the monitor as 'SetState';
        /// only the target state is traced, not the timeout.
        /// </summary>
        public ECError RequestState(uint dwTimeout, DN_EC_T_STATE eState)
        {
            int nOp = OpDebugStart("SetState({0}) - ", eState);
            ECError result = m_GlobalInstance.RequestState(dwTimeout, eState);
            return OpDebugEnd(nOp, result, "SetState() - Result - ");
        }

        /// <summary>
        /// Pass-through with no id, so polling it does not advance the operation counter or add
        /// trace lines.
        /// </summary>
        public bool IsOperational()
        {
            return m_GlobalInstance.IsOperational();
        }

        /// <summary>
        /// Both strings are format arguments, not part of the format string, so braces in them
        /// print as they are instead of breaking String.Format.
        /// </summary>
        public ECError SetNetworkAddress(bool bFlag, string strName, string strValue)
        {
            int nOp = OpDebugStart("SetNameOption({0}, {1}, {2}) - ", bFlag, strName, strValue);
            ECError result = m_GlobalInstance.SetNetworkAddress(bFlag, strName, strValue);
            return OpDebugEnd(nOp, result, "SetNameOption() - Result - ");
        }

        /// <summary>
        /// Start and end texts differ; the end text decides the monitor label, so a failed reset is
        /// reported as 'SetNameOption'.
        /// </summary>
        public ECError Reset()
        {
            int nOp = OpDebugStart("ResetOptions() - ");
            ECError result = m_GlobalInstance.Reset();
            return OpDebugEnd(nOp, result, "SetNameOption() - Result - ");
        }

        /// <summary>
        /// Forwarded without OpDebugEnd, so a non-OK result reaches the caller but not the device
        /// monitor, unlike SendPayloadRaw below, which traces and reports.
        /// </summary>
        public ECError SendPayload(bool bFlag, uint dwParam, byte[] pbyData, uint dwDataLen, uint dwTimeout)
        {
            return m_GlobalInstance.SendPayload(bFlag, dwParam, pbyData, dwDataLen, dwTimeout);
        }

        public ECError SendPayloadRaw(bool bFlag, uint dwParam, byte[] pbyData, uint dwDataLen, uint dwTimeout)
        {
            int nOp = OpDebugStart("SendRawChecked({0}, {1}) - ", bFlag, dwParam);
            ECError result = m_GlobalInstance.SendPayloadRaw(bFlag, dwParam, pbyData, dwDataLen, dwTimeout);
            return OpDebugEnd(nOp, result, "SendRawChecked() - Result - ");
        }

        public ECError ReadSlaveRegister(uint dwSlaveAddr, bool bFlag, uint dwParam, ushort wValue, byte[] pbyData, uint dwTimeout)
        {
            // Traces only the flag and parameter; the slave address, value, buffer and timeout do
            // not appear in the line.
            int nOp = OpDebugStart("SetMailboxStatus({0}, {1}) - ", bFlag, dwParam);
            ECError result = m_GlobalInstance.ReadSlaveRegister(dwSlaveAddr, bFlag, dwParam, wValue, pbyData, dwTimeout);
            return OpDebugEnd(nOp, result, "SetMailboxStatus() - Result - ");
        }

        public ECError ReadSlaveRegisterCount(uint dwSlaveAddr, bool bFlag, uint dwParam, ushort wValue, uint dwTimeout)
        {
            int nOp = OpDebugStart("SetMailboxMode({0}, {1}) - ", bFlag, dwParam);
            ECError result = m_GlobalInstance.ReadSlaveRegisterCount(dwSlaveAddr, bFlag, dwParam, wValue, dwTimeout);
            return OpDebugEnd(nOp, result, "SetMailboxMode() - Result - ");
        }

        /// <summary>
        /// Both parameters are traced in decimal; a failure is labelled 'SetTimeout'.
        /// </summary>
        public ECError SetCycleTime(uint dwParam1, uint dwParam2)
        {
            int nOp = OpDebugStart("SetTimeout({0}, {1}) - ", dwParam1, dwParam2);
            ECError result = m_GlobalInstance.SetCycleTime(dwParam1, dwParam2);
            return OpDebugEnd(nOp, result, "SetTimeout() - Result - ");
        }

        /// <summary>
        /// Traces the command byte and address; the payload, its length and the timeout are passed
        /// on untraced.
        /// </summary>
        public ECError WriteMailbox(byte byCommand, uint dwAddress, byte[] pbyData, ushort wLength, uint dwTimeout)
        {
            int nOp = OpDebugStart("ProcessFrame({0}, {1}) - ", byCommand, dwAddress);
            ECError result = m_GlobalInstance.WriteMailbox(byCommand, dwAddress, pbyData, wLength, dwTimeout);
            return OpDebugEnd(nOp, result, "ProcessFrame() - Result - ");
        }

        /// <summary>
        /// Traced and reported under 'RequestSync'.
        /// </summary>
        public ECError Enable()
        {
            int nOp = OpDebugStart("RequestSync() - ");
            ECError result = m_GlobalInstance.Enable();
            return OpDebugEnd(nOp, result, "RequestSync() - Result - ");
        }

        /// <summary>
        /// Neither the slave address nor the returned statistics are traced; only the code appears.
        /// </summary>
        public ECError GetSlaveStatistics(uint dwSlaveAddr, out DN_EC_T_SLVSTATISTICS_DESC pStatistics)
        {
            int nOp = OpDebugStart("GetSlaveStatistics() - ");
            ECError result = m_GlobalInstance.GetSlaveStatistics(dwSlaveAddr, out pStatistics);
            return OpDebugEnd(nOp, result, "GetSlaveStatistics() - Result - ");
        }

        public ECError GetSlaveExtendedInfo(uint dwSlaveAddr, out EcSlaveInfoDesc pInfo)
        {
            int nOp = OpDebugStart("GetStatusInfo() - ");
            ECError result = m_GlobalInstance.GetSlaveExtendedInfo(dwSlaveAddr, out pInfo);
            return OpDebugEnd(nOp, result, "GetStatusInfo() - Result - ");
        }

        /// <summary>
        /// Traces addressing mode, slave address and register offset; data, length and timeout are
        /// not.
        /// </summary>
        public ECError WriteSlaveData(bool bFixedAddressing, ushort wSlaveAddr, ushort wRegOffset, byte[] pbyData, ushort wLength, uint dwTimeout)
        {
            int nOp = OpDebugStart("SetSlaveRecord({0}, {1}, {2}) - ", bFixedAddressing, wSlaveAddr, wRegOffset);
            ECError result = m_GlobalInstance.WriteSlaveData(bFixedAddressing, wSlaveAddr, wRegOffset, pbyData, wLength, dwTimeout);
            return OpDebugEnd(nOp, result, "SetSlaveRecord() - Result - ");
        }

        /// <summary>
        /// The timeout is traced here, but the word read back through pwValue is not part of the
        /// end line.
        /// </summary>
        public ECError ReadSlaveWord(bool bFixedAddressing, ushort wSlaveAddr, ushort wRegOffset, out ushort pwValue, uint dwTimeout)
        {
            int nOp = OpDebugStart("GetSlaveRecord({0}, {1}, {2}, {3}) - ", bFixedAddressing, wSlaveAddr, wRegOffset, dwTimeout);
            ECError result = m_GlobalInstance.ReadSlaveWord(bFixedAddressing, wSlaveAddr, wRegOffset, out pwValue, dwTimeout);
            return OpDebugEnd(nOp, result, "GetSlaveRecord() - Result - ");
        }

        public ECError WriteSlaveDataFast(bool bFixedAddressing, ushort wSlaveAddr, ushort wRegOffset, byte[] pbyData, ushort wLength, uint dwTimeout)
        {
            int nOp = OpDebugStart("ApplySlaveRecord({0}, {1}, {2}) - ", bFixedAddressing, wSlaveAddr, wRegOffset);
            ECError result = m_GlobalInstance.WriteSlaveDataFast(bFixedAddressing, wSlaveAddr, wRegOffset, pbyData, wLength, dwTimeout);
            return OpDebugEnd(nOp, result, "ApplySlaveRecord() - Result - ");
        }

        public ECError ReadSlaveData(bool bFixedAddressing, ushort wSlaveAddr, ushort wOffset, byte[] pbyData, uint dwDataLen, out uint pdwOutDataLen, uint dwTimeout)
        {
            int nOp = OpDebugStart("ExchangeRecord({0}, {1}, {2}) - ", bFixedAddressing, wSlaveAddr, wOffset);
            ECError result = m_GlobalInstance.ReadSlaveData(bFixedAddressing, wSlaveAddr, wOffset, pbyData, dwDataLen, out pdwOutDataLen, dwTimeout);
            return OpDebugEnd(nOp, result, "ExchangeRecord() - Result - ");
        }

        public ECError WriteSlaveDataAsync(bool bFixedAddressing, ushort wSlaveAddr, ushort wOffset, byte[] pbyData, uint dwDataLen, uint dwTimeout)
        {
            int nOp = OpDebugStart("WriteRecord({0}, {1}, {2}) - ", bFixedAddressing, wSlaveAddr, wOffset);
            ECError result = m_GlobalInstance.WriteSlaveDataAsync(bFixedAddressing, wSlaveAddr, wOffset, pbyData, dwDataLen, dwTimeout);
            return OpDebugEnd(nOp, result, "WriteRecord() - Result - ");
        }

        /// <summary>
        /// The slave address, name and timeout are traced; the password and data are handed on
        /// without appearing in the log.
        /// </summary>
        public ECError ExchangeNamedData(uint dwSlaveAddr, string strName, uint dwPassword, byte[] pbyData, uint dwDataLen, out uint pdwOutDataLen, uint dwTimeout, uint dwFlags)
        {
            int nOp = OpDebugStart("ExchangeNamedRecord({0}, {1}, {2}) - ", dwSlaveAddr, strName, dwTimeout);
            ECError result = m_GlobalInstance.ExchangeNamedData(dwSlaveAddr, strName, dwPassword, pbyData, dwDataLen, out pdwOutDataLen, dwTimeout, dwFlags);
            return OpDebugEnd(nOp, result, "ExchangeNamedRecord() - Result - ");
        }

        /// <summary>
        /// Traces address, name and length; the handle and password are passed on untraced.
        /// </summary>
        public ECError SetNamedValue(nint hStream, uint dwSlaveAddr, string strName, uint dwPassword, uint dwDataLen, uint dwTimeout)
        {
            int nOp = OpDebugStart("WriteNamedRecord({0}, {1}, {2}) - ", dwSlaveAddr, strName, dwDataLen);
            ECError result = m_GlobalInstance.SetNamedValue(hStream, dwSlaveAddr, strName, dwPassword, dwDataLen, dwTimeout);
            return OpDebugEnd(nOp, result, "WriteNamedRecord() - Result - ");
        }

        public ECError WriteNamedData(uint dwSlaveAddr, string strName, uint dwPassword, byte[] pbyData, uint dwDataLen, uint dwTimeout, uint dwFlags)
        {
            int nOp = OpDebugStart("ReadNamedRecord({0}, {1}, {2}) - ", dwSlaveAddr, strName, dwTimeout);
            ECError result = m_GlobalInstance.WriteNamedData(dwSlaveAddr, strName, dwPassword, pbyData, dwDataLen, dwTimeout, dwFlags);
            return OpDebugEnd(nOp, result, "ReadNamedRecord() - Result - ");
        }

        public ECError SetNamedValueAsync(nint hStream, uint dwSlaveAddr, string strName, uint dwPassword, uint dwDataLen, uint dwTimeout)
        {
            int nOp = OpDebugStart("RequestNamedRecord({0}, {1}, {2}) - ", dwSlaveAddr, strName, dwDataLen);
            ECError result = m_GlobalInstance.SetNamedValueAsync(hStream, dwSlaveAddr, strName, dwPassword, dwDataLen, dwTimeout);
            return OpDebugEnd(nOp, result, "RequestNamedRecord() - Result - ");
        }

        /// <summary>
        /// The register is traced by its enum name; the timeout is not.
        /// </summary>
        public ECError WriteSiiRegister(DN_ESC_SII_REG eRegister, uint dwTimeout)
        {
            int nOp = OpDebugStart("ReadSiiRegister({0}) - ", eRegister);
            ECError result = m_GlobalInstance.WriteSiiRegister(eRegister, dwTimeout);
            return OpDebugEnd(nOp, result, "ReadSiiRegister() - Result - ");
        }

        public ECError SelectDevice(uint dwSlaveAddr)
        {
            int nOp = OpDebugStart("OR({0}) - ", dwSlaveAddr);
            ECError result = m_GlobalInstance.SelectDevice(dwSlaveAddr);
            return OpDebugEnd(nOp, result, "OR() - Result - ");
        }

        public ECError StartSelfTestScan(DN_EC_T_SELFTESTSCAN_PARMS pSelfTestParms)
        {
            int nOp = OpDebugStart("OP() - ");
            ECError result = m_GlobalInstance.StartSelfTestScan(pSelfTestParms);
            return OpDebugEnd(nOp, result, "OP() - Result - ");
        }

        public ECError CancelSelfTest(uint dwSlaveAddr)
        {
            int nOp = OpDebugStart("OS({0}) - ", dwSlaveAddr);
            ECError result = m_GlobalInstance.CancelSelfTest(dwSlaveAddr);
            return OpDebugEnd(nOp, result, "OS() - Result - ");
        }

        public ECError SetOption(bool bForce, uint dwSlaveAddr)
        {
            int nOp = OpDebugStart("OT({0}, {1}) - ", bForce, dwSlaveAddr);
            ECError result = m_GlobalInstance.SetOption(bForce, dwSlaveAddr);
            return OpDebugEnd(nOp, result, "OT() - Result - ");
        }

        /// <summary>
        /// As with the description calls, a non-null out object selects the detailed end text,
        /// which shows the detected slave count and the object's own result code, followed by the
        /// wrapped call's code. The start text is 'OU' but the monitor gets the end label 'OH'.
        /// </summary>
        public ECError GetStatusNotification(out DN_EC_T_SB_STATUS_NTFY_DESC pSbStatusParms)
        {
            int nOp = OpDebugStart("OU() - ");
            ECError result = m_GlobalInstance.GetStatusNotification(out pSbStatusParms);
            if (pSbStatusParms != null)
            {
                return OpDebugEnd(nOp, result, "OH() - Succ - Detected Slaves: {0}, Result: {1}", pSbStatusParms.dwSlaveCount, pSbStatusParms.dwResultCode);
            }
            return OpDebugEnd(nOp, result, "OH() - Result - ");
        }

        /// <summary>
        /// Returns a raw uint, so the text overload traces its decimal value at full level, and
        /// nothing from this call can reach the monitor.
        /// </summary>
        public uint GetSlaveStateCode(ushort wPropId)
        {
            int nOp = OpDebugStart("OW({0}) - ", wPropId);
            uint result = m_GlobalInstance.GetSlaveStateCode(wPropId);
            OpDebugEnd(nOp, "OW() - Result - ", result.ToString());
            return result;
        }

        /// <summary>
        /// The out state is substituted through {0} after the call. Example: 5 with success gives
        /// 'OX() - Result - 5DN_E_OK'. The start text says 'OY' while the monitor label is 'OX'.
        /// </summary>
        public ECError GetSlaveCount(uint dwSlaveAddr, out ushort pwSlaveState)
        {
            int nOp = OpDebugStart("OY({0}) - ", dwSlaveAddr);
            ECError result = m_GlobalInstance.GetSlaveCount(dwSlaveAddr, out pwSlaveState);
            return OpDebugEnd(nOp, result, "OX() - Result - {0}", pwSlaveState);
        }

        /// <summary>
        /// Only the flag and slave id are traced; the returned slave info is not.
        /// </summary>
        public ECError GetSlaveInfo(bool bBusConfig, ushort wSlaveId, out DN_EC_T_GET_SLAVE_INFO pSlaveInfo)
        {
            int nOp = OpDebugStart("OZ({0}, {1}) - ", bBusConfig, wSlaveId);
            ECError result = m_GlobalInstance.GetSlaveInfo(bBusConfig, wSlaveId, out pSlaveInfo);
            return OpDebugEnd(nOp, result, "OZ() - Result - ");
        }

        public ECError GetConfiguredSlaveInfo(bool bBusConfig, ushort wSlaveId, out DN_EC_T_CFG_SLAVE_INFO pCfgSlaveInfo)
        {
            int nOp = OpDebugStart("OY({0}, {1}) - ", bBusConfig, wSlaveId);
            ECError result = m_GlobalInstance.GetConfiguredSlaveInfo(bBusConfig, wSlaveId, out pCfgSlaveInfo);
            return OpDebugEnd(nOp, result, "OY() - Result - ");
        }

        public ECError GetBusSlaveInfo(bool bCurBusTopology, ushort wBusPos, out DN_EC_T_BUS_SLAVE_INFO pBusSlaveInfo)
        {
            int nOp = OpDebugStart("OX({0}, {1}) - ", bCurBusTopology, wBusPos);
            ECError result = m_GlobalInstance.GetBusSlaveInfo(bCurBusTopology, wBusPos, out pBusSlaveInfo);
            return OpDebugEnd(nOp, result, "OX() - Result - ");
        }

        /// <summary>
        /// Counters are traced as decimal text at full level only. At that level, each read adds
        /// one start and one end line, and the call never reports to the monitor.
        /// </summary>
        public uint GetCycleCounter()
        {
            int nOp = OpDebugStart("PI() - ");
            uint result = m_GlobalInstance.GetCycleCounter();
            OpDebugEnd(nOp, "PI() - Result - ", result.ToString());
            return result;
        }

        public uint GetWorkingCounter()
        {
            int nOp = OpDebugStart("PJ() - ");
            uint result = m_GlobalInstance.GetWorkingCounter();
            OpDebugEnd(nOp, "PJ() - Result - ", result.ToString());
            return result;
        }

        /// <summary>
        /// The port status is substituted into the end line after the call, followed directly by
        /// the code.
        /// </summary>
        public ECError GetSlaveAlStatus(bool bCurBusTopology, ushort wSlavePos, out ushort pwPortStatus)
        {
            int nOp = OpDebugStart("OW({0}, {1}) - ", bCurBusTopology, wSlavePos);
            ECError result = m_GlobalInstance.GetSlaveAlStatus(bCurBusTopology, wSlavePos, out pwPortStatus);
            return OpDebugEnd(nOp, result, "OW() - Result - {0}", pwPortStatus);
        }

        /// <summary>
        /// Same shape as the status call above: the returned value is substituted through {0} after
        /// the native call returns.
        /// </summary>
        public ECError GetSlaveAlStatusCode(bool bCurBusTopology, ushort wSlavePos, out ushort pwFixedAddress)
        {
            int nOp = OpDebugStart("OV({0}, {1}) - ", bCurBusTopology, wSlavePos);
            ECError result = m_GlobalInstance.GetSlaveAlStatusCode(bCurBusTopology, wSlavePos, out pwFixedAddress);
            return OpDebugEnd(nOp, result, "OV() - Result - {0}", pwFixedAddress);
        }

        /// <summary>
        /// Traces the requested count only; the returned array and the out count pwVarInfos are not
        /// traced.
        /// </summary>
        public ECError GetProcessVarsEx(bool bCurBusTopology, ushort wSlavePos, ushort wNumOfVarsToRead, out DN_EC_T_PROCESS_VAR_INFO_EX[] pVarInfos, out ushort pwVarInfos)
        {
            int nOp = OpDebugStart("PP({0}, {1}, {2}) - ", bCurBusTopology, wSlavePos, wNumOfVarsToRead);
            ECError result = m_GlobalInstance.GetProcessVarsEx(bCurBusTopology, wSlavePos, wNumOfVarsToRead, out pVarInfos, out pwVarInfos);
            return OpDebugEnd(nOp, result, "PP() - Result - ");
        }

        public ECError GetProcessVarsExAsync(bool bCurBusTopology, ushort wSlavePos, ushort wNumOfVarsToRead, out DN_EC_T_PROCESS_VAR_INFO_EX[] pVarInfos, out ushort pwVarInfos)
        {
            int nOp = OpDebugStart("PO({0}, {1}, {2}) - ", bCurBusTopology, wSlavePos, wNumOfVarsToRead);
            ECError result = m_GlobalInstance.GetProcessVarsExAsync(bCurBusTopology, wSlavePos, wNumOfVarsToRead, out pVarInfos, out pwVarInfos);
            return OpDebugEnd(nOp, result, "PO() - Result - ");
        }

        public ECError GetProcessVars(bool bCurBusTopology, ushort wSlavePos, ushort wNumOfVarsToRead, out DN_EC_T_PROCESS_VAR_INFO[] pVarInfos, out ushort pwVarInfos)
        {
            int nOp = OpDebugStart("PR({0}, {1}, {2}) - ", bCurBusTopology, wSlavePos, wNumOfVarsToRead);
            ECError result = m_GlobalInstance.GetProcessVars(bCurBusTopology, wSlavePos, wNumOfVarsToRead, out pVarInfos, out pwVarInfos);
            return OpDebugEnd(nOp, result, "PR() - Result - ");
        }

        public ECError GetProcessVarsAsync(bool bCurBusTopology, ushort wSlavePos, ushort wNumOfVarsToRead, out DN_EC_T_PROCESS_VAR_INFO[] pVarInfos, out ushort pwVarInfos)
        {
            int nOp = OpDebugStart("PQ({0}, {1}, {2}) - ", bCurBusTopology, wSlavePos, wNumOfVarsToRead);
            ECError result = m_GlobalInstance.GetProcessVarsAsync(bCurBusTopology, wSlavePos, wNumOfVarsToRead, out pVarInfos, out pwVarInfos);
            return OpDebugEnd(nOp, result, "PQ() - Result - ");
        }

        /// <summary>
        /// The returned net id is not traced; only the slave id and the code are.
        /// </summary>
        public ECError GetAoeNetId(uint wSlaveId, out DN_EC_T_AOE_NETID pAmsNetId)
        {
            int nOp = OpDebugStart("PS({0}) - ", wSlaveId);
            ECError result = m_GlobalInstance.GetAoeNetId(wSlaveId, out pAmsNetId);
            return OpDebugEnd(nOp, result, "PS() - Result -  ");
        }

        /// <summary>
        /// The target net id goes by ref. The trace shows slave, port, index group and offset only,
        /// not the output length, error code or read length returned.
        /// </summary>
        public ECError ExchangeAoeRequest(uint wSlaveId, ref DN_EC_T_AOE_NETID pTargetAmsNetId, ushort wPort, uint dwIndexGroup, uint dwIndexOffset, uint dwInBufLen, byte[] pbyInBuf, out uint pdwOutDataLen, out uint pdwErrorCode, out uint pdwReadLen, uint dwTimeout)
        {
            int nOp = OpDebugStart("PT({0}, {1}, {2}, {3}) - ", wSlaveId, wPort, dwIndexGroup, dwIndexOffset);
            ECError result = m_GlobalInstance.ExchangeAoeRequest(wSlaveId, ref pTargetAmsNetId, wPort, dwIndexGroup, dwIndexOffset, dwInBufLen, pbyInBuf, out pdwOutDataLen, out pdwErrorCode, out pdwReadLen, dwTimeout);
            return OpDebugEnd(nOp, result, "PT() - Result - ");
        }

        /// <summary>
        /// Passes the target by value, unlike the exchange call above. Failures are labelled 'OU',
        /// the same text the command call below uses.
        /// </summary>
        public ECError SendAoeRequest(uint wSlaveId, DN_EC_T_AOE_NETID pTargetAmsNetId, ushort wPort, uint dwIndexGroup, uint dwIndexOffset, uint dwInBufLen, byte[] pbyInBuf, out uint pdwErrorCode, out uint pdwCmdResult, uint dwTimeout)
        {
            int nOp = OpDebugStart("OU({0}, {1}, {2}, {3}) - ", wSlaveId, wPort, dwIndexGroup, dwIndexOffset);
            ECError result = m_GlobalInstance.SendAoeRequest(wSlaveId, pTargetAmsNetId, wPort, dwIndexGroup, dwIndexOffset, dwInBufLen, pbyInBuf, out pdwErrorCode, out pdwCmdResult, dwTimeout);
            return OpDebugEnd(nOp, result, "OU() - Result - ");
        }

        public ECError SendAoeCommand(uint wSlaveId, DN_EC_T_AOE_NETID pTargetAmsNetId, ushort wPort, uint dwIndexGroup, uint dwIndexOffset, uint dwInBufLen, uint dwReadLen, byte[] pbyInBuf, out uint pdwOutDataLen, out uint pdwErrorCode, out uint pdwCmdResult, uint dwTimeout)
        {
            int nOp = OpDebugStart("OU({0}, {1}, {2}, {3}) - ", wSlaveId, wPort, dwIndexGroup, dwIndexOffset);
            ECError result = m_GlobalInstance.SendAoeCommand(wSlaveId, pTargetAmsNetId, wPort, dwIndexGroup, dwIndexOffset, dwInBufLen, dwReadLen, pbyInBuf, out pdwOutDataLen, out pdwErrorCode, out pdwCmdResult, dwTimeout);
            return OpDebugEnd(nOp, result, "OU() - Result - ");
        }

        /// <summary>
        /// The address bytes are traced by BitConverter.ToString as hyphen-separated hex pairs,
        /// e.g. bytes 0x00, 0x1A, 0xFF give '00-1A-FF'. The conversion runs on every call with a
        /// non-null result, whatever the level.
        /// </summary>
        public ECError GetMacAddress(out DN_ETHERNET_ADDRESS pEthernetAdddress)
        {
            int nOp = OpDebugStart("PX() - ");
            ECError result = m_GlobalInstance.GetMacAddress(out pEthernetAdddress);
            return OpDebugEnd(nOp, result, "PX() - Result - {0}", pEthernetAdddress != null ? BitConverter.ToString(pEthernetAdddress.b) : "<null>");
        }

        /// <summary>
        /// The only virtual member, so a derived class can replace this tracing. The info object is
        /// traced only as '&lt;null&gt;' or '&lt;set&gt;'.
        /// </summary>
        public virtual ECError GetMasterInfo(out DN_EC_T_MASTER_INFO pMasterInfo)
        {
            int nOp = OpDebugStart("QA() - ");
            ECError result = m_GlobalInstance.GetMasterInfo(out pMasterInfo);
            return OpDebugEnd(nOp, result, "Qa() - Result - {0}", pMasterInfo == null ? "<null>" : "<set>");
        }

        public ECError SetSlaveFlag(ushort wServerPort, bool bOnOff)
        {
            int nOp = OpDebugStart("QB({0}, {1}) - ", wServerPort, bOnOff);
            ECError result = m_GlobalInstance.SetSlaveFlag(wServerPort, bOnOff);
            return OpDebugEnd(nOp, result, "Qb() - Result - ");
        }

        public ECError SetSlaveByte(ushort wServerPort, byte byBusAddress)
        {
            int nOp = OpDebugStart("QC({0}, {1}) - ", wServerPort, byBusAddress);
            ECError result = m_GlobalInstance.SetSlaveByte(wServerPort, byBusAddress);
            return OpDebugEnd(nOp, result, "Qc() - Result - ");
        }

        public ECError SetSlaveRegister(ushort wServerPort, byte byBusAddress, ushort wFixedAddress, byte byAutoIncAddress)
        {
            int nOp = OpDebugStart("QD({0}, {1}, {2}, {3}) - ", wServerPort, byBusAddress, wFixedAddress, byAutoIncAddress);
            ECError result = m_GlobalInstance.SetSlaveRegister(wServerPort, byBusAddress, wFixedAddress, byAutoIncAddress);
            return OpDebugEnd(nOp, result, "Qd() - Result - ");
        }

        public ECError SetSlaveBitFlag(ushort wServerPort, byte byBusAddress, bool bValue)
        {
            int nOp = OpDebugStart("QE({0}, {1}, {2}) - ", wServerPort, byBusAddress, bValue);
            ECError result = m_GlobalInstance.SetSlaveBitFlag(wServerPort, byBusAddress, bValue);
            return OpDebugEnd(nOp, result, "Qe() - Result - ");
        }

        /// <summary>
        /// All six parameters are traced in their declared order, in decimal or as True/False.
        /// </summary>
        public ECError ConfigureSlaveAccess(ushort wServerPort, byte byBusAddress, bool bValue, uint dwPosEdgeCount, uint dwNegEdgeCount, uint dwTimeMs)
        {
            int nOp = OpDebugStart("QG({0}, {1}, {2}, {3}, {4}, {5}) - ", wServerPort, byBusAddress, bValue, dwPosEdgeCount, dwNegEdgeCount, dwTimeMs);
            ECError result = m_GlobalInstance.ConfigureSlaveAccess(wServerPort, byBusAddress, bValue, dwPosEdgeCount, dwNegEdgeCount, dwTimeMs);
            return OpDebugEnd(nOp, result, "Qg() - Result - ");
        }

        public ECError ResetSlave(ushort wServerPort)
        {
            int nOp = OpDebugStart("QF({0}) - ", wServerPort);
            ECError result = m_GlobalInstance.ResetSlave(wServerPort);
            return OpDebugEnd(nOp, result, "Qf() - Result -");
        }

        public ECError SetSlaveTimeoutFlag(ushort wServerPort, byte byBusAddress, bool bValue, uint dwTimeMs)
        {
            int nOp = OpDebugStart("QH({0}, {1}, {2}, {3}) - ", wServerPort, byBusAddress, bValue, dwTimeMs);
            ECError result = m_GlobalInstance.SetSlaveTimeoutFlag(wServerPort, byBusAddress, bValue, dwTimeMs);
            return OpDebugEnd(nOp, result, "Qh() - Result - ");
        }

        public ECError SetSlaveCounters(ushort wServerPort, byte byBusAddress, uint dwParam1, uint dwParam2, uint dwParam3)
        {
            int nOp = OpDebugStart("QI({0}, {1}, {2}, {3}, {4}) - ", wServerPort, byBusAddress, dwParam1, dwParam2, dwParam3);
            ECError result = m_GlobalInstance.SetSlaveCounters(wServerPort, byBusAddress, dwParam1, dwParam2, dwParam3);
            return OpDebugEnd(nOp, result, "Qi() - Result -");
        }

        public ECError ClearSlaveErrors(ushort wServerPort)
        {
            int nOp = OpDebugStart("QJ({0}) - ", wServerPort);
            ECError result = m_GlobalInstance.ClearSlaveErrors(wServerPort);
            return OpDebugEnd(nOp, result, "Qj() - Result - ");
        }

        /// <summary>
        /// Only the address is traced; the lengths and the returned buffer and length are not.
        /// </summary>
        public ECError ExchangeSlaveData(uint dwSlaveAddr, byte[] pbyInData, ushort wInLength, out byte[] pbyOutData, ushort wOutLength, out uint pdwOutDataLen)
        {
            int nOp = OpDebugStart("PK({0}) - ", dwSlaveAddr);
            ECError result = m_GlobalInstance.ExchangeSlaveData(dwSlaveAddr, pbyInData, wInLength, out pbyOutData, wOutLength, out pdwOutDataLen);
            return OpDebugEnd(nOp, result, "PK() - Result - ");
        }

        /// <summary>
        /// Only the length is traced; the buffer contents are not.
        /// </summary>
        public ECError WriteSlaveBuffer(byte[] pbyData, ushort wLength)
        {
            int nOp = OpDebugStart("PL({0}) - ", wLength);
            ECError result = m_GlobalInstance.WriteSlaveBuffer(pbyData, wLength);
            return OpDebugEnd(nOp, result, "PL() - Result - ");
        }

        public ECError Connect()
        {
            int nOp = OpDebugStart("PM() - ");
            ECError result = m_GlobalInstance.Connect();
            return OpDebugEnd(nOp, result, "PM() - Result - ");
        }

        public ECError GetDaqRecordStatistics(out DN_EC_T_DAQ_REC_STATISTIC pRecStatisticInfo)
        {
            int nOp = OpDebugStart("PN() - ");
            ECError result = m_GlobalInstance.GetDaqRecordStatistics(out pRecStatisticInfo);
            return OpDebugEnd(nOp, result, "PN() - Result - ");
        }

        /// <summary>
        /// The labels 'PO' and 'PQ' used by start and stop here also appear on the process-variable
        /// calls above, so failures from either pair share those labels.
        /// </summary>
        public ECError StartDaq(uint dwSyncUnitId)
        {
            int nOp = OpDebugStart("PO({0}) - ", dwSyncUnitId);
            ECError result = m_GlobalInstance.StartDaq(dwSyncUnitId);
            return OpDebugEnd(nOp, result, "PO() - Result - ");
        }

        public ECError StopDaq(uint dwSyncUnitId)
        {
            int nOp = OpDebugStart("PQ({0}) - ", dwSyncUnitId);
            ECError result = m_GlobalInstance.StopDaq(dwSyncUnitId);
            return OpDebugEnd(nOp, result, "PQ() - Result - ");
        }

        /// <summary>
        /// Returns an ECError without OpDebugEnd, so a failed flush is neither traced nor reported
        /// to the monitor.
        /// </summary>
        public ECError Flush()
        {
            return m_GlobalInstance.Flush();
        }

        public ECError GetDaqMemoryInfo(out DN_EC_T_DAQ_MEMORY_INFO pMemInfo)
        {
            int nOp = OpDebugStart("TA() - ");
            ECError result = m_GlobalInstance.GetDaqMemoryInfo(out pMemInfo);
            return OpDebugEnd(nOp, result, "TA() - Result - ");
        }

        public ECError GetDaqMemoryVariables(out DN_EC_T_DAQ_MEMORY_VARIABLE[] pParms, uint dwItems)
        {
            int nOp = OpDebugStart("TQ({0}) - ", dwItems);
            ECError result = m_GlobalInstance.GetDaqMemoryVariables(out pParms, dwItems);
            return OpDebugEnd(nOp, result, "TQ() - Result - ");
        }

        /// <summary>
        /// This read and the variable write below skip tracing and monitor reporting; their ECError
        /// goes straight back to the caller.
        /// </summary>
        public ECError ReadDaqMemory(uint dwMemoryOffset, byte[] pbyData, uint dwDataLen)
        {
            return m_GlobalInstance.ReadDaqMemory(dwMemoryOffset, pbyData, dwDataLen);
        }

        public ECError WriteDaqVariable(DN_EC_T_DAQ_MEMORY_VARIABLE dnMemoryVariable, byte[] pbyData, out string pchCaption, uint dwMemoryOffset)
        {
            return m_GlobalInstance.WriteDaqVariable(dnMemoryVariable, pbyData, out pchCaption, dwMemoryOffset);
        }

        public ECError SetDaqSampling(uint dwSyncUnitId, uint dwContext)
        {
            int nOp = OpDebugStart("TK({0}, {1}) - ", dwSyncUnitId, dwContext);
            ECError result = m_GlobalInstance.SetDaqSampling(dwSyncUnitId, dwContext);
            return OpDebugEnd(nOp, result, "TK() - Result - ");
        }

        /// <summary>
        /// Both arrays are handed on as given; only the sync unit, context and histogram capacity
        /// are traced.
        /// </summary>
        public ECError GetPerfMeasurements(uint dwSyncUnitId, uint dwContext, DN_EC_T_PERF_MEAS_VAL[] pPerfMeasResults, DN_EC_T_PERF_MEAS_HISTOGRAM[] pPerfMeasHistograms, uint dwHistogramMaxEntries)
        {
            int nOp = OpDebugStart("TL({0}, {1}, {2}) - ", dwSyncUnitId, dwContext, dwHistogramMaxEntries);
            ECError result = m_GlobalInstance.GetPerfMeasurements(dwSyncUnitId, dwContext, pPerfMeasResults, pPerfMeasHistograms, dwHistogramMaxEntries);
            return OpDebugEnd(nOp, result, "TL() - Result - ");
        }

        /// <summary>
        /// Only the requested array size is traced; the returned array is not.
        /// </summary>
        public ECError GetPerfMeasurementInfo(uint dwSyncUnitId, uint dwContext, out DN_EC_T_PERF_MEAS_INFO[] pPerfMeasInfoArr, uint dwInfoArrSize)
        {
            int nOp = OpDebugStart("TM({0}, {1}, {2}) - ", dwSyncUnitId, dwContext, dwInfoArrSize);
            ECError result = m_GlobalInstance.GetPerfMeasurementInfo(dwSyncUnitId, dwContext, out pPerfMeasInfoArr, dwInfoArrSize);
            return OpDebugEnd(nOp, result, "TM() - Result - ");
        }

        public ECError GetPerfCounter(uint dwSyncUnitId, out uint pdwNumHooks)
        {
            int nOp = OpDebugStart("TN({0}) - ", dwSyncUnitId);
            ECError result = m_GlobalInstance.GetPerfCounter(dwSyncUnitId, out pdwNumHooks);
            return OpDebugEnd(nOp, result, "TN() - Result - ");
        }

        /// <summary>
        /// The two out counts are not traced; only the code reaches the end line and, on failure,
        /// the monitor as 'TO'.
        /// </summary>
        public ECError GetTimestamps(out uint pdwNumTraceBuffers, out uint pdwTraceEntriesPerBuffer)
        {
            int nOp = OpDebugStart("TO() - ");
            ECError result = m_GlobalInstance.GetTimestamps(out pdwNumTraceBuffers, out pdwTraceEntriesPerBuffer);
            return OpDebugEnd(nOp, result, "TO() - Result - ");
        }
        #endregion
    }
}
