/*
 * Shows one bus master device as a tree node and runs its configuration and diagnosis actions.
 * Commands built on first use call action methods, and each action's Can property gates it by
 * disposal, multi-selection, operation mode and device mode. Device notifications arrive off the
 * GUI thread; GenericNotificationJobHandler queues them and the scheduler job drains them into
 * GenericNotificationHandler. That handler rebuilds child nodes, moves the selection, updates
 * icons and handles reconnects, then forwards each notification to every sub view model and to
 * RootSlaveVm. Scan, Configure and PdoOrMdpScan connect when needed, run their work behind a
 * progress dialog, and disconnect only if they opened the connection. Use Create, so that Init
 * fills ViewModels before "General" is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SeldaLor;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using EcViewModel.ItemVM;
using EcResources.Logger;
using EcEniEngine;
using EcEniEngine.Xml.Ebi;
using EcViewPlugin;


namespace EcViewModel.TreeVM
{
    /// <summary>
    /// Tree node for one master device. It owns the device's sub view models, a private scheduler
    /// with one notification job, and two prebuilt context menus, and it disposes the EcDevice
    /// along with itself.
    /// </summary>
    public class DeviceViewModel : TreeViewSubItemViewModel
    {
        #region Commands

        private RelayCommand _scanCommand;
        public ICommand ScanCommand
        {
            get
            {
                // The command is built on first read. While the node is disposing and no command
                // exists yet, the getter returns null instead of creating one. The other getters
                // that test IsDisposing follow the same rule.
                if (_scanCommand == null & !IsDisposing)
                    _scanCommand = new RelayCommand(param => Scan(), param => CanScan);
                return _scanCommand;
            }
        }

        private RelayCommand _appendCommand;
        public ICommand AppendCommand
        {
            get
            {
                if (_appendCommand == null & !IsDisposing)
                    _appendCommand = new RelayCommand(param => Append(), param => CanAppend);
                return _appendCommand;
            }
        }

        private RelayCommand _pasteCommand;
        public ICommand PasteCommand
        {
            get
            {
                // Unlike most commands here, this one is created even while disposing;
                // CanPasteSlave still returns false in that state, so it cannot execute.
                if (_pasteCommand == null)
                    _pasteCommand = new RelayCommand(param => PasteSlave(), param => CanPasteSlave);
                return _pasteCommand;
            }
        }

        private RelayCommand _expandAllCommand;
        public ICommand ExpandAllCommand
        {
            get
            {
                if (_expandAllCommand == null & !IsDisposing)
                    _expandAllCommand = new RelayCommand(param => ExpandAll(), param => CanExpandAll);
                return _expandAllCommand;
            }
        }

        private RelayCommand _collapseAllCommand;
        public ICommand CollapseAllCommand
        {
            get
            {
                if (_collapseAllCommand == null & !IsDisposing)
                    _collapseAllCommand = new RelayCommand(param => CollapseAll(), param => CanCollapseAll);
                return _collapseAllCommand;
            }
        }

        private RelayCommand _resetSlaveNamesCommand;

        public ICommand ResetSlaveNamesCommand
        {
            get
            {
                if (_resetSlaveNamesCommand == null & !IsDisposing)
                    _resetSlaveNamesCommand = new RelayCommand(param => ResetSlaveNames(), param => CanResetSlaveNames);
                return _resetSlaveNamesCommand;
            }
        }

        private RelayCommand _resetSlaveAddressesCommand;

        public ICommand ResetSlaveAddressesCommand
        {
            get
            {
                if (_resetSlaveAddressesCommand == null & !IsDisposing)
                    _resetSlaveAddressesCommand = new RelayCommand(param => ResetSlaveAddresses(),
                                                                   param => CanResetSlaveAddresses);
                return _resetSlaveAddressesCommand;
            }
        }

        private RelayCommand _removeCommand;
        public ICommand RemoveCommand
        {
            get
            {
                if (_removeCommand == null & !IsDisposing)
                    _removeCommand = new RelayCommand(param => Remove(false), param => CanRemove);
                return _removeCommand;
            }
        }

        private RelayCommand _disconnectCommand;
        public ICommand DisconnectCommand
        {
            get
            {
                if (_disconnectCommand == null & !IsDisposing)
                    _disconnectCommand = new RelayCommand(param => Disconnect(), param => CanDisconnect);
                return _disconnectCommand;
            }
        }

        private RelayCommand _generateEniCommand;
        public ICommand GenerateEniCommand
        {
            get
            {
                if (_generateEniCommand == null & !IsDisposing)
                    _generateEniCommand = new RelayCommand(param => GenerateEni(), param => CanGenerateEni);
                return _generateEniCommand;
            }
        }

        private RelayCommand _exportEniBuilderConfigCommand;
        public ICommand ExportEniBuilderConfigCommand
        {
            get
            {
                if (_exportEniBuilderConfigCommand == null & !IsDisposing)
                    _exportEniBuilderConfigCommand = new RelayCommand(param => ExportEniBuilderConfig(),
                                                                      param => CanExportEniBuilderConfig);
                return _exportEniBuilderConfigCommand;
            }
        }

        private RelayCommand _importEniBuilderConfigCommand;

        public ICommand ImportEniBuilderConfigCommand
        {
            get
            {
                if (_importEniBuilderConfigCommand == null & !IsDisposing)
                    _importEniBuilderConfigCommand = new RelayCommand(param => ImportEniBuilderConfig(),
                                                                      param => CanImportEniBuilderConfig);
                return _importEniBuilderConfigCommand;
            }
        }

        private RelayCommand _exportEsi2CHeaderCommand;
        public ICommand ExportEsi2CHeaderCommand
        {
            get
            {
                if (_exportEsi2CHeaderCommand == null & !IsDisposing)
                    _exportEsi2CHeaderCommand = new RelayCommand(param => ExportEsi2CHeader(),
                                                                 param => CanExportEsi2CHeader);
                return _exportEsi2CHeaderCommand;
            }
        }

        private RelayCommand _exportExiCommand;
        public ICommand ExportExiCommand
        {
            get
            {
                if (_exportExiCommand == null & !IsDisposing)
                    _exportExiCommand = new RelayCommand(param => ExportExi(), param => CanExportExi);
                return _exportExiCommand;
            }
        }

        private RelayCommand _importEniCommand;

        public ICommand ImportEniCommand
        {
            get
            {
                // No IsDisposing test here, so the command is created at any time; CanImportEni
                // returns false while disposing.
                if (_importEniCommand == null)
                    _importEniCommand = new RelayCommand(param => ImportEni(), param => CanImportEni);
                return _importEniCommand;
            }
        }

        private RelayCommand _changeMasterUnitCommand;

        public ICommand ChangeMasterUnitCommand
        {
            get
            {
                if (_changeMasterUnitCommand == null & !IsDisposing)
                    _changeMasterUnitCommand = new RelayCommand(param => ChangeMasterUnit(), param => CanChangeMasterUnit);
                return _changeMasterUnitCommand;
            }
        }

        private RelayCommand _addLinkedEcSimulatorUnitCommand;
        public ICommand AddLinkedEcSimulatorUnitCommand
        {
            get
            {
                if (_addLinkedEcSimulatorUnitCommand == null & !IsDisposing)
                    _addLinkedEcSimulatorUnitCommand = new RelayCommand(param => AddLinkedEcSimulatorUnit(),
                                                                        param => CanAddLinkedEcSimulatorUnit);
                return _addLinkedEcSimulatorUnitCommand;
            }
        }

        private RelayCommand _removeLinkedEcSimulatorUnitCommand;
        public ICommand RemoveLinkedEcSimulatorUnitCommand
        {
            get
            {
                if (_removeLinkedEcSimulatorUnitCommand == null & !IsDisposing)
                    _removeLinkedEcSimulatorUnitCommand = new RelayCommand(
                        param => RemoveLinkedEcSimulatorUnit(false),param => CanRemoveLinkedEcSimulatorUnit);
                return _removeLinkedEcSimulatorUnitCommand;
            }
        }

        private RelayCommand _editTopologyCommand;
        public ICommand EditTopologyCommand
        {
            get
            {
                if (_editTopologyCommand == null & !IsDisposing)
                    _editTopologyCommand = new RelayCommand(param => EditTopology(), param => CanEditTopology);
                return _editTopologyCommand;
            }
        }

        private RelayCommand _showMasterDiffCommand;
        public ICommand ShowMasterDiffCommand
        {
            get
            {
                // Created regardless of disposal; CanShowMasterDiff blocks execution while
                // disposing.
                if (_showMasterDiffCommand == null)
                    _showMasterDiffCommand = new RelayCommand(param => ShowMasterDiff(), param => CanShowMasterDiff);
                return _showMasterDiffCommand;
            }
        }

        private RelayCommand _showEoeEndpointCommand;

        public ICommand ShowEoeEndpointCommand
        {
            get
            {
                if (_showEoeEndpointCommand == null)
                    _showEoeEndpointCommand = new RelayCommand(param => ShowEoeEndpoint(), param => CanShowEoeEndpoint);
                return _showEoeEndpointCommand;
            }
        }

        private RelayCommand _clearErrorCountersCommand;
        public ICommand ClearErrorCountersCommand
        {
            get
            {
                if (_clearErrorCountersCommand == null & !IsDisposing)
                    _clearErrorCountersCommand = new RelayCommand(param => ClearErrorCounters(),
                                                                  param => CanClearErrorCounters);
                return _clearErrorCountersCommand;
            }
        }

        private RelayCommand _clearTreeWarningsCommand;
        public ICommand ClearTreeWarningsCommand
        {
            get
            {
                if (_clearTreeWarningsCommand == null & !IsDisposing)
                    _clearTreeWarningsCommand = new RelayCommand(param => ClearTreeWarnings(),
                                                                 param => CanClearTreeWarnings);
                return _clearTreeWarningsCommand;
            }
        }

        private RelayCommand _enableHardwareDiagnosticsCommand;

        public ICommand EnableHardwareDiagnosticsCommand
        {
            get
            {
                if (_enableHardwareDiagnosticsCommand == null & !IsDisposing)
                    _enableHardwareDiagnosticsCommand = new RelayCommand(param => EnableHardwareDiagnostics(),
                                                                         param => CanEnableHardwareDiagnostics);
                return _enableHardwareDiagnosticsCommand;
            }
        }

        private RelayCommand _enablePerfMonitoringCommand;
        public ICommand EnablePerfMonitoringCommand
        {
            get
            {
                // Created regardless of disposal; CanEnablePerfMonitoring blocks execution while
                // disposing.
                if (_enablePerfMonitoringCommand == null)
                    _enablePerfMonitoringCommand = new RelayCommand(param => EnablePerfMonitoring(),
                                                                    param => CanEnablePerfMonitoring);
                return _enablePerfMonitoringCommand;
            }
        }

        private RelayCommand _saveSnapshotCommand;
        public ICommand SaveSnapshotCommand
        {
            get
            {
                if (_saveSnapshotCommand == null & !IsDisposing)
                    _saveSnapshotCommand = new RelayCommand(param => SaveSnapshot(), param => CanSaveSnapshot);
                return _saveSnapshotCommand;
            }
        }

        private RelayCommand _autoSaveSnapshotCommand;
        public ICommand AutoSaveSnapshotCommand
        {
            get
            {
                if (_autoSaveSnapshotCommand == null & !IsDisposing)
                    _autoSaveSnapshotCommand = new RelayCommand(param => AutoSaveSnapshot(), param => CanAutoSaveSnapshot);
                return _autoSaveSnapshotCommand;
            }
        }

        #endregion

        #region Properties

        public IEcCustomPropertyList CustomProperties
        {
            get { return Device.CustomProperties; }
        }

        /// <summary>
        /// Reads the mode from the "General" sub view model. The dictionary indexer throws if the
        /// key is absent, so this must not be read before Init has filled ViewModels.
        /// </summary>
        public EcDeviceCfgSettings.MasterMode CurrentMode
        {
            get { return ((CfgMasterGeneralViewModel)ViewModels["General"]).CurrentMode; }
        }

        /// <summary>
        /// Returns false while disposing, because Device is released and set to null during
        /// disposal.
        /// </summary>
        public bool IsMailboxGatewayMode
        {
            get
            {
                if (IsDisposing) return false;
                return Device.IsMailboxGatewayMaster();
            }
        }

        public bool IsMonitorRasMode
        {
            get
            {
                if (IsDisposing) return false;
                return Device.IsMonitorRas();
            }
        }

        public bool IsSimulatorRasMode
        {
            get
            {
                if (IsDisposing) return false;
                return Device.IsSimulatorRas();
            }
        }

        public bool IsCaptureFileMode
        {
            // Unlike the RAS mode properties, this has no IsDisposing guard and relies on the
            // "General" entry still being present.
            get { return ((CfgMasterGeneralViewModel)ViewModels["General"]).CurrentMode == EcDeviceCfgSettings.MasterMode.ECaptureFile; }
        }

        public bool IsPcapFileMode
        {
            get
            {
                return ((CfgMasterGeneralViewModel)ViewModels["General"]).CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile;
            }
        }

        public bool IsJobTaskStopped
        {
            get { return Device.IsJobTaskStopped(); }
        }

        public bool IsNotCaptureFileMode
        {
            get { return !IsCaptureFileMode; }
        }

        /// <summary>
        /// Returns a Visibility despite its name: Visible only when the device is not in monitor
        /// RAS mode and the inspector mode setting is off.
        /// </summary>
        public Visibility IsNotMonitorMode
        {
            get { return !IsMonitorRasMode && !ViewModelSettings.UseEcInspectorMode? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Also hides the state machine for simulator devices, on top of the conditions used by
        /// IsNotMonitorMode.
        /// </summary>
        public Visibility IsStateMachineVisible
        {
            get { return !IsMonitorRasMode && !IsSimulator && !ViewModelSettings.UseEcInspectorMode? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// True for a standalone simulator unit, a linked simulator unit, or a device running in
        /// simulator RAS mode.
        /// </summary>
        public bool IsSimulator
        {
            get
            {
                if (IsDisposing) return false;
                return Device.IsStandaloneSimulatorUnit || Device.IsLinkedSimulatorUnit || IsSimulatorRasMode;
            }
        }

        public bool IsStandaloneSimulatorUnit
        {
            get { return Device.IsStandaloneSimulatorUnit; }
        }

        public bool HasLinkedSimulatorUnit
        {
            get { return Device.LinkedSimulatorUnit != null; }
        }

        public bool IsLinkedSimulatorUnit
        {
            get { return Device.IsLinkedSimulatorUnit; }
        }

        /// <summary>
        /// Script mode counts as active when the EMI scripts group is visible; Scan uses this to
        /// decide whether start and stop scripts run.
        /// </summary>
        public bool IsScriptModeActive
        {
            get { return Emi.ScriptsGrp.Visible; }
        }

        /// <summary>
        /// Automatic capture recording applies only outside capture-file mode and only while the
        /// device's automatic mode flag is set.
        /// </summary>
        public bool IsAutoCaptureFileRecMode
        {
            get { return (IsNotCaptureFileMode && Device.EnableAutomaticMode); }
        }

        /// <summary>
        /// Countdown text for the next automatic snapshot, formatted as hours, minutes and seconds
        /// into a localized template.
        /// </summary>
        public string NextAutoSaveSnapshot
        {
            get
            {
                DateTime now = DateTime.Now;
                // A null NextSaveDeviceState counts as "now", so the remaining time is zero.
                TimeSpan remainingTime = (Device.NextSaveDeviceState ?? now) - now;
                // Shows zeros while a save is running or once the due time has passed. Otherwise
                // hours come from TotalHours, so they do not wrap at a day: 26 h 5 min 30 s gives
                // 26, 5, 30, and 1 h 5 min 30 s gives 1, 5, 30.
                if (Device.AutomaticModeActive || remainingTime.TotalSeconds < 0)
                    return string.Format(LangMan[5647].Text, 0, 0, 0);
                else
                    return string.Format(LangMan[5647].Text, (uint) remainingTime.TotalHours, remainingTime.Minutes, remainingTime.Seconds);
            }
        }

        private string _connectedString;
        public string ConnectedString
        {
            get { return _connectedString; }
            set
            {
                // Text is rebuilt only on a real change, so the tree label gets or loses the
                // connected suffix exactly when the string changes.
                if (_connectedString != value)
                {
                    _connectedString = value;
                    OnPropertyChanged("ConnectedString");
                    Text = DeviceName + ConnectedString;
                }
            }
        }

        /// <summary>
        /// Set to null in OnDispose and replaced while GenerateEniVariants reloads configurations.
        /// Many members test it for null or IsDisposing for that reason.
        /// </summary>
        public EcDevice Device
        {
            get; private set;
        }

        /// <summary>
        /// A private scheduler per device node; it hosts the single job that drains queued
        /// notifications.
        /// </summary>
        public EcScheduler Scheduler { get; private set; }
        public EcEmi Emi { get { return Device.Emi; } }

        public EcMasterUnitState State
        {
            get
            {
                // Reports Disconnected once Device has been cleared by disposal.
                if (Device == null) return EcMasterUnitState.EDisconnected;
                return Device.State;
            }
        }

        public SlaveViewModel RootSlaveVm
        {
            get; private set;
        }

        /// <summary>
        /// The flat or classic slave tree built from Device, depending on the main dialog's tree
        /// style. It is rebuilt on update-tree notifications and when UpdateChildren is asked to
        /// follow a style change.
        /// </summary>
        public EcSlaveTreeNode SlavesInCurrentTreeStyle
        {
            get; private set;
        }

        public string DeviceName
        {
            get
            {
                // In SET boot mode the tree shows a fixed localized label instead of the device's
                // own name.
                if (ViewModelSettings.BootMode == BootMode.SET)
                    return Device == null ? null : LangMan[100601].Text;
                else
                    return Device == null ? null : Device.Name;
            }
        }

        /// <summary>
        /// Remembers the answer to the "go to operational" question across Configure calls. -1
        /// means not decided; 0 means declined; 1 means switch to Op; 2 is set in inspector mode,
        /// where no state change follows.
        /// </summary>
        public int SetToOperational { get; set; }

        public LogManager Logger
        {
            get { return MainDialogVm.Logger;}
        }

        /// <summary>
        /// Sub view models keyed by fixed names. Other members cast entries such as "General" and
        /// "GeneralDiag" to concrete types, so keys and types must stay in step with Init.
        /// </summary>
        public Dictionary<string, ViewModelBase> ViewModels { get; private set; }
        /// <summary>
        /// Two prebuilt menus. OnOperationModeSwitch copies the items of one of them into the
        /// shared ContextMenu.
        /// </summary>
        private readonly MenuItemViewModel _cfgContextMenu = new MenuItemViewModel();
        private readonly MenuItemViewModel _diagContextMenu = new MenuItemViewModel();

        public MenuItemViewModel SelectSnapshotMenuItem { get; private set; }
        public string[] Snapshots { get; private set; }
        public string Snapshot { get; set;}

        public MenuItemViewModel DiagAutoSaveSnapshotMenu { get; private set; }
        public MenuItemViewModel DiagHardwareDiagnosticsMenu { get; private set; }
        #endregion

        /// <summary>
        /// The last chosen file names for each export. The next export proposes the same base name
        /// instead of one derived from the project.
        /// </summary>
        private string _lastEniFileName;
        private string _lastExiFileName;
        private string _lastEbiFileName;
        private string _lastDemoConfigFileName;
        /// <summary>
        /// Thread-pool timer with a 50 ms period that only asks the scheduler to process without
        /// GUI access.
        /// </summary>
        private System.Threading.Timer _timerWithNoGuiAccess;
        /// <summary>
        /// Thread-safe queue that receives device notifications; the scheduler job drains it.
        /// </summary>
        private GenericNotificationJobHandler _jobHandler;
        private EcScheduler.Job _job;

        /// <summary>
        /// Constructs and then calls Init. The sub view models are created in Init rather than in
        /// the constructor, so callers should use this factory.
        /// </summary>
        public static DeviceViewModel Create(EcDevice device, IoDevicesViewModel parent)
        {
            DeviceViewModel vm = new DeviceViewModel(device, parent);
            vm.Init();
            return vm;
        }

        protected DeviceViewModel(EcDevice device, IoDevicesViewModel parent)
            : base(parent)
        {
            // If the assertion helper returns true, construction stops here and Device, ViewModels
            // and the scheduler stay unset.
            if (InternalError.AssertArgument(device != null, "DeviceViewModel: device is null."))
                return;


            ViewModels = new Dictionary<string, ViewModelBase>();
            MainDialogVm = parent.MainDialogVm;
            Device = device;
            // The scheduler and its job are created before the timer starts and before the event
            // subscription, so the first notification already has a job to queue into.
            Scheduler = new EcScheduler();
            _jobHandler = new GenericNotificationJobHandler(this);
            _job = Scheduler.CreateJob(_jobHandler);
            // -1 means the operational question has not been decided yet; Configure changes it.
            SetToOperational = -1;

            // Builds the slave tree in the current style; RootSlaveVm is created from its root
            // node.
            SlavesInCurrentTreeStyle = MainDialogVm.CurrentTreeStyle == TreeStyleViewModel.ETreeStyle.EFlatMode ? EcSlaveTreeNode.CreateFlatView(device) : EcSlaveTreeNode.CreateClassicView(device);
            RootSlaveVm = SlaveViewModel.Create(SlavesInCurrentTreeStyle, this);
            RootSlaveVm.Text = DeviceName;
            Text = DeviceName + ConnectedString;
            Icon = DefaultImg;

            // Due time 0 and period 50 ms, so the callback starts at once and repeats on a pool
            // thread for as long as the timer lives.
            _timerWithNoGuiAccess = new System.Threading.Timer(UpdateOnTimerWithNoGuiAccess, null, 0, 50);
            // The device may raise this event from any thread, so the handler only queues the
            // notification and restarts the job.
            Device.GenericNotificationEvent += GenericNotificationHandlerNoGuiAccess;
            // The menus are built here, before Init, because building them needs only Device, the
            // commands and settings, not ViewModels.
            BuildContextMenu();
            UpdateNodeText();
        }

        /// <summary>
        /// Registers each sub view model under its fixed key, then builds the child nodes. The work
        /// is bracketed by performance-monitor enter and leave calls.
        /// </summary>
        protected override void Init()
        {
            EcPerfMon.Enter("DeviceViewModel.Init");
            // Falls back to "Device" when the device has no name.
            DisplayName = Device.Name ?? "Device";
            ViewModels["General"] = new CfgMasterGeneralViewModel(MainDialogVm, this);
            ViewModels["Variables"] = new VariablesViewModel(this);
            ViewModels["Advanced"] = new CfgGeneralExpertViewModel(MainDialogVm, Device, RootSlaveVm.Slave, this);
            ViewModels["Dc"] = new CfgMasterDcViewModel(this);
            ViewModels["EcatP"] = new CfgMasterEcatpViewModel(this);
            ViewModels["SlaveToSlave"] = new CfgSlaveToSlaveCopyViewModel(MainDialogVm, this, false);
            ViewModels["SlaveToSlaveInCycle"] = new CfgSlaveToSlaveCopyViewModel(MainDialogVm, this, true);
            ViewModels["TraceData"] = new TraceDataViewModel(this);
            ViewModels["CyclicTasks"] = new CfgMasterCyclicTasks(this);
            ViewModels["SimulatorCfg"] = new CfgMasterSimulatorViewModel(MainDialogVm, this, RootSlaveVm.Slave);
            ViewModels["MotionCfg"] = new CfgMasterMotionViewModel(this);
            ViewModels["ScriptsCfg"] = new CfgMasterScriptsViewModel(this);
            ViewModels["DaqCfg"] = new CfgMasterDaqViewModel(this);
            ViewModels["TriggerCfg"] = new CfgMasterTriggerViewModel(this);
            ViewModels["NotificationTriggerCfg"] = new CfgMasterNotificationTriggerViewModel(this);
            ViewModels["CoeOd"] = new CoeOdViewModel(MainDialogVm, this);
            ViewModels["CoeDiag"] = new DiagSlaveCoeViewModel(this, null);
            ViewModels["GeneralDiag"] = new DiagGeneralViewModel(MainDialogVm, this);
            ViewModels["History"] = new DiagSlaveHistoryViewModel(MainDialogVm, this);
            ViewModels["Watchlist"] = new VariablesViewModel(this, null, null, null, true);
            ViewModels["Performance"] = new DiagMasterPerformanceViewModel(MainDialogVm, this);
            ViewModels["PerfMeas"] = new DiagMasterPerfMeasViewModel(MainDialogVm, this);
            ViewModels["SimulatorDiag"] = new DiagMasterSimulatorViewModel(MainDialogVm, this);
            ViewModels["DaqDiag"] = new DiagMasterDaqViewModel(this);
            // Child slave nodes are built only after all sub view models exist.
            UpdateChildren(false);
            EcPerfMon.Leave();
            base.Init();
        }

        /// <summary>
        /// Releases in this order: tree nodes, root slave, sub view models, the device, then the
        /// scheduler job. Event unsubscription and the timer stop are done in OnRemoveFromDevice
        /// instead.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            if (SlavesInCurrentTreeStyle != null)
            {
                SlavesInCurrentTreeStyle.Dispose();
                SlavesInCurrentTreeStyle = null;
            }

            if (RootSlaveVm != null)
            {
                RootSlaveVm.Dispose();
                RootSlaveVm = null;
            }

            foreach (KeyValuePair<string, ViewModelBase> keyValuePair in ViewModels)
            {
                if (keyValuePair.Value != null)
                    keyValuePair.Value.Dispose();
            }
            // Emptied so that later code that loops over ViewModels during disposal finds nothing
            // to forward to.
            ViewModels.Clear();

            if (Device != null)
            {
                Device.Dispose();
                Device = null;
            }

            // Once _job is null, GenericNotificationHandlerNoGuiAccess stops restarting the job,
            // and its queue reference is dropped.
            if (_job != null)
            {
                Scheduler.RemoveJob(_job);
                _job = null;
                _jobHandler = null;
            }
        }

        /// <summary>
        /// Detaches from the device and stops the timer. If Device is already null, nothing
        /// happens, and the timer is left running too.
        /// </summary>
        public void OnRemoveFromDevice()
        {
            if (Device != null)
            {
                Device.GenericNotificationEvent -= GenericNotificationHandlerNoGuiAccess;
                if (_timerWithNoGuiAccess != null)
                {
                    _timerWithNoGuiAccess.Dispose();
                    _timerWithNoGuiAccess = null;
                }
            }
        }

        /// <summary>
        /// Shows the config menu in config mode and the diag menu in any other mode. The menu hides
        /// itself when empty: in SET boot mode only the config menu is built, so it is hidden in
        /// diagnose mode.
        /// </summary>
        public override void OnOperationModeSwitch(OperationMode mode)
        {
            MenuItemViewModel menuItems = mode == OperationMode.EConfig ? _cfgContextMenu : _diagContextMenu;
            ContextMenu.MenuItems.Clear();
            foreach (var menuItem in menuItems.MenuItems)
                ContextMenu.MenuItems.Add(menuItem);
            ContextMenu.Visibility = ContextMenu.MenuItems.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Relabels both prebuilt menus, then every descendant node.
        /// </summary>
        public override void OnLanguageSwitch()
        {
            LanguageSwitch(_cfgContextMenu);
            LanguageSwitch(_diagContextMenu);
            OnLanguageSwitchRecursive(this);
        }

        /// <summary>
        /// Depth-first: each child is relabelled before its own children.
        /// </summary>
        public void OnLanguageSwitchRecursive(TreeViewSubItemViewModel tvm)
        {
            foreach (var treeItem in tvm.Children)
            {
                treeItem.OnLanguageSwitch();
                OnLanguageSwitchRecursive(treeItem);
            }
        }

        /// <summary>
        /// Three label/value rows for the info panel. In SET boot mode the second row shows
        /// Description; otherwise it repeats Name.
        /// </summary>
        public override string[][] GetShortInfo()
        {
            string[][] info = new string[3][];
            if (ViewModelSettings.BootMode == BootMode.SET)
            {
                info[0] = new[] { LangMan[1001].Text, Device.Name };
                info[1] = new[] { LangMan[2012].Text, Device.Description };
                info[2] = new[] { LangMan[2013].Text, LangMan[103801].Text };
            }
            else
            {
                info[0] = new[] { LangMan[1001].Text, Device.Name };
                info[1] = new[] { LangMan[2012].Text, Device.Name };
                info[2] = new[] { LangMan[2013].Text, LangMan[103801].Text };
            }
            return info;
        }

        /// <summary>
        /// Returns "Device_" plus this node's index among the device nodes, e.g. "Device_2" for the
        /// third one, or null when the node is not in the list. UpdateChildren uses these names to
        /// restore the selection.
        /// </summary>
        public override string GetTreeItemName()
        {
            if (MainDialogVm == null || MainDialogVm.IoDevicesVm == null || MainDialogVm.IoDevicesVm.Children.IndexOf(this) == -1)
                return null;
            return string.Format("Device_{0}", MainDialogVm.IoDevicesVm.Children.IndexOf(this));
        }

        #region Actions

        public bool IsMultiSelection
        {
            get
            {
                if (IsDisposing) return false;
                if (MainDialogVm == null) return false;
                return MainDialogVm.IsMultiSelection;
            }
        }

        /// <summary>
        /// Scanning from this node is blocked in diagnose mode and during multi-selection.
        /// </summary>
        internal bool CanScan
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return MainDialogVm.CurrOpMode != OperationMode.EDiagnose;
            }
        }

        internal bool CanSelfScan
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                if (IsMailboxGatewayMode) return false;
                return true;
            }
        }

        /// <summary>
        /// Rescue scan is also refused in diagnose mode while a capture file is replayed.
        /// </summary>
        internal bool CanRescueScan
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                if (IsMailboxGatewayMode) return false;
                if (MainDialogVm.CurrOpMode == OperationMode.EDiagnose && IsCaptureFileMode) return false;
                return true;
            }
        }

        /// <summary>
        /// Full bus scan flow. It verifies the network choice and confirms replacing existing
        /// slaves. It runs start scripts and connects if needed, picks checksum flags for remote
        /// masters, and scans. Then it colours the node by the line-crossed result and undoes the
        /// connection and scripts it set up.
        /// </summary>
        public void Scan()
        {
            var cfgMasterGeneral = ViewModels["General"] as CfgMasterGeneralViewModel;
            if (cfgMasterGeneral == null)
                return;

            if (!cfgMasterGeneral.VerifyNetworkSelection()) return;

            // With slaves already present, the scan continues only when the user answers Yes.
            if (Device.Slaves.Count > 0 &&
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, LangMan[324].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                return;

            // A failing start script stops the scan before any connection attempt.
            if (IsScriptModeActive && !ExecuteActiveScanStartScripts())
                return;

            // Records whether this call opened the connection. Only then is the device
            // disconnected again at the end; an already connected device stays connected.
            bool generateConnectedString = false;
            if (!Device.IsConnected)
            {
                // If connecting fails, stop scripts run when script mode is on, so their effect is
                // undone before returning.
                if (!Connect())
                {
                    if (IsScriptModeActive)
                        ExecuteActiveScanStopScripts();
                    return;
                }
                generateConnectedString = true;
            }

            // The two flags are passed positionally as ScanWithProgress's scanBus and
            // rasIsConfigured. With a checksum of zero and a version check that reports no older
            // version, the call becomes scanBus true, rasIsConfigured false.
            bool updateConfigChecksum = true;
            bool askIfUpdateChecksumFails = false;
            if (CurrentMode == EcDeviceCfgSettings.MasterMode.ERemote)
            {
                // A remote master that reports a nonzero configuration checksum is treated as
                // already configured: no bus scan flag, configured flag set.
                if (Device.GetConfigCheckSum() != 0)
                {
                    updateConfigChecksum = false;
                    askIfUpdateChecksumFails = true;
                }

                if (updateConfigChecksum)
                {
                    // Older remote masters are treated the same way. For the middle version range,
                    // this applies only if the master state is above the enum default.
                    if (Device.IsMasterVersionSmaller("02.04.02.07", true))
                    {
                        updateConfigChecksum = false;
                        askIfUpdateChecksumFails = true;
                    }
                    else if (Device.IsMasterVersionSmaller("02.05.01.00", true) && GetMasterState() > default(EcEtherCatState))
                    {
                        updateConfigChecksum = false;
                        askIfUpdateChecksumFails = true;
                    }
                }
            }

            // The invalid-slaves notice is shown only when ScanWithProgress returned true.
            if (ScanWithProgress(updateConfigChecksum, askIfUpdateChecksumFails) && Device.ScanResultContainsInvalidSlaves)
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, LangMan[5684].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            // The node text colour reflects the line-crossed result; the tooltip is cleared in
            // both cases.
            if (Device.IsLineCrossed)
            {
                TextColor = DiagDeviceWarnColor;
                ToolTip = null;
            }
            else
            {
                TextColor = DiagDeviceOkColor;
                ToolTip = null;
            }
            if (generateConnectedString)
            {
                Disconnect();
                if (IsScriptModeActive)
                    ExecuteActiveScanStopScripts();
            }

            // Dependencies are refreshed even when the scan was cancelled or failed.
            Device.UpdateDependencies(false);
        }

        public void SelfTestScan()
        {
            var cfgMasterGeneral = ViewModels["General"] as CfgMasterGeneralViewModel;
            if (cfgMasterGeneral == null)
                return;

            if (!cfgMasterGeneral.VerifyNetworkSelection()) return;

            bool generateConnectedString = false;
            if (!Device.IsConnected)
            {
                if (!Connect())
                    return;
                generateConnectedString = true;
            }

            // The refusal still disconnects if this call made the connection.
            if (CurrentMode == EcDeviceCfgSettings.MasterMode.ERemote &&
                IsMasterVersionSmaller("03.01.03.01"))
            {
                if (generateConnectedString)
                    Disconnect();
                return;
            }

            SelfTestScanWithProgress();
            if (generateConnectedString)
                Disconnect();

            Device.UpdateDependencies(false);
        }

        /// <summary>
        /// Rescue variant of Scan: confirms replacement, connects if needed, and refuses remote
        /// masters that IsMasterVersionSmaller flags for 03.00.00.02. The scan itself runs with the
        /// rescue flag set on the device.
        /// </summary>
        public void RescueScan()
        {
            var cfgMasterGeneral = ViewModels["General"] as CfgMasterGeneralViewModel;
            if (cfgMasterGeneral == null)
                return;

            if (!cfgMasterGeneral.VerifyNetworkSelection())
                return;

            if ((Device.Slaves.Count > 0) 
                && (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, LangMan[324].Text,
                                                                            EcDefaultSettings.ProductName,
                                                                            MessageBoxButton.YesNo,
                                                                            MessageBoxImage.Exclamation) !=
                    MessageBoxResult.Yes))
                return;

            bool generateConnectedString = false;
            if (!Device.IsConnected)
            {
                if (!Connect())
                    return;
                generateConnectedString = true;
            }

            bool updateConfigChecksum = true;
            bool askIfUpdateChecksumFails = false;
            // A nonzero remote checksum switches the flags just as in Scan; the version check is
            // applied after that.
            if (CurrentMode == EcDeviceCfgSettings.MasterMode.ERemote)
            {
                if (Device.GetConfigCheckSum() != 0)
                {
                    updateConfigChecksum = false;
                    askIfUpdateChecksumFails = true;
                }

                if (IsMasterVersionSmaller("03.00.00.02"))
                {
                    if (generateConnectedString)
                        Disconnect();
                    return;
                }
            }

            // The return value is not used; the node is recoloured and the connection undone in
            // either case.
            RescueScanWithProgress(updateConfigChecksum, askIfUpdateChecksumFails);

            if (Device.IsLineCrossed)
            {
                TextColor = DiagDeviceWarnColor;
                ToolTip = null;
            }
            else
            {
                TextColor = DiagDeviceOkColor;
                ToolTip = null;
            }

            if (generateConnectedString)
                Disconnect();

            Device.UpdateDependencies(false);
        }

        /// <summary>
        /// Wraps the device's version test and shows a message naming the version. A true result
        /// tells the caller to abort.
        /// </summary>
        private bool IsMasterVersionSmaller(string version)
        {
            if (Device.IsMasterVersionSmaller(version, true))
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm,
                    string.Format(LangMan[5685].Text, version), EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the target start script, then the app start script, each only if enabled. A failing
        /// script returns false before the next one runs. Delays are given in seconds and block the
        /// calling thread: a delay of 3 sleeps 3000 ms.
        /// </summary>
        public bool ExecuteActiveScanStartScripts()
        {
            if (Device.ScriptsData.Settings.EnableStartTargetScan)
            {
                if (!Device.ExecuteScript(Device.ScriptsData.Settings.StartTargetScanScript))
                    return false;

                if (Device.ScriptsData.Settings.EnableStartTargetScanDelay)
                    System.Threading.Thread.Sleep((int)Device.ScriptsData.Settings.StartTargetScanDelay * 1000);
            }

            if (Device.ScriptsData.Settings.EnableStartAppScan)
            {
                if (!Device.ExecuteScript(Device.ScriptsData.Settings.StartAppScanScript))
                    return false;

                if (Device.ScriptsData.Settings.EnableStartAppScanDelay)
                    System.Threading.Thread.Sleep((int)Device.ScriptsData.Settings.StartAppScanDelay * 1000);
            }
            return true;
        }

        /// <summary>
        /// Stop order is the reverse of start, app first and then target. Script results are
        /// ignored, so both stop steps run whenever they are enabled.
        /// </summary>
        public void ExecuteActiveScanStopScripts()
        {
            if (Device.ScriptsData.Settings.EnableStopAppScan)
            {
                Device.ExecuteScript(Device.ScriptsData.Settings.StopAppScanScript);
                if (Device.ScriptsData.Settings.EnableStopAppScanDelay)
                    System.Threading.Thread.Sleep((int)Device.ScriptsData.Settings.StopAppScanDelay * 1000);
            }

            if (Device.ScriptsData.Settings.EnableStopTargetScan)
            {
                Device.ExecuteScript(Device.ScriptsData.Settings.StopTargetScanScript);
                if (Device.ScriptsData.Settings.EnableStopTargetScanDelay)
                    System.Threading.Thread.Sleep((int)Device.ScriptsData.Settings.StopTargetScanDelay * 1000);
            }
        }

        /// <summary>
        /// Before the diagnosis start scripts, motion mode with AutoExport first writes
        /// DemoConfig.xml into the motion folder and an ENI to the motion ENI path. Either failure
        /// shows a message and returns false without running scripts.
        /// </summary>
        public bool ExecuteActiveDiagStartScripts()
        {
            if (Device.MotionData != null && MainDialogVm.IsMotionModeOn &&
                Device.MotionData.Settings.AutoExport)
            {
                var dialogSvc = ServiceLocator.Resolve<IDialogService>();

                if (!EcMotionDemoConfigFile.Generate(Device,
                               Path.Combine(EcAppInstance.GlobalIoManager.GetMotionPath(), "DemoConfig.xml"), true))
                {
                    dialogSvc.ShowMessageBox(MainDialogVm, LangMan[5666].Text, EcDefaultSettings.ProductName,
                                             MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                if (!GenerateEni(Device.MotionData.Settings.EniPathMotion))
                {
                    dialogSvc.ShowMessageBox(MainDialogVm, LangMan[5629].Text, EcDefaultSettings.ProductName,
                                             MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }

            // Same target-then-app order and seconds-to-milliseconds delays as the scan start
            // scripts.
            if (Device.ScriptsData.Settings.EnableStartTargetDiag)
            {
                if (!Device.ExecuteScript(Device.ScriptsData.Settings.StartTargetDiagScript))
                    return false;
                if (Device.ScriptsData.Settings.EnableStartTargetDiagDelay)
                    System.Threading.Thread.Sleep((int)Device.ScriptsData.Settings.StartTargetDiagDelay * 1000);
            }

            if (Device.ScriptsData.Settings.EnableStartAppDiag)
            {
                if (!Device.ExecuteScript(Device.ScriptsData.Settings.StartAppDiagScript))
                    return false;
                if (Device.ScriptsData.Settings.EnableStartAppDiagDelay)
                    System.Threading.Thread.Sleep((int) Device.ScriptsData.Settings.StartAppDiagDelay*1000);
            }
            return true;
        }

        /// <summary>
        /// App then target, results ignored, matching the scan stop order.
        /// </summary>
        public void ExecuteActiveDiagStopScripts()
        {
            if (Device.ScriptsData.Settings.EnableStopAppDiag)
            {
                Device.ExecuteScript(Device.ScriptsData.Settings.StopAppDiagScript);
                if (Device.ScriptsData.Settings.EnableStopAppDiagDelay)
                    System.Threading.Thread.Sleep((int) Device.ScriptsData.Settings.StopAppDiagDelay*1000);
            }

            if (Device.ScriptsData.Settings.EnableStopTargetDiag)
            {
                Device.ExecuteScript(Device.ScriptsData.Settings.StopTargetDiagScript);
                if (Device.ScriptsData.Settings.EnableStopTargetDiagDelay)
                    System.Threading.Thread.Sleep((int)Device.ScriptsData.Settings.StopTargetDiagDelay * 1000);
            }
        }



        /// <summary>
        /// Topology editing needs at least one slave and no disabled slave. Every top-level group
        /// must have exactly one member and no hot-connect identification value; a group with two
        /// members makes this false.
        /// </summary>
        internal bool CanEditTopology
        {
            get
            {
                if (IsDisposing) return false;
                if (Device.Slaves.Count == 0) return false;
                if (Device.Slaves.Any(slave => slave.IsDisabled)) return false;
                if (Device.GroupsData.Groups.Count != 0)
                {
                    foreach (EcDeviceCfgGroups.Group topLevelGroup in Device.GroupsData.Groups)
                    {
                        if (topLevelGroup.HcIdentificationValue != null)
                            return false;
                        if (topLevelGroup.Members.Count != 1)
                            return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Error states other than AlwaysAdmin block the editor. The dialog view model is disposed
        /// as soon as the dialog closes.
        /// </summary>
        public void EditTopology()
        {
            if (!CheckErrorStates(new[] {EcErrorStates.EErrorState.AlwaysAdmin}))
                return;
            // ShowDialog returns only after the dialog closes, so disposing at the end of the
            // using block is safe.
            using (var editTopologyVm = new EditTopologyDialogViewModel(MainDialogVm, this))
                ServiceLocator.Resolve<IDialogService>().ShowDialog(MainDialogVm, editTopologyVm);
        }

        /// <summary>
        /// Runs Device.Scan behind a progress dialog. A true result means "continue", not "scan
        /// succeeded": tolerated error codes and inspector or simulator mode also return true.
        /// </summary>
        private bool ScanWithProgress(bool scanBus, bool rasIsConfigured = false, bool ignoreRevision = false, bool genEsiFromEeprom = false, bool ignoreLineCrossed = false)
        {
            bool success = false;
            EcDevice.ProjectTemplate template = null;
            // A command-line template path takes precedence over the settings template, and it
            // never ignores revisions.
            if (!string.IsNullOrEmpty(ViewModelSettings.ProjectTemplate.CmdLinePath))
                template = new EcDevice.ProjectTemplate() {Path = ViewModelSettings.ProjectTemplate.CmdLinePath, IgnoreRevision = false};
            else if (ViewModelSettings.ProjectTemplate.Activate)
                template = new EcDevice.ProjectTemplate() { Path = ViewModelSettings.ProjectTemplate.Path, IgnoreRevision = ViewModelSettings.ProjectTemplate.IgnoreRevision };

            // When the progress helper returns false, the method returns false with no message;
            // ConnectWithProgress treats that same result as a cancel.
            if (!ProgressDialogViewModelHelper.Show(
                     MainDialogVm,
                     LangMan[1053].Text,
                     () => success = Device.Scan(scanBus, rasIsConfigured, ignoreRevision, template, genEsiFromEeprom),
                     true))
                return false;

            // On MXFEC targets in SET mode, each successful scan rewrites every slave's axis count
            // and gives it a new GUID, so GUIDs do not survive a rescan.
            if (ViewModelSettings.MainDeviceInfo is EcUtility.MXFECInfo && ViewModelSettings.BootMode == BootMode.SET)
            {
                // The properties are rewritten only after a successful scan.
                if (success)
                {
                    foreach (EcSlave slave in Device.Slaves)
                    {
                        slave.CustomProperties[EcUtility.CustomPropertiesAxisCountKey] = UnitExtendedParameterUtility.GetAxisCount(slave).ToString();
                        slave.CustomProperties[EcUtility.CustomPropertiesGuidKey] = Guid.NewGuid().ToString();
                    }
                }
            }

            // Message 4132 is used when slaves were found on a crossed line and 4133 when none
            // were. ignoreLineCrossed suppresses both.
            if (Device.IsLineCrossed && Device.Slaves.Count != 0 && !ignoreLineCrossed)
                ShowMasterError(4132);
            else if (Device.IsLineCrossed && Device.Slaves.Count == 0 && !ignoreLineCrossed)
                ShowMasterError(4133);

            // A failure with either of the first two listed codes is tolerated. For example, a
            // failed scan with the third code and zero slaves returns true, while the same code
            // with five slaves shows message 321 and returns false.
            if (!success && Device.LastErrorCode != 0x9811002Du
                && Device.LastErrorCode != 0x98130024u)
            {
                if (Device.Slaves.Count != 0 || Device.LastErrorCode != 0x9811010Eu)
                {
                    // Inspector and simulator modes accept the failure silently and let the caller
                    // continue.
                    if (ViewModelSettings.UseEcInspectorMode || IsSimulator)
                        return true;
                    ShowMasterError(321);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Asks for confirmation, runs the device self-test scan, applies the same tolerated error
        /// codes as ScanWithProgress, and logs success.
        /// </summary>
        private void SelfTestScanWithProgress()
        {
            bool success = false;
            if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, LangMan[5682].Text, EcDefaultSettings.ProductName,
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                return;

            if (!ProgressDialogViewModelHelper.Show(
                     MainDialogVm,
                     LangMan[1053].Text,
                     () => success = Device.SelfTestScan(),
                     true))
                return;

            if (!success &&
                Device.LastErrorCode != 0x9811002Du &&
                Device.LastErrorCode != 0x98130024u)
            {
                if (Device.Slaves.Count != 0 || Device.LastErrorCode != 0x9811010Eu)
                {
                    ShowMasterError(321);
                    return;
                }
            }

            // The logged frame count and sizes are the configured defaults, not values measured by
            // the test.
            uint minFrameSize = EcDefaultSettings.SelfTestFrameSizeMin;
            uint maxFrameSize = EcDefaultSettings.SelfTestFrameSizeMax;
            uint frameSizeStep = EcDefaultSettings.SelfTestFrameSizeStep;
            uint frameCount = EcDefaultSettings.SelfTestFrameCount;
            if (success)
                LogManager.GlobalLogger.LogMsg(LogMsg.EInfSelfScanSuccessful, frameCount, frameSizeStep, minFrameSize, maxFrameSize);
        }

        /// <summary>
        /// Unlike ScanWithProgress, this returns the real scan result and never accepts a failure
        /// in inspector or simulator mode.
        /// </summary>
        private bool RescueScanWithProgress(bool scanBus, bool rasIsConfigured)
        {
            bool success = false;
            if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, LangMan[5677].Text, EcDefaultSettings.ProductName,
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                return false;
            // The rescue flag is set only around the scan. While it is set, the notification
            // handler skips topology reloads for bus topology changes.
            Device.EnableRescueScan = true;
            bool ret = ProgressDialogViewModelHelper.Show(
                     MainDialogVm,
                     LangMan[1053].Text,
                     () => success = Device.Scan(scanBus, rasIsConfigured, true, null, false),
                     true);
            // Reset before checking the dialog result, so a cancelled scan does not leave the flag
            // set.
            Device.EnableRescueScan = false;
            if (!ret)
                return false;

            if (ViewModelSettings.MainDeviceInfo is EcUtility.MXFECInfo && ViewModelSettings.BootMode == BootMode.SET)
            {
                if (success)
                {
                    foreach (EcSlave slave in Device.Slaves)
                    {
                        slave.CustomProperties[EcUtility.CustomPropertiesAxisCountKey] = UnitExtendedParameterUtility.GetAxisCount(slave).ToString();
                        slave.CustomProperties[EcUtility.CustomPropertiesGuidKey] = Guid.NewGuid().ToString();
                    }
                }
            }

            if (!success && Device.LastErrorCode != 0x9811002Du
                && Device.LastErrorCode != 0x98130024u)
            {
                if (Device.Slaves.Count != 0 || Device.LastErrorCode != 0x9811010Eu)
                {
                    ShowMasterError(321);
                    return false;
                }
            }
            // Tolerated error codes still return the scan's own false result, but without a
            // message.
            return success;
        }

        /// <summary>
        /// Parses MaxSlaveCount from the EMI master group; int.Parse throws on text that is not an
        /// integer. With ignoreCurrentCount the current slaves are not counted, so only the added
        /// ones are checked.
        /// </summary>
        public bool CheckMaxSlaveCount(int slavesToAdd, bool ignoreCurrentCount = false)
        {
            int maxSlaveCount = int.Parse(Emi.MasterGrp["MaxSlaveCount"].Value);
            int currentSlaveCount = ignoreCurrentCount? 0: Device.Slaves.Count;
            // A maximum of zero or less means no limit. Example: max 100, 98 present, adding 3
            // gives 101, so a message is shown and false returned.
            if (maxSlaveCount > 0 && currentSlaveCount + slavesToAdd > maxSlaveCount)
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm,
                    string.Format(LangMan[334].Text, maxSlaveCount), EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the device's last error text and code for the message.
        /// </summary>
        public void ShowMasterError(int msgId)
        {
            ShowMasterError(msgId, Device.LastErrorText, Device.LastErrorCode);
        }

        /// <summary>
        /// Shows the last trigger text once and then clears it, so the same trigger is not reported
        /// twice.
        /// </summary>
        public void ShowTriggerBox()
        {
            if (!string.IsNullOrEmpty(Device.LastTriggerText))
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, string.Format(LangMan[5676].Text, Device.LastTriggerText), EcDefaultSettings.ProductName,
                                                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Device.ClearTriggerText();
            }
        }

        /// <summary>
        /// Formats the localized message with {0} as the error text and {1} as the code. A zero
        /// code formats the template with "Internal Error" and a fixed code instead. Certain
        /// message and code pairs then replace the whole text; a later match overrides an earlier
        /// one.
        /// </summary>
        public void ShowMasterError(int msgId, string errorText, uint errorCode)
        {
            MessageBoxImage icon = MessageBoxImage.Asterisk;
            string message = String.Format(LangMan[msgId].Text, errorText, errorCode);

            if (errorCode == 0)
                message = String.Format(LangMan[msgId].Text, "Internal Error", 0x98110000u);
            if (msgId == 320 && errorCode == 0x98110016u)
                message = LangMan[345].Text;
            if (msgId == 320 && errorCode == 0x98110191u)
                message = LangMan[345].Text;
            if (msgId == 320 && errorCode == 0x98110008u)
                message = LangMan[5600].Text;
            if (msgId == 320 && errorCode == 0x98110011u)
                message = LangMan[204001].Text;
            if (msgId == 321 && errorCode == 0x9811010Eu)
                message = LangMan[346].Text;
            if (msgId == 321 && errorCode == 0x98110010u)
                message = LangMan[346].Text;
            if (msgId == 321 && errorCode == 0x9811002Du)
                message = LangMan[5610].Text;

            // Every variant uses the Asterisk icon and an OK button.
            ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, message, EcDefaultSettings.ProductName,
                MessageBoxButton.OK, icon);
        }

        public enum EScanType
        {
            EPdoScan = 0,
            EMdpScan,
            EScanGatewayModules
        }

        /// <summary>
        /// Brings the master to PREOP and runs one kind of slave scan: PDO, modular device profile
        /// modules, or a gateway object-dictionary action. It connects and disconnects around the
        /// scan if needed, and refreshes dependencies after success.
        /// </summary>
        public bool PdoOrMdpScan(EcSlave slave, EScanType scanType, object eepromValue = null)
        {
            // Offline devices cannot be scanned; the user is told and nothing else happens.
            if (CurrentMode == EcDeviceCfgSettings.MasterMode.EOffline)
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm,
                    String.Format(LangMan[327].Text, DeviceName), EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            bool generateConnectedString = false;
            if (!Device.IsConnected)
            {
                if (!Connect())
                    return false;
                generateConnectedString = true;
            }

            // Notifications, process-image updates and engine errors are held back while scanning;
            // caching is switched off again after the scan.
            Device.SetCaching(EcDevice.ECaching.ENoNotifications | EcDevice.ECaching.ENoProcessImageUpdate | EcDevice.ECaching.ENoEniEngineErrors);

            bool success = false;
            bool isCanceled = false;
            // In local mode the master is brought to PREOP with the device's own PREOP ENI; other
            // modes generate a full ENI first.
            bool isDirectMode = CurrentMode == EcDeviceCfgSettings.MasterMode.ELocal;

            if (scanType == EScanType.EPdoScan)
            {
                // If PREOP is not reached, no scan runs. success stays false and isCanceled stays
                // false, so non-local modes show the failure message below.
                if (ConfigureMasterForPreopWithProgress(isDirectMode))
                    if (!ProgressDialogViewModelHelper.Show(MainDialogVm,
                                                           LangMan[1055].Text,
                                                           () => success = Device.PdoScan(slave),
                                                           true))
                        isCanceled = true;
            }
            else if (scanType == EScanType.EMdpScan)
            {
                if (ConfigureMasterForPreopWithProgress(isDirectMode))
                    if (!ProgressDialogViewModelHelper.Show(MainDialogVm,
                                                           LangMan[1063].Text,
                                                           () => success = Device.ScanModulesAndUpdate(slave),
                                                           true))
                        isCanceled = true;
            }
            else if (scanType == EScanType.EScanGatewayModules)
            {
                if (ConfigureMasterForPreopWithProgress(isDirectMode))
                {
                    // Gateway scans take their action from eepromValue; anything that is not an
                    // OdAction ends the method with false.
                    var odAction = eepromValue as EcEniGatewayDevice.OdAction;
                    if (odAction == null) return false;

                    if (!ProgressDialogViewModelHelper.Show(MainDialogVm,
                                                           string.Format(LangMan[3904].Text, odAction.AddInfo["Name"]),
                                                           () =>
                                                           success =
                                                           ((EcGatewayDevice) slave.Gateway).RunOdAction(odAction, null,
                                                                                                         false),
                                                           true))
                        isCanceled = true;
                }
            }

            Device.SetCaching(EcDevice.ECaching.EOff);

            // Dependencies are refreshed only after a scan that ran to completion and succeeded.
            if (!isCanceled)
            {
                if (success)
                    Device.UpdateDependencies(true);
            }

            if (generateConnectedString)
                Disconnect();
            // Local mode returns a failure silently; other modes report it.
            if (!success && !isCanceled && !isDirectMode)
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, LangMan[5607].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            return success;
        }

        public enum EConfigureMasterError
        {
            ESuccess = 0,
            EFailed,
            EGenEniFailed,
            ERemoteConfiguration,
            ERemoteDiagnosis,
            EScanBus,
            ESwitchToDiagMode,
        }

        /// <summary>
        /// Returns EGenEniFailed separately from EFailed so that Configure can fall back to the
        /// device-generated PREOP ENI.
        /// </summary>
        private EConfigureMasterError ConfigureMaster(bool genPreopEni)
        {

            // The PREOP path lets the device configure itself without generating an ENI here.
            if (genPreopEni)
            {
                if (!(Device.ConfigureMasterForGenPreopEni()))
                {
                    return EConfigureMasterError.EFailed;
                }
                return EConfigureMasterError.ESuccess;
            }

            // The ENI is generated into memory and rewound before being streamed to the master;
            // the remote flag follows the current mode.
            using (var ms = new MemoryStream())
            {
                if (!Device.GenerateEni(ms))
                {
                    return EConfigureMasterError.EGenEniFailed;
                }
                ms.Position = 0;
                return Device.ConfigureMaster(ms, CurrentMode == EcDeviceCfgSettings.MasterMode.ERemote)
                           ? EConfigureMasterError.ESuccess
                           : EConfigureMasterError.EFailed;
            }
        }

        /// <summary>
        /// Returns false when the configured local ENI file does not exist. The stream is passed
        /// with the remote flag off.
        /// </summary>
        private bool ConfigureMasterWithLocalEniFile()
        {
            if (!File.Exists(Device.SettingsData.Settings.LocalEniFile))
                return false;

            using (FileStream stream = File.OpenRead(Device.SettingsData.Settings.LocalEniFile))
            {
                return Device.ConfigureMaster(stream, false);
            }
        }

        /// <summary>
        /// result starts as EFailed and the helper's return value is ignored. If the action never
        /// runs, the caller sees a failure.
        /// </summary>
        private EConfigureMasterError ConfigureMasterWithProgress(bool genPreopEni)
        {
            EConfigureMasterError result = EConfigureMasterError.EFailed;
            ProgressDialogViewModelHelper.Show(MainDialogVm, LangMan[1056].Text, () => result = ConfigureMaster(genPreopEni));
            return result;
        }

        /// <summary>
        /// Reads the master state without cache. Below PREOP, it configures and then waits for
        /// PREOP behind progress dialogs; at PREOP or above, it only verifies, without a dialog.
        /// </summary>
        private bool ConfigureMasterForPreopWithProgress(bool genPreopEni)
        {
            if (Device.GetMasterStateNoCache() < EcEtherCatState.EPreop)
            {
                if (ConfigureMasterWithProgress(genPreopEni) != EConfigureMasterError.ESuccess)
                    return false;

                bool success = false;
                ProgressDialogViewModelHelper.Show(MainDialogVm, LangMan[3340].Text, () => success = Device.VerifyMasterIsInPreop());
                return success;
            }
            return Device.VerifyMasterIsInPreop();
        }

        /// <summary>
        /// Reloads the stored last-scan configuration into another application instance and checks
        /// it against this device. It then connects and configures that copy as a separate bus
        /// device in INIT, and reports whether it reaches PREOP.
        /// </summary>
        public bool ConnectLastScanDevice(EcAppInstance newAppInstance, out EcDevice busDevice)
        {
            busDevice = null;
            if (Device.LastScan == null)
                return false;

            // The stored bytes are loaded under an empty variant name.
            using (MemoryStream stream = new MemoryStream(Device.LastScan))
            {
                if (!newAppInstance.Configuration.Load(stream, ""))
                    return false;
            }

            // The copy is matched by position: this device's index in its own configuration must
            // exist in the new one.
            int deviceIndex = Device.AppInstance.Configuration.Devices.IndexOf(Device);
            if (deviceIndex == -1)
                return false;
            if (deviceIndex >= newAppInstance.Configuration.Devices.Count)
                return false;

            EcDevice lastScanDevice = newAppInstance.Configuration.Devices[deviceIndex];
            if (Device.Slaves.Count != lastScanDevice.Slaves.Count)
                return false;

            // Counts last-scan slaves whose UniqueId appears among the current slaves. With three
            // current slaves, all three must match.
            int matchingSlaves = lastScanDevice.Slaves.Count(lastScanSlave =>
                Device.Slaves.Any(s => ((EcTreeDevice)s).UniqueId == ((EcTreeDevice)lastScanSlave).UniqueId));
            if (matchingSlaves != Device.Slaves.Count)
                return false;

            // The ENI is generated from the copied device and fed to its own connection with the
            // remote flag set.
            using (MemoryStream eniStream = new MemoryStream())
            {
                if (!lastScanDevice.GenerateEni(eniStream))
                    return false;
                if (!lastScanDevice.Connect())
                    return false;
                eniStream.Position = 0;
                if (!lastScanDevice.ConfigureMaster(eniStream, true))
                    return false;
            }

            lastScanDevice.SetMasterState(EcEtherCatState.EInit);
            if (lastScanDevice.IsBusMisMatch)
                return false;

            // busDevice is set before PREOP is verified, so a false result may still hand back a
            // connected device; DisconnectLastScanDevice closes it.
            busDevice = lastScanDevice;
            return lastScanDevice.VerifyMasterIsInPreop();
        }

        public void DisconnectLastScanDevice(EcDevice lastScanDevice)
        {
            lastScanDevice.Disconnect();
        }

        /// <summary>
        /// Appending is blocked in DIAG boot mode and otherwise delegated to the root slave node.
        /// </summary>
        internal bool CanAppend
        {
            get
            {
                if (BootMode.DIAG == ViewModelSettings.BootMode) return false;
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return RootSlaveVm != null && RootSlaveVm.CanAppend;
            }
        }

        /// <summary>
        /// Delegates to the root slave node, which owns the append logic.
        /// </summary>
        public void Append()
        {
            if (IsDisposing) return;
            if (RootSlaveVm != null)
                RootSlaveVm.Append();
        }

        internal bool CanPasteSlave
        {
            get
            {
                if (BootMode.DIAG == ViewModelSettings.BootMode) return false;
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return RootSlaveVm != null && RootSlaveVm.CanPasteSlave;
            }
        }

        public void PasteSlave()
        {
            if (IsDisposing) return;
            if (RootSlaveVm != null)
                RootSlaveVm.PasteSlave();
        }

        private bool CanExpandAll
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return true;
            }
        }

        /// <summary>
        /// Only records the node on the main dialog; the dialog does the expansion. CollapseAll
        /// works the same way.
        /// </summary>
        public void ExpandAll()
        {
            MainDialogVm.ExpandNode = this;
        }

        private bool CanCollapseAll
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return true;
            }
        }

        public void CollapseAll()
        {
            MainDialogVm.CollapseNode = this;
        }

        private bool CanResetSlaveNames
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return true;
            }
        }

        /// <summary>
        /// Regenerates default names in bus order, which can affect names that depend on position.
        /// </summary>
        public void ResetSlaveNames()
        {
            foreach (EcSlave slave in Device.ProcessImage.GetSlavesInBusOrder())
                slave.CreateDefaultSlaveName(true);
        }

        private bool CanResetSlaveAddresses
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return true;
            }
        }

        /// <summary>
        /// Renumbering is shared with GenerateEniVariants.
        /// </summary>
        public void ResetSlaveAddresses()
        {
            RenumberBus();
        }

        internal bool CanRemove
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return true;
            }
        }

        /// <summary>
        /// Only a Yes answer removes the device; No and Cancel both abort.
        /// removeLinkedSimulatorUnit is passed on to RemoveDevice.
        /// </summary>
        public void Remove(bool skipAskUser = false, bool removeLinkedSimulatorUnit = true)
        {
            if (IsDisposing) return;
            if (!skipAskUser && ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[5651].Text,
                EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            MainDialogVm.IoDevicesVm.RemoveDevice(Device, removeLinkedSimulatorUnit);
        }

        /// <summary>
        /// Needs at least one direct child slave node whose slave is not disabled. Children that
        /// are not slave nodes are ignored.
        /// </summary>
        internal bool CanGenerateEni
        {
            get
            {
                if (IsDisposing) return false;
                if (Children == null || Children.Count == 0) return false;

                bool isUsed = false;
                foreach (TreeViewSubItemViewModel item in Children)
                {
                    SlaveViewModel slaveVm = item as SlaveViewModel;
                    if ((slaveVm != null) && (!slaveVm.Slave.IsDisabled))
                    {
                        isUsed = true;
                        break;
                    }
                }
                return isUsed;
            }
        }

        /// <summary>
        /// Proposes the last ENI base name or "eni" and blocks on error states. It writes the ENI,
        /// then deploys it according to the EMI EniDeployment feature: "yes" deploys directly,
        /// "ask" deploys after a Yes, and other values do nothing.
        /// </summary>
        public void GenerateEni()
        {
            string eniName = "eni";
            if (!string.IsNullOrEmpty(_lastEniFileName))
                eniName = Path.GetFileNameWithoutExtension(_lastEniFileName);

            // Error states are checked after the default name is picked but before the save dialog
            // opens.
            if (!CheckErrorStates())
                return;
            ISaveFileDialog saveFileDialog = new SaveFileDialogViewModel();
            saveFileDialog.FileName = eniName + ".xml";
            saveFileDialog.Filter = String.Format(LangMan[342].Text, "xml");
            saveFileDialog.Title = LangMan[343].Text;
            IDialogService dialogSvc = ServiceLocator.Resolve<IDialogService>();
            if (dialogSvc.ShowSaveFileDialog(MainDialogVm, saveFileDialog))
            {
                if (!GenerateEni(saveFileDialog.FileName))
                {
                    dialogSvc.ShowMessageBox(MainDialogVm, LangMan[5629].Text, EcDefaultSettings.ProductName,
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    // Deployment runs only after a successful write.
                    if (Emi.FeaturesGrp["EniDeployment"].Value != "no")
                    {
                        if (Emi.FeaturesGrp["EniDeployment"].Value == "yes")
                        {
                            DeployEni(saveFileDialog.FileName);
                        }
                        else if (Emi.FeaturesGrp["EniDeployment"].Value == "ask")
                        {
                            if (dialogSvc.ShowMessageBox(MainDialogVm, LangMan[5660].Text, EcDefaultSettings.ProductName,
                                 MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                DeployEni(saveFileDialog.FileName);
                            }
                        }
                    }
                }
                // The chosen name is remembered even when generation failed.
                _lastEniFileName = saveFileDialog.FileName;
            }
        }

        /// <summary>
        /// Generates one ENI, and optionally an .ecc, per variant from a variants input file. Each
        /// variant starts from a fresh reload of the saved configuration. Device is pointed at the
        /// first configured device, not necessarily this node's.
        /// </summary>
        public void GenerateEniVariants()
        {
            if (!CheckErrorStates())
                return;

            EcConfigVariantFile.ConfigVariants variantSetting = null;

            IOpenFileDialog openFileDialog = new OpenFileDialogViewModel();
            openFileDialog.FileName = "configvariantsinputfile.xml";
            openFileDialog.Filter = String.Format(LangMan[5688].Text, "xml");
            openFileDialog.Title = LangMan[5689].Text;
            openFileDialog.Multiselect = false;
            IDialogService dialogSvc = ServiceLocator.Resolve<IDialogService>();

            if ((dialogSvc.ShowOpenFileDialog(MainDialogVm, openFileDialog)) && (openFileDialog.FileName != null))
            {
                using (FileStream fs = new FileStream(openFileDialog.FileName, FileMode.Open))
                {
                    variantSetting = (EcConfigVariantFile.ConfigVariants)EcEniTypeSerializer.Instance.Deserialize(fs, typeof(EcConfigVariantFile.ConfigVariants));
                }
            }

            if (variantSetting != null)
            {
                string path = variantSetting.General.ExportPath;

                // The whole configuration is serialized once; each variant and the final restore
                // reload from these bytes.
                MemoryStream ms = new MemoryStream();
                MainDialogVm.AppInstance.Configuration.Save(ms, true);
                byte[] data = ms.ToArray();
                foreach (EcConfigVariantFile.Config config in variantSetting.Configs)
                {
                    using (MemoryStream ms2 = new MemoryStream(data))
                    {
                        // A variant whose name fails to load is skipped.
                        if (!MainDialogVm.AppInstance.Configuration.Load(ms2, config.Name))
                            continue;
                    }
                    // This node's Device now refers to the reloaded configuration's first device,
                    // so later steps act on that copy.
                    Device = MainDialogVm.AppInstance.Configuration.Devices[0];

                    // A cycle time of zero keeps the configured value.
                    if (config.CycleTime != 0)
                    {
                        Device.SettingsData.Settings.CycleTimeUs = config.CycleTime;
                        Device.SettingsData.Write(Device.SettingsData.Settings);
                    }

                    // Listing both include and exclude entries is rejected, and no files are
                    // written for that variant.
                    if ((config.Slaves.Exclude.Count > 0) && (config.Slaves.Include.Count > 0))
                        dialogSvc.ShowMessageBox(MainDialogVm, LangMan[5699].Text, EcDefaultSettings.ProductName,
                                                MessageBoxButton.OK, MessageBoxImage.Error);
                    else
                    {
                        // Exclude entries match the first slave with the same name. With an
                        // include list, every slave not named in it is collected in slave order.
                        List<EcSlave> excluded = new List<EcSlave>();
                        if (config.Slaves.Exclude.Count > 0)
                        {
                            foreach (EcConfigVariantFile.Entry e in config.Slaves.Exclude)
                            {
                                foreach (EcSlave slave in Device.Slaves)
                                {
                                    if (slave.Name == e.Name)
                                    {
                                        excluded.Add(slave);
                                        break;
                                    }
                                }
                            }
                        }

                        if (config.Slaves.Include.Count > 0)
                        {
                            foreach (EcSlave slave in Device.Slaves)
                            {
                                bool isIncluded = false;
                                foreach (EcConfigVariantFile.Entry e in config.Slaves.Include)
                                {
                                    if (slave.Name == e.Name)
                                    {
                                        isIncluded = true;
                                        break;
                                    }
                                }

                                if (!isIncluded)
                                {
                                    excluded.Add(slave);
                                }
                            }
                        }

                        // Collected slaves are removed in reverse order: A, B, C are removed as C,
                        // B, A.
                        excluded.Reverse();
                        foreach (EcSlave slave in excluded)
                        {
                            foreach (EcSlave ex in Device.Slaves)
                            {
                                if (ex.Name == slave.Name)
                                {
                                    // On a failed removal, the tree's last operation error is
                                    // shown and the search for that slave stops.
                                    if (!Device.RemoveSlave(ex, false))
                                    {
                                        string text = String.Format(MainDialogVm.LangMan[5652].Text,
                                                                     EcTree.TreeOpErrCodeToString(
                                                                         ex.Device.Tree.LastOpErrCode));
                                        dialogSvc.ShowMessageBox(MainDialogVm, text, EcDefaultSettings.ProductName,
                                                                 MessageBoxButton.OK, MessageBoxImage.Error);
                                        break;
                                    }
                                }
                            }
                        }

                        // Renumbering runs after removals, so addresses close the gaps left by
                        // removed slaves.
                        if (variantSetting.General.RenumberBus)
                        {
                            RenumberBus();
                        }

                        if (variantSetting.General.ExportEcc)
                            MainDialogVm.SaveConfiguration(Path.Combine(path, config.Name + ".ecc"));
                        if (!GenerateEni(Path.Combine(path, config.Name + ".xml")))
                            dialogSvc.ShowMessageBox(MainDialogVm, LangMan[5629].Text,
                                                     EcDefaultSettings.ProductName,
                                                     MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                // Restores the saved configuration under an empty variant name, so later edits act
                // on the full configuration again.
                using (MemoryStream fs = new MemoryStream(data))
                {
                    if (!MainDialogVm.AppInstance.Configuration.Load(fs, ""))
                        return;
                    Device = MainDialogVm.AppInstance.Configuration.Devices[0];
                }
            }
        }

        /// <summary>
        /// Renumbers slave addresses in two steps. First every slave is moved above the current
        /// highest addresses, so reassigning never collides with an address still in use. Then
        /// final addresses are handed out in bus order.
        /// </summary>
        private void RenumberBus()
        {
            uint startAddress = 0;
            uint startAddressInv = 65536;
            // Finds the highest visible address and the highest invisible address at or above
            // 65536. An invisible slave below 65536 counts toward the visible maximum.
            foreach (EcSlave slave in Device.Slaves)
            {
                if (slave.SettingsData.Settings.Invisible && slave.Address >= 65536)
                {
                    if (slave.Address > startAddressInv)
                        startAddressInv = slave.Address;
                }
                else if (slave.Address > startAddress)
                    startAddress = slave.Address;
            }

            // Temporary addresses: with a visible maximum of 5 and an invisible maximum of 65540,
            // visible slaves get 6, 7, … and invisible ones 65541, 65542, ….
            foreach (EcSlave slave in Device.Slaves)
            {
                if (slave.SettingsData.Settings.Invisible)
                    slave.Address = ++startAddressInv;
                else
                    slave.Address = ++startAddress;
            }

            // Final pass in bus order: invisible slaves count up from 65536 and visible ones from
            // the EMI SlaveStartAddress. With start 1001 and bus order V1, I1, V2: V1 = 1001, I1 =
            // 65536, V2 = 1002.
            uint nomAddress = 65536;
            uint txAddress = Emi.MasterGrp["SlaveStartAddress"].
                GetAsUint32(EcEmiProperty.EObject.EValue);
            foreach (EcSlave slave in Device.ProcessImage.GetSlavesInBusOrder())
            {
                if (slave.SettingsData.Settings.Invisible)
                    slave.Address = nomAddress++;
                else
                    slave.Address = txAddress++;
            }

            // Visible disabled slaves are then given further addresses, continuing from where the
            // final pass stopped.
            foreach (EcSlave slave in Device.Slaves)
            {
                if (!slave.SettingsData.Settings.Invisible && slave.IsDisabled)
                    slave.Address = txAddress++;
            }
        }

        /// <summary>
        /// Deployment mode "0" copies the file through the device. Mode "1" runs the configured
        /// deployment script, and the file name is not passed to it. Other unlisted values do
        /// nothing.
        /// </summary>
        private void DeployEni(string fileName)
        {
            var dialogSvc = ServiceLocator.Resolve<IDialogService>();
            switch (Emi.FeaturesGrp["EniDeploymentMode"].Value)
            {
                case "0":
                {//copy
                    if (!Device.CopyEni(fileName))
                        dialogSvc.ShowMessageBox(MainDialogVm, LangMan[5662].Text, EcDefaultSettings.ProductName,
                                                MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                }
                // A script failure shows a message; the result does not reach the caller.
                case "1":
                {
                    if (!Device.ExecuteScript(Emi.FeaturesGrp["EniDeploymentPath"].Value))
                    {
                        dialogSvc.ShowMessageBox(MainDialogVm, LangMan[5661].Text, EcDefaultSettings.ProductName,
                                                MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    }
                    break;
                }
                case "2":
                {
                    dialogSvc.ShowMessageBox(MainDialogVm, "Not implemented yet", EcDefaultSettings.ProductName,
                                                MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                }
            }
        }

        internal bool CanExportEniBuilderConfig
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                if (Children == null || Children.Count == 0) return false;
                return true;
            }
        }

        /// <summary>
        /// Import is allowed only in config mode.
        /// </summary>
        internal bool CanImportEniBuilderConfig
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return MainDialogVm.CurrOpMode == OperationMode.EConfig;
            }
        }

        /// <summary>
        /// Proposes a name, asks for a target and writes the builder config. The ENI name recorded
        /// inside it is derived from the chosen file name.
        /// </summary>
        public void ExportEniBuilderConfig()
        {
            string eniName = "enibuilder";
            // Without an earlier name, the project file's base name is used, plus the device index
            // when several devices exist: project "line.ecc", second of three devices, gives
            // "line_1".
            if (string.IsNullOrEmpty(_lastEbiFileName))
            {
                string filename = MainDialogVm.IoDevicesVm.CurrentFilename;
                if (filename != null)
                {
                    eniName = Path.GetFileNameWithoutExtension(filename);
                    if (MainDialogVm.AppInstance.Configuration.Devices.Count > 1)
                        eniName = string.Format("{0}_{1}", eniName, MainDialogVm.AppInstance.Configuration.Devices.IndexOf(Device));
                }
            }
            else
                eniName = Path.GetFileNameWithoutExtension(_lastEbiFileName);

            ISaveFileDialog saveFileDialog = new SaveFileDialogViewModel();
            saveFileDialog.FileName = eniName + ".xml";
            saveFileDialog.Filter = LangMan[5681].Text;
            saveFileDialog.Title = LangMan[206].Text;
            // Error states are checked after the dialog is prepared but before it is shown.
            if (!CheckErrorStates())
                return;
            if (!ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(MainDialogVm, saveFileDialog))
                return;

            EcEniBuilderConfig eniBuilderConfig = EcEniBuilderConfig.CreateConfiguration(Device.ProcessImage.GetDevice());
            if (eniBuilderConfig != null)
            {
                string exportFilename = saveFileDialog.FileName;
                // A chosen file "cell3.xml" records "cell3_eni.xml" as its ENI name.
                string eniFilename = Path.GetFileNameWithoutExtension(exportFilename) + "_eni.xml";
                // Names starting with "config_" switch to the ENI subfolder: "config_cell3.xml"
                // records "ENI/eni_cell3.xml".
                if (eniFilename.StartsWith("config_"))
                    eniFilename = "ENI/eni_" + Path.GetFileNameWithoutExtension(exportFilename.Replace("config_", "")) + ".xml";
                eniBuilderConfig.EniFileName = eniFilename;
                eniBuilderConfig.SaveConfiguration(saveFileDialog.FileName);
                // The name is remembered only when a configuration could be created.
                _lastEbiFileName = saveFileDialog.FileName;
            }
        }

        /// <summary>
        /// Imports an ENI-builder file into this device after confirmation. If the import pushes
        /// the slave count over the maximum, it is discarded.
        /// </summary>
        public void ImportEniBuilderConfig()
        {
            IDialogService dialogSvc = ServiceLocator.Resolve<IDialogService>();
            // With slaves present, only Yes continues; No and Cancel abort.
            if (Device.Slaves.Count > 0 &&
                dialogSvc.ShowMessageBox(MainDialogVm, LangMan[5620].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            IOpenFileDialog openFileDialog = new OpenFileDialogViewModel();
            openFileDialog.FileName = "ebi.xml";
            openFileDialog.Filter = string.Format(LangMan[342].Text, "xml");
            openFileDialog.Title = LangMan[5613].Text;
            bool result = dialogSvc.ShowOpenFileDialog(MainDialogVm, openFileDialog);
            if (!result)
                return;

            ProgressDialogViewModelHelper.Show(MainDialogVm, LangMan[5621].Text, () => result = Device.ImportEbi(openFileDialog.FileName, true));
            if (!result)
            {
                dialogSvc.ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[5642].Text, EcDefaultSettings.ProductName,
                                        MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // A count of zero checks the imported slave count on its own against the maximum. Over
            // the limit, every slave is cleared again.
            if (!CheckMaxSlaveCount(0))
            {
                Device.ClearAllSlaves();
                return;
            }
            Device.UpdateDependencies(true);
        }

        internal bool CanExportEsi2CHeader
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                if (Children == null || Children.Count == 0) return false;
                return true;
            }
        }

        public void ExportEsi2CHeader()
        {
            ISaveFileDialog saveFileDialog = new SaveFileDialogViewModel();
            saveFileDialog.FileName = "EcEniBuilderSlavesDef.h";
            saveFileDialog.Filter = "ESI2C C-Header (*.h)|*.h";
            saveFileDialog.Title = LangMan[247].Text;
            if (!CheckErrorStates())
                return;
            if (!ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(MainDialogVm, saveFileDialog))
                return;
            // Generates the header from the process image's device.
            EcEsiToCGenerator.Generate(Device.ProcessImage.GetDevice(), saveFileDialog.FileName);
        }

        internal bool CanExportExi
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                if (Children == null || Children.Count == 0) return false;

                bool isUsed = false;
                foreach (TreeViewSubItemViewModel item in Children)
                {
                    SlaveViewModel slaveVm = item as SlaveViewModel;
                    if ((slaveVm != null) && (!slaveVm.Slave.IsDisabled))
                    {
                        isUsed = true;
                        break;
                    }
                }
                return isUsed;
            }
        }

        /// <summary>
        /// Exports a simulator file. A device that is neither a standalone nor a linked simulator
        /// first offers to add a linked simulator unit, and only Yes continues.
        /// </summary>
        public void ExportExi()
        {
            if (!IsStandaloneSimulatorUnit && !HasLinkedSimulatorUnit)
            {
                if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, LangMan[5672].Text, EcDefaultSettings.ProductName,
                                        MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                    AddLinkedEcSimulatorUnit();
                else
                    return;
            }

            string eniName = "exi";

            // Same naming rule as the ENI-builder export: last name, else project name with the
            // device index when several devices exist.
            if (string.IsNullOrEmpty(_lastExiFileName))
            {
                string filename = MainDialogVm.IoDevicesVm.CurrentFilename;
                if (filename != null)
                {
                    eniName = Path.GetFileNameWithoutExtension(filename);
                    if (MainDialogVm.AppInstance.Configuration.Devices.Count > 1)
                        eniName = string.Format("{0}_{1}", eniName, MainDialogVm.AppInstance.Configuration.Devices.IndexOf(Device));
                }
            }
            else
                eniName = Path.GetFileNameWithoutExtension(_lastExiFileName);

            if (!CheckErrorStates())
                return;

            ISaveFileDialog saveFileDialog = new SaveFileDialogViewModel();
            saveFileDialog.FileName = eniName + ".xml";
            saveFileDialog.Filter = String.Format(LangMan[5655].Text, "xml");
            saveFileDialog.Title = LangMan[5656].Text;
            if (!CheckErrorStates())
                return;
            IDialogService dialogSvc = ServiceLocator.Resolve<IDialogService>();
            if (dialogSvc.ShowSaveFileDialog(MainDialogVm, saveFileDialog))
            {
                bool success = false;
                // A false helper result, which ConnectWithProgress treats as a cancel, ends the
                // export without remembering the name.
                if (!ProgressDialogViewModelHelper.Show(MainDialogVm, LangMan[5658].Text, () =>  success = EcExiFile.Generate(Device, saveFileDialog.FileName), true))
                    return;

                if (!success)
                {
                    dialogSvc.ShowMessageBox(MainDialogVm, LangMan[5657].Text, EcDefaultSettings.ProductName,
                                                MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Remembered even after a failed generation, as long as the progress run was not
                // cancelled.
                _lastExiFileName = saveFileDialog.FileName;
            }
        }

        /// <summary>
        /// Exports the motion demo configuration. Unlike the other exports, the derived default
        /// keeps its "DemoConfig_" prefix.
        /// </summary>
        public void ExportMotionDemoConfig()
        {
            string fileName = "DemoConfig";
            if (string.IsNullOrEmpty(_lastDemoConfigFileName))
            {
                string filename = MainDialogVm.IoDevicesVm.CurrentFilename;
                if (filename != null)
                {
                    // Project "line.ecc" with one device gives "DemoConfig_line.xml"; with several
                    // devices the index is appended after it.
                    fileName = fileName + "_" + Path.GetFileNameWithoutExtension(filename);
                    if (MainDialogVm.AppInstance.Configuration.Devices.Count > 1)
                        fileName = string.Format("{0}_{1}", fileName, MainDialogVm.AppInstance.Configuration.Devices.IndexOf(Device));
                }
            }
            else
                fileName = Path.GetFileNameWithoutExtension(_lastDemoConfigFileName);

            if (!CheckErrorStates())
                return;

            ISaveFileDialog saveFileDialog = new SaveFileDialogViewModel();
            saveFileDialog.FileName = fileName + ".xml";
            saveFileDialog.Filter = String.Format(LangMan[5663].Text, "xml");
            saveFileDialog.Title = LangMan[5664].Text;
            if (!CheckErrorStates())
                return;
            IDialogService dialogSvc = ServiceLocator.Resolve<IDialogService>();
            if (dialogSvc.ShowSaveFileDialog(MainDialogVm, saveFileDialog))
            {
                if (!EcMotionDemoConfigFile.Generate(Device, saveFileDialog.FileName, false))
                    dialogSvc.ShowMessageBox(MainDialogVm, LangMan[5666].Text, EcDefaultSettings.ProductName,
                                             MessageBoxButton.OK, MessageBoxImage.Error);
                _lastDemoConfigFileName = saveFileDialog.FileName;
            }
        }

        internal bool CanChangeMasterUnit
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return true;
            }
        }

        /// <summary>
        /// A simulator link can be added only to a device that is not itself a standalone simulator
        /// and has none yet.
        /// </summary>
        internal bool CanAddLinkedEcSimulatorUnit
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                if (IsStandaloneSimulatorUnit) return false;
                if (HasLinkedSimulatorUnit) return false;
                return true;
            }
        }

        /// <summary>
        /// Only a linked simulator unit can be removed through this command.
        /// </summary>
        internal bool CanRemoveLinkedEcSimulatorUnit
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                if (IsLinkedSimulatorUnit) return true;
                return false;
            }
        }

        /// <summary>
        /// Nothing changes unless the selection dialog was closed with OK.
        /// </summary>
        public void ChangeMasterUnit()
        {
            SelectMasterUnitDialogViewModel vm = new SelectMasterUnitDialogViewModel(MainDialogVm);
            ServiceLocator.Resolve<IDialogService>().ShowDialog(MainDialogVm, vm);
            if (!vm.OkPressed)
                return;

            var newEmi = vm.GetSelectedEmi();
            ChangeMasterUnitWithProgress(newEmi);
        }

        /// <summary>
        /// Runs the change behind a progress dialog, then rebuilds the tree and selects its first
        /// root node, because the old nodes may no longer match the device.
        /// </summary>
        public void ChangeMasterUnitWithProgress(EcEmi emi)
        {
            ProgressDialogViewModelHelper.Show(MainDialogVm, LangMan[244].Text, () => ChangeMasterUnit(emi));
            MainDialogVm.UpdateTreeView();
            MainDialogVm.SelectedTreeNode = MainDialogVm.TreeViewModelCollection[0];
        }

        private void ChangeMasterUnit(EcEmi emi)
        {
            Device.ChangeMasterUnit(emi);
            return;
        }

        /// <summary>
        /// Creates a linked simulator device with its own EMI, adds it to the configuration, and
        /// links this device to it by the new device's unique id.
        /// </summary>
        public void AddLinkedEcSimulatorUnit()
        {
            EcEmi emi = new EcEmi();
            
            emi.LinkedSimulator = true;
            emi.Description = "EtherCAT Simulator Unit (SiL)";
            emi.OfflineDiagnosisGrp.Visible = false;
            emi.LocalSystemGrp.Visible = false;
            emi.SimulatorFunctionsGrp.Visible = false;
            emi.RemoteSystemGrp.Visible = false;
            emi.RemoteSystemGrp["IPAddress"].Value = "0.0.0.0";
            emi.RemoteSystemGrp["Port"].Value = "0";
            // The master instance is this device's index plus one: the first device gives "1".
            emi.RemoteSystemGrp["MasterInstance"].Value = (Device.AppInstance.Configuration.Devices.IndexOf(Device) + 1).ToString();
            EcDevice nextDevice = EcDevice.CreateDevice(Device.Configuration, emi);
            nextDevice.Name = "EC-Simulator (linked)";
            Device.Configuration.AddDevice(nextDevice);
            Device.LinkedSimulatorUnit = nextDevice.UniqueDeviceId;
            // The new device is switched to remote mode after it has been added and linked.
            nextDevice.SettingsData.Settings.Mode = EcDeviceCfgSettings.MasterMode.ERemote;

            MainDialogVm.UpdateTreeView();
            MainDialogVm.SelectedTreeNode = MainDialogVm.TreeViewModelCollection[0];
        }

        /// <summary>
        /// Run on the linked simulator's own node. It clears the link on every device that points
        /// to it, resets their slaves' simulator settings, and removes this device without a
        /// further linked-unit removal.
        /// </summary>
        private void RemoveLinkedEcSimulatorUnit(bool skipAskUser = false)
        {
            if (IsDisposing) return;
            if (!skipAskUser && ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[5659].Text,
                EcDefaultSettings.ProductName,MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // Finds the device whose link value equals this device's unique id.
            EcDevice linkedSimulator = Device.Configuration.Devices.FirstOrDefault(
                d => d.LinkedSimulatorUnit != null && d.LinkedSimulatorUnit.Value == Device.UniqueDeviceId);
            if (linkedSimulator != null)
            {
                linkedSimulator.LinkedSimulatorUnit = null;
                foreach (var slave in linkedSimulator.Slaves)
                {
                    slave.SimulatorData.Write(new EcSlaveCfgSimulator.SlaveSimulatorSettings());
                }
            }
            MainDialogVm.IoDevicesVm.RemoveDevice(Device, false);
        }

        internal bool CanShowMasterDiff
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return MainDialogVm.CurrOpMode == OperationMode.EDiagnose;
            }
        }

        public void ShowMasterDiff()
        {
            if (IsDisposing) return;
            MasterDiffDialogViewModel.Show(MainDialogVm, Device);
        }

        public void ShowLineCrossedAnalyzer()
        {
            if (IsDisposing) return;
            LineCrossedDialogViewModel.Show(MainDialogVm, Device);
        }

        internal bool CanShowDiagStatistic
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return MainDialogVm.CurrOpMode == OperationMode.EDiagnose;
            }
        }

        public void ShowDiagStatistic()
        {
            if (IsDisposing) return;
            DiagStatisticDialogViewModel.Show(this);
        }

        internal bool CanShowEoeEndpoint
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return MainDialogVm.CurrOpMode == OperationMode.EConfig;
            }
        }

        /// <summary>
        /// Shows the EoE endpoint dialog. The adapter list is filled only when TAP adapters exist.
        /// </summary>
        public void ShowEoeEndpoint()
        {
            if (IsDisposing) return;
            var vm = new EoeEndpointDialogViewModel();
            IDialogService dialogSvc = ServiceLocator.Resolve<IDialogService>();
            if (Device.TapNetworkAdapters.Count > 0)
            {
                vm.Installed = true;
                vm.UseEoeEndpoint = Device.SettingsData.Settings.EoeUseEndPointDriver;
                vm.NetworkAdapters = new List<CfgMasterGeneralViewModel.NetworkAdapterProperties>();
                foreach (EcDevice.NetworkAdapterInterface nai in Device.TapNetworkAdapters)
                {
                    CfgMasterGeneralViewModel.NetworkAdapterProperties exptryWithGUID =
                        new CfgMasterGeneralViewModel.NetworkAdapterProperties
                        {
                            UsedName = nai.UsedName,
                            Guid = nai.Guid,
                            Description = nai.Description,
                            NetworkAdapter = nai.NetworkAdapter
                        };
                    vm.NetworkAdapters.Add(exptryWithGUID);
                    // Preselects the adapter whose Guid equals the stored connection name;
                    // otherwise the first adapter is used.
                    if (nai.Guid.Equals(Device.SettingsData.Settings.EoeConnectionName))
                        vm.AssignedNetworkAdapter = exptryWithGUID;
                }
                if (vm.AssignedNetworkAdapter == null && vm.NetworkAdapters.Count > 0)
                    vm.AssignedNetworkAdapter = vm.NetworkAdapters[0];
            }

            dialogSvc.ShowDialog(MainDialogVm, vm);
            // Settings are written only when the dialog result is 0 and an adapter is assigned.
            if (vm.DialogResult != 0 || vm.AssignedNetworkAdapter == null)
                return;
            Device.SettingsData.Settings.EoeUseEndPointDriver = vm.UseEoeEndpoint;
            // Stores the selected adapter's Id as the connection name.
            Device.SettingsData.Settings.EoeConnectionName = vm.AssignedNetworkAdapter.NetworkAdapter.Id;
            Device.SettingsData.Write(Device.SettingsData.Settings);
        }

        internal bool CanClearErrorCounters
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                if (IsMailboxGatewayMode) return false;
                return MainDialogVm.CurrOpMode == OperationMode.EDiagnose && IsNotCaptureFileMode;
            }
        }

        /// <summary>
        /// Tree warnings can be cleared only in diagnose mode, with hardware diagnostics both
        /// supported and enabled. A null Device skips the two hardware checks.
        /// </summary>
        internal bool CanClearTreeWarnings
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;

                if (Device != null && !Device.DiagDiagnostic.IsHardwareDiagnosticSupported)
                    return false;
                if (Device != null && !Device.DiagDiagnostic.EnableHardwareDiagnostic)
                    return false;

                return MainDialogVm.CurrOpMode == OperationMode.EDiagnose;
            }
        }

        /// <summary>
        /// Unlike clearing warnings, toggling needs only support for hardware diagnostics, not that
        /// it is enabled.
        /// </summary>
        internal bool CanEnableHardwareDiagnostics
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                
                if (Device != null && !Device.DiagDiagnostic.IsHardwareDiagnosticSupported)
                    return false;

                return MainDialogVm.CurrOpMode == OperationMode.EDiagnose;
            }
        }

        /// <summary>
        /// Shows message 335 on success; otherwise message 336 with the device's last error.
        /// </summary>
        public void ClearErrorCounters()
        {
            if (IsDisposing) return;
            if (Device.ClearAllSlaveErrorCounters())
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, LangMan[335].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            ShowMasterError(336);
        }

        /// <summary>
        /// Each FindViewModel call rebuilds the slave-to-node map by walking the whole tree, once
        /// per slave.
        /// </summary>
        public void ClearTreeWarnings()
        {
            if (IsDisposing) return;

            foreach (EcSlave slave in Device.Slaves)
            {
                SlaveViewModel svm = FindViewModel(slave);
                if (svm != null)
                    svm.ClearTreeWarnings();
            }
        }

        /// <summary>
        /// Toggles hardware diagnostics and keeps the menu check mark in step. Disabling also
        /// clears recorded hardware errors. The menu item exists only when the diag menu was built,
        /// so on other nodes nothing toggles.
        /// </summary>
        public void EnableHardwareDiagnostics()
        {
            if (!CanEnableHardwareDiagnostics) return;

            if (Device != null && DiagHardwareDiagnosticsMenu != null)
            {
                Device.DiagDiagnostic.EnableHardwareDiagnostic = !Device.DiagDiagnostic.EnableHardwareDiagnostic;
                DiagHardwareDiagnosticsMenu.IsChecked = Device.DiagDiagnostic.EnableHardwareDiagnostic;
                if (!Device.DiagDiagnostic.EnableHardwareDiagnostic)
                    Device.DiagDiagnostic.ClearHardwareErrors();

                MainDialogVm.Menu.Update("");

                // Refreshes the selected slave's general diagnosis view only if it is the active
                // view.
                SlaveViewModel svm = MainDialogVm.SelectedSlaveTreeNode;
                if (svm != null)
                {
                    DiagGeneralViewModel diag = (DiagGeneralViewModel)svm.ViewModels["GeneralDiag"];
                    if (MainDialogVm.IsActiveView(diag))
                        diag.Refresh();
                }
            }
        }

        /// <summary>
        /// Same message pattern as ClearErrorCounters, for the bus diagnosis counters.
        /// </summary>
        public void ClearBusDiagnosisCounters()
        {
            if (IsDisposing) return;
            if (Device.ClearBusDiagnosisCounters())
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, LangMan[335].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            ShowMasterError(336);
        }

        internal bool CanEnablePerfMonitoring
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return MainDialogVm.CurrOpMode == OperationMode.EDiagnose && IsNotCaptureFileMode;
            }
        }

        public void EnablePerfMonitoring()
        {
        }

        /// <summary>
        /// Manual saving is blocked while automatic mode is on. The automatic path checks
        /// CanSaveSnapshotInt directly.
        /// </summary>
        internal bool CanSaveSnapshot
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (Device.EnableAutomaticMode)
                    return false;
                return CanSaveSnapshotInt;
            }
        }

        internal bool CanSavePcap
        {
            get
            {
                if (IsDisposing)
                    return false;
                return CanSavePcapInt;
            }
        }

        /// <summary>
        /// Snapshots need diagnose mode, no capture-file replay and no mailbox gateway mode.
        /// </summary>
        private bool CanSaveSnapshotInt
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                if (MainDialogVm.CurrOpMode == OperationMode.EDiagnose && !IsCaptureFileMode && !IsMailboxGatewayMode)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Pcap saving additionally excludes pcap-file replay but allows mailbox gateway mode.
        /// </summary>
        private bool CanSavePcapInt
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                if (MainDialogVm.CurrOpMode == OperationMode.EDiagnose && !IsCaptureFileMode && !IsPcapFileMode)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Saves a diagnosis snapshot into the device's capture file behind a progress dialog. It
        /// also stops automatic mode once the file holds the configured maximum number of
        /// snapshots.
        /// </summary>
        public bool SaveSnapshot()
        {
            if (!CanSaveSnapshotInt)
                return false;

            if (Device == null) return false;

            bool snapshotSaved = false;

            // When the IP address goes into the file name, remote devices use the EMI address and
            // others use "(local)".
            if (ViewModelSettings.CaptureFileSettings.AddIpAddressToFileName)
            {
                EcDevice dev = Device;
                if (dev.SettingsData.Settings.Mode == EcDeviceCfgSettings.MasterMode.ERemote)
                    ViewModelSettings.CaptureFileSettings.IpAddress = dev.Emi.RemoteSystemGrp["IPAddress"].Value;
                else
                    ViewModelSettings.CaptureFileSettings.IpAddress = "(local)";
            }

            // An empty folder setting falls back to the global capture path, and the folder is
            // created if missing.
            if (string.IsNullOrEmpty(ViewModelSettings.CaptureFileSettings.Folder))
                ViewModelSettings.CaptureFileSettings.Folder = EcAppInstance.GlobalIoManager.GetCapturePath();
            if (!Directory.Exists(ViewModelSettings.CaptureFileSettings.Folder))
                Directory.CreateDirectory(ViewModelSettings.CaptureFileSettings.Folder);

            // The file name is generated once per device and reused, so later snapshots go into
            // the same file.
            if (string.IsNullOrEmpty(Device.CaptureFileName))
                Device.CaptureFileName = ViewModelSettings.CaptureFileSettings.GenerateFileName();

            if (File.Exists(Device.CaptureFileName))
            {
                EcCaptureFile newCaptureFile = new EcCaptureFile(Device.AppInstance, null);
                if (newCaptureFile.Load(Device.CaptureFileName))
                {
                    // At or above the maximum, with a maximum of 10 and a file holding 10,
                    // automatic mode is switched off and true is returned without saving.
                    if (newCaptureFile.Snapshots.Count >= ViewModelSettings.CaptureFileCollectSettings.AutomaticMaxCount)
                    {
                        Device.EnableAutomaticMode = false;
                        Device.NextSaveDeviceState = null;
                        return true;
                    }
                }
            }

            // AutomaticModeActive also guards against re-entry: a call made while a save is
            // running returns false.
            if (Device.AutomaticModeActive)
                return false;

            Device.AutomaticModeActive = true;

            bool ret = ProgressDialogViewModelHelper.Show(MainDialogVm, LangMan[5646].Text,
                                                          () => snapshotSaved = Device.SaveSnapshot(Device.CaptureFileName, ViewModelSettings.CaptureFileCollectSettings, true),
                                                          true);
            // The flag is cleared before returning, and a false helper result returns false.
            Device.AutomaticModeActive = false;
            return ret ? snapshotSaved : false;
        }

        /// <summary>
        /// inval is a packet count when UsePackets is set, otherwise a size in megabytes.
        /// </summary>
        public bool SavePcap()
        {
            if (!GeneratePcapFileName())
                return false;
            uint inval = ViewModelSettings.PcapFileSettings.UsePackets ? ViewModelSettings.PcapFileSettings.NumOfPackets : ViewModelSettings.PcapFileSettings.NumOfMegabytes;
            return Device.SavePcap(Device.PcapFileName, ViewModelSettings.PcapFileSettings.CreateNewFiles, ViewModelSettings.PcapFileSettings.UsePackets, inval, ViewModelSettings.PcapFileSettings.NumOfFiles);
        }

        /// <summary>
        /// Uses the same pcap name generation and overwrite question as SavePcap.
        /// </summary>
        public bool SaveBacktrace()
        {
            if (!GeneratePcapFileName())
                return false;
            return Device.SaveBacktrace(Device.PcapFileName);
        }

        /// <summary>
        /// Unlike capture files, a new pcap name is generated on each call. An existing file is
        /// overwritten only after a Yes.
        /// </summary>
        private bool GeneratePcapFileName()
        {
            if (!CanSavePcapInt)
                return false;
            if (Device == null) return false;
            if (string.IsNullOrEmpty(ViewModelSettings.PcapFileSettings.Folder))
                ViewModelSettings.PcapFileSettings.Folder = EcAppInstance.GlobalIoManager.GetPcapPath();
            if (!Directory.Exists(ViewModelSettings.PcapFileSettings.Folder))
                Directory.CreateDirectory(ViewModelSettings.PcapFileSettings.Folder);
            Device.PcapFileName = ViewModelSettings.PcapFileSettings.GenerateFileName();
            if (File.Exists(Device.PcapFileName))
            {
                if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, LangMan[6750].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return false;
            }
            return true;
        }

        public void StopPcap()
        {
            Device.StopPcap();
        }


        internal bool CanAutoSaveSnapshot
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                if (IsMailboxGatewayMode) return false;
                if (MainDialogVm.CurrOpMode == OperationMode.EDiagnose && !IsCaptureFileMode)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Toggles automatic snapshot mode, syncs the menu check mark and clears the next due time.
        /// The countdown then shows zeros until a new time is set.
        /// </summary>
        public void AutoSaveSnapshot()
        {
            if (!CanAutoSaveSnapshot)
                return;

            if (Device != null && DiagAutoSaveSnapshotMenu != null)
            {
                Device.EnableAutomaticMode = !Device.EnableAutomaticMode;
                DiagAutoSaveSnapshotMenu.IsChecked = Device.EnableAutomaticMode;
                Device.NextSaveDeviceState = null;
                OnPropertyChanged("IsAutoCaptureFileRecMode");
                OnPropertyChanged("NextAutoSaveSnapshot");
                MainDialogVm.Menu.Update("");
            }
        }

        internal bool CanImportEni
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return MainDialogVm.CurrOpMode == OperationMode.EConfig;
            }
        }

        /// <summary>
        /// Imports an ENI into this device after confirmation. A standalone simulator can also keep
        /// the file's bytes as its simulator ENI.
        /// </summary>
        public void ImportEni()
        {
            IDialogService dialogSvc = ServiceLocator.Resolve<IDialogService>();
            if (Device.Slaves.Count > 0 &&
                dialogSvc.ShowMessageBox(MainDialogVm, LangMan[5620].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                return;

            bool setAsSimulatorInfo = false;
            // For a standalone simulator, Cancel aborts, Yes also stores the file as simulator
            // info, and No only imports.
            if (Device.IsStandaloneSimulatorUnit)
            {
                var res = dialogSvc.ShowMessageBox(MainDialogVm, LangMan[5686].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (res == MessageBoxResult.Cancel)
                    return;
                if (res == MessageBoxResult.Yes)
                    setAsSimulatorInfo = true;
            }

            IOpenFileDialog openFileDialog = new OpenFileDialogViewModel();
            openFileDialog.FileName = "eni.xml";
            openFileDialog.Filter = string.Format(LangMan[342].Text, "xml");
            openFileDialog.Title = LangMan[5613].Text;
            bool result = dialogSvc.ShowOpenFileDialog(MainDialogVm, openFileDialog);
            if (!result)
                return;

            ProgressDialogViewModelHelper.Show(MainDialogVm, LangMan[5621].Text, () => result = Device.ImportEni(openFileDialog.FileName, true));
            if (!result)
            {
                dialogSvc.ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[5642].Text, EcDefaultSettings.ProductName,
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (!CheckMaxSlaveCount(0))
            {
                Device.ClearAllSlaves();
                return;
            }

            // Unlike the scans, this rewrites axis counts and GUIDs on MXFEC targets in any boot
            // mode.
            if (ViewModelSettings.MainDeviceInfo is EcUtility.MXFECInfo)
            {
                foreach (EcSlave slave in Device.Slaves)
                {
                    slave.CustomProperties[EcUtility.CustomPropertiesAxisCountKey] = UnitExtendedParameterUtility.GetAxisCount(slave).ToString();
                    slave.CustomProperties[EcUtility.CustomPropertiesGuidKey] = Guid.NewGuid().ToString();
                }
            }

            // Stores the raw bytes of the chosen file, read again after a successful import.
            if (setAsSimulatorInfo)
            {
                Device.SettingsData.Settings.SimulatorEniFile = File.ReadAllBytes(openFileDialog.FileName);
                Device.SettingsData.Write(Device.SettingsData.Settings, false);
            }
            Device.UpdateDependencies(true);
        }

        #endregion

        #region Private Elements

        #region Scheduler

        #region NoGuiAccess

        /// <summary>
        /// Called on the device's event thread. It only queues the notification and restarts the
        /// job if stopped; the job handler processes the queue in OnProcessWithGuiAccess.
        /// </summary>
        private void GenericNotificationHandlerNoGuiAccess(object sender, GenericNotificationEventArgs e)
        {
            if (_jobHandler != null)
                _jobHandler.Add(sender, e);

            if (_job != null)
            {
                // Once OnDispose has removed the job, _job is null and nothing is restarted.
                if (Scheduler.IsJobStopped(_job, null))
                    Scheduler.StartJob(_job);
            }
        }

        /// <summary>
        /// Timer callback on a pool thread every 50 ms; it gives the scheduler a chance to run its
        /// jobs.
        /// </summary>
        private void UpdateOnTimerWithNoGuiAccess(object state)
        {
            Scheduler.ProcessWithoutGuiAccess();
        }

        private void ProcessGenericNotification(object sender, GenericNotificationEventArgs e)
        {
            SendGenericNotification(sender, e);
        }

        /// <summary>
        /// Public entry that bypasses the queue and runs the handler at once on the caller's
        /// thread.
        /// </summary>
        public void SendGenericNotification(object sender, GenericNotificationEventArgs e)
        {
            GenericNotificationHandler(sender, e);
        }

        /// <summary>
        /// Central notification dispatcher. It rebuilds the tree on update-tree notifications,
        /// moves the selection after slave or module changes in config mode, and handles state,
        /// connection, topology, snapshot and performance events in diagnose mode. Then it forwards
        /// the notification to every sub view model and the root slave node.
        /// </summary>
        private void GenericNotificationHandler(object sender, GenericNotificationEventArgs e)
        {
            if (IsDisposing) return;
            if (MainDialogVm == null) return;

            NotificationCode code = e.Code;
            object data = e.Data;
            string[] msgs = e.Msgs;
            // Expands the code and data into individual elements; merged update-tree notifications
            // carry the combined elements of all merged ones.
            NotificationElem[] notifications = EcNotifier.GetAllNotifications(code, data);

            // Rebuilds the style tree, informs plugins and rebuilds the child nodes under a wait
            // cursor. If exactly one slave was added, it is selected.
            if (code == NotificationCode.EOnUpdateTree)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                EcPerfMon.Enter("DeviceViewModel.OnUpdateTree");
                SlavesInCurrentTreeStyle = MainDialogVm.CurrentTreeStyle == TreeStyleViewModel.ETreeStyle.EFlatMode ? EcSlaveTreeNode.CreateFlatView(Device) : EcSlaveTreeNode.CreateClassicView(Device);
                MainDialogVm.PluginManager.OnUpdateTree();
                UpdateChildren(false);

                List<NotificationElem> addedSlaves = notifications.Where(n => n.Code == NotificationCode.EOnAddSlave).ToList();
                if (addedSlaves.Count == 1)
                {
                    SlaveViewModel svm = FindViewModel((EcSlave)addedSlaves[0].Data);
                    if (svm != null)
                        MainDialogVm.SelectNode(svm);
                }
                EcPerfMon.Leave();
                Mouse.OverrideCursor = null;
            }

            if (MainDialogVm.CurrOpMode == OperationMode.EConfig)
            {
                // After removing exactly one slave, the selection moves to the slave named in the
                // removal data, or to this device node when there is none or it is the root.
                List<NotificationElem> removedSlaves = notifications.Where(n => n.Code == NotificationCode.EOnRemoveSlave).ToList();
                if (removedSlaves.Count == 1)
                {
                    // The second element of the removal data is read as the slave to select next.
                    EcSlave nextSlave = ((List<EcSlave>)removedSlaves[0].Data)[1];
                    if (nextSlave != null && !nextSlave.IsRootSlave)
                    {
                        SlaveViewModel svm = FindViewModel(nextSlave);
                        if (svm != null)
                            MainDialogVm.SelectedTreeNode = svm;
                    }
                    else
                        MainDialogVm.SelectedTreeNode = this;
                }

                List<NotificationElem> addedModules = notifications.Where(n => n.Code == NotificationCode.EOnAppendGatewayDevice).ToList();
                if (addedModules.Count == 1)
                {
                    object[] args = addedModules[0].Data as object[];
                    if (args != null && args.Length != 0)
                    {
                        EcGatewayMdp gateway = args[0] as EcGatewayMdp;
                        if (gateway != null && MainDialogVm.SelectedTreeNode is MdpSlotViewModel)
                        {
                            EcSlave slave = ((EcGateway)gateway).Slave;
                            // EOnAppendGatewayDevice data is { gateway, slot number }. The new slot is selected
                            // only when a slot node was already selected.
                            uint slotNr = (uint)args[1];
                            EcGatewayMdp.Slot slot = gateway.Slots.FirstOrDefault(s => s.Nr == slotNr);
                            MdpSlotViewModel slotVm = slot != null ? FindViewModel(slave, slot) : null;
                            if (slotVm != null)
                                MainDialogVm.SelectNode(slotVm);
                        }
                    }
                }

                // After removing one module, the slot numbered one below is selected if it exists,
                // otherwise the slave; nothing changes while an MDP slave node is selected.
                // Removing slot 3 selects slot 2.
                List<NotificationElem> removedModules = notifications.Where(n => n.Code == NotificationCode.EOnRemoveGatewayDevice).ToList();
                if (removedModules.Count == 1)
                {
                    object[] args = removedModules[0].Data as object[];
                    if (args != null && args.Length != 0)
                    {
                        EcGatewayMdp gateway = args[0] as EcGatewayMdp;
                        if (gateway != null && !(MainDialogVm.SelectedTreeNode is MdpSlaveViewModel))
                        {
                            EcSlave slave = ((EcGateway)gateway).Slave;
                            uint slotNr = (uint)args[1];
                            TreeViewSubItemViewModel nodeToSelect = null;
                            // In an unchecked context, slot 0 makes slotNr - 1 wrap around, so no
                            // slot matches and the slave node is selected.
                            EcGatewayMdp.Slot slot = gateway.Slots.FirstOrDefault(s => s.Nr == slotNr - 1);
                            if (slot != null)
                                nodeToSelect = FindViewModel(slave, slot);
                            if (nodeToSelect == null)
                                nodeToSelect = FindViewModel(slave);
                            if (nodeToSelect != null)
                                MainDialogVm.SelectNode(nodeToSelect);
                        }
                    }
                }
            }

            if (MainDialogVm.CurrOpMode == OperationMode.EDiagnose)
            {
                if (code == NotificationCode.EMasterStateChanged || code == NotificationCode.EMasterStateChanged || code == NotificationCode.ESlaveStateChanged)
                {
                    // Node states are refreshed only once an icon with a dispatcher exists.
                    if (Icon != null && Icon.Dispatcher != null)
                        UpdateChildrenState();
                }

                // Asks whether to reconnect. On Yes it saves any watchlist, reconnects, restores
                // the watchlist and reloads the topology. If the user declines or reconnecting
                // fails, it switches to config mode. Either way it returns without forwarding.
                if (code == NotificationCode.EConnectionLost)
                {
                    if (State != EcMasterUnitState.EDisconnected)
                    {
                        if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, LangMan[1083].Text, EcDefaultSettings.ProductName,
                            MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            // The watchlist is kept only if the variables can be read, at least
                            // one is in the watchlist, and saving succeeds.
                            MemoryStream watchlist = new MemoryStream();
                            EcDeviceDiagVariables diagVariables = EcDeviceDiagVariables.Create(Device);
                            if (!diagVariables.Read() || diagVariables.Variables.All(v => !v.IsInWatchlist) || !diagVariables.SaveWatchList(watchlist))
                                watchlist = null;

                            // The old connection is closed before the new attempt.
                            Device.Disconnect();
                            bool cancelPressed;
                            if (ConnectWithProgress(out cancelPressed))
                            {
                                if (watchlist != null)
                                    diagVariables.LoadWatchList(new MemoryStream(watchlist.ToArray()));
                                ReloadBusTopology();
                                return;
                            }
                        }
                        MainDialogVm.SetMode(OperationMode.EConfig);
                    }
                    return;
                }

                if (code == NotificationCode.EEvalExpired)
                {
                    ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, LangMan[1084].Text, EcDefaultSettings.ProductName,
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    MainDialogVm.SetMode(OperationMode.EConfig);
                    return;
                }

                // Topology changes are ignored during a rescue scan. While another progress dialog
                // runs, a warning is logged instead of reloading. The watchlist and triggers are
                // reloaded in all cases.
                if (code == NotificationCode.EBusTopologyChanged)
                {
                    if (!Device.EnableRescueScan)
                    {
                        if (EcProgress.IsRunning())
                            Logger.LogMsg(LogMsg.EWrnTopologyWasNotUpdated);
                        else
                            ReloadBusTopology();
                    }
                    ReloadWatchlistAndTrigger();
                }

                // Automatic snapshot requests are honoured only when a snapshot is allowed now.
                if (code == NotificationCode.EOnSaveSnapshot && CanSaveSnapshotInt)
                    SaveSnapshot();

                // Performance results arrive as rows of strings and are written to a CSV file
                // chosen by the user.
                if (code == NotificationCode.EOnPerformanceMeasured)
                {
                    string[][] rows = data as string[][];
                    // Data of another type ends the handler here, skipping forwarding.
                    if (rows == null)
                        return;

                    ISaveFileDialog saveFileDialog = new SaveFileDialogViewModel();
                    saveFileDialog.FileName = "PerformanceMonitoring.csv";
                    saveFileDialog.Filter = LangMan[258].Text;
                    saveFileDialog.Title = LangMan[257].Text;
                    if (!ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(MainDialogVm, saveFileDialog))
                        return;
                    EcExportVariables.CsvHelper.Write(saveFileDialog.FileName, rows);
                }
            }

            // Every sub view model sees every notification that reaches this point, after the
            // node's own handling.
            foreach (KeyValuePair<string, ViewModelBase> keyValuePair in ViewModels)
            {
                if (keyValuePair.Value != null)
                    keyValuePair.Value.OnGenericDeviceNotification(code, data, msgs);
            }

            if (RootSlaveVm != null)
                RootSlaveVm.NotifyGenericDeviceNotification(code, data, msgs);
        }

        /// <summary>
        /// Reapplies the watchlist and triggers kept by the device list from config mode. Failures
        /// are logged as warnings rather than shown.
        /// </summary>
        private void ReloadWatchlistAndTrigger()
        {
            byte[] watchlist = MainDialogVm.IoDevicesVm.RestoreWatchlistFromConfigMode();
            List<EcDeviceCfgTrigger.VariableTrigger> triggers = MainDialogVm.IoDevicesVm.RestoreTriggerFromConfigMode();
            // Nothing is done when neither was kept.
            if (watchlist == null && triggers == null)
                return;

            EcDeviceDiagVariables diagVariables = EcDeviceDiagVariables.Create(Device);
            if (!diagVariables.Read())
                return;

            if (watchlist != null && !diagVariables.LoadWatchList(new MemoryStream(watchlist)))
                Logger.LogWarn("Watchlist could not be loaded");
            if (triggers != null && !diagVariables.LoadTriggerList(triggers))
                Logger.LogWarn("Trigger List could not be loaded");
        }

        /// <summary>
        /// Reads the current diagnosis variables first; a failed read leaves the trigger unchanged
        /// without a warning.
        /// </summary>
        public void EditTrigger(EcDeviceCfgTrigger.VariableTrigger trigger)
        {
            EcDeviceDiagVariables diagVariables = EcDeviceDiagVariables.Create(Device);
            if (!diagVariables.Read())
                return;
            if (!diagVariables.EditTrigger(trigger))
                Logger.LogWarn("Trigger could not be edited");
        }

        /// <summary>
        /// Thread-safe queue between the device's event thread and the scheduler job. Producers
        /// call Add under the lock; the job copies and clears the queue under the same lock, then
        /// dispatches outside it.
        /// </summary>
        private class GenericNotificationJobHandler : EcScheduler.IJobHandler
        {
            private class Notification
            {
                public object Sender { get; set; }            // sender of event
                public GenericNotificationEventArgs Args { get; set; }       // arguments of the caught event
            }

            /// <summary>
            /// Back reference used to dispatch each queued notification into the view model.
            /// </summary>
            private DeviceViewModel _vm;                       // reference to view model

            private readonly List<Notification> _notifications = new List<Notification>(); // notification queue!
            private readonly object _sync = new object();

            public GenericNotificationJobHandler(DeviceViewModel vm)
            {
                _vm = vm;
            }

            public void OnProcessWithoutGuiAccess()
            {
            }

            /// <summary>
            /// Method called by the job to process incoming notifications during
            /// the job task run with gui access.
            /// </summary>
            public void OnProcessWithGuiAccess()
            {
                Notification[] notifications = null;
                lock (_sync)
                {
                    // backup and clear notification queue
                    notifications = _notifications.ToArray();
                    _notifications.Clear();
                }

                // Merging first means a burst of tree updates causes one rebuild instead of one
                // per notification.
                notifications = MergeUpdateTreeNotifications(notifications);

                // process all notifications in queue
                foreach (var notification in notifications)
                {
                    _vm.ProcessGenericNotification(notification.Sender, notification.Args);
                }
            }

            /// <summary>
            /// Method to call to register an incoming notification for processing
            /// in the job taks.
            /// </summary>
            /// <param name="sender">sender of event</param>
            /// <param name="e">data of incoming event</param>
            public void Add(Object sender, GenericNotificationEventArgs e)
            {
                lock (_sync)
                {
                    _notifications.Add(new Notification { Sender = sender, Args = e });
                }
            }

            /// <summary>
            /// Merge the data of all NotificationEvents with Code UPDATETREE.
            /// </summary>
            /// <param name="notifications"></param>
            /// <returns></returns>
            private static Notification[] MergeUpdateTreeNotifications(Notification[] notifications)
            {
                // With fewer than two update-tree notifications the queue is returned unchanged.
                var updateTreeNotifications = notifications.Where(n => n.Args.Code == NotificationCode.EOnUpdateTree).ToList();
                if (updateTreeNotifications.Count < 2)
                    return notifications;

                // Other notifications keep their relative order, and the single merged update is
                // appended at the end. [U1, S, U2] becomes [S, U'].
                var notifyList = new List<Notification>();
                foreach (var notification in notifications)
                {
                    if (!updateTreeNotifications.Any(n => n == notification))
                        notifyList.Add(notification);
                }

                // The merged notification takes the last non-null sender and the concatenated
                // messages and element arrays. Data that is not an element array is dropped.
                object sender = null;
                var data = new List<NotificationElem>();
                var msgs = new List<string>();

                foreach (var notification in updateTreeNotifications)
                {
                    if (notification.Sender != null)
                        sender = notification.Sender;
                    if (notification.Args.Msgs != null)
                        msgs.AddRange(notification.Args.Msgs);
                    NotificationElem[] notificationElems = notification.Args.Data as NotificationElem[];
                    if (notificationElems != null)
                        data.AddRange(notificationElems);
                }

                var args = new GenericNotificationEventArgs();
                args.Code = NotificationCode.EOnUpdateTree;
                args.Msgs = msgs.Count > 0 ? msgs.ToArray() : null;
                args.Data = data.Count > 0 ? data.ToArray() : null;

                notifyList.Add(new Notification {Sender = sender, Args = args});
                return notifyList.ToArray();
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Generates the ENI in memory first, so a failed generation leaves an existing file
        /// untouched. Only then is the file created or truncated and written, followed by the
        /// test-script generation. Exceptions are logged and return false.
        /// </summary>
        public bool GenerateEni(string filename)
        {
            Stream strm = null;
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    if (!GenerateEni(stream, filename))
                        return false;
                    stream.Position = 0;
                    strm = File.Open(filename, FileMode.Create, FileAccess.Write);
                    EcXmlUtility.CopyStream(stream, strm);
                    // Runs after the ENI is copied, so the script generator sees the new file
                    // name.
                    EcTestScriptManager.Gen(filename);
                    return true;
                }
            }
            catch (Exception exc)
            {
                Logger.LogMsg(LogMsg.EErrWritingEniFileFailed, exc.Message);
                return false;
            }
            finally
            {
                if (strm != null)
                    strm.Close();
            }
        }

        /// <summary>
        /// Writes ready-made ENI bytes the same way, including the test-script generation.
        /// </summary>
        public bool WriteEni(string filename, byte[] binary)
        {
            Stream strm = null;
            try
            {
                using (MemoryStream stream = new MemoryStream(binary))
                {
                    stream.Position = 0;
                    strm = File.Open(filename, FileMode.Create, FileAccess.Write);
                    EcXmlUtility.CopyStream(stream, strm);
                    EcTestScriptManager.Gen(filename);
                    return true;
                }
            }
            catch (Exception exc)
            {
                Logger.LogMsg(LogMsg.EErrWritingEniFileFailed, exc.Message);
                return false;
            }
            finally
            {
                if (strm != null)
                    strm.Close();
            }
        }

        /// <summary>
        /// Returns true when no error state outside the ignored list is set. Otherwise it logs,
        /// refreshes, opens the filtered log window and shows a message; admin mode then still
        /// returns true, so callers go on.
        /// </summary>
        public bool CheckErrorStates(EcErrorStates.EErrorState[] ignored = null)
        {
            if (MainDialogVm.ErrorStates.IsErrorStateSet(ignored))
            {
                Logger.LogMsg(LogLevel.EError, LangMan[300302].Text);
                MainDialogVm.ForceRefresh(true);
                Logger.LogMsg(LogLevel.EError, LangMan[300303].Text);
                MainDialogVm.IsLogWinVisible = true;
                MainDialogVm.MessageWindowViewModel.IsErrorFiltered = true;
                MainDialogVm.MessageWindowViewModel.IsInformationFiltered = true;
                MainDialogVm.MessageWindowViewModel.UpdateLevel();

                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, LangMan[344].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (MainDialogVm.EnableAdminMode)
                    return true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs at most ExitCheckMaxMessages entries. With a maximum of 50 and 80 messages, the
        /// first 50 are logged and the message box mentions the limit of 50.
        /// </summary>
        public void CreateExitCheckErrorMessage(List<string> messages)
        {
            bool restricted = false;
            if (EcUtility.ExitCheckMaxMessages < messages.Count)
            {
                restricted = true;
                messages = messages.GetRange(0, EcUtility.ExitCheckMaxMessages);
            }

            Logger.LogMsg(LogLevel.EError, LangMan[300304].Text);
            foreach (var msg in messages)
                Logger.LogMsg(LogLevel.EDebug, msg);

            Logger.LogMsg(LogLevel.EError, LangMan[300305].Text);
            MainDialogVm.IsLogWinVisible = true;
            MainDialogVm.MessageWindowViewModel.IsErrorFiltered = true;
            MainDialogVm.MessageWindowViewModel.IsInformationFiltered = true;
            MainDialogVm.MessageWindowViewModel.UpdateLevel();
            
            string strng;
            if (restricted)
                strng = string.Format(LangMan[200203].Text, EcUtility.ExitCheckMaxMessages);
            else
                strng = LangMan[200202].Text;
            ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, strng, EcDefaultSettings.ProductName,
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// eniName is used only in the log message; the data goes to outStream.
        /// </summary>
        public bool GenerateEni(Stream outStream, string eniName)
        {
            if (Device.GenerateEni(outStream))
            {
                Logger.LogMsg(LogMsg.EInfSavedEniFile, eniName);
                return true;
            }
            else
            {
                Logger.LogMsg(LogMsg.EErrWritingEniFileFailed, eniName);
                return false;
            }
        }

        /// <summary>
        /// Connects behind a progress dialog and sets the connected suffix. An already connected
        /// device returns true at once, and modes outside the five listed return false without a
        /// message.
        /// </summary>
        public bool Connect()
        {
            if (Device == null) return false;
            if (Device.IsConnected) return true;
            if (CurrentMode != EcDeviceCfgSettings.MasterMode.ELocal &&
                CurrentMode != EcDeviceCfgSettings.MasterMode.ESimulator &&
                CurrentMode != EcDeviceCfgSettings.MasterMode.ERemote &&
                CurrentMode != EcDeviceCfgSettings.MasterMode.ECaptureFile &&
                CurrentMode != EcDeviceCfgSettings.MasterMode.EPcapFile)
                return false;
            bool cancelPressed;
            // A cancel returns false silently. A real failure shows message 320 and disconnects to
            // release whatever was partly set up.
            if (!ConnectWithProgress(out cancelPressed))
            {
                if (cancelPressed)
                    return false;
                ShowMasterError(320);
                Device.Disconnect();
                return false;
            }
            ConnectedString = String.Format(" <{0}>", LangMan[1052].Text);
            return true;
        }

        /// <summary>
        /// A false helper result is reported as a cancel and returns false.
        /// </summary>
        private bool ConnectWithProgress(out bool wasCancelPressed)
        {
            wasCancelPressed = false;
            bool success = false;
            if (!ProgressDialogViewModelHelper.Show(
                     MainDialogVm,
                     LangMan[1051].Text,
                     () => success = Device.Connect(),
                     true))
            {
                wasCancelPressed = true;
                return false;
            }
            return success;
        }

        /// <summary>
        /// Pcap-only control; the calls below also accept local mode and ignore other modes.
        /// </summary>
        public void RunPcapCycles(uint pcapCounter)
        {
            if (Device == null) return;
            if (CurrentMode != EcDeviceCfgSettings.MasterMode.EPcapFile)
                return;
            Device.RunPcapCycles(pcapCounter);
        }

        public void ChangeSpeedFactor(double speedFactor)
        {
            if (Device == null) return;
            if (CurrentMode != EcDeviceCfgSettings.MasterMode.EPcapFile && CurrentMode != EcDeviceCfgSettings.MasterMode.ELocal)
                return;
            Device.ChangeSpeedFactor(speedFactor);
        }

        public void ToggleJobTask(bool manual, double speedFactor)
        {
            if (Device == null) return;
            if (CurrentMode != EcDeviceCfgSettings.MasterMode.EPcapFile && CurrentMode != EcDeviceCfgSettings.MasterMode.ELocal)
                return;
			Device.ToggleJobTask(manual, speedFactor);
        }

        public void ToggleActivateTrigger(bool active)
        {
            if (Device == null) return;
            if (CurrentMode != EcDeviceCfgSettings.MasterMode.EPcapFile && CurrentMode != EcDeviceCfgSettings.MasterMode.ELocal)
                return;
            Device.ToggleActivateTrigger(active);
        }
        
        /// <summary>
        /// Returns 0 outside pcap-file mode or without a device.
        /// </summary>
        public int GetPercentPcap()
        {
            if (Device == null) return 0;
            if (CurrentMode != EcDeviceCfgSettings.MasterMode.EPcapFile)
                return 0;
            return Device.GetPercentPcap();
        }

        public uint GetCyclesProcessed()
        {
            if (Device == null) return 0;
            if (CurrentMode != EcDeviceCfgSettings.MasterMode.EPcapFile)
                return 0;
            return Device.GetCyclesProcessed();
        }

        private bool CanDisconnect
        {
            get
            {
                if (IsDisposing) return false;
                if (IsMultiSelection) return false;
                return CurrentMode != EcDeviceCfgSettings.MasterMode.EOffline;
            }
        }

        /// <summary>
        /// Returns true on every path. In offline mode nothing is disconnected and the suffix is
        /// kept.
        /// </summary>
        public bool Disconnect()
        {
            if (CurrentMode != EcDeviceCfgSettings.MasterMode.EOffline)
            {
                ProgressDialogViewModelHelper.Show(
                         MainDialogVm,
                         LangMan[1057].Text,
                         () => Device.Disconnect());
                ConnectedString = "";
            }
            return true;
        }

        /// <summary>
        /// Brings the master from connected to configured: optional local-ENI configuration,
        /// otherwise ENI generation with a fallback to the device's PREOP ENI. It then rescans and
        /// optionally moves to an operational state. Returns false after showing a message on any
        /// failure.
        /// </summary>
        public bool Configure()
        {
            if (!CheckMaxSlaveCount(0))
                return false;

            bool doScan = true;
            bool scanRasIfConfigured = false;
            bool configuredWithLocalEni = false;
            // In local or pcap mode with a local ENI source, the master is configured from that
            // file. The scan-and-configure block below is skipped and the final scan treats the
            // master as configured.
            if (CurrentMode == EcDeviceCfgSettings.MasterMode.ELocal || CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile)
            {
                if (ViewModelSettings.UseEcLyserMode || MainDialogVm.EnableLocalEniFile || ViewModelSettings.UseEcInspectorMode)
                {
                    bool ret = false;
                    ProgressDialogViewModelHelper.Show(MainDialogVm, LangMan[1056].Text,
                                                       () => ret = ConfigureMasterWithLocalEniFile());
                    if (!ret)
                    {
                        ShowMasterError(5608);
                        return false;
                    }
                    scanRasIfConfigured = true;
                    configuredWithLocalEni = true;
                }
            }

            // A remote master that reports a nonzero checksum, or that the version checks flag,
            // keeps its configuration and is only scanned as configured.
            if (CurrentMode == EcDeviceCfgSettings.MasterMode.ERemote)
            {
                if (Device.GetConfigCheckSum() != 0)
                {
                    doScan = false;
                    scanRasIfConfigured = true;
                }

                if (doScan && Device.IsMasterVersionSmaller("02.04.02.07", true))
                {
                    doScan = false;
                    scanRasIfConfigured = true;
                }
                else if (doScan && Device.IsMasterVersionSmaller("02.05.01.00", true) && (GetMasterState() > default(EcEtherCatState)))
                {
                    doScan = false;
                    scanRasIfConfigured = true;
                }

                // A remote device without slaves is not scanned.
                if (Device.Slaves.Count == 0)
                    doScan = false;
            }

            if (doScan && !configuredWithLocalEni)
            {
                if (Device.Slaves.Count == 0)
                {
                    // An empty device is scanned from the bus first, with line-crossed messages
                    // suppressed; still empty afterwards is an error.
                    if (!ScanWithProgress(true, false, false, false, true))
                        return false;

                    if (Device.Slaves.Count == 0)
                    {
                        ShowMasterError(321);
                        return false;
                    }
                }

                // With error states set, the master is configured only with its PREOP ENI,
                // rescanned and left in PREOP. This counts as success with an informational
                // message.
                if (MainDialogVm.ErrorStates.IsErrorStateSet())
                {
                    if (ConfigureMasterWithProgress(true) == EConfigureMasterError.ESuccess && ScanWithProgress(false, true, false, false, false))
                    {
                        Device.SetMasterState(EcEtherCatState.EPreop);
                        ShowMasterError(5619);
                        return true;
                    }
                    else
                    {
                        ShowMasterError(5608);
                        return false;
                    }
                }

                // If ENI generation failed, the PREOP fallback runs. When that fallback also
                // fails, execution falls through to the final scan below without returning.
                EConfigureMasterError resultConfigure = ConfigureMasterWithProgress(false);
                if (resultConfigure != EConfigureMasterError.ESuccess)
                {
                    if (resultConfigure == EConfigureMasterError.EGenEniFailed)
                    {
                        if (ConfigureMasterWithProgress(true) == EConfigureMasterError.ESuccess && ScanWithProgress(false))
                        {
                            Device.SetMasterState(EcEtherCatState.EPreop);
                            ShowMasterError(5609);
                            return true;
                        }
                    }
                    else
                    {
                        // This one code gets its own message; every other configuration failure
                        // shows 5608.
                        if (Device.LastErrorCode == 0x98110127u)
                        {
                            ShowMasterError(5645);
                            return false;
                        }

                        ShowMasterError(5608);
                        return false;
                    }
                }
            }

            // The state before the final scan decides below whether the master is put back to
            // INIT.
            EcEtherCatState lastMasterState = GetMasterState();
            if (!ScanWithProgress(false, scanRasIfConfigured))
                return false;
            if (doScan)
            {
                // A master that was at the default state before and is above INIT now is set to
                // INIT, except in inspector mode.
                if (lastMasterState == default(EcEtherCatState))
                {
                    if (GetMasterState() > EcEtherCatState.EInit)
                    {
                        if (!ViewModelSettings.UseEcInspectorMode)
                        {
                            if (!Device.SetMasterState(EcEtherCatState.EInit))
                            {
                                ShowMasterError(5611);
                                return false;
                            }
                        }
                    }
                }
                // The state is changed only with a link, no bus mismatch, no crossed line and no
                // capture-file replay.
                if (Device.IsLinkConnected && !Device.IsBusMisMatch && !Device.IsLineCrossed && IsNotCaptureFileMode)
                {
                    if (ViewModelSettings.UseEcLyserMode)
                        SetToOperational = 1;
                    else if (ViewModelSettings.UseEcInspectorMode)
                        SetToOperational = 2;
                    else if (SetToOperational == -1 && CurrentMode != EcDeviceCfgSettings.MasterMode.ELocal)
                    {
                        // Asked only once: remote users answering Yes get 1, anything else 0, and
                        // later Configure calls reuse that answer without asking.
                        SetToOperational = 0;
                        if (ServiceLocator.Resolve<IDialogService>().
                                ShowMessageBox(MainDialogVm, LangMan[328].Text, EcDefaultSettings.ProductName,
                                               MessageBoxButton.YesNoCancel, MessageBoxImage.Question) ==
                            MessageBoxResult.Yes)
                            SetToOperational = 1;
                    }
                    if (SetToOperational == 1)
                        SetMasterStateWithProgress(EcEtherCatState.EOp);
                    // Local mode with no decision follows the configured requested state string.
                    // An unrecognized string leaves the state unchanged.
                    if (SetToOperational == -1)
                    {
                        if (CurrentMode == EcDeviceCfgSettings.MasterMode.ELocal)
                        {
                            switch (Device.SettingsData.Settings.RequestedMasterState)
                            {
                                case ("Init"):
                                    SetMasterStateWithProgress(EcEtherCatState.EInit);
                                    break;
                                case ("PreOp"):
                                    SetMasterStateWithProgress(EcEtherCatState.EPreop);
                                    break;
                                case ("SafeOp"):
                                    SetMasterStateWithProgress(EcEtherCatState.ESafeop);
                                    break;
                                case ("Op"):
                                    SetMasterStateWithProgress(EcEtherCatState.EOp);
                                    break;
                            }
                        }
                    }
                }
            }

            // A device that dropped its connection while configuring reports failure with a
            // message.
            if (Device.State == EcMasterUnitState.EDisconnecting ||
                Device.State == EcMasterUnitState.EDisconnected)
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, LangMan[1054].Text, EcDefaultSettings.ProductName,
                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            // Watchlist and triggers from config mode are reapplied only after a successful
            // configuration.
            ReloadWatchlistAndTrigger();
            return true;
        }

        /// <summary>
        /// On failure, a warning with the last error and the target state is logged; no message box
        /// is shown.
        /// </summary>
        public bool SetMasterStateWithProgress(EcEtherCatState newState)
        {
            bool success = false;
            ProgressDialogViewModelHelper.Show(
                     MainDialogVm,
                     LangMan[3340].Text,
                     () => success = Device.SetMasterState(newState));
            if (!success)
                Logger.LogMsg(LogLevel.EWarn, String.Format(LangMan[1061].Text, Device.LastErrorText, Device.LastErrorCode, newState));
            return success;
        }

        #endregion

        #region Private helper methods

        /// <summary>
        /// Keeps the device node text (name plus suffix) and the root slave text in step.
        /// </summary>
        public void UpdateNodeText()
        {
            Text = DeviceName + ConnectedString;
            RootSlaveVm.Text = DeviceName;
            OnPropertyChanged("DeviceName");
        }

        /// <summary>
        /// In diagnose mode, the icon follows the master state shown by the general diagnosis view
        /// and the text turns to the warning colour on a bus mismatch. Then the topology view is
        /// refreshed and every node updates its own state.
        /// </summary>
        public void UpdateChildrenState()
        {
            BitmapImage icon;
            if (MainDialogVm.CurrOpMode == OperationMode.EDiagnose)
            {
                switch (((DiagGeneralViewModel)ViewModels["GeneralDiag"]).CurrentStateAsEnum)
                {
                    case EcEtherCatState.EPreop:
                        icon = DiagDevicePreOpIcon;
                        break;
                    case EcEtherCatState.ESafeop:
                        icon = DiagDeviceSafeOpIcon;
                        break;
                    case EcEtherCatState.EOp:
                        icon = DiagDeviceOpIcon;
                        break;
                    default:
                        icon = DiagDeviceInitIcon;
                        break;
                }
            }
            else
                icon = DefaultImg;
            Icon = icon;

            SolidColorBrush textColor;
            if (MainDialogVm.CurrOpMode == OperationMode.EDiagnose)
            {
                if (Device.IsBusMisMatch)
                {
                    textColor = DiagDeviceWarnColor;
                    ToolTip = LangMan[5627].Text;
                }
                else
                    textColor = DiagDeviceDefaultColor;
            }
            else
                textColor = DiagDeviceDefaultColor;
            TextColor = textColor;

            MainDialogVm.UpdateTopologyView(this, true);
            UpdateChildrenState(this);
        }

        /// <summary>
        /// Updates the given node first, then its descendants depth-first.
        /// </summary>
        public void UpdateChildrenState(TreeViewSubItemViewModel slave)
        {
            slave.UpdateSlaveState();
            foreach (TreeViewSubItemViewModel child in slave.Children)
                UpdateChildrenState(child);
        }

        /// <summary>
        /// SET boot mode gets only the config menu; other boot modes get only the diag menu.
        /// </summary>
        public void BuildContextMenu()
        {
            if (ViewModelSettings.BootMode == BootMode.SET)
                BuildCfgModeContextMenu();
            else
                BuildDiagModeContextMenu();
        }

        private void BuildDiagModeContextMenu()
        {
            // Linked simulator units get no diag menu, so DiagHardwareDiagnosticsMenu stays null
            // for them.
            if (IsLinkedSimulatorUnit) return;
            IList<MenuItemViewModel> items = _diagContextMenu.MenuItems;
            items.Clear();
            items.Add(new MenuItemViewModel() { FallbackText = "Clear Error Counters", LanguageId = 52, Command = ClearErrorCountersCommand });

            DiagHardwareDiagnosticsMenu = new MenuItemViewModel() {  FallbackText = "Hardware Diagnostics", LanguageId = 78, 
                IsCheckable = true, IsChecked = Device.DiagDiagnostic.EnableHardwareDiagnostic, Command = EnableHardwareDiagnosticsCommand };
            items.Add(DiagHardwareDiagnosticsMenu);

            // Plugins may add their own entries after the built-in ones.
            MainDialogVm.PluginManager.UpdateMenu(EcViewPluginBase.EMenuType.EDiagDevice, _diagContextMenu);
        }

        private void UpdateSnapshotContextMenu()
        {
            foreach (var menuItem in SelectSnapshotMenuItem.MenuItems)
            {
                // Only items that carry an int index are checked or unchecked; the one pointing at
                // the current snapshot is checked.
                if (menuItem.Param != null)
                {
                    int idx = (int)menuItem.Param;
                    EcCaptureFile.Snapshot snapshot = Device.CaptureFile.Snapshots[idx];
                    menuItem.IsChecked = Device.CaptureFile.CurrentSnapshot == snapshot;
                }
            }
        }

        /// <summary>
        /// Works only in capture-file mode. idx must be valid for both the capture file's snapshots
        /// and the Snapshots array.
        /// </summary>
        public bool SelectSnapshot(int idx)
        {
            if (!IsCaptureFileMode)
                return false;
            if (Device != null && Device.CaptureFile != null)
            {
                Device.CaptureFile.CurrentSnapshot = Device.CaptureFile.Snapshots[idx];
                Snapshot = Snapshots[idx];
                UpdateSnapshotContextMenu();
                MainDialogVm.OnSelectedSnapshot();
                // The topology is reloaded so the tree shows the selected snapshot.
                ReloadBusTopology();

                return true;
            }
            return false;

        }
        private void ReloadBusTopology()
        {
            ProgressDialogViewModelHelper.Show(MainDialogVm, LangMan[1059].Text, () =>
                {
                    Device.InitCache();
                });

            // The bus is not rescanned; the scan treats the master as configured and rebuilds from
            // the reinitialized cache.
            ScanWithProgress(false, true);
            MainDialogVm.ForceRefresh(true);
        }

        private void BuildCfgModeContextMenu()
        {
            IList<MenuItemViewModel> items = _cfgContextMenu.MenuItems;
            items.Clear();
            items.Add(new MenuItemViewModel() { FallbackText = "Append Slave", LanguageId = 210, InputGestureText = "Ins",
                    MenuIconFromRessources = "append.png", Command = AppendCommand });

            items.Add(MenuItemViewModel.Separator);
            items.Add(new MenuItemViewModel() {  FallbackText = "Paste Slave", LanguageId = 215, 
                InputGestureText = "Ctrl+V", MenuIconFromRessources ="paste.png",Command = PasteCommand });

            items.Add(MenuItemViewModel.Separator);
            items.Add(new MenuItemViewModel() { FallbackText = "Expand All", LanguageId = 255, Command = ExpandAllCommand });
            items.Add(new MenuItemViewModel() { FallbackText = "Collapse All", LanguageId = 256, Command = CollapseAllCommand });

            items.Add(MenuItemViewModel.Separator);
            items.Add(new MenuItemViewModel() { FallbackText = "Export ENI", LanguageId = 204, InputGestureText = "Ctrl+E",
                MenuIconFromRessources = "export.png", Command = GenerateEniCommand });

            // the import entry can be disabled per registry setting
            int? result = RegistryAccessor.GetEnableENIFileImport();
            // The entry is added only when the registry value exists and is not zero.
            if (result != null && result != 0)
                items.Add(new MenuItemViewModel() { FallbackText = "Import ENI", LanguageId = 245, MenuIconFromRessources = "open.png", Command = ImportEniCommand });

            items.Add(MenuItemViewModel.Separator);
            items.Add(new MenuItemViewModel() { FallbackText = "Scan EtherCAT Bus", LanguageId = 200, MenuIconFromRessources = "scan.png", Command = ScanCommand });
            items.Add(new MenuItemViewModel() { FallbackText = "Edit Topology", LanguageId = 251, MenuIconFromRessources = "edit.png", Command = EditTopologyCommand });

            MainDialogVm.PluginManager.UpdateMenu(EcViewPluginBase.EMenuType.EConfigDevice, _cfgContextMenu);
        }

        /// <summary>
        /// Rebuilds the child slave nodes from the style tree, reusing existing nodes per slave so
        /// their state survives. It restores the selection by tree item name and disposes nodes
        /// whose slave disappeared.
        /// </summary>
        public void UpdateChildren(bool onChangeTreeStyle = false)
        {
            if (onChangeTreeStyle)
                SlavesInCurrentTreeStyle = MainDialogVm.CurrentTreeStyle == TreeStyleViewModel.ETreeStyle.EFlatMode ? EcSlaveTreeNode.CreateFlatView(Device) : EcSlaveTreeNode.CreateClassicView(Device);

            // The name is taken before the children change, so the same node can be found again
            // afterwards.
            string selectedNodeName = MainDialogVm.SelectedTreeNode == null ? null : MainDialogVm.SelectedTreeNode.GetTreeItemName();

            var oldMapping = GetViewModelMapping();

            // reset the cut clipboard
            ResetCutClipboardData();

            List<TreeViewSubItemViewModel> newChildren = new List<TreeViewSubItemViewModel>();
            // A dirty process image is rebuilt before the tree is read.
            if (Device.ProcessImage.IsDirty)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                Device.ProcessImage.AutoRebuild();
                Mouse.OverrideCursor = null;
            }
            foreach (EcSlaveTreeNode slaveNode in SlavesInCurrentTreeStyle.Children)
            {
                EcSlave slave = slaveNode.Slave;
                SlaveViewModel newSlaveVm;
                if (oldMapping == null || !oldMapping.ContainsKey(slave))
                {
                    // The node type is chosen per new slave: UI-enabled gateways get a gateway
                    // node. MDP-capable slaves with a gateway that are neither imported safety
                    // slaves nor SCI get an MDP node; all others get a plain slave node.
                    if (slave.Gateway != null && EcGatewayMdp.AreUiChangesEnabled(slave.Gateway))
                        newSlaveVm = GatewayDeviceViewModel.Create(slaveNode, this);
                    else if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp) && !slave.IsImportedSafetySlave && !slave.IsSci &&
                             slave.Gateway != null)
                        newSlaveVm = MdpSlaveViewModel.Create(slaveNode, this);
                    else
                        newSlaveVm = SlaveViewModel.Create(slaveNode, this);
                }
                else
                    newSlaveVm = oldMapping[slave]; // swap it otherwise, so later calls of FindVm will get correct VMs...

                // Reused and new nodes alike are updated with the old map, so nested children can
                // be reused as well.
                newSlaveVm.Update(slaveNode, this, oldMapping);
                IsExpanded = true;
                newChildren.Add(newSlaveVm);
            }

            UpdateChildren(newChildren);

            if (!onChangeTreeStyle)
                MainDialogVm.UpdateTopologyView(null, true);
            MainDialogVm.UpdateStatusBar();
            UpdateNodeText();
            // Falls back to the first device when the old name no longer exists.
            MainDialogVm.SelectNodeOrFirstDevice(selectedNodeName);

            // Old nodes are disposed only after the new children are attached. A slave removed
            // since the last build has its node disposed here.
            var newMapping = GetViewModelMapping();
            if (oldMapping != null && newMapping != null)
            {
                foreach (var keyValue in oldMapping)
                {
                    if (!newMapping.ContainsKey(keyValue.Key))
                        keyValue.Value.Dispose();
                }
            }
        }

        /// <summary>
        /// Only one kind of pending cut is reset per call: slaves first, otherwise a slot.
        /// </summary>
        public void ResetCutClipboardData()
        {
            List<EcSlave> slaves;
            if (SlaveViewModel.EcClipboard.GetLocalData(out slaves))
            {
                ChangeColorOfPendingCutSlaves();
                SlaveViewModel.EcClipboard.Clear();
                return;
            }

            EcSlave slave;
            EcGatewayMdp.Slot slot;
            if (MdpSlotViewModel.EcClipboard.GetLocalData(out slave, out slot))
            {
                ChangeColorOfPendingCutSlot();
                SlaveViewModel.EcClipboard.Clear();
                return;       
            }
        }

        public void ChangeColorOfPendingCutSlaves(bool reset = true)
        {
            List<EcSlave> slaves = SlaveViewModel.EcClipboard.GetSlavesForCut(Device);
            if (slaves == null)
                return;

            foreach (EcSlave slave in slaves)
            {
                SlaveViewModel slaveViewModel = FindViewModel(slave);
                if (slaveViewModel == null) continue;
                // reset true restores black text; false greys the node out to mark a pending cut.
                slaveViewModel.TextColor = reset ? Brushes.Black : Brushes.LightGray;
            }
        }

        public void ChangeColorOfPendingCutSlot(bool reset = true)
        {
            EcSlave slave;
            EcGatewayMdp.Slot slot;
            if (!MdpSlotViewModel.EcClipboard.GetLocalData(out slave, out slot))
                return;

            MdpSlaveViewModel svm = FindViewModel(slave) as MdpSlaveViewModel;
            if (svm == null) return;

            MdpSlotViewModel slotViewModel = svm.FindViewModel(slot);
            if (slotViewModel != null)
            {
                slotViewModel.TextColor = reset ? Brushes.Black : Brushes.LightGray;
                // A reset slot without an assigned module returns to dark grey instead of black.
                if (reset && !slot.IsModuleAssigned)
                    slotViewModel.TextColor = Brushes.DarkGray;


                MainDialogVm.UpdateDeviceContextMenu();
            }
        }

        /// <summary>
        /// Same colouring as for slots, for gateway slaves held on the gateway clipboard.
        /// </summary>
        public void ChangeColorOfPendingCutGatewaySlave(bool reset = true)
        {
            EcSlave slave;
            EcGatewaySlave gwSlave;
            if (!GatewaySlaveViewModel.EcClipboard.GetLocalData(out slave, out gwSlave))
                return;

            GatewayDeviceViewModel gvm = FindViewModel(slave) as GatewayDeviceViewModel;
            if (gvm == null) return;

            GatewaySlaveViewModel slotViewModel = gvm.FindViewModel(gwSlave);
            if (slotViewModel != null)
            {
                slotViewModel.TextColor = reset ? Brushes.Black : Brushes.LightGray;
                MainDialogVm.UpdateDeviceContextMenu();
            }
        }

        internal bool CollectSelectedSlaves(out List<EcSlave> slaves, bool ignoreDisabled = false, bool checkSubDevices = true, bool ignoreDiagMode = false)
        {
            EcPerfMon.Enter("DeviceViewModel.CollectSelectedSlaves");
            bool ret = CollectSelectedSlavesInt(out slaves, ignoreDisabled, checkSubDevices, ignoreDiagMode);
            EcPerfMon.Leave();
            return ret;
        }

        /// <summary>
        /// Builds the list of selected slaves that an action may work on, in tree order. Any rule
        /// violation returns false.
        /// </summary>
        private bool CollectSelectedSlavesInt(out List<EcSlave> slaves, bool ignoreDisabled = false, bool checkSubDevices = true, bool ignoreDiagMode = false)
        {
            slaves = new List<EcSlave>();
            // In diagnose mode multi-selection is ignored unless ignoreDiagMode is set, so only
            // the primary node counts.
            bool isMultiSelection = MainDialogVm.SelectedTreeNodes != null && MainDialogVm.SelectedTreeNodes.Length > 1;
            if (!ignoreDiagMode && MainDialogVm.CurrOpMode == OperationMode.EDiagnose)
                isMultiSelection = false;
            object[] selection = isMultiSelection ? MainDialogVm.SelectedTreeNodes : new object[] { MainDialogVm.SelectedTreeNode };
            if (selection == null)
                return false;

            // Selected nodes that are not slave nodes, or that have no slave, are ignored.
            List<EcSlave> selectedSlaves = selection.Select((node) => node as SlaveViewModel)
                                                    .Where((svm) => svm != null && svm.Slave != null)
                                                    .Select((svm) => svm.Slave).ToList();
            foreach (EcSlave slave in selectedSlaves)
            {
                // A disabled slave or a slave of another device rejects the whole selection.
                if (!ignoreDisabled && slave.IsDisabled) return false;
                if (Device != slave.Device) return false;
                // A sub device needs its main device selected, and a main device needs at least
                // one sub device: a sub device whose main is 1001 fails unless 1001 is also
                // selected.
                if (checkSubDevices)
                {
                    if (slave.IsSubDevice && selectedSlaves.All(s => s.Address != slave.MainSubDevice)) return false;
                    if (slave.IsMainSubDevice && selectedSlaves.All(s => s.MainSubDevice != slave.Address)) return false;
                }
                // Duplicates are dropped before the list is sorted in tree order.
                if (!slaves.Any(s => s == slave))
                    slaves.Add(slave);
            }

            Device.Tree.SortSlaves(slaves);
            return slaves.Count > 0;
        }

        /// <summary>
        /// Tries to extract a connected subtree first and falls back to a subtree of single slaves.
        /// </summary>
        internal bool CollectSelectedSlavesWithSubTree(out List<EcSlave> slaves, out EcTree subTree)
        {
            subTree = null;
            if (!CollectSelectedSlaves(out slaves))
                return false;

            if (slaves.Count == 0) return false;
            subTree = Device.Tree.ExtractSubTree(slaves);
            if (subTree != null)
                return true;
            subTree = EcTree.BuildSubTreeOfSingleSlaves(slaves);
            if (subTree != null)
                return true;
            return false;
        }

        /// <summary>
        /// Device nodes contribute their root slave. For other slaves the first node found wins, so
        /// later duplicates are skipped.
        /// </summary>
        private void GetViewModelMapping(TreeViewSubItemViewModel tvm, Dictionary<EcSlave, SlaveViewModel> mapping)
        {
            DeviceViewModel deviceVm = tvm as DeviceViewModel;
            if (deviceVm != null)
                mapping.Add(deviceVm.RootSlaveVm.Slave, deviceVm.RootSlaveVm);

            SlaveViewModel slaveVm = tvm as SlaveViewModel;
            if (slaveVm != null && !mapping.ContainsKey(slaveVm.Slave))
                mapping.Add(slaveVm.Slave, slaveVm);

            foreach (TreeViewSubItemViewModel child in tvm.Children)
                GetViewModelMapping(child, mapping);
        }

        public Dictionary<EcSlave, SlaveViewModel> GetViewModelMapping()
        {
            Dictionary<EcSlave, SlaveViewModel> mapping = new Dictionary<EcSlave, SlaveViewModel>();
            GetViewModelMapping(this, mapping);
            return mapping;
        }

        /// <summary>
        /// Rebuilds the full map on each call.
        /// </summary>
        public SlaveViewModel FindViewModel(EcSlave slave)
        {
            Dictionary<EcSlave, SlaveViewModel> mapping = GetViewModelMapping();
            if (mapping.ContainsKey(slave))
                return mapping[slave];
            return null;
        }

        /// <summary>
        /// Returns null unless the slave's node is an MDP slave node.
        /// </summary>
        public MdpSlotViewModel FindViewModel(EcSlave slave, EcGatewayMdp.Slot slot)
        {
            MdpSlaveViewModel svm = FindViewModel(slave) as MdpSlaveViewModel;
            if (svm == null)
                return null;
            return svm.FindViewModel(slot);
        }

        /// <summary>
        /// Returns the enum default when there is no device.
        /// </summary>
        public EcEtherCatState GetMasterState()
        {
            if (Device == null)
                return default(EcEtherCatState);
            return Device.GetMasterState();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Applies remote connection parameters: host or IP, port, master instance and an optional
        /// protocol that defaults to "0". It then switches the general view to offline and starts a
        /// remote connect. Returns true on every path.
        /// </summary>
        public bool LoadRemoteSettings(string[] remoteParam)
        {
            var vm = (CfgMasterGeneralViewModel)ViewModels["General"];
            if (remoteParam.Length == 3 || remoteParam.Length == 4)
            {
                IPAddress addr;
                // A host name is resolved through DNS, and the first IPv4 address is taken; lookup
                // errors are swallowed, which leaves no address.
                if (!IPAddress.TryParse(remoteParam[0], out addr))
                {
                    addr = null;
                    IPHostEntry entry;
                    try { entry = Dns.GetHostEntry(remoteParam[0]); } catch (Exception) { entry = null; }
                    if (entry != null && entry.AddressList != null)
                    {
                        foreach (IPAddress eo in entry.AddressList)
                        {
                            if (eo.AddressFamily == AddressFamily.InterNetwork)
                            {
                                addr = eo;
                                break;
                            }
                        }
                    }
                }
                // Without a resolved address nothing is changed.
                if (addr != null)
                {
                    Emi.RemoteSystemGrp["IPAddress"].Value = addr.ToString();
                    Emi.RemoteSystemGrp["Port"].Value = remoteParam[1];
                    Emi.RemoteSystemGrp["MasterInstance"].Value = remoteParam[2];
                    Emi.RemoteSystemGrp["Protocol"].Value = remoteParam.Length > 3 ? remoteParam[3] : "0";
                    // Offline is set first so that RemoteConnect starts from a disconnected mode.
                    vm.CurrentMode = EcDeviceCfgSettings.MasterMode.EOffline;
                    vm.RemoteConnect();
                }
            }
            return true;
        }

        #endregion

    }
}
