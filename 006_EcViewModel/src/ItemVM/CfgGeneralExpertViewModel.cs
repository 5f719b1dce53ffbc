/*
 * Backs the expert general settings page for one slave, working in two modes chosen by whether a
 * device is passed in. With no device (slave mode), each property setter changes Settings and at
 * once writes it to the slave through UpdateSettings. With a device (master mode), edits only
 * collect in Settings; Apply later copies the groups whose Change flags are set onto every slave
 * of that device, clamping mailbox sizes per slave. Bus-scan and general-tab notifications reload
 * Settings from the slave and refresh every binding. WriteToEeprom works against the last scanned
 * device instead, and the nested classes list the device's visible master parameters for editing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SeldaLor;
using EcEniEngine;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using EcViewModel.TreeVM;
using Microsoft.Win32;

namespace EcViewModel.ItemVM
{
    public class CfgGeneralExpertViewModel : ViewModelBase
    {
        /// <summary>
        /// Fixed display order of the revision-check choices returned by VersionCheckTypes. Each
        /// entry must match a case in VersionCheckType's getter and setter so that a selection
        /// round-trips to a CheckType value. The constants can be used here although they are
        /// declared below, because const fields are compile-time values.
        /// </summary>
        private readonly string[] _versionCheckTypes = new[]
                                                        {
                                                            EqStr,
                                                            EqOrGStr,
                                                            LwEqStr,
                                                            LwEqHwEqOrGStr,
                                                            HwEqStr,
                                                            HwEqLwEqOrGStr
                                                        };

        /// <summary>
        /// Watchdog multiplier used when none is stored: Multiplier returns it for a null value,
        /// and UseMultiplier stores it when switched on.
        /// </summary>
        private const uint DefaultMultiplier = 2498;
        /// <summary>
        /// Divisor that turns a watchdog value into the millisecond text of PdiWatchdogMs and
        /// SmWatchdogMs. With the default multiplier, a value of 1000 gives 1000 * (2498 + 2) /
        /// 25000 = 100.000.
        /// </summary>
        private const double DblMhzMSecDivider = 25000.0;
        /// <summary>
        /// Display strings for the revision-number check types. VersionCheckType maps them one to
        /// one onto EcSlaveCfgSettings.CheckType values, so changing a string also changes what a
        /// bound selection must send back.
        /// </summary>
        private const string EqStr = "==";
        private const string HwEqStr = "HW ==";
        private const string LwEqStr = "LW ==";
        private const string EqOrGStr = ">=";
        private const string LwEqHwEqOrGStr = "LW ==, HW >=";
        private const string HwEqLwEqOrGStr = "HW ==, LW >=";

        /// <summary>
        /// Owning dialog, used as the message-box owner, for the admin-mode test in
        /// IsProcessDataChangeable and for the active-view test in MailboxStateChangeMode.
        /// </summary>
        private readonly MainDialogViewModel _mainDialogVm;

        /// <summary>
        /// Tree item of the device. It gives WriteToEeprom the last-scan connection, and it gives
        /// NoHcGroup and AfterScan the device's groups and scan state.
        /// </summary>
        private readonly DeviceViewModel _deviceVm;

        /// <summary>
        /// Null selects slave mode and non-null selects master mode. IsMasterMode, UpdateSettings,
        /// Apply, SetMailBoxSize and several getters branch on it. It is cleared on dispose.
        /// </summary>
        private EcDevice _device;

        /// <summary>
        /// Slave whose settings this page shows. In master mode its settings are the template that
        /// Apply copies to all slaves of the device.
        /// </summary>
        private EcSlave _slave;

        /// <summary>
        /// Built lazily by MasterProperties, and only in master mode.
        /// </summary>
        private MasterPropertiesViewModel _masterPropertiesVm;

        /// <summary>
        /// Per-group flags that choose which setting groups Apply copies to every slave; any one of
        /// them being true enables the Apply command through CanApply. In master mode they start
        /// false; in slave mode the constructor presets them.
        /// </summary>
        private bool _changeStartupChecking;
        private bool _changeTimeouts;
        private bool _changeProcessData;
        private bool _changeWatchdog;
        private bool _changeMailbox;
        private bool _changeMailBoxSize;
        private bool _changeIdentification;
        private bool _changeProcessDataSyncManagerMode;

        /// <summary>
        /// Constructor
        /// </summary>
        public CfgGeneralExpertViewModel(MainDialogViewModel mainDialogVm, EcDevice device, EcSlave slave, DeviceViewModel deviceVm)
        {
            // Stores the collaborators and loads Settings from the slave. In master mode nothing
            // else happens, so every Change flag stays false until the user selects it.
            _mainDialogVm = mainDialogVm;
            _device = device;
            _slave = slave;
            _deviceVm = deviceVm;
            Settings = _slave.SettingsData;

            // Slave mode presets the flags. The timeouts, startup checks, watchdog, identification
            // and sync-manager-mode groups are set true, while process data, mailbox and mailbox
            // size depend on what this slave supports.
            if (_device == null)
            {
                _changeStartupChecking = true;
                _changeTimeouts = true;
                _changeProcessData = IsProcessDataChangeable();
                _changeWatchdog = true;
                _changeMailbox = slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMailBox);
                // Mailbox size stays false unless the slave has a mailbox and at least one
                // direction's sync manager has differing minimum and maximum sizes. For example,
                // input 64..64 with output 64..512 gives true.
                _changeMailBoxSize = false;
                if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMailBox))
                {
                    _changeMailBoxSize = IsMailBoxSizeChangeable(true) || IsMailBoxSizeChangeable(false);
                }
                _changeIdentification = true;
                _changeProcessDataSyncManagerMode = true;
            }
        }

        /// <summary>
        /// Dispose the view model.
        /// </summary>
        protected override void OnDispose()
        {
            // Drops the device and slave references after the base cleanup. MasterProperties
            // checks IsDisposing, so it returns null rather than building a new view model.
            base.OnDispose();
            _device = null;
            _slave = null;
        }

        #region Notification management

        /// <summary>
        /// Receiver to handle notifications.
        /// </summary>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // Only general-tab changes and finished bus scans are handled. Settings is reloaded
            // from the slave, and in slave mode the process-data flag is evaluated again so it
            // follows the slave's current variables and features. The empty property name tells
            // WPF bindings that every property changed.
            if (code == NotificationCode.EOnGeneralTabChanged || code == NotificationCode.EBusScanFinished)
            {
                Settings = _slave.SettingsData;
                if (_device == null)
                {
                    _changeProcessData = IsProcessDataChangeable();
                }
                OnPropertyChanged("");
            }
        }

        #endregion

        #region Commands

        private RelayCommand _applyCommand;
        /// <summary>
        /// Returns the Apply command.
        /// </summary>
        public ICommand ApplyCommand
        {
            get
            {
                // Created once, on first access. CanApply is the enable condition, so the command
                // is disabled while no Change flag is set.
                return _applyCommand ?? (_applyCommand = new RelayCommand(param => Apply(),
                    param => CanApply));
            }
        }

        private ICommand _writeToEepromCommand;
        /// <summary>
        /// Returns the command that writes the identification value to the EEPROM.
        /// </summary>
        public ICommand WriteToEepromCommand
        {
            get
            {
                // Created once, on first access, with no enable condition, so it can always
                // execute.
                return _writeToEepromCommand ?? (_writeToEepromCommand = new RelayCommand(param => WriteToEeprom()));
            }
        }

        /// <summary>
        /// Working settings that the bound properties read and write. It is assigned from the slave
        /// in the constructor and again on each handled notification.
        /// </summary>
        private EcSlaveCfgSettings Settings { get; set; }

        /// <summary>
        /// True when at least one setting group is selected for copying. In slave mode it is
        /// already true after construction because several flags are preset.
        /// </summary>
        private bool CanApply
        {
            get { return _changeStartupChecking || _changeTimeouts || _changeProcessData || _changeWatchdog || _changeMailbox || _changeMailBoxSize || _changeIdentification || _changeProcessDataSyncManagerMode; }
        }

        /// <summary>
        /// Applys the item.
        /// </summary>
        public void Apply()
        {
            // Only master mode copies settings. In slave mode each edit has already been written
            // by UpdateSettings, so Apply returns without any message.
            if (_device == null)
            {
                return;
            }
            // Each slave of the device receives the selected groups from Settings and is written
            // with the true flag. Device dependencies are refreshed once, after the loop.
            foreach (EcSlave slave in _device.Slaves)
            {
                // Get slave settings
                EcSlaveCfgSettings settings = slave.SettingsData;

                // Update settings.
                if (_changeStartupChecking)
                {
                    settings.Settings.CheckVendorId = Settings.Settings.CheckVendorId;
                    settings.Settings.CheckProductCode = Settings.Settings.CheckProductCode;
                    settings.Settings.CheckRevisionNo = Settings.Settings.CheckRevisionNo;
                    settings.Settings.CheckSerialNo = Settings.Settings.CheckSerialNo;
                }
                // All five state-transition timeouts are copied together as one group.
                if (_changeTimeouts)
                {
                    settings.Settings.MailboxAccessTimout = Settings.Settings.MailboxAccessTimout;
                    settings.Settings.PreopTimeout = Settings.Settings.PreopTimeout;
                    settings.Settings.SafeopOpTimeout = Settings.Settings.SafeopOpTimeout;
                    settings.Settings.BackToInitTimeout = Settings.Settings.BackToInitTimeout;
                    settings.Settings.BackToSafeopTimeout = Settings.Settings.BackToSafeopTimeout;
                }
                // LRD/LWR usage is copied only to slaves that support EVarUseLrdLwrSupported; the
                // other slaves keep their own value.
                if (_changeProcessData && slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EVarUseLrdLwrSupported))
                {
                    settings.Settings.UseLrdLwr = Settings.Settings.UseLrdLwr;
                }
                // Sync manager mode is copied to every slave without any feature test.
                if(_changeProcessDataSyncManagerMode)
                {
                    settings.Settings.SyncManagerMode = Settings.Settings.SyncManagerMode;
                }
                // Identification is handled per slave rather than copied. With
                // ActivateIdentification off, it is simply switched off. With it on, the three
                // options below are tested in order, and more than one of them can apply.
                if (_changeIdentification)
                {
                    if (_activateIdentification)
                    {
                        // Keeps the slave's own stored value and only switches identification on
                        // when a value exists and is not 0.
                        if (_useCurrentValues)
                        {
                            if (settings.Settings.IdentificationValue != null && settings.Settings.IdentificationValue.ToString() != "0")
                            {
                                settings.Settings.IdentificationActive = true;
                            }
                        }

                        // Uses the slave's address as its identification value; a slave at address
                        // 1003, for example, gets value 1003 with identification on.
                        if (UseAddressForIdent)
                        {
                            settings.Settings.IdentificationValue = (ushort)slave.Address;
                            settings.Settings.IdentificationActive = true;
                        }

                        // Takes the slave address from its stored identification value when that
                        // value exists and is not 0. If UseAddressForIdent already ran above, the
                        // value was just copied from the address, so the address stays the same.
                        if (_useIdentForAddress)
                        {
                            if (settings.Settings.IdentificationValue != null && settings.Settings.IdentificationValue.ToString() != "0")
                            {
                                slave.Address = Convert.ToUInt32(settings.Settings.IdentificationValue);
                                settings.Settings.IdentificationActive = true;
                            }
                        }
                    }
                    else
                    {
                        settings.Settings.IdentificationActive = false;
                    }
                }
                if (_changeWatchdog)
                {
                    settings.Settings.WatchdogMultiplier = Settings.Settings.WatchdogMultiplier;
                    settings.Settings.PdiWatchdog = Settings.Settings.PdiWatchdog;
                    settings.Settings.SmWatchdog = Settings.Settings.SmWatchdog;
                }
                if (_changeMailbox && slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMailBox))
                {
                    settings.Settings.MailboxPollingPeriod = Settings.Settings.MailboxPollingPeriod;
                    // Slaves without EMailBoxState support always get polling mode true; the
                    // others take the page's choice.
                    settings.Settings.MailboxPollingMode = !slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMailBoxState) || Settings.Settings.MailboxPollingMode;
                }
                // Sizes go through SetMailBoxSizeBySlave so that each slave clamps the page's
                // value to its own sync manager range. A null size on the page leaves that
                // direction unchanged. A slave with no sync manager for that direction also keeps
                // its size.
                if (_changeMailBoxSize && slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMailBox))
                {
                    if (Settings.Settings.MailBoxInputSize != null)
                    {
                        SetMailBoxSizeBySlave(slave, settings, true, (uint)Settings.Settings.MailBoxInputSize);
                    }
                    if (Settings.Settings.MailBoxOutputSize != null)
                    {
                        SetMailBoxSizeBySlave(slave, settings, false, (uint)Settings.Settings.MailBoxOutputSize);
                    }
                }

                // Write settings.
                slave.SettingsData.Write(settings.Settings, true);
            }
            // Dependencies are refreshed once for the whole device after all slaves were written.
            _device.UpdateDependencies(false);

            // The flags are cleared through their properties so that bindings are notified and
            // CanApply turns false until groups are selected again.
            ChangeStartupChecking = false;
            ChangeTimeouts = false;
            ChangeProcessData = false;
            ChangeWatchdog = false;
            ChangeMailbox = false;
            ChangeMailBoxSize = false;
            ChangeIdentification = false;
            ChangeProcessDataSyncManagerMode = false;

            // The confirmation is shown after every master-mode Apply, including for a device with
            // no slaves.
            ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_mainDialogVm, LangMan[2170].Text, EcDefaultSettings.ProductName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        /// <summary>
        /// Persists Settings to the slave at once, but only in slave mode; in master mode, edits
        /// stay in Settings until Apply copies them. Most setters below call it, so each single
        /// edit writes the slave and refreshes the device dependencies.
        /// </summary>
        private void UpdateSettings()
        {
            if(_device != null)
            {
                return;
            }
            _slave.SettingsData.Write(Settings.Settings, false);
            _slave.Device.UpdateDependencies(false);
        }

        /// <summary>
        /// Writes the identification value of the slave to the EEPROM of the last scanned device.
        /// </summary>
        private void WriteToEeprom()
        {
            // Opens a separate application instance, disposed when the using block ends. Connect,
            // write and disconnect each run inside a progress dialog. The lambdas only set
            // captured locals, which are read after the matching Show call returns.
            using (var appInstance = new EcAppInstance(null, null))
            {
                EcDevice lastScanDevice = null;
                bool resultConnect = false;
                bool result = false;

                ProgressDialogViewModelHelper.Show(_deviceVm.MainDialogVm, LangMan[1051].Text, () =>
                {
                    resultConnect = _deviceVm.ConnectLastScanDevice(appInstance, out lastScanDevice);
                }, true, false);

                // When the connection fails, nothing else happens here: there is no disconnect and
                // no message.
                if (resultConnect)
                {
                    // The target is found by UniqueId among the scanned device's slaves. If none
                    // matches, result stays false and the error below is shown.
                    foreach (EcSlave lastScanSlave in lastScanDevice.Slaves)
                    {
                        if (lastScanSlave.UniqueId != _slave.UniqueId)
                        {
                            continue;
                        }
                        EcSlave foundSlave = lastScanSlave;
                        ProgressDialogViewModelHelper.Show(_deviceVm.MainDialogVm, LangMan[1065].Text, () =>
                        {
                            // Reading SlaveIdentificationValue here can itself store the slave
                            // address as the value first, when identification is active and no
                            // value is set.
                            result = lastScanDevice.WriteIdentificationValueToEeprom(foundSlave, SlaveIdentificationValue);
                        }, true, false);
                        break;
                    }

                    // Disconnect runs after any successful connect, whatever the write result was,
                    // and before any message is shown.
                    ProgressDialogViewModelHelper.Show(_deviceVm.MainDialogVm, LangMan[1057].Text, () =>
                    {
                        _deviceVm.DisconnectLastScanDevice(lastScanDevice);
                    }, false, false);

                    if (result)
                    {
                        ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_deviceVm.MainDialogVm, LangMan[2019].Text, EcDefaultSettings.ProductName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        return;
                    }
                    // The same master error is reported both when the write fails and when the
                    // slave was not found on the scanned device.
                    _deviceVm.ShowMasterError(3411);
                }
            }
        }

        /// <summary>
        /// The Change properties raise a notification only on a real change. Apply resets them
        /// through these setters, which also changes CanApply.
        /// </summary>
        public bool ChangeStartupChecking
        {
            get { return _changeStartupChecking; }
            set
            {
                if (_changeStartupChecking != value)
                {
                    _changeStartupChecking = value;
                    OnPropertyChanged("ChangeStartupChecking");
                }
            }
        }
        public bool ChangeTimeouts
        {
            get { return _changeTimeouts; }
            set
            {
                if (_changeTimeouts != value)
                {
                    _changeTimeouts = value;
                    OnPropertyChanged("ChangeTimeouts");
                }
            }
        }

        public bool ChangeProcessData
        {
            get { return _changeProcessData; }
            set
            {
                if (_changeProcessData != value)
                {
                    _changeProcessData = value;
                    OnPropertyChanged("ChangeProcessData");
                }
            }
        }

        public bool ChangeIdentification
        {
            get { return _changeIdentification; }
            set
            {
                if (_changeIdentification != value)
                {
                    _changeIdentification = value;
                    OnPropertyChanged("ChangeIdentification");
                }
            }
        }

        public bool ChangeWatchdog
        {
            get { return _changeWatchdog; }
            set
            {
                if (_changeWatchdog != value)
                {
                    _changeWatchdog = value;
                    OnPropertyChanged("ChangeWatchdog");
                }
            }
        }

        public bool ChangeMailbox
        {
            get { return _changeMailbox; }
            set
            {
                if (_changeMailbox != value)
                {
                    _changeMailbox = value;
                    OnPropertyChanged("ChangeMailbox");
                }
            }
        }
        public bool ChangeMailBoxSize
        {
            get { return _changeMailBoxSize; }
            set
            {
                if (_changeMailBoxSize != value)
                {
                    _changeMailBoxSize = value;
                    OnPropertyChanged("ChangeMailBoxSize");
                }
            }
        }

        public bool ChangeProcessDataSyncManagerMode
        {
            get { return _changeProcessDataSyncManagerMode; }
            set
            {
                
                if (_changeProcessDataSyncManagerMode != value)
                {
                    _changeProcessDataSyncManagerMode = value;
                    OnPropertyChanged("ChangeProcessDataSyncManagerMode");
                }
            }
        }
        #endregion

        #region Getter & Setter

        #region  Slave Cfg -- General -- Advanced -- ProcessData
        /// <summary>
        /// Setting properties from here on mostly follow one pattern: skip if unchanged, store in
        /// Settings, persist through UpdateSettings (slave mode only), then notify. Those marked
        /// otherwise deviate.
        /// </summary>
        public EcEniSlaveSettings.SyncManagerModes ProcessDataSyncManagerMode
        {
            get { return Settings.Settings.SyncManagerMode; }
            set
            {
                if (Settings.Settings.SyncManagerMode != value)
                {
                    Settings.Settings.SyncManagerMode = value;
                    UpdateSettings();
                    OnPropertyChanged("ProcessDataSyncManagerMode");
                }
            }
        }

        public bool UseLrdLwr
        {
            get { return Settings.Settings.UseLrdLwr; }
            set
            {
                if (Settings.Settings.UseLrdLwr != value)
                {
                    Settings.Settings.UseLrdLwr = value;
                    UpdateSettings();
                    OnPropertyChanged("UseLrdLwr");
                }
            }
        }
        #endregion

        #region Slave Cfg - General -- Advanced -- Identification
        public bool CheckVendorId
        {
            get { return Settings.Settings.CheckVendorId; }
            set
            {
                if (Settings.Settings.CheckVendorId != value)
                {
                    Settings.Settings.CheckVendorId = value;
                    UpdateSettings();
                    OnPropertyChanged("CheckVendorId");
                }
            }
        }

        public bool CheckProductCode
        {
            get { return Settings.Settings.CheckProductCode; }
            set
            {
                if (Settings.Settings.CheckProductCode != value)
                {
                    Settings.Settings.CheckProductCode = value;
                    UpdateSettings();
                    OnPropertyChanged("CheckProductCode");
                }
            }
        }

        public bool CheckSerialNo
        {
            get { return Settings.Settings.CheckSerialNo; }
            set
            {
                if (Settings.Settings.CheckSerialNo != value)
                {
                    Settings.Settings.CheckSerialNo = value;
                    UpdateSettings();
                    OnPropertyChanged("CheckSerialNo");
                }
            }
        }

        /// <summary>
        /// Reduces the check type to on or off, where any type other than ENone counts as on.
        /// Switching on always selects EEq, replacing a finer type chosen before. There is no
        /// unchanged test, so each set writes and notifies.
        /// </summary>
        public bool CheckRevNo
        {
            get { return Settings.Settings.CheckRevisionNo != EcSlaveCfgSettings.CheckType.ENone; }
            set
            {
                Settings.Settings.CheckRevisionNo = value ? EcSlaveCfgSettings.CheckType.EEq : EcSlaveCfgSettings.CheckType.ENone;
                UpdateSettings();
                OnPropertyChanged("CheckRevNo");
                OnPropertyChanged("VersionCheckType");
            }
        }

        /// <summary>
        /// The getter falls back to EqStr for ENone or any unlisted type, so the selection shows ==
        /// even while the check is off.
        /// </summary>
        public string VersionCheckType
        {
            get
            {
                switch (Settings.Settings.CheckRevisionNo)
                {
                    case EcSlaveCfgSettings.CheckType.EEq: return EqStr;
                    case EcSlaveCfgSettings.CheckType.EHwEq: return HwEqStr;
                    case EcSlaveCfgSettings.CheckType.ELwEq: return LwEqStr;
                    case EcSlaveCfgSettings.CheckType.EEqOrG: return EqOrGStr;
                    case EcSlaveCfgSettings.CheckType.ELwEqHwEqOrG: return LwEqHwEqOrGStr;
                    case EcSlaveCfgSettings.CheckType.EHwEqLwEqOrG: return HwEqLwEqOrGStr;
                    default: return EqStr;
                }
            }
            set
            {
                // Ignored while the revision check is off, so CheckRevNo must be enabled before a
                // type can be chosen. A string that matches no constant leaves the current type
                // unchanged, and nothing is written.
                if (!CheckRevNo)
                {
                    return;
                }
                var checkRevNo = Settings.Settings.CheckRevisionNo;
                switch (value)
                {
                    case EqStr: checkRevNo = EcSlaveCfgSettings.CheckType.EEq; break;
                    case HwEqStr: checkRevNo = EcSlaveCfgSettings.CheckType.EHwEq; break;
                    case LwEqStr: checkRevNo = EcSlaveCfgSettings.CheckType.ELwEq; break;
                    case EqOrGStr: checkRevNo = EcSlaveCfgSettings.CheckType.EEqOrG; break;
                    case LwEqHwEqOrGStr: checkRevNo = EcSlaveCfgSettings.CheckType.ELwEqHwEqOrG; break;
                    case HwEqLwEqOrGStr: checkRevNo = EcSlaveCfgSettings.CheckType.EHwEqLwEqOrG; break;
                }
                if (checkRevNo != Settings.Settings.CheckRevisionNo)
                {
                    Settings.Settings.CheckRevisionNo = checkRevNo;
                    UpdateSettings();
                    OnPropertyChanged("VersionCheckType");
                }
            }
        }
        /// <summary>
        /// Returns a collection of available ValueCheckTypes.
        /// </summary>
        public string[] VersionCheckTypes
        {
            get { return _versionCheckTypes; }
        }

        /// <summary>
        /// These three identification options are used only by Apply in master mode. Each setter
        /// raises changes for all three so that linked controls refresh together.
        /// </summary>
        private bool _useCurrentValues;
        /// <summary>
        /// Getter/Setter UseCurrentValues
        /// </summary>
        public bool UseCurrentValues
        {
            get { return _useCurrentValues; }
            set
            {
                if (_useCurrentValues != value)
                {
                    _useCurrentValues = value;
                    OnPropertyChanged("UseCurrentValues");
                    OnPropertyChanged("UseAddressForIdent");
                    OnPropertyChanged("UseIdentForAddress");
                }
            }
        }

        private bool _useAddressForIdent;
        /// <summary>
        /// Getter/Setter UseAddressForIdent
        /// </summary>
        public bool UseAddressForIdent
        {
            get { return _useAddressForIdent; }
            set
            {
                if (_useAddressForIdent != value)
                {
                    _useAddressForIdent = value;
                    OnPropertyChanged("UseCurrentValues");
                    OnPropertyChanged("UseAddressForIdent");
                    OnPropertyChanged("UseIdentForAddress");
                }
            }
        }

        private bool _useIdentForAddress;
        /// <summary>
        /// Getter/Setter UseIdentForAddress
        /// </summary>
        public bool UseIdentForAddress
        {
            get { return _useIdentForAddress; }
            set
            {
                if (_useIdentForAddress != value)
                {
                    _useIdentForAddress = value;
                    OnPropertyChanged("UseCurrentValues");
                    OnPropertyChanged("UseAddressForIdent");
                    OnPropertyChanged("UseIdentForAddress");
                }
            }
        }

        private bool _activateIdentification;
        /// <summary>
        /// Getter/Setter ActivateIdentification
        /// </summary>
        public bool ActivateIdentification
        {
            get { return _activateIdentification; }
            set
            {
                if (_activateIdentification != value)
                {
                    _activateIdentification = value;
                    // Switching identification on when none of the three options is chosen selects
                    // UseCurrentValues, so Apply has an option to act on.
                    if (_activateIdentification)
                    {
                        if (!UseCurrentValues && !UseIdentForAddress && !UseAddressForIdent)
                        {
                            UseCurrentValues = true;
                        }
                    }
                    OnPropertyChanged("ActivateIdentification");
                }
            }
        }

        public object SlaveIdentificationValue
        {
            get
            {
                // With identification active and no value (null or 0), reading stores the slave
                // address as the value and persists it. For example, a slave at 1005 yields
                // "1005". When inactive, a missing value shows as "0".
                if (IsIdentificationActive)
                {
                    if (Settings.Settings.IdentificationValue == null || Settings.Settings.IdentificationValue.ToString() == "0")
                    {
                        Settings.Settings.IdentificationValue = (ushort)_slave.Address;
                        UpdateSettings();
                        return _slave.Address.ToString();
                    }
                    return Settings.Settings.IdentificationValue.ToString();
                }
                return (Settings.Settings.IdentificationValue == null || Settings.Settings.IdentificationValue.ToString() == "0") ? "0" : Settings.Settings.IdentificationValue.ToString();
            }
            set
            {
                // The text 0 means no value: it is stored as null and also switches identification
                // off. Text that is not a number from 0 to 65535 makes ushort.Parse throw before
                // anything changes, and an equal value returns early.
                if (value.ToString() == "0")
                {
                    value = null;
                }
                var newValue = value == null ? (ushort?)null : ushort.Parse(value.ToString());
                if (Equals(Settings.Settings.IdentificationValue, newValue))
                {
                    return;
                }
                Settings.Settings.IdentificationValue = newValue;
                if (value == null)
                {
                    IsIdentificationActive = false;
                }
                UpdateSettings();
                OnPropertyChanged("SlaveIdentificationValue");
            }
        }

        public bool IsIdentificationActive
        {
            get { return Settings.Settings.IdentificationActive; }
            set
            {
                if (Settings.Settings.IdentificationActive != value)
                {
                    Settings.Settings.IdentificationActive = value;
                    // Switching off removes the value only if it equals the slave address, which
                    // is what the SlaveIdentificationValue getter fills in; a different entered
                    // value is kept. For example, at address 1005, value 1005 becomes null, while
                    // value 7 stays 7.
                    if (!value)
                    {
                        if (Settings.Settings.IdentificationValue != null)
                        {
                            if (Settings.Settings.IdentificationValue.ToString() == _slave.Address.ToString())
                            {
                                Settings.Settings.IdentificationValue = null;
                            }
                        }
                    }
                    UpdateSettings();
                    OnPropertyChanged("IsIdentificationActive");
                    OnPropertyChanged("SlaveIdentificationValue");
                }
            }
        }
        #endregion

        #region Slave Cfg - General - Expert
        public uint IdentificationAdo
        {
            get { return Settings.Settings.IdentificationAdo; }
            set
            {
                if (Settings.Settings.IdentificationAdo == value)
                {
                    return;
                }
                // Only the low 16 bits are stored, so 0x10012 becomes 0x0012. The unchanged test
                // compares the full value before that cast.
                Settings.Settings.IdentificationAdo = (ushort)value;
                UpdateSettings();
                OnPropertyChanged("IdentificationAdo");
            }
        }

        #region Slave Cfg - General -- Expert -- Communication
        /// <summary>
        /// The bound names differ from the stored fields: MailboxAccess is MailboxAccessTimout, I2P
        /// is PreopTimeout, P2SorS2O is SafeopOpTimeout, Back2PorI is BackToInitTimeout and O2S is
        /// BackToSafeopTimeout.
        /// </summary>
        public uint MailboxAccess
        {
            get { return Settings.Settings.MailboxAccessTimout; }
            set
            {
                if (Settings.Settings.MailboxAccessTimout != value)
                {
                    Settings.Settings.MailboxAccessTimout = value;
                    UpdateSettings();
                    OnPropertyChanged("MailboxAccess");
                }
            }
        }

        public uint I2P
        {
            get { return Settings.Settings.PreopTimeout; }
            set
            {
                if (Settings.Settings.PreopTimeout != value)
                {
                    Settings.Settings.PreopTimeout = value;
                    UpdateSettings();
                    OnPropertyChanged("I2P");
                }
            }
        }

        public uint P2SorS2O
        {
            get { return Settings.Settings.SafeopOpTimeout; }
            set
            {
                if (Settings.Settings.SafeopOpTimeout != value)
                {
                    Settings.Settings.SafeopOpTimeout = value;
                    UpdateSettings();
                    OnPropertyChanged("P2SorS2O");
                }
            }
        }

        public uint Back2PorI
        {
            get { return Settings.Settings.BackToInitTimeout; }
            set
            {
                if (Settings.Settings.BackToInitTimeout != value)
                {
                    Settings.Settings.BackToInitTimeout = value;
                    UpdateSettings();
                    OnPropertyChanged("Back2PorI");
                }
            }
        }

        public uint O2S
        {
            get { return Settings.Settings.BackToSafeopTimeout; }
            set
            {
                if (Settings.Settings.BackToSafeopTimeout != value)
                {
                    Settings.Settings.BackToSafeopTimeout = value;
                    UpdateSettings();
                    OnPropertyChanged("O2S");
                }
            }
        }
        #endregion

        #region  Slave Cfg - General -- Expert - Watchdog
        /// <summary>
        /// Never returns null: a missing multiplier reads as 2498, so only UseMultiplier tells
        /// unset apart from 2498. A set also refreshes both millisecond texts, because they depend
        /// on it.
        /// </summary>
        public uint? Multiplier
        {
            get { return Settings.Settings.WatchdogMultiplier ?? DefaultMultiplier; }
            set
            {
                if (Settings.Settings.WatchdogMultiplier != value)
                {
                    Settings.Settings.WatchdogMultiplier = value;
                    UpdateSettings();
                    OnPropertyChanged("Multiplier");
                    OnPropertyChanged("PdiWatchdogMs");
                    OnPropertyChanged("SmWatchdogMs");
                }
            }
        }

        /// <summary>
        /// Switching on always stores the default 2498, overwriting any earlier value; switching
        /// off stores null. There is no unchanged test, so each set writes and notifies.
        /// </summary>
        public bool UseMultiplier
        {
            get { return Settings.Settings.WatchdogMultiplier != null; }
            set
            {
                Settings.Settings.WatchdogMultiplier = !value ? (uint?)null : DefaultMultiplier;
                UpdateSettings();
                OnPropertyChanged("UseMultiplier");
            }
        }

        /// <summary>
        /// Same pattern as Multiplier, with 1000 shown when nothing is set. UsePdiWatchdog stores
        /// 1000 when it is switched on and null when it is switched off.
        /// </summary>
        public uint? PdiWatchdog
        {
            get { return Settings.Settings.PdiWatchdog ?? 1000; }
            set
            {
                if (Settings.Settings.PdiWatchdog != value)
                {
                    Settings.Settings.PdiWatchdog = value;
                    UpdateSettings();
                    OnPropertyChanged("PdiWatchdog");
                    OnPropertyChanged("PdiWatchdogMs");
                }
            }
        }

        public bool UsePdiWatchdog
        {
            get { return Settings.Settings.PdiWatchdog != null; }
            set
            {
                Settings.Settings.PdiWatchdog = !value ? (uint?)null : 1000;
                UpdateSettings();
                OnPropertyChanged("UsePdiWatchdog");
            }
        }

        /// <summary>
        /// Same pattern as PdiWatchdog, with the same default of 1000 used by UseSmWatchdog.
        /// </summary>
        public uint? SmWatchdog
        {
            get { return Settings.Settings.SmWatchdog ?? 1000; }
            set
            {
                if (Settings.Settings.SmWatchdog != value)
                {
                    Settings.Settings.SmWatchdog = value;
                    UpdateSettings();
                    OnPropertyChanged("SmWatchdog");
                    OnPropertyChanged("SmWatchdogMs");
                }
            }
        }

        public bool UseSmWatchdog
        {
            get { return Settings.Settings.SmWatchdog != null; }
            set
            {
                Settings.Settings.SmWatchdog = !value ? (uint?)null : 1000;
                UpdateSettings();
                OnPropertyChanged("UseSmWatchdog");
            }
        }

        /// <summary>
        /// Empty while the PDI watchdog is off. Otherwise it shows value * (multiplier + 2) / 25000
        /// with three decimals inside text 2134. For example, 1000 with multiplier 2498 gives 1000
        /// * 2500 / 25000 = 100.000, and 500 with multiplier 98 gives 2.000.
        /// </summary>
        public string PdiWatchdogMs
        {
            get
            {
                if (Settings.Settings.PdiWatchdog == null)
                {
                    return "";
                }
                uint multiplier = Multiplier ?? DefaultMultiplier;
                var ms = (double)Settings.Settings.PdiWatchdog.Value * ((uint)(multiplier + 2)) / DblMhzMSecDivider;
                return string.Format(LangMan[2134].Text, ms.ToString("0.000"));
            }
        }

        /// <summary>
        /// Same computation for the sync manager watchdog; for example, 250 with multiplier 2498
        /// gives 250 * 2500 / 25000 = 25.000.
        /// </summary>
        public string SmWatchdogMs
        {
            get
            {
                if (Settings.Settings.SmWatchdog == null)
                {
                    return "";
                }
                uint multiplier =  Multiplier ?? DefaultMultiplier;
                var ms = (double)Settings.Settings.SmWatchdog.Value * ((uint)(multiplier + 2)) / DblMhzMSecDivider;
                return string.Format(LangMan[2134].Text, ms.ToString("0.000"));
            }
        }                              
        #endregion

        #region  Slave Cfg -- General -- Expert -- Mailbox
        /// <summary>
        /// Use CoE Behavior - Mailbox active at Reg 0x0830:0 : 0xFF
        /// </summary>
        public bool MailboxPollingMode
        {
            // Polling mode and state-change mode are two views of one stored flag. Each setter
            // notifies the other and the poll-period editor, which is enabled only while polling.
            get { return Settings.Settings.MailboxPollingMode; }
            set
            {
                if (Settings.Settings.MailboxPollingMode != value)
                {
                    Settings.Settings.MailboxPollingMode = value;
                    UpdateSettings();
                    OnPropertyChanged("MailboxPollingMode");
                    OnPropertyChanged("MailboxStateChangeMode");
                    OnPropertyChanged("MailboxPollPeriodEditorEnabled");
                }
            }
        }

        /// <summary>
        /// The setter returns early when a dialog is known and this page is not its active view.
        /// With no dialog at all, the change is applied.
        /// </summary>
        public bool MailboxStateChangeMode
        {
            get { return !Settings.Settings.MailboxPollingMode; }
            set
            {
                // Interaction occurs if "this" is part of the active dialog. 
                if (_mainDialogVm != null && !_mainDialogVm.IsActiveView(this))
                {
                    return;
                }
                // Stores the inverse, so choosing state-change mode turns polling off.
                if (Settings.Settings.MailboxPollingMode != !value)
                {
                    Settings.Settings.MailboxPollingMode = !value;
                    UpdateSettings();
                    OnPropertyChanged("MailboxStateChangeMode");
                    OnPropertyChanged("MailboxPollingMode");
                    OnPropertyChanged("MailboxPollPeriodEditorEnabled");
                }
            }
        }

        public bool MailboxPollPeriodEditorEnabled
        {
            get { return Settings.Settings.MailboxPollingMode; }
        }

        public uint MailboxPollPeriod
        {
            get { return Settings.Settings.MailboxPollingPeriod; }
            set
            {
                if (Settings.Settings.MailboxPollingPeriod != value)
                {
                    Settings.Settings.MailboxPollingPeriod = value;
                    UpdateSettings();
                    OnPropertyChanged("MailboxPollPeriod");
                }
            }
        }
        #endregion

        #region  Slave Cfg -- General -- Expert -- PDO
        public bool UseInputMailBoxSize
        {
            get { return Settings.Settings.MailBoxInputSize != null; }
            set
            {
                // In slave mode, enabling starts from the sync manager's default size, or 0 if
                // there is none. There is no unchanged test, so enabling again replaces a custom
                // size with that start value.
                if(!IsMasterMode)
                {
                    Settings.Settings.MailBoxInputSize = !value ? (uint?)null : GetDefaultMailBoxSize(true);
                }
                else
                {
                    // true and 0 => value will coded to SDO during restart (if needed)
                    Settings.Settings.MailBoxInputSize = !value ? (uint?)null : 0;
                }
                UpdateSettings();

                OnPropertyChanged("UseInputMailBoxSize");
                OnPropertyChanged("InputMailBoxSize");
            }
        }

        public uint InputMailBoxSize
        {
            // Shows the stored size or, when none is stored, the sync manager default.
            get { return Settings.Settings.MailBoxInputSize ?? GetDefaultMailBoxSize(true); }
            set
            {
                if (Settings.Settings.MailBoxInputSize != value)
                {
                    // In slave mode the value is clamped by SetMailBoxSize. A slave without a
                    // matching sync manager rejects it, with no write and no notification.
                    if (!SetMailBoxSize(true, value))
                    {
                        return;
                    }
                    UpdateSettings();
                    OnPropertyChanged("InputMailBoxSize");
                }
            }
        }

        public bool UseOutputMailBoxSize
        {
            get { return Settings.Settings.MailBoxOutputSize != null; }
            set
            {
                // Same rules as the input size, applied to the outputs sync manager.
                if(!IsMasterMode)
                {
                    Settings.Settings.MailBoxOutputSize = !value ? (uint?)null : GetDefaultMailBoxSize(false);
                }
                else
                {
                    // true and 0 => value will coded to SDO during restart (if needed)
                    Settings.Settings.MailBoxOutputSize = !value ? (uint?)null : 0;
                }
                UpdateSettings();

                OnPropertyChanged("UseOutputMailBoxSize");
                OnPropertyChanged("OutputMailBoxSize");
            }
        }

        public uint OutputMailBoxSize
        {
            // Same rules as InputMailBoxSize, applied to the outputs sync manager.
            get { return Settings.Settings.MailBoxOutputSize ?? GetDefaultMailBoxSize(false); }
            set
            {
                if (Settings.Settings.MailBoxOutputSize != value)
                {
                    if (!SetMailBoxSize(false, value))
                    {
                        return;
                    }
                    UpdateSettings();
                    OnPropertyChanged("OutputMailBoxSize");
                }
            }
        }
        #endregion

        /// <summary>
        /// Master mode always shows the mailbox options because Apply checks each slave's support
        /// itself; slave mode shows them only for slaves with the feature.
        /// </summary>
        public bool MailboxAvailable
        {
            get { return _device != null || _slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMailBox); }
        }

        public bool MailboxStateChangeAvailable
        {
            get { return _device != null || _slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMailBoxState); }
        }
        # endregion
        #endregion

        #region General -- Advanced -- General and -- Expert --General

        public bool IsMasterMode
        {
            get { return _device != null; }
        }

        public bool IsSlaveMode
        {
            get { return _device == null; }
        }

        /// <summary>
        /// Built once, on first access in master mode, and reused afterwards. It returns null in
        /// slave mode or while disposing.
        /// </summary>
        public MasterPropertiesViewModel MasterProperties
        {
            get
            {
                if (IsDisposing)
                {
                    return null;
                }
                if (_device == null)
                {
                    return null;
                }
                return _masterPropertiesVm ?? (_masterPropertiesVm = new MasterPropertiesViewModel(_device));
            }
        }
        #endregion

        #region  Master Cfg -- General -- Expert -- Communication
        /// <summary>
        /// Master-level retry count held in the device settings and written at once, with no Apply
        /// step. The getter yields 0 in slave mode, but the setter needs master mode because it
        /// uses _device directly.
        /// </summary>
        public uint InitCmdsRetries
        {
            get { return _device == null ? 0 : _device.SettingsData.Settings.InitCmdsRetries; }
            set
            {
                if (_device.SettingsData.Settings.InitCmdsRetries == value)
                {
                    return;
                }
                _device.SettingsData.Settings.InitCmdsRetries = value;
                _device.SettingsData.Write(_device.SettingsData.Settings, false);
                OnPropertyChanged("InitCmdsRetries");
            }
        }
        #endregion
        #region  Master Cfg -- General -- Expert -- PDO
        /// <summary>
        /// Written straight to the slave's settings, not through UpdateSettings, so the write
        /// happens in both modes without a dependency update. Apply does not copy it to other
        /// slaves.
        /// </summary>
        public bool ActivatedAsPotentialRefClock
        {
            get
            {
                return _slave.SettingsData.Settings.ActivatedAsPotentialRefClock ? true : false;

            }
            set
            {
                _slave.SettingsData.Settings.ActivatedAsPotentialRefClock = value;
                _slave.SettingsData.Write(_slave.SettingsData.Settings, false);

                OnPropertyChanged("ActivatedAsPotentialRefClock");
            }
        }

        /// <summary>
        /// Read-only view of the slave's PotentialRefClock flag.
        /// </summary>
        public bool PotentialRefClock
        {
            get
            {
                if(_slave.SettingsData.Settings.PotentialRefClock == false)
                {
                    return false;
                }
                return true;
            }
        }
        #endregion
        #region  Master Cfg -- General -- Expert -- PDO - Validation
        /// <summary>
        /// False when the slave is a member of any group that has an HC identification value;
        /// groups without one are skipped. With no groups, the result is true.
        /// </summary>
        public bool NoHcGroup
        {
            get
            {
                foreach (var current in _deviceVm.Device.GroupsData.Groups)
                {
                    if(current.HcIdentificationValue == null)
                    {
                        continue;
                    }
                    foreach (var current2 in current.Members)
                    {
                        if(_slave.UniqueId == current2)
                        {
                            return false; // HC group found!
                        }
                    }
                }
                return true;
            }

        }
        /// <summary>
        /// True only when a last scan exists, the slave is in no such group, and IdentificationAdo
        /// equals 0x12.
        /// </summary>
        public bool AfterScan
        {
            get
            {
                if(_deviceVm.Device.LastScan != null && NoHcGroup == true && Settings.Settings.IdentificationAdo == 0x12)
                    return true;
                return false;
            }
            
        }
        #endregion
        #region Slave Cfg -- General -- Advanced -- ProcessData
        /// <summary>
        /// Returns the default size of the input or output sync manager.
        /// </summary>
        /// <param name="forInput"></param>
        /// <returns></returns>
        private uint GetDefaultMailBoxSize(bool forInput)
        {
            // Uses the slave's first inputs or outputs sync manager. A missing manager and a
            // missing default both give 0.
            uint size = 0;
            EcSlaveCfgPdo.SyncManager sm = _slave.PdosData.SyncManagers.FirstOrDefault(s => forInput ? s.Type == EcSlaveCfgPdo.ESyncManagerType.EInputs : s.Type == EcSlaveCfgPdo.ESyncManagerType.EOutputs);
            if (sm != null)
            {
                if (sm.DefaultSize != null)
                {
                    size = (uint)sm.DefaultSize;
                }
            }
            return size;
        }

        /// <summary>
        /// Sets the input or output mailbox size.
        /// </summary>
        /// <param name="forInput"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool SetMailBoxSize(bool forInput, uint value)
        {
            // Slave mode clamps the value to the slave's sync manager and can reject it. Master
            // mode stores the raw value, and Apply clamps it later for each slave.
            if (_device == null)
            {
                return SetMailBoxSizeBySlave(_slave, Settings, forInput, value);
            }
            if (forInput)
            {
                Settings.Settings.MailBoxInputSize = value;
            }
            else 
            {
                Settings.Settings.MailBoxOutputSize = value;
            }
            return true;
        }

        /// <summary>
        /// Sets the input or output mailbox size limited to the range of the slave's sync manager.
        /// </summary>
        /// <param name="slave"></param>
        /// <param name="settings"></param>
        /// <param name="forInput"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static bool SetMailBoxSizeBySlave(EcSlave slave, EcSlaveCfgSettings settings, bool forInput, uint value)
        {
            // The maximum is applied first, then the minimum, so when MinSize exceeds MaxSize the
            // minimum wins. For example, with limits 64..512, 1024 becomes 512, 10 becomes 64 and
            // 200 stays 200. The method returns false without storing when no sync manager exists
            // for that direction.
            EcSlaveCfgPdo.SyncManager sm = slave.PdosData.SyncManagers.FirstOrDefault(s => forInput ? s.Type == EcSlaveCfgPdo.ESyncManagerType.EInputs : s.Type == EcSlaveCfgPdo.ESyncManagerType.EOutputs);
            if (sm == null)
            {
                return false;
            }
            if (sm.MaxSize != null)
            {
                if (sm.MaxSize < value)
                {
                    value = (uint) sm.MaxSize;
                }
            }
            if (sm.MinSize != null)
            {
                if (sm.MinSize > value)
                {
                    value = (uint) sm.MinSize;
                }
            }

            if (forInput)
            {
                settings.Settings.MailBoxInputSize = value;
            }
            else
            {
                settings.Settings.MailBoxOutputSize = value;
            }
            return true;
        }

        private bool IsMailBoxSizeChangeable(bool forInput)
        {
            EcSlaveCfgPdo.SyncManager sm = _slave.PdosData.SyncManagers.FirstOrDefault(s => forInput ? s.Type == EcSlaveCfgPdo.ESyncManagerType.EInputs : s.Type == EcSlaveCfgPdo.ESyncManagerType.EOutputs);
            if (sm == null)
            {
                return false;
            }

            // Missing limits count as 0, so a size is editable only when the two limits differ.
            // For example, 64..64 gives false, min 64 with no max gives true (64 against 0), and
            // no limits at all give false.
            var min = sm.MinSize ?? 0;
            var max = sm.MaxSize ?? 0;
            return min != max;
        }

        /// <summary>
        /// The first decisive check wins, so admin mode overrides every later restriction. A slave
        /// with no variables at all ends in false.
        /// </summary>
        private bool IsProcessDataChangeable()
        {
            // If expert mode is active, ProcessData can be changed in any case for each slave 
            if (_mainDialogVm.EnableAdminMode)
            {
                return true;
            }

            // ProcessData LRD/LWR only supported from HW 4 / SW 2.4.X. If Feature is not supported to change the OD coding will be blocked.
            if (!_slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EVarUseLrdLwrSupported))
            {
                return false;
            }

            // ProcessData LRD/LWR can not set to LRDLWR if cable redundancy is active
            if (_slave.Device.Emi.MasterGrp["CableRedActive"].GetAsBoolean(EcEmiProperty.EObject.EValue))
            {
                return false;
            }

            // If a slave has no input variables or no output variables changing ProcessData is not possible.
            return _slave.VariablesData.Variables.Any(v => v.IsInput) && _slave.VariablesData.Variables.Any(v => !v.IsInput);
        }
        #endregion

        /// <summary>
        /// Wraps each visible property of the device's Emi.ParamsGrp in a MasterPropertyViewModel.
        /// The list is built only here, in the constructor.
        /// </summary>
        public class MasterPropertiesViewModel : ViewModelBase
        {
            private readonly IList<MasterPropertyViewModel> _properties = new List<MasterPropertyViewModel>();

            public MasterPropertiesViewModel(EcDevice device)
            {
                foreach (var item in device.Emi.ParamsGrp.Properties)
                {
                    if (!item.Value.Visible)
                    {
                        continue;
                    }

                    _properties.Add(new MasterPropertyViewModel(device, item.Value));
                }
            }

            public IList<MasterPropertyViewModel> Properties
            {
                get { return _properties; }
            }

            /// <summary>
            /// False while disposing or when no visible property exists.
            /// </summary>
            public bool IsVisible
            {
                get
                {
                    if (IsDisposing)
                    {
                        return false;
                    }
                    return _properties.Count > 0;
                }
            }
        }
        /// <summary>
        /// Edits one master property whose value lives in the device settings' MasterProperties
        /// list, matched by Name. The property object supplies only the description, name and data
        /// type.
        /// </summary>
        public class MasterPropertyViewModel : ViewModelBase
        {
            private readonly EcDevice _device;

            private readonly EcEmiProperty _property;

            public MasterPropertyViewModel(EcDevice device, EcEmiProperty property)
            {
                _device = device;
                _property = property;
            }

            public string Description
            {
                get { return _property.Description; }
            }
            public string Value
            {
                get { return GetPropertValue(); }
                set
                {
                    // An equal value is ignored. For EUint32 properties, text that is not a valid
                    // unsigned number is dropped silently; other types are stored as given, and
                    // storing writes the device settings at once.
                    if (GetPropertValue().Equals(value))
                    {
                        return;
                    }
                    if (_property.DataType == EcEmiProperty.EDataType.EUint32)
                    {
                        uint result;
                        if (!uint.TryParse(value, out result))
                        {
                            return;
                        }
                    }
                    SetPropertyValue(value);
                    OnPropertyChanged("Value");
                }
            }

            public bool IsBoolean
            {
                get { return _property != null && _property.DataType == EcEmiProperty.EDataType.EBoolean; }
            }
            /// <summary>
            /// Boolean properties are edited as text through Value. The getter parses it, treating
            /// missing or unparsable text as false, and the setter writes bool.ToString, which is
            /// "True" or "False".
            /// </summary>
            public bool IsChecked
            {
                get
                {
                    if (!IsBoolean)
                    {
                        return false;
                    }
                    bool value;
                    if (bool.TryParse(Value, out value))
                    {
                        return value;
                    }
                    return false;
                }
                set
                {
                    if (!IsBoolean)
                    {
                        return;
                    }
                    Value = value.ToString();
                    OnPropertyChanged("IsChecked");
                }
            }

            /// <summary>
            /// Linear search by exact Name. It returns an empty string when the device settings
            /// hold no entry with that name.
            /// </summary>
            private string GetPropertValue()
            {
                foreach (var item in _device.SettingsData.Settings.MasterProperties)
                {
                    if (item.Name.Equals(_property.Name))
                    {
                        return item.Value;
                    }
                }
                return "";
            }
            /// <summary>
            /// Updates and writes only the first entry with a matching name. If none exists,
            /// nothing is stored, but the Value setter still raises its change.
            /// </summary>
            private void SetPropertyValue(string value)
            {
                foreach (var item in _device.SettingsData.Settings.MasterProperties)
                {
                    if (!item.Name.Equals(_property.Name))
                    {
                        continue;
                    }
                    item.Value = value;
                    _device.SettingsData.Write(_device.SettingsData.Settings, false);
                    return;
                }
            }
        }
    }
}
