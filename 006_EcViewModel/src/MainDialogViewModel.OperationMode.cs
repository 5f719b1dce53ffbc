/*
 * Handles the main dialog's operation-mode switching, application exit, tab-to-view resolution,
 * workspace selection, tree and topology refresh, language and theme changes, and optional
 * project-template loading. Entering diagnosis backs up the configuration and then connects and
 * configures each device. If any step fails, the same method is called again in configuration mode
 * to roll back, and `_isRollingBackToConfig` suppresses the user prompt during that call.
 * Tree-node selection changes run through `OnPropertyChanged`, which rebuilds the available
 * workspaces, picks a replacement workspace and calls `OnCurrentChanged`; that method resolves the
 * concrete view and stores it in `_activeView`, which `IsActiveView` compares against.
 * `UpdateTreeView` and `SetLanguage` both clear the cached selection fields before they refresh
 * the tree, the workspaces and the topology.
 */
using System;
using System.Windows.Threading;
using System.Windows.Input;

using System.Windows;
using System.ComponentModel;
using System.Windows.Data;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Xml.Serialization;
using System.Windows.Controls;

using static SeldaLor.EcAppInstance;
using SeldaLor;
using EcConfiguration = SeldaLor.EcConfiguration;
using EcAppInstance = SeldaLor.EcAppInstance;


using EcResources;
using EcResources.Language;
using EcResources.Logger;


using EcViewResources;
using EcViewModel.TreeTabVM;
using EcViewModel.TreeTabVM.DeviceVM;
using EcViewModel.TreeTabVM.RootVM;
using EcViewModel.TreeTabVM.SlaveVM;
using EcViewModel.TreeTabVM.SlotVM;
using EcViewModel.TreeTabVM.GatewaySlaveVM;
using EcViewModel.TreeVM;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;


namespace EcViewModel {
    public partial class MainDialogViewModel : ViewModelBase, IErrorHandler, EcErrorStates.INotifier {

        #region - OperationMode
        /// <summary>
        /// Set to true only while the diagnose branch of SwitchFromConfigToDiag rolls itself back
        /// into configuration mode. While it is set, the inspector-mode Yes/No/Cancel prompt is
        /// skipped, so a failed switch does not ask the user anything. The try/finally around the
        /// rollback resets it even if the rollback throws.
        /// </summary>
        private bool _isRollingBackToConfig;

        /// <summary>
        /// Handles both directions: EConfig leaves diagnosis and EDiagnose enters it; any other
        /// mode returns false and changes nothing. It returns true when the switch completed. It
        /// returns false when the user cancelled the prompt, or when entering diagnosis failed and
        /// the configuration was rolled back.
        /// </summary>
        private bool SwitchFromConfigToDiag(OperationMode mode) {
            if (mode == OperationMode.EConfig) {
                // The prompt appears only in inspector mode, only when no pcap file is being
                // played, and never during a rollback.
                if (ViewModelSettings.UseEcInspectorMode && !IsPcapFilePlayMode && !_isRollingBackToConfig) {
                    MessageBoxResult result = DialogService.ServiceLocator.Resolve<IDialogService>().
                                ShowMessageBox(this, LangMan[5687].Text, EcDefaultSettings.ProductName,
                                MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                    // Cancel aborts before any device is touched, so the caller stays in diagnosis
                    // mode. Yes shows the statistics and then continues. No continues straight
                    // away.
                    if(result== MessageBoxResult.Cancel) {
                        return false;
                    } else if(result== MessageBoxResult.Yes) {
                        ShowDiagStatistic();
                    }
                }
                // The devices returned here are not part of the tree loop below. After
                // UpdateTreeView they are handed to PluginManager.OnRemoveFromDevice and then
                // disposed.
                List<EcDevice> unmanagedDevices = IoDevicesVm.RestoreConfigFromConfigMode();
                List<DeviceViewModel> orderedTreeViewModelCollection = new List<DeviceViewModel>();

                // reorder devices as HA device must be exited as first
                foreach (DeviceViewModel dev in TreeViewModelCollection) {
                    // Inserting at index 0 moves linked simulator units to the front, but several
                    // of them end up in reverse tree order. For example, tree [A, S1, B, S2] with
                    // S1 and S2 linked becomes [S1, A], then [S1, A, B], then [S2, S1, A, B].
                    if(dev.Device.IsLinkedSimulatorUnit) {
                        orderedTreeViewModelCollection.Insert(0, dev);
                    } else {
                        orderedTreeViewModelCollection.Add(dev);
                    }
                }

                foreach (DeviceViewModel dev in orderedTreeViewModelCollection) {
                    // IsRecording is one shared flag. StopPcap is called on the first device
                    // processed while it is set, and clearing the flag keeps the later devices
                    // from calling StopPcap again.
                    if (IsRecording) {
                        dev.StopPcap();
                        IsRecording = false;
                    }
                    // For a local master, the job task is switched off before the state change.
                    // Any master state ordered above EPreop in EcEtherCatState is brought down to
                    // PreOp; states at or below PreOp are left as they are.
                    if (dev.CurrentMode == EcDeviceCfgSettings.MasterMode.ELocal) {
                        dev.ToggleJobTask(false, 1.0);
                        if (dev.Device.GetMasterState() > EcEtherCatState.EPreop) {
                            dev.Device.SetMasterState(EcEtherCatState.EPreop);
                        }
                    }

                    if (dev.CurrentMode == EcDeviceCfgSettings.MasterMode.ECaptureFile) {
                        if (dev.Device.CaptureFile != null) {
                            // Stores the position of the current snapshot in the configuration so
                            // the capture file setting records which snapshot was shown. The
                            // configuration device is looked up by the device's index in
                            // TreeViewModelCollection, not in the reordered list. This assumes
                            // Configuration.Devices is parallel to the tree collection.
                            uint nIndex =
                                (uint) dev.Device.CaptureFile.Snapshots.IndexOf(dev.Device.CaptureFile.CurrentSnapshot);
                            IoDevicesVm.Configuration.Devices[TreeViewModelCollection.IndexOf(dev)]
                                .SettingsData.Settings.CaptureFileIdx = nIndex;
                        }
                    }
                    // Disconnect happens before the diag stop scripts run and before the device is
                    // removed.
                    dev.Disconnect();
                    if (dev.IsScriptModeActive) {
                        dev.ExecuteActiveDiagStopScripts();
                    }
                    // A single simulator-mode device is enough to set ActivateTrigger. The flag is
                    // never cleared here.
                    if (dev.CurrentMode == EcDeviceCfgSettings.MasterMode.ESimulator) {
                        ActivateTrigger = true;
                    }

                    // Removal comes last for each device, after it is disconnected and its scripts
                    // have run.
                    dev.OnRemoveFromDevice();
                }

                // The tree is refreshed before the returned devices are removed and disposed.
                UpdateTreeView();
                foreach (var dev in unmanagedDevices) {
                    PluginManager.OnRemoveFromDevice(dev);
                    dev.Dispose();
                }
                return true;
            } else if (mode == OperationMode.EDiagnose) {
                // error collects the result of three checks in order: an empty tree, an offline
                // device, then a connect or configure failure. Each check runs only if the ones
                // before it passed.
                bool error = false;
                // The backup happens before any check. Even an early failure such as an empty tree
                // ends in the rollback, which calls RestoreConfigFromConfigMode, so there must
                // always be a backup to restore from.
                IoDevicesVm.BackupConfigFromConfigMode();
                // With no devices in the tree there is nothing to diagnose. Message 329 is shown
                // and the switch fails.
                if (TreeViewModelCollection.Count == 0) {
                    DialogService.ServiceLocator.Resolve<IDialogService>().
                                ShowMessageBox(this, LangMan[329].Text, EcDefaultSettings.ProductName,
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                    error = true;
                }


                if (!error) {
                    // Stops at the first offline device and reports only that device by name with
                    // message 327. No device has been connected yet at this point.
                    foreach (DeviceViewModel device in TreeViewModelCollection) {
                        if (device.CurrentMode == EcDeviceCfgSettings.MasterMode.EOffline) {
                            DialogService.ServiceLocator.Resolve<IDialogService>().
                                ShowMessageBox(this, string.Format(LangMan[327].Text, device.DeviceName),
                                EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
                            error = true;
                            break;
                        }
                    }
                }

                if (!error) {
                    // For each device, in tree order: run the diag start scripts if script mode is
                    // on, back up its watchlist and trigger, connect, then configure. The loop
                    // stops at the first failure. Devices handled before the failing one stay
                    // connected until the rollback below disconnects every device.
                    foreach (DeviceViewModel dev in TreeViewModelCollection) {
                        if (dev.CurrentMode != EcDeviceCfgSettings.MasterMode.EOffline) {
                            if (dev.IsScriptModeActive) {
                                dev.ExecuteActiveDiagStartScripts();
                            }

                            IoDevicesVm.BackupWatchlistFromConfigMode(dev.Device);
                            IoDevicesVm.BackupTriggerFromConfigMode(dev.Device);

                            if (!dev.Connect()) {
                                if (dev.CurrentMode == EcDeviceCfgSettings.MasterMode.EOffline &&
                                    TreeViewModelCollection.Count == 1) {
                                    DialogService.ServiceLocator.Resolve<IDialogService>().
                                        ShowMessageBox(this, string.Format(LangMan[327].Text, dev.DeviceName),
                                            EcDefaultSettings.ProductName,
                                            MessageBoxButton.OK, MessageBoxImage.Information);
                                }

                                error = true;
                                break;
                            } else {
                                // A configure failure disconnects only this device right away; the
                                // other devices are disconnected by the rollback.
                                if (!dev.Configure()) {
                                    dev.Disconnect();
                                    error = true;
                                    break;
                                }
                            }
                        } else {
                            DialogService.ServiceLocator.Resolve<IDialogService>().
                                ShowMessageBox(this, string.Format(LangMan[327].Text, dev.DeviceName),
                                    EcDefaultSettings.ProductName,
                                        MessageBoxButton.OK, MessageBoxImage.Information);
                            error = true;
                            break;
                        }
                    }
                }
                // The rollback re-enters this method with EConfig, which restores the backed-up
                // configuration and disconnects every device. Its return value is ignored, and the
                // method always reports false for a failed entry into diagnosis.
                if (error) {
                    _isRollingBackToConfig = true;
                    try {
                        SwitchFromConfigToDiag(OperationMode.EConfig);
                    } finally {
                        _isRollingBackToConfig = false;
                    }
                    return false;
                }
                // Context menus are rebuilt only after every device has connected and configured
                // successfully. Each tree item is cast to DeviceViewModel.
                foreach (TreeViewSubItemViewModel item in TreeViewModelCollection) {
                    DeviceViewModel dev = (DeviceViewModel)item;
                    dev.BuildContextMenu();
                }

                UpdateTreeView();
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// This method loads the configuration tree to EC-Engine and builds an EcConfiguration object for persistency.
        /// </summary>
        /// <returns>Returns the contructed configuration.</returns>
        public EcConfiguration LoadIoDevicesFromConfigTree() {
            // Delegates entirely to the IO devices view model and returns its configuration
            // unchanged.
            return IoDevicesVm.LoadIoDevicesFromConfigTree();
        }

        /// <summary>
        /// This method is called when user wants to exit application. 
        /// These following scenario are possible.
        /// 1. App in diag mode -> app is switched to config mode.
        /// 2. Discard and Exit rows are selected in discard and exit popup.
        /// 3. Save and Exit rows are selected in discard and exit popup.
        /// 4. If any error occurs during save function -> don't exit, unset SaveAndExit flag.
        /// 5. If ViewModelSettings.AutoSaveConfig == true --> start saving config before exit.
        /// 6. If ViewModelSettings.AutoSaveConfig == false --> show save diaolog.
        /// 7. If DiscardAndExit, ViewModelSettings.AutoSaveConfig or SaveAndExit is unset continue exit.
        /// false will be returned if exiting should be aborted
        /// </summary>
        /// <returns>Returns bool value if exiting should be aborted</returns>
        public bool OnExit(bool showSaveDialog = true) {
            // _onExit stays set for the whole exit sequence and is cleared again on every return
            // path.
            _onExit = true;
            // Diagnosis is left first, so devices are disconnected before any saving or plugin
            // shutdown. The result of SetMode is not checked.
            if (_currOpMode == OperationMode.EDiagnose) {
                SetMode(OperationMode.EConfig);
            }

            // ignore save and exit as device was not changed
            if(BootMode.DIAG==ViewModelSettings.BootMode) {
                _onExit = false;
                return false;
            }

            // The return value is true when exiting must be aborted and false when it may go on.
            // DiscardAndExit skips saving entirely. SaveAndExit or AutoSaveConfig saves without
            // asking, and a failed Save clears SaveAndExit and aborts. Otherwise the save dialog
            // is shown only when showSaveDialog is true, and a false result from it aborts. With
            // showSaveDialog false, nothing is asked and the exit goes on.
            if (!DiscardAndExit) {
                if (SaveAndExit || ViewModelSettings.AutoSaveConfig) {
                    if(!Save()) {
                        SaveAndExit = false;
                        _onExit = false;
                        return true;
                    }
                } else {
                    if (showSaveDialog) {
                        if (!ShowSaveDialog()) {
                            _onExit = false;
                            return true;
                        }
                    }
                }
            }

            // Shutdown order is plugins first, then both memory loggers, and these run only when
            // the exit actually goes ahead.
            PluginManager.OnShutdown();
            Logger.UnregisterLogger(MemoryLogger);
            Logger.UnregisterLogger(MemoryLoggerSdo);
            _onExit = false;
            return false;
        }

        /// <summary>
        /// Runs when the current item of the workspaces view changes, and OnPropertyChanged also
        /// calls it directly with null event arguments. The tab view model is activated first, and
        /// then the concrete view found for it. If the current item is not a ViewModelBase, nothing
        /// is activated and _activeView keeps its previous value. If no view is found, _activeView
        /// becomes null.
        /// </summary>
        private void OnCurrentChanged(object sender, EventArgs e) {

                ListCollectionView collectionView = sender as ListCollectionView;
                ViewModelBase viewModelBase = null;
                if (collectionView != null) {
                    viewModelBase = collectionView.CurrentItem as ViewModelBase;
                }

                if (viewModelBase == null)
                    return;

                viewModelBase.OnActivation();
                _activeView = FindViewByTabViewModel(viewModelBase);

                if (_activeView != null) {
                    _activeView.OnActivation();
                }

        }

        /// <summary>
        /// Maps a tab view model to the concrete view held by the selected tree node. A
        /// MultiTabViewModel is replaced by its active sub-workspace (one level only), and a plugin
        /// tab is replaced by whatever PluginManager returns. Root-properties and welcome pages
        /// have no node view. The selected device, slave, MDP slot and gateway slave are then tried
        /// in that order, and the first match wins. For example, a SlaveDiagGeneralTabViewModel
        /// returns the device's "GeneralDiag" view when a device is selected, and otherwise the
        /// slave's.
        /// </summary>
        private ViewModelBase FindViewByTabViewModel(ViewModelBase tabViewModel) {
            if (tabViewModel is MultiTabViewModel) {
                tabViewModel = (tabViewModel as MultiTabViewModel).ActiveSubWorkspace;
            }

            // The plugin result replaces tabViewModel and is tested by the checks below like any
            // other tab.
            if (tabViewModel is PluginTabViewModel) {
                tabViewModel = PluginManager.FindViewByTabViewModel(tabViewModel);
            }

            if (tabViewModel is RootPropertiesTabViewModel) {
                return null;
            }

            if (tabViewModel is WelcomePageTabViewModel) {
                return null;
            }

            // The device branch maps both device-specific tab types and several shared Slave-named
            // tab types to keys in the device's ViewModels table.
            DeviceViewModel deviceViewModel = SelectedDeviceTreeNode;
            if (deviceViewModel != null) {
                if(tabViewModel is DevicePropertiesTabViewModel) {
                    return deviceViewModel.ViewModels["General"];
                }
                if(tabViewModel is SlaveCfgGeneralExpertTabViewModel) {
                    return deviceViewModel.ViewModels["Advanced"];
                }
                if(tabViewModel is SlaveCfgVariablesInfoTabViewModel) {
                    return deviceViewModel.ViewModels["Variables"];
                }
                if(tabViewModel is MasterCfgDcTabViewModel) {
                    return deviceViewModel.ViewModels["Dc"];
                }
                if(tabViewModel is MasterCfgEcatpTabViewModel) {
                    return deviceViewModel.ViewModels["EcatP"];
                }
                if(tabViewModel is SlaveDiagGeneralTabViewModel) {
                    return deviceViewModel.ViewModels["GeneralDiag"];
                }
                if(tabViewModel is SlaveCfgCoeOdTabViewModel) {
                    return deviceViewModel.ViewModels["CoeOd"];
                }
                if(tabViewModel is SlaveCfgSoeOdTabViewModel) {
                    return deviceViewModel.ViewModels["SoeOd"];
                }
                if(tabViewModel is SlaveDiagHistoryTabViewModel) {
                    return deviceViewModel.ViewModels["History"];
                }
                if(tabViewModel is MasterCfgSlaveToSlaveCopyTabViewModel) {
                    return deviceViewModel.ViewModels["SlaveToSlave"];
                }
                if(tabViewModel is MasterCfgSlaveToSlaveCopyInCycleTabViewModel) {
                    return deviceViewModel.ViewModels["SlaveToSlaveInCycle"];
                }
                if(tabViewModel is MasterCfgTraceDataTabViewModel) {
                    return deviceViewModel.ViewModels["TraceData"];
                }
                if(tabViewModel is MasterCfgCyclicTasksTabViewModel) {
                    return deviceViewModel.ViewModels["CyclicTasks"];
                }
                if(tabViewModel is MasterDiagWatchlistTabViewModel) {
                    return deviceViewModel.ViewModels["Watchlist"];
                }
                if(tabViewModel is MasterDiagPerformanceTabViewModel) {
                    return deviceViewModel.ViewModels["Performance"];
                }
                if(tabViewModel is MasterDiagPerfMeasTabViewModel) {
                    return deviceViewModel.ViewModels["PerfMeas"];
                }
                if(tabViewModel is MasterCfgSimulatorTabViewModel) {
                    return deviceViewModel.ViewModels["SimulatorCfg"];
                }
                if(tabViewModel is MasterDiagSimulatorTabViewModel) {
                    return deviceViewModel.ViewModels["SimulatorDiag"];
                }
                if(tabViewModel is MasterCfgMotionTabViewModel) {
                    return deviceViewModel.ViewModels["MotionCfg"];
                }
                if(tabViewModel is MasterCfgScriptsTabViewModel) {
                    return deviceViewModel.ViewModels["ScriptsCfg"];
                }
                if(tabViewModel is MasterCfgDaqTabViewModel) {
                    return deviceViewModel.ViewModels["DaqCfg"];
                }
                if(tabViewModel is MasterCfgTriggerTabViewModel) {
                    return deviceViewModel.ViewModels["TriggerCfg"];
                }
                if(tabViewModel is MasterCfgNotificationTriggerTabViewModel) {
                    return deviceViewModel.ViewModels["NotificationTriggerCfg"];
                }
                if(tabViewModel is MasterDiagDaqTabViewModel) {
                    return deviceViewModel.ViewModels["DaqDiag"];
                }
            }
            // Reached only when no device is selected or no device key matched. The same tab type
            // can map to the same key name as in the device branch, for example
            // SlaveCfgGeneralExpertTabViewModel to "Advanced".
            SlaveViewModel slaveViewModel = SelectedSlaveTreeNode;
            if (slaveViewModel != null) {
                if(tabViewModel is SlaveInfoTabViewModel) {
                    return slaveViewModel.ViewModels["General"];
                }
                if(tabViewModel is SlaveCfgGeneralExpertTabViewModel) {
                    return slaveViewModel.ViewModels["Advanced"];
                }
                if(tabViewModel is SlaveCfgVariablesInfoTabViewModel) {
                    return slaveViewModel.ViewModels["Variables"];
                }
                if(tabViewModel is SlaveCfgCoeOdTabViewModel) {
                    return slaveViewModel.ViewModels["CoeOd"];
                }
                if(tabViewModel is SlaveCfgSoeOdTabViewModel) {
                    return slaveViewModel.ViewModels["SoeOd"];
                }
                if(tabViewModel is SlaveCfgPdoMappingTabViewModel) {
                    return slaveViewModel.ViewModels["Pdos"];
                }
                if(tabViewModel is SlaveCfgCoEInitCmdsTabViewModel) {
                    return slaveViewModel.ViewModels["InitCmds"];
                }
                if(tabViewModel is SlaveCfgDcTabViewModel) {
                    return slaveViewModel.ViewModels["Dc"];
                }
                if(tabViewModel is SlaveCfgEcatpTabViewModel) {
                    return slaveViewModel.ViewModels["EcatP"];
                }
                if(tabViewModel is SlaveCfgEbusCurrentTabViewModel) {
                    return slaveViewModel.ViewModels["EbusCurrent"];
                }
                if(tabViewModel is SlaveCfgHcTabViewModel) {
                    return slaveViewModel.ViewModels["Group"];
                }
                if(tabViewModel is SlaveCfgEoETabViewModel) {
                    return slaveViewModel.ViewModels["Eoe"];
                }
                if(tabViewModel is SlaveCfgMdpTabViewModel) {
                    return slaveViewModel.ViewModels["Mdp"];
                }
                if(tabViewModel is SlaveCfgXmlSlaveTabViewModel) {
                    return slaveViewModel.ViewModels["XmlSlave"];
                }
                if(tabViewModel is SlaveCfgXmlFilterTabViewModel) {
                    return slaveViewModel.ViewModels["XmlFilter"];
                }
                if(tabViewModel is SlaveCfgCyclicTasksTabViewModel) {
                    return slaveViewModel.ViewModels["CyclicTasks"];
                }
                if(tabViewModel is SlaveCfgIoLinkTabViewModel) {
                    return slaveViewModel.ViewModels["IO"];
                }
                if(tabViewModel is SlaveCfgXmlSlotModSlaveTabViewModel) {
                    return slaveViewModel.ViewModels["XmlSlotMod"];
                }
                if(tabViewModel is SlaveCfgFmmuSmTabViewModel) {
                    return slaveViewModel.ViewModels["FmmuSm"];
                }
                if(tabViewModel is SlaveCfgSimulatorTabViewModel) {
                    return slaveViewModel.ViewModels["SimulatorCfg"];
                }
                if(tabViewModel is SlaveCfgSimulatorCoeTabViewModel) {
                    return slaveViewModel.ViewModels["SimulatorCfgCoe"];
                }
                if(tabViewModel is SlaveCfgSimulatorEepromTabViewModel) {
                    return slaveViewModel.ViewModels["SimulatorCfgEeprom"];
                }
                if(tabViewModel is SlaveCfgSimulatorRegisterTabViewModel) {
                    return slaveViewModel.ViewModels["SimulatorCfgRegister"];
                }
                if(tabViewModel is SlaveCfgMotionTabViewModel) {
                    return slaveViewModel.ViewModels["MotionCfg"];
                }
                if(tabViewModel is SlaveDiagGeneralTabViewModel) {
                    return slaveViewModel.ViewModels["GeneralDiag"];
                }
                if(tabViewModel is SlaveDiagExTabViewModel) {
                    return slaveViewModel.ViewModels["Extended"];
                }
                if(tabViewModel is SlaveDiagEscRegTabViewModel) {
                    return slaveViewModel.ViewModels["EscReg"];
                }
                if(tabViewModel is SlaveDiagEepromTabViewModel) {
                    return slaveViewModel.ViewModels["Eeprom"];
                }
                if(tabViewModel is SlaveDiagAoeTabViewModel) {
                    return slaveViewModel.ViewModels["Aoe"];
                }
                if(tabViewModel is SlaveDiagFoeTabViewModel) {
                    return slaveViewModel.ViewModels["Foe"];
                }
                if(tabViewModel is SlaveDiagHistoryTabViewModel) {
                    return slaveViewModel.ViewModels["History"];
                }
                if(tabViewModel is SlaveDiagDcTabViewModel) {
                    return slaveViewModel.ViewModels["DcDiag"];
                }
                if(tabViewModel is SlaveDiagCoeTabViewModel) {
                    return slaveViewModel.ViewModels["CoeDiag"];
                }
                if(tabViewModel is SlaveDiagCoeSdoInfoTabViewModel) {
                    return slaveViewModel.ViewModels["CoeSdoInfoDiag"];
                }
                if(tabViewModel is SlaveDiagSimulatorTabViewModel) {
                    return slaveViewModel.ViewModels["SimulatorDiag"];
                }
                if(tabViewModel is SlaveDiagMotionTabViewModel) {
                    return slaveViewModel.ViewModels["Motion"];
                }
                
            }

            // MDP slots expose only the general, variables and CoE object dictionary views.
            MdpSlotViewModel mdpSlotViewModel = SelectedMdpSlotTreeNode;
            if (mdpSlotViewModel != null) {
                if (tabViewModel is MdpSlotPropertiesTabViewModel) {
                    return mdpSlotViewModel.ViewModels["General"];
                }
                if (tabViewModel is SlaveCfgVariablesInfoTabViewModel) {
                    return mdpSlotViewModel.ViewModels["Variables"];
                }
                if (tabViewModel is SlaveCfgCoeOdTabViewModel) {
                    return mdpSlotViewModel.ViewModels["CoeOd"];
                }
            }

            // Gateway slaves expose only the general, PDO mapping, variables and XML slave views.
            GatewaySlaveViewModel gatewaySlaveTreeNode = SelectedGatewaySlaveTreeNode;
            if (gatewaySlaveTreeNode != null) {
                if (tabViewModel is GatewaySlavePropertiesTabViewModel) {
                    return gatewaySlaveTreeNode.ViewModels["General"];
                }
                if (tabViewModel is SlaveCfgPdoMappingTabViewModel) {
                    return gatewaySlaveTreeNode.ViewModels["Pdos"];
                }
                if (tabViewModel is SlaveCfgVariablesInfoTabViewModel) {
                    return gatewaySlaveTreeNode.ViewModels["Variables"];
                }
                if (tabViewModel is SlaveCfgXmlSlaveTabViewModel) {
                    return gatewaySlaveTreeNode.ViewModels["XmlSlave"];
                }
            }

            // Null when no node is selected or the tab type has no entry for the selected node
            // kind.
            return null;
        }
        #endregion


        /// <summary>
        /// Remembers the selected node by name and updates each device's children so the tree
        /// matches the current style, then reselects that node or falls back to the first device.
        /// If any device has a null Device, the method returns at once. Later devices are then not
        /// updated, the selection is not restored and no property notifications are raised.
        /// </summary>
        private void OnCurrentTreeStyleTabChanged() {
            string selectedItemName = SelectedTreeNode != null ? SelectedTreeNode.GetTreeItemName() : null;

            foreach (DeviceViewModel dev in TreeViewModelCollection) {
                if (dev.Device == null) {
                    return;
                }
                dev.UpdateChildren();
            }

            SelectNodeOrFirstDevice(selectedItemName);

            // Called with force false, so the topology is rebuilt only if a change was flagged
            // while another tree style was shown.
            if (CurrentTreeStyle == TreeStyleViewModel.ETreeStyle.ETopoMode) {
                UpdateTopologyView(null, false);
            }

            // Both visibility properties and the selection list depend on the tree style, so all
            // three are raised after every switch.
            OnPropertyChanged("IsTreeViewVisible");
            OnPropertyChanged("IsTopologyViewVisible");
            OnPropertyChanged("SelectedTreeNodes");
        }

        /// <summary>
        /// Reference comparison with the view stored by OnCurrentChanged.
        /// </summary>
        public bool IsActiveView(ViewModelBase view) {
            return _activeView == view;
        }

        /// <summary>
        /// Reacts to property changes of the selected tree node by rebuilding the available
        /// workspaces and restoring a matching one. Nothing happens when no node is selected.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (SelectedTreeNode == null) {
                return;
            }

            if (e != null) {
                // This tweak is required to stop infinite loop between PageActionButtons and SelectedTreeNode
                if (e.PropertyName.Equals("CurrentStatusIconLeft") || e.PropertyName.Equals("CurrentStatusIconRight")) {
                    return;
                }
            }

            // The active workspace is read before UpdateAvailWorkspaces rebuilds the list, so
            // FindWorkspaceToActivate can look for the same or an equivalent tab. OnCurrentChanged
            // is called directly so the active view is recomputed even if the current item itself
            // does not change.
            WorkspaceViewModel currWorkspaceViewModel = GetActiveWorkspace();
            UpdateAvailWorkspaces();
            if (Workspaces.Count != 0) {
                OnCurrentChanged(CollectionViewSource.GetDefaultView(Workspaces), null);
                SetActiveWorkspace(FindWorkspaceToActivate(currWorkspaceViewModel));
            }

            UpdateShortInfoWindow();
            UpdateStatusBar();
            Menu.Update("");
        }

        /// <summary>
        /// Does nothing when Workspaces is null or empty.
        /// </summary>
        public void ActivateFirstWorkspace() {
            if (Workspaces != null) {
                if (Workspaces.Count > 0) {
                    SetActiveWorkspace(Workspaces[0]);
                }
            }
        }

        /// <summary>
        /// Picks the workspace to show after the list was rebuilt, trying in turn: the same
        /// instance, the same type, the same DisplayName, the Master/Slave counterpart, and finally
        /// the first workspace. It returns null only when the list is empty.
        /// </summary>
        private WorkspaceViewModel FindWorkspaceToActivate(WorkspaceViewModel workspace) {
            if (workspace == null) {
                if (Workspaces.Count > 0)
                    return Workspaces[0];
                else
                    return null;
            }

            if (Workspaces.Contains(workspace))
                return workspace;

            // MultiTabViewModel is left out of the type match because a type match would return
            // whichever multi tab comes first. Multi tabs are matched by DisplayName instead.
            if (workspace.GetType() != typeof(MultiTabViewModel)) {
                foreach (WorkspaceViewModel ws in Workspaces) {
                    if (ws.GetType() == workspace.GetType()) {
                        return ws;
                    }
                }
            }

            foreach (WorkspaceViewModel ws in Workspaces) {
                if (ws.DisplayName.Equals(workspace.DisplayName)) {
                    return ws;
                }
            }

            // Swaps the prefix to find the counterpart tab. "Master" is 6 characters long, so
            // MasterCfgDcTabViewModel becomes "Slave" + "CfgDcTabViewModel", which is
            // SlaveCfgDcTabViewModel.
            if (workspace.GetType().Name.StartsWith("Master")) {
                string slaveWorkspaceName = "Slave" + workspace.GetType().Name.Substring(6);
                foreach (WorkspaceViewModel ws in Workspaces) {
                    if (slaveWorkspaceName.Equals(ws.GetType().Name)) {
                        return ws;
                    }
                }
            }

            // The reverse swap: "Slave" is 5 characters, so SlaveCfgDcTabViewModel becomes
            // MasterCfgDcTabViewModel.
            if (workspace.GetType().Name.StartsWith("Slave")) {
                string masterWorkspaceName = "Master" + workspace.GetType().Name.Substring(5);
                foreach (WorkspaceViewModel ws in Workspaces) {
                    if (masterWorkspaceName.Equals(ws.GetType().Name)) {
                        return ws;
                    }
                }
            }

            if (Workspaces.Count > 0)
                return Workspaces[0];
            else
                return null;
        }

        /// <summary>
        /// Clears the five cached selection fields, then refreshes the plugins, the IO devices, the
        /// full topology, the capture-file properties and the workspaces, raises TreeViewChanged,
        /// and finally restores the selection through OnCurrentTreeStyleTabChanged. Both mode
        /// switches call it after the devices have changed.
        /// </summary>
        public void UpdateTreeView() {
            _selectedTreeNode = null;
            _selectedTreeDeviceAndSlaveNode = null;
            _selectedTreeDeviceAndSlaveAndMdpNode = null;
            _selectedSlaveAndGatewaySlaveTreeNode = null;
            _selectedDeviceAndSlaveAndMdpAndGatewayTreeNode = null;
            PluginManager.OnUpdateTree();
            _ioDevicesViewModel.Update();

            // we have to update the full topology
            UpdateTopologyView();

            OnPropertyChanged("IsAutoCaptureFileRecMode");
            OnPropertyChanged("NextAutoSaveSnapshot");
            UpdateAvailWorkspaces();

            if (TreeViewChanged != null)
                TreeViewChanged(this, null);

            OnCurrentTreeStyleTabChanged();
        }

        /// <summary>
        /// Linear search by reference equality on Param. It returns the first match, or null for a
        /// null sequence or when nothing matches.
        /// </summary>
        private TopologyViewModel FindTopoDevice(IEnumerable<TopologyViewModel> item, TreeViewSubItemViewModel searchItem) {
            if (item != null) {
                foreach (TopologyViewModel model in item) {
                    if (model.Param != null) {
                        if (model.Param == searchItem)
                            return model;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// If parameter item is defined, the topology view item of the given tree view item is updated only.
        /// </summary>
        public void UpdateTopologyView(TreeViewSubItemViewModel item = null, bool force = true) {
            // With an item, only that item's topology node is updated, whatever the tree style,
            // and no rebuild happens. If Update reports a change, TopologyNodeChanged is set to
            // the node and then overwritten by its parent if there is one, so the parent is the
            // node reported.
            if (item != null) {
                if (TopologyItems != null) {
                    // specific item should be updated
                    TopologyViewModel topoItem = FindTopoDevice(TopologyItems, item);
                    if (topoItem != null) {
                        if (topoItem.Update()) {
                            TopologyNodeChanged = topoItem;

                            // Notify the parent if changed
                            if (topoItem.Parent != null)
                                TopologyNodeChanged = topoItem.Parent;
                        }
                    }
                }
                return;
            }
            
            // Without an item, a rebuild happens only in topology mode. In other modes the rebuild
            // is postponed by setting _topologyChanged.
            if (CurrentTreeStyle == TreeStyleViewModel.ETreeStyle.ETopoMode) {
                if (force || _topologyChanged) {
                    // The pending flag is cleared before rebuilding, so a later call with force
                    // false does nothing until another change is flagged.
                    _topologyChanged = false;

                    // The diagnose flag is passed so the topology is built for the current mode.
                    // The saved layout, such as node positions, is then applied to the newly
                    // created items.
                    TopologyItems = TopologyViewModel.Create(TreeViewModelCollection,
                        _currOpMode == OperationMode.EDiagnose);

                    // Restore layout of existing topo (like positions)
                    TopologyLayout = AppInstance.Configuration.CustomProperties["TopologyLayout"];
                }

                // Selects the topology node whose Param is the selected tree node, if there is
                // one.
                if (TopologyItems != null) {
                    foreach (TopologyViewModel topo in TopologyItems) {
                        if (topo.Param == SelectedTreeNode) {
                            TopologySelectedItem = topo;
                            break;
                        }
                    }
                }

                // Editing is allowed only in configuration mode and never in lyser or inspector
                // mode.
                TopologyIsEditable = !ViewModelSettings.UseEcLyserMode && !ViewModelSettings.UseEcInspectorMode &&
                    CurrOpMode == OperationMode.EConfig;
            } else {
                _topologyChanged = true;
            }
        }

        #region - WorkSpaceManagment

        /// <summary>
        /// Makes a workspace current in the default collection view of Workspaces. Null is ignored.
        /// A workspace that is not in the list is replaced by the first one, which requires a
        /// non-empty list.
        /// </summary>
        private void SetActiveWorkspace(WorkspaceViewModel workspace) {
            if (workspace == null) {
                return;
            }

            if (Workspaces.Contains(workspace) == false) {
                workspace = Workspaces[0];
            }

            ICollectionView view = CollectionViewSource.GetDefaultView(Workspaces);
            if (view != null)
                view.MoveCurrentTo(workspace);
        }

        /// <summary>
        /// Null when no default view exists, no item is current, or the current item is not a
        /// WorkspaceViewModel.
        /// </summary>
        private WorkspaceViewModel GetActiveWorkspace() {
            WorkspaceViewModel workspace = null;
            ICollectionView view = CollectionViewSource.GetDefaultView(Workspaces);
            if (view != null) {
                workspace = view.CurrentItem as WorkspaceViewModel;
            }
            return workspace;
        }
        #endregion

        #region - Language

        /// <summary>
        /// Depth-first: each menu item switches its own language before its children are visited,
        /// and null children are skipped.
        /// </summary>
        private void RefreshMenu(MenuItemViewModel menuItemViewModel) {
            menuItemViewModel.OnLanguageSwitch();
            foreach (MenuItemViewModel menuItem in menuItemViewModel.MenuItems) {
                if (menuItem != null) {
                    RefreshMenu(menuItem);
                }
            }
        }

        /// <summary>
        /// Order matters. The OEM data, the language manager and the ENI file tag are switched
        /// first, so every later refresh reads the new language. The plugins and the topology
        /// string table follow, then an optional ESI cache rebuild, and then all UI parts. The
        /// selection caches are cleared before the tree items switch language. Afterwards the first
        /// device is selected rather than the previous node.
        /// </summary>
        public void SetLanguage(EcLanguageItem langItem, bool rebuildCache = false) {
            EcOemDataManager.Instance.SetLanguage(langItem.Key.ToString());
            LangMan.ActiveLanguageKey = langItem;
            _appInstance.EniFile.LanguageTag = langItem.Key.ToString();
            PluginManager.OnLanguageSwitch();
            LoadTopologyStringTable();

            if (rebuildCache) {
                // The ESI cache holds the texts of one language: it is rebuilt for the new one.
                string esiLanguageTag = LangMan.ActiveLanguageKey.Key.ToString();
                ProgressDialogViewModelHelper.Show(this, string.Empty, () => _appInstance.EsiManager.BuildCache(esiLanguageTag));
            }

            Refresh();

            RefreshMenu(Menu);

            if (_toolBarViewModel != null) {
                _toolBarViewModel.OnLanguageSwitch();
            }

            foreach (TreeStyleViewModel ts in _treeStyles) {
                ts.Refresh();
            }

            _selectedTreeNode = null;
            _selectedTreeDeviceAndSlaveNode = null;
            _selectedTreeDeviceAndSlaveAndMdpNode = null;
            _selectedSlaveAndGatewaySlaveTreeNode = null;
            _selectedDeviceAndSlaveAndMdpAndGatewayTreeNode = null;
            foreach (TreeViewSubItemViewModel tesi in TreeViewModelCollection) {
                tesi.OnLanguageSwitch();
            }

            if (_ioDevicesViewModel != null) {
                _ioDevicesViewModel.Update();
            }

            if (_workspaces != null) {
                if (_workspaces != null) {
                    foreach (WorkspaceViewModel workspace in _workspaces) {
                        workspace.Refresh();
                    }
                }
            }

            // The topology is rebuilt only in topology mode; this call uses the default force of
            // true.
            if (CurrentTreeStyle == TreeStyleViewModel.ETreeStyle.ETopoMode) {
                UpdateTopologyView();
            }


            SelectFirstDevice();

            UpdateShortInfoWindow();
        }

        /// <summary>
        /// Builds 50 entries for ids 5700 to 5749, each in the form "id;text", for example "5700;"
        /// followed by that entry's text.
        /// </summary>
        private void LoadTopologyStringTable() {
            List<string> list = new List<string>();

            for (int i = 5700; i < 5750; i++) {
                list.Add(i + ";" + LangMan[i].Text);
            }
            TopologyStringTable = list;
        }
        #endregion

        #region - Themes

        /// <summary>
        /// The theme is remembered before it is loaded, so _currentTheme is updated even if loading
        /// fails.
        /// </summary>
        public void SetTheme(Theme theme) {
            _currentTheme = theme;
            ThemeManager.Instance.LoadTheme(theme);
        }

        #endregion

        /// <summary>
        /// Refreshes the tree first and the status bar afterwards.
        /// </summary>
        public void UpdateViewModel() {
            UpdateTreeView();
            UpdateStatusBar();
        }


        #region - Late + Optional Load
        /// <summary>
        /// A command-line template path takes priority. When one is set, the configured template is
        /// never considered, even if loading fails, and the success message is logged only when
        /// loading worked. Without a command-line path, the configured template is loaded only when
        /// ProjectTemplate.Activate is true.
        /// </summary>
        public void DoOptionalLateLoadWithProgress() {
            if(!String.IsNullOrEmpty(ViewModelSettings.ProjectTemplate.CmdLinePath)) {
                if(DialogsVM.ProjectTemplateDialogViewModel.LoadProjectTemplate(this, ViewModelSettings.ProjectTemplate.CmdLinePath)) {
                    Logger.LogInfo(string.Format(LangMan[6435].Text, Path.GetFileName(ViewModelSettings.ProjectTemplate.CmdLinePath)));
                    return;
                }
                return;
            }
            
            // load project template if config file is not set
            if(ViewModelSettings.ProjectTemplate.Activate) {
                if (DialogsVM.ProjectTemplateDialogViewModel.LoadProjectTemplate(this, ViewModelSettings.ProjectTemplate.Path)) {
                    Logger.LogInfo(string.Format(LangMan[6435].Text, Path.GetFileName(ViewModelSettings.ProjectTemplate.Path)));
                }
            }
        }
        #endregion
    }
}
