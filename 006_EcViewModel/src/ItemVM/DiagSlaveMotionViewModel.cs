/*
 * Backs a diagnostic motion panel for one slave axis: editable motion, gearing and camming
 * parameters sit in properties that raise change notifications, and each button command sends a
 * numbered request to the slave's device through TransferMotionData. That method packs the command
 * code, axis and station address, increments, an option value, five doubles and the gearing and
 * camming settings into a fixed 104-byte buffer and passes it to NotifyApp. While this view is the
 * active one, each ECyclicSlower notification sends command 6 and decodes the 24-byte reply into
 * the read-only position, status and state strings. Every request reads the current property
 * values, so an edit takes effect on the next command or poll.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;

using EcResources;
using SeldaLor;

using EcViewModel.TreeVM;
using Logger = EcResources.Logger;


namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Holds one axis's request parameters and its last decoded state; the parent SlaveViewModel
    /// supplies the slave address and the device that carries the requests.
    /// </summary>
    public class DiagSlaveMotionViewModel
        : ViewModelBase
    {

        #region construction

        public DiagSlaveMotionViewModel(SlaveViewModel slaveVm)
        {
            // If the check call returns true the constructor stops here, leaving every field at
            // its default, including a null _slaveVm, which OnGenericDeviceNotification tests
            // before polling.
            if (Logger.InternalError.AssertArgument(slaveVm != null, "DiagSlaveMotionViewModel: slaveVm is null."))
                return;

            _slaveVm = slaveVm;
            // 1000 increments per unit is also the divisor UpdateMotionResult uses for
            // TargetPosition, so a reported 5000 increments shows as 5.
            _increments = 1000;
            _velocity = 100;
            _acceleration = 1000;
            _deceleration = 1000;
            // Jerk starts at 0 and is sent as the fourth of the five doubles in every request.
            _jerk = 0;
            _moveDistance = 100;
            _moveToPosition = 0;

            _stationAddressMasterAxis = 1001;	// Master in extern, 0x3e9
            _masterAxis = 0;                    // FIRST_AXIS
            _gearInRatioNumerator = 3;          // gear ratio 3:4
            _gearInRatioDenoniator = 4;
            _cammingPeriod = false;
            _cammingStartMode = 0;

            // Fills the display strings with "-" so the panel shows placeholders until the first
            // successful poll.
            ResetMotionResult();
        }

        #endregion // construction



        #region attributes
        /// <summary>
        /// Supplies both the slave address packed into each request and the device that NotifyApp
        /// is called on.
        /// </summary>
        private readonly SlaveViewModel _slaveVm;

        #endregion // attributes



        #region properties

        /// <summary>
        /// Cleared at the start of every transfer and set to an error text when one fails; because
        /// polls also run through TransferMotionData, an error left by a command is cleared by the
        /// next successful poll.
        /// </summary>
        public string Result
        {
            get { return _result; }
            set
            {
                if (_result != value)
                {
                    _result = value;
                    OnPropertyChanged("Result");
                }
            }
        }

        /// <summary>
        /// Read live from the slave rather than stored, and the same address TransferMotionData
        /// packs into the low half of the second header word.
        /// </summary>
        public uint StationAddressAxis
        {
            get { return _slaveVm.Slave.Address; }
        }

        /// <summary>
        /// Only the low 16 bits are sent, because TransferMotionData casts the value to ushort
        /// before shifting it into the upper half of the word.
        /// </summary>
        public uint Axis
        {
            get { return _axis; }
            set
            {
                if (_axis != value)
                {
                    _axis = value;
                    OnPropertyChanged("Axis");
                }
            }
        }

        /// <summary>
        /// Sent as a uint in the header of each request and used as the divisor that turns
        /// TargetPositionInc into TargetPosition.
        /// </summary>
        public uint Increments
        {
            get { return _increments; }
            set
            {
                if (_increments != value)
                {
                    _increments = value;
                    OnPropertyChanged("Increments");
                }
            }
        }

        public double Velocity
        {
            get { return _velocity; }
            set
            {
                if (_velocity != value)
                {
                    _velocity = value;
                    OnPropertyChanged("Velocity");
                }
            }
        }

        public double Acceleration
        {
            get { return _acceleration; }
            set
            {
                if (_acceleration != value)
                {
                    _acceleration = value;
                    OnPropertyChanged("Acceleration");
                }
            }
        }

        public double Deceleration
        {
            get { return _deceleration; }
            set
            {
                if (_deceleration != value)
                {
                    _deceleration = value;
                    OnPropertyChanged("Deceleration");
                }
            }
        }

        public double Jerk
        {
            get { return _jerk; }
            set
            {
                if (_jerk != value)
                {
                    _jerk = value;
                    OnPropertyChanged("Jerk");
                }
            }
        }

        /// <summary>
        /// MoveRel passes this as the option value, which is written truncated to uint in the
        /// header and in full as the fifth double.
        /// </summary>
        public double MoveDistance
        {
            get { return _moveDistance; }
            set
            {
                if (_moveDistance != value)
                {
                    _moveDistance = value;
                    OnPropertyChanged("MoveDistance");
                }
            }
        }

        /// <summary>
        /// MoveAbs passes this as the option value, reaching the buffer by the same two routes as
        /// MoveDistance.
        /// </summary>
        public double MoveToPosition
        {
            get { return _moveToPosition; }
            set
            {
                if (_moveToPosition != value)
                {
                    _moveToPosition = value;
                    OnPropertyChanged("MoveToPosition");
                }
            }
        }

        /// <summary>
        /// Packed into the low 16 bits of the master word, with MasterAxis in the high 16 bits.
        /// </summary>
        public uint StationAddressMasterAxis
        {
            get { return _stationAddressMasterAxis; }
            set
            {
                if (_stationAddressMasterAxis != value)
                {
                    _stationAddressMasterAxis = value;
                    OnPropertyChanged("StationAddressMasterAxis");
                }
            }
        }


        public uint MasterAxis
        {
            get { return _masterAxis; }
            set
            {
                if (_masterAxis != value)
                {
                    _masterAxis = value;
                    OnPropertyChanged("MasterAxis");
                }
            }
        }

        /// <summary>
        /// Numerator and denominator go out as two separate uints, so the ratio is never reduced or
        /// divided here.
        /// </summary>
        public uint GearInRatioNumerator
        {
            get { return _gearInRatioNumerator; }
            set
            {
                if (_gearInRatioNumerator != value)
                {
                    _gearInRatioNumerator = value;
                    OnPropertyChanged("GearInRatioNumerator");
                }
            }
        }

        public uint GearInRatioDenoniator
        {
            get { return _gearInRatioDenoniator; }
            set
            {
                if (_gearInRatioDenoniator != value)
                {
                    _gearInRatioDenoniator = value;
                    OnPropertyChanged("GearInRatioDenoniator");
                }
            }
        }

        /// <summary>
        /// Written as a 4-byte int, 1 for true and 0 for false.
        /// </summary>
        public bool CammingPeriod
        {
            get { return _cammingPeriod; }
            set
            {
                if (_cammingPeriod != value)
                {
                    _cammingPeriod = value;
                    OnPropertyChanged("CammingPeriod");
                }
            }
        }

        /// <summary>
        /// Sent unchanged as a uint in the last written field of the request.
        /// </summary>
        public uint CammingStartMode
        {
            get { return _cammingStartMode; }
            set
            {
                if (_cammingStartMode != value)
                {
                    _cammingStartMode = value;
                    OnPropertyChanged("CammingStartMode");
                }
            }
        }

        /// <summary>
        /// This and the following display strings are written only by UpdateMotionResult and
        /// ResetMotionResult, never by the user.
        /// </summary>
        public string ActualPosition
        {
            get { return _actualPosition; }
            set
            {
                if (_actualPosition != value)
                {
                    _actualPosition = value;
                    OnPropertyChanged("ActualPosition");
                }
            }
        }

        public string ActualPositionInc
        {
            get { return _actualPositionInc; }
            set
            {
                if (_actualPositionInc != value)
                {
                    _actualPositionInc = value;
                    OnPropertyChanged("ActualPositionInc");
                }
            }
        }

        public string TargetPositionInc
        {
            get { return _targetPositionInc; }
            set
            {
                if (_targetPositionInc != value)
                {
                    _targetPositionInc = value;
                    OnPropertyChanged("TargetPositionInc");
                }
            }
        }

        public string TargetPosition
        {
            get { return _targetPosition; }
            set
            {
                if (_targetPosition != value)
                {
                    _targetPosition = value;
                    OnPropertyChanged("TargetPosition");
                }
            }
        }

        public string StatusWord
        {
            get { return _statusWord; }
            set
            {
                if (_statusWord != value)
                {
                    _statusWord = value;
                    OnPropertyChanged("StatusWord");
                }
            }
        }

        public string ControlWord
        {
            get { return _controlWord; }
            set
            {
                if (_controlWord != value)
                {
                    _controlWord = value;
                    OnPropertyChanged("ControlWord");
                }
            }
        }

        public string DriveState
        {
            get { return _driveState; }
            set
            {
                if (_driveState != value)
                {
                    _driveState = value;
                    OnPropertyChanged("DriveState");
                }
            }
        }

        public string PlcOpenState
        {
            get { return _plcOpenState; }
            set
            {
                if (_plcOpenState != value)
                {
                    _plcOpenState = value;
                    OnPropertyChanged("PlcOpenState");
                }
            }
        }

        /// <summary>
        /// Each Can* property returns true, so every command stays enabled regardless of drive
        /// state.
        /// </summary>
        private bool CanPowerOn { get { return true; } }
        private bool CanPowerOff { get { return true; } }
        private bool CanReset { get { return true; } }

        private bool CanMoveRel { get { return true; } }
        private bool CanMoveAbs { get { return true; } }
        private bool CanMoveVelNeg { get { return true; } }
        private bool CanMoveVelPos { get { return true; } }
        private bool CanStop { get { return true; } }
        private bool CanHalt { get { return true; } }

        private bool CanGearIn { get { return true; } }
        private bool CanGearOut { get { return true; } }

        private bool CanCamTableSelect { get { return true; } }
        private bool CanCamIn { get { return true; } }
        private bool CanCamOut { get { return true; } }

        #region fields
        /// <summary>
        /// Indexed by the state number the slave reports, not by a status word value; a number of 8
        /// or more shows as "unknown".
        /// </summary>
        private readonly string[] _ds402States = new string[8] {
			"Not ready to switch on",// 0x0000
			"Switch on disabled",    // 0x0040
			"Ready to switch on",    // 0x0021
			"Switched on",           // 0x0023
			"Operation enabled",     // 0x0027
			"Quick stop active",     // 0x0007
			"Malfunction reaction active", // 0x000F
			"Malfunction" };                // 0x0008
        /// <summary>
        /// Indexed by the reported PLCopen state number; values 12 and above show as "unknown".
        /// </summary>
        private readonly string[] _plcOpenStates = new string[12] {
			"Unknown", "Standstill", "Homing", "Stopping",
			"Error Stop", "Discrete Motion", "Continuous Motion", "Synchronized Motion",
			"Reserved", "Reserved", "Torque control", "Disabled" };

        #endregion // fields



        #region private data

        /// <summary>
        /// Backing fields for the properties above; their setters raise PropertyChanged only when
        /// the value actually changes.
        /// </summary>
        private string _result;

        private uint _axis;
        private uint _increments;
        private double _velocity;
        private double _acceleration;
        private double _deceleration;
        private double _jerk;
        private double _moveDistance;
        private double _moveToPosition;

        private uint _stationAddressMasterAxis;
        private uint _masterAxis;
        private uint _gearInRatioNumerator;
        private uint _gearInRatioDenoniator;
        private bool _cammingPeriod;
        private uint _cammingStartMode;

        private string _actualPosition;
        private string _actualPositionInc;
        private string _targetPositionInc;
        private string _targetPosition;
        private string _statusWord;
        private string _controlWord;
        private string _driveState;
        private string _plcOpenState;

        #endregion // private data



        #endregion // properties



        #region commands

        #region PowerOnCommand

        /// <summary>
        /// Each command is built on first read and cached, so every binding gets the same instance;
        /// the execute lambda ignores its parameter.
        /// </summary>
        private RelayCommand _powerOnCommand;

        public ICommand PowerOnCommand
        {
            get
            {
                return _powerOnCommand ?? (_powerOnCommand = new RelayCommand(
                    param => this.PowerOn(),
                    param => this.CanPowerOn
                    ));
            }
        }

        #endregion // PowerOnCommand



        #region PowerOffCommand

        private RelayCommand _powerOffCommand;

        public ICommand PowerOffCommand
        {
            get
            {
                return _powerOffCommand ?? (_powerOffCommand = new RelayCommand(
                    param => this.PowerOff(),
                    param => this.CanPowerOff
                    ));
            }
        }

        #endregion // PowerOffCommand

        #region ResetCommand

        private RelayCommand _resetCommand;

        public ICommand ResetCommand
        {
            get
            {
                return _resetCommand ?? (_resetCommand = new RelayCommand(
                    param => this.Reset(),
                    param => this.CanReset
                    ));
            }
        }

        #endregion // ResetCommand

        #region MoveRelCommand

        private RelayCommand _moveRelCommand;

        public ICommand MoveRelCommand
        {
            get
            {
                return _moveRelCommand ?? (_moveRelCommand = new RelayCommand(
                    param => this.MoveRel(),
                    param => this.CanMoveRel
                    ));
            }
        }

        #endregion // MoveRelCommand

        #region MoveAbsCommand

        private RelayCommand _moveAbsCommand;

        public ICommand MoveAbsCommand
        {
            get
            {
                return _moveAbsCommand ?? (_moveAbsCommand = new RelayCommand(
                    param => this.MoveAbs(),
                    param => this.CanMoveAbs
                    ));
            }
        }

        #endregion // MoveAbsCommand

        #region MoveVelNegCommand

        private RelayCommand _moveVelNegCommand;

        public ICommand MoveVelNegCommand
        {
            get
            {
                return _moveVelNegCommand ?? (_moveVelNegCommand = new RelayCommand(
                    param => this.MoveVelNeg(),
                    param => this.CanMoveVelNeg
                    ));
            }
        }

        #endregion // MoveVelNegCommand

        #region MoveVelPosCommand

        private RelayCommand _moveVelPosCommand;

        public ICommand MoveVelPosCommand
        {
            get
            {
                return _moveVelPosCommand ?? (_moveVelPosCommand = new RelayCommand(
                    param => this.MoveVelPos(),
                    param => this.CanMoveVelPos
                    ));
            }
        }

        #endregion // MoveVelPosCommand

        #region StopCommand

        private RelayCommand _stopCommand;

        public ICommand StopCommand
        {
            get
            {
                return _stopCommand ?? (_stopCommand = new RelayCommand(
                    param => this.Stop(),
                    param => this.CanStop
                    ));
            }
        }

        #endregion // StopCommand

        #region HaltCommand

        private RelayCommand _haltCommand;

        public ICommand HaltCommand
        {
            get
            {
                return _haltCommand ?? (_haltCommand = new RelayCommand(
                    param => this.Halt(),
                    param => this.CanHalt
                    ));
            }
        }

        #endregion // HaltCommand

        #region GearInCommand

        private RelayCommand _gearInCommand;

        public ICommand GearInCommand
        {
            get
            {
                return _gearInCommand ?? (_gearInCommand = new RelayCommand(
                    param => this.GearIn(),
                    param => this.CanGearIn
                    ));
            }
        }

        #endregion // GearInCommand

        #region GearOutCommand

        private RelayCommand _gearOutCommand;

        public ICommand GearOutCommand
        {
            get
            {
                return _gearOutCommand ?? (_gearOutCommand = new RelayCommand(
                    param => this.GearOut(),
                    param => this.CanGearOut
                    ));
            }
        }

        #endregion // GearOutCommand

        #region CamTableSelectCommand

        private RelayCommand _camTableSelectCommand;

        public ICommand CamTableSelectCommand
        {
            get
            {
                return _camTableSelectCommand ?? (_camTableSelectCommand = new RelayCommand(
                    param => this.CamTableSelect(),
                    param => this.CanCamTableSelect
                    ));
            }
        }

        #endregion // CamTableSelectCommand

        #region CamInCommand

        private RelayCommand _camInCommand;

        public ICommand CamInCommand
        {
            get
            {
                return _camInCommand ?? (_camInCommand = new RelayCommand(
                    param => this.CamIn(),
                    param => this.CanCamIn
                    ));
            }
        }

        #endregion // CamInCommand

        #region CamOutCommand

        private RelayCommand _camOutCommand;

        public ICommand CamOutCommand
        {
            get
            {
                return _camOutCommand ?? (_camOutCommand = new RelayCommand(
                    param => this.CamOut(),
                    param => this.CanCamOut
                    ));
            }
        }

        #endregion // CamOutCommand

        #endregion // commands



        #region event handling

        // gets called after message or event was received
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // Polls only on the slower cyclic notification and only while the owning dialog
            // reports this view as active, so hidden panels generate no device traffic.
            if (code == NotificationCode.ECyclicSlower &&
                _slaveVm != null && _slaveVm.MainDialogVm != null &&
                _slaveVm.MainDialogVm.IsActiveView(this))
            {
                MotionResult result;
                // Command 6 requests the axis state; the displayed values are refreshed only when
                // decoding succeeds, so a failed poll keeps the previous values and sets Result.
                if (TransferMotionData(6, 0, out result))
                    UpdateMotionResult(result);
            }
        }

        #endregion // event handling



        #region non-public methods

        /// <summary>
        /// Each action method maps to one fixed command code and an option value; 0 is sent when
        /// the command takes no distance or position.
        /// </summary>
        private void PowerOn()
        {
            TransferMotionData(1, 0);
        }

        private void PowerOff()
        {
            TransferMotionData(2, 0);
        }

        private void Reset()
        {
            TransferMotionData(8, 0);
        }

        /// <summary>
        /// Sends command 4 with the user's distance as the option value.
        /// </summary>
        private void MoveRel()
        {
            TransferMotionData(4, _moveDistance);
        }

        private void MoveAbs()
        {
            // Sends command 5 with the target position as the option value.
            TransferMotionData(5, _moveToPosition);
        }

        private void MoveVelNeg()
        {
            // MoveVelNeg passes 3 and MoveVelPos passes 1; the raw value lands in the header's
            // option slot, and for command 7 its absolute value also becomes the fifth double.
            TransferMotionData(7, 3);
        }

        private void MoveVelPos()
        {
            TransferMotionData(7, 1);
        }

        private void Stop()
        {
            TransferMotionData(3, 0);
        }

        private void Halt()
        {
            TransferMotionData(9, 0);
        }

        /// <summary>
        /// The gearing and camming commands send 0 as the option value and rely on the master,
        /// ratio and camming fields that every request carries.
        /// </summary>
        private void GearIn()
        {
            TransferMotionData(17, 0);
        }

        private void GearOut()
        {
            TransferMotionData(18, 0);
        }

        private void CamTableSelect()
        {
            TransferMotionData(20, 0);
        }

        private void CamIn()
        {
            TransferMotionData(21, 0);
        }

        private void CamOut()
        {
            TransferMotionData(22, 0);
        }

        /// <summary>
        /// Decoded form of a state reply; apart from Position on commands 10 and 11, it is filled
        /// only for command 6.
        /// </summary>
        private class MotionResult
        {
            public double Position { get; set; }
            public ushort Ds402State { get; set; }
            public ushort PlcOpenState { get; set; }
            public ushort StatusWord { get; set; }
            public ushort ControlWord { get; set; }
            /// <summary>
            /// Both Int64 members are filled from 4-byte signed fields of the reply, so their
            /// values stay within the Int32 range.
            /// </summary>
            public Int64 ActualPosition { get; set; }
            public Int64 TargetPositionInc { get; set; }
        }

        /// <summary>
        /// Turns a decoded reply into display strings; for example StatusWord 0x27 shows as
        /// "0x0027", and Ds402State 4 shows as "Operation enabled".
        /// </summary>
        private void UpdateMotionResult(MotionResult result)
        {
            ActualPosition = string.Format("{0}", result.Position);
            StatusWord = string.Format("0x{0:X4}", result.StatusWord);
            ControlWord = string.Format("0x{0:X4}", result.ControlWord);
            ActualPositionInc = string.Format("{0}", result.ActualPosition);
            TargetPositionInc = string.Format("{0}", result.TargetPositionInc);
            // Double division, so 5000 increments at 1000 per unit gives "5"; with Increments at 0
            // the result formats as infinity or NaN instead of throwing.
            TargetPosition = string.Format("{0}", (double)result.TargetPositionInc / Increments);
            // The bounds check keeps an out-of-range state number from throwing and shows
            // "unknown" instead.
            DriveState = result.Ds402State < _ds402States.Length ?
                _ds402States[result.Ds402State] : "unknown";
            PlcOpenState = result.PlcOpenState < _plcOpenStates.Length ?
                _plcOpenStates[result.PlcOpenState] : "unknown";
        }

        /// <summary>
        /// Each assignment goes through its property setter, so bound views receive the "-"
        /// placeholders immediately.
        /// </summary>
        private void ResetMotionResult()
        {
            ActualPosition = "-";
            StatusWord = "-";
            ControlWord = "-";
            ActualPositionInc = "-";
            TargetPositionInc = "-";
            TargetPosition = "-";
            DriveState = "-";
            PlcOpenState = "-";
        }

        /// <summary>
        /// Used by the button commands, which discard both the decoded reply and the success flag;
        /// failures surface only through Result.
        /// </summary>
        private void TransferMotionData(uint cmd, double opt)
        {
            MotionResult result;
            TransferMotionData(cmd, opt, out result);
        }

        /// <summary>
        /// Builds the request buffer, sends it through NotifyApp, and decodes the reply for
        /// commands 6, 10 and 11; any other command returns true as soon as NotifyApp succeeds.
        /// </summary>
        private bool TransferMotionData(uint cmd, double opt, out MotionResult result)
        {
            // Held at 1, so the absolute-increments flag is written as 1 in every request.
            int absoluteIncrements = 1;

            // Clearing first means a successful call leaves no stale error text.
            Result = "";
            result = new MotionResult();

            // Velocity, acceleration, deceleration, jerk and the option value are sent as five
            // consecutive 8-byte doubles starting at offset 16.
            double[] velAccDecJer =
            {
                _velocity,
                _acceleration,
                _deceleration,
                _jerk,
                opt // will be reused after MC_ReadParameter
            };

            // For command 7 only the magnitude is sent as a double, while the header slot still
            // carries the raw option value.
            if (cmd == 7) // MC_MoveVelocity
                velAccDecJer[4] = Math.Abs(opt);


            // Totals 104 bytes: a 16-byte header, 40 bytes of doubles and 48 bytes of further
            // fields; the writes below fill offsets 0 to 99, and the last 4 bytes stay zero.
            byte[] scm =
                new byte[
                    16 +
                    velAccDecJer.Length * 8 +
                    /* absoluteIncrements */
                    4 +
                    /* parameterNumber */
                    4 +
                    /* enableMasterValueSource */
                    4 +
                    /* connectionID is reserverd */
                    4 +
                    /* externSetPoint */
                    8 +
                    /* masterAxisStationAdress + masterAxisNo */
                    4 +
                    /* numerator */
                    4 +
                    /* denominator */
                    4 +
                    /* cammingPeriod */
                    4 +
                    /* cammingStartMode */
                    4 +
                    /* reserved */
                    4
                    ];
            // Write cursor into the buffer, advanced after each field; BitConverter writes in the
            // host's byte order.
            int idx = 0;

            // Offset 0 holds the command code as a 4-byte uint.
            byte[] b = BitConverter.GetBytes((uint)cmd /* function block ID  uint*/);
            Array.Copy(b, 0, scm, idx, b.Length);
            idx += b.Length;

            // write axis and axis station address (ushort, ushort)
            b = BitConverter.GetBytes((uint)(ushort)_axis << 16 | _slaveVm.Slave.Address);
            // The word at offset 4 holds Axis in the upper 16 bits and the slave address in the
            // lower; axis 2 at address 1001 gives 0x000203E9.
            Array.Copy(b, 0, scm, idx, b.Length);
            idx += b.Length;

            // write increments per cycle (uint)
            b = BitConverter.GetBytes(_increments);
            // Offset 8 holds the increments per unit.
            Array.Copy(b, 0, scm, idx, b.Length);
            idx += b.Length;

            // write position (distance, uint)
            b = BitConverter.GetBytes((uint)opt);
            // Offset 12 holds the option value truncated to uint, so 100.7 is written as 100; the
            // fractional value survives only in the fifth double.
            Array.Copy(b, 0, scm, idx, b.Length);
            idx += b.Length;

            // Each double takes 8 bytes, filling offsets 16 through 55.
            foreach (double d in velAccDecJer)
            {
                b = BitConverter.GetBytes(d);
                Array.Copy(b, 0, scm, idx, b.Length);
                idx += b.Length;
            }

            b = BitConverter.GetBytes(absoluteIncrements != 0 ? (uint)1 : (uint)0);
            // Offset 56 holds the absolute-increments flag.
            Array.Copy(b, 0, scm, idx, b.Length);
            idx += b.Length;

            // read select parameter number, without data type packing
            uint numDriveReg = 0;
            b = BitConverter.GetBytes(numDriveReg);
            // Offset 60 holds the parameter number, 0 here.
            Array.Copy(b, 0, scm, idx, b.Length);
            idx += b.Length;

            b = BitConverter.GetBytes((uint)0);
            // Offset 64 is written as 0.
            Array.Copy(b, 0, scm, idx, b.Length);
            idx += b.Length;

            // Offset 68 is skipped and keeps the zero the new array started with.
            idx += 4; // reserved

            double d2 = 0; // Set-Point external
            // Offset 72 holds the external set point as an 8-byte double, always 0 here.
            Array.Copy(BitConverter.GetBytes(d2), 0, scm, idx, 8);
            idx += 8;

            b = BitConverter.GetBytes((uint)(ushort)_masterAxis << 16 | StationAddressMasterAxis);
            // Offset 80 holds MasterAxis in the upper 16 bits and the master station address in
            // the lower; the defaults 0 and 1001 give 0x000003E9.
            Array.Copy(b, 0, scm, idx, b.Length);
            idx += b.Length;

            b = BitConverter.GetBytes((uint)GearInRatioNumerator);
            // Offsets 84 and 88 hold the gear ratio numerator and denominator.
            Array.Copy(b, 0, scm, idx, b.Length);
            idx += b.Length;

            b = BitConverter.GetBytes((uint)GearInRatioDenoniator);
            Array.Copy(b, 0, scm, idx, b.Length);
            idx += b.Length;

            // .CammingPeriod
            b = BitConverter.GetBytes((CammingPeriod ? 1 : 0));
            // Offset 92 holds the camming flag as a 4-byte int.
            Array.Copy(b, 0, scm, idx, b.Length);
            idx += b.Length;

            b = BitConverter.GetBytes(CammingStartMode);
            // Offset 96 holds the camming start mode, the last field written.
            Array.Copy(b, 0, scm, idx, b.Length);
            idx += b.Length;

            // device application command; slave has to respond at the same time slice!!
            byte[] sdt = scm;
            // The preallocated reply buffer only sets the capacity passed to NotifyApp; the out
            // parameter then replaces it with whatever the device returns.
            byte[] rdt = cmd == 6 ? new byte[24] : new byte[32]; // cmd == 10 (MC_ReadParameter) or 11 (MC_ReadActualParameterValue)
            uint rdlen;
            // On success rdlen gives the reply length, which is checked before each decode so a
            // short reply cannot be read past its end.
            if (_slaveVm.Device.NotifyApp(cmd, sdt, (ushort)sdt.Length, out rdt, (ushort)rdt.Length, out rdlen))
            {
                if (cmd == 6)
                {
                    // A state reply needs at least 24 bytes; anything shorter, or a null buffer,
                    // counts as a failed read.
                    if (rdt != null && rdlen >= 24)
                    {
                        // Reply layout: an 8-byte double position, four ushorts at offsets 8 to
                        // 14, then two 4-byte signed positions at offsets 16 and 20.
                        result.Position = BitConverter.ToDouble(rdt, 0);
                        result.Ds402State = BitConverter.ToUInt16(rdt, 8);
                        result.PlcOpenState = BitConverter.ToUInt16(rdt, 10);
                        result.StatusWord = BitConverter.ToUInt16(rdt, 12);
                        result.ControlWord = BitConverter.ToUInt16(rdt, 14);
                        result.ActualPosition = BitConverter.ToInt32(rdt, 16);
                        result.TargetPositionInc = BitConverter.ToInt32(rdt, 20);
                        Result = "";
                        return true;
                    }
                    Result = "Read axis state failed!";
                    return false;
                }
                // Parameter replies need at least 28 bytes: two uints, a double at offset 8, the
                // data type at 16, the PLCopen state at 20 and the DS402 state at 24.
                if (cmd == 10 || cmd == 11)
                {
                    if (rdt != null && rdlen >= 28)
                    {
                        uint driveRegNo = BitConverter.ToUInt32(rdt, 0);
                        uint parRegNoInc = BitConverter.ToUInt32(rdt, 4);
                        double parRegNo = BitConverter.ToDouble(rdt, 8);
                        uint dataType = BitConverter.ToUInt32(rdt, 16);
                        uint plcOpenState = BitConverter.ToUInt32(rdt, 20);
                        ushort ds402State = BitConverter.ToUInt16(rdt, 24);

                        // Only data type 1 is accepted; command 11 takes the increment value at
                        // offset 4 and command 10 the double at offset 8.
                        if (dataType == 1)
                        {
                            result.Position = cmd == 11 ? parRegNoInc : parRegNo;
                            return true;
                        }
                        else
                        {
                            Result = "Read Parameter: Invalid parameter!";
                            return false;
                        }
                    }
                    else
                    {
                        Result = "Read Parameter: No data received!";
                        return false;
                    }
                }
                // Commands without a reply to decode count as successful once NotifyApp returns
                // true.
                return true;
            }
            else
            {
                // A failed NotifyApp leaves result empty and shows the device's own error text.
                Result = _slaveVm.Device.LastErrorText;
                return false;
            }
        }

        #endregion // non-public methods

    }
}
