using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;
using EcViewModel.ItemVM;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits a SoE init command: the IDN (picked from the SoE object dictionary of the slave),
    /// the channel, the value, the comment and the state transitions. The value is kept as a byte
    /// array string; InitCmdValue and DataAsString give it typed and formatted by the IDN.
    /// </summary>
    public class SoEInitCmdEditDialogViewModel : DialogViewModelBase
    {
        private EcSlaveCfgSoe.OdEntry _initCmdSoeOdValue;
        private string _initCmdValueAsString;

        public SoEInitCmdEditDialogViewModel(InitCmdsViewModel parent, EcSlaveCfgSoe.InitCmd initCmd)
        {
            OdEntries = parent.Slave.SoeData.OdEntries ?? new List<EcSlaveCfgSoe.OdEntry>();
        }

        public List<EcSlaveCfgSoe.OdEntry> OdEntries { get; private set; }

        /// <summary>
        /// The object of the IDN; a list object has more than one sub entry.
        /// </summary>
        public EcSlaveCfgSoe.OdEntry InitCmdSoeOdValue
        {
            get { return _initCmdSoeOdValue; }
            set
            {
                if (_initCmdSoeOdValue == value)
                    return;
                _initCmdSoeOdValue = value;
                if (value != null)
                {
                    Idn = value.Index;
                    OnPropertyChanged("Idn");
                }
                OnPropertyChanged("InitCmdSoeOdValue");
                OnPropertyChanged("InitCmdEnumValues");
                OnPropertyChanged("InitCmdValue");
                OnPropertyChanged("DataAsString");
            }
        }

        public uint Idn { get; set; }

        public uint Chn { get; set; }

        public string Comment { get; set; }

        public bool TransitionItoP { get; set; }

        public bool TransitionPtoS { get; set; }

        public bool TransitionStoO { get; set; }

        public bool EditMode { get; set; }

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

        private EcSlaveCfgSoe.OdSubEntry ValueEntry
        {
            get
            {
                return InitCmdSoeOdValue != null && InitCmdSoeOdValue.SubEntries != null && InitCmdSoeOdValue.SubEntries.Count == 1
                    ? InitCmdSoeOdValue.SubEntries[0]
                    : null;
            }
        }

        /// <summary>
        /// The value typed by the IDN; for a list or without an IDN it is the byte array string.
        /// </summary>
        public object InitCmdValue
        {
            get
            {
                if (ValueEntry == null || string.IsNullOrEmpty(InitCmdValueAsString))
                    return InitCmdValueAsString;
                return ValueEntry.ByteArrayStringToValue(InitCmdValueAsString);
            }
            set
            {
                InitCmdValueAsString = ValueEntry != null
                    ? ValueEntry.ValueToByteArrayString(value)
                    : EcTypeConverter.ConvertToByteArrayAsString(value);
            }
        }

        /// <summary>
        /// The value formatted by the IDN, or null for a list or without an IDN.
        /// </summary>
        public string DataAsString
        {
            get
            {
                if (ValueEntry == null || string.IsNullOrEmpty(InitCmdValueAsString))
                    return null;
                return ValueEntry.ValueToFormattedString(InitCmdValue);
            }
        }

        public IEnumerable InitCmdEnumValues
        {
            get { return ValueEntry != null ? ValueEntry.EnumValues : null; }
        }

        /// <summary>
        /// Selects the object of the IDN, if the object dictionary has it.
        /// </summary>
        public void PreSelectItem(uint idn)
        {
            EcSlaveCfgSoe.OdEntry entry = OdEntries.FirstOrDefault(e => e.Index == idn);
            if (entry != null)
                InitCmdSoeOdValue = entry;
            Idn = idn;
        }
    }
}
