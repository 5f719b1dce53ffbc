/*
 * Shows and edits the CoE object dictionary held in a slave's simulator data. When the default
 * offline dictionary is in use the list is empty; otherwise it is built from the stored profile.
 * The profile is deserialized, ConvertOd turns it into OD entries, and UpdateCoeEntries maps those
 * into CoeEntry rows with CoeSubEntry children, published through CoeObjects. Offline and online
 * loading replace the list once the user confirms overwriting an existing profile. An edited row's
 * UpdateCommand calls WriteItemValue, which re-reads the profile and copies changed values into
 * the rows already bound to the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using EcEniEngine;
using EcEniEngine.Xml.Esi;
using EcResources.Logger;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using EcViewModel.TreeVM;
using SeldaLor;

namespace EcViewModel.ItemVM
{
	/// <summary>
	/// The EC-SlaveConfigurator CoE Simulator data viewmodel class
	/// </summary>
	public class CfgSlaveSimulatorCoeViewModel : ViewModelBase
	{
		#region Class fields

		/// <summary>
		/// Owner for every message box and progress dialog this view model opens.
		/// </summary>
		private readonly MainDialogViewModel _mainDialogViewModel;

		/// <summary>
		/// Supplies the slave whose simulator data is shown, and the main dialog used to check
		/// whether this view is active.
		/// </summary>
		private readonly SlaveViewModel _slaveVm;

		/// <summary>
		/// Set by the constructor and by tab-change notifications that arrive while the view is
		/// hidden; OnActivation consumes it so Update runs once when the view comes on top.
		/// </summary>
		private bool _isRefreshPending;

		/// <summary>
		/// Created on first access to LoadOfflineOdCommand and reused afterwards, so bindings
		/// always get the same command instance.
		/// </summary>
		private ICommand _loadOfflineOdCommand;

		private ICommand _loadOnlineOdCommand;

		/// <summary>
		/// Stays null while the default offline dictionary is in use; UpdateItemsIfChanged reads
		/// this field directly instead of the property.
		/// </summary>
		private ObservableCollection<CoeEntry> _coeObjects;

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="mainDialogViewModel">The parent main dialog viewmodel</param>
		/// <param name="slaveVm">The parent slave viewmodel</param>
		public CfgSlaveSimulatorCoeViewModel(MainDialogViewModel mainDialogViewModel, SlaveViewModel slaveVm)
		{
			// A true result from AssertArgument ends construction at once, so every field below
			// keeps its default value.
			if (InternalError.AssertArgument(mainDialogViewModel != null, "CfgSlaveSimulatorCoeViewModel: mainDialogViewModel is null"))
			{
				return;
			}
			if (InternalError.AssertArgument(slaveVm != null, "CfgSlaveSimulatorCoeViewModel: slaveVm is null"))
			{
				return;
			}

		    // Two localized labels, held at positions 0 and 1.
		    BoolEnumValues = new List<string>
		    {
		        LangMan[20015].Text,
                LangMan[20016].Text
		    };

		    _slaveVm = slaveVm;
			_mainDialogViewModel = mainDialogViewModel;
			// Makes the first activation build the list.
			_isRefreshPending = true;
		}

		#region Public properties

		/// <summary>
		/// Gets the current Slave object
		/// </summary>
		public EcSlave Slave
		{
			get
			{
				// Read through the slave view model on every access, so it always reflects that
				// view model's current slave.
				return _slaveVm.Slave;
			}
		}

		/// <summary>
		/// CoE Strorage
		/// </summary>
		public ObservableCollection<CoeEntry> CoeObjects
		{
			get
			{
				return _coeObjects;
			}
			set
			{
				// Compares references, so assigning a newly built collection always raises the
				// change, even if its contents are equal.
				if (_coeObjects != value)
				{
					_coeObjects = value;
					OnPropertyChanged("CoeObjects");
				}
			}
		}

		/// <summary>
		/// Flag for use default values
		/// </summary>
		public bool UseDefaultOfflineOd
		{
			get
			{
				// The flag is stored in the slave's simulator settings, not in this view model.
				return Slave.SimulatorData.Settings.UseDefaultOfflineOd;
			}
			set
			{
				if (Slave.SimulatorData.Settings.UseDefaultOfflineOd != value)
				{
					// Switching the default off generates an offline dictionary through
					// LoadOfflineOd. The flag is then cleared and the settings saved, even if the
					// user declined the prompt or generation returned null.
					if (!value)
					{
						LoadOfflineOd();
						Slave.SimulatorData.Settings.UseDefaultOfflineOd = false;
						Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
					}
					else
					{
						// Switching the default on only takes effect if ClearProfile gets a Yes.
						// If the user declines, the stored flag stays unchanged, and the change
						// notification below makes the bound control read it back.
						if (ClearProfile())
						{
							Slave.SimulatorData.Settings.UseDefaultOfflineOd = true;
							Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
							Update();
						}
					}

					// Raised in every branch so the view rereads the getter, whether or not the
					// stored flag changed.
					OnPropertyChanged("UseDefaultOfflineOd");
				}
			}
		}

		/// <summary>
		/// List of Bool values
		/// </summary>
		public List<string> BoolEnumValues { get; set; }

		#endregion

		#region Base class overrides

		/// <summary>
		/// Notification when view is on top
		/// </summary>
		public override void OnActivation()
		{
			base.OnActivation();

			if (_isRefreshPending)
			{
				// Cleared before Update, so a refresh triggered during Update leaves no pending
				// refresh behind.
				_isRefreshPending = false;
				Update();
			}
		}

		/// <summary>
		/// Plugin-override: Refreshes all controls
		/// <remarks>Plugin-implementation:
		/// This function is called when the framework needs to refresh all controls
		/// </remarks>
		/// </summary>
		public override void OnRefresh()
		{
			Update();
		}

		#endregion

		#region ICommands

		/// <summary>
		/// Gets the LoadOfflineOdCommand command
		/// </summary>
		public ICommand LoadOfflineOdCommand
		{
			get
			{
				// Built lazily with no CanExecute, so offline loading is always enabled.
				return _loadOfflineOdCommand ?? (_loadOfflineOdCommand = new RelayCommand(param =>
				{
					LoadOfflineOd();
				}));
			}
		}

		/// <summary>
		/// Gets the LoadOnlineOdCommand command
		/// </summary>
		public ICommand LoadOnlineOdCommand
		{
			get
			{
				// The second lambda is the CanExecute predicate and defers to CanLoadOnline.
				return _loadOnlineOdCommand ?? (_loadOnlineOdCommand = new RelayCommand(
					 param =>
					 {
						 LoadOnlineOd();
					 },
					 param =>
					 {
						 return CanLoadOnline;
					 }));
			}
		}

		/// <summary>
		/// Gets a value indicating if the LoadOnlineOd command can be executed
		/// </summary>
		public bool CanLoadOnline
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Event that is called on a generic device notification
		/// </summary>
		/// <param name="code">The notification code</param>
		/// <param name="data">The notification data</param>
		/// <param name="msg">The notification message</param>
		public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
		{
			if (code == NotificationCode.EOnSimulatorTabChanged || code == NotificationCode.EOnSimulatorTabChanged)
			{
				// A tab change refreshes at once only when this view is the active one; otherwise
				// the refresh waits until OnActivation.
				if (_slaveVm.MainDialogVm != null && _slaveVm.MainDialogVm.IsActiveView(this))
				{
					Update();
				}
				else
				{
					_isRefreshPending = true;
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Rebuilds the list from the stored profile unless the default dictionary is in use. If no
		/// profile is stored, the current list is kept as is. In default mode the list is set to
		/// null.
		/// </summary>
		private void Update()
		{
			if (!UseDefaultOfflineOd)
			{
				// Check if we have a Profile stored
				if (Slave.SimulatorData.Settings.Profile != null)
				{
					// The profile is deserialized, converted into OD entries, and mapped into
					// rows; the same three steps appear wherever the list is rebuilt from the
					// profile.
					var eepromDataXml = Slave.SimulatorData.DeserializeProfile(Slave.SimulatorData.Settings.Profile);

				    var eepromDataEntries = Slave.SimulatorData.ConvertOd(eepromDataXml);

				    CoeObjects = UpdateCoeEntries(this, eepromDataEntries);
				}
			}
			else
			{
				CoeObjects = null;
			}

			// An empty property name tells bindings that all properties changed, so flags and
			// commands are re-read as well.
			OnPropertyChanged("");
		}

		/// <summary>
		/// Loads the offline CoE data
		/// </summary>
		public void LoadOfflineOd()
		{
			// Starts as Yes so that, with no stored profile, generation runs without a prompt;
			// only a Yes answer continues, and No or Cancel leave everything unchanged.
			var answer = MessageBoxResult.Yes;
			if (Slave.SimulatorData.Settings.Profile != null)
			{
				answer = ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_mainDialogViewModel,
					LangMan[6925].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
			}
			if (answer == MessageBoxResult.Yes)
			{
			    // A null result aborts and keeps the current list. Otherwise the rows are built
			    // from the generated dictionary itself, not from the stored profile.
			    var generatedOd = Slave.SimulatorData.GenerateOfflineOd();
                if (generatedOd == null)
			    {
			        return;
			    }

			    var dataEntriesToUse = Slave.SimulatorData.ConvertOd(generatedOd);

			    CoeObjects = UpdateCoeEntries(this, dataEntriesToUse);
			}
		}

		/// <summary>
		/// Loads the online CoE data
		/// </summary>
		public void LoadOnlineOd()
		{
			var answer = MessageBoxResult.Yes;
			if (Slave.SimulatorData.Settings.Profile != null)
			{
				answer = ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_mainDialogViewModel,
					LangMan[6925].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
			}
			if (answer == MessageBoxResult.Yes)
			{
			    // Set inside the lambdas run by the progress dialogs and read after each Show call
			    // returns.
			    var connect = false;
			    var generateOnline = false;

			    ProgressDialogViewModelHelper.Show(_mainDialogViewModel, LangMan[1051].Text,
			        () =>
			            connect = Slave.SimulatorData.Connect(), true, false);

			    // A failed connect stops here, before generation, and no Disconnect is issued.
			    if (!connect)
				{
					return;
				}

				ProgressDialogViewModelHelper.Show(_mainDialogViewModel, LangMan[3602].Text,
					() => generateOnline = Slave.SimulatorData.GenerateOnlineCoe(), true, false);

				// Disconnects once generation has run, whether it succeeded or not, and before its
				// result is checked.
				Slave.SimulatorData.Disconnect();

				if (!generateOnline)
				{
					return;
				}

				// The displayed list comes from the stored profile rather than from a return
				// value; if no profile is stored, the list is left unchanged.
				if (Slave.SimulatorData.Settings.Profile != null)
				{
					var eepromDataXml = Slave.SimulatorData.DeserializeProfile(Slave.SimulatorData.Settings.Profile);

				    var eepromDataEntries = Slave.SimulatorData.ConvertOd(eepromDataXml);

				    CoeObjects = UpdateCoeEntries(this, eepromDataEntries);
				}
			}
		}

	    /// <summary>
	    /// Maps OD entries into rows, one per entry that has subentries. With more than one
	    /// subentry, subentry 0 fills the row itself and each further subentry becomes a child.
	    /// With exactly one, the row takes its data and appends its unit to the row name. Entries
	    /// with no subentries produce no row. A null list gives an empty collection, never null.
	    /// Example: an entry with subentries 0, 1 and 2 yields one row carrying subentry 0's value,
	    /// plus two children with SubIndex 1 and 2.
	    /// </summary>
	    public ObservableCollection<CoeEntry> UpdateCoeEntries(CfgSlaveSimulatorCoeViewModel vm, List<EcEniSlaveCoe.CoeOdEntry> od)
	    {
	        var coeEntries = new ObservableCollection<CoeEntry>();

            if (od == null)
	        {
	            return coeEntries;
	        }

            foreach (var odit in od)
            {
                var odEntry = odit;
                var entry = new CoeEntry(vm, odEntry.Index, odEntry.Name);
                if (odit.SubEntries.Count > 1)
                {
                    entry.SubItems = new ObservableCollection<CoeSubEntry>();
                    foreach (var subit in odit.SubEntries)
                    {
                        // The first subentry is recognised by comparing it with SubEntries[0], and
                        // its data goes onto the row instead of into a child.
                        if (subit == odit.SubEntries[0])
                        {
                            var coeSub = subit;
                            entry.Value = ConvertValue(coeSub);
                            entry.MinValue = coeSub.MinValue;
                            entry.MaxValue = coeSub.MaxValue;
                            entry.EnumValues = coeSub.EnumValues;
                            entry.ValueAsString = coeSub.ValueToFormattedString(coeSub.Value);
                            entry.TypeAsString = coeSub.TypeAsString;
                            entry.ValueToWrite = coeSub.Value;
                            entry.Flags = coeSub.FlagsAsString;
                            entry.Flags2 = coeSub.Flags;
                            // Keeps the source subentry so that Update can later format values
                            // with its ValueToFormattedString.
                            entry.CoeEntry = coeSub;
                        }
                        else
                        {
                            var coe = new CoeSubEntry(vm);
                            var subit1 = subit;
                            coe.SubIndex = subit1.SubIndex;
                            // A unit other than the empty string is shown in brackets after the
                            // name, for example "Speed" with unit "rpm" becomes "Speed [rpm]".
                            if (subit1.Unit != "")
                            {
                                coe.Name = subit1.Name + " [" + subit1.Unit + "]";
                            }
                            else
                            {
                                coe.Name = subit1.Name;
                            }
                            coe.Value = ConvertValue(subit1);
                            coe.MinValue = subit1.MinValue;
                            coe.MaxValue = subit1.MaxValue;
                            coe.EnumValues = subit1.EnumValues;
                            // A null value gives an empty ValueAsString here; a single-subentry
                            // row gets null in the same case.
                            coe.ValueAsString = subit1.Value != null ? subit1.ValueToFormattedString(subit1.Value) : "";
                            coe.ValueToWrite = subit1.Value;
                            coe.TypeAsString = subit1.TypeAsString;
                            coe.Flags = subit1.FlagsAsString;
                            coe.Flags2 = subit1.Flags;
                            // Links the child to its row's index, so the child writes to the pair
                            // (ParentIndex, SubIndex).
                            coe.ParentIndex = entry.Index;
                            coe.CoeEntry = subit1;
                            entry.SubItems.Add(coe);
                        }
                    }
                }
                else
                {
                    // Entries without subentries are skipped and never reach coeEntries.
                    if (odit.SubEntries.Count == 0)
                    {
                        continue;
                    }

                    var firstEntry = odit.SubEntries[0];
                    if (firstEntry.Unit != "")
                    {
                        entry.Name = entry.Name + " [" + firstEntry.Unit + "]";
                    }

                    entry.Value = ConvertValue(firstEntry);
                    entry.MinValue = firstEntry.MinValue;
                    entry.MaxValue = firstEntry.MaxValue;
                    entry.Unit = firstEntry.Unit;
                    entry.EnumValues = firstEntry.EnumValues;
                    entry.ValueAsString = firstEntry.Value != null ? firstEntry.ValueToFormattedString(firstEntry.Value) : null;
                    entry.ValueToWrite = firstEntry.Value;
                    entry.TypeAsString = firstEntry.TypeAsString;
                    entry.Flags = firstEntry.FlagsAsString;
                    entry.Flags2 = firstEntry.Flags;
                    entry.CoeEntry = firstEntry;
                }

                coeEntries.Add(entry);
            }
	        return coeEntries;
	    }

        /// <summary>
        /// Values of PDO-mapping and enum types pass through Convert.ToBoolean: true becomes 0 and
        /// false becomes 1, so a stored value of 1 gives 0 and 0 gives 1. Values of every other
        /// type are returned unchanged.
        /// </summary>
        private object ConvertValue(EcEniSlaveCoe.CoeOdSubEntry firstEntry)
        {
            if (firstEntry.Type == EcEniCoeOdDataType.EPdoMapping ||
                firstEntry.Type == EcEniCoeOdDataType.EEnum)
            {
                if (Convert.ToBoolean(firstEntry.Value))
                {
                    return 0;
                }
                return 1;
            }
            return firstEntry.Value;
        }

        /// <summary>
        /// Asks for confirmation; only Yes clears the stored profile and saves the settings.
        /// Returns whether the profile was cleared.
        /// </summary>
        private bool ClearProfile()
		{
			var answer = ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_mainDialogViewModel,
					LangMan[6925].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
			if (answer == MessageBoxResult.Yes)
			{
				Slave.SimulatorData.Settings.Profile = null;
				Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
				return true;
			}

			return false;
		}

        /// <summary>
        /// Called by a row's Update with the target index, subindex, new value and type name. A
        /// null write result counts as failure: the user is told, and the whole list is rebuilt
        /// from the stored profile, so the edited value is replaced by the stored one. On success
        /// the profile is re-read and merged into the existing rows.
        /// </summary>
        internal void WriteItemValue(EcEniSlaveCoe.CoeOdSubEntry coeEntry, uint index, uint? subindex, object valueToWrite, string type)
        {
            var writeResult = Slave.SimulatorData.WriteCoeEntryValue(coeEntry, index, subindex, valueToWrite, type);
            if (writeResult == null)
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_mainDialogViewModel,
                    LangMan[6926].Text, EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Question);

                var od = Slave.SimulatorData.DeserializeProfile(Slave.SimulatorData.Settings.Profile);

                var dataEntriesToUse = Slave.SimulatorData.ConvertOd(od);

                CoeObjects = UpdateCoeEntries(this, dataEntriesToUse);
                return;
            }

		    var profile = Slave.SimulatorData.DeserializeProfile(Slave.SimulatorData.Settings.Profile);

		    var odEntries = Slave.SimulatorData.ConvertOd(profile);

		    var items = UpdateCoeEntries(this, odEntries);

			UpdateItemsIfChanged(items);
		}

		/// <summary>
		/// Leaves the list alone if either collection is null. A different row count replaces the
		/// whole collection. Otherwise each current row is matched to a new row by Index, and its
		/// value, pending value and formatted text are copied only if the formatted text differs.
		/// Only top-level rows are compared; their SubItems collections are not touched.
		/// </summary>
		private void UpdateItemsIfChanged(ObservableCollection<CoeEntry> items)
		{
			if (_coeObjects == null || items == null)
			{
				return;
			}

		    if (_coeObjects.Count != items.Count)
			{
				CoeObjects = items;
				return;
			}

			foreach (var vmEntry in _coeObjects)
			{
				foreach (var newEntry in items)
				{
					if (vmEntry.Index == newEntry.Index)
					{
						// The static string.Equals treats two null strings as equal and never
						// throws on null.
						if (string.Equals(vmEntry.ValueAsString, newEntry.ValueAsString))
						{
							break;
						}

						vmEntry.Value = newEntry.Value;
						vmEntry.ValueToWrite = newEntry.ValueToWrite;
						vmEntry.ValueAsString = newEntry.ValueAsString;
						break;
					}
				}
			}
		}

		#endregion

		#region Helper class

		/// <summary>
		/// CoE normal entry
		/// </summary>
		public class CoeEntry : CoeEntryBase
        {
            /// <summary>
            /// Index of item
            /// </summary>
            public uint Index { get; set; }

            /// <summary>
            /// Object index as string
            /// </summary>
            public string IndexAsString
            {
                get
                {
                    // Upper-case hex padded to at least four digits: 4096 gives "0x1000", and
                    // 65536 gives "0x10000".
                    return string.Format("0x{0:X4}", Index);
                }
            }

            /// <summary>
            /// Subitems
            /// </summary>
            public ObservableCollection<CoeSubEntry> SubItems { get; set; }
            
            /// <summary>
            /// Starts with empty strings and no source subentry; UpdateCoeEntries fills the real
            /// data after construction.
            /// </summary>
            public CoeEntry(CfgSlaveSimulatorCoeViewModel parent, uint index, string name) : base(parent)
            {
                Index = index;
                Name = name;
                Value = null;
                ValueToWrite = null;
                ValueAsString = "";
                TypeAsString = "";
                CoeEntry = null;
            }

            /// <summary>
            /// Commits the edited ValueToWrite: it becomes Value, and ValueAsString is rebuilt from
            /// it. Byte arrays of ARRAY types use the byte-array converter; any other value uses
            /// the formatting of the source subentry. The value is then written through the parent.
            /// </summary>
            protected override void Update()
            {
                Value = ValueToWrite;
                ValueToWrite = ValueToWrite;
                if (TypeAsString.StartsWith("ARRAY") && ValueToWrite is byte[])
                {
                    ValueAsString = EcTypeConverter.ConvertByteArrayToString((byte[])ValueToWrite);
                }
                else
                {
                    ValueAsString = CoeEntry.ValueToFormattedString(Value);
                }
                // The row is always written with subindex 0.
                Parent.WriteItemValue(CoeEntry, Index, 0, ValueToWrite, TypeAsString);
            }
        }

        /// <summary>
        /// CoE subentry
        /// </summary>
        public class CoeSubEntry : CoeEntryBase
        {
            /// <summary>
            /// Parent index
            /// </summary>
            public uint ParentIndex { get; set; }

            /// <summary>
            /// Sub index
            /// </summary>
            public uint SubIndex { get; set; }

            /// <summary>
            /// Sub index as string
            /// </summary>
            public string SubIndexAsString
            {
                get
                {
                    // Decimal without padding, so subindex 5 shows as "5", unlike the hex row
                    // index.
                    return string.Format("{0}", SubIndex);
                }
            }

            public CoeSubEntry(CfgSlaveSimulatorCoeViewModel parent) : base(parent)
            {
            }

            /// <summary>
            /// Same commit sequence as the row's Update, but the write targets the child's own
            /// ParentIndex and SubIndex.
            /// </summary>
            protected override void Update()
            {
                Value = ValueToWrite;
                ValueToWrite = ValueToWrite;
                if (TypeAsString.StartsWith("ARRAY") && ValueToWrite is byte[])
                {
                    // Byte-array values of ARRAY types use the byte-array converter; any other
                    // value uses the formatting of the original sub-entry.
                    ValueAsString = EcTypeConverter.ConvertByteArrayToString((byte[])ValueToWrite);
                }
                else
                {
                    ValueAsString = CoeEntry.ValueToFormattedString(Value);
                }
                Parent.WriteItemValue(CoeEntry, ParentIndex, SubIndex, ValueToWrite, TypeAsString);
            }
        }
        #endregion
    }

    /// <summary>
    /// CoE entry base
    /// </summary>
    public class CoeEntryBase : ViewModelBase
    {
        /// <summary>
        /// Owning view model, fixed by the constructor, through which Update writes values.
        /// </summary>
        protected CfgSlaveSimulatorCoeViewModel Parent;

        /// <summary>
        /// Name and number pair whose ToString returns Name, so a list displays the name.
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

        private RelayCommand _updateCommand;

        public ICommand UpdateCommand
        {
            get
            {
                // Created lazily; runs the virtual Update, enabled through CanUpdate, which is
                // always true.
                return _updateCommand ?? (_updateCommand = new RelayCommand(param => Update(), param => CanUpdate));
            }
        }

        /// <summary>
        /// Name of item
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Object data
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Minimum value of coe item
        /// </summary>
        public object MinValue { get; set; }

        /// <summary>
        /// Maximum value of coe item
        /// </summary>
        public object MaxValue { get; set; }

        /// <summary>
        /// Unit information for the entry
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Enum value (only used for enum types)
        /// </summary>
        public System.Collections.IEnumerable EnumValues { get; set; }

        /// <summary>
        /// Entry flags
        /// </summary>
        public string Flags { get; set; }

        /// <summary>
        /// Entry flags - enum list
        /// </summary>
        public List<EcEniSlaveCoe.ECoeOdFlags> Flags2 { get; set; }

        /// <summary>
        /// String type
        /// </summary>
        public string TypeAsString { get; set; }

        /// <summary>
        /// Value as string
        /// </summary>
	    public string ValueAsString
	    {
		    get
		    {
			    return _valueAsString;
		    }
		    set
		    {
			    // Raises the change only when the text really differs, using string equality.
			    if (_valueAsString != value)
			    {
				    _valueAsString = value;
				    OnPropertyChanged("ValueAsString");
			    }
		    }
	    }
	    private string _valueAsString;

        /// <summary>
        /// Raw value always exacly as slave delivered
        /// </summary>
        public EcEniSlaveCoe.CoeOdSubEntry CoeEntry { get; set; }

        /// <summary>
        /// Holds the edited value until UpdateCommand commits it. The != test compares object
        /// references, so a newly boxed equal number still counts as a change.
        /// </summary>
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

        private object _valueToWrite;
        
        public bool CanUpdate
        {
            get { return true; }
        }

        public CoeEntryBase(CfgSlaveSimulatorCoeViewModel parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// Does nothing here; CoeEntry and CoeSubEntry override it to commit and write.
        /// </summary>
        protected virtual void Update()
        { }
    }
}
