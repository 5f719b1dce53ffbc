/*
 * Handles the main window's file, print and menu commands: editing ESI and EMI files, printing the
 * bus topology, exiting, switching language and theme, and opening the capture, pcap, FoE and
 * project template settings dialogs. Most commands come as a pair: a Can… property that the menu
 * uses to enable the item, and an action that checks the selected device node again and then hands
 * the work to it. Settings dialogs are seeded from the current settings and shown modally through
 * the resolved IDialogService. Their values are written back only on an OK result, and then the
 * view is refreshed. Printing draws into a temporary file inside a progress dialog, shows a
 * preview of it and then deletes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using SeldaLor;
using EcResources;
using EcResources.Logger;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using EcViewModel.ItemVM;
using EcViewModel.TreeVM;
using EcViewPlugin;
using EcViewResources;
using EcEniEngine;
using System.Printing;

namespace EcViewModel
{
    /// <summary>
    /// ViewModel of mainwindow. This is the root view model.
    /// </summary>
    public partial class MainDialogViewModel : ViewModelBase, EcAppInstance.IErrorHandler, EcErrorStates.INotifier
    {
        /// <summary>
        /// Writes the EEPROM bytes to the file and reports success as a bool rather than throwing.
        /// Any exception is logged with the file name and turned into false, so the caller must
        /// check the result.
        /// </summary>
        private static bool SaveEeprom( string fileName, byte[] bytes )
        {
            try
            {
                File.WriteAllBytes( fileName, bytes );
                return true;
            }
            catch ( Exception e )
            {
                LogManager.GlobalLogger.LogExceptionInDebug( "MainDialogViewModel.SaveEeprom('" + fileName + "')", e );
                return false;
            }
        }

        /// <summary>
        /// Shows the ESI editor modally, owned by ownerViewModel or by this window. After it
        /// closes, any slave whose ESI file name appears in the dialog's UpdatedEsiFiles can be
        /// reloaded. The user is asked once for all of them, and only when at least one slave
        /// matches.
        /// </summary>
        public void EditEsiFiles( object ownerViewModel = null )
        {
            var dlg = new EditEsiFilesDialogViewModel( _appInstance.EsiManager, this );
            IDialogService dialogMan = ServiceLocator.Resolve<IDialogService>();

            dialogMan.ShowDialog( ownerViewModel ?? this, dlg );

            // reload esi files for all slaves for which the esi file has been updated
            if ( dlg.UpdatedEsiFiles.Count == 0 )
            {
                //nothing to do
                return;
            }

            List<EcSlave> slaves = new List<EcSlave>();

            // Slaves from every device in the configuration are gathered into one flat list first,
            // so a single prompt covers all devices.
            foreach ( EcDevice device in AppInstance.Configuration.Devices )
            {
                slaves.AddRange( device.Slaves );
            }

            List<EcSlave> pendingReload = new List<EcSlave>();
            foreach ( EcSlave slave in slaves )
            {
                // Only the file name part is compared, so a slave path such as "C:\esi\Foo.xml"
                // matches an updated entry "Foo.xml" whatever folder it came from.
                string slaveEsiFile = Path.GetFileName( slave.EsiFileName );
                // Slaves that have no ESI file assigned cannot match an updated file and are
                // skipped.
                if ( string.IsNullOrEmpty( slaveEsiFile ) )
                {
                    continue;
                }
                if ( dlg.UpdatedEsiFiles.Any( esiFile => esiFile.Equals( slaveEsiFile ) ) )
                {
                    pendingReload.Add( slave );
                }
            }
            // The && short-circuits, so the message box appears only when something is pending.
            // Answering No leaves every matched slave on its old ESI data.
            if ( pendingReload.Count > 0 &&
                dialogMan.ShowMessageBox( this, LangMan[LangInd.NotifyEsiFilesUpdated].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.YesNo, MessageBoxImage.Warning ) == MessageBoxResult.Yes )
            {
                foreach ( EcSlave slave in pendingReload )
                {
                    // Mailbox mode and syncing are taken from the new file (first argument, as the
                    // slave's "Reload ESI data" command passes its reset-mailbox answer there).
                    slave.ReloadEsiData( true );
                }
            }
        }

        /// <summary>
        /// Editing EMI files is always available.
        /// </summary>
        public bool CanEditEmiFiles { get { return true; } }

        /// <summary>
        /// Opens the EMI editor and, on OK, has the plugin manager reload the EMI files. The
        /// welcome page is then updated so that it reflects them.
        /// </summary>
        private void EditEmiFiles()
        {
            var dlg = new EditEmiFilesDialogViewModel(this);
            var dlgMan = ServiceLocator.Resolve<IDialogService>();
            dlgMan.ShowDialog(this, dlg);
            // Any result other than OK means the dialog was cancelled, so the EMI files are not
            // reloaded.
            if (dlg.DialogResult != DialogResultType.OK)
                return;
            PluginManager.UpdateEmiFiles();
            // The welcome page view model may not exist yet, so it is only updated when present.
            if (_welcomePageViewModel != null)
            {
                _welcomePageViewModel.Update();
            }
        }

        /// <summary>
        /// Printing needs configuration mode, the topology view turned on and at least one slave.
        /// While the view model is disposing, it is always off.
        /// </summary>
        public bool CanPrintTopology
        {
            get
            {
                if (IsDisposing)
                {
                    return false;
                }
                return (CurrOpMode == OperationMode.EConfig && ViewModelSettings.UseTopologyView && _numberOfSlaves > 0);
            }
        }

        /// <summary>
        /// Menu entry point: prints every tree node with no diagnosis report, so the header gets
        /// the fixed-structure title and no statistics.
        /// </summary>
        private void PrintTopology()
        {
            PrintTopology(TreeViewModelCollection);
        }

        /// <summary>
        /// Wraps a single device in a one-item collection, so it prints as "M1" together with its
        /// diagnosis report.
        /// </summary>
        internal void PrintTopology( DeviceViewModel device, EcDeviceDiagStatistic.Report report )
        {
            PrintTopology(new ObservableCollection<TreeViewSubItemViewModel>() { device }, report);
        }
        /// <summary>
        /// Draws into a fresh temp file inside the progress dialog. The delegate sets the captured
        /// printed flag from the rendering result. The preview opens only when the progress dialog
        /// returns true and rendering also reported success.
        /// </summary>
        internal void PrintTopology( ObservableCollection<TreeViewSubItemViewModel> treeViewModelCollection
            , EcDeviceDiagStatistic.Report report = null )
        {
            string fileName = Path.GetTempFileName();
            bool printed = false;
            if ( ProgressDialogViewModelHelper.Show( this, LangMan[LangInd.PreparingPrint].Text, delegate
                {
                    printed = PrintTopology( treeViewModelCollection, fileName, report );
                }, true, true ) && printed )
            {
                var printPreviewDialogViewModel = new PrintPreviewDialogViewModel
                {
                    Title = LangMan[LangInd.PrintPreviewTitleTopology].Text,
                    FileName = fileName
                };
                ServiceLocator.Resolve<IDialogService>().ShowPrintPreviewDialog(this, printPreviewDialogViewModel);
            }
            // Path.GetTempFileName creates an empty file on disk, so the file is deleted on every
            // path, after the preview has been shown or when it was skipped.
            File.Delete(fileName);
        }

        /// <summary>
        /// Renders the header, then each device in turn, and writes the printer output to fileName
        /// only at the end. A false result from the progress bar's Update stops the work at once
        /// and returns false, and nothing is written to the file.
        /// </summary>
        private bool PrintTopology( ObservableCollection<TreeViewSubItemViewModel> treeViewModelCollection
            , string fileName, EcDeviceDiagStatistic.Report report = null )
        {
            var printer = new EcPrinter(this);

            // Stays null when there is no report, or when neither header table exists as a
            // CsvTable. The header is then printed without statistics.
            string[][] statistics = null;
            if ( report != null )
            {
                List<string[]> statisticRows = new List<string[]>();

                // The "Project Information" rows come first and the "Measurement Information" rows
                // follow. These two tables go into the header, and PrintTopologyDevice skips them
                // later.
                EcDeviceDiagStatistic.Statistic projectDiagStatistic = report.Statistics.FirstOrDefault(
                    s => s.Name.Equals( "Project Information" ) );
                if ( projectDiagStatistic != null && projectDiagStatistic.Data is EcDeviceDiagStatistic.CsvTable)
                {
                    statisticRows.AddRange(((EcDeviceDiagStatistic.CsvTable) projectDiagStatistic.Data).Rows);
                }
                EcDeviceDiagStatistic.Statistic measDiagStatistic = report.Statistics.FirstOrDefault(
                    s => s.Name.Equals( "Measurement Information" ) );
                if ( measDiagStatistic != null && measDiagStatistic.Data is EcDeviceDiagStatistic.CsvTable )
                {
                    statisticRows.AddRange( ( (EcDeviceDiagStatistic.CsvTable)measDiagStatistic.Data).Rows );
                }

                // An empty row list is passed as null rather than as an empty array.
                if ( statisticRows.Count > 0 )
                {
                    statistics = statisticRows.ToArray();
                }
            }

            // One step is for the header and one for each collection entry. For example, three
            // devices give four steps.
            int totalSteps = treeViewModelCollection.Count + 1;
            using ( EcProgressBar epb = EcProgressBar.Create( totalSteps ) )
            {
                // With a report, the diagnosis topology title is used. Without one, the
                // fixed-structure title is used.
                var type = report != null ? LangMan[LangInd.PrintTitleTopology].Text : LangMan[LangInd.PrintTitleTopologyFixStructure].Text;
                printer.PrintHeaderInfo( type, IoDevicesVm.CurrentFilename, EcEniEngineDefaults.ExecutableVersionString, statistics );

                if ( !epb.Update() )
                {
                    return false;
                }

                // Entries that are not DeviceViewModel are skipped without printing anything and
                // without a progress step.
                foreach ( var tree in treeViewModelCollection )
                {
                    var device = tree as DeviceViewModel;
                    if ( device != null )
                    {
                        // The address is "M" followed by the 1-based position in the whole
                        // collection, counting non-device entries too. For example, a device at
                        // index 2 is printed as "M3".
                        string address = string.Format( "M{0}", ( treeViewModelCollection.IndexOf( device ) + 1 ) );
                        PrintTopologyDevice( printer, device, address, report );

                        if ( !epb.Update() )
                        {
                            return false;
                        }
                    }
                }
            }

            // Writing happens only after the header and every device have been added to the
            // printer.
            printer.Print(fileName);
            return true;
        }

        /// <summary>
        /// Prints one device: first its slave list, then the input process image, then the output
        /// process image. After that, any RequestPrintTopology subscriber can draw the topology
        /// graphic. Finally, the report statistics other than the two header tables are printed as
        /// string tables.
        /// </summary>
        private void PrintTopologyDevice( EcPrinter printer, DeviceViewModel device, string address
            , EcDeviceDiagStatistic.Report report )
        {
            // The topology tree is built for this device alone. The second argument is true only
            // in diagnose mode.
            TopologyViewModel[] topologyTree = TopologyViewModel.Create(new ObservableCollection<TreeViewSubItemViewModel>
                            {
                                device
                            }, _currOpMode == OperationMode.EDiagnose, true).ToArray();

            printer.PrintSlaveList( device, address );
            printer.PrintProcessImage( device, inputImage: true );
            printer.PrintProcessImage( device, inputImage: false );

            // With no subscriber, nothing adds the topology graphic and the page holds only the
            // tables.
            if ( RequestPrintTopology != null )
            {
                // The subscriber gets the printer's element list, so what it adds appears in the
                // output in this position, after the process images.
                RequestPrintTopology(this, new PrintTopologyEventArgs
                {
                    Elements = printer.Elements,
                    Tree = topologyTree,
                    StringTable = TopologyStringTable
                });
            }

            if ( report != null )
            {
                foreach ( EcDeviceDiagStatistic.Statistic statistic in report.Statistics )
                {
                    // These two tables were already printed in the header by the caller, so they
                    // are skipped here.
                    if ( statistic.Name.Equals( "Project Information" ) || statistic.Name.Equals( "Measurement Information" ) )
                    {
                        continue;
                    }

                    string csvName = statistic.Name;
                    // The title keeps a literal "{0}" placeholder and is passed to
                    // PrintStringTable without being formatted. For example, "Slaves (Part {0})".
                    string title = csvName + " (Part {0})";
                    EcDeviceDiagStatistic.CsvTable csvTable
                        = statistic.Data as EcDeviceDiagStatistic.CsvTable;
                    // Statistics whose data is not a CsvTable are not printed.
                    if ( csvTable != null )
                    {
                        // ToList makes a new list, so inserting the header below changes only this
                        // list and not the table's Rows collection.
                        var rows = csvTable.Rows.ToList();
                        if (csvTable.Header != null)
                        {
                            rows.Insert(0, csvTable.Header);
                        }
                        // For each column that has a nonzero preferred width and lies within the
                        // first row, ";width" is added to that cell. For example, a header cell
                        // "Name" with width 120 becomes "Name;120". Widths of 0 leave the cell as
                        // it is.
                        if ( csvTable.PreferredHeaderWidth != null )
                        {
                            for ( int i = 0; i < csvTable.PreferredHeaderWidth.Length; i++ )
                            {
                                if ( csvTable.PreferredHeaderWidth[i] != 0 && i < rows[0].Length )
                                {
                                    rows[0][i] += ";" + csvTable.PreferredHeaderWidth[i];
                                }
                            }
                        }

                        printer.PrintStringTable( csvName, title, rows );
                    }
                }
            }
        }

        #region Command properties

        /// <summary>
        /// Exiting is always available.
        /// </summary>
        public bool CanExit { get { return true; } }

        /// <summary>
        /// The DiscardAndExit flag is set before the close request is raised, so it is already set
        /// when the close is handled.
        /// </summary>
        public void OnDiscardAndExit()
        {
            DiscardAndExit = true;
            Exit();
        }

        /// <summary>
        /// SaveAndExit is set before the close is requested, in the same way as discard.
        /// </summary>
        public void OnSaveAndExit()
        {
            SaveAndExit = true;
            OnRequestClose();
        }

        public void Exit()
        {
            OnRequestClose();
        }

        /// <summary>
        /// Switching needs more than one language, and it is off while disposing.
        /// </summary>
        public bool CanSwitchLanguage { get
        {
            if (IsDisposing)
            {
                return false;
            }
            return LangMan.Languages.Count > 1;
        } }

        /// <summary>
        /// Moves to the next language in the list and wraps from the last one to the first. For
        /// example, with three languages and index 2 active, index 0 becomes active. The active
        /// language is found by reference, so when no list item is the same instance nothing is
        /// switched, but the refresh below still runs.
        /// </summary>
        public void SwitchLanguage()
        {
            for (int i = 0; i < LangMan.Languages.Count; i++)
            {
                if (ReferenceEquals(LangMan.Languages[i], LangMan.ActiveLanguageKey))
                {
                    SetLanguage(i + 1 < LangMan.Languages.Count ? LangMan.Languages[i + 1] : LangMan.Languages[0], false);
                    break;
                }
            }
            Refresh();
            // Each open workspace is refreshed as well, so its texts are redrawn in the new
            // language.
            foreach (var workspaceViewModel in _workspaces)
            {
                workspaceViewModel.Refresh();
            }
        }

        /// <summary>
        /// Switching the theme is always available.
        /// </summary>
        public bool CanSwitchTheme { get { return true; } }

        /// <summary>
        /// Steps through the theme values by integer, modulo 5. For example, value 4 wraps to 0.
        /// </summary>
        public void SwitchTheme()
        {
            Theme newTheme = (Theme)( ( (int)_currentTheme + 1 ) % 5 );
            SetTheme( newTheme );
        }

        /// <summary>
        /// ENI export needs configuration mode and a selected device node that can generate an ENI.
        /// It is off while disposing.
        /// </summary>
        public bool CanExportEni
        {
            get
            {
                if (IsDisposing)
                {
                    return false;
                }
                return (CurrOpMode == OperationMode.EConfig && SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanGenerateEni);
            }
        }
        /// <summary>
        /// Same conditions as ENI export, but uses the node's CanExportExi.
        /// </summary>
        public bool CanExportExi
        {
            get
            {
                if (IsDisposing)
                {
                    return false;
                }
                return (CurrOpMode == OperationMode.EConfig && SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanExportExi);
            }
        }

        /// <summary>
        /// Checks only the node's own condition before generating. The operation mode and the
        /// disposing state are checked only in CanExportEni.
        /// </summary>
        public void ExportEni()
        {
            if (SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanGenerateEni)
            {
                SelectedDeviceTreeNodeRecursive.GenerateEni();
            }
        }

        /// <summary>
        /// The parameter is the gesture text as a string. A value that is not a string, or is
        /// empty, disables the gesture. Otherwise the menu item with that gesture text is looked up
        /// in _menu and its command's CanExecute(null) decides.
        /// </summary>
        public bool CanExecuteInputGesture(object param)
        {
            string key = param as string;
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            var menu = GetMenuByInputGestureText(_menu, key);
            if ( menu == null )
            {
                return false;
            }
            return menu.Command.CanExecute(null);
        }

        /// <summary>
        /// Runs the matching menu command with a null parameter. Unknown or empty gestures are
        /// ignored. CanExecute is not called here.
        /// </summary>
        public void ExecuteInputGesture(object param)
        {
            string key = param as string;
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            var menu = GetMenuByInputGestureText(_menu, key);
            if (menu == null)
            {
                return;
            }
            menu.Command.Execute(null);
        }

        /// <summary>
        /// Uses the same node check as ExportEni, but generates the ENI variants.
        /// </summary>
        public void ExportEniVariants()
        {
            if ( SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanGenerateEni )
            {
                SelectedDeviceTreeNodeRecursive.GenerateEniVariants();
            }
        }

        public void ExportExi()
        {
            if ( SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanExportExi )
            {
                SelectedDeviceTreeNodeRecursive.ExportExi();
            }
        }

        /// <summary>
        /// Depends only on the selected device node, with no check of operation mode or disposing
        /// state.
        /// </summary>
        public bool CanImportEni { get { return ( SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanImportEni ); } }

        /// <summary>
        /// The guard keeps the node from being dereferenced when nothing is selected.
        /// </summary>
        public void ImportEni()
        {
            if ( !CanImportEni )
                return;

            SelectedDeviceTreeNodeRecursive.ImportEni();
        }

        /// <summary>
        /// The About dialog is always available.
        /// </summary>
        public bool CanShowAboutDlg { get { return true; } }

        public void ShowAboutDlg()
        {
            var viewModel = new AboutDialogViewModel( this );
            ServiceLocator.Resolve<IDialogService>().ShowDialog( this, viewModel );
        }

        /// <summary>
        /// Enabled only when the IO manager reports a log file name and that file exists on disk.
        /// The name is read from the manager for each check.
        /// </summary>
        public bool CanShowLogFile
        {
            get { return ((IEcEniFileIo)EcAppInstance.GlobalIoManager).GetLogFileName() != null && File.Exists(((IEcEniFileIo)EcAppInstance.GlobalIoManager).GetLogFileName()); }
        }
        
        /// <summary>
        /// Opens the log file in the application the system associates with it. It does nothing
        /// when CanShowLogFile is false.
        /// </summary>
        public void ShowLogFile()
        {
            if ( !CanShowLogFile )
                return;

            EcXmlUtility.OpenFileWithDefaultApp( ((IEcEniFileIo)EcAppInstance.GlobalIoManager).GetLogFileName() );
        }

        /// <summary>
        /// Enabled only when a user manual file name is reported and the file exists.
        /// </summary>
        public bool CanShowUserManual
        {
            get { return EcAppInstance.GlobalIoManager.GetUserManualFileName() != null && File.Exists(EcAppInstance.GlobalIoManager.GetUserManualFileName()); }
        }

        /// <summary>
        /// Opens the manual with its default application, after the same check.
        /// </summary>
        public void ShowUserManual()
        {
            if ( !CanShowUserManual )
                return;
           
            EcXmlUtility.OpenFileWithDefaultApp( EcAppInstance.GlobalIoManager.GetUserManualFileName() );
        }

        /// <summary>
        /// With a device node selected, that node decides. With a slave node selected, its parent
        /// device decides. With neither, or a slave that has no device, scanning is off.
        /// </summary>
        public bool CanScanBus
        {
            get {
                if (SelectedDeviceTreeNode != null)
                {
                    return SelectedDeviceTreeNode.CanScan;
                }
                return (SelectedSlaveTreeNode != null && SelectedSlaveTreeNode.DeviceVm != null && SelectedSlaveTreeNode.DeviceVm.CanScan);
            }
        }

        /// <summary>
        /// The scan runs on SelectedDeviceTreeNodeRecursive, after its own CanScan check.
        /// </summary>
        public void ScanBus()
        {
            if (SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanScan)
            {
                SelectedDeviceTreeNodeRecursive.Scan();
            }
        }

        /// <summary>
        /// Editing the topology needs a selected device node that allows it, and configuration
        /// mode. It is off while disposing.
        /// </summary>
        public bool CanEditTopology
        {
            get
            {
                if (IsDisposing)
                {
                    return false;
                }
                if (CurrOpMode != OperationMode.EConfig)
                {
                    return false;
                }
                if (SelectedDeviceTreeNodeRecursive == null
                   || !SelectedDeviceTreeNodeRecursive.CanEditTopology)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Checks the whole CanEditTopology condition again before starting the editor.
        /// </summary>
        public void ShowEditTopology()
        {
            if (CanEditTopology)
            {
                SelectedDeviceTreeNodeRecursive.EditTopology();
            }
        }

        /// <summary>
        /// Same device-or-slave rule as CanScanBus, applied to the self-test scan.
        /// </summary>
        public bool CanSelfTestScan
        {
            get {
                if (SelectedDeviceTreeNode != null)
                {
                    return SelectedDeviceTreeNode.CanSelfScan;
                }
                return (SelectedSlaveTreeNode != null && SelectedSlaveTreeNode.DeviceVm != null && SelectedSlaveTreeNode.DeviceVm.CanSelfScan);
            }
        }

        public void SelfTestScan()
        {
            if (SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanSelfScan)
            {
                SelectedDeviceTreeNodeRecursive.SelfTestScan();
            }
        }

        /// <summary>
        /// In configuration mode with the DIAG boot mode, the rescue scan is always off. Otherwise
        /// the device-or-slave rule of CanScanBus applies.
        /// </summary>
        public bool CanRescueScan
        {
            get
            {
                if ( BootMode.DIAG == ViewModelSettings.BootMode && CurrOpMode == OperationMode.EConfig )
                {
                    return false;
                }
                if ( SelectedDeviceTreeNode != null )
                {
                    return SelectedDeviceTreeNode.CanRescueScan;
                }
                return ( SelectedSlaveTreeNode != null && SelectedSlaveTreeNode.DeviceVm != null && SelectedSlaveTreeNode.DeviceVm.CanRescueScan );
            }
        }

        public void RescueScan()
        {
            if ( SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanRescueScan )
            {
                SelectedDeviceTreeNodeRecursive.RescueScan();
            }
        }

        /// <summary>
        /// Enabled when the selected device node can show the master difference.
        /// </summary>
        public bool CanShowBusMismatchAnalyzer
        {
            get 
            {
                return (SelectedDeviceTreeNodeRecursive != null
                        && SelectedDeviceTreeNodeRecursive.CanShowMasterDiff);
            }
        }

        /// <summary>
        /// Needs a selected device that is marked as line-crossed and has at least one slave.
        /// </summary>
        public bool CanShowLineCrossedAnalyzer
        {
            get
            {
                return SelectedDeviceTreeNodeRecursive != null
                    && SelectedDeviceTreeNodeRecursive.Device.IsLineCrossed
                    && SelectedDeviceTreeNodeRecursive.Device.Slaves.Count != 0;
            }
        }

        private void ShowBusMismatchAnalyzer()
        {
            if ( SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanShowMasterDiff )
            {
                SelectedDeviceTreeNodeRecursive.ShowMasterDiff();
            }
        }

        /// <summary>
        /// Checks only that a device node is selected before opening the analyzer.
        /// </summary>
        private void ShowLineCrossedAnalyzer()
        {
            if ( SelectedDeviceTreeNodeRecursive != null )
            {
                SelectedDeviceTreeNodeRecursive.ShowLineCrossedAnalyzer();
            }
        }

        /// <summary>
        /// Follows the selected device node's CanShowDiagStatistic.
        /// </summary>
        public bool CanShowDiagStatistic
        {
            get
            {
                return (SelectedDeviceTreeNodeRecursive != null
                        && SelectedDeviceTreeNodeRecursive.CanShowDiagStatistic);
            }
        }

        private void ShowDiagStatistic()
        {
            if ( SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanShowDiagStatistic )
            {
                SelectedDeviceTreeNodeRecursive.ShowDiagStatistic();
            }
        }

        /// <summary>
        /// Follows the selected device node's CanShowEoeEndpoint.
        /// </summary>
        public bool CanShowEoeEndpoint
        {
            get
            {
                return ( SelectedDeviceTreeNodeRecursive != null
                        && SelectedDeviceTreeNodeRecursive.CanShowEoeEndpoint );
            }
        }

        private void ShowEoeEndpoint()
        {
            if ( SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanShowEoeEndpoint )
                SelectedDeviceTreeNodeRecursive.ShowEoeEndpoint();
        }

        /// <summary>
        /// Off whenever ProjectTemplate.CmdLinePath is set. Otherwise it is available only in
        /// configuration mode.
        /// </summary>
        public bool CanShowProjectTemplate
        {
            get
            {
                if ( !string.IsNullOrEmpty(ViewModelSettings.ProjectTemplate.CmdLinePath) )
                {
                    return false;
                }
                return CurrOpMode == OperationMode.EConfig;
            }
        }

        /// <summary>
        /// Seeds the dialog with the template path, the activate flag and the ignore-revision flag.
        /// On OK it stores all three, raises CurrentOperationMode so that bindings read it again,
        /// and refreshes the view.
        /// </summary>
        private void ShowProjectTemplate()
        {
            if ( IsDisposing )
            {
                return;
            }

            var vm = new ProjectTemplateDialogViewModel( this )
            {
                ProjectTemplatePath = ViewModelSettings.ProjectTemplate.Path,
                Activate = ViewModelSettings.ProjectTemplate.Activate,
                IgnoreRevision = ViewModelSettings.ProjectTemplate.IgnoreRevision
            };
            IDialogService dialogMan = ServiceLocator.Resolve<IDialogService>();
            dialogMan.ShowDialog( this, vm );
            // As with the other settings dialogs, only an OK result commits the values. Any other
            // result leaves the settings unchanged.
            if ( vm.DialogResult != DialogResultType.OK )
                return;

            ViewModelSettings.ProjectTemplate.Path = vm.ProjectTemplatePath;
            ViewModelSettings.ProjectTemplate.Activate = vm.Activate;
            ViewModelSettings.ProjectTemplate.IgnoreRevision = vm.IgnoreRevision;
            OnPropertyChanged( "CurrentOperationMode" );
            RefreshView();
        }

        public bool CanShowCaptureFile
        {
            get
            {
                return CurrOpMode == OperationMode.EConfig;
            }
        }

        public bool CanShowPcapFile
        {
            get
            {
                return CurrOpMode == OperationMode.EConfig;
            }
        }

        public bool CanShowFoeFile
        {
            get
            {
                return CurrOpMode == OperationMode.EConfig;
            }
        }

        /// <summary>
        /// In inspector mode the dialog is seeded with fixed values whatever the stored settings
        /// are: no IP address in the file name, process data collected, no ESI files, no SDO info
        /// service, zero EEPROM and register sizes, and empty CoE object lists. On OK the dialog's
        /// values are written back and the view is refreshed.
        /// </summary>
        private void ShowCaptureFile()
        {
            if ( IsDisposing )
            {
                return;
            }

            var vm = new CaptureFileDialogViewModel( this )
            {
                Folder = ViewModelSettings.CaptureFileSettings.Folder,
                BaseFileName = ViewModelSettings.CaptureFileSettings.BaseFileName,
                AddDateToFileName = ViewModelSettings.CaptureFileSettings.AddDateToFileName,
                AddTimeToFileName = ViewModelSettings.CaptureFileSettings.AddTimeToFileName,
                AddIpAddressToFileName = !ViewModelSettings.UseEcInspectorMode && ViewModelSettings.CaptureFileSettings.AddIpAddressToFileName,
                AutomaticIntervalInMin = EcDefaultSettings.CaptureFileAutomaticInternalInMin,
                AutomaticMaxCount = ViewModelSettings.CaptureFileCollectSettings.AutomaticMaxCount,
                CollectProcessData = ViewModelSettings.UseEcInspectorMode || ViewModelSettings.CaptureFileCollectSettings.CollectProcessData,
                HasEsiFiles = !ViewModelSettings.UseEcInspectorMode,
                UseSdoInfoService = !ViewModelSettings.UseEcInspectorMode && ViewModelSettings.CaptureFileCollectSettings.UseSdoInfoService,
                EepromSize = ViewModelSettings.UseEcInspectorMode ? (UInt16)0 : ViewModelSettings.CaptureFileCollectSettings.EepromSize,
                EscRegisterSize = ViewModelSettings.UseEcInspectorMode ? (UInt16)0 : ViewModelSettings.CaptureFileCollectSettings.EscRegisterSize,
                CollectCoeOdOfSlaves = ViewModelSettings.UseEcInspectorMode ? "": ViewModelSettings.CaptureFileCollectSettings.CollectCoeOdOfSlaves,
                CollectCoeOdObjects = ViewModelSettings.UseEcInspectorMode ? "" : ViewModelSettings.CaptureFileCollectSettings.CollectCoeOdObjects
            };

            // When no folder is stored, the dialog shows the IO manager's capture path. The
            // setting itself changes only if the user confirms with OK.
            if (String.IsNullOrEmpty(ViewModelSettings.CaptureFileSettings.Folder))
            {
                vm.Folder = EcAppInstance.GlobalIoManager.GetCapturePath();
            }

            // The stored slave selection becomes a mode index: "" is 0 (none), "*" is 1 (all
            // slaves), and any other text is 2 (an explicit list, kept in the text).
            if (vm.CollectCoeOdOfSlaves.Length == 0)
            {
                vm.CollectCoeOdOfSlavesSelectedMode = 0;
            }
            else if (vm.CollectCoeOdOfSlaves.Equals("*"))
            {
                vm.CollectCoeOdOfSlavesSelectedMode = 1;
            }
            else
            {
                vm.CollectCoeOdOfSlavesSelectedMode = 2;
            }

            // The stored notifications are a semicolon-separated list. Each name that matches a
            // dialog entry selects that entry, and unknown names are ignored. For example, "A;B"
            // selects entries A and B.
            if (!String.IsNullOrEmpty(EcDefaultSettings.CaptureFileAutomaticNotifications))
            {
                var notifications = EcDefaultSettings.CaptureFileAutomaticNotifications.Split(';');
                for (int i = 0; i < notifications.Length; i++)
                {
                    string notification = notifications[i];
                    var entry =
                        vm.AutomaticNotifications.FirstOrDefault(
                            n => n.Name.Equals(notification));
                    if (entry != null)
                    {
                        entry.IsSelected = true;
                    }
                }
            }

            IDialogService dialogMan = ServiceLocator.Resolve<IDialogService>();
            dialogMan.ShowDialog( this, vm );
            if ( vm.DialogResult != DialogResultType.OK )
                return;

            ViewModelSettings.CaptureFileSettings.Folder = vm.Folder;
            ViewModelSettings.CaptureFileSettings.BaseFileName = vm.BaseFileName;
            ViewModelSettings.CaptureFileSettings.AddDateToFileName = vm.AddDateToFileName;
            ViewModelSettings.CaptureFileSettings.AddTimeToFileName = vm.AddTimeToFileName;
            ViewModelSettings.CaptureFileSettings.AddIpAddressToFileName = vm.AddIpAddressToFileName;
            EcDefaultSettings.CaptureFileAutomaticInternalInMin = vm.AutomaticIntervalInMin;
            ViewModelSettings.CaptureFileCollectSettings.AutomaticMaxCount = vm.AutomaticMaxCount;
            ViewModelSettings.CaptureFileCollectSettings.CollectProcessData = vm.CollectProcessData;
            // In inspector mode the SDO info service is stored as true, whatever the dialog's
            // value.
            ViewModelSettings.CaptureFileCollectSettings.UseSdoInfoService = vm.UseSdoInfoService || ViewModelSettings.UseEcInspectorMode;
            ViewModelSettings.CaptureFileCollectSettings.EepromSize = vm.EepromSize;
            ViewModelSettings.CaptureFileCollectSettings.EscRegisterSize = vm.EscRegisterSize;
            ViewModelSettings.CaptureFileCollectSettings.CollectCoeOdObjects = vm.CollectCoeOdObjects;
            // Turns the mode index back into the stored form. Only mode 2 keeps the text the user
            // entered.
            if (vm.CollectCoeOdOfSlavesSelectedMode == 0)
            {
                ViewModelSettings.CaptureFileCollectSettings.CollectCoeOdOfSlaves = "";
            }
            else if (vm.CollectCoeOdOfSlavesSelectedMode == 1)
            {
                ViewModelSettings.CaptureFileCollectSettings.CollectCoeOdOfSlaves = "*";
            }
            else
            {
                ViewModelSettings.CaptureFileCollectSettings.CollectCoeOdOfSlaves = vm.CollectCoeOdOfSlaves;
            }

            // The list is built again from scratch, with ";" only between names. For example,
            // selected entries A and B give "A;B", and no selection gives an empty string.
            EcDefaultSettings.CaptureFileAutomaticNotifications = "";
            foreach (var entry in vm.AutomaticNotifications)
            {
                if (entry.IsSelected)
                {
                    if (EcDefaultSettings.CaptureFileAutomaticNotifications.Length > 0)
                    {
                        EcDefaultSettings.CaptureFileAutomaticNotifications += ";";
                    }
                    EcDefaultSettings.CaptureFileAutomaticNotifications += entry.Name;
                }
            }

            OnPropertyChanged("CurrentOperationMode");
            RefreshView();
        }

        /// <summary>
        /// Seeds the pcap dialog from the stored settings. The extension "pcapng" selects pcapng,
        /// and any other value selects classic pcap. On OK everything is written back and the view
        /// is refreshed.
        /// </summary>
        private void ShowPcapFile()
        {
            if (IsDisposing)
            {
                return;
            }

            var vm = new PcapFileDialogViewModel(this)
            {
                Folder = ViewModelSettings.PcapFileSettings.Folder,
                BaseFileName = ViewModelSettings.PcapFileSettings.BaseFileName,
                AddDateToFileName = ViewModelSettings.PcapFileSettings.AddDateToFileName,
                AddTimeToFileName = ViewModelSettings.PcapFileSettings.AddTimeToFileName,
                UsePcap = !ViewModelSettings.PcapFileSettings.FileExtension.Equals("pcapng"),
                UsePcapng = ViewModelSettings.PcapFileSettings.FileExtension.Equals("pcapng"),
                CreateNewFiles = ViewModelSettings.PcapFileSettings.CreateNewFiles,
                UsePackets = ViewModelSettings.PcapFileSettings.UsePackets,
                UseMegabytes = ViewModelSettings.PcapFileSettings.UseMegabytes,
                NumOfPackets = ViewModelSettings.PcapFileSettings.NumOfPackets,
                NumOfMegabytes = ViewModelSettings.PcapFileSettings.NumOfMegabytes,
                NumOfFiles = ViewModelSettings.PcapFileSettings.NumOfFiles
            };
            // An empty stored folder is shown as the IO manager's pcap path.
            if (String.IsNullOrEmpty(ViewModelSettings.PcapFileSettings.Folder))
            {
                vm.Folder = EcAppInstance.GlobalIoManager.GetPcapPath();
            }
            
            IDialogService dialogMan = ServiceLocator.Resolve<IDialogService>();
            dialogMan.ShowDialog(this, vm);
            if (vm.DialogResult != DialogResultType.OK)
                return;

            ViewModelSettings.PcapFileSettings.Folder = vm.Folder;
            ViewModelSettings.PcapFileSettings.BaseFileName = vm.BaseFileName;
            ViewModelSettings.PcapFileSettings.AddDateToFileName = vm.AddDateToFileName;
            ViewModelSettings.PcapFileSettings.AddTimeToFileName = vm.AddTimeToFileName;
            // The extension is always stored as "pcap" or "pcapng", whatever value it had before.
            ViewModelSettings.PcapFileSettings.FileExtension = vm.UsePcapng ? "pcapng" : "pcap";
            ViewModelSettings.PcapFileSettings.CreateNewFiles = vm.CreateNewFiles;
            ViewModelSettings.PcapFileSettings.UsePackets = vm.UsePackets;
            ViewModelSettings.PcapFileSettings.UseMegabytes = vm.UseMegabytes;
            ViewModelSettings.PcapFileSettings.NumOfPackets = vm.NumOfPackets;
            ViewModelSettings.PcapFileSettings.NumOfMegabytes = vm.NumOfMegabytes;
            ViewModelSettings.PcapFileSettings.NumOfFiles = vm.NumOfFiles;

            RefreshView();
        }

        /// <summary>
        /// Edits only the FoE folder. An empty stored path is shown as the IO manager's FoE path,
        /// and the value is kept only on OK.
        /// </summary>
        private void ShowFoeFile()
        {
            if (IsDisposing)
            {
                return;
            }

            var vm = new FoeFileDialogViewModel(this)
            {
                Folder = EcDefaultSettings.FoeFolderPath
            };
            if (String.IsNullOrEmpty(EcDefaultSettings.FoeFolderPath))
            {
                vm.Folder = EcAppInstance.GlobalIoManager.GetFoePath();
            }
            
            IDialogService dialogMan = ServiceLocator.Resolve<IDialogService>();
            dialogMan.ShowDialog(this, vm);
            if (vm.DialogResult != DialogResultType.OK)
                return;

            EcDefaultSettings.FoeFolderPath = vm.Folder;

            RefreshView();
        }

        /// <summary>
        /// Follows the selected device node's CanClearErrorCounters.
        /// </summary>
        public bool CanClearErrorCounters
        {
            get
            {
                return SelectedDeviceTreeNodeRecursive != null
                       && SelectedDeviceTreeNodeRecursive.CanClearErrorCounters;
            }
        }

        /// <summary>
        /// Checks the node's condition again before clearing the error counters.
        /// </summary>
        private void ClearErrorCounters()
        {
            if ( SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanClearErrorCounters )
            {
                SelectedDeviceTreeNodeRecursive.ClearErrorCounters();
            }
        }

        /// <summary>
        /// Follows the selected device node's CanClearTreeWarnings.
        /// </summary>
        public bool CanClearTreeWarnings
        {
            get
            {
                return SelectedDeviceTreeNodeRecursive != null
                       && SelectedDeviceTreeNodeRecursive.CanClearTreeWarnings;
            }
        }

        /// <summary>
        /// Checks the node's condition again before clearing the tree warnings.
        /// </summary>
        private void ClearTreeWarnings()
        {
            if ( SelectedDeviceTreeNodeRecursive != null && SelectedDeviceTreeNodeRecursive.CanClearTreeWarnings )
            {
                SelectedDeviceTreeNodeRecursive.ClearTreeWarnings();
            }
        }

        #endregion

    }
}
