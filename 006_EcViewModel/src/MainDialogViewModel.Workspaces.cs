/*
 * Builds the main dialog's menu bar and decides which workspaces are offered for the currently
 * selected tree node. There are separate layouts for the SET boot mode and all other boot modes,
 * and for config versus diagnose operation mode. Selection and mode changes flow into
 * UpdateAvailWorkspaces, which clears the shared _workspaces list, fills it from one of the
 * per-node helpers and then hands it to PluginManager. SetMode commits _currOpMode only after
 * SwitchFromConfigToDiag succeeds, and then refreshes tree children, workspaces, topology and
 * menus. A UI-thread timer callback pumps each device's scheduler and, through two tick counters,
 * refreshes message windows, pcap progress and the status icons at slower rates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.IO;
using System.Windows.Threading;
using System.IO.Packaging;

using Microsoft.Win32;
using System.Security.AccessControl;

using System.Windows.Shapes;
using System.CodeDom.Compiler;

namespace EcViewModel
{
  #region class MainDialogViewModel
  public partial class MainDialogViewModel : ViewModelBase, SeldaLor.EcAppInstance.IErrorHandler, SeldaLor.EcErrorStates.INotifier
  {
    #region Menu rendering
    /// <summary>
    /// Clears and rebuilds every built-in top-level entry, so a repeated call replaces rather than
    /// appends them. PluginManager.UpdateMenu runs last, after the built-in menu is complete.
    /// </summary>
    public void BuildMenu()
    {
      // menuItems is the same list as Menu.MenuItems, so the code below uses both spellings to add
      // top-level entries.
      IList<MenuItemViewModel> menuItems = Menu.MenuItems;
      menuItems.Clear();

      // SET boot mode gets the layout with ENI export/import, Save and Exit, bus scan and topology
      // editing. Every other boot mode gets the layout built in the else branch.
      if(ViewModelSettings.BootMode == BootMode.SET)
      {
        _fileMenu = new MenuItemViewModel() { FallbackText = "File", LanguageId = 1 };
        _fileMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Export ENI", LanguageId = 204, Command = ExportEniCommand, InputGestureText = "Ctrl+E" });
        // The Import ENI entry is added only for a non-null, non-zero registry value; both null
        // and 0 leave it out.
        int? sCfgFileImport = RegistryAccessor.GetEnableENIFileImport();
        if(sCfgFileImport != null && sCfgFileImport != 0)
        {
          _fileMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Import ENI", LanguageId = 245, Command = ImportEniCommand });
        }
        _fileMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Export EEPROM file", LanguageId = 77, Command = GenerateEepromFileCommand });
        _fileMenu.MenuItems.Add(MenuItemViewModel.Separator);
        _fileMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "ESI Manager", LanguageId = 6, Command = EditEsiFilesCommand });
        _fileMenu.MenuItems.Add(MenuItemViewModel.Separator);
        // Save and Exit and Exit are kept in locals because the same instances are added a second
        // time to the top-level menu at the end of this branch.
        MenuItemViewModel sSaveAndExitEntry = new MenuItemViewModel() { FallbackText = "Save and Exit", LanguageId = 56, Command = SaveAndExitCommand };
        _fileMenu.MenuItems.Add(sSaveAndExitEntry);
        MenuItemViewModel sExitEntry = new MenuItemViewModel() { FallbackText = "Exit", LanguageId = 7, Command = ExitCommand, InputGestureText = "Alt+F4" };
        _fileMenu.MenuItems.Add(sExitEntry);
        Menu.MenuItems.Add(_fileMenu);

        _viewMenu = new MenuItemViewModel() { FallbackText = "View", LanguageId = 10 };
        MenuItemViewModel sViewMenuEntryWindow = new MenuItemViewModel() { FallbackText = "Window", LanguageId = 100303 };
        {
          // The checkable entry starts from the current message-window visibility. Its command
          // lambda captures this particular item, so the command created by each rebuild toggles
          // its own entry.
          MenuItemViewModel sMenuEntryMsgWindow = new MenuItemViewModel() { FallbackText = "Message Window", LanguageId = 11, IsCheckable = true, IsChecked = this.IsLogWinVisible };
          sMenuEntryMsgWindow.Command = new RelayCommand((param) => { ToggleView(sMenuEntryMsgWindow, _msgWindowViewModel); });
          ToggleView(sMenuEntryMsgWindow, _msgWindowViewModel);
          sViewMenuEntryWindow.MenuItems.Add(sMenuEntryMsgWindow);

          // Whenever the message window raises a Visibility change, the check mark is re-read from
          // IsLogWinVisible, so it follows visibility changes from any source. Other property
          // names are ignored.
          MsgWindowPropertyChanged = new PropertyChangedEventHandler((sender,e) => 
            { 
              if(e.PropertyName == "Visibility")
              {
                sMenuEntryMsgWindow.IsChecked = this.IsLogWinVisible;
              }
            });
        }
        _msgWindowViewModel.PropertyChanged += MsgWindowPropertyChanged;

        {
          // Same pattern for the short-info window, but no Visibility handler is attached for this
          // entry.
          MenuItemViewModel sMenuEntryShortInfoWindow = new MenuItemViewModel() { FallbackText = "Short-Info Window", LanguageId = 12, IsCheckable = true, IsChecked = this.IsShortInfoWinVisible };
          sMenuEntryShortInfoWindow.Command = new RelayCommand((param) => { ToggleView(sMenuEntryShortInfoWindow, _shortInfoWindowViewModel); });
          ToggleView(sMenuEntryShortInfoWindow, _shortInfoWindowViewModel);
          sViewMenuEntryWindow.MenuItems.Add(sMenuEntryShortInfoWindow);
        }
        _viewMenu.MenuItems.Add(sViewMenuEntryWindow);
        _viewMenu.MenuItems.Add(MenuItemViewModel.Separator);
        MenuItemViewModel sViewMenuEntryRefresh = new MenuItemViewModel() { FallbackText = "Refresh", LanguageId = 25, Command = RefreshViewCommand, InputGestureText = "F5" };
        _viewMenu.MenuItems.Add(sViewMenuEntryRefresh);
        menuItems.Add(_viewMenu);

        _onlineMenu = new MenuItemViewModel() { FallbackText = "Online", LanguageId = 50 };
        _onlineMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Connect Option", LanguageId = 100304, Command = ShowConnectOptionCommand });
        MenuItemViewModel sOnlineMenuEntryCurrentConnection = new MenuItemViewModel() { FallbackText = "Current Connection", LanguageId = 100305 };
        // Unlike most entries here, the Local Connection item is kept in a field and starts
        // unchecked, so its check state can be changed after the menu is built.
        _localConnectMenu = new MenuItemViewModel() { FallbackText = "Local Connection", LanguageId = 100306, IsCheckable = true, IsChecked = false, Command = LocalConnectCommand };
        sOnlineMenuEntryCurrentConnection.MenuItems.Add(_localConnectMenu);
        _onlineMenu.MenuItems.Add(sOnlineMenuEntryCurrentConnection);
        _onlineMenu.MenuItems.Add(MenuItemViewModel.Separator);
        _onlineMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Scan EtherCAT Bus", LanguageId = 200, Command = ScanBusCommand });
        _onlineMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Edit Topology", LanguageId = 251, Command = EditTopologyCommand });
        _onlineMenu.MenuItems.Add(MenuItemViewModel.Separator);
        _onlineMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Line-Crossed-Analyzer", LanguageId = 57, Command = ShowLineCrossedAnalyzerCommand });
        _onlineMenu.MenuItems.Add(MenuItemViewModel.Separator);
        _onlineMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Self Test Scan", LanguageId = 269, Command = SelfTestScanCommand });
        _onlineMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Rescue Scan", LanguageId = 268, Command = RescueScanCommand });
        menuItems.Add(_onlineMenu);

        _helpMenu = new MenuItemViewModel() { FallbackText = "Help", LanguageId = 40 };
        _helpMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "About EC-Engineer", LanguageId = 41, Command = ShowAboutDlgCommand });
        Menu.MenuItems.Add(_helpMenu);

        // Exit and Save and Exit also appear as top-level entries after Help, reusing the
        // instances already in the File menu.
        Menu.MenuItems.Add(sExitEntry);
        Menu.MenuItems.Add(sSaveAndExitEntry);
      }
      else
      {
        // This layout has no ENI export or import and no Save and Exit. Instead it adds hardware
        // diagnostics, diagnostic start/stop, statistics and error-counter clearing.
        _fileMenu = new MenuItemViewModel() { FallbackText = "File", LanguageId = 1 };
        _fileMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Export EEPROM file", LanguageId = 77, Command = GenerateEepromFileCommand });
        _fileMenu.MenuItems.Add(MenuItemViewModel.Separator);
        _fileMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "ESI Manager", LanguageId = 6, Command = EditEsiFilesCommand });
        _fileMenu.MenuItems.Add(MenuItemViewModel.Separator);

        // This Exit entry uses a different LanguageId from the SET layout's Exit. It is likewise
        // added again at top level after Help.
        MenuItemViewModel sDiagExitMenuEntry = new MenuItemViewModel() { FallbackText ="Exit", LanguageId = 104003, Command = ExitCommand, InputGestureText = "Alt+F4" };
        _fileMenu.MenuItems.Add(sDiagExitMenuEntry);
        Menu.MenuItems.Add(_fileMenu);

        _viewMenu = new MenuItemViewModel() { FallbackText = "View", LanguageId = 10 };
        MenuItemViewModel sViewMenuEntryWindow = new MenuItemViewModel() { FallbackText = "Window", LanguageId = 100303 };
        {
          MenuItemViewModel sMenuEntryMsgWindow = new MenuItemViewModel() { FallbackText = "Message Window", LanguageId = 11, IsCheckable = true, IsChecked = this.IsLogWinVisible };
          sMenuEntryMsgWindow.Command = new RelayCommand((param) => { ToggleView(sMenuEntryMsgWindow, _msgWindowViewModel); });
          ToggleView(sMenuEntryMsgWindow, _msgWindowViewModel);
          sViewMenuEntryWindow.MenuItems.Add(sMenuEntryMsgWindow);
          MsgWindowPropertyChanged = new PropertyChangedEventHandler((sender,e) => 
            { 
              if(e.PropertyName == "Visibility")
              {
                sMenuEntryMsgWindow.IsChecked = this.IsLogWinVisible;
              }
            });
        }
        _msgWindowViewModel.PropertyChanged += MsgWindowPropertyChanged;

        {
          MenuItemViewModel sMenuEntryShortInfoWindow = new MenuItemViewModel() { FallbackText = "Short-Info Window", LanguageId = 12, IsCheckable = true, IsChecked = this.IsShortInfoWinVisible };
          sMenuEntryShortInfoWindow.Command = new RelayCommand((param) => { ToggleView(sMenuEntryShortInfoWindow, _shortInfoWindowViewModel); });
          ToggleView(sMenuEntryShortInfoWindow, _shortInfoWindowViewModel);
          sViewMenuEntryWindow.MenuItems.Add(sMenuEntryShortInfoWindow);
        }
        _viewMenu.MenuItems.Add(sViewMenuEntryWindow);
        _viewMenu.MenuItems.Add(MenuItemViewModel.Separator);
        // Checkable and kept in a field; no initial IsChecked is given here.
        _diagHardwareDiagnosticsMenu = new MenuItemViewModel() { FallbackText = "Hardware Diagnostics", LanguageId = 78, IsCheckable = true, Command = EnableHardwareDiagnosticsCommand };
        _viewMenu.MenuItems.Add(_diagHardwareDiagnosticsMenu);
        _viewMenu.MenuItems.Add(MenuItemViewModel.Separator);
        MenuItemViewModel sViewMenuEntryRefresh = new MenuItemViewModel() { FallbackText = "Refresh", LanguageId = 25, Command = RefreshViewCommand, InputGestureText = "F5" };
        _viewMenu.MenuItems.Add(sViewMenuEntryRefresh);
        menuItems.Add(_viewMenu);

        _onlineMenu = new MenuItemViewModel() { FallbackText = "Online", LanguageId = 50 };
        _onlineMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Connect Option", LanguageId = 100304, Command = ShowConnectOptionCommand });
        MenuItemViewModel sOnlineMenuEntryCurrentConnection = new MenuItemViewModel() { FallbackText = "Current Connection", LanguageId = 100305 };
        _localConnectMenu = new MenuItemViewModel() { FallbackText = "Local Connection", LanguageId = 100306, IsCheckable = true, IsChecked = false, Command = LocalConnectCommand };

        sOnlineMenuEntryCurrentConnection.MenuItems.Add(_localConnectMenu);
        _onlineMenu.MenuItems.Add(sOnlineMenuEntryCurrentConnection);
        _onlineMenu.MenuItems.Add(MenuItemViewModel.Separator);
        _onlineMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Diagnostic Start", LanguageId = 104001, Command = DiagStartCommand });
        _onlineMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Diagnostic Stop", LanguageId = 104002, Command = DiagStopCommand });
        _onlineMenu.MenuItems.Add(MenuItemViewModel.Separator);
        _onlineMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Line-Crossed-Analyzer", LanguageId = 57, Command = ShowLineCrossedAnalyzerCommand });
        _onlineMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Diagnosis Statistic", LanguageId = 74, Command = ShowDiagStatisticCommand });
        _onlineMenu.MenuItems.Add(MenuItemViewModel.Separator);
        _onlineMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Clear Error Counters", LanguageId = 52, Command = ClearErrorCountersCommand });
        _onlineMenu.MenuItems.Add(MenuItemViewModel.Separator);
        _onlineMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Self Test Scan", LanguageId = 269, Command = SelfTestScanCommand });
        _onlineMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "Rescue Scan", LanguageId = 268, Command = RescueScanCommand });

        menuItems.Add(_onlineMenu);

        _helpMenu = new MenuItemViewModel() { FallbackText = "Help", LanguageId = 40 };
        _helpMenu.MenuItems.Add(new MenuItemViewModel() { FallbackText = "About EC-Engineer", LanguageId = 41, Command = ShowAboutDlgCommand });
        Menu.MenuItems.Add(_helpMenu);

        Menu.MenuItems.Add(sDiagExitMenuEntry);
      }
      // Runs for both layouts, after all built-in entries exist, so PluginManager sees the full
      // main menu.
      PluginManager.UpdateMenu(EcViewPlugin.EcViewPluginBase.EMenuType.EMain, Menu);
}
    #endregion

    #region Initialization related functions

    #region Observers for menu update (OnSelectedDeviceNode, OnSelectedSlaveNode, OnSelectedSnapshot, CanSavePropertyChanged)
    /// <summary>
    /// Raises notifications for the snapshot list, the current snapshot and previous/next
    /// availability, so bound controls re-query all four after a snapshot selection.
    /// </summary>
    public void OnSelectedSnapshot()
    {
      OnPropertyChanged("Snapshots");
      OnPropertyChanged("Snapshot");
     
      OnPropertyChanged("CanSelectPrevSnapshot");
      OnPropertyChanged("CanSelectNextSnapshot");
    }

    // NOTE: this method must be called if the attained value of method "TreeVM.DeviceViewModel.CanSave()" has been changed
    public void CanSavePropertyChanged()
    {
      OnPropertyChanged("CanSave");
      OnPropertyChanged("CanSaveAs");
      // A save-state change also re-checks the master and slave totals in the status bar.
      UpdateStatusBar();
    }
    #endregion

    #region Update window handling (UpdateShortInfoWindow, UpdateStatusBar)
    public void UpdateShortInfoWindow()
    {
      // Does nothing while the short-info view model does not exist; otherwise it is refilled from
      // SelectedTreeNode.
      if(_shortInfoWindowViewModel != null)
      {
        _shortInfoWindowViewModel.UpdateViewModel(SelectedTreeNode);
      }
    }

    /// <summary>
    /// Recomputes the master and slave totals and raises NumberOfMasters or NumberOfSlaves only
    /// when that count actually changed.
    /// </summary>
    public void UpdateStatusBar()
    {
      // Update the number of masters in the status bar
      if(TreeViewModelCollection.Count != _numberOfMasters)
      {
        // The master count is the collection's full Count, including any entries that are not
        // DeviceViewModel.
        _numberOfMasters = TreeViewModelCollection.Count;
        OnPropertyChanged("NumberOfMasters");
      }

      // Update the number of slaves in the status bar
      int sNumberOfSlaves = 0;
      // Only DeviceViewModel entries contribute slaves; other entries fail the as-cast and are
      // skipped. Example: two devices with 3 and 5 slaves give 8.
      foreach(EcViewModel.TreeVM.TreeViewSubItemViewModel sTreeVm in TreeViewModelCollection)
      {
        EcViewModel.TreeVM.DeviceViewModel sDeviceVm = sTreeVm as EcViewModel.TreeVM.DeviceViewModel;
        if(sDeviceVm != null)
        {
          sNumberOfSlaves += sDeviceVm.Device.Slaves.Count;
        }
      }
      if(sNumberOfSlaves != _numberOfSlaves)
      {
        _numberOfSlaves = sNumberOfSlaves;
        OnPropertyChanged("NumberOfSlaves");
      }
    }
    #endregion

    #region Workspaces
    // NOTE: this method must be called if another tree item (device or slave) has been selected
    private void UpdateAvailWorkspaces()
    {
      // The list is rebuilt from empty on every call, so workspaces from the previous selection
      // never remain.
      _workspaces.Clear();
      // Stays true for a device selection or when nothing is selected. Only the slave, MDP slot
      // and gateway branches can set it to false, when the owning slave is disabled.
      bool sWorkspacesEnabled = true;
      // Branches are tested in the order device, slave, MDP slot, gateway slave, and the first
      // non-null selection wins. If none is set, _workspaces stays empty and
      // PluginManager.UpdateWorkspaces is not called.
      if(SelectedDeviceTreeNode != null)
      {
        // For a device, built-in workspaces are added only for config mode under SET and diagnose
        // mode otherwise. In the other combinations only PluginManager can contribute entries.
        if(ViewModelSettings.BootMode == BootMode.SET)
        {
          if(_currOpMode == OperationMode.EConfig)
          {
            UpdateAvailWorkspacesForMasterAndCfg();
          }
        }
        else
        {
          if(_currOpMode == OperationMode.EDiagnose)
          {
            UpdateAvailWorkspacesForMasterAndDiag();
          }
        }

        // PluginManager receives the already filled list together with node type, config flag and
        // expert flag.
        PluginManager.UpdateWorkspaces(_workspaces, EcViewPlugin.EcViewPluginBase.ENodeType.EMaster, _currOpMode == OperationMode.EConfig, _expertModeOn);
      }
      else if(SelectedSlaveTreeNode != null)
      {
        // A disabled slave still gets its workspaces listed, but WorkspacesEnabled ends up false.
        sWorkspacesEnabled = !SelectedSlaveTreeNode.Slave.IsDisabled;

        if(_currOpMode == OperationMode.EConfig)
        {
          UpdateAvailWorkspacesForSlaveAndCfg();
        }
        else
        {
          UpdateAvailWorkspacesForSlaveAndDiag();
        }

        PluginManager.UpdateWorkspaces(_workspaces, EcViewPlugin.EcViewPluginBase.ENodeType.ESlave, _currOpMode == OperationMode.EConfig, _expertModeOn);
      }
      else if(SelectedMdpSlotTreeNode != null) // for MDP slots
      {
        // For an MDP slot, the disabled state comes from the parent slave. The properties
        // workspace is config-only and the variables-info workspace is diagnose-only.
        sWorkspacesEnabled = !SelectedMdpSlotTreeNode.ParentVm.Slave.IsDisabled;

        if(_currOpMode == OperationMode.EConfig)
        {
          _workspaces.Add(_workspaceSlaveMdpSlotProperties);
        }
        if (_currOpMode == OperationMode.EDiagnose)
        {
          _workspaces.Add(_workspaceSlaveMdpVariablesInfo);
        }
        ((EcViewModel.ItemVM.CoeOdViewModel)SelectedMdpSlotTreeNode.ViewModels["CoeOd"]).Online = (_currOpMode == OperationMode.EDiagnose);
        // The CoE OD workspace is added in both modes. Its view model's Online flag has just been
        // set to true only in diagnose mode, so the switch happens before the workspace is
        // offered.
        _workspaces.Add(_workspaceSlaveMdpCoeOd);

        PluginManager.UpdateWorkspaces(_workspaces, EcViewPlugin.EcViewPluginBase.ENodeType.ESlot, _currOpMode == OperationMode.EConfig, _expertModeOn);
      }
      else if(SelectedGatewaySlaveTreeNode != null) // for gateway slaves
      {
        sWorkspacesEnabled = !SelectedGatewaySlaveTreeNode.GatewayVm.Slave.IsDisabled;
        // Gateway slaves get built-in workspaces only in config mode, and only for gateway
        // features the device reports as supported. In diagnose mode the list holds only what
        // PluginManager adds.
        SeldaLor.EcGatewaySlave sGatewaySlave = SelectedGatewaySlaveTreeNode.GatewaySlave;

        if (_currOpMode == OperationMode.EConfig && sGatewaySlave.GatewayIsSupported(EcEniEngine.EcEniGatewayDevice.EGatewayFeature.EGatewayProperties))
        {
          _workspaces.Add(_workspaceSlaveGatewaySlaveProperties);
        }
        if (_currOpMode == OperationMode.EConfig && sGatewaySlave.GatewayIsSupported(EcEniEngine.EcEniGatewayDevice.EGatewayFeature.EGatewaySlavePdoMapping))
        {
          _workspaces.Add(_workspaceSlaveGatewaySlavePdoMapping);
        }

        PluginManager.UpdateWorkspaces(_workspaces, EcViewPlugin.EcViewPluginBase.ENodeType.EGateway, (_currOpMode == OperationMode.EConfig), _expertModeOn);

    }
      // Called for every outcome, including an empty selection, before WorkspacesEnabled is set.
      PluginManager.OnSelectedNodeChanged();

      WorkspacesEnabled = sWorkspacesEnabled;
    }

    /// <summary>
    /// Reads SelectedDeviceTreeNode without a null check; UpdateAvailWorkspaces calls it only after
    /// confirming that node is non-null.
    /// </summary>
    private void UpdateAvailWorkspacesForMasterAndCfg()
    {
      EcViewModel.TreeVM.DeviceViewModel sDeviceVm = SelectedDeviceTreeNode;
      // Simulator units, whether standalone or linked, get no device-properties workspace.
      if(!sDeviceVm.IsStandaloneSimulatorUnit && !sDeviceVm.IsLinkedSimulatorUnit)
      {
        _workspaces.Add(_workspaceDeviceProperties);
      }
      // A master with zero slaves gets at most the device-properties workspace. Process image and
      // all expert workspaces need at least one slave.
      if(sDeviceVm.Device.Slaves.Count > 0)
      {
        _workspaces.Add(_workspaceMasterProcessImage);
       
        //expert mode settings
        if(_expertModeOn)
        {
          _workspaces.Add(_workspaceMasterGeneral);
          // Exactly one slave-to-slave copy variant is added. The in-cycle variant is chosen only
          // when the engine default enables it and inspector mode is off.
          if(EcEniEngine.EcEniEngineDefaults.EnableS2SInCycle && !ViewModelSettings.UseEcInspectorMode)
          {
            _workspaces.Add(_workspaceMasterSlaveToSlaveCopyWithInCycle);
          }
          else
          {
            _workspaces.Add(_workspaceMasterSlaveToSlaveCopy);
          }

          // The DC workspace needs both a non-null Emi and a visible DcGrp; a null Emi
          // short-circuits before DcGrp is read.
          if (sDeviceVm.Emi != null && sDeviceVm.Emi.DcGrp.Visible)
          {
            _workspaces.Add(_workspaceMasterDc);
          }
          _workspaces.Add(_workspaceMasterCyclicTasks);
        }
      }
    }

    /// <summary>
    /// Like the config helper, it reads the selected device without a null check.
    /// </summary>
    private void UpdateAvailWorkspacesForMasterAndDiag()
    {
      EcViewModel.TreeVM.DeviceViewModel sDeviceVm = SelectedDeviceTreeNode;
      // In mailbox gateway mode a master gets only the general diagnosis and the slave CoE
      // diagnosis workspaces; the full set below applies otherwise.
      if(sDeviceVm.IsMailboxGatewayMode)
      {
        _workspaces.Add(_workspaceMasterDiagGeneral);
        _workspaces.Add(_workspaceSlaveDiagCoe);
      }
      else
      {
        _workspaces.Add(_workspaceMasterDiagGeneral);
        _workspaces.Add(_workspaceMasterProcessImage);
        _workspaces.Add(_workspaceMasterWatchlist);
        _workspaces.Add(_workspaceMasterPerformance);

        ((EcViewModel.ItemVM.CoeOdViewModel)sDeviceVm.ViewModels["CoeOd"]).Online = true;
        // The master's CoE OD view model was switched online on the line before, just ahead of
        // adding its workspace.
        _workspaces.Add(_workspaceMasterCoeOd);
        _workspaces.Add(_workspaceMasterDiagHistory);
      }
    }

    /// <summary>
    /// Unlike the master helpers, this one tolerates a missing selection or slave and then adds
    /// nothing.
    /// </summary>
    private void UpdateAvailWorkspacesForSlaveAndCfg()
    {
      if(SelectedSlaveTreeNode == null || SelectedSlaveTreeNode.Slave == null)
        return;

      SeldaLor.EcSlave sSlave = SelectedSlaveTreeNode.Slave;

      _workspaces.Add(_workspaceSlaveInfo);

      // MDP support starts from the ENI slave feature, and the first matching exclusion below
      // vetoes it. Net effect: MDP appears only for an EMdp slave that is neither an imported
      // safety slave nor SCI, and whose gateway exists and is not both activated and enumerating.
      bool sEnableSupportMdp = sSlave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.EMdp);

      if (sSlave.IsImportedSafetySlave) // do not add MDP for imported safety slave
      {
        sEnableSupportMdp = false;
      }
      else if (sSlave.IsSci) // do not add MDP for SCI devices
      {
        sEnableSupportMdp = false;
      }
      else if (sSlave.Gateway == null ||
              (sSlave.Gateway.GatewayIsActivated() && sSlave.Gateway.GatewayIsSupported(EcEniEngine.EcEniGatewayDevice.EGatewayFeature.EGatewaySlaveEnumeration))) // do not add MDP without gateway or for scanned gateway slaves
      {
        sEnableSupportMdp = false;
      }

      if(sEnableSupportMdp)
      {
        _workspaces.Add(_workspaceSlaveMdp);
      }

      // With zero sync managers no PDO workspace appears. Expert mode adds the combined
      // PDO/FMMU/SM workspace regardless of PDO count; simple mode needs at least one input or
      // output PDO for the mapping workspace.
      if(sSlave.PdosData.SyncManagers.Count > 0)
      {
        if (_expertModeOn)
        {
          _workspaces.Add(_workspaceSlavePdoAndFmmuSm);
        }
        else if (sSlave.PdosData.InputPdos.Count > 0 || sSlave.PdosData.OutputPdos.Count > 0)
        {
          _workspaces.Add(_workspaceSlavePdoMapping);
        }
      }

      // Only a slave that EcDeviceCfgGroups reports as head of its group gets _workspaceSlaveHc.
      if(SeldaLor.EcDeviceCfgGroups.IsHeadOfGroup(sSlave))
      {
        _workspaces.Add(_workspaceSlaveHc);
      }

      bool sSubdevEthernetSupported = false;

      // The EoE workspace needs both a non-null, non-zero registry value and the EEoe ENI feature.
      int? sSubEth = RegistryAccessor.GetEnableSubDeviceEthernet();
      if(sSubEth != null && sSubEth != 0 && sSlave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.EEoe))
      {
        _workspaces.Add(_workspaceSlaveEoe);
        // This flag makes expert mode offer CoE init commands even for a slave without the ECoe
        // feature.
        sSubdevEthernetSupported = true;
      }

      // Only slaves with E-Bus output ports whose configured EbusCurrent is negative get this
      // workspace; zero or positive values skip it.
      if (sSlave.HasEbusOutputPorts && sSlave.EniSlave.SettingsData.Settings.EbusCurrent < 0)
      {
        _workspaces.Add(_workspaceSlaveEbusCurrent);
      }

      // All expert workspaces are skipped for slaves whose settings mark them Invisible.
      if(_expertModeOn && !sSlave.SettingsData.Settings.Invisible)
      {
        _workspaces.Add(_workspaceSlaveExpertGeneral);
        if(sSlave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.EDc))
        {
          _workspaces.Add(_workspaceSlaveDc);
        }
        if(sSlave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoe) || sSubdevEthernetSupported)
        {
          _workspaces.Add(_workspaceSlaveCoEInitCmds);
        }
        if(sSlave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoeOfflineOd))
        {
          ((EcViewModel.ItemVM.CoeOdViewModel)SelectedSlaveTreeNode.ViewModels["CoeOd"]).Online = false;
          // The CoE OD view model was set offline on the line before, the opposite of the diagnose
          // helpers, which set it online.
          _workspaces.Add(_workspaceSlaveCoeOd);
        }
        if(sSlave.PdosData.SyncManagers.Count > 0)
        {
          _workspaces.Add(_workspaceSlaveCyclicTasks);
        }
      }
    }

    /// <summary>
    /// Four exclusive layouts apply: mailbox gateway mode, monitor RAS mode, inspector mode and the
    /// default; the first matching condition wins.
    /// </summary>
    private void UpdateAvailWorkspacesForSlaveAndDiag()
    {
      EcViewModel.TreeVM.SlaveViewModel sSlaveVm = SelectedSlaveTreeNode;
      if(sSlaveVm == null)
        return;

      // Mailbox gateway mode omits the variables-info and ESC register workspaces. The CoE
      // diagnosis workspace needs the ECoe ENI feature.
      if(sSlaveVm.DeviceVm.IsMailboxGatewayMode)
      {
        _workspaces.Add(_workspaceSlaveDiagGeneral);
        _workspaces.Add(_workspaceSlaveDiagEx);

        // apply COE-OD only if CoE is supported
        if (sSlaveVm.Slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoe))
        {
          _workspaces.Add(_workspaceSlaveDiagCoe);
        }
      }
      else if(sSlaveVm.DeviceVm.IsMonitorRasMode)
      {
        // Monitor RAS mode adds a fixed set of four workspaces and never offers a CoE workspace.
        _workspaces.Add(_workspaceSlaveDiagGeneral);
        _workspaces.Add(_workspaceVariablesInfo);
        _workspaces.Add(_workspaceSlaveDiagEscReg);
        _workspaces.Add(_workspaceSlaveDiagEx);
      }
      else if(ViewModelSettings.UseEcInspectorMode)
      {
        // Inspector mode offers the ESC register and extended workspaces without expert mode. Any
        // CoE workspace needs the ECoeOnlineOd slave feature.
        _workspaces.Add(_workspaceSlaveDiagGeneral);
        _workspaces.Add(_workspaceVariablesInfo);
        _workspaces.Add(_workspaceSlaveDiagEscReg);
        _workspaces.Add(_workspaceSlaveDiagEx);

        // apply COE-OD only if slave supports COE
        if(sSlaveVm.Slave.IsSupported(SeldaLor.EcSlave.EFeature.ECoeOnlineOd))
        {
          ((EcViewModel.ItemVM.CoeOdViewModel)SelectedSlaveTreeNode.ViewModels["CoeOd"]).Online = true;
          // The mixed variant needs both ECoe and ECoeOfflineOd from the ENI slave; with either
          // one missing, the plain CoE diagnosis workspace is used.
          if(sSlaveVm.Slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoe) &&
             sSlaveVm.Slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoeOfflineOd))
          {
            _workspaces.Add(_workspaceSlaveDiagCoeAndMixed);
          }
          else
          {
            _workspaces.Add(_workspaceSlaveDiagCoe);
          }
        }
      }
      else
      {
        // In the default layout, general and variables info are always added. ESC register,
        // combined EEPROM and extended workspaces are added only in expert mode.
        _workspaces.Add(_workspaceSlaveDiagGeneral);
        _workspaces.Add(_workspaceVariablesInfo);
        
        if (_expertModeOn)
        {
          _workspaces.Add(_workspaceSlaveDiagEscReg);
          _workspaces.Add(_workspaceSlaveDiagEepromCombined);
          _workspaces.Add(_workspaceSlaveDiagEx);
        }

        // apply COE-OD only if slave supports COE
        if (sSlaveVm.Slave.IsSupported(SeldaLor.EcSlave.EFeature.ECoeOnlineOd))
        {
          ((EcViewModel.ItemVM.CoeOdViewModel)SelectedSlaveTreeNode.ViewModels["CoeOd"]).Online = true;
          // True only when the ENI slave has both ECoe and ECoeOfflineOd; this value selects the
          // mixed variants below.
          bool sDeviceSupportsCoE_CoEMixedAndSdoInfo = sSlaveVm.Slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoe) && sSlaveVm.Slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoeOfflineOd);
          
          if (_expertModeOn)
          {
            // The two SDO info flags act as a cached result. If neither is set yet, exactly one is
            // set below, and later calls skip this determination.
            bool sDeviceIsSupportingEITHER_SdoInfoOrMixedOd = sSlaveVm.Slave.IsSupported(SeldaLor.EcSlave.EFeature.ECoeSdoInfoOnlineSupported) || sSlaveVm.Slave.IsSupported(SeldaLor.EcSlave.EFeature.ECoeSdoInfoOnlineNotSupported);
            if (!sDeviceIsSupportingEITHER_SdoInfoOrMixedOd)
            {
              // With the ECoe ENI feature, the ECoeSdoInfo ENI feature decides. Without it, the
              // slave's own IsSdoInfoSupported result decides.
              if (sSlaveVm.Slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoe))
              {
                if (sSlaveVm.Slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoeSdoInfo))
                {
                  sSlaveVm.Slave.SetSupported(SeldaLor.EcSlave.EFeature.ECoeSdoInfoOnlineSupported);
                }
                else
                {
                  sSlaveVm.Slave.SetSupported(SeldaLor.EcSlave.EFeature.ECoeSdoInfoOnlineNotSupported);
                }
              }
              else if (sSlaveVm.Slave.IsSdoInfoSupported())
              {
                sSlaveVm.Slave.SetSupported(SeldaLor.EcSlave.EFeature.ECoeSdoInfoOnlineSupported);
              }
              else
              {
                sSlaveVm.Slave.SetSupported(SeldaLor.EcSlave.EFeature.ECoeSdoInfoOnlineNotSupported);
              }
            }
        
            // Example choices: SDO info supported and mixed true gives CoeAll; supported and mixed
            // false gives CoeAndSdoInfo; not supported and mixed true gives CoeAndMixed; neither
            // gives plain Coe.
            if (sSlaveVm.Slave.IsSupported(SeldaLor.EcSlave.EFeature.ECoeSdoInfoOnlineSupported) && sDeviceSupportsCoE_CoEMixedAndSdoInfo) // SdoInfoOd + CoeOd + MixedOd
            {
              _workspaces.Add(_workspaceSlaveDiagCoeAll);
            }
            else if (sSlaveVm.Slave.IsSupported(SeldaLor.EcSlave.EFeature.ECoeSdoInfoOnlineSupported) && !sDeviceSupportsCoE_CoEMixedAndSdoInfo)
            {
              _workspaces.Add(_workspaceSlaveDiagCoeAndSdoInfo);
            }
            else if (!sSlaveVm.Slave.IsSupported(SeldaLor.EcSlave.EFeature.ECoeSdoInfoOnlineSupported) && sDeviceSupportsCoE_CoEMixedAndSdoInfo)
            {
              _workspaces.Add(_workspaceSlaveDiagCoeAndMixed);
            }
            else // CoeOd only
            {
              _workspaces.Add(_workspaceSlaveDiagCoe);
            }
          }
          else
          { // do not add COE-OD workspaces in simple mode if not supported
            // In simple mode a CoE workspace appears only when both ENI features hold. It is then
            // _workspaceSlaveCoeOd, not one of the diagnosis variants.
            if(sDeviceSupportsCoE_CoEMixedAndSdoInfo)
            {
              _workspaces.Add(_workspaceSlaveCoeOd);
            }
          }
        }

              // Only the default layout can offer diagnosis history. It needs a non-null, non-zero
              // registry value plus the ECoeDiagHistory ENI feature.
              int? sSubDevDiagHistory = RegistryAccessor.GetEnableSubDeviceDiagHistory();
        if(sSubDevDiagHistory != null && sSubDevDiagHistory != 0 && sSlaveVm.Slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ECoeDiagHistory))
        {
          _workspaces.Add(_workspaceSlaveDiagHistory);
        }
      }
    }
    #endregion

    // NOTE: is called recursively inside this class only
    private void NotifyTreeVm(EcViewModel.TreeVM.TreeViewSubItemViewModel treeVm, OperationMode mode)
    {
      // Each node is notified before its children, so the walk is a depth-first pre-order over the
      // whole subtree.
      treeVm.OnOperationModeSwitch(mode);
      foreach(var sChild in treeVm.Children)
      {
        NotifyTreeVm(sChild, mode);
      }
    }
    #endregion

    #region Timer callback (UpdateOnTimer)
    /// <summary>
    /// Each tick pumps the device schedulers, and two counters derive slower update rates from the
    /// same timer.
    /// </summary>
    private void UpdateOnTimer(object sender, EventArgs e)
    {
      // NOTE: we are in the UI thread in this case!!!
      // NOTE: Use a copy of this enumerable. Otherwise, when new scans are started TreeViewModelCollection is
      // updated (populated) in the main thread while this iteration may still be in progress. Af a result we can get
      // "Collection was modified; enumeration operation may not execute" exception here.
      var sDevicesCopy = TreeViewModelCollection.ToArray();
      for (int sDevIdx = 0; sDevIdx < sDevicesCopy.Length; sDevIdx++)
      {
        // Non-device entries in the copy are skipped. Each device's scheduler then runs its
        // GUI-side processing on this UI thread.
        var sDeviceVm = sDevicesCopy[sDevIdx] as EcViewModel.TreeVM.DeviceViewModel;
        if (sDeviceVm != null)
        {
          sDeviceVm.Scheduler.ProcessWithGuiAccess();
        }
      }

      // The comparison uses the value before the increment. After a reset to 0, the slower update
      // therefore fires on the 11th tick (values 0 to 10), and the slowest update fires on the
      // 21st.
      if (_timerCounterHalfSecond++ >= 10)
      {
        UpdateOnTimerSlower();
        _timerCounterHalfSecond = 0;
      }

      if (_timerCounterSecond++ >= 20)
      {
        UpdateOnTimerSlowest();
        _timerCounterSecond = 0;
      }
    }

    /// <summary>
    /// Refreshes both message windows. Pcap percentage and processed cycles are read only in pcap
    /// play mode.
    /// </summary>
    private void UpdateOnTimerSlower()
    {
      MessageWindowViewModel.Update();
      CoeMessageWindowViewModel.Update();
      if (IsPcapFilePlayMode)
      {
        PercentPcap = GetPercentPcap();
        CyclesProcessed = GetCyclesProcessed();
      }
    }

    /// <summary>
    /// Outside diagnose mode both icons show the config icon. In diagnose mode they reflect the
    /// selected device's health.
    /// </summary>
    private void UpdateOnTimerSlowest()
    {
      if (_currOpMode == OperationMode.EDiagnose)
      {
        // If no device can be resolved from the selection, both icons and NextAutoSaveSnapshot
        // keep their previous values.
        EcViewModel.TreeVM.DeviceViewModel sSelectedDeviceVm = SelectedDeviceTreeNodeRecursive;
        if (sSelectedDeviceVm == null)
        {
          return;
        }
        // Capture-file mode shows a steady pair: both OK when the link is up and the last process
        // data update succeeded, both warn otherwise. Communication timeout is not checked here.
        if (sSelectedDeviceVm.IsCaptureFileMode)
        {
          if (sSelectedDeviceVm.Device != null &&
              sSelectedDeviceVm.Device.IsLinkConnected &&
              sSelectedDeviceVm.Device.LastProcessDataUpdateWasSuccessful)
          {
            CurrentStatusIconLeft = ViewModelSettings.StatusIconDiagOk;
            CurrentStatusIconRight = ViewModelSettings.StatusIconDiagOk;
          }
          else
          {
            CurrentStatusIconLeft = ViewModelSettings.StatusIconDiagWarn;
            CurrentStatusIconRight = ViewModelSettings.StatusIconDiagWarn;
          }
        }
        else
        {
          // Live mode additionally requires that no communication timeout is flagged.
          if (sSelectedDeviceVm.Device != null &&
              sSelectedDeviceVm.Device.IsLinkConnected &&
              sSelectedDeviceVm.Device.LastProcessDataUpdateWasSuccessful &&
              !sSelectedDeviceVm.Device.CommunicationTimeout)
          {
            // While healthy, the icons swap on each slowest tick. For example, left OK and right
            // warn becomes left warn and right OK on the next tick.
            if (CurrentStatusIconLeft == ViewModelSettings.StatusIconDiagOk)
            {
              CurrentStatusIconLeft = ViewModelSettings.StatusIconDiagWarn;
              CurrentStatusIconRight = ViewModelSettings.StatusIconDiagOk;
            }
            else
            {
              CurrentStatusIconLeft = ViewModelSettings.StatusIconDiagOk;
              CurrentStatusIconRight = ViewModelSettings.StatusIconDiagWarn;
            }
          }
          else
          {
            CurrentStatusIconLeft = ViewModelSettings.StatusIconDiagWarn;
            CurrentStatusIconRight = ViewModelSettings.StatusIconDiagWarn;
          }
          // Copied only in live diagnose mode, not in capture-file mode.
          NextAutoSaveSnapshot = sSelectedDeviceVm.NextAutoSaveSnapshot;
        }
      }
      else
      {
        CurrentStatusIconLeft = ViewModelSettings.StatusIconConfig;
        CurrentStatusIconRight = ViewModelSettings.StatusIconConfig;
      }
    }
    #endregion

    #region Operation mode
    /// <summary>
    /// Returns true when the mode is already active or the switch succeeded, and false when
    /// SwitchFromConfigToDiag refuses. CurrOpMode is notified in all three cases.
    /// </summary>
    public bool SetMode(OperationMode mode)
    {
      if(_currOpMode == mode)
      {
        OnPropertyChanged("CurrOpMode");
        return true;
      }

      // Runs before the switch attempt, so the first workspace is activated even when the switch
      // fails.
      ActivateFirstWorkspace();
      // The selected node is remembered by name and restored by name afterwards; the name is null
      // when nothing is selected.
      string sSelectedNodeName = (SelectedTreeNode != null) ? SelectedTreeNode.GetTreeItemName() : null;
      // On failure _currOpMode stays unchanged, and the former selection is restored before
      // returning false.
      if(!SwitchFromConfigToDiag(mode))
      {
        OnPropertyChanged("CurrOpMode");
        SelectNodeOrFirstDevice(sSelectedNodeName);
        return false;
      }

      // The mode is committed before the refresh steps below, which read _currOpMode.
      _currOpMode = mode;
      OnPropertyChanged("CurrOpMode");
      // The foreach casts each entry to DeviceViewModel, so every entry in TreeViewModelCollection
      // must be one here.
      foreach(EcViewModel.TreeVM.DeviceViewModel sDeviceVm in TreeViewModelCollection)
      {
        sDeviceVm.UpdateChildrenState();
      }
      // Workspaces are rebuilt for the new mode first. Then the IoDevicesVm subtree is notified
      // and the topology, connection menu and menu are refreshed.
      UpdateAvailWorkspaces();
      NotifyTreeVm(IoDevicesVm, _currOpMode);
      OnPropertyChanged("CurrentOperationMode");
      UpdateTopologyView(null, true);
      UpdateConnectionMenu();
      Menu.Update("");
      // Selection is restored last, after the tree and workspaces already reflect the new mode.
      SelectNodeOrFirstDevice(sSelectedNodeName);
      return true;
    }
    #endregion
 }
  #endregion
}
