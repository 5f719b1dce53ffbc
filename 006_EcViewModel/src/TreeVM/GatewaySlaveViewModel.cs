using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using EcViewModel.ItemVM;
using EcEniEngine;
using SeldaLor;
using System.Windows.Media.Imaging;
using System.IO;
using EcViewModel.DialogService;

namespace EcViewModel.TreeVM
{
    /// <summary>
    /// View model for the EtherCAT gateway slave node
    /// </summary>
    public class GatewaySlaveViewModel : TreeViewSubItemViewModel
    {
        #region Private member

        //  commands
        private RelayCommand _appendCommand;
        private RelayCommand _appendSubCommand;
        private RelayCommand _removeCommand;
        private RelayCommand _cutCommand;
        private RelayCommand _copyCommand;
        private RelayCommand _pasteCommand;

        //  menu items
        private MenuItemViewModel _removeMenuItem;
        private MenuItemViewModel _appendMenuItem;
        private MenuItemViewModel _appendSubMenuItem;

        //  context menus
        private readonly MenuItemViewModel _cfgContextMenu = new MenuItemViewModel();
        private readonly MenuItemViewModel _diagContextMenu = new MenuItemViewModel();

        #endregion

        #region Public properties

        ///<summary>Get the custom properties of the gateway slave</summary>
        public IEcCustomPropertyList CustomProperties { get; private set; }

        ///<summary>Get the model of the gateway slave</summary>
        public EcGatewaySlave GatewaySlave { get; private set; }

        ///<summary>Get the view model of the gateway device the node belongs to</summary>
        public GatewayDeviceViewModel GatewayVm { get; private set; }

        ///<summary>Get sub view models</summary>
        public Dictionary<string, ViewModelBase> ViewModels { get; private set; }

        ///<summary>Flag determine whether application runs in capture file mode</summary>
        public bool IsCaptureFileMode
        {
            get
            {
                if (IsDisposing)
                    return false;
                // GatewayVm is set to null in OnDispose, so the IsDisposing check has to come
                // first to avoid a null dereference.
                return (GatewayVm.DeviceVm.IsCaptureFileMode);
            }
        }

        ///<summary>Flag determine whether application runs in no capture file mode</summary>
        public bool IsNotCaptureFileMode
        {
            get
            {
                if (IsDisposing)
                    return true;
                // While disposing this reports true, the opposite of IsCaptureFileMode, so the two
                // flags stay complementary.
                return (GatewayVm.DeviceVm.IsNotCaptureFileMode);
            }
        }

        ///<summary>For displaying tabpages</summary>
        public Visibility IsNotMonitorMode
        {
            get
            {
                // Unlike the two flags above, this has no IsDisposing guard and relies on
                // GatewayVm still being set.
                return (GatewayVm.DeviceVm.IsMonitorRasMode == false && ViewModelSettings.UseEcInspectorMode == false) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion

        #region Command

        ///<summary>Append command</summary>
        public ICommand AppendCommand
        {
            get
            {
                // Commands are created lazily and cached, so every menu item built from this
                // getter shares one command instance.
                return _appendCommand ?? (_appendCommand = new RelayCommand(dummy => { Append(); }, dummy => { return CanAppend; }));
            }
        }

        ///<summary>Append sub command</summary>
        public ICommand AppendSubCommand
        {
            get
            {
                return _appendSubCommand ?? (_appendSubCommand = new RelayCommand(dummy => { AppendSub(); }, dummy => { return CanAppendSub; }));
            }
        }

        ///<summary>Remove command</summary>
        public ICommand RemoveCommand
        {
            get
            {
                return _removeCommand ?? (_removeCommand = new RelayCommand(dummy => { Remove(false); }, dummy => { return CanRemove; }));
            }
        }

        ///<summary>Cut command</summary>
        public ICommand CutCommand
        {
            get
            {
                return _cutCommand ?? (_cutCommand = new RelayCommand(dummy => { Cut(); }, dummy => { return CanCut; }));
            }
        }

        ///<summary>Copy command</summary>
        public ICommand CopyCommand
        {
            get
            {
                return _copyCommand ?? (_copyCommand = new RelayCommand(dummy => { Copy(); }, dummy => { return CanCopy; }));
            }
        }

        ///<summary>Paste command</summary>
        public ICommand PasteCommand
        {
            get
            {
                return _pasteCommand ?? (_pasteCommand = new RelayCommand(dummy => { Paste(); }, dummy => { return CanPaste; }));
            }
        }


        #endregion

        #region Append and Remove

        ///<summary>Check conditions for Append command</summary>
        bool CanAppend
        {
            get
            {
                if (IsDisposing)
                    return false;
                // Each guard reads GatewayVm, so the IsDisposing check must stay first because
                // GatewayVm is null after disposal.
                if (GatewayVm.IsMultiSelection)     // device dont support append multiple sub modules
                    return false;
                if (GatewayVm.Slave == null)
                    return false;
                if (GatewayVm.Slave.IsDisabled)
                    return false;
                if (GatewayVm.Slave.LinkedCopyLinkSlave)
                    return false;
                // The false argument selects a top-level module append, while CanAppendSub passes
                // true for a sub module.
                return GatewayVm.Slave.Gateway.CanAppend(GatewaySlave, false);
            }
        }

        ///<summary>Execute Append command</summary>
        public void Append()
        {
            if (!CanAppend)
                return;

            //  get selected device description
            EcEniGateway.CatalogDevice[] devices = CallSlaveSelectDialog(MainDialogVm, GatewayVm.Slave, GatewaySlave);
            // Null means the user cancelled or selected nothing, and in that case nothing is
            // appended.
            if (devices == null)
                return;

            //  append new gateway slaves
            GatewayVm.Slave.Gateway.Append(GatewaySlave, devices, false);
        }

        ///<summary>Check conditions for AppendSub command</summary>
        bool CanAppendSub
        {
            get
            {
                if (IsDisposing)
                    return false;
                if (GatewayVm.IsMultiSelection)     // device dont support append multiple sub modules
                    return false;
                if (GatewayVm.Slave == null)
                    return false;
                if (GatewayVm.Slave.IsDisabled)
                    return false;
                if (GatewayVm.Slave.LinkedCopyLinkSlave)
                    return false;
                return GatewayVm.Slave.Gateway.CanAppend(GatewaySlave, true);
            }
        }

        ///<summary>Execute AppendSub command</summary>
        public void AppendSub()
        {
            // Only the check and the dialog use sub-module mode; the Append call below passes
            // false, the same as the plain Append.
            if (!CanAppendSub)
                return;

            //  get selected device description
            EcEniGateway.CatalogDevice[] devices = CallSlaveSelectDialog(MainDialogVm, GatewayVm.Slave, GatewaySlave, true);
            if (devices == null)
                return;

            //  append new gateway slaves
            GatewayVm.Slave.Gateway.Append(GatewaySlave, devices, false);
        }

        ///<summary>Check conditions for Remove command</summary>
        public Boolean CanRemove
        {
            get
            {
                if (IsDisposing)
                    return false;
                if (GatewayVm.IsMultiSelection) // device dont support append multiple sub modules
                    return false;
                if (GatewayVm.Slave == null)
                    return false;
                if (GatewayVm.Slave.IsDisabled)
                    return false;
                if (GatewayVm.Slave.LinkedCopyLinkSlave)
                    return false;
                return GatewayVm.Slave.Gateway.CanRemove(GatewaySlave);
            }
        }

        ///<summary>Execute Remove command</summary>
        ///<param name="skipAskUser">Remove children without asking the user</param>
        public void Remove(bool skipAskUser = false)
        {
            if (!CanRemove)
                return;

            //  ask user
            if (!skipAskUser && DialogService.ServiceLocator.Resolve<IDialogService>().ShowMessageBox(MainDialogVm, MainDialogVm.LangMan[8003].Text,
                                                                                         EcDefaultSettings.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            //  remove children
            GatewayVm.Slave.Gateway.Remove(GatewaySlave, false);
        }

        #endregion

        #region Cut, Copy, Paste

        ///<summary>Check conditions for Cut command</summary>
        bool CanCut
        {
            get
            {
                if (IsDisposing)
                    return false;
                if (GatewayVm.IsMultiSelection) // device dont support append multiple sub modules
                    return false;
                if (GatewayVm.Slave == null)
                    return false;
                if (GatewayVm.Slave.IsDisabled)
                    return false;
                if (GatewayVm.Slave.LinkedCopyLinkSlave)
                    return false;

                //  success
                return true;
            }
        }

        ///<summary>Execute Cut command</summary>
        public void Cut()
        {
            if (!CanCut)
                return;
            // Resets the colour of any earlier pending cut before the new cut is stored.
            ChangeColorOfPendingCutGatewaySlave(true);

            //  cut - set gateway data into clipboard for further pasting
            GatewaySlaveViewModel.EcClipboard.SetLocalData(GatewayVm.Slave, GatewaySlave);
            // Both calls pass reset as true, once implicitly and once as false, so the colour is
            // reset and then given the non-reset colour after storing, which marks the new pending
            // cut.
            ChangeColorOfPendingCutGatewaySlave(false);
        }

        ///<summary>Check conditions for Copy command</summary>
        bool CanCopy
        {
            get
            {
                if (IsDisposing)
                    return false;
                if (GatewayVm.IsMultiSelection) // device dont support append multiple sub modules
                    return false;
                if (GatewayVm.Slave == null)
                    return false;
                // Unlike Cut, Copy is still allowed on a linked copy slave because the source
                // stays unchanged.
                if (GatewayVm.Slave.IsDisabled)
                    return false;

                //  success
                return true;
            }
        }

        ///<summary>Execute Copy command</summary>
        public void Copy()
        {
            if (!CanCopy)
                return;
            ChangeColorOfPendingCutGatewaySlave(true);

            //  copy - set gateway data into clipboard for further pasting
            GatewaySlaveViewModel.EcClipboard.SetGlobalData(GatewayVm.Slave, GatewaySlave);
            // The device context menu is refreshed so its paste entry reflects the new global
            // clipboard content.
            MainDialogVm.UpdateDeviceContextMenu();
        }

        #region Paste

        ///<summary>Check conditions for paste command</summary>
        internal bool CanPaste
        {
            get
            {
                if (IsDisposing == true)
                    return false;
                if (GatewayVm.Slave == null)
                    return false;
                if (GatewayVm.Slave.LinkedCopyLinkSlave)
                    return false;
                if (GatewayVm.IsMultiSelection)
                    return false;

                // IsDisposing is checked first because every following check dereferences
                // GatewayVm.
                return CanPasteModule(MainDialogVm, GatewayVm.Slave, GatewaySlave);
            }
        }

        ///<summary>Execute Paste command</summary>
        public void Paste()
        {
            if (!CanPaste)
                return;
            ChangeColorOfPendingCutGatewaySlave(true);

            //  paste ethercat gateway slave
            PasteModule(MainDialogVm, GatewayVm, GatewayVm.Slave, GatewaySlave);
        }

        #endregion

        #endregion
        #region Construction

        ///<summary>Creates a view model instance</summary>
        public static GatewaySlaveViewModel Create(GatewayDeviceViewModel parentVm, EcGatewaySlave gatewaySlave)
        {
            GatewaySlaveViewModel vm = new GatewaySlaveViewModel(parentVm, gatewaySlave);
            vm.Init();

            return vm;
        }

        ///<summary>Use static Create function instead to create an instance.
        ///Called by static Create function only.</summary>
        protected GatewaySlaveViewModel(GatewayDeviceViewModel gatewayVm, EcGatewaySlave gatewaySlave)
        : base(gatewayVm)
        {
            ViewModels = new Dictionary<string, ViewModelBase>();
            // Custom properties are kept per gateway slave and are keyed by UniqueId inside the
            // slave's property list.
            CustomProperties =  EcCustomPropertyList.CreateGatewaySlavesHelper(gatewayVm.Slave.CustomProperties, gatewaySlave.UniqueId);
            GatewayVm = gatewayVm;
            GatewaySlave = gatewaySlave;
            BuildContextMenu();
        }

        ///<summary>Initialization</summary>
        protected override void Init()
        {
            EcPerfMon.Enter("GatewaySlaveViewModel.Init");

            //  create sub devices
            ViewModels["General"] = new CfgGatewaySlaveGeneralViewModel(GatewayVm, GatewaySlave);
            // The keys used here are looked up elsewhere, for example "General" in GetShortInfo,
            // so renaming a key breaks those lookups.
            ViewModels["Pdos"] = new CfgPdoViewModel(MainDialogVm, GatewayVm.DeviceVm, GatewayVm.Slave, this);
            ViewModels["Variables"] = new VariablesViewModel(GatewayVm.DeviceVm, null, null, this, false);
            ViewModels["XmlSlave"] = new CfgXmlSlaveViewModel(MainDialogVm, GatewayVm.Slave, GatewaySlave);

            EcPerfMon.Leave();

            // base.Init runs after the sub view models exist, so anything the base does on init
            // can already reach them.
            base.Init();
        }

        #endregion

        #region Public methods

        ///<summary>Cleanup up before deletion</summary>
        protected override void OnDispose()
        {
            //  dispose sub devices
            foreach(KeyValuePair<string,ViewModelBase> p in ViewModels)
            {
                if (p.Value != null)
                    p.Value.Dispose();
            }
            ViewModels.Clear();
            CustomProperties = null;
            GatewayVm = null;
            // After this point GatewayVm and GatewaySlave are null, and members that use them must
            // be guarded by IsDisposing.
            GatewaySlave = null;

            base.OnDispose();
        }

        ///<summary>Switch to diag mode</summary>
        public override void OnOperationModeSwitch(OperationMode mode)
        {
            //  get active menu
            MenuItemViewModel src;
            // Every mode other than EConfig uses the diagnosis menu, which is never filled, so in
            // that case the menu ends up empty and collapsed.
            if (mode == OperationMode.EConfig)
                src = _cfgContextMenu;
            else
                src = _diagContextMenu;

            //  clear old menu item
            ContextMenu.MenuItems.Clear();

            //  add new menu
            foreach (MenuItemViewModel item in src.MenuItems)
            {
                // The same item instances are shared with the source menu, so language switching
                // on the source also updates the visible menu.
                ContextMenu.MenuItems.Add(item);
            }

            //  visibility
            ContextMenu.Visibility = (ContextMenu.MenuItems.Count == 0) ? Visibility.Collapsed : Visibility.Visible;
        }

        ///<summary>Switch language</summary>
        public override void OnLanguageSwitch()
        {
            LanguageSwitch(_cfgContextMenu);
            LanguageSwitch(_diagContextMenu);
        }

        ///<summary>Get gateway slave info for TreeViewInfo</summary>
        public override string[][] GetShortInfo()
        {
            CfgGatewaySlaveGeneralViewModel gensVm = ViewModels["General"] as CfgGatewaySlaveGeneralViewModel;
            if (gensVm == null)
                return null;

            // Each row is a pair of localized label and value, which gives a 3x2 table.
            string[][] info = new string[3][];
            info[0] = new string[] { LangMan[2011].Text, gensVm.DeviceName };
            info[1] = new string[] { LangMan[2013].Text, GatewaySlave.Gateway.Slave.VendorName };
            info[2] = new string[] { LangMan[2012].Text, gensVm.DeviceDescription };

            return info;
        }

        ///<summary>Update view according to current EtherCAT master state</summary>
        public override void UpdateSlaveState()
        {
            BitmapImage nimg;

            //  set icon
            if (MainDialogVm.CurrOpMode == OperationMode.EDiagnose)
            {
                DiagGeneralViewModel diagViewModel = GatewayVm.ViewModels["GeneralDiag"] as DiagGeneralViewModel;
                // If GeneralDiag is missing or has another type, diagViewModel is null and this
                // line throws.
                switch (diagViewModel.CurrentStateAsEnum)
                {
                    case EcEtherCatState.EInit:
                        nimg = DiagDeviceInitIcon;
                        break;
                    case EcEtherCatState.EPreop:
                        nimg = DiagDevicePreOpIcon;
                        break;
                    case EcEtherCatState.ESafeop:
                        nimg = DiagDeviceSafeOpIcon;
                        break;
                    case EcEtherCatState.EOp:
                        nimg = DiagDeviceOpIcon;
                        break;
                    // An unknown state is shown with the Init icon.
                    default:
                        nimg = DiagDeviceInitIcon;
                        break;
                }
            }
            else
            {
                nimg = CfgGatewaySlaveGeneralViewModel.LoadGatewaySlaveImage(GatewaySlave);
            }
            Icon = nimg;

            // The topology view is refreshed on every state update, even when the icon has not
            // changed.
            MainDialogVm.UpdateTopologyView(this, true);
        }

        ///<summary>Notify that generic device parameters are changed</summary>
        ///<param name="code">Notification code</param>
        public void NotifyGenericDeviceNotification(NotificationCode code, object data, string[] msgs)
        {
            //  call each tabs
            foreach (var kv in ViewModels)
            {
                if (kv.Value != null)
                    kv.Value.OnGenericDeviceNotification(code, data, msgs);
            }

            //  call children
            foreach (TreeViewSubItemViewModel vm in Children)
            {
                GatewaySlaveViewModel gsVm = vm as GatewaySlaveViewModel;
                if (gsVm != null)
                    gsVm.NotifyGenericDeviceNotification(code, data, msgs);
            }
        }

        ///<summary>Update Gateway slave model with new data</summary>
        ///<param name="gatewaySlave">Gateway slave model</param>
        public void Update(EcGatewaySlave gatewaySlave)
        {
            GatewaySlave = gatewaySlave;
            string text = gatewaySlave.Name;
            BitmapImage img = CfgGatewaySlaveGeneralViewModel.LoadGatewaySlaveImage(gatewaySlave);
            // A disabled parent slave greys out all of its gateway slave nodes.
            Brush brush = GatewayVm.Slave.IsDisabled ? Brushes.LightGray : Brushes.Black;
            Text = text;
            Icon = img;
            TextColor = brush;

            //  update children
            UpdateChildren();
        }

        ///<summary>Update the gateway slave children of this node</summary>
        public void UpdateChildren()
        {
            // Starts empty because a gateway slave has no ordinary slave children, only nested
            // gateway slaves.
            List<TreeViewSubItemViewModel> lst = new List<TreeViewSubItemViewModel>();

            //  get existing gateway slave viewmodel
            Dictionary<uint, GatewaySlaveViewModel> beforeVMs = GetViewModelMapping();

            foreach (EcTree.IEntry entry in GatewaySlave.Gateway.Tree.SortedEntries)
            {
                EcGatewaySlave childSlave = entry.Src as EcGatewaySlave;
                if (childSlave == null)
                    continue;
                // Only entries attached directly to this gateway slave become its children.
                if (entry.Dst != GatewaySlave)
                    continue;

                uint newId = entry.Src.UniqueId;
                // Children are created against the gateway device view model, not this node; this
                // node is their tree parent only through the list passed to UpdateChildren.
                GatewaySlaveViewModel childVm = beforeVMs.ContainsKey(newId) ? beforeVMs[newId] : Create(GatewayVm, childSlave);
                if (childVm != null)
                {
                    childVm.Update(childSlave);
                    lst.Add(childVm);
                }
            }

            // Unlike GatewayDeviceViewModel, this method does not dispose child view models that
            // were dropped from the list.
            UpdateChildren(lst);
        }

        ///<summary>Get current mapping of gateway slave ids to view models</summary>
        public Dictionary<uint, GatewaySlaveViewModel> GetViewModelMapping()
        {
            Dictionary<uint, GatewaySlaveViewModel> lst = new Dictionary<uint, GatewaySlaveViewModel>();

            foreach (TreeViewSubItemViewModel vm in Children)
            {
                GatewaySlaveViewModel gatewaySlaveVm = vm as GatewaySlaveViewModel;
                if (gatewaySlaveVm != null && !lst.ContainsKey(gatewaySlaveVm.GatewaySlave.UniqueId))
                    lst.Add(gatewaySlaveVm.GatewaySlave.UniqueId, gatewaySlaveVm);
            }

            return lst;
        }

        ///<summary>Find the view model of the given gateway slave</summary>
        public GatewaySlaveViewModel FindViewModel(EcGatewaySlave gatewaySlave)
        {
            Dictionary<uint, GatewaySlaveViewModel> lst = GetViewModelMapping();
            if (lst.ContainsKey(gatewaySlave.UniqueId))
                return lst[gatewaySlave.UniqueId];
            return null;
        }

        #endregion

        #region private method

        ///<summary>Change Color Of Pending Cut EtherCAT Gateway Slave</summary>
        ///<param name="reset">Reset to default color</param>
        private void ChangeColorOfPendingCutGatewaySlave(bool reset = true)
        {
            GatewayVm.DeviceVm.ChangeColorOfPendingCutGatewaySlave(reset);
        }

        ///<summary>Build the context menus</summary>
        private void BuildContextMenu()
        {
            BuildCfgModeContextMenu();
        }

        ///<summary>Build the context menu for configuration mode</summary>
        private void BuildCfgModeContextMenu()
        {
            IList<MenuItemViewModel> items = _cfgContextMenu.MenuItems;

            _appendMenuItem = new MenuItemViewModel() { FallbackText = "Append Module", LanguageId = 230, MenuIconFromRessources = "append.png", Command = AppendCommand };
            items.Add(_appendMenuItem);

            _appendSubMenuItem = new MenuItemViewModel() { FallbackText = "Append Sub Module", LanguageId = 267, MenuIconFromRessources = "append.png", Command = AppendSubCommand };
            items.Add(_appendSubMenuItem);

            _removeMenuItem = new MenuItemViewModel() { FallbackText = "Remove Module", LanguageId = 232, MenuIconFromRessources = "remove.png", Command = RemoveCommand };
            items.Add(_removeMenuItem);

            // Feature flags are read once, when the menu is built; a later change to gateway
            // features does not rebuild the menu.
            bool canMove = GatewayVm.Slave.Gateway.GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.MoveModule);
            bool canCopy = GatewayVm.Slave.Gateway.GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.CopyModule);
            if (canMove || canCopy)
            {
                items.Add(MenuItemViewModel.Separator);

                if (canMove)
                    items.Add(new MenuItemViewModel() { FallbackText = "Cut Module", LanguageId = 234, MenuIconFromRessources = "cut.png", Command = CutCommand });

                if (canCopy)
                    items.Add(new MenuItemViewModel() { FallbackText = "Copy Module", LanguageId = 237, MenuIconFromRessources = "copy.png", Command = CopyCommand });

                // Paste is offered whenever cut or copy is supported, because either one can fill
                // the clipboard.
                items.Add(new MenuItemViewModel() { FallbackText = "Paste Module", LanguageId = 235, MenuIconFromRessources = "paste.png", Command = PasteCommand });
            }
        }

        #endregion

        #region Static private method

        ///<summary>Check whether the EtherCAT gateway data in the clipboard can be pasted to the actual slave</summary>
        ///<param name="mainDialogVm">MainDialogVm</param>
        ///<param name="slave">Slave to be pasted to</param>
        ///<param name="device">Target device</param>
        ///<returns>Result</returns>
        public static bool CanPasteModule(MainDialogViewModel mainDialogVm, EcSlave slave, EcTreeDevice device)
        {
            if (slave.IsDisabled)
                return false;

            EcSlave clipSlave;
            EcGatewaySlave clipDevice;
            // Local (cut) data takes priority over global (copy) data, and it requires the same
            // slave type, device and address because it is a move inside the same configuration.
            if(GatewaySlaveViewModel.EcClipboard.GetLocalData(out clipSlave, out clipDevice))
            {
                //  check if all parameters matches
                if (!slave.Gateway.CanMove(clipDevice, device))
                    return false;
                if (!clipSlave.Type.Equals(slave.Type))
                    return false;
                if (clipSlave.Device != slave.Device)
                    return false;
                if (clipSlave.Address != slave.Address)
                    return false;

                // success
                return true;
            }

            string slaveType;
            bool isConfigFileLoaded;
            // Global data is checked only by slave type, without loading the stored configuration,
            // so this test stays cheap enough for CanExecute.
            if (GatewaySlaveViewModel.EcClipboard.GetGlobalDataFast(mainDialogVm, out slaveType, out isConfigFileLoaded))
            {
                //  check if all parameters matches
                if (!slaveType.Equals(slave.Type))
                    return false;

                // success
                return true;
            }

            return false;
        }

        /// <summary>Paste EtherCAT Gateway Slave</summary>
        /// <param name="mainDialogVm">MainDialogVm</param>
        /// <param name="svm">Parent SlaveViewModel</param>
        /// <param name="slave">Slave</param>
        /// <param name="device">Device</param>
        public static void PasteModule(MainDialogViewModel mainDialogVm, SlaveViewModel svm, EcSlave slave, EcTreeDevice device)
        {
            // The check is repeated here because static callers may call this without going
            // through CanPaste.
            if (!CanPasteModule(mainDialogVm, slave, device))
                return;

            EcSlave clipSlave;
            EcGatewaySlave clipDevice;
            if (GatewaySlaveViewModel.EcClipboard.GetLocalData(out clipSlave, out clipDevice))
            {
                // clear 
                GatewaySlaveViewModel.EcClipboard.Clear();

                //  move
                if (!slave.Gateway.Move(clipDevice, device, false))
                    svm.ShowTreeOperationResult(5635, false);
            }
            else
            {
                EcSlave newSlave;
                EcGatewaySlave newGatewaySlave;
                // Unlike the local path, this loads the stored configuration, so the copy source
                // is a separate read-only model instance.
                if (GatewaySlaveViewModel.EcClipboard.GetGlobalData(mainDialogVm, out newSlave, out newGatewaySlave))
                {
                    // clear 
                    GatewaySlaveViewModel.EcClipboard.Clear();

                    //  copy
                    if (!slave.Gateway.Copy(newGatewaySlave, device, false))
                        svm.ShowTreeOperationResult(5634, false);
                }
            }

        }

        /// <summary>Calls slave select dialog and return device catalog information</summary>
        /// <param name="mainDialogVm">Dialog owner <see cref="MainDialogViewModel"/></param>
        /// <param name="slave">EtherCAT slave</param>
        /// <param name="gatewayDevice">Gateway device</param>
        /// <param name="subModules">Flag to indicate the gateway slave should be on top of the tree or a sub module slave.</param>
        /// <returns>Device catalog information</returns>
        public static EcEniGateway.CatalogDevice[] CallSlaveSelectDialog(MainDialogViewModel mainDialogVm, EcSlave slave, EcTreeDevice gatewayDevice, bool subModules = false)
        {
            var vm = new DialogsVM.SlaveSelectDialogViewModel(mainDialogVm.AppInstance.EsiManager);
            vm.Mode = DialogsVM.SlaveSelectDialogViewModel.EMode.EMdp;
            vm.Slave = slave;
            vm.GatewayDevice = gatewayDevice;
            vm.GatewaySubModules = subModules;
            vm.Init();

            DialogService.ServiceLocator.Resolve<IDialogService>().ShowDialog(mainDialogVm, vm);

            //  notify user cancel
            if (vm.DialogResult != DialogResultType.OK)
                return null;

            //  no slave selected?
            if ((vm.NumberOfAddedSlaves < 1) || (vm.SelectedDevice.GatewayDevice == null))
                return null;

            //  init all device
            EcEniGateway.CatalogDevice[] device = new EcEniGateway.CatalogDevice[vm.NumberOfAddedSlaves];
            // The selected catalog device is repeated once per requested instance, so a count of 3
            // gives three identical entries.
            for (int i = 0; i < vm.NumberOfAddedSlaves; i++)
            {
                device[i] = vm.SelectedDevice.GatewayDevice;
            }

            return device;
        }

        #endregion

        #region Modules clipboard handling

        /// <summary>EtherCAT Gateway Slave clipboard data type</summary>
        public class EcClipboard
        {
            #region Public properties

            /// <summary>Get EtherCAT slave clipboard data format</summary>
            public static string DataFormat
            {
                // The gateway suffix keeps this format apart from the plain slave clipboard format
                // built on the same base name.
                get { return String.Format("{0}_Gateway", ViewModelSettings.MainDeviceInfo.ClipboardDataFormat); }
            }

            #endregion

            #region Static public method

            ///<summary>Set EtherCAT gateway slave data to clipboard</summary>
            ///<param name="slave">EtherCAT slave</param>
            ///<param name="gatewaySlave">EtherCAT gateway data structure</param>
            public static void SetLocalData(EcSlave slave, EcGatewaySlave gatewaySlave)
            {
                //  add information
                LocalData data = new LocalData();
                data.Slave = slave;
                data.GatewaySlave = gatewaySlave;

                //  set to clipboard
                EcClipboardManager.Instance.SetLocalData(DataFormat, data);
            }

            ///<summary>Get EtherCAT gateway slave data from clipboard</summary>
            ///<param name="slave">EtherCAT slave</param>
            ///<param name="gatewaySlave">EtherCAT gateway data structure</param>
            ///<returns>Succes</returns>
            public static bool GetLocalData(out EcSlave slave, out EcGatewaySlave gatewaySlave)
            {
                //  extract local data
                LocalData data;
                slave = null;
                gatewaySlave = null;

                //  check it is correct type of data
                object iData = EcClipboardManager.Instance.GetLocalData(DataFormat);
                data = iData as LocalData;

                //  empty data?
                if (data == null)
                    return false;

                //  get main data
                slave = data.Slave;
                gatewaySlave = data.GatewaySlave;

                //  success
                return true;
            }

            ///<summary>Set EtherCAT slave data to clipboard</summary>
            ///<param name="slave">EtherCAT slave</param>
            ///<param name="gatewaySlave">EtherCAT gateway data structure</param>
            public static void SetGlobalData(EcSlave slave, EcGatewaySlave gatewaySlave)
            {
                //  get configuration
                EcConfiguration configuration = slave.Device.AppInstance.Configuration;
                
                //  write data to stream
                using (var ms = new MemoryStream())
                {
                    //  extract configuration data
                    if (!configuration.Save(ms, true))
                        return;

                    //  get global data
                    GlobalData data = new GlobalData();
                    // The device is stored by index and the slaves by UniqueId, so the copy can
                    // find them again in the reloaded configuration.
                    data.Device = configuration.Devices.IndexOf(slave.Device);
                    data.SlaveType = slave.Type;
                    data.SlaveId = slave.UniqueId;
                    data.GatewaySlaveId = gatewaySlave.UniqueId;
                    data.ConfigFile = ms.ToArray();

                    //  set to clipboard
                    EcClipboardManager.Instance.SetData(DataFormat, data);
                }
            }

            ///<summary>Get slave type of the EtherCAT slave data in the clipboard</summary>
            ///<param name="slaveType">Slave type</param>
            ///<param name="isConfigFileLoaded">Flag whether the configuration is already loaded</param>
            ///<returns>Succes</returns>
            public static bool GetGlobalDataFast(MainDialogViewModel mainDialogVm, out string slaveType, out bool isConfigFileLoaded)
            {
                slaveType = "";
                isConfigFileLoaded = false;
                GlobalData data = EcClipboardManager.Instance.GetData(DataFormat) as GlobalData;
                if (data == null)
                    return false;
                slaveType = data.SlaveType;
                // The out flag is filled here, but CanPasteModule ignores it.
                isConfigFileLoaded = mainDialogVm.IsReadOnlyConfigurationLoaded(data.ConfigFile);
                return true;
            }

            ///<summary>Get EtherCAT slave data from clipboard</summary>
            ///<param name="slave">EtherCAT slave data structure</param>
            ///<param name="gatewaySlave">EtherCAT gateway data structure</param>
            ///<returns>Succes</returns>
            public static bool GetGlobalData(MainDialogViewModel mainDialogVm, out EcSlave slave, out EcGatewaySlave gatewaySlave)
            {
                //  extract local data
                GlobalData data;
                slave = null;
                gatewaySlave = null;

                //  check it is correct type of data
                data = EcClipboardManager.Instance.GetData(DataFormat) as GlobalData;

                //  empty data?
                if (data == null)
                    return false;

                //  convert configuration data to stream
                EcConfiguration configuration = mainDialogVm.LoadConfigurationForReadWithProgress(data.ConfigFile);
                if (configuration == null)
                    return false;

                //  get main data
                slave = configuration.Devices[data.Device].Slaves.FirstOrDefault(s => s.UniqueId == data.SlaveId);
                if (slave == null)
                    return false;
                // Only direct children of the gateway are searched, so a gateway slave nested
                // deeper is not found and the result is false.
                gatewaySlave = slave.Gateway.Children.FirstOrDefault(g => g.UniqueId == data.GatewaySlaveId) as EcGatewaySlave;
                if (gatewaySlave == null)
                    return false;

                //  success
                return true;
            }

            ///<summary>Clear EtherCAT submodule from clipboard</summary>
            public static void Clear()
            {
                // This clears the whole shared clipboard manager, not only the gateway format.
                EcClipboardManager.Instance.Clear();
            }

            #endregion

            #region internal data definitions

            ///<summary>Global device data</summary>
            [Serializable]
            public class GlobalData
            {
                /// <summary>
                /// Index into the configuration's device list at the time of the copy.
                /// </summary>
                public int Device { get; set; }
                public string SlaveType { get; set; }
                public UInt32 SlaveId { get; set; }
                public UInt32 GatewaySlaveId { get; set; }
                /// <summary>
                /// Serialized configuration snapshot taken with configuration.Save when the data
                /// was copied.
                /// </summary>
                public Byte[] ConfigFile { get; set; }
            }

            ///<summary>Local device data</summary>
            public class LocalData
            {
                public EcSlave Slave { get; set; }
                public EcGatewaySlave GatewaySlave { get; set; }
            }

            #endregion
        }

        #endregion
    }
}
