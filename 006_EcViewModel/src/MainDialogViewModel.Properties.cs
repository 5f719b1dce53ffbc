/*
 * Exposes the derived Can... state that the main dialog's commands and menu items bind to, plus
 * the actions those flags gate. Most actions go to the selected device view model
 * (SelectedDeviceTreeNodeRecursive), or to the first device in TreeViewModelCollection whose
 * CurrentMode is pcap-file or local mode, and then stop at that device. Setters raise
 * PropertyChanged for dependent names as well, so bound text such as PcapButtonText and
 * CyclesProcessedDisplay refreshes together with its source value. The connection flow shows the
 * connection options dialog, copies the choices into the first device's General page view model,
 * then connects locally. Nested translator classes map engine message codes to language text ids,
 * and fall back to a default value or default translator when a code has no id.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using EcEniEngine;
using EcViewModel.ItemVM;
using EcViewModel.TreeVM;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using SeldaLor;
using static SeldaLor.EcAppInstance;
using static SeldaLor.EcDeviceDiagDiagnostic;
using static SeldaLor.EcDeviceDiagStatistic;
using static SeldaLor.EcErrorStates;
using static SeldaLor.EcExportHtml;
using static SeldaLor.EcTree;
using EcResources.Language;
using EcViewResources;
using EcViewPlugin;

namespace EcViewModel
{
    public partial class MainDialogViewModel : ViewModelBase, IErrorHandler, INotifier
    {
        #region Property

        #region Derived

        #region HardwareDiagnosticsMenu
        /// <summary>
        /// Reading this getter has a side effect. It copies the selected device's
        /// hardware-diagnostics check state onto the main dialog's own menu item before returning,
        /// so the main menu check mark follows whichever device is selected each time a binding
        /// re-reads the property.
        /// </summary>
        public bool CanEnableHardwareDiagnostics
        {
            get
            {
                // Takes a local copy of the selected node so the null check and the menu copy use
                // the same instance.
                DeviceViewModel dvm = SelectedDeviceTreeNodeRecursive;
                if (dvm != null && dvm.DiagHardwareDiagnosticsMenu != null)
                {
                    // The copy happens only when the device has its own menu item. Otherwise the
                    // main item keeps whatever check state it had before, for example from a
                    // previously selected device.
                    _diagHardwareDiagnosticsMenu.IsChecked = dvm.DiagHardwareDiagnosticsMenu.IsChecked;
                }
                // Both the selection and the device's own flag must allow it. With no selection
                // the result is false, and the menu check state is left untouched.
                return (SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanEnableHardwareDiagnostics);
            }
        }

        /// <summary>
        /// Acts only when the same conditions as CanEnableHardwareDiagnostics hold. The change
        /// notification afterwards makes bindings re-read that getter, which also re-syncs the menu
        /// item's check state with the device.
        /// </summary>
        void EnableHardwareDiagnostics()
        {
            DeviceViewModel dvm = SelectedDeviceTreeNodeRecursive;
            if ((dvm != null) && (dvm.CanEnableHardwareDiagnostics))
            {
                dvm.EnableHardwareDiagnostics();
                OnPropertyChanged("CanEnableHardwareDiagnostics");
            }
        }
        #endregion

        #region AutoSaveSnapshot
        // Object exists
        public bool CanSaveSnapshot
        {
            // False when nothing is selected. Otherwise the selected device decides whether a
            // snapshot can be saved.
            get { return SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanSaveSnapshot; }
        }

        /// <summary>
        /// Same pattern as CanSaveSnapshot, but for pcap capture. SavePcap re-checks this before
        /// acting.
        /// </summary>
        public bool CanSavePcap
        {
            get { return SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanSavePcap; }
        }

        /// <summary>
        /// Re-checks the guard so that a direct call without a selection, or while the device
        /// refuses, does nothing instead of failing.
        /// </summary>
        void SaveSnapshot()
        {
            if(SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanSaveSnapshot)
            {
                SelectedDeviceTreeNodeRecursive.SaveSnapshot();
            }
        }

        /// <summary>
        /// Acts as a toggle driven by IsRecording. While recording, it asks the device to save the
        /// pcap, and a false return clears IsRecording so the UI drops back to the not-recording
        /// state. While not recording, it stops the capture instead.
        /// </summary>
        void SavePcap()
        {
            if(SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanSavePcap)
            {
                if(IsRecording)
                {
                    // A failed save turns recording off here. The IsRecording setter then also
                    // refreshes the button text.
                    if(!SelectedDeviceTreeNodeRecursive.SavePcap())
                    {
                        IsRecording = false;
                    }
                }
                else
                {
                    SelectedDeviceTreeNodeRecursive.StopPcap();
                }
            }
            // Raised on every call, even when the guard skipped all work, so the pcap button label
            // is always re-read after a click.
            OnPropertyChanged("PcapButtonText");
        }

        /// <summary>
        /// Requires the job task to be stopped, and a selected device that is not in capture-file
        /// mode. While the job task runs the result is false regardless of the selection.
        /// </summary>
        public bool CanSaveBacktrace
        {
            get
            {
                if (!IsJobTaskStopped)
                {
                    return false;
                }
                return SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.IsNotCaptureFileMode;
            }
        }

        /// <summary>
        /// Checks only for a selection before delegating. The other conditions in CanSaveBacktrace
        /// come from whatever command uses that flag.
        /// </summary>
        void SaveBacktrace()
        {
            if (SelectedDeviceTreeNodeRecursive != null)
            {
                SelectedDeviceTreeNodeRecursive.SaveBacktrace();
            }
        }

        /// <summary>
        /// The equality check keeps repeated assignments of the same value from raising
        /// notifications. PcapButtonText is raised together with IsRecording because the button
        /// label depends on the recording state.
        /// </summary>
        public bool IsRecording
        {
            get { return _isRecording; }
            set 
            {
                if (_isRecording != value)
                {
                    _isRecording = value;
                    OnPropertyChanged("IsRecording");
                    OnPropertyChanged("PcapButtonText");
                }

            }
        }
        #endregion

        #region AutoSaveSnapshot
        // Object exists
        public bool CanAutoSaveSnapshot
        {
            // False without a selection. Otherwise the selected device decides whether auto-save
            // of snapshots can be toggled.
            get { return SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanAutoSaveSnapshot; }
        }

        /// <summary>
        /// Delegates to the selected device when allowed. It then raises three dependent names,
        /// because toggling auto-save changes whether a manual save is allowed, the capture-file
        /// recording mode flag and the next auto-save value shown in the UI.
        /// </summary>
        void AutoSaveSnapshot()
        {
            DeviceViewModel dvm = SelectedDeviceTreeNodeRecursive;
            if ((dvm != null) && (dvm.CanAutoSaveSnapshot))
            {
                dvm.AutoSaveSnapshot();
                OnPropertyChanged("CanSaveSnapshot");
                OnPropertyChanged("IsAutoCaptureFileRecMode");
                OnPropertyChanged("NextAutoSaveSnapshot");
            }
        }
        #endregion      
        
        #region SelectSnapshot
        // Object exists
        public bool CanSelectSnapshot
        {
            // Returns false in every case, so any command gated by this flag stays disabled.
            get { return false; }
        }

        void SelectSnapshot()
        {
        }
        #endregion

        #region SelectSnapshot
        // Object exists
        public bool CanSelectPrevSnapshot
        {
            // Allowed only with at least two snapshots and a current Snapshot at index 1 or later.
            // Example: with {"a","b","c"}, Snapshot "b" gives index 1, so true. "a" gives 0, so
            // false. A name not in the list gives -1, so false.
            get
            {
                if (Snapshots == null || Snapshots.Length < 2)
                {
                    return false;
                }
                // Converts the array to a list to use IndexOf, which compares strings by equality.
                // On duplicate names the first occurrence decides the index.
                IList<string> sl = Snapshots.ToList<String>();
                int index = sl.IndexOf(Snapshot);
                if (index < 1)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Re-validates through CanSelectPrevSnapshot first. That guarantees index is at least 1,
        /// so index - 1 is a valid array position.
        /// </summary>
        void SelectPrevSnapshot()
        {
            if (!CanSelectPrevSnapshot)
            {
                return;
            }
            // The index is looked up again rather than taken from the getter. The getter and this
            // lookup both read the current Snapshot and give the same result.
            IList<string> sl = Snapshots.ToList<String>();
            int index = sl.IndexOf(Snapshot);
            Snapshot = Snapshots[index - 1];
        }
        #endregion

        #region SelectSnapshot
        // Object exists
        public bool CanSelectNextSnapshot
        {
            // Allowed only when the current Snapshot is found and is not the last entry. The upper
            // bound is Length - 2. Example: with 3 snapshots, index 1 gives true, index 2 gives
            // false (2 > 1), and not found (-1) gives false.
            get
            {
                if (Snapshots == null || Snapshots.Length < 2)
                {
                    return false;
                }
                IList<string> sl = Snapshots.ToList<String>();
                int index = sl.IndexOf(Snapshot);
                if (index == -1 || index > Snapshots.Length - 2)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Re-validates first, so index + 1 never runs past the end of Snapshots.
        /// </summary>
        void SelectNextSnapshot()
        {
            if(!CanSelectNextSnapshot)
            {
                return;
            }
            IList<string> sl = Snapshots.ToList<String>();
            int index = sl.IndexOf(Snapshot);
            Snapshot = Snapshots[index + 1];
        }
        #endregion

        #region ToggleRadioElement

        /// <summary>
        /// Run is enabled exactly when the job task is stopped. The result is the inverse of
        /// IsJobTaskStopped being false.
        /// </summary>
        public bool CanRun 
        {
            get
            {
                // Job task is stopped, so run is enabled
                if (IsJobTaskStopped)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Pause is disabled while pcap recording is active, and also when the job task is already
        /// stopped. It is enabled only when the job task runs and nothing is recording.
        /// </summary>
        public bool CanPause
        {
            get
            {
                if (IsRecording)
                {
                    return false; 
                }

                if (IsJobTaskStopped)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Only the first device in pcap-file mode receives the request, because the loop breaks
        /// after it. With no such device nothing happens. PcapCounter supplies the cycle count to
        /// run.
        /// </summary>
        void RunPcapCycles()
        {
            foreach (DeviceViewModel dvm in TreeViewModelCollection)
            {
                if (dvm.CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile)
                {
                    dvm.RunPcapCycles(PcapCounter);
                    break;
                }
            }
        }

        /// <summary>
        /// Starts the pcap-file device's job task at the current SpeedFactor. The first argument of
        /// ToggleJobTask is false on the run paths and true on the pause and restart paths.
        /// </summary>
        void RunAutomatic()
        {
            foreach (DeviceViewModel dvm in TreeViewModelCollection)
            {
                if (dvm.CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile)
                {
                    dvm.ToggleJobTask(false, SpeedFactor);
                    break;
                }
            }
        }

        /// <summary>
        /// Forwards the new speed only to the first pcap-file device. Devices in other modes never
        /// see the change.
        /// </summary>
        void ChangeSpeedFactor(double speedfactor)
        {
            foreach (DeviceViewModel dvm in TreeViewModelCollection)
            {
                if (dvm.CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile)
                {
                    dvm.ChangeSpeedFactor(speedfactor);
                    break;
                }
            }
        }

        /// <summary>
        /// Passes the trigger activation state to the first pcap-file device only.
        /// </summary>
        void ToggleActivateTrigger(bool activate)
        {
            foreach (DeviceViewModel dvm in TreeViewModelCollection)
            {
                if (dvm.CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile)
                {
                    dvm.ToggleActivateTrigger(activate);
                    break;
                }
            }
        }

        /// <summary>
        /// Unlike RunAutomatic, this targets a device in local mode and always runs at speed factor
        /// 1.0.
        /// </summary>
        void Run()
        {
            foreach (DeviceViewModel dvm in TreeViewModelCollection)
            {
                if (dvm.CurrentMode == EcDeviceCfgSettings.MasterMode.ELocal)
                {
                    dvm.ToggleJobTask(false, 1.0);
                    break;
                }
            }
        }

        /// <summary>
        /// Pauses the first device in either pcap-file or local mode, whichever comes first in the
        /// tree. A second device in the other mode is left running.
        /// </summary>
        void Pause()
        {
            foreach (DeviceViewModel dvm in TreeViewModelCollection)
            {
                if (dvm.CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile || dvm.CurrentMode == EcDeviceCfgSettings.MasterMode.ELocal)
                {
                    dvm.ToggleJobTask(true, 1.0);
                    break;
                }
            }
        }

        /// <summary>
        /// Pauses the first pcap-file or local device, then switches the dialog to config mode and
        /// back to diagnose mode. The order matters: the mode round trip must follow the pause.
        /// Nothing happens when no device is in either mode, including no mode change.
        /// </summary>
        void Restart()
        {
            foreach (DeviceViewModel dvm in TreeViewModelCollection)
            {
                if (dvm.CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile || dvm.CurrentMode == EcDeviceCfgSettings.MasterMode.ELocal)
                {
                    dvm.ToggleJobTask(true, 1.0);

                    // Leaving and re-entering diagnose mode runs whatever SetMode does on each
                    // transition, which is what turns the pause into a restart.
                    this.SetMode(OperationMode.EConfig);
                    this.SetMode(OperationMode.EDiagnose);

                    break;
                }
            }
        }
        #endregion

        #region PercentPcap / CyclesProcessed

        /// <summary>
        /// Reads progress from the first pcap-file device only. It returns 0 when there is no such
        /// device, which the UI cannot tell apart from a pcap at 0 percent.
        /// </summary>
        int GetPercentPcap()
        {
            foreach (DeviceViewModel dvm in TreeViewModelCollection)
            {
                if (dvm.CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile)
                {
                    return dvm.GetPercentPcap();
                }
            }
            return 0;
        }

        /// <summary>
        /// Same lookup as GetPercentPcap, returning the processed cycle count, or 0 when no device
        /// is in pcap-file mode.
        /// </summary>
        uint GetCyclesProcessed()
        {
            foreach (DeviceViewModel dvm in TreeViewModelCollection)
            {
                if (dvm.CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile)
                {
                    return dvm.GetCyclesProcessed();
                }
            }
            return 0;
        }

        /// <summary>
        /// Raises a notification only when the value actually changes, so polling with an unchanged
        /// percentage causes no UI updates.
        /// </summary>
        public int PercentPcap
        {
            get { return _percentPcap; }
            set
            {
                if (value != _percentPcap)
                {
                    _percentPcap = value;
                    OnPropertyChanged("PercentPcap");
                }
            }
        }

        /// <summary>
        /// Builds the label on each read. For example, CyclesProcessed 42 gives "Cycle: 42". It is
        /// refreshed by the CyclesProcessed setter.
        /// </summary>
        public string CyclesProcessedDisplay
        {
            get { return "Cycle: " + this.CyclesProcessed.ToString();  }
        }

        /// <summary>
        /// Raises CyclesProcessedDisplay as well, because that label is derived from this value and
        /// has no setter of its own.
        /// </summary>
        public uint CyclesProcessed
        {
            get { return _cyclesProcessed; }
            set
            {
                if (value != _cyclesProcessed)
                {
                    _cyclesProcessed = value;
                    OnPropertyChanged("CyclesProcessed");
                    OnPropertyChanged("CyclesProcessedDisplay");
                }
            }
        }

        #endregion

        #region ExportProcessVariables
        /// <summary>
        /// The checks run in a fixed order. Disposing, multi-selection, no selection and
        /// mailbox-gateway mode each disable the export; only a single selected device outside
        /// gateway mode while not disposing passes.
        /// </summary>
        public bool CanExportProcessVariables
        {
            get
            {
                if (IsDisposing)
                {
                    return false;
                }

                if (IsMultiSelection)
                {
                    return false;
                }

                if (SelectedDeviceTreeNodeRecursive == null)
                {
                    return false;
                }

                if (SelectedDeviceTreeNodeRecursive.IsMailboxGatewayMode)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Both parameters default to null and are passed through unchanged. Without a selection
        /// the call returns silently.
        /// </summary>
        public void ExportProcessVariables(String fileName = null, String formatName = null)
        {
            if(SelectedDeviceTreeNodeRecursive == null)
            {
                return;
            }
            ExportProcessVariables(SelectedDeviceTreeNodeRecursive, fileName, formatName);
        }

        /// <summary>
        /// Expects the device's "Variables" entry to be a VariablesViewModel. The direct cast
        /// throws InvalidCastException for any other non-null type. The page is activated first, as
        /// when it is shown, and the export runs only when its CanExport allows.
        /// </summary>
        public void ExportProcessVariables(DeviceViewModel dvm, String fileName, String formatName)
        {
            VariablesViewModel vars = (VariablesViewModel)dvm.ViewModels["Variables"];
            vars.OnActivation();
            if (vars.CanExport)
            {
                vars.Export(fileName, formatName);
            }
        }
        #endregion

        #region Refresh
        /// <summary>
        /// Returns true in every case, so refresh is always offered.
        /// </summary>
        public bool CanRefreshView
        {
            get { return true; }
        }

        /// <summary>
        /// The work depends on the mode. Config mode forces a full refresh, refreshes the active
        /// view and reselects the first device. Diagnose mode only refreshes the active view. In
        /// every mode the first device's General page recalculates its value afterwards.
        /// </summary>
        public void RefreshView()
        {
            // Config Mode refresh
            if (_currOpMode == OperationMode.EConfig)
            {
                // The forced refresh runs before the active view's own refresh and before the
                // first device is selected, so both work on the refreshed tree.
                ForceRefresh(true);
                if (_activeView != null)
                {
                    _activeView.OnRefresh();
                }

                SelectFirstDevice();
            }
            if (_currOpMode == OperationMode.EDiagnose && _activeView != null)
            {
                // Diag calculation refresh
                _activeView.OnRefresh();
            }

            // The null-conditional call and the as-cast leave viewModel null when there is no
            // device, or when the General page has another type. The recalculation is then
            // skipped.
            CfgMasterGeneralViewModel viewModel = GetFirstDevice()?.ViewModels["General"] as CfgMasterGeneralViewModel;
            if(viewModel != null)
            {
                viewModel.CalcValue();
            }
        }
        #endregion

        #region EConfigOption
        /// <summary>
        /// Param is cast to OperationMode. Only config and diagnose switch the mode. Any other
        /// value falls through the switch and does nothing.
        /// </summary>
        public void ToggleMenuItem(MenuItemViewModel menuItem)
        {
            switch((OperationMode)menuItem.Param)
            {
                case OperationMode.EConfig:
                    SetMode(OperationMode.EConfig);
                    break;
                case OperationMode.EDiagnose:
                    SetMode(OperationMode.EDiagnose);
                    break;
            }
        }

        /// <summary>
        /// Offered only in config mode, and only while the first device's General page is not
        /// locally connected. With no device, or no General page of that type, it is false.
        /// </summary>
        public bool CanShowConnectOption
        {
            get 
            { 
                if(_currOpMode != OperationMode.EConfig)
                {
                    return false;
                }
                CfgMasterGeneralViewModel viewModel = GetFirstDevice()?.ViewModels["General"] as CfgMasterGeneralViewModel;
                if (viewModel == null)
                {
                    return false;
                }
                return !viewModel.IsLocalConnected;
            }
        }

        /// <summary>
        /// Same gating as CanShowConnectOption, but the General page decides through its own
        /// CanLocalConnect flag rather than through the connection state.
        /// </summary>
        public bool CanLocalConnect
        {
            get
            {
                if (_currOpMode != OperationMode.EConfig)
                {
                    return false;
                }
                CfgMasterGeneralViewModel viewModel = GetFirstDevice()?.ViewModels["General"] as CfgMasterGeneralViewModel;
                if (viewModel == null)
                {
                    return false;
                }
                return viewModel.CanLocalConnect;
            }
        }

        /// <summary>
        /// Disabled only while already in diagnose mode. Every other mode enables it.
        /// </summary>
        public bool CanDiagStart
        {
            get
            {
                if (_currOpMode == OperationMode.EDiagnose)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Disabled only in config mode. In any mode other than config and diagnose, both
        /// CanDiagStart and CanDiagStop are true.
        /// </summary>
        public bool CanDiagStop
        {
            get
            {
                if (_currOpMode == OperationMode.EConfig)
                {
                    return false;
                }
                return true;
            }
        }
        #endregion
        
        #endregion

        #endregion

        #region ConnectOption

        /// <summary>
        /// Request connect option
        /// </summary>
        private DialogResultType ShowConnectOption()
        {
            // A first device whose General page is a CfgMasterGeneralViewModel is a precondition
            // here. The lookup is dereferenced without the null handling that the Can... getters
            // use.
            CfgMasterGeneralViewModel pageViewModelConnect
                = GetFirstDevice().ViewModels["General"] as CfgMasterGeneralViewModel;

            // Get the network adapters
            pageViewModelConnect.UpdateNetworkAdapters();

            // The adapter list is refreshed just before this, so the dialog is built over the page
            // view model with the current adapters.
            ConnectionOptionsDialogViewModel dialog
                = new ConnectionOptionsDialogViewModel(pageViewModelConnect);
            // The dialog's result and selections are read only after ShowDialog returns.
            ServiceLocator.Resolve<IDialogService>().ShowDialog(this, dialog);
            // Any result other than OK is returned unchanged, and none of the dialog's selections
            // are copied into the page.
            if(dialog.DialogResult != DialogResultType.OK)
            {
                return dialog.DialogResult;
            }

            // On OK the chosen adapter is always applied. Master state and cycle time are applied
            // only when the application was booted in DIAG mode.
            pageViewModelConnect.SelectedNetworkAdapter = dialog.SelectedNetworkAdapter;
            if (BootMode.DIAG == ViewModelSettings.BootMode)
            {
                pageViewModelConnect.SelectedState = dialog.SelectedMasterState;
                // UInt32.Parse throws on text that is not an unsigned number. For example, "1000"
                // gives 1000, while "-1" throws OverflowException and "abc" throws
                // FormatException.
                pageViewModelConnect.SelectedDiagnosisCycleTime = UInt32.Parse(dialog.SelectedMasterCycleTime);
            }
            return dialog.DialogResult;
        }
        #endregion

        #region DeviceActions
        /// <summary>
        /// Connects the first device locally when the given master mode is requested
        /// </summary>
        /// <param name="masterMode"></param>
        private void SwitchConnection(EcDeviceCfgSettings.MasterMode masterMode)
        {
            // Connection to the network adapter
            if(masterMode == EcDeviceCfgSettings.MasterMode.ELocal)
            {
                (GetFirstDevice().ViewModels["General"] as CfgMasterGeneralViewModel).LocalConnect();
            }
        }

        /// <summary>
        /// Shows the connect options and connects unless cancelled
        /// </summary>
        /// <returns></returns>
        public bool InitializeConnection()
        {
            // Only an explicit Cancel aborts. Any other dialog result, not just OK, goes on to
            // connect, and the method returns true.
            DialogResultType result = ShowConnectOption();
            if (DialogResultType.Cancel == result)
            {
                return false;
            }
            // Always passes local mode, so this call always ends in a local connect on the first
            // device's General page.
            this.SwitchConnection(EcDeviceCfgSettings.MasterMode.ELocal);
            return true;
        }

        /// <summary>
        /// Updates the menu and the check state of the local connection menu item
        /// </summary>
        public void UpdateConnectionMenu()
        {
            // The whole menu is updated before the local-connection item's check state is set.
            Menu.Update("");
            // Update the device menu option "local connection" display

            CfgMasterGeneralViewModel viewModel = GetFirstDevice()?.ViewModels["General"] as CfgMasterGeneralViewModel;
            // With no first device, or no General page of that type, the local-connection item is
            // unchecked and the method returns early.
            if (viewModel == null)
            {
                _localConnectMenu.IsChecked = false;
                return;
            }
            _localConnectMenu.IsChecked = viewModel.IsLocalConnected;
        }
        #endregion
        /// <summary>
        /// Toggle view
        /// </summary>
        /// <param name="menuItem"></param>
        /// <param name="viewModel"></param>
        public void ToggleView(MenuItemViewModel menuItem, ViewModelBase viewModel)
        {
            // Uses Collapsed rather than Hidden, so an unchecked view also gives up its layout
            // space.
            viewModel.Visibility = menuItem.IsChecked ? Visibility.Visible : Visibility.Collapsed;
        }

        #region Private Methods

        /// <summary>
        /// Get MenuItemViewModel by InputGestureText
        /// </summary>
        /// <param name="menu"></param>
        /// <param name="inputGestureText"></param>
        /// <returns></returns>
        private MenuItemViewModel GetMenuByInputGestureText(MenuItemViewModel menu, string inputGestureText)
        {
            // Searches depth-first, checking the node itself before its children, and returns the
            // first match. Nodes with null or empty gesture text never match, so searching for ""
            // always returns null. The comparison is ordinal and case-sensitive, so "Ctrl+S" does
            // not match "CTRL+S".
            if (!string.IsNullOrEmpty(menu.InputGestureText) && menu.InputGestureText.Equals(inputGestureText))
            {
                return menu;
            }

            // Recurses into every child. The first non-null result from a subtree stops the
            // search, so later siblings are not visited.
            foreach (var item in menu.MenuItems)
            {
                MenuItemViewModel menuItem = GetMenuByInputGestureText(item, inputGestureText);
                if (menuItem != null)
                {
                    return menuItem;
                }
            }
            return null;
        }

        #endregion

        public void InitTheme()
        {
            // Loads the theme named by the current theme field through the shared ThemeManager
            // instance.
            ThemeManager.Instance.LoadTheme(_currentTheme);
        }


        #region TreeOpErrCodeTranslator
        /// <summary>
        /// Turns tree-operation error codes into localized text by language text id. Any code not
        /// listed returns the caller's defValue unchanged.
        /// </summary>
        private class TreeOpErrCodeTranslator : SeldaLor.EcTree.ITranslator, EcResources.EcTranslatorManager.ITranslator //lint !e1066
        {
            public string Get(ETreeOpErrCode opErrCode, string defValue)
            {
                if (opErrCode == ETreeOpErrCode.EBuildSubTree)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(5691);
                }
                else if (opErrCode == ETreeOpErrCode.EInvalidSubTree)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(5692);
                }
                else if (opErrCode == ETreeOpErrCode.EInvalidRefSlaveCount)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(5693);
                }
                else if (opErrCode == ETreeOpErrCode.EInvalidConnectionCount)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(5694);
                }
                else if (opErrCode == ETreeOpErrCode.EMissingGroupMembers)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(5695);
                }
                else if (opErrCode == ETreeOpErrCode.ENoCompatiblePortFound)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(5696);
                }
                else if (opErrCode == ETreeOpErrCode.ESlaveConnectedToHcGroup)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(5697);
                }
                else if (opErrCode == ETreeOpErrCode.ESlaveHasCopyLinks)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(5698);
                }

                return defValue;
            }
        }
        #endregion
        #region DeviceDiagDiagnosticTranslator
        private class DeviceDiagDiagnosticTranslator : SeldaLor.EcDeviceDiagDiagnostic.ITranslator, EcResources.EcTranslatorManager.ITranslator //lint !e1066
        {

            /// <summary>
            /// Maps diagnostic error types to language text ids, returning defValue for unlisted
            /// types. EWrnDisturbedConnection and EWrnDisturbedPort give the same text, as do
            /// EErrBadConnection and EErrBadPort.
            /// </summary>
            public string Get(EErrorType errorType, string defValue)
            {
                if (errorType == EErrorType.EInfNoError)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3350);
                }
                else if (errorType == EErrorType.EInfNotAvailable)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3351);
                }
                else if (errorType == EErrorType.EWrnDisturbedConnection)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3352);
                }
                else if (errorType == EErrorType.EWrnLineBreak)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3353);
                }
                else if (errorType == EErrorType.EWrnLinkMissing)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3354);
                }
                else if (errorType == EErrorType.EWrnDisturbedPort)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3352);
                }
                else if (errorType == EErrorType.EWrnMultiple)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3356);
                }
                else if (errorType == EErrorType.EErrBadConnection)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3355);
                }
                else if (errorType == EErrorType.EErrBadPort)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3355);
                }
                else if (errorType == EErrorType.EErrMultiple)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3370);
                }
                else if (errorType == EErrorType.EErrMultipleMixed)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3371);
                }
                return defValue;
            }

            /// <summary>
            /// Second overload of Get, for diagnostic message codes. Each listed code has its own
            /// text id, and unlisted codes return defValue.
            /// </summary>
            public string Get(SeldaLor.EcDeviceDiagDiagnostic.EMsgCode desc, string defValue)
            {
                if (desc == SeldaLor.EcDeviceDiagDiagnostic.EMsgCode.EReferManual)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3360);
                }
                else if (desc == SeldaLor.EcDeviceDiagDiagnostic.EMsgCode.ENoMoreDetails)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3361);
                }
                else if (desc == SeldaLor.EcDeviceDiagDiagnostic.EMsgCode.EDisableSyncManagerWatchdog)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3362);
                }
                else if (desc == SeldaLor.EcDeviceDiagDiagnostic.EMsgCode.EValidateRealtimeSupport)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3363);
                }
                else if (desc == SeldaLor.EcDeviceDiagDiagnostic.EMsgCode.EValidateMdpConfiguration)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3364);
                }
                else if (desc == SeldaLor.EcDeviceDiagDiagnostic.EMsgCode.EValidatePdoConfiguration)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3365);
                }
                else if (desc == SeldaLor.EcDeviceDiagDiagnostic.EMsgCode.ELinkMissing)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3366);
                }
                else if (desc == SeldaLor.EcDeviceDiagDiagnostic.EMsgCode.ELineBreak)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3367);
                }
                else if (desc == SeldaLor.EcDeviceDiagDiagnostic.EMsgCode.EValidatePort)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3368);
                }
                else if (desc == SeldaLor.EcDeviceDiagDiagnostic.EMsgCode.EValidateConnection)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(3369);
                }
                return defValue;
            }
        }
        #endregion
        #region DeviceDiagStatisticTranslator
        /// <summary>
        /// Keeps a default translator as the fallback for codes that have no language text id here.
        /// </summary>
        private class DeviceDiagStatisticTranslator : SeldaLor.EcDeviceDiagStatistic.ITranslator, EcResources.EcTranslatorManager.ITranslator //lint !e1066
        {
            private readonly SeldaLor.EcDeviceDiagStatistic.ITranslator _defaultTranslator = new SeldaLor.EcDeviceDiagStatistic.DefaultTranslator();

            public string Get(SeldaLor.EcDeviceDiagStatistic.EMsgCode code, params object[] args)
            {
                // ConvertMsgCode uses 0 as its "no mapping" result, so 0 can never be a usable
                // text id.
                int lngId = ConvertMsgCode(code, args);

                if (lngId != 0)
                {
                    // The localized text is used as a composite format string over args. A
                    // placeholder index beyond args throws FormatException, while unused extra
                    // args are ignored.
                    return string.Format(EcResources.Language.EcLanguageManager.Instance.GetText(lngId), args);
                }

                // Unmapped codes go to the default translator with the same arguments, so every
                // code still yields some text.
                return _defaultTranslator.Get(code, args);
            }

            /// <summary>
            /// For most codes the text id is fixed. The channel-specific codes add ten per channel
            /// number taken from args[0]. For example, channel 2 for the bit-length code gives 3220
            /// + 2 * 10 = 3240. Those cases need a boxed int in args[0], otherwise they throw
            /// InvalidCastException, and an empty args throws IndexOutOfRangeException.
            /// </summary>
            private static int ConvertMsgCode(SeldaLor.EcDeviceDiagStatistic.EMsgCode code, params object[] args)
            {
                switch (code)
                {
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.MasterState:
                        return 5900;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.CyclicState:
                        return 7150;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.ValidCCnt:
                        return 5921;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.NorUpdTmpCCnt:
                        return 5922;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.MapCrossedCCnt:
                        return 5926;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.ActCCLenUs:
                        return 5954;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.JobTask1Cnt:
                        return 5923;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.JobTask4Cnt:
                        return 5924;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.AdjustedTimeRes1:
                        return 20004;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.AdjustedTimeRes2:
                        return 20005;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.MasterDevName:
                        return 3301;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.MasterVendorId:
                        return 7150;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.MasterOSRev:
                        return 3308;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.MasterEniRev:
                        return 3309;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.MasterVendorId2:
                        return 7151;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.GenDevSn:
                        return 3302;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.GenProvServ:
                        return 3305;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.GenProfServ:
                        return 3303;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.GenFlags:
                        return 3306;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SenderIdIp:
                        return 3304;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.CurStatus:
                        return 7152;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.CycCOSthTime:
                        return 7161;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.FlTax:
                        return 7150;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.PrevCycTime:
                        return 7158;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.BusShiftTime:
                        return 7153;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.EniMapInMas1AddrOffsMax:
                        return 7157;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.DevChannelNLength:
                        return 3202;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.DevChannelNCfgDataIn:
                        return 3203;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.DevChannelNCfgDataOut:
                        return 3204;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.DevChannelNCfgBitLengthRxBdEntriesTxBdEntriesIrqBytesIrq:
                        // Base id plus ten times the channel number from args[0], so each
                        // channel's lines take consecutive blocks of ten ids.
                        return 3220 + (int)args[0] * 10;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.DevChannelNCfgDpmRxDescAddrDpmRxDataAddrDpmRxDataOffsetDpmTxDescAddrDpmTxDataAddrDpmTxDataOffset:
                        return 3221 + (int)args[0] * 10;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.DevChannelNCntRxErrCntIDataErrCntITxErrCntIOlRxErrCntOOlErrCntO:
                        return 3222 + (int)args[0] * 10;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.DevChannelNCntRxFrameErrCntIUTxFrameUnderrCntOIrqRetardedCntRxRxErrorCntRxTxErrorCntT:
                        return 3223 + (int)args[0] * 10;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.DevChannelNCntRxNoSpaceErrCntRxRxFIFOFullCntRxRxCRCLengthErrCntRxRxDribbleErrCntRxRxPhyErrCntR:
                        return 3224 + (int)args[0] * 10;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.ProtVer:
                        return 7162;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.InData1Xxx:
                        return 7153;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.InData2Xxx:
                        return 7160;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.ErrorCountIn:
                        return 7154;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.OutData1Xxx:
                        return 1170;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.OutData2Xxx:
                        return 104903;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.ErrorCountOutXxx:
                        return 1160;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.EniMapout1AddrOffsMax:
                        return 1161;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.EniMapout2AddrOffsMax:
                        return 1162;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlaveCount:
                        return 3300;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvExpEqual:
                        return 7158;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvEffNumExpNum:
                        return 7153;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvMapCntMultInMapsOutMaps:
                        return 7157;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvNrx:
                        return 3320;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvRxSlaveId:
                        return 7159;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvNtx:
                        return 3344;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvSlaveIdx:
                        return 3321;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvDevName:
                        return 3322;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvDevSn:
                        return 3323;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvVendorId:
                        return 3324;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvProductCode:
                        return 3325;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvOSType:
                        return 3326;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvENIType:
                        return 3327;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvOSRev:
                        return 3330;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvENIRev:
                        return 3331;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvMasterDevNr:
                        return 3332;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvActState:
                        return 3333;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvRetryCount:
                        return 3334;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvErrorCnt:
                        return 3341;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvMasterTimeDiff:
                        return 3342;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SlvWDTimeout:
                        return 3343;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.MastersSigSlot:
                        return 7156;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SigslotRes1:
                        return 75;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SigslotRes2:
                        return 315;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SigslotRes3:
                        return 314;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SigslotRes4:
                        return 316;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.SigslotRes5:
                        return 76;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.ApplCycFaultCnt:
                        return 20017;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.ApplCycStatusFlags:
                        return 20018;
                    case SeldaLor.EcDeviceDiagStatistic.EMsgCode.EniMapInMas1SizeDynOffsMax:
                        return 20027;
                    default:
                        // Codes not listed return 0, which sends Get to the default translator.
                        return 0;
                }
            }
        }
        #endregion
        #region ExportHtmlTranslator
        /// <summary>
        /// Localizes HTML export captions by language text id. Unmapped codes use the shared
        /// default translator instance.
        /// </summary>
        private class ExportHtmlTranslator : SeldaLor.EcExportHtml.ITranslator, EcResources.EcTranslatorManager.ITranslator //lint !e1066
        {

            public string Get(SeldaLor.EcExportHtml.EMsgCode code)
            {
                // Here ConvertMsgCode takes no arguments, so the resulting text is returned as is,
                // without formatting.
                int lngId = ConvertMsgCode(code);

                if (lngId != 0)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(lngId);
                }

                // default value
                return SeldaLor.EcExportHtml.DefaultTranslatorInstance.Get(code);
            }

            /// <summary>
            /// A one-to-one switch from export message codes to text ids. Any code not listed
            /// returns 0, which selects the default translator in Get.
            /// </summary>
            private static int ConvertMsgCode(SeldaLor.EcExportHtml.EMsgCode code)
            {
                switch (code)
                {
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgTitleTopology:
                        return 5701;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgTitleDiagStatistic:
                        return 7122;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgMaster:
                        return 5702;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgSlaves:
                        return 5703;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgSlavesPart:
                        return 5704;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgTopology:
                        return 5705;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgTopologyPart:
                        return 5706;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgTopologyAddress:
                        return 5710;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgTopologyName:
                        return 5711;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgTopologyType:
                        return 5712;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgTopologyPorts:
                        return 5713;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgProjectInfo:
                        return 5720;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgProjectInfoName:
                        return 5721;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgProjectInfoValue:
                        return 5722;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgInfoProjectName:
                        return 5723;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgInfoProgramVersion:
                        return 5724;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgInfoPrintDate:
                        return 5725;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgInfoProjectNameUnknown:
                        return 5726;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgInputProcessImage:
                        return 5730;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgInputProcessImagePart:
                        return 5731;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgOutputProcessImage:
                        return 5732;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgOutputProcessImagePart:
                        return 5733;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgProcessImageName:
                        return 5734;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgProcessImageOffset:
                        return 5735;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgProcessImageDatatype:
                        return 5736;
                    case SeldaLor.EcExportHtml.EMsgCode.EMsgProcessImageSize:
                        return 5737;
                    default: return 0;
                }
            }
        }
        #endregion
        #region EniDeviceSlaveToSlaveTranslator
        private partial class EniDeviceSlaveToSlaveTranslator : EcEniEngine.EcEniDeviceSlaveToSlave.ITranslator, EcResources.EcTranslatorManager.ITranslator //lint !e1066
        {
            /// <summary>
            /// ConvertInCycleCode gives the text id for a slave-to-slave in-cycle code. A nonzero
            /// id returns localized text, while 0 returns the caller's defValue unchanged.
            /// </summary>
            public string Get(EcEniEngine.EcEniDeviceSlaveToSlave.EInCycleCode code, string defValue)
            {
                int lngId = ConvertInCycleCode(code);

                if (lngId != 0)
                {
                    return EcResources.Language.EcLanguageManager.Instance.GetText(lngId);
                }

                return defValue;
            }
        }
        #endregion
    }
}
