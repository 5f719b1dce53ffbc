namespace EcViewModel.ItemVM
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Linq;

    using DialogsVM;
    using DialogService;
    using SeldaLor;
    using EcResources;

    /// <summary>
    /// Class for welcome page ViewModel
    /// </summary>
    public class WelcomePageViewModel: ViewModelBase
    {
        #region private fields
        /// <summary>
        /// main dialog VM
        /// </summary>
        private readonly MainDialogViewModel _mainDialogViewModel;

        /// <summary>
        /// property whether the recent files header is visible or not
        /// </summary>
        private Visibility _visibilityOfRecentFiles;
        #endregion

        #region public classes
        /// <summary>
        /// master unit item class
        /// </summary>
        public class MasterUnitItem
        {
            /// <summary>
            /// Gets or sets Command
            /// </summary>
            public ICommand Command 
            { 
                get; 
                set; 
            }

            /// <summary>
            /// Gets or sets Icon
            /// </summary>
            public BitmapImage Icon 
            { 
                get; 
                set; 
            }
            
            /// <summary>
            /// Gets or sets Name
            /// </summary>
            public string Name 
            { 
                get; 
                set; 
            }

            /// <summary>
            /// Gets or sets SubName
            /// </summary>
            public string SubName
            {
                get;
                set;
            }
        }

        /// <summary>
        /// class - adding a device 
        /// </summary>
        public class AddMasterUnitCommand : ICommand
        {
            /// <summary>
            /// property id of the assigned network adapter
            /// </summary>
            private const int NetworkAdapterAssignedProperty = 2;

            /// <summary>
            /// master unit to add
            /// </summary>
            private readonly EcEmi _emi;

            /// <summary>
            /// main dialog view model
            /// </summary>
            private readonly MainDialogViewModel _vm;

            /// <summary>
            /// Initializes a new instance of the <see cref="AddMasterUnitCommand"/> class.
            /// </summary>
            /// <param name="vm">The view model</param>
            /// <param name="emi">The emi master unit</param>
            public AddMasterUnitCommand(MainDialogViewModel vm, EcEmi emi)
            {
                _vm = vm;
                _emi = emi;
            }

            /// <summary>
            /// Test whether this command can be executed 
            /// </summary>
            /// <param name="parameter">Command parameter</param>
            /// <returns>True if fewer than 10 devices exist and the configuration mode is active</returns>
            [DebuggerStepThrough]
            public bool CanExecute(object parameter)
            {
                // Adding is blocked once 10 devices exist or when the tool is not in configuration
                // mode. This also disables the tile through the bound command.
                return _vm.IoDevicesVm.Children.Count < 10 && _vm.CurrOpMode == OperationMode.EConfig;
            }

            /// <summary>
            /// CanExecuteChanged event
            /// </summary>
            public event EventHandler CanExecuteChanged 
            { 
                // CanExecute is requeried through WPF's CommandManager, so the button state
                // follows device count and mode without explicit notification.
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            /// <summary>
            /// Implements the command: Add the master unit to the configuration
            /// </summary>
            /// <param name="parameter">Command parameter</param>
            public void Execute(object parameter)
            {
                var appInstance = _vm.AppInstance;
                var device = EcDevice.CreateDevice(appInstance.Configuration, _emi);

                // A stored adapter is never overwritten. The last selected adapter is applied only
                // when the master unit has none assigned (value 0) and the index is above 0 and
                // inside the new device's adapter list. Index 0 is never applied by this step.
                if (_emi.LocalSystemGrp["NetworkAdapter"].GetAsUint32((EcEmiProperty.EObject)NetworkAdapterAssignedProperty) == 0 &&
                   _vm.LastSelectedNetworkAdapter > 0 && _vm.LastSelectedNetworkAdapter < device.NetworkAdapters.Count)
                {
                    device.AssignedNetworkAdapter = device.NetworkAdapters[_vm.LastSelectedNetworkAdapter];
                }

                appInstance.Configuration.AddDevice(device);
                // The tree view is refreshed before selection so that the newly added device has a
                // node to select.
                _vm.UpdateTreeView();
                _vm.SelectNodeByDevice(device);
           }
        }

        /// <summary>
        /// class - loading a recent file
        /// </summary>
        public class LoadRecentFileCommand : ICommand
        {
            /// <summary>
            /// file to load
            /// </summary>
            private readonly string _file;

            /// <summary>
            /// main dialog view model
            /// </summary>
            private readonly MainDialogViewModel _vm;

            /// <summary>
            /// Initializes a new instance of the <see cref="LoadRecentFileCommand"/> class.
            /// </summary>
            /// <param name="vm">The view model</param>
            /// <param name="file">The configuration file name</param>
            public LoadRecentFileCommand(MainDialogViewModel vm, string file)
            {
                _vm = vm;
                _file = file;
            }

            /// <summary>
            /// Test whether this command can be executed 
            /// </summary>
            /// <param name="parameter">Command parameter</param>
            /// <returns>True if a configuration can be loaded</returns>
            [DebuggerStepThrough]
            public bool CanExecute(object parameter)
            {
                return _vm.CanLoad;
            }

            /// <summary>
            /// CanExecuteChanged event
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            /// <summary>
            /// Implements the command: Load recent file
            /// </summary>
            /// <param name="parameter">Command parameter</param>
            public void Execute(object parameter)
            {
                // The user gets a chance to save the current configuration. If the dialog reports
                // false, nothing is loaded and the mode stays unchanged.
                if (!_vm.ShowSaveDialog())
                {
                    return;
                }

                // Configuration mode is set before loading, so the loaded file opens in that mode.
                _vm.SetMode(OperationMode.EConfig);
                _vm.LoadConfiguration(_file, true);
            }
        }

        /// <summary>
        /// class - executing a get started
        /// </summary>
        public class OpenGetStartedCommand : ICommand
        {
            /// <summary>
            /// main dialog view model
            /// </summary>
            private readonly MainDialogViewModel _vm;

            /// <summary>
            /// mode of the configurastion to be opened
            /// </summary>
            private readonly CfgMasterGeneralViewModel.EWelcomePageMode _mode;

            /// <summary>
            /// Whether the command was handled or not yet
            /// </summary>
            private bool _handledCommand;

            /// <summary>
            /// Initializes a new instance of the <see cref="OpenGetStartedCommand"/> class.
            /// </summary>
            /// <param name="vm">The view model</param>
            /// <param name="mode">The welcome page mode to apply</param>
            public OpenGetStartedCommand(MainDialogViewModel vm, CfgMasterGeneralViewModel.EWelcomePageMode mode)
            {
                _vm = vm;
                _mode = mode;
            }
           
            /// <summary>
            /// Test whether this command can be executed 
            /// </summary>
            /// <param name="parameter">Command parameter</param>
            /// <returns>True if the command is not being handled and a configuration can be loaded</returns>
            [DebuggerStepThrough]
            public bool CanExecute(object parameter)
            {
                return !_handledCommand && _vm.CanLoad;
            }

            /// <summary>
            /// CanExecuteChanged event
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            /// <summary>
            /// Implements the command: Select a master unit, add it and apply the welcome page mode
            /// </summary>
            /// <param name="parameter">Command parameter</param>
            public void Execute(object parameter)
            {
                // Set before the modal dialog opens, so CanExecute returns false and a second
                // click or selection cannot start another selection. It is cleared only on cancel.
                // After a unit is added, this get-started entry stays disabled until Update
                // creates new commands.
                _handledCommand = true;                             // ignore command while selecting master unit  

                // setup dialog
                var viewModel = new SelectMasterUnitDialogViewModel(_vm);
                var dialogService = ServiceLocator.Resolve<IDialogService>();
                dialogService.ShowDialog(_vm, viewModel);

                // A cancelled dialog adds no device and leaves the configuration unchanged.
                if (!viewModel.OkPressed)
                {
                    _handledCommand = false;                        // Abort: reactivate command
                    return;
                }

                var appInstance = _vm.AppInstance;
                var device = EcDevice.CreateDevice(appInstance.Configuration, viewModel.GetSelectedEmi());

                appInstance.Configuration.AddDevice(device);
                _vm.UpdateTreeView();
                // The tree is rebuilt before selecting, so the node for the new device exists to
                // be found.
                _vm.SelectNodeByDevice(device);

                // Relies on SelectNodeByDevice having made the new device the selected tree node.
                // If the "General" view model is not a CfgMasterGeneralViewModel, the mode is not
                // applied.
                CfgMasterGeneralViewModel vmDevice = _vm.SelectedDeviceTreeNode.ViewModels["General"] as CfgMasterGeneralViewModel;
                if (vmDevice != null)
                {
                    vmDevice.CheckWelcomePageMode(_mode);
                }
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the list of MasterUnit devices
        /// </summary>
        public List<MasterUnitItem> MasterUnits
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the list of recent files
        /// </summary>
        public List<MasterUnitItem> RecentFiles
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the list of 'GetStart' entries
        /// </summary>
        public List<MasterUnitItem> GetStartedFiles
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the selected master unit item
        /// </summary>
        public MasterUnitItem SelectedMasterUnit
        {
            // Always returns null, so the list keeps no selection and choosing the same tile again
            // raises the setter again. The setter acts as a click handler: it runs the item's
            // command only when CanExecute allows it.
            get { return null; }

            set
            {
                // A null value here throws. Binding code that clears the selection must not pass
                // null.
                if (value.Command.CanExecute(null))
                {
                    value.Command.Execute(null);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected recent file
        /// </summary>
        public MasterUnitItem SelectedRecentFile
        {
            // Always returns null, so choosing the same recent file again runs its command again.
            get { return null; }

            set
            {
                if (value.Command.CanExecute(null))
                {
                    value.Command.Execute(null);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected 'GetStart' entry
        /// </summary>
        public MasterUnitItem SelectedGetStartedFiles
        {
            // Always returns null, so the same entry can be chosen repeatedly.
            get { return null; }

            set
            {
                if (value.Command.CanExecute(null))
                {
                    value.Command.Execute(null);
                }
            }
        }

        /// <summary>
        /// Gets or sets VisibilityOfRecentFiles
        /// </summary>
        public Visibility VisibilityOfRecentFiles
        {
            get
            {
                return _visibilityOfRecentFiles;
            }

            set
            {
                // The property-changed event is raised only on a real change.
                if (_visibilityOfRecentFiles == value)
                {
                    return;
                }

                _visibilityOfRecentFiles = value;
                OnPropertyChanged("VisibilityOfRecentFiles");
            }
        }
        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="WelcomePageViewModel"/> class.
        /// </summary>
        /// <param name="mainDialogViewModel">The main dialog ViewModel</param>
        public WelcomePageViewModel(MainDialogViewModel mainDialogViewModel)
        {
            _mainDialogViewModel = mainDialogViewModel;
            // Builds all three lists once. Update must be called again to reflect new master
            // units, recent files or the welcome page flags.
            Update();                       // init lists
        }
        #endregion

        #region public methods
        /// <summary>
        /// Update any client area fields
        /// </summary>
        public void Update()
        {
            // ------ 1. add all master units 
            MasterUnits = new List<MasterUnitItem>();
            // With no master units the list stays empty but is still replaced and announced.
            if  (_mainDialogViewModel.AppInstance.EmiManager.Emis.Count != 0) 
            {
                foreach (EcEmi emi in _mainDialogViewModel.AppInstance.EmiManager.Emis)
                {
                    AddMasterUnitCommand miCommand = new AddMasterUnitCommand(_mainDialogViewModel, emi);
                    MasterUnits.Add(new MasterUnitItem
                                    {
                                        Command = miCommand,
                                        Name = emi.Description,
                                        Icon = IconManager["logo@ico"]
                                    }); 
                }
            }

            // The lists are plain List objects replaced on each update. The view sees changes only
            // through these property-changed calls, not through item changes.
            OnPropertyChanged("MasterUnits");

            // ------ 2. add recent files
            VisibilityOfRecentFiles = Visibility.Collapsed;
            RecentFiles = new List<MasterUnitItem>();
           
            if (_mainDialogViewModel.RecentFiles != null && _mainDialogViewModel.RecentFiles.Count > 0)
            {
                foreach (string file in _mainDialogViewModel.RecentFiles)
                {
                    string name = file;
                    // Only paths longer than 30 characters are shortened. Shorter ones are shown
                    // unchanged. The command always gets the full path, never the shortened name.
                    if (name.Length > 30)
                    {
                        string[] paths = file.Split('\\');
                        string filename = Path.GetFileName(file);

                        if (filename.Length > 25)
                        {
                            // Keeps the first 15 and the last 5 characters around "...". A
                            // 40-character name becomes 23 characters, short enough to fit the
                            // tile.
                            filename = filename.Substring(0, 15) + "..." + filename.Substring(filename.Length - 5, 5);
                        }  

                        // The shortened form is the root, then the first folder when the path has
                        // more than three parts, then "\..\" and the file name.
                        // "C:\Projects\Plant\Line1\cfg.xml" becomes "C:\Projects\..\cfg.xml". With
                        // three parts or fewer, the form is the root, "..\" and the file name.
                        // paths[0] holds the drive part, so paths[1] is the first folder.
                        name = Path.GetPathRoot(file) + (paths.Length > 3 ? paths[1] + @"\..\" : @"..\") + filename;
                    }

                    RecentFiles.Add(new MasterUnitItem
                    {
                        Name = name,
                        Icon = IconManager["logo@ico"],
                        Command = new LoadRecentFileCommand(_mainDialogViewModel, file)
                    }); 
                }

                // Raised only when recent files exist. If the previous list had entries and the
                // new one is empty, no RecentFiles change is announced, only the visibility
                // change.
                OnPropertyChanged("RecentFiles");
                VisibilityOfRecentFiles = Visibility.Visible;
            }

            // ---- 3. add 'get started' entries
            int welcomeItems = EcOemDataManager.Instance.GetAsInt("WelcomePageMode");

            // GetStartedFiles is replaced and announced once all entries are added, so a bound
            // view gets the new list after a later Update.
            GetStartedFiles = new List<MasterUnitItem>();
            // WelcomePageMode is a bit mask: 1 offline, 2 online, 4 remote configuration, 8 remote
            // diagnosis, 16 local diagnosis, 32 simulator. A value of 0 shows no get-started
            // entries.
            if ((welcomeItems & 1) != 0)
            {
                GetStartedFiles.Add(new MasterUnitItem
                                    {
                                        Name = LangMan[(int)ID.eGetStarted0].Text,                          // offline configuration
                                        SubName = LangMan[(int)ID.eGetStarted0].Tooltip,
                                        Icon = IconManager["welcome_cfg0@png"],
                                        Command = new OpenGetStartedCommand(_mainDialogViewModel, CfgMasterGeneralViewModel.EWelcomePageMode.EOfflineConfiguration)
                                    });
            }

            if ((welcomeItems & 2) != 0)
            {
                GetStartedFiles.Add(new MasterUnitItem
                {
                    Name = LangMan[(int)ID.eGetStarted1].Text,                          // online configuration
                    SubName = LangMan[(int)ID.eGetStarted1].Tooltip,
                    Icon = IconManager["welcome_cfg1@png"],
                    Command = new OpenGetStartedCommand(_mainDialogViewModel, CfgMasterGeneralViewModel.EWelcomePageMode.EOnlineConfiguration)
                });
            }

            if ((welcomeItems & 4) != 0)
            {
                GetStartedFiles.Add(new MasterUnitItem
                {
                    Name = LangMan[(int)ID.eGetStarted2].Text,                          // remote configuration
                    SubName = LangMan[(int)ID.eGetStarted2].Tooltip,
                    Icon = IconManager["welcome_cfg2@png"],
                    Command = new OpenGetStartedCommand(_mainDialogViewModel, CfgMasterGeneralViewModel.EWelcomePageMode.ERemoteConfiguration)
                });
            }

            if ((welcomeItems & 8) != 0)
            {
                GetStartedFiles.Add(new MasterUnitItem
                {
                    Name = LangMan[(int)ID.eGetStarted3].Text,                          // remote diagnosis
                    SubName = LangMan[(int)ID.eGetStarted3].Tooltip,
                    Icon = IconManager["welcome_diag@png"],
                    Command = new OpenGetStartedCommand(_mainDialogViewModel, CfgMasterGeneralViewModel.EWelcomePageMode.ERemoteDiagnosis)
                });
            }

            // Flag 32 is checked before flag 16, so the simulator entry appears before local
            // diagnosis. This order sets the display order, not the bit order.
            if ((welcomeItems & 32) != 0)
            {
                GetStartedFiles.Add(new MasterUnitItem
                {
                    Name = LangMan[(int)ID.eGetStarted5].Text,                          // simulator configuration
                    SubName = LangMan[(int)ID.eGetStarted5].Tooltip,
                    Icon = IconManager["welcome_sim@png"],
                    Command = new OpenGetStartedCommand(_mainDialogViewModel, CfgMasterGeneralViewModel.EWelcomePageMode.EOfflineConfigurationSimulator)
                });
            }

            if ((welcomeItems & 16) != 0)
            {
                GetStartedFiles.Add(new MasterUnitItem
                {
                    Name = LangMan[(int)ID.eGetStarted4].Text,                          // local diagnosis
                    SubName = LangMan[(int)ID.eGetStarted4].Tooltip,
                    Icon = IconManager["welcome_diag2@png"],
                    Command = new OpenGetStartedCommand(_mainDialogViewModel, CfgMasterGeneralViewModel.EWelcomePageMode.EOfflineDiagnosis)
                });
            }

            OnPropertyChanged("GetStartedFiles");
        }
        #endregion
    }
}
