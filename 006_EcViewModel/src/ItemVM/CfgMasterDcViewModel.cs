/*
 * Binds a master's device-wide distributed-clock settings: continuous run-time measuring,
 * sync-window monitoring, 64-bit system time, the reference-clock choice and external sync. Simple
 * flags read and write Device.SettingsData.Settings directly and save each change by passing the
 * whole settings object to Write. The lists RefClocks, ExternalClocks and SlavesWithActiveDc are
 * rebuilt from Device.Slaves on every read and kept in fields, so code that reads a field must
 * read its list property first. Locally held state is limited to the auto-reference-clock flag, a
 * held reference-clock name and a pending-refresh flag. Update raises a change for every property,
 * and tree or DC-tab notifications trigger it at once when the view is active or defer it to the
 * next activation.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using EcDeviceCfgSettings = SeldaLor.EcDeviceCfgSettings;
using EcEniDevice = EcEniEngine.EcEniDevice;
using EcEmiProperty = SeldaLor.EcEmiProperty;
using EcSlave = SeldaLor.EcSlave;
using EcSlaveCfgPdo = SeldaLor.EcSlaveCfgPdo;
using EcTreeDevice = SeldaLor.EcTreeDevice;

namespace EcViewModel.ItemVM
{
    public class CfgMasterDcViewModel: ViewModelBase
    {
        private readonly TreeVM.DeviceViewModel _deviceVm;

        #region ViewModelStuff
        
        /// <summary>
        /// Refilled by every ExternalClocks read; IsExternalActive indexes into it right after such
        /// a read.
        /// </summary>
        private List<EcSlave> _externalClocks;

        private List<string> _refClocks;
        
        /// <summary>
        /// Display name of the reference clock chosen by hand, or null when none is held; the
        /// getter drops it once no enabled slave carries that name.
        /// </summary>
        private string _selectedRefClock;

        /// <summary>
        /// Refilled by every SlavesWithActiveDc read.
        /// </summary>
        private List<string> _slavesWithActiveDc;

        /// <summary>
        /// Set when a relevant notification arrives while this view is not active; the next
        /// OnActivation consumes it.
        /// </summary>
        private bool _isRefreshPending;

        #endregion ViewModelStuff

        #region Bindings

        /// <summary>
        /// True when the settings hold no manual reference-clock address; it is read from the
        /// settings in the constructor and on deferred activation, and otherwise changes only
        /// through AutoRefClock.
        /// </summary>
        private bool _autoRefClock;

        #endregion Bindings

        public CfgMasterDcViewModel(TreeVM.DeviceViewModel deviceVm)
        {
            // If AssertArgument returns true, the constructor returns early and _deviceVm stays
            // null.
            if (EcResources.Logger.InternalError.AssertArgument(deviceVm != null, "CfgMasterDcViewModel: deviceVm is null"))
            {
                return;
            }

            _deviceVm = deviceVm;

            // only fill the data context at the constructor
            _autoRefClock = !Device.SettingsData.Settings.ManualRefClock.HasValue;
        }

        /// <summary>
        /// Every setting below reads through this property, so it relies on _deviceVm having been
        /// stored by the constructor.
        /// </summary>
        public SeldaLor.EcDevice Device
        {
            get
            {
                return _deviceVm.Device;
            }
        }

        public bool ContinuousRunTimeMeasuring
        {
            get
            {
                return Device.SettingsData.Settings.ContinuousRunTimeMeasuring;
            }

            set
            {
                if (value == Device.SettingsData.Settings.ContinuousRunTimeMeasuring)
                {
                    return;
                }
                
                Device.SettingsData.Settings.ContinuousRunTimeMeasuring = value;
                // Each setter in this class saves this way, passing the whole settings object and
                // false.
                Device.SettingsData.Write(Device.SettingsData.Settings, false);
                OnPropertyChanged("ContinuousRunTimeMeasuring");
            }
        }

        public bool IsContinuousRunTimeMeasuringVisible
        {
            get
            {
                return Device.Emi.DcGrp["ShowContinuousPropagationCompensation"].GetAsBoolean(EcEmiProperty.EObject.EValue);
            }
        }

        public bool SyncWindowMonitoringActive
        {
            get
            {
                return Device.SettingsData.Settings.SyncWindowMonitoring;
            }

            set
            {
                if (value == Device.SettingsData.Settings.SyncWindowMonitoring)
                {
                    return;
                }
                
                Device.SettingsData.Settings.SyncWindowMonitoring = value;
                Device.SettingsData.Write(Device.SettingsData.Settings, false);
                OnPropertyChanged("SyncWindowMonitoringActive");
            }
        }

        public bool IsExternalModeVisible
        {
            get
            {
                return Device.Emi.DcGrp["ShowExternalMode"].GetAsBoolean(EcEmiProperty.EObject.EValue);
            }
        }

        public bool SystemTime64BitActive
        {
            get
            {
                return Device.SettingsData.Settings.SystemTime64Bit;
            }

            set
            {
                if (value == Device.SettingsData.Settings.SystemTime64Bit)
                {
                    return;
                }

                Device.SettingsData.Settings.SystemTime64Bit = value;
                Device.SettingsData.Write(Device.SettingsData.Settings, false);
                OnPropertyChanged("SystemTime64BitActive");
            }
        }

        public bool IsClockAdjustmentVisible
        {
            get
            {
                return Device.Emi.DcGrp["ClockAdjustment"].Visible;
            }
        }

        public bool IsClockAdjustmentEnabled
        {
            get
            {
                // Clock adjustment can be edited only while some slave acts as reference clock and
                // the device's ClockAdjustment DC property is not fixed.
                return (IsDcActivatedBySlave && !Device.Emi.DcGrp["ClockAdjustment"].Fixed);
            }
        }

        public bool IsExternalModeEnabled
        {
            get
            {
                // With no external-clock candidate, external mode cannot be chosen, even when
                // clock adjustment is enabled.
                if (ExternalClocks.Count == 0)
                {
                    return false;
                }

                return (IsDcActivatedBySlave && !Device.Emi.DcGrp["ClockAdjustment"].Fixed);
            }
        }

        /// <summary>
        /// The result depends only on whether the process image reports a reference clock.
        /// </summary>
        public bool IsDcActivatedBySlave
        {
            get
            {
                // when no slave has activated Dc, return false;
                if (Device.ProcessImage.GetReferenceClock() == null)
                {
                    return false;
                }

                return true;
            }
        }

        public List<string> RefClocks
        {
            get
            {
                // The names of enabled slaves are collected in device order; disabled slaves are
                // left out.
                _refClocks = new List<string>();
                foreach (EcSlave slave in Device.Slaves)
                {
                    if (slave.IsDisabled)
                    {
                        continue;
                    }

                    _refClocks.Add(slave.DisplayName);
                }

                return _refClocks;
            }
        }

        public string SelectedRefClock
        {
            get
            {
                // if the selected item is a slave that is not in the device list anymore or is now disabled
                if (_selectedRefClock != null && Device.Slaves.FirstOrDefault(s => s.DisplayName == _selectedRefClock &&
                    !s.IsDisabled) == null)
                {
                    _selectedRefClock = null;
                }

                // Without a held manual choice, this shows the name of the reference clock the
                // process image reports, or null when there is none, without storing it.
                if (_selectedRefClock == null)
                {
                    EcSlave refClock = Device.ProcessImage.GetReferenceClock();
                    if (refClock == null)
                    {
                        return null;
                    }

                    return refClock.DisplayName;
                }

                return _selectedRefClock;
            }

            set
            {
                // The name is stored first; the lookup below takes the first slave with that
                // display name, so duplicate names resolve to the earliest slave.
                _selectedRefClock = value;

                if (value == null)
                {
                    // device will choose automatically
                    Device.SettingsData.Settings.ManualRefClock = null;
                }
                else
                {
                    Device.SettingsData.Settings.ManualRefClock = Device.Slaves.FirstOrDefault(s => s.DisplayName == _selectedRefClock).Address;
                }

                Device.SettingsData.Write(Device.SettingsData.Settings, false);
                OnPropertyChanged("SelectedRefClock");
                // SlavesWithActiveDc includes the selected reference clock, so it has to be read
                // again.
                OnPropertyChanged("SlavesWithActiveDc");
            }
        }

        public bool AutoRefClock
        {
            get
            {
                return _autoRefClock;
            }

            set
            {
                if (value != _autoRefClock)
                {
                    _autoRefClock = value;
                    if (_autoRefClock)
                    {
                        // Clearing the selection sets ManualRefClock to null, which hands the
                        // choice back to the device.
                        SelectedRefClock = null;
                    }
                    else
                    {
                        // Assigns the getter's result back to itself; for example, if the process
                        // image reports slave "Term 2", its address becomes the manual reference
                        // clock, and a null result keeps the setting automatic.
                        SelectedRefClock = SelectedRefClock;
                    }
                    OnPropertyChanged("AutoRefClock");
                    // ManualRefClock is derived from AutoRefClock, so both are announced.
                    OnPropertyChanged("ManualRefClock");
                    OnPropertyChanged("SelectedRefClock");
                }
            }
        }

        public bool ManualRefClock
        {
            get
            {
                return !AutoRefClock;
            }
        }

        public EcDeviceCfgSettings.SettingsDcMode DcMode
        {
            get
            {
                return Device.SettingsData.Settings.DcMode;
            }

            set
            {
                if (Device.SettingsData.Settings.DcMode == value)
                {
                    return;
                }

                Device.SettingsData.Settings.DcMode = value;
                Device.SettingsData.Write(Device.SettingsData.Settings, false);
                OnPropertyChanged("DcMode");
                // The mode decides IsExternalActive and, through it, whether a default external
                // clock gets assigned.
                OnPropertyChanged("IsExternalActive");
                OnPropertyChanged("SelectedExternalClock");
            }
        }

        public bool IsExternalActive
        {
            get
            {
                // Evaluating ExternalClocks fills the cached list that is read below.
                if (Device.SettingsData.Settings.DcMode == EcDeviceCfgSettings.SettingsDcMode.EDcModeExternalSync && ExternalClocks.Count > 0)
                {
                    if (SelectedExternalClock == null)
                    {
                        // If the stored address matches no candidate, the first candidate is
                        // assigned, which writes its address to the settings from inside this
                        // getter.
                        SelectedExternalClock = _externalClocks[0];
                    }

                    return true;
                }

                return false;
            }
        }

        public List<EcSlave> ExternalClocks
        {
            get
            {
                _externalClocks = new List<EcSlave>();

                foreach (EcSlave slave in Device.Slaves)
                {
                    // A slave counts as an external clock if its type equals the first code
                    // exactly, or if its type starts with one of the other two codes, its DC is
                    // active, and an input PDO with a sync manager set carries entry 0x10EC
                    // subindex 17.
                    if (slave.Type.Equals("EL6688"))
                    {
                        _externalClocks.Add(slave);
                    }
                    else if ((slave.Type.StartsWith("EL6692") || slave.Type.StartsWith("EL6695")) && slave.DcData.DcActive)
                    {
                        // check the IX01.17 FromDCTime01 pdo
                        if (slave.PdosData.InputPdos.Where(pdo => pdo.Sm != null && pdo.PdoEntries.Any(entry => entry.Index == 0x10ECu && entry.Subindex == 17)).Any())
                        {
                            _externalClocks.Add(slave);
                        }
                    }
                }

                return _externalClocks;
            }
        }

        public List<string> SlavesWithActiveDc
        {
            get
            {
                // Rebuilt on every read; SelectedRefClock is evaluated again for each slave. For
                // example, slave A with DC active and slave B chosen as reference clock without
                // active DC are both listed.
                _slavesWithActiveDc = new List<string>();
                foreach (EcSlave slave in Device.Slaves)
                {
                    if (slave.IsDisabled)
                    {
                        continue;
                    }

                    // either the slave did activate DC, or it is the reference clock
                    if (slave.EniSlave.DcData.Settings2.DcActive || slave.DisplayName == SelectedRefClock)
                    {
                        _slavesWithActiveDc.Add(slave.DisplayName);
                    }
                }
                return _slavesWithActiveDc;
            }
        }

        public EcSlave SelectedExternalClock
        {
            get
            {
                // Returns null when the stored address matches no current candidate, as after the
                // address has been cleared to 0.
                return ExternalClocks.FirstOrDefault(s => s.Address == Device.SettingsData.Settings.ExternalSyncSlaveAddress);
            }

            set
            {
                // Ignored outside external-sync mode, or when value is already the slave at the
                // stored address, which is searched among all slaves rather than only the
                // candidates.
                if (Device.SettingsData.Settings.DcMode != EcDeviceCfgSettings.SettingsDcMode.EDcModeExternalSync || Device.Slaves.FirstOrDefault(s => s.Address == Device.SettingsData.Settings.ExternalSyncSlaveAddress) == value)
                {
                    return;
                }
                
                if (value == null)
                {
                    // A null selection clears the stored address to 0.
                    Device.SettingsData.Settings.ExternalSyncSlaveAddress = 0;
                    Device.SettingsData.Write(Device.SettingsData.Settings, false);
                    OnPropertyChanged("SelectedExternalClock");
                    return;
                }

                Device.SettingsData.Settings.ExternalSyncSlaveAddress = value.Address;
                Device.SettingsData.Write(Device.SettingsData.Settings, false);
                OnPropertyChanged("SelectedExternalClock");
            }
        }

        #region Overrides

        public override void OnActivation()
        {
            base.OnActivation();

            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                
                // determine the variable again, as the settings may have changed meanwhile
                _autoRefClock = !Device.SettingsData.Settings.ManualRefClock.HasValue;
                // Update runs after the flag is read again, so the full notification already
                // reflects the new value.
                Update();
            }
        }

        public override void OnRefresh()
        {
            Update();
        }

        public override void OnGenericDeviceNotification(SeldaLor.NotificationCode code, object data, string msg)
        {
            if (code == SeldaLor.NotificationCode.EOnUpdateTree || 
                code == SeldaLor.NotificationCode.EOnDcTabChanged)
            {                
                // Updates at once only when the main dialog shows this view; otherwise the work is
                // deferred to the next OnActivation.
                if ((_deviceVm.MainDialogVm != null) && _deviceVm.MainDialogVm.IsActiveView(this))
                {
                    Update();
                }
                else
                {
                    _isRefreshPending = true;
                }
            }
        }
        #endregion Overrides

        private void Update()
        {
            // Every value is computed on read, so announcing all properties makes the bindings
            // read them again, which also rebuilds the lists.
            OnPropertyChanged(string.Empty);
        }
    }
}
