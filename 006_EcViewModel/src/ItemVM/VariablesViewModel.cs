using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using SeldaLor;
using EcEniEngine;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// The process variables of a device, a slave, an MDP module or a gateway slave, or the
    /// watchlist of a device; online the values are read from the process image.
    /// </summary>
    public class VariablesViewModel : ViewModelBase
    {
        private readonly DeviceViewModel _deviceVm;
        private readonly EcSlave _slave;
        private readonly MdpSlotViewModel _slotVm;
        private readonly GatewaySlaveViewModel _gatewaySlaveVm;
        private readonly bool _watchlist;
        private ObservableCollection<VariableViewModel> _variables = new ObservableCollection<VariableViewModel>();
        private VariableViewModel _selectedVariable;
        private RelayCommand _exportCommand;

        public VariablesViewModel(DeviceViewModel deviceVm, EcSlave slave = null, MdpSlotViewModel slotVm = null, GatewaySlaveViewModel gatewaySlaveVm = null, bool watchlist = false)
        {
            _deviceVm = deviceVm;
            _slave = slave;
            _slotVm = slotVm;
            _gatewaySlaveVm = gatewaySlaveVm;
            _watchlist = watchlist;
        }

        public ObservableCollection<VariableViewModel> Variables
        {
            get { return _variables; }
            private set
            {
                _variables = value;
                OnPropertyChanged("Variables");
            }
        }

        public VariableViewModel SelectedVariable
        {
            get { return _selectedVariable; }
            set
            {
                _selectedVariable = value;
                OnPropertyChanged("SelectedVariable");
            }
        }

        /// <summary>
        /// The first match wins: the slave itself, then the slot's parent slave, then the gateway's
        /// slave. Null means the whole device.
        /// </summary>
        private EcSlave SourceSlave
        {
            get
            {
                if (_slave != null)
                    return _slave;
                if (_slotVm != null && _slotVm.ParentVm != null)
                    return _slotVm.ParentVm.Slave;
                if (_gatewaySlaveVm != null && _gatewaySlaveVm.GatewayVm != null)
                    return _gatewaySlaveVm.GatewayVm.Slave;
                return null;
            }
        }

        private IEnumerable<EcSlaveCfgVariables.Variable> CollectVariables()
        {
            if (_deviceVm == null || _deviceVm.Device == null)
                return Enumerable.Empty<EcSlaveCfgVariables.Variable>();

            EcSlave slave = SourceSlave;
            IEnumerable<EcSlaveCfgVariables.Variable> variables = slave != null
                ? slave.VariablesData.Variables
                : _deviceVm.Device.Slaves.SelectMany(s => s.VariablesData.Variables);
            if (_watchlist)
                variables = variables.Where(v => v.IsInWatchlist);
            // Alignment entries are never shown, in either mode.
            return variables.Where(v => !v.IsAlignmentEntry);
        }

        public void Update()
        {
            if (IsDisposing)
                return;
            // Each update builds a new collection and then reads the values into it.
            Variables = new ObservableCollection<VariableViewModel>(CollectVariables().Select(v => new VariableViewModel(this, v)));
            UpdateValues();
        }

        private bool IsOnline
        {
            get { return _deviceVm != null && _deviceVm.Device != null && _deviceVm.Device.IsConnected; }
        }

        /// <summary>
        /// Reads the current value of every shown variable from the process image.
        /// </summary>
        public void UpdateValues()
        {
            if (!IsOnline)
                return;
            foreach (VariableViewModel variable in Variables)
                variable.ReadValue(_deviceVm.Device);
        }

        /// <summary>
        /// Export works on the whole device and needs at least one export format.
        /// </summary>
        public bool CanExport
        {
            get
            {
                // Export is offered only in the device-wide view, not in the watchlist. DiagOnly
                // formats count only while online.
                return !IsDisposing && _deviceVm != null && _deviceVm.Device != null && SourceSlave == null && !_watchlist &&
                       ViewModelSettings.VariablesExportFormats.Any(f => !f.DiagOnly || IsOnline);
            }
        }

        public ICommand ExportCommand
        {
            get { return _exportCommand ?? (_exportCommand = new RelayCommand(param => Export(null, null), param => CanExport)); }
        }

        /// <summary>
        /// Without a format name the user picks one (when more than one is offered); without a file
        /// name the user chooses the file.
        /// </summary>
        public void Export(string fileName, string formatName)
        {
            // This is the same filter as CanExport, so only formats usable in the current state
            // are offered.
            List<VariablesExportFormat> formats = ViewModelSettings.VariablesExportFormats.Where(f => !f.DiagOnly || IsOnline).ToList();
            // A format name that is given but not offered leaves format null. No dialog is shown
            // for it, and nothing is exported.
            VariablesExportFormat format = formatName != null ? formats.FirstOrDefault(f => f.Type == formatName) : null;
            IDialogService dialogService = ServiceLocator.Resolve<IDialogService>();
            if (format == null && formatName == null)
            {
                // A single offered format is taken without asking. With none offered the dialog
                // shows an empty choice.
                if (formats.Count == 1)
                {
                    format = formats[0];
                }
                else
                {
                    var dialog = new ExportVariablesDialogViewModel(formats);
                    dialogService.ShowDialog(_deviceVm.MainDialogVm, dialog);
                    if (dialog.DialogResult != DialogResultType.OK)
                        return;
                    format = dialog.SelectedFormat;
                }
            }
            if (format == null)
                return;

            if (fileName == null)
            {
                ISaveFileDialog saveFileDialog = new SaveFileDialogViewModel
                {
                    FileName = format.FileName,
                    Filter = LangMan[format.Filter].Text,
                    Title = LangMan[format.Name].Text
                };
                if (!dialogService.ShowSaveFileDialog(_deviceVm.MainDialogVm, saveFileDialog))
                    return;
                fileName = saveFileDialog.FileName;
            }

            EcExportVariables.Export(_deviceVm.Device, format.Type, fileName, IsOnline);
        }

        public override void OnActivation()
        {
            base.OnActivation();
            Update();
        }

        public override void OnRefresh()
        {
            Update();
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            bool active = _deviceVm != null && _deviceVm.MainDialogVm != null && _deviceVm.MainDialogVm.IsActiveView(this);
            if (!active)
                return;
            // Structure changes rebuild the list; cyclic notifications only re-read the values.
            if (code == NotificationCode.EOnVariablesTabChanged || code == NotificationCode.EOnUpdateTree)
                Update();
            else if (code == NotificationCode.ECyclic)
                UpdateValues();
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // The variables are cleared after the base disposal has run.
            Variables.Clear();
        }
    }

    /// <summary>
    /// One process variable: its place in the process image, its custom properties and, online,
    /// its value.
    /// </summary>
    public class VariableViewModel : ViewModelBase
    {
        private string _value;

        public VariableViewModel(VariablesViewModel parent, EcSlaveCfgVariables.Variable processVariable)
        {
            Parent = parent;
            ProcessVariable = processVariable;
        }

        public VariablesViewModel Parent { get; private set; }

        public EcSlaveCfgVariables.Variable ProcessVariable { get; private set; }

        public IEcCustomPropertyList CustomProperties
        {
            // A new helper is created on every get.
            get { return EcCustomPropertyList.CreateVariablesHelper(ProcessVariable.Slave.CustomProperties, ProcessVariable); }
        }

        public string Name
        {
            // A custom name wins. Otherwise Path and Name are joined with no separator.
            get { return string.IsNullOrEmpty(ProcessVariable.CustomName) ? ProcessVariable.Path + ProcessVariable.Name : ProcessVariable.CustomName; }
        }

        public string DataType
        {
            get { return ProcessVariable.DataType; }
        }

        public uint Offset
        {
            get { return ProcessVariable.Offset; }
        }

        public uint Size
        {
            get { return ProcessVariable.Size; }
        }

        public bool IsInput
        {
            get { return ProcessVariable.IsInput; }
        }

        public string Comment
        {
            get { return ProcessVariable.Comment; }
        }

        public string Value
        {
            get { return _value; }
            private set
            {
                // An unchanged value raises nothing, so cyclic reads of steady values cause no
                // binding updates.
                if (_value == value)
                    return;
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Reads the bits of the variable from the process image; the value shows as hex bytes.
        /// </summary>
        public void ReadValue(EcDevice device)
        {
            byte[] data;
            // A failed read clears the shown value to null.
            Value = device.GetProcessDataBits(ProcessVariable.IsInput, ProcessVariable.Offset, out data, ProcessVariable.Size)
                ? EcTypeConverter.ConvertByteArrayToString(data)
                : null;
        }
    }
}
