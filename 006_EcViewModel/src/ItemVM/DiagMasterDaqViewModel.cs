/*
 * Backs a diagnostics page for the DAQ recorders of one device: it lists the recorders, shows the
 * chosen recorder's state and counters, lists its variables and charts the recorded values of the
 * selected variable. The constructor builds the device's DAQ wrapper and a zero-filled placeholder
 * chart. The first OnActivation loads the recorders, and setting Recorder then refreshes the info
 * and the variable list. Each ECyclicSlower notification reads the recorder memory and rebuilds
 * the chart for the selected variable. Every recorder call looks up the index of the chosen name
 * in _recorders, so _recorders and _daq must be refreshed together, as UpdateRecorders does.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using SeldaLor;
using EcResources.Logger;
using EcViewModel.TreeVM;
using Logger = EcResources.Logger;

namespace EcViewModel.ItemVM
{
    public class DiagMasterDaqViewModel : ViewModelBase
    {
        private readonly DeviceViewModel _deviceVm;
        /// <summary>
        /// Replaced whenever UpdateRecorders runs; all recorder indices passed to it come from
        /// _recorders.IndexOf(_recorder).
        /// </summary>
        private        EcDeviceDiagDaq _daq;
        private RelayCommand _startRecorderCommand;
        private RelayCommand _stopRecorderCommand;

        /// <summary>
        /// Starts true, so only the first activation does a full reload; later activations just
        /// resync the selection and the chart.
        /// </summary>
        private bool _isRefreshPending;

        private List<string>  _recorders;
        private string        _recorder;
        /// <summary>
        /// Holds the text "Started" or "Stopped", set in UpdateRecorderInfo, not a boolean.
        /// </summary>
        private string        _isActive;
        private ulong         _cycleCount;
        private uint          _triggerCount;
        private RecorderInfo  _recorderInfo;

        private ObservableCollection<DaqDiagVariableViewModel> _variables;
        private DaqDiagVariableViewModel _selectedVariable;
        private ObservableCollection<StatisticElem> _selectedStatistic;
        /// <summary>
        /// One zero-filled series per variable, each EcDeviceCfgDaq.MemoryCycleCount long; Update
        /// rebuilds it whenever its length differs from Variables.Count.
        /// </summary>
        private ObservableCollection<double>[] _statistic;

        private bool _isBooleanChart;

        public List<string> Recorders
        {
            get { return _recorders; } set
            {
                // Reference comparison: assigning the same list instance again raises no
                // notification.
                if (_recorders == value)
                    return;

                _recorders = value;
                OnPropertyChanged("Recorders");
                // RecordersEnabled is computed from this list and has no setter, so its change
                // must be raised here.
                OnPropertyChanged("RecordersEnabled");
            }
        }

        public string Recorder
        {
            get { return _recorder; }
            set
            {
                if (_recorder == value)
                    return;

                _recorder = value;
                OnPropertyChanged("Recorder");
                // A change of recorder immediately refreshes its state, counters and variable list
                // shown on the page.
                UpdateRecorderInfo();
                Update();
            }
        }

        public bool RecordersEnabled
        {
            // Both command predicates use this value, so starting and stopping are offered only
            // while at least one recorder exists.
            get { return _recorders != null && _recorders.Count > 0; }
        }

        public string IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value)
                    return;

                _isActive = value;
                OnPropertyChanged("IsActive");
            }
        }

        public ulong CycleCount
        {
            get { return _cycleCount; }
            set
            {
                if (_cycleCount == value)
                    return;

                _cycleCount = value;
                OnPropertyChanged("CycleCount");
            }
        }

        public uint TriggerCount
        {
            get { return _triggerCount; }
            set
            {
                if (_triggerCount == value)
                    return;

                _triggerCount = value;
                OnPropertyChanged("TriggerCount");
            }
        }

        public bool ShowVariables
        {
            get { return EcDeviceCfgDaq.EnableDaqMemoryVariables; }
        }

        public ListSelectionHelper ListSelectionHelper { get; private set; }

        public ObservableCollection<DaqDiagVariableViewModel> Variables
        {
            get { return _variables; }
            set 
            {
                if (_variables != value)
                {
                    _variables = value;
                    OnPropertyChanged("Variables");
                }
            }
        }

        public DaqDiagVariableViewModel SelectedVariable
        {
            get { return _selectedVariable; }
            set 
            {
                if (_selectedVariable != value)
                {
                    _selectedVariable = value;
                    OnPropertyChanged("SelectedVariable");
                }
            }
        }

        public ObservableCollection<StatisticElem> Statistic
        {
            get { return _selectedStatistic; }
            set 
            {
                if (_selectedStatistic != value)
                {
                    _selectedStatistic = value;
                    OnPropertyChanged("Statistic");
                }
            }
        }


        public bool IsBooleanChart
        {
            get { return _isBooleanChart; }
            set
            {
                if (_isBooleanChart != value)
                {
                    _isBooleanChart = value;
                    OnPropertyChanged("IsBooleanChart");
                }
            }
        }

        #region Construction
        public DiagMasterDaqViewModel(DeviceViewModel deviceVm)
        {
            // When this call returns true, the constructor stops here and _daq, the collections
            // and ListSelectionHelper all stay unset.
            if (Logger.InternalError.AssertArgument(deviceVm != null, "DiagMasterDaqViewModel: deviceVm is null."))
                return;

            _deviceVm = deviceVm;
            _recorders = new List<string>();
            _daq = EcDeviceDiagDaq.Create(_deviceVm.Device);
            this.ListSelectionHelper = new ListSelectionHelper
                                       {
                                            SupportUpdateListSelection = true,
                                       };
            // A single zero series gives the chart data to show before any variable list or
            // selection exists.
            CreateEmptyStatistic(1);
            Statistic = CreateStatistic(_statistic[0]);
            Variables = new ObservableCollection<DaqDiagVariableViewModel>();
            _isRefreshPending = true;
        }
        #endregion

        #region ICommands
        public ICommand StartRecorderCommand
        {
            get
            {
                // Created once on first access and reused, so bindings always get the same
                // instance.
                if (_startRecorderCommand == null)
                    _startRecorderCommand = new RelayCommand(param => this.StartRecorder(), param => this.CanStartRecorder);

                return _startRecorderCommand;
            }
        }

        public ICommand StopRecorderCommand
        {
            get
            {
                if (_stopRecorderCommand == null)
                    _stopRecorderCommand = new RelayCommand(param => this.StopRecorder(), param => this.CanStopRecorder);

                return _stopRecorderCommand;
            }
        }
        #endregion

        #region IEcViewPluginController
        public override void OnActivation()
        {
            if (_isRefreshPending)
            {
                // The flag is cleared before loading, so even if loading leaves nothing,
                // activation never reloads again.
                _isRefreshPending = false;
                UpdateRecorders();
                Update();
            }
            else
            {
                // Variables exist but none is selected, so the chart goes back to a flat zero
                // series sized for the current list.
                if (_variables.Count > 0 && _selectedVariable == null)
                {
                    CreateEmptyStatistic(_variables.Count);
                    Statistic = CreateStatistic(_statistic[0]);
                }

                // Passes the current collection as both the old and the new list, so only the
                // selection is reconciled; when the helper's Update returns true, its SelectedItem
                // becomes the selection.
                if (this.ListSelectionHelper.Update(Variables, _variables, SelectedVariable))
                    SelectedVariable = this.ListSelectionHelper.SelectedItem as DaqDiagVariableViewModel;
            }
        }
        #endregion

        #region IEcDeviceNotification
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            switch (code)
            {
                // The core raises no DAQ-specific notification: a change of the DAQ configuration
                // updates the recorder info, and the slower cyclic tick fetches the recorded
                // values (they are read from the device, not taken from the notification).
                case NotificationCode.EOnDaqTabChanged:
                    UpdateRecorderInfo();
                    break;
                case NotificationCode.ECyclicSlower:
                    // No reading is done while the page is not the active view or before any
                    // series exists.
                    if (_statistic == null || !_deviceVm.MainDialogVm.IsActiveView(this))
                        break;

                    int i = _recorders.IndexOf(_recorder);
                    // Each row j belongs to variable j and each column k is one recorded sample; k
                    // = 0 is the sample shown as the current value.
                    string[][] values = _daq.GetRecorderMemoryVariableValues(i);
                    if (values == null)
                        break;

                    double[][] convertedValues = new double[values.Length][];
                    for (int j = 0; j < values.Length; j++)
                    {
                        convertedValues[j] = new double[values[j].Length];
                        for (int k = 0; k < values[j].Length; k++)
                        {
                            string value = values[j][k];
                            if (!String.IsNullOrEmpty(value))
                            {
                                // The row is matched to a variable only when the row count equals
                                // the variable count, so Variables[j] is always in range.
                                if (k == 0 && values.Length == Variables.Count)
                                    Variables[j].Value = value;

                                double val;
                                // Empty or unparsable entries stay 0 in the chart; parsing uses
                                // the current culture's number format.
                                if (Double.TryParse(value, out val))
                                    convertedValues[j][k] = val;
                            }
                        }
                    }

                    // Finds the position of the selected variable; with no selection, the chart is
                    // left unchanged.
                    for (int i2 = 0; i2 < _variables.Count; i2++)
                    {
                        if (_variables[i2] == _selectedVariable)
                        {
                            // Fewer rows than the variable's position means no data for it, so the
                            // last chart stays.
                            if (convertedValues.Length <= i2)
                                break;

                            // BOOL values are drawn as a step line, using the boolean mode of
                            // CreateStatistic.
                            if (_selectedVariable.Datatype.Equals("BOOL"))
                            {
                                Statistic = CreateStatistic(convertedValues[i2], true);
                                IsBooleanChart = true;
                            }
                            else
                            {
                                Statistic = CreateStatistic(convertedValues[i2]);
                                IsBooleanChart = false;
                            }
                            break;
                        }

                    }
                    break;
            }
        }
        #endregion

        #region Comands
        private bool CanStartRecorder
        {
            // Shares its rule with CanStopRecorder, so both commands are enabled or disabled
            // together.
            get { return RecordersEnabled; }
        }

        private bool CanStopRecorder
        {
            get { return RecordersEnabled; }
        }
        #endregion

        #region Local Methods
        public void UpdateRecorders()
        {
            // A fresh wrapper per refresh, so the recorder list reflects the device's current
            // configuration.
            _daq = EcDeviceDiagDaq.Create(_deviceVm.Device);
            Recorders = _daq.Recorders;
            // Assigning Recorder runs UpdateRecorderInfo and Update through its setter, but only
            // when the name differs from the current one.
            Recorder = _daq.Recorders.Count > 0 ? _daq.Recorders[0] : null;
        }

        private void UpdateRecorderInfo()
        {
            if (_recorder == null)
                return;
            int i = _recorders.IndexOf(_recorder);
            _recorderInfo = _daq.GetRecorderInfo(i);
            // A null result shows the counters and state of a default RecorderInfo.
            RecorderInfo info = _recorderInfo ?? new RecorderInfo();
            IsActive = info.Started ? "Started" : "Stopped";
            CycleCount = info.Cycles;
            TriggerCount = info.Triggers;
        }

        private void StartRecorder()
        {
            int i = _recorders.IndexOf(_recorder);
            _daq.StartRecorder(i);
        }

        private void StopRecorder()
        {
            int i = _recorders.IndexOf(_recorder);
            _daq.StopRecorder(i);
        }

        public void Update()
        {
            // One Update is skipped after the helper records EUpdatedItem; resetting to EUnknown
            // lets the next call run normally.
            if (this.ListSelectionHelper.LastAction == ListSelectionHelper.ELastAction.EUpdatedItem)
            {
                this.ListSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EUnknown;
                return;
            }

            ObservableCollection<DaqDiagVariableViewModel> variables = CreateVariablesList();
            // The freshly built list replaces Variables only when the helper's Update returns
            // true, and the selection is then taken from the helper.
            if (this.ListSelectionHelper.Update(Variables, variables, SelectedVariable))
            {
                Variables = variables;
                SelectedVariable = this.ListSelectionHelper.SelectedItem as DaqDiagVariableViewModel;
            }

            // Keeps one series per variable after the list changes size, including a zero-length
            // array for an empty list.
            if (_statistic == null || _statistic.Length == 0 || _statistic.Length != Variables.Count)
                CreateEmptyStatistic(Variables.Count);
        }

        /// <summary>
        /// Builds one row per variable of the chosen recorder; a null variable array gives an empty
        /// list.
        /// </summary>
        public ObservableCollection<DaqDiagVariableViewModel> CreateVariablesList(bool skipAlignmentEntries = true)
        {
            int i = _recorders.IndexOf(_recorder);

            EcDeviceDiagDaq.Variable[] recorderVars = _daq.GetRecorderVariables(i);
            ObservableCollection<DaqDiagVariableViewModel> list = new ObservableCollection<DaqDiagVariableViewModel>();
            if (recorderVars != null)
            {
                foreach (EcDeviceDiagDaq.Variable recorderVar in recorderVars)
                {
                    var variable = new DaqDiagVariableViewModel
                                   {
                                       RecorderVariable = recorderVar,
                                       Name = recorderVar.Name,
                                       Datatype = recorderVar.DataType,
                                       Size = recorderVar.Size/8 + "." + recorderVar.Size%8,
                                       Offset = String.Format("{0,10}.{1:0}",recorderVar.Offset/8, recorderVar.Offset%8),
                                       Value = "0"
                                   };
                    list.Add(variable);
                }
            }
            return list;
        }

        private void CreateEmptyStatistic(int count)
        {
            var data = new ObservableCollection<double>[count];
            for (int v = 0; v < data.Length; v++)
            {
                data[v] = new ObservableCollection<double>();
                // Each series has one zero per memory cycle, matching the number of samples a
                // recorder keeps.
                for (uint i = 0; i < EcDeviceCfgDaq.MemoryCycleCount; i++)
                    data[v].Add(0);
            }
            _statistic = data;
        }

        /// <summary>
        /// X is the sample index and Y the value. In boolean mode each change of value adds an
        /// extra point at the previous X with the new Y, so the line rises or falls vertically:
        /// 0,0,1 gives (0,0),(1,0),(1,1),(2,1).
        /// </summary>
        private static ObservableCollection<StatisticElem> CreateStatistic(IEnumerable<double> data, bool convertToBoolean = false)
        {
            var values = new ObservableCollection<StatisticElem>();
            if (convertToBoolean)
            {
                int i = 0;
                double checkedData = -1;
                foreach (double d in data)
                {
                    if (checkedData != -1 && checkedData != d)
                        values.Add((new StatisticElem { Y = d, X = i - 1 }));
                    values.Add((new StatisticElem { Y = d, X = i++ }));
                    checkedData = d;
                }
            }
            else
            {
                int i = 0;
                foreach (double d in data)
                    values.Add((new StatisticElem { Y = d, X = i++ }));
            }
            return values;
        }

        /// <summary>
        /// One chart point produced by CreateStatistic.
        /// </summary>
        public class StatisticElem
        {
            public double X { get; set; }
            public double Y { get; set; }
            public StatisticElem()
            {
            }
        }
        #endregion
    }
    /// <summary>
    /// One row of the variable grid; Value is the only property that raises change notification,
    /// since it is rewritten by each cyclic read.
    /// </summary>
    public class DaqDiagVariableViewModel : ViewModelBase, ListSelectionHelper.IItem
    {
        private string _value;

        public string Name { get; set; }
        public string Datatype { get; set; }
        public string Size { get; set; }
        public string Offset { get; set; }
        public EcDeviceDiagDaq.Variable RecorderVariable { get; set; }

        public string Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// The formatted bit offset is the string this row hands to ListSelectionHelper, so rows at
        /// the same offset give the same string.
        /// </summary>
        public string ToListSelectionItem()
        {
            return Offset;
        }

        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            // Delegates to ListSelectionHelper.CopyItemProperties with the incoming item first and
            // this row second.
            ListSelectionHelper.CopyItemProperties(item, this);
        }
    }
}
