/*
 * Edits which gateway module entry is assigned to each slot of one slave's gateway. Update reads
 * the gateway's slot and module data and builds two lists: a flat list of slots and a two-level
 * tree of modules, each with its entries. Update runs on the first activation, on OnRefresh, and
 * on MDP-tab or append-gateway notifications. A notification that arrives while the view is not
 * active sets a pending flag, and the update runs on the next activation. Apply and clear write
 * only to the gateway; the shown slot VMs change only when Update next rebuilds them.
 */
using SeldaLor;
using EcViewModel.TreeVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace EcViewModel.ItemVM
{
    public class CfgXmlSlotModSlaveViewModel : ViewModelBase
    {
        private readonly MainDialogViewModel _mainDialogVm;
        private readonly DeviceViewModel _deviceVm;
        private readonly EcSlave _slave;
        private ObservableCollection<CfgXmlSlotModSlaveViewModelSlotVm> _slots;
        private CfgXmlSlotModSlaveViewModelSlotVm _selectedSlot;
        private ObservableCollection<CfgXmlSlotModSlaveViewModelModuleVm> _modules;
        private object _selectedModule;
        /// <summary>
        /// Starts true so the first OnActivation calls Update, and is set again when a notification
        /// arrives while this view is not active.
        /// </summary>
        private bool _isRefreshPending;
        private RelayCommand _applySlotCommand;
        private RelayCommand _clearSlotCommand;
        private RelayCommand _scanModulesCommand;

        /// <summary>
        /// DefaultImg marks module and entry nodes; ConnectedImg and DisconnectedImg mark slots
        /// with and without an assigned entry.
        /// </summary>
        protected static BitmapImage DefaultImg = ViewModelSettings.ConfigDeviceIcon;
        public static BitmapImage ConnectedImg = EcViewResources.EcIconManager.Instance["connect.png"];
        public static BitmapImage DisconnectedImg = EcViewResources.EcIconManager.Instance["disconnect.png"];

        public CfgXmlSlotModSlaveViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, EcSlave slave)
        {
            ListSelectionHelper = new ListSelectionHelper { SupportUpdateListSelection = true };
            _mainDialogVm = mainDialogVm;
            _deviceVm = deviceVm;
            _slave = slave;
            _isRefreshPending = true;
        }

        public ICommand ApplySlotCommand
        {
            get
            {
                // Created lazily; while disposing no command is built and the getter returns null.
                if (_applySlotCommand == null && !IsDisposing)
                {
                    _applySlotCommand = new RelayCommand(param => ApplySlot(), param => CanApplySlot);
                }
                return _applySlotCommand;
            }
        }

        public ICommand ClearSlotCommand
        {
            get
            {
                if (_clearSlotCommand == null && !IsDisposing)
                {
                    _clearSlotCommand = new RelayCommand(param => ClearSlot(), param => CanClearSlot);
                }
                return _clearSlotCommand;
            }
        }

        public ICommand ScanModulesCommand
        {
            get
            {
                // Unlike the apply and clear commands, this one is created even while disposing.
                return _scanModulesCommand ?? (_scanModulesCommand = new RelayCommand(param => ScanModules(), param => CanScanModules));
            }
        }

        public ObservableCollection<CfgXmlSlotModSlaveViewModelSlotVm> Slots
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

        public CfgXmlSlotModSlaveViewModelSlotVm SelectedSlot
        {
            get { return _selectedSlot; }
            set
            {
                if (_selectedSlot != value)
                {
                    _selectedSlot = value;
                    OnPropertyChanged("SelectedSlot");
                }
            }
        }

        public ObservableCollection<CfgXmlSlotModSlaveViewModelModuleVm> Modules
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

        /// <summary>
        /// Typed as object because the tree can select either a module node or an entry node, and
        /// only entry nodes can be applied.
        /// </summary>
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

        /// <summary>
        /// Apply needs a selected slot with no assigned entry and a selected entry node; a selected
        /// module node alone disables it.
        /// </summary>
        private bool CanApplySlot
        {
            get
            {
                if (IsDisposing)
                    return false;
                if (SelectedSlot == null)
                    return false;
                if (SelectedSlot.AssignedModuleEntry != null)
                    return false;
                return SelectedModule is CfgXmlSlotModSlaveViewModelModuleEntryVm;
            }
        }

        /// <summary>
        /// Clear is enabled only for a selected slot that already holds an entry.
        /// </summary>
        private bool CanClearSlot
        {
            get { return !IsDisposing && SelectedSlot != null && SelectedSlot.AssignedModuleEntry != null; }
        }

        /// <summary>
        /// Same test as CanScanModules: the gateway supports SlotModuleScan and offers a
        /// ScanModules action.
        /// </summary>
        public bool ShowScanModules
        {
            get { return GetScanModulesAction() != null; }
        }

        public string ScanModulesText
        {
            get
            {
                var action = GetScanModulesAction();
                if (action == null)
                    return "";
                // The localized text at entry 3904 is used as a format string with the action's
                // "Name" value as {0}.
                return string.Format(LangMan[3904].Text, action.AddInfo["Name"]);
            }
        }

        public bool CanScanModules
        {
            get { return GetScanModulesAction() != null; }
        }

        public ListSelectionHelper ListSelectionHelper { get; private set; }

        public void ApplySlot()
        {
            var slotVm = SelectedSlot;
            if (slotVm == null)
                return;
            var moduleEntryVm = SelectedModule as CfgXmlSlotModSlaveViewModelModuleEntryVm;
            if (moduleEntryVm == null)
                return;
            ApplySlot(slotVm, moduleEntryVm);
        }

        public void ClearSlot()
        {
            if (SelectedSlot == null)
                return;
            ClearSlot(SelectedSlot);
        }

        public void ScanModules()
        {
            var action = GetScanModulesAction();
            if (action == null)
                return;
            // On a false return the GUI refresh is skipped.
            if (!_deviceVm.PdoOrMdpScan(_slave, DeviceViewModel.EScanType.EScanGatewayModules, action))
                return;
            _mainDialogVm.ForceGuiRefresh();
        }

        public override void OnActivation()
        {
            base.OnActivation();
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

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // Other notification codes are ignored.
            if (code == NotificationCode.EOnMdpTabChanged || code == NotificationCode.EOnAppendGatewayDevice)
            {
                if (_mainDialogVm != null && _mainDialogVm.IsActiveView(this))
                {
                    Update();
                    return;
                }
                _isRefreshPending = true;
            }
        }

        public void ApplySlot(CfgXmlSlotModSlaveViewModelSlotVm slotVm, CfgXmlSlotModSlaveViewModelModuleEntryVm moduleEntryVm)
        {
            // The slot VMs still hold the state from the last Update, so the loop below sees the
            // slots as they were before this assignment.
            _slave.Gateway.ApplySlot(slotVm.Slot, moduleEntryVm.ModuleEntryData, false);
            // Starting at the selected slot, this finds the first slot with no assigned entry and
            // selects the slot after it. With four slots and slot 1 empty and selected, the first
            // pass selects slot 2. When the selected slot is the last one, the loop does not run
            // and the selection stays.
            for (int index = Slots.IndexOf(SelectedSlot); index < Slots.Count - 1; index++)
            {
                if (Slots[index].AssignedModuleEntry == null)
                {
                    SelectedSlot = Slots[index + 1];
                    return;
                }
            }
        }

        public void ClearSlot(CfgXmlSlotModSlaveViewModelSlotVm slotVm)
        {
            _slave.Gateway.ClearSlot(slotVm.Slot, false);
        }

        private EcEniEngine.EcEniGatewayDevice.OdAction GetScanModulesAction()
        {
            var gateway = _slave.Gateway;
            // Returns null when the slave has no gateway or the gateway lacks slot-module
            // scanning; otherwise the first action named ScanModules, or null.
            if (gateway == null || !gateway.GatewayIsSupported(EcEniEngine.EcEniGatewayDevice.EGatewayFeature.SlotModuleScan))
                return null;
            return gateway.GetOdActions().FirstOrDefault(a => a.Name == EcEniEngine.EcEniGatewayDevice.EGatewayAction.ScanModules);
        }

        private void Update()
        {
            var data = _slave.Gateway.ReadSlotModuleData();
            // With no data, the current lists and selections stay unchanged.
            if (data == null)
                return;

            var slots = new ObservableCollection<CfgXmlSlotModSlaveViewModelSlotVm>();
            for (int i = 0; i < data.Slots.Count; i++)
            {
                var slot = data.Slots[i];
                // A slot missing from Pairs has no assigned entry.
                var entry = data.Pairs.ContainsKey(slot) ? data.Pairs[slot] : null;
                // With slot "S1" and entry "E2" the name is "S1 [E2]"; an empty slot "S1" becomes
                // "S1 [--]".
                slots.Add(new CfgXmlSlotModSlaveViewModelSlotVm
                {
                    Slot = slot,
                    Name = entry != null ? string.Format("{0} [{1}]", slot.Name, entry.Name) : slot.Name + " [--]",
                    Image = entry != null ? ConnectedImg : DisconnectedImg,
                    AssignedModuleEntry = entry
                });
            }

            // Slot items are keyed by slot index through ToListSelectionItem. Slots and
            // SelectedSlot are replaced only when the helper's Update returns true, and then the
            // selection is taken from the helper.
            if (ListSelectionHelper.Update(Slots, slots, SelectedSlot))
            {
                Slots = slots;
                SelectedSlot = ListSelectionHelper.SelectedItem as CfgXmlSlotModSlaveViewModelSlotVm;
            }

            // The module list is rebuilt only when the names of the available module entries
            // change, so an unchanged list keeps its tree state and selection.
            if (Modules == null || !Modules.SelectMany(m => m.Entries).Select(e => e.Name).SequenceEqual(data.Modules.SelectMany(m => m.ModuleEntries).Select(e => e.Name)))
            {
                // Each module node starts expanded and uses the default image, with one child per
                // module entry in the gateway's order.
                var modules = new ObservableCollection<CfgXmlSlotModSlaveViewModelModuleVm>();
                foreach (var module in data.Modules)
                {
                    var moduleVm = new CfgXmlSlotModSlaveViewModelModuleVm
                    {
                        Name = module.Name,
                        IsExpanded = true,
                        Image = DefaultImg,
                        Entries = new List<CfgXmlSlotModSlaveViewModelModuleEntryVm>()
                    };
                    foreach (var moduleEntry in module.ModuleEntries)
                    {
                        moduleVm.Entries.Add(new CfgXmlSlotModSlaveViewModelModuleEntryVm
                        {
                            Name = moduleEntry.Name,
                            Image = DefaultImg,
                            ModuleEntryData = moduleEntry
                        });
                    }
                    modules.Add(moduleVm);
                }
                Modules = modules;
            }
        }
    }
}
