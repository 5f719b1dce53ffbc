/*
 * Editable row for one sub-entry under a filter view model. Name, visibility, type and current
 * text are read through to the wrapped OdSubEntry, while ValueToWrite holds the edit that the
 * update command passes to the parent's WriteItemValue. ReadEnumValues must run after SubEntry is
 * set to fill EnumValues and the initial ValueToWrite. Enum sub-entries get copies of their
 * entries and the index of the matching one, Int and UInt a parsed number, and Bool a False/True
 * list with index 0 or 1.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using EcViewModel.DialogService;
using EcEniEngine;

namespace EcViewModel.ItemVM
{
    public class SubSetting : ViewModelBase
    {
        #region field Objects
        private RelayCommand _updateCommand;
        private object _valueToWrite;
        /// <summary>
        /// Hides the base member so that Parent is typed as the filter view model that selects rows
        /// and performs writes.
        /// </summary>
        protected new CfgXmlFilterViewModel Parent;
        #endregion

        #region Constructor
        //---------------------------------------------------------------------
        public SubSetting(CfgXmlFilterViewModel parent)
        {
            Parent = parent;
        }
        #endregion Constructor

        #region Properties

        public ICommand UpdateCommand
        {
            get
            {
                // Created once; CanExecute re-evaluates CanUpdate each time it is queried.
                return _updateCommand ??
                       (_updateCommand = new RelayCommand(param => Update(), param => CanUpdate));
            }
        }

        /// <summary>
        /// Must be set before use: CanUpdate is the only member that checks it for null.
        /// </summary>
        public EcEniGatewayDevice.OdSubEntry SubEntry { get; set; }

        public string Name { get { return SubEntry.Name; } }
        public string ValueAsString
        {
            get { return SubEntry.Value; }
            set
            {
                // Changes the wrapped sub-entry's Value directly; nothing is sent to the device by
                // this setter.
                if (SubEntry.Value != value)
                {
                    SubEntry.Value = value;
                    OnPropertyChanged("ValueAsString");
                }
            }
        }
        public object ValueToWrite
        {
            get { return _valueToWrite; }
            set
            {
                // Reference comparison, so a new boxed value equal to the old one still notifies.
                if (_valueToWrite != value)
                {

                    _valueToWrite = value;
                    OnPropertyChanged("ValueToWrite");
                }
            }
        }
        public bool Visible { get { return SubEntry.Visible; } }
        public List<EcEniGatewayDevice.OdEnumEntry> EnumValues { get; set; }
        public string TypeAsString { get { return EcEniGatewayDevice.OdDatatypeToString(SubEntry.DataType); } }
        public bool CanUpdate
        {
            // False until a sub-entry is set, and for read-only sub-entries.
            get { return (SubEntry != null && !SubEntry.ReadOnly); }
        }
        #endregion Properties

        #region Functions
        //---------------------------------------------------------------------

        /// <summary>
        /// Writes ValueToWrite to the sub entry.
        /// </summary>
        ///
        private void Update()
        {
            //Ensures that the correct row in the treeview is selected before writing.
            Parent.SelectionHelper();
            // Passes the sub-entry itself together with the edit value; the result is not checked.
            Parent.WriteItemValue(SubEntry, ValueToWrite);
            
        }


        public void ReadEnumValues()
        {
            if (SubEntry.EnumValues != null && SubEntry.EnumValues.Count > 0)
            {
                // Copies of the entries, so the combo box list is separate from the sub-entry's
                // own list.
                List<EcEniGatewayDevice.OdEnumEntry> enumValues = new List<EcEniGatewayDevice.OdEnumEntry>();
                foreach (EcEniGatewayDevice.OdEnumEntry enumEntry in SubEntry.EnumValues)
                {
                    EcEniGatewayDevice.OdEnumEntry my = new EcEniGatewayDevice.OdEnumEntry { Name = enumEntry.Name, Value = enumEntry.Value };
                    enumValues.Add(my);
                }
                EnumValues = enumValues;
                // Defaults to the first entry when none matches. Example: values "1", "2", "4"
                // with device value "4" give 2.
                int selected = 0;
                foreach (EcEniGatewayDevice.OdEnumEntry enumEntry in SubEntry.EnumValues)
                {
                    if (enumEntry.Value.Equals(SubEntry.Value))
                    {
                        selected = SubEntry.EnumValues.IndexOf(enumEntry);
                        break;
                    }
                }
                ValueToWrite = selected;
            }
            else
            {
                // Int and UInt become numbers, and Parse throws on text that is not a number in
                // range. Other non-enum types leave ValueToWrite unchanged.
                if (SubEntry.DataType == EcEniGatewayDevice.OdDataType.Int)
                {
                    ValueToWrite = Int32.Parse(SubEntry.Value);
                }
                else if (SubEntry.DataType == EcEniGatewayDevice.OdDataType.UInt)
                {
                    ValueToWrite = UInt32.Parse(SubEntry.Value);
                }
                // create a combo-box with values "False" and "True" written as bool
                else if (SubEntry.DataType == EcEniGatewayDevice.OdDataType.Bool)
                {
                    EnumValues = new List<EcEniGatewayDevice.OdEnumEntry> { new EcEniGatewayDevice.OdEnumEntry { Name = "False", Value = "0" }, new EcEniGatewayDevice.OdEnumEntry { Name = "True", Value = "1" } };
                    // Device text "1" selects index 1, and anything else selects 0.
                    ValueToWrite = SubEntry.Value.Equals("1") ? 1 : 0;
                }
            }
        }
        #endregion Functions
    }
}
