/*
 * Runs the master's two worker loops, the step (job) mode, trigger checks, bus scanning,
 * performance averaging, capture progress and the queued notification dispatch. RunInspectorLoop
 * paces the work and signals cycleEvent, and RunCycleLoop wakes on that signal (or sleeps by
 * itself while recording) to run one of three paths: step cycles, slow fractional cycles, or
 * cycleFactor full cycles. The flags jobStopped, captureMode and cycleFactor are shared by the
 * public setters, HandleTriggers and UpdateCaptureStatus, and together decide when stepping ends.
 * DispatchNotifications drains the notifications buffered by QueueNotification under notifyLock
 * and drives three counters that raise slower periodic notifications. ScanBus builds a
 * MasterSnapshot from discovered and configured slaves and hands it to objectDictionary only after
 * every cancel check has passed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using EniImport;

namespace EtherCatMaster
{
    /// <summary>
    /// Implement EtherCAT master instance object interface
    /// </summary>
    internal partial class Master : IDisposable, IDeviceMonitor
    {
        /// <summary>
        /// Status values from the bus service are compared with these constants. The signed ones
        /// are matched against int casts of ECError, and the unsigned ones against the dwResultCode
        /// field of a scan status.
        /// </summary>
        private const EcWrapperDotNet.ECError NoError = 0;
        private const int MasterNotCreatedError = -1743716341;
        private const int SlaveNotFoundError = -1743716340;
        private const int ScanAbandonedError = -1743716336;
        private const int BusMismatchError = -1743716322;
        private const int LineCrossedError = -1743715973;
        private const int ScanMatchedError = -1743715969;
        private const uint ScanBusyResult = 2551250952u;
        private const uint ScanNotReadyResult = 2551250951u;
        private const uint ScanTimeoutResult = 2551250960u;
        /// <summary>
        /// Notification code that ProcessNotification still receives while recording, even though
        /// other non-RAS notifications are filtered out before the bus is scanned.
        /// </summary>
        private const EcWrapperDotNet.DN_NotifyCode ActiveSlavesChangedCode = (EcWrapperDotNet.DN_NotifyCode)65576;

        public bool StartMaster()
        {
            // Returns true only when ClearPacketCapture reports NoError; any other code goes to
            // ReportError first.
            var result = this.BusService.ClearPacketCapture();
            if (result == NoError) {
                return true;
            }
            this.ReportError(result, null);
            return false;
        }

        /// <summary>
        /// Set the number of cycles to run in step mode
        /// </summary>
        public void SetJobCycles(uint cycles)
        {
            // Both step fields get the same count. captureMode is what RunJobCycles counts down,
            // and cycleFactor bounds how many passes one RunJobCycles call makes. Example: cycles
            // = 3 gives captureMode 3 and cycleFactor 3.0.
            this.captureMode = (int)cycles;
            cycleFactor = cycles;
        }

        /// <summary>
        /// Set the cycle factor, unless stepping has finished
        /// </summary>
        public void SetCycleFactor(double factor)
        {
            // This condition is the negation of IsJobFinished, so once stepping has ended (stopped
            // with no cycles left) the factor is frozen until SetJobCycles or SetJobStopped
            // changes the state.
            if ((this.captureMode > 0) || !this.jobStopped)
            {
                this.cycleFactor = factor;
            }
        }

        /// <summary>
        /// Reset Cycle Counter Variable
        /// </summary>
        public void SetJobStopped(bool stopped, double factor)
        {
            // The factor argument is stored first so that a resume (stopped = false) takes effect;
            // a stop then overwrites it with 0.
            this.jobStopped = stopped;
            this.cycleFactor = factor;
            if (stopped == true)
            {
                // Clearing captureMode drops any step cycles still pending, which makes
                // IsJobFinished true at once. Listeners are told through EOnJobTaskStopped.
                this.captureMode = 0;
                cycleFactor = 0;
                this.RaiseNotification(SeldaLor.NotificationCode.EOnJobTaskStopped, null, null);
            }
        }

        /// <summary>
        /// Set whether or not triggers are evaluated after each process data cycle
        /// </summary>
        public void SetTriggerActive(bool active)
        {
            // HandleTriggers only asks objectDictionary for a ReadLimit trigger evaluation while
            // this flag is true.
            this.autoScanEnabled = active;
        }

        /// <summary>
        /// Give back whether or not the stop point is reached in step mode
        /// </summary>
        public bool IsJobFinished()
        {
            // Finished means stopped with no step cycles left. A stopped job that still has
            // captureMode > 0 counts as running, because RunJobCycles keeps consuming it.
            if (this.jobStopped && (this.captureMode <= 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Give back capture progress in percent
        /// </summary>
        public int GetCaptureProgress()
        {
            return captureProgressPercent;
        }


        /// <summary>
        /// Give back cycle counter value
        /// </summary>
        public uint GetCyclesProcessed()
        {
            return cyclesProcessed;
        }

        /// <summary>
        /// Give back current dump's frame
        /// </summary>
        public ulong GetFrameNumber()
        {
            return frameNumber;
        }

        /// <summary>
        /// Cyclic task
        /// </summary>
        private void RunInspectorLoop()
        {
            // Pacing loop whose only output is the cycleEvent signal that releases RunCycleLoop.
            // acyclicRunning lets other code see whether the loop is alive, and
            // acyclicStopRequested ends it after the current pass.
            this.acyclicRunning = true;
            while (!acyclicStopRequested)
            {
                // Inspector handling sleeps doc / 1000 milliseconds with a floor of 2. Example:
                // doc = 1000 gives Max(1, 2) = 2 ms, and doc = 4000 gives 4 ms.
                if (EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling)
                {
                    Thread.Sleep(System.Math.Max(doc / 1000, 2));
                }
                else if (!GetCurrentScan().IsRecording)
                {
                    // When not recording, this branch has no sleep of its own, and a bus that is
                    // not operational ends the loop without a final signal.
                    if (!BusService.IsOperational())
                    {
                        break;
                    }
                }
                else
                {
                    // Get the cycle time
                    Thread.Sleep(SeldaLor.EcDefaultSettings.TimingTaskRas);
                }
                // Inform job task thread, that new cyclic data is available
                cycleEvent.Set();
            }
            // Cleared only after the loop exits, including the break for a non-operational bus.
            this.acyclicRunning = false;
        }

        /// <summary>
        /// Job task
        /// </summary>
        private void RunCycleLoop()
        {
            // Consumer of the inspector loop. Each wake-up runs exactly one of the three dispatch
            // paths below, and cyclicStopRequested is checked only between wake-ups.
            this.cyclicRunning = true;
            while (!cyclicStopRequested)
            {
                // When not recording, this waits on cycleEvent, set by RunInspectorLoop. While
                // recording, the loop paces itself with the same sleep the inspector loop uses, so
                // it does not depend on the signal.
                if (!GetCurrentScan().IsRecording)
                {
                    // Wait for cyclic thread
                    cycleEvent.WaitOne();
                }
                else
                {
                    // Get the cycle time
                    Thread.Sleep(SeldaLor.EcDefaultSettings.TimingTaskRas);
                }
                // Step mode takes priority: a stopped job only runs leftover step cycles, whatever
                // cycleFactor says.
                if (this.jobStopped)
                {
                    this.RunJobCycles();
                }
                else if (this.cycleFactor < 1) //Only run certain fractions of the cyclic time
                {
                    RunSlowCycle();
                }
                else
                {
                    // cycleFactor is a double, so the count is rounded up. Example: 2.5 runs i =
                    // 0, 1, 2, which is three cycles per wake-up.
                    for (int i = 0; i < this.cycleFactor; i++)
                    {
                        //first send the data
                        bool sent = false;
                        this.BusService.TryGetFlag(GetCurrentScan().IsRecording, out sent);

                        // In inspector mode with an unlocked scan, a pass that sent nothing ends
                        // this wake-up's cycles early.
                        if (sent == false && EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling && !GetCurrentScan().IsLocked)
                        {
                            break;
                        }

                        //retrieve process data
                        this.UpdateModules();

                        //now we can call the user events
                        if (this.IsDataBufferAvailable())
                        {
                            // When the data buffer is available, triggers are evaluated.
                            // Otherwise, if the master uses the process data buffer, ProcessData
                            // compares and publishes the values instead.
                            this.HandleTriggers();
                        }
                        else if (this.UsesProcessDataBuffer())
                        {
                            this.ProcessData();
                        }

                        //capture cyclic frames if requested
                        if (EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling && !GetCurrentScan().IsLocked)
                        {
                            // Inspector mode with an unlocked scan also replays every further
                            // cyclic entry the monitor reports before the next cycle.
                            this.DrainCyclicEntries();
                        }

                        //capture the job cyclic time dump
                        if (EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling && GetCurrentScan().IsLocked)
                        {
                            // With a locked scan, this refreshes progress, cycle and frame
                            // counters and may end the job when the capture reports completion.
                            this.UpdateCaptureStatus();
                        }
                        // HandleTriggers or UpdateCaptureStatus may have stopped the job during
                        // this pass, so the remaining cycles of this wake-up are skipped.
                        if (IsJobFinished())
                        {
                            break;
                        }
                    }
                }
            }
            cyclicRunning = false;
        }

        /// <summary>
        /// Capture cyclic frames
        /// </summary>
        private void DrainCyclicEntries()
        {
            // Loops while the monitor status call succeeds and reports another cyclic entry. A
            // null status leaves bContinue unchanged, so the loop asks again; a failed call ends
            // it.
            bool bContinue = true;
            while (bContinue)
            {
                EcWrapperDotNet.DN_EC_T_MONITOR_STATUS monitorState;
                if (BusService.GetMonitorStatus(out monitorState) == NoError)
                {
                    if (monitorState != null)
                    {
                        bContinue = monitorState.bNextCyclicEntryReceived;
                    }

                    if (!bContinue)
                        break;
                    bool bOi;
                    // Process data is pulled and triggers run only when TryGetFlag sets its output
                    // for this entry.
                    BusService.TryGetFlag(GetCurrentScan().IsRecording, out bOi);
                    if (bOi)
                    {
                        this.UpdateModules();
                        this.HandleTriggers();
                    }
                }
                else
                {
                    bContinue = false;
                }
            }
        }

        /// <summary>
        /// Cyclic not atomic - specified fraction below a cycle
        /// </summary>
        private void RunSlowCycle()
        {
            // Sleeps longer than one base period to run a cycle only every 1/cycleFactor periods.
            // Example: a base of 4 ms and cycleFactor 0.5 give 4 / 0.5 = 8 ms, one cycle per two
            // periods.
            Thread.Sleep(Convert.ToInt32((Math.Max(doc / 1000, 2)) / cycleFactor));
            bool sent;
            this.BusService.TryGetFlag(GetCurrentScan().IsRecording, out sent);

            // Unlike the full-cycle path, triggers are evaluated without checking the TryGetFlag
            // result.
            this.UpdateModules();
            this.HandleTriggers();

            //capture the job cyclic time dump
            if (EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling && GetCurrentScan().IsLocked)
            {
                this.UpdateCaptureStatus();
            }
        }

        /// <summary>
        /// Step mode - run the remaining step cycles
        /// </summary>
        private void RunJobCycles()
        {
            // The loop bound is inclusive, so a call makes (int)cycleFactor + 1 passes. Passes
            // after captureMode reaches 0 do nothing. Example: captureMode 3, cycleFactor 3 gives
            // four passes that run three cycles.
            for (int i = 0; i <= (int)this.cycleFactor; i++)
            {
                // Only remaining step cycles are executed. Each one sends, reads, evaluates
                // triggers and decrements captureMode.
                if (this.captureMode > 0)
                {
                    bool sent;
                    this.BusService.TryGetFlag(GetCurrentScan().IsRecording, out sent);

                    //retrieve process data
                    this.UpdateModules();

                    this.HandleTriggers();
                    this.captureMode--;
                    //capture the job cyclic time dump
                    if (EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling && GetCurrentScan().IsLocked)
                    {
                        this.UpdateCaptureStatus();
                    }
                    // EProcessDataChanged is raised once, on the pass that uses up the last step
                    // cycle, so listeners see the final stepped values.
                    if (this.captureMode == 0)
                        this.RaiseNotification(SeldaLor.NotificationCode.EProcessDataChanged, null, null);
                }
            }
        }
        #region events

        /// <summary>
        /// Retrieve process data from all devices
        /// </summary>
        private void UpdateModules()
        {
            // Flush is called on every channel in Channels order. An empty Channels collection
            // makes this a no-op.
            foreach (var channel in this.Channels) {
				channel.Flush();
			}
        }

        /// <summary>
		/// Evaluate the triggers on the current register results
        /// </summary>
        private void HandleTriggers()
        {
            //only perform this if we have a valid instance
            if (this.IsDataBufferAvailable() == false)
            {
                return;
            }

            // The register results are captured into a buffer through Statistics; a null buffer
            // ends evaluation without raising anything.
            if (this.GetRegisterResults() != null)
            {
                var buffer = this.Statistics.CaptureRegisterResult(this.GetRegisterResults());
                if (buffer == null)
                {
                    return;
                }

                TriggerEvent triggerEvent = null;

                // With triggers inactive, triggerEvent stays null and nothing below fires.
                if (autoScanEnabled == true)
                {
                    triggerEvent = (TriggerEvent)this.objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.ReadLimit, new object[]{buffer.Mask, buffer.Data});
                }
                if (triggerEvent != null)
                {
                    if (GetCurrentScan().IsLocked)
                    {
                        // With a locked scan, Source is replaced by text built around the current
                        // frameNumber, so the event names the capture frame it came from.
                        triggerEvent.Source = Localization.Messages.zS() + frameNumber + Localization.Messages.zs();
                    }
                    this.RaiseNotification(SeldaLor.NotificationCode.EOnTriggerEvent, triggerEvent, null);
                }

                // An error trigger stops the job the same way SetJobStopped(true) does: step
                // cycles are cleared, the detail is stored from Source plus Message, and
                // EOnJobTaskStopped is raised. cycleFactor is left unchanged.
                if (triggerEvent != null && triggerEvent.IsError)
                {
                    jobStopped = true;
                    this.captureMode = 0;
                    this.SetErrorDetail(triggerEvent.Source + triggerEvent.Message);
                    this.RaiseNotification(SeldaLor.NotificationCode.EOnJobTaskStopped, null, null);
                }
            }
        }
        #endregion

        /// <summary>
        /// Connect to the master unit and start it
        /// </summary>
        private bool ConnectMaster(byte[] ipAddress, ushort port = 6000, uint instanceId = 0, string name = null)
        {
            //if the master hasnt been initialized, break here
            if (this.BusService == null)
            {
                // MasterNotCreatedError is a signed int and ECError is cast from it unchecked, so
                // the negative value does not cause a constant-conversion compile error.
                this.ReportError(unchecked((EcWrapperDotNet.ECError)MasterNotCreatedError), null);
                return false;
            }

            // 0 is the OEM key sent when CheckRestrictions does not return the matching status.
            ulong oemKey = 0;
            object restrictions;
            if (EcEniEngine.EcEniEngineApp.CheckRestrictions(null, out restrictions) == (EcEniEngine.EcEniEngineApp.Restriction.EStatus)5)
            {
                var settings = restrictions as Dictionary<string, string>;
                // The key comes from the restrictions dictionary. A missing entry throws from the
                // indexer, and a non-numeric value throws from ulong.Parse.
                oemKey = ulong.Parse(settings[Localization.Messages.yy()]);
            }
            var parameters = new EcWrapperDotNet.DN_EC_T_INITRASPARAMS() {
                abyIpAddr = ipAddress,
                wPort = port,
                qwOemKey = oemKey
            };
            // Each optional setting overrides the init parameter only when it is nonzero, so 0
            // keeps whatever default the DN_EC_T_INITRASPARAMS struct carries.
            if (SeldaLor.EcDefaultSettings.MasterUnitRasCycleTime != 0)
            {
                parameters.dwCycleTime = SeldaLor.EcDefaultSettings.MasterUnitRasCycleTime;
            }
            if (SeldaLor.EcDefaultSettings.MasterUnitRasWatchDog != 0)
            {
                parameters.dwWatchDog = SeldaLor.EcDefaultSettings.MasterUnitRasWatchDog;
            }
            if (SeldaLor.EcDefaultSettings.MasterUnitRasWdToLimit != 0)
            {
                parameters.dwCommunicationTimeout = SeldaLor.EcDefaultSettings.MasterUnitRasWdToLimit;
            }
            if ((int)(SeldaLor.EcDefaultSettings.MasterDebugMessageLevel) > 0)
            {
                parameters.dwLogLevel = ToNativeLogLevel(SeldaLor.EcDefaultSettings.MasterDebugMessageLevel);
            }
            // Initialize must succeed before the cycle tasks are registered. Its failure undoes
            // the master through ReleaseMaster, while a later task failure only calls Shutdown on
            // the initialized service.
            var result = this.BusService.Initialize(instanceId, null, parameters, null, false, null, null, null);
            if (result != 0)
            {
                this.ReportError(result, null);
                this.ReleaseMaster();
                return false;
            }

            //start cyclic task thread
            result = this.RegisterCycleTasks();
            if (result != 0)
            {
                this.ReportError(result, null);
                this.BusService.Shutdown();
                return false;
            }

            //check if the master version is newer than the wrapper version
            uint masterVersion;
            uint otherVersion;
            result = this.BusService.GetVersion(out masterVersion, out otherVersion);
            if (result == NoError)
            {
                uint wrapperVersion = EcWrapperDotNet.CEcWrapperDotNet.s_EC_VERSION;
                // Only the upper 16 bits of each version are compared. Example: master 0x00030001
                // against wrapper 0x00020005 gives 3 > 2, so a debug notice is raised. A
                // lower-bits-only difference raises nothing, and the connection succeeds either
                // way.
                if ((masterVersion >> 16) > (wrapperVersion >> 16)) {
                    this.GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EDebug, string.Format(Localization.Messages.aAF(), masterVersion, wrapperVersion));
                }
            }
            return true;
        }

        /// <summary>
        /// Switch master-dump on or off
        /// </summary>
        public void SetMeasuring(bool enabled)
        {
            // Enabling clears old samples under measureLock before measuring starts, so one report
            // covers one measuring session only.
            if (enabled == true) {
                lock (this.measureLock) {
					measurements.Clear();
				}
                this.BusService.SetEnabled(true);
            } else {
				// Measuring is switched off before reporting, so the report is built from a sample
				// set that is no longer being filled.
				this.BusService.SetEnabled(false);
				this.ReportMeasurements();
			}
        }

        /// <summary>
		/// Sort algortithm for performance monitor
        /// </summary>
        protected int CompareSlaves(string[] left, string[] right)
        {
            // Each key is the row's count times its average, then a Messages value, then the name.
            // The keys are compared as strings. Example: count 3 and average 20 gives a key
            // starting with "60".
            string leftKey = (int.Parse(left[1]) * int.Parse(left[2])) + Localization.Messages.ts() + left[0];
            string rightKey = (int.Parse(right[1]) * int.Parse(right[2])) + Localization.Messages.ts() + right[0];
            // Swapping -1 and 1 turns an ascending string comparison into a descending sort. Other
            // nonzero results fall through to 0.
            int comparison = leftKey.CompareTo(rightKey);
            if (comparison == -1)
            {
                return 1;
            }
            if (comparison == 1)
            {
                return -1;
            }
            return 0;
        }


        /// <summary>
        /// Log performance measures
        /// </summary>
        private void ReportMeasurements()
        {
            // Rows are built inside measureLock, but sorting and raising the notification happen
            // after the lock is released, so HandleStatus is not blocked during delivery.
            var rows = new List<string[]>();
            lock (this.measureLock) {
                if (measurements.Count == 0)
                {
                    return;
                }
                // Calculate average
                foreach (var measurement in measurements)
                {
                    // Names of exactly one character, and empty names, are left out of the report.
                    if (measurement.Key == null || measurement.Key.Length > 1)
                    {
                        // The sum is accumulated as uint and divided by the sample count. Example:
                        // samples 10, 20 and 30 give a sum of 60 and an average of 20, so the row
                        // is { name, "3", "20" }.
                        uint average = measurement.Value.Aggregate<uint, uint>(0, (sum, value) => sum + value);
                        average /= (uint)measurement.Value.Count;
                        rows.Add(new string[] { measurement.Key, measurement.Value.Count.ToString(), average.ToString()});
                    }
                }
                measurements.Clear();
            }
            // The header row is inserted after sorting, so CompareSlaves never runs int.Parse on
            // the header text and the header always stays first.
            rows.Sort(this.CompareSlaves);
            rows.Insert(0, new string[] {
                Localization.Messages.aAf(),
                Localization.Messages.mI(),
                Localization.Messages.aAG()
            });
            this.RaiseNotification(SeldaLor.NotificationCode.EOnPerformanceMeasured, rows.ToArray(), null);
        }


        /// <summary>
        /// Add new Performance-measurement
        /// </summary>
        public void HandleStatus(string name, uint value)
        {
            // Samples for a name accumulate across calls until ReportMeasurements or
            // SetMeasuring(true) clears them.
            lock (this.measureLock) {
                if (!this.measurements.ContainsKey(name))
                {
                    this.measurements.Add(name, new List<uint>());
                }
                this.measurements[name].Add(value);
            }
        }

        /// <summary>
        /// This function is called by the EC-Master for log messages
        /// </summary>
        public void WriteLog(EcWrapperDotNet.DN_EC_LOG_TYPE type, EcWrapperDotNet.DN_EC_LOG_LEVEL level, string message)
        {
            //only write debug messages when debug is enabled
            if ((int)(SeldaLor.EcDefaultSettings.MasterDebugMessageLevel) > 0)
            {
                // A default prefix is chosen first and replaced according to the numeric log type.
                // Types 2, 4 and 5 share one prefix, and any type not listed keeps the default.
                string prefix = Localization.Messages.Gs();
                if (type == (EcWrapperDotNet.DN_EC_LOG_TYPE)3)
                {
                    prefix = Localization.Messages.aAg();
                }
                else if (type == (EcWrapperDotNet.DN_EC_LOG_TYPE)1)
                {
                    prefix = Localization.Messages.aAH();
                }
                else if ((type == (EcWrapperDotNet.DN_EC_LOG_TYPE)2) || (type == (EcWrapperDotNet.DN_EC_LOG_TYPE)5) || (type == (EcWrapperDotNet.DN_EC_LOG_TYPE)4))
                {
                    prefix = Localization.Messages.aAh();
                }
                else if (type == (EcWrapperDotNet.DN_EC_LOG_TYPE)6)
                {
                    prefix = Localization.Messages.aAI();
                }
                // Only trailing newline characters are trimmed from the message, so the text is
                // sent as a single debug notification.
                this.GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EDebug, Localization.Messages.rH() + prefix + Localization.Messages.zs() + message.TrimEnd(new char[] { '\n' }));
            }
        }


        /// <summary>
        /// Performs translation of EC master messages
        /// </summary>
        public void GetStringById(uint code, ref string message)
        {
            // When the text manager is not loaded, message is returned unchanged through the ref
            // parameter.
            if (EcResources.EcTextManager.Instance.IsLoaded == false)
            {
                return;
            }
            EcResources.EcTextManager.Instance.TranslateMessage(code, ref message);
        }


        /// <summary>
        /// Add a notification to the buffer for the cyclic callback
        /// </summary>
        private void QueueNotification(NotificationSource source, EcWrapperDotNet.DN_NotifyType notifyType, object payload, object context, string[] parameters, string message = "")
        {
            // Payload holds a notify code that DispatchNotifications casts back according to
            // State: Inactive items go to ProcessNotification and Active items to
            // HandleRasNotification.
            var notification = new NotificationArgs();
            notification.State = source;
            notification.NotifyType = notifyType;
            notification.Payload = payload;
            notification.Context = context;
            notification.Parameters = parameters;
            notification.Message = message;
            // Only the append is locked. The drain in DispatchNotifications copies and clears the
            // list under the same lock, so an item queued concurrently is either in that batch or
            // in the next one.
            lock (this.notifyLock) {
				this.pendingNotifications.Add(notification);
			}
        }

        /// <summary>
		/// Sends an event directly from the cyclic task to the application
        /// </summary>
        private void DispatchNotifications(object state)
        {
            //exit if master has been shutdown already
            if (this.BusService == null)
            {
                // A null BusService makes every call return at once, before the lock, the counters
                // or the timestamps are touched.
                return;
            }

            NotificationArgs[] pending = null;

            //aquire lock to make sure that this is the only callback currently running
            lock (this.notifyLock)
            {
                // isStopping is set while a dispatch is running, so a call that overlaps an active
                // one returns without doing anything.
                if (this.isStopping)
                {
                    return;
                } // exit if callback is already running
                //Filter subsequent calls of CyclicCallback
                //(timestamp of last callback to now is too small)
                if ((DateTime.Now - lastNotifyTime).TotalMilliseconds <= PollIntervalMs)
                {
                    // Calls that arrive within PollIntervalMs of the end of the last completed
                    // dispatch are dropped. Pending notifications stay queued for a later call.
                    return;
                }
                // The running flag and the drain of pending notifications are done under one lock
                // hold, which gives each batch to exactly one dispatch.
                this.isStopping = true;
                if (this.pendingNotifications.Count > 0)
                {
                    pending = this.pendingNotifications.ToArray();
                    this.pendingNotifications.Clear();
                }
            }
            // activeNotifiers is raised only after all the early returns, so each increment is
            // matched by the decrement after the try block.
            Interlocked.Increment(ref activeNotifiers);
            try
            {
                //Only run if EC-Master is fully scanned
                if (this.GetMasterUnitState() == SeldaLor.EcMasterUnitState.EConnectedAndBusScanned)
                {
                    // Process data is published while the job runs, or while it is stopped but
                    // still has step cycles left.
                    if ((this.jobStopped && this.captureMode > 0) || !this.jobStopped)
                    {
                        // With a data buffer or a process data buffer, only the change
                        // notification is raised and the master is marked synced. Otherwise
                        // ProcessData does the comparison itself.
                        if (this.IsDataBufferAvailable() || this.UsesProcessDataBuffer())
                        {
                            this.RaiseNotification(SeldaLor.NotificationCode.EProcessDataChanged, null, null);
                            this.SetIsSynced(true);
                        }
                        else
                        {
                            this.ProcessData();
                        }
                    }

                    //execute pending notifications
                    if (pending != null)
                    {
                        // Each queued notification is routed by its State, and the payload is cast
                        // to the matching code type.
                        foreach (var notification in pending)
                        {	
    						if(notification.State == NotificationSource.Inactive) {
    							this.ProcessNotification(notification.NotifyType, (EcWrapperDotNet.DN_NotifyCode)(notification.Payload), notification.Context, notification.Parameters, notification.Message);
    						}
    						if(notification.State == NotificationSource.Active) {
    							this.HandleRasNotification(notification.NotifyType, (EcWrapperDotNet.DN_RasNotifyCode)(notification.Payload), notification.Context, notification.Parameters);
    						}								
                        }
                    }

                    //save capture file if specified time interval is reached
                    if (this.GetCaptureFileAutomatic() && SeldaLor.EcDefaultSettings.CaptureFileAutomaticInternalInMin > 0)
                    {
                        // The capture file is saved when no save time has been set yet or the set
                        // time has passed. Example: with a 10 minute interval, the first call
                        // saves at once and schedules the next save for now + 10 minutes.
                        if (IsUnavailable() == false)
                        {
                            if (this.GetAutomaticCaptureTime().HasValue == false || DateTime.Now > this.GetAutomaticCaptureTime().Value)
                            {
                                this.SaveSnapshotIfDue(); // save capture file
                                // Clearing the time makes the next block schedule a new one,
                                // whether or not SaveSnapshotIfDue actually raised the save.
                                this.SetAutomaticCaptureTime((DateTime?)null);
                            }
                            //only if next save time hasn't been setup yet
                            if (this.GetAutomaticCaptureTime().HasValue == false)
                            {
                                //next save after interval has elapsed
                                this.SetAutomaticCaptureTime(DateTime.Now.AddMinutes(SeldaLor.EcDefaultSettings.CaptureFileAutomaticInternalInMin));
                            }
                        }
                    }

                    //Normal timer
                    if (this.normalCycleCount++ >= SeldaLor.EcDefaultSettings.MasterUnitTimerNormalCount)
                    {
                        // Post-increment means the timer fires when the count before the increment
                        // reaches the limit. Example: a limit of 3 fires on counts 0, 1, 2, 3,
                        // every fourth dispatch, and then resets to 0.
                        var snapshot = (MasterSnapshot)this.objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.ReadMasterState);
                        if (snapshot.UpdateMasterInfo(this))
                        {
                            this.objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.SyncSlaveState, snapshot);
                        }
                        this.RaiseNotification(SeldaLor.NotificationCode.ECyclic, null, null);
                        this.normalCycleCount = 0;
                    }

                    //Slower timer
                    if (this.pendingCount++ >= SeldaLor.EcDefaultSettings.MasterUnitTimerSlowerCount)
                    {
                        // Same counting as the normal timer. Slave state refresh results are
                        // dispatched only when RefreshSlaveStates reports a change.
                        var slowSnapshot = (MasterSnapshot)this.objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.ReadMasterState);
                        if (slowSnapshot.RefreshSlaveStates(this))
                        {
                            this.objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.ProcessSlaveStateB, slowSnapshot);
                        }
                        this.RaiseNotification(SeldaLor.NotificationCode.ECyclicSlower, null, null);
                        this.pendingCount = 0;
                    }

                    //Slowest timer
                    if (this.pollCounter++ >= SeldaLor.EcDefaultSettings.MasterUnitTimerSlowestCount)
                    {
                        // The slowest tier only raises ECyclicSlowest and touches no snapshot.
                        this.RaiseNotification(SeldaLor.NotificationCode.ECyclicSlowest, null, null);
                        this.pollCounter = 0;
                    }
                }
                //Only notify notification events from bus not scanned state
                else
                {
                    //execute pending notifications
                    if (pending != null)
                    {
                        foreach (var notification in pending)
                        {
                            // When not recording, every notification passes. While recording, only
                            // Active items, or Inactive ones carrying ActiveSlavesChangedCode, get
                            // through. Short-circuiting keeps the Payload cast away from Active
                            // items.
                            if (!GetIsRecording() || (notification.State != NotificationSource.Inactive || (EcWrapperDotNet.DN_NotifyCode)(notification.Payload) == ActiveSlavesChangedCode))
                            {
                                if(notification.State == NotificationSource.Inactive) {
                                    // In this branch, the queued message is replaced with a
                                    // Messages value before it reaches ProcessNotification.
                                    this.ProcessNotification(notification.NotifyType, (EcWrapperDotNet.DN_NotifyCode)(notification.Payload), notification.Context, notification.Parameters, Localization.Messages.N());
                                }
                                if(notification.State == NotificationSource.Active) {
                                    this.HandleRasNotification(notification.NotifyType, (EcWrapperDotNet.DN_RasNotifyCode)(notification.Payload), notification.Context, notification.Parameters);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions from any handler are reported as EErrInternal, provided an
                // application instance exists, and are not rethrown, so the counters and flags
                // below are still reset.
                if (this.GetAppInstance() != null)
                {
                    this.GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EErrInternal, exception.Message);
                }
            }
            Interlocked.Decrement(ref activeNotifiers);
            // The throttle window starts when a dispatch ends, not when it starts, and clearing
            // isStopping under the same lock lets the next dispatch in.
            lock (this.notifyLock)
            {
                //notifications should not be called back too often
                this.lastNotifyTime = DateTime.Now;
                this.isStopping = false;
            }
        }

        /// <summary>
        /// Checks if it is time to save a capture file and bails out
        /// if capturing is enabled or the last save was too recent
        /// </summary>
        private void SaveSnapshotIfDue()
        {
            // No save is requested while capturing is enabled.
            if (this.GetCaptureEnabled())
            {
                this.GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EDebug, Localization.Messages.aAi());
                return;
            }
            // captureStopDeadline holds the last request time plus 30 seconds. Until it passes,
            // further requests are only logged with the deadline.
            if (this.captureStopDeadline != null && DateTime.Now <= this.captureStopDeadline) //Save has not started yet
            {
                this.GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EDebug, Localization.Messages.aAJ() + this.captureStopDeadline);
                return;
            }

            this.RaiseNotification(SeldaLor.NotificationCode.EOnSaveSnapshot, null, null);

            // The deadline is set after raising EOnSaveSnapshot. Example: a request at 12:00:00
            // blocks repeats until 12:00:30.
            this.captureStopDeadline = DateTime.Now.AddSeconds(30); // do not do write process again for the next 30 seconds...
            return;
        }

        private void RunStartupTask()
        {
            // The Reset command is the only thing this task dispatches to objectDictionary.
            this.objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.Reset);
        }

        /// <summary>
        /// Scan the bus
        /// </summary>
        public void ScanBus()
        {
            // A cancelled progress bar returns before any snapshot is built. Every later cancel
            // check also returns without dispatching, so a cancelled scan leaves the current state
            // untouched.
            if (EcEniEngine.EcProgressBar.WasCancelPressed())
            {
                return;
            }
            var snapshot = MasterSnapshot.Create(this, this.BusService);
            //Detect entries in both configured and discovered lists
            uint slaveCount = Math.Max(this.BusService.GetCycleCounter(), this.BusService.GetWorkingCounter());
            // A count of 0 or UInt32.MaxValue skips both slave loops. The master's own variables
            // and the state refreshes below still run.
            if (slaveCount > 0 && slaveCount != UInt32.MaxValue)
            {
                for (uint index = 0u; index < slaveCount; index++)
                {
                    // Positions count down from 0 in 16-bit two's complement. Example: index 0
                    // gives 0, index 1 gives 65535 and index 2 gives 65534.
                    var position = (ushort)(0u - index);
                    ushort physAddress = 0;
                    ushort cfgAddress = 0;
                    uint slaveId = UInt32.MaxValue;
                    bool isPresent = false;
                    bool readVariables = false;
                    EcWrapperDotNet.ECError result;
                    // The result of IsVersionOlder picks between one position-based lookup and a
                    // bus-slave lookup that is refined by a station-address lookup.
                    if (MasterSnapshot.IsVersionOlder(snapshot.BusState.GetMasterName(), Localization.Messages.BO(), true))
                    {
                        //Determine station address via position-based addressing
                        EcWrapperDotNet.DN_EC_T_GET_SLAVE_INFO slaveInfo;
                        result = this.BusService.GetSlaveInfo(false, position, out slaveInfo);
                        if (result == NoError)
                        {
                            physAddress = slaveInfo.wPhysAddress;
                            cfgAddress = slaveInfo.wCfgPhyAddress;
                            slaveId = slaveInfo.dwSlaveId;
                            // On this path a slave counts as present when it has a physical
                            // address, and its variables are read only when a configured address
                            // exists.
                            isPresent = slaveInfo.wPhysAddress > 0;
                            readVariables = slaveInfo.wCfgPhyAddress > 0;
                        }
                    }
                    else
                    {	
						EcWrapperDotNet.DN_EC_T_BUS_SLAVE_INFO busSlaveInfo;
						// A found bus slave is always marked present. The station lookup that
						// follows then replaces the addresses and id with configured values when
						// it succeeds.
						result = this.BusService.GetBusSlaveInfo(false, position, out busSlaveInfo);
						if (result == NoError)
						{
							physAddress = busSlaveInfo.wStationAddress;
							cfgAddress = busSlaveInfo.wStationAddress;
							slaveId = busSlaveInfo.dwSlaveId;
							isPresent = true;
							//Determine physical address and configured station address
							EcWrapperDotNet.DN_EC_T_GET_SLAVE_INFO stationInfo;
							EcWrapperDotNet.ECError stationResult = this.BusService.GetSlaveInfo(true, busSlaveInfo.wStationAddress, out stationInfo);
							if (stationResult == NoError)
							{
								physAddress = stationInfo.wPhysAddress;
								cfgAddress = stationInfo.wCfgPhyAddress;
								slaveId = stationInfo.dwSlaveId;
								readVariables = stationInfo.wCfgPhyAddress > 0;
							}
							else if ((int)stationResult == SlaveNotFoundError && this.IsUnavailable())
							{
								// If the station lookup reports SlaveNotFoundError while
								// IsUnavailable is true, variables are still read using the bus
								// slave's own station address.
								readVariables = true;
							}
						}
						//Try to find using position addressing
						else if ((int)result == SlaveNotFoundError)
						{
							EcWrapperDotNet.DN_EC_T_GET_SLAVE_INFO positionInfo;
							EcWrapperDotNet.ECError positionResult = this.BusService.GetSlaveInfo(false, position, out positionInfo);
							if (positionResult == NoError)
							{
								// A successful position lookup after SlaveNotFoundError resets
								// result, so the slave is added with isPresent still false.
								result = NoError;
								physAddress = positionInfo.wPhysAddress;
								cfgAddress = positionInfo.wCfgPhyAddress;
								slaveId = positionInfo.dwSlaveId;
								readVariables = positionInfo.wCfgPhyAddress > 0;
							}
							else if ((int)positionResult == SlaveNotFoundError && this.IsUnavailable())
							{
								slaveId = this.BusService.GetSlaveStateCode(physAddress);
								readVariables = true;
							}
						}
                    }

                    // Only a lookup that ends in NoError adds a slave. Any other code skips this
                    // position.
                    if (result == NoError)
                    {
                        // A missing address is copied from the other one. Example: phys 0 and cfg
                        // 1001 make both 1001, and phys 1001 with cfg 0 also gives both 1001.
                        if ((physAddress == 0) && (cfgAddress > 0))
                        {
                            physAddress = cfgAddress;
                        }
                        if ((physAddress > 0) && (cfgAddress == 0))
                        {
                            cfgAddress = physAddress;
                        }
                        // Variables are not read for a slave without a slave id, where slaveId is
                        // still UInt32.MaxValue.
                        if (readVariables && (slaveId == UInt32.MaxValue))
                        {
                            readVariables = false;
                        }

                        ProcessVariable[] variables = null;
                        // A failed variable read only raises a debug notice with the error code.
                        // The slave is still added, with null variables.
                        if (readVariables && !this.ReadProcessVariables(snapshot, cfgAddress, out variables))
                        {
                            this.GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EDebug, string.Format(Localization.Messages.aAj(), cfgAddress, this.BusService.DescribeError((EcWrapperDotNet.ECError)this.GetErrorCode()), this.GetErrorCode()));
                        }

                        //Add or Update a found device to scan settings
                        snapshot.AddSlave((uint)physAddress, (uint)cfgAddress, slaveId, isPresent, readVariables, variables);
                    }
                    // ScanAbandonedError ends the whole scan immediately, so the snapshot is never
                    // dispatched.
                    if ((int)result == ScanAbandonedError)
                    {
                        return;
                    }
                    if (EcEniEngine.EcProgressBar.WasCancelPressed())
                    {
						return;
					}
                }
                // The second pass adds configured slaves that were not found on the bus, and skips
                // any whose station address is already in the snapshot as an alias.
                for (uint index = 0u; index < slaveCount; index++)
                {
                    var position = (ushort)(0u - index);
                    EcWrapperDotNet.DN_EC_T_CFG_SLAVE_INFO cfgSlaveInfo;
                    if (this.BusService.GetConfiguredSlaveInfo(false, position, out cfgSlaveInfo) == NoError && !cfgSlaveInfo.bIsPresent)
                    {
                        if (!snapshot.HasSlaveWithAlias((uint)cfgSlaveInfo.wStationAddress))
                        {
                            ushort stationAddress = cfgSlaveInfo.wStationAddress;
                            ushort configuredAddress = cfgSlaveInfo.wStationAddress;
                            uint configuredSlaveId = cfgSlaveInfo.dwSlaveId;
                            // Configured-only slaves are added as not present, with both addresses
                            // set to their configured station address and variables always
                            // requested.
                            bool present = false;
                            bool readConfigured = true;

                            ProcessVariable[] configuredVariables = null;
                            if (readConfigured && !this.ReadProcessVariables(snapshot, configuredAddress, out configuredVariables))
                            {
                                this.GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EDebug, string.Format(Localization.Messages.aAj(), configuredAddress, this.BusService.DescribeError((EcWrapperDotNet.ECError)this.GetErrorCode()), this.GetErrorCode()));
                            }
                            //Add or update match in scan list
                            snapshot.AddSlave((uint)stationAddress, (uint)configuredAddress, configuredSlaveId, present, readConfigured, configuredVariables);
                        }
                    }
                }
            }
            ProcessVariable[] masterVariables;
            // Address 0 reads the variables that are stored on the snapshot's BusState; a failed
            // read leaves those variables as they were.
            if (this.ReadProcessVariables(snapshot, 0, out masterVariables))
            {
                snapshot.BusState.variables = masterVariables;
            }

            // The process image is resized before the master info and states are refreshed, and
            // cancel is checked after each of these steps.
            snapshot.ResizeProcessImage(this);
            if (EcEniEngine.EcProgressBar.WasCancelPressed())
            {
                return;
            }

            snapshot.UpdateMasterInfo(this);
            if (EcEniEngine.EcProgressBar.WasCancelPressed())
            {
                return;
            }

            snapshot.RefreshStates(this);
            if (EcEniEngine.EcProgressBar.WasCancelPressed())
            {
                return;
            }

            // Changed variables are taken over from the state currently held by objectDictionary
            // before the new snapshot replaces it through SetCurrentState.
            var current = this.objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.ReadMasterState);
            snapshot.SynchronizeChangedVariables((MasterSnapshot) current);
            this.objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.SetCurrentState, snapshot);

            // Enable is called on the bus only when the master is not in the operational state.
            if (!this.IsInOperationalState())
            {
                this.BusService.Enable();
            }
        }

        /// <summary>
        /// Refresh the slave states of the current snapshot
        /// </summary>
        public void RunSlowerCycleTask()
        {
            // Does the same work as the slower timer in DispatchNotifications, but raises no
            // ECyclicSlower notification.
            var snapshot = (MasterSnapshot)this.objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.ReadMasterState);
            if(snapshot.RefreshSlaveStates(this)) {
              this.objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.ProcessSlaveStateB, snapshot);
            }
        }

        /// <summary>
        /// Update Process data and inform application on changed values
        /// </summary>
        private void ProcessData()
        {
            // synced becomes true only when the process data update is skipped by setting. After a
            // real transmission the master is marked not synced; in buffer mode
            // DispatchNotifications sets the sync state instead.
            bool synced = false;
            /* not initialized or disconnecting? */
            if ((this.GetMasterUnitState() == SeldaLor.EcMasterUnitState.EDisconnecting) || (this.GetMasterUnitState() == SeldaLor.EcMasterUnitState.EDisconnected))
            {
                return;
            }
            // Setting SkipUpdateProcessData skips the transmission entirely.
            if (SeldaLor.EcDefaultSettings.SkipUpdateProcessData == false)
            {
                //Retrieve and compare process data from all devices
                var snapshot = (MasterSnapshot)this.objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.ReadMasterState);
                // The timeout comes from GetMailboxTimeout applied to the process data timeout
                // setting. The snapshot is dispatched only when TransmitProcessData returns true
                // and no process data buffer is used.
                if (snapshot.TransmitProcessData(this, this.BusService, this.GetMailboxTimeout(SeldaLor.EcDefaultSettings.MasterUnitProcessDataTimeout), this.UsesProcessDataBuffer()))
                {
                    if (!this.UsesProcessDataBuffer())
                    {
                        this.objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.SetCurrentEntry, snapshot);
                    }
                }
            }
            else
            {
                synced = true;
            }

            // In buffer mode the sync flag is left alone, because DispatchNotifications calls
            // SetIsSynced(true) after raising EProcessDataChanged.
            if (!this.UsesProcessDataBuffer())
            {
                this.SetIsSynced(synced);
            }
        }

        /// <summary>
        /// Updates capture progress, cycle count and frame number from the packet capture info. It
        /// does nothing while the master is disconnecting or disconnected, or when the info call
        /// fails.
        /// </summary>
        private void UpdateCaptureStatus()
        {
            /* not initialized or disconnecting? */
            if ((this.GetMasterUnitState() == SeldaLor.EcMasterUnitState.EDisconnecting) || (this.GetMasterUnitState() == SeldaLor.EcMasterUnitState.EDisconnected))
            {
                return;
            }
            EcWrapperDotNet.DN_EC_T_PACKETCAPTURE_INFO captureInfo;
            if (this.BusService.GetPacketCaptureInfo(out captureInfo) == NoError)
            {
                // Percent is bytes processed over file size. Example: 250 of 1000 bytes gives 25.
                // A file size of 0 keeps the previous percent and so avoids a division by zero.
                if (captureInfo.qwFileSize > 0)
                {
                    this.captureProgressPercent = Convert.ToInt32(((float)(captureInfo.qwBytesProcessed) / (float)(captureInfo.qwFileSize)) * 100);
                }
                this.cyclesProcessed = captureInfo.dwCyclesProcessed;
                this.frameNumber = captureInfo.qwFrameNumberCur;

                // When the capture reports the status value cast from 3, capture is stopped and
                // step state is set to finished: stopped with no cycles left and a factor of 1. No
                // EOnJobTaskStopped notification is raised here.
                if (captureInfo.eStatus == (EcWrapperDotNet.DN_EC_T_PACKETCAPTURE_STATUS)3)
                {
                    this.BusService.StopPacketCapture();
                    this.cycleFactor = 1;
                    this.jobStopped = true;
                    this.captureMode = 0;
                }
            }
        }

        /// <summary>
        /// Start a self test scan
        /// </summary>
        public bool RunSelfTest()
        {
            // A master whose name matches this value gets a log entry and no self test, and false
            // is returned.
            if (this.MatchMasterName(Localization.Messages.aAK(), true))
            {
                EcResources.Logger.LogManager.GlobalLogger.LogMsg((EcResources.Logger.LogLevel)4, Localization.Messages.aAk());
                return false;
            }

            // The timeout is fixed at 60000, while frame sizes, step and count come from the
            // settings.
            var parameters = new EcWrapperDotNet.DN_EC_T_SELFTESTSCAN_PARMS() {
                bDetectBadConnections = SeldaLor.EcDefaultSettings.SelfTestDetectBadConnection,
                dwTimeout = 60000,
                dwFrameSizeMin = SeldaLor.EcDefaultSettings.SelfTestFrameSizeMin,
                dwFrameSizeMax = SeldaLor.EcDefaultSettings.SelfTestFrameSizeMax,
                dwFrameSizeStep = SeldaLor.EcDefaultSettings.SelfTestFrameSizeStep,
                dwFrameCount = SeldaLor.EcDefaultSettings.SelfTestFrameCount
            };

            // Returns true when the self test scan starts with NoError; any other code is reported
            // first.
            var result = this.BusService.StartSelfTestScan(parameters);
            if (result == NoError)
            {
                return true;
            }
            this.ReportError(result, null);
            return false;
        }



        public bool EnableNetwork()
        {
            // Returns false for a master whose name matches, without calling SetOption or
            // reporting an error.
            if (this.MatchMasterName(Localization.Messages.aAL(), true))
            {
                return false;
            }
            // SetOption is called with true and 60000; any result other than NoError is reported
            // and gives false.
            var result = this.BusService.SetOption(true, 60000);
            if (result == NoError)
            {
                return true;
            }
            this.ReportError(result, null);
            return false;
        }

        /// <summary>
        /// Waits for the bus scan result and checks the found slaves against the expected ones.
        /// </summary>
        public bool ScanBusSlaves(List<SlaveInfo> slaves, bool strict)
        {
            // A cancel before starting returns false without touching the bus or the master unit
            // state.
            if (EcEniEngine.EcProgressBar.WasCancelPressed())
            {
                return false;
            }

            EcWrapperDotNet.DN_EC_T_SB_STATUS_NTFY_DESC status;

            int retries;
            // While recording, a single blocking attempt is tried first. If it does not end with
            // ScanMatchedError and a matching slave list, polling below takes over.
            if (this.GetIsRecording())
            {
                this.BusService.GetStatusNotification(out status);

                // A slave count of 0 is replaced with 64 before the wait time is computed.
                uint slaveCount = (uint)this.objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.WriteMasterState);
                //Set default of 64 devices if we do not have slaves
                if (slaveCount == 0)
                {
                    slaveCount = 64;
                }
                   
                // The wait scales with the slave count. Example: 10 slaves at a mailbox timeout of
                // 500 give 5000. The slave list is built only when the result equals
                // ScanMatchedError.
                if ((int)this.BusService.CancelSelfTest(slaveCount * GetMailboxTimeout(SeldaLor.EcDefaultSettings.MasterUnitScanBusTimeout)) == ScanMatchedError && this.BuildSlaveList(slaves, strict))
                {
                    // The state moves up only from EConnected, so any other state is left as it
                    // was, even when the list matches.
                    if (this.GetMasterUnitState() == SeldaLor.EcMasterUnitState.EConnected)
                    {
                        this.SetMasterUnitState(SeldaLor.EcMasterUnitState.EConnectedAndBusScanned);
                    }
                    return true;
                }
            }

            //Wait while the scan is still in progress
            retries = 0;
            // Polling sleeps 300 ms between checks, for at most 30 checks (about 9 seconds), while
            // the result code is one of the three wait values. A cancel returns false.
            var result = this.BusService.GetStatusNotification(out status);
            while (result == NoError && retries++ < 30 && (status.dwResultCode == ScanBusyResult || status.dwResultCode == ScanNotReadyResult || status.dwResultCode == ScanTimeoutResult))
            {
                Thread.Sleep(300);
                if (EcEniEngine.EcProgressBar.WasCancelPressed())
                {
                    return false;
                }

                result = this.BusService.GetStatusNotification(out status);
            }
            // A failed status call is reported directly. Running out of retries falls through, and
            // CheckResult then decides using the last result code.
            if (result != NoError)
            {
                this.ReportError(result, null);
                return false;
            }
            // Mismatch and line-crossed codes pass CheckResult, so those scans still go on to the
            // slave comparison.
            if (!this.CheckResult((EcWrapperDotNet.ECError)status.dwResultCode))
            {
                this.ReportError((EcWrapperDotNet.ECError)status.dwResultCode, null);
                return false;
            }

            //Now check whether the identified slaves match the expected ones
            if (this.BuildSlaveList(slaves, strict))
            {
                // Same promotion as the recording path: the state changes only when it is
                // EConnected.
                if (this.GetMasterUnitState() == SeldaLor.EcMasterUnitState.EConnected)
                {
                    this.SetMasterUnitState(SeldaLor.EcMasterUnitState.EConnectedAndBusScanned);
                }
                return true;
            }
            return false;
        }

        #region BusScanSync

        /// <summary>
        /// Evaluates a scan result code and updates the mismatch and line crossed flags.
        /// </summary>
        private bool CheckResult(EcWrapperDotNet.ECError code)
        {
            // A scan counts as usable on NoError, BusMismatchError or LineCrossedError. Example:
            // BusMismatchError returns true and also sets the mismatch flag.
            bool success = code == NoError;

            var mismatch = (int)code == BusMismatchError;
            // The warning is raised only on a change from not mismatched to mismatched, and
            // clearing to false is silent. With inspector handling active, the mismatch flag is
            // never updated.
            if (mismatch != this.GetIsBusMismatch() && !EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling) //only call if state changed
            {
                if (mismatch)
                {
                    this.GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EWrnBusMismatch);
                }
                this.SetIsBusMismatch(mismatch);
            }
            // The line-crossed flag follows the same change-only rule as the mismatch flag, but it
            // is also updated while inspector handling is active.
            var lineCrossed = (int)code == LineCrossedError;
            if (lineCrossed != this.GetIsLineCrossed())
            {
                if (lineCrossed)
                {
                    this.GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EWrnLineCrossed);
                }
                this.SetIsLineCrossed(lineCrossed);
            }
            // Any other error code returns false and clears both flags if they were set, in the
            // mismatch case only when inspector handling is off.
            return success || mismatch || lineCrossed;
        }
        #endregion
    }
}
