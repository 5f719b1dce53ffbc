/*
 * Top-level row of the gateway dictionary tree: one object dictionary entry with its visible
 * sub-items, built by CfgXmlSlaveViewModel.ReadItems. Static helpers let the parent compare
 * sub-item counts and refresh a shown row in place from a newly read one. The interface methods
 * expose the row to the tree and list selection helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using EcEniEngine;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Implements both selection-helper interfaces so the same row works in tree and list
    /// selection.
    /// </summary>
    public class CfgXmlSlaveViewModelItem : CfgXmlSlaveViewModelBaseItem, TreeSelectionHelper.IItem, ListSelectionHelper.IItem
    {
      #region properties

      //---------------------------------------------------------------------
      public CfgXmlSlaveViewModel Parent { get; set; }

      //---------------------------------------------------------------------
      public UInt32 Index { get; set; }

      //---------------------------------------------------------------------
      public string IndexAsString { get; set; }

      //---------------------------------------------------------------------
      public string Name { get; set; }

      //---------------------------------------------------------------------
      public ObservableCollection<CfgXmlSlaveViewModelSubItem> SubItems { get; set; }

      #endregion properties

      //---------------------------------------------------------------------
      public CfgXmlSlaveViewModelItem(CfgXmlSlaveViewModel parent, UInt32 index, string name)
        {
            // Parent leads back to the view model that performs the device writes for this row's
            // sub-items.
            Parent = parent;
            Index = index;
            // Four uppercase hex digits with a 0x prefix: index 4096 gives "0x1000", and wider
            // values print more digits.
            IndexAsString = String.Format("0x{0:X4}", index);
            Name = name;
        }

        //---------------------------------------------------------------------
        public static Int32 GetSubItemCount(CfgXmlSlaveViewModelItem item)
        {
            // A missing list counts as zero, so it compares equal to an empty one.
            if (item.SubItems == null)
                return 0;
            return item.SubItems.Count;
        }

        //---------------------------------------------------------------------
        public static void CopyItem(CfgXmlSlaveViewModelItem src, CfgXmlSlaveViewModelItem dst)
        {
            // If src has no list, dst is left as it is. Otherwise dst's list is cleared, which
            // raises a reset for bound views, and refilled with src's own sub-item objects, so
            // both rows then share them.
            if(src.SubItems != null)
            {
                if (dst.SubItems == null)
                    dst.SubItems = new ObservableCollection<CfgXmlSlaveViewModelSubItem>();
                dst.SubItems.Clear();
                for(int i = 0; i< src.SubItems.Count; i++)
                {
                    dst.SubItems.Add(src.SubItems[i]);
                    dst.SubItems[i].Value = src.SubItems[i].Value;
                    dst.SubItems[i].ValueToWrite = src.SubItems[i].ValueToWrite;
                    dst.SubItems[i].EnumValues = src.SubItems[i].EnumValues;
                    dst.SubItems[i].ValueAsString = src.SubItems[i].ValueAsString;
                    dst.SubItems[i].TypeAsString = src.SubItems[i].TypeAsString;
                }
            }
        }

        //---------------------------------------------------------------------
        public void AddSubItems(ObservableCollection<CfgXmlSlaveViewModelSubItem> subitems)
        {
            if (SubItems == null)
                SubItems = new ObservableCollection<CfgXmlSlaveViewModelSubItem>();

            // Appends without removing duplicates; existing sub-items are kept.
            foreach (CfgXmlSlaveViewModelSubItem subitem in subitems)
            {
                SubItems.Add(subitem);
            }
        }

        public String ToListSelectionItem()
        {
            // Same text as IndexAsString, used as this row's key in list selection.
            return String.Format("0x{0:X4}", Index);
        }

        //---------------------------------------------------------------------
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {

        }

        //---------------------------------------------------------------------
        public IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            // Returns null when SubItems was never set.
            return SubItems;
        }
    }
}
