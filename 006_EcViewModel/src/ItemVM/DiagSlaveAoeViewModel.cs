/*
 * Holds the parameters for one AoE read or write on a slave and runs it through an EcSlaveDiagAoe
 * object, exposing ReadCommand and WriteCommand for binding. Update creates that object and fills
 * TargetNetId; it runs on every refresh and, through a deferred dispatcher call, on activation
 * while TargetNetId is still null. Until Update has built an object with a non-empty NetId,
 * CanRead and CanWrite stay false, so neither command can reach Read or Write. Read turns the
 * returned bytes into text in ValueToRead. Write turns ValueToWrite into bytes and clears it on
 * success. Failures of either are reported through the device view model's ShowMasterError with a
 * message number.
 */
using System;
using System.Windows.Threading;

using SeldaLor;
using EcEniEngine;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    public class DiagSlaveAoeViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Owning device view model, consulted for connection state and capture file mode and used
        /// to show errors.
        /// </summary>
        private readonly DeviceViewModel _deviceVm;
        private readonly EcSlave _slave;

        /// <summary>
        /// Null until the first Update that passes the connection check. Each later Update replaces
        /// it with a new object, which Read and Write then use.
        /// </summary>
        private EcSlaveDiagAoe _slaveDiagAoe;

        #region Skalgenerer safe string med Test command

        /// <summary>
        /// Display value only: Read and Write pass port, group, offset and size but not this. A
        /// null value also tells OnActivation that Update has not yet filled it.
        /// </summary>
        private string _targetNetId;
        private ushort _targetPort;
        private uint _indexGroup;
        private uint _indexOffset;
        /// <summary>
        /// Byte count passed to Read only; Write sends the converted byte array instead.
        /// </summary>
        private uint _dataSize;
        private uint _timeout;
        private string _valueToWrite;
        /// <summary>
        /// Set only by a successful Read.
        /// </summary>
        private string _valueToRead;

        public string TargetNetId
        {
            get
            { return _targetNetId; }
            set
            {
                // The setters raise PropertyChanged only on a real change, so assigning the same
                // value causes no binding refresh.
                if (value != _targetNetId)
                {
                    _targetNetId = value;
                    OnPropertyChanged("TargetNetId");
                }
            }
        }

        public UInt16 TargetPort
        {
            get
            { return _targetPort; }
            set
            {
                if (value != _targetPort)
                {
                    _targetPort = value;
                    OnPropertyChanged("TargetPort");
                }
            }
        }

        public UInt32 IndexGroup
        {
            get
            { return _indexGroup; }
            set
            {
                if (_indexGroup != value)
                {
                    _indexGroup = value;
                    OnPropertyChanged("IndexGroup");
                }
            }
        }

        public UInt32 IndexOffset
        {
            get
            { return _indexOffset; }
            set
            {
                if (_indexOffset != value)
                {
                    _indexOffset = value;
                    OnPropertyChanged("IndexOffset");
                }
            }
        }

        public UInt32 DataSize
        {
            get
            { return _dataSize; }
            set
            {
                if (_dataSize != value)
                {
                    _dataSize = value;
                    OnPropertyChanged("DataSize");
                }
            }
        }

        public UInt32 Timeout
        {
            get
            { return _timeout; }
            set
            {
                if (_timeout != value)
                {
                    _timeout = value;
                    OnPropertyChanged("Timeout");
                }
            }
        }

        public string ValueToWrite
        {
            get
            { return _valueToWrite; }
            set
            {
                if (_valueToWrite != value)
                {
                    _valueToWrite = value;
                    OnPropertyChanged("ValueToWrite");
                }
            }
        }

        public string ValueToRead
        {
            get
            { return _valueToRead; }
            set
            {
                if (_valueToRead != value)
                {
                    _valueToRead = value;
                    OnPropertyChanged("ValueToRead");
                }
            }
        }

        #endregion Skalgenerer safe string med Test command
        #endregion Fields

        #region Properties

        #region Skalgenerer webbrowser med Test command

        /// <summary>
        /// Unlike CanWrite, this does not check disposal or capture file mode, so reading stays
        /// enabled in capture file mode.
        /// </summary>
        private bool CanRead
        {
            get { return (_slaveDiagAoe!=null) && (!String.IsNullOrEmpty(_slaveDiagAoe.NetId)); }
        }

        private bool CanWrite
        {
            get
            {
                if ((IsDisposing) ||    // Check if owner is disposed or is in capture file mode, that cannot send messages..
                    (_deviceVm.IsCaptureFileMode))
                    return false;
                // Verify values
                return (_slaveDiagAoe != null) && (!String.IsNullOrEmpty(_slaveDiagAoe.NetId));
            }
        }

        #endregion Skalgenerer webbrowser med Test command

        #endregion Properties

        #region Construction

        /// <summary>
        /// The arguments are stored without null checks. TargetNetId is left null so that the first
        /// activation triggers Update.
        /// </summary>
        public DiagSlaveAoeViewModel(DeviceViewModel deviceVm, EcSlave slave)
        {
            _deviceVm = deviceVm;
            _slave = slave;

            _targetPort = 100;
            _indexGroup = 0x0000F302;
            _indexOffset = 0;
            _dataSize = 2;
            _timeout = 3000;
        }

        #endregion Construction

        #region Commands

        public System.Windows.Input.ICommand ReadCommand
        {
            get
            {
                // Created on first access and then reused. RelayCommand evaluates the CanRead
                // predicate to enable or disable the bound control.
                return _readCommand
                    ?? (_readCommand = new RelayCommand(param => Read(),
                                                        _ => CanRead));
            }
        }
        private RelayCommand _readCommand;

        public System.Windows.Input.ICommand WriteCommand
        {
            get
            {
                return _writeCommand
                    ?? (_writeCommand = new RelayCommand(param => Write(),
                                                        _ => CanWrite));
            }
        }
        private RelayCommand _writeCommand;

        #endregion Commands

        #region Methods

        /// <summary>
        /// BeginInvoke queues Update on the current dispatcher, so it runs after activation returns
        /// instead of inside it. If Update returns early because the device is not connected,
        /// TargetNetId stays null and the next activation tries again.
        /// </summary>
        public override void OnActivation()
        {
            base.OnActivation();
            // Update when selected, but not initial
            if (_targetNetId == null)
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)Update);
        }

        public override void OnRefresh()
        {
            Update();
        }

        /// <summary>
        /// While the device is disconnected, the diag object and TargetNetId keep their earlier
        /// values. If _deviceVm is null, the connection check is skipped.
        /// </summary>
        public void Update()
        {
            // Verify values
            if ((_deviceVm != null) && (!_deviceVm.Device.IsConnected))
                return;

            _slaveDiagAoe = EcSlaveDiagAoe.Create(_slave);
            // For example, an empty NetId shows the LangMan entry 5832 text, but CanRead stays
            // false because it checks the object's NetId, not TargetNetId.
            TargetNetId = (!String.IsNullOrEmpty(_slaveDiagAoe.NetId)) ? _slaveDiagAoe.NetId : LangMan[5832].Text;
        }

        private void Read()
        {
            byte[] data;
            UInt32 errorCode;
            UInt32 resultAdsErrorCode;
            // On success, data is converted to text. On failure, ValueToRead keeps its previous
            // text and message 5831 is shown.
            if (_slaveDiagAoe.Read(TargetPort, IndexGroup, IndexOffset, DataSize, out data, out errorCode, out resultAdsErrorCode))
            {
                ValueToRead = EcTypeConverter.ConvertByteArrayToString(data);
            }
            else
            {
                _deviceVm.ShowMasterError(5831);
            }
        }

        private void Write()
        {
            // Get what to write as byte array
            byte[] data = EcTypeConverter.ConvertStringToByteArray(ValueToWrite);
            // A null result from the conversion ends Write silently, with no device call and no
            // error message.
            if (data == null)
                return;

            UInt32 errorCode;
            UInt32 resultAdsErrorCode;
            if (_slaveDiagAoe.Write(TargetPort, IndexGroup, IndexOffset, data, out errorCode, out resultAdsErrorCode))
            {
                // Clearing happens only on success; on failure the entered text remains so it can
                // be sent again.
                ValueToWrite = String.Empty;
            }
            else
            {
                _deviceVm.ShowMasterError(5830);
            }
        }

        #endregion Methods
    }
}
