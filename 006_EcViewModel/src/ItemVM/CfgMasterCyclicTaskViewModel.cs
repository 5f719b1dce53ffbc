using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// One row of the cyclic task list, and a tree node whose children are the sync units of the
    /// task.
    /// </summary>
    public class CfgMasterCyclicTaskViewModel : ViewModelBase, TreeSelectionHelper.IItem, ListSelectionHelper.IItem
    {
        #region EditCommand

        /// <summary>
        /// ICommand for binding
        /// </summary>
        private ICommand _editCommand;

        /// <summary>
        /// Returns the command that, when invoked, should be called on the item.
        /// </summary>
        public ICommand EditCommand
        {
            // The command is created on first access and then reused, so every binding shares one
            // instance. Whether it can run follows Parent.CanEdit each time it is asked.
            get { return _editCommand ?? (_editCommand = new RelayCommand(param => Edit(), param => this.CanEdit)); }
        }

        #endregion 

        public CfgMasterCyclicTasks Parent { get; set; }
        public SeldaLor.EcDeviceCfgSettings.CyclicTask Task { get; set; }

        public String TaskId { get; set; }
        public String CycleTime { get; set; }
        public String CycleFrequency { get; set; }
        public String Comment { get; set; }

        public uint InputPdoSize { get; set; }
        public uint OutputPdoSize { get; set; }
        public uint EthernetSize { get; set; }
        public uint FrameCount { get; set; }

        public ObservableCollection<CfgMasterSyncUnitViewModel> SyncUnits { get; set; }

        /// <summary>
        /// String that holds the current CycleTime of a task
        /// </summary>
        public string CycleTimeUs
        {
            get
            {
                // Starts from the cycle time and frequency of the device settings, so a row with
                // no Task still shows the device cycle. Parent, Parent.Device and its settings
                // must not be null here.
                var cti = new EcEniEngine.EcEniDevice.CycleTimeInfo(Parent.Device.SettingsData.Settings.CycleTimeUs, Parent.Device.SettingsData.Settings.CycleFrequency);

                // A task's own cycle values are passed to Update over the device defaults. With a
                // null Task the device values are kept.
                if (Task != null)
                    cti.Update(Task.CycleTime, Task.CycleFrequency);

                // The frequency is appended only when one is known. For example, 1000 and 1000
                // give "1000 (1000 Hz)", and 62.5 with no frequency gives "62.5".
                if (cti.CycleFrequency != null)
                    return string.Format("{0:0.##} ({1} Hz)", cti.CycleTimeUs, cti.CycleFrequency.Value);
                else
                    return string.Format("{0:0.##}", cti.CycleTimeUs);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CfgMasterCyclicTaskViewModel()
        {
            SyncUnits = new ObservableCollection<CfgMasterSyncUnitViewModel>();
        }

        public void Edit()
        {
            Parent.Edit();
        }

        /// <summary>
        /// The readonly state of the edit button for a cyclic task
        /// </summary>
        public bool CanEdit
        {
            get
            {
                return Parent.CanEdit;
            }
        }

        /// <summary>
        /// The readonly state of the edit button for a SyncUnit
        /// </summary>
        public bool CanEditSyncUnit
        {
            get
            {
                return Parent.CanEditSyncUnit;
            }
        }

        public void EditSyncUnit()
        {
            Parent.EditSyncUnit();
        }

        #region IListSelectionItem Members

        /// <summary>
        /// Returns a string that can be used on an ItemsList to differentiate the items in it.
        /// </summary>
        public String ToListSelectionItem()
        {
            // Reads Task, not the TaskId property, so the item throws if Task was never set.
            return Task.TaskId;
        }

        /// <summary>
        /// Updates the item with the values of another item.
        /// This is used to update the current referenced item in an ItemsList after the item has changed by an external event.
        /// </summary>
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            ListSelectionHelper.CopyItemProperties(item, this);
            // SyncUnits is raised on its own as well as through the empty name that follows.
            OnPropertyChanged("SyncUnits");
            // An empty property name tells WPF that every property changed, so derived values like
            // CycleTimeUs are read again.
            OnPropertyChanged("");
        }

        #endregion

        #region ITreeSelectionItem Member

        /// <summary>
        /// Returns a collection with all subitems of the current one.
        /// In this case all Syncunits of an cyclic task.
        /// </summary>
        public IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            // The live collection is returned, so sync units added later appear as children
            // without a rebuild.
            return SyncUnits;
        }

        #endregion
    }
}
