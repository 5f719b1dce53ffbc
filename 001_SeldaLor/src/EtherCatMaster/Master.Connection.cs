/*
 * Manages the life of the EtherCAT master connection: Connect and Disconnect create and tear down
 * a native bus service, worker threads, DAQ channels and a notification timer, while the other
 * methods turn native notifications, errors and trigger matches into NotificationCode events for
 * subscribers. Connect calls Initialize, which always releases any earlier master through
 * ReleaseMaster before CreateMaster picks one of three back ends: a replayed capture file, a
 * mailbox gateway, or a local, attached or remote master. Shared state across the partial class
 * includes BusService, Channels, PendingFlags with lastStatus as the claimed engine slot, isPaused
 * and activeNotifiers. Disconnect uses isPaused and activeNotifiers to drain running notification
 * handlers before it releases native objects. Bus scanning and packet capture work on the
 * BusService that CreateMaster installed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using App.EtherCat;
using App.EtherCat.Wrapper;
using SeldaLor;
using EcEniEngine;
using EcResources;
using EcWrapperDotNet;
using EniImport;
using Messages = Localization.Messages;

namespace EtherCatMaster
{
    /// <summary>
    ///   <para>EtherCAT master unit.</para>
    /// </summary>
    internal partial class Master : IDisposable, IDeviceMonitor
    {
        #region Native Codes

        /// <summary>
        /// Raw values of the native wrapper's enumerations, cast to their enum types so they can
        /// serve as case labels in HandleTriggers and as comparison values elsewhere in this class.
        /// </summary>
        private const DN_NotifyCode NotifyStateChanged = (DN_NotifyCode)0x1;
        private const DN_NotifyCode NotifySlaveStateChanged = (DN_NotifyCode)0x15;
        private const DN_NotifyCode NotifySlavePresence = (DN_NotifyCode)0x65;
        private const DN_NotifyCode NotifyCyclicWkcError = (DN_NotifyCode)0x10001;
        private const DN_NotifyCode NotifyFrameResponseError = (DN_NotifyCode)0x1000A;
        private const DN_NotifyCode NotifySlaveErrorStatusInfo = (DN_NotifyCode)0x10014;
        private const DN_NotifyCode NotifyPdiWatchdog = (DN_NotifyCode)0x1001E;
        private const DN_NotifyCode NotifyMailboxReceive = (DN_NotifyCode)0x20000;

        private const DN_NotifyType NotifyTypeError = (DN_NotifyType)1;
        private const DN_NotifyType NotifyTypeInfo = (DN_NotifyType)2;
        private const DN_NotifyType NotifyTypeWarning = (DN_NotifyType)3;
        private const DN_NotifyType NotifyTypeDebug = (DN_NotifyType)4;

        private const DN_RasNotifyCode RasConnectionNotify = (DN_RasNotifyCode)0x100001;

        /// <summary>
        /// Error codes compared against BusService results and remote access causes; unchecked lets
        /// these literals, which exceed int.MaxValue, convert even when the enumeration's
        /// underlying type is signed.
        /// </summary>
        private const ECError ConnectionDroppedError = unchecked((ECError)0x98110016);
        private const ECError RasServerStopped = unchecked((ECError)0x98110191);
        private const ECError RasWatchdogExpired = unchecked((ECError)0x98110192);
        private const ECError RasClientDisconnected = unchecked((ECError)0x98110197);
        private const ECError EvalExpiredError = unchecked((ECError)0x98110038);
        private const ECError BusConfigReadPropertyRejected = unchecked((ECError)0x98110002);
        private const ECError NoMemoryError = unchecked((ECError)0x9811000A);

        private const DN_EC_T_MBXTFER_TYPE CoeEmergencyTransfer = (DN_EC_T_MBXTFER_TYPE)5;
        private const DN_ESC_SII_REG SiiRevisionNumberRegister = (DN_ESC_SII_REG)0x0C;
        private const DN_EC_LOG_LEVEL MonitorLogLevel = (DN_EC_LOG_LEVEL)3;
        private const EcEniEngineApp.Restriction.EStatus EvalRestriction = (EcEniEngineApp.Restriction.EStatus)5;

        /// <summary>
        /// Monitor tap types returned by MapTapType for the configured tap type name; TapTypeNetMon
        /// is also forced when the current scan is locked.
        /// </summary>
        private const DN_EC_T_ETHERNET_TAP_TYPE TapTypeNetMon = (DN_EC_T_ETHERNET_TAP_TYPE)1;
        private const DN_EC_T_ETHERNET_TAP_TYPE TapTypeMode2 = (DN_EC_T_ETHERNET_TAP_TYPE)2;
        private const DN_EC_T_ETHERNET_TAP_TYPE TapTypeMode3 = (DN_EC_T_ETHERNET_TAP_TYPE)3;
        private const DN_EC_T_ETHERNET_TAP_TYPE TapTypeMode4 = (DN_EC_T_ETHERNET_TAP_TYPE)4;
        private const DN_EC_T_ETHERNET_TAP_TYPE TapTypeMode6 = (DN_EC_T_ETHERNET_TAP_TYPE)6;

        #endregion Native Codes

        #region Functions related to notifications

        /// <summary>
        /// Evaluates the configured notification triggers for a master notification.
        /// </summary>
        /// <param name="code">The notification code.</param>
        /// <param name="data">The notification data.</param>
        /// <param name="source">The notification source text.</param>
        /// <param name="force">Whether every enabled trigger is evaluated.</param>
        private void HandleTriggers(DN_NotifyCode code, object data, string source, bool force = false)
        {
            // Triggers are walked in configuration order, and disabled ones are skipped before any
            // matching work.
            foreach (EcDeviceCfgTrigger.NotificationTrigger trigger in Device.Trigger.NotificationTriggers)
            {
                if (!trigger.Enable)
                {
                    continue;
                }

                // A trigger matches when its Notification text equals the ToString() form of code,
                // equals the localized any-notification text, or force is set; force bypasses only
                // this name check, not the enable check or the slave filters below.
                if (!(trigger.Notification == code.ToString() || trigger.Notification.Equals(Messages.AnyNotification()) || force))
                {
                    continue;
                }

                // triggerEvent stays null when code has no case below, when data is not the
                // expected descriptor type, or when the slave filter rejects it; a null event
                // raises nothing and cannot stop the job.
                TriggerEvent triggerEvent = null;
                switch (code)
                {
                    // Slave filter: the trigger's slave name must be the localized any-slave text
                    // or equal the slave name in the descriptor. The message joins name, station
                    // address and new state with localized separators.
                    case NotifySlaveStateChanged:
                    {
                        var desc = data as DN_EC_T_SLAVE_STATECHANGED_NTFY_DESC;
                        if (desc != null
                            && (trigger.Slave.Name.Equals(Messages.AnySlave()) || trigger.Slave.Name.Equals(desc.SlaveProp.achName)))
                        {
                            triggerEvent = new TriggerEvent
                            {
                                Level = trigger.Id,
                                Message = string.Concat(desc.SlaveProp.achName, Messages.StationAddressSeparator(), desc.SlaveProp.wStationAddress, Messages.NewStateSeparator(), desc.newState),
                                IsError = !trigger.DoNotStop,
                                Timestamp = DateTime.Now
                            };
                        }
                        break;
                    }

                    // Presence triggers filter by station address rather than by name: unless the
                    // trigger targets any slave, its PhysAddr must equal wStationAddress widened
                    // to uint, otherwise the break leaves triggerEvent null.
                    case NotifySlavePresence:
                    {
                        var desc = data as DN_EC_T_SLAVE_PRESENCE_NTFY_DESC;
                        if (desc != null)
                        {
                            if (!trigger.Slave.Name.Equals(Messages.AnySlave())
                                && !trigger.Slave.PhysAddr.Equals((uint)desc.wStationAddress))
                            {
                                break;
                            }

                            triggerEvent = new TriggerEvent
                            {
                                Level = trigger.Id,
                                Message = string.Concat(Messages.SlavePresencePrefix(), desc.wStationAddress, Messages.PresenceSeparator(), desc.bPresent),
                                IsError = !trigger.DoNotStop,
                                Timestamp = DateTime.Now
                            };
                        }
                        break;
                    }

                    // The object-array overload of string.Concat is used because this message has
                    // seven parts: name, station address, wStatus and wStatusCode with their
                    // separators.
                    case NotifySlaveErrorStatusInfo:
                    {
                        var desc = data as DN_EC_T_SLAVE_ERROR_INFO_DESC;
                        if (desc != null
                            && (trigger.Slave.Name.Equals(Messages.AnySlave()) || trigger.Slave.Name.Equals(desc.SlaveProp.achName)))
                        {
                            triggerEvent = new TriggerEvent
                            {
                                Level = trigger.Id,
                                Message = string.Concat(new object[] { desc.SlaveProp.achName, Messages.StationAddressSeparator(), desc.SlaveProp.wStationAddress, Messages.ErrorStatusSeparator(), desc.wStatus, Messages.StatusCodeSeparator(), desc.wStatusCode }),
                                IsError = !trigger.DoNotStop,
                                Timestamp = DateTime.Now
                            };
                        }
                        break;
                    }

                    case NotifyPdiWatchdog:
                    {
                        var desc = data as DN_EC_T_PDIWATCHDOG_DESC;
                        if (desc != null
                            && (trigger.Slave.Name.Equals(Messages.AnySlave()) || trigger.Slave.Name.Equals(desc.SlaveProp.achName)))
                        {
                            // The PDI watchdog message has no state part: name, station address
                            // and a fixed localized suffix.
                            triggerEvent = new TriggerEvent
                            {
                                Level = trigger.Id,
                                Message = string.Concat(desc.SlaveProp.achName, Messages.StationAddressSeparator(), desc.SlaveProp.wStationAddress, Messages.PdiWatchdogSuffix()),
                                IsError = !trigger.DoNotStop,
                                Timestamp = DateTime.Now
                            };
                        }
                        break;
                    }

                    // Frame response errors carry no slave data, so the trigger's slave setting is
                    // ignored; the message holds the task id and the error type.
                    case NotifyFrameResponseError:
                    {
                        var desc = data as DN_EC_T_FRAME_RSPERR_DESC;
                        if (desc != null)
                        {
                            triggerEvent = new TriggerEvent
                            {
                                Level = trigger.Id,
                                Message = string.Concat(Messages.FrameResponseErrorPrefix(), desc.dwTaskId, Messages.ErrorTypeSeparator(), desc.EErrorType),
                                IsError = !trigger.DoNotStop,
                                Timestamp = DateTime.Now
                            };
                        }
                        break;
                    }

                    // This case reads nothing from data, so it fires even when data is null and
                    // ignores the trigger's slave filter.
                    case NotifyCyclicWkcError:
                        triggerEvent = new TriggerEvent
                        {
                            Level = trigger.Id,
                            Message = Messages.WorkingCounterErrorText(),
                            IsError = !trigger.DoNotStop,
                            Timestamp = DateTime.Now
                        };
                        break;

                    // Master state changes report old and new state and, like frame errors, ignore
                    // the slave filter.
                    case NotifyStateChanged:
                    {
                        var desc = data as DN_EC_T_STATECHANGE;
                        if (desc != null)
                        {
                            triggerEvent = new TriggerEvent
                            {
                                Level = trigger.Id,
                                Message = string.Concat(Messages.MasterStateChangePrefix(), desc.oldState, Messages.StateChangeSeparator(), desc.newState),
                                IsError = !trigger.DoNotStop,
                                Timestamp = DateTime.Now
                            };
                        }
                        break;
                    }

                    // Only mailbox receives of the CoE emergency transfer type whose payload is a
                    // DN_EC_T_COE_EMERGENCY produce an event; other mailbox traffic is ignored,
                    // and no slave filter applies.
                    case NotifyMailboxReceive:
                    {
                        var desc = data as DN_EC_T_MBOXRCV;
                        if (desc != null && desc.eMbxTferType == CoeEmergencyTransfer)
                        {
                            var emergency = desc.MbxData as DN_EC_T_COE_EMERGENCY;
                            if (emergency != null)
                            {
                                triggerEvent = new TriggerEvent
                                {
                                    Level = trigger.Id,
                                    Message = string.Concat(Messages.CoeEmergencyPrefix(), emergency.wStationAddress),
                                    IsError = !trigger.DoNotStop,
                                    Timestamp = DateTime.Now
                                };
                            }
                        }
                        break;
                    }
                }

                if (triggerEvent != null)
                {
                    // Source text is attached only while the current scan is locked, so only then
                    // does it prefix the error detail built below.
                    if (GetCurrentScan().IsLocked)
                    {
                        triggerEvent.Source = source;
                    }

                    // Each produced event is raised as EOnTriggerEvent first, so subscribers see
                    // the trigger before any job-stop notification it causes.
                    RaiseNotification(NotificationCode.EOnTriggerEvent, triggerEvent, null);
                }

                // An error trigger stops the job: it sets jobStopped, resets the capture mode, and
                // records the error detail. This is checked once per trigger, so several matching
                // triggers raise several stop notifications.
                if (triggerEvent != null && triggerEvent.IsError)
                {
                    jobStopped = true;
                    captureMode = 0;
                    SetErrorDetail(triggerEvent.Source + triggerEvent.Message);
                    RaiseNotification(NotificationCode.EOnJobTaskStopped, null, null);
                }
            }
        }

        /// <summary>
        /// Returns one byte of a 16 bit value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="index">The byte index.</param>
        /// <returns>The <see cref="byte"/>.</returns>
        private static byte GetByteAt(ushort value, int index)
        {
            // BitConverter.GetBytes uses host byte order, so on little-endian hosts 0x1234 gives
            // 0x34 at index 0 and 0x12 at index 1; an index other than 0 or 1 throws
            // IndexOutOfRangeException.
            return BitConverter.GetBytes(value)[index];
        }

        /// <summary>
        /// Runs the startup checks of the master snapshot.
        /// </summary>
        public void RunStartupChecks()
        {
            // The snapshot comes from the object dictionary, and the cast throws
            // InvalidCastException if the request returns another type. Slave states are processed
            // only when ResetStates reports true.
            MasterSnapshot snapshot = (MasterSnapshot)objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.ReadMasterState, new object[0]);
            if (snapshot.ResetStates(this))
            {
                objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.ProcessSlaveStateA, new object[] { snapshot });
            }
        }

        /// <summary>
        /// Queues a notification of the remote access service.
        /// </summary>
        public void OnRasNotify(DN_NotifyType type, DN_RasNotifyCode code, object data, string[] messages)
        {
            // Remote access notifications are not raised here but handed to QueueNotification,
            // tagged as an active source with the localized RAS source text.
            QueueNotification(NotificationSource.Active, type, code, data, messages, Messages.RasNotificationSource());
        }

        /// <summary>
        /// Handles a notification of the remote access service.
        /// </summary>
        public void HandleRasNotification(DN_NotifyType type, DN_RasNotifyCode code, object data, string[] messages)
        {
            // Connection notifications cast data to the connection descriptor, so data of another
            // type throws InvalidCastException. Only four causes count as a lost connection:
            // server stopped, connection dropped, watchdog expired and client disconnected.
            if (code == RasConnectionNotify)
            {
                ECError cause = (ECError)((DN_ECMASTERRAS_T_CONNOTIFYDESC)data).dwCause;
                if (cause == RasServerStopped || cause == ConnectionDroppedError || cause == RasWatchdogExpired || cause == RasClientDisconnected)
                {
                    // The state guard moves the unit to EDisconnecting once and skips it while the
                    // unit is still in its default state. IsInitialized, which Connect clears,
                    // acts as a one-shot latch so EConnectionLost is raised at most once per
                    // connection.
                    if (GetMasterUnitState() != EcMasterUnitState.EDisconnecting && GetMasterUnitState() != default(EcMasterUnitState))
                    {
                        SetMasterUnitState(EcMasterUnitState.EDisconnecting);
                        if (!GetIsInitialized())
                        {
                            SetIsInitialized(true);
                            isConnectionLive = false;
                            RaiseNotification(NotificationCode.EConnectionLost, cause, messages);
                        }
                    }

                    // A lost-connection cause returns here even when the guard skipped everything,
                    // so such notifications never reach the generic path below.
                    return;
                }
            }

            // Every other remote access notification is forwarded with the severity mapped from
            // type and the RAS code itself as data.
            RaiseNotification(MapNotifyCode(type), code, messages);
        }

        /// <summary>
        /// Handles an error returned by the master.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <param name="context">The context text.</param>
        public void HandleError(ECError error, string context)
        {
            // An expired evaluation is handled like a lost connection: the first one outside
            // EDisconnecting and the default state moves the unit to EDisconnecting and raises
            // EEvalExpired plus a debug message; later ones end at the return.
            if (error == EvalExpiredError)
            {
                if (GetMasterUnitState() != EcMasterUnitState.EDisconnecting && GetMasterUnitState() != default(EcMasterUnitState))
                {
                    SetMasterUnitState(EcMasterUnitState.EDisconnecting);
                    RaiseNotification(NotificationCode.EEvalExpired, null, null);
                    GetAppInstance().RaiseCoreNotification(
                        SeldaLorCode.EDebug,
                        new object[] { string.Format(Messages.EvalExpiredFormat(), BusService.DescribeError(error), error) });
                }

                return;
            }

            // Every other error goes to the application as a generic master error carrying the raw
            // code as uint, its translated text and the caller's context.
            GetAppInstance().RaiseCoreNotification(SeldaLorCode.EErrGenericMasterError, new object[] { (uint)error, TranslateError(error), context });
        }

        /// <summary>
        /// Raises a notification to the subscribers.
        /// </summary>
        private void RaiseNotification(NotificationCode code, object data, string[] messages)
        {
            // While Disconnect holds isPaused, every notification, EConnectionLost included, is
            // dropped rather than queued.
            if (isPaused)
            {
                return;
            }

            GenericNotificationEventArgs args = new GenericNotificationEventArgs { Code = code, Data = data, Msgs = messages };
            // EConnectionLost and EEvalExpired are delivered without touching activeNotifiers, so
            // Disconnect's wait loop never waits for these handlers.
            if (NotificationReceived != null
                && (code == NotificationCode.EConnectionLost || code == NotificationCode.EEvalExpired))
            {
                NotificationReceived(this, args);
                return;
            }

            // activeNotifiers counts handlers that are running, so Disconnect can wait for them
            // before it releases native objects.
            Interlocked.Increment(ref activeNotifiers);
            if (NotificationReceived != null)
            {
                NotificationReceived(this, args);
            }

            Interlocked.Decrement(ref activeNotifiers);
        }

        /// <summary>
        /// Raises a notification to the capture subscribers.
        /// </summary>
        private void RaiseInternalNotification(NotificationCode code, object data, string[] messages)
        {
            // Capture subscribers are called even while isPaused is set, unlike in
            // RaiseNotification.
            GenericNotificationEventArgs args = new GenericNotificationEventArgs { Code = code, Data = data, Msgs = messages };
            if (CaptureNotificationReceived != null)
            {
                CaptureNotificationReceived(this, args);
            }
        }

        /// <summary>
        /// Maps a master notification type to a notification code.
        /// </summary>
        /// <param name="type">The notification type.</param>
        /// <returns>The <see cref="NotificationCode"/>.</returns>
        protected NotificationCode MapNotifyCode(DN_NotifyType type)
        {
            // Info maps to EMasterInfo and Error to EMasterError; Debug and Warning both map to
            // EMasterWarn, and any other type gives EMasterUnknown.
            if (type == NotifyTypeInfo)
            {
                return NotificationCode.EMasterInfo;
            }

            if (type == NotifyTypeError)
            {
                return NotificationCode.EMasterError;
            }

            if (type == NotifyTypeDebug)
            {
                return NotificationCode.EMasterWarn;
            }

            if (type == NotifyTypeWarning)
            {
                return NotificationCode.EMasterWarn;
            }

            return NotificationCode.EMasterUnknown;
        }

        /// <summary>
        /// Scans the bus.
        /// </summary>
        /// <returns>The <see cref="bool"/>.</returns>
        public bool ScanBus2()
        {
            // The scan starts with cleared errors and the unit marked offline; it is marked online
            // again only on the rejected-property result below.
            ResetErrorState();
            SetIsOnline(false);

            // The first step writes the register named SiiRevisionNumberRegister with the scan-bus
            // mailbox timeout. BusConfigReadPropertyRejected is not a failure here: the unit is
            // marked online and the scan goes on, while any other error is reported and ends the
            // scan without EBusScanFinished.
            ECError ecErr = BusService.WriteSiiRegister(
                SiiRevisionNumberRegister,
                GetMailboxTimeout(EcDefaultSettings.MasterUnitScanBusTimeout));
            if (ecErr == BusConfigReadPropertyRejected)
            {
                SetIsOnline(true);
            }
            else if (ecErr != ECError.EC_E_NOERROR)
            {
                ReportError(ecErr, null);
                return false;
            }

            // The 100 ms pause comes before the result is checked, so it applies on success and
            // failure alike.
            ecErr = BusService.SelectDevice(GetMailboxTimeout(EcDefaultSettings.MasterUnitScanBusTimeout));
            Thread.Sleep(100);
            if (!CheckResult(ecErr))
            {
                ReportError(ecErr, null);
                // Failure is reported through ReportError and as EBusScanFinished with false;
                // success raises it with true and moves the unit to EConnectedAndBusScanned.
                RaiseNotification(NotificationCode.EBusScanFinished, false, null);
                return false;
            }

            RaiseNotification(NotificationCode.EBusScanFinished, true, null);
            SetMasterUnitState(EcMasterUnitState.EConnectedAndBusScanned);
            return true;
        }

        /// <summary>
        /// The connect master.
        /// </summary>
        /// <returns>The <see cref="bool"/>.</returns>
        public bool Connect()
        {
            // Error state and link flags are reset before any native work, and the cancel check
            // comes before the master is created, so a cancel here leaves nothing to tear down.
            ResetErrorState();
            RunStartupTask();

            SetIsBusMismatch(false);
            SetIsLineCrossed(false);
            SetIsLinkConnected(false);
            if (EcProgressBar.WasCancelPressed()) return false;

            // IsInitialized is cleared so HandleRasNotification can raise EConnectionLost once for
            // this new connection.
            SetIsInitialized(false);
            if (Initialize())
            {
                // notification thread
                cyclicTimer = new Timer(DispatchNotifications, null, 0, PollIntervalMs / 2);
                RaiseNotification(NotificationCode.EConnected, true, null);

                // A cancel during the bus scan undoes the whole connection through Disconnect,
                // which also disposes the timer just created.
                ScanBus();
                if (EcProgressBar.WasCancelPressed())
                {
                    Disconnect();
                    return false;
                }

                // The status text comes from the object dictionary's WriteLinkState request, cast
                // to string; in the init state a non-empty text is reported as a debug message in
                // the expiration date format.
                SetStatusText((string)objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.WriteLinkState, new object[0]));

                if (IsInInitState() && !string.IsNullOrEmpty(GetStatusText()))
                {
                    GetAppInstance().RaiseCoreNotification(SeldaLorCode.EDebug, new object[] { string.Format(Messages.ExpirationDateFormat(), GetStatusText()) });
                }

                SetIsLinkConnected(true);

                SetMasterUnitState(EcMasterUnitState.EConnected);

                return true;
            }

            // On failure no timer exists; subscribers get EConnected with false and the unit ends
            // in EDisconnected.
            RaiseNotification(NotificationCode.EConnected, false, null);

            SetIsLinkConnected(false);

            SetMasterUnitState(EcMasterUnitState.EDisconnected);
            return false;
        }

        /// <summary>
        /// The connect master prep.
        /// </summary>
        /// <returns>The <see cref="bool"/>.</returns>
        protected bool Initialize()
        {
            // Any earlier master is released first, so a second Connect frees the earlier engine
            // slot, worker threads and channels before new ones are created.
            ReleaseMaster();

            return CreateMaster();
        }

        /// <summary>
        /// The disconnect master.
        /// </summary>
        public void Disconnect()
        {
            // State and EDisconnected go out before isPaused is set, so subscribers still receive
            // them; after that RaiseNotification drops everything.
            SetMasterUnitState(EcMasterUnitState.EDisconnected);

            SetIsLinkConnected(false);

            RaiseNotification(NotificationCode.EDisconnected, null, null);

            isPaused = true;

            // Waits for running notification handlers, with at most 20 sleeps of 300 ms, about 6
            // seconds, then goes on even if handlers are still running.
            var nCnt = 20;
            while (Interlocked.Read(ref activeNotifiers) > 0)
            {
                if (nCnt-- <= 0) break;
                Thread.Sleep(300);
            }

            if (null != cyclicTimer)
            {
                cyclicTimer.Dispose();
                cyclicTimer = null;
            }

            // Queued notifications are discarded so the queue starts empty for the next Connect.
            pendingNotifications.Clear();

            ResetMaster();

            // isPaused is cleared only after ResetMaster has released the native objects; the
            // collected measurements are reported last.
            isPaused = false;

            ReportMeasurements();
        }

        /// <summary>
        /// The disconnect master prep.
        /// </summary>
        protected void ResetMaster()
        {
            // Disconnect-side counterpart of Initialize: it releases without creating a new
            // master.
            ReleaseMaster();
        }

        /// <summary>
        /// Stops the worker threads and releases the master instances.
        /// </summary>
        private void ReleaseMaster()
        {
            // Worker threads are stopped before any native object is released; the DAQ channels
            // are then stopped, shut down and disposed ahead of the bus service.
            ControlWorkerThreads(false);

            if (Channels.Count > 0)
            {
                foreach (NativeMaster channel in Channels)
                {
                    channel.StopDaq(0);
                    channel.Shutdown();
                    channel.Dispose();
                }

                Channels.Clear();
            }

            // A null BusService means nothing was created or it was already released, so a second
            // call skips this block.
            if (BusService != null)
            {
                CloseMaster();
                UnregisterCycleTasks();

                BusService.Shutdown();
                BusService.Dispose();
                BusService = null;

                // lastStatus holds the index set by the last InitializeMaster or AttachMaster, so
                // the flag at that index is cleared in both cases.
                PendingFlags[(int)lastStatus] = false; // free the engine instance for reuse
            }

            // Capture file and automatic capture time are cleared on every release, even when no
            // bus service existed.
            SetCaptureFile(null);
            SetAutomaticCaptureTime(null);
        }

        /// <summary>
        /// Creates the master from a capture file, a mailbox gateway or the bus.
        /// </summary>
        /// <returns>The <see cref="bool"/>.</returns>
        private bool CreateMaster()
        {
            // Back ends are chosen in this order: a dirty scan replays a capture file through a
            // stub device, a recording scan whose StatusInfo is Input opens a mailbox gateway, and
            // anything else builds a MasterBridge-based master. The first two return before DAQ
            // channels or worker threads are set up.
            if (GetCurrentScan().IsDirty)
            { // connect with capture file
                EcCaptureFile replayFile = new EcCaptureFile(GetAppInstance(), null);
                // A failed load returns false before BusService is touched, so Connect reports
                // failure without a device.
                if (!replayFile.Load(
                    GetCurrentScan().Path,
                    GetCurrentScan().Revision))
                { // cancel if file reading required but failed
                    return false;
                }

                SetCaptureFile(replayFile);

                BusService = EcCaptureFile.CreateStubDevice(
                    GetCaptureFile(), GetAppInstance(), this);
                if (null == BusService || GetCurrentScan() == null)
                {
                    ReportError(NoMemoryError, null);
                    return false;
                }

                return true;
            }

            if (GetCurrentScan().IsRecording && GetCurrentScan().StatusInfo == LinkDirection.Input)
            {
                BusService = new LoggingWrapper(GetAppInstance(), this, new EcMasterAdapter());
                if (null == BusService || GetCurrentScan() == null)
                {
                    ReportError(NoMemoryError, null);
                    return false;
                }

                // The gateway endpoint comes from the scan: RawBuffer gives the IP address bytes
                // and ErrorCount the port.
                DN_EC_T_INIT_MBXGATEWAY_PARMS mbxGatewayParms = new DN_EC_T_INIT_MBXGATEWAY_PARMS()
                {
                    abyIpAddr = GetCurrentScan().RawBuffer,
                    wPort = GetCurrentScan().ErrorCount
                };
                // The native log level is set only when a debug message level above zero is
                // configured; otherwise the parameter's default stays.
                if (EcDefaultSettings.MasterDebugMessageLevel > 0)
                {
                    mbxGatewayParms.dwLogLevel = ToNativeLogLevel(EcDefaultSettings.MasterDebugMessageLevel);
                }

                ECError ecErr = BusService.Initialize(
                    GetCurrentScan().Timeout,
                    null, null, mbxGatewayParms, false, null,
                    null,
                    null);
                // On gateway failure the partly created service is released at once through
                // ReleaseMaster, which also clears the PendingFlags entry at the current
                // lastStatus.
                if (ecErr != ECError.EC_E_NOERROR)
                {
                    ReportError(ecErr, null);
                    ReleaseMaster();
                    return false;
                }

                return true;
            }

            BusService = new LoggingWrapper(GetAppInstance(), this, new MasterBridge(this));
            if (null == BusService || GetCurrentScan() == null)
            {
                ReportError(NoMemoryError, null);
                return false;
            }

            // For a recording scan whose first four RawBuffer bytes and ErrorCount are all zero,
            // AttachMaster gets Timeout as the engine instance; any other recording scan connects
            // remotely and opens the master; a non-recording scan initializes a local master. In
            // the recording case RawBuffer needs at least four bytes or indexing throws.
            byte[] address = GetCurrentScan().RawBuffer;
            if (GetCurrentScan().IsRecording
                && address[0] == 0 && address[1] == 0 && address[2] == 0 && address[3] == 0
                && GetCurrentScan().ErrorCount == 0)
            {
                if (!AttachMaster(GetCurrentScan().Timeout))
                {
                    return false;
                }
            }
            else if (GetCurrentScan().IsRecording)
            {
                if (!ConnectMaster(address, GetCurrentScan().ErrorCount, GetCurrentScan().Timeout, GetCurrentScan().Label))
                {
                    return false;
                }

                OpenMaster();
            }
            else if (!InitializeMaster(GetCurrentScan().LinkLayer, GetCurrentScan().PollInterval))
            {
                return false;
            }

            // Each recorder dump becomes its own DAQ channel: a MasterBridge initialized for
            // master instance 0 at the device cycle time, then loaded with the dump bytes. A dump
            // that fails either step is reported as a debug message and skipped, so Channels can
            // hold fewer entries than Dumps.
            if (GetCurrentScan().Dumps != null)
            {
                Channels.Clear();
                foreach (RecorderDump dump in GetCurrentScan().Dumps)
                {
                    DN_EC_T_DAQ_INIT_PARMS daqInitParms = new DN_EC_T_DAQ_INIT_PARMS();
                    daqInitParms.dwMasterInstanceId = 0;
                    daqInitParms.dwBusCycleTimeUsec = Device.SettingsData.CycleTimeUs;
                    if (EcDefaultSettings.MasterDebugMessageLevel > 0)
                    {
                        daqInitParms.dwLogLevel = ToNativeLogLevel(EcDefaultSettings.MasterDebugMessageLevel);
                    }

                    MasterBridge channel = new MasterBridge(this);
                    ECError ecErr = channel.Initialize(0, null, null, null, false, null, null, daqInitParms);
                    if (ecErr != ECError.EC_E_NOERROR)
                    {
                        GetAppInstance().RaiseCoreNotification(
                            SeldaLorCode.EDebug,
                            new object[] { string.Format(Messages.DaqInitFailedFormat(), dump.FileName, BusService.DescribeError(ecErr), ecErr) });
                        continue;
                    }

                    // The length is cast to ushort, so data longer than 65535 bytes passes a
                    // wrapped length, for example 70000 gives 4464.
                    ecErr = channel.WriteSlaveBuffer(dump.Data, (ushort)dump.Data.Length);
                    if (ecErr != ECError.EC_E_NOERROR)
                    {
                        GetAppInstance().RaiseCoreNotification(
                            SeldaLorCode.EDebug,
                            new object[] { string.Format(Messages.DaqConfigFailedFormat(), dump.FileName, BusService.DescribeError(ecErr), ecErr) });
                        continue;
                    }

                    // Only channels that passed both steps are added; ReleaseMaster later stops
                    // and disposes them.
                    Channels.Add((NativeMaster)channel);
                }
            }

            // Worker threads start only on this path, after the master and the channels exist.
            ControlWorkerThreads(true);
            return true;
        }

        /// <summary>
        /// Starts or stops the cyclic and acyclic worker threads.
        /// </summary>
        /// <param name="start">Whether the threads are started.</param>
        private void ControlWorkerThreads(bool start)
        {
            if (start)
            {
                // A new AutoResetEvent is made for each start and closed at the end of the stop
                // path. doc is the cycle time in microseconds with a floor of 1000: 500 gives
                // 1000, 2000 stays 2000.
                cycleEvent = new AutoResetEvent(false);
                doc = (int)Math.Max(Device.SettingsData.CycleTimeUs, 1000u);
                if (BusService != null)
                {
                    BusService.SetRecording(GetCurrentScan().IsRecording);
                }

                // Each running flag and stop request is reset before its thread starts. The
                // threads get 16 KiB stacks, above-normal priority and background status, so they
                // do not keep the process alive.
                cyclicRunning = false;
                cyclicStopRequested = false;
                cyclicThread = new Thread(new ThreadStart(RunCycleLoop), 16384)
                {
                    Priority = ThreadPriority.AboveNormal,
                    IsBackground = true
                };
                cyclicThread.Start();

                acyclicRunning = false;
                acyclicStopRequested = false;
                acyclicThread = new Thread(new ThreadStart(RunInspectorLoop), 16384)
                {
                    Priority = ThreadPriority.AboveNormal,
                    IsBackground = true
                };
                acyclicThread.Start();
                return;
            }

            // Stopping is ordered: the cyclic loop is asked to stop and awaited, tracing is set on
            // the bus service, then the acyclic loop is stopped. Each wait polls the running flag
            // every 100 ms with no time limit.
            cyclicStopRequested = true;
            while (cyclicRunning)
            {
                Thread.Sleep(100);
            }

            if (BusService != null)
            {
                BusService.SetTracing(GetCurrentScan().IsRecording);
            }

            acyclicStopRequested = true;
            while (acyclicRunning)
            {
                Thread.Sleep(100);
            }

            // cycleEvent is closed only after both loops report they have stopped.
            if (cycleEvent != null)
            {
                cycleEvent.Close();
                cycleEvent = null;
            }
        }

        /// <summary>
        /// The connect master access parameter cpp.
        /// </summary>
        /// <param name="linkLayer">The link layer.</param>
        /// <param name="maxBusSlaves">The maximum number of bus slaves.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        private bool InitializeMaster(EcLinkLayer linkLayer, ushort maxBusSlaves)
        {
            DN_EC_T_INIT_MASTER_PARMS masterInitParms =
                new DN_EC_T_INIT_MASTER_PARMS();

            // A maxBusSlaves above zero is used as is; with zero and more than 256 device slaves
            // the slave count is used, for example 300; with zero and 256 or fewer the parameter
            // keeps its default.
            if (maxBusSlaves > 0)
            {
                masterInitParms.dwMaxBusSlaves = maxBusSlaves;
            }

            if (maxBusSlaves == 0 && Device.Slaves.Count > 256)
            {
                masterInitParms.dwMaxBusSlaves = (ushort)Device.Slaves.Count;
            }

            // Link parameters are built only when the scan is not locked; a locked scan also gives
            // the monitor no link parameters below.
            if (!GetCurrentScan().IsLocked)
            {
                masterInitParms.oLinkParms = linkLayer.CreateLinkParms();
            }

            masterInitParms.dwSignature = CEcWrapperDotNet.s_ATECAT_SIGNATURE;

            // The bus cycle time has a floor of 2000 µs: a diagnostic cycle of 1000 gives 2000,
            // 4000 stays 4000.
            masterInitParms.dwBusCycleTimeUsec = Math.Max(
                Device.SettingsData.Settings.DiagCycleTimeUs, 2000u);

            masterInitParms.dwMaxAcycFramesQueued = 32;
            masterInitParms.dwAdditionalEoEEndpoints = 1;
            masterInitParms.dwEcatCmdMaxRetries = 5;
            masterInitParms.dwEcatCmdTimeout = 0;
            masterInitParms.dwEoETimeout = 1000;
            masterInitParms.dwFoEBusyTimeout = 250;
            masterInitParms.PerfMeasInternalParms = new DN_EC_T_PERF_MEAS_INTERNAL_PARMS()
            {
                bEnabled = true,
                HistogramParms = new DN_EC_T_PERF_MEAS_HISTOGRAM_PARMS()
                {
                    dwBinCount = 200,
                    qwMinTicks = 0,
                    qwMaxTicks = 0
                }
            };

            // iMBSizeMax ends as the largest mailbox size over all slaves. Each slave's input size
            // is used, or, when null, the DefaultSize of its first EMboxOut sync manager; the
            // output size falls back to the first EMboxIn one. Example: slave A with input 128 and
            // output null over an EMboxIn default of 256, slave B with input 512, gives 512. With
            // no slaves it stays 0.
            uint iMBSizeMax = 0;
            foreach (EcSlave oSlave in Device.Slaves)
            {
                if (oSlave.SettingsData.Settings.MailBoxInputSize != null)
                {
                    if (oSlave.SettingsData.Settings.MailBoxInputSize > iMBSizeMax)
                    {
                        iMBSizeMax = oSlave.SettingsData.Settings.MailBoxInputSize.Value;
                    }
                }
                else
                {
                    var syncManager = oSlave.PdosData.SyncManagers.FirstOrDefault(x => x.Type == EcSlaveCfgPdo.ESyncManagerType.EMboxOut);
                    if (syncManager != null
                        && syncManager.DefaultSize != null
                        && syncManager.DefaultSize > iMBSizeMax)
                    {
                        iMBSizeMax = syncManager.DefaultSize.Value;
                    }
                }

                if (oSlave.SettingsData.Settings.MailBoxOutputSize != null)
                {
                    if (oSlave.SettingsData.Settings.MailBoxOutputSize > iMBSizeMax)
                    {
                        iMBSizeMax = oSlave.SettingsData.Settings.MailBoxOutputSize.Value;
                    }
                }
                else
                {
                    var syncManager = oSlave.PdosData.SyncManagers.FirstOrDefault(x => x.Type == EcSlaveCfgPdo.ESyncManagerType.EMboxIn);
                    if (syncManager != null
                        && syncManager.DefaultSize != null
                        && syncManager.DefaultSize > iMBSizeMax)
                    {
                        iMBSizeMax = syncManager.DefaultSize.Value;
                    }
                }
            }

            masterInitParms.dwMaxS2SMbxSize = iMBSizeMax;
            masterInitParms.dwMaxQueuedS2SMbxTfer = 5;

            // Cycle times of at least 1000 µs allow 4096 acyclic bytes per cycle; shorter ones get
            // 1500 bytes, one frame and 20 commands per cycle.
            if (masterInitParms.dwBusCycleTimeUsec >= 1000)
            {
                masterInitParms.dwMaxAcycBytesPerCycle = 4096;
            }
            else
            {
                masterInitParms.dwMaxAcycBytesPerCycle = 1500;
                masterInitParms.dwMaxAcycFramesPerCycle = 1;
                masterInitParms.dwMaxAcycCmdsPerCycle = 20;
            }

            if (EcDefaultSettings.MasterDebugMessageLevel > 0)
            {
                masterInitParms.dwLogLevel = ToNativeLogLevel(EcDefaultSettings.MasterDebugMessageLevel);
            }

            DN_EC_T_INITRASPARAMS rasInitParms = null;

            // determine master instance
            int instanceIdx = -1;
            // The first false entry in PendingFlags is claimed and its index kept in lastStatus
            // until ReleaseMaster clears it. Example: true, false, false gives index 1. When every
            // entry is true the method returns false without reporting an error.
            for (int i = 0; i < PendingFlags.Length; i++)
            {
                if (!PendingFlags[i])
                {
                    instanceIdx = i;
                    PendingFlags[i] = true;
                    break;
                }
            }

            if (instanceIdx == -1)
            {
                // error: no more instances available
                return false;
            }

            lastStatus = (uint)instanceIdx;

            // When ResourceDir is set and does not start with the install directory, it is moved
            // under it: res becomes the install directory, a backslash and res. An unset variable
            // stays unset.
            string path = Environment.GetEnvironmentVariable("ResourceDir");
            // examine path variable
            if (path != null && !path.StartsWith(EcResFileIo.GetInstallDir()))
            {
                if (path.Length > 0)
                {
                    path = "\\" + path;
                }
                Environment.SetEnvironmentVariable("ResourceDir", EcResFileIo.GetInstallDir() + path);
            }

            DN_EC_T_MONITOR_INIT_PARMS monitorInitParms = null;
            // With inspector handling the master is initialized as a monitor: the tap type is
            // NetMon for a locked scan or mapped from the configured name otherwise, and
            // masterInitParms is nulled so only the monitor parameters reach Initialize.
            if (EcEniEngineDefaults.ActivateInspectorHandling)
            {
                monitorInitParms = new DN_EC_T_MONITOR_INIT_PARMS();
                monitorInitParms.eEthTapType = GetCurrentScan().IsLocked ? TapTypeNetMon : MapTapType(Device.SettingsData.Settings.TapType);
                monitorInitParms.dwBusCycleTimeUsec = Device.SettingsData.CycleTimeUs;
                monitorInitParms.dwLogLevel = MonitorLogLevel;
                monitorInitParms.oLinkParms = GetCurrentScan().IsLocked ? null : linkLayer.CreateLinkParms();
                monitorInitParms.dwBacktraceFrames = 64;
                monitorInitParms.dwCommunicationTimeoutMsec = 3000;
                monitorInitParms.WorkerThreadParms = new DN_EC_T_WORKER_THREAD_PARMS();
                monitorInitParms.WorkerThreadParms.dwPrio = 2;
                monitorInitParms.szFileStoragePath = EcDefaultSettings.FoeFolderPath;

                // no cyclic parameters for monitors
                masterInitParms = null;
            }

            // init master
            ECError ecErr = BusService.Initialize(
                lastStatus, masterInitParms, rasInitParms, null, false, null, monitorInitParms, null);
            // A failure here reports and returns false; the claimed slot stays marked until
            // ReleaseMaster runs on the next Initialize.
            if (ecErr != ECError.EC_E_NOERROR)
            {
                ReportError(ecErr, null);
                return false;
            }

            byte[] setValue;
            uint dwOutDataLen;

            uint? restrictionParams = null;
            object restrictionInfo;
            // Under the evaluation restriction, the ExpireDateKey entry is parsed as ulong and its
            // eight bytes in host byte order are sent through ExchangeMailbox; a missing key
            // throws KeyNotFoundException, a non-numeric value throws FormatException, and a
            // mailbox error aborts initialization.
            if (EcEniEngineApp.CheckRestrictions(restrictionParams, out restrictionInfo) == EvalRestriction)
            {
                Dictionary<string, string> restrictionDictionary = (Dictionary<string, string>)restrictionInfo;
                byte[] expireDate = BitConverter.GetBytes(ulong.Parse(restrictionDictionary[Messages.ExpireDateKey()]));

                ecErr = BusService.ExchangeMailbox(
                    0x00FF0005,
                    expireDate,
                    (uint)expireDate.Length,
                    out setValue,
                    0,
                    out dwOutDataLen);
                if (ecErr != ECError.EC_E_NOERROR)
                {
                    ReportError(ecErr, null);
                    return false;
                }
            }

            // When the master group's value is true, a four-byte flag is sent through
            // ExchangeMailbox, and an error here also aborts initialization.
            if (Device.Emi.MasterGrp[Messages.MasterGroupKey()].GetAsBoolean(EcEmiProperty.EObject.EValue))
            {
                byte[] asyncModeFlag = new byte[] { 0, 0, 0, 1 };

                ecErr = BusService.ExchangeMailbox(
                    0x00050015,
                    asyncModeFlag,
                    (uint)asyncModeFlag.Length,
                    out setValue,
                    0,
                    out dwOutDataLen);
                if (ecErr != ECError.EC_E_NOERROR)
                {
                    ReportError(ecErr, null);
                    return false;
                }
            }

            // For monitors a four-byte flag is sent as well, but an error is only reported and
            // initialization goes on.
            if (EcEniEngineDefaults.ActivateInspectorHandling)
            {
                setValue = null;
                dwOutDataLen = 0;
                byte[] monitorInspectorFlag = new byte[] { 0, 0, 0, 1 };
                ecErr = BusService.ExchangeMailbox(
                    0xCD000002, monitorInspectorFlag, 4, out setValue, 0, out dwOutDataLen);
                if (ecErr != ECError.EC_E_NOERROR)
                {
                    ReportError(ecErr, null);
                }
            }

            // Twelve-byte block whose fifth and sixth bytes come from GetByteAt and so follow host
            // byte order; like the monitor flag, a failed exchange is reported without aborting.
            byte[] busCycleSettings = new byte[]
                {
                    0, 0, 0, 0, GetByteAt(21, 0),
                    GetByteAt(21, 1), 0, 0, 1, 0, 0, 0
                };
            byte[] setStorageBytes = null;
            uint dwOutBytes = 0;
            ecErr = BusService.ExchangeMailbox(
                    53,
                    busCycleSettings,
                    12,
                    out setStorageBytes,
                    0,
                    out dwOutBytes);
            if (ecErr != ECError.EC_E_NOERROR)
            {
                ReportError(ecErr, null);
            }

            // Cycle task registration is the last step; on failure BusService is shut down and
            // false returned, while disposal and the engine slot are left to ReleaseMaster.
            ecErr = RegisterCycleTasks();
            if (ecErr != ECError.EC_E_NOERROR)
            {
                ReportError(ecErr, null);
                BusService.Shutdown();
                return false;
            }

            return true;
        }

        /// <summary>
        /// The connect master access network cpp.
        /// </summary>
        /// <param name="aEngineInstanceUsed">The a engine instance used.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        private bool AttachMaster(uint aEngineInstanceUsed)
        {
            // The given instance number goes straight into lastStatus without claiming a
            // PendingFlags entry, and Initialize gets no parameter objects and true as its fifth
            // argument.
            lastStatus = aEngineInstanceUsed;

            ECError ecErr = BusService.Initialize(
                lastStatus, null, null, null, true, null, null, null);
            if (ecErr != ECError.EC_E_NOERROR)
            {
                ReportError(ecErr, null);
                return false;
            }

            // Registration failure is handled as in InitializeMaster: report, shut down, return
            // false.
            ecErr = RegisterCycleTasks();
            if (ecErr != ECError.EC_E_NOERROR)
            {
                ReportError(ecErr, null);
                BusService.Shutdown();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps the configured tap type name to the monitor tap type.
        /// </summary>
        /// <param name="tapType">The tap type name.</param>
        /// <returns>The <see cref="DN_EC_T_ETHERNET_TAP_TYPE"/>.</returns>
        private DN_EC_T_ETHERNET_TAP_TYPE MapTapType(string tapType)
        {
            // The configured name is compared with the localized names in turn; a name that
            // matches none, null included, gives the enumeration's default value.
            if (tapType == Messages.TapTypeMode3Name())
            {
                return TapTypeMode3;
            }

            if (tapType == Messages.TapTypeMode2Name())
            {
                return TapTypeMode2;
            }

            if (tapType == Messages.TapTypeMode4Name())
            {
                return TapTypeMode4;
            }

            if (tapType == Messages.TapTypeNetMonName())
            {
                return TapTypeNetMon;
            }

            if (tapType == Messages.TapTypeMode6Name())
            {
                return TapTypeMode6;
            }

            return default(DN_EC_T_ETHERNET_TAP_TYPE);
        }

        /// <summary>
        /// The start packet capture.
        /// </summary>
        /// <param name="szFilename">The sz filename.</param>
        /// <param name="isChecked">The is checked.</param>
        /// <param name="byFrames">The by frames.</param>
        /// <param name="maxCapture">The max capture frames or the max file size in MiByte.</param>
        /// <param name="ringBufferFileCnt">The ring buffer file count.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        public bool StartPacketCapture(string szFilename, bool isChecked, bool byFrames, uint maxCapture, uint ringBufferFileCnt)
        {
            DN_EC_T_PACKETCAPTURE_PARMS pcParams = new DN_EC_T_PACKETCAPTURE_PARMS();
            pcParams.szFileName = szFilename;

            // Limits apply only when isChecked is set; otherwise only the file name is passed and
            // the other fields keep their defaults.
            if (isChecked)
            {
                // The ring-buffer file count is set in both cases, while byFrames selects whether
                // maxCapture limits frames or file size.
                pcParams.dwRingBufferFileCnt = ringBufferFileCnt;

                if (byFrames)
                {
                    pcParams.dwMaxFrameCnt = maxCapture;
                }
                else
                {
                    // 10 MiB gives 10485760 bytes; the product is uint, so in an unchecked context
                    // values of 4096 or more wrap, for example 4096 gives 0.
                    pcParams.dwMaxFileSize = maxCapture * 1024 * 1024; // MiByte --> Byte
                }
            }

            // Uses the BusService installed by CreateMaster; an error is reported and gives false.
            ECError ecErr = BusService.ConfigurePacketCapture(pcParams);
            if (ECError.EC_E_NOERROR == ecErr) return true;

            ReportError(ecErr, null);
            return false;
        }

        /// <summary>
        /// The stop packet capture.
        /// </summary>
        /// <param name="szFilename">The sz filename.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        public bool StopPacketCapture(string szFilename)
        {
            DN_EC_T_PACKETCAPTURE_PARMS pcParams = new DN_EC_T_PACKETCAPTURE_PARMS();
            pcParams.szFileName = szFilename;

            // captureMode becomes 1 whether or not ApplyPacketCapture succeeds; HandleTriggers
            // sets it back to 0 when an error trigger stops the job.
            ECError ecErr = BusService.ApplyPacketCapture(pcParams);
            captureMode = 1;
            if (ECError.EC_E_NOERROR == ecErr) return true;

            ReportError(ecErr, null);
            return false;
        }

        #endregion // Functions related to notifications
    }
}
