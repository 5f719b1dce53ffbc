using System.Collections.Generic;
using System.Linq;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Lets the user pick where slaves are connected: the parent port (one per possible port
    /// connection) and, when the connection offers them, the output port of the inserted slaves
    /// that takes over what was connected at that parent port.
    /// </summary>
    public class PortSelectDialogViewModel : DialogViewModelBase
    {
        private ParentOutputPort _selectedParentOutputPort;
        private OutputPortOfSlaves _selectedOutputPortOfSlaves;
        private List<OutputPortOfSlaves> _outputPortsOfSlaves = new List<OutputPortOfSlaves>();

        /// <summary>
        /// A parent port the slaves can be connected to.
        /// </summary>
        public class ParentOutputPort
        {
            public EcTree.PortConnection PortConnection { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// An output port of the inserted slaves.
        /// </summary>
        public class OutputPortOfSlaves
        {
            public EcTree.Port OutputPort { get; set; }
            public string Name { get; set; }
        }

        public PortSelectDialogViewModel(EcSlave slave)
        {
            Slave = slave;
            ParentOutputPorts = new List<ParentOutputPort>();
        }

        /// <summary>
        /// The slave the action was started on.
        /// </summary>
        public EcSlave Slave { get; private set; }

        public List<ParentOutputPort> ParentOutputPorts { get; private set; }

        public ParentOutputPort SelectedParentOutputPort
        {
            get { return _selectedParentOutputPort; }
            set
            {
                if (_selectedParentOutputPort == value)
                    return;
                _selectedParentOutputPort = value;
                OnPropertyChanged("SelectedParentOutputPort");
                OutputPortsOfSlaves = value == null
                    ? new List<OutputPortOfSlaves>()
                    : value.PortConnection.OutputPorts.Select(p => new OutputPortOfSlaves { OutputPort = p, Name = GetPortName(p) }).ToList();
            }
        }

        public List<OutputPortOfSlaves> OutputPortsOfSlaves
        {
            get { return _outputPortsOfSlaves; }
            private set
            {
                _outputPortsOfSlaves = value;
                OnPropertyChanged("OutputPortsOfSlaves");
                SelectedOutputPortOfSlaves = value.FirstOrDefault();
            }
        }

        /// <summary>
        /// Null when the selected connection offers no output port.
        /// </summary>
        public OutputPortOfSlaves SelectedOutputPortOfSlaves
        {
            get { return _selectedOutputPortOfSlaves; }
            set
            {
                if (_selectedOutputPortOfSlaves == value)
                    return;
                _selectedOutputPortOfSlaves = value;
                OnPropertyChanged("SelectedOutputPortOfSlaves");
            }
        }

        public override bool CanOk
        {
            get { return SelectedParentOutputPort != null; }
        }

        public void AddPortConnection(EcTree.PortConnection portConnection)
        {
            ParentOutputPorts.Add(new ParentOutputPort { PortConnection = portConnection, Name = GetPortName(portConnection.InputPort) });
            if (SelectedParentOutputPort == null)
                SelectedParentOutputPort = ParentOutputPorts[0];
        }

        private static string GetPortName(EcTree.Port port)
        {
            return port.Slave.ToTreeName() + " - " + EcSlave.SlavePort.GetPortShortName(port.PortName);
        }
    }
}
