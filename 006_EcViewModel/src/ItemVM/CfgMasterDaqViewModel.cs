/*
 * Backs a device's data-acquisition configuration page. It mirrors the device's Daq recorders into
 * a recorder list, and for the chosen recorder builds one row per process variable (flagging the
 * recorded ones) and one row per trigger. Recorder, variable and trigger commands write to
 * _device.Daq. Only adding or removing a recorder re-reads the recorder list right away; the other
 * lists are rebuilt when Recorder changes, on activation, or on an EOnDaqTabChanged or
 * EOnUpdateTree notification. Variable and trigger rows hold a Parent reference and route their
 * commands and enable checks back through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using EcViewModel.TreeVM;
using EcViewModel.DialogsVM;
using EcViewModel.DialogService;
using SeldaLor;
using Recorder = SeldaLor.EcDeviceCfgDaq.Recorder;
using Trigger = SeldaLor.EcDeviceCfgDaq.Trigger;
using Variable = SeldaLor.EcDeviceCfgDaq.Variable;
using System.Windows;
using System.Windows.Media.Imaging;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Page-level view model for one device. The Recorder property is the pivot: setting it
    /// rebuilds the Variables and Triggers lists for that recorder through Update.
    /// </summary>
    public class CfgMasterDaqViewModel : ViewModelBase
    {
        /// <summary>
        /// Used for the main dialog (as owner of every dialog and message box, and for the
        /// expert-mode flag) and for the cycle time shown when editing a recorder.
        /// </summary>
        private readonly DeviceViewModel _deviceVm;
        /// <summary>
        /// Source of the DAQ model (Daq) and the process variables (VariablesData) that every list
        /// here is built from.
        /// </summary>
        private readonly EcDevice _device;
        private ObservableCollection<DaqVariableViewModel> _variables;
        private DaqVariableViewModel _selectedVariable;
        /// <summary>
        /// Multi-selection pushed in from the view. When it holds more than one entry, a row's
        /// toggle command acts on every entry, cast to DaqVariableViewModel, instead of only that
        /// row.
        /// </summary>
        private List<object> _selectedVariables;
        /// <summary>
        /// Decides in Update whether a freshly built variable list replaces the shown one and which
        /// item stays selected. The constructor creates it with SupportUpdateListSelection off,
        /// unlike TriggerSelectionHelper.
        /// </summary>
        public ListSelectionHelper VariableSelectionHelper { get; private set; }
        public ObservableCollection<DaqVariableViewModel> Variables
        {
            get
            {
                return _variables;
            }
            set
            {
                if (_variables != value)
                {
                    _variables = value;
                    OnPropertyChanged("Variables");
                }
            }
        }
        /// <summary>
        /// Single selected variable row; passed to VariableSelectionHelper.Update so the helper can
        /// carry the selection over to a rebuilt list.
        /// </summary>
        public DaqVariableViewModel SelectedVariable
        {
            get
            {
                return _selectedVariable;
            }
            set
            {
                if (_selectedVariable != value)
                {
                    _selectedVariable = value;
                    OnPropertyChanged("SelectedVariable");
                }
            }
        }
        public List<object> SelectedVariables
        {
            get
            {
                return _selectedVariables;
            }
            set
            {
                if (_selectedVariables != value)
                {
                    _selectedVariables = value;
                    OnPropertyChanged("SelectedVariables");
                }
            }
        }
        /// <summary>
        /// Counterpart of VariableSelectionHelper for the trigger list, created with
        /// SupportUpdateListSelection on.
        /// </summary>
        public ListSelectionHelper TriggerSelectionHelper { get; private set; }
        private ObservableCollection<DaqTriggerViewModel> _triggers;
        private DaqTriggerViewModel _selectedTrigger;
        public ObservableCollection<DaqTriggerViewModel> Triggers
        {
            get
            {
                return _triggers;
            }
            set
            {
                if (_triggers != value)
                {
                    _triggers = value;
                    OnPropertyChanged("Triggers");
                }
            }
        }
        public DaqTriggerViewModel SelectedTrigger
        {
            get
            {
                return _selectedTrigger;
            }
            set
            {
                if (_selectedTrigger != value)
                {
                    _selectedTrigger = value;
                    OnPropertyChanged("SelectedTrigger");
                }
            }
        }
        /// <summary>
        /// Returns false as soon as disposal has begun, without reading the main dialog's
        /// expert-mode flag.
        /// </summary>
        public bool Expert
        {
            get { return !IsDisposing && _deviceVm.MainDialogVm.IsExpertModeOn; }
        }
        /// <summary>
        /// List of recorders
        /// </summary>
        private List<DaqRecorderViewModel> _recorders;
        /// <summary>
        /// Replaced wholesale by UpdateRecorders, never edited in place, so one notification is
        /// enough. RecordersEnabled is raised as well because it is computed from this list.
        /// </summary>
        public List<DaqRecorderViewModel> Recorders
        {
            get
            {
                return _recorders;
            }
            set
            {
                if (_recorders == value)
                    return;
                _recorders = value;
                OnPropertyChanged("Recorders");
                OnPropertyChanged("RecordersEnabled");
            }
        }
        /// <summary>
        /// Selected recorder (from a ComboBox)
        /// </summary>
        private DaqRecorderViewModel _recorder;
        /// <summary>
        /// Setting a different recorder raises CanExportRecorder and CanNewTrigger, whose results
        /// depend on SelectedRecorder. It then calls Update, so both sublists always belong to the
        /// current recorder. Assigning the same instance does nothing.
        /// </summary>
        public DaqRecorderViewModel Recorder
        {
            get
            {
                return _recorder;
            }
            set
            {
                if (_recorder == value)
                    return;
                _recorder = value;
                OnPropertyChanged("Recorder");
                OnPropertyChanged("CanExportRecorder");
                OnPropertyChanged("CanNewTrigger");
                Update();
            }
        }
        /// <summary>
        /// Are there any recorders at all?
        /// </summary>
        public bool RecordersEnabled
        {
            get
            {
                return (_recorders != null && _recorders.Count > 0);
            }
        }
        /// <summary>
        /// Underlying model recorder of the selection, or null when nothing is selected. Every
        /// recorder, variable and trigger command tests it or passes it to Daq.
        /// </summary>
        public Recorder SelectedRecorder
        {
            get
            {
                return (_recorder == null) ? null : _recorder.Recorder;
            }
        }
        /// <summary>
        /// Did we miss a UI refresh?
        /// </summary>
        private bool _isRefreshPending;
        /// <summary>
        /// View model constructor
        /// </summary>
        public CfgMasterDaqViewModel(DeviceViewModel deviceVm)
        {
            // Both helpers and the empty Variables and recorder lists are created before any
            // refresh, because Update and UpdateRecorders read them without null checks.
            VariableSelectionHelper = new ListSelectionHelper { SupportUpdateListSelection = false };
            TriggerSelectionHelper = new ListSelectionHelper { SupportUpdateListSelection = true };
            _deviceVm = deviceVm;
            _device = deviceVm.Device;
            _recorders = new List<DaqRecorderViewModel>();
            Variables = new ObservableCollection<DaqVariableViewModel>();
            // Forces the first OnActivation to load recorders and lists, since no notification may
            // arrive before the page is first shown.
            _isRefreshPending = true;
        }
        /// <summary>
        /// Disposes every variable row, then empties the collection and sets Variables to null
        /// through the property, so bound views get a change notification. Triggers and recorders
        /// are left as they are.
        /// </summary>
        protected override void OnDispose()
        {
            // OnDispose typically calls Dispose() on any aggregated disposable objects or call other several functions that clean child disposable objects.
            base.OnDispose();
            foreach (var v in Variables)
                v.Dispose();
            Variables.Clear();
            Variables = null;
        }
        #region " Recorders "
        /// <summary>
        /// Process the command (button clicked, etc.).
        /// </summary>
        private RelayCommand _addRecorderCommand;
        public ICommand AddRecorderCommand
        {
            get
            {
                // Created on first access and cached, so bindings always receive the same command
                // instance. The can-execute side reads CanAddRecorder.
                return _addRecorderCommand ?? (_addRecorderCommand = new RelayCommand(
                    param => AddRecorder(),
                    param => CanAddRecorder));
            }
        }
        /// <summary>
        /// Process the command (button clicked, etc.).
        /// </summary>
        private RelayCommand _editRecorderCommand;
        public ICommand EditRecorderCommand
        {
            get
            {
                return _editRecorderCommand ?? (_editRecorderCommand = new RelayCommand(
                    param => EditRecorder(),
                    param => CanEditRecorder));
            }
        }
        /// <summary>
        /// Process the command (button clicked, etc.).
        /// </summary>
        private RelayCommand _removeRecorderCommand;
        public ICommand RemoveRecorderCommand
        {
            get
            {
                return _removeRecorderCommand ?? (_removeRecorderCommand = new RelayCommand(
                    param => RemoveRecorder(),
                    param => CanRemoveRecorder));
            }
        }
        /// <summary>
        /// Process the command (button clicked, etc.).
        /// </summary>
        private RelayCommand _exportRecorderCommand;
        public ICommand ExportRecorderCommand
        {
            get
            {
                return _exportRecorderCommand ?? (_exportRecorderCommand = new RelayCommand(
                    param => ExportRecorder(),
                    param => CanExportRecorder));
            }
        }
        /// <summary>
        /// Process the command (button clicked, etc.).
        /// </summary>
        private RelayCommand _newTriggerCommand;
        public ICommand NewTriggerCommand
        {
            get
            {
                return _newTriggerCommand ?? (_newTriggerCommand = new RelayCommand(
                    param => NewTrigger(),
                    param => CanNewTrigger));
            }
        }
        #endregion
        /// <summary>
        /// Update device data.
        /// </summary>
        public void UpdateRecorders()
        {
            // Create recorders list
            List<DaqRecorderViewModel> recorders = new List<DaqRecorderViewModel>();
            foreach (Recorder r in _device.Daq.Recorders)
            {
                recorders.Add(new DaqRecorderViewModel() { Recorder = r });
            }
            // Is changed?
            if (recorders.Select(e => e.Recorder).SequenceEqual(Recorders.Select(e => e.Recorder)))
            {
                return;
            }
            Recorders = recorders;
            // The selection is matched by model object because the old wrapper is no longer in the
            // new list. Recorder is read before it is reassigned, so it still points at the old
            // wrapper here.
            var myr = (Recorder == null) ? null : Recorders.FirstOrDefault(r => r.Recorder == Recorder.Recorder);
            if (myr == null && Recorders.Count > 0)
            {
                myr = Recorders[0];
            }
            // The chosen entry is always a new wrapper instance, so this assignment triggers the
            // Recorder setter and its Update whenever any recorder exists.
            Recorder = myr;
        }
        /// <summary>
        /// Update all visible sublists/properties.
        /// </summary>
        public void Update()
        {
            var vars = CreateVariablesList();
            if (VariableSelectionHelper.Update(Variables, vars, SelectedVariable))
            {
                Variables = vars;
                SelectedVariable = VariableSelectionHelper.SelectedItem as DaqVariableViewModel;
            }
            var triggers = CreateTriggersList();
            if (TriggerSelectionHelper.Update(Triggers, triggers, SelectedTrigger))
            {
                Triggers = triggers;
                SelectedTrigger = TriggerSelectionHelper.SelectedItem as DaqTriggerViewModel;
            }
        }
        /// <summary>
        /// Returns an empty collection when no recorder is selected. Otherwise it makes one row per
        /// process variable, skipping alignment entries, and links each row to the recorder's DAQ
        /// variable of the same full name; a null link means the variable is not recorded.
        /// </summary>
        public ObservableCollection<DaqVariableViewModel> CreateVariablesList()
        {
            var f = _device;
            var lst = f.VariablesData.Variables;
            ObservableCollection<DaqVariableViewModel> ret = new ObservableCollection<DaqVariableViewModel>();
            var rec = SelectedRecorder;
            if (rec != null)
            {
                // One calculator instance is used for the whole pass over the variable list.
                var oc = new SeldaLor.EcSlaveCfgVariables.OffsetCalculator();
                foreach (var v in lst)
                {
                    if (v.IsAlignmentEntry)
                        continue;
                    var bitOffset = oc.CalcAbsoluteBitOffset(v);
                    // Size converts bits to "bytes.bits", so a size of 12 gives "1.4". Offset
                    // right-aligns the direction in 4 characters and the byte offset in 10. For
                    // example, bit offset 35 of an input gives "  IN :         4.3", meaning byte
                    // 4, bit 3.
                    ret.Add(new DaqVariableViewModel()
                    {
                        Parent = this,
                        Variable = v,
                        Name = v.FullName,
                        Datatype = v.DataType,
                        Size = (v.Size / 8) + "." + (v.Size % 8),
                        Offset = string.Format("{0,4} :{1,10}.{2:0}", v.IsInput ? "IN" : "OUT", bitOffset / 8, bitOffset % 8),
                        DaqVariable = rec.Variables.FirstOrDefault(variable => variable.Name.Equals(v.FullName))
                    });
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns an empty collection when no recorder is selected. Otherwise it makes one row per
        /// trigger of the recorder, in the recorder's order. The right operand shows the right
        /// variable when one is set, and otherwise the right value.
        /// </summary>
        public ObservableCollection<DaqTriggerViewModel> CreateTriggersList()
        {
            ObservableCollection<DaqTriggerViewModel> ret = new ObservableCollection<DaqTriggerViewModel>();
            var rec = SelectedRecorder;
            if (rec != null)
            {
                foreach (var t in rec.Triggers)
                {
                    ret.Add(new DaqTriggerViewModel()
                    {
                        Parent = this,
                        Trigger = t,
                        LeftOperand = t.LeftVariable,
                        Operator = SeldaLor.EcDeviceCfgDaq.OperatorToString(t.Operator, true),
                        RightOperand = (t.RightVariable != null) ? t.RightVariable : t.RightValue,
                        Enable = t.Enable,
                        Start = t.Start,
                        Duration = t.Duration,
                        Count = t.Count
                    });
                }
            }
            return ret;
        }
        #region " Recorders "
        public bool CanAddRecorder
        {
            // Adding a recorder is always allowed.
            get { return true; }
        }
        public void AddRecorder()
        {
            // The default name numbers the new recorder from the current count; with two recorders
            // it is "Recorder 3". UpdateRecorders then sees a changed list and keeps the current
            // selection, or selects the first recorder when there was none.
            var recorder = new Recorder() { Settings = { Name = "Recorder " + (_device.Daq.Recorders.Count + 1), File = "Recorder.mf4" } };
            _device.Daq.AddRecorder(recorder);
            UpdateRecorders();
        }
        public bool CanEditRecorder
        {
            // Edit, remove and export all require a selected recorder.
            get { return (SelectedRecorder != null); }
        }
        /// <summary>
        /// Copies the selected recorder's settings into the dialog. After OK, it writes the dialog
        /// values back into the same Settings object and then tells Daq to apply the edit.
        /// </summary>
        public void EditRecorder()
        {
            var settings = SelectedRecorder.Settings;
            var dialog = new DaqRecorderEditDialogViewModel()
            {
                Name = settings.Name,
                File = settings.File,
                SampleRate = settings.SampleRate > 1 ? settings.SampleRate : 1,
                CycleTime = _deviceVm.Device.SettingsData.CycleTimeUs,
                RealTimeStamp = settings.RealTimeStamp,
                CycleCounter = settings.CycleCounter,
                AutoStart = settings.AutoStart
            };
            // If the stored format is not among the dialog's formats, the method returns without
            // showing the dialog.
            dialog.SelectedFormat = dialog.Formats.FirstOrDefault(f => f.Format == settings.Format);
            if (dialog.SelectedFormat == null)
                return;
            ServiceLocator.Resolve<IDialogService>().ShowDialog(_deviceVm.MainDialogVm, dialog);
            if (dialog.DialogResult != DialogResultType.OK)
                return;
            // Set before the model is written, so the next variable-list update the helper sees is
            // tagged as an added item.
            VariableSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EAddedItem;
            settings.Name = dialog.Name;
            settings.File = dialog.File;
            settings.Format = dialog.SelectedFormat.Format;
            settings.SampleRate = dialog.SampleRate > 1 ? dialog.SampleRate : 0;
            settings.RealTimeStamp = dialog.RealTimeStamp;
            settings.CycleCounter = dialog.CycleCounter;
            settings.AutoStart = dialog.AutoStart;
            _device.Daq.EditRecorder(SelectedRecorder);
            // The wrapper's Name reads straight from the settings and has no setter, so
            // NameChanged is raised here to refresh the name shown in the recorder selector.
            var recorder = Recorders.FirstOrDefault(r => r.Recorder == SelectedRecorder);
            if (recorder != null)
            {
                recorder.NameChanged();
            }
        }
        public bool CanRemoveRecorder
        {
            get { return (SelectedRecorder != null); }
        }
        /// <summary>
        /// Only an explicit Yes removes the recorder; No and Cancel both abort. After removal,
        /// UpdateRecorders moves the selection to the first remaining recorder, or to null.
        /// </summary>
        public void RemoveRecorder()
        {
            if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_deviceVm.MainDialogVm, LangMan[1855].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            _device.Daq.RemoveRecorder(SelectedRecorder);
            UpdateRecorders();
        }
        public bool CanExportRecorder
        {
            get { return (SelectedRecorder != null); }
        }
        /// <summary>
        /// Suggests the recorder name plus ".xml" as the file name. Export runs only when the save
        /// dialog returns true and a non-empty file name comes back.
        /// </summary>
        public void ExportRecorder()
        {
            var dialog = new SaveFileDialogViewModel();
            dialog.FileName = SelectedRecorder.Settings.Name + ".xml";
            dialog.Title = LangMan[1858].Text;
            dialog.Filter = LangMan[1859].Text;
            if (ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(_deviceVm.MainDialogVm, dialog) && !string.IsNullOrEmpty(dialog.FileName))
                _device.Daq.ExportRecorder(SelectedRecorder, dialog.FileName);
        }
        #endregion
        /// <summary>
        /// Whether the variable may be edited.
        /// </summary>
        public bool CanEditVariable(DaqVariableViewModel vvm)
        {
            return (SelectedRecorder != null && vvm != null && !vvm.Recorded);
        }
        /// <summary>
        /// Adds a new variable to daq.
        /// </summary>
        public void EditVariable(DaqVariableViewModel vvm)
        {
            var variable = new Variable() { Name = vvm.Name };
            VariableSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;
            _device.Daq.AddVariable(SelectedRecorder, variable);
        }
        /// <summary>
        /// Whether the variable may be deleted.
        /// </summary>
        public bool CanDeleteVariable(DaqVariableViewModel vvm)
        {
            return (vvm != null && vvm.Recorded);
        }
        /// <summary>
        /// Takes the model variable rather than the row, so multi-selection deletes can pass each
        /// row's DaqVariable directly.
        /// </summary>
        public void DeleteVariable(Variable variable)
        {
            // Tags the next variable-list update as an updated item, as adding does, before the
            // model changes.
            VariableSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EUpdatedItem;
            _device.Daq.RemoveVariable(SelectedRecorder, variable);
        }
        #region " Triggers "
        /// <summary>
        /// Whether the new trigger may be created.
        /// </summary>
        public bool CanNewTrigger
        {
            // New triggers need a selected recorder because they are added to it.
            get { return (SelectedRecorder != null); }
        }
        /// <summary>
        /// Opens the trigger dialog with Enable and Start preset to true. On OK, it builds a new
        /// Trigger from the dialog and adds it to the selected recorder.
        /// </summary>
        public void NewTrigger()
        {
            var dlgVm = new DaqTriggerEditDialogViewModel(_deviceVm) { Enable = true, Start = true };
            ServiceLocator.Resolve<IDialogService>().ShowDialog(_deviceVm.MainDialogVm, dlgVm);
            if (dlgVm.DialogResult != DialogResultType.OK)
                return;
            TriggerSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EAddedItem;
            var trigger = new Trigger();
            trigger.LeftVariable = dlgVm.LeftVariable;
            // The right operand is either a variable or a value. Each field is copied only when
            // the dialog enables it and is null otherwise.
            trigger.RightVariable = dlgVm.IsRightVariableEnabled ? dlgVm.RightVariable : null;
            trigger.RightValue = dlgVm.IsRightValueEnabled ? dlgVm.RightValue : null;
            // Assumes the dialog has an operator selected after OK.
            trigger.Operator = dlgVm.SelectedOperator.Operator;
            trigger.Enable = dlgVm.Enable;
            trigger.Start = dlgVm.Start;
            trigger.Duration = dlgVm.Duration;
            trigger.Count = dlgVm.Count;
            _device.Daq.AddTrigger(SelectedRecorder, trigger);
        }
        /// <summary>
        /// Whether the selected trigger may be edited.
        /// </summary>
        public bool CanEditTrigger(Trigger trigger)
        {
            return (trigger != null);
        }
        /// <summary>
        /// Fills the dialog from the row and its Trigger, enabling each right-operand field only
        /// when the trigger has it. On OK, it writes the dialog values into the same Trigger object
        /// and passes it to Daq.EditTrigger; nothing is written on cancel.
        /// </summary>
        public void EditTrigger(DaqTriggerViewModel vvm)
        {
            if (!CanEditTrigger(vvm.Trigger))
                return;
            var dlgVm = new DaqTriggerEditDialogViewModel(_deviceVm)
            {
                EditMode = true,
                LeftVariable = vvm.LeftOperand,
                RightVariable = vvm.Trigger.RightVariable,
                IsRightVariableEnabled = (vvm.Trigger.RightVariable != null),
                RightValue = vvm.Trigger.RightValue,
                IsRightValueEnabled = (vvm.Trigger.RightValue != null),
                Enable = vvm.Enable,
                Start = vvm.Start,
                Duration = vvm.Duration,
                Count = vvm.Count
            };
            // Preselects the dialog operator whose enum value matches the trigger's. If none
            // matches, the dialog keeps its own default.
            foreach (var t in dlgVm.Operators)
            {
                if (t.Operator == vvm.Trigger.Operator)
                {
                    dlgVm.SelectedOperator = t;
                    break;
                }
            }
            ServiceLocator.Resolve<IDialogService>().ShowDialog(_deviceVm.MainDialogVm, dlgVm);
            if (dlgVm.DialogResult != DialogResultType.OK)
                return;
            vvm.Trigger.LeftVariable = dlgVm.LeftVariable;
            vvm.Trigger.RightVariable = dlgVm.IsRightVariableEnabled ? dlgVm.RightVariable : null;
            vvm.Trigger.RightValue = dlgVm.IsRightValueEnabled ? dlgVm.RightValue : null;
            vvm.Trigger.Operator = dlgVm.SelectedOperator.Operator;
            vvm.Trigger.Enable = dlgVm.Enable;
            vvm.Trigger.Start = dlgVm.Start;
            vvm.Trigger.Duration = dlgVm.Duration;
            vvm.Trigger.Count = dlgVm.Count;
            _device.Daq.EditTrigger(SelectedRecorder, vvm.Trigger);
        }
        /// <summary>
        /// Whether the selected trigger may be deleted.
        /// </summary>
        public bool CanDeleteTrigger(Trigger trigger)
        {
            return (trigger != null);
        }
        public void DeleteTrigger(Trigger trigger)
        {
            // Only an explicit Yes deletes; No and Cancel both abort. LastAction is set only after
            // confirmation, so a cancelled delete leaves the helper state alone.
            if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_deviceVm.MainDialogVm, LangMan[1854].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            TriggerSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EDeletedItem;
            _device.Daq.RemoveTrigger(SelectedRecorder, trigger);
        }
        #endregion
        /// <summary>
        /// Override
        /// Call update of sublist or properties
        /// </summary>
        public override void OnActivation()
        {
            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                UpdateRecorders();
                Update();
            }
        }
        /// <summary>
        /// Notifications are ignored when there is no main dialog, since IsActiveView is read from
        /// it. Other notification codes are ignored too.
        /// </summary>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            if (_deviceVm.MainDialogVm == null)
            {
                return;
            }
            switch (code)
            {
            case NotificationCode.EOnDaqTabChanged:
            case NotificationCode.EOnUpdateTree:
                // An inactive page only records that it is stale. OnActivation later does the same
                // refresh, in the same order.
                if (_deviceVm.MainDialogVm.IsActiveView(this))
                {
                    // The recorder list is refreshed first, then the sublists are rebuilt.
                    UpdateRecorders();
                    // Update must follow UpdateRecorders. When the recorder list is unchanged,
                    // Recorder is not reassigned and its setter's Update does not run, so this
                    // call is what rebuilds the sublists.
                    Update();
                }
                else
                {
                    _isRefreshPending = true;
                }
                break;
            }
        }
    }
    /// <summary>
    /// Data object of a variable in a recorder device.
    /// </summary>
    public class DaqVariableViewModel : ViewModelBase, ListSelectionHelper.IItem
    {
        /// <summary>
        /// Row for one process variable in the DAQ variable grid. Its toggle command adds the
        /// variable to the selected recorder or removes it, depending on Recorded.
        /// </summary>
        private RelayCommand _toggleRecordedStateCommand;
        public ICommand ToggleRecordedStateCommand
        {
            get
            {
                return _toggleRecordedStateCommand ?? (_toggleRecordedStateCommand = new RelayCommand(
                    param => ToggleRecordedState(),
                    param => CanToggleRecordedState));
            }
        }
        /// <summary>
        /// Caption chosen from two language entries according to whether the row is recorded.
        /// </summary>
        public string ToggleRecordedStateText
        {
            get { return Recorded ? LangMan[1821].Text : LangMan[1820].Text; }  // Remove : Add
        }
        /// <summary>
        /// Checks the rule for the action the toggle would perform: deletion for recorded rows,
        /// addition otherwise.
        /// </summary>
        public bool CanToggleRecordedState
        {
            get { return Recorded ? CanDelete : CanEdit; }
        }
        public bool CanEdit
        {
            get { return Parent.CanEditVariable(this); }
        }
        public bool CanDelete
        {
            get { return Parent.CanDeleteVariable(this); }
        }
        public CfgMasterDaqViewModel Parent { get; set; }
        /// <summary>
        /// The process variable this row shows; ToListSelectionItem reads its slave, PDO and PDO
        /// entry.
        /// </summary>
        public SeldaLor.EcSlaveCfgVariables.Variable Variable { get; set; }
        /// <summary>
        /// The recorder's DAQ variable matched by name, or null; Recorded and the icon are derived
        /// from it.
        /// </summary>
        public Variable DaqVariable { get; set; }
        public string Name { get; set; }
        public string Datatype { get; set; }
        public string Size { get; set; }
        public string Offset { get; set; }
        public bool Recorded
        {
            get
            {
                return (DaqVariable != null);
            }
        }
        public bool RecordedAsWritable
        {
            // Readonly property pro grid.
            get { return Recorded; }
            // Writes from the grid are discarded, so the shown value always follows DaqVariable.
            set { }
        }
        public BitmapImage RecordedAsImage
        {
            get
            {
                return Recorded ? IconManager["forced@png"] : IconManager["unforced@png"];
            }
        }
        #region " ListSelectionHelper.IItem "
        /// <summary>
        /// Identity key for the selection helper, built from the slave address and PDO indices. For
        /// example, address 5, PDO 0x1A00, entry 0x6000, subindex 1 give "0005-0x1A00-0x6000-01".
        /// </summary>
        public string ToListSelectionItem()
        {
            return string.Format("{0:D4}-0x{1:X4}-0x{2:X4}-{3:00}",
                Variable.Slave.Address,
                Variable.Pdo.Index,
                Variable.PdoEntry.Index,
                Variable.PdoEntry.Subindex);
        }
        /// <summary>
        /// Copies the properties of the matched item from a rebuilt list into this row, through the
        /// helper.
        /// </summary>
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            ListSelectionHelper.CopyItemProperties(item, this);
        }
        #endregion
        /// <summary>
        /// Dispatches on the row's current state, so one command serves both add and remove.
        /// </summary>
        private void ToggleRecordedState()
        {
            if (Recorded)
                Delete();
            else
                Edit();
        }
        /// <summary>
        /// With more than one row selected, it adds every selected row and not only this one. The
        /// selection is copied to a list first, so the loop does not depend on the live list while
        /// adding.
        /// </summary>
        private void Edit()
        {
            if (Parent.SelectedVariables != null && Parent.SelectedVariables.Count > 1)
            {
                var toAdd = Parent.SelectedVariables.Cast<DaqVariableViewModel>().ToList();
                foreach (var v in toAdd)
                {
                    Parent.EditVariable(v);
                }
            }
            else
            {
                Parent.EditVariable(this);
            }
        }
        /// <summary>
        /// With more than one row selected, it passes each selected row's DaqVariable to
        /// DeleteVariable; otherwise only this row's.
        /// </summary>
        private void Delete()
        {
            if (Parent.SelectedVariables != null && Parent.SelectedVariables.Count > 1)
            {
                var toAdd = Parent.SelectedVariables.Cast<DaqVariableViewModel>().ToList();
                foreach (var v in toAdd)
                {
                    Parent.DeleteVariable(v.DaqVariable);
                }
            }
            else
            {
                Parent.DeleteVariable(DaqVariable);
            }
        }
    }
    /// <summary>
    /// Data object of a trigger in a recorder device.
    /// </summary>
    public class DaqTriggerViewModel : ViewModelBase, ListSelectionHelper.IItem
    {
        #region " Commands "
        /// <summary>
        /// Row-level commands, created on first access and cached. Their enable checks defer to
        /// Parent.
        /// </summary>
        private RelayCommand _editCommand;
        public ICommand EditCommand
        {
            get
            {
                return _editCommand ?? (_editCommand = new RelayCommand(
                    param => Edit(),
                    param => CanEdit));
            }
        }
        private RelayCommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new RelayCommand(
                    param => Delete(),
                    param => CanDelete));
            }
        }
        #endregion
        /// <summary>
        /// Whether the trigger may be edited.
        /// </summary>
        public bool CanUpdate { get { return CanEdit; } }
        /// <summary>
        /// Whether the trigger may be edited.
        /// </summary>
        public bool CanEdit
        {
            // Enabled whenever the row has a Trigger model.
            get { return Parent.CanEditTrigger(Trigger); }
        }
        /// <summary>
        /// Whether the trigger may be deleted.
        /// </summary>
        public bool CanDelete
        {
            get { return Parent.CanDeleteTrigger(Trigger); }
        }
        public CfgMasterDaqViewModel Parent { get; set; }
        public Trigger Trigger { get; set; }
        public string LeftOperand { get; set; }
        public string Operator { get; set; }
        public string RightOperand { get; set; }
        public bool Enable { get; set; }
        public bool Start { get; set; }
        public uint Duration { get; set; }
        /// <summary>
        /// Display copies taken when the list is built; the Trigger model itself holds the values
        /// that EditTrigger writes.
        /// </summary>
        public uint Count { get; set; }
        #region " ListSelectionHelper.IItem "
        /// <summary>
        /// Identity key for the selection helper is the left variable alone, so two triggers on the
        /// same left variable get the same key.
        /// </summary>
        public string ToListSelectionItem()
        {
            return string.Format("{0}", Trigger.LeftVariable);
        }
        /// <summary>
        /// Copies the properties of the matched item from a rebuilt trigger list into this row,
        /// through the helper.
        /// </summary>
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            ListSelectionHelper.CopyItemProperties(item, this);
        }
        #endregion
        /// <summary>
        /// Passes the row itself, so the parent can read both its display values and its Trigger.
        /// </summary>
        private void Edit()
        {
            Parent.EditTrigger(this);
        }
        /// <summary>
        /// Passes the Trigger model; the parent asks for confirmation before removing it.
        /// </summary>
        private void Delete()
        {
            Parent.DeleteTrigger(Trigger);
        }
    }
    /// <summary>
    /// Data object of a recorder device.
    /// </summary>
    public class DaqRecorderViewModel : ViewModelBase
    {
        /// <summary>
        /// Thin wrapper used as an entry of the recorder selector. UpdateRecorders compares
        /// recorders through this model reference.
        /// </summary>
        public Recorder Recorder { get; set; }
        /// <summary>
        /// Read-only and not backed by a field. Change notification happens only when NameChanged
        /// is called.
        /// </summary>
        public string Name
        {
            get { return Recorder.Settings.Name; }
        }
        public void NameChanged()
        {
            OnPropertyChanged("Name");
        }
    }
}
