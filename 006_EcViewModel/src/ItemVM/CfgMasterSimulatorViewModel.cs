/*
 * Edits the simulator configuration of a device's slaves and applies it to all of them. The
 * checkboxes for operation mode, CoE and EEPROM are bound to one template slave's simulator
 * settings, while the Change* flags choose which of those groups Apply copies. Apply first
 * connects to the master, but only for online OD, online EEPROM or register reads. It then runs
 * GenerateOfflineAndInit and, if online OD is wanted, GenerateOnlineOds inside progress dialogs,
 * disconnects, clears every Change* flag and reports the result in a message box. Connection
 * notifications refresh the view at once if it is active, or else on its next activation.
 */
using EcEniEngine;
using System;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using EcResources;
using SeldaLor;
using EcViewModel.TreeVM;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using System.IO;
using System.Windows;
using Logger = EcResources.Logger;

namespace EcViewModel.ItemVM
{
    public class CfgMasterSimulatorViewModel: ViewModelBase 
    {
        //============================================================= VM SECTION (MODEL DEPENDENCIES AEREA)

        private readonly DeviceViewModel _deviceVm;
        /// <summary>
        /// Owner for the progress dialogs and the result message boxes shown by Apply.
        /// </summary>
        private readonly MainDialogViewModel _mvm;
        /// <summary>
        /// Set when a connection notification arrives while this view is not the active one;
        /// OnActivation clears it and refreshes once.
        /// </summary>
        private bool _isRefreshPending = false;

        /// <summary>
        /// Every device-level read and write below goes through the device view model passed to the
        /// constructor, read anew on each access.
        /// </summary>
        public EcDevice Device { get { return _deviceVm.Device; } }


        //======================================================================================== GUI

        public ushort SimulatorRasPort
        {
            get { return Device.SettingsData.Settings.SimulatorRasPort; }
            set
            {
                if (Device.SettingsData.Settings.SimulatorRasPort != value)
                {
                    Device.SettingsData.Settings.SimulatorRasPort = value;
                    // Writes the whole device settings object at once, but only when the port
                    // actually differs from the stored one.
                    Device.SettingsData.Write(Device.SettingsData.Settings, false);
                }
            }
        }

        public string LicenseKey
        {
            get { return Device.SettingsData.Settings.SimulatorLicenseKey; }
            set
            {
                // Same pattern as SimulatorRasPort: compare, store in the device settings and
                // write immediately.
                if (Device.SettingsData.Settings.SimulatorLicenseKey != value)
                {
                    Device.SettingsData.Settings.SimulatorLicenseKey = value;
                    Device.SettingsData.Write(Device.SettingsData.Settings, false);
                }
            }
        }


        //======================= CHANGE FILES

        private RelayCommand _applyCommand = null;
        /// <summary>
        /// Each flag selects one settings group that Apply copies from the template to every slave;
        /// Apply resets all five afterwards.
        /// </summary>
        private bool _changeOpMode = false;
        private bool _changeStartup = false;
        private bool _changeCoe = false;
        private bool _changeEeprom = false;
        private bool _changeRegister = false;

        public bool ChangeOpMode
        {
            get { return _changeOpMode; }
            set
            {
                if (_changeOpMode != value)
                {
                    _changeOpMode = value;
                    OnPropertyChanged("ChangeOpMode");
                }
            }
        }
        public bool ChangeStartup
        {
            get { return _changeStartup; }
            set
            {
                if (_changeStartup != value)
                {
                    _changeStartup = value;
                    OnPropertyChanged("ChangeStartup");
                }
            }
        }
        public bool ChangeCoe
        {
            get { return _changeCoe; }
            set
            {
                if (_changeCoe != value)
                {
                    _changeCoe = value;
                    OnPropertyChanged("ChangeCoe");
                }
            }
        }
        public bool ChangeEeprom
        {
            get { return _changeEeprom; }
            set
            {
                if (_changeEeprom != value)
                {
                    _changeEeprom = value;
                    OnPropertyChanged("ChangeEeprom");
                }
            }
        }
        public bool ChangeRegister
        {
            get { return _changeRegister; }
            set
            {
                if (_changeRegister != value)
                {
                    _changeRegister = value;
                    OnPropertyChanged("ChangeRegister");
                }
            }
        }

        /// <summary>
        /// The template slave's simulator data from the constructor; the operation-mode, CoE and
        /// EEPROM properties read and write its Settings directly, and GenerateOfflineAndInit
        /// copies the chosen groups from it to each slave.
        /// </summary>
        private EcSlaveCfgSimulator Settings { get; set; }


        //======================= OPERATION MODE

        public bool PowerOff
        {
            // Changes only the template's in-memory settings; slaves receive the value when Apply
            // runs with ChangeStartup set.
            get { return Settings.Settings.PowerOff; }
            set
            {
                if (Settings.Settings.PowerOff != value)
                {
                    Settings.Settings.PowerOff = value;
                    OnPropertyChanged("PowerOff");
                }
            }
        }
        public bool IgnoreDownloadError
        {
            // Copied to the slaves together with IsSimulated when ChangeOpMode is set.
            get { return Settings.Settings.IgnoreDownloadError; }
            set
            {
                if (Settings.Settings.IgnoreDownloadError != value)
                {
                    Settings.Settings.IgnoreDownloadError = value;
                    OnPropertyChanged("IgnoreDownloadError");
                }
            }
        }
        public bool IsSimulated
        {
            get { return Settings.Settings.IsSimulated; }
            set
            {
                if (Settings.Settings.IsSimulated != value)
                {
                    Settings.Settings.IsSimulated = value;
                    OnPropertyChanged("IsSimulated");
                }
            }
        }

        //======================= COE

        public bool UseDefaultOfflineEeprom
        {
            // When true, Apply with ChangeEeprom clears each slave's stored Eeprom instead of
            // generating one.
            get { return Settings.Settings.UseDefaultOfflineEeprom; }
            set
            {
                if (Settings.Settings.UseDefaultOfflineEeprom != value)
                {
                    Settings.Settings.UseDefaultOfflineEeprom = value;
                    OnPropertyChanged("UseDefaultOfflineEeprom");
                }
            }
        }
        public bool UseDefaultOfflineOd
        {
            // When true, Apply with ChangeCoe clears each slave's Profile and skips both the
            // offline and the online OD generation.
            get { return Settings.Settings.UseDefaultOfflineOd; }
            set
            {
                if (Settings.Settings.UseDefaultOfflineOd != value)
                {
                    Settings.Settings.UseDefaultOfflineOd = value;
                    OnPropertyChanged("UseDefaultOfflineOd");
                }
            }
        }

        //======================= EEPROM

        public bool UseNoRegister
        {
            // When true, Apply with ChangeRegister clears each slave's register data; when false,
            // registers are read online, which makes Apply connect first.
            get { return Settings.Settings.UseNoRegister; }
            set
            {
                if (Settings.Settings.UseNoRegister != value)
                {
                    Settings.Settings.UseNoRegister = value;
                    OnPropertyChanged("UseNoRegister");
                }
            }
        }


        //======================================================================================== ACTION

        private bool _useOfflineOd = false;
        /// <summary>
        /// The OD source pair is kept only in this view model, not in the slave settings; the
        /// constructor starts with the offline source chosen.
        /// </summary>
        private bool _useOnlineOd = false;

        //---- CoE

        public bool UseOfflineOd
        {
            get { return _useOfflineOd; }
            set
            {
                if (_useOfflineOd != value)
                {
                    _useOfflineOd = value;
                    OnPropertyChanged("UseOfflineOd");
                    // Notifies both properties of the pair, so the binding of the other option
                    // re-reads its value too.
                    OnPropertyChanged("UseOnlineOd");
                }
            }
        }

        public bool UseOnlineOd
        {
            get { return _useOnlineOd; }
            set
            {
                if (_useOnlineOd != value)
                {
                    _useOnlineOd = value;
                    OnPropertyChanged("UseOfflineOd");
                    OnPropertyChanged("UseOnlineOd");
                }
            }
        }

        //---- EEPROM

        private bool _useOfflineEeprom = false;
        /// <summary>
        /// The EEPROM source pair, handled like the OD pair; the constructor starts with the
        /// offline source chosen.
        /// </summary>
        private bool _useOnlineEeprom = false;

        public bool UseOfflineEeprom
        {
            get { return _useOfflineEeprom; }
            set
            {
                if (_useOfflineEeprom != value)
                {
                    _useOfflineEeprom = value;
                    OnPropertyChanged("UseOfflineEeprom");
                    OnPropertyChanged("UseOnlineEeprom");
                }
            }
        }

        public bool UseOnlineEeprom
        {
            get { return _useOnlineEeprom; }
            set
            {
                if (_useOnlineEeprom != value)
                {
                    _useOnlineEeprom = value;
                    OnPropertyChanged("UseOfflineEeprom");
                    OnPropertyChanged("UseOnlineEeprom");
                }
            }
        }


        //======================================================================================== ACTION

        public ICommand ApplyCommand
        {
            get
            {
                if (_applyCommand == null)
                {
                    // Created on first access; its enabled state comes from CanApply each time the
                    // command is queried.
                    _applyCommand = new RelayCommand((param) => Apply(),
                        (param) => CanApply);
                }
                return _applyCommand;
            }
        }

        private bool CanApply
        {
            // Example: only ChangeStartup set gives true; after Apply clears all five flags it
            // gives false again and the command is disabled.
            get { return _changeOpMode || _changeStartup || _changeCoe || _changeEeprom || _changeRegister; }
        }


        //======================================================================================== ACTIONS

        public CfgMasterSimulatorViewModel(MainDialogViewModel mvm, DeviceViewModel deviceVm, SeldaLor.EcSlave slave)
        {
            // The constructor returns early, leaving every field unset, when this assertion call
            // returns true for a null deviceVm.
            if (EcResources.Logger.InternalError.AssertArgument(deviceVm != null, "CfgMasterSimulatorViewModel: deviceVm is null"))
                return;

            _deviceVm = deviceVm;
            _mvm = mvm;
            // The slave given here becomes the template whose settings the checkboxes edit.
            Settings = slave.SimulatorData;

            //---- CoE

            _useOfflineOd = true;

            //---- EEPROM

            _useOfflineEeprom = true;
        }

        public override void OnActivation()
        {
            base.OnActivation();
            // Replays only a refresh that OnGenericDeviceNotification deferred; base activation
            // runs first in every case.
            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                Update();
            }
        }

        public override void OnRefresh()
        {
            Update();
        }

        /// <summary>
        /// Order: optional master connection, per-slave generation and save, optional online OD
        /// read, disconnect, dependency update, flag reset, result message.
        /// </summary>
        public void Apply()
        {
            // Gathers failures from ENI generation, connect, the simulator checks and master
            // configuration; all of these steps run before it is tested, and a failure ends Apply
            // before any slave is changed.
            bool connectFailed = false;

            //---- Ethernet connection
            //     Connect only when CoE or EEPROM online is checked

            if ((_changeCoe && UseOnlineOd) || (_changeEeprom && UseOnlineEeprom) || (_changeRegister && !UseNoRegister))
            {
                // Example: ChangeCoe with UseOnlineOd, or ChangeRegister with UseNoRegister false,
                // reaches this block; ChangeCoe with the offline OD alone does not connect at all.
                MemoryStream ms = new System.IO.MemoryStream();
                // The ENI goes into the memory stream first; ConfigureMaster below reads it from
                // there.
                if (!Device.GenerateEni(ms))
                {
                    connectFailed = true;
                }

                if (!Device.Connect())
                {
                    connectFailed = true;
                }
                // Rewinds the stream so ConfigureMaster reads from its start rather than from
                // where GenerateEni stopped.
                ms.Position = 0;

                // Only in simulator mode: a nonzero configuration checksum, a master version below
                // the first fixed threshold, or below the second one while the master state is
                // above zero, counts as a failure and disconnects.
                if (Device.SettingsData.Settings.Mode == EcDeviceCfgSettings.MasterMode.ESimulator)
                {
                    if ((Device.GetConfigCheckSum() != 0)
                        || (Device.IsMasterVersionSmaller("02.04.02.07", true))
                        || (Device.IsMasterVersionSmaller("02.05.01.00", true) && Device.GetMasterState() > 0))
                    {
                        Device.Disconnect();
                        connectFailed = true;
                    }
                }

                // Hands the ENI stream to the master; a false result disconnects and counts as a
                // failure as well.
                if (!Device.ConfigureMaster(ms, true))
                {
                    Device.Disconnect();
                    connectFailed = true;
                }

                if (connectFailed)
                {
                    // Only logs: no message box is shown and the Change* flags stay set, so the
                    // same selection can be applied again.
                    Logger.LogManager.GlobalLogger.LogError("Connection is not possible");
                    return;
                }
            }

            //---- initialization & store eeprom in scs file

            bool initFailed = false;
            // The slave pass runs inside the progress dialog helper; its result, true when any
            // slave failed, reaches initFailed through the closure.
            ProgressDialogViewModelHelper.Show(_mvm, LangMan[1703].Text, () =>
            {
                initFailed = GenerateOfflineAndInit();
            });


            //---- store online OD in scs file

            bool odFailed = false;
            // Online OD is read only when CoE changed, the online source is chosen and the default
            // OD is off; this case also made the block above connect the master.
            if (UseOnlineOd && !UseDefaultOfflineOd && _changeCoe)
            {
                ProgressDialogViewModelHelper.Show(_mvm, LangMan[1704].Text, () =>
                {
                    odFailed = GenerateOnlineOds();
                });
            }

            // Disconnects whenever the device is still connected, whether or not this Apply opened
            // the connection.
            if (Device.IsConnected)
                Device.Disconnect();

            Device.UpdateDependencies();

            // Clearing through the properties raises their change notifications, and CanApply then
            // turns the command off.
            ChangeOpMode = false;
            ChangeStartup = false;
            ChangeCoe = false;
            ChangeEeprom = false;
            ChangeRegister = false;

            IDialogService dialogService = ServiceLocator.Resolve<IDialogService>();
            // The information box appears only when neither pass reported a failure; otherwise the
            // exclamation box is shown.
            if (!initFailed && !odFailed)
            {
                dialogService.ShowMessageBox(_mvm, LangMan[2170].Text, EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                dialogService.ShowMessageBox(_mvm, LangMan[2171].Text, EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Returns true, not false, when any slave failed; every slave is still processed and
        /// written, so one failure does not stop the loop. Per slave, only groups whose Change*
        /// flag is set are copied from the template.
        /// </summary>
        private bool GenerateOfflineAndInit()
        {
            bool generateFailed = false;
            // The progress bar is sized to the slave count and advanced once per slave.
            using (EcProgressBar pb = EcProgressBar.Create(Device.Slaves.Count))
            {
                foreach (EcSlave slave in Device.Slaves)
                {
                    EcSlaveCfgSimulator simData = slave.SimulatorData;

                    //---- operation mode

                    if (_changeOpMode)
                    {
                        // Operation mode copies two values, IgnoreDownloadError and IsSimulated.
                        simData.Settings.IgnoreDownloadError = this.Settings.Settings.IgnoreDownloadError;
                        simData.Settings.IsSimulated = this.Settings.Settings.IsSimulated;
                    }

                    //---- startup

                    if (_changeStartup)
                    {
                        simData.Settings.PowerOff = this.Settings.Settings.PowerOff;
                    }

                    //---- CoE

                    if (_changeCoe)
                    {
                        // The default-OD choice is copied first and then decides: default clears
                        // Profile, offline generates an OD here, and online leaves the OD to
                        // GenerateOnlineOds.
                        simData.Settings.UseDefaultOfflineOd = this.Settings.Settings.UseDefaultOfflineOd;

                        if (UseDefaultOfflineOd)
                        {
                            simData.Settings.Profile = null;
                        }
                        else if (UseOfflineOd)
                        {
                            var od = simData.GenerateOfflineOd();
                            // A null OD marks the pass as failed, but the slave is still written
                            // below.
                            if (od == null)
                            {
                                generateFailed = true;
                            }
                        }
                    }

                    //---- EEPROM

                    if (_changeEeprom)
                    {
                        simData.Settings.UseDefaultOfflineEeprom = this.Settings.Settings.UseDefaultOfflineEeprom;

                        // Three-way choice: default clears Eeprom, otherwise the offline or online
                        // source generates one; a false result marks the pass as failed.
                        if (UseDefaultOfflineEeprom)
                        {
                            simData.Settings.Eeprom = null;
                        }
                        else if (UseOfflineEeprom)
                        {
                            if (!simData.GenerateOfflineEeprom())
                            {
                                generateFailed = true;
                            }
                        }
                        else if (UseOnlineEeprom)
                        {
                            if (!simData.GenerateOnlineEeprom())
                            {
                                generateFailed = true;
                            }
                        }
                    }

                    //---- Reg
                    
                    if (_changeRegister)
                    {
                        simData.Settings.UseNoRegister = this.Settings.Settings.UseNoRegister;

                        // With no register the stored register data is cleared; otherwise it is
                        // read online, which relies on the connection opened in Apply.
                        if (UseNoRegister)
                        {
                            simData.Settings.EscRegData = null;
                        }
                        else
                        {
                            if (!simData.GenerateOnlineRegister())
                            {
                                generateFailed = true;
                            }
                        }
                    }

                    //---- store scs file without generating binaries

                    slave.SimulatorData.Write(simData.Settings, true);

                    // Advanced after the write, so the bar counts slaves already stored.
                    pb.Update();
                }
            }
            return generateFailed;
        }

        /// <summary>
        /// Reads the CoE data from the connected master for each slave; returns true when any read
        /// failed and still goes on through the rest.
        /// </summary>
        private bool GenerateOnlineOds()
        {
            bool generateFailed = false;
            using (EcProgressBar pb = EcProgressBar.Create(Device.Slaves.Count))
            {
                foreach (EcSlave slave in Device.Slaves)
                {
                    EcSlaveCfgSimulator simData = slave.SimulatorData;
                    if (_changeCoe)
                    {
                        if (!simData.GenerateOnlineCoe())
                        {
                            generateFailed = true;
                        }
                    }
                    pb.Update();
                }
            }
            return generateFailed;
        }

        //======================================================================================== GENERIC NOTIFICATIONS

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            //---- only this view has to be updated ?
            
            if (code == NotificationCode.EConnected)
            {
                // A connection change refreshes this view at once only when the main dialog exists
                // and shows it; otherwise the refresh waits for OnActivation.
                if ((_deviceVm.MainDialogVm != null) && (_deviceVm.MainDialogVm.IsActiveView(this)))
                {
                    Update();
                }
                else
                {
                    _isRefreshPending = true;
                }
            }
        }

        /// <summary>
        /// Single refresh point used by OnRefresh, OnActivation and the connection notification.
        /// </summary>
        private void Update()
        {
            OnPropertyChanged("");
        }
    }
}
