using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;
using EcViewModel.ItemVM;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits a CoE init command: the object (index/subindex, picked from the object dictionary of
    /// the slave), write or read access, complete access, the value, the comment and the state
    /// transitions. The value is kept as a byte array string; InitCmdValue and DataAsString give it
    /// typed and formatted by the selected object.
    /// </summary>
    public class InitCmdEditDialogViewModel : DialogViewModelBase
    {
        private EcSlaveCfgCoe.OdEntry _selectedOdEntry;
        private EcSlaveCfgCoe.OdSubEntry _selectedOdSubEntry;
        private EAccessMode _selectedAccessMode;
        private string _initCmdValueAsString;

        public enum EAccessMode
        {
            EWrite,
            ERead
        }

        public InitCmdEditDialogViewModel(InitCmdsViewModel parent, bool isWrite, IEnumerable<EcSlaveCfgCoe.OdEntry> odEntries)
        {
            AccessMode = new[] { EAccessMode.EWrite, EAccessMode.ERead };
            _selectedAccessMode = isWrite ? EAccessMode.EWrite : EAccessMode.ERead;
            OdEntries = odEntries != null ? odEntries.ToList() : new List<EcSlaveCfgCoe.OdEntry>();
        }

        public List<EcSlaveCfgCoe.OdEntry> OdEntries { get; private set; }

        public EcSlaveCfgCoe.OdEntry SelectedOdEntry
        {
            get { return _selectedOdEntry; }
            set
            {
                if (_selectedOdEntry == value)
                    return;
                _selectedOdEntry = value;
                OnPropertyChanged("SelectedOdEntry");
                if (value != null)
                {
                    Index = value.Index;
                    OnPropertyChanged("Index");
                }
                SelectedOdSubEntry = value != null && value.SubEntries != null ? value.SubEntries.FirstOrDefault() : null;
            }
        }

        public EcSlaveCfgCoe.OdSubEntry SelectedOdSubEntry
        {
            get { return _selectedOdSubEntry; }
            set
            {
                if (_selectedOdSubEntry == value)
                    return;
                _selectedOdSubEntry = value;
                if (value != null)
                {
                    SubIndex = value.SubIndex;
                    OnPropertyChanged("SubIndex");
                }
                OnPropertyChanged("SelectedOdSubEntry");
                OnPropertyChanged("IsWriteAccess");
                OnPropertyChanged("InitCmdEnumValues");
                OnPropertyChanged("InitCmdValue");
                OnPropertyChanged("DataAsString");
            }
        }

        public uint Index { get; set; }

        public uint SubIndex { get; set; }

        public string Comment { get; set; }

        public bool CompleteAccess { get; set; }

        public bool TransitionItoP { get; set; }

        public bool TransitionPtoS { get; set; }

        public bool TransitionStoO { get; set; }

        public bool TransitionStoP { get; set; }

        public bool TransitionOtoS { get; set; }

        /// <summary>
        /// When set, OK needs a value the selected object can read.
        /// </summary>
        public bool Validate { get; set; }

        public bool EditMode { get; set; }

        /// <summary>
        /// AccessMode[0] writes (download), AccessMode[1] reads (upload).
        /// </summary>
        public EAccessMode[] AccessMode { get; private set; }

        public EAccessMode SelectedAccessMode
        {
            get { return _selectedAccessMode; }
            set
            {
                if (_selectedAccessMode == value)
                    return;
                _selectedAccessMode = value;
                OnPropertyChanged("SelectedAccessMode");
                OnPropertyChanged("IsValueEnabled");
            }
        }

        /// <summary>
        /// A value is sent only by a write command.
        /// </summary>
        public bool IsValueEnabled
        {
            get { return SelectedAccessMode == EAccessMode.EWrite; }
        }

        /// <summary>
        /// Whether the selected object can be written in any state.
        /// </summary>
        public bool IsWriteAccess
        {
            get
            {
                return SelectedOdSubEntry != null && SelectedOdSubEntry.Flags != null &&
                       SelectedOdSubEntry.Flags.Any(f => f == EcEniSlaveCoe.ECoeOdFlags.EPreOpAccessWrite ||
                                                         f == EcEniSlaveCoe.ECoeOdFlags.ESafeOpAccessWrite ||
                                                         f == EcEniSlaveCoe.ECoeOdFlags.EOpAccessWrite);
            }
        }

        /// <summary>
        /// The value as byte array string.
        /// </summary>
        public string InitCmdValueAsString
        {
            get { return _initCmdValueAsString; }
            set
            {
                if (_initCmdValueAsString == value)
                    return;
                _initCmdValueAsString = value;
                OnPropertyChanged("InitCmdValueAsString");
                OnPropertyChanged("InitCmdValue");
                OnPropertyChanged("DataAsString");
            }
        }

        /// <summary>
        /// The value typed by the selected object; without an object it is the byte array string.
        /// </summary>
        public object InitCmdValue
        {
            get
            {
                if (SelectedOdSubEntry == null || string.IsNullOrEmpty(InitCmdValueAsString))
                    return InitCmdValueAsString;
                return SelectedOdSubEntry.ByteArrayStringToValue(InitCmdValueAsString);
            }
            set
            {
                InitCmdValueAsString = SelectedOdSubEntry != null
                    ? SelectedOdSubEntry.ValueToByteArrayString(value)
                    : EcTypeConverter.ConvertToByteArrayAsString(value);
            }
        }

        /// <summary>
        /// The value formatted by the selected object, or null without an object.
        /// </summary>
        public string DataAsString
        {
            get
            {
                if (SelectedOdSubEntry == null || string.IsNullOrEmpty(InitCmdValueAsString))
                    return null;
                return SelectedOdSubEntry.ValueToFormattedString(InitCmdValue);
            }
        }

        public IEnumerable InitCmdEnumValues
        {
            get { return SelectedOdSubEntry != null ? SelectedOdSubEntry.EnumValues : null; }
        }

        public override bool CanOk
        {
            get
            {
                if (!Validate || !IsValueEnabled || SelectedOdSubEntry == null)
                    return true;
                try
                {
                    SelectedOdSubEntry.ByteArrayStringToValue(InitCmdValueAsString);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Selects the object with the index and subindex, if the object dictionary has it.
        /// </summary>
        public void PreSelectItem(uint index, uint subIndex)
        {
            EcSlaveCfgCoe.OdEntry entry = OdEntries.FirstOrDefault(e => e.Index == index);
            if (entry == null)
                return;
            SelectedOdEntry = entry;
            EcSlaveCfgCoe.OdSubEntry subEntry = entry.SubEntries != null ? entry.SubEntries.FirstOrDefault(s => s.SubIndex == subIndex) : null;
            if (subEntry != null)
                SelectedOdSubEntry = subEntry;
            Index = index;
            SubIndex = subIndex;
        }
    }
}
