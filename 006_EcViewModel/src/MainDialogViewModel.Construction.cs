/*
 * Sets up and tears down the main dialog's view model and routes engine notifications into logging
 * and error states. The constructor maps notification codes to error states, creates the loggers,
 * language and text resources, translators, child view models, workspace tabs, plugins, menu, tree
 * styles, clipboard formats and a repeating UI timer. OnDispose undoes the event subscriptions,
 * detaches devices and clears collections. The two notification handlers pass each code to
 * ErrorStates first, then filter it before logging a localized message; some core codes also call
 * plugin hooks or throw configuration exceptions. The editing methods delegate to the
 * configuration model and refresh the tree view only when the model reports success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SeldaLor;
using EcResources;
using EcResources.Language;
using EcResources.Logger;
using EcViewModel.TreeVM;
using EcViewModel.TreeTabVM;
using EcViewModel.TreeTabVM.DeviceVM;
using EcViewModel.TreeTabVM.GatewaySlaveVM;
using EcViewModel.TreeTabVM.RootVM;
using EcViewModel.TreeTabVM.SlaveVM;
using EcViewModel.TreeTabVM.SlotVM;
using EcEniEngine;
using EcViewPlugin;
using EcViewResources;

namespace EcViewModel
{
    public partial class MainDialogViewModel : ViewModelBase, EcAppInstance.IErrorHandler, EcErrorStates.INotifier
    {
        #region fields

        private bool _expertModeOn = true;
        private bool _updateCheckOn = true;
        private bool _statusBarVisible = true;
        private uint _pcapCounter = 100;

        /// <summary>
        /// Current playback speed multiplier; 1.0 is also an entry of _speedFactorList, so the
        /// default matches one of the listed choices.
        /// </summary>
        private double _speedFactor = 1.0;
        /// <summary>
        /// Selectable speed factors in ascending order, from a quarter speed up to 32 times.
        /// </summary>
        private double[] _speedFactorList = new double[] { 0.25, 0.5, 0.75, 1.0, 2.0, 4.0, 8.0, 16.0, 32.0 };

        private bool _activateTrigger = true;
        #endregion
        #region constructors

        /// <summary>
        /// The order of steps matters: _appInstance must be set before IoDevicesViewModel.Create
        /// reads its Configuration, and the language manager must be initialised before localized
        /// texts are read for the bool constants.
        /// </summary>
        public MainDialogViewModel(EcAppInstance appInstance, LogManager logManager)
        {
            // ErrorStates gets this instance as its notifier; each Add below maps a pair of source
            // id and code to an error state, so ErrorStates.Handle in the handlers can look codes
            // up.
            ErrorStates = new EcErrorStates(this);
            ErrorStates.Add((int)EcErrorStates.StateIds.EEni, (int)EcEniEngineCode.NoEmiFolderFound, EcErrorStates.EErrorState.EmiFolderCheck);
            ErrorStates.Add((int)EcErrorStates.StateIds.EEni, (int)EcEniEngineCode.NoEmi, EcErrorStates.EErrorState.EmiCheck);
            ErrorStates.Add((int)EcErrorStates.StateIds.EEni, (int)EcEniEngineCode.ImportSlaveDescrError, EcErrorStates.EErrorState.SlaveInfoImportError);
            ErrorStates.Add((int)EcErrorStates.StateIds.EEni, (int)EcEniEngineCode.NotFinishedYet, EcErrorStates.EErrorState.IncompleteConfiguration);
            ErrorStates.Add((int)EcErrorStates.StateIds.EEni, (int)EcEniEngineCode.MultipleMasters, EcErrorStates.EErrorState.MultipleMaster);
            ErrorStates.Add((int)EcErrorStates.StateIds.EEni, (int)EcEniEngineCode.PartialSlave, EcErrorStates.EErrorState.PartialSlaveCombination);
            ErrorStates.Add((int)EcErrorStates.StateIds.EEni, (int)EcEniEngineCode.WcTolerance, EcErrorStates.EErrorState.WcToleranceCheckFailed);
            ErrorStates.Add((int)EcErrorStates.StateIds.EEni, (int)EcEniEngineCode.WcPartial, EcErrorStates.EErrorState.WcPartial);
            ErrorStates.Add((int)EcErrorStates.StateIds.EEni, (int)EcEniEngineCode.CycTimeCheckingFails, EcErrorStates.EErrorState.CycTimeCheckFailed);
            ErrorStates.Add((int)EcErrorStates.StateIds.EEni, (int)EcEniEngineCode.IoDataOverlapping, EcErrorStates.EErrorState.ProcessImageCollision);
            ErrorStates.Add((int)EcErrorStates.StateIds.EEni, (int)EcEniEngineCode.InvalidSm2Size, EcErrorStates.EErrorState.IOMappingFailed);
            ErrorStates.Add((int)EcErrorStates.StateIds.EEni, (int)EcEniEngineCode.ProcessImageSizeExceeded, EcErrorStates.EErrorState.ProcessImageSizeExceeded);

            // Several sources share one error state: EmiFolderCheck is reached from the ENI code
            // NoEmiFolderFound, the core code MainDialogEmiFolderCheckError and the view code
            // SelectConnection. Both core import codes, full and partial, map to EmiImportFailed.
            ErrorStates.Add((int)EcErrorStates.StateIds.ECore, (int)SeldaLorCode.MainDialogEmiFolderCheckError, EcErrorStates.EErrorState.EmiFolderCheck);
            ErrorStates.Add((int)EcErrorStates.StateIds.ECore, (int)SeldaLorCode.EStatUpdateDependenciesStopped, EcErrorStates.EErrorState.EmiCheck);
            ErrorStates.Add((int)EcErrorStates.StateIds.ECore, (int)SeldaLorCode.InvalidCustomCycle, EcErrorStates.EErrorState.CustomTaskInconsistence);
            ErrorStates.Add((int)EcErrorStates.StateIds.ECore, (int)SeldaLorCode.MainDialogEmiParserErrorImport, EcErrorStates.EErrorState.EmiImportFailed);
            ErrorStates.Add((int)EcErrorStates.StateIds.ECore, (int)SeldaLorCode.MainDialogEmiParserErrorImportPartial, EcErrorStates.EErrorState.EmiImportFailed);
            ErrorStates.Add((int)EcErrorStates.StateIds.ECore, (int)SeldaLorCode.IncorrectTaskType, EcErrorStates.EErrorState.BusCycleTaskListErrors);
            ErrorStates.Add((int)EcErrorStates.StateIds.ECore, (int)SeldaLorCode.NetworkInfo, EcErrorStates.EErrorState.NetworkWarning);

            ErrorStates.Add((int)EcErrorStates.StateIds.EView, (int)EcViewModelCode.SelectConnection, EcErrorStates.EErrorState.EmiFolderCheck);
            ErrorStates.Add((int)EcErrorStates.StateIds.EView, (int)EcViewModelCode.ToolBarInstanceAttachedInPieMode, EcErrorStates.EErrorState.EmiCheck);
            ErrorStates.Add((int)EcErrorStates.StateIds.EView, (int)EcViewModelCode.NetworkIncomplete, EcErrorStates.EErrorState.TargetConfigIncomplete);

            _appInstance = appInstance;

            // Two separate log channels: the general one uses the LogManager passed in, while the
            // SDO one gets its own LogManager. Each is backed by a MemoryLogger that the message
            // windows created further down read from.
            MemoryLogger = new MemoryLogger();
            MemoryLoggerSdo = new MemoryLogger();
            _logger = logManager;
            _loggerSdo = new LogManager();

            Logger.RegisterLogger(MemoryLogger);
            LoggerSdo.RegisterLogger(MemoryLoggerSdo);

            EcLanguageManager.Instance.Init();
            EcEecManager.Instance.Load();
            EcTextManager.Instance.Load();

            // Entries 0 and 1 of BoolConstants get localized display names, which needs the
            // language manager initialised just above.
            EcTypeConverter.BoolConstants[0].Name = EcLanguageManager.Instance[20015].Text;
            EcTypeConverter.BoolConstants[1].Name = EcLanguageManager.Instance[20016].Text;

            EcTranslatorManager.Instance.Register(new TreeOpErrCodeTranslator());
            EcTranslatorManager.Instance.Register(new DeviceDiagDiagnosticTranslator());
            EcTranslatorManager.Instance.Register(new DeviceDiagStatisticTranslator());
            EcTranslatorManager.Instance.Register(new EniDeviceSlaveToSlaveTranslator());
            EcTranslatorManager.Instance.Register(new ExportHtmlTranslator());

            // Needs _appInstance set, because it reads _appInstance.Configuration.
            _ioDevicesViewModel = IoDevicesViewModel.Create(this, _appInstance.Configuration);
            _msgWindowViewModel = new MessageWindowViewModel(this.MemoryLogger, this);
            _coeMsgWindowsViewModel = new CoeMessageWindowViewModel(this.MemoryLoggerSdo);
            _shortInfoWindowViewModel = new ShortInfoWindowViewModel();

            _toolBarViewModel = new ToolBarViewModel(this);

            _workspaces = new ObservableCollection<WorkspaceViewModel>();

            // The handler is attached to the default view of this collection instance, so it keeps
            // reporting changes of the current workspace only while _workspaces is not replaced by
            // another collection.
            System.Windows.Data.CollectionViewSource
                .GetDefaultView(_workspaces)
                .CurrentChanged += OnCurrentChanged;

            PropertyChanged += OnPropertyChanged;

            // Every tab view model is created once here and kept in its own field. Most
            // MultiTabViewModel groups create fresh inner tabs, but the PDO/FMMU-SM group and the
            // combined EEPROM group reuse the field instances, so those objects are shared between
            // the standalone field and the group.
            _workspaceDeviceProperties = new DevicePropertiesTabViewModel(this, false);
            _workspaceMasterGeneral = new SlaveCfgGeneralExpertTabViewModel(this);
            _workspaceMasterProcessImage = new SlaveCfgVariablesInfoTabViewModel(this, true);
            _workspaceMasterDc = new MasterCfgDcTabViewModel(this);
            _workspaceMasterSlaveToSlaveCopyWithInCycle = new MultiTabViewModel(this, 1100, new List<WorkspaceViewModel>() { new MasterCfgSlaveToSlaveCopyTabViewModel(this, true), new MasterCfgSlaveToSlaveCopyInCycleTabViewModel(this) });
            _workspaceMasterSlaveToSlaveCopy = new MasterCfgSlaveToSlaveCopyTabViewModel(this, false);
            _workspaceMasterCyclicTasks = new MasterCfgCyclicTasksTabViewModel(this);
            _workspaceMasterDiagGeneral = new SlaveDiagGeneralTabViewModel(this);
            _workspaceMasterCoeOd = new MultiTabViewModel(this, 3600, new List<WorkspaceViewModel>() { new SlaveCfgCoeOdTabViewModel(this, true, true), new SlaveDiagCoeTabViewModel(this, true) });
            _workspaceMasterWatchlist = new MasterDiagWatchlistTabViewModel(this);
            _workspaceMasterPerformance = new MultiTabViewModel(this, 1170, new List<WorkspaceViewModel>() { new MasterDiagPerfMeasTabViewModel(this), new MasterDiagPerformanceTabViewModel(this, true) });
            _workspaceMasterDiagHistory = new SlaveDiagHistoryTabViewModel(this);
            _workspaceSlaveMdpSlotProperties = new MdpSlotPropertiesTabViewModel(this);
            _workspaceSlaveMdpVariablesInfo = new SlaveCfgVariablesInfoTabViewModel(this, false);
            _workspaceSlaveMdpCoeOd = new SlaveCfgCoeOdTabViewModel(this, false, false);
            _workspaceSlaveGatewaySlaveProperties = new GatewaySlavePropertiesTabViewModel(this);
            _workspaceSlaveGatewaySlavePdoMapping = new SlaveCfgPdoMappingTabViewModel(this, false);
            _workspaceSlaveInfo = new SlaveInfoTabViewModel(this);
            _workspaceSlaveExpertGeneral = new SlaveCfgGeneralExpertTabViewModel(this);
            _workspaceVariablesInfo = new SlaveCfgVariablesInfoTabViewModel(this, false);
            _workspaceSlavePdoMapping = new SlaveCfgPdoMappingTabViewModel(this, false);
            _workspaceSlaveFmmuSm = new SlaveCfgFmmuSmTabViewModel(this);
            _workspaceSlavePdoMappingWithFmmuSm = new SlaveCfgPdoMappingTabViewModel(this, true);
            _workspaceSlavePdoAndFmmuSm = new MultiTabViewModel(this, 2900, new List<WorkspaceViewModel>() { _workspaceSlavePdoMappingWithFmmuSm, _workspaceSlaveFmmuSm });
            _workspaceSlaveMdp = new SlaveCfgMdpTabViewModel(this);
            _workspaceSlaveCoEInitCmds = new SlaveCfgCoEInitCmdsTabViewModel(this);
            _workspaceSlaveDc = new SlaveCfgDcTabViewModel(this);
            _workspaceSlaveEbusCurrent = new SlaveCfgEbusCurrentTabViewModel(this);
            _workspaceSlaveHc = new SlaveCfgHcTabViewModel(this);
            _workspaceSlaveCoeOd = new SlaveCfgCoeOdTabViewModel(this, false, false);
            _workspaceSlaveEoe = new SlaveCfgEoETabViewModel(this);
            _workspaceSlaveCyclicTasks = new SlaveCfgCyclicTasksTabViewModel(this);
            _workspaceSlaveDiagGeneral = new SlaveDiagGeneralTabViewModel(this);
            _workspaceSlaveDiagEscReg = new SlaveDiagEscRegTabViewModel(this);
            _workspaceSlaveDiagEeprom = new SlaveDiagEepromTabViewModel(this, true);
            _workspaceSlaveDiagEepromHex = new SlaveDiagEepromHexTabViewModel(this);
            _workspaceSlaveDiagEepromCombined = new MultiTabViewModel(this, 3802, new List<WorkspaceViewModel>() { _workspaceSlaveDiagEeprom, _workspaceSlaveDiagEepromHex });
            _workspaceSlaveDiagCoe = new SlaveDiagCoeTabViewModel(this, false);
            _workspaceSlaveDiagCoeAndMixed = new MultiTabViewModel(this, 3600, new List<WorkspaceViewModel>() { new SlaveCfgCoeOdTabViewModel(this, true, false), new SlaveDiagCoeTabViewModel(this, true) });
            _workspaceSlaveDiagCoeAndSdoInfo = new MultiTabViewModel(this, 3600, new List<WorkspaceViewModel>() { new SlaveDiagCoeSdoInfoTabViewModel(this, true), new SlaveDiagCoeTabViewModel(this, true) });
            _workspaceSlaveDiagCoeAll = new MultiTabViewModel(this, 3600, new List<WorkspaceViewModel>() { new SlaveCfgCoeOdTabViewModel(this, true, false), new SlaveDiagCoeSdoInfoTabViewModel(this, true), new SlaveDiagCoeTabViewModel(this, true) });
            _workspaceSlaveDiagEx = new SlaveDiagExTabViewModel(this);
            _workspaceSlaveDiagHistory = new SlaveDiagHistoryTabViewModel(this);

            // The plugin manager is assigned before LoadPlugins runs, and plugins are loaded
            // before the EMI files are updated.
            _pluginManager = new PluginManager();
            PluginManager.LoadPlugins(this);
            PluginManager.UpdateEmiFiles();

            CurrentLogLevel = LogLevel.EInfo;

            // The topology string table is loaded before the menu is built.
            LoadTopologyStringTable();
            _menu = new MenuItemViewModel();
            BuildMenu();

            // The classic tree style is always present and is selected as index 0; the topology
            // style is added only when ViewModelSettings.UseTopologyView is set.
            _treeStyles = new ObservableCollection<TreeStyleViewModel>();
            _treeStyles.Add(new TreeStyleViewModel(337, TreeStyleViewModel.ETreeStyle.EClassicMode));
            if (ViewModelSettings.UseTopologyView)
            {
                _treeStyles.Add(new TreeStyleViewModel(5601, TreeStyleViewModel.ETreeStyle.ETopoMode));
            }
            _selectedTreeStyle = _treeStyles[0];

            // Registers the clipboard data formats for slaves, MDP slots and gateway slaves, and
            // routes clipboard changes to OnClipboardChanged.
            EcClipboardManager.Instance.AddFormat(SlaveViewModel.EcClipboard.DataFormat);
            EcClipboardManager.Instance.AddFormat(MdpSlotViewModel.EcClipboard.DataFormat);
            EcClipboardManager.Instance.AddFormat(GatewaySlaveViewModel.EcClipboard.DataFormat);
            EcClipboardManager.Instance.SetListener(OnClipboardChanged);

            // The timer is bound to the dispatcher of the thread running the constructor, so
            // UpdateOnTimer runs on that thread; a 50 ms interval gives at most about 20 ticks per
            // second.
            _timer = new DispatcherTimer(DispatcherPriority.Normal, System.Windows.Threading.Dispatcher.CurrentDispatcher);
            _timer.Tick += UpdateOnTimer;
            _timer.Interval = TimeSpan.FromMilliseconds(50.0);
            _timer.Start();

            // Runs last, after every workspace, setting and tree style above exists.
            UpdateAvailWorkspaces();
        }
        #endregion

        /// <summary>
        /// Devices are detached by iterating a ToList snapshot of TreeViewModelCollection, so the
        /// collection may change during the loop; every item is cast to DeviceViewModel, which
        /// throws InvalidCastException for any other type.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            
            // Unregister events
            PropertyChanged -= OnPropertyChanged;
            // The message window handler is removed only while that view model exists and is not
            // itself being disposed.
            if (_msgWindowViewModel != null && !_msgWindowViewModel.IsDisposing)
            {
                _msgWindowViewModel.PropertyChanged -= MsgWindowPropertyChanged;
            }

            // Free connections (if any)
            foreach (var item in TreeViewModelCollection.ToList())
	        {
                ((DeviceViewModel)item).OnRemoveFromDevice();
	        }

            // Reset collections
            IoDevicesVm.Reset();
            // Clearing the topology data and then the workspaces leaves the view model with no
            // open tabs.
            TopologyItems = null;
            TopologyLayout = null;

            // Close all workspaces
            _workspaces.Clear();
        }

        #region functions

        /// <summary>
        /// Does no work; all setup happens in the constructor.
        /// </summary>
        public void Init()
        {
        }

        #region IErrorHandler
        /// <summary>
        /// ErrorStates sees every code, including ones later filtered out. Logging then needs a
        /// code of at least 200 that is neither hidden nor None. For example, a code with value 150
        /// updates the error states but logs nothing.
        /// </summary>
        public void HandleEniEngineNotification(EcEniEngineCode code, params object[] args)
        {
            ErrorStates.Handle((int)EcErrorStates.StateIds.EEni, (int)code);

            // None is exempt from this check whatever its numeric value, so it passes on to the
            // hidden filter and then returns at the None check below.
            if (code != EcEniEngineCode.None && (int)code < 200)
            {
                return;
            }

            // filter all hidden codes
            if (ViewModelSettings.HiddenEniEngineCodes.Any(c => c == code))
            {
                return;
            }

            if (code == EcEniEngineCode.None)
            {
                return;
            }

            // get log message
            LogMsg logMsg = EcEniEngineCodeHelper.GetLogMsg(code);

            // Codes without a mapped log message are dropped silently; the args are passed on for
            // the message format.
            if (logMsg != LogMsg.EUnknown)
            {
                Logger.LogMsg(logMsg, args);
            }
        }
        #endregion

        #region IErrorHandler
        /// <summary>
        /// Order of checks: NetworkInfo is handled completely first, the two dependency hooks run
        /// next without returning, UpdateDependenciesStarted is dropped before ErrorStates sees it,
        /// and the remaining codes go through ErrorStates and then the same filtering as the ENI
        /// handler.
        /// </summary>
        public void HandleCoreNotification(SeldaLorCode code, params object[] args)
        {
            // handle all notifications
            if (code == SeldaLorCode.NetworkInfo)
            {
                // special handling for port types in MainDialog
                string device = args[0].ToString();
                // Requires at least two args: the device name and an operation string. Only the
                // two operation strings below produce a message; any other NetworkInfo operation
                // is dropped, and NetworkInfo never reaches ErrorStates here.
                string operation = args[1].ToString();

                if (operation == "slave connected to HC group")
                {
                    // special message for HC-group
                    Logger.LogMsg(LogMsg.NetworkInfo_3,
                            device,
                            EcLanguageManager.Instance[5697].Text);
                }
                else if (operation == "slave connected with different port type")
                {
                    // special message for Multi-Port
                    Logger.LogMsg(LogMsg.NetworkInfo_3,
                            device,
                            EcLanguageManager.Instance[9000].Text);
                }
                return;
            }

            // show verification dialog before esi errors are overwritten
            if (code == SeldaLorCode.EStatOnVerifyDependencies)
            {
                // args[0] must be an EcDevice; processing continues afterwards, so this code also
                // updates error states and may be logged.
                PluginManager.OnVerifyDependencies((EcDevice)args[0]);
            }

            // update to new configuration after auto generated changes (esi errors)
            if (code == SeldaLorCode.EStatUpdateDependenciesStopped)
            {
                // Also expects an EcDevice in args[0] and then falls through to ErrorStates and
                // logging.
                PluginManager.OnUpdateDependencies((EcDevice)args[0]);
            }

            // do not add internal update notification
            if (code == SeldaLorCode.EStatUpdateDependenciesStarted)
            {
                return;
            }

            // Codes below 200, other than EUnknown, only update the error states and are not
            // logged.
            ErrorStates.Handle((int)EcErrorStates.StateIds.ECore, (int)code);

            if (code != SeldaLorCode.EUnknown && (int)code < 200)
            {
                return;
            }

            // filter all hidden codes
            if (ViewModelSettings.HiddenCoreCodes.Any(c => c == code))
            {
                return;
            }

            if (code == SeldaLorCode.EUnknown)
            {
                return;
            }

            // get log message
            LogMsg logMsg = SeldaLorCodeHelper.GetLogMsg(code);
            
            if (logMsg == LogMsg.EErrReadingEsiFileFailed)
            {
                // args[0] and args[1] must be boxed ints; each is offset by 31100 to pick a
                // language text, so an argument of 5 selects text 31105.
                Logger.LogMsg(LogLevel.EWarn, string.Format(EcLanguageManager.Instance[(int)logMsg].Text, EcLanguageManager.Instance[(int)args[0] + 31100].Text, EcLanguageManager.Instance[(int)args[1] + 31100].Text));
            }
            else if (logMsg == LogMsg.DedicatedOpenProgressEnr)
            {
                // args[0] is inserted as it is, while args[1] and args[2] are offset by 31100 to
                // select language texts.
                Logger.LogMsg(LogLevel.EInfo, string.Format(EcLanguageManager.Instance[(int)logMsg].Text, args[0], EcLanguageManager.Instance[(int)args[1] + 31100].Text, EcLanguageManager.Instance[(int)args[2] + 31100].Text));
            }
            else if (logMsg == LogMsg.EErrCoeEmergency)
            {
                // Expects eleven args unboxed to exact types: ushort, three uints, ushort, byte,
                // then five bytes for Data. Any other boxed type throws InvalidCastException.
                EcEecManager.EmergencyError emerg = new EcEecManager.EmergencyError()
                    {
                        StationAddress = (ushort)args[0],
                        VendorId = (uint)args[1],
                        ProductCode = (uint)args[2],
                        RevisionNo = (uint)args[3],
                        ErrorCode = (ushort)args[4],
                        ErrorRegister = (byte)args[5],
                        Data = new byte[] { (byte)args[6], (byte)args[7], (byte)args[8], (byte)args[9], (byte)args[10] },
                    };

                // A text from the emergency error code manager is preferred; when it returns null,
                // the generic message lists every field of the emergency.
                var eecText = EcEecManager.Instance.GetErrorMessage(emerg);
                if (eecText != null)
                {
                    Logger.LogMsg(LogLevel.EError, eecText);
                }
                else
                {
                    Logger.LogMsg(LogMsg.EErrCoeEmergency, emerg.StationAddress, emerg.VendorId, emerg.ProductCode, emerg.RevisionNo, emerg.ErrorCode, emerg.ErrorRegister, emerg.Data[0], emerg.Data[1], emerg.Data[2], emerg.Data[3], emerg.Data[4]);
                }
            }
            else if (logMsg == LogMsg.EErrInCompatibleConfigFileVersion && (int)args[0] > (int)args[1])
            {
                // Taken only when args[0] is greater than args[1], for example 3 and 2. The
                // version exit code is set on the exception, which is then thrown to the code that
                // raised the notification.
                EtherCATConfigurationException ex = new EtherCATConfigurationException("Failed to ecc version compatible.");
                ExitCodeUtility.SetECATDataVersionErrorCode(ex);
                throw ex;
            }
            else if (logMsg == LogMsg.EErrInCompatibleConfigFileVersion || logMsg == LogMsg.EErrLoadingConfigFile)
            {
                // This branch must follow the version check above: an incompatible version with
                // args[0] not greater than args[1], or a loading error, sets the open exit code
                // and throws.
                EtherCATConfigurationException ex = new EtherCATConfigurationException("Failed to open.");
                ExitCodeUtility.SetOpenErrorCode(ex);
                throw ex;
            }
            else if (logMsg != LogMsg.EUnknown)
            {
                Logger.LogMsg(logMsg, args);
            }
        }
        #endregion

        /// <summary>
        /// Called when the error states report that problems are solved; the info message is
        /// suppressed in EcLyser and EcInspector modes.
        /// </summary>
        public void EcErrorStatesOnSolved()
        {
            if (!ViewModelSettings.UseEcLyserMode && !ViewModelSettings.UseEcInspectorMode)
            {
                Logger.LogMsg(LogMsg.EInfEniErrorsSolved); // problems have been fixed
            }
        }
        #endregion

        /// <summary>
        /// Builds the device from the EMI, adds it to the configuration and then refreshes the
        /// tree, so the returned device is already visible.
        /// </summary>
        public EcDevice AddDevice(EcEmi emi)
        {
            EcDevice device = _appInstance.Configuration.CreateDevice(emi);
            _appInstance.Configuration.AddDevice(device);
            UpdateTreeView();

            return device;
        }

        /// <summary>
        /// The new slave is created by the device and appended to that device.
        /// </summary>
        public EcSlave AppendSlave(EcDevice device, uint vendorId, uint productCode, uint revisionNo)
        {
            EcSlave newSlave = device.CreateSlave(vendorId, productCode, revisionNo);
            device.AppendSlave(newSlave, false);
            UpdateTreeView();

            return newSlave;
        }

        /// <summary>
        /// The new slave is created by the owning device of the given slave and attached after that
        /// slave at outputPort, which defaults to EPortUndef.
        /// </summary>
        public EcSlave AppendSlave(EcSlave slave, uint vendorId, uint productCode, uint revisionNo, EcSlave.SlavePort.PortName outputPort = EcSlave.SlavePort.PortName.EPortUndef)
        {
            EcSlave newSlave = slave.Device.CreateSlave(vendorId, productCode, revisionNo);
            slave.AppendSlave(newSlave, outputPort, false);
            UpdateTreeView();

            return newSlave;
        }

        /// <summary>
        /// When the device refuses the removal, it returns false without refreshing the tree.
        /// </summary>
        public bool RemoveSlave(EcSlave slave)
        {
            if (!slave.Device.RemoveSlave(slave, false))
            {
                return false;
            }
            UpdateTreeView();
            return true;
        }

        /// <summary>
        /// Moves src relative to dst, with insert passed to EcSlave.MoveSlave; the tree is
        /// refreshed only after a successful move.
        /// </summary>
        public bool MoveSlave(EcSlave src, EcSlave dst, bool insert = false)
        {
            if (!src.MoveSlave(dst, insert, false))
            {
                return false;
            }
            UpdateTreeView();
            return true;
        }

        /// <summary>
        /// Needs an MDP gateway on the slave, an existing slot numbered slotNr and a module entry
        /// named moduleType; if any is missing or ApplySlot fails, it returns false and leaves the
        /// tree untouched.
        /// </summary>
        public bool AppendModule(EcSlave slave, uint slotNr, string moduleType)
        {
            EcGatewayMdp mdp = slave.Gateways.GetByType(EcEniEngine.EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
            if (mdp == null)
            {
                return false;
            }

            EcGatewayMdp.Slot slot = mdp.FindSlot(slotNr);
            EcGatewayMdp.ModuleEntry moduleEntry = mdp.FindModuleEntry(moduleType);

            if (slot == null || moduleEntry == null)
            {
                return false;
            }

            if (!mdp.ApplySlot(slot, moduleEntry, false))
            {
                return false;
            }

            UpdateTreeView();
            return true;
        }

        /// <summary>
        /// Clears the slot only when the slave has an MDP gateway and slotNr exists; any failure
        /// returns false without a refresh.
        /// </summary>
        public bool RemoveModule(EcSlave slave, uint slotNr)
        {
            EcGatewayMdp mdp = slave.Gateways.GetByType(EcEniEngine.EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
            if (mdp == null)
            {
                return false;
            }

            EcGatewayMdp.Slot slot = mdp.FindSlot(slotNr);

            if (slot == null)
            {
                return false;
            }

            if (!mdp.ClearSlot(slot, false))
            {
                return false;
            }

            UpdateTreeView();
            return true;
        }

        /// <summary>
        /// Both slot numbers must resolve on the MDP gateway before the move is attempted; the tree
        /// is refreshed only when MoveModule succeeds.
        /// </summary>
        public bool MoveModule(EcSlave slave, uint fromSlotNr, uint toSlotNr)
        {
            EcGatewayMdp mdp = slave.Gateways.GetByType(EcEniEngine.EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
            if (mdp == null)
            {
                return false;
            }

            EcGatewayMdp.Slot fromSlot = mdp.FindSlot(fromSlotNr);
            EcGatewayMdp.Slot toSlot = mdp.FindSlot(toSlotNr);

            if (fromSlot == null || toSlot == null)
            {
                return false;
            }

            if (!mdp.MoveModule(fromSlot, toSlot))
            {
                return false;
            }

            UpdateTreeView();
            return true;
        }

        /// <summary>
        /// Rebuilds each device's context menus with an empty string argument; every item in
        /// TreeViewModelCollection must be a DeviceViewModel.
        /// </summary>
        public void UpdateDeviceContextMenu()
        {
            foreach (var item in TreeViewModelCollection)
            {
                ((DeviceViewModel)item).UpdateContextMenus("");
            }
        }
    }
}
