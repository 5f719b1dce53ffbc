using System;
using System.Windows.Threading;

using SeldaLor;
using EcEniEngine;
using EcResources;
using EcViewModel.TreeVM;
using Logger = EcResources.Logger;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// View model for a slave's distributed-clock diagnostics. A scheduler job reads the system
    /// time difference in the background and pushes it to the GUI thread, while the sync values are
    /// read on the GUI thread.
    /// </summary>
    public class DiagSlaveDcViewModel : ViewModelBase
    {
        #region Fields

        private readonly MainDialogViewModel _mainDialogVm;
        private readonly DeviceViewModel _deviceVm;
        private readonly EcSlave _slave;
        private readonly SlaveDcDiagnosis _slaveDcDiag;

        int _systemtimedifference;  // Time delay between line and system
        bool _messagevisible;   // True to show visible message
        private EcScheduler.Job _job;

        #endregion Fields

        #region Properties

        public string SyncPulseActive
        {
            get { return (_slaveDcDiag != null) ? ((_slaveDcDiag.SyncPulseActive) ? LangMan[20017].Text : LangMan[20018].Text) : LangMan[20018].Text; }
        }

        public string DcSync0Period
        {
            get { return (_slaveDcDiag != null) ? _slaveDcDiag.DcSync0Period.ToString() : "0"; }
        }

        public string DcSync1Period
        {
            get { return (_slaveDcDiag != null) ? _slaveDcDiag.DcSync1Period.ToString() : "0"; }
        }

        public string SystemTimeDifference
        {
            get { return _systemtimedifference.ToString(); }
        }

        public System.Windows.Visibility MessageVisible
        {
            get
            {
                return (_messagevisible == false) ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            }
        }

        #endregion Properties

        #region Construction

        public DiagSlaveDcViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, EcSlave slave)
        {
            // Validate arguments
            if (Logger.InternalError.AssertArgument(mainDialogVm != null, "DiagSlaveDcViewModel: mainDialogVm is null.")) return;
            if (Logger.InternalError.AssertArgument(deviceVm != null, "DiagSlaveDcViewModel: deviceVm is null.")) return;
            if (Logger.InternalError.AssertArgument(slave != null, "DiagSlaveDcViewModel: slave is null.")) return;

            // The job handler keeps a reference to this view model, so OnDispose must remove the
            // job or the scheduler keeps running it.
            _job = deviceVm.Scheduler.CreateJob(new JobHandler(this));

            _mainDialogVm = mainDialogVm;
            _deviceVm = deviceVm;
            _slave = slave;

            _slaveDcDiag = new SlaveDcDiagnosis();
            _messagevisible = false;

            // Set the initial values
            Update();
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            if (_job != null)
            {
                _deviceVm.Scheduler.RemoveJob(_job);
                _job = null;
            }
        }

        #endregion Construction

        #region Notifications

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            if (code == NotificationCode.ECyclicSlower)
            {
                // Status notifications are ignored unless this view is active and the master is
                // started, so hidden screens do not poll the slave.
                if (_mainDialogVm.IsActiveView(this))
                {
                    // Update only when started
                    if (_deviceVm.State != EcMasterUnitState.EConnectedAndBusScanned)
                        return;

                    // Update the view only if it is visible
                    Update();

                    // The sleep time is divided by 1000, for example 2500 gives 2 (integer
                    // division). This value tells whether the job counts as stopped and should be
                    // restarted.
                    var sleepTime = _deviceVm.Device.GetSleepTimeInMs(NotificationCode.ECyclicSlower) / 1000;
                    if (_job != null && _deviceVm.Scheduler.IsJobStopped(_job, sleepTime))
                    {
                        _deviceVm.Scheduler.StartJob(_job);
                    }
                }
            }
        }

        #endregion Notifications
        #region Methods

        public void Update()
        {
            // In the lyser and inspector modes the message visibility is never changed, so it
            // stays as set in the constructor, hidden.
            if (ViewModelSettings.UseEcLyserMode == false && ViewModelSettings.UseEcInspectorMode == false )
            {
                // Either show/hide the information about time monitoring
                _messagevisible = !_deviceVm.Device.SettingsData.Settings.SyncWindowMonitoring;
            }

            OnPropertyChanged("MessageVisible");
        }

        #endregion Methods

        /// <summary>
        /// This method is called on a background thread.
        /// It must not access any object's GUI properties.
        /// </summary>
        private static SlaveBusInfo ReadItemsInBackground(DiagSlaveDcViewModel vm)
        {
            SlaveBusInfo slaveBusInfo;

            // Read slave bus info
            if (vm._slave.ReadBusSlaveInfo(vm._slave.Address, out slaveBusInfo) == false)
                    return null;

            return slaveBusInfo;
        }

        /// <summary>
        /// This method is called on the GUI thread.
        /// </summary>
        private void UpdateItemsIfChanged(SlaveBusInfo slaveBusInfo)
        {
            // Read dc diagnostics
            Od0X3000 od0x3000 = _slave.Read0X3000Object();
            if (od0x3000 == null)
                return;

            _slaveDcDiag.SyncPulseActive = od0x3000.SyncPulseActive;
            // Both periods are divided by 1000 with integer division, for example 250000 becomes
            // 250.
            _slaveDcDiag.DcSync0Period = od0x3000.DcSync0Period / 1000;
            _slaveDcDiag.DcSync1Period = od0x3000.DcSync1Period / 1000;
            OnPropertyChanged("SyncPulseActive");
            OnPropertyChanged("DcSync0Period");
            OnPropertyChanged("DcSync1Period");

            int timediff = (int) slaveBusInfo.SystemTimeDifference;  // Time delay
            // The raw value is treated as sign-magnitude, not two's complement. For example
            // 0x80000005 becomes -5, and 0x00000005 stays 5.
            _systemtimedifference = timediff & 0x7fffffff;	// Remove sign bit
            if ((timediff & 0x80000000) != 0)
            {	// Sign bit set, negative value
                _systemtimedifference = -_systemtimedifference;
            }
            OnPropertyChanged("SystemTimeDifference");
        }

        public class SlaveDcDiagnosis
        {
            public bool SyncPulseActive;
            public UInt32 DcSync0Period;
            public UInt32 DcSync1Period;
        }

        private class JobHandler : EcScheduler.IJobHandler
        {
            private readonly DiagSlaveDcViewModel _vm;

            /// <summary>
            /// This field is written on the background thread and read on the GUI thread. It relies
            /// on the scheduler never running the two at the same time.
            /// </summary>
            private SlaveBusInfo _items;

            public JobHandler(DiagSlaveDcViewModel vm)
            {
                _vm = vm;
            }

            /// <summary>
            /// This method is called on a background thread.
            /// It must not access any object's GUI properties,
            /// except if it is called while GUI thread is blocked.
            /// </summary>
            public void OnProcessWithoutGuiAccess()
            {
                _items = ReadItemsInBackground(_vm);
            }

            /// <summary>
            /// This method is called on the GUI thread.
            /// It can assume that the background thread is not running.
            /// </summary>
            public void OnProcessWithGuiAccess()
            {
                // Null means the bus info read failed. The display keeps its previous values.
                if (_items == null)
                    return;

                _vm.UpdateItemsIfChanged(_items);
            }
        }
    }
}
