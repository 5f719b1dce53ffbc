/*
 * Base class for one editable register row. It keeps the shown value, the pending value to write,
 * its text form and an optional enum list, each raising change notification. UpdateCommand is
 * always executable and calls the virtual Update, which the entry and sub-entry rows override to
 * write through their parent; here Update does nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using SeldaLor;

namespace EcViewModel.ItemVM
{
    public class EscEntryBase : ViewModelBase
    {
        #region Members

        object _value;
        /// <summary>
        /// Protected so that subclass Update methods can read the pending value directly.
        /// </summary>
        protected object _valueToWrite;
        string _valueAsString;
        List<EcSlaveDiagEscReg.EnumEntry> _enumValues;

        #endregion

        #region Properties

        #region Command

        RelayCommand _updateCommand;

        /// <summary>
        /// Returns an command to execute the Update command.
        /// </summary>
        public ICommand UpdateCommand
        {
            get { return _updateCommand ?? (_updateCommand = new RelayCommand(param => Update(), param => CanUpdate)); }
        }

        /// <summary>
        /// Checks if command can be executed
        /// </summary>
        public bool CanUpdate
        {
            get { return true; }
        }

        #endregion

        public object Value
        {
            get { return _value; }
            set
            {
                // On object this is a reference comparison, so assigning an equal but separately
                // boxed number still counts as a change and notifies.
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public string ValueAsString
        {
            get { return _valueAsString; }
            set
            {
                if (_valueAsString != value)
                {
                    _valueAsString = value;
                    OnPropertyChanged("ValueAsString");
                }
            }
        }

        public object ValueToWrite
        {
            get { return _valueToWrite; }
            set
            {
                if (_valueToWrite != value)
                {
                    _valueToWrite = value;
                    OnPropertyChanged("ValueToWrite");
                }
            }
        }

        /// <summary>
        /// Null means the row has no enumerated choices, and the pending value is then written as
        /// plain text.
        /// </summary>
        public List<EcSlaveDiagEscReg.EnumEntry> EnumValues
        {
            get { return _enumValues; }
            set
            {
                if (_enumValues != value)
                {
                    _enumValues = value;
                    OnPropertyChanged("EnumValues");
                }
            }
        }

        public string Name { get; set; }
        public string Type { get; set; }
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Back-reference that subclasses use to route their writes into the owning register view
        /// model.
        /// </summary>
        public CfgSlaveSimulatorRegisterViewModel Parent { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// No-op by default, so UpdateCommand does nothing on rows that do not override it.
        /// </summary>
        protected virtual void Update()
        {
        }

        #endregion
    }
}
