/*
 * Shows a slave's simulated ESC register data as a two-level list: register entries, each with its
 * bit-field sub-entries. Data flows from Settings.EscRegData through ConvertEscReg and
 * CreateEntries into EscEntries. Edits run the other way: an entry's Update calls
 * Parent.WriteItemValue, which writes through SimulatorData and then merges a rebuilt list into
 * the existing objects so bindings keep their targets. Refreshes that arrive while the view is
 * inactive are deferred through _isRefreshPending until the next activation. UseNoRegister
 * switches between loading the register from the online slave and clearing the stored data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using SeldaLor;
using EcResources;
using EcViewModel.DialogsVM;
using EcViewModel.DialogService;
using Logger = EcResources.Logger;

namespace EcViewModel.ItemVM
{
    public class CfgSlaveSimulatorRegisterViewModel : ViewModelBase
    {
        #region Members

        readonly TreeVM.SlaveViewModel _slaveVm;
        readonly MainDialogViewModel _mainDialogViewModel;
        /// <summary>
        /// Starts true so the first activation builds the list, and is set again when a
        /// notification arrives while this view is not the active one.
        /// </summary>
        bool _isRefreshPending;

        #endregion

        #region Constructor / destructor

        /// <summary>
        /// Nothing is built here; because the pending flag starts true, the entry list is created
        /// on the first OnActivation.
        /// </summary>
        public CfgSlaveSimulatorRegisterViewModel(MainDialogViewModel mainDialogViewModel, TreeVM.SlaveViewModel slaveVm)
        {
            if (Logger.InternalError.AssertArgument(mainDialogViewModel != null, "CfgSlaveSimulatorRegisterViewModel: mainDialogViewModel is null"))
                return;
            if (Logger.InternalError.AssertArgument(slaveVm != null, "CfgSlaveSimulatorRegisterViewModel: slaveVm is null"))
                return;
            _slaveVm = slaveVm;
            _mainDialogViewModel = mainDialogViewModel;
            _isRefreshPending = true;
        }

        #endregion

        #region EscEntry

        /// <summary>
        /// Dispatches on the runtime type: an Entry goes to the Entry overload and anything else is
        /// cast to SubEntry. After a successful write, the whole register is converted again and
        /// merged through UpdateItemsIfChanged rather than replaced, so rows that are still bound
        /// keep their identity.
        /// </summary>
        void WriteItemValue(object escRegItem, string newValue)
        {
            bool wasWritten = false;
            if (escRegItem is EcSlaveDiagEscReg.Entry)
                wasWritten = Slave.SimulatorData.WriteEscReg((EcSlaveDiagEscReg.Entry) escRegItem, newValue);
            else
                wasWritten = Slave.SimulatorData.WriteEscReg((EcSlaveDiagEscReg.SubEntry) escRegItem, newValue);
            if (wasWritten && Slave.SimulatorData.Settings.EscRegData != null)
            {
                var registerEntries = Slave.SimulatorData.ConvertEscReg(Slave.SimulatorData.Settings.EscRegData);
                ObservableCollection<EscEntry> items = CreateEntries(this, registerEntries);
                UpdateItemsIfChanged(items);
            }
        }

        #endregion

        #region EscEntry

        /// <summary>
        /// One register row; Index is the byte offset as four hex digits and SubItems holds the bit
        /// fields inside that register.
        /// </summary>
        public class EscEntry : EscEntryBase
        {
            #region Properties

            public string Index { get; set; }
            public ObservableCollection<EscSubEntry> SubItems { get; set; }
            public EcSlaveDiagEscReg.Entry Item { get; set; }

            #endregion

            #region EscEntryBase overrides

            /// <summary>
            /// The pending value is written as text; when an enum list exists and the pending value
            /// is an int, that int is an index into EnumValues, so a selection of 2 writes
            /// EnumValues[2].Value instead of "2".
            /// </summary>
            protected override void Update()
            {
                string escValue = _valueToWrite.ToString();
                if (EnumValues != null && _valueToWrite is int) // int == EnumValues Index
                {
                    escValue = EnumValues[(int) _valueToWrite].Value;
                }
                Parent.WriteItemValue(Item, escValue);
            }

            #endregion
        }

        #endregion

        #region EscSubEntry

        /// <summary>
        /// One bit field inside a register, addressed as byte:bit, written through the same parent
        /// path as a whole entry.
        /// </summary>
        public class EscSubEntry : EscEntryBase
        {
            #region Properties

            public string Address { get; set; }
            public string Bits { get; set; }
            public EcSlaveDiagEscReg.SubEntry SubItem { get; set; }

            #endregion

            #region EscEntryBase overrides

            /// <summary>
            /// Same enum-index rule as EscEntry.Update, but the write targets the sub-entry's model
            /// object.
            /// </summary>
            protected override void Update()
            {
                string escValue = _valueToWrite.ToString();
                if (EnumValues != null && _valueToWrite is int) // int == EnumValues Index
                {
                    escValue = EnumValues[(int) _valueToWrite].Value;
                }
                Parent.WriteItemValue(SubItem, escValue);
            }

            #endregion
        }

        #endregion

        #region Properties

        public EcSlave Slave
        {
            get { return _slaveVm.Slave; }
        }

        ObservableCollection<EscEntry> _escEntries;

        /// <summary>
        /// Raises a change only when a different collection instance is assigned; in-place merges
        /// do not go through here.
        /// </summary>
        public ObservableCollection<EscEntry> EscEntries
        {
            get { return _escEntries; }
            set
            {
                if (_escEntries != value)
                {
                    _escEntries = value;
                    OnPropertyChanged("EscEntries");
                }
            }
        }

        /// <summary>
        /// Turning the flag off loads the online register and then stores false, even if that load
        /// was declined or the connection failed. Turning it on happens only when the user confirms
        /// the clear; if they decline, the setting stays as it was, but the change notification
        /// below still fires, so a bound control snaps back to the stored value.
        /// </summary>
        public bool UseNoRegister
        {
            get { return Slave.SimulatorData.Settings.UseNoRegister; }
            set
            {
                if (Slave.SimulatorData.Settings.UseNoRegister != value)
                {
                    if (value == false) // Load
                    {
                        LoadOnlineRegister();
                        Slave.SimulatorData.Settings.UseNoRegister = false;
                        Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
                    }
                    else // Clear
                    {
                        if (ClearRegister())
                        {
                            Slave.SimulatorData.Settings.UseNoRegister = true;
                            Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
                            Update();
                        }
                    }
                    OnPropertyChanged("UseNoRegister");
                }
            }
        }

        #endregion

        #region ViewModelBase overrides

        /// <summary>
        /// Runs a deferred refresh at most once per pending notification.
        /// </summary>
        public override void OnActivation()
        {
            base.OnActivation();
            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                Update();
            }
        }

        public override void OnRefresh()
        {
            Update();
        }

        ICommand _loadOnlineRegisterCommand;

        /// <summary>
        /// Returns an command to execute the LoadOnlineRegister command.
        /// </summary>
        public ICommand LoadOnlineRegisterCommand
        {
            // Created lazily on first access, and the same command instance is returned
            // afterwards.
            get { return _loadOnlineRegisterCommand ?? (_loadOnlineRegisterCommand = new RelayCommand(param => LoadOnlineRegister(), param => CanLoadOnline)); }
        }

        /// <summary>
        /// Checks if command can be executed
        /// </summary>
        public bool CanLoadOnline
        {
            get { return true; }
        }

        /// <summary>
        /// Reacts only to simulator tab changes and slave state changes: it updates at once if this
        /// is the active view, and otherwise defers until OnActivation.
        /// </summary>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            if (code == NotificationCode.EOnSimulatorTabChanged || code == NotificationCode.ESlaveStateChanged)
            {
                if (_slaveVm.MainDialogVm != null && _slaveVm.MainDialogVm.IsActiveView(this))
                    Update();
                else
                    _isRefreshPending = true;
            }
        }

        #endregion

        #region ICommand Handler

        /// <summary>
        /// Replaces the list wholesale instead of merging. If the register is in use but EscRegData
        /// is null, the current list is left as it is.
        /// </summary>
        void Update()
        {
            if (UseNoRegister == false)
            {
                if (Slave.SimulatorData.Settings.EscRegData != null)
                {
                    var registerEntries = Slave.SimulatorData.ConvertEscReg(Slave.SimulatorData.Settings.EscRegData);
                    ObservableCollection<EscEntry> items = CreateEntries(this, registerEntries);
                    if (items != null)
                        EscEntries = items;
                }
            }
            else
            {
                EscEntries = null;
            }

            // An empty property name tells bindings that every property may have changed.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Clears the register data menmory.
        /// </summary>
        /// <returns>If register was cleared, returns <value>true</value>, otherwise <value>false</value>.</returns>
        bool ClearRegister()
        {
            // Only Yes clears; No and Cancel both leave the data untouched and return false. The
            // cleared settings are persisted at once.
            if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_mainDialogViewModel, LangMan[6925].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Slave.SimulatorData.Settings.EscRegData = null;
                Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the online register of a configured slave.
        /// </summary>
        public void LoadOnlineRegister()
        {
            // Asks for confirmation only when register data already exists; with none stored, it
            // proceeds directly to reading.
            var result = MessageBoxResult.Yes;
            if (Slave.SimulatorData.Settings.EscRegData != null)
                result = ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_mainDialogViewModel, LangMan[6925].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes) // Read and Load
            {
                bool connect = false;
                bool generateOnline = false;
                // Connecting runs first under its own progress dialog; if it fails, the method
                // returns without generating or disconnecting.
                ProgressDialogViewModelHelper.Show(_mainDialogViewModel, LangMan[1051].Text, () =>
                {
                    connect = Slave.SimulatorData.Connect();
                });
                if (connect == false)
                    return;
                ProgressDialogViewModelHelper.Show(_mainDialogViewModel, LangMan[3412].Text, () =>
                {
                    generateOnline = Slave.SimulatorData.GenerateOnlineRegister();
                });
                // Disconnects after generation whatever generation returned, and then rebuilds the
                // list from whatever EscRegData now holds.
                Slave.SimulatorData.Disconnect();
                if (Slave.SimulatorData.Settings.EscRegData != null)
                {
                    var registerEntries = Slave.SimulatorData.ConvertEscReg(Slave.SimulatorData.Settings.EscRegData);
                    ObservableCollection<EscEntry> entries = CreateEntries(this, registerEntries);
                    if (entries != null)
                        EscEntries = entries;
                }
            }
        }

        /// <summary>
        /// Merges a freshly built list into the current one. The collection is replaced if there is
        /// no list yet, if the entry counts differ, or if any position has a different Index or a
        /// different number of sub-entries. Otherwise the existing objects are patched in place.
        /// </summary>
        void UpdateItemsIfChanged(ObservableCollection<EscEntry> items)
        {
            if (_escEntries == null)
            {
                EscEntries = items;
                return;
            }

            if (_escEntries.Count != items.Count)
            {
                EscEntries = items;
                return;
            }

            for (int i= 0; i < _escEntries.Count; i++)
            {
                EscEntry eItems = _escEntries[i];
                EscEntry nItems = items[i];

                // EscValue differ
                if (eItems.Index != nItems.Index)
                {
                    EscEntries = items;
                    return;
                }

                // Matching is by display text: Value and ValueToWrite are copied only when the
                // string forms differ.
                if (!eItems.ValueAsString.Equals(nItems.ValueAsString))
                {
                    eItems.Value = nItems.Value;
                    eItems.ValueToWrite = nItems.ValueToWrite;
                    eItems.ValueAsString = nItems.ValueAsString;
                }

                // EscSubValue differ
                if (eItems.SubItems.Count != nItems.SubItems.Count)
                {
                    EscEntries = items;
                    return;
                }

                for (int j= 0; j < eItems.SubItems.Count; j++)
                {
                    if (!eItems.SubItems[j].ValueAsString.Equals(nItems.SubItems[j].ValueAsString))
                    {
                        eItems.SubItems[j].Value = nItems.SubItems[j].Value;
                        eItems.SubItems[j].ValueToWrite = nItems.SubItems[j].ValueToWrite;
                        eItems.SubItems[j].ValueAsString = nItems.SubItems[j].ValueAsString;
                    }
                    // The model reference is always refreshed, so the next write targets the newly
                    // converted object even when the text was unchanged.
                    eItems.SubItems[j].SubItem = nItems.SubItems[j].SubItem;
                }

                // Points the row at the fresh model entry for the same reason as its sub-entries.
                eItems.Item = nItems.Item;
            }
        }


        #endregion

        #region Static methods

        /// <summary>
        /// Returns an empty collection, never null, when the input is null. An empty enum list
        /// becomes null, so Update writes the raw value text. ValueToWrite starts equal to Value,
        /// so an untouched write sends the current value.
        /// </summary>
        public static ObservableCollection<EscEntry> CreateEntries(CfgSlaveSimulatorRegisterViewModel vm, List<EcSlaveDiagEscReg.Entry> escRegisterEntries)
        {
            var entries = new ObservableCollection<EscEntry>();
            if (escRegisterEntries == null)
                return entries;

            foreach (EcSlaveDiagEscReg.Entry escRegItem in escRegisterEntries)
            {
                var entry = new EscEntry
                {
                    Parent = vm,
                    Item = escRegItem,
                    Index = String.Format("0x{0:X4}", escRegItem.ByteOffset),
                    Name = escRegItem.Name,
                    ReadOnly = escRegItem.ReadOnly,
                    Value = escRegItem.Value,
                    ValueToWrite = escRegItem.Value,
                    EnumValues = (escRegItem.EnumValues.Count > 0) ? escRegItem.EnumValues : null,
                    ValueAsString = escRegItem.ValueAsString,
                    Type = escRegItem.Type,
                    SubItems = new ObservableCollection<EscSubEntry>()
                };
                entries.Add(entry);

                foreach (var subItem in escRegItem.SubEntries)
                {
                    var subEntryName = string.Empty;
                    var subEntryAddress = string.Empty;
                    var subEntryBits = string.Empty;
                    var subEntryValue = string.Empty;
                    var subEntryReadOnly = false;
                    // Combines byte and bit offsets into one absolute bit number so a bit offset
                    // of 8 or more carries into the following byte.
                    uint subAbsAdr = escRegItem.ByteOffset * 8 + subItem.BitOffset;
                    // Example: ByteOffset 0x0120 (288) and BitOffset 11 give 2315; 2315 / 8 = 289
                    // and 2315 % 8 = 3, so the address reads "0x0121:03".
                    subEntryAddress = String.Format("0x{0:X4}:{1:D2}", Convert.ToInt32(subAbsAdr / 8), subAbsAdr % 8);
                    subEntryBits = subItem.Bits;
                    subEntryName = subItem.Name;
                    subEntryValue = subItem.ValueAsString;
                    subEntryReadOnly = subItem.ReadOnly;

                    var subEntry = new EscSubEntry
                    {
                        Parent = vm,
                        SubItem = subItem,
                        Address = subEntryAddress,
                        Bits = subEntryBits,
                        Name = subEntryName,
                        ReadOnly = subEntryReadOnly,
                        Value = subItem.Value,
                        ValueToWrite = subItem.Value,
                        EnumValues = (subItem.EnumValues.Count > 0) ? subItem.EnumValues : null,
                        ValueAsString = subEntryValue,
                        Type = subItem.Type
                    };
                    entry.SubItems.Add(subEntry);
                }
            }
            return entries;
        }
        #endregion
    }
}
