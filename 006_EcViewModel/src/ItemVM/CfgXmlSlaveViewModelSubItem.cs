/*
 * One sub-entry row under a dictionary entry. It holds the device value, its text and type, and
 * whether it is editable, plus an edit value that the update command sends through the owning item
 * to CfgXmlSlaveViewModel.WriteItemValue. The owning item's Index and this row's SubIndex address
 * the sub-entry on the device.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SeldaLor;
using EcEniEngine;

namespace EcViewModel.ItemVM
{
    public class CfgXmlSlaveViewModelSubItem : CfgXmlSlaveViewModelBaseItem, TreeSelectionHelper.IItem, ListSelectionHelper.IItem
    {
      #region inner classes

      //---------------------------------------------------------------------
        /// <summary>
        /// Helper class to create the combo-box from an index parameter 
        /// which shall show a set of named values.
        /// </summary>
        public class MyEnum
        {
            public string Name { get; set; }

            public uint Value { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }

      #endregion

      #region fields

      /// <summary>
      /// Device value as text, kept separately from Value, which may hold a number or a combo
      /// index.
      /// </summary>
      private string _valueAsString;
      private object _valueToWrite;
      /// <summary>
      /// Hides the base member so that Parent is typed as the owning item; Access and Update reach
      /// the top view model through it.
      /// </summary>
      protected new CfgXmlSlaveViewModelItem Parent;

      #endregion fields

      #region properties

      //---------------------------------------------------------------------
      public override object ValueToWrite
      {
          get
          {
              // Returns Value until something other than the device value has been entered, then
              // the typed value. What was typed is sent by Update.
              return _valueToWrite == null || Equals(_valueToWrite, ValueAsString) ? Value : _valueToWrite;
          }
          set
          {
              // Reference comparison of objects, so a newly boxed equal value still notifies.
              if (_valueToWrite != value)
              {
                  _valueToWrite = value;
                  OnPropertyChanged("ValueToWrite");
              }
          }
      }

      //---------------------------------------------------------------------
      public override bool CanUpdate { get { return IsEditable; } }

      //---------------------------------------------------------------------
      public int SubIndex { get; set; }

      //---------------------------------------------------------------------
      public string SubIndexAsString { get; set; }

      //---------------------------------------------------------------------
      public string Name { get; set; }

      //---------------------------------------------------------------------
      public System.Object Value { get; set; }

      //---------------------------------------------------------------------
      public bool IsEditable { get; set; }

      //---------------------------------------------------------------------
      public string TypeAsString { get; set; }

      //---------------------------------------------------------------------
      public string Access
      {
          get
          {
              // One of two localized texts, chosen by IsEditable.
              if (!IsEditable)
                  return Parent.LangMan[2430].Text;
              return Parent.LangMan[2431].Text;
          }
      }

      //---------------------------------------------------------------------
      public string ValueAsString
      {
          get
          {
              return _valueAsString;
          }
          set
          {
              if (_valueAsString != value)
              {
                  _valueAsString = value;
                  OnPropertyChanged("ValueAsString");
              }
          }
      }

        #endregion properties

        #region functions

        //---------------------------------------------------------------------
        public CfgXmlSlaveViewModelSubItem(CfgXmlSlaveViewModelItem parent)
        {
            Parent = parent;
        }

        //---------------------------------------------------------------------
        protected override void Update()
        {
            // Sends the raw field, not the getter, so the last value set through ValueToWrite is
            // written even when it equals ValueAsString.
            Parent.Parent.WriteItemValue(Parent.Index, SubIndex, _valueToWrite);
        }

        // ok, this is the same for Items, although subitem seems an Enty !
        public string ToListSelectionItem()
        {
            // Key from SubIndex, for example 3 gives "0x0003".
            return String.Format("0x{0:X4}", SubIndex);
        }
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item) { }

        //---------------------------------------------------------------------
        public IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            // no subitems here
            return null;
        }

      #endregion functions
    }
}
