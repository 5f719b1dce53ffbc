/*
 * Reads and writes one diagnostic value of a slave, addressed by channel and IDN, through
 * EcSlaveDiagSoe.Create(_slave). Read fetches Size bytes and shows them as text in ValueToRead.
 * Write converts ValueToWrite to bytes and sends it. Failures show master errors 3671 for reading
 * and 3670 for writing.
 */
using System.Windows.Input;
using SeldaLor;
using EcEniEngine;
using EcResources;
using EcViewModel.TreeVM;
using EcViewPlugin;

namespace EcViewModel.ItemVM
{
    public class DiagSlaveSoeViewModel : ViewModelBase
    {
        #region Variables

        private readonly DeviceViewModel _deviceVm;
        private readonly EcSlave _slave;

        private byte _chn;
        private uint _idn;
        /// <summary>
        /// Number of bytes requested by Read, 2 by default; Write sends the whole converted buffer
        /// and does not use this value.
        /// </summary>
        private uint _size = 2;

        private string _valueToWrite;
        private string _valueToRead;

        #endregion

        #region Public properties

        public byte Chn
        {
            get { return _chn; }
            set
            {
                if (value != _chn)
                {
                    _chn = value;
                    OnPropertyChanged("Chn");
                }
            }
        }

        public uint Idn
        {
            get { return _idn; }
            set
            {
                if (value != _idn)
                {
                    _idn = value;
                    OnPropertyChanged("Idn");
                }
            }
        }

        public uint Size
        {
            get { return _size; }
            set
            {
                if (_size != value)
                {
                    _size = value;
                    OnPropertyChanged("Size");
                }
            }
        }

        public string ValueToWrite
        {
            get { return _valueToWrite; }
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
            get { return _valueToRead; }
            set
            {
                if (_valueToRead != value)
                {
                    _valueToRead = value;
                    OnPropertyChanged("ValueToRead");
                }
            }
        }

        private bool CanRead
        {
            get
            {
                // Reading is always allowed.
                return true;
            }
        }

        private bool CanWrite
        {
            get
            {
                // Writing is disabled while the view model is disposing or the device is in
                // capture-file mode.
                return (!IsDisposing && _deviceVm.IsNotCaptureFileMode);
            }
        }

        #endregion

        #region Constructors

        public DiagSlaveSoeViewModel(DeviceViewModel deviceVm, EcSlave slave)
        {
            _deviceVm = deviceVm;
            _slave = slave;

            _chn = 0;
            _idn = 0;
        }

        #endregion

        #region Methods

        public ICommand ReadCommand
        {
            get
            {
                // Created on first access; CanRead and CanWrite decide whether each command can
                // execute.
                return _readCommand ?? (_readCommand = new RelayCommand(
                    param =>
                    {
                        Read();
                    },
                    param => CanRead));
            }
        }

        public ICommand WriteCommand
        {
            get
            {
                return _writeCommand ?? (_writeCommand = new RelayCommand(
                    param =>
                    {
                        Write();
                    },
                    param => CanWrite));
            }
        }

        #endregion

        #region Commands

        private RelayCommand _readCommand;
        private RelayCommand _writeCommand;

        private void Read()
        {
            byte[] data;
            // On failure ValueToRead keeps its previous text.
            if (EcSlaveDiagSoe.Create(_slave).Read(_chn, _idn, _size, out data))
            {
                ValueToRead = EcEniEngine.EcTypeConverter.ConvertByteArrayToString(data);
            }
            else
            {
                _deviceVm.ShowMasterError(3671);
            }
        }

        private void Write()
        {
            byte[] sendBuffer = EcEniEngine.EcTypeConverter.ConvertStringToByteArray(ValueToWrite);
            // A null conversion result ends the write silently, with no error shown.
            if (sendBuffer == null)
                return;

            if (EcSlaveDiagSoe.Create(_slave).Write(_chn, _idn, sendBuffer))
            {
                // On success the input is cleared; on failure it is kept so the same text can be
                // sent again.
                ValueToWrite = string.Empty;
            }
            else
            {
                _deviceVm.ShowMasterError(3670);
            }
        }
        #endregion
    }
}
