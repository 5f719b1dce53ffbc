using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SeldaLor;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// The trace data variables of a device: added at the end of the trace area with a chosen
    /// data type, renamed, moved and removed; online their values are read.
    /// </summary>
    public class TraceDataViewModel : ViewModelBase
    {
        private readonly DeviceViewModel _deviceVm;
        private EcDeviceCfgTraceData.Variable _selectedVariable;
        private RelayCommand _addCommand;
        private RelayCommand _renameCommand;
        private RelayCommand _removeCommand;
        private RelayCommand _moveUpCommand;
        private RelayCommand _moveDownCommand;

        /// <summary>
        /// A data type a new trace variable can have.
        /// </summary>
        public class TraceDataType
        {
            public string Name { get; set; }
            public uint BitSize { get; set; }
        }

        public TraceDataViewModel(DeviceViewModel deviceVm)
        {
            _deviceVm = deviceVm;
            DataTypes = new List<TraceDataType>
            {
                new TraceDataType { Name = "BOOL", BitSize = 1 },
                new TraceDataType { Name = "USINT", BitSize = 8 },
                new TraceDataType { Name = "UINT", BitSize = 16 },
                new TraceDataType { Name = "UDINT", BitSize = 32 },
                new TraceDataType { Name = "ULINT", BitSize = 64 }
            };
            // The default is UDINT, 32 bits. This depends on the order of the list above.
            SelectedDataType = DataTypes[3];
        }

        private EcDeviceCfgTraceData TraceData
        {
            get { return _deviceVm.Device.TraceData; }
        }

        public List<EcDeviceCfgTraceData.Variable> Variables
        {
            // A new list is built on each get, so raising "Variables" gives the binding a fresh
            // copy. It is empty while disposing or when there is no device.
            get { return IsDisposing || _deviceVm.Device == null ? new List<EcDeviceCfgTraceData.Variable>() : TraceData.Variables.ToList(); }
        }

        public EcDeviceCfgTraceData.Variable SelectedVariable
        {
            get { return _selectedVariable; }
            set
            {
                _selectedVariable = value;
                OnPropertyChanged("SelectedVariable");
                // SelectedValue depends on the selection, so it is raised together with it.
                OnPropertyChanged("SelectedValue");
            }
        }

        public List<TraceDataType> DataTypes { get; private set; }

        public TraceDataType SelectedDataType { get; set; }

        /// <summary>
        /// The value of the selected variable, read online.
        /// </summary>
        public object SelectedValue
        {
            get
            {
                // Offline nothing is read and the value is null.
                if (SelectedVariable == null || _deviceVm.Device == null || !_deviceVm.Device.IsConnected)
                    return null;
                // Every get reads the trace data anew. It is raised on each ECyclicSlower
                // notification.
                EcDeviceDiagTraceData diag = EcDeviceDiagTraceData.Create(_deviceVm.Device);
                return diag != null && diag.Read() ? diag.ReadValue(SelectedVariable) : null;
            }
        }

        private bool IsEditable
        {
            // Variables can be added, renamed, moved or removed only in config mode.
            get { return !IsDisposing && _deviceVm.MainDialogVm != null && _deviceVm.MainDialogVm.CurrOpMode == OperationMode.EConfig; }
        }

        public ICommand AddCommand
        {
            get { return _addCommand ?? (_addCommand = new RelayCommand(param => Add(), param => IsEditable && SelectedDataType != null)); }
        }

        public ICommand RenameCommand
        {
            get { return _renameCommand ?? (_renameCommand = new RelayCommand(param => Rename(), param => IsEditable && SelectedVariable != null)); }
        }

        public ICommand RemoveCommand
        {
            get { return _removeCommand ?? (_removeCommand = new RelayCommand(param => Remove(), param => IsEditable && SelectedVariable != null)); }
        }

        public ICommand MoveUpCommand
        {
            get { return _moveUpCommand ?? (_moveUpCommand = new RelayCommand(param => Move(-1), param => IsEditable && SelectedVariable != null && TraceData.CanMoveVariable(SelectedVariable, -1))); }
        }

        public ICommand MoveDownCommand
        {
            get { return _moveDownCommand ?? (_moveDownCommand = new RelayCommand(param => Move(1), param => IsEditable && SelectedVariable != null && TraceData.CanMoveVariable(SelectedVariable, 1))); }
        }

        private void Add()
        {
            var dialog = new TraceVariableEditDialogViewModel { Name = string.Empty, EditMode = false, Filter = false };
            ServiceLocator.Resolve<IDialogService>().ShowDialog(_deviceVm.MainDialogVm, dialog);
            // Cancel or an empty name adds nothing.
            if (dialog.DialogResult != DialogResultType.OK || string.IsNullOrEmpty(dialog.Name))
                return;

            var variable = new EcDeviceCfgTraceData.Variable
            {
                Name = dialog.Name,
                BitOffset = (uint)TraceData.Variables.Sum(v => v.BitSize),
                BitSize = SelectedDataType.BitSize,
                DataType = SelectedDataType.Name,
                IsInput = false
            };
            TraceData.AddVariable(variable);
            Update(variable);
        }

        private void Rename()
        {
            var dialog = new TraceVariableEditDialogViewModel { Name = SelectedVariable.Name, EditMode = true, Filter = false };
            ServiceLocator.Resolve<IDialogService>().ShowDialog(_deviceVm.MainDialogVm, dialog);
            // An unchanged name skips the edit call and the refresh.
            if (dialog.DialogResult != DialogResultType.OK || string.IsNullOrEmpty(dialog.Name) || dialog.Name == SelectedVariable.Name)
                return;
            // The name is set on the object before EditVariable is passed that same object.
            SelectedVariable.Name = dialog.Name;
            TraceData.EditVariable(SelectedVariable);
            Update(SelectedVariable);
        }

        private void Remove()
        {
            // The index is taken before removal. Afterwards the previous variable is selected:
            // removing index 2 selects index 1, and removing index 0 selects the new first one. An
            // empty list leaves nothing selected.
            int index = TraceData.Variables.IndexOf(SelectedVariable);
            TraceData.RemoveVariable(SelectedVariable);
            Update(TraceData.Variables.Count == 0 ? null : TraceData.Variables[System.Math.Max(0, index - 1)]);
        }

        private void Move(int step)
        {
            // The same variable stays selected after it moved.
            EcDeviceCfgTraceData.Variable variable = SelectedVariable;
            TraceData.MoveVariable(variable, step);
            Update(variable);
        }

        private void Update(EcDeviceCfgTraceData.Variable selected)
        {
            // The list is refreshed before the selection is set, so the selection refers to an
            // item of the new list.
            OnPropertyChanged("Variables");
            SelectedVariable = selected;
        }

        public override void OnActivation()
        {
            base.OnActivation();
            OnPropertyChanged("Variables");
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // Notifications are ignored unless this is the active view. Structure changes refresh
            // the list; the slower cyclic tick only re-reads the value.
            if (_deviceVm.MainDialogVm == null || !_deviceVm.MainDialogVm.IsActiveView(this))
                return;
            if (code == NotificationCode.EOnTraceDataTabChanged)
                OnPropertyChanged("Variables");
            else if (code == NotificationCode.ECyclicSlower)
                OnPropertyChanged("SelectedValue");
        }
    }
}
