using System;
using System.Collections.Generic;
using SeldaLor;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// One entry of a PDO in the PDO mapping tree.
    /// </summary>
    public class CfgPdoViewModelPdoEntryVm : ViewModelBase, TreeSelectionHelper.IItem, ListSelectionHelper.IItem
    {
        public CfgPdoViewModelPdoVm Parent { get; set; }

        public EcSlaveCfgPdo.PdoEntry PdoEntry { get; set; }

        public String Name { get; set; }

        public String HexIndex { get; set; }

        public String DataType { get; set; }

        public String BitLen { get; set; }

        /// <summary>
        /// The key joins parent index, own index and name, e.g. "1A00", "6000" and "Input" give
        /// "1A00/6000/Input". Without a parent it starts with "/".
        /// </summary>
        public string ToListSelectionItem()
        {
            return (Parent != null ? Parent.HexIndex : string.Empty) + "/" + HexIndex + "/" + Name;
        }

        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            ListSelectionHelper.CopyItemProperties(item, this);
            // An empty name raises a change for every property, since any of them may have been
            // copied.
            OnPropertyChanged("");
        }

        public IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            // Entries are leaves; null means no sub items.
            return null;
        }
    }
}
