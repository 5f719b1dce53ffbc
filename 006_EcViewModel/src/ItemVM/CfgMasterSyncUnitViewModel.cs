using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// One row of the sync unit list under a cyclic task. It is a leaf in the selection tree.
    /// </summary>
    public class CfgMasterSyncUnitViewModel : ViewModelBase, TreeSelectionHelper.IItem, ListSelectionHelper.IItem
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
            // The command is created once and reused. Whether it can run follows the parent task's
            // CanEditSyncUnit.
            get { return _editCommand ?? (_editCommand = new RelayCommand(param => Edit(), param => this.CanEdit)); }
        }

        #endregion 

        public CfgMasterCyclicTaskViewModel Parent { get; set; }
        public SeldaLor.EcDeviceCfgCyclicTasks.MasterSyncUnit SyncUnit { get; set; }

        public ushort SyncUnitId { get; set; }
        public String CycleTime { get; set; }
        public Boolean CycleTimeEnabled { get; set; }
        public String Name { get; set; }
        public String TaskId { get; set; }
        public Boolean UseFixedOffsets { get; set; }
        public uint InputOffset { get; set; }
        public uint OutputOffset { get; set; }
        public uint InputSize { get; set; }
        public uint OutputSize { get; set; }
        public uint CmdOffset { get; set; }

        public String ByteOffset
        {
            get
            {
                // Fixed offsets show the input and output offsets. Otherwise the command offset is
                // shown.
                if (UseFixedOffsets)
                {
                    // Equal offsets collapse to one number, such as "16". Different ones show
                    // both, such as "IN: 16 / OUT: 32".
                    if (InputOffset == OutputOffset)
                        return InputOffset.ToString();
                    else
                        return string.Format("IN: {0} / OUT: {1}", InputOffset, OutputOffset);
                }
                else
                    return CmdOffset.ToString();
            }
        }

        public void Edit()
        {
            // Editing is passed up to the parent task, which passes it on to its own parent.
            Parent.EditSyncUnit();
        }

        /// <summary>
        /// The readonly state of the edit button for a SyncUnit
        /// </summary>
        public bool CanEdit
        {
            get
            {
                return Parent.CanEditSyncUnit;
            }
        }

        #region IListSelectionItem Members

        /// <summary>
        /// Returns a string that can be used on an ItemsList to differentiate the items in it.
        /// </summary>
        public String ToListSelectionItem()
        {
            // The key joins the parent task id and this unit's id, such as "1;3". A sync unit id
            // is unique only within its task. Parent must be set.
            return Parent.TaskId + ";" + this.SyncUnitId.ToString();
        }

        /// <summary>
        /// Updates the item with the values of another item.
        /// This is used to update the current referenced item in an ItemsList after the item has changed by an external event.
        /// </summary>
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            ListSelectionHelper.CopyItemProperties(item, this);
            // An empty name refreshes every binding, including the derived ByteOffset.
            OnPropertyChanged("");
        }

        #endregion

        #region ITreeSelectionItem Member

        /// <summary>
        /// Returns a collection with all subitems of the current one.
        /// A SyncUnit has no subitems so it always returns null.
        /// </summary>
        public IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            // Returning null, not an empty sequence, marks this item as having no children, so
            // callers must handle null.
            return null;
        }

        #endregion
    }
}
