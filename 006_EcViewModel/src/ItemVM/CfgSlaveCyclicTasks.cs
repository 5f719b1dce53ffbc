using System.Collections.ObjectModel;
using System.Linq;
using SeldaLor;
using EcEniEngine;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
	/// <summary>
	/// Slave editor dialog view model of the when dialog tab. (This tab is also called 'EtherCAT Cyclic Tasks' tab).
	/// Displays master sync unit mapping and PDO entries and their position (offet) in the slave's interface memory.
	/// </summary>
	/// <remarks>
	/// Uses EcDeviceCfgCyclicTasks class to provide slave sync unit to master sync unit mappings 
	/// Uses CyclicTasksData of the device it belongs to.
	/// </remarks>
	public class CfgSlaveCyclicTasks : ViewModelBase
	{
		/// <summary>
		/// Max. number of characters in the displayed name of master sync unit. This is to avoid screen overflow.
		/// </summary>
		private const int MaxMasterSyncUnitNameLength = 20;

		/// <summary>
		/// View model object of the slave.
		/// </summary>
		private readonly SlaveViewModel _slaveVm;
		
		/// <summary>
		/// Slave object.
		/// </summary>
		private readonly EcSlave _slave;
		
		/// <summary>
		/// SyncUnits showed on this tab. It is dependent from PDO configuration.
		/// </summary>
		private ObservableCollection<CfgSlaveCyclicTaskViewModel> _syncUnits;
		
		/// <summary>
		/// Master sync units showen on this tab.
		/// </summary>
		public ObservableCollection<MasterSyncUnit> MasterSyncUnits { get; set; }

		/// <summary>
		/// Slave sync unit list - selection helper.
		/// </summary>
		public TreeSelectionHelper TreeSelectionHelper { get; private set; }
		
		/// <summary>
		/// Gets or sets the SyncUnits showed on this tab.
		/// </summary>
		public ObservableCollection<CfgSlaveCyclicTaskViewModel> SyncUnits
		{
			get
			{
				return _syncUnits;
			}
			set
			{
				if (_syncUnits != value)
				{
					_syncUnits = value;
					OnPropertyChanged("SyncUnits");
				}
			}
		}

		/// <summary>
		/// Selected sync unit.
		/// </summary>
		private object _selectedSyncUnit;
		
		/// <summary>
		/// Gets or sets the selected SyncUnit of the SyncUnit list.
		/// </summary>
		public object SelectedSyncUnit
		{
			get
			{
				return _selectedSyncUnit;
			}
			set
			{
				if (_selectedSyncUnit != value)
				{
					_selectedSyncUnit = value;
					OnPropertyChanged("SelectedSyncUnit");
				}
			}
		}

		/// <summary>
		/// Indicates if refresh is pending - set when the object receives notification, that refresh is needed when this view model is not the active one.
		/// </summary>
		private bool _isRefreshPending;
		
		/// <summary>
		/// Gets if new function </summary>
		public bool CanNew
		{
			get { return true; }
		}

		/// <summary>
		/// Gets if change 'complete entry variable name' setting from SII is set.
		/// </summary>
		public bool ChangeCompleteVariableName
		{
			get { return _slave != null && _slave.Device != null &&
                         _slave.Device.Emi.MasterGrp["EditCompleteVariableName"].GetAsBoolean(EcEmiProperty.EObject.EValue); }
		}

		/// <summary>
		/// Initialize object with slave and master view model.
		/// </summary>
		/// <param name="slaveVm">Slave view model object.</param>
		public CfgSlaveCyclicTasks(SlaveViewModel slaveVm)
		{
            TreeSelectionHelper = new TreeSelectionHelper { SupportUpdateListSelection = true };
		    MasterSyncUnits = new ObservableCollection<MasterSyncUnit>();
			
			_slaveVm = slaveVm;
			_slave = slaveVm.Slave;
			SyncUnits = new ObservableCollection<CfgSlaveCyclicTaskViewModel>();

			// Starts pending so the first activation fills the lists; the constructor itself never
			// reads the configuration.
			_isRefreshPending = true;
		}

		protected override void OnDispose()
		{
			base.OnDispose();

			// Dispose all child view models.
			foreach (var syncUnit in SyncUnits)
				syncUnit.Dispose();

			// Clear sync unit view model list.
			SyncUnits.Clear();
			// Set after Clear so later bindings see no list rather than the emptied one.
			SyncUnits = null;
		}

		/// <summary>
		/// Read cyclic task configuration from device.
		/// </summary>
		public void Update()
		{
            // Master sync units are rebuilt from scratch on each update; the slave rows built
            // below look their entries up by Id, so this list must be filled first.
            MasterSyncUnits.Clear();

		    // Generated master sync units come first; because FirstOrDefault picks the first
		    // match, a generated entry wins over a configured one with the same Id.
		    var mscuList = _slave.Device.ProcessImage.GetDevice().CyclicTasksData.ReadGeneratedMasterSyncUnits(true);
            if (mscuList != null)
		    {
                foreach (var msu in mscuList)
                {
                    var msuName = msu.Name;
                    // Names longer than 20 characters are cut to 20, e.g. a 26-character name
                    // keeps only its first 20; the Id is still shown in front.
                    if (msuName.Length > MaxMasterSyncUnitNameLength)
                        msuName = msuName.Substring(0, MaxMasterSyncUnitNameLength);
                    
                    // Shown as "Id 3: Name" with the Id first even though it is the second format
                    // argument.
                    MasterSyncUnits.Add(new MasterSyncUnit { Id = msu.SyncUnitId, Name = string.Format("Id {1}: {0}", msuName, msu.SyncUnitId) });
		        }
		    }

            var mscu = _slave.Device.CyclicTasksData.MasterSyncUnits;
            if (mscu != null)
            {
                foreach (var msu in mscu)
                {
                    var msuName = msu.Name;
                    if (msuName.Length > MaxMasterSyncUnitNameLength)
                        msuName = msuName.Substring(0, MaxMasterSyncUnitNameLength);

                    MasterSyncUnits.Add(new MasterSyncUnit { Id = msu.SyncUnitId, Name = string.Format("Id {1}: {0}", msuName, msu.SyncUnitId) });
                }
            }

		    // The new list is built before the old one is replaced, so the helper can compare both
		    // and keep the selection.
		    var syncUnits = CreateSyncUnitsList();

            // Update the view and preserve selected views.
		    if (TreeSelectionHelper.Update(SyncUnits, syncUnits, SelectedSyncUnit as TreeSelectionHelper.IItem))
		    {
                // Update SyncUnits.
		        SyncUnits = syncUnits;

                // Update the selected sync unit - it may be not the same object but just does the same - so update it.
                SelectedSyncUnit = TreeSelectionHelper.SelectedItem as TreeSelectionHelper.IItem;
            }            
		}

        /// <summary>
		/// Create the list of sync units from slave's PDO and variable configuration and from 
		/// master sync unit mapping in the device and in the slave.
        /// </summary>
        /// <returns>Sync unit list created.</returns>
        public ObservableCollection<CfgSlaveCyclicTaskViewModel> CreateSyncUnitsList()
        {
            var syncUnits = new ObservableCollection<CfgSlaveCyclicTaskViewModel>();
            // With no variables at all, no sync unit rows are shown, even if the PDO configuration
            // has sync units.
            if (_slave.VariablesData.Variables.Count == 0)
                return syncUnits;

            // Read generated sync unit pairs.
            var genSyncUnitPairs = _slave.Device.ProcessImage.GetDevice().CyclicTasksData.ReadGeneratedSyncUnitPairs(true);

            // Sort variables to groups according to sync units.
            var offsetCalculator = new EcSlaveCfgVariables.OffsetCalculator();

            var syncUnitList = _slave.PdosData.SyncUnits;
            foreach (var su in syncUnitList)
            {
                var inputOffset = 0u;
                var outputOffset = 0u;

                // IndexOf returns the first equal element, so with equal duplicate entries both
                // rows would get the same index.
                var suIdx = syncUnitList.IndexOf(su);
                var syncUnit = new CfgSlaveCyclicTaskViewModel
                               {
                                   Parent = this,
                                   Su = suIdx,
                                   Name = "SyncUnit " + suIdx,
                                   InputSize = "0",
                                   OutputSize = "0"
                               };

                // Stays 0 when neither the generated nor the configured pairs map this slave sync
                // unit, so the row then shows the master sync unit with Id 0, or none if no such
                // entry exists.
                var msuId = 0u;
                // A generated pair for this slave address and sync unit takes precedence over the
                // pair stored in the configuration.
                var syncUnitPair = genSyncUnitPairs != null ? genSyncUnitPairs.FirstOrDefault(p => p.SlaveAddress == _slave.Address && p.SlaveSu == suIdx) : null;
                if (syncUnitPair != null)
                    msuId = syncUnitPair.SyncUnit;
                else
                {
                    var cfgSyncUnitPair = _slave.Device.CyclicTasksData.SyncUnitPairs.FirstOrDefault(p => p.SlaveAddress == _slave.Address && p.SlaveSu == suIdx);
                    if (cfgSyncUnitPair != null)
                        msuId = cfgSyncUnitPair.SyncUnit;
                }
                // Null when no master sync unit has the Id, which leaves the selector empty.
                syncUnit.MasterSyncUnit = MasterSyncUnits.FirstOrDefault(m => m.Id == msuId);
                syncUnit.MasterSyncUnitEnabled = !EcDeviceCfgCyclicTasks.IsSlaveWithChangeOnlyTasks(_slave);

                // Add slave variables according to the sync unit they belong to.
                foreach (var variable in _slave.VariablesData.Variables)
                {
                    // A variable without a PDO, or whose PDO has no sync unit, is counted in sync
                    // unit 0.
                    if ((uint) suIdx == (variable.Pdo != null ? variable.Pdo.Su ?? 0 : 0))
                    {
                        // Sizes are summed before the alignment check, so alignment entries still
                        // count towards the sync unit totals though they are not listed.
                        if (variable.IsInput)
                            inputOffset += variable.Size;
                        else
                            outputOffset += variable.Size;

                        // Don't show alignment entries.
                        if (variable.IsAlignmentEntry)
                            continue;

                        // Bit offset; shown below as byte and bit, e.g. 19 gives "9.3".
                        var offset = offsetCalculator.CalcAbsoluteBitOffset(variable);
                        syncUnit.SubItems.Add(new CfgSlaveCyclicTaskEntryViewModel
                                              {
                                                  Parent = this,
                                                  VariablePath = ChangeCompleteVariableName ? "" : variable.Path,
                                                  VariableName = ChangeCompleteVariableName
                                                                     ? (string.IsNullOrEmpty(variable.CustomName)
                                                                            ? variable.Path + variable.Name
                                                                            : variable.CustomName)
										                             : variable.Name,
                                                  Datatype = variable.DataType,
                                                  Size = variable.Size / 8 + "." + variable.Size % 8,
                                                  Offset = string.Format("{0,4} :{1,10}.{2:0}", variable.IsInput ? "IN" : "OUT", offset / 8, offset % 8)
                                              });
                    }
                }

                // Totals use the same bytes.bits notation, e.g. 20 bits gives "2.4".
                syncUnit.InputSize = inputOffset / 8 + "." + inputOffset % 8;
                syncUnit.OutputSize = outputOffset / 8 + "." + outputOffset % 8;
                syncUnits.Add(syncUnit);
            }

            return syncUnits;
        }

        /// <summary>
        /// Change master for slave. When the slave has more than one mapping, this function changes all of them.
        /// </summary>
        /// <param name="su">SyncUnit of the slave.</param>
        /// <param name="msuId">Id of the master sync unit.</param>
        public void ChangeMasterSyncUnit(int su, uint msuId)
        {
            // Only the stored mapping is changed here; the displayed rows are rebuilt on a later
            // Update.
            _slave.Device.CyclicTasksData.ChangeSlaveSu(_slave, su, msuId);
        }

        /// <summary>
        /// Master sync unit read from file where it was saved during the opening of the configuration.
        /// </summary>
        public class MasterSyncUnit : ViewModelBase
        {
            /// <summary>
            /// Sync unit identification used in the communication
            /// </summary>
            public uint Id { get; set; }

            /// <summary>
            /// Sync unit name
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Return name of the sync unit.
            /// </summary>
            /// <returns>Rhe name of the sync unit.</returns>
            public override string ToString()
            {
                return Name;
            }
        }

		/// <summary>
		/// Called when the view becomes the active view. This is used to determine if refreshing is needed.
		/// </summary>
		public override void OnActivation()
		{
			// Cleared before Update so a notification raised during the update can set it again.
			if (_isRefreshPending)
			{
				_isRefreshPending = false;
				Update();
			}
		}

		/// <summary>
		/// Notifications that device has changed.
		/// </summary>
		/// <param name="code">Notify code.</param>
		/// <param name="data">Notification data.</param>
		/// <param name="msg">Notification message.</param>
		public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
		{
			// Not when the view model is not yet initialized.
			if (_slaveVm.MainDialogVm == null)
				return;

			const NotificationCode ccd = NotificationCode.EOnCyclicTasksTabChanged;
			const NotificationCode variables = NotificationCode.EOnVariablesTabChanged;

			// Only configuration and variable changes cause a refresh; other codes are ignored.
			if (code != ccd && code != variables)
				return;

			// A tab that is not shown only marks itself pending and refreshes on its next
			// activation, which avoids rebuilding hidden lists.
			if (_slaveVm.MainDialogVm.IsActiveView(this))
				Update();
			else
				_isRefreshPending = true;
		}
    }
}
