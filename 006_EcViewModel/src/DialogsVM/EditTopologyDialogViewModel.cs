using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Rearranges the bus topology of a device: a slave (with the slaves behind it) is moved to a
    /// port of another slave or of the master. Topology holds the shapes of the current topology.
    /// Unless closed with OK, disposing restores the topology the dialog started with; it then
    /// rebuilds the tree view.
    /// </summary>
    public class EditTopologyDialogViewModel : DialogViewModelBase
    {
        private readonly MainDialogViewModel _mainDialogVm;
        private readonly DeviceViewModel _deviceVm;
        private readonly EcTree _originalTree;
        private EcSlave _selectedSlave;
        private EcSlave _selectedTarget;
        private List<PortSelectDialogViewModel.ParentOutputPort> _ports = new List<PortSelectDialogViewModel.ParentOutputPort>();
        private PortSelectDialogViewModel.ParentOutputPort _selectedPort;
        private RelayCommand _moveCommand;
        private bool _changed;

        public EditTopologyDialogViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm)
        {
            _mainDialogVm = mainDialogVm;
            _deviceVm = deviceVm;
            _originalTree = (EcTree)Device.Tree.Clone();
            UpdateTopology();
        }

        private EcDevice Device
        {
            get { return _deviceVm.Device; }
        }

        /// <summary>
        /// The shapes of the device topology, root first.
        /// </summary>
        public List<TopologyViewModel> Topology { get; private set; }

        /// <summary>
        /// The slaves that can be moved.
        /// </summary>
        public List<EcSlave> Slaves { get; private set; }

        /// <summary>
        /// The slaves the moved slave can be connected to; the first is the master.
        /// </summary>
        public List<EcSlave> Targets { get; private set; }

        public EcSlave SelectedSlave
        {
            get { return _selectedSlave; }
            set
            {
                if (_selectedSlave == value)
                    return;
                _selectedSlave = value;
                OnPropertyChanged("SelectedSlave");
                UpdatePorts();
            }
        }

        public EcSlave SelectedTarget
        {
            get { return _selectedTarget; }
            set
            {
                if (_selectedTarget == value)
                    return;
                _selectedTarget = value;
                OnPropertyChanged("SelectedTarget");
                UpdatePorts();
            }
        }

        /// <summary>
        /// The free ports of the target the selected slave fits.
        /// </summary>
        public List<PortSelectDialogViewModel.ParentOutputPort> Ports
        {
            get { return _ports; }
            private set
            {
                _ports = value;
                OnPropertyChanged("Ports");
                SelectedPort = value.FirstOrDefault();
            }
        }

        public PortSelectDialogViewModel.ParentOutputPort SelectedPort
        {
            get { return _selectedPort; }
            set
            {
                if (_selectedPort == value)
                    return;
                _selectedPort = value;
                OnPropertyChanged("SelectedPort");
            }
        }

        public ICommand MoveCommand
        {
            get { return _moveCommand ?? (_moveCommand = new RelayCommand(param => Move(), param => SelectedSlave != null && SelectedTarget != null && SelectedPort != null)); }
        }

        /// <summary>
        /// Moves the selected slave to the selected port of the target.
        /// </summary>
        public void Move()
        {
            EcTree.PortConnection connection = SelectedPort.PortConnection;
            EcTree.Port outputPort = connection.OutputPorts.FirstOrDefault();
            if (!SelectedTarget.CutSlaves(new List<EcSlave> { SelectedSlave }, connection.InputPort.PortName,
                    outputPort != null ? outputPort.Slave : null,
                    outputPort != null ? outputPort.PortName : EcSlave.SlavePort.PortName.EPortUndef))
                return;
            _changed = true;
            UpdateTopology();
        }

        /// <summary>
        /// Unless the dialog was closed with OK, the topology it started with is restored.
        /// </summary>
        protected override void OnDispose()
        {
            if (_changed && DialogResult != EcViewModel.DialogService.DialogResultType.OK)
            {
                Device.Tree = _originalTree;
                Device.UpdateDependencies(false);
            }
            _mainDialogVm.UpdateTreeView();
        }

        private void UpdateTopology()
        {
            Topology = TopologyViewModel.Create(new System.Collections.ObjectModel.ObservableCollection<TreeViewSubItemViewModel> { _deviceVm }, false).ToList();
            Slaves = Device.Slaves.ToList();
            var targets = new List<EcSlave>();
            EcSlave root = Device.GetRootSlave();
            if (root != null)
                targets.Add(root);
            targets.AddRange(Slaves);
            Targets = targets;
            OnPropertyChanged("Topology");
            OnPropertyChanged("Slaves");
            OnPropertyChanged("Targets");
            UpdatePorts();
        }

        private void UpdatePorts()
        {
            if (SelectedSlave == null || SelectedTarget == null || SelectedSlave == SelectedTarget)
            {
                Ports = new List<PortSelectDialogViewModel.ParentOutputPort>();
                return;
            }
            Ports = Device.GetPossiblePortConnections(SelectedTarget, new List<EcSlave> { SelectedSlave })
                .Select(c => new PortSelectDialogViewModel.ParentOutputPort { PortConnection = c, Name = EcSlave.SlavePort.GetPortShortName(c.InputPort.PortName) })
                .ToList();
        }
    }
}
