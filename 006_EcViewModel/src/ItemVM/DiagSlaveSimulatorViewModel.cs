/*
 * Exposes fault-injection controls for one slave to the view: power off and on, disconnect and
 * reconnect behind a chosen neighbour port, and CRC or link-down errors on one of the slave's own
 * ports. Each action builds a fresh wrapper with EcSlaveDiagSimulator.Create(_slave). When that
 * call returns false, it reports a numbered master error through DeviceVm. The neighbour port and
 * address used for reconnecting are looked up lazily in the device tree on first read, then kept
 * until the user overrides them. Device notifications refresh the displayed slave state.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SeldaLor;
using EcEniEngine;
using EcResources;
using EcViewModel.DialogService;
using EcViewModel.TreeVM;
using Logger = EcResources.Logger;

namespace EcViewModel.ItemVM
{
    public class DiagSlaveSimulatorViewModel : ViewModelBase
    {
        #region Variables

        private readonly EcSlave _slave;
        /// <summary>
        /// Null until PreviousAddrDiag first derives it from the device tree; after that the cached
        /// value, or the user's entry, is returned.
        /// </summary>
        private uint? _previousAddr = null;
        private string _selectedPrevPort;
        private string _selectedCrcPort;
        /// <summary>
        /// Fraction entered by the user; GenerateCrcError scales it by 10000, so the default 0.01
        /// is sent as 100.
        /// </summary>
        private double _crcProbability = 0.01;
        private string _selectedLinkDownPort;
        private double _linkDownProbability = 0.01;
        /// <summary>
        /// Scaled by 1000 before sending, so the default 5.0 is sent as 5000.
        /// </summary>
        private double _linkDownTime = 5.0;

        /// <summary>
        /// Seeded from the slave's cached state in the constructor and replaced only by
        /// UpdateStateMachineOfSlave.
        /// </summary>
        private EcEtherCatState _currentState;

        #endregion

        #region Public properties

        public DeviceViewModel DeviceVm { get; private set; }

        /// <summary>
        /// Ports holds the neighbour-port letters offered for reconnecting; OwnPorts is filled from
        /// the slave's own ports by GetOwnPorts.
        /// </summary>
        public ObservableCollection<String> Ports { get; private set; }
        public ObservableCollection<String> OwnPorts { get; private set; }

        public EcEtherCatState CurrentStateAsEnum
        {
            get { return _currentState; }
        }

        public string CurrentState
        {
            // The text is looked up at the state's numeric value plus 31100, so each state needs a
            // language entry at that offset.
            get { return LangMan[(int)(CurrentStateAsEnum + 31100)].Text; }
        }

        public string SelectedPreviousPortDiag
        {
            get
            {
                // Derived only while the field is null. If no tree entry names this slave as Src,
                // or its port is not B, C or D, the field stays null and the lookup runs again on
                // the next read.
                if (_selectedPrevPort == null)
                {
                    // The first entry in sorted order whose Src is this slave supplies the
                    // neighbour port.
                    SeldaLor.EcTree.IEntry preEntry = _slave.Device.Tree.SortedEntries.FirstOrDefault(s => s.Src == _slave);
                    if (preEntry != null)
                    {
                        EcSlave.SlavePort.PortName ptype;
                        // ESlave entries with exactly two values hold the port in the first one;
                        // every other entry holds it as a single value.
                        if (preEntry.Type == SeldaLor.EcTree.EntryType.ESlave && preEntry.TypeDataAsUintArray.Length == 2)
                        {
                            ptype = (EcSlave.SlavePort.PortName)preEntry.TypeDataAsUintArray[0];
                        }
                        else
                        {
                            ptype = (EcSlave.SlavePort.PortName)preEntry.TypeDataAsUint;
                        }

                        // Port A and unknown values are left unmapped, so ConnectSlave later gets
                        // 0 from GetPort and refuses to connect.
                        switch (ptype)
                        {
                            case EcSlave.SlavePort.PortName.EPortB:
                                _selectedPrevPort = "B";
                                break;
                            case EcSlave.SlavePort.PortName.EPortC:
                                _selectedPrevPort = "C";
                                break;
                            case EcSlave.SlavePort.PortName.EPortD:
                                _selectedPrevPort = "D";
                                break;
                        }
                    }
                }

                return _selectedPrevPort;
            }
            set
            {
                // Notifies only on a real change.
                if (_selectedPrevPort != value)
                {
                    _selectedPrevPort = value;
                    OnPropertyChanged("SelectedPreviousPortDiag");
                }
            }
        }

        public uint PreviousAddrDiag
        {
            get
            {
                // Derived once from the same tree entry as the port. Every outcome is cached, so
                // later reads return the stored value without searching again.
                if (_previousAddr == null)
                {
                    SeldaLor.EcTree.IEntry preEntry = _slave.Device.Tree.SortedEntries.FirstOrDefault(s => s.Src == _slave);
                    if (preEntry == null)
                    {
                        // No entry with this slave as Src: uint.MaxValue is stored and passed to
                        // ConnectSlave as is.
                        _previousAddr = uint.MaxValue;
                    }
                    else if (preEntry.Type == SeldaLor.EcTree.EntryType.ESlave && preEntry.TypeDataAsUintArray.Length == 2)
                    {
                        // An EE entry with two values holds the neighbour address in the second;
                        // other entries take the address of their destination, as the port getter
                        // above reads them.
                        _previousAddr = preEntry.TypeDataAsUintArray[1];
                    }
                    else
                    {
                        // Ordinary entries give the address of their destination; a destination
                        // that is not an EcSlave gives 0.
                        EcSlave s = preEntry.Dst as EcSlave;
                        if (s != null)
                        {
                            _previousAddr = s.Address;
                        }
                        else
                        {
                            _previousAddr = 0;
                        }
                    }
                }

                return _previousAddr.Value;
            }
            set
            {
                // Comparing with the nullable field means a set before any read always counts as a
                // change and notifies.
                if (_previousAddr != value)
                {
                    _previousAddr = value;
                    OnPropertyChanged("PreviousAddrDiag");
                }
            }
        }

        public string SelectedCrcPort
        {
            get
            {
                if (_selectedCrcPort == null)
                {
                    // Defaults to "A" on first read, which GetPort turns into port 0.
                    _selectedCrcPort = "A";
                }

                return _selectedCrcPort;
            }
            set
            {
                if (_selectedCrcPort != value)
                {
                    _selectedCrcPort = value;
                    OnPropertyChanged("SelectedCrcPort");
                }
            }
        }

        public double CrcProbability
        {
            get
            {
                return _crcProbability;
            }
            set
            {
                if (_crcProbability != value)
                {
                    _crcProbability = value;
                    OnPropertyChanged("CrcProbability");
                }
            }
        }

        public string SelectedLinkDownPort
        {
            get
            {
                if (_selectedLinkDownPort == null)
                {
                    // Same default as SelectedCrcPort.
                    _selectedLinkDownPort = "A";
                }

                return _selectedLinkDownPort;
            }
            set
            {
                if (_selectedLinkDownPort != value)
                {
                    _selectedLinkDownPort = value;
                    OnPropertyChanged("SelectedLinkDownPort");
                }
            }
        }

        public double LinkDownProbability
        {
            get
            {
                return _linkDownProbability;
            }
            set
            {
                if (_linkDownProbability != value)
                {
                    _linkDownProbability = value;
                    OnPropertyChanged("LinkDownProbability");
                }
            }
        }

        public double LinkDownTime
        {
            get
            {
                return _linkDownTime;
            }
            set
            {
                if (_linkDownTime != value)
                {
                    _linkDownTime = value;
                    OnPropertyChanged("LinkDownTime");
                }
            }
        }

        #endregion

        #region Commands

        private RelayCommand _powerOffCommand;
        private RelayCommand _powerOnCommand;
        private RelayCommand _disconnectCommand;
        private RelayCommand _connectCommand;
        private RelayCommand _setCrcErrorCommand;
        private RelayCommand _generateCrcErrorCommand;
        private RelayCommand _resetCrcErrorCommand;
        private RelayCommand _setLinkDownCommand;
        private RelayCommand _generateLinkDownCommand;
        private RelayCommand _resetLinkDownCommand;

        public ICommand PowerOffCommand
        {
            get
            {
                // Each command is created on first access and the same instance is returned
                // afterwards; the command parameter is ignored.
                return _powerOffCommand ?? (_powerOffCommand = new RelayCommand(
                    param =>
                    {
                        PowerSlave(false);
                    }));
            }
        }

        public ICommand PowerOnCommand
        {
            get
            {
                return _powerOnCommand ?? (_powerOnCommand = new RelayCommand(
                    param =>
                    {
                        PowerSlave(true);
                    }));
            }
        }

        public ICommand DisconnectCommand
        {
            get
            {
                return _disconnectCommand ?? (_disconnectCommand = new RelayCommand(
                    param =>
                    {
                        DisconnectSlave();
                    }));
            }
        }

        public ICommand ConnectCommand
        {
            get
            {
                return _connectCommand ?? (_connectCommand = new RelayCommand(
                    param =>
                    {
                        ConnectSlave();
                    }));
            }
        }

        public ICommand SetCrcErrorCommand
        {
            get
            {
                return _setCrcErrorCommand ?? (_setCrcErrorCommand = new RelayCommand(
                    param =>
                    {
                        SetCrcError();
                    }));
            }
        }

        public ICommand GenerateCrcErrorCommand
        {
            get
            {
                return _generateCrcErrorCommand ?? (_generateCrcErrorCommand = new RelayCommand(
                    param =>
                    {
                        GenerateCrcError();
                    }));
            }
        }

        public ICommand ResetCrcErrorCommand
        {
            get
            {
                return _resetCrcErrorCommand ?? (_resetCrcErrorCommand = new RelayCommand(
                    param =>
                    {
                        ResetCrcError();
                    }));
            }
        }

        public ICommand SetLinkDownCommand
        {
            get
            {
                return _setLinkDownCommand ?? (_setLinkDownCommand = new RelayCommand(
                    param =>
                    {
                        SetLinkDown();
                    }));
            }
        }

        public ICommand GenerateLinkDownCommand
        {
            get
            {
                return _generateLinkDownCommand ?? (_generateLinkDownCommand = new RelayCommand(
                    param =>
                    {
                        GenerateLinkDown();
                    }));
            }
        }

        public ICommand ResetLinkDownCommand
        {
            get
            {
                return _resetLinkDownCommand ?? (_resetLinkDownCommand = new RelayCommand(
                    param =>
                    {
                        ResetLinkDown();
                    }));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// When either AssertArgument call returns true the constructor returns at once, leaving
        /// DeviceVm, _slave and both port collections unset.
        /// </summary>
        public DiagSlaveSimulatorViewModel(DeviceViewModel deviceVm, EcSlave slave)
        {
            //
            // Validate -
            //
            if (Logger.InternalError.AssertArgument(deviceVm != null, "DiagSlaveSimulatorViewModel: dvm is null.")) return;
            if (Logger.InternalError.AssertArgument(slave != null, "DiagSlaveSimulatorViewModel: slave is null.")) return;

            DeviceVm = deviceVm;
            _slave = slave;

            // Only B, C and D are offered as neighbour ports, matching the letters the
            // SelectedPreviousPortDiag getter can produce.
            Ports = new ObservableCollection<string>() { "B", "C", "D" };
            OwnPorts = new ObservableCollection<string>();
            GetOwnPorts();
            // Later updates arrive through OnGenericDeviceNotification.
            _currentState = _slave.GetSlaveStateByAddressFromCache();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds one letter per port in the order _slave.Ports yields them; ports with any other
        /// name are skipped.
        /// </summary>
        private void GetOwnPorts()
        {
            foreach (EcSlave.SlavePort port in _slave.Ports)
            {
                switch (port.Name)
                {
                    case EcSlave.SlavePort.PortName.EPortA:
                        OwnPorts.Add("A");
                        break;
                    case EcSlave.SlavePort.PortName.EPortB:
                        OwnPorts.Add("B");
                        break;
                    case EcSlave.SlavePort.PortName.EPortC:
                        OwnPorts.Add("C");
                        break;
                    case EcSlave.SlavePort.PortName.EPortD:
                        OwnPorts.Add("D");
                        break;
                    default:
                        //No action
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true on success; on failure shows master error 6928 and returns false, a result
        /// the commands ignore.
        /// </summary>
        public bool PowerSlave(bool on)
        {
            var slaveSimu = EcSlaveDiagSimulator.Create(_slave);
            if (slaveSimu.PowerSlave(on))
                return true;

            DeviceVm.ShowMasterError(6928);
            return false;
        }

        /// <summary>
        /// On failure shows master error 6930 and returns false.
        /// </summary>
        public bool DisconnectSlave()
        {
            var slaveSimu = EcSlaveDiagSimulator.Create(_slave);
            if (slaveSimu.DisconnectSlave())
                return true;

            DeviceVm.ShowMasterError(6930);
            return false;
        }

        public bool ConnectSlave()
        {
            var slaveSimu = EcSlaveDiagSimulator.Create(_slave);

            // Reading the property may run the lazy tree lookup. A result of 0 stands for port A,
            // an unresolved port or an unknown letter, and is rejected with message 6932 before
            // the simulator is called.
            byte port = GetPort(SelectedPreviousPortDiag);
            if (port == 0)
            {
                EcViewModel.DialogService.ServiceLocator
                    .Resolve<IDialogService>().ShowMessageBox(DeviceVm.MainDialogVm,
                    LangMan[6932].Text,
                    SeldaLor.EcDefaultSettings.ProductName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                return false;
            }

            // Reading PreviousAddrDiag here may also trigger its one-time lookup; failure shows
            // master error 6931.
            if (slaveSimu.ConnectSlave(PreviousAddrDiag, port))
                return true;

            DeviceVm.ShowMasterError(6931);
            return false;
        }

        /// <summary>
        /// Maps a letter to a port number from 0 to 3. Null and unknown strings also give 0, so
        /// they cannot be told apart from "A"; ConnectSlave rejects 0 while the CRC and link-down
        /// methods pass it on as port A.
        /// </summary>
        private byte GetPort(string port)
        {
            switch (port)
            {
                case "A":
                    return 0;
                case "B":
                    return 1;
                case "C":
                    return 2;
                case "D":
                    return 3;
                default:
                    return 0;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Runs only when the master is connected with a scanned bus and the cached state can be
        /// read; otherwise the shown state is left unchanged.
        /// </summary>
        private void UpdateStateMachineOfSlave()
        {
            EcEtherCatState lastAl;
            EcEtherCatState status;
            if (DeviceVm.State == EcMasterUnitState.EConnectedAndBusScanned && _slave.GetSlaveStateByAddressFromCache(out lastAl, out status))
            {
                if (_slave.IsSlavePresent())
                {
                    // A present slave adopts its last state when it differs from the shown one,
                    // except that Init is ignored for a configured slave. For example, a
                    // configured slave shown as Op and reporting Init keeps Op; an unconfigured
                    // one switches to Init.
                    if ((!_slave.IsSlaveConfigured() || lastAl != EcEtherCatState.EInit) && lastAl != _currentState)
                    {
                        _currentState = lastAl;
                        OnPropertyChanged("CurrentState");
                    }
                }
                else
                {
                    // An absent slave is shown as Init, and the change is announced even if it was
                    // already Init.
                    _currentState = EcEtherCatState.EInit;
                    OnPropertyChanged("CurrentState");
                }
            }
        }

        private void SetCrcError()
        {
            var slaveSimu = EcSlaveDiagSimulator.Create(_slave);

            // Uses the selected CRC port, which is "A" (port 0) unless changed.
            byte port = GetPort(SelectedCrcPort);

            if (!slaveSimu.SetCrcError(port))
                DeviceVm.ShowMasterError(6946);
        }

        private void GenerateCrcError()
        {
            var slaveSimu = EcSlaveDiagSimulator.Create(_slave);

            byte port = GetPort(SelectedCrcPort);
            // The cast truncates: 0.01 gives 100, while 0.00005 gives 0.
            uint crcProbability = (uint)(CrcProbability * 10000.0);

            if (!slaveSimu.GenerateCrcError(port, crcProbability))
                DeviceVm.ShowMasterError(6947);
        }

        private void ResetCrcError()
        {
            var slaveSimu = EcSlaveDiagSimulator.Create(_slave);

            // Resetting takes no port; failure shows master error 6948.
            if (!slaveSimu.ResetCrcError())
                DeviceVm.ShowMasterError(6948);
        }

        private void SetLinkDown()
        {
            var slaveSimu = EcSlaveDiagSimulator.Create(_slave);

            byte port = GetPort(SelectedLinkDownPort);
            // 5.0 becomes 5000; anything below a thousandth is dropped by the cast.
            uint time = (uint)(LinkDownTime * 1000.0);

            if (!slaveSimu.SetLinkDown(port, time))
                DeviceVm.ShowMasterError(6949);
        }

        private void GenerateLinkDown()
        {
            var slaveSimu = EcSlaveDiagSimulator.Create(_slave);

            byte port = GetPort(SelectedLinkDownPort);
            uint linkDownProbability = (uint)(LinkDownProbability * 10000.0);
            // Same scaling as SetLinkDown, alongside the probability scaled like the CRC one.
            uint time = (uint)(LinkDownTime * 1000.0);

            if (!slaveSimu.GenerateLinkDown(port, linkDownProbability, time))
                DeviceVm.ShowMasterError(6950);
        }

        private void ResetLinkDown()
        {
            var slaveSimu = EcSlaveDiagSimulator.Create(_slave);

            if (!slaveSimu.ResetLinkDown())
                DeviceVm.ShowMasterError(6951);
        }
        #endregion

        /// <summary>
        /// Master state, topology and slave state changes all refresh the shown slave state; every
        /// other code is ignored.
        /// </summary>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            switch (code)
            {
                case NotificationCode.EMasterStateChanged:
                case NotificationCode.EBusTopologyChanged:
                    UpdateStateMachineOfSlave();
                    break;
                case NotificationCode.ESlaveStateChanged:
                    UpdateStateMachineOfSlave();
                    break;
            }
        }
    }
}
