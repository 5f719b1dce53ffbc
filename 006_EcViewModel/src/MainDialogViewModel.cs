/*
 * Holds the main dialog's view-model state and the commands its view binds to, and implements
 * EcAppInstance.IErrorHandler and EcErrorStates.INotifier. It declares the dialog's events, two
 * kernel32 imports for reading and writing INI values, and error-state category numbers. Its
 * fields cover the operation mode, topology, tree selection, workspaces, timer, logging, plugins
 * and menus. Each public command property builds its RelayCommand on the first get and returns
 * that same instance afterwards. The execute lambda calls a private method and usually a Can...
 * property decides whether the command is enabled. The snapshot, pcap, backtrace and
 * run/pause/restart commands are only created while IsDisposing is false.
 */
namespace EcViewModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Printing;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using SeldaLor;
    using EcEniEngine;
    using EcResources;
    using EcResources.Logger;
    using EcViewPlugin;
    using EcViewResources;
    using Microsoft.Win32;
    using EcViewModel.ItemVM;
    using EcViewModel.TreeVM;

    public partial class MainDialogViewModel : ViewModelBase, EcAppInstance.IErrorHandler, EcErrorStates.INotifier
    {
        public event EventHandler TreeViewChanged; //!< Will be release whenever TreeView will be changed.
        public event PropertyChangedEventHandler MsgWindowPropertyChanged;  //!< Release When Message Window has been changed.
        public event NotifyPrintTopologyHandler RequestPrintTopology;       //!< Release when Event "Print Topology" has been clicked.
        public event EventHandler RequestShow;                              //!< Release when "Dialog Main" Requests "Window Forground" Onwer

        /// <summary>
        /// Win32 INI reader: returns the integer stored under lpKeyName in section lpAppName of
        /// lpFileName, or nDefault when the key or file is missing. The result is unsigned, so a
        /// negative default comes back as a large uint unless the caller casts it back to int.
        /// </summary>
        [DllImport("kernel32")]
        private static extern uint GetPrivateProfileInt(string lpAppName, string lpKeyName, int nDefault, string lpFileName);

        /// <summary>
        /// Win32 INI writer: returns false when the write fails. A null lpString removes the key,
        /// and a null lpKeyName removes the whole section, so callers must not pass null for an
        /// empty value.
        /// </summary>
        [DllImport("kernel32")]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        /// <summary>
        /// Error-state category numbers separate errors from the ENI engine, the core and the GUI.
        /// Keep the three values distinct, since nothing else tells the categories apart.
        /// </summary>
        public const int ErrorStateCategoryEniEngine = 1;
        public const int ErrorStateCategoryCore = 2;
        public const int ErrorStateCategoryGui = 3;

        /// <summary>
        /// Current operation mode. Several commands change it through SetMode: SetCfgModeCommand
        /// and DiagStopCommand pass EConfig, and SetDiagModeCommand and DiagStartCommand pass
        /// EDiagnose.
        /// </summary>
        private OperationMode _currOpMode;
        private bool _motionModeOn;
        private bool _onExit;
        /// <summary>
        /// Readonly fixes only the collection reference. Its items can still be added and removed,
        /// and ObservableCollection reports each change to any bound view, so the instance must
        /// never be replaced.
        /// </summary>
        private readonly ObservableCollection<WorkspaceViewModel> _workspaces;
        private IEnumerable<string> _topologyStringTable;
        private IEnumerable<TopologyViewModel> _topologyItems;
        private TopologyViewModel _topologySelectedItem;
        private Object _topologyNodeChanged;
        private string _topologyLayout;
        private bool _topologyIsEditable;
        private bool _topologyChanged;
        private bool _dialogMode;
        private ViewModelBase _activeView;
        private WelcomePageViewModel _welcomePageViewModel;
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher thread it was created on. Tick handlers
        /// can therefore read and set bound properties directly, but a long handler blocks the UI
        /// for that time.
        /// </summary>
        private readonly DispatcherTimer _timer;
        private int _timerCounterSecond;
        private int _timerCounterHalfSecond;
        private BitmapImage _currentStatusIconLeft;
        private BitmapImage _currentStatusIconRight;
        private bool _workspacesEnabled;
        private string _nextAutoSaveSnapshot;
        private readonly EcAppInstance _appInstance;
        /// <summary>
        /// The two LogManager instances and the PluginManager are created by field initializers.
        /// They therefore already exist before any constructor body runs and can be used from it.
        /// </summary>
        private readonly LogManager _logger = new LogManager();
        private readonly LogManager _loggerSdo = new LogManager();
        private readonly PluginManager _pluginManager = new PluginManager();
        private Theme _currentTheme;
        /// <summary>
        /// Starts at EError, so only error messages are logged until the level is changed.
        /// </summary>
        private LogLevel _currentLogLevel = LogLevel.EError;
        /// <summary>
        /// The root menu is readonly and so is assigned once. The sub-menus below are reassignable,
        /// so code can hold a sub-menu reference that is replaced later.
        /// </summary>
        private readonly MenuItemViewModel _menu;
        private MenuItemViewModel _fileMenu;
        private MenuItemViewModel _viewMenu;
        private MenuItemViewModel _helpMenu;
        private MenuItemViewModel _onlineMenu;
        private MenuItemViewModel _localConnectMenu;
        private MenuItemViewModel _diagHardwareDiagnosticsMenu;
        private int _numberOfMasters;
        private int _numberOfSlaves;
        private Object _expandNode;
        private Object _collapseNode;
        private int _percentPcap;
        private uint _cyclesProcessed;
        private bool _isRecording;
        /// <summary>
        /// Raw array of every selected tree object, kept apart from the typed single-node
        /// selections below. The element type is object, so consumers must check the type before
        /// casting.
        /// </summary>
        private Object[] _selectedTreeNodes;
        private TreeViewSubItemViewModel _selectedTreeNode;
        private TreeViewSubItemViewModel _selectedTreeDeviceAndSlaveNode;
        private TreeViewSubItemViewModel _selectedTreeDeviceAndSlaveAndMdpNode;
        private TreeViewSubItemViewModel _selectedSlaveAndGatewaySlaveTreeNode;
        private TreeViewSubItemViewModel _selectedDeviceAndSlaveAndMdpAndGatewayTreeNode;
        /// <summary>
        /// Tree styles use the same fixed-collection rule as _workspaces. Only _selectedTreeStyle
        /// may be reassigned, to point at an entry.
        /// </summary>
        private readonly ObservableCollection<TreeStyleViewModel> _treeStyles;
        private TreeStyleViewModel _selectedTreeStyle;
        /// <summary>
        /// Readonly child view models can only be assigned in an initializer or a constructor. Once
        /// construction ends, each of these references stays fixed for the object's lifetime.
        /// </summary>
        private readonly IoDevicesViewModel _ioDevicesViewModel;
        private MessageWindowViewModel _msgWindowViewModel;                     //!< instance of ViewModel of Message Window.
        private CoeMessageWindowViewModel _coeMsgWindowsViewModel;              //!< instance of viewModel of COE Message Window
        private readonly ShortInfoWindowViewModel _shortInfoWindowViewModel;    //!< instance of ViewModel of ShortInfomationWindow.
        private readonly ToolBarViewModel _toolBarViewModel;

        // master
        private readonly WorkspaceViewModel _workspaceDeviceProperties;
        /// <summary>
        /// Every workspace field here is readonly, so each workspace view model is created during
        /// construction and never swapped. A workspace that needs to be reset must have its
        /// contents changed, not the field reassigned.
        /// </summary>
        private readonly WorkspaceViewModel _workspaceMasterGeneral;
        private readonly WorkspaceViewModel _workspaceMasterProcessImage;
        private readonly WorkspaceViewModel _workspaceMasterDc;
        private readonly WorkspaceViewModel _workspaceMasterSlaveToSlaveCopy;
        private readonly WorkspaceViewModel _workspaceMasterSlaveToSlaveCopyWithInCycle;
        private readonly WorkspaceViewModel _workspaceMasterCyclicTasks;
        private readonly WorkspaceViewModel _workspaceMasterDiagGeneral;
        private readonly WorkspaceViewModel _workspaceMasterCoeOd;
        private readonly WorkspaceViewModel _workspaceMasterDiagHistory;
        private readonly WorkspaceViewModel _workspaceMasterWatchlist;
        private readonly WorkspaceViewModel _workspaceMasterPerformance;

        // slave MDP
        private readonly WorkspaceViewModel _workspaceSlaveMdpSlotProperties;
        private readonly WorkspaceViewModel _workspaceSlaveMdpVariablesInfo;
        private readonly WorkspaceViewModel _workspaceSlaveMdpCoeOd;

        // slave Gateway Slave
        private readonly WorkspaceViewModel _workspaceSlaveGatewaySlaveProperties;

        private readonly WorkspaceViewModel _workspaceSlaveGatewaySlavePdoMapping;

        // slave
        private readonly WorkspaceViewModel _workspaceSlaveInfo;
        private readonly WorkspaceViewModel _workspaceSlaveExpertGeneral;
        private readonly WorkspaceViewModel _workspaceVariablesInfo;
        private readonly WorkspaceViewModel _workspaceSlavePdoMapping;
        private readonly WorkspaceViewModel _workspaceSlaveFmmuSm;
        private readonly WorkspaceViewModel _workspaceSlavePdoMappingWithFmmuSm;
        private readonly WorkspaceViewModel _workspaceSlavePdoAndFmmuSm;
        private readonly WorkspaceViewModel _workspaceSlaveMdp;
        private readonly WorkspaceViewModel _workspaceSlaveCoEInitCmds;
        private readonly WorkspaceViewModel _workspaceSlaveDc;
        private readonly WorkspaceViewModel _workspaceSlaveEbusCurrent;
        private readonly WorkspaceViewModel _workspaceSlaveHc;
        private readonly WorkspaceViewModel _workspaceSlaveCoeOd;
        private readonly WorkspaceViewModel _workspaceSlaveEoe;
        private readonly WorkspaceViewModel _workspaceSlaveCyclicTasks;
        private readonly WorkspaceViewModel _workspaceSlaveDiagGeneral;
        private readonly WorkspaceViewModel _workspaceSlaveDiagEscReg;
        private readonly WorkspaceViewModel _workspaceSlaveDiagEeprom;
        private readonly WorkspaceViewModel _workspaceSlaveDiagEepromHex;
        private readonly WorkspaceViewModel _workspaceSlaveDiagEepromCombined;
        private readonly WorkspaceViewModel _workspaceSlaveDiagEx;
        private readonly WorkspaceViewModel _workspaceSlaveDiagHistory;
        private readonly WorkspaceViewModel _workspaceSlaveDiagCoe;
        private readonly WorkspaceViewModel _workspaceSlaveDiagCoeAndSdoInfo;
        private readonly WorkspaceViewModel _workspaceSlaveDiagCoeAndMixed;
        private readonly WorkspaceViewModel _workspaceSlaveDiagCoeAll;

        #region Commands
        /// <summary>
        /// Backing fields for the command properties. Each stays null until its property is first
        /// read, and is then cached so the same command object serves all later bindings.
        /// </summary>
        private RelayCommand _newCommand;
        private RelayCommand _loadCommand;
        private RelayCommand _saveCommand;
        private RelayCommand _saveAsCommand;
        private RelayCommand _cutCommand;
        private RelayCommand _copyCommand;
        private RelayCommand _pasteCommand;
        private RelayCommand _removeCommand;
        private RelayCommand _appendCommand;
        private RelayCommand _generateEepromFileCommand;
        private RelayCommand _editEsiFilesCommand;
        private RelayCommand _editEmiFilesCommand;
        private RelayCommand _printTopologyCommand;
        private RelayCommand _exitCommand;
        private RelayCommand _discardAndExitCommand;
        private RelayCommand _saveAndExitCommand;
        private RelayCommand _switchLanguageCommand;
        private RelayCommand _switchThemeCommand;
        private RelayCommand _showAboutDlgCommand;
        private RelayCommand _showLogFileCommand;
        private RelayCommand _showUserManualCommand;
        private RelayCommand _scanBus;
        private RelayCommand _recueScanCommand;
        private RelayCommand _selfTestScanCommand;
        private RelayCommand _showEditTopology;
        private RelayCommand _showBusMismatchAnalyzer;
        private RelayCommand _showLineCrossedAnalyzer;
        private RelayCommand _showDiagStatistic;
        private RelayCommand _showEoeEndpoint;
        private RelayCommand _showProjectTemplate;
        private RelayCommand _showCaptureFile;
        private RelayCommand _showPcapFileCommand;
        private RelayCommand _showFoeFileCommand;
        private RelayCommand _clearErrorCounters;
        private RelayCommand _clearTreeWarnings;
        private RelayCommand _enableHardwareDiagnostics;
        private RelayCommand _saveSnapshotCommand;
        private RelayCommand _autoSaveSnapshotCommand;
        private RelayCommand _selectSnapshotCommand;
        private RelayCommand _selectPrevSnapshotCommand;
        private RelayCommand _selectNextSnapshotCommand;
        private RelayCommand _exportProcessVariables;
        private RelayCommand _refreshView;
        private RelayCommand _runPcapCyclesCommand;
        private RelayCommand _runAutomaticCommand;
        private RelayCommand _runCommand;
        private RelayCommand _pauseCommand;
        private RelayCommand _savePcapCommand;
        private RelayCommand _saveBacktraceCommand;
        private RelayCommand _restartCommand;
        private RelayCommand _setCfgModeCommand;
        private RelayCommand _setDiagModeCommand;
        private RelayCommand _showConnectOptionCommand;
        private RelayCommand _localConnectionCommand;
        private RelayCommand _diagStartCommand;
        private RelayCommand _diagStopCommand;
        private RelayCommand _exportEniCommand;
        private RelayCommand _exportEniVariationsCommand;
        private RelayCommand _exportExiCommand;
        private RelayCommand _importEniCommand;
        private RelayCommand _executeInputGestureCommand;

        public ICommand SetCfgModeCommand
        {
            // The ?? operator runs the assignment only while the field is null, and the assignment
            // expression yields the new command. For example, the first get stores and returns a
            // new RelayCommand, and the second get returns that stored object. No predicate is
            // passed here, whereas DiagStopCommand reaches the same SetMode(EConfig) behind
            // CanDiagStop.
            get { return _setCfgModeCommand ?? (_setCfgModeCommand = new RelayCommand(param => SetMode(OperationMode.EConfig))); }
        }

        public ICommand SetDiagModeCommand
        {
            // Same target as DiagStartCommand, but with no CanDiagStart predicate.
            get { return _setDiagModeCommand ?? (_setDiagModeCommand = new RelayCommand(param => SetMode(OperationMode.EDiagnose))); }
        }

        public ICommand ShowConnectOptionCommand
        {
            get { return _showConnectOptionCommand ?? (_showConnectOptionCommand = new RelayCommand(param => ShowConnectOption(), param => CanShowConnectOption)); }
        }

        public ICommand LocalConnectCommand
        {
            // Fixes the argument to EcDeviceCfgSettings.MasterMode.ELocal. SwitchConnection is
            // therefore always asked for the local master mode from this command, and
            // CanLocalConnect decides whether it is enabled.
            get { return _localConnectionCommand ?? (_localConnectionCommand = new RelayCommand(param => SwitchConnection(EcDeviceCfgSettings.MasterMode.ELocal), param => CanLocalConnect)); }
        }

        public ICommand DiagStartCommand
        {
            get { return _diagStartCommand ?? (_diagStartCommand = new RelayCommand(param => SetMode(OperationMode.EDiagnose), param => CanDiagStart)); }
        }

        public ICommand DiagStopCommand
        {
            get { return _diagStopCommand ?? (_diagStopCommand = new RelayCommand(param => SetMode(OperationMode.EConfig), param => CanDiagStop)); }
        }


        public ICommand ExportEniCommand
        {
            get { return _exportEniCommand ?? (_exportEniCommand = new RelayCommand(param => ExportEni(), param => CanExportEni)); }
        }

        public ICommand ExportEniVariationsCommand
        {
            // Reuses CanExportEni, so exporting ENI variants is enabled under exactly the same
            // conditions as the plain ENI export.
            get { return _exportEniVariationsCommand ?? (_exportEniVariationsCommand = new RelayCommand(param => ExportEniVariants(), param => CanExportEni)); }
        }

        public ICommand ExportExiCommand
        {
            get { return _exportExiCommand ?? (_exportExiCommand = new RelayCommand(param => ExportExi(), param => CanExportExi)); }
        }

        public ICommand ImportEniCommand
        {
            get { return _importEniCommand ?? (_importEniCommand = new RelayCommand(param => ImportEni(), param => CanImportEni)); }
        }

        public ICommand ExecuteInputGestureCommand
        {
            // Unlike the other commands, this one passes the binding's CommandParameter through to
            // both the execute method and the can-execute check. The enabled state can therefore
            // differ from one gesture parameter to the next.
            get { return _executeInputGestureCommand ?? (_executeInputGestureCommand = new RelayCommand(param => ExecuteInputGesture(param), param => CanExecuteInputGesture(param))); }
        }

        public ICommand NewCommand
        {
            get { return _newCommand ?? (_newCommand = new RelayCommand(param => New(), param => CanNew)); }
        }

        public ICommand LoadCommand
        {
            get { return _loadCommand ?? (_loadCommand = new RelayCommand(param => Load(), param => CanLoad)); }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand ?? (_saveCommand = new RelayCommand(param => Save(), param => CanSave)); }
        }

        public ICommand SaveAsCommand
        {
            get { return _saveAsCommand ?? (_saveAsCommand = new RelayCommand(param => SaveAs(), param => CanSaveAs)); }
        }

        public ICommand CutCommand
        {
            get { return _cutCommand ?? (_cutCommand = new RelayCommand(param => Cut(), param => CanCut)); }
        }

        public ICommand CopyCommand
        {
            get { return _copyCommand ?? (_copyCommand = new RelayCommand(param => Copy(), param => CanCopy)); }
        }

        public ICommand PasteCommand
        {
            get { return _pasteCommand ?? (_pasteCommand = new RelayCommand(param => Paste(), param => CanPaste)); }
        }

        public ICommand AppendCommand
        {
            get { return _appendCommand ?? (_appendCommand = new RelayCommand(param => Append(), param => CanAppend)); }
        }

        public ICommand RemoveCommand
        {
            get { return _removeCommand ?? (_removeCommand = new RelayCommand(param => Remove(), param => CanRemove)); }
        }

        public ICommand GenerateEepromFileCommand
        {
            get { return _generateEepromFileCommand ?? (_generateEepromFileCommand = new RelayCommand(param => GenerateEepromFile(), param => CanGenerateEepromFile)); }
        }

        public ICommand EditEsiFilesCommand
        {
            // EditEsiFiles receives an explicit null argument. Any other caller of EditEsiFiles
            // can pass a value in that place instead.
            get { return _editEsiFilesCommand ?? (_editEsiFilesCommand = new RelayCommand(param => EditEsiFiles(null), param => CanEditEsiFiles)); }
        }

        public ICommand EditEmiFilesCommand
        {
            get { return _editEmiFilesCommand ?? (_editEmiFilesCommand = new RelayCommand(param => EditEmiFiles(), param => CanEditEmiFiles)); }
        }

        public ICommand PrintTopologyCommand
        {
            get { return _printTopologyCommand ?? (_printTopologyCommand = new RelayCommand(param => PrintTopology(), param => CanPrintTopology)); }
        }

        public ICommand ExitCommand
        {
            // Exit, DiscardAndExit and SaveAndExit all share CanExit. Changing that property
            // enables or disables all three together, while each calls a different exit method.
            get { return _exitCommand ?? (_exitCommand = new RelayCommand(param => Exit(), param => CanExit)); }
        }

        public ICommand DiscardAndExitCommand
        {
            get { return _discardAndExitCommand ?? (_discardAndExitCommand = new RelayCommand(param => OnDiscardAndExit(), param => CanExit)); }
        }

        public ICommand SaveAndExitCommand
        {
            get { return _saveAndExitCommand ?? (_saveAndExitCommand = new RelayCommand(param => OnSaveAndExit(), param => CanExit)); }
        }

        public ICommand SwitchLangCommand
        {
            get { return _switchLanguageCommand ?? (_switchLanguageCommand = new RelayCommand(param => SwitchLanguage(), param => CanSwitchLanguage)); }
        }

        public ICommand SwitchThemeCommand
        {
            get { return _switchThemeCommand ?? (_switchThemeCommand = new RelayCommand(param => SwitchTheme(), param => CanSwitchTheme)); }
        }

        public ICommand ShowAboutDlgCommand
        {
            get { return _showAboutDlgCommand ?? (_showAboutDlgCommand = new RelayCommand(param => ShowAboutDlg(), param => CanShowAboutDlg)); }
        }

        public ICommand ShowLogFileCommand
        {
            get { return _showLogFileCommand ?? (_showLogFileCommand = new RelayCommand(param => ShowLogFile(), param => CanShowLogFile)); }
        }

        public ICommand ShowUserManualCommand
        {
            get { return _showUserManualCommand ?? (_showUserManualCommand = new RelayCommand(param => ShowUserManual(), param => CanShowUserManual)); }
        }

        public ICommand ScanBusCommand
        {
            get { return _scanBus ?? (_scanBus = new RelayCommand(param => ScanBus(), param => CanScanBus)); }
        }

        public ICommand EditTopologyCommand
        {
            get { return _showEditTopology ?? (_showEditTopology = new RelayCommand(param => ShowEditTopology(), param => CanEditTopology)); }
        }

        public ICommand SelfTestScanCommand
        {
            get { return _selfTestScanCommand ?? (_selfTestScanCommand = new RelayCommand(param => SelfTestScan(), param => CanSelfTestScan)); }
        }

        public ICommand RescueScanCommand
        {
            get { return _recueScanCommand ?? (_recueScanCommand = new RelayCommand(param => RescueScan(), param => CanRescueScan)); }
        }

        public ICommand ShowBusMismatchAnalyzerCommand
        {
            get { return _showBusMismatchAnalyzer ?? (_showBusMismatchAnalyzer = new RelayCommand(param => ShowBusMismatchAnalyzer(), param => CanShowBusMismatchAnalyzer)); }
        }

        public ICommand ShowLineCrossedAnalyzerCommand
        {
            get { return _showLineCrossedAnalyzer ?? (_showLineCrossedAnalyzer = new RelayCommand(param => ShowLineCrossedAnalyzer(), param => CanShowLineCrossedAnalyzer)); }
        }

        public ICommand ShowDiagStatisticCommand
        {
            get { return _showDiagStatistic ?? (_showDiagStatistic = new RelayCommand(param => ShowDiagStatistic(), param => CanShowDiagStatistic)); }
        }

        public ICommand ShowEoeEndpointCommand
        {
            get {  return _showEoeEndpoint ?? (_showEoeEndpoint = new RelayCommand(param => ShowEoeEndpoint(), param => CanShowEoeEndpoint)); }
        }

        public ICommand ShowProjectTemplateCommand
        {
            get { return _showProjectTemplate ?? (_showProjectTemplate = new RelayCommand(param => ShowProjectTemplate(), param => CanShowProjectTemplate)); }
        }

        public ICommand ShowCaptureFileCommand
        {
            get { return _showCaptureFile ?? (_showCaptureFile = new RelayCommand(param => ShowCaptureFile(), param => CanShowCaptureFile)); }
        }

        public ICommand ShowPcapFileCommand
        {
            get { return _showPcapFileCommand ?? (_showPcapFileCommand = new RelayCommand(param => ShowPcapFile(), param => CanShowPcapFile)); }
        }

        public ICommand ShowFoeFileCommand
        {
            get { return _showFoeFileCommand ?? (_showFoeFileCommand = new RelayCommand(param => ShowFoeFile(), param => CanShowFoeFile)); }
        }

        public ICommand ClearErrorCountersCommand
        {
            get { return _clearErrorCounters ?? (_clearErrorCounters = new RelayCommand(param => ClearErrorCounters(), param => CanClearErrorCounters)); }
        }

        public ICommand ClearTreeWarningsCommand
        {
            get { return _clearTreeWarnings ?? (_clearTreeWarnings = new RelayCommand(param => ClearTreeWarnings(), param => CanClearTreeWarnings)); }
        }

        public ICommand SaveSnapshotCommand
        {
            get
            {
                // A command is created only if its field is still null and disposal has not
                // started. If the getter first runs while IsDisposing is true, it returns null and
                // binding sees no command. If the command was created earlier, the cached instance
                // is still returned during disposal.
                if (_saveSnapshotCommand == null && !IsDisposing)
                    _saveSnapshotCommand = new RelayCommand(param => SaveSnapshot(), param => CanSaveSnapshot);
                return _saveSnapshotCommand;
            }
        }

        public ICommand SavePcapCommand
        {
            get
            {
                // Same disposal guard as SaveSnapshotCommand, enabled through CanSavePcap.
                if (_savePcapCommand == null && !IsDisposing)
                    _savePcapCommand = new RelayCommand(param => SavePcap(), param => CanSavePcap);
                return _savePcapCommand;
            }
        }

        public ICommand SaveBacktraceCommand
        {
            get
            {
                if (_saveBacktraceCommand == null && !IsDisposing)
                    _saveBacktraceCommand = new RelayCommand(param => SaveBacktrace(), param => CanSaveBacktrace);
                return _saveBacktraceCommand;
            }
        }

        public ICommand AutoSaveSnapshotCommand
        {
            get
            {
                // Same disposal guard, enabled through CanAutoSaveSnapshot.
                if (_autoSaveSnapshotCommand == null && !IsDisposing)
                    _autoSaveSnapshotCommand = new RelayCommand(param => AutoSaveSnapshot(), param => CanAutoSaveSnapshot);
                return _autoSaveSnapshotCommand;
            }
        }

        public ICommand SelectSnapshotCommand
        {
            get
            {
                // The three snapshot-selection commands each use their own Can... predicate. The
                // previous and next commands can therefore be enabled independently, for example
                // only one of them.
                if (_selectSnapshotCommand == null && !IsDisposing)
                    _selectSnapshotCommand = new RelayCommand(param => SelectSnapshot(), param => CanSelectSnapshot);
                return _selectSnapshotCommand;
            }
        }

        public ICommand SelectPrevSnapshotCommand
        {
            get
            {
                if (_selectPrevSnapshotCommand == null && !IsDisposing)
                    _selectPrevSnapshotCommand = new RelayCommand(param => SelectPrevSnapshot(), param => CanSelectPrevSnapshot);
                return _selectPrevSnapshotCommand;
            }
        }

        public ICommand SelectNextSnapshotCommand
        {
            get
            {
                if (_selectNextSnapshotCommand == null && !IsDisposing)
                    _selectNextSnapshotCommand = new RelayCommand(param => SelectNextSnapshot(), param => CanSelectNextSnapshot);
                return _selectNextSnapshotCommand;
            }
        }

        public ICommand RunPcapCyclesCommand
        {
            get
            {
                // No can-execute predicate is given, unlike RunCommand. RunPcapCycles itself is
                // then the only place that can reject a call.
                if (_runPcapCyclesCommand == null && !IsDisposing)
                    _runPcapCyclesCommand = new RelayCommand(param => RunPcapCycles());
                return _runPcapCyclesCommand;
            }
        }

        public ICommand RunAutomaticCommand
        {
            get
            {
                // Also created without a predicate under the disposal guard, so RunAutomatic gets
                // no Can... gating.
                if (_runAutomaticCommand == null && !IsDisposing)
                    _runAutomaticCommand = new RelayCommand(param => RunAutomatic());
                return _runAutomaticCommand;
            }
        }

        public ICommand RunCommand
        {
            get
            {
                // Run and Pause are gated separately by CanRun and CanPause, so the two predicates
                // decide which of the pair is enabled.
                if (_runCommand == null && !IsDisposing)
                    _runCommand = new RelayCommand(param => Run(), param => CanRun);
                return _runCommand;
            }
        }

        public ICommand PauseCommand
        {
            get
            {
                if (_pauseCommand == null && !IsDisposing)
                    _pauseCommand = new RelayCommand(param => Pause(), param => CanPause);
                return _pauseCommand;
            }
        }

        public ICommand RestartCommand
        {
            get
            {
                // Restart has no predicate and, like the other guarded commands, returns null if
                // first read once disposal has started.
                if (_restartCommand == null && !IsDisposing)
                    _restartCommand = new RelayCommand(param => Restart());
                return _restartCommand;
            }
        }


        public ICommand ExportProcessVariablesCommand
        {
            // Both arguments of ExportProcessVariables are fixed to null for this command. Any
            // other caller of ExportProcessVariables can supply values for them instead.
            get { return _exportProcessVariables ?? (_exportProcessVariables = new RelayCommand(param => ExportProcessVariables(null, null), param => CanExportProcessVariables)); }
        }

        public ICommand RefreshViewCommand
        {
            // Lazily cached without the disposal guard, so this getter creates a command even
            // while IsDisposing is true.
            get { return _refreshView ?? (_refreshView = new RelayCommand(param => RefreshView(), param => CanRefreshView)); }
        }

        public ICommand EnableHardwareDiagnosticsCommand
        {
            // Gated by CanEnableHardwareDiagnostics and, like the other commands in the first
            // group, created without checking IsDisposing.
            get { return _enableHardwareDiagnostics ?? (_enableHardwareDiagnostics = new RelayCommand(param => EnableHardwareDiagnostics(), param => CanEnableHardwareDiagnostics)); }
        }

        #endregion

    }
}
