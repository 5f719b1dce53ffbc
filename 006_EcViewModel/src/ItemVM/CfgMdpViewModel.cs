/*
 * Presents one slave's MDP gateway as a list of slots and a tree of modules, lets the user assign
 * a module entry to a slot, clear a slot or re-import the layout by scan, and writes the
 * slot-download setting back to the gateway. Update rebuilds the slot view models from the gateway
 * on every refresh, keeping the selection by slot number, but builds the module tree only once.
 * When a tab-change notification arrives while this view is inactive, _isRefreshPending defers
 * Update until the next OnActivation. Commands and module colours branch on whether the slave
 * supports the Eni_Interframe feature: with it, occupied slots may be overwritten and the
 * selection advances after each apply; without it, only empty slots accept modules.
 */
using SeldaLor;
using EcEniEngine;
using EcViewModel.DialogService;
using EcViewModel.TreeVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EcViewModel.ItemVM
{
    public class CfgMdpViewModel : ViewModelBase
    {
        /// <summary>
        /// Fallback icon for slots, modules and entries whose image data is missing or does not
        /// convert.
        /// </summary>
        protected static BitmapImage DefaultImg = ViewModelSettings.ConfigDeviceIcon;

        /// <summary>
        /// Owner for message boxes, the active-view check in notifications and the GUI refresh
        /// after an import.
        /// </summary>
        private MainDialogViewModel _mainDialogVm;

        /// <summary>
        /// Runs the MDP scan for Import.
        /// </summary>
        private DeviceViewModel _deviceVm;
        /// <summary>
        /// Slave whose gateways hold all slot and module data; every Can* check and the Gateway
        /// property read through it.
        /// </summary>
        private EcSlave _slave;

        private ObservableCollection<CfgMdpViewModelSlotVm>   _slots;
        private CfgMdpViewModelSlotVm                         _selectedSlot;
        private ObservableCollection<CfgMdpViewModelModuleVm> _modules;
        /// <summary>
        /// Typed object because the module tree selection may be a module group or an entry; only a
        /// CfgMdpViewModelModuleEntryVm can be applied.
        /// </summary>
        private object                                        _selectedModule;
        private Boolean                                       _downloadSlotConfiguration;

        /// <summary>
        /// Starts true so the first OnActivation runs Update once; set again by notifications that
        /// arrive while the view is inactive.
        /// </summary>
        private Boolean _isRefreshPending;

        //
        // Commands.
        //

        private RelayCommand _applySlotCommand;
        public ICommand ApplySlotCommand
        {
            get
            {
                // Built lazily on first access; once disposing starts, a command not yet built
                // stays null.
                if (_applySlotCommand == null && !IsDisposing)
                {
                    // WPF re-queries CanApplySlot to enable or disable the bound control.
                    _applySlotCommand = new RelayCommand(
                        param => ApplySlot(),
                        param => CanApplySlot
                    );
                }
                return _applySlotCommand;
            }
        }

        private RelayCommand _clearSlotCommand;
        public ICommand ClearSlotCommand
        {
            get
            {
                if (_clearSlotCommand == null && !IsDisposing)
                {
                    // Enabled only while the selected slot holds a module, per CanClearSlot.
                    _clearSlotCommand = new RelayCommand(
                        param => ClearSlot(),
                        param => CanClearSlot
                    );
                }
                return _clearSlotCommand;
            }
        }

        private RelayCommand _importCommand;
        public ICommand ImportCommand
        {
            get
            {
                if (_importCommand == null && !IsDisposing)
                {
                    // Disabled for linked-copy slaves and during disposal.
                    _importCommand = new RelayCommand(
                        param => Import(),
                        param => CanImport
                    );
                }
                return _importCommand;
            }
        }

        //
        // Properties.
        //

        public ObservableCollection<CfgMdpViewModelSlotVm> Slots
        {
            get { return _slots; }
            set
            {
                if (_slots != value)
                {
                    _slots = value;
                    OnPropertyChanged("Slots");
                }
            }
        }

        public CfgMdpViewModelSlotVm SelectedSlot
        {
            get { return _selectedSlot; }
            set
            {
                // Module colours depend on the selected slot without interframe support, so they
                // are recomputed on each selection change.
                if (_selectedSlot != value)
                {
                    _selectedSlot = value;
                    UpdateModuleColor();
                    OnPropertyChanged("SelectedSlot");
                }
            }
        }

        public ObservableCollection<CfgMdpViewModelModuleVm> Modules
        {
            get { return _modules; }
            set
            {
                if (_modules != value)
                {
                    _modules = value;
                    OnPropertyChanged("Modules");
                }
            }
        }

        public object SelectedModule
        {
            get { return _selectedModule; }
            set
            {
                if (_selectedModule != value)
                {
                    _selectedModule = value;
                    OnPropertyChanged("SelectedModule");
                }
            }
        }

        public bool DownloadSlotConfiguration
        {
            get { return _downloadSlotConfiguration; }
            // Writes through to the gateway settings. Update also assigns this from
            // gateway.Settings, and the equality check skips the write-back unless the value
            // differs.
            set
            {
                if (_downloadSlotConfiguration != value)
                {
                    _downloadSlotConfiguration = value;
                    Gateway.Settings.DownloadSlotCfg = _downloadSlotConfiguration;
                    Gateway.UpdateSettings();
                    OnPropertyChanged("DownloadSlotConfiguration");
                }
            }
        }
        /// <summary>
        /// With interframe, an occupied slot may be overwritten, but nothing is applied once every
        /// gateway slot holds a module. Without it, only an empty slot whose IsModuleAllowed check
        /// passes qualifies. Example: slots 1 and 2 full, slot 3 empty, slot 1 selected: interframe
        /// gives true if allowed; otherwise false.
        /// </summary>
        private Boolean CanApplySlot
        {
            get
            {
                if (IsDisposing)
                {
                    return false;
                }

                if (_slave.LinkedCopyLinkSlave)
                {
                    return false;
                }

                if (SelectedSlot == null)
                {
                    return false;
                }

                // Early exit for an occupied slot on a slave without interframe, before the module
                // selection is examined.
                if (SelectedSlot.SlotData.ModuleEntry != null && !_slave.IsSupportedByEniSlave(EcEniSlave.EFeature.Eni_Interframe))
                {
                    return false;
                }

                CfgMdpViewModelModuleEntryVm moduleEntryVm = SelectedModule as CfgMdpViewModelModuleEntryVm;
                // A module group, or no tree selection, leaves nothing to apply.
                if (moduleEntryVm == null)
                {
                    return false;
                }
                if (_slave.IsSupportedByEniSlave(EcEniSlave.EFeature.Eni_Interframe))
                {
                    // Checks the gateway's own slot list, not the Slots view models.
                    if (Gateway.Slots.All(s => s.IsModuleAssigned))
                    {
                        return false;
                    }

                    return Gateway.IsModuleAllowed(SelectedSlot.SlotData, moduleEntryVm.ModuleEntryData);
                }
                else
                {
                    return SelectedSlot.SlotData.ModuleEntry == null && Gateway.IsModuleAllowed(SelectedSlot.SlotData, moduleEntryVm.ModuleEntryData);
                }
            }
        }

        private Boolean CanClearSlot
        {
            get
            {
                if (IsDisposing)
                {
                    return false;
                }

                if (_slave.LinkedCopyLinkSlave)
                {
                    return false;
                }

                if (SelectedSlot == null)
                {
                    return false;
                }

                if (SelectedSlot.SlotData == null)
                {
                    return false;
                }

                // Only an occupied slot can be cleared.
                return SelectedSlot.SlotData.IsModuleAssigned;
            }
        }

        private Boolean CanImport
        {
            get
            {
                if (IsDisposing)
                {
                    return false;
                }

                if (_slave.LinkedCopyLinkSlave)
                {
                    return false;
                }

                return true;
            }
        }

        private EcGatewayMdp Gateway
        {
            // Looked up on each access. The "as" cast gives null if the gateway of that type is
            // not an EcGatewayMdp.
            get { return _slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp; }
        }

        //
        // Public methods.
        //

        public CfgMdpViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, EcSlave slave)
        {
            _mainDialogVm = mainDialogVm;
            _deviceVm     = deviceVm;
            _slave        = slave;

            // No Update in the constructor; the first activation performs it.
            _isRefreshPending = true;
        }

        public void ApplySlot()
        {
            // Null guards let the command call this even when CanApplySlot was not re-queried.
            CfgMdpViewModelSlotVm slotVm = SelectedSlot;
            if (slotVm == null)
            {
                return;
            }

            CfgMdpViewModelModuleEntryVm moduleEntryVm = SelectedModule as CfgMdpViewModelModuleEntryVm;
            if (moduleEntryVm == null)
            {
                return;
            }

            ApplySlot(slotVm, moduleEntryVm);
        }

        public void ClearSlot()
        {
            if(SelectedSlot == null)
            {
                return;
            }

            ClearSlot(SelectedSlot);
        }

        public void Import()
        {
            // The import replaces the slot layout, so the user must confirm first; No aborts.
            MessageBoxResult result = ServiceLocator.Resolve<IDialogService>().ShowMessageBox(
                _mainDialogVm,
                LangMan[202301].Text,
                EcDefaultSettings.ProductName,
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (MessageBoxResult.No == result)
            {
                return;
            }

            // A failed or cancelled scan leaves the GUI untouched.
            if (!_deviceVm.PdoOrMdpScan(_slave, DeviceViewModel.EScanType.EMdpScan, null))
            {
                return;
            }

            _mainDialogVm.ForceGuiRefresh();
        }

        public override void OnActivation()
        {
            base.OnActivation();
            // The flag is cleared before Update, so one deferred refresh runs per pending
            // notification batch.
            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                Update();
            }
        }

        public override void OnRefresh()
        {
            Update();
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, String msg)
        {
            if (code == NotificationCode.EOnMdpTabChanged || code == NotificationCode.EOnMdpTabChanged)
            {
                // Rebuild now only if the user can see this view; otherwise defer to OnActivation.
                if (_mainDialogVm != null && _mainDialogVm.IsActiveView(this))
                {
                    Update();
                }
                else
                {
                    _isRefreshPending = true;
                }
            }
        }

        public void ApplySlot(CfgMdpViewModelSlotVm slotVm, CfgMdpViewModelModuleEntryVm moduleEntryVm)
        {
            // Assigns via the gateway; the slot view models are rebuilt later through the refresh
            // path, not here.
            Gateway.ApplySlot(slotVm.SlotData, moduleEntryVm.ModuleEntryData, false);

            // With interframe, the selection moves to the next slot when that one is empty, so
            // repeated applies fill consecutive slots. Example: apply to the slot at index 2; if
            // index 3 is empty it becomes SelectedSlot, if occupied the selection stays. The loop
            // stops at Count - 2, so the last slot never advances.
            if (_slave.IsSupportedByEniSlave(EcEniSlave.EFeature.Eni_Interframe))
            {
                for (Int32 i = 0; i < Slots.Count - 1; ++i)
                {
                    // Matches by slot number; SlotData references the live gateway slot, so index
                    // i+1 reflects current occupancy.
                    if (Slots[i].SlotData.Nr == slotVm.SlotData.Nr)
                    {
                        if (Slots[i + 1].SlotData.ModuleEntry != null)
                        {
                            break;
                        }

                        SelectedSlot = Slots[i + 1];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The shift prompt appears only with interframe support, the MoveSubsequentModules setting
        /// and an occupied next slot. Yes shifts later modules, No clears only this slot and Cancel
        /// aborts without clearing. Clearing the last slot never prompts because the loop ends
        /// before it.
        /// </summary>
        public void ClearSlot(CfgMdpViewModelSlotVm slotVm)
        {
            bool shiftSubsequentModules = false;

            if (_slave.IsSupportedByEniSlave(EcEniSlave.EFeature.Eni_Interframe))
            {
                if (ViewModelSettings.MoveSubsequentModules)
                {
                    for (Int32 i = 0; i < Slots.Count - 1; ++i)
                    {
                        // Matched by view model reference, so slotVm must come from the current
                        // Slots collection.
                        if (Slots[i] == slotVm)
                        {
                            if (Slots[i + 1].SlotData.ModuleEntry != null)
                            {
                                MessageBoxResult result = ServiceLocator.Resolve<IDialogService>().ShowMessageBox(
                                    _mainDialogVm,
                                    LangMan[2804].Text,
                                    EcDefaultSettings.ProductName,
                                    MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                                if (result == MessageBoxResult.Yes)
                                {
                                    shiftSubsequentModules = true;
                                }
                                else if (result == MessageBoxResult.Cancel)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            Gateway.ClearSlot(slotVm.SlotData, shiftSubsequentModules);
        }

        /// <summary>
        /// Returns the index of the last occupied slot in Slots, or -1 when none are occupied or
        /// the list is empty. Example: [full, empty, full, empty] gives 2.
        /// </summary>
        public Int32 GetLastUsedSlotIdx()
        {
            Int32 index = 0;
            Int32 lastUsedSlotIdx = -1;
            foreach (CfgMdpViewModelSlotVm slotVm in Slots)
            {
                if (slotVm.SlotData.ModuleEntry != null)
                {
                    lastUsedSlotIdx = index;
                }
                ++index;
            }
            return lastUsedSlotIdx;
        }

        public static BitmapImage LoadSlotImage(EcGatewayMdp.Slot slot)
        {
            // An assigned module entry's image takes precedence over the slot's own image.
            BitmapImage image = slot.ModuleEntry != null ? EcUtility.ArrayToImage(slot.ModuleEntry.ImageData) : EcUtility.ArrayToImage(slot.ImageData);
            if (image != null)
            {
                return image;
            }
            // Used when the chosen image data yields no bitmap.
            return DefaultImg;
        }

        private void Update()
        {
            // Without an MDP gateway the view keeps its previous content.
            EcGatewayMdp gateway = _slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
            if (gateway == null)
            {
                return;
            }

            //
            // Slots.
            //

            CfgMdpViewModelSlotVm oldSelectedSlot = SelectedSlot;
            // A fresh collection replaces Slots in one assignment, so the list raises one Slots
            // change rather than per-item events.
            ObservableCollection<CfgMdpViewModelSlotVm> newSlots = new ObservableCollection<CfgMdpViewModelSlotVm>();
            foreach (EcGatewayMdp.Slot slot in gateway.Slots)
            {
                CfgMdpViewModelSlotVm slotVm = new CfgMdpViewModelSlotVm()
                {
                    Name     = slot.ModuleEntry != null ? String.Format("{0} [{1}] ({2})", ((EcEniGatewayDevice.GatewaySlot)slot).Name, ((EcEniGatewayDevice.GatewayModuleEntry)slot.ModuleEntry).Name, slot.ModuleEntry.Description) : ((EcEniGatewayDevice.GatewaySlot)slot).Name + " [--]",
                    Image    = LoadSlotImage(slot),
                    SlotData = slot
                };
                newSlots.Add(slotVm);

                if (oldSelectedSlot != null)
                {
                    // The selection survives the rebuild by slot number and is rebound to the new
                    // view model for that slot.
                    if (oldSelectedSlot.SlotData.Nr == slot.Nr)
                    {
                        oldSelectedSlot = slotVm;
                    }
                }
            }
            Slots        = newSlots;
            // SelectedSlot is assigned after Slots so the selected item belongs to the bound list;
            // its setter also recolours modules.
            SelectedSlot = oldSelectedSlot;

            //
            // Modules.
            //

            if (Modules == null)
            {
                ObservableCollection<CfgMdpViewModelModuleVm> newModules = new ObservableCollection<CfgMdpViewModelModuleVm>();
                foreach (EcGatewayMdp.Module module in gateway.Modules)
                {
                    CfgMdpViewModelModuleVm moduleVm = new CfgMdpViewModelModuleVm()
                    {
                        Name       = ((EcEniGatewayDevice.GatewayModule)module).Name,
                        IsExpanded = true,
                        Image      = module.ImageData != null ? EcUtility.ArrayToImage(module.ImageData) : DefaultImg,
                        Entries    = new List<CfgMdpViewModelModuleEntryVm>()
                    };

                    foreach (EcEniGatewayDevice.GatewayModuleEntry moduleEntry in ((EcEniGatewayDevice.GatewayModule)module).ModuleEntries)
                    {
                        // Entries that are not MDP module entries are skipped and do not appear in
                        // the tree.
                        EcGatewayMdp.ModuleEntry mdpModuleEntry = moduleEntry as EcGatewayMdp.ModuleEntry;
                        if (mdpModuleEntry != null)
                        {
                            CfgMdpViewModelModuleEntryVm moduleEntryVm = new CfgMdpViewModelModuleEntryVm()
                            {
                                Name             = moduleEntry.Name + "\t(" + mdpModuleEntry.Description + ")",
                                Image            = mdpModuleEntry.ImageData != null ? EcUtility.ArrayToImage(mdpModuleEntry.ImageData) : DefaultImg,
                                ModuleEntryData  = mdpModuleEntry
                            };
                            moduleVm.Entries.Add(moduleEntryVm);
                        }
                    }
                    newModules.Add(moduleVm);
                }
                Modules = newModules;
            }

            // Syncs the checkbox from the gateway.
            DownloadSlotConfiguration = gateway.Settings.DownloadSlotCfg;

            // Colours are refreshed even when the selection did not change, since slot occupancy
            // may have.
            UpdateModuleColor();
        }

        /// <summary>
        /// With interframe, every entry is black. Otherwise an entry is black only if a slot is
        /// selected, that slot is empty and the gateway allows the entry there, mirroring the
        /// non-interframe branch of CanApplySlot; else it is gray.
        /// </summary>
        public void UpdateModuleColor()
        {
            foreach (CfgMdpViewModelModuleVm moduleVm in Modules)
            {
                foreach (CfgMdpViewModelModuleEntryVm moduleEntryVm in moduleVm.Entries)
                {
                    if(_slave.IsSupportedByEniSlave(EcEniSlave.EFeature.Eni_Interframe))
                    {
                        moduleEntryVm.TextColor = new SolidColorBrush(Colors.Black);
                    }
                    else
                    {
                        if (SelectedSlot == null || SelectedSlot.SlotData.ModuleEntry != null || !Gateway.IsModuleAllowed(SelectedSlot.SlotData, moduleEntryVm.ModuleEntryData))
                        {
                            moduleEntryVm.TextColor = new SolidColorBrush(Colors.Gray);
                        }
                        else
                        {
                            moduleEntryVm.TextColor = new SolidColorBrush(Colors.Black);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shared display data for slots, modules and entries. Only TextColor raises change
    /// notifications; the other properties are set once when Update creates the object.
    /// </summary>
    public class CfgMdpViewModelBaseVm : ViewModelBase
    {
        public BitmapImage Image { get; set; }
        public String Name { get; set; }
        public Boolean IsExpanded { get; set; }

        /// <summary>
        /// Defaults to black so entries read as available until UpdateModuleColor runs.
        /// </summary>
        private Brush _textColor = new SolidColorBrush(Colors.Black);
        public Brush TextColor
        {
            get { return _textColor; }
            set
            {
                if (_textColor != value)
                {
                    _textColor = value;
                    OnPropertyChanged("TextColor");
                }
            }
        }
    }

    public class CfgMdpViewModelSlotVm : CfgMdpViewModelBaseVm
    {
        /// <summary>
        /// The live gateway slot; its Nr keys selection restore in Update and the next-slot search
        /// in ApplySlot.
        /// </summary>
        public EcGatewayMdp.Slot SlotData { get; set; }
    }

    public class CfgMdpViewModelModuleVm : CfgMdpViewModelBaseVm
    {
        /// <summary>
        /// Child entries shown under the module in the tree; filled once when Update builds the
        /// module tree.
        /// </summary>
        public List<CfgMdpViewModelModuleEntryVm> Entries { get; set; }
    }

    public class CfgMdpViewModelModuleEntryVm : CfgMdpViewModelBaseVm
    {
        /// <summary>
        /// The gateway entry passed to ApplySlot and to IsModuleAllowed.
        /// </summary>
        public EcGatewayMdp.ModuleEntry ModuleEntryData { get; set; }
    }
}
