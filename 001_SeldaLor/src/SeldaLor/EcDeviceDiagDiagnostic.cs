/*
 * Builds a per-slave diagnostic snapshot of an EtherCAT device and raises latched notifications
 * when port error counters grow. OnConnect decides whether hardware (port) diagnostics run. Each
 * Update then saves the current Result as LastResult, reads slave configuration and error data
 * from the master unit, turns cable-quality readings into disturbed port records, and evaluates
 * all of it into Slave, Port and Error objects. EvaluateNotifications compares port counters
 * between the two results. AcknowledgeSlaveWarnings stores a counter snapshot per slave address,
 * so later updates skip unchanged ports and acknowledged line breaks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using EcEniEngine;
using EtherCatMaster;

namespace SeldaLor
{
    /// <summary>
    /// Holds the two most recent Results and the acknowledged counters per slave address for the
    /// device given to the constructor.
    /// </summary>
    public class EcDeviceDiagDiagnostic
    {
        #region ITranslator
        /// <summary>
        /// Looked up from the translator manager on every string conversion. When one is
        /// registered, it receives the built-in text as the default and returns the text to show.
        /// </summary>
        public interface ITranslator : EcResources.EcTranslatorManager.ITranslator
        {
            string Get(EErrorType errorType, string defValue);
            string Get(EMsgCode desc, string defValue);
        }
        #endregion

        #region Enumerations
        /// <summary>
        /// Codes are banded: below 100 informational, 100 to 199 warnings, 200 to 299 errors, and
        /// from 300 on a state machine code added to EErrStateMachineBase. Evaluate and
        /// EvaluateNotifications compare codes against EWrnBase and EErrBase, so new values must
        /// stay inside their band.
        /// </summary>
        public enum EErrorType
        {
            EUnknown = 0,

            EInfBase = 1,
            EInfNoError = 2,
            EInfNotAvailable = 3,

            EWrnBase = 100,
            EWrnDisturbedConnection = 101,
            EWrnLineBreak = 102,
            EWrnLinkMissing = 103,
            EWrnDisturbedPort = 104,
            EWrnMultiple = 105,

            EErrBase = 200,
            EErrBadConnection = 201,
            EErrBadPort = 202,
            EErrMultiple = 203,
            EErrMultipleMixed = 204,

            /// <summary>
            /// A state machine error is stored as 300 plus the slave's error code, so error code
            /// 0x1b gives 327. Every value from 300 up maps to the same name text.
            /// </summary>
            EErrStateMachineBase = 300,
        }

        /// <summary>
        /// Selects the detail and hint texts placed in Error.Description. The EValidatePort,
        /// EValidateConnection, ELineBreak and ELinkMissing texts are used as format strings with
        /// slave addresses and port names.
        /// </summary>
        public enum EMsgCode
        {
            EUnknown = 0,
            EReferManual,
            ENoMoreDetails,
            EDisableSyncManagerWatchdog,
            EValidateRealtimeSupport,
            EValidateMdpConfiguration,
            EValidatePdoConfiguration,
            ELinkMissing,
            ELineBreak,
            EValidatePort,
            EValidateConnection
        }
        #endregion
        
        #region Fields
        /// <summary>
        /// Source of the slave list, the settings and the master unit that supplies configuration
        /// and error data.
        /// </summary>
        private readonly EcDevice mDevice;

        /// <summary>
        /// Rebuilt on each Collect and read by Evaluate. Each record holds a slave address, a
        /// zero-based port number and the cable quality for that port.
        /// </summary>
        private readonly List<CableFaultRecord> mDisturbedPortList;

        /// <summary>
        /// Acknowledged counter snapshot per slave address, written only by
        /// AcknowledgeSlaveWarnings. No entry is removed in this class, so an acknowledgement lasts
        /// for the lifetime of the instance.
        /// </summary>
        private readonly Dictionary<uint, PortCounterHistory> mAccumData;

        /// <summary>
        /// When set, Update returns at once, so neither the results nor the notifications change.
        /// </summary>
        private bool mDisableNotifications;
        private bool mEnableHardwareDiagnostic;
        private bool mIsHardwareDiagnosticSupported;

        /// <summary>
        /// Result from the previous Update; EvaluateNotifications uses it as the baseline for
        /// counter increases.
        /// </summary>
        private Result mLastResult;
        private Result mCurResult;
        #endregion

        #region Properties
        public bool DisableNotifications
        {
            get { return mDisableNotifications; }
            set { mDisableNotifications = value; }
        }

        public bool EnableHardwareDiagnostic
        {
            get { return mEnableHardwareDiagnostic; }
            set { mEnableHardwareDiagnostic = value; }
        }

        public bool IsHardwareDiagnosticSupported
        {
            get { return mIsHardwareDiagnosticSupported; }
            private set { mIsHardwareDiagnosticSupported = value; }
        }

        public Result LastResult
        {
            get { return mLastResult; }
            set { mLastResult = value; }
        }
        public Result CurResult
        {
            get { return mCurResult; }
            set { mCurResult = value; }
        }
        #endregion

        /// <summary>
        /// Collects nothing here. Both diagnostic flags start false, so until OnConnect runs,
        /// Evaluate produces software errors only.
        /// </summary>
        public EcDeviceDiagDiagnostic(EcDevice device)
        {
            mDevice = device;
            mDisturbedPortList = new List<CableFaultRecord>();
            mAccumData = new Dictionary<uint, PortCounterHistory>();
        }

        /// <summary>
        /// Resets both flags first, so each connection starts from false. Mailbox gateway masters
        /// and simulator units get neither support nor hardware diagnostics.
        /// </summary>
        public void OnConnect()
        {
            IsHardwareDiagnosticSupported = false;
            EnableHardwareDiagnostic = false;

            if (mDevice.IsMailboxGatewayMaster() ||
                mDevice.IsLinkedSimulatorUnit ||
                mDevice.IsStandaloneSimulatorUnit)
            {
                return;
            }

            // Supported only reflects the device type. EnableHardwareDiagnostic, the flag Evaluate
            // checks, is decided below.
            IsHardwareDiagnosticSupported = true;

            // Enable hardware daignostic if not a remote master.
            if (mDevice.SettingsData.Settings.Mode == EcDeviceCfgSettings.MasterMode.ERemote &&
                EcEniEngineDefaults.ActivateInspectorHandling == false)
            {
                return;
            }

            // Reached when not in remote master mode or when inspector handling is active.
            EnableHardwareDiagnostic = true;
        }

        /// <summary>
        /// The order matters. The old CurResult must be saved into LastResult before Collect
        /// replaces it, because EvaluateNotifications measures counter growth against that saved
        /// result. On the first call LastResult becomes null, and every nonzero counter is compared
        /// against 0.
        /// </summary>
        public void Update()
        {
            // Either guard stops collection entirely, so CurResult and LastResult keep their
            // previous values.
            if (EcDefaultSettings.EnableDeviceDiagDiagnostic == false) return;
            if (DisableNotifications) return;
            
            LastResult = CurResult;
            CurResult = Collect();
            EvaluateNotifications();
        }

        /// <summary>
        /// Copies the slave's current port counters from CurResult into mAccumData.
        /// ConvertDisturbedPortListToNotifications then skips any port whose three counters still
        /// equal this snapshot. Does nothing when there is no current result or the address is not
        /// in it.
        /// </summary>
        public void AcknowledgeSlaveWarnings(uint slaveAddress)
        {
            if (CurResult == null) return;

            var slv = CurResult.Slaves.FirstOrDefault(s => s.Address == slaveAddress);
            if (slv == null) return;

            // Update accumlated data.
            if (mAccumData.ContainsKey(slaveAddress) == false)
            {
                mAccumData.Add(slaveAddress, new PortCounterHistory());
            }

            // Records an acknowledged line break. Once HasFault is set, Evaluate stops marking
            // this slave with EWrnLineBreak and EWrnLinkMissing, and nothing in this class sets it
            // back to false.
            if (slv.HardwareError.Code == (uint)EErrorType.EWrnLineBreak)
            {
                mAccumData[slaveAddress].SetHasFault(true);
            }

            // Ports and the history arrays both have four entries (from Slave.Reset and the
            // PortCounterHistory constructor), so index i addresses the same port in each. The
            // getters return the stored arrays, so these writes update the snapshot in place.
            for (int i = 0; i < slv.Ports.Length; i++)
            {
                mAccumData[slaveAddress].GetInvalidFrameCounters()[i] = slv.Ports[i].InvalidFrameCntr;
                mAccumData[slaveAddress].GetLostLinkCounters()[i] = slv.Ports[i].LostLinkCntr;
                mAccumData[slaveAddress].GetRxErrorCounters()[i] = slv.Ports[i].RxErrCntr;
            }
        }

        /// <summary>
        /// Resets the hardware side of both results while their software errors stay visible.
        /// </summary>
        public void ClearHardwareErrors()
        {
            if (EcDefaultSettings.EnableDeviceDiagDiagnostic == false) return;
            
            ClearHardwareErrors(LastResult);
            ClearHardwareErrors(CurResult);
        }

        /// <summary>
        /// Reset replaces the SoftwareError object along with everything else, so the reference is
        /// saved first and put back. Hardware errors, port errors and port counters all end up
        /// zeroed. As a result, the next Update compares fresh counters against zero and can report
        /// counters that were already reported.
        /// </summary>
        private void ClearHardwareErrors(Result result)
        {
            if (result == null) return;
            
            foreach (Slave slv in result.Slaves)
            {
                if (slv == null) continue;

                Error softwareError = slv.SoftwareError;
                slv.Reset();
                slv.SoftwareError = softwareError;
            }
        }

        /// <summary>
        /// Clearing first makes the disturbed port list reflect only this pass before
        /// CollectSlaveData refills it.
        /// </summary>
        private Result Collect()
        {
            mDisturbedPortList.Clear();

            var collectedData = new List<SlaveDiagEntry>();

            // Collect slave information.
            CollectSlaveData(collectedData);

            // Evaluate collected data.
            return Evaluate(collectedData);
        }

        /// <summary>
        /// Builds one SlaveDiagEntry per slave in three steps: from the configured slave list, then
        /// overlaid with the gateway records, then joined with each slave's error data. Entries are
        /// matched by BinCount, which Evaluate uses as the slave address.
        /// </summary>
        private void CollectSlaveData(List<SlaveDiagEntry> aaaList)
        {
            // If the progress bar's Update reports false, the method returns at once. The list is
            // still empty at that point, and ConvertDisturbedPortListToNotifications is skipped as
            // well.
            using (EcProgressBar progressBar = EcProgressBar.Create(3))
            {
                Master.CyclicTimingInfo[] slv;
                Master.ExtendedTimingInfo[] gateway;
                if (mDevice.GetMasterUnit().GetSlaveConfigs(out slv, out gateway))
                {
                    if (!progressBar.Update()) return;
                    foreach (Master.CyclicTimingInfo eniSlave in slv)
                    {
                        // Only the timing fields and the version are copied; the label is always
                        // the default slave name. A slave without a matching gateway record is
                        // therefore shown under that name.
                        SlaveDiagEntry a = new SlaveDiagEntry
                        {
                            BaseRecord = new Master.ExtendedTimingInfo
                            {
                                CurrTicks = eniSlave.CurrTicks,
                                MinTicks = eniSlave.MinTicks,
                                MaxTicks = eniSlave.MaxTicks,
                                AvgTicks = eniSlave.AvgTicks,
                                BinCount = eniSlave.BinCount,
                                Version = eniSlave.Version,
                                Label = AppStrings.ResourceStrings.DefaultSlaveName()
                            }
                        };
                        // CurrentRecord and BaseRecord start as the same object. A matching
                        // gateway record later replaces only CurrentRecord, so BaseRecord keeps
                        // the configured record.
                        a.CurrentRecord = a.BaseRecord;
                        aaaList.Add(a);
                    }

                    foreach (Master.ExtendedTimingInfo slave in gateway)
                    {
                        // A gateway record with the same BinCount replaces the current record. A
                        // gateway record without a configured match becomes a new entry using that
                        // record for both fields. Example: configured 1001 and 1002 with gateway
                        // records 1002 and 1003 give three entries, and 1002 carries the gateway
                        // label.
                        SlaveDiagEntry aaa = aaaList.FirstOrDefault(a => a.BaseRecord.BinCount == slave.BinCount);
                        if (aaa == null)
                        {
                            aaaList.Add(new SlaveDiagEntry {BaseRecord = slave, CurrentRecord = slave});
                        }
                        else
                        {
                            aaa.CurrentRecord = slave;
                        }
                    }

                    // Set software error code.
                    foreach (SlaveDiagEntry aaa in aaaList)
                    {
                        SlaveErr slaveErr;
                        // When error data cannot be read, slaveError stays null. Evaluate then
                        // leaves that slave's software error at its default and skips its ports.
                        if (aaa.BaseRecord != null &&
                            mDevice.GetMasterUnit().GetSlaveError((uint) aaa.BaseRecord.BinCount, out slaveErr))
                        {
                            aaa.slaveError = slaveErr;
                        }
                    }
                }
                // else: Don't stop, because we may still get some state machine data.
            }

            // Also runs when GetSlaveConfigs fails. With an empty list every device slave is
            // skipped, so this call adds no records.
            ConvertDisturbedPortListToNotifications(aaaList);
        }

        /// <summary>
        /// Adds a Bad record for a reported bad connection, taking ProcessImageSize as the slave
        /// address and MailboxCount as the port number. A pair already in the list is ignored, so
        /// each slave and port appears once.
        /// </summary>
        private void DeviceAppInstance_Notify(object sender, GenericNotificationEventArgs args)
        {
            if (args.Code == NotificationCode.EBadConnection && args.Data is Master.BadConnectionInfo)
            {
                var connection = (Master.BadConnectionInfo)args.Data;
                if (mDisturbedPortList.Any(c => c.GetSlaveAddress() == connection.ProcessImageSize && c.GetPortNumber() == connection.MailboxCount))
                {
                    return;
                }

                CableFaultRecord cat = new CableFaultRecord();
                cat.SetSlaveAddress(connection.ProcessImageSize);
                cat.SetPortNumber(connection.MailboxCount);
                cat.SetCableQuality(EcSlave.ECableQuality.EBad);

                mDisturbedPortList.Add(cat);
            }
        }

        /// <summary>
        /// Turns the entries into Slave objects in four passes: software error and port counters
        /// per entry, then disturbed port records, then missing links on redundant connections,
        /// then a summary hardware error per slave. Later passes overwrite earlier port results;
        /// for example, a disturbed port record replaces the EInfNoError set in the first pass.
        /// Without hardware diagnostics it returns after the first pass.
        /// </summary>
        private Result Evaluate(List<SlaveDiagEntry> aaaList)
        {
            var isMDP = mDevice.IsMailboxGatewayMaster();

            Result result = new Result();

            // Iterate each slave and set information.
            List<Slave> slvList = new List<Slave>();
            foreach (var aaa in aaaList)
            {
                // Null when the device has no slave at this address; the port check below then
                // marks every port EInfNotAvailable.
                EcSlave slave = mDevice.Slaves.FirstOrDefault(s => s.Address == aaa.CurrentRecord.BinCount);

                // Create a new slave with basic information.
                Slave slv = new Slave
                {
                    Address = aaa.CurrentRecord.BinCount,
                    Name = aaa.CurrentRecord.Label
                };

                slvList.Add(slv);

                // Set software error.
                if (aaa.slaveError != null)
                {
                    // A positive ErrCode is stored as 300 plus the code, which keeps it in the
                    // state machine band. Zero is reported as EInfNoError.
                    if (aaa.slaveError.ErrCode > 0)
                    {
                        // State machine error.
                        slv.SoftwareError.Code = (uint)EErrorType.EErrStateMachineBase + aaa.slaveError.ErrCode;
                        slv.SoftwareError.Name = EcSlave.ConvertAlStatusCodeToString(aaa.slaveError.ErrCode);
                        slv.SoftwareError.Description = ConvertStateMachineCodeToDescription(aaa.slaveError.ErrCode, slave);
                    }
                    else
                    {
                        // No state machine error.
                        slv.SoftwareError.Code = (uint)EErrorType.EInfNoError;
                        slv.SoftwareError.Name = ConvertErrorTypeToString(EErrorType.EInfNoError);
                    }
                }

                // Evaluate ports.
                if (EnableHardwareDiagnostic)
                {
                    // Counters are taken only when error data was actually read (ReadTime nonzero)
                    // and the device is not a mailbox gateway master. Otherwise all four ports
                    // keep code 0, which is EUnknown.
                    if (aaa.slaveError != null &&
                        aaa.slaveError.ReadTime != 0 &&
                        !isMDP)
                    {
                        for (int i = 0; i < slv.Ports.Length; i++)
                        {
                            // A port counts as present only if the device slave has a port whose
                            // short name matches this Port's name. The slave error counters are
                            // indexed like Ports, from 0 to 3.
                            if (slave == null ||
                                slave.Ports.FirstOrDefault(p => EcSlave.SlavePort.GetPortShortName(p.Name) == slv.Ports[i].Name) == null)
                            {
                                slv.Ports[i].HardwareError.Code = (uint)EErrorType.EInfNotAvailable;
                                slv.Ports[i].HardwareError.Name = ConvertErrorTypeToString(EErrorType.EInfNotAvailable);
                            }
                            else
                            {
                                slv.Ports[i].HardwareError.Code = (uint)EErrorType.EInfNoError;
                                slv.Ports[i].HardwareError.Name = ConvertErrorTypeToString(EErrorType.EInfNoError);
                                slv.Ports[i].InvalidFrameCntr = aaa.slaveError.InvalidFrameCntr[i];
                                slv.Ports[i].LostLinkCntr = aaa.slaveError.LostLinkCntr[i];
                                slv.Ports[i].RxErrCntr = aaa.slaveError.RxErrCntr[i];
                            }
                        }
                    }
                }
            }

            // Hardware details.
            //      Return if only software details
            if (!EnableHardwareDiagnostic)
            {
                result.Slaves = slvList.ToArray();
                return result;
            }

            // Evaluate disturbed ports
            foreach (var dst in mDisturbedPortList)
            {
                // Records for addresses not in this result are ignored. The record's port number
                // is used directly as the Ports index, so it must be 0 to 3.
                var slv = slvList.FirstOrDefault(s => s.Address == dst.GetSlaveAddress());
                if (slv != null)
                {
                    var localSlave = mDevice.Slaves.FirstOrDefault(s => s.Address == dst.GetSlaveAddress());
                    if (localSlave != null)
                    {
                        // Port numbers map to PortName by adding 10, the same offset the Port
                        // constructor uses. A connected slave that is not the root turns the
                        // record into a connection error naming both addresses. Otherwise the
                        // record becomes a port error with the port's short name and number.
                        var remoteSlave = localSlave.GetConnectedSlave((EcSlave.SlavePort.PortName)(dst.GetPortNumber() + 10));
                        if (remoteSlave != null &&
                            remoteSlave.IsRootSlave == false)
                        {
                            // Between slaves.
                            var err = dst.GetCableQuality() == EcSlave.ECableQuality.EBad
                                          ? EErrorType.EErrBadConnection
                                          : EErrorType.EWrnDisturbedConnection;
                            // EBad gives the error code (201 for a connection, 202 for a port);
                            // any other quality gives the warning (101 or 104). The summary pass
                            // depends on this split between bands.
                            slv.Ports[(int)dst.GetPortNumber()].HardwareError.Code = (uint)err;
                            slv.Ports[(int)dst.GetPortNumber()].HardwareError.Name = ConvertErrorTypeToString(err);
                            slv.Ports[(int)dst.GetPortNumber()].HardwareError.Description =
                                string.Format(ConvertErrorTypeToString(EMsgCode.EValidateConnection), localSlave.Address, remoteSlave.Address);
                        }
                        else
                        {
                            // Port error.
                            string portName = EcSlave.SlavePort.GetPortShortName((EcSlave.SlavePort.PortName) (dst.GetPortNumber() + 10));
                            string portNameNumber = EcSlave.SlavePort.GetPortShortNameNumber((EcSlave.SlavePort.PortName) (dst.GetPortNumber() + 10));
                            var err = dst.GetCableQuality() == EcSlave.ECableQuality.EBad
                                          ? EErrorType.EErrBadPort
                                          : EErrorType.EWrnDisturbedPort;
                            slv.Ports[(int) dst.GetPortNumber()].HardwareError.Code = (uint) err;
                            slv.Ports[(int) dst.GetPortNumber()].HardwareError.Name = ConvertErrorTypeToString(err);
                            slv.Ports[(int) dst.GetPortNumber()].HardwareError.Description =
                                string.Format(ConvertErrorTypeToString(EMsgCode.EValidatePort), localSlave.Address, portName, portNameNumber);
                        }
                    }
                }
            }

            // Evaluate missing links.
            foreach (var aaa in aaaList)
            {
                // BaseRecord.BinCount equals CurrentRecord.BinCount, because entries are merged
                // only on equal BinCount, so this finds the same slave as the first pass.
                var localSlave = mDevice.Slaves.FirstOrDefault(s => s.Address == aaa.BaseRecord.BinCount);
                // Only slaves with a RedConnection take part. Each such slave is marked with a
                // line break on the slave and a missing link on port 0, unless a line break was
                // acknowledged for its address. That slave-level code also makes the summary pass
                // and EvaluateNotifications skip the slave.
                if (localSlave != null && localSlave.RedConnection != null)
                {
                    var slv = slvList.FirstOrDefault(s => s.Address == aaa.BaseRecord.BinCount);
                    if (slv != null)
                    {
                        // Analyze counter only if line break has not be observed before, because the remote slave
                        // does not exist anymore.
                        if (mAccumData.ContainsKey(localSlave.Address) == false || mAccumData[localSlave.Address].GetHasFault() == false)
                        {
                            slv.HardwareError.Code = (uint)EErrorType.EWrnLineBreak;
                            slv.HardwareError.Name = ConvertErrorTypeToString(EErrorType.EWrnLineBreak);
                            slv.HardwareError.Description = string.Format(ConvertErrorTypeToString(EMsgCode.ELineBreak), aaa.BaseRecord.BinCount);

                            slv.Ports[0].HardwareError.Code = (uint)EErrorType.EWrnLinkMissing;
                            slv.Ports[0].HardwareError.Name = ConvertErrorTypeToString(EErrorType.EWrnLinkMissing);
                            slv.Ports[0].HardwareError.Description = string.Format(ConvertErrorTypeToString(EMsgCode.ELinkMissing), aaa.BaseRecord.BinCount);
                        }
                    }
                }
            }

            // Iterate slaves to set the overall hardware state.
            foreach (Slave slv in slvList)
            {
                // Slaves already marked with a line break keep that code. Slaves whose four ports
                // are all still EUnknown keep EUnknown too, for example when no error data was
                // read.
                if (slv.HardwareError.Code == (uint)EErrorType.EUnknown)
                {
                    if (slv.Ports.All(p => p.HardwareError.Code == (uint)EErrorType.EUnknown) == false)
                    {
                        // Same error on multiple ports?
                        if (slv.Ports.Count(p => p.HardwareError.Code < (uint)EErrorType.EWrnBase) == 4)
                        {
                            slv.HardwareError.Code = (uint)EErrorType.EInfNoError;
                            slv.HardwareError.Name = ConvertErrorTypeToString(EErrorType.EInfNoError);
                        }
                        else
                        {
                            EErrorType err;

                            // Groups the ports at warning level or above by code. At least one
                            // such port exists here, so there is at least one group. Example:
                            // codes 101, 101, 2, 3 give a single group, and the slave gets 101.
                            // Codes 101 and 202 give groups in both bands, and the slave gets
                            // EErrMultipleMixed (204).
                            var ports = slv.Ports
                                .Where(p => p.HardwareError.Code >= (uint)EErrorType.EWrnBase)
                                .GroupBy(p => p.HardwareError.Code)
                                .ToList();

                            if (ports.Count == 1)
                            {
                                err = (EErrorType)ports[0].Key;
                            }
                            else if (ports.All(p => p.Key < (uint)EErrorType.EErrBase))
                            {
                                err = EErrorType.EWrnMultiple;
                            }
                            else if (ports.All(p => p.Key >= (uint)EErrorType.EErrBase))
                            {
                                err = EErrorType.EErrMultiple;
                            }
                            else // Mixd
                            {
                                err = EErrorType.EErrMultipleMixed;
                            }

                            slv.HardwareError.Code = (uint)err;
                            slv.HardwareError.Name = ConvertErrorTypeToString(err);

                            // The description is the summary text, then each warning or error
                            // port's description indented on its own line, then the manual hint.
                            string desc = ConvertErrorTypeToString(err);
                            desc += AppStrings.ResourceStrings.Endl();
                            foreach (Port port in slv.Ports)
                            {
                                if (port.HardwareError.Code >= (uint)EErrorType.EWrnBase)
                                {
                                    desc += AppStrings.ResourceStrings.Tab() +
                                            port.HardwareError.Description +
                                            AppStrings.ResourceStrings.EndlTab();
                                }
                            }
                            desc += AppStrings.ResourceStrings.EndlTab();
                            desc += ConvertErrorTypeToString(EMsgCode.EReferManual);
                            slv.HardwareError.Description = desc;
                        }
                    }
                }
            }

            result.Slaves = slvList.ToArray();
            return result;
        }
        
        /// <summary>
        /// Returns null for code 0. For other codes it appends hint lines chosen by code. 0x1d and
        /// 0x1e get the MDP hint when the slave supports the mailbox feature, and the PDO hint
        /// otherwise, including when slave is null. 0x1b gets both the realtime and the watchdog
        /// hints, and every other code gets the no-details text. The manual hint ends the text.
        /// </summary>
        private static string ConvertStateMachineCodeToDescription(uint alStatusCode, EcSlave slave)
        {
            if (alStatusCode > 0x0000)
            {
                string stateMachineCodeDescription = EcSlave.ConvertAlStatusCodeToString(alStatusCode);
                stateMachineCodeDescription += AppStrings.ResourceStrings.Endl();
                if (alStatusCode == 0x1d || alStatusCode == 0x1e)
                {
                    if (slave != null && slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMailBox))
                    {
                        stateMachineCodeDescription +=
                            AppStrings.ResourceStrings.Tab() +
                            ConvertErrorTypeToString(EMsgCode.EValidateMdpConfiguration) +
                            AppStrings.ResourceStrings.EndlTab();
                    }
                    else
                    {
                        stateMachineCodeDescription +=
                            AppStrings.ResourceStrings.Tab() +
                            ConvertErrorTypeToString(EMsgCode.EValidatePdoConfiguration) +
                            AppStrings.ResourceStrings.EndlTab();
                    }
                }
                else if (alStatusCode == 0x1b)
                {
                    stateMachineCodeDescription +=
                        AppStrings.ResourceStrings.Tab() +
                        ConvertErrorTypeToString(EMsgCode.EValidateRealtimeSupport) +
                        AppStrings.ResourceStrings.EndlTab();
                    stateMachineCodeDescription +=
                        AppStrings.ResourceStrings.Tab() +
                        ConvertErrorTypeToString(EMsgCode.EDisableSyncManagerWatchdog) +
                        AppStrings.ResourceStrings.EndlTab();
                }
                else
                {
                    stateMachineCodeDescription +=
                        AppStrings.ResourceStrings.Tab() +
                        ConvertErrorTypeToString(EMsgCode.ENoMoreDetails) +
                        AppStrings.ResourceStrings.EndlTab();
                }

                stateMachineCodeDescription += AppStrings.ResourceStrings.EndlTab();
                stateMachineCodeDescription += ConvertErrorTypeToString(EMsgCode.EReferManual);

                return stateMachineCodeDescription;
            }
            return null;
        }
        
        /// <summary>
        /// Builds the built-in text first so a registered translator receives it as the default.
        /// Without a translator of this interface, the built-in text is returned.
        /// </summary>
        private static string ConvertErrorTypeToString(EErrorType type)
        {
            var def = ConvertErrorTypeToStringLogic(type);
            
            var translator = EcResources.EcTranslatorManager.Instance.Get(typeof (ITranslator)) as ITranslator;
            if (translator != null)
            {
                return translator.Get(type, def);
            }

            return def;
        }

        /// <summary>
        /// EWrnDisturbedPort shares the disturbed connection text, and EErrBadPort shares the bad
        /// connection text. Every value from 300 up maps to the state machine text. EUnknown and
        /// the three base values fall through to the unknown text.
        /// </summary>
        private static string ConvertErrorTypeToStringLogic(EErrorType type)
        {
            if (type == EErrorType.EInfNoError) return AppStrings.ResourceStrings.ErrorNoError();
            if (type == EErrorType.EInfNotAvailable) return AppStrings.ResourceStrings.ErrorNoInformationAvailable();
            if (type == EErrorType.EWrnDisturbedConnection) return AppStrings.ResourceStrings.WarningDisturbedConnection();
            if (type == EErrorType.EWrnLineBreak) return AppStrings.ResourceStrings.WarningLineBreak();
            if (type == EErrorType.EWrnLinkMissing) return AppStrings.ResourceStrings.WarningLinkMissing();
            if (type == EErrorType.EWrnDisturbedPort) return AppStrings.ResourceStrings.WarningDisturbedConnection();
            if (type == EErrorType.EWrnMultiple) return AppStrings.ResourceStrings.WarningMultiple();
            if (type == EErrorType.EErrBadConnection) return AppStrings.ResourceStrings.ErrorBadConnection();
            if (type == EErrorType.EErrBadPort) return AppStrings.ResourceStrings.ErrorBadConnection();
            if (type == EErrorType.EErrMultiple) return AppStrings.ResourceStrings.ErrorMultiple();
            if (type == EErrorType.EErrMultipleMixed) return AppStrings.ResourceStrings.ErrorMultipleMixed();
            if (type >= EErrorType.EErrStateMachineBase) return AppStrings.ResourceStrings.ErrorSoftwareMachineStateError();
            
            return AppStrings.ResourceStrings.ErrorUnknown();
        }
        
        /// <summary>
        /// Same lookup as the EErrorType overload, applied to message codes.
        /// </summary>
        private static string ConvertErrorTypeToString(EMsgCode descriptionType)
        {
            var def = ConvertErrorTypeToStringLogic(descriptionType);

            var translator = EcResources.EcTranslatorManager.Instance.Get(typeof(ITranslator)) as ITranslator;
            if (translator != null)
            {
                return translator.Get(descriptionType, def);
            }

            return def;
        }

        /// <summary>
        /// EUnknown and any value not listed return the unknown error text.
        /// </summary>
        private static string ConvertErrorTypeToStringLogic(EMsgCode descriptionType)
        {
            if (descriptionType == EMsgCode.EReferManual) return AppStrings.ResourceStrings.MessageReferManual();
            if (descriptionType == EMsgCode.ENoMoreDetails) return AppStrings.ResourceStrings.MessageNoMoreDetails();
            if (descriptionType == EMsgCode.EDisableSyncManagerWatchdog) return AppStrings.ResourceStrings.MessageDisableSyncManagerWatchdog();
            if (descriptionType == EMsgCode.EValidateRealtimeSupport) return AppStrings.ResourceStrings.MessageValidateRealtimeSupport();
            if (descriptionType == EMsgCode.EValidateMdpConfiguration) return AppStrings.ResourceStrings.MessageValidateMdpConfiguration();
            if (descriptionType == EMsgCode.EValidatePdoConfiguration) return AppStrings.ResourceStrings.MessageValidatePdoConfiguration(); 
            if (descriptionType == EMsgCode.ELinkMissing) return AppStrings.ResourceStrings.MessageLinkMissing();
            if (descriptionType == EMsgCode.ELineBreak) return AppStrings.ResourceStrings.MessageLineBreak(); 
            if (descriptionType == EMsgCode.EValidatePort) return AppStrings.ResourceStrings.MessageValidatePort();
            if (descriptionType == EMsgCode.EValidateConnection) return AppStrings.ResourceStrings.MessageValidateConnection();
            
            return AppStrings.ResourceStrings.ErrorUnknown();
        }

        /// <summary>
        /// Creates a disturbed port record for each physical, used port of every slave that has
        /// read error data and whose cable quality is not good. A port is skipped when its
        /// counters are unchanged since the last acknowledgement.
        /// </summary>
        private void ConvertDisturbedPortListToNotifications(List<SlaveDiagEntry> aaaList)
        {
            // Mailbox gateway masters get no disturbed port records, matching Evaluate, which also
            // skips their port counters.
            if (mDevice.IsMailboxGatewayMaster())
            {
                return;
            }

            // Take ports marked by hardware.
            foreach (EcSlave slv in mDevice.Slaves)
            {
                SlaveDiagEntry aaa = aaaList.FirstOrDefault(a => a.CurrentRecord.BinCount == slv.Address);
                if (aaa == null)
                {
                    continue;
                }

                // Without read error data there are no counters to compare against, so this slave
                // adds no records.
                if (aaa.slaveError == null ||
                    aaa.slaveError.ReadTime == 0)
                {
                    continue;
                }

                // Indexed with the zero-based port number computed below, so the array must have
                // an entry for every non-backplane port the slave lists.
                EcSlave.ECableQuality[] cableQuality = slv.GetCableQuality(true, false);

                // Only ports physicaly available.
                foreach (var port in slv.Ports)
                {
                    if (port.Type == EcSlave.SlavePort.PortType.EBackplane)
                    {
                        continue;
                    }

                    // PortName values start at 10, so the port whose name value is 11 gives portId
                    // 1.
                    ushort portId = (ushort)((int)port.Name - 10);
                    // Only ports whose quality is neither unused nor good produce a record, and
                    // the record keeps the quality as read.
                    if (cableQuality[portId] == EcSlave.ECableQuality.ENotUsed || cableQuality[portId] == EcSlave.ECableQuality.EGood)
                    {
                        continue;
                    }

                    var cat = new CableFaultRecord();
                    cat.SetSlaveAddress((ushort) slv.Address);
                    cat.SetPortNumber((ushort) ((int)port.Name - 10));
                    cat.SetCableQuality(cableQuality[portId]);

                    // Check if state changed.
                    if (aaa.slaveError != null &&
                        mAccumData.ContainsKey(cat.GetSlaveAddress()))
                    {
                        PortCounterHistory aaaData = mAccumData[cat.GetSlaveAddress()];
                        if (aaaData.GetInvalidFrameCounters()[portId] == aaa.slaveError.InvalidFrameCntr[portId] &&
                            aaaData.GetLostLinkCounters()[portId] == aaa.slaveError.LostLinkCntr[portId] &&
                            aaaData.GetRxErrorCounters()[portId] == aaa.slaveError.RxErrCntr[portId])
                        {
                            continue;
                        }
                    }

                    mDisturbedPortList.Add(cat);
                }
            }
        }

        /// <summary>
        /// Adds a record for each non-backplane port that has any nonzero counter, setting the
        /// quality from the port name alone: EPortA gets EGood, every other port gets EBad. It does
        /// not check ReadTime or the acknowledged counters.
        /// </summary>
        private void ConvertDeviceListToNotifications(List<SlaveDiagEntry> aaaList)
        {
            // Get eni if state machine is not available.
            foreach (EcSlave slv in mDevice.Slaves)
            {
                SlaveDiagEntry aaa = aaaList.FirstOrDefault(a => a.CurrentRecord.BinCount == slv.Address);
                if (aaa == null)
                {
                    continue;
                }

                // Only ports physicaly available.
                foreach (var port in slv.Ports)
                {
                    if (port.Type == EcSlave.SlavePort.PortType.EBackplane)
                    {
                        continue;
                    }

                    if (CheckEniError(aaa, (ushort) ((int)port.Name - 10)))
                    {
                        var cat = new CableFaultRecord();
                        cat.SetSlaveAddress((ushort) slv.Address);
                        cat.SetPortNumber((ushort) ((int)port.Name - 10));
                        // EPortA: Red, EPortB: Blue
                        cat.SetCableQuality(port.Name == EcSlave.SlavePort.PortName.EPortA
                            ? EcSlave.ECableQuality.EGood
                            : EcSlave.ECableQuality.EBad);

                        mDisturbedPortList.Add(cat);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one of the port's three counters is nonzero, and false when no
        /// error data exists. portId must be a valid index into the counter arrays.
        /// </summary>
        private static bool CheckEniError(SlaveDiagEntry aaa, ushort portId)
        {
            if (aaa.slaveError == null)
            {
                return false;
            }

            if (aaa.slaveError.InvalidFrameCntr[portId] != 0)
            {
                return true;
            }

            if (aaa.slaveError.RxErrCntr[portId] != 0)
            {
                return true;
            }

            if (aaa.slaveError.LostLinkCntr[portId] != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For each slave not in the line break state, compares every port's three counters with
        /// the same slave's port in LastResult and reports each counter that grew. Example:
        /// RxErrCntr 3 before and 5 now reports with value 5. A drop from 5 to 0, as after a
        /// counter reset, reports nothing.
        /// </summary>
        private void EvaluateNotifications()
        {
            if (CurResult == null) return;
            
            foreach (var slave in CurResult.Slaves)
            {
                // Matched by address, so a slave that is new in this result is compared against
                // zero.
                var lastOfLastResult = LastResult != null
                                           ? LastResult.Slaves.FirstOrDefault(f => f.Address == slave.Address)
                                           : null;
                if (slave.HardwareError.Code != (uint)EErrorType.EWrnLineBreak)
                {
                    // Port create/increment notification
                    for (var i = 0; i < slave.Ports.Length; ++i)
                    {
                        var slaveOfPort = EcEniEngine.EcEniSlave.SlavePort.GetPortShortName(
                            (EcEniEngine.EcEniSlave.SlavePort.PortName) (10 + i));
                        var portNumbOfPort = EcEniEngine.EcEniSlave.SlavePort.GetPortShortNameNumber(
                            (EcEniEngine.EcEniSlave.SlavePort.PortName) (10 + i));
                        
                        // The first comparison uses InvalidFrameCntr and reports an invalid-frame
                        // notification.
                        var lastLostLink = lastOfLastResult == null ? 0 : lastOfLastResult.Ports[i].InvalidFrameCntr;
                        var curLostLink = slave.Ports[i].InvalidFrameCntr;
                        if (curLostLink > lastLostLink)
                        {
                            // A port hardware code below EErrBase, which includes unknown,
                            // informational and warning codes, selects the warning notification;
                            // error codes select the error one.
                            var coreCode = slave.Ports[i].HardwareError.Code < (uint)EErrorType.EErrBase
                                               ? SeldaLorCode.EWrnSlaveInvalidFrameDetected
                                               : SeldaLorCode.EErrSlaveInvalidFrameDetected;

                            mDevice.AppInstance.EvaluateReportLatchedNotification(coreCode, slave.Address, slaveOfPort, curLostLink, portNumbOfPort);
                        }

                        var lastRxErr = lastOfLastResult == null ? 0 : lastOfLastResult.Ports[i].RxErrCntr;
                        var curRxErr = slave.Ports[i].RxErrCntr;
                        if (curRxErr > lastRxErr)
                        {
                            var coreCode = slave.Ports[i].HardwareError.Code < (uint)EErrorType.EErrBase
                                               ? SeldaLorCode.EWrnSlaveRxErrorDetected
                                               : SeldaLorCode.EErrSlaveRxErrorDetected;

                            mDevice.AppInstance.EvaluateReportLatchedNotification(coreCode, slave.Address, slaveOfPort, curRxErr, portNumbOfPort);
                        }

                        var lastLostLinkCntr = lastOfLastResult == null ? 0 : lastOfLastResult.Ports[i].LostLinkCntr;
                        var curLostLinkCntr = slave.Ports[i].LostLinkCntr;
                        if (curLostLinkCntr > lastLostLinkCntr)
                        {
                            var coreCode = slave.Ports[i].HardwareError.Code < (uint)EErrorType.EErrBase
                                               ? SeldaLorCode.EWrnSlaveLostLinkDetected
                                               : SeldaLorCode.EErrSlaveLostLinkDetected;

                            mDevice.AppInstance.EvaluateReportLatchedNotification(coreCode, slave.Address, slaveOfPort, curLostLinkCntr, portNumbOfPort);
                        }
                    }
                }
            }
        }

        #region Helper
        /// <summary>
        /// Joins the configured record, the gateway record that may replace it, and the slave's
        /// error data for one slave.
        /// </summary>
        private class SlaveDiagEntry
        {
            public Master.ExtendedTimingInfo CurrentRecord;
            public Master.ExtendedTimingInfo BaseRecord;
            public SlaveErr slaveError;

            public override string ToString()
            {
                return string.Format(AppStrings.ResourceStrings.FormatOneValue(), CurrentRecord != null ? CurrentRecord.Label : AppStrings.ResourceStrings.ErrorUnknown());
            }
        }

        /// <summary>
        /// Acknowledged counters for four ports, plus whether a line break was acknowledged. A new
        /// history starts with all counters zero and no fault.
        /// </summary>
        private class PortCounterHistory
        {
            private byte[] mInvalidFrameCntr;
            private byte[] mLostLinkCntr;
            private byte[] mRxErrCntr;
            private bool mHasFault;

            public byte[] GetInvalidFrameCounters()
            {
                return mInvalidFrameCntr;
            }
            public void SetInvalidFrameCounters(byte[] value)
            {
                mInvalidFrameCntr = value;
            }

            public byte[] GetLostLinkCounters()
            {
                return mLostLinkCntr;
            }
            public void SetLostLinkCounters(byte[] value)
            {
                mLostLinkCntr = value;
            }

            public byte[] GetRxErrorCounters()
            {
                return mRxErrCntr;
            }
            public void SetRxErrorCounters(byte[] value)
            {
                mRxErrCntr = value;
            }

            public bool GetHasFault()
            {
                return mHasFault;
            }
            public void SetHasFault(bool value)
            {
                mHasFault = value;
            }

            public PortCounterHistory()
            {
                SetInvalidFrameCounters(new byte[4]);
                SetLostLinkCounters(new byte[4]);
                SetRxErrorCounters(new byte[4]);
            }
        }

        /// <summary>
        /// One disturbed port: the slave address, the zero-based port number (used directly as a
        /// Ports index in Evaluate) and its cable quality.
        /// </summary>
        private class CableFaultRecord
        {
            private ushort mSlaveAddress;
            private ushort mPortId;
            private EcSlave.ECableQuality mCableQuality;

            public ushort GetSlaveAddress()
            {
                return mSlaveAddress;
            }
            public void SetSlaveAddress(ushort value)
            {
                mSlaveAddress = value;
            }

            public ushort GetPortNumber()
            {
                return mPortId;
            }
            public void SetPortNumber(ushort value)
            {
                mPortId = value;
            }

            public EcSlave.ECableQuality GetCableQuality()
            {
                return mCableQuality;
            }
            public void SetCableQuality(EcSlave.ECableQuality value)
            {
                mCableQuality = value;
            }
        }
        #endregion

        #region NotificationData
        /// <summary>
        /// Snapshot produced by one Update; Evaluate sets Slaves on both of its return paths.
        /// </summary>
        public class Result
        {
            private Slave[] mSlaveList; 

            public Slave[] Slaves
            {
                get { return mSlaveList; }
                set { mSlaveList = value; }
            }
        }

        /// <summary>
        /// Address and Name come from the current record. SoftwareError and HardwareError are
        /// separate objects, so ClearHardwareErrors can keep the software one.
        /// </summary>
        public class Slave
        {
            private uint mAddress;
            private string mName;
            private Error mSoftwareError;
            private Error mHardwareError;
            private Port[] mPorts;

            public uint Address
            {
                get { return mAddress; }
                set { mAddress = value; }
            }
            public string Name
            {
                get { return mName; }
                set { mName = value; }
            }
            public Error SoftwareError
            {
                get { return mSoftwareError; }
                set { mSoftwareError = value; }
            }
            public Error HardwareError
            {
                get { return mHardwareError; }
                set { mHardwareError = value; }
            }
            public Port[] Ports
            {
                get { return mPorts; }
                set { mPorts = value; }
            }

            public Slave()
            {
                Reset();
            }

            /// <summary>
            /// Replaces both errors and creates four fresh ports, so every counter returns to zero.
            /// ClearHardwareErrors relies on this and puts SoftwareError back itself.
            /// </summary>
            public void Reset()
            {
                SoftwareError = new Error();
                HardwareError = new Error();
                Ports = new Port[4];
                for (int i = 0; i < Ports.Length; i++)
                {
                    Ports[i] = new Port(i);
                }
            }

            /// <summary>
            /// The software error takes precedence: a software code above 0 shows its name,
            /// otherwise a hardware code above 0 shows its name, otherwise the no-error text is
            /// shown.
            /// </summary>
            public override string ToString()
            {
                string status = AppStrings.ResourceStrings.ErrorNoError();
                if (SoftwareError.Code > (uint)EErrorType.EUnknown)
                {
                    status = SoftwareError.Name;
                }
                else if (HardwareError.Code > (uint)EErrorType.EUnknown)
                {
                    status = HardwareError.Name;
                }

                return string.Format(AppStrings.ResourceStrings.FormatNameStatus(), Name ?? AppStrings.ResourceStrings.ErrorUnknown(), status);
            }
        }

        /// <summary>
        /// Counters are single bytes copied from the slave error data in Evaluate.
        /// </summary>
        public class Port
        {
            private string mName;
            private Error mHardwareError;
            private byte mInvalidFrameCntr;
            private byte mLostLinkCntr;
            private byte mRxErrCntr;

            public string Name
            {
                get { return mName; }
                set { mName = value; }
            }
            public Error HardwareError
            {
                get { return mHardwareError; }
                set { mHardwareError = value; }
            }
            public byte InvalidFrameCntr
            {
                get { return mInvalidFrameCntr; }
                set { mInvalidFrameCntr = value; }
            }
            public byte LostLinkCntr
            {
                get { return mLostLinkCntr; }
                set { mLostLinkCntr = value; }
            }
            public byte RxErrCntr
            {
                get { return mRxErrCntr; }
                set { mRxErrCntr = value; }
            }

            /// <summary>
            /// Index 0 to 3 maps to PortName values 10 to 13, the offset used wherever a port
            /// number becomes a PortName.
            /// </summary>
            public Port(int idx)
            {
                Name = EcEniEngine.EcEniSlave.SlavePort.GetPortShortName((EcEniEngine.EcEniSlave.SlavePort.PortName)(10 + idx));
                HardwareError = new Error();
            }

            public override string ToString()
            {
                return string.Format(AppStrings.ResourceStrings.FormatNameStatus(), Name, HardwareError);
            }
        }

        /// <summary>
        /// Code 0 with the unknown text means not evaluated. Evaluate sets Code and Name together,
        /// and it sets Description only for hardware warnings, hardware errors and state machine
        /// errors.
        /// </summary>
        public class Error
        {
            private uint mCode;
            private EErrorType mType;
            private string mName;
            private string mDescription;

            public uint Code
            {
                get { return mCode; }
                set { mCode = value; }
            }
            public EErrorType Type
            {
                get { return mType; }
                set { mType = value; }
            }
            public string Name
            {
                get { return mName; }
                set { mName = value; }
            }
            public string Description
            {
                get { return mDescription; }
                set { mDescription = value; }
            }

            public Error()
            {
                Name = AppStrings.ResourceStrings.ErrorUnknown();
            }

            public override string ToString()
            {
                return string.Format(AppStrings.ResourceStrings.FormatCodeName(), Code, Name ?? AppStrings.ResourceStrings.ErrorUnknown());
            }
        }
        #endregion
    }
}
