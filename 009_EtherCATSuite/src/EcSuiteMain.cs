/*
 * Supplies the WPF view models behind an EtherCAT configuration suite's tree: a base class that
 * runs project operations (new, open, save, close, mode switches, dialogs) on a shared
 * MainDialogViewModel, a derived class that exposes them as lazily built RelayCommands and keeps a
 * text log, and a per-device extension carrying example commands. Each project operation detaches
 * the notification handler from the current devices, resets the main view model, builds or loads
 * devices, re-attaches the handler, and then calls UpdateIoDevicesViewModel to rebuild the IO
 * devices node and this node's children. Device notifications and memory-logger entries are queued
 * under a lock and turned into log lines by a one-second DispatcherTimer tick, which prepends them
 * to SuiteLog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using EcViewModel;
using EcViewModel.TreeVM;
using SeldaLor;
using Microsoft.Win32;
using System.Windows.Threading;
using EcResources.Logger;
using System.Windows.Input;
using EcViewResources;

namespace EtherCATSuite
{
    /// <summary>
    /// ViewModel of an EtherCAT device
    /// </summary>
    public class EcSuiteDeviceViewModel : TreeViewSubItemViewModel
    {
        #region attributes

        // externally assigned external objects
        private readonly MainDialogViewModel _mainDialogVm;
       
        #endregion

        #region constructor
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="mainDialogVm"></param>
        public EcSuiteDeviceViewModel(MainDialogViewModel mainDialogVm)
            : base(null)
        {
            // Kept so CanShowProcessImage can read the IO devices collection; a null argument
            // would make that getter throw when the command is evaluated.
            _mainDialogVm = mainDialogVm;
        }
        #endregion

        #region Example1

        // internal objects
        private RelayCommand _example1;

        /// <summary>
        /// The RelayCommand is created on the first read and cached in _example1, so every later
        /// read returns the same instance.
        /// </summary>
        public System.Windows.Input.ICommand Example1Command
        {
            get
            {
                return _example1 ??
                    (_example1 = new RelayCommand(param => Example1(), param => CanOpenEtherCatDialog));
            }
        }

        // implementation
        private bool CanOpenEtherCatDialog
        {
            // Constant true, so Example1Command is always enabled.
            get { return true; }
        }

        public void Example1()
        {
            System.Windows.MessageBox.Show("Example 1 click");
        }
        #endregion

        #region Example2

        // internal objects
        private RelayCommand _example2;

        public System.Windows.Input.ICommand Example2Command
        {
            get
            {
                // Same lazy create-and-cache pattern as Example1Command, with CanExportEni as the
                // can-execute predicate.
                return _example2 ??
                    (_example2 = new RelayCommand(param => Example2(), param => CanExportEni));
            }
        }

        // implementation
        private bool CanExportEni
        {
            // Constant true; this private property is separate from the public CanExportEni of
            // EcSuiteTreeViewModelBase, which checks the device count.
            get { return true; }
        }

        public void Example2()
        {
            System.Windows.MessageBox.Show("Example 2 click");
        }
        #endregion

        #region Example3

        // internal objects
        private RelayCommand _example3;

        public System.Windows.Input.ICommand Example3Command
        {
            get
            {
                // Unlike the other two examples, this command's enabled state depends on project
                // content, through CanShowProcessImage.
                return _example3 ??
                       (_example3 = new RelayCommand(param => Example3(), param => CanShowProcessImage));
            }
        }

        private bool CanShowProcessImage
        {
            // True only while the main view model's IO devices node has at least one child; with
            // zero devices, Example3Command is disabled.
            get { return _mainDialogVm.IoDevicesVm.Children.Count > 0; }
        }

        public void Example3()
        {
            System.Windows.MessageBox.Show("Example 3 click");
        }

        #endregion
    }

    /// <summary>
    /// ViewModel of the IO devices tree
    /// </summary>
    public class EcSuiteIoDevicesViewModel : TreeViewSubItemViewModel
    {
        /// <summary>
        /// constructor
        /// </summary>
        public EcSuiteIoDevicesViewModel()
            : base(null)
        {
        }

        public override string DisplayName
        {
            get
            {
                // Fixed name that OpenProject and SaveProject pass to LoadConfiguration and
                // SaveConfiguration, so changing it changes the name those calls receive.
                return "EtherCAT";
            }
        }
    }

    /// <summary>
    /// The parent ViewModel class
    /// </summary>
    public class EcSuiteTreeViewModelBase: TreeViewSubItemViewModel
    {
        #region attributes

        // externally assigned objects
        private readonly MainDialogViewModel _mainDialogViewModel;
        /// <summary>
        /// Node whose Children UpdateIoDevicesViewModel rebuilds and whose DisplayName names the
        /// configuration in load and save.
        /// </summary>
        private readonly EcSuiteIoDevicesViewModel _ioDevicesViewModel;

        #endregion

        #region public properties

        /// <summary>
        /// Get the reference to the 'Main' ViewModel
        /// </summary>
        public MainDialogViewModel MainDialogView
        {
            // Also used by the derived class's constructor to reach the Logger.
            get { return _mainDialogViewModel; }
        }

        /// <summary>
        /// Flags to indicate if menu or toolbar actions are allowed to let them appear in greyed state
        /// </summary>
        protected bool CanNewProject { get { return true; } }
        /// <summary>
        /// Project-level flags are constant true, so the related commands are never greyed out.
        /// </summary>
        protected bool CanOpenProject { get { return true; } }
        protected bool CanSaveProject { get { return true; } }
        protected bool CanCloseProject { get { return true; } }

        public bool CanExit { get { return true; } }
        public bool CanOpenEtherCat { get { return true; } }
        /// <summary>
        /// Forwarded from the main view model; EditEsiFiles also checks it before acting.
        /// </summary>
        public bool CanEditEsiFiles { get { return _mainDialogViewModel.CanEditEsiFiles; } }
        public bool CanProcessImage { get { return true; } }
        /// <summary>
        /// Requires at least one IO device child; ExportEni returns false without doing anything
        /// when it is false.
        /// </summary>
        public bool CanExportEni { get { return _mainDialogViewModel.IoDevicesVm.Children.Count > 0; } }
        public bool CanChangeLanguage { get { return true; } }
        /// <summary>
        /// Forwarded from the main view model; ShowLogFile returns false when it is false.
        /// </summary>
        public bool CanShowLog { get { return _mainDialogViewModel.CanShowLogFile; } }
        #endregion

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mainDialogViewModel">The reference to the 'Main' ViewModel</param>
        /// <param name="ioDevicesViewModel">The ViewModel of the IO Devices</param>
        protected EcSuiteTreeViewModelBase(MainDialogViewModel mainDialogViewModel, EcSuiteIoDevicesViewModel ioDevicesViewModel)
            : base(null)
        {
            // Both references are stored as given and used by every project operation below
            // without null checks.
            _mainDialogViewModel = mainDialogViewModel;
            _ioDevicesViewModel = ioDevicesViewModel;
        }

        #endregion

        #region logging
        /// <summary>
        /// Does nothing here; EcSuiteTreeViewModel overrides it to prepend text to SuiteLog.
        /// </summary>
        public virtual void LogMsg(string msg)
        {
        }

        /// <summary>
        /// Does nothing here; the override empties SuiteLog.
        /// </summary>
        public virtual void ClearLog()
        {
        }
        #endregion
 
        /// <summary>
        /// SuiteHandler
        /// </summary>
        /// 
        /// <returns>True in case of success</returns>
        public bool NewProject()
        {
            // Wait cursor for the whole rebuild; it is reset to null just before the single
            // return.
            Mouse.OverrideCursor = Cursors.Wait;

            ClearLog();
            LogMsg("NewProjectFile called");
            // Detaching walks the devices currently in TreeViewModelCollection, so it runs before
            // Reset.
            RemoveGenericNotificationHandler();
            _mainDialogViewModel.Reset();

            // load the default EtherCAT Module Information and simulate the result
            var emi = LoadEmi("EMI/default.emi");

            // add a EtherCAT device
            var ecDev = _mainDialogViewModel.AddDevice(emi);
            // The new device is subscribed directly here, not through
            // AddGenericNotificationHandler.
            ecDev.GenericNotificationEvent += GenericNotificationHandler;

            {
                // Builds a fixed demo topology. Each AppendSlave returns the new slave, which
                // becomes the parent of the next call, forming a chain; if this first call returns
                // null, the whole topology is skipped.
                var slave1 = _mainDialogViewModel.AppendSlave(ecDev, 2, 0x044c_2c52, 0);
                if (slave1 != null)
                {
                    var slave2 = _mainDialogViewModel.AppendSlave(slave1, 2, 0x07d4_3052, 0x10_0000, EcSlave.SlavePort.PortName.EPortUndef);
                    var slave3 = _mainDialogViewModel.AppendSlave(slave2, 2, 0x0450_3052, 0x10_0000, EcSlave.SlavePort.PortName.EPortUndef);
                    // slave3 is reused as the running tail of the chain, so each reassignment
                    // makes the next slave attach below the one just added.
                    slave3     = _mainDialogViewModel.AppendSlave(slave3, 2, 0x07d4_3052, 0x10_0000, EcSlave.SlavePort.PortName.EPortUndef);
                    slave3     = _mainDialogViewModel.AppendSlave(slave3, 2, 0x0450_3052, 0x10_0000, EcSlave.SlavePort.PortName.EPortUndef);
                   
                    slave3 = _mainDialogViewModel.AppendSlave(slave3, 2, 0x08a4_3052, 0x14_0000, EcSlave.SlavePort.PortName.EPortUndef);
                    // lastSlave is the sixth slave of the chain, counting slave1; the seventh
                    // slave appended on the next line is not kept.
                    var lastSlave = slave3;
                    _mainDialogViewModel.AppendSlave(slave3, 2, 0x0456_2c52, 0x10_0000, EcSlave.SlavePort.PortName.EPortUndef);

                    // modular slave
                    {
                        // Appended with slave1 as its parent, like slave2, rather than to the end
                        // of the chain.
                        var modSlave = _mainDialogViewModel.AppendSlave(slave1, 0xaffe, 0x0531_ec00, 0x12, EcSlave.SlavePort.PortName.EPortUndef);
                        if (slave3 != null)
                        {
                        // Modules are appended at positions 1 to 6 in order; the three MoveModule
                        // calls then run in sequence, each acting on the layout the previous one
                        // left.
                        _mainDialogViewModel.AppendModule(modSlave, 1, "022-1BD00"); // 2x DI
                        _mainDialogViewModel.AppendModule(modSlave, 2, "022-1BD00"); // 2x DI
                        _mainDialogViewModel.AppendModule(modSlave, 3, "021-1BF00"); // 1x DO
                        _mainDialogViewModel.AppendModule(modSlave, 4, "040-1BA00"); // 4x AI
                        _mainDialogViewModel.AppendModule(modSlave, 5, "032-1BB30"); // 2x AO
                        _mainDialogViewModel.AppendModule(modSlave, 6, "031-1BB30"); // 2x AO
                        _mainDialogViewModel.MoveModule(modSlave, 4, 7); // AI to last position
                        _mainDialogViewModel.MoveModule(modSlave, 3, 4); // DO to position 4
                        _mainDialogViewModel.MoveModule(modSlave, 7, 3); // AI to position 3
                    }
                    }

                    // move last slave to top of list
                    var s = _mainDialogViewModel.AppendSlave(slave1, 2, 0x07d4_3052, 0x10_0000, EcSlave.SlavePort.PortName.EPortUndef);
                    // s is a new slave appended under slave1; lastSlave is the sixth slave saved
                    // above.
                    _mainDialogViewModel.MoveSlave(s, lastSlave, true);
                }
            }

            // Rebuilds the tree once, after all slaves and modules have been added.
            UpdateIoDevicesViewModel();
            Mouse.OverrideCursor = null;
            return true;
        }

        /// <summary>
        /// Select a project file to open.  Opens the selected project file.
        /// </summary>
        public void OpenProject()
        {
            // Configure open file dialog box
            var dlg = new OpenFileDialog
            {
                DefaultExt = ".ecc",
                Filter = "EC-Engineer Project File|*.ecc"
            };
            // Show open file dialog box
            var result = dlg.ShowDialog();
            // Process open file dialog box results
            if(result!=true) // Return if the dialog has been cancelled
                return;
            // Open document
            if (!OpenProject(dlg.FileName))
            {
                // Shown only when OpenProject(string) returns false; a cancelled dialog returns
                // without a message.
                System.Windows.MessageBox.Show("OpenProjectFile failed!");
            }
        }

        /// <summary>
        /// Open a project file.
        /// </summary>
        /// <param name="projectFile">Project file to be opened.</param>
        /// <returns>True in case of test success</returns>
        public bool OpenProject(string projectFile)
        {
            // Wait cursor; both return paths below reset it to null.
            Mouse.OverrideCursor = Cursors.Wait;

            ClearLog();
            RemoveGenericNotificationHandler();
            // The current project is discarded before the file is even checked, so a missing or
            // unreadable file still leaves an empty project.
            _mainDialogViewModel.Reset();

            LogMsg("OpenProjectFile called");
            LogMsg("ConfigFile: " + projectFile);
            // When the file does not exist, nothing is loaded, no handlers are attached, the tree
            // is not rebuilt, and the method still returns true.
            if (File.Exists(projectFile))
            {
                try
                {
                    // Opened read-only; an exception from opening or loading is caught below and
                    // reported as false.
                    Stream stream = File.Open(projectFile, FileMode.Open, FileAccess.Read);
                    //load the ENI
                    if (!_mainDialogViewModel.LoadConfiguration(stream, _ioDevicesViewModel.DisplayName, false, false))
                    {
                        // load the default EtherCAT Module Information and simulate the result
                        var emi = LoadEmi("EMI/default.emi");
                        // Fallback when LoadConfiguration returns false: one device is added from
                        // the default EMI, so the project still has a device.
                        _mainDialogViewModel.AddDevice(emi);
                    }
                    // Reached only when loading succeeds or the fallback device is added.
                    stream.Close();
                }
                catch
                {
                    // Any exception, including a missing EMI or unreadable file, resets the cursor
                    // and returns false; the handler is not re-attached and the tree is not
                    // rebuilt.
                    Mouse.OverrideCursor = null;
                    return false;
                }
                //enable handlers of currently opened project
                AddGenericNotificationHandler();
                // Runs after AddGenericNotificationHandler, so the rebuilt tree shows devices that
                // already report notifications, including a fallback device.
                UpdateIoDevicesViewModel();
            }

            Mouse.OverrideCursor = null;
            return true;
        }

        /// <summary>
        /// Select a project file to save and save the current state to this file.
        /// </summary>
        public void SaveProject()
        {
            // Configure save file dialog box
            var dlg = new SaveFileDialog
            {
                DefaultExt = ".ecc",
                Filter = "EC-Engineer Project File|*.ecc"
            };
            // Show save file dialog box
            var result = dlg.ShowDialog();
            // Process save file dialog box results
            if (result != true) // Return if the dialog has been cancelled
                return;
            // Save document
            if (!SaveProject(dlg.FileName))
            {
                // Shown only when SaveProject(string) returns false; a cancelled dialog returns
                // silently.
                System.Windows.MessageBox.Show("SaveProjectFile failed!");
            }
        }

        /// <summary>
        /// Save the current state to this file.
        /// </summary>
        /// <param name="projectFile">Project file to be saved.</param>
        /// <returns>True in case of test success</returns>
        public bool SaveProject(string projectFile)
        {
            // Wait cursor; reset on both return paths below.
            Mouse.OverrideCursor = Cursors.Wait;

            ClearLog();
            
            LogMsg("SaveProjectFile called");
            // Any existing file is deleted before the device count is checked.
            if (File.Exists(projectFile))
                File.Delete(projectFile);
            
            // With zero IO devices, no file is written and the method returns true; combined with
            // the delete above, the old file is then gone.
            if (_mainDialogViewModel.IoDevicesVm.Children.Count > 0)
            {
                try
                {
                    LogMsg("ConfigFile: " + projectFile);
                    // FileMode.Create starts an empty file; SaveConfiguration writes the whole
                    // configuration into it.
                    Stream stream = File.Open(projectFile, FileMode.Create, FileAccess.Write);
                    _mainDialogViewModel.SaveConfiguration(stream, _ioDevicesViewModel.DisplayName);
                    stream.Close();
                }
                catch (Exception)
                {
                    Mouse.OverrideCursor = null;
                    // Any exception during open or save resets the cursor and returns false; the
                    // partly written file is left as it is.
                    return false;
                }
                
            }

            Mouse.OverrideCursor = null;
            return true;
        }

        /// <summary>
        /// Unlike New and Open, this does not clear the log or set the wait cursor, so earlier log
        /// lines stay visible.
        /// </summary>
        public bool CloseProject()
        {
            LogMsg("CloseProjectFile called");
            RemoveGenericNotificationHandler();
            _mainDialogViewModel.Reset();
            UpdateIoDevicesViewModel();
            return true;
        }

        /// <summary>
        /// Attaches only to items that are DeviceViewModel; other tree items are skipped. C# events
        /// keep duplicate subscriptions, so each call adds one more subscription per device unless
        /// RemoveGenericNotificationHandler ran first.
        /// </summary>
        private void AddGenericNotificationHandler()
        {
            foreach (TreeViewSubItemViewModel item in _mainDialogViewModel.TreeViewModelCollection)
            {
                var d = item as DeviceViewModel;
                if (d != null)
                    d.Device.GenericNotificationEvent += GenericNotificationHandler;
            }
        }

        /// <summary>
        /// Removing a delegate that is not subscribed leaves a C# event unchanged, so this can run
        /// on devices that never had the handler.
        /// </summary>
        private void RemoveGenericNotificationHandler()
        {
            foreach (TreeViewSubItemViewModel item in _mainDialogViewModel.TreeViewModelCollection)
            {
                var d = item as DeviceViewModel;
                if (d != null)
                    d.Device.GenericNotificationEvent -= GenericNotificationHandler;
            }
        }
        
        /// <summary>
        /// Open the EtherCAT dialog window
        /// </summary>
        /// <returns>True in case of success</returns>
        public bool OpenEtherCatDialog()
        {
            // CanOpenEtherCat is constant true, so this guard never returns false.
            if (!CanOpenEtherCat)
                return false;

            // Only the first tree item is expanded, and only when the collection exists and is not
            // empty.
            if (_mainDialogViewModel.TreeViewModelCollection!=null && _mainDialogViewModel.TreeViewModelCollection.Count > 0)
                _mainDialogViewModel.TreeViewModelCollection[0].IsExpanded = true;

            // Theme is set before the dialog is shown; SelectFirstDevice runs after ShowDialog
            // returns.
            _mainDialogViewModel.SetTheme(Theme.EOffice2K7Silver);
            _mainDialogViewModel.ShowDialog();
            _mainDialogViewModel.SelectFirstDevice();
            return true;
        }

        /// <summary>
        /// Generate the ENI and open a preview window
        /// </summary>
        /// <returns>True in case of success</returns>
        public bool ExportEni()
        {
            // With zero IO devices this returns false and nothing is generated.
            if (!CanExportEni)
                return false;

            // show ENI preview
            var dev = _mainDialogViewModel.GetFirstDevice();
            // Generation works on the first device only; if it is null, nothing is generated but
            // true is still returned.
            if (dev != null)
                dev.GenerateEni();
            return true;
        }

        /// <summary>
        /// Show the process image.
        /// </summary>
        /// <returns>True in case of success</returns>
        public bool ShowProcessImage()
        {
            // CanProcessImage is constant true, so this never returns false.
            if (!CanProcessImage)
                return false;

            // Collects every variable of every slave of the first device only, in slave order and
            // then variable order.
            var list = new List<EcSlaveCfgVariables.Variable>();
            var dev = _mainDialogViewModel.GetFirstDevice();
            if (dev != null)
            {
                foreach (var slave in dev.Device.Slaves)
                {
                    foreach (var v in slave.VariablesData.Variables)
                    {
                        list.Add(v);
                    }
                }
            }
            if (list.Count > 0)
            {
                // Header row; each variable then adds one semicolon-separated row ending in ";\n".
                string s = "Name; Datatype; Offset; Size;\n";
                foreach (var v in list)
                {
                    // Path and Name are joined with no separator between them.
                    s += v.Path;
                    s += v.Name;
                    s += "; ";
                    s += v.DataType;
                    s += "; ";
                    // The offset column carries the direction prefix, for example an input at
                    // offset 16 gives "IN: 16".
                    s += (v.IsInput ? "IN: " : "OUT: ") + v.Offset.ToString();
                    s += "; ";
                    s += v.Size.ToString();
                    s += ";\n";
                }
                // Long output is cut for the message box: a 1500-character string becomes its
                // first 1024 characters plus "...", 1027 in total.
                if (s.Length > 1024)
                {
                    s = s.Substring(0, 1024) + "...";
                }

                System.Windows.MessageBox.Show(s.Length > 0 ? s : "Process image is empty.", "Process Image");
            }
            else
            {
                // Reached when there is no device, no slave, or no variable; the method still
                // returns true.
                System.Windows.MessageBox.Show("Getting process image failed!", "Process Image");
            }
            return true;
        }
        /// <summary>
        /// Switch to configuration mode
        /// </summary>
        /// <returns>True in case of success</returns>
        public bool ConfigMode()
        {
            // After the mode change, the handler is attached to every device again; this does not
            // detach it first.
            _mainDialogViewModel.SetMode(OperationMode.EConfig);
            foreach (TreeViewSubItemViewModel item in _mainDialogViewModel.TreeViewModelCollection)
            {
                var d = item as DeviceViewModel;
                if (d != null)
                    d.Device.GenericNotificationEvent += GenericNotificationHandler;
            }
            UpdateIoDevicesViewModel();

            return true;
        }

        /// <summary>
        /// Switch to diagnosis mode
        /// </summary>
        /// <returns>True in case of success</returns>
        public bool DiagnosisMode()
        {
            // Only the mode and tree change here; notification subscriptions are left as they are.
            _mainDialogViewModel.SetMode(OperationMode.EDiagnose);
            UpdateIoDevicesViewModel();
            return true;
        }

        /// <summary>
        /// Open the dialog to edit the local ESI folder.
        /// </summary>
        /// <returns></returns>
        public bool EditEsiFiles()
        {
            if (!CanEditEsiFiles)
                return false;

            // Passes this view model to the main view model's ESI editor.
            _mainDialogViewModel.EditEsiFiles(this);
            return true;
        }

        /// <summary>
        /// Show the log file in a text editor
        /// </summary>
        /// <returns>True in case of success</returns>
        public bool ShowLogFile()
        {
            if (!CanShowLog)
                return false;

            // Only reached when CanShowLog is true.
            _mainDialogViewModel.ShowLogFile();
            return true;
        }
        public void Exit()
        {
            // Closing is delegated to the inherited OnRequestClose.
            OnRequestClose();
        }

        /// <summary>
        /// Generic Notificaion Handler
        /// </summary>
        /// <param name="sender">The notification sender</param>
        /// <param name="e">the event arguments</param>
        protected virtual void GenericNotificationHandler(object sender, GenericNotificationEventArgs e)
        {
        }

        // ------------------
        // implementation
        // read the EMI file with slave specific process image variables
        private EcEmi LoadEmi(string defaultEmi)
        {
            // The EMI path is relative to the install directory, for example "EMI/default.emi"
            // combined with it by Path.Combine; the object is returned without checking the result
            // of Load.
            var emi = new EcEmi();
            // try to read emi file
            emi.Load(Path.Combine(EcResources.EcResFileIo.GetInstallDir(), defaultEmi));
            return emi;
        }
    
        // update the IO devices with derived ViewModels
        public void UpdateIoDevicesViewModel()
        {
            // Two passes: first the IO devices node is refilled with the DeviceViewModel items
            // from the main collection, each given a new EcSuiteDeviceViewModel as ExtensionVm,
            // which replaces any earlier extension; other item types are skipped.
            _ioDevicesViewModel.Children.Clear();
            foreach (TreeViewSubItemViewModel item in _mainDialogViewModel.TreeViewModelCollection)
            {
                if (item is DeviceViewModel)
                {
                    var extension = new EcSuiteDeviceViewModel(_mainDialogViewModel);
                    item.ExtensionVm = extension;
                    _ioDevicesViewModel.Children.Add(item);
                }
            }

            // Second pass mirrors the same item objects into this node's Children, so both
            // collections hold the same instances in the same order.
            Children.Clear();
            foreach (TreeViewSubItemViewModel item in _ioDevicesViewModel.Children)
            {
                Children.Add(item);
            }
        }
    }

    /// <summary>
    /// tree view extension
    /// </summary>
    public class EcSuiteTreeViewModel : EcSuiteTreeViewModelBase
    {
        /// <summary>
        /// Copies the event arguments' fields so the timer tick can log them after the handler has
        /// returned.
        /// </summary>
        public class Notification
        {
            public NotificationCode Code { get; set; }
            public object Data { get; set; }
            public string[] Msgs { get; set; }
        }

        // logging
        private readonly MemoryLogger _memoryLogger;

        #region Commands
        #region NewProject
        // internal objects
        private RelayCommand _newProject;

        /// <summary>
        /// Each command below is created on first read and cached in its field; its can-execute
        /// predicate reads the matching Can* property of the base class.
        /// </summary>
        public System.Windows.Input.ICommand NewProjectCommand
        {
            get
            {
                return _newProject ??
                    (_newProject = new RelayCommand(param => NewProject(), param => CanNewProject));
            }
        }
        #endregion

        #region OpenProject
        // internal objects
        private RelayCommand _openProject;

        public System.Windows.Input.ICommand OpenProjectCommand
        {
            get
            {
                return _openProject ??
                    (_openProject = new RelayCommand(param => OpenProject(), param => CanOpenProject));
            }
        }
        #endregion

        #region SaveProject
        // internal objects
        private RelayCommand _saveProject;

        public System.Windows.Input.ICommand SaveProjectCommand
        {
            get
            {
                return _saveProject ??
                    (_saveProject = new RelayCommand(param => SaveProject(), param => CanSaveProject));
            }
        }
        #endregion

        #region CloseProject
        // internal objects
        private RelayCommand _closeProject;

        public System.Windows.Input.ICommand CloseProjectCommand
        {
            get
            {
                return _closeProject ??
                    (_closeProject = new RelayCommand(param => CloseProject(), param => CanCloseProject));
            }
        }
        #endregion

        #region Exit
        // internal objects
        private RelayCommand _exitCommand;

        public System.Windows.Input.ICommand ExitCommand
        {
            get
            {
                return _exitCommand ??
                    (_exitCommand = new RelayCommand(param => Exit(), param => CanExit));
            }
        }
        #endregion

        #region ConfigMode
        private RelayCommand _configMode;
        /// <summary>
        /// Created without a can-execute delegate, unlike the project commands.
        /// </summary>
        public System.Windows.Input.ICommand ConfigModeCommand
        {
            get
            {
                return _configMode ??
                       (_configMode = new RelayCommand(param => ConfigMode()));
            }
        }
        #endregion

        #region DiagnosisMode
        private RelayCommand _diagnosisMode;
        /// <summary>
        /// Also created without a can-execute delegate.
        /// </summary>
        public System.Windows.Input.ICommand DiagnosisModeCommand
        {
            get
            {
                return _diagnosisMode ??
                       (_diagnosisMode = new RelayCommand(param => DiagnosisMode()));
            }
        }
        #endregion

        #region EsiMgr
        // internal objects
        private RelayCommand _esiManager;

        public System.Windows.Input.ICommand EditEsiFilesCommand
        {
            get
            {
                return _esiManager ??
                    (_esiManager = new RelayCommand(param => EditEsiFiles(), param => CanEditEsiFiles));
            }
        }
        #endregion

        #region EtherCAT Master
        // internal objects
        private RelayCommand _ethercatDialog;

        public System.Windows.Input.ICommand EthercatDialogCommand
        {
            get
            {
                return _ethercatDialog ??
                    (_ethercatDialog = new RelayCommand(param => OpenEtherCatDialog(), param => CanOpenEtherCat));
            }
        }
        #endregion

        #region Process Image
        private RelayCommand _processImage;
        public System.Windows.Input.ICommand ProcessImageCommand
        {
            get
            {
                return _processImage ??
                       (_processImage = new RelayCommand(param => ShowProcessImage(), param => CanProcessImage));
            }
        }
        #endregion

        #region ExportEni
        private RelayCommand _exportEni;
        public System.Windows.Input.ICommand ExportEniCommand
        {
            get
            {
                return _exportEni ??
                       (_exportEni = new RelayCommand(param => ExportEni(), param => CanExportEni));
            }
        }
        #endregion

        #region LogFile
        // internal objects
        private RelayCommand _showLog;

        public System.Windows.Input.ICommand ShowLogCommand
        {
            get
            {
                return _showLog ??
                    (_showLog = new RelayCommand(param => ShowLogFile(), param => CanShowLog));
            }
        }
        #endregion

        #endregion

        #region Log

        // internal objects
        private string _suiteLog;

        public string SuiteLog
        {
            get { return _suiteLog; }
            set
            {
                if (_suiteLog != value)
                {
                    _suiteLog = value;
                    // The property-changed event fires only when the text actually changes, so
                    // setting the same value raises nothing.
                    OnPropertyChanged("SuiteLog");
                }
            }
        }

        /// <summary>
        /// Drives UpdateOnTimer; it is started in the constructor.
        /// </summary>
        private readonly DispatcherTimer _timer;

        /// <summary>
        /// Lock object for _notifications, which the notification handler fills and the timer tick
        /// empties.
        /// </summary>
        private readonly object _syncNotification = new object();
        private readonly List<Notification> _notifications = new List<Notification>();

        /// <summary>
        /// Newest message goes on top: with SuiteLog "b\na\n", LogMsg("c") gives "c\nb\na\n";
        /// starting from "", LogMsg("a") gives "a\n".
        /// </summary>
        public override void LogMsg(string msg)
        {
            SuiteLog = msg + "\n" + SuiteLog;
        }
        public override void ClearLog()
        {
            // Setting "" raises the change event only when the log was not already empty.
            SuiteLog = "";
        }

        #endregion

        #region Constructor
        public EcSuiteTreeViewModel(MainDialogViewModel mainDialogViewModel, EcSuiteIoDevicesViewModel ioDevicesViewModel)
            :
            base(mainDialogViewModel, ioDevicesViewModel)
        {
            // create logger
            _memoryLogger = new MemoryLogger();
            // Entries sent to the main logger are also collected by _memoryLogger, which
            // UpdateOnTimer drains.
            MainDialogView.Logger.RegisterLogger(_memoryLogger);
            SuiteLog = "";

            // timer to update logging
            _timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher.CurrentDispatcher);
            // A DispatcherTimer raises Tick on the dispatcher it was created with, here the
            // constructing thread's dispatcher, so UpdateOnTimer can set SuiteLog.
            _timer.Tick += UpdateOnTimer;
            // One-second interval, so queued notifications and log entries appear in SuiteLog up
            // to about a second late.
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Start();
        }
        #endregion

        #region EventHandler
        protected override void GenericNotificationHandler(object sender, GenericNotificationEventArgs e)
        {
            // These four codes are dropped before taking the lock and never reach the log.
            if (e.Code == NotificationCode.ESlaveStateChanged ||
                e.Code == NotificationCode.ESlaveStateDriftMonitoring ||
                e.Code == NotificationCode.EEapRead ||
                e.Code == NotificationCode.EEsiRead)
                return;

            // The lock keeps this append from running at the same moment as the copy-and-clear in
            // UpdateOnTimer.
            lock (_syncNotification)
            {
                _notifications.Add(new Notification()
                    {
                        Code = e.Code,
                        Data = e.Data,
                        Msgs = e.Msgs,
                    });
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// Copies and clears the queue inside the lock, then formats outside it, so the handler
        /// waits only for the copy.
        /// </summary>
        private void UpdateOnTimer(object sender, EventArgs e)
        {
            List<Notification> local = null;
            lock (_syncNotification)
            {
                if (_notifications.Count > 0)
                {
                    local = _notifications.ToList();
                    _notifications.Clear();
                }
            }
            if (local != null)
            {
                foreach(var notification in local)
                {
                    // One queued notification can expand into several elements, each logged as its
                    // own line.
                    foreach (NotificationElem elem in EcNotifier.GetAllNotifications(notification.Code, notification.Data))
                    {
                        // A null Data is shown as "(null)" rather than as an empty field.
                        LogMsg(String.Format("GenericNotificationHandler: code={0} data={1}", elem.Code, elem.Data ?? "(null)"));
                    }
                }
            }

            // The buffer is drained only when WasChanged reports new entries.
            if (_memoryLogger.WasChanged())
            {
                foreach (LogEntry entry in _memoryLogger.GetEntriesAndClearBuffer())
                {
                    // Because LogMsg prepends, the last entry drained in a tick ends up at the top
                    // of SuiteLog.
                    LogMsg(String.Format("LogHandler: level={0} time={1} msg={2}", entry.LogLevel, entry.Time,
                                         entry.Msg));
                }
            }
        }
        #endregion
    }
}
