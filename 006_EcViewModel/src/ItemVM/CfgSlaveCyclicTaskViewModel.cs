using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Sync unit. (i.e. a slave's items in sync unit tree view).
    /// </summary>
    public class CfgSlaveCyclicTaskViewModel : ViewModelBase, TreeSelectionHelper.IItem, ListSelectionHelper.IItem
    {
        /// <summary>
        /// Initialize sub items list.
        /// </summary>
        public CfgSlaveCyclicTaskViewModel()
        {
            SubItems = new ObservableCollection<CfgSlaveCyclicTaskEntryViewModel>();
        }

        /// <summary>
        /// Parent dialog.
        /// </summary>
        public CfgSlaveCyclicTasks Parent { get; set; }

        /// <summary>
        /// Sync unit index.
        /// </summary>
        public int Su { get; set; }

        /// <summary>
        /// Name of the sync unit.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Size of the input part.
        /// </summary>
        public string InputSize { get; set; }

        /// <summary>
        /// Size of the output part.
        /// </summary>
        public string OutputSize { get; set; }

        /// <summary>
        /// All entries in the sync unit.
        /// </summary>
        public ObservableCollection<CfgSlaveCyclicTaskEntryViewModel> SubItems { get; set; }

        /// <summary>
        /// Memory for master sync unit variable.
        /// </summary>
        private CfgSlaveCyclicTasks.MasterSyncUnit _masterSyncUnit;

        /// <summary>
        /// Gets or sets master sync unit the slave has assigned.
        /// </summary>
        public CfgSlaveCyclicTasks.MasterSyncUnit MasterSyncUnit
        {
            get { return _masterSyncUnit; }
            set
            {
                // Reference comparison, so an equal but distinct instance from a rebuilt list
                // still raises the change.
                if (_masterSyncUnit == value)
                    return;

                _masterSyncUnit = value;
                OnPropertyChanged("MasterSyncUnit");
            }
        }

        /// <summary>
        /// Gets or sets the master sync unit attached to the slave.
        /// </summary>
        public CfgSlaveCyclicTasks.MasterSyncUnit SelectedMasterSyncUnit
        {
            // Shares its backing field with MasterSyncUnit, so both properties always show the
            // same value.
            get { return _masterSyncUnit; }
            set
            {
                // A null coming from the control, for example while its item source is being
                // replaced, is ignored so the mapping is not cleared.
                if (value == null)
                    return;

                if (_masterSyncUnit == value)
                    return;

                // The field is not written here; the new value reaches it only when the parent
                // rebuilds its rows after the change notification.
                Parent.ChangeMasterSyncUnit(Su, value.Id);

                // Both names are raised so bindings re-read the getter, which still returns the
                // previous value until the rows are rebuilt.
                OnPropertyChanged("MasterSyncUnit");
                OnPropertyChanged("SelectedMasterSyncUnit");
            }
        }

        /// <summary>
        /// Memory for master sync unit enabled flag.
        /// </summary>
        private bool _masterSyncUnitEnabled;

        /// <summary>
        /// Gets or sets the master sync unit control state.
        /// </summary>
        public bool MasterSyncUnitEnabled
        {
            get
            {
                return _masterSyncUnitEnabled;
            }
            set
            {
                if (_masterSyncUnitEnabled == value)
                    return;

                _masterSyncUnitEnabled = value;
                OnPropertyChanged("MasterSyncUnitEnabled");
            }
        }

        /// <summary>
        /// Convert to item string to use in list selection helper.
        /// Use item name.
        /// </summary>
        /// <returns>Item name</returns>
        public string ToListSelectionItem()
        {
            return Name;
        }

        /// <summary>
        /// Callback for list selection helper to update the selected and replaced item.
        /// </summary>
        /// <param name="item">Item used to update this one. Properties are copied both ways (both if setter and getter exists).</param>
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            // Lets the selection helper carry values from the replacing item onto this instance,
            // so it can stay the selected object.
            ListSelectionHelper.CopyItemProperties(item, this, null);
        }

        /// <summary>
        /// Callback for tree selection helper to get sub items of the item (if any).
        /// </summary>
        /// <returns>Sub items list or null if there's no sub items.</returns>
        public IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            // These entries are the tree's child level; the helper uses them to keep a selected
            // entry across refreshes.
            return SubItems;
        }
    }
}
