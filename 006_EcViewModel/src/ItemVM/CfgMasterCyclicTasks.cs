/*
 * Presents a device's cyclic tasks and their master sync units as a two-level tree and edits them.
 * Update rebuilds the tree by joining the configured tasks and defined sync units of _device with
 * the matching entries read from the device behind its process image. Those entries supply sizes,
 * timings and frame counts, and generated sync units are taken from there alone. Each New, Edit
 * and Delete command checks its Can* guard, may show a dialog through the resolved IDialogService
 * and changes the configuration lists in place; except for generated sync units, it then sets
 * TreeSelectionHelper.LastAction and writes the list back. None of them touches Tasks, so the tree
 * follows only when Update runs, on activation after a pending refresh or on a settings or
 * cyclic-tasks notification.
 */
namespace EcViewModel.ItemVM
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Input;
	using System.Collections.ObjectModel;
	using EcViewModel.DialogService;
	using SeldaLor;
	using EcViewModel.DialogsVM;
	using EcViewModel.TreeVM;
	using EcViewModel.ItemVM;
	using EcEniEngine;

	/// <summary>
	///  ViewModel to interact with the master cyclic unit continuing the framing
	/// </summary>
	public class CfgMasterCyclicTasks : ViewModelBase
	{
		#region -- Members ------------------------------------------------------------

		/// <summary>
		/// _deviceVm provides the MainDialogVm that owns dialogs and message boxes and answers
		/// IsActiveView; _device is its Device, captured once in the constructor, and holds the
		/// configuration lists that every command edits.
		/// </summary>
		private readonly DeviceViewModel _deviceVm;
		private readonly EcDevice _device;

		private ObservableCollection<CfgMasterCyclicTaskViewModel> _tasks;
		private TreeSelectionHelper.IItem _selectedItem;
		/// <summary>
		/// Item the view should bring into view; after a rebuild, Update sets it to the same item
		/// as the selection.
		/// </summary>
		private TreeSelectionHelper.IItem _srolledItem;

		/// <summary>
		/// Set at construction and whenever a relevant notification arrives while this view is not
		/// active; OnActivation clears it and runs Update once.
		/// </summary>
		private bool _isRefreshPending;
		/// <summary>
		/// Sum of the FrameCount values of the tasks found in the process image, reset to zero and
		/// recomputed by each Update, and shown through AmountOfFrames.
		/// </summary>
		private uint _amountOfFrames;

		/// <summary>
		/// Commands set its LastAction before writing; Update asks it whether to replace Tasks and
		/// which item to select.
		/// </summary>
		public TreeSelectionHelper TreeSelectionHelper { get; private set; }

		#endregion

		#region -- Properties ---------------------------------------------------------

		public ObservableCollection<CfgMasterCyclicTaskViewModel> Tasks
		{
			get { return _tasks; }
			set
			{
				if (_tasks != value)
				{
					_tasks = value;
					OnPropertyChanged("Tasks");
				}
			}
		}

		public TreeSelectionHelper.IItem SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				if (_selectedItem != value)
				{
					_selectedItem = value;
					OnPropertyChanged("SelectedItem");

					// Derived properties dependent on Selected Item.
					OnPropertyChanged("CanEdit");
					OnPropertyChanged("CanDelete");
					OnPropertyChanged("CanNewSyncUnit");
					OnPropertyChanged("CanEditSyncUnit");
					OnPropertyChanged("CanDeleteSyncUnit");
				}
			}
		}

		public TreeSelectionHelper.IItem ScrolledItem
		{
			get { return _srolledItem; }
			set
			{
				if (_srolledItem != value)
				{
					_srolledItem = value;
					OnPropertyChanged("ScrolledItem");
				}
			}
		}

		/// <summary>
		/// Limits the tree to 10 tasks; it counts the shown tree rather than the configuration
		/// list, so it reflects the state of the last Update.
		/// </summary>
		public bool CanNew
		{
			get { return Tasks.Count < 10; }
		}

		public bool CanEdit
		{
			get { return SelectedTask != null; }
		}

		/// <summary>
		/// A task is deletable only if it has a TaskId other than "0", is the last entry of the
		/// configured list and no defined master sync unit refers to its TaskId; generated sync
		/// units are checked later, in Delete.
		/// </summary>
		public bool CanDelete
		{
			get
			{
				if (SelectedTask != null)
				{
					EcDeviceCfgSettings.CyclicTask task = SelectedTask.Task;

					if (task is null || task.TaskId == null)
					{
						return false;
					}

					if (task.TaskId.Equals("0"))
					{
						// Default task 
						return false;
					}

					// Example: with tasks "0", "1", "2" only "2" passes; removing only from the
					// end keeps the remaining TaskIds equal to their list positions, which is how
					// New forms them.
					if (_device.SettingsData.Settings.CyclicTasks.IndexOf(task) != _device.SettingsData.Settings.CyclicTasks.Count - 1)
					{
						// Only deletion of last task is allowed
						return false;
					}

					if (_device.CyclicTasksData.MasterSyncUnits.Any(m => m.TaskId.Equals(task.TaskId)))
					{
						// Task is referenced by a sync unit
						return false;
					}

					return true;
				}

				return false;
			}
		}

		public bool CanNewSyncUnit
		{
			get
			{
				// Allowed with either a task or a sync unit selected (the latter supplies its
				// parent task in NewSyncUnit), while fewer than 100 defined sync units exist.
				return (SelectedTask != null || SelectedSyncUnit != null) 
					&& _device.CyclicTasksData.MasterSyncUnits.Count < 100;
			}
		}

		public bool CanEditSyncUnit
		{
			get
			{
				// Sync units whose name starts with "Default" cannot be edited; other generated
				// units stay editable, but EditSyncUnit then changes only their task.
				return SelectedSyncUnit != null && !SelectedSyncUnit.Name.StartsWith("Default"); 
			}
		}

		public bool CanDeleteSyncUnit
		{
			get
			{
				if (SelectedSyncUnit != null)
				{
					// Entry must exist, i.e. generated sync units can not be deleted
					if (SelectedSyncUnit.SyncUnit == null)
					{
						return false;
					}

					return true;
				}

				return false;
			}
		}

		public CfgMasterCyclicTaskViewModel SelectedTask
		{
			get { return SelectedItem as CfgMasterCyclicTaskViewModel; }
		}

		public CfgMasterSyncUnitViewModel SelectedSyncUnit
		{
			get { return SelectedItem as CfgMasterSyncUnitViewModel; }
		}

		public string AmountOfFrames
		{
			// Reads the localized label on every call and appends the count, e.g. "<label>: 4";
			// Update raises the change notification after recomputing the count.
			get { return LangMan[(int)LanguageItems.ImageAmountFrames].Text + ": " + _amountOfFrames.ToString(); }
		}

		public System.Windows.Visibility EditVisible
		{
			get
			{
				if (ViewModelSettings.UseEcInspectorMode)
				{
					return System.Windows.Visibility.Collapsed;
				}
				else
				{
					return System.Windows.Visibility.Visible;
				}
			}
		}

		public EcDevice Device
		{
			get { return _device; }
		}
		#endregion
		#region -- Constructor --------------------------------------------------------

		/// <summary> Initializes a new instance of the <see cref="CfgMasterCyclicTasks"/> class. </summary>
		public CfgMasterCyclicTasks(DeviceViewModel deviceVm)
		{
			// Tasks starts as an empty collection so CanNew and OnDispose work before the first
			// Update, and the pending flag makes the first OnActivation build the tree.
			this.TreeSelectionHelper = new TreeSelectionHelper();

			_deviceVm = deviceVm;

			_device = deviceVm.Device;

			Tasks = new ObservableCollection<CfgMasterCyclicTaskViewModel>();

			_isRefreshPending = true;
		}

		protected override void OnDispose()
		{
			base.OnDispose();

			// Each child view model is disposed before the collection is cleared and dropped.
			foreach (CfgMasterCyclicTaskViewModel task in Tasks)
			{
				task.Dispose();
			}
			Tasks.Clear();
			Tasks = null;
		}
		#endregion

		#region -- Commands -----------------------------------------------------------

		/// <summary>
		/// Each command is created on first access and cached; its CanExecute delegates to the
		/// matching Can* property, and each action method checks that property again before acting.
		/// </summary>
		RelayCommand _newCommand;
		public ICommand NewCommand
		{
			get
			{
				return _newCommand
					?? (_newCommand = new RelayCommand(param => this.New(), param => CanNew));
			}
		}

		RelayCommand _editCommand;
		public ICommand EditCommand
		{
			get
			{
				return _editCommand
					?? (_editCommand = new RelayCommand(param => this.Edit(), param => CanEdit));
			}
		}

		RelayCommand _deleteCommand;
		public ICommand DeleteCommand
		{
			get
			{
				return _deleteCommand
					?? (_deleteCommand = new RelayCommand(param => this.Delete(), param => CanDelete));
			}
		}

		RelayCommand _newSyncUnitCommand;
		public ICommand NewSyncUnitCommand
		{
			get
			{
				return _newSyncUnitCommand
					?? (_newSyncUnitCommand = new RelayCommand(param => this.NewSyncUnit(), param => CanNewSyncUnit));
			}
		}

		RelayCommand _editSyncUnitCommand;
		public ICommand EditSyncUnitCommand
		{
			get
			{
				return _editSyncUnitCommand
					?? (_editSyncUnitCommand = new RelayCommand(param => this.EditSyncUnit(), param => CanEditSyncUnit));
			}
		}

		RelayCommand _deleteSyncUnitCommand;
		public ICommand DeleteSyncUnitCommand
		{
			get
			{
				return _deleteSyncUnitCommand
					?? (_deleteSyncUnitCommand = new RelayCommand(param => this.DeleteSyncUnit(), param => CanDeleteSyncUnit));
			}
		}


		#endregion

		#region -- Methods ------------------------------------------------------------

		public void Update()
		{
			ObservableCollection<CfgMasterCyclicTaskViewModel> newTasks = new ObservableCollection<CfgMasterCyclicTaskViewModel>();

			// The frame count is reset before the loop and summed per task, so tasks missing from
			// the process image add 0.
			_amountOfFrames = 0;
			foreach (var task in _device.SettingsData.Settings.CyclicTasks)
			{
				// The counterpart in the process image device is looked up by TaskId; when it is
				// missing, for example after scheduling errors, every value derived from it below
				// falls back to 0.
				var eniTask = this._device.ProcessImage.GetDevice().SettingsData2.Settings.CyclicTasks.FirstOrDefault(c => c.TaskId == task.TaskId);

				CfgMasterCyclicTaskViewModel newTask = new CfgMasterCyclicTaskViewModel
				{
					Parent = this,
					Task = task,
					TaskId = task.TaskId,
					// If cycTime is 0 => no CyclicTask exists in the process image (due to e.g. schedulign errors)
					CycleTime = (eniTask != null ? eniTask.CycleTime : 0).ToString(),
					CycleFrequency = (eniTask?.CycleFrequency ?? 0).ToString(),
					Comment = task.Comment,
					InputPdoSize = (uint)(eniTask?.InputPdoSize ?? 0),
					OutputPdoSize = (uint)(eniTask?.OutputPdoSize ?? 0),
					EthernetSize = (uint)(eniTask?.EthernetSize ?? 0),
					FrameCount = (uint)(eniTask?.FrameCount ?? 0),
				};
				_amountOfFrames += (uint)(eniTask?.FrameCount ?? 0);

				// Add generated sync units
				List<EcEniDeviceCyclicTasks.MasterSyncUnit> generatedMasterSyncUnits = _device.ProcessImage.GetDevice().CyclicTasksData.ReadGeneratedMasterSyncUnits(true);
				// Generated sync units are read from the process image and attached to the task
				// with the same TaskId; they get no SyncUnit entry, which CanDeleteSyncUnit and
				// EditSyncUnit use to tell them apart from defined ones.
				if (generatedMasterSyncUnits != null)
				{
					foreach (EcEniDeviceCyclicTasks.MasterSyncUnit su in generatedMasterSyncUnits.Where(su => su.TaskId.Equals(newTask.TaskId)).ToList())
					{
						CfgMasterSyncUnitViewModel newSyncUnit = new CfgMasterSyncUnitViewModel
						{
							Parent = newTask,
							TaskId = su.TaskId,
							SyncUnitId = su.SyncUnitId,
							Name = su.Name,

							UseFixedOffsets = su.UseFixedOffsets,
							InputOffset = su.InputOffset,
							OutputOffset = su.OutputOffset,

							InputSize = (uint)su.InputSize,
							OutputSize = (uint)su.OutputSize,
							CmdOffset = (uint)su.CmdOffset,
						};
						newTask.SyncUnits.Add(newSyncUnit);
					}
				}

				// Add defined sync units
				if (_device.CyclicTasksData.MasterSyncUnits != null)
				{
					// Defined sync units come from the configuration of _device and keep that
					// entry as SyncUnit; their sizes and command offset come from the process
					// image entry with the same SyncUnitId, or 0 when none exists.
					foreach (var masterSyncUnit in _device.CyclicTasksData.MasterSyncUnits.Where(su => su.TaskId.Equals(newTask.TaskId)).ToList())
					{
						var eniMsu = this._device.ProcessImage.GetDevice().CyclicTasksData.MasterSyncUnits.FirstOrDefault(s => s.SyncUnitId.Equals(masterSyncUnit.SyncUnitId));

						CfgMasterSyncUnitViewModel newSyncUnit = new CfgMasterSyncUnitViewModel
						{
							Parent = newTask,
							SyncUnit = masterSyncUnit,
							TaskId = masterSyncUnit.TaskId,
							SyncUnitId = masterSyncUnit.SyncUnitId,
							Name = masterSyncUnit.Name,

							UseFixedOffsets = masterSyncUnit.UseFixedOffsets,
							InputOffset = masterSyncUnit.InputOffset,
							OutputOffset = masterSyncUnit.OutputOffset,

							InputSize = (uint)(eniMsu?.InputSize ?? 0),
							OutputSize = (uint)(eniMsu?.OutputSize ?? 0),
							CmdOffset = (uint)(eniMsu?.CmdOffset ?? 0),
						};
						newTask.SyncUnits.Add(newSyncUnit);
					}
				}
				newTasks.Add(newTask);
			}
			OnPropertyChanged("AmountOfFrames");

			// The new tree replaces Tasks only when the helper reports a change against the
			// current tree and selection; selection and scroll target are then both set to the
			// item the helper picked.
			if (TreeSelectionHelper.Update(Tasks, newTasks, this.SelectedItem))
			{
				this.Tasks = newTasks;
				this.SelectedItem = TreeSelectionHelper.SelectedItem as TreeSelectionHelper.IItem;
				this.ScrolledItem = this.SelectedItem;
			}
		}

		public EcSlave GetSlave()
		{
			return null;
		}

		public void New()
		{
			if (!CanNew)
			{
				return;
			}

			// The new TaskId is the current list count, e.g. tasks "0", "1", "2" give TaskId "3"
			// and comment "Task 3"; timings are copied from the device-wide cycle time and
			// frequency.
			TreeSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EAddedItem;

			// Determine next spare taskId
			string usedTaskId = string.Format("{0}", _device.SettingsData.Settings.CyclicTasks.Count);
			string taskName = string.Format("Task {0}", _device.SettingsData.Settings.CyclicTasks.Count);
			EcDeviceCfgSettings.CyclicTask newTask = new EcDeviceCfgSettings.CyclicTask
			{
				TaskId = usedTaskId,
				Comment = taskName,
				CycleTime = _device.SettingsData.Settings.CycleTimeUs,
				CycleFrequency = _device.SettingsData.Settings.CycleFrequency
			};
			_device.SettingsData.Settings.CyclicTasks.Add(newTask);

			// Only the configuration is written here; Tasks is rebuilt later by Update.
			_device.SettingsData.Write(_device.SettingsData.Settings, false);
		}

		public void Edit()
		{
			if (!CanEdit)
			{
				return;
			}

			CfgMasterCyclicTaskViewModel task = SelectedTask;
			// Choice lists come from semicolon-separated master group values; a CycleFrequency of
			// "0" means the task runs by cycle time, so only that field is shown, otherwise only
			// the frequency field is.
			CyclicTaskEditDialogViewModel vm = new CyclicTaskEditDialogViewModel
			{
				Comment = task.Comment,
				CycleTime = task.CycleTime,
				CycleTimeList = this._device.Emi.MasterGrp["CycleTimeList"].Value.Split(';'),
				CycleFrequency = task.CycleFrequency,
				CycleFrequencyList = this._device.Emi.MasterGrp["FrequencyList"].Value.Split(';'),
				IsCycleTimeVisible = task.CycleFrequency.Equals("0") ? true : false,
				IsCycleFrequencyVisible = !task.CycleFrequency.Equals("0") ? true : false,
			};

			var service = ServiceLocator.Resolve<IDialogService>();
			service.ShowDialog(this._deviceVm.MainDialogVm, vm);

			if (vm.DialogResult != DialogResultType.OK)
			{
				return;
			}
			else
			{
				TreeSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;
				task.Task.Comment = vm.Comment;

				// Only the visible field is stored; an entry of "0" is stored as null, and any
				// other text is parsed as uint.
				if (vm.IsCycleFrequencyVisible)
				{
					task.Task.CycleFrequency = vm.CycleFrequency.Equals("0") ? default(uint?) : uint.Parse(vm.CycleFrequency);
				}
				else
				{
					task.Task.CycleTime = vm.CycleTime.Equals("0") ? default(uint?) : uint.Parse(vm.CycleTime);
				}

				// Remarks: 
				// - Task 0 is the default task which adress all frames (without timings)
				// - Task 1, 2, ... are additional tasks which are displayed within the web interface.
				//   In mode "Fixed timings" changes are applied to task 0 respectively
				// - Changed timings are sent with next frame. To make a change effective, restart might be needed (e.g. EcInspector)
				if (task.TaskId == "0")
				{
					// For task "0" the timing moves to the device-wide settings and is then
					// cleared on the task entry; a cycle time also sets the device frequency to
					// null, e.g. cycle time "1000" gives CycleTimeUs 1000 and CycleFrequency null.
					if (task.Task.CycleTime != null)
					{
						_device.SettingsData.Settings.CycleTimeUs = (uint)task.Task.CycleTime;
						_device.SettingsData.Settings.CycleFrequency = null;
					}

					if (task.Task.CycleFrequency != null)
					{
						_device.SettingsData.Settings.CycleFrequency = (uint)task.Task.CycleFrequency;
					}

					task.Task.CycleTime = null;
					task.Task.CycleFrequency = null;
				}

				_device.SettingsData.Write(_device.SettingsData.Settings, false);
			}
		}

		public void Delete()
		{
			if (!CanDelete)
			{
				return;
			}

			var service = ServiceLocator.Resolve<IDialogService>();
			// Only Yes proceeds; No and Cancel leave everything unchanged.
			var result = service.ShowMessageBox(_deviceVm.MainDialogVm, LangMan[(int)LanguageItems.DeleteElement].Text, EcDefaultSettings.ProductName, System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question);

			if (result == System.Windows.MessageBoxResult.Yes)
			{
				EcDeviceCfgSettings.CyclicTask task = SelectedTask.Task;
				// Sync unit references are matched against the task's list position as text; for
				// the last task this is the value New used as its TaskId.
				int taskIdx = _device.SettingsData.Settings.CyclicTasks.IndexOf(task);

				// Check if the task is still referenced by a sync unit pair assigned to a slave
				// (if so, task id can not be changed)

				// Defined MSUs
				foreach (var syncUnit in _device.CyclicTasksData.MasterSyncUnits.Where(m => m.TaskId.Equals(taskIdx.ToString())))
				{
					// Any defined sync unit of this task that appears in a sync unit pair aborts
					// the deletion with a message naming the pair's slave address.
					EcDeviceCfgCyclicTasks.SyncUnitPair suPair = _device.CyclicTasksData.SyncUnitPairs.FirstOrDefault(s => s.SyncUnit == syncUnit.SyncUnitId);

					// MSU is used in a sync unit pair
					if (suPair != null)
					{
						service.ShowMessageBox(_deviceVm.MainDialogVm, string.Format(LangMan[(int)LanguageItems.ErrorCyclicTaskStillInUse].Text, suPair.SlaveAddress), EcDefaultSettings.ProductName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
						return;
					}
				}
				// Generated MSUs
				foreach (var syncUnit in _device.ProcessImage.GetDevice().CyclicTasksData.ReadGeneratedMasterSyncUnits(true).Where(m => m.TaskId.Equals(taskIdx.ToString())))
				{
					// Generated sync units are checked the same way, since CanDelete only looked
					// at defined ones.
					EcDeviceCfgCyclicTasks.SyncUnitPair suPair = _device.CyclicTasksData.SyncUnitPairs.FirstOrDefault(s => s.SyncUnit == syncUnit.SyncUnitId);

					// MSU is used in a sync unit pair
					if (suPair != null)
					{
						service.ShowMessageBox(_deviceVm.MainDialogVm, string.Format(LangMan[(int)LanguageItems.ErrorCyclicTaskStillInUse].Text, suPair.SlaveAddress), EcDefaultSettings.ProductName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
						return;
					}
				}

				TreeSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EDeletedItem;

				_device.SettingsData.Settings.CyclicTasks.Remove(task);

				_device.SettingsData.Write(_device.SettingsData.Settings, false);
			}
		}

		public void NewSyncUnit()
		{
			if (!CanNewSyncUnit)
			{
				return;
			}

			// taskId stays empty only if neither selection applies, which CanNewSyncUnit excludes.
			string taskId = "";
			if (SelectedTask != null)
			{
				taskId = SelectedTask.TaskId;
			}
			else if (SelectedSyncUnit != null)
			{
				// Take task id from same tasks as sync unit in another sync unit pair is assigned to
				taskId = SelectedSyncUnit.Parent.TaskId;
			}

			// The new SyncUnitId is one above the largest defined ID, or 1000 when none exist,
			// e.g. IDs 1000 and 1003 give 1004 and the name "MSU 1004"; generated units are not
			// considered.
			TreeSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EAddedItem;

			// Determine next spare sync unit id
			int newSyncUnitId = _device.CyclicTasksData.MasterSyncUnits.Count > 0 ? _device.CyclicTasksData.MasterSyncUnits.Max(s => s.SyncUnitId) + 1 : 1000;
			string defaultName = string.Format("MSU {0}", newSyncUnitId);
			EcDeviceCfgCyclicTasks.MasterSyncUnit newSyncUnit = new EcDeviceCfgCyclicTasks.MasterSyncUnit
			{
				SyncUnitId = (ushort)newSyncUnitId,
				TaskId = taskId,
				Name = defaultName,
			};
			_device.CyclicTasksData.MasterSyncUnits.Add(newSyncUnit);

			// Writes the defined sync units and the pairs back together; the tree changes on the
			// next Update.
			_device.CyclicTasksData.Write(_device.CyclicTasksData.MasterSyncUnits, _device.CyclicTasksData.SyncUnitPairs, false);
		}

		public void EditSyncUnit()
		{
			if (!CanEditSyncUnit)
			{
				return;
			}

			// Fixed offsets are offered only for a defined unit on task "0", and only when the
			// process image layout does not use fixed timings.
			var isCfgModeFixedTimings = _device.IsProcessImageLayoutFeatureSet(EcEniDevice.SettingsProcessImageLayout.FixedTimings);

			// General holds for generated sync units
			CfgMasterSyncUnitViewModel syncUnit = SelectedSyncUnit;
			// IdList holds the IDs of all other defined units; the ID is editable only for a
			// defined unit that no sync unit pair uses, and the name only for a defined unit.
			MasterSyncUnitEditDialogViewModel vm = new MasterSyncUnitEditDialogViewModel
			{
				Name = syncUnit.Name,
				Id = syncUnit.SyncUnitId,
				IdList = _device.CyclicTasksData.MasterSyncUnits.Where(m => m.SyncUnitId != syncUnit.SyncUnitId).Select(s => s.SyncUnitId).ToArray(),
				TaskId = syncUnit.TaskId,
				TaskList = _device.SettingsData.Settings.CyclicTasks.Select(s => s.TaskId).ToArray(),
				TaskIdEnabled = true,
				UseFixedOffsets = syncUnit.UseFixedOffsets,
				IsFixedOffsetsAvailable = (syncUnit.SyncUnit != null) && syncUnit.TaskId.Equals("0") && !isCfgModeFixedTimings,
				IsNameEditable = (syncUnit.SyncUnit != null),
				IsIdEditable = (syncUnit.SyncUnit != null) && !_device.CyclicTasksData.SyncUnitPairs.Any(s => s.SyncUnit == syncUnit.SyncUnitId),
				InputOffset = syncUnit.InputOffset,
				OutputOffset = syncUnit.OutputOffset,
			};

			var service = ServiceLocator.Resolve<IDialogService>();
			service.ShowDialog(this._deviceVm.MainDialogVm, vm);

			if (vm.DialogResult != DialogResultType.OK)
			{
				return;
			}

			// Catch generated msu
			if (syncUnit.SyncUnit is null)
			{
				// A generated unit has no configuration entry, so only its task change is passed
				// on, without setting LastAction or writing the defined lists.
				_device.CyclicTasksData.ChangeTaskOfGeneratedMsu(vm.Id, vm.TaskId);
				return;
			}

			TreeSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;

			// The dialog values, including a possibly changed ID, are copied onto the
			// configuration entry before the lists are written.
			syncUnit.SyncUnit.Name = vm.Name;
			syncUnit.SyncUnit.UseFixedOffsets = vm.UseFixedOffsets;
			syncUnit.SyncUnit.InputOffset = vm.InputOffset;
			syncUnit.SyncUnit.OutputOffset = vm.OutputOffset;
			syncUnit.SyncUnit.TaskId = vm.TaskId;
			syncUnit.SyncUnit.SyncUnitId = vm.Id;

			_device.CyclicTasksData.Write(_device.CyclicTasksData.MasterSyncUnits, _device.CyclicTasksData.SyncUnitPairs, false);
		}

		public void DeleteSyncUnit()
		{
			if (!CanDeleteSyncUnit)
			{
				return;
			}

			var service = ServiceLocator.Resolve<IDialogService>();
			var result = service.ShowMessageBox(_deviceVm.MainDialogVm, LangMan[(int)LanguageItems.BoxSyncUnit].Text, EcDefaultSettings.ProductName, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);

			if (result == System.Windows.MessageBoxResult.Yes)
			{
				// SyncUnit is non-null here because CanDeleteSyncUnit rejects generated units.
				EcDeviceCfgCyclicTasks.MasterSyncUnit syncUnit = SelectedSyncUnit.SyncUnit;

				// Assume that checks for editing also succeed for deletion
				// Check if the task is still referenced by a sync unit pair assigned to a slave
				EcDeviceCfgCyclicTasks.SyncUnitPair suPair = _device.CyclicTasksData.SyncUnitPairs.FirstOrDefault(s => s.SyncUnit == syncUnit.SyncUnitId);

				if (suPair != null)
				{
					// A unit used by a sync unit pair is kept; the message names the slave address
					// of the first matching pair.
					service.ShowMessageBox(_deviceVm.MainDialogVm, string.Format(LangMan[(int)LanguageItems.ErrorCyclicTaskStillInUse].Text, suPair.SlaveAddress), EcDefaultSettings.ProductName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
					return;
				}

				TreeSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EDeletedItem;

				_device.CyclicTasksData.MasterSyncUnits.Remove(syncUnit);

				_device.CyclicTasksData.Write(_device.CyclicTasksData.MasterSyncUnits, _device.CyclicTasksData.SyncUnitPairs, false);
			}
		}

		public override void OnActivation()
		{
			// Runs Update once when the view becomes active after changes arrived while it was
			// hidden, and on the first activation.
			if (_isRefreshPending)
			{
				_isRefreshPending = false;
				Update();
			}
		}

		public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
		{
			// Without a main dialog there is no active view to ask, so the notification is
			// ignored.
			if (_deviceVm.MainDialogVm == null)
			{
				return;
			}

			if (NotificationCode.EOnSettingsTabChanged == code || NotificationCode.EOnCyclicTasksTabChanged == code)
			{
				// Only the active view rebuilds at once; otherwise the rebuild waits for
				// OnActivation.
				if (_deviceVm.MainDialogVm.IsActiveView(this))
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
	}
}
