/*
 * Shows and edits a slave's simulated EEPROM, taken from the binary image stored in the simulator
 * settings. ConvertEeprom turns the stored bytes into entries, and CreateEntries wraps each one in
 * an EepromEntry row labelled with its hex offset; EepromEntries publishes the list. Offline and
 * online loading regenerate the image once the user confirms overwriting a stored one. A row's
 * UpdateCommand sends its ValueToWrite through WriteItemValue. After a successful write the image
 * is re-read, and changed values are copied into the rows already shown. Refreshes requested while
 * the view is hidden wait until it is activated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using SeldaLor;
using EcEniEngine;
using EcResources.Logger;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
	/// <summary>
	/// The EC-SlaveConfigurator Eeprom Simulator data viewmodel class
	/// </summary>
	public class CfgSlaveSimulatorEepromViewModel : ViewModelBase
	{
		#region Class fields

		/// <summary>
		/// Supplies the slave, and the main dialog used to check whether this view is active.
		/// </summary>
		private readonly SlaveViewModel _slaveVm;

		/// <summary>
		/// Owner for every message box and progress dialog opened here.
		/// </summary>
		private readonly MainDialogViewModel _mainDialogViewModel;

		/// <summary>
		/// Set at construction and by tab-change notifications received while hidden; OnActivation
		/// clears it and refreshes once.
		/// </summary>
		private bool _isRefreshPending;

		private ICommand _loadOfflineEepromCommand;

		private ICommand _loadOnlineEepromCommand;

		/// <summary>
		/// Null while the default offline EEPROM is in use; UpdateItemsIfChanged reads and replaces
		/// it.
		/// </summary>
		private ObservableCollection<EepromEntry> _eepromEntries;

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="mainDialogViewModel">The parent main dialog viewmodel</param>
		/// <param name="slaveVm">The parent slave viewmodel</param>
		public CfgSlaveSimulatorEepromViewModel(MainDialogViewModel mainDialogViewModel, SlaveViewModel slaveVm)
		{
			// A true result from AssertArgument ends construction here, so every field keeps its
			// default value.
			if (InternalError.AssertArgument(mainDialogViewModel != null, "CfgSlaveSimulatorEepromViewModel: mainDialogViewModel is null"))
			{
				return;
			}
			if (InternalError.AssertArgument(slaveVm != null, "CfgSlaveSimulatorEepromViewModel: slaveVm is null"))
			{
				return;
			}

			_slaveVm = slaveVm;
			_mainDialogViewModel = mainDialogViewModel;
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
				return _slaveVm.Slave;
			}
		}

		/// <summary>
		/// Eeprom entries storage
		/// </summary>
		public ObservableCollection<EepromEntry> EepromEntries
		{
			get
			{
				return _eepromEntries;
			}
			set
			{
				if (_eepromEntries != value)
				{
					_eepromEntries = value;
					OnPropertyChanged("EepromEntries");
				}
			}
		}

		/// <summary>
		/// Flag for use default values
		/// </summary>
		public bool UseDefaultOfflineEeprom
        {
			get
			{
				// The flag lives in the simulator settings and is read fresh on each access.
				return Slave.SimulatorData.Settings.UseDefaultOfflineEeprom;
			}
			set
			{
				if (Slave.SimulatorData.Settings.UseDefaultOfflineEeprom != value)
				{
					if (!value)
					{
						// Turning the default off runs offline generation, then clears the flag
						// and saves the settings even if the prompt was declined or generation
						// failed.
						LoadOfflineEeprom();
						Slave.SimulatorData.Settings.UseDefaultOfflineEeprom = false;
						Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
					}
					else
					{
						// Turning the default on only happens after ClearEeprom gets a Yes;
						// otherwise the stored flag stays, and the notification below makes the
						// control read it back.
						if (ClearEeprom())
						{
							Slave.SimulatorData.Settings.UseDefaultOfflineEeprom = true;
							Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
							Update();
						}
					}

					OnPropertyChanged("UseDefaultOfflineEeprom");
				}
			}
		}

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
				// Cleared before Update runs, so the refresh happens only once per pending
				// request.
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
		/// Gets the LoadOfflineEepromCommand command
		/// </summary>
		public ICommand LoadOfflineEepromCommand
		{
			get
			{
				return _loadOfflineEepromCommand ?? (_loadOfflineEepromCommand = new RelayCommand(param =>
				{
					LoadOfflineEeprom();
				}));
			}
		}

		/// <summary>
		/// Gets the LoadOnlineEepromCommand command
		/// </summary>
		public ICommand LoadOnlineEepromCommand
		{
			get
			{
				return _loadOnlineEepromCommand ?? (_loadOnlineEepromCommand = new RelayCommand(param =>
				{
					LoadOnlineEeprom();
				}, param =>
				   {
					   // CanExecute predicate for online loading.
					   return CanLoadOnline;
				   }));
			}
		}

		/// <summary>
		/// Gets a value indicating if the LoadOnlineEeprom command can be executed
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
				// Refreshes at once when this view is active; otherwise marks a refresh for the
				// next activation.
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
		/// Rebuilds the rows from the stored image unless the default EEPROM is in use. If no image
		/// is stored, the current rows are kept. In default mode the list is cleared to null.
		/// </summary>
		private void Update()
		{
			if (!UseDefaultOfflineEeprom)
			{
				// Check if we have a binary Eeprom stored
				if (Slave.SimulatorData.Settings.Eeprom != null)
				{
				    var entries = Slave.SimulatorData.ConvertEeprom(Slave.SimulatorData.Settings.Eeprom);

				    var eepromEntries = CreateEntries(this, entries);
					if (eepromEntries != null)
					{
						EepromEntries = eepromEntries;
					}
				}
			}
			else
			{
				EepromEntries = null;
			}

			// An empty name signals that every property changed, so all bindings re-read.
			OnPropertyChanged("");
		}

		/// <summary>
		/// Only a Yes answer clears the stored image and saves the settings; the return value tells
		/// the caller whether that happened.
		/// </summary>
		private bool ClearEeprom()
		{
			var answer = ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_mainDialogViewModel,
					LangMan[6925].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
			if (answer == MessageBoxResult.Yes)
			{
				Slave.SimulatorData.Settings.Eeprom = null;
				Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
				return true;
			}

			return false;
		}

		public void LoadOnlineEeprom()
		{
			// Starts as Yes so that, with no stored image, no prompt appears; No and Cancel abort.
			var answer = MessageBoxResult.Yes;
			if (Slave.SimulatorData.Settings.Eeprom != null)
			{
				answer = ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_mainDialogViewModel,
					LangMan[6925].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
			}
			if (answer == MessageBoxResult.Yes)
			{
				var connect = false;
				var generateOnline = false;

				// Each step runs inside a progress dialog, and its result is captured through the
				// local flags.
				ProgressDialogViewModelHelper.Show(_mainDialogViewModel, LangMan[1051].Text,
					() => connect = Slave.SimulatorData.Connect(), true, false);

				if (!connect)
				{
					return;
				}

				ProgressDialogViewModelHelper.Show(_mainDialogViewModel, LangMan[3412].Text,
					() => generateOnline = Slave.SimulatorData.GenerateOnlineEeprom(), true, false);

				// Disconnects after generation, before the stored image is read back.
				Slave.SimulatorData.Disconnect();

				// The rows are rebuilt from whatever image is stored after generation.
				if (Slave.SimulatorData.Settings.Eeprom != null)
				{
				    var entries = Slave.SimulatorData.ConvertEeprom(Slave.SimulatorData.Settings.Eeprom);

				    var eepromEntries = CreateEntries(this, entries);
                    if (eepromEntries != null)
					{
						EepromEntries = eepromEntries;
					}
				}
			}
		}

        /// <summary>
        /// Wraps each converted entry in a row whose Index is its offset in padded hex, so offset
        /// 28 becomes "0x001C". The row keeps the entry as Item for later writes. A null list gives
        /// an empty collection, never null.
        /// </summary>
        private ObservableCollection<EepromEntry> CreateEntries(CfgSlaveSimulatorEepromViewModel vm, List<EcSlaveDiagEeprom.Entry> eepromDataEntries)
        {
            var eepromEntries = new ObservableCollection<EepromEntry>();

            if (eepromDataEntries == null)
            {
                return eepromEntries;
            }

            foreach (var it in eepromDataEntries)
            {
                var entry = new EepromEntry
                {
                    Index = string.Format("0x{0:X4}", it.Offset),
                    Name = it.Name,
                    Value = it.Value,
                    ValueToWrite = it.Value,
                    ValueAsString = it.ValueAsString,
                    Type = it.Type,
                    Item = it,
                    Parent = vm
                };

                // At offset 0x001C a nonzero byte value gets the protocol names appended, for
                // example 12 becomes "12 (CoE; FoE)". Convert.ToByte throws OverflowException for
                // values above 255.
                if (entry.Index == "0x001C")
                {
                    var value = Convert.ToByte(entry.Value);
                    if (value > 0)
                    {
                        entry.ValueAsString = entry.Value + " (" + GenerateProtocols(value) + ")";
                    }
                }
                eepromEntries.Add(entry);
            }
            return eepromEntries;
        }

        /// <summary>
        /// Tests bits 0x01 to 0x20 in a fixed order and joins the names found with "; ". For
        /// example, 0x05 gives "AoE; CoE" and 0x3F gives all six names. Bits above 0x20 add
        /// nothing.
        /// </summary>
        private static string GenerateProtocols(byte value)
        {
            var protocols = "";
            if ((value & 0x01) != 0)
            {
                protocols += "AoE";
            }

            if ((value & 0x02) != 0)
            {
                // Adds a separator only after a name has already been written, so the result never
                // starts with "; ".
                if (protocols != "")
                {
                    protocols += "; ";
                }
                protocols += "EoE";
            }

            if ((value & 0x04) != 0)
            {
                if (protocols != "")
                {
                    protocols += "; ";
                }
                protocols += "CoE";
            }

            if ((value & 0x08) != 0)
            {
                if (protocols != "")
                {
                    protocols += "; ";
                }
                protocols += "FoE";
            }

            if ((value & 0x10) != 0)
            {
                if (protocols != "")
                {
                    protocols += "; ";
                }
                protocols += "SoE";
            }

            if ((value & 0x20) != 0)
            {
                if (protocols != "")
                {
                    protocols += "; ";
                }
                protocols += "VoE";
            }
            return protocols;
        }

        private void LoadOfflineEeprom()
		{
			var answer = MessageBoxResult.Yes;
			if (Slave.SimulatorData.Settings.Eeprom != null)
			{
				answer = ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_mainDialogViewModel,
					LangMan[6925].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
			}
			if (answer == MessageBoxResult.Yes)
			{
			    // A false result leaves the current rows and the stored image untouched.
			    if (!Slave.SimulatorData.GenerateOfflineEeprom())
			    {
			        return;
			    }

				if (Slave.SimulatorData.Settings.Eeprom != null)
				{
					var genrateEntries = Slave.SimulatorData.ConvertEeprom(Slave.SimulatorData.Settings.Eeprom);

					var eepromEntries = CreateEntries(this, genrateEntries);
					if (eepromEntries != null)
					{
						EepromEntries = eepromEntries;
					}
				}
			}
		}

        /// <summary>
        /// Private, but the nested EepromEntry can still call it. A failed write changes nothing
        /// and shows no message, so the row keeps its edited ValueToWrite.
        /// </summary>
        private void WriteItemValue(EcSlaveDiagEeprom.Entry item, object valueToWrite)
        {
			var writeResult =  Slave.SimulatorData.WriteEeprom(item, valueToWrite);
            if (writeResult && Slave.SimulatorData.Settings.Eeprom != null)
			{
				var eepromDataEntries = Slave.SimulatorData.ConvertEeprom(Slave.SimulatorData.Settings.Eeprom);

				var eepromEntries = CreateEntries(this, eepromDataEntries);

				UpdateItemsIfChanged(eepromEntries);
            }
        }

		/// <summary>
		/// Takes the new list outright when none is shown or the row counts differ. Otherwise each
		/// row is matched by its Index string, and Value, ValueToWrite and ValueAsString are copied
		/// only where the formatted text differs, so unchanged rows keep their binding state.
		/// </summary>
		private void UpdateItemsIfChanged(ObservableCollection<EepromEntry> items)
		{
			if (_eepromEntries == null)
			{
				EepromEntries = items;
				return;
			}

			if (_eepromEntries.Count != items.Count)
			{
				EepromEntries = items;
				return;
			}

			foreach (var vmEntry in _eepromEntries)
			{
				foreach (var newEntry in items)
				{
					if (vmEntry.Index != newEntry.Index)
					{
						continue;
					}

					if (vmEntry.ValueAsString.Equals(newEntry.ValueAsString))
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

		#endregion

		#region Helper class

		/// <summary>
		/// Eeprom entry
		/// </summary>
		public class EepromEntry : ViewModelBase
        {
            /// <summary>
            /// The parent reference to the view model used to update the item
            /// </summary>
            public CfgSlaveSimulatorEepromViewModel Parent { get; set; }

            /// <summary>
            /// Name of item
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// The Type of item
            /// </summary>
            public string Type { get; set; }

            /// <summary>
            /// Offset according to Esi specification
            /// </summary>
            public string Index { get; set; }

	        /// <summary>
            /// Item associated with entry
            /// </summary>
            public EcSlaveDiagEeprom.Entry Item { get; set; }
            
            /// <summary>
            /// Object data
            /// </summary>
            public object Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    // Reference comparison: a newly boxed equal value still raises the change.
                    if (_value != value)
                    {
                        _value = value;
                        OnPropertyChanged("Value");
                    }
                }
            }
            private object _value;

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
                    if (_valueAsString != value)
                    {
                        _valueAsString = value;
                        OnPropertyChanged("ValueAsString");
                    }
                }
            }
            private string _valueAsString;

            /// <summary>
            /// Edited value waiting for UpdateCommand; CreateEntries initialises it to the entry's
            /// current value.
            /// </summary>
            public object ValueToWrite
            {
                get
                {
                    return _valueToWrite;
                }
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

			private RelayCommand _updateCommand;

			public ICommand UpdateCommand
			{
				get
				{
					// Created lazily with no CanExecute, so the command is always enabled.
					return _updateCommand ?? (_updateCommand = new RelayCommand(param => Update()));
				}
			}

			/// <summary>
			/// Passes the raw pending value and the source entry to the parent for writing.
			/// </summary>
			private void Update()
			{
				Parent.WriteItemValue(Item, _valueToWrite);
			}
        }
        #endregion
    }
}
