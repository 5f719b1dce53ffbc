using System.Collections.Generic;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Process data entry in a sync unit (i.e. a variable entry in sync unit tree view).
    /// </summary>
    public class CfgSlaveCyclicTaskEntryViewModel : ViewModelBase, TreeSelectionHelper.IItem, ListSelectionHelper.IItem
    {
        /// <summary>
        /// Parent view model.
        /// </summary>
        public CfgSlaveCyclicTasks Parent { get; set; }

        /// <summary>
        /// Gets full path of the variable that includes path and variable name joint.
        /// </summary>
        public string Name
        {
            get
            {
                // With complete names enabled, VariableName already holds the full name and
                // VariablePath is empty, so the path must not be prepended.
                if (Parent.ChangeCompleteVariableName)
                    return VariableName;

                // Otherwise path and name are simply joined with no separator added here.
                return VariablePath + VariableName;
            }
        }

        /// <summary>
        /// Gets or sets the variable path.
        /// </summary>
        public string VariablePath { get; set; }

        /// <summary>
        /// Gets or sets the variable data.
        /// </summary>
        public string VariableName { get; set; }

        /// <summary>
        /// Gets or sets the variable type.
        /// </summary>
        public string Datatype { get; set; }

        /// <summary>
        /// Gets or sets the variable size in bit notation (.bit)
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// Gets or sets the variable offset in the interface memory
        /// </summary>
        public string Offset { get; set; }

        /// <summary>
        /// Convert to item string to use in list selection helper.
        /// Use item offset.
        /// </summary>
        /// <returns>Item offset</returns>
        public string ToListSelectionItem()
        {
            // The offset string serves as the matching key, so two entries with the same offset
            // and direction look alike to the list selection helper.
            return Offset;
        }

        /// <summary>
        /// Callback for list selection helper to update the selected and replaced item.
        /// </summary>
        /// <param name="item">Item used to update this one. Properties are copied both ways (both if setter and getter exists).</param>
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            ListSelectionHelper.CopyItemProperties(item, this, null);
        }

        /// <summary>
        /// Callback for tree selection helper to get sub items of the item (if any).
        /// </summary>
        /// <returns>Sub items list or null if there's no sub items.</returns>
        public IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            // Entries are leaves; null tells the tree selection helper there is nothing below.
            return null;
        }
    }
}
