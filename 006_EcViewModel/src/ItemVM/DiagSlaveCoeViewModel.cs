/*
 * Holds CoE parameters (index, subindex, size and a complete-access flag) and reads or writes a
 * slave object through EcSlaveDiagCoe, exposing ReadCommand and WriteCommand for binding. No diag
 * object is kept between calls: each Read and Write creates a fresh one, from the slave if one was
 * given and otherwise from the device. Read is always enabled. Write is blocked while the view
 * model is disposing or the device is in capture file mode. Results and errors follow the same
 * pattern in both: bytes are converted to or from text, and failures go to ShowMasterError.
 */
using System;

using SeldaLor;
using EcEniEngine;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    public class DiagSlaveCoeViewModel : ViewModelBase
    {
        #region Fields

        private readonly DeviceViewModel _deviceVm;
        /// <summary>
        /// May be null; Read and Write then target the device itself through CreateForDevice.
        /// </summary>
        private readonly EcSlave _slave;

        #region Skalgenerer safe string med Test command

        private uint _index;
        private uint _subIndex;
        /// <summary>
        /// Passed to both Read and Write together with the data.
        /// </summary>
        private uint _size;
        /// <summary>
        /// Forwarded unchanged to the diag Read and Write calls.
        /// </summary>
        private bool _completeAccess;
        private string _valueToWrite;
        private string _valueToRead;

        public uint Index
        {
            get
            { return _index; }
            set
            {
                // A setter raises PropertyChanged only when the value actually changes.
                if (value != _index)
                {
                    _index = value;
                    OnPropertyChanged("Index");
                }
            }
        }

        public uint SubIndex
        {
            get
            { return _subIndex; }
            set
            {
                if (value != _subIndex)
                {
                    _subIndex = value;
                    OnPropertyChanged("SubIndex");
                }
            }
        }

        public uint Size
        {
            get
            { return _size; }
            set
            {
                if (_size != value)
                {
                    _size = value;
                    OnPropertyChanged("Size");
                }
            }
        }

        public bool CompleteAccess
        {
            get
            { return _completeAccess; }
            set
            {
                if (_completeAccess != value)
                {
                    _completeAccess = value;
                    OnPropertyChanged("CompleteAccess");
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

        private bool CanRead
        {
            // Returns true in every state, including disposal and capture file mode.
            get { return true; }
        }

        private bool CanWrite
        {
            // Dereferences _deviceVm, so the constructor must have received a device view model.
            get { return (!IsDisposing) &&    // Check if owner is disposed or is in capture file mode, that cannot send messages..
                         (_deviceVm.IsNotCaptureFileMode); }
        }

        #endregion Skalgenerer webbrowser med Test command

        #endregion Properties

        #region Construction

        /// <summary>
        /// Arguments are stored as given; the defaults set index 0x1018, subindex 0, size 1 and no
        /// complete access.
        /// </summary>
        public DiagSlaveCoeViewModel(DeviceViewModel deviceVm, EcSlave slave)
        {
            _deviceVm = deviceVm;
            _slave = slave;

            _index = 0x1018;
            _subIndex = 0;
            _size = 1;
            _completeAccess = false;
        }

        #endregion Construction

        #region Commands

        public System.Windows.Input.ICommand ReadCommand
        {
            get
            {
                // Built once on first access; the CanRead predicate is evaluated by RelayCommand.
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

        private void Read()
        {
            // Use the slave diag object, or the device diag object if there is no slave
            EcSlaveDiagCoe diagCoe = (_slave != null) ? EcSlaveDiagCoe.Create(_slave) : EcSlaveDiagCoe.CreateForDevice(_deviceVm.Device);

            byte[] data;
            // On success the bytes become ValueToRead. On failure the old text stays and message
            // 3671 is shown.
            if (diagCoe.Read(_index, _subIndex, _size, _completeAccess, out data))
            {
                ValueToRead = EcTypeConverter.ConvertByteArrayToString(data);
            }
            else
            {
                _deviceVm.ShowMasterError(3671);
            }
        }

        private void Write()
        {
            // Get what to write as byte array
            byte[] data = EcTypeConverter.ConvertStringToByteArray(ValueToWrite);
            // Returning on a null conversion happens before any diag object is created, so nothing
            // is sent and no error appears.
            if (data == null)
                return;

            // Use the slave diag object, or the device diag object if there is no slave
            EcSlaveDiagCoe diagCoe = (_slave != null) ? EcSlaveDiagCoe.Create(_slave) : EcSlaveDiagCoe.CreateForDevice(_deviceVm.Device);

            // Success clears ValueToWrite; failure keeps it and shows message 3670.
            if (diagCoe.Write(_index, _subIndex, _size, _completeAccess, data))
            {
                ValueToWrite = String.Empty;
            }
            else
            {
                _deviceVm.ShowMasterError(3670);
            }
        }

        #endregion Methods
    }
}
