/*
 * Builds and edits the list of process data objects (PDOs) shown for one EtherCAT slave, or for
 * one gateway slot when a gateway slave is given. CfgPdoViewModel rebuilds a tree of
 * CfgPdoViewModelPdoVm rows, each holding CfgPdoViewModelPdoEntryVm children, from the slave's PDO
 * data. It sends adds, edits, deletes, moves, imports and assignment changes back to
 * _slave.PdosData. Device notifications trigger a rebuild at once while the view is active, and
 * are otherwise deferred through _isRefreshPending to the next activation. Each mutating action
 * sets SelectionHelperPdos.LastAction before it changes data, which lets the later rebuild restore
 * a sensible selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using EcViewModel.TreeVM;
using EcViewModel.DialogsVM;
using EcViewModel.DialogService;
using SeldaLor;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Tab view model holding the PDO tree and its commands; Pdos stays null until the first
    /// Update, which the constructor defers to activation.
    /// </summary>
    public class CfgPdoViewModel : ViewModelBase
    {
        private readonly MainDialogViewModel _mainDialogVm;

        private readonly DeviceViewModel _deviceVm;

        private readonly EcSlave _slave;

        /// <summary>
        /// When non-null, UpdatePdoList reads PDOs from the slave's gateway for this slot entry
        /// instead of _slave.PdosData.Pdos.
        /// </summary>
        private readonly GatewaySlaveViewModel _gatewaySlave;

        /// <summary>
        /// True while a rebuild is owed but has not run. It is set at construction and by
        /// notifications received while the view is inactive, and cleared in OnActivation just
        /// before Update runs.
        /// </summary>
        private bool _isRefreshPending;

        private ObservableCollection<CfgPdoViewModelPdoVm> _pdos;

        private object _selectedItem;

        /// <summary>
        /// Multi-selection from the tree. Its count decides between the single-item path
        /// (SelectedPdo) and the multi-item path (SelectedPdos).
        /// </summary>
        private List<object> _selectedItems;

        /// <summary>
        /// Single backing flag for both ExpandAllItems and CollapseAllItems, which are its two
        /// inverted views.
        /// </summary>
        private bool _expandAllItems;

        private ICommand _addCommand;

        private ICommand _editCommand;

        private ICommand _deleteCommand;

        private ICommand _moveUpCommand;

        private ICommand _moveDownCommand;

        private ICommand _importCommand;

        private RelayCommand _expandAllCommand;

        private RelayCommand _collapseAllCommand;

        private RelayCommand _selectAllInputsCommand;

        private RelayCommand _unselectAllInputsCommand;

        public ICommand AddCommand
        {
            get
            {
                // Each command is created on first access and reused; its can-execute predicate
                // re-reads CanAdd each time it is queried, so availability follows the current
                // slave state.
                if (_addCommand == null) _addCommand = new RelayCommand(param => Add(), param => CanAdd);
                return _addCommand;
            }
        }

        public ICommand EditCommand
        {
            get
            {
                if (_editCommand == null) _editCommand = new RelayCommand(param => Edit(), param => CanEdit);
                return _editCommand;
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null) _deleteCommand = new RelayCommand(param => Delete(), param => CanDelete);
                return _deleteCommand;
            }
        }

        public ICommand MoveUpCommand
        {
            get
            {
                if (_moveUpCommand == null) _moveUpCommand = new RelayCommand(param => MoveUp(), param => CanMoveUp);
                return _moveUpCommand;
            }
        }

        public ICommand MoveDownCommand
        {
            get
            {
                if (_moveDownCommand == null) _moveDownCommand = new RelayCommand(param => MoveDown(), param => CanMoveDown);
                return _moveDownCommand;
            }
        }

        public ICommand ImportCommand
        {
            get
            {
                if (_importCommand == null) _importCommand = new RelayCommand(param => Import(), param => CanImport);
                return _importCommand;
            }
        }

        public ICommand ExpandAllCommand
        {
            get
            {
                if (_expandAllCommand == null) _expandAllCommand = new RelayCommand(param => ExpandAll(), param => true);
                return _expandAllCommand;
            }
        }

        public ICommand CollapseAllCommand
        {
            get
            {
                if (_collapseAllCommand == null) _collapseAllCommand = new RelayCommand(param => CollapseAll(), param => true);
                return _collapseAllCommand;
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                // Select all and unselect all are offered only when PDOs are not fixed by a
                // gateway and the slave is not a linked copy, the same conditions every row's
                // IsAssignmentAllowed also checks.
                if (_selectAllInputsCommand == null) _selectAllInputsCommand = new RelayCommand(param => SelectAll(Pdos), param => !HasFixedPdos && !LinkedCopyLinkSlave);
                return _selectAllInputsCommand;
                
            }
        }

        public ICommand UnselectAllCommand
        {
            get
            {
                if (_unselectAllInputsCommand == null) _unselectAllInputsCommand = new RelayCommand(param => UnselectAll(Pdos), param => !HasFixedPdos && !LinkedCopyLinkSlave);
                return _unselectAllInputsCommand;
            }
        }

        /// <summary>
        /// Compares an old and a new PDO list during Update and picks the row to select, guided by
        /// LastAction.
        /// </summary>
        public TreeSelectionHelper SelectionHelperPdos { get; private set; }

        public ObservableCollection<CfgPdoViewModelPdoVm> Pdos
        {
            get { return _pdos; }
            set
            {
                if (_pdos != value)
                {
                    _pdos = value;
                    OnPropertyChanged("Pdos");
                }
            }
        }

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        public List<object> SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                if(_selectedItems != value)
                {
                    _selectedItems = value;
                    OnPropertyChanged("SelectedItems");
                }
            }
        }

        /// <summary>
        /// Resolves one PDO from a single selection, returning null when more than one item is
        /// selected. A selected entry row resolves to its parent, so with one entry under PDO
        /// 0x1A00 selected this returns the 0x1A00 row.
        /// </summary>
        public CfgPdoViewModelPdoVm SelectedPdo
        {
            get
            {
                var selectedItems = SelectedItems;
                if (selectedItems == null || selectedItems.Count > 1) return null;
                var selectedItem = SelectedItem;
                if (selectedItem == null) return null;

                var vmPdo = selectedItem as CfgPdoViewModelPdoVm;
                if (vmPdo != null) return vmPdo;

                var vmPdoEntry = selectedItem as CfgPdoViewModelPdoEntryVm;
                if (vmPdoEntry != null) return vmPdoEntry.Parent;

                return null;
            }
            set
            {
                SelectedItem = value;
            }
        }

        /// <summary>
        /// Non-null only for a multi-selection. It keeps PDO rows only, dropping entry rows and
        /// mandatory PDOs, and returns null if nothing remains; for example, two selected entries
        /// give null.
        /// </summary>
        public List<CfgPdoViewModelPdoVm> SelectedPdos
        {
            get
            {
                var selectedItems = SelectedItems;
                if (selectedItems == null || selectedItems.Count <= 1) return null;

                var db = selectedItems.OfType<CfgPdoViewModelPdoVm>().Where(pdo => pdo.Pdo.Mandatory != true).ToList();
                if (db.Count <= 0) return null;

                return db;
            }
        }

        public bool IsExpertModeOn
        {
            get { return _mainDialogVm.IsExpertModeOn; }
        }

        /// <summary>
        /// Reads false when there is no CoE data or the setting is unset. The setter writes the
        /// whole settings object back through CoeData.Write and rebuilds the list before raising
        /// the change.
        /// </summary>
        public bool PdoConfig
        {
            get
            {
                if (_slave.CoeData == null) return false;
                if (!_slave.CoeData.Settings.PdoConfig.HasValue) return false;
                if (!_slave.CoeData.Settings.PdoConfig.Value) return false;
                return true;
            }
            set
            {
                if (_slave.CoeData.Settings.PdoConfig != value)
                {
                    _slave.CoeData.Settings.PdoConfig = value;
                    _slave.CoeData.Write(_slave.CoeData.Settings);
                    Update();
                    OnPropertyChanged("PdoConfig");
                }
            }
        }

        /// <summary>
        /// The PDO-config switch can be edited only on non-SCI slaves whose CoE settings carry a
        /// value for it.
        /// </summary>
        public bool PdoConfigEnabled
        {
            get
            {
                if (_slave.IsSci) return false;
                if (!_slave.CoeData.Settings.PdoConfig.HasValue) return false;
                return true;
            }
        }

        /// <summary>
        /// The checks run in order: a missing or SCI slave always blocks. Admin mode then allows
        /// adding regardless of fixed PDOs, linked copies, imported safety slaves or the PDO-config
        /// setting.
        /// </summary>
        public bool CanAdd
        {
            get
            {
                if (_slave == null) return false;
                if (_slave.IsSci) return false;
                if (_mainDialogVm.EnableAdminMode) return true;
                if (HasFixedPdos) return false;
                if (_slave.LinkedCopyLinkSlave) return false;
                if (_slave.IsImportedSafetySlave) return false;
                if (!_slave.CoeData.Settings.PdoConfig.HasValue) return false;
                if (!_slave.CoeData.Settings.PdoConfig.Value) return false;
                return true;
            }
        }

        /// <summary>
        /// Needs exactly one resolvable PDO. Unlike CanAdd, it ignores the linked-copy state and
        /// the PDO-config setting, and admin mode bypasses only the fixed-PDO and imported-safety
        /// checks.
        /// </summary>
        private bool CanEdit
        {
            get
            {
                if (_slave == null) return false;
                if (_slave.IsSci) return false;
                if (SelectedPdo == null) return false;

                if (_mainDialogVm.EnableAdminMode) return true;

                if (HasFixedPdos) return false;
                
                if (_slave.IsImportedSafetySlave) return false;
                
                return true;
            }
        }

        /// <summary>
        /// After the shared gate checks, a usable multi-selection always allows deletion, because
        /// SelectedPdos has already dropped mandatory PDOs. A single PDO is blocked when it was
        /// MDP-generated or is mandatory.
        /// </summary>
        private bool CanDelete
        {
            get
            {
                if (_slave == null) return false;
                if (_slave.IsSci) return false;

                if (_mainDialogVm.EnableAdminMode) return true;

                if (HasFixedPdos) return false;

                if (_slave.LinkedCopyLinkSlave) return false;

                if (_slave.IsImportedSafetySlave) return false;

                if (!_slave.CoeData.Settings.PdoConfig.HasValue) return false;
                if (!_slave.CoeData.Settings.PdoConfig.Value) return false;

                if(SelectedPdos != null)
                {
                    return true;
                }

                if (SelectedPdo == null) return false;
                if (SelectedPdo.Pdo.MdpGenerated) return false;
                return (SelectedPdo.Pdo.Mandatory != true);
            }
        }

        /// <summary>
        /// Moving needs edit rights, no linked copy and a single PDO; the final decision for a step
        /// of -1 (up) is left to PdosData.CanMovePdo.
        /// </summary>
        private bool CanMoveUp
        {
            get
            {
                if (!CanEdit) return false;
                if (LinkedCopyLinkSlave) return false;
                if (SelectedPdo == null) return false;
                return _slave.PdosData.CanMovePdo(SelectedPdo.Pdo, -1);
            }
        }

        private bool CanMoveDown
        {
            get
            {
                if (!CanEdit) return false;
                if (LinkedCopyLinkSlave) return false;
                if (SelectedPdo == null) return false;
                return _slave.PdosData.CanMovePdo(SelectedPdo.Pdo, 1);
            }
        }

        /// <summary>
        /// Fixed PDOs and SCI slaves block import even in admin mode. Admin mode bypasses the
        /// imported-safety, linked-copy and No_Scan feature checks.
        /// </summary>
        private bool CanImport
        {
            get
            {
                if (HasFixedPdos) return false;
                if (_slave.IsSci) return false;
                if (_mainDialogVm.EnableAdminMode) return true;
                if (_slave == null) return false;
                if (_slave.IsImportedSafetySlave) return false;
                if (_slave.LinkedCopyLinkSlave) return false;
                if (_slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.No_Scan)) return false;
                return true;
            }
        }

        /// <summary>
        /// True only when the slave sits behind a gateway that reports the Supports_FixedPdos
        /// feature.
        /// </summary>
        public bool HasFixedPdos
        {
            get
            {
                if (_slave == null) return false;
                if (_slave.Gateway == null) return false;
                if (_slave.Gateway.GatewayIsSupported(EcEniEngine.EcEniGatewayDevice.EGatewayFeature.Supports_FixedPdos)) return true;
                return false;
            }
        }

        public bool LinkedCopyLinkSlave
        {
            get
            {
                if (_slave == null) return false;
                return _slave.LinkedCopyLinkSlave;
            }
        }

        /// <summary>
        /// Setting either property raises change notifications for both names, so bindings to the
        /// inverted view stay in step.
        /// </summary>
        public bool ExpandAllItems
        {
            get { return _expandAllItems;}
            set
            {
                _expandAllItems = value;
                OnPropertyChanged("ExpandAllItems");
                OnPropertyChanged("CollapseAllItems");
            }
        }
        
        public bool CollapseAllItems 
        { 
            get{return !_expandAllItems;} 
            set
            {
                _expandAllItems = !value;
                OnPropertyChanged("CollapseAllItems");
                OnPropertyChanged("ExpandAllItems");
            }    
        }

        /// <summary>
        /// Only stores dependencies and marks a refresh as pending, so the PDO list is built on
        /// first activation rather than here.
        /// </summary>
        public CfgPdoViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, EcSlave slave, GatewaySlaveViewModel gatewaySlave = null)
        {
            SelectionHelperPdos = new TreeSelectionHelper() { SupportUpdateListSelection = true };
            SelectedItems = new List<object>();

            _mainDialogVm = mainDialogVm;
            _deviceVm = deviceVm;
            _slave = slave;
            _gatewaySlave = gatewaySlave;

            _isRefreshPending = true;
        }

        /// <summary>
        /// Runs the deferred rebuild once, clearing the flag first so that a notification arriving
        /// during Update can mark a new pending refresh.
        /// </summary>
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

        /// <summary>
        /// Asks for confirmation first. A single PDO is deleted directly. Several PDOs are deleted
        /// with the second argument true, stopping at the first failed deletion, and then one
        /// UpdateDependencies call runs; that call is skipped when the loop stops early.
        /// </summary>
        private void Delete()
        {
            if (SelectedPdo == null && SelectedPdos == null) return;
            if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_deviceVm.MainDialogVm, LangMan[2910].Text, EcDefaultSettings.ProductName,
                System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation) != System.Windows.MessageBoxResult.Yes)
                return;

            // Set before deleting so the rebuild triggered by the deletion picks a neighbouring
            // row instead of keeping the removed one.
            SelectionHelperPdos.LastAction = ListSelectionHelper.ELastAction.EDeletedItem;

            if (SelectedPdo != null)
            {
                _slave.PdosData.Delete(GetValidPdoObject(SelectedPdo.Pdo));
                return;
            }

            if(SelectedPdos != null)
            {
                foreach (var pdo in SelectedPdos)
                {
                    if (!_slave.PdosData.Delete(GetValidPdoObject(pdo.Pdo),true))
                        return;
                }

                _slave.Device.UpdateDependencies(false);
            }
        }

        /// <summary>
        /// A new, empty PDO goes through the same dialog with editMode false, which routes the
        /// result to PdosData.Add.
        /// </summary>
        private void Add()
        {
            EcSlaveCfgPdo.Pdo pdo = new EcSlaveCfgPdo.Pdo();
            CallEditPdoDialog(pdo, false);
        }

        private void Edit()
        {
            if (SelectedPdo == null) return;
            CallEditPdoDialog(GetValidPdoObject(SelectedPdo.Pdo), true);
        }

        /// <summary>
        /// Marks the change as a move, shifts the PDO one place up via a delta of -1, then assigns
        /// SelectedPdo to SelectedItem; when an entry row was selected, this puts the selection on
        /// its parent PDO row.
        /// </summary>
        private void MoveUp()
        {
            if (SelectedPdo == null) return;

            SelectionHelperPdos.LastAction = ListSelectionHelper.ELastAction.EMovedItem;

            _slave.PdosData.MovePdo(GetValidPdoObject(SelectedPdo.Pdo), -1);
            SelectedItem = SelectedPdo;
        }

        private void MoveDown()
        {
            if (SelectedPdo == null) return;

            SelectionHelperPdos.LastAction = ListSelectionHelper.ELastAction.EMovedItem;

            _slave.PdosData.MovePdo(GetValidPdoObject(SelectedPdo.Pdo), 1);
            SelectedItem = SelectedPdo;
        }

        /// <summary>
        /// Only an explicit No cancels; any other dialog result continues to the PDO scan. The GUI
        /// is force-refreshed only when the scan reports success.
        /// </summary>
        private void Import()
        {
            var ret = ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_mainDialogVm, LangMan[202201].Text, EcDefaultSettings.ProductName, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation);
            if (System.Windows.MessageBoxResult.No == ret) return;

            if (!_deviceVm.PdoOrMdpScan(_slave, DeviceViewModel.EScanType.EPdoScan)) return;
            _mainDialogVm.ForceGuiRefresh();
        }

        /// <summary>
        /// Only PDO-tab and PDO-edit notifications matter. They rebuild now if this view is the
        /// active one, and otherwise set _isRefreshPending for OnActivation.
        /// </summary>
        public override void OnGenericDeviceNotification(SeldaLor.NotificationCode code, object data, string msg)
        {
            if (code == NotificationCode.EOnPdoTabChanged || code == NotificationCode.EOnEditPdo)
            {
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

        /// <summary>
        /// Builds a fresh row list and lets SelectionHelperPdos decide whether to replace Pdos.
        /// When it replaces the list, the helper's chosen item becomes SelectedItem. If no
        /// replacement happened but the selection was lost along the way, the earlier selection is
        /// put back. SelectedItem must be null or a TreeSelectionHelper.IItem because of the cast.
        /// </summary>
        public void Update()
        {
            var prevSelectedItem = SelectedItem;
            var selectedItemChanged = false;

            var newPdos = UpdatePdoList();

            if (SelectionHelperPdos.Update(Pdos, newPdos, (TreeSelectionHelper.IItem)SelectedItem))
            {
                Pdos = newPdos;
                SelectedItem = SelectionHelperPdos.SelectedItem;
                selectedItemChanged = true;
            }

            if (!selectedItemChanged && SelectedItem == null && SelectedItem == null && prevSelectedItem != null)
            {
                SelectedItem = prevSelectedItem;
            }
        }

        /// <summary>
        /// Creates view-model rows for every PDO and entry of the current source, leaving existing
        /// rows untouched so that Update can compare old and new lists.
        /// </summary>
        public ObservableCollection<CfgPdoViewModelPdoVm> UpdatePdoList()
        {
            var availablePdos = _slave.PdosData.Pdos;
            if (_gatewaySlave != null)
            {
                availablePdos = _slave.Gateway.GetPdosOfSlotModuleEntry(_gatewaySlave.GatewaySlave);
            }

            ObservableCollection<CfgPdoViewModelPdoVm> newPdos = new ObservableCollection<CfgPdoViewModelPdoVm>();

            foreach (var slavePdo in availablePdos)
            {
                // Parent is set before IsSelected in this initializer, which matters because the
                // IsSelected setter calls Parent.ChangePdoSelection. For an assigned PDO (Sm not
                // null), that call finds the state already matching and returns without changing
                // the assignment.
                var vmPdo = new CfgPdoViewModelPdoVm
                {
                    Parent = this,
                    Pdo = slavePdo,
                    Name = slavePdo.Name,
                    HexIndex =  "0x" + slavePdo.Index.ToString("X4"),                 
                    IsSelected = slavePdo.Sm != null,
                    ExcludedBy = GetExcludedByPdo(availablePdos, slavePdo.Index),
                    IsOutput = slavePdo.IsOutput
                };

                // For SoE slaves without the No_Conversion_Of_Hexidecimal_Values feature, the
                // index is split into bit 15 (P or S), bits 12 to 14 and bits 0 to 11. For
                // example, 0x8123 gives "P-0-0291" and 0x1005 gives "S-1-0005".
                if (_slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ESoe) && !_slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.No_Conversion_Of_Hexidecimal_Values))
                {
                    uint pdoType = (slavePdo.Index & 0x8000);
                    uint moduleOffset = (slavePdo.Index & 0x7000) >> 12;
                    uint entryIndex = (slavePdo.Index & 0xFFF);
                    vmPdo.HexIndex = String.Format("{0}-{1}-{2:D4}", pdoType > 0 ? "P" : "S", moduleOffset, entryIndex);
                }

                foreach (var en in  slavePdo.PdoEntries)
                {
                    // An entry without a data type is shown as "---". The index shows the subindex
                    // as two digits, or 00 when it is null, so 0x6000 with subindex 1 gives
                    // "0x6000:01".
                    var vmPdoEntry = new CfgPdoViewModelPdoEntryVm
                    {
                        Parent = vmPdo,
                        PdoEntry = en,
                        Name = (en.Datatype != null ? en.Name : "---"),
                        HexIndex = String.Format("0x{0:X4}:{1:00}", en.Index, (en.Subindex != null ? (int)en.Subindex : 0)),
                        DataType = en.Datatype,
                        BitLen = en.BitLen.ToString(),
                    };

                    // The same P/S split as for PDOs, applied to the entry index.
                    if (_slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.ESoe) && !_slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.No_Conversion_Of_Hexidecimal_Values))
                    {
                        uint pdoType = (en.Index & 0x8000);
                        uint moduleOffset = (en.Index & 0x7000) >> 12;
                        uint entryIndex = (en.Index & 0xFFF);
                        vmPdoEntry.HexIndex = String.Format("{0}-{1}-{2:D4}", pdoType > 0 ? "P" : "S", moduleOffset, entryIndex);
                    }

                    vmPdo.PdoEntires.Add(vmPdoEntry);
                }

                newPdos.Add(vmPdo);
            }

            return newPdos;
        }

        /// <summary>
        /// Returns the index of the first other PDO that is assigned to a sync manager and lists
        /// this index among its exclusions, or null. A non-null result disables assignment of the
        /// row through IsAssignmentAllowed.
        /// </summary>
        private uint? GetExcludedByPdo(IEnumerable<EcSlaveCfgPdo.Pdo> pdos, uint index)
        {
            foreach (var pdo in pdos)
            {
                if (pdo.Index != index && pdo.Sm != null &&
                    (from excluded in pdo.Excluded where excluded == index select excluded).Any())
                {
                    return pdo.Index;
                }
            }

            return null;
        }

        /// <summary>
        /// Rows can hold PDO objects that are not in _slave.PdosData.Pdos, for example those from
        /// the gateway source. This maps them first by reference and then by index and direction to
        /// the instance PdosData works on, and falls back to the argument itself.
        /// </summary>
        private EcSlaveCfgPdo.Pdo GetValidPdoObject(EcSlaveCfgPdo.Pdo pdo)
        {
            if (_slave == null) return pdo;
            if (_slave.PdosData.Pdos.Contains(pdo)) return pdo;

            var valid = _slave.PdosData.Pdos.FirstOrDefault((p) => { return (p.Index == pdo.Index && p.IsOutput == pdo.IsOutput); });
            if (valid != null) return valid;

            return pdo;
        }

        /// <summary>
        /// Records an update as LastAction only if no other action was recorded. It returns true
        /// without any change when the requested state already matches the sync-manager assignment;
        /// otherwise it changes the assignment with the third argument false, unlike the bulk
        /// paths, which pass true.
        /// </summary>
        public bool ChangePdoSelection(EcSlaveCfgPdo.Pdo pdo, bool isSelected)
        {
            if( SelectionHelperPdos.LastAction == ListSelectionHelper.ELastAction.EUnknown)
            {
                SelectionHelperPdos.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;
            }

            if (isSelected == (pdo.Sm != null)) return true;
            return _slave.PdosData.ChangeAssignment(GetValidPdoObject(pdo), isSelected, false);
        }

        /// <summary>
        /// The dialog edits a clone, so cancelling leaves the PDO untouched. Results are copied
        /// back only when the dialog result is OK, which is what this dialog reports for
        /// acceptance.
        /// </summary>
        private void CallEditPdoDialog(EcSlaveCfgPdo.Pdo pdo, Boolean editMode)
        {

            // The dialog receives a clone plus separate field values. A transmit PDO is one with
            // IsOutput false. The virtual flag is editable for new PDOs, or when the edited PDO
            // has no entries.
            PdoEditDialogViewModel dv = new PdoEditDialogViewModel(_mainDialogVm, _slave)
            {
                Pdo = pdo.Clone(),
                EditMode = editMode,
                Name = pdo.Name,
                Index = pdo.Index,
                Mandatory = pdo.Mandatory,
                Fixed = pdo.Fixed,
                VirtualEnabled = !editMode || pdo.PdoEntries.Count == 0,
                Virtual = pdo.Virtual,
                PdoList = _slave.PdosData.Pdos.AsReadOnly(),
                Excluded = pdo.Excluded,
                IsTx = !pdo.IsOutput,
                IsRx = pdo.IsOutput,
            };

            dv.Init();

            ServiceLocator.Resolve<IDialogService>().ShowDialog(_mainDialogVm, dv);
            if (dv.DialogResult != DialogResultType.OK) return;

            pdo.Name = dv.Name;
            pdo.Index = dv.Index;
            pdo.Mandatory = dv.Mandatory;
            pdo.Fixed = dv.Fixed;
            pdo.Virtual = dv.Virtual;
            pdo.IsOutput = dv.IsRx;
            // An empty sync-manager choice leaves the PDO unassigned; otherwise the text is parsed
            // as the sync-manager number.
            pdo.Sm = string.IsNullOrEmpty(dv.SelectedSyncManager) ? null : (uint?)UInt32.Parse(dv.SelectedSyncManager);

            var excludesChanged = false;
            // The change check runs before Write or Add, while pdo.Excluded still holds the old
            // list.
            var excludedNew = (from exclude in dv.Excludes where exclude.IsChecked select exclude.Index).ToList();
            excludesChanged = this.ExcludesChanged(pdo, excludedNew);

            // Edit writes the existing PDO and Add inserts the new one, both with the dialog's
            // entries. Both paths then mirror the exclusions when they changed.
            if (editMode)
            {
                SelectionHelperPdos.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;
                _slave.PdosData.Write(pdo, excludedNew, dv.PdoEntries2);

                if(excludesChanged)
                {
                    AutoExclude(pdo.Index, excludedNew);
                }
            }
            else
            {
                _slave.PdosData.Add(pdo, excludedNew, dv.PdoEntries2);

                if (excludesChanged)
                {
                    AutoExclude(pdo.Index, excludedNew);
                }
            }
        }

        /// <summary>
        /// Compares the lists as comma-joined strings, so order counts: [1,2] against [2,1] reads
        /// as changed. A null old list and an empty new list both give "" and read as unchanged.
        /// </summary>
        private bool ExcludesChanged(EcSlaveCfgPdo.Pdo pdo, List<uint> excluded)
        {
            var oldExclusion = (pdo.Excluded == null ?
                "" :
                 pdo.Excluded.Aggregate("", (c, e) => c + e.ToString() + ","));

            var newExclusion = excluded.Aggregate("", (c, e) => c + e.ToString() + ",");
            return !oldExclusion.Equals(newExclusion);
        }

        /// <summary>
        /// Keeps exclusions symmetric. Each PDO named in the new list gets this index added to its
        /// own list. Any PDO outside the new list that still excludes this index has it removed.
        /// For example, if 0x1600 now excludes only 0x1601, then 0x1601 gains 0x1600 and a PDO
        /// 0x1602 that excluded 0x1600 loses it. Lookups match by index only, not by direction.
        /// </summary>
        private void AutoExclude(uint index, List<uint> excluded)
        {
            foreach (var exclude in excluded)
            {
                var test = _slave.PdosData.Pdos.FirstOrDefault(p => p.Index == exclude);
                if (test != null)
                {
                    var excludes = (test.Excluded != null ? test.Excluded : new List<uint>());
                    if (!excludes.Contains(index))
                    {
                        excludes.Add(index);
                        _slave.PdosData.Write(test, excludes, null);
                    }
                }
            }

            foreach (var pdo in _slave.PdosData.Pdos)
            {
                if (!excluded.Contains(pdo.Index) && pdo.Excluded != null && pdo.Excluded.Contains(index))
                {
                    pdo.Excluded.Remove(index);
                    _slave.PdosData.Write(pdo, pdo.Excluded, null);
                }
            }
        }

        private void ExpandAll()
        {
            ExpandAllItems = true;
        }

        private void CollapseAll()
        {
            CollapseAllItems = true;
        }
       
        /// <summary>
        /// Collects every assigned, assignable row first, then unassigns each with the third
        /// argument true, and ends with a single UpdateSlaveDependencies call.
        /// </summary>
        private void UnselectAll(ObservableCollection<CfgPdoViewModelPdoVm> vmPdos)
        {
            List<EcSlaveCfgPdo.Pdo> unselected = new List<EcSlaveCfgPdo.Pdo>();

            foreach (CfgPdoViewModelPdoVm pdo in vmPdos)
            {
                if (pdo.IsAssignmentAllowed && pdo.IsSelected)
                {
                    unselected.Add(pdo.Pdo);
                }
            }

            foreach (EcSlaveCfgPdo.Pdo pdo in unselected)
            {
                _slave.PdosData.ChangeAssignment(pdo, false, true);
            }

            _slave.UpdateSlaveDependencies(false);
        }

        /// <summary>
        /// Picks assignable, unassigned rows in list order and skips any row excluded by a PDO
        /// already picked in this pass. For example, if 0x1A00 excludes 0x1A01, then 0x1A00 is
        /// assigned and 0x1A01 is skipped. Rows excluded by already assigned PDOs were filtered out
        /// earlier through IsAssignmentAllowed.
        /// </summary>
        private void SelectAll(ObservableCollection<CfgPdoViewModelPdoVm> vmPdos)
        {
            List<EcSlaveCfgPdo.Pdo> selectAll = new List<EcSlaveCfgPdo.Pdo>();

            foreach (CfgPdoViewModelPdoVm pdo in vmPdos)
            {
                if (pdo.IsAssignmentAllowed && pdo.IsSelected != true)
                {
                    selectAll.Add(pdo.Pdo);
                }
            }

            var selected = new List<EcSlaveCfgPdo.Pdo>();
            var excluded = new List<uint>();

            foreach (var pdo in selectAll)
            {
                if (!excluded.Any(e => { return e == pdo.Index; }))
                {
                    selected.Add(pdo);
                    if (pdo.Excluded != null && pdo.Excluded.Count > 0)
                    {
                        excluded.AddRange(pdo.Excluded);
                    }
                }
            }

            foreach (var pdo in selected)
            {
                _slave.PdosData.ChangeAssignment(pdo, true, true);
            }

            _slave.UpdateSlaveDependencies(false);
        }
    }

    /// <summary>
    /// Tree row for one PDO, with its entry rows as children, and the item type compared by the
    /// selection helpers.
    /// </summary>
    public class CfgPdoViewModelPdoVm : ViewModelBase, TreeSelectionHelper.IItem, ListSelectionHelper.IItem
    {
        private bool _isSelected;

        public CfgPdoViewModel Parent { get; set; }

        public EcSlaveCfgPdo.Pdo Pdo { get; set; }

        public String Name { get; set; }

        /// <summary>
        /// Index of an assigned PDO that excludes this one, or null; it feeds NameEx and
        /// IsAssignmentAllowed.
        /// </summary>
        public uint? ExcludedBy { get; set; }

        public String HexIndex { get; set; }

        public bool IsOutput { get; set; }

        public ObservableCollection<CfgPdoViewModelPdoEntryVm> PdoEntires { get; set; }

        /// <summary>
        /// A change is pushed to Parent.ChangePdoSelection before the notification is raised, so
        /// Parent must be set first. The result of that call is not checked, and the flag keeps the
        /// new value either way.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    Parent.ChangePdoSelection(Pdo, _isSelected);
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// With an excluding PDO, the name is formatted through the localized text 102202 with the
        /// name and that PDO's index; otherwise it is the plain name.
        /// </summary>
        public string NameEx
        {
            get
            {
                return (ExcludedBy != null ? String.Format(LangMan[102202].Text, Name, ExcludedBy.Value) : Name);
            }
        }

        public String Direction
        {
            get
            {
                return (IsOutput ? "OUT" : "IN");
            }
        }

        public bool IsEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Assignment is blocked by gateway-fixed PDOs, a linked-copy slave, an exclusion by
        /// another assigned PDO, or a mandatory PDO.
        /// </summary>
        public bool IsAssignmentAllowed
        {
            get
            {
                if (Parent.HasFixedPdos) return false;
                if (Parent.LinkedCopyLinkSlave) return false;
                if (ExcludedBy != null) return false;
                return (Pdo.Mandatory == true ? false : true);
            }
        }

        public CfgPdoViewModelPdoVm()
        {
            PdoEntires = new ObservableCollection<CfgPdoViewModelPdoEntryVm>();
        }

        /// <summary>
        /// HexIndex is the text this row gives ListSelectionHelper, so two PDOs with the same
        /// displayed index give the same text.
        /// </summary>
        public string ToListSelectionItem()
        {
            return HexIndex;
        }

        /// <summary>
        /// Copies properties from the new item into this existing row, then raises PdoEntires and
        /// an empty property name, which WPF treats as a change of every property.
        /// </summary>
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            ListSelectionHelper.CopyItemProperties(item, this);
            OnPropertyChanged("PdoEntires");
            OnPropertyChanged("");     
        }

        /// <summary>
        /// The entry rows are the children that TreeSelectionHelper walks below this PDO.
        /// </summary>
        public IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            return this.PdoEntires;
        }
    }
}
