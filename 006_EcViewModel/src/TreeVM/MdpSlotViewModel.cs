/*
 * Represents one slot of a slave's MDP gateway as a tree node. It shows the slot's module text,
 * icon and color, hosts per-slot child view models, and offers append, remove, cut, copy and paste
 * of modules through commands and a context menu. Instances come from Create, which runs the
 * constructor to set state and build the configuration context menu, then Init to create the child
 * view models keyed General, Variables and CoeOd. Most state is reached through ParentVm, whose
 * slave, device and gateway are shared with sibling slots. Cut stores live slot objects as local
 * clipboard data, and pasting them moves the module within the same slave. Copy instead serializes
 * the whole configuration into global clipboard data, and pasting reloads it and copies the
 * module.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SeldaLor;
using EcEniEngine;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using EcViewModel.ItemVM;

namespace EcViewModel.TreeVM
{
    public class MdpSlotViewModel : TreeViewSubItemViewModel
    {
        /// <summary>
        /// Per-slot view of the slave's custom properties, built in the constructor from the
        /// slave's list and the slot number; set to null by OnDispose.
        /// </summary>
        public IEcCustomPropertyList CustomProperties { get; private set; }

        public EcGatewayMdp.Slot SlotVm { get; private set; }

        public MdpSlaveViewModel ParentVm { get; private set; }

        /// <summary>
        /// Reads through ParentVm on every call, so it cannot be used once OnDispose has set
        /// ParentVm to null.
        /// </summary>
        public EcGatewayMdp Gateway { get { return ParentVm.Gateway; } }

        /// <summary>
        /// Child view models by key. Init fills General, Variables and CoeOd, GetShortInfo reads
        /// General, and OnDispose disposes and clears every entry.
        /// </summary>
        public Dictionary<string, ViewModelBase> ViewModels { get; private set; }

        /// <summary>
        /// Both capture-mode properties return a fixed answer while disposing (false here, true for
        /// IsNotCaptureFileMode) without touching ParentVm, which OnDispose sets to null.
        /// </summary>
        public bool IsCaptureFileMode
        {
            get
            {
                if (IsDisposing) return false;
                return ParentVm.DeviceVm.IsCaptureFileMode;
            }
        }

        public bool IsNotCaptureFileMode
        {
            get
            {
                if (IsDisposing) return true;
                return ParentVm.DeviceVm.IsNotCaptureFileMode;
            }
        }

        /// <summary>
        /// Visible only when the device is not in monitor RAS mode and the global inspector mode
        /// setting is off; otherwise Collapsed.
        /// </summary>
        public Visibility IsNotMonitorMode
        {
            get
            {
                if (!ParentVm.DeviceVm.IsMonitorRasMode && !ViewModelSettings.UseEcInspectorMode)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>Creates a new object without performing any initialization.</summary>
        protected MdpSlotViewModel(MdpSlaveViewModel parentVm, EcGatewayMdp.Slot slotVm)
            : base(parentVm)
        {
            // Assignment order matters: ParentVm must be set before BuildContextMenu, which reads
            // ParentVm.Slave to decide whether the cut, copy and paste items are added.
            ViewModels = new Dictionary<string, ViewModelBase>();
            CustomProperties = EcCustomPropertyList.CreateMdpSlavesHelper(parentVm.Slave.CustomProperties, slotVm.Nr);
            ParentVm = parentVm;
            SlotVm = slotVm;

            // The menu items bind to the lazily created command properties, so the commands exist
            // from construction on.
            BuildContextMenu();
        }

        /// <summary>
        /// Creates init for one single item
        /// </summary>
        protected override void Init()
        {
            // Times the creation of the three child view models; base.Init runs only after the
            // dictionary is filled.
            EcPerfMon.Enter("MdpSlotViewModel.Init");
            ViewModels["General"] = new CfgSlotGeneralViewModel(ParentVm, SlotVm);
            ViewModels["Variables"] = new VariablesViewModel(ParentVm.DeviceVm, null, this, null, false);
            ViewModels["CoeOd"] = new CoeOdViewModel(ParentVm.MainDialogVm, ParentVm.DeviceVm, ParentVm.Slave);
            EcPerfMon.Leave();

            base.Init();
        }

        protected override void OnDispose()
        {
            // Disposes each non-null child before the dictionary is cleared and the parent and
            // slot links are dropped; base.OnDispose runs last.
            foreach (KeyValuePair<string, ViewModelBase> viewModel in ViewModels)
                if (viewModel.Value != null) viewModel.Value.Dispose();

            ViewModels.Clear();
            CustomProperties = null;
            ParentVm = null;
            SlotVm = null;

            base.OnDispose();
        }

        public override void OnOperationModeSwitch(OperationMode mode)
        {
            // The configuration menu is the default and only EDiagnose selects the diagnosis menu.
            // The chosen items are copied into the shared ContextMenu, which is collapsed when it
            // ends up with no items.
            MenuItemViewModel contextMenu = _cfgContextMenu;
            if (mode == OperationMode.EDiagnose) contextMenu = _diagContextMenu;
            ContextMenu.MenuItems.Clear();
            foreach (MenuItemViewModel item in contextMenu.MenuItems)
                ContextMenu.MenuItems.Add(item);
            ContextMenu.Visibility = ContextMenu.MenuItems.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        public override void OnLanguageSwitch()
        {
            // Both menus are updated, so a later operation mode switch shows texts in the current
            // language.
            LanguageSwitch(_cfgContextMenu);
            LanguageSwitch(_diagContextMenu);
        }

        public override string[][] GetShortInfo()
        {
            // Returns null when the General entry is not a CfgSlotGeneralViewModel. Otherwise it
            // returns three label/value rows (custom module name, vendor, module name), with
            // labels taken from LangMan by id.
            CfgSlotGeneralViewModel vm = (ViewModels["General"] as CfgSlotGeneralViewModel);
            if (vm == null) return null;

            return new[]
                       {
                           new[] {LangMan[5125].Text, vm.CustomModuleName},
                           new[] {LangMan[5102].Text, vm.SlaveVendor},
                           new[] {LangMan[5121].Text, vm.ModuleName}
                       };
        }

        public override void UpdateSlaveState()
        {
            // In diagnosis mode the icon follows the EtherCAT state held by the parent's
            // GeneralDiag view model. PreOp, SafeOp and Op get their own icons, and any other
            // state gets the init icon. In all other modes the icon is the slot image.
            if (MainDialogVm.CurrOpMode == OperationMode.EDiagnose)
            {
                var state = ((DiagGeneralViewModel)ParentVm.ViewModels["GeneralDiag"]).CurrentStateAsEnum;
                switch (state)
                {
                    case EcEtherCatState.EPreop: Icon = DiagDevicePreOpIcon; break;
                    case EcEtherCatState.ESafeop: Icon = DiagDeviceSafeOpIcon; break;
                    case EcEtherCatState.EOp: Icon = DiagDeviceOpIcon; break;
                    default: Icon = DiagDeviceInitIcon; break;
                }
            }
            else
                Icon = CfgMdpViewModel.LoadSlotImage(SlotVm);

            // The topology view is refreshed after every icon change.
            MainDialogVm.UpdateTopologyView(this, true);
        }

        public override string GetTreeItemName()
        {
            // Builds "<parent name>.Slot_<Nr>"; for example, a parent named Slave_5 and slot
            // number 3 give Slave_5.Slot_3. Returns null when the parent, its name or the slot is
            // missing.
            if (ParentVm == null || ParentVm.GetTreeItemName() == null || SlotVm == null) return null;
            return String.Format("{0}.Slot_{1}", ParentVm.GetTreeItemName(), SlotVm.Nr);
        }

        public void NotifyGenericDeviceNotification(NotificationCode code, object data, string[] msgs)
        {
            // Forwards a device notification to every non-null child view model.
            foreach (var viewModel in ViewModels)
                if (viewModel.Value != null) viewModel.Value.OnGenericDeviceNotification(code, data, msgs);
        }

        #region command handlers

        public ICommand AppendCommand
        {
            // Each command is created on first access and cached. Its CanExecute delegates to the
            // matching Can property, and each action method checks that property again.
            get { return _appendCommand ?? (_appendCommand = new RelayCommand(x => Append(), 
                x => CanAppend)); }
        }
        RelayCommand _appendCommand;

        public ICommand RemoveCommand
        {
            get { return _removeCommand ?? (_removeCommand = new RelayCommand( x => Remove(),
                x => CanRemove)); }
        }
        RelayCommand _removeCommand;

        public ICommand CutCommand
        {
            get { return _cutCommand ?? (_cutCommand = new RelayCommand( x => Cut(),
                x => CanCut)); }
        }
        RelayCommand _cutCommand;

        public ICommand CopyCommand
        {
            get { return _copyCommand ?? (_copyCommand = new RelayCommand(x => Copy(), 
                x => CanCopy)); }
        }
        RelayCommand _copyCommand;

        public ICommand PasteCommand
        {
            get { return _pasteCommand ?? (_pasteCommand = new RelayCommand(x => Paste(), 
                x => CanPaste)); }
        }
        RelayCommand _pasteCommand;

        #endregion

        #region command implementation as properties

        /// <summary>
        /// Append is offered only for a single selection on an enabled, non-linked-copy slave with
        /// MDP support. In addition, this slot must have a module entry and at least one slot of
        /// the gateway must still have no module assigned.
        /// </summary>
        bool CanAppend
        {
            get 
            {
                if (IsDisposing) return false;
                if (ParentVm.IsMultiSelection) return false;
                if (ParentVm.Slave.IsDisabled) return false;
                if (ParentVm.Slave.LinkedCopyLinkSlave) return false;
                if (SlotVm.ModuleEntry == null) return false;

                if (Gateway.Slots.All(s => s.IsModuleAssigned))
                    return false;

                return ParentVm != null && ParentVm.Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp);
            }
        }
        public void Append()
        {
            // Checked again because Append is public and can be called without going through the
            // command.
            if (!CanAppend) return;

            // A null entry means the dialog was not confirmed or no matching module entry was
            // found, so nothing changes.
            var entry = CallSlaveSelectDialog(MainDialogVm, ParentVm.Slave, SlotVm);
            if (entry == null) return;

            // The new module goes into this slot when it has no module entry, otherwise into the
            // following slot. On the last slot the append is dropped silently.
            var slot = SlotVm;
            if (SlotVm.ModuleEntry != null)
            {
                slot = FindNextSlot(SlotVm);
                if (slot == null) return;
            }

            Gateway.ApplySlot(slot, entry, false);
        }

        /// <summary>
        /// Besides the single-selection, enabled and not-linked-copy conditions shared with the
        /// other commands, remove needs only a module entry on this slot.
        /// </summary>
        public bool CanRemove
        {
            get
            {
                if (IsDisposing) return false;
                if (ParentVm.IsMultiSelection) return false;
                if (ParentVm.Slave.IsDisabled) return false;
                if (ParentVm.Slave.LinkedCopyLinkSlave) return false;
                if (SlotVm.ModuleEntry != null)
                    return true;

                return false;
            }
        }
        public void Remove()
        {
            if (!CanRemove) return;

            // Direct mapping is used only for MDP-capable slaves when this slot is not the last
            // one. The last slot, or any slot of a slave without MDP support, is cleared without
            // it.
            var useDirectMapping = false;
            if (ParentVm.Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp))
            {
                // If we are not at the last slot we have to use direct mapping, because we need to occupy this slot later with an output slot
                if (FindNextSlot(SlotVm) != null) useDirectMapping = true;
            }

            Gateway.ClearSlot(SlotVm, useDirectMapping);
        }

        /// <summary>
        /// Cut has no condition on the slot's content, so an empty slot can be cut as well.
        /// </summary>
        bool CanCut
        {
            get
            {
                if (IsDisposing) return false;
                if (ParentVm.IsMultiSelection) return false;
                if (ParentVm.Slave.IsDisabled) return false;
                if (ParentVm.Slave.LinkedCopyLinkSlave) return false;
                return true;
            }
        }
        public void Cut()
        {
            if (!CanCut) return;
            // Order: reset the pending-cut coloring, store this slave and slot as local clipboard
            // data, then call again with reset false once the clipboard holds the slot.
            ChangeColorOfPendingCutSlot();
            EcClipboard.SetLocalData(ParentVm.Slave, SlotVm);
            ChangeColorOfPendingCutSlot(false);
        }

        /// <summary>
        /// Unlike CanCut, this does not exclude linked-copy slaves.
        /// </summary>
        bool CanCopy
        {
            get
            {
                if (IsDisposing) return false;
                if (ParentVm.IsMultiSelection) return false;
                if (ParentVm.Slave.IsDisabled) return false;
                return true;
            }
        }
        public void Copy()
        {
            if (!CanCopy) return;
            // Clears the pending-cut coloring, stores the serialized configuration as global
            // clipboard data, then refreshes the device context menu.
            ChangeColorOfPendingCutSlot();
            EcClipboard.SetGlobalData(ParentVm.Slave, SlotVm);
            MainDialogVm.UpdateDeviceContextMenu();
        }

        /// <summary>
        /// Requires a single selection on a non-linked-copy slave; the remaining checks, including
        /// the clipboard content, are in CanPasteModule.
        /// </summary>
        internal bool CanPaste
        {
            get
            {
                if (IsDisposing) return false;
                if (ParentVm.Slave.LinkedCopyLinkSlave) return false;
                if (ParentVm.IsMultiSelection) return false;
                return CanPasteModule(MainDialogVm, ParentVm.Slave);
            }
        }
        public void Paste()
        {
            if (!CanPaste) return;
            // The target slot is chosen as in Append: this slot if it has no module entry, else
            // the next one. Nothing happens on the last slot.
            var slot = SlotVm;
            if (SlotVm.ModuleEntry != null)
            {
                slot = FindNextSlot(SlotVm);
                if (slot == null) return;
            }
            ChangeColorOfPendingCutSlot();
            PasteModule(MainDialogVm, ParentVm, ParentVm.Slave, slot);
        }

        #endregion

        #region factory

        /// <summary>
        /// Public entry point, since the constructor is protected. It constructs the object and
        /// then calls Init, so the child view models exist before the caller receives it.
        /// </summary>
        public static MdpSlotViewModel Create(
            MdpSlaveViewModel parentVm,
            EcGatewayMdp.Slot slotVm)
        {
            var vm = new MdpSlotViewModel(parentVm, slotVm);
            vm.Init();
            return vm;
        }

        #endregion

        #region update logic

        public void Update(EcGatewayMdp.Slot slot)
        {
            // The slot reference is replaced before the display values are derived, so later
            // commands act on the updated slot.
            SlotVm = slot;

            var text = slot.Name;
            BitmapImage icon = DefaultImg;
            System.Windows.Media.Brush textColor = System.Windows.Media.Brushes.DarkGray;
            // An assigned slot shows its number in three digits and its custom module name; for
            // example, slot 7 named AI4 gives "007: AI4". The text is black, or light gray for a
            // disabled slave. An unassigned slot shows its name followed by " [--]" in dark gray
            // with the default image.
            if (slot.IsModuleAssigned)
            {
                text = String.Format("{0:D3}: {1}", slot.Nr, Gateway.GetCustomModuleNameOfSlot(slot));
                icon = CfgMdpViewModel.LoadSlotImage(slot);
                textColor = ParentVm.Slave.IsDisabled ? System.Windows.Media.Brushes.LightGray : System.Windows.Media.Brushes.Black;
            }
            else
            {
                text += " [--]";
            }

            Text = text;
            Icon = icon;
            TextColor = textColor;
        }

        /// <summary>
        /// With the default reset true the pending-cut marking is cleared; Cut passes false after
        /// storing the slot. Both cases are handled by the device view model.
        /// </summary>
        void ChangeColorOfPendingCutSlot(bool reset = true)
        {
            ParentVm.DeviceVm.ChangeColorOfPendingCutSlot(reset);
        }

        #endregion

        #region helpers

        #region Clipboard

        /// <summary>
        /// Wraps the shared clipboard manager with two payloads under one format. LocalData keeps
        /// live slave and slot objects for moving within the running configuration. GlobalData
        /// keeps a saved configuration plus the values needed to find the slot again after
        /// reloading it.
        /// </summary>
        public class EcClipboard
        {
            /// <summary>
            /// Marked serializable and stored through SetData. ConfigFile holds the complete saved
            /// configuration, Device is the index of the slave's device in it, and SlaveId with
            /// SlotNr locate the source slot.
            /// </summary>
            [Serializable]
            public class GlobalData
            {
                public int Device { get; set; }
                public string SlaveType { get; set; }
                public UInt32 SlaveId { get; set; }
                public UInt32 SlotNr { get; set; }
                public byte[] ConfigFile { get; set; }
            }
            /// <summary>
            /// Holds object references only, so it matches only slaves of the same loaded
            /// configuration.
            /// </summary>
            public class LocalData
            {
                public EcSlave Slave { get; set; }
                public EcGatewayMdp.Slot Slot { get; set; }
            }

            public static string DataFormat
            {
                get
                {
                    // Appends _Module to the main device's clipboard format; for example, a format
                    // Foo gives Foo_Module. Local and global data both use this name.
                    return String.Format("{0}_Module", ViewModelSettings.MainDeviceInfo.ClipboardDataFormat);
                }
            }

            public static void SetLocalData(EcSlave slave, EcGatewayMdp.Slot slot)
            {
                EcClipboardManager.Instance.SetLocalData(DataFormat, new LocalData { Slave = slave, Slot = slot });
            }

            public static bool GetLocalData(out EcSlave slave, out EcGatewayMdp.Slot slot)
            {
                slave = null;
                slot = null;
                // Returns false, with both outputs null, when nothing of type LocalData is stored
                // under the format.
                var localData = EcClipboardManager.Instance.GetLocalData(DataFormat) as LocalData;
                if (localData == null) return false;

                slave = localData.Slave;
                slot = localData.Slot;
                return true;
            }

            public static void SetGlobalData(EcSlave slave, EcGatewayMdp.Slot slot)
            {
                var config = slave.Device.AppInstance.Configuration;
                using (var configBin = new System.IO.MemoryStream())
                {
                    // When the configuration cannot be saved into the stream, the clipboard is
                    // left unchanged.
                    if (!config.Save(configBin, true)) return;
                    EcClipboardManager.Instance.SetData(DataFormat, new GlobalData
                    {
                        Device = config.Devices.IndexOf(slave.Device),
                        SlaveType = slave.Type,
                        SlaveId = slave.UniqueId,
                        SlotNr = slot.Nr,
                        ConfigFile = configBin.ToArray()
                    });
                }
            }

            public static bool GetGlobalDataFast(MainDialogViewModel mainDialogVm, out string slaveType, out bool isConfigFileLoaded)
            {
                // Outputs default to an empty type and false when no GlobalData is present. Only
                // the stored type and a check on the stored bytes are used; the configuration is
                // not loaded, which suits the frequent calls from CanPasteModule.
                slaveType = "";
                isConfigFileLoaded = false;
                var globalData = EcClipboardManager.Instance.GetData(DataFormat) as GlobalData;
                if (globalData == null) return false;

                slaveType = globalData.SlaveType;
                isConfigFileLoaded = mainDialogVm.IsReadOnlyConfigurationLoaded(globalData.ConfigFile);

                return true;
            }

            public static bool GetGlobalData(MainDialogViewModel mainDialogVm, out EcSlave slave, out EcGatewayMdp.Slot slot)
            {
                slave = null;
                slot = null;
                var globalData = EcClipboardManager.Instance.GetData(DataFormat) as GlobalData;
                if (globalData == null) return false;

                // Loads the stored configuration with a progress display. Each later lookup
                // returns false when it finds nothing: the slave by UniqueId in the device at the
                // saved index, its MDP gateway, then the slot by number.
                var config = mainDialogVm.LoadConfigurationForReadWithProgress(globalData.ConfigFile);
                if (config == null) return false;

                slave = config.Devices[globalData.Device].Slaves.FirstOrDefault(
                    s => s.UniqueId == globalData.SlaveId
                    );
                if (slave == null) return false;
                var gateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
                if (gateway == null) return false;

                slot = gateway.FindSlot(globalData.SlotNr);
                if (slot == null) return false;

                return true;
            }

            public static void Clear()
            {
                // Clears the whole clipboard manager, not only this format.
                EcClipboardManager.Instance.Clear();
            }
        }

        #endregion

        /// <summary>
        /// Local data takes precedence over global data. With local data the target needs a free
        /// slot and must match the source slave exactly: equal type, same device object and same
        /// address. With global data only a free slot and an equal slave type are checked, since
        /// the configuration is not loaded here.
        /// </summary>
        public static bool CanPasteModule(MainDialogViewModel mainDialogVm, EcSlave slave)
        {
            if (slave.IsDisabled) return false;

            var gateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
            if (gateway == null) return false;

            // try to get local clipboard data (preferred way)
            EcSlave localDataSlave;
            EcGatewayMdp.Slot localDataSlot;
            if (EcClipboard.GetLocalData(out localDataSlave, out localDataSlot))
            {
                if (gateway.Slots.All(s => s.IsModuleAssigned))
                    return false; // target termnals has no empty slot;
                // Same headstock type required
                if (!localDataSlave.Type.Equals(slave.Type)) return false;
                if (localDataSlave.Device != slave.Device) return false;
                if (localDataSlave.Address != slave.Address) return false;
                return true;
            }

            // try to get global clipboard data (fast mode without loading the configuration)
            String slaveType;
            bool isConfigFileLoaded;
            if (EcClipboard.GetGlobalDataFast(mainDialogVm, out slaveType, out isConfigFileLoaded))
            {
                if (gateway.Slots.All(s => s.IsModuleAssigned))
                    return false; // target termnals has no empty slot;;
                // Same headstock type required
                if (!slaveType.Equals(slave.Type)) return false;
                return true;
            }

            return false;
        }

        public static void PasteModule(
            MainDialogViewModel mainDialogVm,
            SlaveViewModel svm, EcSlave slave, EcGatewayMdp.Slot slot)
        {
            // Repeats the eligibility check, so both paths below can rely on a compatible slave
            // with an MDP gateway.
            if (!CanPasteModule(mainDialogVm, slave)) return;
            var gateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
            if (gateway == null) return;

            // try to get local clipboard data (preferred way)
            EcSlave localDataSlave;
            EcGatewayMdp.Slot localDataSlot;
            if (EcClipboard.GetLocalData(out localDataSlave, out localDataSlot))
            {
                // The clipboard is cleared before the move, so a cut can be pasted only once, even
                // if the move fails. A failed move is reported through the slave view model.
                EcClipboard.Clear();
                if (!gateway.MoveModule(localDataSlot, slot))
                    svm.ShowTreeOperationResult(5635, false);
                return;
            }

            // try to get global clipboard data (slow mode that loads the configuration)
            EcSlave globalDataSlave;
            EcGatewayMdp.Slot globalDataSlot;
            // Global data is pasted as a copy from the reloaded configuration. The clipboard is
            // cleared here too, so a copied module can be pasted once.
            if (EcClipboard.GetGlobalData(mainDialogVm, out globalDataSlave, out globalDataSlot))
            {
                EcClipboard.Clear();
                if (!gateway.CopyModule(globalDataSlot, slot))
                    svm.ShowTreeOperationResult(5634, false);
                return;
            }
        }

        public static EcGatewayMdp.ModuleEntry CallSlaveSelectDialog(MainDialogViewModel mainDialogVm, EcSlave slave, EcGatewayMdp.Slot slotVm)
        {
            // Opens the module selection dialog in MDP mode for this slave and slot, after its
            // Init.
            var selectionDlg = new SlaveSelectDialogViewModel(mainDialogVm.AppInstance.EsiManager)
                                   {
                                       Mode = SlaveSelectDialogViewModel.EMode.EMdp,
                                       Slave = slave,
                                       SlotVm = slotVm
                                   };
            selectionDlg.Init();
            ServiceLocator.Resolve<IDialogService>().ShowDialog(mainDialogVm, selectionDlg);

            // Any result other than OK returns null, as does a slave without an MDP gateway. The
            // chosen entry is looked up again by ModuleIdent in the slave's own gateway, so the
            // result is that gateway's entry, or null when none matches.
            if (selectionDlg.DialogResult != DialogResultType.OK) return null;

            var gateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
            if (gateway == null) return null;

            return gateway.FindModuleEntry(selectionDlg.SelectedDevice.ModuleEntry.ModuleIdent);
        }

        #region context menu

        /// <summary>
        /// Two menu sources; OnOperationModeSwitch copies the items of one of them into
        /// ContextMenu. BuildContextMenu fills the configuration menu.
        /// </summary>
        readonly MenuItemViewModel _cfgContextMenu = new MenuItemViewModel();
        readonly MenuItemViewModel _diagContextMenu = new MenuItemViewModel();

        MenuItemViewModel _removeMenuItem;
        MenuItemViewModel _appendMenuItem;

        void BuildContextMenu()
        {
            BuildCfgModeContextMenu();
        }

        void BuildCfgModeContextMenu()
        {
            IList<MenuItemViewModel> items = _cfgContextMenu.MenuItems;

            // Append and remove are always added. Cut, copy and paste, preceded by a separator,
            // are added only for slaves with MDP support.
            _appendMenuItem = new MenuItemViewModel
            {
                FallbackText = "Append Module",
                LanguageId = 230,
                MenuIconFromRessources = "append.png",
                Command = AppendCommand,
            };
            items.Add(_appendMenuItem);

            _removeMenuItem = new MenuItemViewModel
            {
                FallbackText = "Remove Module",
                LanguageId = 232,
                MenuIconFromRessources = "remove.png",
                Command = RemoveCommand,
            };
            items.Add(_removeMenuItem);

            if (ParentVm.Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp))
            {
                items.Add(MenuItemViewModel.Separator);

                items.Add(new MenuItemViewModel
                {
                    FallbackText = "Cut Module",
                    LanguageId = 234,
                    MenuIconFromRessources = "cut.png",
                    Command = CutCommand,
                });

                items.Add(new MenuItemViewModel
                {
                    FallbackText = "Copy Module",
                    LanguageId = 237,
                    MenuIconFromRessources = "copy.png",
                    Command = CopyCommand,
                });

                items.Add(new MenuItemViewModel
                {
                    FallbackText = "Paste Module",
                    LanguageId = 235,
                    MenuIconFromRessources = "paste.png",
                    Command = PasteCommand,
                });
            }
        }

        #endregion

        public EcGatewayMdp.Slot FindNextSlot(EcGatewayMdp.Slot mdpSlot)
        {
            // Returns the slot after mdpSlot in the gateway's order, or null when mdpSlot is not
            // in the list or is the last one. For example, with four slots, index 2 yields the
            // slot at index 3, and index 3 yields null.
            ReadOnlyCollection<EcGatewayMdp.Slot> mdpSlots = Gateway.Slots;
            int idx = mdpSlots.IndexOf(mdpSlot);
            if (idx == -1) return null;
            if (idx + 1 == mdpSlots.Count) return null;
            return mdpSlots[idx + 1];
        }

        #endregion
    }
}
