/*
 * Exposes a device's script settings to WPF bindings and lets the user pick, edit and run script
 * files. There are eight script slots: start or stop, target or app, scan or diag. Each slot has
 * an enable flag, a delay flag, a delay value, a path and a file-name-only display. Every property
 * reads and writes straight through to Device.ScriptsData.Settings, so the view model keeps no
 * copy of its own. Three lazily built commands route a string parameter to SelectFile, EditScript
 * and ExecuteScript. Refresh requests are applied at once while this view is active; otherwise
 * they are held in _isRefreshPending until OnActivation.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using SeldaLor;
using EcResources.Logger;
using EcViewModel.DialogService;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    public class CfgMasterScriptsViewModel : ViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// The owning device view model, set once in the constructor; it supplies the device whose
        /// settings are bound here and the main dialog used as the owner of file dialogs and
        /// message boxes.
        /// </summary>
        private readonly DeviceViewModel _deviceVm;

        // This flag indicates that there is a refresh request pending.
        private bool _isRefreshPending;

        //user specified commands
        private RelayCommand _selectFileCommand;
        private RelayCommand _editScriptCommand;
        private RelayCommand _executeScriptCommand;


        #endregion

        #region Public Commands

        /// <summary>
        /// The command parameter must be one of the slot keys matched in SelectFile, such as
        /// "StartTargetScan"; any other string opens the dialog but stores nothing.
        /// </summary>
        public ICommand SelectFileCommand
        {
            get
            {
                // The command is created on first access and then reused, so every binding shares
                // one instance; the parameter goes through ToString, so a null parameter throws
                // before SelectFile runs.
                return _selectFileCommand ??
                       (_selectFileCommand =
                        new RelayCommand(param => this.SelectFile(param.ToString())));
            }
        }

        /// <summary>
        /// The command parameter is passed on as the script path, typically bound to one of the
        /// full-path script properties rather than the display name.
        /// </summary>
        public ICommand EditScriptCommand
        {
            get
            {
                return _editScriptCommand ??
                       (_editScriptCommand =
                        new RelayCommand(param => this.EditScript(param.ToString())));
            }
        }

        /// <summary>
        /// Like EditScriptCommand, the parameter is taken as the script path and handed to the
        /// device for execution.
        /// </summary>
        public ICommand ExecuteScriptCommand
        {
            get
            {
                return _executeScriptCommand ??
                       (_executeScriptCommand =
                        new RelayCommand(param => this.ExecuteScript(param.ToString())));
            }
        }

        #endregion

        #region EC Device properties

        /// <summary>
        /// Resolved on each access through _deviceVm, so every property below reflects whatever
        /// device object the device view model holds at the time.
        /// </summary>
        public EcDevice Device
        {
            get { return _deviceVm.Device; }
        }

        //scan scripts

        public bool EnableStartTargetScan
        {
            get { return Device.ScriptsData.Settings.EnableStartTargetScan; }
            // Turning this on also turns on its delay flag, but turning it off leaves the delay
            // flag as it was.
            set
            {
                // The equality guard keeps a binding that writes back an unchanged value from
                // touching the settings or raising change notices.
                if (Device.ScriptsData.Settings.EnableStartTargetScan != value)
                {
                    Device.ScriptsData.Settings.EnableStartTargetScan = value;
                    // In this setter the enable flag is stored before the delay flag is forced on;
                    // the other start setters do it in the opposite order, with the same final
                    // state.
                    if (value)
                    {
                        EnableStartTargetScanDelay = true;
                        OnPropertyChanged("EnableStartTargetScanDelay");
                    }
                    OnPropertyChanged("EnableStartTargetScan");
                }
            }
        }

        /// <summary>
        /// Can be set on its own, but StartTargetScan's enable setter forces it to true whenever
        /// the scan is enabled.
        /// </summary>
        public bool EnableStartTargetScanDelay
        {
            get { return Device.ScriptsData.Settings.EnableStartTargetScanDelay; }
            set
            {
                if (Device.ScriptsData.Settings.EnableStartTargetScanDelay != value)
                {
                    Device.ScriptsData.Settings.EnableStartTargetScanDelay = value;
                    OnPropertyChanged("EnableStartTargetScanDelay");
                }
            }
        }

        /// <summary>
        /// Holds the full path chosen in SelectFile; both this name and the derived display name
        /// are announced so the shown file name stays in step.
        /// </summary>
        public string StartTargetScanScript
        {
            get { return Device.ScriptsData.Settings.StartTargetScanScript; }
            set
            {
                if (Device.ScriptsData.Settings.StartTargetScanScript != value)
                {
                    Device.ScriptsData.Settings.StartTargetScanScript = value;
                    OnPropertyChanged("StartTargetScanScript");
                    OnPropertyChanged("StartTargetScanScriptDisplay");
                }
            }
        }

        /// <summary>
        /// An unsigned value, so a binding cannot store a negative delay; the unit is whatever the
        /// device settings use.
        /// </summary>
        public uint StartTargetScanDelay
        {
            get { return Device.ScriptsData.Settings.StartTargetScanDelay; }
            set
            {
                if (Device.ScriptsData.Settings.StartTargetScanDelay != value)
                {
                    Device.ScriptsData.Settings.StartTargetScanDelay = value;
                    OnPropertyChanged("StartTargetScanDelay");
                }
            }
        }

        /// <summary>
        /// Only the last path segment is shown: a path of "C:\Scripts\scan.txt" displays as
        /// "scan.txt". It is read-only and refreshed by the notice raised in the path setter.
        /// </summary>
        public string StartTargetScanScriptDisplay
        {
            get { return Path.GetFileName(Device.ScriptsData.Settings.StartTargetScanScript); }
        }

        /// <summary>
        /// Same coupling as the target scan: enabling forces the delay flag on, while disabling
        /// leaves it unchanged.
        /// </summary>
        public bool EnableStartAppScan
        {
            get { return Device.ScriptsData.Settings.EnableStartAppScan; }
            set
            {
                if (Device.ScriptsData.Settings.EnableStartAppScan != value)
                {
                    // Here the delay flag is switched on before the enable flag is stored, so
                    // listeners notified of the delay change still see the old enable value.
                    if (value)
                    {
                        EnableStartAppScanDelay = true;
                        OnPropertyChanged("EnableStartAppScanDelay");
                    }
                    Device.ScriptsData.Settings.EnableStartAppScan = value;
                    OnPropertyChanged("EnableStartAppScan");
                }
            }
        }

        /// <summary>
        /// Forced to true by EnableStartAppScan when that scan is enabled, and otherwise changed
        /// only through this setter.
        /// </summary>
        public bool EnableStartAppScanDelay
        {
            get { return Device.ScriptsData.Settings.EnableStartAppScanDelay; }
            set
            {
                if (Device.ScriptsData.Settings.EnableStartAppScanDelay != value)
                {
                    Device.ScriptsData.Settings.EnableStartAppScanDelay = value;
                    OnPropertyChanged("EnableStartAppScanDelay");
                }
            }
        }

        /// <summary>
        /// Written by SelectFile for the "StartAppScan" key; the display property is announced
        /// along with it.
        /// </summary>
        public string StartAppScanScript
        {
            get { return Device.ScriptsData.Settings.StartAppScanScript; }
            set
            {
                if (Device.ScriptsData.Settings.StartAppScanScript != value)
                {
                    Device.ScriptsData.Settings.StartAppScanScript = value;
                    OnPropertyChanged("StartAppScanScript");
                    OnPropertyChanged("StartAppScanScriptDisplay");
                }
            }
        }

        public uint StartAppScanDelay
        {
            get { return Device.ScriptsData.Settings.StartAppScanDelay; }
            set
            {
                if (Device.ScriptsData.Settings.StartAppScanDelay != value)
                {
                    Device.ScriptsData.Settings.StartAppScanDelay = value;
                    OnPropertyChanged("StartAppScanDelay");
                }
            }
        }

        /// <summary>
        /// Derived from StartAppScanScript each time it is read; a null path yields null from
        /// Path.GetFileName.
        /// </summary>
        public string StartAppScanScriptDisplay
        {
            get { return Path.GetFileName(Device.ScriptsData.Settings.StartAppScanScript); }
        }

        //diag scripts

        public bool EnableStartTargetDiag
        {
            get { return Device.ScriptsData.Settings.EnableStartTargetDiag; }
            // The diag start slots follow the same rule as the scan start slots: enabling forces
            // the matching delay flag on.
            set
            {
                if (Device.ScriptsData.Settings.EnableStartTargetDiag != value)
                {
                    if (value)
                    {
                        EnableStartTargetDiagDelay = true;
                        OnPropertyChanged("EnableStartTargetDiagDelay");
                    }
                    Device.ScriptsData.Settings.EnableStartTargetDiag = value;
                    OnPropertyChanged("EnableStartTargetDiag");
                }
            }
        }

        public bool EnableStartTargetDiagDelay
        {
            get { return Device.ScriptsData.Settings.EnableStartTargetDiagDelay; }
            set
            {
                if (Device.ScriptsData.Settings.EnableStartTargetDiagDelay != value)
                {
                    Device.ScriptsData.Settings.EnableStartTargetDiagDelay = value;
                    OnPropertyChanged("EnableStartTargetDiagDelay");
                }
            }
        }

        public string StartTargetDiagScript
        {
            get { return Device.ScriptsData.Settings.StartTargetDiagScript; }
            set
            {
                if (Device.ScriptsData.Settings.StartTargetDiagScript != value)
                {
                    Device.ScriptsData.Settings.StartTargetDiagScript = value;
                    OnPropertyChanged("StartTargetDiagScript");
                    OnPropertyChanged("StartTargetDiagScriptDisplay");
                }
            }
        }

        public uint StartTargetDiagDelay
        {
            get { return Device.ScriptsData.Settings.StartTargetDiagDelay; }
            set
            {
                if (Device.ScriptsData.Settings.StartTargetDiagDelay != value)
                {
                    Device.ScriptsData.Settings.StartTargetDiagDelay = value;
                    OnPropertyChanged("StartTargetDiagDelay");
                }
            }
        }

        public string StartTargetDiagScriptDisplay
        {
            get { return Path.GetFileName(Device.ScriptsData.Settings.StartTargetDiagScript); }
        }

        /// <summary>
        /// Enabling forces EnableStartAppDiagDelay on before the enable flag is stored; disabling
        /// only clears this flag.
        /// </summary>
        public bool EnableStartAppDiag
        {
            get { return Device.ScriptsData.Settings.EnableStartAppDiag; }
            set
            {
                if (Device.ScriptsData.Settings.EnableStartAppDiag != value)
                {
                    if (value)
                    {
                        EnableStartAppDiagDelay = true;
                        OnPropertyChanged("EnableStartAppDiagDelay");
                    }
                    Device.ScriptsData.Settings.EnableStartAppDiag = value;
                    OnPropertyChanged("EnableStartAppDiag");
                }
            }
        }

        public bool EnableStartAppDiagDelay
        {
            get { return Device.ScriptsData.Settings.EnableStartAppDiagDelay; }
            set
            {
                if (Device.ScriptsData.Settings.EnableStartAppDiagDelay != value)
                {
                    Device.ScriptsData.Settings.EnableStartAppDiagDelay = value;
                    OnPropertyChanged("EnableStartAppDiagDelay");
                }
            }
        }

        public string StartAppDiagScript
        {
            get { return Device.ScriptsData.Settings.StartAppDiagScript; }
            set
            {
                if (Device.ScriptsData.Settings.StartAppDiagScript != value)
                {
                    Device.ScriptsData.Settings.StartAppDiagScript = value;
                    OnPropertyChanged("StartAppDiagScript");
                    OnPropertyChanged("StartAppDiagScriptDisplay");
                }
            }
        }

        public uint StartAppDiagDelay
        {
            get { return Device.ScriptsData.Settings.StartAppDiagDelay; }
            set
            {
                if (Device.ScriptsData.Settings.StartAppDiagDelay != value)
                {
                    Device.ScriptsData.Settings.StartAppDiagDelay = value;
                    OnPropertyChanged("StartAppDiagDelay");
                }
            }
        }

        public string StartAppDiagScriptDisplay
        {
            get { return Path.GetFileName(Device.ScriptsData.Settings.StartAppDiagScript); }
        }

        //stop scans
        public bool EnableStopTargetScan
        {
            // Unlike the start slots, none of the stop slots touches its delay flag when enabled;
            // each of the four flags is independent.
            get { return Device.ScriptsData.Settings.EnableStopTargetScan; }
            set
            {
                if (Device.ScriptsData.Settings.EnableStopTargetScan != value)
                {
                    Device.ScriptsData.Settings.EnableStopTargetScan = value;
                    OnPropertyChanged("EnableStopTargetScan");
                }
            }
        }

        /// <summary>
        /// Changed only through this setter, since EnableStopTargetScan does not drive it.
        /// </summary>
        public bool EnableStopTargetScanDelay
        {
            get { return Device.ScriptsData.Settings.EnableStopTargetScanDelay; }
            set
            {
                if (Device.ScriptsData.Settings.EnableStopTargetScanDelay != value)
                {
                    Device.ScriptsData.Settings.EnableStopTargetScanDelay = value;
                    OnPropertyChanged("EnableStopTargetScanDelay");
                }
            }
        }

        public string StopTargetScanScript
        {
            get { return Device.ScriptsData.Settings.StopTargetScanScript; }
            set
            {
                if (Device.ScriptsData.Settings.StopTargetScanScript != value)
                {
                    Device.ScriptsData.Settings.StopTargetScanScript = value;
                    OnPropertyChanged("StopTargetScanScript");
                    OnPropertyChanged("StopTargetScanScriptDisplay");
                }
            }
        }

        public uint StopTargetScanDelay
        {
            get { return Device.ScriptsData.Settings.StopTargetScanDelay; }
            set
            {
                if (Device.ScriptsData.Settings.StopTargetScanDelay != value)
                {
                    Device.ScriptsData.Settings.StopTargetScanDelay = value;
                    OnPropertyChanged("StopTargetScanDelay");
                }
            }
        }

        public string StopTargetScanScriptDisplay
        {
            get { return Path.GetFileName(Device.ScriptsData.Settings.StopTargetScanScript); }
        }

        /// <summary>
        /// Independent of EnableStopAppScanDelay, which must be set on its own.
        /// </summary>
        public bool EnableStopAppScan
        {
            get { return Device.ScriptsData.Settings.EnableStopAppScan; }
            set
            {
                if (Device.ScriptsData.Settings.EnableStopAppScan != value)
                {
                    Device.ScriptsData.Settings.EnableStopAppScan = value;
                    OnPropertyChanged("EnableStopAppScan");
                }
            }
        }

        public bool EnableStopAppScanDelay
        {
            get { return Device.ScriptsData.Settings.EnableStopAppScanDelay; }
            set
            {
                if (Device.ScriptsData.Settings.EnableStopAppScanDelay != value)
                {
                    Device.ScriptsData.Settings.EnableStopAppScanDelay = value;
                    OnPropertyChanged("EnableStopAppScanDelay");
                }
            }
        }

        public string StopAppScanScript
        {
            get { return Device.ScriptsData.Settings.StopAppScanScript; }
            set
            {
                if (Device.ScriptsData.Settings.StopAppScanScript != value)
                {
                    Device.ScriptsData.Settings.StopAppScanScript = value;
                    OnPropertyChanged("StopAppScanScript");
                    OnPropertyChanged("StopAppScanScriptDisplay");
                }
            }
        }

        public uint StopAppScanDelay
        {
            get { return Device.ScriptsData.Settings.StopAppScanDelay; }
            set
            {
                if (Device.ScriptsData.Settings.StopAppScanDelay != value)
                {
                    Device.ScriptsData.Settings.StopAppScanDelay = value;
                    OnPropertyChanged("StopAppScanDelay");
                }
            }
        }

        public string StopAppScanScriptDisplay
        {
            get { return Path.GetFileName(Device.ScriptsData.Settings.StopAppScanScript); }
        }

        //stop diag

        public bool EnableStopTargetDiag
        {
            // Stop diag flags follow the stop scan pattern, with no coupling to their delay flags.
            get { return Device.ScriptsData.Settings.EnableStopTargetDiag; }
            set
            {
                if (Device.ScriptsData.Settings.EnableStopTargetDiag != value)
                {
                    Device.ScriptsData.Settings.EnableStopTargetDiag = value;
                    OnPropertyChanged("EnableStopTargetDiag");
                }
            }
        }

        public bool EnableStopTargetDiagDelay
        {
            get { return Device.ScriptsData.Settings.EnableStopTargetDiagDelay; }
            set
            {
                if (Device.ScriptsData.Settings.EnableStopTargetDiagDelay != value)
                {
                    Device.ScriptsData.Settings.EnableStopTargetDiagDelay = value;
                    OnPropertyChanged("EnableStopTargetDiagDelay");
                }
            }
        }

        public string StopTargetDiagScript
        {
            get { return Device.ScriptsData.Settings.StopTargetDiagScript; }
            set
            {
                if (Device.ScriptsData.Settings.StopTargetDiagScript != value)
                {
                    Device.ScriptsData.Settings.StopTargetDiagScript = value;
                    OnPropertyChanged("StopTargetDiagScript");
                    OnPropertyChanged("StopTargetDiagScriptDisplay");
                }
            }
        }

        public uint StopTargetDiagDelay
        {
            get { return Device.ScriptsData.Settings.StopTargetDiagDelay; }
            set
            {
                if (Device.ScriptsData.Settings.StopTargetDiagDelay != value)
                {
                    Device.ScriptsData.Settings.StopTargetDiagDelay = value;
                    OnPropertyChanged("StopTargetDiagDelay");
                }
            }
        }

        public string StopTargetDiagScriptDisplay
        {
            get { return Path.GetFileName(Device.ScriptsData.Settings.StopTargetDiagScript); }
        }

        /// <summary>
        /// Like the other stop flags, this one changes only its own setting and raises only its own
        /// notice.
        /// </summary>
        public bool EnableStopAppDiag
        {
            get { return Device.ScriptsData.Settings.EnableStopAppDiag; }
            set
            {
                if (Device.ScriptsData.Settings.EnableStopAppDiag != value)
                {
                    Device.ScriptsData.Settings.EnableStopAppDiag = value;
                    OnPropertyChanged("EnableStopAppDiag");
                }
            }
        }

        public bool EnableStopAppDiagDelay
        {
            get { return Device.ScriptsData.Settings.EnableStopAppDiagDelay; }
            set
            {
                if (Device.ScriptsData.Settings.EnableStopAppDiagDelay != value)
                {
                    Device.ScriptsData.Settings.EnableStopAppDiagDelay = value;
                    OnPropertyChanged("EnableStopAppDiagDelay");
                }
            }
        }

        public string StopAppDiagScript
        {
            get { return Device.ScriptsData.Settings.StopAppDiagScript; }
            set
            {
                if (Device.ScriptsData.Settings.StopAppDiagScript != value)
                {
                    Device.ScriptsData.Settings.StopAppDiagScript = value;
                    OnPropertyChanged("StopAppDiagScript");
                    OnPropertyChanged("StopAppDiagScriptDisplay");
                }
            }
        }

        public uint StopAppDiagDelay
        {
            get { return Device.ScriptsData.Settings.StopAppDiagDelay; }
            set
            {
                if (Device.ScriptsData.Settings.StopAppDiagDelay != value)
                {
                    Device.ScriptsData.Settings.StopAppDiagDelay = value;
                    OnPropertyChanged("StopAppDiagDelay");
                }
            }
        }

        /// <summary>
        /// Same file-name-only derivation as the other display properties, refreshed when
        /// StopAppDiagScript changes.
        /// </summary>
        public string StopAppDiagScriptDisplay
        {
            get { return Path.GetFileName(Device.ScriptsData.Settings.StopAppDiagScript); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Every other member dereferences _deviceVm, so the view model is usable only when a
        /// non-null device view model is supplied.
        /// </summary>
        public CfgMasterScriptsViewModel(DeviceViewModel deviceVm)
        {
            // If AssertArgument returns true, the constructor returns before storing the argument,
            // and _deviceVm stays null.
            if (InternalError.AssertArgument(deviceVm != null,
                                             "CfgMasterRealtimeViewModel: deviceVm is null"))
                return;

            _deviceVm = deviceVm;
        }

        #endregion

        #region ViewModelBase overrides

        /// <summary>
        /// Notfies the view model that its associated view has become active.
        /// </summary>
        public override void OnActivation()
        {
            // The base activation runs first, and any refresh deferred while the view was hidden
            // is applied afterwards.
            base.OnActivation();

            // The flag is cleared before Update so the pending refresh is applied only once per
            // activation.
            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                Update();
            }
        }

        /// <summary>
        /// Is called when its associated device request a refresh 
        /// of its content.
        /// </summary>
        public override void OnRefresh()
        {
            // A device-requested refresh is applied at once, whether or not this view is active.
            Update();
        }

        /// <summary>
        /// Is called when the device sends a hardware notification.
        /// </summary>
        /// <param name="code">The code of the notification.</param>
        /// <param name="data">Additional data related to the hw notification.</param>
        /// <param name="msg">Notification message.</param>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // Only the scripts-tab change notification matters here; every other code is ignored.
            if (code == NotificationCode.EOnScriptsTabChanged)
            {
                // When the main dialog is missing or another view is active, the refresh is
                // deferred by setting _isRefreshPending, which OnActivation later consumes;
                // several deferred notifications collapse into a single refresh.
                if (_deviceVm.MainDialogVm != null && _deviceVm.MainDialogVm.IsActiveView(this))
                    Update();
                else
                    _isRefreshPending = true;
            }
        }

        #endregion

        private void Update()
        {
            // An empty property name signals that all properties changed, so bindings re-read
            // every setting from the device at once.
            OnPropertyChanged("");
        }


        /// <summary>
        /// Opens a single-selection file dialog for the slot named by the key, starting in the
        /// folder of that slot's current script, and stores the chosen path through the slot's
        /// property setter.
        /// </summary>
        private void SelectFile(String script)
        {
            // A fresh dialog model is built for each call, with an empty file name and a localized
            // title, so no selection carries over from an earlier pick.
            IOpenFileDialog fileDialog = new OpenFileDialogViewModel();
            fileDialog.FileName = "";
            fileDialog.Title = LangMan[LangResource.SelectScript].Text; 
            fileDialog.Multiselect = false;

            // Set the file name and default directory
            switch (script)
            {
                // The keys here must match the command parameters used by the view; an
                // unrecognised key leaves InitialDirectory unset.
                case "StartTargetScan":
                    // The folder of the current path is used only if it exists; for
                    // "C:\Scripts\scan.txt" the dialog opens in "C:\Scripts". A null path gives a
                    // null folder, which Directory.Exists reports as missing.
                    if (Directory.Exists(Path.GetDirectoryName(StartTargetScanScript)))
                        fileDialog.InitialDirectory = Path.GetDirectoryName(StartTargetScanScript);
                    break;
                case "StartAppScan":
                    if (Directory.Exists(Path.GetDirectoryName(StartAppScanScript)))
                        fileDialog.InitialDirectory = Path.GetDirectoryName(StartAppScanScript);
                    break;
                case "StopTargetScan":
                    if (Directory.Exists(Path.GetDirectoryName(StopTargetScanScript)))
                        fileDialog.InitialDirectory = Path.GetDirectoryName(StopTargetScanScript);
                    break;
                case "StopAppScan":
                    if (Directory.Exists(Path.GetDirectoryName(StopAppScanScript)))
                        fileDialog.InitialDirectory = Path.GetDirectoryName(StopAppScanScript);
                    break;
                case "StartTargetDiag":
                    if (Directory.Exists(Path.GetDirectoryName(StartTargetDiagScript)))
                        fileDialog.InitialDirectory = Path.GetDirectoryName(StartTargetDiagScript);
                    break;
                case "StartAppDiag":
                    if (Directory.Exists(Path.GetDirectoryName(StartAppDiagScript)))
                        fileDialog.InitialDirectory = Path.GetDirectoryName(StartAppDiagScript);
                    break;
                case "StopTargetDiag":
                    if (Directory.Exists(Path.GetDirectoryName(StopTargetDiagScript)))
                        fileDialog.InitialDirectory = Path.GetDirectoryName(StopTargetDiagScript);
                    break;
                case "StopAppDiag":
                    if (Directory.Exists(Path.GetDirectoryName(StopAppDiagScript)))
                        fileDialog.InitialDirectory = Path.GetDirectoryName(StopAppDiagScript);
                    break;
            }

            // The dialog service is resolved at call time, so a registration must exist in the
            // service locator before the command runs.
            var service = ServiceLocator.Resolve<IDialogService>();
            // The main dialog is passed as the owner; a false result from the service, such as a
            // cancelled dialog, leaves every setting unchanged.
            if (service.ShowOpenFileDialog(_deviceVm.MainDialogVm, fileDialog))
            {
                // A null file name is skipped even after a successful dialog, so no slot is
                // cleared by this path.
                if (fileDialog.FileName != null)
                {
                    // The same key chooses the destination slot, so one key always reads and
                    // writes the same script setting.
                    switch (script)
                    {
                        case "StartTargetScan":
                            // Assigning through the property rather than the settings object
                            // raises change notices for both the path and its display name.
                            StartTargetScanScript = fileDialog.FileName;
                            break;
                        case "StartAppScan":
                            StartAppScanScript = fileDialog.FileName;
                            break;
                        case "StopTargetScan":
                            StopTargetScanScript = fileDialog.FileName;
                            break;
                        case "StopAppScan":
                            StopAppScanScript = fileDialog.FileName;
                            break;
                        case "StartTargetDiag":
                            StartTargetDiagScript = fileDialog.FileName;
                            break;
                        case "StartAppDiag":
                            StartAppDiagScript = fileDialog.FileName;
                            break;
                        case "StopTargetDiag":
                            StopTargetDiagScript = fileDialog.FileName;
                            break;
                        case "StopAppDiag":
                            StopAppDiagScript = fileDialog.FileName;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Hands the path to the device's edit routine and shows a localized error box only when
        /// that routine reports failure.
        /// </summary>
        private void EditScript(String path)
        {
            // A true result from the device means success, and nothing more is done.
            if (_deviceVm.Device.EditScript(path))
                return;

            //error handling
            var service = ServiceLocator.Resolve<IDialogService>();
            // The localized script error text is shown with the product name as caption, owned by
            // the main dialog, with only an OK button.
            service.ShowMessageBox(_deviceVm.MainDialogVm, LangMan[LangResource.ScriptError].Text, EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Mirrors EditScript: the device runs the script and reports success as a boolean, and
        /// only a false result reaches the error dialog.
        /// </summary>
        private void ExecuteScript(String path)
        {
            // The path is passed unchanged; checks on the file are left to the device's
            // ExecuteScript.
            if (_deviceVm.Device.ExecuteScript(path))
                return;

            //error handling
            var service = ServiceLocator.Resolve<IDialogService>();
            // The same message as for an edit failure, so the user is not told whether editing or
            // execution failed.
            service.ShowMessageBox(_deviceVm.MainDialogVm, LangMan[LangResource.ScriptError].Text, EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
