/*
 * Builds a diagnostic report for one device by running a fixed sequence of collectors. Each
 * collector appends at most one table-shaped Statistic to a shared list. Between reports, this
 * object forwards device events to every collector that implements the matching sink interface, so
 * those collectors build up state over time: core log messages arrive through OnLog once Subscribe
 * has run, and capture toggles, notifications and trigger events arrive through the public On*
 * methods. Generate gives every collector a translator and then calls Collect in list order behind
 * a progress bar. It returns null when the device is disconnected, a collector fails or the user
 * cancels. AddInfoToReport later returns a copy of a finished report with a summary table of
 * user-entered details added at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;
using EcResources;
using EcWrapperDotNet;

namespace SeldaLor {
	/// <summary>
	///   Statistic services for a device.
	/// </summary>
	public class EcDeviceDiagStatistic {
		/// <summary>
		/// Gates Generate through IsConnected, and supplies the AppInstance that OnLog is
		/// registered with and removed from.
		/// </summary>
		private readonly EcDevice m_device;
		/// <summary>
		/// The order of this list fixes the order of tables in the report and of the progress
		/// steps. The event forwarders walk the same list and pick out sinks by interface type, so
		/// a collector added here is wired to its events with no further registration.
		/// </summary>
		private readonly List<IStatisticCollector> m_generators;
		/// <summary>
		/// Tracks whether OnLog is currently registered, so that it is never added twice or removed
		/// when it is not attached.
		/// </summary>
		private bool m_logHandlersActive;

		/// <summary>
		/// Constructor of the class <see cref="EcDeviceDiagStatistic"/>.
		/// </summary>
		/// <param name="device">The <see cref="EcDevice"/> that is used to retrieve the statistic.</param>
		public EcDeviceDiagStatistic(EcDevice device) {
			m_device = device;
			// Collectors are created once per instance and never replaced. Those that buffer
			// events (notifications, log and CoE log entries, triggers, state records) keep their
			// data for the life of this object, so each Generate reports everything gathered since
			// construction, not since the last report.
			m_generators = new List<IStatisticCollector>();
			// MeasurementCollector stores the current time in its constructor, so the measurement
			// table always starts at the construction of this object.
			m_generators.Add(new MeasurementCollector());
			m_generators.Add(new GeneralInfoCollector(device));
			m_generators.Add(new StateMachineCollector(device));
			m_generators.Add(new ErrorCounterCollector(device));
			m_generators.Add(new NotificationCollector());
			m_generators.Add(new SlaveHistoryCollector(device));
			m_generators.Add(new PerformanceCollector(device));
			m_generators.Add(new LogMessageCollector());
			m_generators.Add(new CoeLogCollector());
			m_generators.Add(new TriggerCollector());
		}

		/// <summary>
		/// Idempotent: a second call while the handler is registered does nothing, so this object
		/// attaches OnLog at most once.
		/// </summary>
		internal void Subscribe() {
			if (!m_logHandlersActive) {
				m_device.AppInstance.AddCoreNotificationHandler(OnLog);
				m_logHandlersActive = true;
			}
		}

		/// <summary>
		/// Calling this before Subscribe, or twice, is a no-op because of the flag.
		/// </summary>
		internal void Unsubscribe() {
			if (m_logHandlersActive) {
				m_device.AppInstance.RemoveCoreNotificationHandler(OnLog);
				m_logHandlersActive = false;
			}
		}

		/// <summary>
		/// Generates statistic for a device.
		/// </summary>
		/// <returns>The generated statistic or null if the device is not connected or if the generation was canceled via the proggress bar.</returns>
		public Report Generate() {
			// A disconnected device yields null rather than an empty report, so callers see the
			// same null for "not connected", "collector failed" and "canceled".
			if (!m_device.IsConnected) {
				return null;
			}

			// The translator registered for this interface type is used when present. A missing
			// registration, or an object of another type (the as cast gives null), falls back to
			// DefaultTranslatorInstance, so collectors never receive a null translator here.
			var translator = EcTranslatorManager.Instance.Get(typeof (ITranslator)) as ITranslator;
			if (translator == null) {
				translator = DefaultTranslatorInstance;
			}

			// The list is shared by all collectors, which only append to it. Table order in the
			// report therefore follows m_generators.
			var statistics = new List<Statistic>();
			// The bar is sized to the collector count and gets one Update per collector. The using
			// block disposes it on every exit, including the early null returns inside the loop.
			using (var progress = EcProgressBar.Create(m_generators.Count)) {
				foreach (IStatisticCollector generator in m_generators) {
					// The translator is set right before each Collect. Without it,
					// TranslatingCollectorBase.Translate would return the generic unknown text for
					// every header and label.
					generator.SetTranslator(translator);
					// A false from any collector abandons the whole report, and the tables that
					// earlier collectors already added are discarded with the local list.
					if (!generator.Collect(statistics)) {
						return null;
					}
					// Update is checked after Collect, so the current collector's table is already
					// built when a cancel is detected. A false result discards it along with
					// everything else.
					if (!progress.Update()) {
						return null;
					}
				}
			}

			// CreationDate is the local time after all collectors have run, not the time Generate
			// was entered.
			var report = new Report {
				CreationDate = DateTime.Now,
				Statistics = statistics.ToArray()
			};

			return report;
		}

		/// <summary>
		/// Registered by Subscribe as the core notification handler. It passes each log code and
		/// its format arguments to every collector implementing ILogSink, here LogMessageCollector
		/// and CoeLogCollector. Each of them decides for itself, through its own capture flag,
		/// whether to keep the entry.
		/// </summary>
		private void OnLog(SeldaLorCode code, params object[] args) {
			foreach (IStatisticCollector generator in m_generators) {
				// Collectors that are not log sinks give null from the as cast and are skipped.
				var handler = generator as ILogSink;
				if (handler != null) {
					handler.AddLogEntry(code, args);
				}
			}
		}

		/// <summary>
		/// Provides a notification of the device to the statistics.
		/// </summary>
		/// <param name="before">True if the notification arrives before the logging, false if it arrives after the logging.</param>
		public void OnLogNotification(bool before) {
			// With before = true, capture is opened on every ILogCaptureToggle; with false, it is
			// closed. Only OnLog calls that arrive while capture is open are stored, so callers
			// bracket the logging they want recorded with a true call and a false call.
			foreach (IStatisticCollector generator in m_generators) {
				var handler = generator as ILogCaptureToggle;
				if (handler != null) {
					if (before) {
						handler.StartCapture();
					} else {
						handler.StopCapture();
					}
				}
			}
		}

		/// <summary>
		/// Provides a COE notification of the device to the statistics.
		/// </summary>
		/// <param name="before">True if the notification arrives before the logging, false if it arrives after the logging.</param>
		public void OnLogCoeNotification(bool before) {
			// Same bracketing as OnLogNotification, but for the CoE toggle only. The two capture
			// windows are independent, even though both log collectors receive every OnLog call.
			foreach (IStatisticCollector generator in m_generators) {
				var handler = generator as ICoeLogCaptureToggle;
				if (handler != null) {
					if (before) {
						handler.StartCoeCapture();
					} else {
						handler.StopCoeCapture();
					}
				}
			}
		}

		/// <summary>
		/// Provides a notification of the device to the statistics.
		/// </summary>
		/// <param name="code">Notification code.</param>
		/// <param name="name">Notification name.</param>
		public void OnNotification(uint code, string name) {
			// Every INotificationSink gets the same code and name. NotificationCollector counts
			// each code, and StateMachineCollector re-reads device states for a few specific codes
			// and ignores the rest.
			foreach (IStatisticCollector generator in m_generators) {
				var handler = generator as INotificationSink;
				if (handler != null) {
					handler.RecordNotification(code, name);
				}
			}
		}

		/// <summary>
		/// Provides a notification in response to a trigger reported by the device.
		/// </summary>
		/// <param name="id">Trigger identifier..</param>
		/// <param name="text">Name associated with <paramref name="id"/>.</param>
		/// <param name="timestamp">Timestamp when the trigger was reported.</param>
		public void OnProcessVariableTriggerEvent(int id, string text, DateTime timestamp) {
			// Forwarded only to ITriggerSink collectors. TriggerCollector keeps a per-id count and
			// the last reported timestamp.
			foreach (IStatisticCollector generator in m_generators) {
				var handler = generator as ITriggerSink;
				if (handler != null) {
					handler.RecordTrigger(id, text, timestamp);
				}
			}
		}

		/// <summary>
		///   Available MsgIds
		/// </summary>
		public enum EMsgCode {
			/// <summary>
			///   Unknown MsgId.
			/// </summary>
			EUnknown = -1,

			/// <summary>
			///   History about diagnostic messages of the EtherCAT master or an EtherCAT slave device.
			/// </summary>
			EHistory,

			/// <summary>
			///   Device name.
			/// </summary>
			EHistoryDevice,

			/// <summary>
			///   Severity indicator.
			/// </summary>
			EHistorySeverity,

			/// <summary>
			///   Time stamp.
			/// </summary>
			EHistoryTime,

			/// <summary>
			///   Diagnostic message identification.
			/// </summary>
			EHistoryId,

			/// <summary>
			///   The application has been acknowledged.
			/// </summary>
			EHistoryAcknowledge,

			/// <summary>
			///   Diagnosis id.
			/// </summary>
			EHistoryCode,

			/// <summary>
			///   Diagnosis info.
			/// </summary>
			EHistoryMessage,

			/// <summary>
			///   Indicator yes.
			/// </summary>
			EHistoryYes,

			/// <summary>
			///   Indicator no.
			/// </summary>
			EHistoryNo,

			/// <summary>
			///   Information about the EtherCAT state for device and state machine.
			/// </summary>
			EStateMachine,

			/// <summary>
			///   Device name.
			/// </summary>
			EStateMachineDevice,

			/// <summary>
			///   Current state.
			/// </summary>
			EStateMachineCurrent,

			/// <summary>
			///   Requested state.
			/// </summary>
			EStateMachineRequested,

			/// <summary>
			///   Time stamp.
			/// </summary>
			EStateMachineTime,

			/// <summary>
			///   Init.
			/// </summary>
			EStateMachineInit,

			/// <summary>
			///   Bootstrap.
			/// </summary>
			EStateMachineBootstrap,

			/// <summary>
			///   Pre-Op.
			/// </summary>
			EStateMachinePreop,

			/// <summary>
			///   Safe-Op.
			/// </summary>
			EStateMachineSafeop,

			/// <summary>
			///   Op.
			/// </summary>
			EStateMachineOp,

			/// <summary>
			///   Unknown.
			/// </summary>
			EStateMachineUnknown,

			/// <summary>
			///   Error information about lost frames or invalid frames.
			/// </summary>
			EErrorCounters,

			/// <summary>
			///   Device name.
			/// </summary>
			EErrorCountersDevice,

			/// <summary>
			///   Category.
			/// </summary>
			EErrorCountersCategory,

			/// <summary>
			///   Name.
			/// </summary>
			EErrorCountersName,

			/// <summary>
			///   Value.
			/// </summary>
			EErrorCountersValue,

			/// <summary>
			///   Common error information.
			/// </summary>
			EErrorCountersCommonErrorCounter,

			/// <summary>
			///   Processing units.
			/// </summary>
			EErrorCountersProcUnitErrCntr,

			/// <summary>
			///   PDI errors.
			/// </summary>
			EErrorCountersPdiErrorCntr,

			/// <summary>
			///   Port.
			/// </summary>
			EErrorCountersPort,

			/// <summary>
			///   Invalid frames.
			/// </summary>
			EErrorCountersPortInvalidFrameCntr,

			/// <summary>
			///   RX errors.
			/// </summary>
			EErrorCountersPortRxErrCntr,

			/// <summary>
			///   Lost links.
			/// </summary>
			EErrorCountersPortLostLinkCntr,

			/// <summary>
			///   Forward RX errors.
			/// </summary>
			EErrorCountersPortFwdRxErrCntr,

			/// <summary>
			///   Notification.
			/// </summary>
			ENotifications,

			/// <summary>
			///   Name.
			/// </summary>
			ENotificationsName,

			/// <summary>
			///   Code.
			/// </summary>
			ENotificationsCode,

			/// <summary>
			///   Count.
			/// </summary>
			ENotificationsCount,

			/// <summary>
			///   Performance.
			/// </summary>
			EPerformance,

			/// <summary>
			///   Name.
			/// </summary>
			EPerformanceName,

			/// <summary>
			///   Minimum.
			/// </summary>
			EPerformanceMin,

			/// <summary>
			///   Average.
			/// </summary>
			EPerformanceAvg,

			/// <summary>
			///   Maximum.
			/// </summary>
			EPerformanceMax,

			/// <summary>
			///   Measurement.
			/// </summary>
			EMeasurement,

			/// <summary>
			///   Name.
			/// </summary>
			EMeasurementName,

			/// <summary>
			///   Value.
			/// </summary>
			EMeasurementValue,

			/// <summary>
			///   Start time.
			/// </summary>
			EMeasurementStartTime,

			/// <summary>
			///   End time.
			/// </summary>
			EMeasurementEndTime,

			/// <summary>
			///   Duration.
			/// </summary>
			EMeasurementDuration,

			/// <summary>
			///   General information.
			/// </summary>
			EGeneral,

			/// <summary>
			///   Category.
			/// </summary>
			EGeneralCategory,

			/// <summary>
			///   Name.
			/// </summary>
			EGeneralName,

			/// <summary>
			///   Value.
			/// </summary>
			EGeneralValue,

			/// <summary>
			///   General information.
			/// </summary>
			EGeneralInformation,

			/// <summary>
			///   Master version.
			/// </summary>
			EGeneralInformationMasterVersion,

			/// <summary>
			///   Cycle time.
			/// </summary>
			EGeneralInformationCycleTime,

			/// <summary>
			///   Number of bus slaves.
			/// </summary>
			EGeneralInformationNumOfBusSlaves,

			/// <summary>
			///   Number of configured slaves.
			/// </summary>
			EGeneralInformationNumOfCfgSlaves,

			/// <summary>
			///   Number os DC slaves.
			/// </summary>
			EGeneralInformationNumOfDcSlaves,

			/// <summary>
			///   DC in sync.
			/// </summary>
			EGeneralInformationDcInSync,

			/// <summary>
			///   Topology ok.
			/// </summary>
			EGeneralInformationTopologyOk,

			/// <summary>
			///   Link is connected.
			/// </summary>
			EGeneralInformationLinkConnected,

			/// <summary>
			///   Slaves are in master state.
			/// </summary>
			EGeneralInformationSlavesInMasterState,

			/// <summary>
			///   Frame count.
			/// </summary>
			EGeneralFrameCounter,

			/// <summary>
			///   Frames sent.
			/// </summary>
			EGeneralFrameCounterSentFrames,

			/// <summary>
			///   Frames lost.
			/// </summary>
			EGeneralFrameCounterLostFrames,

			/// <summary>
			///   Cyclic frames.
			/// </summary>
			EGeneralFrameCounterCyclicFrames,

			/// <summary>
			///   Acyclic frames.
			/// </summary>
			EGeneralFrameCounterAcyclicFrames,

			/// <summary>
			///   Memory usage
			/// </summary>
			EGeneralMemoryUsage,

			/// <summary>
			///   Currently allocated
			/// </summary>
			EGeneralMemoryUsageCurrent,

			/// <summary>
			///   Maximum allocated
			/// </summary>
			EGeneralMemoryUsageMax,

			/// <summary>
			///   Log messages.
			/// </summary>
			ELogMessages,

			/// <summary>
			///   COE log messages.
			/// </summary>
			ECoeLogMessages,

			/// <summary>
			///   Time.
			/// </summary>
			ELogMessagesTime,

			/// <summary>
			///   Severity.
			/// </summary>
			ELogMessagesSeverity,

			/// <summary>
			///   Message.
			/// </summary>
			ELogMessagesMessage,

			/// <summary>
			///   Slave.
			/// </summary>
			ELogMessagesSlave,

			/// <summary>
			///   Trigger.
			/// </summary>
			ETriggers,

			/// <summary>
			///   Name.
			/// </summary>
			ETriggersName,

			/// <summary>
			///   Count.
			/// </summary>
			ETriggersCount,

			/// <summary>
			///   Last occurrence.
			/// </summary>
			ETriggersTime,


			/// <summary>
			///   Indicator yes.
			/// </summary>
			EOthersYes,

			/// <summary>
			///   Indicator no.
			/// </summary>
			EOthersNo,

			/// <summary>
			///   Not available.
			/// </summary>
			EOthersNotAvailable,

			/// <summary>
			///   Texts of the view's statistic translator that this statistic does not produce.
			/// </summary>
			MasterState,
			/// <summary>
			/// DefaultTranslator.GetInternal has no case for this member or any member after it,
			/// nor for EUnknown. Translating any of them through the default translator returns the
			/// generic unknown text.
			/// </summary>
			CyclicState,
			ValidCCnt,
			NorUpdTmpCCnt,
			MapCrossedCCnt,
			ActCCLenUs,
			JobTask1Cnt,
			JobTask4Cnt,
			AdjustedTimeRes1,
			AdjustedTimeRes2,
			MasterDevName,
			MasterVendorId,
			MasterOSRev,
			MasterEniRev,
			MasterVendorId2,
			GenDevSn,
			GenProvServ,
			GenProfServ,
			GenFlags,
			SenderIdIp,
			CurStatus,
			CycCOSthTime,
			FlTax,
			PrevCycTime,
			BusShiftTime,
			EniMapInMas1AddrOffsMax,
			DevChannelNLength,
			DevChannelNCfgDataIn,
			DevChannelNCfgDataOut,
			DevChannelNCfgBitLengthRxBdEntriesTxBdEntriesIrqBytesIrq,
			DevChannelNCfgDpmRxDescAddrDpmRxDataAddrDpmRxDataOffsetDpmTxDescAddrDpmTxDataAddrDpmTxDataOffset,
			DevChannelNCntRxErrCntIDataErrCntITxErrCntIOlRxErrCntOOlErrCntO,
			DevChannelNCntRxFrameErrCntIUTxFrameUnderrCntOIrqRetardedCntRxRxErrorCntRxTxErrorCntT,
			DevChannelNCntRxNoSpaceErrCntRxRxFIFOFullCntRxRxCRCLengthErrCntRxRxDribbleErrCntRxRxPhyErrCntR,
			ProtVer,
			InData1Xxx,
			InData2Xxx,
			ErrorCountIn,
			OutData1Xxx,
			OutData2Xxx,
			ErrorCountOutXxx,
			EniMapout1AddrOffsMax,
			EniMapout2AddrOffsMax,
			SlaveCount,
			SlvExpEqual,
			SlvEffNumExpNum,
			SlvMapCntMultInMapsOutMaps,
			SlvNrx,
			SlvRxSlaveId,
			SlvNtx,
			SlvSlaveIdx,
			SlvDevName,
			SlvDevSn,
			SlvVendorId,
			SlvProductCode,
			SlvOSType,
			SlvENIType,
			SlvOSRev,
			SlvENIRev,
			SlvMasterDevNr,
			SlvActState,
			SlvRetryCount,
			SlvErrorCnt,
			SlvMasterTimeDiff,
			SlvWDTimeout,
			MastersSigSlot,
			SigslotRes1,
			SigslotRes2,
			SigslotRes3,
			SigslotRes4,
			SigslotRes5,
			ApplCycFaultCnt,
			ApplCycStatusFlags,
			EniMapInMas1SizeDynOffsMax
		}

		/// <summary>
		///   This interface defines the requirements for providing localization for <see cref="EcDeviceDiagStatistic" />.
		/// </summary>
		public interface ITranslator : EcTranslatorManager.ITranslator {
			/// <summary>
			///   Retrieves the localization for <paramref name="msgCode" />.
			/// </summary>
			/// <param name="msgCode">This parameter defines the message which shall be translated.</param>
			/// <param name="args">Additional arguments for formating.</param>
			/// <returns>The message <paramref name="msgCode" /> in the respective language.</returns>
			string Get(EMsgCode msgCode, params object[] args);
		}

		/// <summary>
		///   This class implements the interface <see cref="ITranslator" />.
		/// </summary>
		public class DefaultTranslator : ITranslator {
			#region Implementation of ITranslator

			/// <summary>
			///   Retrieves the localization for <paramref name="code" />.
			/// </summary>
			/// <param name="code">This parameter defines the message which shall be translated.</param>
			/// <param name="args">Additional arguments for formating.</param>
			/// <returns>The message <paramref name="code" /> in the respective language.</returns>
			public string Get(EMsgCode code, params object[] args) {
				// GetInternal supplies a resource string that is then used as a composite format,
				// and args fill its placeholders. ErrorCounterCollector passes a port index, for
				// example 2, so a port text containing a placeholder shows that index.
				// string.Format ignores extra arguments when the text has no placeholder.
				return string.Format(GetInternal(code), args);
			}

			private static string GetInternal(EMsgCode code) {
				// Several codes share one resource string (Device, Name, Value, Time, Code, Count,
				// Yes/No appear in several sections). Editing one resource text therefore changes
				// every table that uses it.
				switch (code) {
					case EMsgCode.EHistory:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticHistory;
					case EMsgCode.EHistoryDevice:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticDevice;
					case EMsgCode.EHistorySeverity:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticSeverity;
					case EMsgCode.EHistoryTime:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticTime;
					case EMsgCode.EHistoryId:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticId;
					case EMsgCode.EHistoryAcknowledge:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticAcknowledge;
					case EMsgCode.EHistoryCode:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticCode;
					case EMsgCode.EHistoryMessage:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticMessage;
					case EMsgCode.EHistoryYes:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticYes;
					case EMsgCode.EHistoryNo:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticNo;
					case EMsgCode.EStateMachine:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticState;
					case EMsgCode.EStateMachineDevice:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticDevice;
					case EMsgCode.EStateMachineCurrent:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticCurrentState;
					case EMsgCode.EStateMachineRequested:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticDevice;
					case EMsgCode.EStateMachineTime:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticTime;
					case EMsgCode.EStateMachineInit:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticInit;
					case EMsgCode.EStateMachineBootstrap:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticBootstrap;
					case EMsgCode.EStateMachinePreop:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticPreOp;
					case EMsgCode.EStateMachineSafeop:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticSafeOp;
					case EMsgCode.EStateMachineOp:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticOp;
					case EMsgCode.EStateMachineUnknown:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticUnknown;
					case EMsgCode.EErrorCounters:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticCounter;
					case EMsgCode.EErrorCountersDevice:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticDevice;
					case EMsgCode.EErrorCountersCategory:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticCategory;
					case EMsgCode.EErrorCountersName:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticName;
					case EMsgCode.EErrorCountersValue:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticValue;
					case EMsgCode.EErrorCountersCommonErrorCounter:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticCommonErrorCounter;
					case EMsgCode.EErrorCountersProcUnitErrCntr:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticProcessingUnitErrorCounter;
					case EMsgCode.EErrorCountersPdiErrorCntr:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticPdiErrorCounter;
					case EMsgCode.EErrorCountersPort:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticPort;
					case EMsgCode.EErrorCountersPortInvalidFrameCntr:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticInvalidFrames;
					case EMsgCode.EErrorCountersPortRxErrCntr:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticRax;
					case EMsgCode.EErrorCountersPortLostLinkCntr:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticLostLinks;
					case EMsgCode.EErrorCountersPortFwdRxErrCntr:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticForwardRax;
					case EMsgCode.ENotifications:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticNotifications;
					case EMsgCode.ENotificationsName:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticName;
					case EMsgCode.ENotificationsCode:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticCode;
					case EMsgCode.ENotificationsCount:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticCount;
					case EMsgCode.EPerformance:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticPerformance;
					case EMsgCode.EPerformanceName:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticName;
					case EMsgCode.EPerformanceMin:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticMinimum;
					case EMsgCode.EPerformanceAvg:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticAverage;
					case EMsgCode.EPerformanceMax:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticMaximum;
					case EMsgCode.EMeasurement:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticMeasurement;
					case EMsgCode.EMeasurementName:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticName;
					case EMsgCode.EMeasurementValue:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticValue;
					case EMsgCode.EMeasurementStartTime:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticStart;
					case EMsgCode.EMeasurementEndTime:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticEnd;
					case EMsgCode.EMeasurementDuration:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticDuration;
					case EMsgCode.EGeneral:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticGeneral;
					case EMsgCode.EGeneralCategory:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticCategory;
					case EMsgCode.EGeneralName:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticName;
					case EMsgCode.EGeneralValue:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticValue;
					case EMsgCode.EGeneralInformation:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticInformation;
					case EMsgCode.EGeneralInformationMasterVersion:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticVersion;
					case EMsgCode.EGeneralInformationCycleTime:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticCycleTime;
					case EMsgCode.EGeneralInformationNumOfBusSlaves:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticDevices;
					case EMsgCode.EGeneralInformationNumOfCfgSlaves:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticConfiguration;
					case EMsgCode.EGeneralInformationNumOfDcSlaves:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticDistributedClocks;
					case EMsgCode.EGeneralInformationDcInSync:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticSynchronized;
					case EMsgCode.EGeneralInformationTopologyOk:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticTopology;
					case EMsgCode.EGeneralInformationLinkConnected:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticLinkConnected;
					case EMsgCode.EGeneralInformationSlavesInMasterState:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticSlavesInMasterState;
					case EMsgCode.EGeneralFrameCounter:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticFrames;
					case EMsgCode.EGeneralFrameCounterSentFrames:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticSent;
					case EMsgCode.EGeneralFrameCounterLostFrames:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticLost;
					case EMsgCode.EGeneralFrameCounterCyclicFrames:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticCyclic;
					case EMsgCode.EGeneralFrameCounterAcyclicFrames:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticAcyclic;
					case EMsgCode.EGeneralMemoryUsage:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticMemoryUsage;
					case EMsgCode.EGeneralMemoryUsageCurrent:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticCurrent;
					case EMsgCode.EGeneralMemoryUsageMax:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticMax;
					case EMsgCode.ELogMessages:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticLog;
					case EMsgCode.ECoeLogMessages:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticCoeLog;
					case EMsgCode.ELogMessagesTime:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticTime;
					case EMsgCode.ELogMessagesSeverity:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticSeverity;
					case EMsgCode.ELogMessagesMessage:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticMessage;
					case EMsgCode.ELogMessagesSlave:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticSlave;
					case EMsgCode.ETriggers:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticTrigger;
					case EMsgCode.ETriggersName:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticName;
					case EMsgCode.ETriggersCount:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticCount;
					case EMsgCode.ETriggersTime:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticTime;
					case EMsgCode.EOthersYes:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticYes;
					case EMsgCode.EOthersNo:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticNo;
					case EMsgCode.EOthersNotAvailable:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticNotAvailable;
					// Reached by EUnknown and by every member that has no case above.
					default:
						return AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticUnknown;
				}
			}

			#endregion
		}

		/// <summary>
		///   The default translators English instance.
		/// </summary>
		public static readonly ITranslator DefaultTranslatorInstance = new DefaultTranslator();

		#region Statistic Classes

		/// <summary>
		///   Base class for statistic data.
		/// </summary>
		public class StatisticData {
		}

		/// <summary>
		///   Class for statistic data that is row based.
		/// </summary>
		public class CsvTable : StatisticData {
			/// <summary>
			///   Header.
			/// </summary>
			public string[] Header { get; set; }

			/// <summary>
			///   Preferred header width.
			/// </summary>
			public int[] PreferredHeaderWidth { get; set; }

			/// <summary>
			///   Data.
			/// </summary>
			public string[][] Rows { get; set; }
		}

		/// <summary>
		///   Statistic.
		/// </summary>
		public class Statistic {
			/// <summary>
			///   Type of the statistic data.
			/// </summary>
			public string Name { get; set; }

			/// <summary>
			///   The statistic data.
			/// </summary>
			public StatisticData Data { get; set; }
		}

		/// <summary>
		///   Report.
		/// </summary>
		public class Report {
			/// <summary>
			///   Creation of the diagnostic info.
			/// </summary>
			public DateTime CreationDate { get; set; }

			/// <summary>
			///   Statistic for the diagnostic info.
			/// </summary>
			public Statistic[] Statistics { get; set; }
		}

		/// <summary>
		///   Additional diag infos.
		/// </summary>
		public class ReportInfo {
			/// <summary>
			/// User name.
			/// </summary>
			public string UserName { get; set; }

			/// <summary>
			/// Company name.
			/// </summary>
			public string CompanyName { get; set; }

			/// <summary>
			/// Location.
			/// </summary>
			public string Location { get; set; }

			/// <summary>
			/// Comment.
			/// </summary>
			public string Comments { get; set; }
		}

		/// <summary>
		///   Interface that all generators must implement for generating channel statistic.
		/// </summary>
		private interface IStatisticCollector {
			/// <summary>
			///   Update the statistic
			/// </summary>
			/// <param name="statistics">the list of available <see cref="Statistic" /> </param>
			/// <returns>True if the update has been successful, false if the update was interrupted or fails.</returns>
			bool Collect(List<Statistic> statistics);

			/// <summary>
			///   Sets the translator interface.
			/// </summary>
			/// <param name="translator">The translator.</param>
			void SetTranslator(ITranslator translator);
		}

		/// <summary>
		///   Base clas for all statistic generator
		/// </summary>
		private class TranslatingCollectorBase {
			/// <summary>
			/// Null until SetTranslator runs. Generate sets it before every Collect.
			/// </summary>
			private ITranslator m_translator;

			/// <summary>
			/// Derived collectors list IStatisticCollector but do not declare SetTranslator
			/// themselves. This inherited public method is what satisfies that interface member for
			/// all of them.
			/// </summary>
			public void SetTranslator(ITranslator translator) {
				m_translator = translator;
			}

			/// <summary>
			/// With no translator set, this returns the generic unknown text instead of throwing,
			/// so a collector still yields rows, just with placeholder labels.
			/// </summary>
			protected string Translate(EMsgCode msgCode, params object[] args) {
				if (m_translator != null) {
					return m_translator.Get(msgCode, args);
				}
				return AppStrings.ResourceStrings.InfoUnknown;
			}
		}

		#endregion

		#region Generator definition

		/// <summary>
		/// Receives every core log message routed through OnLog, whether or not capture is active.
		/// </summary>
		private interface ILogSink {
			void AddLogEntry(SeldaLorCode code, params object[] args);
		}

		/// <summary>
		/// Adds a capture window to ILogSink. The entries a collector keeps depend on StartCapture
		/// and StopCapture calls made through OnLogNotification.
		/// </summary>
		private interface ILogCaptureToggle : ILogSink {
			void StartCapture();
			void StopCapture();
		}

		/// <summary>
		/// CoE counterpart of ILogCaptureToggle, driven only by OnLogCoeNotification.
		/// </summary>
		private interface ICoeLogCaptureToggle : ILogSink {
			void StartCoeCapture();
			void StopCoeCapture();
		}

		/// <summary>
		/// Fed by OnNotification with the raw notification code and its display name.
		/// </summary>
		private interface INotificationSink {
			void RecordNotification(uint notifyCode, string notifyString);
		}

		/// <summary>
		/// Fed by OnProcessVariableTriggerEvent with the trigger id, its name and the time it was
		/// reported.
		/// </summary>
		private interface ITriggerSink {
			void RecordTrigger(int triggerId, string triggerName, DateTime timeStamp);
		}

		#endregion

		#region Generator implementation

		/// <summary>
		/// Reports a two-column table of start, end and duration. The start is fixed once, when
		/// this object is constructed.
		/// </summary>
		private class MeasurementCollector : TranslatingCollectorBase, IStatisticCollector {
			/// <summary>
			/// Set once in the constructor. It is never reset, so the duration keeps growing across
			/// repeated Generate calls.
			/// </summary>
			private readonly DateTime m_start;

			public MeasurementCollector() {
				m_start = DateTime.Now;
			}

			public bool Collect(List<Statistic> statistics) {
				var data = new List<string[]>();

				// The end time is taken at every Collect. Example: constructed at 10:00:00 and
				// collected at 10:05:30, the duration is 00:05:30 before formatting.
				DateTime endTime = DateTime.Now; 
				TimeSpan duration = endTime - m_start;

				data.Add(new[] { Translate(EMsgCode.EMeasurementStartTime), m_start.ToString() });
				data.Add(new[] { Translate(EMsgCode.EMeasurementEndTime), endTime.ToString() });
				// The text form of the duration comes from a resource format string, so its layout
				// can be changed without touching this code.
				data.Add(new[] { Translate(EMsgCode.EMeasurementDuration), duration.ToString(AppStrings.ResourceStrings.MsgDiagStatisticDurationFormat) });

				if (data.Count == 0) {
					return true;
				}

				statistics.Add(
					new Statistic {
						Name = Translate(EMsgCode.EMeasurement),
						Data = new CsvTable {
							Header = new[] { Translate(EMsgCode.EMeasurementName), Translate(EMsgCode.EMeasurementValue) },
							Rows = data.ToArray()
						}
					});
				return true;
			}
		}

		/// <summary>
		/// Builds a three-column category/name/value table from two independent sources, master
		/// info and memory usage. Either source can be missing on its own.
		/// </summary>
		private class GeneralInfoCollector : TranslatingCollectorBase, IStatisticCollector {
			private readonly EcDevice m_device;

			public GeneralInfoCollector(EcDevice device) {
				m_device = device;
			}

			public bool Collect(List<Statistic> statistics) {
				var data = new List<string[]>();

				MasterInfo info;
				// If ReadMasterInfo fails, the whole master block is skipped: version, cycle time,
				// slave counts, yes/no flags and frame counters. Only memory rows can then appear.
				if (m_device.ReadMasterInfo(out info)) {
					// The version row is left out for a mailbox gateway master, and also when no
					// version string is known.
					if (!m_device.IsMailboxGatewayMaster()) {
						if (m_device.MasterVersion != null) {
							data.Add(new[] { Translate(EMsgCode.EGeneralInformation), Translate(EMsgCode.EGeneralInformationMasterVersion), m_device.MasterVersion });
						}
					}
					data.Add(new[] { Translate(EMsgCode.EGeneralInformation), Translate(EMsgCode.EGeneralInformationCycleTime), info.CycleTime.ToString() });
					data.Add(new[] { Translate(EMsgCode.EGeneralInformation), Translate(EMsgCode.EGeneralInformationNumOfBusSlaves), info.NumOfBusSlaves.ToString() });
					data.Add(new[] { Translate(EMsgCode.EGeneralInformation), Translate(EMsgCode.EGeneralInformationNumOfCfgSlaves), info.NumOfCfgSlaves.ToString() });
					data.Add(new[] { Translate(EMsgCode.EGeneralInformation), Translate(EMsgCode.EGeneralInformationNumOfDcSlaves), info.NumOfDcSlaves.ToString() });
					// Boolean fields are shown as the translated EOthersYes or EOthersNo text
					// rather than as True or False.
					data.Add(new[] { Translate(EMsgCode.EGeneralInformation), Translate(EMsgCode.EGeneralInformationDcInSync), info.DcInSync ? Translate(EMsgCode.EOthersYes) : Translate(EMsgCode.EOthersNo) });
					data.Add(new[] { Translate(EMsgCode.EGeneralInformation), Translate(EMsgCode.EGeneralInformationTopologyOk), info.TopologyOk ? Translate(EMsgCode.EOthersYes) : Translate(EMsgCode.EOthersNo) });
					data.Add(new[] { Translate(EMsgCode.EGeneralInformation), Translate(EMsgCode.EGeneralInformationLinkConnected), info.LinkConnected ? Translate(EMsgCode.EOthersYes) : Translate(EMsgCode.EOthersNo) });
					data.Add(new[] { Translate(EMsgCode.EGeneralInformation), Translate(EMsgCode.EGeneralInformationSlavesInMasterState), info.SlavesInMasterState ? Translate(EMsgCode.EOthersYes) : Translate(EMsgCode.EOthersNo) });
					// Frame counters form their own category, so they group apart from the general
					// information rows in the category column.
					data.Add(new[] { Translate(EMsgCode.EGeneralFrameCounter), Translate(EMsgCode.EGeneralFrameCounterSentFrames), info.NumOfTxFrames.ToString() });
					data.Add(new[] { Translate(EMsgCode.EGeneralFrameCounter), Translate(EMsgCode.EGeneralFrameCounterLostFrames), info.NumOfLostFrames.ToString() });
					data.Add(new[] { Translate(EMsgCode.EGeneralFrameCounter), Translate(EMsgCode.EGeneralFrameCounterCyclicFrames), info.NumOfCyclicFrames.ToString() });
					data.Add(new[] { Translate(EMsgCode.EGeneralFrameCounter), Translate(EMsgCode.EGeneralFrameCounterAcyclicFrames), info.NumOfAcyclicFrames.ToString() });
				}

				uint currentUsage;
				uint maxUsage;
				// Both values are integer-divided by 1000 and the remainder is dropped. Example:
				// 2,345,678 becomes 2345, and any value under 1000 becomes 0.
				if (m_device.GetMemoryUsage(out currentUsage, out maxUsage))
				{
				    data.Add(new[] { Translate(EMsgCode.EGeneralMemoryUsage), Translate(EMsgCode.EGeneralMemoryUsageCurrent), (currentUsage / 1000).ToString() });
                    data.Add(new[] { Translate(EMsgCode.EGeneralMemoryUsage), Translate(EMsgCode.EGeneralMemoryUsageMax), (maxUsage / 1000).ToString() });
				}

				// When neither source is available, no table is added, and the collector still
				// reports success so report generation continues.
				if (data.Count == 0) {
					return true;
				}

				statistics.Add(
					new Statistic {
						Name = Translate(EMsgCode.EGeneral),
						Data = new CsvTable {
							Header = new[] { Translate(EMsgCode.EGeneralCategory), Translate(EMsgCode.EGeneralName), Translate(EMsgCode.EGeneralValue) },
							Rows = data.ToArray()
						}
					});
				return true;
			}
		}

		/// <summary>
		/// Reports min, average and max per master job. It runs only on real masters that are new
		/// enough and outside inspector handling.
		/// </summary>
		private class PerformanceCollector : TranslatingCollectorBase, IStatisticCollector {
			private readonly EcDevice m_device;

			public PerformanceCollector(EcDevice device) {
				m_device = device;
			}

			public bool Collect(List<Statistic> statistics) {
				// Returns success without a table for standalone or linked simulator units, RAS
				// simulators, master versions below the resource-defined minimum, and whenever
				// inspector handling is active.
				if (m_device.IsStandaloneSimulatorUnit
                    || m_device.IsLinkedSimulatorUnit
                    || m_device.IsSimulatorRas()
                    || m_device.IsMasterVersionSmaller(AppStrings.ResourceStrings.MasterVersionRcvPerformanceInfo, true)
                    || EcEniEngineDefaults.ActivateInspectorHandling) {
					return true;
				}

				// A failed UpdatePerfInfo also gives success without a table, so a performance
				// read error never cancels the report.
				EcDeviceDiagPerformance dev = EcDeviceDiagPerformance.Create(m_device);
				if (!dev.UpdatePerfInfo()) {
					return true;
				}

				var data = new List<string[]>();

				// One row per master job, with each value formatted by the same resource format.
				// There is no empty check here, so a master with no jobs still produces a table
				// with only headers.
				foreach (EcDeviceDiagPerformance.MasterJob taskInfo in dev.MasterJobs) {
					data.Add(new[] { taskInfo.Name, taskInfo.MinValue.ToString(AppStrings.ResourceStrings.MsgDiagStatisticPerformanceFormat), taskInfo.AvgValue.ToString(AppStrings.ResourceStrings.MsgDiagStatisticPerformanceFormat), taskInfo.MaxValue.ToString(AppStrings.ResourceStrings.MsgDiagStatisticPerformanceFormat) });
				}

				// PreferredHeaderWidth pairs with Header by position: the name column gets 0 and
				// each of the three value columns gets 60.
				statistics.Add(
					new Statistic {
						Name = Translate(EMsgCode.EPerformance),
						Data = new CsvTable {
							Header = new[] {
								Translate(EMsgCode.EPerformanceName),
								Translate(EMsgCode.EPerformanceMin),
								Translate(EMsgCode.EPerformanceAvg),
								Translate(EMsgCode.EPerformanceMax)
							},
							PreferredHeaderWidth = new[] { 0, 60, 60, 60 },
							Rows = data.ToArray()
						}
					});
				return true;
			}
		}

		/// <summary>
		/// Collects diagnostic history entries, first from the master and then from each
		/// CoE-capable slave, into one seven-column table.
		/// </summary>
		private class SlaveHistoryCollector : TranslatingCollectorBase, IStatisticCollector {
			private readonly EcDevice m_device;

			public SlaveHistoryCollector(EcDevice device) {
				m_device = device;
			}

			public bool Collect(List<Statistic> statistics) {
				// Under inspector handling, no history table is produced at all.
				if (EcEniEngineDefaults.ActivateInspectorHandling) {
					return true;
				}
				var data = new List<string[]>();
				// The master's own history is read only when its version is not below the
				// resource-defined minimum. Its rows come first and are labeled with the device
				// name.
				if (!m_device.IsMasterVersionSmaller(AppStrings.ResourceStrings.MasterVersionMasterDiagHist, true)) {
					EcSlaveDiagHistory masterDiagHistory = EcSlaveDiagHistory.Create(m_device);
					// A false from AddHistory ends Collect with false, which makes Generate return
					// null.
					if (!AddHistory(masterDiagHistory, m_device.Name, data)) {
						return false;
					}
				}

				// Only slaves whose ENI data supports CoE are read. Their rows follow the
				// master's, in Slaves order.
				foreach (EcSlave slave in m_device.Slaves) {
					if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoe)) {
						EcSlaveDiagHistory diagHistory = EcSlaveDiagHistory.Create(slave);
						if (!AddHistory(diagHistory, slave.Name, data)) {
							return false;
						}
					}
				}

				// No readable entries means no table, and still success.
				if (data.Count == 0) {
					return true;
				}

				// The widths pair by position with the seven headers. The message column gets the
				// widest preferred width, 200.
				statistics.Add(
					new Statistic {
						Name = Translate(EMsgCode.EHistory),
						Data = new CsvTable {
							Header = new[] {
								Translate(EMsgCode.EHistoryDevice),
								Translate(EMsgCode.EHistorySeverity),
								Translate(EMsgCode.EHistoryTime),
								Translate(EMsgCode.EHistoryId),
								Translate(EMsgCode.EHistoryAcknowledge),
								Translate(EMsgCode.EHistoryCode),
								Translate(EMsgCode.EHistoryMessage)
							},
							PreferredHeaderWidth = new[] { 0, 40, 0, 30, 40, 0, 200 },
							Rows = data.ToArray()
						}
					});
				return true;
			}

			/// <summary>
			/// A failed Read is treated as having no entries and returns true, so one unreadable
			/// device does not stop the others. Otherwise every entry becomes one row whose column
			/// order must match the header order in Collect.
			/// </summary>
			private bool AddHistory(EcSlaveDiagHistory diag, string deviceName, List<string[]> data) {
				if (!diag.Read()) {
					return true;
				}

				foreach (EcSlaveDiagHistory.Entry entry in diag.Entries) {
					string entryType;
					// EInfo maps to information and EWarning to warning. Every other type,
					// including any added later, is shown as error.
					if (entry.Type == EcSlaveDiagHistory.EType.EInfo) {
						entryType = AppStrings.ResourceStrings.MsgDiagHistoryInformation;
					} else if (entry.Type == EcSlaveDiagHistory.EType.EWarning) {
						entryType = AppStrings.ResourceStrings.MsgDiagHistoryWarning;
					} else {
						entryType = AppStrings.ResourceStrings.MsgDiagHistoryError;
					}

					// The message id is placed into a resource format string, not printed raw.
					string entryId = string.Format(AppStrings.ResourceStrings.MsgDiagHistoryId, entry.MsgId);
					string entryCode = entry.DiagCode.ToString();
					string entryAcknowledge = entry.Acknowledged ? Translate(EMsgCode.EHistoryYes) : Translate(EMsgCode.EHistoryNo);
					// Stays at the not-available text unless entry.Time is positive.
					string entryTime = Translate(EMsgCode.EOthersNotAvailable);
					string entryMessage = entry.Message;
					if (entry.Time > 0) {
						// entry.Time is divided by 1,000,000, and the cast drops any fraction. The
						// result is added as milliseconds to the fixed base built on the next
						// line. Example: 5,000,000,000 gives 5000 ms, five seconds after the base.
						long unixTimeInMilliseconds = (long) (entry.Time/1000000);

						DateTime dtDateTimeLocal = new DateTime(2000, 1, 1, 0, 0, 0, 0);
						dtDateTimeLocal = dtDateTimeLocal.AddMilliseconds(unixTimeInMilliseconds); 
						// The constructed value has Kind Unspecified, which ToLocalTime treats as
						// UTC, so the shown time is shifted to the machine's local zone.
						var dtConvert = dtDateTimeLocal.ToLocalTime();
						entryTime = dtConvert.ToString();
					}
					
					// Row order: device, severity, time, id, acknowledged, code, message, matching
					// the header built in Collect.
					data.Add(new[] { deviceName, entryType, entryTime, entryId, entryAcknowledge, entryCode, entryMessage });
				}
				return true;
			}
		}

		/// <summary>
		/// Keeps one StateRecord per device name. Records are refreshed on every Collect and on
		/// selected notifications, and each record's timestamp marks when its state pair last
		/// changed.
		/// </summary>
		private class StateMachineCollector : TranslatingCollectorBase, IStatisticCollector, INotificationSink {
			private readonly EcDevice m_device;
			/// <summary>
			/// Records are only ever added, never removed, so a device seen once stays listed with
			/// its last known states.
			/// </summary>
			private readonly List<StateRecord> m_stateMachines;

			public StateMachineCollector(EcDevice device) {
				m_device = device;
				m_stateMachines = new List<StateRecord>();
			}

			public bool Collect(List<Statistic> statistics) {
				var data = new List<string[]>();

				// States are refreshed before listing, so the table is current even if no
				// qualifying notification arrived.
				UpdateStateMachine();

				if (m_stateMachines.Count == 0) {
					return true;
				}

				// One row per record. Both states go through GetMsgIdState and then the
				// translator, so unmapped states show the Unknown text.
				foreach (StateRecord machine in m_stateMachines) {
					data.Add(new[] {
						machine.GetDeviceName(),
						Translate(GetMsgIdState(machine.GetCurrentState())),
						Translate(GetMsgIdState(machine.GetRequestedState())),
						machine.GetTimestamp().ToString()
					});
				}

				statistics.Add(
					new Statistic {
						Name = Translate(EMsgCode.EStateMachine),
						Data = new CsvTable {
							Header = new[] {
								Translate(EMsgCode.EStateMachineDevice),
								Translate(EMsgCode.EStateMachineCurrent),
								Translate(EMsgCode.EStateMachineRequested),
								Translate(EMsgCode.EStateMachineTime)
							},
							Rows = data.ToArray()
						}
					});
				return true;
			}

			/// <summary>
			/// Maps the five named states to their texts. Any other value returns
			/// EStateMachineUnknown.
			/// </summary>
			private static EMsgCode GetMsgIdState(EcEtherCatState state) {
				if (state == EcEtherCatState.EInit) {
					return EMsgCode.EStateMachineInit;
				}
				if (state == EcEtherCatState.EBootstrap) {
					return EMsgCode.EStateMachineBootstrap;
				}
				if (state == EcEtherCatState.EPreop) {
					return EMsgCode.EStateMachinePreop;
				}
				if (state == EcEtherCatState.ESafeop) {
					return EMsgCode.EStateMachineSafeop;
				}
				if (state == EcEtherCatState.EOp) {
					return EMsgCode.EStateMachineOp;
				}
				return EMsgCode.EStateMachineUnknown;
			}

			private void UpdateStateMachine() {
				// The master's state is passed as both the current and the requested state, so its
				// two columns always agree.
				EcEtherCatState requestedState = m_device.GetMasterState();
				AddState(m_device.Name, requestedState, requestedState);

				foreach (EcSlave slave in m_device.Slaves) {
					EcEtherCatState actState;
					EcEtherCatState reqState;
					// A slave whose cached state can't be read is skipped, and any earlier record
					// for it keeps its old values.
					if (slave.GetSlaveStateByAddressFromCache(out actState, out reqState)) {
						AddState(slave.Name, actState, reqState);
					}
				}
			}

			private void AddState(string deviceName, EcEtherCatState actState, EcEtherCatState reqState) {
				// Records are matched by device name, so two devices with the same name share one
				// record. A new record starts with default enum states and a default timestamp,
				// and the comparison below then decides whether the timestamp is set.
				StateRecord stateMachine = m_stateMachines.FirstOrDefault(info => info.GetDeviceName().Equals(deviceName));
				if (stateMachine == null) {
					stateMachine = new StateRecord();
					stateMachine.SetDeviceName(deviceName);
					m_stateMachines.Add(stateMachine);
				}
				// An unchanged pair returns early, so the timestamp keeps the time of the last
				// change rather than the last poll.
				if (stateMachine.GetCurrentState() == actState && stateMachine.GetRequestedState() == reqState) {
					return;
				}
				stateMachine.SetCurrentState(actState);
				stateMachine.SetRequestedState(reqState);
				stateMachine.SetTimestamp(DateTime.Now);
			}

			/// <summary>
			/// Three fixed notification codes cause a full state re-read. This collector ignores
			/// every other code, which NotificationCollector still counts.
			/// </summary>
			public void RecordNotification(uint notifyCode, string notifyString) {
				if (notifyCode == 1u) {
					UpdateStateMachine();
				}
				if (notifyCode == 65551u) {
					UpdateStateMachine();
				}
				if (notifyCode == 65569u) {
					UpdateStateMachine();
				}
			}

			/// <summary>
			/// Mutable holder for one device's latest current and requested states and the time
			/// they last changed.
			/// </summary>
			private class StateRecord {
				private string m_deviceName;
				private EcEtherCatState m_currentState;
				private EcEtherCatState m_requestedState;
				private DateTime m_timestamp;

				public string GetDeviceName() {
					return m_deviceName;
				}

				public void SetDeviceName(string deviceName) {
					m_deviceName = deviceName;
				}

				public EcEtherCatState GetCurrentState() {
					return m_currentState;
				}

				public void SetCurrentState(EcEtherCatState state) {
					m_currentState = state;
				}

				public EcEtherCatState GetRequestedState() {
					return m_requestedState;
				}

				public void SetRequestedState(EcEtherCatState state) {
					m_requestedState = state;
				}

				public DateTime GetTimestamp() {
					return m_timestamp;
				}

				public void SetTimestamp(DateTime timestamp) {
					m_timestamp = timestamp;
				}
			}
		}

		/// <summary>
		/// Lists nonzero slave error counters. Only the common counters and the per-port counters
		/// for ports the slave has are included.
		/// </summary>
		private class ErrorCounterCollector : TranslatingCollectorBase, IStatisticCollector {
			private readonly EcDevice m_device;

			public ErrorCounterCollector(EcDevice device) {
				m_device = device;
			}

			public bool Collect(List<Statistic> statistics) {
				var data = new List<string[]>();

				// Slaves are visited in Slaves order, so rows are grouped per slave.
				foreach (EcSlave slave in m_device.Slaves) {
					AddData(slave, data);
				}

				if (data.Count == 0) {
					return true;
				}

				statistics.Add(
					new Statistic {
						Name = Translate(EMsgCode.EErrorCounters),
						Data = new CsvTable {
							Header = new[] {
								Translate(EMsgCode.EErrorCountersDevice),
								Translate(EMsgCode.EErrorCountersCategory),
								Translate(EMsgCode.EErrorCountersName),
								Translate(EMsgCode.EErrorCountersValue)
							},
							Rows = data.ToArray()
						}
					});
				return true;
			}

			private void AddData(EcSlave slave, List<string[]> data) {
				SlaveErr slaveErr;
				// A slave whose error info can't be read contributes nothing and does not stop the
				// loop.
				if (!slave.GetSlaveErrorInfo(out slaveErr)) {
					return;
				}
				// Zero counters are skipped, so an error-free slave adds no rows, and a bus with
				// no errors yields no table.
				if (slaveErr.ProcUnitErrCntr > 0) {
					data.Add(new[] { slave.Name, Translate(EMsgCode.EErrorCountersCommonErrorCounter), Translate(EMsgCode.EErrorCountersProcUnitErrCntr), slaveErr.ProcUnitErrCntr.ToString() });
				}
				if (slaveErr.PdiErrorCntr > 0) {
					data.Add(new[] { slave.Name, Translate(EMsgCode.EErrorCountersCommonErrorCounter), Translate(EMsgCode.EErrorCountersPdiErrorCntr), slaveErr.PdiErrorCntr.ToString() });
				}
				// Position i in this list and position i in each counter array are read as the
				// same port: index 0 is port A, up to index 3 for port D.
				var portNames = new List<EcSlave.SlavePort.PortName> { EcSlave.SlavePort.PortName.EPortA, EcSlave.SlavePort.PortName.EPortB, EcSlave.SlavePort.PortName.EPortC, EcSlave.SlavePort.PortName.EPortD };
				for (var i = 0; i < 4; i++) {
					// !All(name differs) is true when at least one port has this name, so counters
					// are read only for ports the slave has. Example: a slave with ports A and B
					// is read for i = 0 and 1, and i = 2 and 3 are skipped.
					if (!slave.Ports.All(port => port.Name != portNames[i])) {
						if (slaveErr.InvalidFrameCntr[i] > 0) {
							// The port index is passed as a format argument, so a translated text
							// with a placeholder shows 0 to 3.
							data.Add(new[] { slave.Name, Translate(EMsgCode.EErrorCountersPort, i), Translate(EMsgCode.EErrorCountersPortInvalidFrameCntr, i), slaveErr.InvalidFrameCntr[i].ToString() });
						}
						if (slaveErr.RxErrCntr[i] > 0) {
							data.Add(new[] { slave.Name, Translate(EMsgCode.EErrorCountersPort, i), Translate(EMsgCode.EErrorCountersPortRxErrCntr, i), slaveErr.RxErrCntr[i].ToString() });
						}
						if (slaveErr.LostLinkCntr[i] > 0) {
							data.Add(new[] { slave.Name, Translate(EMsgCode.EErrorCountersPort, i), Translate(EMsgCode.EErrorCountersPortLostLinkCntr, i), slaveErr.LostLinkCntr[i].ToString() });
						}
						if (slaveErr.FwdRxErrCntr[i] > 0) {
							data.Add(new[] { slave.Name, Translate(EMsgCode.EErrorCountersPort, i), Translate(EMsgCode.EErrorCountersPortFwdRxErrCntr, i), slaveErr.FwdRxErrCntr[i].ToString() });
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts how often each notification code arrives and lists the codes with their
		/// first-seen name.
		/// </summary>
		private class NotificationCollector : TranslatingCollectorBase, IStatisticCollector, INotificationSink {
			/// <summary>
			/// Keyed by notification code. Rows come out in the dictionary's enumeration order,
			/// which Dictionary does not define.
			/// </summary>
			private readonly Dictionary<uint, NotificationEntry> m_notificationEntries;

			public NotificationCollector() {
				m_notificationEntries = new Dictionary<uint, NotificationEntry>();
			}

			public bool Collect(List<Statistic> statistics) {
				var data = new List<string[]>();
				// No notifications seen means no table.
				if (m_notificationEntries.Count == 0) {
					return true;
				}
				foreach (KeyValuePair<uint, NotificationEntry> entry in m_notificationEntries) {
					// The code is written as a resource prefix followed by the code formatted with
					// a resource format string.
					data.Add(new[] { entry.Value.GetName(), AppStrings.ResourceStrings.MsgDiagStatisticCodePrefix + entry.Key.ToString(AppStrings.ResourceStrings.MsgDiagStatisticCodeFormat), entry.Value.GetCount().ToString() });
				}

				statistics.Add(
					new Statistic {
						Name = Translate(EMsgCode.ENotifications),
						Data = new CsvTable {
							Header = new[] {
								Translate(EMsgCode.ENotificationsName),
								Translate(EMsgCode.ENotificationsCode),
								Translate(EMsgCode.ENotificationsCount)
							},
							Rows = data.ToArray()
						}
					});
				return true;
			}

			/// <summary>
			/// The first sighting stores the name. Later notifications with the same code only
			/// raise the count and keep that first name. Example: codes 7, 7, 9 give counts 2 and
			/// 1.
			/// </summary>
			public void RecordNotification(uint notifyCode, string notifyString) {
				if (!m_notificationEntries.ContainsKey(notifyCode)) {
					m_notificationEntries.Add(notifyCode, new NotificationEntry(notifyString));
				}
				NotificationEntry entry = m_notificationEntries[notifyCode];
				uint oldCount = entry.GetCount();
				entry.SetCount(oldCount + 1);
			}

			/// <summary>
			/// The count starts at 0 and is raised right after creation, so every stored entry has
			/// a count of at least 1.
			/// </summary>
			private class NotificationEntry {
				private string m_name;
				private uint m_count;

				public NotificationEntry(string name) {
					SetName(name);
				}

				public string GetName() {
					return m_name;
				}

				private void SetName(string name) {
					m_name = name;
				}

				public uint GetCount() {
					return m_count;
				}

				public void SetCount(uint count) {
					m_count = count;
				}
			}
		}

		/// <summary>
		/// Keeps the most recent captured log entries, up to LogCount, and reports them as a
		/// time/severity/message table.
		/// </summary>
		private class LogMessageCollector : TranslatingCollectorBase, IStatisticCollector, ILogCaptureToggle, ILogSink {
			/// <summary>
			/// Upper bound on stored entries. Once it is exceeded, the oldest entry is dropped.
			/// </summary>
			private const int LogCount = 100;
			private readonly List<LogEntry> m_logEntries;
			/// <summary>
			/// False by default, so nothing is stored until StartCapture is called through
			/// OnLogNotification.
			/// </summary>
			private bool m_collectLogEntries;

			public LogMessageCollector() {
				m_logEntries = new List<LogEntry>();
			}

			public bool Collect(List<Statistic> statistics) {
				var data = new List<string[]>();
				if (m_logEntries.Count == 0) {
					return true;
				}

				foreach (LogEntry entry in m_logEntries) {
					string level;
					// Severity comes from numeric code bands: below 200 is debug, 200–299
					// information, 300–399 warning, 400 and up error. Example: 250 is information.
					// AddLogEntry drops codes 1–199 and negative codes, so the debug band can only
					// hold code 0.
					if ((int) entry.GetCode() < 200) {
						level = AppStrings.ResourceStrings.MsgLogLevelDebug;
					} else if ((int) entry.GetCode() < 300) {
						level = AppStrings.ResourceStrings.MsgDiagHistoryInformation;
					} else if ((int) entry.GetCode() < 400) {
						level = AppStrings.ResourceStrings.MsgDiagHistoryWarning;
					} else {
						level = AppStrings.ResourceStrings.MsgDiagHistoryError;
					}
					// The message is the code's name used as a format string, filled with the
					// arguments captured with the entry.
					data.Add(new[] {
						entry.GetTimestamp().ToString(),
						level,
						string.Format(SeldaLorCodeHelper.GetName(entry.GetCode()), entry.GetArguments())
					});
				}

				// The widths pair with time, severity and message; the message column gets 0.
				statistics.Add(
					new Statistic {
						Name = Translate(EMsgCode.ELogMessages),
						Data = new CsvTable {
							Header = new[] {
								Translate(EMsgCode.ELogMessagesTime),
								Translate(EMsgCode.ELogMessagesSeverity),
								Translate(EMsgCode.ELogMessagesMessage)
							},
							PreferredHeaderWidth = new[] { 120, 60, 0 },
							Rows = data.ToArray()
						}
					});
				return true;
			}

			public void StartCapture() {
				m_collectLogEntries = true;
			}

			#region Implementation of ILogSink

			/// <summary>
			/// Entries are stored only while capture is on. Codes 1–199 and any negative code are
			/// dropped; code 0 and codes 200 and up are kept.
			/// </summary>
			public void AddLogEntry(SeldaLorCode code, params object[] args) {
				if (!m_collectLogEntries) {
					return;
				}
				if (((int) code != 0) && ((int) code < 200)) {
					return;
				}
				m_logEntries.Add(new LogEntry(code, args));
				// Keeps the list at no more than LogCount: adding the 101st entry removes the
				// oldest at index 0.
				if (m_logEntries.Count > LogCount) {
					m_logEntries.RemoveAt(0);
				}
			}

			#endregion

			#region Implementation of ILogCaptureToggle

			public void StopCapture() {
				m_collectLogEntries = false;
			}

			#endregion

			#region Nested type: LogEntry

			/// <summary>
			/// One stored log entry. Its timestamp is the time of capture, not the time of Collect.
			/// </summary>
			private class LogEntry {
				private DateTime m_timestamp;
				private SeldaLorCode m_code;
				private object[] m_arguments;

				public LogEntry(SeldaLorCode code, params object[] args) {
					SetTimestamp(DateTime.Now);
					SetCode(code);
					SetArguments(args);
				}

				public DateTime GetTimestamp() {
					return m_timestamp;
				}

				private void SetTimestamp(DateTime timestamp) {
					m_timestamp = timestamp;
				}

				public SeldaLorCode GetCode() {
					return m_code;
				}

				private void SetCode(SeldaLorCode code) {
					m_code = code;
				}

				public object[] GetArguments() {
					return m_arguments;
				}

				private void SetArguments(object[] args) {
					m_arguments = args;
				}
			}

			#endregion
		}

		/// <summary>
		/// Like LogMessageCollector, but with its own CoE capture window, a higher cap and an extra
		/// slave column taken from the first log argument.
		/// </summary>
		private class CoeLogCollector : TranslatingCollectorBase, IStatisticCollector, ICoeLogCaptureToggle, ILogSink {
			/// <summary>
			/// Upper bound for CoE entries. Once it is exceeded, the oldest is dropped.
			/// </summary>
			private const int LogCount = 300;
			private readonly List<CoeLogEntry> m_logEntries;
			private bool m_collectLogEntries;

			public CoeLogCollector() {
				m_logEntries = new List<CoeLogEntry>();
			}

			public bool Collect(List<Statistic> statistics) {
				var data = new List<string[]>();
				if (m_logEntries.Count == 0) {
					return true;
				}

				foreach (CoeLogEntry entry in m_logEntries) {
					string level;
					// Same severity bands as LogMessageCollector; code 0 is the only code in the
					// debug band that AddLogEntry lets through.
					if ((int) entry.GetCode() < 200) {
						level = AppStrings.ResourceStrings.MsgLogLevelDebug;
					} else if ((int) entry.GetCode() < 300) {
						level = AppStrings.ResourceStrings.MsgDiagHistoryInformation;
					} else if ((int) entry.GetCode() < 400) {
						level = AppStrings.ResourceStrings.MsgDiagHistoryWarning;
					} else {
						level = AppStrings.ResourceStrings.MsgDiagHistoryError;
					}
					// The third column is the text taken from args[0] at capture time. The fourth
					// column formats the code's name with all arguments, including that first one.
					data.Add(new[] {
						entry.GetTimestamp().ToString(),
						level,
						entry.GetText(),
						string.Format(SeldaLorCodeHelper.GetName(entry.GetCode()), entry.GetArguments())
					});
				}

				// Reuses the log header texts plus the slave column. The widths pair by position,
				// and the message column gets 0.
				statistics.Add(
					new Statistic {
						Name = Translate(EMsgCode.ECoeLogMessages),
						Data = new CsvTable {
							Header = new[] {
								Translate(EMsgCode.ELogMessagesTime),
								Translate(EMsgCode.ELogMessagesSeverity),
								Translate(EMsgCode.ELogMessagesSlave),
								Translate(EMsgCode.ELogMessagesMessage)
							},
							PreferredHeaderWidth = new[] { 120, 60, 60, 0 },
							Rows = data.ToArray()
						}
					});
				return true;
			}

			public void StartCoeCapture() {
				m_collectLogEntries = true;
			}

			#region Implementation of ILogSink

			/// <summary>
			/// Same capture and code filter as LogMessageCollector. Entries with an empty argument
			/// list are not stored, because the slave column needs args[0].
			/// </summary>
			public void AddLogEntry(SeldaLorCode code, params object[] args) {
				if (!m_collectLogEntries) {
					return;
				}
				if (((int) code != 0) && ((int) code < 200)) {
					return;
				}
				if (args.Length != 0) {
					m_logEntries.Add(new CoeLogEntry(code, args[0].ToString(), args));
				}
				// Runs on every call, even when nothing was added, and keeps the list at no more
				// than LogCount.
				if (m_logEntries.Count > LogCount) {
					m_logEntries.RemoveAt(0);
				}
			}

			#endregion

			#region Implementation of ICoeLogCaptureToggle

			public void StopCoeCapture() {
				m_collectLogEntries = false;
			}

			#endregion

			#region Nested type: CoeLogEntry

			/// <summary>
			/// One stored CoE entry, with its capture time, code, arguments and the slave text
			/// taken from the first argument.
			/// </summary>
			private class CoeLogEntry {
				private DateTime m_timestamp;
				private SeldaLorCode m_code;
				private object[] m_arguments;
				private string m_text;

				public CoeLogEntry(SeldaLorCode code, string text, params object[] args) {
					SetTimestamp(DateTime.Now);
					SetCode(code);
					SetArguments(args);
					SetText(text);
				}

				public DateTime GetTimestamp() {
					return m_timestamp;
				}

				private void SetTimestamp(DateTime timestamp) {
					m_timestamp = timestamp;
				}

				public SeldaLorCode GetCode() {
					return m_code;
				}

				private void SetCode(SeldaLorCode code) {
					m_code = code;
				}

				public object[] GetArguments() {
					return m_arguments;
				}

				private void SetArguments(object[] args) {
					m_arguments = args;
				}

				public string GetText() {
					return m_text;
				}

				private void SetText(string text) {
					m_text = text;
				}
			}

			#endregion
		}

		/// <summary>
		/// Counts trigger events per id and remembers each id's latest name and time. It reports
		/// them only while inspector handling is active.
		/// </summary>
		private class TriggerCollector : TranslatingCollectorBase, IStatisticCollector, ITriggerSink {
			private readonly Dictionary<int, TriggerEntry> m_triggerEntries;

			public TriggerCollector() {
				m_triggerEntries = new Dictionary<int, TriggerEntry>();
			}

			public bool Collect(List<Statistic> statistics) {
				// This collector is the reverse of PerformanceCollector and SlaveHistoryCollector:
				// it reports only when inspector handling is on. RecordTrigger keeps counting in
				// both cases.
				if (!EcEniEngineDefaults.ActivateInspectorHandling) {
					return true;
				}

				var data = new List<string[]>();
				if (m_triggerEntries.Count == 0) {
					return true;
				}
				// One row per trigger id, in the dictionary's enumeration order.
				foreach (KeyValuePair<int, TriggerEntry> triggerEntry in m_triggerEntries) {
					data.Add(new[] { triggerEntry.Value.GetName(), triggerEntry.Value.GetCount().ToString(), triggerEntry.Value.GetTime().ToString() });
				}

				statistics.Add(
					new Statistic {
						Name = Translate(EMsgCode.ETriggers),
						Data = new CsvTable {
							Header = new[] {
								Translate(EMsgCode.ETriggersName),
								Translate(EMsgCode.ETriggersCount),
								Translate(EMsgCode.ETriggersTime)
							},
							Rows = data.ToArray()
						}
					});
				return true;
			}

			/// <summary>
			/// Name and time are overwritten on every event, so the table shows the latest name and
			/// the last occurrence while the count builds up. Example: id 3 reported at t1 and
			/// again at t2 gives count 2 and time t2.
			/// </summary>
			public void RecordTrigger(int triggerId, string triggerName, DateTime timeStamp) {
				if (!m_triggerEntries.ContainsKey(triggerId)) {
					m_triggerEntries.Add(triggerId, new TriggerEntry());
				}
				m_triggerEntries[triggerId].SetName(triggerName);
				m_triggerEntries[triggerId].SetTime(timeStamp);
				TriggerEntry entry = m_triggerEntries[triggerId];
				uint oldCount = entry.GetCount();
				entry.SetCount(oldCount + 1);
			}

			/// <summary>
			/// The count starts at 0 and is raised right after creation, so every listed trigger
			/// has a count of at least 1.
			/// </summary>
			private class TriggerEntry {
				private string m_name;
				private DateTime m_time;
				private uint m_count;

				public string GetName() {
					return m_name;
				}

				public void SetName(string name) {
					m_name = name;
				}

				public DateTime GetTime() {
					return m_time;
				}

				public void SetTime(DateTime time) {
					m_time = time;
				}

				public uint GetCount() {
					return m_count;
				}

				public void SetCount(uint count) {
					m_count = count;
				}
			}
		}

		#endregion

		/// <summary>
		/// Adds additional statistic info to an existing report.
		/// </summary>
		/// <param name="report">The report.</param>
		/// <param name="info">The addtional info.</param>
		/// <returns>The extended report.</returns>
		public static Report AddInfoToReport(Report report, ReportInfo info) {
			// Copies the existing statistics into a new list, so the caller's report is not
			// modified. report.Statistics must be non-null, because ToList throws on a null
			// source.
			List<Statistic> statistics = report.Statistics.ToList();
			var data = new List<string[]>();
			// Null or empty fields are left out. The summary table is still added when all four
			// are empty, and it then has no rows.
			if (!String.IsNullOrEmpty(info.UserName)) {
				data.Add(new[] { AppStrings.ResourceStrings.MsgDiagStatisticSummaryUser, info.UserName });
			}
			if (!String.IsNullOrEmpty(info.CompanyName)) {
				data.Add(new[] { AppStrings.ResourceStrings.MsgDiagStatisticSummaryCompany, info.CompanyName });
			}
			if (!String.IsNullOrEmpty(info.Location)) {
				data.Add(new[] { AppStrings.ResourceStrings.MsgDiagStatisticSummaryLocation, info.Location });
			}
			if (!String.IsNullOrEmpty(info.Comments)) {
				data.Add(new[] { AppStrings.ResourceStrings.MsgDiagStatisticSummaryComments, info.Comments });
			}
			// The summary is added last, after all collector tables. Its labels come directly from
			// resource strings rather than through a translator.
			statistics.Add(
				new Statistic {
					Name = AppStrings.ResourceStrings.MsgDiagStatisticSummary,
					Data = new CsvTable {
						Header = new[] { AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticName, AppStrings.ResourceStrings.MsgEcDeviceDiagStatisticValue },
						Rows = data.ToArray()
					}
				});
			// A new Report keeps the original CreationDate, so the summary does not change when
			// the report counts as created.
			report = new Report() {
				CreationDate = report.CreationDate,
				Statistics = statistics.ToArray()
			};
			return report;
		}
	}
}
