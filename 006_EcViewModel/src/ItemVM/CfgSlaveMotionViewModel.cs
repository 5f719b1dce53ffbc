/*
 * Exposes a slave's motion settings for two axes as bindable properties, reading every value from
 * Slave.MotionData.Settings on each get instead of keeping a copy in this class. Each setter
 * returns early when the value is unchanged; otherwise it stores the value in the shared settings
 * object, passes that whole object to MotionData.Write, and then raises a change notification for
 * that property. The only state kept here is the slave view model and a pending-refresh flag. A
 * motion-tab-changed notification calls Update at once if this view model is the main dialog's
 * active view; otherwise it sets the flag, and the next OnActivation clears it and calls Update.
 */
using System;
using System.Windows;
using SeldaLor;
using EcViewModel.TreeVM;
using EcResources.Logger;
using Logger = EcResources.Logger;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// View model for the motion settings of one slave, built on ViewModelBase so the framework can
    /// call OnActivation, OnRefresh and OnGenericDeviceNotification on it.
    /// </summary>
    public class CfgSlaveMotionViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// Source of both the Slave whose settings are shown and the MainDialogVm used to decide
        /// whether this view is active; being readonly, it can only be assigned in the constructor.
        /// </summary>
        private readonly SlaveViewModel _slaveVm;
        /// <summary>
        /// Records that a motion tab change arrived while this view was not active, so the update
        /// is deferred until OnActivation instead of being lost.
        /// </summary>
        private bool _isRefreshPending;

        #endregion

        #region Constructors

        public CfgSlaveMotionViewModel(SlaveViewModel slaveVm)
        {
            // The early return is taken when AssertArgument returns true, and in that case
            // _slaveVm is never assigned; it is assigned only when the call returns false.
            if (Logger.InternalError.AssertArgument(slaveVm != null, "CfgSlaveMotionViewModel: slaveVm is null")) return;

            _slaveVm = slaveVm;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Re-evaluated on every access rather than cached, so every property below goes through
        /// whatever Slave the slave view model currently holds.
        /// </summary>
        public EcSlave Slave { get { return _slaveVm.Slave; } }

        /// <summary>
        /// Every settings property below follows this pattern: compare, store, write the whole
        /// settings object, then notify. The equality check stops a binding that echoes back the
        /// same value from causing another write and another notification.
        /// </summary>
        public bool Axis1Active
        {
            get { return this.Slave.MotionData.Settings.Axis1Active; }
            set
            {
                if (this.Slave.MotionData.Settings.Axis1Active == value) return;
                this.Slave.MotionData.Settings.Axis1Active = value;
                // The entire Settings object is passed, not just the changed field, so one edit
                // sends all the current motion values together. Writing before OnPropertyChanged
                // means any listener that reads the property back in its handler sees the stored
                // value.
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("Axis1Active");
            }
        }
        /// <summary>
        /// Same pattern as Axis1Active, for the second axis flag; the two flags are independent
        /// fields, and changing one does not touch the other.
        /// </summary>
        public bool Axis2Active
        {
            get { return this.Slave.MotionData.Settings.Axis2Active; }
            set
            {
                if (this.Slave.MotionData.Settings.Axis2Active == value) return;
                this.Slave.MotionData.Settings.Axis2Active = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("Axis2Active");
            }
        }
        /// <summary>
        /// The numbered properties come in pairs whose suffix 1 or 2 selects a separate field in
        /// Settings. The values are UInt32 and are not range-checked here, so any value the binding
        /// converts is stored and written as is.
        /// </summary>
        public UInt32 OpMode1
        {
            get { return this.Slave.MotionData.Settings.OpMode1; }
            set
            {
                if (this.Slave.MotionData.Settings.OpMode1 == value) return;
                this.Slave.MotionData.Settings.OpMode1 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("OpMode1");
            }
        }
        public UInt32 OpMode2
        {
            get { return this.Slave.MotionData.Settings.OpMode2; }
            set
            {
                if (this.Slave.MotionData.Settings.OpMode2 == value) return;
                this.Slave.MotionData.Settings.OpMode2 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("OpMode2");
            }
        }
        /// <summary>
        /// No relationship between Increments1 and IncrementFactor1 is enforced or computed here;
        /// each is stored and written on its own when its own value changes.
        /// </summary>
        public UInt32 Increments1
        {
            get { return this.Slave.MotionData.Settings.Increments1; }
            set
            {
                if (this.Slave.MotionData.Settings.Increments1 == value) return;
                this.Slave.MotionData.Settings.Increments1 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("Increments1");
            }
        }
        public UInt32 Increments2
        {
            get { return this.Slave.MotionData.Settings.Increments2; }
            set
            {
                if (this.Slave.MotionData.Settings.Increments2 == value) return;
                this.Slave.MotionData.Settings.Increments2 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("Increments2");
            }
        }
        /// <summary>
        /// Changing IncrementFactor1 writes only the new factor along with the rest of Settings; no
        /// other property is recalculated or notified, so views showing derived values depend on
        /// the next Update.
        /// </summary>
        public UInt32 IncrementFactor1
        {
            get { return this.Slave.MotionData.Settings.IncrementFactor1; }
            set
            {
                if (this.Slave.MotionData.Settings.IncrementFactor1 == value) return;
                this.Slave.MotionData.Settings.IncrementFactor1 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("IncrementFactor1");
            }
        }
        public UInt32 IncrementFactor2
        {
            get { return this.Slave.MotionData.Settings.IncrementFactor2; }
            set
            {
                if (this.Slave.MotionData.Settings.IncrementFactor2 == value) return;
                this.Slave.MotionData.Settings.IncrementFactor2 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("IncrementFactor2");
            }
        }
        /// <summary>
        /// Each of these object fields has a matching SubIndex property. The two are stored and
        /// written separately, so changing one of a pair sends a write with the other one
        /// unchanged.
        /// </summary>
        public UInt32 Controlword1
        {
            get { return this.Slave.MotionData.Settings.Controlword1; }
            set
            {
                if (this.Slave.MotionData.Settings.Controlword1 == value) return;
                this.Slave.MotionData.Settings.Controlword1 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("Controlword1");
            }
        }
        /// <summary>
        /// Editing the sub-index alone still triggers a full settings write, because the equality
        /// guard compares only this field.
        /// </summary>
        public UInt32 Controlword1SubIndex
        {
            get { return this.Slave.MotionData.Settings.Controlword1SubIndex; }
            set
            {
                if (this.Slave.MotionData.Settings.Controlword1SubIndex == value) return;
                this.Slave.MotionData.Settings.Controlword1SubIndex = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("Controlword1SubIndex");
            }
        }
        public UInt32 Controlword2
        {
            get { return this.Slave.MotionData.Settings.Controlword2; }
            set
            {
                if (this.Slave.MotionData.Settings.Controlword2 == value) return;
                this.Slave.MotionData.Settings.Controlword2 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("Controlword2");
            }
        }
        public UInt32 Controlword2SubIndex
        {
            get { return this.Slave.MotionData.Settings.Controlword2SubIndex; }
            set
            {
                if (this.Slave.MotionData.Settings.Controlword2SubIndex == value) return;
                this.Slave.MotionData.Settings.Controlword2SubIndex = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("Controlword2SubIndex");
            }
        }
        /// <summary>
        /// Statusword, like the other object fields, can be set from the view; the setter treats it
        /// exactly like the Controlword fields.
        /// </summary>
        public UInt32 Statusword1
        {
            get { return this.Slave.MotionData.Settings.Statusword1; }
            set
            {
                if (this.Slave.MotionData.Settings.Statusword1 == value) return;
                this.Slave.MotionData.Settings.Statusword1 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("Statusword1");
            }
        }
        public UInt32 Statusword1SubIndex
        {
            get { return this.Slave.MotionData.Settings.Statusword1SubIndex; }
            set
            {
                if (this.Slave.MotionData.Settings.Statusword1SubIndex == value) return;
                this.Slave.MotionData.Settings.Statusword1SubIndex = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("Statusword1SubIndex");
            }
        }
        public UInt32 Statusword2
        {
            get { return this.Slave.MotionData.Settings.Statusword2; }
            set
            {
                if (this.Slave.MotionData.Settings.Statusword2 == value) return;
                this.Slave.MotionData.Settings.Statusword2 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("Statusword2");
            }
        }
        public UInt32 Statusword2SubIndex
        {
            get { return this.Slave.MotionData.Settings.Statusword2SubIndex; }
            set
            {
                if (this.Slave.MotionData.Settings.Statusword2SubIndex == value) return;
                this.Slave.MotionData.Settings.Statusword2SubIndex = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("Statusword2SubIndex");
            }
        }
        /// <summary>
        /// ActualPos follows the same pair layout as Controlword and Statusword: a main value for
        /// each axis plus its own SubIndex field.
        /// </summary>
        public UInt32 ActualPos1
        {
            get { return this.Slave.MotionData.Settings.ActualPos1; }
            set
            {
                if (this.Slave.MotionData.Settings.ActualPos1 == value) return;
                this.Slave.MotionData.Settings.ActualPos1 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("ActualPos1");
            }
        }
        public UInt32 ActualPos1SubIndex
        {
            get { return this.Slave.MotionData.Settings.ActualPos1SubIndex; }
            set
            {
                if (this.Slave.MotionData.Settings.ActualPos1SubIndex == value) return;
                this.Slave.MotionData.Settings.ActualPos1SubIndex = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("ActualPos1SubIndex");
            }
        }
        public UInt32 ActualPos2
        {
            get { return this.Slave.MotionData.Settings.ActualPos2; }
            set
            {
                if (this.Slave.MotionData.Settings.ActualPos2 == value) return;
                this.Slave.MotionData.Settings.ActualPos2 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("ActualPos2");
            }
        }
        public UInt32 ActualPos2SubIndex
        {
            get { return this.Slave.MotionData.Settings.ActualPos2SubIndex; }
            set
            {
                if (this.Slave.MotionData.Settings.ActualPos2SubIndex == value) return;
                this.Slave.MotionData.Settings.ActualPos2SubIndex = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("ActualPos2SubIndex");
            }
        }
        /// <summary>
        /// TargetPos pairs work the same way as the ActualPos pairs; setting one never changes its
        /// counterpart for the other axis.
        /// </summary>
        public UInt32 TargetPos1
        {
            get { return this.Slave.MotionData.Settings.TargetPos1; }
            set
            {
                if (this.Slave.MotionData.Settings.TargetPos1 == value) return;
                this.Slave.MotionData.Settings.TargetPos1 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("TargetPos1");
            }
        }
        public UInt32 TargetPos1SubIndex
        {
            get { return this.Slave.MotionData.Settings.TargetPos1SubIndex; }
            set
            {
                if (this.Slave.MotionData.Settings.TargetPos1SubIndex == value) return;
                this.Slave.MotionData.Settings.TargetPos1SubIndex = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("TargetPos1SubIndex");
            }
        }
        public UInt32 TargetPos2
        {
            get { return this.Slave.MotionData.Settings.TargetPos2; }
            set
            {
                if (this.Slave.MotionData.Settings.TargetPos2 == value) return;
                this.Slave.MotionData.Settings.TargetPos2 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("TargetPos2");
            }
        }
        public UInt32 TargetPos2SubIndex
        {
            get { return this.Slave.MotionData.Settings.TargetPos2SubIndex; }
            set
            {
                if (this.Slave.MotionData.Settings.TargetPos2SubIndex == value) return;
                this.Slave.MotionData.Settings.TargetPos2SubIndex = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("TargetPos2SubIndex");
            }
        }
        /// <summary>
        /// TargetVel pairs follow the same layout; each change is written as soon as it is set,
        /// with no batching.
        /// </summary>
        public UInt32 TargetVel1
        {
            get { return this.Slave.MotionData.Settings.TargetVel1; }
            set
            {
                if (this.Slave.MotionData.Settings.TargetVel1 == value) return;
                this.Slave.MotionData.Settings.TargetVel1 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("TargetVel1");
            }
        }
        public UInt32 TargetVel1SubIndex
        {
            get { return this.Slave.MotionData.Settings.TargetVel1SubIndex; }
            set
            {
                if (this.Slave.MotionData.Settings.TargetVel1SubIndex == value) return;
                this.Slave.MotionData.Settings.TargetVel1SubIndex = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("TargetVel1SubIndex");
            }
        }
        public UInt32 TargetVel2
        {
            get { return this.Slave.MotionData.Settings.TargetVel2; }
            set
            {
                if (this.Slave.MotionData.Settings.TargetVel2 == value) return;
                this.Slave.MotionData.Settings.TargetVel2 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("TargetVel2");
            }
        }
        public UInt32 TargetVel2SubIndex
        {
            get { return this.Slave.MotionData.Settings.TargetVel2SubIndex; }
            set
            {
                if (this.Slave.MotionData.Settings.TargetVel2SubIndex == value) return;
                this.Slave.MotionData.Settings.TargetVel2SubIndex = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("TargetVel2SubIndex");
            }
        }
        /// <summary>
        /// CoeOpMode is kept apart from OpMode1 and OpMode2; nothing here keeps the two sets of
        /// fields consistent with each other.
        /// </summary>
        public UInt32 CoeOpMode1
        {
            get { return this.Slave.MotionData.Settings.CoeOpMode1; }
            set
            {
                if (this.Slave.MotionData.Settings.CoeOpMode1 == value) return;
                this.Slave.MotionData.Settings.CoeOpMode1 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("CoeOpMode1");
            }
        }
        public UInt32 CoeOpMode1SubIndex
        {
            get { return this.Slave.MotionData.Settings.CoeOpMode1SubIndex; }
            set
            {
                if (this.Slave.MotionData.Settings.CoeOpMode1SubIndex == value) return;
                this.Slave.MotionData.Settings.CoeOpMode1SubIndex = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("CoeOpMode1SubIndex");
            }
        }
        public UInt32 CoeOpMode2
        {
            get { return this.Slave.MotionData.Settings.CoeOpMode2; }
            set
            {
                if (this.Slave.MotionData.Settings.CoeOpMode2 == value) return;
                this.Slave.MotionData.Settings.CoeOpMode2 = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("CoeOpMode2");
            }
        }
        public UInt32 CoeOpMode2SubIndex
        {
            get { return this.Slave.MotionData.Settings.CoeOpMode2SubIndex; }
            set
            {
                if (this.Slave.MotionData.Settings.CoeOpMode2SubIndex == value) return;
                this.Slave.MotionData.Settings.CoeOpMode2SubIndex = value;
                this.Slave.MotionData.Write(Slave.MotionData.Settings, false);
                OnPropertyChanged("CoeOpMode2SubIndex");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs the base activation first, then handles a deferred update only if a motion tab
        /// change was missed while this view was inactive.
        /// </summary>
        public override void OnActivation()
        {
            base.OnActivation();
            if (!_isRefreshPending) return;
            // Clearing the flag before calling Update means one missed notification causes exactly
            // one update, and later activations do nothing until another notification sets the
            // flag again.
            _isRefreshPending = false;

            Update();
        }

        /// <summary>
        /// Calls Update without checking or clearing _isRefreshPending, so if the flag is set, the
        /// next activation will still call Update again.
        /// </summary>
        public override void OnRefresh()
        {
            Update();
        }

        /// <summary>
        /// Only EOnMotionTabChanged is handled; every other code falls through the switch and is
        /// ignored, and data and msg are not used in either case.
        /// </summary>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            switch (code)
            {
                case NotificationCode.EOnMotionTabChanged:
                    {
                        // A null MainDialogVm is treated the same as an inactive view, so the
                        // update is deferred instead of risking a null dereference.
                        if (_slaveVm.MainDialogVm != null && _slaveVm.MainDialogVm.IsActiveView(this))
                        {
                            Update();
                            // The return skips setting the flag, because the update has already
                            // happened; without it, the next activation would update a second
                            // time.
                            return;
                        }
                        // Defers the work until OnActivation. Several notifications before
                        // activation still lead to only one update, because the flag is a bool
                        // rather than a counter.
                        _isRefreshPending = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shared by OnActivation, OnRefresh and the notification handler, so any change to how the
        /// view re-reads its properties needs to be made only here.
        /// </summary>
        private void Update()
        {
            // Raises a single change notification with an empty name instead of naming each
            // property, so the setters above are not involved and no write to MotionData takes
            // place.
            OnPropertyChanged("");
        }

        #endregion
    }
}
