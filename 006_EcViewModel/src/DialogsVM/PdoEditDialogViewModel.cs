using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using EcViewModel.DialogService;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits a PDO of a slave: name, index, flags, direction, sync manager, the PDOs it excludes
    /// and its entries (added, edited, removed and moved in PdoEntries2).
    /// </summary>
    public class PdoEditDialogViewModel : DialogViewModelBase
    {
        private readonly EcSlave _slave;
        private EcSlaveCfgPdo.PdoEntry _selectedPdoEntry;
        private RelayCommand _addEntryCommand;
        private RelayCommand _editEntryCommand;
        private RelayCommand _deleteEntryCommand;
        private RelayCommand _moveEntryUpCommand;
        private RelayCommand _moveEntryDownCommand;

        /// <summary>
        /// Another PDO of the same direction, checked when this PDO excludes it.
        /// </summary>
        public class ExcludeItem
        {
            public uint Index { get; set; }
            public string Name { get; set; }
            public bool IsChecked { get; set; }
        }

        public PdoEditDialogViewModel(MainDialogViewModel mainDialogVm, EcSlave slave)
        {
            _slave = slave;
            // Empty lists until Init runs, so the bindings have something to show.
            SyncManagers = new List<string>();
            Excludes = new List<ExcludeItem>();
            PdoEntries2 = new List<EcSlaveCfgPdo.PdoEntry>();
        }

        /// <summary>
        /// A copy of the edited PDO.
        /// </summary>
        public EcSlaveCfgPdo.Pdo Pdo { get; set; }

        public bool EditMode { get; set; }

        public string Name { get; set; }

        public uint Index { get; set; }

        public bool? Mandatory { get; set; }

        public bool Fixed { get; set; }

        public bool VirtualEnabled { get; set; }

        public bool? Virtual { get; set; }

        public ReadOnlyCollection<EcSlaveCfgPdo.Pdo> PdoList { get; set; }

        public List<uint> Excluded { get; set; }

        /// <summary>
        /// Input (TxPdo) and output (RxPdo) are exclusive.
        /// </summary>
        public bool IsTx { get; set; }

        public bool IsRx { get; set; }

        /// <summary>
        /// The sync managers the PDO can be assigned to; "" stands for none.
        /// </summary>
        public List<string> SyncManagers { get; private set; }

        public string SelectedSyncManager { get; set; }

        public List<ExcludeItem> Excludes { get; private set; }

        /// <summary>
        /// The entries of the PDO as edited in the dialog.
        /// </summary>
        public List<EcSlaveCfgPdo.PdoEntry> PdoEntries2 { get; private set; }

        public ObservableCollection<EcSlaveCfgPdo.PdoEntry> PdoEntries
        {
            // A new collection is built on every read; changes to it do not reach PdoEntries2, and
            // the view refreshes only on a change notice.
            get { return new ObservableCollection<EcSlaveCfgPdo.PdoEntry>(PdoEntries2); }
        }

        public EcSlaveCfgPdo.PdoEntry SelectedPdoEntry
        {
            get { return _selectedPdoEntry; }
            set
            {
                if (_selectedPdoEntry == value)
                    return;
                _selectedPdoEntry = value;
                OnPropertyChanged("SelectedPdoEntry");
            }
        }

        public ICommand AddEntryCommand
        {
            get { return _addEntryCommand ?? (_addEntryCommand = new RelayCommand(param => AddEntry(), param => !Fixed)); }
        }

        public ICommand EditEntryCommand
        {
            get { return _editEntryCommand ?? (_editEntryCommand = new RelayCommand(param => EditEntry(), param => !Fixed && SelectedPdoEntry != null)); }
        }

        public ICommand DeleteEntryCommand
        {
            get { return _deleteEntryCommand ?? (_deleteEntryCommand = new RelayCommand(param => DeleteEntry(), param => !Fixed && SelectedPdoEntry != null)); }
        }

        public ICommand MoveEntryUpCommand
        {
            get { return _moveEntryUpCommand ?? (_moveEntryUpCommand = new RelayCommand(param => MoveEntry(-1), param => CanMoveEntry(-1))); }
        }

        public ICommand MoveEntryDownCommand
        {
            get { return _moveEntryDownCommand ?? (_moveEntryDownCommand = new RelayCommand(param => MoveEntry(1), param => CanMoveEntry(1))); }
        }

        /// <summary>
        /// The name must be set and the index may not belong to another PDO.
        /// </summary>
        public override bool CanOk
        {
            get
            {
                // Another PDO with the same index blocks OK; in edit mode the index of the edited
                // PDO (Pdo.Index) is exempt. Example: editing PDO 0x1600 and keeping index 0x1600
                // is allowed, but changing it to an existing 0x1601 is not.
                return !string.IsNullOrEmpty(Name) &&
                       (PdoList == null || !PdoList.Any(p => p.Index == Index && (!EditMode || p.Index != Pdo.Index)));
            }
        }

        /// <summary>
        /// Fills the sync manager, exclude and entry lists; call after the properties are set.
        /// </summary>
        public void Init()
        {
            // The empty first entry lets the PDO be left without a sync manager.
            SyncManagers = new List<string> { string.Empty };
            // Needs Pdo, IsRx and Excluded to be set first; lists the sync managers
            // GetSyncManagers gives for the direction and Pdo.ExcludedSm.
            SyncManagers.AddRange(_slave.PdosData.GetSyncManagers(IsRx, Pdo.ExcludedSm).Select(sm => sm.ToString()));
            SelectedSyncManager = Pdo.Sm.HasValue ? Pdo.Sm.Value.ToString() : string.Empty;

            List<uint> excluded = Excluded ?? new List<uint>();
            // Only PDOs of the same direction, other than this one, can be excluded; a null
            // PdoList gives no items.
            Excludes = (PdoList ?? new List<EcSlaveCfgPdo.Pdo>().AsReadOnly())
                .Where(p => p.IsOutput == IsRx && p.Index != Pdo.Index)
                .Select(p => new ExcludeItem { Index = p.Index, Name = p.Name, IsChecked = excluded.Contains(p.Index) })
                .ToList();

            // The dialog edits the results of Clone, not the entries held by Pdo.
            PdoEntries2 = Pdo.PdoEntries.Select(e => e.Clone()).ToList();
        }

        private void AddEntry()
        {
            var entry = new EcSlaveCfgPdo.PdoEntry();
            // A cancelled entry dialog adds nothing.
            if (!ShowEntryDialog(entry))
                return;
            PdoEntries2.Add(entry);
            EntriesChanged(entry);
        }

        private void EditEntry()
        {
            if (ShowEntryDialog(SelectedPdoEntry))
                EntriesChanged(SelectedPdoEntry);
        }

        private bool ShowEntryDialog(EcSlaveCfgPdo.PdoEntry entry)
        {
            var vm = new PdoEntryEditDialogViewModel(entry);
            ServiceLocator.Resolve<IDialogService>().ShowDialog(this, vm);
            // Apply is called only on OK, so cancelling leaves the entry as it was.
            if (vm.DialogResult != DialogResultType.OK)
                return false;
            vm.Apply();
            return true;
        }

        private void DeleteEntry()
        {
            // The selection is cleared after the entry is removed.
            PdoEntries2.Remove(SelectedPdoEntry);
            EntriesChanged(null);
        }

        private bool CanMoveEntry(int step)
        {
            // The same MovePdoEntry call, with true as the last argument, decides whether the move
            // commands are enabled.
            return !Fixed && SelectedPdoEntry != null && _slave.PdosData.MovePdoEntry(PdoEntries2, SelectedPdoEntry, step, true);
        }

        private void MoveEntry(int step)
        {
            EcSlaveCfgPdo.PdoEntry entry = SelectedPdoEntry;
            _slave.PdosData.MovePdoEntry(PdoEntries2, entry, step);
            EntriesChanged(entry);
        }

        private void EntriesChanged(EcSlaveCfgPdo.PdoEntry selected)
        {
            // The notice makes the view read a new copy of the entries; the selection is set
            // afterwards so that it refers to an item of that copy.
            OnPropertyChanged("PdoEntries");
            SelectedPdoEntry = selected;
        }
    }
}
