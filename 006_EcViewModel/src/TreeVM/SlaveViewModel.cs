/*
 * Presents one slave of a device configuration as a tree node, backed by an EcSlaveTreeNode, and
 * exposes its tree operations as relay commands that are created lazily. Create runs the
 * constructor, which sets the icon, the text and the configuration context menu, and then Init,
 * which fills ViewModels with the named configuration and diagnosis pages of the slave. The tree
 * operations (append, remove, cut, copy, paste, groups, enable, disable, change) collect the
 * current selection through DeviceVm, act on the slave's device and report failures through
 * ShowTreeOperationResult. Update and CreateChildren rebuild the subtree recursively and reuse
 * existing view models from a mapping. The nested EcClipboard stores cut selections as live
 * references and copy selections as a serialized configuration.
 */
namespace EcViewModel.TreeVM
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using SeldaLor;
    using EcEniEngine;
    using EcResources.Logger;
    using EcViewModel.DialogService;
    using EcViewModel.DialogsVM;
    using EcViewModel.ItemVM;
    using EcViewResources;
    using System.Diagnostics;

    /// <summary>
    /// Defines the <see cref="SlaveViewModel" />.
    /// </summary>
    public class SlaveViewModel : TreeViewSubItemViewModel
    {
        #region private fields

        /// <summary>
        /// Defines the _appendCommand.
        /// </summary>
        private RelayCommand _appendCommand;

        /// <summary>
        /// Defines the _removeCommand.
        /// </summary>
        private RelayCommand _removeCommand;

        /// <summary>
        /// Defines the _cutCommand.
        /// </summary>
        private RelayCommand _cutCommand;

        /// <summary>
        /// Defines the _copyCommand.
        /// </summary>
        private RelayCommand _copyCommand;

        /// <summary>
        /// Defines the _pasteCommand.
        /// </summary>
        private RelayCommand _pasteCommand;

        /// <summary>
        /// Defines the _appendMdpCommand.
        /// </summary>
        private RelayCommand _appendMdpCommand;

        /// <summary>
        /// Defines the _pasteMdpCommand.
        /// </summary>
        private RelayCommand _pasteMdpCommand;

        /// <summary>
        /// Defines the _createGroupCommand.
        /// </summary>
        private RelayCommand _createGroupCommand;

        /// <summary>
        /// Defines the _removeGroupCommand.
        /// </summary>
        private RelayCommand _removeGroupCommand;

        /// <summary>
        /// Defines the _detachHcGroupCommand.
        /// </summary>
        private RelayCommand _detachHcGroupCommand;

        /// <summary>
        /// Defines the _attachHcGroupCommand.
        /// </summary>
        private RelayCommand _attachHcGroupCommand;

        /// <summary>
        /// Defines the _enableSlaveCommand.
        /// </summary>
        private RelayCommand _enableSlaveCommand;

        /// <summary>
        /// Defines the _disableSlaveCommand.
        /// </summary>
        private RelayCommand _disableSlaveCommand;

        /// <summary>
        /// Defines the _resetEsiDataCommand.
        /// </summary>
        private RelayCommand _resetEsiDataCommand;

        /// <summary>
        /// Defines the _exportSciCommand.
        /// </summary>
        private RelayCommand _exportSciCommand;

        /// <summary>
        /// Defines the _changeSlaveCommand.
        /// </summary>
        private RelayCommand _changeSlaveCommand;

        /// <summary>
        /// Defines the _selectSlaveFromProjectTemplateCommand.
        /// </summary>
        private RelayCommand _selectSlaveFromProjectTemplateCommand;

        /// <summary>
        /// Defines the _importSlaveDescriptionCommand.
        /// </summary>
        private RelayCommand _importSlaveDescriptionCommand;

        /// <summary>
        /// Defines the _slaveTreeNode.
        /// </summary>
        private EcSlaveTreeNode _slaveTreeNode;
        #endregion


        #region commands

        /// <summary>
        /// Gets the AppendCommand.
        /// </summary>
        public ICommand AppendCommand
        {
            // The command is built on first read and then cached, so every menu item and key
            // binding that reads this property shares one instance. Its enabled state comes from
            // CanAppend and its action from Append.
            get
            {
                // The null-coalescing assignment creates the command once. Later reads return the
                // cached field until OnDispose sets it back to null.
                return _appendCommand ?? (_appendCommand = new RelayCommand(
                                         param => Append(),
                                         param => CanAppend));
            }
        }

        /// <summary>
        /// Gets the RemoveCommand.
        /// </summary>
        public ICommand RemoveCommand
        {
            // The action is Remove with its default argument, so a removal started from this
            // command always asks the user to confirm first.
            get
            {
                // CanRemove runs DeviceVm.CollectSelectedSlaves every time the command is queried,
                // so the enabled state follows the current multi-selection rather than this node
                // alone.
                return _removeCommand ?? (_removeCommand = new RelayCommand(
                                                            param => Remove(),
                                                            param => CanRemove));
            }
        }

        /// <summary>
        /// Gets the CutCommand.
        /// </summary>
        public ICommand CutCommand
        {
            // Cut only records the selection in the local clipboard. The move itself happens later
            // in PasteSlave.
            get
            {
                return _cutCommand ?? (_cutCommand = new RelayCommand(
                                                            param => Cut(),
                                                            param => CanCut));
            }
        }

        /// <summary>
        /// Gets the CopyCommand.
        /// </summary>
        public ICommand CopyCommand
        {
            // The action and the enabled state are CopySlave and CanCopySlave, which use the
            // global, serialized clipboard channel instead of the local one used by cut.
            get
            {
                return _copyCommand ?? (_copyCommand = new RelayCommand(
                                                            param => CopySlave(),
                                                            param => CanCopySlave));
            }
        }

        /// <summary>
        /// Gets the PasteCommand.
        /// </summary>
        public ICommand PasteCommand
        {
            // PasteSlave serves both channels: pending cut data is used first, and copied global
            // data only when no cut is pending.
            get
            {
                return _pasteCommand ?? (_pasteCommand = new RelayCommand(
                                                            param => PasteSlave(),
                                                            param => CanPasteSlave));
            }
        }

        /// <summary>
        /// Gets the AppendMdpCommand.
        /// </summary>
        public ICommand AppendMdpCommand
        {
            // The module commands are bound to menu items that BuildCfgModeContextMenu adds only
            // for slaves with Mdp support or a gateway.
            get
            {
                return _appendMdpCommand ?? (_appendMdpCommand = new RelayCommand(
                                            param => AppendMdp(),
                                            param => CanAppendMdp));
            }
        }

        /// <summary>
        /// Gets the PasteMdpCommand.
        /// </summary>
        public ICommand PasteMdpCommand
        {
            get
            {
                // Cached like the other commands. CanPasteMdp decides at query time whether this
                // node is a gateway device view model or an Mdp slave view model.
                return _pasteMdpCommand ?? (_pasteMdpCommand = new RelayCommand(
                                            param => PasteMdp(),
                                            param => CanPasteMdp));
            }
        }

        /// <summary>
        /// Gets the CreateGroupCommand.
        /// </summary>
        public ICommand CreateGroupCommand
        {
            get
            {
                // CreateGroup opens a dialog and removes the group again if that dialog is
                // cancelled, so enabling this command does not commit anything by itself.
                return _createGroupCommand ?? (_createGroupCommand = new RelayCommand(
                                                            param => CreateGroup(),
                                                            param => CanCreateGroup));
            }
        }

        /// <summary>
        /// Gets the RemoveGroupCommand.
        /// </summary>
        public ICommand RemoveGroupCommand
        {
            get
            {
                return _removeGroupCommand ?? (_removeGroupCommand = new RelayCommand(
                                                            param => RemoveGroup(),
                                                            param => CanRemoveGroup));
            }
        }

        /// <summary>
        /// Gets the DetachHcGroupCommand.
        /// </summary>
        public ICommand DetachHcGroupCommand
        {
            get
            {
                // The detach and attach commands appear in the menu only when the device's
                // HotConnect feature flag is set.
                return _detachHcGroupCommand ?? (_detachHcGroupCommand = new RelayCommand(
                                                            param => DetachHcGroup(),
                                                            param => CanDetachHcGroup));
            }
        }

        /// <summary>
        /// Gets the AttachHcGroupCommand.
        /// </summary>
        public ICommand AttachHcGroupCommand
        {
            get
            {
                return _attachHcGroupCommand ?? (_attachHcGroupCommand = new RelayCommand(
                                                            param => AttachHcGroup(),
                                                            param => CanAttachHcGroup));
            }
        }

        /// <summary>
        /// Gets the EnableSlaveCommand.
        /// </summary>
        public ICommand EnableSlaveCommand
        {
            get
            {
                // Enable and disable both act on the whole selection collected through DeviceVm,
                // not only on this node.
                return _enableSlaveCommand ?? (_enableSlaveCommand = new RelayCommand(
                                                                    param => EnableSlave(),
                                                                    param => CanEnableSlave));
            }
        }

        /// <summary>
        /// Gets the DisableSlaveCommand.
        /// </summary>
        public ICommand DisableSlaveCommand
        {
            get
            {
                return _disableSlaveCommand ?? (_disableSlaveCommand = new RelayCommand(
                                                                param => DisableSlave(),
                                                                param => CanDisableSlave));
            }
        }

        /// <summary>
        /// Gets the ResetEsiDataCommand.
        /// </summary>
        public ICommand ResetEsiDataCommand
        {
            // Unlike most getters above, this one does not create the command while the view model
            // is disposing. During teardown it can therefore return null when nothing was created
            // before.
            get
            {
                // Both conditions must hold: the field is still empty and disposal has not begun.
                // An instance created earlier is still returned during disposal.
                if (_resetEsiDataCommand == null && !IsDisposing)
                {
                    _resetEsiDataCommand = new RelayCommand(
                                                param => ResetEsiData(),
                                                param => CanResetEsiData);
                }

                return _resetEsiDataCommand;
            }
        }

        /// <summary>
        /// Gets the ExportSciCommand.
        /// </summary>
        public ICommand ExportSciCommand
        {
            get
            {
                // The same disposal guard as for ResetEsiDataCommand: no new command is created
                // once IsDisposing is true.
                if (_exportSciCommand == null && !IsDisposing)
                {
                    _exportSciCommand = new RelayCommand(
                        param => ExportSci(),
                        param => CanExportSci);
                }

                return _exportSciCommand;
            }
        }

        /// <summary>
        /// Gets the ChangeSlaveCommand.
        /// </summary>
        public ICommand ChangeSlaveCommand
        {
            get
            {
                // ChangeSlave may change every slave of the same type, after asking, so the effect
                // of this command can reach beyond the selected node.
                return _changeSlaveCommand ?? (_changeSlaveCommand = new RelayCommand(
                                                            param => ChangeSlave(),
                                                            param => CanChangeSlave));
            }
        }

        /// <summary>
        /// Gets the SelectSlaveFromProjectTemplateCommand.
        /// </summary>
        public ICommand SelectSlaveFromProjectTemplateCommand
        {
            get
            {
                // The enabled state depends on the project template settings, read through
                // ViewModelSettings each time the command is queried.
                return _selectSlaveFromProjectTemplateCommand ?? (_selectSlaveFromProjectTemplateCommand = new RelayCommand(
                                            param => SelectSlaveFromProjectTemplate(),
                                            param => CanSelectSlaveFromProjectTemplate));
            }
        }

        /// <summary>
        /// Gets the ImportSlaveDescriptionCommand.
        /// </summary>
        public ICommand ImportSlaveDescriptionCommand
        {
            get
            {
                // The import runs inside a progress dialog and updates device dependencies only
                // when it succeeds.
                return _importSlaveDescriptionCommand ?? (_importSlaveDescriptionCommand = new RelayCommand(
                                                          param => ImportBeckhoffSlaveDescription(),
                                                          param => CanImportBeckhoffSlaveDescription));
            }
        }
        #endregion

        #region public properties

        /// <summary>
        /// Gets the DisplayName.
        /// </summary>
        public override string DisplayName
        {
            // The text is the same value that UpdateNodeText writes into Text, so renaming the
            // slave shows up here after the next Update.
            get { return Text; }
        }

        /// <summary>
        /// Gets the CustomProperties.
        /// </summary>
        public IEcCustomPropertyList CustomProperties
        {
            // While disposing, this returns null instead of going through Slave, whose node
            // reference OnDispose clears.
            get { return IsDisposing ? null : Slave.CustomProperties; }
        }

        /// <summary>
        /// Gets the Device.
        /// </summary>
        public EcDevice Device
        {
            get { return IsDisposing ? null : Slave.Device; }
        }

        /// <summary>
        /// Gets the Slave.
        /// </summary>
        public EcSlave Slave
        {
            // All slave access in this class goes through this getter. It returns null once
            // disposal has started, and otherwise reads the slave from the current tree node,
            // which Update can replace.
            get { return IsDisposing ? null : _slaveTreeNode.Slave; }
        }

        /// <summary>
        /// Gets the DeviceVm.
        /// </summary>
        public DeviceViewModel DeviceVm
        {
            // Walks up the parent chain until a DeviceViewModel is found. For a slave under a
            // slave under a device, the first parent is a SlaveViewModel, whose own DeviceVm
            // returns the device one level further up. Any other parent type yields null.
            get
            {
                DeviceViewModel dvm = Parent as DeviceViewModel;

                if (dvm == null)
                {
                    SlaveViewModel svm = Parent as SlaveViewModel;

                    if (svm == null)
                    {
                        return null;
                    }

                    dvm = svm.DeviceVm;
                }

                return dvm;
            }
        }

        /// <summary>
        /// Gets the ViewModels.
        /// </summary>
        public Dictionary<string, ViewModelBase> ViewModels { get; private set; }

        /// <summary>
        /// Gets the IsMailboxGatewayMode.
        /// </summary>
        public bool IsMailboxGatewayMode
        {
            // False during disposal. Otherwise the answer comes from the device of the owning
            // device view model, so DeviceVm must resolve.
            get { return !IsDisposing && DeviceVm.Device.IsMailboxGatewayMaster(); }
        }

        /// <summary>
        /// Gets a value indicating whether IsCaptureFileMode.
        /// </summary>
        public bool IsCaptureFileMode
        {
            // Reports false during disposal, while IsNotCaptureFileMode reports true then, so the
            // two stay opposite in that state as well.
            get { return !IsDisposing && DeviceVm.IsCaptureFileMode; }
        }

        /// <summary>
        /// Gets a value indicating whether IsNotCaptureFileMode.
        /// </summary>
        public bool IsNotCaptureFileMode
        {
            // Short-circuits to true during disposal, so DeviceVm is not read while it may no
            // longer resolve.
            get { return IsDisposing || DeviceVm.IsNotCaptureFileMode; }
        }

        /// <summary>
        /// Gets the IsNotMonitorMode.
        /// </summary>
        public Visibility IsNotMonitorMode
        {
            get
            {
                // Collapsed when the owning device is in monitor RAS mode or when the inspector
                // mode setting is on. In every other case the bound elements are visible.
                if (DeviceVm.IsMonitorRasMode || (ViewModelSettings.UseEcInspectorMode))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Gets the IsStateMachineVisible.
        /// </summary>
        public Visibility IsStateMachineVisible
        {
            // Passes the owning device view model's visibility through unchanged, so every slave
            // node shows or hides its state machine together with its device.
            get { return DeviceVm.IsStateMachineVisible; }
        }
        #endregion

        #region factory method

        /// <summary>
        /// The Create.
        /// </summary>
        /// <param name="node">The node<see cref="EcSlaveTreeNode"/>.</param>
        /// <param name="parent">The parent<see cref="TreeViewItemViewModel"/>.</param>
        /// <returns>The <see cref="SlaveViewModel"/>.</returns>
        public static SlaveViewModel Create(EcSlaveTreeNode node, TreeViewItemViewModel parent)
        {
            // Init is called only after the constructor has finished, so the page view models it
            // builds receive a fully constructed instance and a slave resolved through the stored
            // node.
            SlaveViewModel svm = new SlaveViewModel(node, parent);
            svm.Init();

            return svm;
        }
        #endregion

        #region ctor and init

        /// <summary>
        /// Defines the _cfgContextMenu.
        /// </summary>
        private readonly MenuItemViewModel _cfgContextMenu = new MenuItemViewModel();

        /// <summary>
        /// Defines the _diagContextMenu.
        /// </summary>
        private readonly MenuItemViewModel _diagContextMenu = new MenuItemViewModel();

        /// <summary>
        /// Initializes a new instance of the <see cref="SlaveViewModel"/> class.
        /// </summary>
        /// <param name="node">The node<see cref="EcSlaveTreeNode"/>.</param>
        /// <param name="parent">The parent<see cref="TreeViewItemViewModel"/>.</param>
        protected SlaveViewModel(EcSlaveTreeNode node, TreeViewItemViewModel parent)
            : base(parent)
        {
            // A true result from the assertion ends construction early. ViewModels and the node
            // are then never set, and the node cannot be used.
            if (InternalError.AssertArgument(node != null, "SlaveViewModel: node is null"))
            {
                return;
            }

            // The dictionary exists before Init runs. Init then fills it and later code indexes it
            // by fixed string keys.
            ViewModels = new Dictionary<string, ViewModelBase>();

            _slaveTreeNode = node;

            // The default image is set first and replaced only when the ESI data carry icon bytes.
            // UpdateSlaveState applies the same rule in configuration mode.
            Icon = DefaultImg;

            if (Slave != null && Slave.EniSlave != null && Slave.EniSlave.IconAsBytes != null)
            {
                Icon = EcUtility.ArrayToImage(Slave.EniSlave.IconAsBytes);
            }

            // The text needs the node, so it can only be set after the node has been stored above.
            UpdateNodeText();

            // Only the configuration menu is filled at this point. The visible ContextMenu stays
            // unchanged until OnOperationModeSwitch copies items into it.
            BuildContextMenu();
        }

        /// <summary>
        /// The Init.
        /// </summary>
        protected override void Init()
        {
            // Returns without building pages once disposal has started, so a node torn down before
            // initialization does not create page view models.
            if (IsDisposing)
            {
                return;
            }

            // EcPerfMon.Enter is paired with the Leave call below, which times the creation of all
            // pages.
            EcPerfMon.Enter("SlaveViewModel.Init");

            // Each page is stored under a fixed key. GetShortInfo reads "General" and
            // UpdateSlaveState reads "GeneralDiag" by key, so renaming a key breaks those readers.
            ViewModels["General"] = new CfgSlaveGeneralViewModel(DeviceVm, Slave);
            ViewModels["Variables"] = new VariablesViewModel(DeviceVm, Slave);
            ViewModels["InitCmds"] = new InitCmdsViewModel(DeviceVm, Slave, MainDialogVm);
            ViewModels["Pdos"] = new CfgPdoViewModel(MainDialogVm, DeviceVm, Slave, null);
            ViewModels["Advanced"] = new CfgGeneralExpertViewModel(MainDialogVm, null, Slave, DeviceVm);
            // Feature-dependent pages are stored as null when the slave lacks the feature, so the
            // key exists either way. OnDispose and NotifyGenericDeviceNotification skip null
            // entries, and any new reader of ViewModels must do the same.
            ViewModels["Dc"] = Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EDc) ? new CfgDcViewModel(DeviceVm, Slave) : null;
            ViewModels["EcatP"] = new CfgSlaveEcatpViewModel(Slave);
            ViewModels["EbusCurrent"] = new CfgSlaveEbusCurrentViewModel(Slave, this);
            ViewModels["Eoe"] = Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EEoe) ? new EoeViewModel(MainDialogVm, Slave) : null;
            ViewModels["CoeOd"] = new CoeOdViewModel(MainDialogVm, DeviceVm, Slave);
            ViewModels["SoeOd"] = new SoeOdViewModel(MainDialogVm, DeviceVm, Slave, this);
            // The Mdp page needs mailbox support and is also left out for imported safety slaves.
            ViewModels["Mdp"] = Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMailBox) && !Slave.IsImportedSafetySlave ? new CfgMdpViewModel(MainDialogVm, DeviceVm, Slave) : null;
            ViewModels["Group"] = new CfgHcViewModel(MainDialogVm, DeviceVm, Slave);
            ViewModels["XmlSlave"] = new CfgXmlSlaveViewModel(MainDialogVm, Slave, null);
            ViewModels["XmlFilter"] = new CfgXmlFilterViewModel(MainDialogVm, DeviceVm, Slave);
            ViewModels["CyclicTasks"] = new CfgSlaveCyclicTasks(this);
            ViewModels["IO"] = new CfgIoLinkTabViewModel(this);
            ViewModels["XmlSlotMod"] = new CfgXmlSlotModSlaveViewModel(MainDialogVm, DeviceVm, Slave);
            ViewModels["FmmuSm"] = new CfgSlaveFmmuSm(this);
            ViewModels["SimulatorCfg"] = new CfgSlaveSimulatorViewModel(this);
            ViewModels["SimulatorCfgCoe"] = new CfgSlaveSimulatorCoeViewModel(MainDialogVm, this);
            ViewModels["SimulatorCfgEeprom"] = new CfgSlaveSimulatorEepromViewModel(MainDialogVm, this);
            ViewModels["SimulatorCfgRegister"] = new CfgSlaveSimulatorRegisterViewModel(MainDialogVm, this);
            ViewModels["MotionCfg"] = new CfgSlaveMotionViewModel(this);

            ViewModels["GeneralDiag"] = new DiagGeneralViewModel(MainDialogVm, DeviceVm, Slave);
            ViewModels["Extended"] = new DiagSlaveExtendedViewModel(MainDialogVm, DeviceVm, Slave);
            ViewModels["EscReg"] = new DiagSlaveEscRegViewModel(MainDialogVm, DeviceVm, Slave);
            ViewModels["Eeprom"] = new DiagSlaveEepromViewModel(DeviceVm, Slave);
            ViewModels["EepromHex"] = new DiagSlaveEepromHexViewModel(DeviceVm, Slave);
            ViewModels["CoeDiag"] = new DiagSlaveCoeViewModel(DeviceVm, Slave);
            // A second CoeOdViewModel instance for the same slave. This one is switched to online
            // and SDO-info mode for diagnosis, apart from the offline "CoeOd" page.
            ViewModels["CoeSdoInfoDiag"] = new CoeOdViewModel(MainDialogVm, DeviceVm, Slave) { Online = true, SdoInfo = true };
            ViewModels["SoeDiag"] = new DiagSlaveSoeViewModel(DeviceVm, Slave);
            ViewModels["Aoe"] = new DiagSlaveAoeViewModel(DeviceVm, Slave);
            ViewModels["Foe"] = new DiagSlaveFoeViewModel(this);
            ViewModels["History"] = Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoeDiagHistory) ? new DiagSlaveHistoryViewModel(MainDialogVm, DeviceVm, Slave) : null;
            // This check uses the slave's own feature set (EcSlave.EFeature), not the ESI feature
            // check used for the other optional pages.
            ViewModels["DcDiag"] = Slave.IsSupported(EcSlave.EFeature.EDcOnline) ? new DiagSlaveDcViewModel(MainDialogVm, DeviceVm, Slave) : null;
            ViewModels["SimulatorDiag"] = new DiagSlaveSimulatorViewModel(DeviceVm, Slave);
            ViewModels["Motion"] = new DiagSlaveMotionViewModel(this);

            EcPerfMon.Leave();

            // The base initialization runs last, after every page exists.
            base.Init();
        }
        #endregion

        #region overrides

        /// <summary>
        /// The OnDispose.
        /// </summary>
        protected override void OnDispose()
        {
            // Disposes every page that was created. Keys holding null for unsupported features are
            // skipped.
            foreach (KeyValuePair<string, ViewModelBase> entry in ViewModels)
            {
                if (entry.Value != null)
                {
                    entry.Value.Dispose();
                }
            }

            // Clearing the dictionary drops the references to the disposed pages. The cached
            // commands are then released so that they are rebuilt if read again.
            ViewModels.Clear();
            _appendCommand = null;
            _removeCommand = null;
            _cutCommand = null;
            _copyCommand = null;
            _pasteCommand = null;
            _createGroupCommand = null;
            _removeGroupCommand = null;

            // When this view model is the device's root slave, the children shown for it belong to
            // DeviceVm.Children, so those are disposed instead of its own list. The null check
            // keeps disposal working when no device view model can be found.
            IEnumerable<TreeViewSubItemViewModel> children = DeviceVm != null && DeviceVm.RootSlaveVm == this ? DeviceVm.Children : Children;

            foreach (TreeViewSubItemViewModel childVm in children)
            {
                childVm.Dispose();
            }

            // The own Children list is cleared in both cases, so no disposed child stays reachable
            // from this node.
            Children.Clear();

            // Once the node is dropped the slave can no longer be reached, so everything that
            // needs Slave must run before this line.
            _slaveTreeNode = null;

            // Base disposal runs last, after the children and pages have been released.
            base.OnDispose();
        }
        #endregion

        #region view switch

        /// <summary>
        /// The OnOperationModeSwitch.
        /// </summary>
        /// <param name="mode">The mode<see cref="OperationMode"/>.</param>
        public override void OnOperationModeSwitch(OperationMode mode)
        {
            // EConfig selects the configuration menu. Every other mode selects the diagnosis menu.
            MenuItemViewModel currSubMenu = mode == OperationMode.EConfig ? _cfgContextMenu : _diagContextMenu;

            // The visible menu is emptied and then refilled with the same item instances from the
            // chosen holder. The items are not cloned, so later changes to an item also show in
            // the holder.
            ContextMenu.MenuItems.Clear();

            foreach (MenuItemViewModel menuVm in currSubMenu.MenuItems)
            {
                ContextMenu.MenuItems.Add(menuVm);
            }

            // A menu with no items is collapsed, so no empty popup opens in a mode without
            // entries.
            ContextMenu.Visibility = ContextMenu.MenuItems.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The OnLanguageSwitch.
        /// </summary>
        public override void OnLanguageSwitch()
        {
            // Both holders are translated, including the one that is not currently shown, so a
            // later mode switch shows text in the current language.
            LanguageSwitch(_cfgContextMenu);
            LanguageSwitch(_diagContextMenu);
        }

        /// <summary>
        /// The GetShortInfo.
        /// </summary>
        /// <returns>The <see cref="string[][]"/>.</returns>
        public override string[][] GetShortInfo()
        {
            // Reads the "General" page by key. A missing key would throw, while a null entry or
            // another type gives null and no short info.
            CfgSlaveGeneralViewModel vmGeneral = ViewModels["General"] as CfgSlaveGeneralViewModel;

            if (vmGeneral == null)
            {
                return null;
            }

            string[][] info;
            // Without a process image slave, the position row shows 0 below instead of an address.
            EcEniSlave piSlave = Slave.GetPiSlave();

            // There are two layouts. With valid ESI information there are five rows: name,
            // description, vendor, physical address and position. Without it there are six rows:
            // name, the raw vendor id, product code, revision, physical address and position.
            if (vmGeneral.Slave.EniSlave.IsEsiInfoValid)
            {
                info = new string[5][];
                info[0] = new[] { LangMan[2011].Text, vmGeneral.SlaveName };
                info[1] = new[] { LangMan[2012].Text, vmGeneral.SlaveDescription };
                info[2] = new[] { LangMan[2013].Text, vmGeneral.SlaveVendor };
                info[3] = new[] { LangMan[2002].Text, vmGeneral.PhysAddrAsStr };

                if (piSlave != null)
                {
                    // The address is cast to short so that the decimal part can be negative. A
                    // stored value of 0xFFFE becomes -2 and is shown as "0xFFFE / -2", while 3
                    // gives "0x03 / 3".
                    info[4] = new[] { LangMan[934].Text, string.Format("0x{0:X2} / {0}", (short)piSlave.AutoIncrementAddress) };
                }
                else
                {
                    // With no process image slave, 0 is formatted with the same pattern and gives
                    // "0x00 / 0".
                    info[4] = new[] { LangMan[934].Text, string.Format("0x{0:X2} / {0}", 0) };
                }
            }
            else
            {
                info = new string[6][];
                info[0] = new[] { LangMan[2011].Text, vmGeneral.SlaveName };
                // The vendor id is shown in hex and in decimal, so a vendor id of 2 reads "0x02 /
                // 2".
                info[1] = new[] { LangMan[2013].Text, string.Format("0x{0:X2} / {0}", Slave.VendorId) };
                info[2] = new[] { LangMan[2014].Text, vmGeneral.SlaveProductCode };
                info[3] = new[] { LangMan[2015].Text, vmGeneral.SlaveRevisionNo };
                info[4] = new[] { LangMan[2002].Text, vmGeneral.PhysAddrAsStr };

                if (piSlave != null)
                {
                    info[5] = new[] { LangMan[934].Text, string.Format("0x{0:X2} / {0}", (short)piSlave.AutoIncrementAddress) };
                }
                else
                {
                    info[5] = new[] { LangMan[934].Text, string.Format("0x{0:X2} / {0}", 0) };
                }
            }

            return info;
        }

        /// <summary>
        /// Updates the tree icon according to the slave state.
        /// </summary>
        public override void UpdateSlaveState()
        {
            BitmapImage bi;

            // In diagnosis mode the icon follows the EtherCAT state of the "GeneralDiag" page.
            // This cast assumes Init created that entry.
            if (MainDialogVm.CurrOpMode == OperationMode.EDiagnose)
            {
                DiagGeneralViewModel vm = (DiagGeneralViewModel)ViewModels["GeneralDiag"];

                // Pre-op, safe-op and op have their own icons. Init and every other state,
                // including any value not listed, fall to the init icon.
                switch (vm.CurrentStateAsEnum)
                {
                    case EcEtherCatState.EPreop:
                        bi = DiagDevicePreOpIcon;
                        break;
                    case EcEtherCatState.ESafeop:
                        bi = DiagDeviceSafeOpIcon;
                        break;
                    case EcEtherCatState.EOp:
                        bi = DiagDeviceOpIcon;
                        break;
                    default:
                        bi = DiagDeviceInitIcon;
                        break;
                }

                // The not-present icon and the grey text replace the state icon only when the
                // slave is absent and the device runs as a linked or standalone simulator unit or
                // as a simulator RAS. A real absent slave keeps its state icon.
                if (!Slave.IsSlavePresent() && (Device.IsLinkedSimulatorUnit || Device.IsStandaloneSimulatorUnit || Device.IsSimulatorRas()))
                {
                    bi = DiagNotPresent;
                    TextColor = Brushes.LightGray;
                }
                else
                {
                    TextColor = Brushes.Black;
                }

                // The diagnostic result is refreshed first, because the warning icon is read from
                // that page's summary right after.
                vm.UpdateDiagnosticResult();
                UpdateWarnIcon(vm);
            }
            else
            {
                // In configuration mode the icon follows the same rule as the constructor: ESI
                // icon bytes when present, otherwise the default image.
                if (Slave != null && Slave.EniSlave != null && Slave.EniSlave.IconAsBytes != null)
                {
                    bi = EcUtility.ArrayToImage(Slave.EniSlave.IconAsBytes);
                }
                else
                {
                    bi = DefaultImg;
                }
            }

            // UpdateGroupIcon clears the group icon in diagnosis mode and sets it from the group
            // membership otherwise.
            UpdateGroupIcon();

            {
                // The node icon is assigned only after both branches have chosen it, and the
                // topology view is told about this node afterwards.
                Icon = bi;
                MainDialogVm.UpdateTopologyView(this, true);
            }
        }

        /// <summary>
        /// The GetTreeItemName.
        /// </summary>
        /// <returns>The <see cref="string"/>.</returns>
        public override string GetTreeItemName()
        {
            // Returns null when the device view model, its name or the slave is missing, so
            // callers must accept null.
            if (DeviceVm == null || DeviceVm.GetTreeItemName() == null || Slave == null)
            {
                return null;
            }

            // The device's tree name is joined with the slave address. A device named "Dev" and
            // address 1001 give "Dev.Slave_1001".
            return string.Format("{0}.Slave_{1}", DeviceVm.GetTreeItemName(), Slave.Address);
        }
        #endregion

        #region slave operations

        /// <summary>
        /// Gets a value indicating whether IsMultiSelection.
        /// </summary>
        public bool IsMultiSelection
        {
            // False during disposal or without a main dialog view model. Single-node operations
            // such as append and change test this to stay disabled while several nodes are
            // selected.
            get { return !IsDisposing && MainDialogVm != null && MainDialogVm.IsMultiSelection; }
        }

        /// <summary>
        /// Gets a value indicating whether CanAppend.
        /// </summary>
        internal bool CanAppend
        {
            get
            {
                if (IsDisposing)
                    return false;

                // Appending is offered only in configuration mode. The checks below, from the mode
                // to the slave itself, each disable the command on their own.
                if (MainDialogVm == null || MainDialogVm.CurrOpMode != OperationMode.EConfig)
                {
                    return false;
                }

                if (Slave == null)
                {
                    return false;
                }

                if (IsMultiSelection)
                {
                    return false;
                }
                
                if (Slave.IsDisconnected)
                {
                    return false;
                }

                if (Slave.IsDisabled)
                {
                    return false;
                }

                // After the view-model checks, the slave decides whether more slaves may be
                // appended behind it.
                return Slave.CanAppendSlaves();
            }
        }

        /// <summary>
        /// The Append.
        /// </summary>
        public void Append()
        {
            if (Slave == null)
            {
                return;
            }

            // The device must have room for at least one more slave before the dialog opens.
            // CallSlaveSelectDialog checks again with the number of slaves actually chosen.
            if (!DeviceVm.CheckMaxSlaveCount(1, false))
            {
                return;
            }

            CallSlaveSelectDialog();
        }

        /// <summary>
        /// Gets a value indicating whether CanRemove.
        /// </summary>
        internal bool CanRemove
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (MainDialogVm == null || MainDialogVm.CurrOpMode != OperationMode.EConfig)
                {
                    return false;
                }

                // The selection is collected on every query. If it cannot be collected, removal is
                // disabled.
                if (!DeviceVm.CollectSelectedSlaves(out var selectedSlaves, true, true, false))
                {
                    return false;
                }

                // The device decides over the whole selection, so one slave that cannot be removed
                // disables the command for all.
                return Slave.Device.CanRemoveSlaves(selectedSlaves);
            }
        }

        /// <summary>
        /// The Remove.
        /// </summary>
        public void Remove(bool skipAskUser = false)
        {
            // Checked again because Remove is public and can be called with skipAskUser set,
            // without going through the command's CanExecute.
            if (!CanRemove)
            {
                return;
            }

            // Unless skipped, only a Yes answer continues. No, or closing the box, leaves the tree
            // unchanged.
            if (!skipAskUser)
            {
                var dlgService = ServiceLocator.Resolve<IDialogService>();

                if (dlgService.ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[5637].Text,
                        EcDefaultSettings.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // The wait cursor covers the collection and the removal. It is cleared before
            // ShowTreeOperationResult, which may open a message box.
            Mouse.OverrideCursor = Cursors.Wait;

            bool res = false;

            // The selection is collected again because it may have changed since CanRemove ran. If
            // collection fails, res stays false and the failure message is shown.
            if (DeviceVm.CollectSelectedSlaves(out var selectedSlaves, true, true, false))
            {
                if (Slave.Device.RemoveSlaves(selectedSlaves, EcSlave.SlavePort.PortName.EPortUndef, false))
                {
                    res = true;
                }
            }

            Mouse.OverrideCursor = null;

            // Reports only failures. On success ShowTreeOperationResult returns without any
            // message.
            ShowTreeOperationResult(200301, res);
        }

        /// <summary>
        /// Gets a value indicating whether CanCut.
        /// </summary>
        internal bool CanCut
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (MainDialogVm == null || MainDialogVm.CurrOpMode != OperationMode.EConfig)
                {
                    return false;
                }

                // Cut collects the selection with different flags than Remove. The enabled state
                // comes from the slave, evaluated over the collected selection.
                if (!DeviceVm.CollectSelectedSlaves(out var selectedSlaves, false, true, false))
                {
                    return false;
                }

                return Slave.CanCutSlaves(selectedSlaves);
            }
        }

        /// <summary>
        /// The Cut.
        /// </summary>
        public void Cut()
        {
            if (!CanCut)
            {
                return;
            }

            // The selection is collected again at execution time, and the cut does nothing if that
            // fails.
            if (!DeviceVm.CollectSelectedSlaves(out var selectedSlaves, false, true, false))
            {
                return;
            }

            // The pending-cut coloring is called with its default argument before the selection
            // goes to the clipboard, and with false afterwards.
            ChangeColorOfPendingCutSlaves();

            // The local clipboard keeps the same slave instances, not copies. PasteSlave then
            // moves these instances and does not clone them.
            EcClipboard.SetLocalData(selectedSlaves);

            ChangeColorOfPendingCutSlaves(false);
        }

        // Sets color of selected TreeList items to DimGray.
        // Color is set back to black on TopologyView update (as part of OnOperatioMode switch)
        // or if parameter 'reset' is specified as false
        private void ChangeColorOfPendingCutSlaves(bool reset = true)
        {
            // Forwards to the device view model, which colors the pending-cut nodes across the
            // whole tree.
            DeviceVm.ChangeColorOfPendingCutSlaves(reset);
        }


        /// <summary>
        /// Gets a value indicating whether CanCopySlave.
        /// </summary>
        internal bool CanCopySlave
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (MainDialogVm == null || MainDialogVm.CurrOpMode != OperationMode.EConfig)
                {
                    return false;
                }

                if (Slave.IsDisconnected)
                {
                    return false;
                }

                // The subtree is collected only so that the selection can be validated, and is
                // discarded here. CopySlave collects it again for the clipboard.
                if (!DeviceVm.CollectSelectedSlavesWithSubTree(out List<EcSlave> selectedSlaves, out _))
                {
                    return false;
                }

                // The slave decides whether the collected selection can be copied.
                return Slave.CanCopySlaves(selectedSlaves);
            }
        }

        /// <summary>
        /// The CopySlave.
        /// </summary>
        public void CopySlave()
        {
            // Resets the pending-cut coloring before copying, so that a cut waiting for paste no
            // longer looks pending once the copy replaces the clipboard data.
            ChangeColorOfPendingCutSlaves();

            // Collects the selected slaves together with the tree that connects them. Both are
            // needed to serialize the copy.
            if (!DeviceVm.CollectSelectedSlavesWithSubTree(out List<EcSlave> selectedSlaves, out EcTree subTree))
            {
                return;
            }

            // Goes to the global channel, which serializes the whole configuration. The copied
            // slaves are then independent of later edits to the source.
            EcClipboard.SetGlobalData(selectedSlaves, subTree);

            // update copy commands state, so paste button 'colors up'
            MainDialogVm.UpdateDeviceContextMenu();
        }

        /// <summary>
        /// Gets a value indicating whether CanPasteSlave.
        /// </summary>
        internal bool CanPasteSlave
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (MainDialogVm == null || MainDialogVm.CurrOpMode != OperationMode.EConfig)
                {
                    return false;
                }

                if (Slave.IsDisconnected)
                {
                    return false;
                }

                if (Slave.IsDisabled)
                {
                    return false;
                }

                // A group member that is not the head of its group cannot receive a paste, because
                // that would insert slaves inside the group.
                if (!EcDeviceCfgGroups.IsHeadOfGroup(Slave) && EcDeviceCfgGroups.IsMemberOfGroup(Slave))
                {
                    return false;
                }

                // A pending cut on the same device takes priority over any copied data.
                // GetSlavesForCut returns null for a cut made on another device.
                List<EcSlave> slaves = EcClipboard.GetSlavesForCut(DeviceVm.Device);

                if (slaves != null && slaves.Count > 0)
                {
                    // Only the first cut slave is tested, for a port compatible with this slave.
                    // No compatible port disables paste even though cut data are present.
                    if (Device.GetCompatiblePorts(slaves[0], Slave, false).ToList().Count == 0)
                    {
                        return false;
                    }

                    return true;
                }

                EcSlave.SlavePort.PortType inputPortType;
                bool isConfigFileLoaded;

                // Uses the fast read, which only unpacks the stored header and does not load the
                // serialized configuration, because this getter runs whenever the command state is
                // queried.
                if (EcClipboard.GetGlobalDataFast(MainDialogVm, out inputPortType, out isConfigFileLoaded))
                {
                    // EUnused means the copied head slave has no input port type on record, so the
                    // port filter is skipped. Any other type requires an output port of that type
                    // on this slave.
                    if (inputPortType != EcSlave.SlavePort.PortType.EUnused)
                    {
                        if (!Slave.Ports.Any(p => p.IsOutput && p.Type == inputPortType))
                        {
                            return false;
                        }
                    }

                    return true;
                }

                // Neither a pending cut nor copied data is available, so there is nothing to
                // paste.
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether IsHcGroupMember.
        /// </summary>
        public bool IsHcGroupMember
        {
            get
            {
                if (IsDisposing)
                    return false;

                // Only groups with an identification value count as hot connect groups. Plain
                // groups, created without the hot connect option, are skipped even if they contain
                // this slave.
                foreach (EcDeviceCfgGroups.Group hcGrp in Slave.Device.GroupsData.Groups)
                {
                    if (!hcGrp.HcIdentificationValue.HasValue)
                    {
                        continue;
                    }

                    foreach (uint memberUniqueId in hcGrp.Members)
                    {
                        // Membership is compared by unique id, not by reference, because the group
                        // stores ids.
                        if (Slave.UniqueId == memberUniqueId)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The PasteSlave.
        /// </summary>
        public void PasteSlave()
        {
            // Re-checked because PasteSlave is public and also decides the paste source from the
            // clipboard state below.
            if (!CanPasteSlave)
            {
                return;
            }

            ChangeColorOfPendingCutSlaves();

            // local data no disk interaction
            if (EcClipboard.GetLocalData(out List<EcSlave> srcTreeSlaves))
            {
                // The clipboard is cleared before the move is even tried, so a cut is pasted at
                // most once. Cancelling the port dialog below also discards the cut.
                EcClipboard.Clear();
                bool res = false;

                // Pasting onto the first cut slave itself would move the slave onto itself, so the
                // method returns without a message.
                if (Slave == srcTreeSlaves[0])
                {
                    // skip 'Paste' at same position (e.g. basketball scenario)
                    return;
                }

                // Lists the port pairs through which the cut slaves can hang below this slave. An
                // empty list skips the move and reports failure.
                List<EcTree.PortConnection> portConn = Device.GetPossiblePortConnections(Slave, srcTreeSlaves);

                if (portConn.Count > 0)
                {
                    EcSlave.SlavePort.PortName parentPortName;
                    EcTreeDevice outputPortParentSlave = null;
                    EcSlave.SlavePort.PortName outputPortParentName = EcSlave.SlavePort.PortName.EPortUndef;

                    // The user has to choose only when there is more than one connection or the
                    // single connection offers several output ports. One connection with one
                    // output port is applied directly.
                    if (portConn.Count > 1 || portConn[0].OutputPorts.Count > 1)
                    {
                        PortSelectDialogViewModel dialog = new PortSelectDialogViewModel(Slave);

                        foreach (EcTree.PortConnection conn in portConn)
                        {
                            dialog.AddPortConnection(conn);
                        }

                        ServiceLocator.Resolve<IDialogService>().ShowDialog(MainDialogVm, dialog);

                        if (dialog.DialogResult != DialogResultType.OK)
                            return;

                        // The parent port is taken from the chosen connection. The output port on
                        // the pasted side is set only when the dialog reports one, otherwise it
                        // stays null and EPortUndef.
                        parentPortName = dialog.SelectedParentOutputPort.PortConnection.InputPort.PortName;

                        if (dialog.SelectedOutputPortOfSlaves != null)
                        {
                            outputPortParentSlave = dialog.SelectedOutputPortOfSlaves.OutputPort.Slave;
                            outputPortParentName = dialog.SelectedOutputPortOfSlaves.OutputPort.PortName;
                        }
                    }
                    else
                    {
                        // The single connection's input port is used. With no output port listed,
                        // the output slave and port name keep their null and EPortUndef defaults.
                        parentPortName = portConn[0].InputPort.PortName;

                        if (portConn[0].OutputPorts.Count > 0)
                        {
                            outputPortParentSlave = portConn[0].OutputPorts[0].Slave;
                            outputPortParentName = portConn[0].OutputPorts[0].PortName;
                        }
                    }

                    // The wait cursor covers only the move and is cleared again before the result
                    // message.
                    Mouse.OverrideCursor = Cursors.Wait;

                    // cut or move device from local memory
                    if (Slave.CutSlaves(srcTreeSlaves, parentPortName, outputPortParentSlave, outputPortParentName))
                    {
                        // A successful move sets the result. On failure ShowTreeOperationResult
                        // prefers the tree's last error code over the generic text.
                        res = true;
                    }

                    Mouse.OverrideCursor = null;
                }

                // The local path ends here, so copied global data are not used in the same call.
                ShowTreeOperationResult(5633, res);

                return;
            }

            // global data with disk interaction
            if (EcClipboard.GetGlobalData(MainDialogVm, out srcTreeSlaves, out EcTree subTree))
            {
                // Above 100 slaves the user is asked to confirm. Answering No clears the
                // clipboard and cancels the paste.
                if (srcTreeSlaves.Count > 100)
                {
                    if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[5673].Text,
                                                                                EcDefaultSettings.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                    {
                        EcClipboard.Clear();
                        return;
                    }
                }

                bool res = false;

                // Pasting from a configuration with imported safety slaves needs a second
                // confirmation. Declining returns without clearing the clipboard, so the data stay
                // available.
                if (srcTreeSlaves[0].Device.ContainsImportedSafetySlaves)
                {
                    if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[5618].Text,
                                                                                EcDefaultSettings.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                // The copied subtree is passed as well, so the possible connections take the
                // internal wiring of the copied slaves into account.
                List<EcTree.PortConnection> portConn = Device.GetPossiblePortConnections(Slave, srcTreeSlaves, subTree);

                if (portConn.Count > 0)
                {
                    EcSlave.SlavePort.PortName parentPortName;
                    EcTreeDevice outputPortParentSlave = null;
                    EcSlave.SlavePort.PortName outputPortParentName = EcSlave.SlavePort.PortName.EPortUndef;

                    // The same port choice rule as in the local path: a dialog for several
                    // connections or several output ports, a direct choice otherwise.
                    if (portConn.Count > 1 || portConn[0].OutputPorts.Count > 1)
                    {
                        PortSelectDialogViewModel dialog = new PortSelectDialogViewModel(Slave);

                        foreach (EcTree.PortConnection conn in portConn)
                        {
                            dialog.AddPortConnection(conn);
                        }

                        ServiceLocator.Resolve<IDialogService>().ShowDialog(MainDialogVm, dialog);

                        if (dialog.DialogResult != DialogResultType.OK)
                            return;

                        parentPortName = dialog.SelectedParentOutputPort.PortConnection.InputPort.PortName;

                        if (dialog.SelectedOutputPortOfSlaves != null)
                        {
                            outputPortParentSlave = dialog.SelectedOutputPortOfSlaves.OutputPort.Slave;
                            outputPortParentName = dialog.SelectedOutputPortOfSlaves.OutputPort.PortName;
                        }
                    }
                    else
                    {
                        parentPortName = portConn[0].InputPort.PortName;

                        if (portConn[0].OutputPorts.Count > 0)
                        {
                            outputPortParentSlave = portConn[0].OutputPorts[0].Slave;
                            outputPortParentName = portConn[0].OutputPorts[0].PortName;
                        }
                    }

                    // The slave count is checked only after the port choice, against the number of
                    // copied slaves. Exceeding it returns before the cursor changes.
                    if (!DeviceVm.CheckMaxSlaveCount(srcTreeSlaves.Count, false))
                    {
                        return;
                    }

                    Mouse.OverrideCursor = Cursors.Wait;

                    // [workaround AX-869]

                    List<EcSlave> origSlaves = new List<EcSlave>(Device.Slaves);

                    // paste (can take a while)
                    if (Slave.CopySlaves(srcTreeSlaves, subTree, parentPortName, outputPortParentSlave, outputPortParentName))
                    {
                        // Copying can take long for large selections, and the wait cursor covers
                        // it.
                        res = true;
                    }

                    // For MXFECInfo as main device, every slave that was not in the snapshot taken
                    // before the paste gets a fresh GUID custom property, so the pasted slaves do
                    // not carry the identifiers of their sources.
                    if (ViewModelSettings.MainDeviceInfo is EcUtility.MXFECInfo)
                    {
                        foreach (var slave in Device.Slaves)
                        {
                            if (!origSlaves.Contains(slave))
                            {
                                slave.CustomProperties[EcUtility.CustomPropertiesGuidKey] = Guid.NewGuid().ToString();
                            }
                        }
                    }

                    // [workaround AX-869]

                    Mouse.OverrideCursor = null;
                }

                // Uses the same failure message id as append and remove. Success is silent.
                ShowTreeOperationResult(200301, res);
            }
        }
        #endregion

        #region mdp operations

        /// <summary>
        /// Gets a value indicating whether CanAppendMdp.
        /// </summary>
        internal bool CanAppendMdp
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (Slave == null)
                {
                    return false;
                }

                if (Slave.IsDisabled)
                {
                    return false;
                }

                if (Slave.IsDisconnected)
                {
                    return false;
                }

                // Linked copy-link slaves cannot get modules, just like disabled or disconnected
                // ones.
                if (Slave.LinkedCopyLinkSlave)
                {
                    return false;
                }

                if (IsMultiSelection)
                {
                    return false;
                }

                // modular gateway as slave?
                if (Slave.Gateway != null && !Slave.Gateway.GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.MCore_ReadOnlyApply))
                {
                    // A gateway without the read-only apply feature may enable the command on its
                    // own when it can append, without the Mdp check below.
                    if (Slave.Gateway.CanAppend(Slave.Gateway, false))
                    {
                        return true;
                    }
                }

                //// MdpSlaveViewModel && mdp supported?
                MdpSlaveViewModel mdpVm = this as MdpSlaveViewModel;

                // Otherwise the node must be an MdpSlaveViewModel whose gateway has at least one
                // slot. Plain slave view models therefore stay disabled here.
                if (mdpVm == null || mdpVm.Gateway.Slots.Count == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The AppendMdp.
        /// </summary>
        public void AppendMdp()
        {
            if (!CanAppendMdp)
            {
                return;
            }

            //// modular gateway master as slave?
            if (Slave.Gateway != null && EcGatewayMdp.AreUiChangesEnabled(Slave.Gateway))
            {
                // A gateway with UI changes enabled gets modules through the gateway slave
                // selection dialog. A null result means the dialog was cancelled.
                EcEniGateway.CatalogDevice[] cavSels = GatewaySlaveViewModel.CallSlaveSelectDialog(MainDialogVm, Slave, Slave.Gateway, false);

                if (cavSels == null)
                {
                    return;
                }

                Slave.Gateway.Append(Slave.Gateway, cavSels, false);
            }
            else // check for modular device
            {
                // Otherwise the slave's Mdp gateway is looked up by type, and without one nothing
                // happens.
                EcGatewayMdp mdp = Slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;

                if (mdp == null)
                {
                    return;
                }

                // Modules are always applied to the first slot, so the gateway must have at least
                // one slot. CanAppendMdp checks this for Mdp view models.
                EcGatewayMdp.Slot slot = mdp.Slots[0];
                EcGatewayMdp.ModuleEntry moduleEntry = MdpSlotViewModel.CallSlaveSelectDialog(MainDialogVm, Slave, slot);

                if (moduleEntry == null)
                {
                    return;
                }

                // Applies the chosen module entry to that slot. A cancelled selection returns
                // above and leaves the slot unchanged.
                mdp.ApplySlot(slot, moduleEntry, false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether CanPasteMdp.
        /// </summary>
        internal bool CanPasteMdp
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (IsMultiSelection)
                {
                    return false;
                }

                if (Slave.IsDisabled)
                {
                    return false;
                }

                if (Slave.IsDisconnected)
                {
                    return false;
                }

                if (Slave.LinkedCopyLinkSlave)
                {
                    return false;
                }

                // A gateway device view model defers to the gateway paste rule and never reaches
                // the Mdp check below.
                GatewayDeviceViewModel gatewayVm = this as GatewayDeviceViewModel;

                if (gatewayVm != null)
                {
                    return GatewaySlaveViewModel.CanPasteModule(MainDialogVm, gatewayVm.Slave, gatewayVm.Slave.Gateway);
                }

                MdpSlaveViewModel mdpSlaveVm = this as MdpSlaveViewModel;

                // Mdp slaves need at least one slot, because PasteMdp always pastes into the first
                // slot.
                if (mdpSlaveVm == null || mdpSlaveVm.Gateway.Slots.Count == 0)
                {
                    return false;
                }

                return MdpSlotViewModel.CanPasteModule(MainDialogVm, mdpSlaveVm.Slave);
            }
        }

        /// <summary>
        /// The PasteMdp.
        /// </summary>
        public void PasteMdp()
        {
            if (!CanPasteMdp)
            {
                return;
            }

            // The same split as in CanPasteMdp: gateway device view models first, then Mdp slave
            // view models, and any other node does nothing.
            GatewayDeviceViewModel gatewayVm = this as GatewayDeviceViewModel;

            if (gatewayVm != null)
            {
                // The gateway's pending-cut coloring is reset before the module is pasted.
                DeviceVm.ChangeColorOfPendingCutGatewaySlave();

                // modular gateway as slave
                GatewaySlaveViewModel.PasteModule(MainDialogVm, this, Slave, gatewayVm.Slave.Gateway);

                return;
            }

            MdpSlaveViewModel mdpVm = this as MdpSlaveViewModel;

            if (mdpVm == null)
            {
                return;
            }

            // For Mdp slaves the slot coloring is reset, and the module always goes into the first
            // slot.
            DeviceVm.ChangeColorOfPendingCutSlot();

            // modular port as slave
            MdpSlotViewModel.PasteModule(MainDialogVm, this, Slave, mdpVm.Gateway.Slots[0]);
        }
        #endregion operations mpd

        #region hc group operations

        /// <summary>
        /// Gets a value indicating whether CanCreateGroup.
        /// </summary>
        internal bool CanCreateGroup
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (Slave.IsDisconnected)
                {
                    return false;
                }

                if (MainDialogVm == null || MainDialogVm.CurrOpMode != OperationMode.EConfig)
                {
                    return false;
                }

                // Group creation checks the same selection that CreateGroup collects, with the
                // same flags, so the enabled state matches what will be grouped.
                if (!DeviceVm.CollectSelectedSlaves(out var selectedSlaves, false, true, false))
                {
                    return false;
                }

                // The device's group data decide whether these slaves can form a group.
                return Slave.Device.GroupsData.CanCreate(selectedSlaves);
            }
        }

        /// <summary>
        /// The CreateGroup.
        /// </summary>
        public void CreateGroup()
        {
            // CreateGroup does not check CanCreateGroup again and relies on the collected
            // selection alone.
            if (!DeviceVm.CollectSelectedSlaves(out var selectedSlaves, false, true, false))
            {
                return;
            }

            // if the sorting was not correctly, the creation of a hot connect group is not possible.
            Slave.Device.ProcessImage.SortSlavesInBusOrder(selectedSlaves);

            // create simple structure and append it to the groups data structure
            if (!Slave.Device.GroupsData.Create(selectedSlaves, true, true))
            {
                ShowTreeOperationResult(200301, false);
                return;
            }

            // The group created above is looked up again by its slaves, because Create only
            // returns a success flag.
            EcDeviceCfgGroups.Group group = Slave.Device.GroupsData.GetGroupBySlaves(selectedSlaves);

            if (group == null)
            {
                return;
            }

            // delete created group in case of cancel
            var dlgService = ServiceLocator.Resolve<IDialogService>();

            // The dialog edits the new group. Cancelling it removes the group again, so nothing
            // persists without OK.
            GroupDialogViewModel vm = new GroupDialogViewModel(group, selectedSlaves);

            dlgService.ShowDialog(MainDialogVm, vm);

            // The remove call passes false and true, the reverse of RemoveGroup, so cancelling
            // creation does not take the same path as a removal requested by the user.
            if (vm.DialogResult != DialogResultType.OK)
            {
                Slave.Device.GroupsData.Remove(group, false, true);

                return;
            }

            // edit group properties
            group.Name = vm.GroupName;
            // The dialog values are copied onto the group before Update commits them to the
            // device.
            group.PinGroup = vm.PinnedGroup;
            group.PdiInOffset = vm.PinnedInputOffset;
            group.PdiOutOffset = vm.PinnedOutputOffset;
            // The identification value is set only for hot connect groups. A null value marks a
            // plain group, which IsHcGroupMember skips.
            group.HcIdentificationValue = vm.HotConnectGroup ? (ushort?)vm.IdentificationValue : null;

            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Update can take time, so only this call runs under the wait cursor, and its
                // result decides the message below.
                bool res = Slave.Device.GroupsData.Update(group);

                Mouse.OverrideCursor = null;

                EcSlave headOfGroup = Slave.Device.GroupsData.GetHeadSlaveOfGroup(group);

                // The first device is selected before the group head node, so that the tree
                // selection is moved onto the new group after the rebuild.
                MainDialogVm.SelectFirstDevice();
                MainDialogVm.SelectNode(DeviceVm.FindViewModel(headOfGroup));

                ShowTreeOperationResult(200301, res);
            }
        }

        /// <summary>
        /// Gets a value indicating whether CanRemoveGroup.
        /// </summary>
        internal bool CanRemoveGroup
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (Slave.IsDisconnected)
                {
                    return false;
                }

                if (!DeviceVm.CollectSelectedSlaves(out var selectedSlaves, false, true, false))
                {
                    return false;
                }

                // The group is found either from the selected slaves or from a selected head
                // slave, so selecting only the head is enough.
                EcDeviceCfgGroups.Group group = Slave.Device.GroupsData.GetGroupBySlavesOrHeadSlave(selectedSlaves);

                if (group == null)
                {
                    return false;
                }

                return Slave.Device.GroupsData.CanRemove(group);
            }
        }

        /// <summary>
        /// The RemoveGroup.
        /// </summary>
        public void RemoveGroup()
        {
            if (!DeviceVm.CollectSelectedSlaves(out var selectedSlaves, false, true, false))
            {
                return;
            }

            EcDeviceCfgGroups.Group group = Slave.Device.GroupsData.GetGroupBySlavesOrHeadSlave(selectedSlaves);

            if (group == null)
            {
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;

            // The wait cursor covers the removal. The selection then moves to this slave's node,
            // looked up again, because the tree may have been rebuilt.
            Slave.Device.GroupsData.Remove(group, true, false);

            Mouse.OverrideCursor = null;

            // Selecting the first device before the node makes sure that the node lookup and the
            // selection happen on the current tree.
            MainDialogVm.SelectFirstDevice();
            MainDialogVm.SelectNode(DeviceVm.FindViewModel(Slave));
        }

        /// <summary>
        /// Gets a value indicating whether CanDetachHcGroup.
        /// </summary>
        internal bool CanDetachHcGroup
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (Slave.IsDisconnected)
                {
                    return false;
                }

                if (MainDialogVm == null || MainDialogVm.CurrOpMode != OperationMode.EConfig)
                {
                    return false;
                }

                if (!DeviceVm.CollectSelectedSlaves(out var selectedSlaves, false, true, false))
                {
                    return false;
                }

                EcDeviceCfgGroups.Group group = Slave.Device.GroupsData.GetGroupBySlavesOrHeadSlave(selectedSlaves);

                if (group == null)
                {
                    return false;
                }

                // Besides a resolvable group, the selection must not be empty.
                return selectedSlaves.Count > 0 && Slave.Device.GroupsData.CanDetachHcGroup(group);
            }
        }

        /// <summary>
        /// The DetachHcGroup.
        /// </summary>
        public void DetachHcGroup()
        {
            // The cursor is set before the selection is collected. Every path below reaches the
            // line that clears it.
            Mouse.OverrideCursor = Cursors.Wait;

            bool res = false;

            if (DeviceVm.CollectSelectedSlaves(out var selectedSlaves, false, true, false))
            {
                EcDeviceCfgGroups.Group group = Slave.Device.GroupsData.GetGroupBySlavesOrHeadSlave(selectedSlaves);

                if (group != null)
                {
                    if (Slave.Device.GroupsData.DetachHcGroup(group))
                    {
                        res = true;
                    }
                }
            }

            Mouse.OverrideCursor = null;

            // The selection is reset whether or not the detach succeeded, and the result message
            // comes last.
            MainDialogVm.SelectFirstDevice();
            MainDialogVm.SelectNode(DeviceVm.FindViewModel(Slave));

            ShowTreeOperationResult(5643, res);
        }

        /// <summary>
        /// Gets a value indicating whether CanAttachHcGroup.
        /// </summary>
        internal bool CanAttachHcGroup
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (Slave.IsDisconnected)
                {
                    return false;
                }

                if (!DeviceVm.CollectSelectedSlaves(out var selectedSlaves, false, true, false))
                {
                    return false;
                }

                EcDeviceCfgGroups.Group group = Slave.Device.GroupsData.GetGroupBySlavesOrHeadSlave(selectedSlaves);

                if (group == null)
                {
                    return false;
                }

                // The group data decide whether the group can be attached again.
                return Slave.Device.GroupsData.CanAttachHcGroup(group);
            }
        }

        /// <summary>
        /// The AttachHcGroup.
        /// </summary>
        public void AttachHcGroup()
        {
            if (!DeviceVm.CollectSelectedSlaves(out var selectedSlaves, false, true, false))
            {
                return;
            }

            EcDeviceCfgGroups.Group group = Slave.Device.GroupsData.GetGroupBySlavesOrHeadSlave(selectedSlaves);

            if (group == null)
            {
                return;
            }

            // Attaching needs the group's slaves. An empty group returns before any port is
            // chosen.
            List<EcSlave> groupSlaves = Slave.Device.GroupsData.GroupToSlaves(group);

            if (groupSlaves.Count == 0)
            {
                return;
            }

            bool res = false;

            EcSlave.SlavePort.PortName outputPortParentName = EcSlave.SlavePort.PortName.EPortUndef;
            EcTreeDevice outputPortParentSlave = null;

            // Finds where the group was connected before. When this fails, the out values are
            // still passed on to AttachHcGroup unchanged, and no port dialog is shown.
            if (Slave.Device.Tree.GetPreviousParent(Slave.Device, groupSlaves, out EcTreeDevice parentDevice, out EcSlave.SlavePort.PortName parentPortName))
            {
                List<EcTree.PortConnection> portConn = Device.GetPossiblePortConnections(parentDevice, groupSlaves);

                if (portConn.Count > 0)
                {
                    // The same port choice rule as for paste. The dialog's parent port replaces
                    // the one found by GetPreviousParent.
                    if (portConn.Count > 1 || portConn[0].OutputPorts.Count > 1)
                    {
                        PortSelectDialogViewModel dialog = new PortSelectDialogViewModel(Slave);

                        foreach (EcTree.PortConnection conn in portConn)
                        {
                            dialog.AddPortConnection(conn);
                        }

                        ServiceLocator.Resolve<IDialogService>().ShowDialog(MainDialogVm, dialog);

                        if (dialog.DialogResult != DialogResultType.OK)
                            return;

                        parentPortName = dialog.SelectedParentOutputPort.PortConnection.InputPort.PortName;

                        if (dialog.SelectedOutputPortOfSlaves != null)
                        {
                            outputPortParentSlave = dialog.SelectedOutputPortOfSlaves.OutputPort.Slave;
                            outputPortParentName = dialog.SelectedOutputPortOfSlaves.OutputPort.PortName;
                        }
                    }
                    else
                    {
                        parentPortName = portConn[0].InputPort.PortName;

                        if (portConn[0].OutputPorts.Count > 0)
                        {
                            outputPortParentSlave = portConn[0].OutputPorts[0].Slave;
                            outputPortParentName = portConn[0].OutputPorts[0].PortName;
                        }
                    }
                }
            }

            Mouse.OverrideCursor = Cursors.Wait;

            // A failed attach shows message 5644, or the tree's last error code if one is set.
            if (Slave.Device.GroupsData.AttachHcGroup(group, parentDevice, parentPortName, outputPortParentSlave, outputPortParentName))
            {
                res = true;
            }

            Mouse.OverrideCursor = null;

            MainDialogVm.SelectFirstDevice();
            MainDialogVm.SelectNode(DeviceVm.FindViewModel(Slave));

            ShowTreeOperationResult(5644, res);
        }
        #endregion

        #region enable/Disable slave

        /// <summary>
        /// Gets a value indicating whether CanEnableSlave.
        /// </summary>
        internal bool CanEnableSlave
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (Slave.IsDisconnected)
                {
                    return false;
                }

                if (!DeviceVm.CollectSelectedSlaves(out var selectedSlaves, true, true, false))
                {
                    return false;
                }

                return Device.CanEnableSlaves(selectedSlaves);
            }
        }

        /// <summary>
        /// The EnableSlave.
        /// </summary>
        public void EnableSlave()
        {
            // Enabling uses the same collection flags as CanEnableSlave, so it acts on the set
            // that enabled the command.
            if (!DeviceVm.CollectSelectedSlaves(out var selectedSlaves, true, true, false))
            {
                return;
            }

            bool res = false;

            EcSlave.SlavePort.PortName outputPortParentName = EcSlave.SlavePort.PortName.EPortUndef;
            EcTreeDevice outputPortParentSlave = null;

            // Re-enabled slaves are reconnected where they were before. The port dialog appears
            // only when that position allows several connections or several output ports.
            if (Slave.Device.Tree.GetPreviousParent(Slave.Device, selectedSlaves, out EcTreeDevice parentDevice, out EcSlave.SlavePort.PortName parentPortName))
            {
                List<EcTree.PortConnection> portConn = Device.GetPossiblePortConnections(parentDevice, selectedSlaves);

                if (portConn.Count > 0)
                {
                    if (portConn.Count > 1 || portConn[0].OutputPorts.Count > 1)
                    {
                        PortSelectDialogViewModel dialog = new PortSelectDialogViewModel(Slave);

                        foreach (EcTree.PortConnection conn in portConn)
                        {
                            dialog.AddPortConnection(conn);
                        }

                        ServiceLocator.Resolve<IDialogService>().ShowDialog(MainDialogVm, dialog);

                        if (dialog.DialogResult != DialogResultType.OK)
                            return;

                        parentPortName = dialog.SelectedParentOutputPort.PortConnection.InputPort.PortName;

                        if (dialog.SelectedOutputPortOfSlaves != null)
                        {
                            outputPortParentSlave = dialog.SelectedOutputPortOfSlaves.OutputPort.Slave;
                            outputPortParentName = dialog.SelectedOutputPortOfSlaves.OutputPort.PortName;
                        }
                    }
                    else
                    {
                        parentPortName = portConn[0].InputPort.PortName;

                        if (portConn[0].OutputPorts.Count > 0)
                        {
                            outputPortParentSlave = portConn[0].OutputPorts[0].Slave;
                            outputPortParentName = portConn[0].OutputPorts[0].PortName;
                        }
                    }
                }
            }

            Mouse.OverrideCursor = Cursors.Wait;

            // The device receives the parent device and port and the optional output side chosen
            // above.
            if (Slave.Device.EnableSlaves(selectedSlaves, parentDevice, parentPortName, outputPortParentSlave, outputPortParentName))
            {
                res = true;
            }

            Mouse.OverrideCursor = null;

            // Here the result message comes before the selection reset, the reverse of the group
            // operations.
            ShowTreeOperationResult(5640, res);

            MainDialogVm.SelectFirstDevice();
        }

        /// <summary>
        /// Gets a value indicating whether CanDisableSlave.
        /// </summary>
        internal bool CanDisableSlave
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (Slave.IsDisconnected)
                {
                    return false;
                }

                if (!DeviceVm.CollectSelectedSlaves(out var selectedSlaves, false, true, false))
                {
                    return false;
                }

                // The device decides over the whole selection, including whether every selected
                // slave can be disabled.
                return Device.CanDisableSlaves(selectedSlaves);
            }
        }

        /// <summary>
        /// The DisableSlave.
        /// </summary>
        public void DisableSlave()
        {
            // The wait cursor spans the collection, the sort and the disable, and is cleared only
            // after the selection reset.
            Mouse.OverrideCursor = Cursors.Wait;

            bool res = false;

            if (DeviceVm.CollectSelectedSlaves(out var selectedSlaves, false, true, false))
            {
                // The selection is sorted in bus order before disabling, so the device processes
                // the slaves in their order on the bus.
                Slave.Device.ProcessImage.SortSlavesInBusOrder(selectedSlaves);

                if (Slave.Device.DisableSlaves(selectedSlaves, false))
                {
                    res = true;
                }
            }

            // The selection is reset to the first device before the result is reported.
            MainDialogVm.SelectFirstDevice();

            Mouse.OverrideCursor = null;

            ShowTreeOperationResult(5639, res);
        }
        #endregion

        #region reset esi data

        /// <summary>
        /// Gets a value indicating whether CanResetEsiData.
        /// </summary>
        internal bool CanResetEsiData
        {
            get
            {
                if (IsDisposing)
                    return false;

                // All three flags are false here. ResetEsiData collects with the same flags, so it
                // sees the same selection.
                if (!DeviceVm.CollectSelectedSlaves(out var selectedSlaves, false, false, false))
                {
                    return false;
                }

                // Every selected slave must pass. One disconnected, SCI or disabled slave disables
                // the reset for the whole selection.
                foreach (EcSlave slave in selectedSlaves)
                {
                    if (slave.IsDisconnected)
                    {
                        return false;
                    }

                    if (slave.IsSci)
                    {
                        return false;
                    }

                    if (slave.IsDisabled)
                    {
                        return false;
                    }
                }

                return true;
            }
        }
        #endregion

        #region export sci

        /// <summary>
        /// Gets a value indicating whether CanExportSci.
        /// </summary>
        internal bool CanExportSci
        {
            get
            {
                if (IsDisposing)
                    return false;

                // SCI slaves cannot be exported again, and disabled or disconnected slaves are
                // excluded as well. Only this node is checked, not the selection.
                if (Slave.IsSci)
                {
                    return false;
                }

                if (Slave.IsDisabled)
                {
                    return false;
                }

                if (Slave.IsDisconnected)
                {
                    return false;
                }

                return true;
            }
        }
        #endregion


        #region methods

        /// <summary>
        /// The ResetEsiData.
        /// </summary>
        public void ResetEsiData()
        {
            // Reset covers the whole selection, collected the same way as in CanResetEsiData.
            if (!DeviceVm.CollectSelectedSlaves(out var selectedSlaves, false, false, false))
            {
                return;
            }

            // All or nothing: if any selected slave cannot reload its ESI data, an information box
            // appears and no slave is reloaded.
            foreach (EcSlave slave in selectedSlaves)
            {
                if (!slave.CanReloadEsiData())
                {
                    ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[5632].Text,
                        EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);

                    return;
                }
            }

            // ask only if selected slave supports mailbox dl info
            bool resetMailboxInfo = false;

            // The mailbox question appears only when at least one selected slave supports mailbox.
            if (selectedSlaves.Any(s => s.IsSupportedByEniSlave(EcEniSlave.EFeature.EMailBox)))
            {
                MessageBoxResult resultMsg = ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, LangMan[5614].Text,
                        EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);

                // Cancel aborts the whole reset.
                if (resultMsg == MessageBoxResult.Cancel)
                {
                    return;
                }

                // Yes resets the mailbox information and No keeps it. The same choice applies to
                // every selected slave, including those without mailbox support.
                resetMailboxInfo = resultMsg == MessageBoxResult.Yes;
            }

            foreach (EcSlave slave in selectedSlaves)
            {
                slave.ReloadEsiData(resetMailboxInfo);
            }

            // Dependencies are refreshed once, after all slaves have reloaded, and not after each
            // one.
            Device.UpdateDependencies(false);
            MainDialogVm.SelectFirstDevice();
        }

        /// <summary>
        /// The ExportSci.
        /// </summary>
        public void ExportSci()
        {
            // The proposed file name is built from the slave type. A type "X1" gives
            // "(SCI)_X1.sci".
            string proposal = "(SCI)_" + Slave.Type;
            ISaveFileDialog sfdialog = new SaveFileDialogViewModel();

            sfdialog.FileName = proposal + ".sci";
            // The filter text is a localized format string with the extension filled in.
            sfdialog.Filter = string.Format(LangMan[5669].Text, "sci");
            sfdialog.Title = LangMan[5670].Text;

            var dlgService = ServiceLocator.Resolve<IDialogService>();

            // Nothing is written when the save dialog is cancelled. A failed export shows an error
            // box, and a successful one is silent.
            if (dlgService.ShowSaveFileDialog(MainDialogVm, sfdialog))
            {
                if (!Slave.ExportSci(sfdialog.FileName))
                {
                    dlgService.ShowMessageBox(MainDialogVm, LangMan[5671].Text, EcDefaultSettings.ProductName,
                                                MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
        #endregion

        #region change slave

        /// <summary>
        /// Gets a value indicating whether CanChangeSlave.
        /// </summary>
        internal bool CanChangeSlave
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (IsMultiSelection)
                {
                    return false;
                }

                if (Slave.IsDisabled)
                {
                    return false;
                }

                if (Slave.IsDisconnected)
                {
                    return false;
                }

                // Sub-devices and main sub-devices cannot be changed individually, besides the
                // usual disabled, disconnected and multi-selection exclusions.
                if (Slave.IsMainSubDevice)
                {
                    return false;
                }

                if (Slave.IsSubDevice)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The ChangeSlave.
        /// </summary>
        public void ChangeSlave()
        {
            var dlgService = ServiceLocator.Resolve<IDialogService>();

            // The dialog lists the alternatives for this slave. An empty list ends the change with
            // an information box before the dialog opens.
            ChangeSlaveDialogViewModel cscDlg = new ChangeSlaveDialogViewModel(Slave);

            if (!cscDlg.Items.Any())
            {
                dlgService.ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[1503].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Information);

                return;
            }

            dlgService.ShowDialog(MainDialogVm, cscDlg);

            // Only OK continues. Cancelling leaves the slave unchanged.
            if (cscDlg.DialogResult != DialogResultType.OK)
                return;

            // Multislave support
            MessageBoxResult multiSlave = MessageBoxResult.No;

            // subslaves with same vendorid and productcode?
            if (Device.Slaves.Count(s => s.ProductCode.Equals(Slave.ProductCode) && s.VendorId.Equals(Slave.VendorId)) > 1)
            {
                // The batch question is asked only when more than one slave on the device shares
                // this slave's product code and vendor id. Without it multiSlave stays No.
                multiSlave = dlgService.ShowMessageBox(MainDialogVm, string.Format(MainDialogVm.LangMan[1533].Text, Slave.Type),
                    EcDefaultSettings.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            }

            bool ignoreMdpDef = false;

            // For mailbox slaves the user is asked whether to ignore the Mdp definition, and each
            // affected slave's Mdp modules are checked against the new revision.
            if (Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMailBox))
            {
                ignoreMdpDef = dlgService.ShowMessageBox(MainDialogVm, string.Format(MainDialogVm.LangMan[1534].Text, Slave.Type),
                    EcDefaultSettings.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes;

                List<EcSlave> slaves;

                // only selected slave or all slaves with same vendor-/productcode?
                if (multiSlave != MessageBoxResult.Yes)
                {
                    // Without the batch answer only this slave is checked. With Yes, every slave
                    // of the same type is checked.
                    slaves = new List<EcSlave> { Slave };
                }
                else
                {
                    // The batch check selects by Type, and so does the batch change further down.
                    slaves = Device.Slaves.Where(s => s.Type.Equals(Slave.Type)).ToList();
                }

                foreach (var slave in slaves)
                {
                    EcGatewayMdp mdp = slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;

                    EcGatewayMdp.ModuleEntry mdpEntry;

                    // The first slave whose Mdp modules do not fit the chosen revision stops the
                    // change before anything is altered, and the box names that slave and its
                    // module type.
                    if (mdp != null && !mdp.CheckMdpModulesForChangeSlave(cscDlg.SelectedItem.Revision, out mdpEntry))
                    {
                        dlgService.ShowMessageBox(MainDialogVm, string.Format(MainDialogVm.LangMan[1505].Text, slave.Name, mdpEntry.ModuleType),
                            EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);

                        return;
                    }
                }
            }

            // Feasibility is checked for this slave alone before any change is made, also in batch
            // mode.
            if (!Slave.Device.CanChangeSlave(Slave, cscDlg.SelectedItem.Revision, cscDlg.SelectedItem.DeviceId))
            {
                dlgService.ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[1535].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Information);

                return;
            }

            // do it...
            if (multiSlave == MessageBoxResult.No)
            {
                // Single change: a failure shows an information box, and a success is logged with
                // the slave address.
                if (!Slave.Device.ChangeSlave(Slave, cscDlg.SelectedItem.Revision, cscDlg.SelectedItem.DeviceId, ignoreMdpDef))
                {
                    dlgService.ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[1504].Text, EcDefaultSettings.ProductName,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    LogManager.GlobalLogger.LogInfo(string.Format(LangMan[1536].Text, Slave.Address));
                }
            }
            else
            {
                // Batch change: every slave with the same Type is changed in turn. A failure shows
                // a box for that slave, and the loop goes on with the rest.
                foreach (EcSlave slave in Device.Slaves)
                {
                    if (Slave.Type != slave.Type)
                    {
                        continue;
                    }

                    if (!slave.Device.ChangeSlave(slave, cscDlg.SelectedItem.Revision, cscDlg.SelectedItem.DeviceId, ignoreMdpDef))
                    {
                        dlgService.ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[1504].Text, EcDefaultSettings.ProductName,
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        LogManager.GlobalLogger.LogInfo(string.Format(LangMan[1536].Text, slave.Address));
                    }
                }
            }

            // The selection is reset after the change, however many slaves were changed.
            MainDialogVm.SelectFirstDevice();
        }
        #endregion

        #region SelectSlaveFromProjectTemplate

        /// <summary>
        /// Gets a value indicating whether CanSelectSlaveFromProjectTemplate.
        /// </summary>
        internal bool CanSelectSlaveFromProjectTemplate
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (IsMultiSelection)
                {
                    return false;
                }

                if (Slave.IsDisconnected)
                {
                    return false;
                }

                if (Slave.IsDisabled)
                {
                    return false;
                }

                // A command-line template path enables the command by itself. Otherwise the
                // template must be activated and have a configured path.
                if (!string.IsNullOrEmpty(ViewModelSettings.ProjectTemplate.CmdLinePath))
                {
                    return true;
                }

                if (ViewModelSettings.ProjectTemplate.Activate && !string.IsNullOrEmpty(ViewModelSettings.ProjectTemplate.Path))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The SelectSlaveFromProjectTemplate.
        /// </summary>
        public void SelectSlaveFromProjectTemplate()
        {
            var dlgService = ServiceLocator.Resolve<IDialogService>();

            // The action returns without effect unless template activation is on and a path is
            // configured, independent of the command-line path checked in
            // CanSelectSlaveFromProjectTemplate.
            if (!ViewModelSettings.ProjectTemplate.Activate || string.IsNullOrEmpty(ViewModelSettings.ProjectTemplate.Path))
            {
                return;
            }

            ChangeSlaveDialogViewModel cscDlg;

            // When both are set, the command-line path takes priority over the configured path and
            // is used with IgnoreRevision false.
            if (!string.IsNullOrEmpty(ViewModelSettings.ProjectTemplate.CmdLinePath))
            {
                cscDlg = new ChangeSlaveDialogViewModel(Slave, ViewModelSettings.ProjectTemplate.CmdLinePath, false);
            }
            else
            {
                cscDlg = new ChangeSlaveDialogViewModel(
                    Slave, ViewModelSettings.ProjectTemplate.Path, ViewModelSettings.ProjectTemplate.IgnoreRevision);
            }

            // An empty candidate list produces an information box, and the dialog is not shown.
            if (!cscDlg.Items.Any())
            {
                dlgService.ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[6432].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            dlgService.ShowDialog(MainDialogVm, cscDlg);

            if (cscDlg.DialogResult != DialogResultType.OK)
                return;

            // Replaces this slave with the slave picked from the template. After this, Slave
            // refers to the node's new content only once the tree is updated.
            Slave.Device.ReplaceSlave(Slave, cscDlg.SelectedItem.Slave, null, false);
            MainDialogVm.SelectFirstDevice();
        }
        #endregion

        #region ImportSlaveDescription

        /// <summary>
        /// Gets a value indicating whether CanImportBeckhoffSlaveDescription.
        /// </summary>
        internal bool CanImportBeckhoffSlaveDescription
        {
            get
            {
                if (IsDisposing)
                    return false;

                if (IsMultiSelection)
                {
                    return false;
                }

                if (Slave.IsDisconnected)
                {
                    return false;
                }

                if (Slave.IsDisabled)
                {
                    return false;
                }

                if (Slave.IsSci)
                {
                    return false;
                }

                // Importing is offered only in configuration mode, after the disabled,
                // disconnected, SCI and multi-selection exclusions.
                return MainDialogVm.CurrOpMode == OperationMode.EConfig;
            }
        }

        /// <summary>
        /// The ImportBeckhoffSlaveDescription.
        /// </summary>
        public void ImportBeckhoffSlaveDescription()
        {
            var dlgService = ServiceLocator.Resolve<IDialogService>();

            IOpenFileDialog openFileDialog = new OpenFileDialogViewModel();

            // The default file name and the localized filter only preset the open dialog. The user
            // picks the actual file.
            openFileDialog.FileName = "file.xml";
            openFileDialog.Filter = string.Format(LangMan[5649].Text, "xml");
            openFileDialog.Title = LangMan[5650].Text;

            // The same flag first holds the dialog result and is then overwritten by the import
            // inside the progress action.
            bool result = dlgService.ShowOpenFileDialog(MainDialogVm, openFileDialog);

            if (!result)
            {
                return;
            }

            // The import runs inside the progress dialog helper. The flag it sets is tested after
            // Show returns.
            ProgressDialogViewModelHelper.Show(MainDialogVm, LangMan[5621].Text, () =>
                {
                    result = Slave.ImportBeckhoffXmlDescription(openFileDialog.FileName, true);
                });

            if (!result)
            {
                dlgService.ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[5642].Text, EcDefaultSettings.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                // Dependencies are refreshed with true only after a successful import. A failure
                // shows an error box.
                Device.UpdateDependencies(true);
            }
        }
        #endregion

        #region notificaiton
        /// <summary>
        /// The NotifyGenericDeviceNotification.
        /// </summary>
        /// <param name="code">The code<see cref="NotificationCode"/>.</param>
        /// <param name="data">The data<see cref="object"/>.</param>
        /// <param name="msgs">The msgs<see cref="string[]"/>.</param>
        public void NotifyGenericDeviceNotification(NotificationCode code, object data, string[] msgs)
        {
            // Every page view model gets the notification. Null entries, left by unsupported
            // features, are skipped.
            foreach (KeyValuePair<string, ViewModelBase> entry in ViewModels)
            {
                if (entry.Value == null)
                {
                    continue;
                }

                entry.Value.OnGenericDeviceNotification(code, data, msgs);
            }

            // For the root slave the children live in the device view model's list, the same rule
            // that OnDispose applies.
            IEnumerable<TreeViewSubItemViewModel> children = DeviceVm.RootSlaveVm == this ? DeviceVm.Children : Children;

            foreach (TreeViewSubItemViewModel childVm in children)
            {
                // Slave children pass the notification on recursively, so it reaches the whole
                // subtree.
                SlaveViewModel svm = childVm as SlaveViewModel;

                if (svm != null)
                {
                    svm.NotifyGenericDeviceNotification(code, data, msgs);
                }
                else
                {
                    // Other children are checked for both the slot and the gateway slave view
                    // model types. A child of neither type receives nothing.
                    MdpSlotViewModel mvm = childVm as MdpSlotViewModel;

                    if (mvm != null)
                    {
                        mvm.NotifyGenericDeviceNotification(code, data, msgs);
                    }

                    GatewaySlaveViewModel gwvm = childVm as GatewaySlaveViewModel;

                    if (gwvm != null)
                    {
                        gwvm.NotifyGenericDeviceNotification(code, data, msgs);
                    }
                }
            }
        }
        #endregion

        #region context menu

        /// <summary>
        /// The BuildContextMenu.
        /// </summary>
        private void BuildContextMenu()
        {
            // Only the configuration menu is built here.
            BuildCfgModeContextMenu();
        }

        /// <summary>
        /// The BuildCfgModeContextMenu.
        /// </summary>
        private void BuildCfgModeContextMenu()
        {
            // Items are added to the configuration holder in display order, with separators
            // between the blocks.
            IList<MenuItemViewModel> main = _cfgContextMenu.MenuItems;

            // The fallback text is shown when no translation exists for the language id. The
            // gesture text is only shown next to the item and does not bind a key.
            main.Add(new MenuItemViewModel
            {
                FallbackText = "Append Slave",
                LanguageId = 210,
                InputGestureText = "Ins",
                MenuIconFromRessources = "append.png",
                Command = AppendCommand
            });

            main.Add(new MenuItemViewModel
            {
                FallbackText = "Remove Slave",
                LanguageId = 212,
                InputGestureText = "Del",
                MenuIconFromRessources = "remove.png",
                Command = RemoveCommand
            });

            main.Add(MenuItemViewModel.Separator);

            main.Add(new MenuItemViewModel
            {
                FallbackText = "Cut Slave",
                LanguageId = 213,
                InputGestureText = "Ctrl+X",
                MenuIconFromRessources = "cut.png",
                Command = CutCommand
            });

            main.Add(new MenuItemViewModel
            {
                FallbackText = "Copy Slave",
                LanguageId = 216,
                InputGestureText = "Ctrl+C",
                MenuIconFromRessources = "copy.png",
                Command = CopyCommand
            });

            main.Add(new MenuItemViewModel
            {
                FallbackText = "Paste Slave",
                LanguageId = 215,
                InputGestureText = "Ctrl+V",
                MenuIconFromRessources = "paste.png",
                Command = PasteCommand
            });

            main.Add(MenuItemViewModel.Separator);

            // The module block appears only for slaves with Mdp support or a gateway.
            if (Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp) || Slave.Gateway != null)
            {
                main.Add(new MenuItemViewModel
                {
                    FallbackText = "Append Module",
                    LanguageId = 231,
                    MenuIconFromRessources = "append.png",
                    Command = AppendMdpCommand
                });

                // regular slave with mdp || gateway master with both mdp ports
                if (Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp) || Slave.Gateway == null || Slave.Gateway.GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.MCore_Master1) || Slave.Gateway.GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.MCore_Master2))
                {
                    // Paste Module is added for Mdp slaves, for slaves without a gateway, and for
                    // gateways that support either master feature. Given the outer test, a slave
                    // without a gateway reaches this only through its Mdp support.
                    main.Add(new MenuItemViewModel
                    {
                        FallbackText = "Paste Module",
                        LanguageId = 233,
                        MenuIconFromRessources = "paste.png",
                        Command = PasteMdpCommand
                    });
                }

                // The trailing separator belongs to the module block and is added only with it.
                main.Add(MenuItemViewModel.Separator);
            }

            main.Add(new MenuItemViewModel
            {
                FallbackText = "Enable Slave",
                LanguageId = 248,
                MenuIconFromRessources = "append.png",
                Command = EnableSlaveCommand
            });

            main.Add(new MenuItemViewModel
            {
                FallbackText = "Disable Slave",
                LanguageId = 249,
                MenuIconFromRessources = "remove.png",
                Command = DisableSlaveCommand
            });

            main.Add(MenuItemViewModel.Separator);

            main.Add(new MenuItemViewModel
            {
                FallbackText = "Reset ESI data",
                LanguageId = 242,
                MenuIconFromRessources = "new.png",
                Command = ResetEsiDataCommand
            });

            main.Add(new MenuItemViewModel
            {
                FallbackText = "Change Slave",
                LanguageId = 250,
                MenuIconFromRessources = "edit.png",
                Command = ChangeSlaveCommand
            });

            main.Add(MenuItemViewModel.Separator);

            main.Add(new MenuItemViewModel
            {
                FallbackText = "Create Group",
                LanguageId = 221,
                MenuIconFromRessources = "hotconnect.png",
                Command = CreateGroupCommand
            });

            main.Add(new MenuItemViewModel
            {
                FallbackText = "Remove Group",
                LanguageId = 222,
                MenuIconFromRessources = "remove.png",
                Command = RemoveGroupCommand
            });

            // The hot connect items depend on the device's HotConnect feature flag, read once
            // while the menu is built.
            if (Device.Emi.FeaturesGrp["HotConnect"].GetAsBoolean(EcEmiProperty.EObject.EValue))
            {
                main.Add(MenuItemViewModel.Separator);

                main.Add(new MenuItemViewModel
                {
                    FallbackText = "Detach HC Group",
                    LanguageId = 217,
                    MenuIconFromRessources = "remove.png",
                    Command = DetachHcGroupCommand
                });

                main.Add(new MenuItemViewModel
                {
                    FallbackText = "Attach HC Group",
                    LanguageId = 218,
                    MenuIconFromRessources = "hotconnect.png",
                    Command = AttachHcGroupCommand
                });
            }

            // Plugins get the finished configuration menu last, so they can add to it or change
            // what was built above.
            MainDialogVm.PluginManager.UpdateMenu(EcViewPlugin.EcViewPluginBase.EMenuType.EConfigSlave, _cfgContextMenu);
        }
        #endregion

        #region update

        /// <summary>
        /// The Update.
        /// </summary>
        public void Update(EcSlaveTreeNode node, TreeViewItemViewModel parent, Dictionary<EcSlave, SlaveViewModel> mapping)
        {
            // The node and the parent are replaced first, because Slave and DeviceVm read them
            // during the rest of the update.
            _slaveTreeNode = node;
            Parent = parent;

            // A null Slave, from disposal or from an empty node, stops the update before any icon,
            // child or text is touched.
            if (Slave == null)
            {
                return;
            }

            // Disabled slaves are drawn in light gray, all others in black.
            TextColor = Slave.IsDisabled ? Brushes.LightGray : Brushes.Black;
            UpdateGroupIcon();
            // Children are rebuilt before the text is updated. This recurses through
            // CreateChildren and Update over the whole subtree.
            UpdateChildren(mapping);
            UpdateNodeText();

            if (MainDialogVm != null)
            {
                // The short info window is refreshed last, so that it reads the updated node.
                MainDialogVm.UpdateShortInfoWindow();
            }
        }

        /// <summary>
        /// The UpdateNodeText.
        /// </summary>
        private void UpdateNodeText()
        {
            if (Slave != null)
            {
                // A non-empty display name becomes the node text.
                if (!Slave.DisplayName.Equals(string.Empty))
                {
                    Text = Slave.DisplayName;
                }
                else
                {
                    // With an empty display name only the root slave gets a fixed master label.
                    // Other slaves keep whatever text they had before.
                    if (Slave.IsRootSlave)
                    {
                        Text = "EtherCAT-Master";
                    }
                }
            }
        }

        /// <summary>
        /// The CreateChildren.
        /// </summary>
        /// <param name="mapping">The mapping<see cref="Dictionary{EcSlave, SlaveViewModel}"/>.</param>
        /// <returns>The <see cref="List{TreeViewSubItemViewModel}"/>.</returns>
        protected List<TreeViewSubItemViewModel> CreateChildren(Dictionary<EcSlave, SlaveViewModel> mapping)
        {
            List<TreeViewSubItemViewModel> list = new List<TreeViewSubItemViewModel>();

            // One child view model is produced per child tree node, in the node order.
            foreach (EcSlaveTreeNode childNode in _slaveTreeNode.Children)
            {
                SlaveViewModel childVm;
                EcSlave childSlave = childNode.Slave;

                bool isSubDevice = false;

                // A mapped child is reused only if every ancestor, followed through
                // GetParentSlave, is also in the mapping. If the child and its parent are mapped
                // but the grandparent is not, isSubDevice becomes true and a new view model is
                // created.
                if (mapping != null && mapping.ContainsKey(childSlave))
                {
                    for (EcSlave parentSlave = childSlave.GetParentSlave();
                         parentSlave != null;
                         parentSlave = parentSlave.GetParentSlave())
                    {
                        if (!mapping.ContainsKey(parentSlave))
                        {
                            isSubDevice = true;
                            break;
                        }
                    }
                }

                // A new view model is created when the chain check failed, when no mapping was
                // passed, or when the child is not mapped.
                if (isSubDevice || mapping == null || !mapping.ContainsKey(childSlave))
                {
                    // Gateways with UI changes enabled get a gateway device view model. Mailbox
                    // slaves with a gateway that are neither imported safety nor SCI slaves get an
                    // Mdp slave view model, and all others get a plain slave view model.
                    if (childSlave.Gateway != null && EcGatewayMdp.AreUiChangesEnabled(childSlave.Gateway))
                    {
                        childVm = GatewayDeviceViewModel.Create(childNode, this);
                    }
                    else if (childSlave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMailBox) && !childSlave.IsImportedSafetySlave && !childSlave.IsSci && childSlave.Gateway != null)
                    {
                        childVm = MdpSlaveViewModel.Create(childNode, this);
                    }
                    else
                    {
                        childVm = Create(childNode, this);
                    }
                }
                else
                {
                    // Reuses the existing view model, so its pages and state survive the rebuild.
                    childVm = mapping[childSlave];
                }

                // Every child, new or reused, is updated with its node and this parent, which
                // rebuilds its own children in turn.
                childVm.Update(childNode, this, mapping);
                list.Add(childVm);
            }

            return list;
        }

        /// <summary>
        /// The UpdateChildren.
        /// </summary>
        /// <param name="mapping">The mapping<see cref="Dictionary{EcSlave, SlaveViewModel}"/>.</param>
        public virtual void UpdateChildren(Dictionary<EcSlave, SlaveViewModel> mapping)
        {
            // The new list is built first and then handed to the base class, which replaces the
            // current children with it.
            List<TreeViewSubItemViewModel> newChildren = CreateChildren(mapping);
            base.UpdateChildren(newChildren);
        }

        /// <summary>
        /// The UpdateGroupIcon.
        /// </summary>
        private void UpdateGroupIcon()
        {
            // Diagnosis mode shows no group icon.
            if (MainDialogVm.CurrOpMode == OperationMode.EDiagnose)
            {
                GroupIcon = null;

                return;
            }

            BitmapImage bi = null;

            // DISABLED
            if (Slave.Device.UnconnectedSlaves.Any(s => s == Slave))
            {
                // Unconnected slaves take precedence and get the remove icon. Group icons are
                // checked only after that, and only for enabled slaves.
                bi = EcIconManager.Instance["remove.png"];
            }
            else if (!Slave.IsDisabled && EcDeviceCfgGroups.IsHeadOfSingleGroup(Slave))
            {
                // A head that forms a single group gets the first-and-last icon. A detached hot
                // connect head gets the floating variant.
                bi = Slave.Device.GroupsData.IsHeadOfDetachedHcGroup(Slave) ? EcIconManager.Instance["hcfloatfirstlast.png"] : EcIconManager.Instance["hcfirstlast.png"];
            }
            else if (!Slave.IsDisabled && EcDeviceCfgGroups.IsHeadOfGroup(Slave))
            {
                // The head of a larger group gets the first icon, again in the floating variant
                // when the group is detached.
                bi = Slave.Device.GroupsData.IsHeadOfDetachedHcGroup(Slave) ? EcIconManager.Instance["hcfloatfirst.png"] : EcIconManager.Instance["hcfirst.png"];
            }
            else if (!Slave.IsDisabled && EcDeviceCfgGroups.IsMemberOfGroup(Slave))
            {
                // Other members show the last icon at the end of the group and the body icon
                // otherwise. Slaves matching none of these get null.
                bi = EcDeviceCfgGroups.IsLastOfGroup(Slave) ? EcIconManager.Instance["hclast.png"] : EcIconManager.Instance["hcbody.png"];
            }

            GroupIcon = bi;
        }

        /// <summary>
        /// The UpdateWarnIcon.
        /// </summary>
        /// <param name="diagGeneralVm">The diagGeneralVm<see cref="DiagGeneralViewModel"/>.</param>
        private void UpdateWarnIcon(DiagGeneralViewModel diagGeneralVm)
        {
            // The warning icon is the summary icon of the general diagnosis page, refreshed by
            // UpdateSlaveState just before.
            WarnIcon = diagGeneralVm.SummaryAsIcon;
        }

        /// <summary>
        /// The ClearTreeWarnings.
        /// </summary>
        public void ClearTreeWarnings()
        {
            // Without a device view model or a diagnostic object there is nothing to acknowledge.
            if (DeviceVm == null || DeviceVm.Device.DiagDiagnostic == null)
            {
                return;
            }

            // Warnings are acknowledged by slave address, so all warnings recorded for that
            // address are cleared.
            DeviceVm.Device.DiagDiagnostic.AcknowledgeSlaveWarnings(Slave.Address);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Shows the slave select dialog and appends the selected slaves.
        /// </summary>
        private void CallSlaveSelectDialog()
        {
            // The dialog is preset to slave mode with this slave as the append target before Init
            // runs.
            SlaveSelectDialogViewModel dialog = new SlaveSelectDialogViewModel(MainDialogVm.AppInstance.EsiManager)
            {
                Mode = SlaveSelectDialogViewModel.EMode.ESlave,
                Slave = Slave
            };

            dialog.Init();

            var dlgService = ServiceLocator.Resolve<IDialogService>();

            dlgService.ShowDialog(MainDialogVm, dialog);

            // Only OK continues.
            if (dialog.DialogResult != DialogResultType.OK)
                return;

            List<EcEniSlave> esiSlaves = dialog.GetSelectedEsiSlaves();

            // The slave count and protocol checks run only while the dialog is still in slave
            // mode, which the user may have changed.
            if (dialog.Mode == SlaveSelectDialogViewModel.EMode.ESlave)
            {
                // The count check uses the real number of chosen slaves. Append only checked for
                // room for one.
                if (!DeviceVm.CheckMaxSlaveCount(esiSlaves.Count, false))
                {
                    return;
                }

                // With this setting on, a selection is rejected as a whole, without a message, if
                // any chosen slave supports a protocol that the device has switched off.
                if (EcEniEngineDefaults.ReportNotSupportedProtocolsAsError)
                {
                    string[] protocolNames = { "AoE", "EoE", "FoE", "SoE", "VoE" };
                    EcEniSlave.EFeature[] protocolFeatures =
                    {
                        EcEniSlave.EFeature.EAoe,
                        EcEniSlave.EFeature.EEoe,
                        EcEniSlave.EFeature.EFoe,
                        EcEniSlave.EFeature.ESoe,
                        EcEniSlave.EFeature.EVoe
                    };

                    // The protocol names and features are matched by position in the two arrays.
                    // If the "EoE" device flag is off and a chosen slave supports EEoe, the
                    // selection is cleared and the method returns.
                    for (int i = 0; i < protocolFeatures.Length; i++)
                    {
                        foreach (EcEniSlave esiSlave in esiSlaves)
                        {
                            if (!Slave.Device.Emi.FeaturesGrp[protocolNames[i]].GetAsBoolean(EcEmiProperty.EObject.EValue) && esiSlave.IsSupported(protocolFeatures[i]))
                            {
                                esiSlaves.Clear();
                                return;
                            }
                        }
                    }
                }
            }

            // An empty selection skips the append and shows no message.
            if (esiSlaves.Count > 0)
            {
                EcDevice.ProjectTemplate projectTemplate = null;

                // A command-line template path takes priority and never ignores the revision.
                // Otherwise the configured template is used only when activated. With neither, the
                // template stays null.
                if (!string.IsNullOrEmpty(ViewModelSettings.ProjectTemplate.CmdLinePath))
                {
                    projectTemplate = new EcDevice.ProjectTemplate
                    {
                        Path = ViewModelSettings.ProjectTemplate.CmdLinePath,
                        IgnoreRevision = false
                    };
                }
                else if (ViewModelSettings.ProjectTemplate.Activate)
                {
                    projectTemplate = new EcDevice.ProjectTemplate
                    {
                        Path = ViewModelSettings.ProjectTemplate.Path,
                        IgnoreRevision = ViewModelSettings.ProjectTemplate.IgnoreRevision
                    };
                }

                Mouse.OverrideCursor = Cursors.Wait;

                // New slave objects are created from the ESI identities before anything is
                // attached to the tree.
                List<EcSlave> ecSlaves = esiSlaves.Select(esiSlave => EcSlave.CreateSlave(Slave.Device, esiSlave.VendorId, esiSlave.ProductCode, esiSlave.RevisionNo, esiSlave.DeviceId)).ToList();

                // When gateway masters are enabled, each new gateway that supports OD actions and
                // has an Initialize action gets that action's OD entry set before it is appended.
                if (EcEniEngineDefaults.EnableGatewayMasters)
                {
                    foreach (EcSlave newSlave in ecSlaves)
                    {
                        if (newSlave.Gateway == null || !newSlave.Gateway.GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.OdActions))
                        {
                            continue;
                        }

                        // Gateways without an Initialize action are skipped, and the other new
                        // slaves are still processed.
                        EcEniGatewayDevice.OdAction odAction = newSlave.Gateway.GetOdActions().FirstOrDefault(a => a.Name == EcEniGatewayDevice.EGatewayAction.Initialize);

                        if (odAction == null)
                        {
                            continue;
                        }

                        List<EcEniGatewayDevice.OdEntry> odEntries = newSlave.Gateway.ReadOdEntries();
                        EcEniGatewayDevice.OdEntry odEntry = odEntries.FirstOrDefault(e => e.Index == odAction.OdIndex);

                        // A missing OD entry for the action aborts the whole append. The cursor is
                        // restored and nothing is attached.
                        if (odEntry == null)
                        {
                            Mouse.OverrideCursor = null;
                            return;
                        }

                        // The sub-entry at the action's sub-index is set to "1" in the read list,
                        // and the whole list is written back.
                        odEntry.SubEntries[odAction.OdSubIndex].Value = "1";
                        newSlave.Gateway.WriteOdEntries(odEntries, false);
                    }
                }

                // The output port chosen in the dialog is kept only if the first new slave can
                // connect to this slave through it.
                EcSlave.SlavePort selectedOutPort = dialog.SelectedOutputPort.Port;

                // If no compatible output port of the first new slave has the chosen port's name,
                // the port is discarded and an information box ends the append.
                if (ecSlaves[0].GetCompatibleOutputPortsWithConnector(Slave).All(p => p.Name != selectedOutPort.Name))
                {
                    selectedOutPort = null;
                }

                if (selectedOutPort == null)
                {
                    Mouse.OverrideCursor = null;

                    dlgService.ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[200601].Text, EcDefaultSettings.ProductName,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // A snapshot of the existing slaves lets the code below pick out the slaves the
                // append added.
                List<EcSlave> origSlaves = new List<EcSlave>(Device.Slaves);
                bool res = false;

                // The append runs inside a performance trace. The result flag is set inside the
                // lambda and read after it.
                EcPerfMon.Trace("Slave.AppendSlaves", () =>
                {
                    res = Slave.AppendSlaves(ecSlaves, selectedOutPort.Name, projectTemplate, false);
                });

                // For MXFECInfo as main device, each newly added slave gets an axis count and a
                // new GUID stored as custom properties.
                if (ViewModelSettings.MainDeviceInfo is EcUtility.MXFECInfo)
                {
                    foreach (EcSlave slave in Device.Slaves)
                    {
                        if (!origSlaves.Contains(slave))
                        {
                            slave.CustomProperties[EcUtility.CustomPropertiesAxisCountKey] = UnitExtendedParameterUtility.GetAxisCount(slave).ToString();
                            slave.CustomProperties[EcUtility.CustomPropertiesGuidKey] = Guid.NewGuid().ToString();
                        }
                    }
                }

                // The cursor is restored before the result is reported, so any error box appears
                // with the normal cursor.
                Mouse.OverrideCursor = null;

                ShowTreeOperationResult(200301, res);
            }
        }

        /// <summary>
        /// Shows an error message if a tree operation failed.
        /// </summary>
        /// <param name="msgId">The msgId<see cref="int"/>.</param>
        /// <param name="success">The success<see cref="bool"/>.</param>
        public void ShowTreeOperationResult(int msgId, bool success = false)
        {
            // Success is silent. Only failures produce a message box.
            if (success)
            {
                return;
            }

            string msg = MainDialogVm.LangMan[msgId].Text;

            // A non-default last tree error replaces the generic message with the formatted error
            // text, so the user sees why the tree operation failed.
            if (Slave.Device.Tree.LastOpErrCode != default(ETreeOpErrCode))
            {
                msg = string.Format(MainDialogVm.LangMan[5652].Text, EcTree.TreeOpErrCodeToString(Slave.Device.Tree.LastOpErrCode));
            }

            ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, msg, EcDefaultSettings.ProductName,
                MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Defines the EcClipboard.
        /// </summary>
        public class EcClipboard
        {
            #region public properties

            /// <summary>
            /// Gets the DataFormat.
            /// </summary>
            public static string DataFormat
            {
                // The clipboard format is derived from the main device's format name. A format
                // name "Fmt" gives "Fmt_SubDevice". Local and global data share this key and are
                // stored through separate manager methods.
                get { return string.Format("{0}_SubDevice", ViewModelSettings.MainDeviceInfo.ClipboardDataFormat); }
            }
            #endregion

            #region local data

            /// <summary>
            /// Defines the <see cref="LocalData" />.
            /// </summary>
            public class LocalData
            {
                /// <summary>
                /// Gets or sets the Slaves.
                /// </summary>
                public List<EcSlave> Slaves { get; set; }
            }
            #endregion

            #region local data interface

            // local data has no isolation after source changes, but we avoid cloning
            /// <summary>
            /// The SetLocalData.
            /// </summary>
            /// <param name="slaves">The slaves<see cref="List{EcSlave}"/>.</param>
            public static void SetLocalData(List<EcSlave> slaves)
            {
                // Empty or null selections are ignored, and the previous clipboard content stays.
                if (slaves == null || slaves.Count == 0)
                {
                    return;
                }

                // The list is wrapped as it is, with no copy, so later edits to these slaves show
                // when the data are pasted.
                EcClipboardManager.Instance.SetLocalData(DataFormat, new LocalData { Slaves = slaves });
            }

            /// <summary>
            /// The GetLocalData.
            /// </summary>
            /// <param name="slaves">The slaves<see cref="List{EcSlave}"/>.</param>
            /// <returns>The <see cref="bool"/>.</returns>
            public static bool GetLocalData(out List<EcSlave> slaves)
            {
                // slaves is null whenever the method returns false.
                slaves = null;

                // Anything stored under the key that is not LocalData counts as no local data.
                LocalData data = EcClipboardManager.Instance.GetLocalData(DataFormat) as LocalData;

                if (data == null)
                {
                    return false;
                }

                slaves = data.Slaves;
                return true;
            }
            #endregion

            #region global data

            /// <summary>
            /// Defines the <see cref="GlobalData" />.
            /// </summary>
            [Serializable]
            public class GlobalData
            {
                /// <summary>
                /// Gets or sets the Device.
                /// </summary>
                public int Device { get; set; }

                /// <summary>
                /// Gets or sets the InputPortType.
                /// </summary>
                public uint InputPortType { get; set; }

                /// <summary>
                /// Gets or sets the UniqueIds.
                /// </summary>
                public uint[] UniqueIds { get; set; }

                /// <summary>
                /// Gets or sets the SubTree.
                /// </summary>
                public List<EcTree.ConfigEntry> SubTree { get; set; }

                /// <summary>
                /// Gets or sets the ConfigFile.
                /// </summary>
                public byte[] ConfigFile { get; set; }
            }
            #endregion

            #region global data interface

            // global data are fully cloned via serialization/deserialize through configuration. (this is for safety, avoid problems on device close)
            /// <summary>
            /// The SetGlobalData.
            /// </summary>
            /// <param name="slaves">The slaves<see cref="List{EcSlave}"/>.</param>
            /// <param name="subTree">The subTree<see cref="EcTree"/>.</param>
            public static void SetGlobalData(List<EcSlave> slaves, EcTree subTree)
            {
                // As with local data, an empty selection leaves the clipboard unchanged.
                if (slaves == null || slaves.Count == 0)
                {
                    return;
                }

                // The whole application configuration of the first slave's device is saved, not
                // only the selected slaves, so the paste can rebuild them with their full context.
                EcConfiguration cfg = slaves[0].Device.AppInstance.Configuration;

                // serialized and cloned content
                using (MemoryStream stream = new MemoryStream())
                {
                    // If saving fails the method returns, and the clipboard keeps its previous
                    // content.
                    if (!cfg.Save(stream, true))
                    {
                        return;
                    }

                    // Besides the saved bytes, the entry records the device index, the first
                    // slave's input port type and every slave's unique id. GetGlobalData needs
                    // these to find the slaves again in the reloaded configuration.
                    EcClipboardManager.Instance.SetData(DataFormat,
                        new GlobalData
                        {
                            Device = cfg.Devices.IndexOf(slaves[0].Device),
                            InputPortType = (uint)slaves[0].EniSlave.GetInputPortType(),
                            UniqueIds = slaves.Select(s => s.UniqueId).ToArray(),
                            SubTree = subTree.Serialize() as List<EcTree.ConfigEntry>,
                            ConfigFile = stream.ToArray()
                        });
                }
            }

            /// <summary>
            /// The GetGlobalDataFast.
            /// </summary>
            /// <param name="mainDialogVm">The mainDialogVm<see cref="MainDialogViewModel"/>.</param>
            /// <param name="inputPortType">The inputPortType<see cref="EcSlave.SlavePort.PortType"/>.</param>
            /// <param name="isConfigFileLoaded">The isConfigFileLoaded<see cref="bool"/>.</param>
            /// <returns>The <see cref="bool"/>.</returns>
            public static bool GetGlobalDataFast(MainDialogViewModel mainDialogVm, out EcSlave.SlavePort.PortType inputPortType, out bool isConfigFileLoaded)
            {
                // The out values are set to their defaults first, so callers get EUnused and false
                // when no data exist.
                inputPortType = EcSlave.SlavePort.PortType.EUnused;
                isConfigFileLoaded = false;

                // Reads only the stored fields and does not load the configuration bytes, which
                // keeps this cheap enough for CanPasteSlave.
                GlobalData data = EcClipboardManager.Instance.GetData(DataFormat) as GlobalData;

                if (data == null)
                {
                    return false;
                }

                inputPortType = (EcSlave.SlavePort.PortType)data.InputPortType;
                // Only asks the main dialog whether these configuration bytes are already loaded
                // read-only. Nothing is loaded here.
                isConfigFileLoaded = mainDialogVm.IsReadOnlyConfigurationLoaded(data.ConfigFile);

                return true;
            }

            /// <summary>
            /// The GetGlobalData.
            /// </summary>
            /// <param name="mainDialogVm">The mainDialogVm<see cref="MainDialogViewModel"/>.</param>
            /// <param name="slaves">The slaves<see cref="List{EcSlave}"/>.</param>
            /// <param name="subTree">The subTree<see cref="EcTree"/>.</param>
            /// <returns>The <see cref="bool"/>.</returns>
            public static bool GetGlobalData(MainDialogViewModel mainDialogVm, out List<EcSlave> slaves, out EcTree subTree)
            {
                // Both outputs are null whenever the method returns false.
                slaves = null;
                subTree = null;

                GlobalData data = EcClipboardManager.Instance.GetData(DataFormat) as GlobalData;

                if (data == null)
                {
                    return false;
                }

                // The configuration bytes are loaded with a progress display. A failed load gives
                // no slaves.
                EcConfiguration cfg = mainDialogVm.LoadConfigurationForReadWithProgress(data.ConfigFile);

                if (cfg == null)
                {
                    return false;
                }

                slaves = new List<EcSlave>();

                // Unique ids are looked up in the device at the saved index. Ids not found there
                // are skipped, so the list can be shorter than the stored ids and even empty.
                foreach (uint uniqueId in data.UniqueIds)
                {
                    EcSlave slave = cfg.Devices[data.Device].Slaves.FirstOrDefault(s => s.UniqueId == uniqueId);

                    if (slave != null)
                    {
                        slaves.Add(slave);
                    }
                }

                // The subtree is rebuilt against the reloaded device and its children, not against
                // the live configuration.
                EcDevice device = cfg.Devices[data.Device];

                List<EcTreeDevice> devices = new List<EcTreeDevice>();
                devices.Add(device);
                devices.AddRange(device.Children);

                // The deserialized subtree describes the links between the copied slaves, which
                // the paste passes on to the connection search and the copy.
                subTree = new EcTree();
                subTree.Deserialize(data.SubTree, devices);

                return true;
            }
            #endregion

            #region interface

            /// <summary>
            /// The Clear.
            /// </summary>
            public static void Clear()
            {
                // Clears the shared clipboard manager. Any data stored through it, cut or copied,
                // are cleared along with it.
                EcClipboardManager.Instance.Clear();
            }

            /// <summary>
            /// The GetSlavesForCut.
            /// </summary>
            /// <param name="device">The device<see cref="EcDevice"/>.</param>
            /// <returns>The <see cref="List{EcSlave}"/>.</returns>
            public static List<EcSlave> GetSlavesForCut(EcDevice device)
            {
                List<EcSlave> slaves;

                // get copy of devices to cut, isolation is not important here (same place and point in time), so no cloning
                if (!GetLocalData(out slaves))
                {
                    return null;
                }

                // don't cut on different device (crossing device mem)
                if (device != slaves[0].Device)
                {
                    // Cut data from another device are not offered, so a cut never moves slaves
                    // between devices.
                    return null;
                }

                // The same live instances that Cut stored are returned.
                return slaves;
            }
            #endregion
        }
        #endregion private methods
    }
}
