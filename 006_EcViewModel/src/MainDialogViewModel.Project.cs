using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SeldaLor;
using EcEniEngine;
using EcResources.Logger;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using EcViewModel.ItemVM;
using EcViewModel.TreeVM;

namespace EcViewModel
{
    /// <summary>
    /// Project file handling, tree editing through the selected node, node selection, refresh, the
    /// licence check and the command-line start parameters.
    /// </summary>
    public partial class MainDialogViewModel : ViewModelBase, SeldaLor.EcAppInstance.IErrorHandler, SeldaLor.EcErrorStates.INotifier
    {
        #region Licence and command line

        /// <summary>
        /// The restriction status must be a restricted licence without an evaluation date; any
        /// other answer refuses the start.
        /// </summary>
        public bool CheckRestrictionsGracefully()
        {
            object ret;
            EcEniEngineApp.Restriction.EStatus estatus = EcEniEngineApp.CheckRestrictions((uint?)null, out ret);
            if (estatus != EcEniEngineApp.Restriction.EStatus.eRestricted)
            {
                return false;
            }

            var restrictionData = ret as Dictionary<string, string>;
            string evalDate;
            // Refused when the answer is not a string dictionary, or when it holds a non-empty
            // EvalDate. A missing EvalDate key or an empty value passes.
            if (restrictionData == null || (restrictionData.TryGetValue("EvalDate", out evalDate) && !string.IsNullOrEmpty(evalDate)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The start needs DIR naming an existing project folder; APP, when given, names one of the
        /// calling tools, and a DIAG start needs the caller's message window (MSGHWND).
        /// </summary>
        public bool CheckCmdLineArgs(string[] args, BootMode bootMode)
        {
            string dir = EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeDir);
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                return false;
            }

            if (EcXmlUtility.CmdLineIsParamSet(args, EcUtility.CmdLineTypeApp))
            {
                // APP is optional, but when it is given it must name one of the two tools exactly.
                string app = EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeApp);
                if (app != EcUtility.AppTypeGXW3 && app != EcUtility.AppTypeCWC)
                {
                    return false;
                }
            }

            if (bootMode == BootMode.DIAG && !EcXmlUtility.CmdLineIsParamSet(args, EcUtility.CmdLineTypeMSGHWND))
            {
                return false;
            }

            // Plugins see the arguments only after DIR, APP and MSGHWND have passed.
            PluginManager.CheckCmdLineArgs(args, true);
            return true;
        }

        /// <summary>
        /// Takes over LANGUAGE and DIR: the files of the project folder become the export targets,
        /// a folder written by a newer version is refused, and project.ecc is loaded when present.
        /// </summary>
        public CmdLineCheckResult SetCmdLineArgsParameter(string[] args)
        {
            if (EcXmlUtility.CmdLineIsParamSet(args, EcUtility.CmdLineTypeLanguage))
            {
                uint languageId;
                // A LANGUAGE value that is not an unsigned number is an error. An unknown id is
                // ignored and keeps the current language.
                if (!uint.TryParse(EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeLanguage), out languageId))
                {
                    return CmdLineCheckResult.EErrUnknownParameter;
                }
                EcResources.Language.EcLanguageItem language = LangMan.FindItemById(languageId);
                if (language != null)
                {
                    SetLanguage(language);
                }
            }

            string dir = EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeDir);
            if (string.IsNullOrEmpty(dir))
            {
                return CmdLineCheckResult.EErrUnknownParameter;
            }

            // DIR is checked again here because this method does not rely on CheckCmdLineArgs
            // having run. The export paths are set before the version check.
            ViewModelSettings.WorkingDirectory = dir;
            ExportEniOnExit = Path.Combine(dir, EcUtility.ENIFileName);
            ExportCommsOnExit = Path.Combine(dir, EcUtility.CommsFileName);
            ExportB0C3HOnExit = Path.Combine(dir, EcUtility.B0C3HFileName);
            ExportB0C4HOnExit = Path.Combine(dir, EcUtility.B0C4HFileName);
            ExportB0C5HOnExit = Path.Combine(dir, EcUtility.B0C5HFileName);
            ExportB0C6HOnExit = Path.Combine(dir, EcUtility.B0C6HFileName);
            ExportVersionOnExit = Path.Combine(dir, EcUtility.VersionFileName);
            FileUpdateFlagFile = Path.Combine(dir, EcUtility.SavedFileName);

            // The version check runs before project.ecc is loaded, so a folder from a newer
            // version is never read.
            if (!IsVersionFileSupported(ExportVersionOnExit))
            {
                // Any APP value other than CWC, including none, reports the GXW3 version error.
                return EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeApp) == EcUtility.AppTypeCWC
                    ? CmdLineCheckResult.EErrUnsupportCWCVersion
                    : CmdLineCheckResult.EErrUnsupportGXW3Version;
            }

            string projectFile = Path.Combine(dir, EcUtility.ProjectFileName);
            if (File.Exists(projectFile))
            {
                if (!LoadConfiguration(projectFile, true))
                {
                    return CmdLineCheckResult.EError;
                }
            }
            else
            {
                // Without a project file the folder's project.ecc becomes the file name, so a
                // later save writes there instead of asking.
                IoDevicesVm.CurrentFilename = projectFile;
            }

            return CmdLineCheckResult.ESuccess;
        }

        private static readonly KeyValuePair<string, byte>[] VersionFileEntries =
        {
            new KeyValuePair<string, byte>(EcUtility.VersionIniCommsKeyName, EcUtility.SupportTSNToolVersion),
            new KeyValuePair<string, byte>(EcUtility.VersionIniProjectKeyName, EcUtility.SupportECTProjectVersion),
            new KeyValuePair<string, byte>(EcUtility.VersionIniB0C3KeyName, EcUtility.SupportB0C3Version),
            new KeyValuePair<string, byte>(EcUtility.VersionIniB0C4KeyName, EcUtility.SupportB0C4Version),
            new KeyValuePair<string, byte>(EcUtility.VersionIniB0C5KeyName, EcUtility.SupportB0C5Version),
            new KeyValuePair<string, byte>(EcUtility.VersionIniB0C6KeyName, EcUtility.SupportB0C6Version),
            new KeyValuePair<string, byte>(EcUtility.VersionIniENIKeyName, EcUtility.SupportENIFileVersion)
        };

        /// <summary>
        /// A missing version file or key counts as version 0 and is supported; a file version above
        /// the one this build writes is not.
        /// </summary>
        private static bool IsVersionFileSupported(string versionFile)
        {
            if (!File.Exists(versionFile))
            {
                return true;
            }

            // Each key missing from the file reads as 0. Example: a file with 3 under a key whose
            // supported value is 2 is refused, while 2 or less passes. All stops at the first
            // entry that fails.
            return VersionFileEntries.All(entry =>
                GetPrivateProfileInt(EcUtility.VersionIniSectionName, entry.Key, 0, versionFile) <= entry.Value);
        }

        private bool WriteVersionFile(string versionFile)
        {
            // Each version is written as a decimal string. All stops at the first failed write, so
            // later keys then keep their old values.
            return VersionFileEntries.All(entry =>
                WritePrivateProfileString(EcUtility.VersionIniSectionName, entry.Key, entry.Value.ToString(), versionFile));
        }

        #endregion

        #region Project file

        public bool CanNew
        {
            get { return !IsDisposing && CurrOpMode == OperationMode.EConfig; }
        }

        public void New()
        {
            // A false return from the save question means cancel or a failed save, so the
            // configuration stays.
            if (!CanNew || !ShowSaveDialog())
            {
                return;
            }

            // Reset drops the file name, so it is taken first and restored afterwards.
            string fileName = CurrentFilename;
            Reset();
            // The project keeps its file, so the next save writes to the same place.
            IoDevicesVm.CurrentFilename = fileName;
            SelectFirstDevice();
            PluginManager.OnNewConfiguration();
        }

        public bool CanLoad
        {
            get { return !IsDisposing && CurrOpMode == OperationMode.EConfig; }
        }

        public void Load()
        {
            if (!CanLoad || !ShowSaveDialog())
            {
                return;
            }

            IOpenFileDialog openFileDialog = new OpenFileDialogViewModel();
            openFileDialog.Filter = string.Format(LangMan[342].Text, "ecc");
            openFileDialog.Multiselect = false;
            if (!ServiceLocator.Resolve<IDialogService>().ShowOpenFileDialog(this, openFileDialog))
            {
                return;
            }

            LoadConfiguration(openFileDialog.FileName, true);
        }

        public bool CanSave
        {
            // Saving needs at least one node in the tree.
            get { return !IsDisposing && CurrOpMode == OperationMode.EConfig && TreeViewModelCollection.Count > 0; }
        }

        /// <summary>
        /// Saves to the current file, or asks for one first. A project opened from a project folder
        /// also writes the folder's export files.
        /// </summary>
        public bool Save()
        {
            if (!CanSave)
            {
                return false;
            }

            if (string.IsNullOrEmpty(CurrentFilename))
            {
                // Without a file name the save goes through the file dialog instead.
                return SaveAs();
            }

            if (!SaveConfiguration(CurrentFilename))
            {
                return false;
            }

            // The folder's export files are written only after the project file was saved.
            return ExportProjectFolderFiles();
        }

        public bool CanSaveAs
        {
            get { return CanSave; }
        }

        public bool SaveAs()
        {
            if (!CanSaveAs)
            {
                return false;
            }

            ISaveFileDialog saveFileDialog = new SaveFileDialogViewModel();
            // Without a current file the dialog proposes the project file name. Otherwise only the
            // name part of the current path is proposed.
            saveFileDialog.FileName = string.IsNullOrEmpty(CurrentFilename) ? EcUtility.ProjectFileName : Path.GetFileName(CurrentFilename);
            saveFileDialog.Filter = string.Format(LangMan[342].Text, "ecc");
            if (!ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(this, saveFileDialog))
            {
                return false;
            }

            return SaveConfiguration(saveFileDialog.FileName);
        }

        /// <summary>
        /// Asks whether to save a changed configuration. Returns false when the user cancels or the
        /// save fails, so the caller keeps the current configuration.
        /// </summary>
        public bool ShowSaveDialog()
        {
            if (IoDevicesVm == null || !IoDevicesVm.ConfigurationChanged)
            {
                return true;
            }

            MessageBoxResult result = ServiceLocator.Resolve<IDialogService>().ShowMessageBox(this, LangMan[LangInd.SaveChanges].Text,
                EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            // Cancel keeps the current configuration. No discards the changes and lets the caller
            // go on.
            if (result == MessageBoxResult.Cancel)
            {
                return false;
            }

            if (result == MessageBoxResult.Yes)
            {
                // Save may open the file dialog; cancelling it also returns false.
                return Save();
            }

            return true;
        }

        public bool LoadConfiguration(string fileName, bool updateCurrentConfig)
        {
            try
            {
                // Only I/O and access errors are logged and turned into false; any other exception
                // reaches the caller.
                using (Stream inStream = File.OpenRead(fileName))
                {
                    return LoadConfiguration(inStream, fileName, updateCurrentConfig, true);
                }
            }
            catch (IOException e)
            {
                Logger.LogException("MainDialogViewModel.LoadConfiguration('" + fileName + "')", e);
            }
            catch (UnauthorizedAccessException e)
            {
                Logger.LogException("MainDialogViewModel.LoadConfiguration('" + fileName + "')", e);
            }

            return false;
        }

        /// <summary>
        /// Replaces the configuration with the one read from the stream. With updateView the tree
        /// is rebuilt and the first device selected.
        /// </summary>
        public bool LoadConfiguration(Stream inStream, string configName, bool updateCurrentConfig = true, bool updateView = true)
        {
            // Plugins are told before the devices are detached. They are told even when the load
            // later fails.
            PluginManager.OnLoadingConfiguration();
            // The loop runs over a copy, so detaching a device cannot disturb the enumeration of
            // the tree collection.
            foreach (DeviceViewModel dev in TreeViewModelCollection.OfType<DeviceViewModel>().ToList())
            {
                dev.OnRemoveFromDevice();
                PluginManager.OnRemoveFromDevice(dev.Device);
            }

            bool loaded = IoDevicesVm.LoadConfiguration(inStream, configName, updateCurrentConfig);
            if (loaded)
            {
                Logger.LogMsg(LogMsg.EInfLoadedConfigFile, configName);
            }

            // The view is rebuilt even after a failed load, so it shows whatever the device model
            // now holds.
            if (updateView)
            {
                UpdateTreeView();
                CanSavePropertyChanged();
                SelectFirstDevice();
                UpdateShortInfoWindow();
            }

            // The load notification reaches plugins only on success.
            if (loaded) PluginManager.OnLoadConfiguration();
            return loaded;
        }

        public bool SaveConfiguration(string fileName)
        {
            try
            {
                // FileMode.Create truncates an existing file as it opens.
                using (Stream outStream = File.Open(fileName, FileMode.Create, FileAccess.Write))
                {
                    return SaveConfiguration(outStream, fileName);
                }
            }
            catch (IOException e)
            {
                Logger.LogException("MainDialogViewModel.SaveConfiguration('" + fileName + "')", e);
            }
            catch (UnauthorizedAccessException e)
            {
                Logger.LogException("MainDialogViewModel.SaveConfiguration('" + fileName + "')", e);
            }

            return false;
        }

        public bool SaveConfiguration(Stream outStream, string configName)
        {
            PluginManager.OnSavingConfiguration();
            if (!IoDevicesVm.SaveConfiguration(outStream, configName))
            {
                return false;
            }

            // Logging, the CanSave refresh and the plugin notification happen only after a
            // successful write.
            Logger.LogMsg(LogMsg.EInfSavedConfigFile, configName);
            CanSavePropertyChanged();
            PluginManager.OnSaveConfiguration();
            return true;
        }

        /// <summary>
        /// Writes the files the calling tool reads from the project folder: the ENI, the
        /// communication and unit parameter files of the first device, the version file and the
        /// flag that tells the tool the files were updated. Without a project folder nothing is
        /// written.
        /// </summary>
        private bool ExportProjectFolderFiles()
        {
            DeviceViewModel deviceVm = GetFirstDevice();
            // A null version path means no project folder came from the command line. A tree
            // without a device has nothing to export either; both count as success.
            if (ExportVersionOnExit == null || deviceVm == null)
            {
                return true;
            }

            // The ENI is written first; a failure stops all later files.
            if (!deviceVm.GenerateEni(ExportEniOnExit))
            {
                return false;
            }

            var general = deviceVm.ViewModels["General"] as CfgMasterGeneralViewModel;
            // The communication parameter file is written only when the communication settings
            // changed.
            if (general != null && general.CommChanged && !general.WriteB0C2HParameterFile())
            {
                return false;
            }

            EcDevice device = deviceVm.Device;
            List<UnitExtendedParameterUtility.LinkDeviceInfo> linkDevices = UnitExtendedParameterUtility.LinkDeviceInfo.CreateLinkDeviceInfoList(device);
            if (!UnitExtendedParameterUtility.B0C3H.WriteB0C3HParameterFile(ExportB0C3HOnExit, linkDevices) ||
                !UnitExtendedParameterUtility.B0C4H.WriteB0C4HParameterFile(ExportB0C4HOnExit, device) ||
                !UnitExtendedParameterUtility.B0C5H.WriteB0C5HParameterFile(ExportB0C5HOnExit, device) ||
                !UnitExtendedParameterUtility.B0C6H.WriteB0C6HParameterFile(ExportB0C6HOnExit, device, linkDevices))
            {
                return false;
            }

            if (!WriteVersionFile(ExportVersionOnExit))
            {
                return false;
            }

            // The update flag is written last, so it exists only after every other export file was
            // written. Any failed step returns before it.
            File.WriteAllText(FileUpdateFlagFile, string.Empty);
            return true;
        }

        public bool IsReadOnlyConfigurationLoaded(byte[] configFile)
        {
            return AppInstance.Configuration.IsReadOnlyConfigurationLoaded(configFile);
        }

        public EcConfiguration LoadConfigurationForRead(byte[] configFile, bool skipAddOnError)
        {
            return AppInstance.Configuration.LoadConfigurationForRead(configFile, skipAddOnError);
        }

        public EcConfiguration LoadConfigurationForReadWithProgress(byte[] configFile)
        {
            // The result comes out of the closure, so it is set only if Show runs the action
            // before it returns; otherwise null is returned.
            EcConfiguration configuration = null;
            ProgressDialogViewModelHelper.Show(this, LangMan[LangInd.LoadingConfiguration].Text,
                () => configuration = LoadConfigurationForRead(configFile, false));
            return configuration;
        }

        /// <summary>
        /// Drops all devices, their view models and the file name.
        /// </summary>
        public void Reset()
        {
            // Devices are detached and plugins told while the configuration still holds them. Only
            // then is the configuration cleared.
            foreach (DeviceViewModel dev in TreeViewModelCollection.OfType<DeviceViewModel>().ToList())
            {
                dev.OnRemoveFromDevice();
                PluginManager.OnRemoveFromDevice(dev.Device);
            }

            AppInstance.Configuration.Reset(true);
            IoDevicesVm.Reset();
            UpdateTreeView();
            CanSavePropertyChanged();
            UpdateShortInfoWindow();
        }

        #endregion

        #region Tree editing through the selected node

        private ICommand SelectedNodeCommand(Func<DeviceViewModel, ICommand> device, Func<SlaveViewModel, ICommand> slave,
            Func<MdpSlotViewModel, ICommand> slot, Func<GatewaySlaveViewModel, ICommand> gatewaySlave)
        {
            if (IsDisposing || CurrOpMode != OperationMode.EConfig)
            {
                return null;
            }
            // The checks follow a fixed order: device, slave, MDP slot, gateway slave. Only the
            // device selector may be null, meaning a device has no such command; the other
            // selectors are called without a check.
            if (SelectedDeviceTreeNode != null)
            {
                return device == null ? null : device(SelectedDeviceTreeNode);
            }
            if (SelectedSlaveTreeNode != null)
            {
                return slave(SelectedSlaveTreeNode);
            }
            if (SelectedMdpSlotTreeNode != null)
            {
                return slot(SelectedMdpSlotTreeNode);
            }
            if (SelectedGatewaySlaveTreeNode != null)
            {
                return gatewaySlave(SelectedGatewaySlaveTreeNode);
            }
            return null;
        }

        private static bool CanExecute(ICommand command)
        {
            return command != null && command.CanExecute(null);
        }

        private static void Execute(ICommand command)
        {
            // CanExecute is asked again right before Execute, so a command that became unavailable
            // is skipped.
            if (CanExecute(command))
            {
                command.Execute(null);
            }
        }

        private ICommand CutNodeCommand
        {
            // Cut and copy pass no device selector, so they are unavailable while a device is
            // selected.
            get { return SelectedNodeCommand(null, s => s.CutCommand, s => s.CutCommand, s => s.CutCommand); }
        }

        private ICommand CopyNodeCommand
        {
            get { return SelectedNodeCommand(null, s => s.CopyCommand, s => s.CopyCommand, s => s.CopyCommand); }
        }

        private ICommand PasteNodeCommand
        {
            get { return SelectedNodeCommand(d => d.PasteCommand, s => s.PasteCommand, s => s.PasteCommand, s => s.PasteCommand); }
        }

        private ICommand AppendNodeCommand
        {
            get { return SelectedNodeCommand(d => d.AppendCommand, s => s.AppendCommand, s => s.AppendCommand, s => s.AppendCommand); }
        }

        private ICommand RemoveNodeCommand
        {
            get { return SelectedNodeCommand(d => d.RemoveCommand, s => s.RemoveCommand, s => s.RemoveCommand, s => s.RemoveCommand); }
        }

        public bool CanCut { get { return CanExecute(CutNodeCommand); } }

        public void Cut() { Execute(CutNodeCommand); }

        public bool CanCopy { get { return CanExecute(CopyNodeCommand); } }

        public void Copy() { Execute(CopyNodeCommand); }

        public bool CanPaste { get { return CanExecute(PasteNodeCommand); } }

        public void Paste() { Execute(PasteNodeCommand); }

        public bool CanAppend { get { return CanExecute(AppendNodeCommand); } }

        public void Append() { Execute(AppendNodeCommand); }

        public bool CanRemove { get { return CanExecute(RemoveNodeCommand); } }

        public void Remove() { Execute(RemoveNodeCommand); }

        /// <summary>
        /// The clipboard content decides the paste commands of every tree node.
        /// </summary>
        private void OnClipboardChanged()
        {
            if (IsDisposing)
            {
                return;
            }
            UpdateDeviceContextMenu();
            // This makes WPF query CanExecute again, so paste buttons follow the new clipboard
            // content.
            CommandManager.InvalidateRequerySuggested();
        }

        public bool CanEditEsiFiles
        {
            get { return !IsDisposing && CurrOpMode == OperationMode.EConfig; }
        }

        public bool CanGenerateEepromFile
        {
            // Only a single selected slave qualifies.
            get { return !IsDisposing && CurrOpMode == OperationMode.EConfig && !IsMultiSelection && SelectedSlaveTreeNode != null; }
        }

        /// <summary>
        /// Writes the EEPROM image that the ESI data of the selected slave describes.
        /// </summary>
        public void GenerateEepromFile()
        {
            if (!CanGenerateEepromFile)
            {
                return;
            }

            EcSlave slave = SelectedSlaveTreeNode.Slave;
            byte[] eeprom = EcEsiToEeprom.CreateFromSlave(slave.EniSlave);
            IDialogService dialogService = ServiceLocator.Resolve<IDialogService>();
            // A slave whose ESI data yields no image gets an error message. A failed write shows
            // the same message.
            if (eeprom == null)
            {
                dialogService.ShowMessageBox(this, LangMan[LangInd.EepromNotAvailable].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            ISaveFileDialog saveFileDialog = new SaveFileDialogViewModel();
            saveFileDialog.Title = LangMan[77].Text;
            saveFileDialog.FileName = slave.Name + ".bin";
            saveFileDialog.Filter = string.Format(LangMan[342].Text, "bin");
            if (!dialogService.ShowSaveFileDialog(this, saveFileDialog))
            {
                return;
            }

            if (!SaveEeprom(saveFileDialog.FileName, eeprom))
            {
                dialogService.ShowMessageBox(this, LangMan[LangInd.EepromNotAvailable].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Selection

        public DeviceViewModel GetFirstDevice()
        {
            return TreeViewModelCollection.OfType<DeviceViewModel>().FirstOrDefault();
        }

        public void SelectNode(TreeViewItemViewModel node)
        {
            if (node == null)
            {
                return;
            }

            if (node.Parent != null)
            {
                // Only the direct parent is expanded, not the ancestors above it.
                node.Parent.IsExpanded = true;
            }
            SelectedTreeNodes = new object[] { node };
            SelectedTreeNode = node;
        }

        public void SelectFirstDevice()
        {
            DeviceViewModel device = GetFirstDevice();
            if (device != null)
            {
                SelectNode(device);
            }
            else
            {
                // An empty tree clears the selection instead of keeping a stale node.
                SelectedTreeNodes = null;
                SelectedTreeNode = null;
            }
        }

        public void SelectNodeByDevice(EcDevice device)
        {
            // An unknown device yields null, and SelectNode then leaves the selection unchanged.
            SelectNode(TreeViewModelCollection.OfType<DeviceViewModel>().FirstOrDefault(d => d.Device == device));
        }

        /// <summary>
        /// Selects the node with the given tree item name, or the first device when there is none.
        /// </summary>
        public void SelectNodeOrFirstDevice(string name)
        {
            // A null name skips the search and falls back to the first device.
            TreeViewSubItemViewModel node = name == null ? null : FindNodeByName(TreeViewModelCollection, name);
            if (node != null)
            {
                SelectNode(node);
            }
            else
            {
                SelectFirstDevice();
            }
        }

        private static TreeViewSubItemViewModel FindNodeByName(IEnumerable<TreeViewSubItemViewModel> nodes, string name)
        {
            // Depth-first, parent before children; with duplicate names the first one in that
            // order wins.
            foreach (TreeViewSubItemViewModel node in nodes)
            {
                if (name == node.GetTreeItemName())
                {
                    return node;
                }
                TreeViewSubItemViewModel found = FindNodeByName(node.Children, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        #endregion

        #region Refresh

        /// <summary>
        /// With updateDependencies every device first recomputes its dependencies (process image,
        /// error states); then the window is redrawn.
        /// </summary>
        public void ForceRefresh(bool updateDependencies)
        {
            if (updateDependencies)
            {
                foreach (DeviceViewModel dev in TreeViewModelCollection.OfType<DeviceViewModel>())
                {
                    dev.Device.UpdateDependencies(true);
                }
            }

            ForceGuiRefresh();
        }

        /// <summary>
        /// Rebuilds the workspaces of the selected node and refreshes every binding of the window.
        /// </summary>
        public void ForceGuiRefresh()
        {
            if (IsDisposing)
            {
                return;
            }
            // An empty property name tells WPF bindings that every property changed.
            OnPropertyChanged(string.Empty);
            if (_activeView != null)
            {
                _activeView.OnRefresh();
            }
        }

        /// <summary>
        /// Asks the view to bring the main window up as a dialog.
        /// </summary>
        public void ShowDialog()
        {
            // Without a subscriber nothing is shown.
            if (RequestShow != null)
            {
                RequestShow(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Update check

        /// <summary>
        /// Shows the update check unless it is switched off; a forced check always shows it.
        /// </summary>
        public void CheckForUpdate(bool force)
        {
            // A forced check ignores both switches.
            if (!force && (ViewModelSettings.DisableUpdateCheck || !IsUpdateCheckOn))
            {
                return;
            }

            // The date is recorded before the dialog opens, also for a forced check.
            ViewModelSettings.LastUpdateCheck = DateTime.Now.ToString("yyyy-MM-dd");
            var viewModel = new UpdateCheckDialogViewModel(this);
            ServiceLocator.Resolve<IDialogService>().ShowDialog(this, viewModel);
        }

        #endregion
    }
}
