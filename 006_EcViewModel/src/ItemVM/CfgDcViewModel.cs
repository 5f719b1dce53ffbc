/*
 * Binds one slave's DC settings to the view: it keeps its own copies of values read from
 * `_slave.DcData.Settings.OpMode` and writes user edits back into them. `Update` fills every
 * property while `_isOnUpdate` is true, so those assignments only cache the value and raise
 * notifications. A user edit reaches a setter with the flag false. The setter converts the op mode
 * with `EcSlaveCfgDcV1.ConvertOpMode`, changes one field, converts it back and calls
 * `DcData.Write`. The nested `MultiplicatorList` turns "x n" and "/ n" strings into factors that
 * scale the slave cycle time. Activation, refresh and add/remove-slave notifications trigger
 * `Update`, which is deferred through `_isRefreshPending` while the view is not active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using EcViewModel.TreeVM;
using SeldaLor;
using EcResources;
using Logger = EcResources.Logger;


namespace EcViewModel.ItemVM
{
    public class CfgDcViewModel : ViewModelBase
    {
        #region attributes

        /// <summary>
        /// Factors for SyncUnit0 relative to the slave cycle time, in ascending order.
        /// `ElemToDouble` drops the first two characters, so each entry must keep its "/ " or "x "
        /// prefix; "/ 4" becomes 0.25 and "x 4" becomes 4. Index 0 ("/ 100") is the fallback
        /// selection in `Update`.
        /// </summary>
        private static readonly string[] MultiplicatorStrings0 = new string[] 
        {   "/ 100",
            "/ 50",
            "/ 40",
            "/ 30",
            "/ 25",
            "/ 20",
            "/ 16",
            "/ 10",
            "/ 8",
            "/ 5",
            "/ 4",
            "/ 3",
            "/ 2",            
            "x 1",
            "x 2",            
            "x 3",
            "x 4",
            "x 5",
            "x 8",
            "x 10",
            "x 16",
            "x 20",
            "x 25",
            "x 30",
            "x 40",
            "x 50",
            "x 100"
        };

        /// <summary>
        /// Holds the integer factors "x 1" to "x 1024" with no divisors. Both SyncUnit1 lists use
        /// these entries.
        /// </summary>
        private static readonly string[] MultiplicatorStrings1 = CreateMultiplicatorStrings();

        private readonly DeviceViewModel _deviceVm;
        private readonly EcSlave         _slave;

        /// <summary>
        /// `Update` assigns a fresh collection straight to this field without raising "OpModes";
        /// the `IsUserDefined` setter raises that notification after it calls `Update`.
        /// </summary>
        private ObservableCollection<OpModeEntry> _opModes = new ObservableCollection<OpModeEntry>();

        private OpModeEntry _selectedOpMode;
        
        /// <summary>
        /// The cached fields below hold the view state. Only the setters change them, either from
        /// `Update` or from user input.
        /// </summary>
        private bool        _userDefined;
        
        private bool        _useSyncUnits;
        private bool        _useSyncUnit0;
        private bool        _useSyncUnit1;
        
        private EcSlaveCfgDcV1.ECycleTime _cycleTime0Mode;
        private string      _cycleTime0SyncUnitSelectedMultiplicator;
        private double      _cycleTime0UserDef;
        private double      _shiftTime0;

        private EcSlaveCfgDcV1.ECycleTime _cycleTime1Mode;
        private string      _cycleTime1SyncUnitSelectedMultiplicator;
        private string      _cycleTime1SyncUnit0SelectedMultiplicator;
        private double      _cycleTime1UserDef;
        private double      _shiftTime1;

        /// <summary>
        /// Set by the constructor and by add/remove-slave notifications that arrive while this view
        /// is inactive. `OnActivation` clears it and runs one `Update`.
        /// </summary>
        private bool        _isRefreshPending;
        /// <summary>
        /// True only while `Update` runs. Every setter returns after notifying when it is set, so
        /// loading values into the view never writes them back to the slave.
        /// </summary>
        private bool        _isOnUpdate;


        #endregion


        #region properties

        /// <summary>
        /// The Multiplicators list for CycleTime0 SyncUnit
        /// </summary>
        public MultiplicatorList CycleTime0SyncUnitMultiplicators { get; private set; }

        /// <summary>
        /// The Multiplicators list for CycleTime1 SyncUnit
        /// </summary>
        public MultiplicatorList CycleTime1SyncUnitMultiplicators { get; private set; }

        /// <summary>
        /// The Multiplicators list for CycleTime1 SyncUnit0
        /// </summary>
        public MultiplicatorList CycleTime1SyncUnit0Multiplicators { get; private set; }


        /// <summary>
        /// Provides a list with all opModes (one element for each opMode)
        /// </summary>
        public ObservableCollection<OpModeEntry> OpModes
        {
            get { return _opModes; }
            set
            {
                if (_opModes != value)
                {
                    _opModes = value;
                    OnPropertyChanged("OpModes");
                }
            }
        }

        /// <summary>
        /// Selected opMode Entry
        /// </summary>
        public OpModeEntry SelectedOpMode
        {
            get { return _selectedOpMode; }
            set
            {
                // The comparison is by reference, and `Update` builds new entries each time, so a
                // refreshed entry always counts as a change.
                if (_selectedOpMode != value)
                {
                    _selectedOpMode = value;
                    OnPropertyChanged("SelectedOpMode");

                    // During `Update`, `FirstOrDefault` may yield null; this early return keeps
                    // that null away from `value.SearchKey` below.
                    if (_isOnUpdate)
                        return;

                    // A write happens only when the chosen key differs from the active op mode's
                    // key. The matching slave entry is found by `SearchKey`, so the local entry
                    // and the slave entry must build identical keys.
                    if (! _slave.DcData.Settings.OpMode.SearchKey.Equals(value.SearchKey))
                    {
                        _slave.DcData.Settings.OpMode = 
                            _slave.DcData.OpModes.FirstOrDefault(o => o.SearchKey.Equals(value.SearchKey));
                        _slave.DcData.Write(_slave.DcData.Settings);                        
                    }
                }
            }
        }

        public double CycleTime
        {
            // Every multiplicator factor is applied to this value, and `Update` divides by it to
            // find the current factor.
            get { return _slave.Device.GetCycleTimeOfSlave(_slave); }
        }


        /// <summary>
        /// User defined
        /// </summary>
        public bool IsUserDefined
        {
            get { return _userDefined; }
            set
            {
                if (_userDefined != value)
                {
                    _userDefined = value;
                    OnPropertyChanged("IsUserDefined");
                    OnPropertyChanged("IsPreDefined");

                    if (_isOnUpdate)
                        return;

                    // Takes the first slave op mode whose `IsUserDefined` flag equals the new
                    // value. If none exists, nothing is written, but the view is still refreshed.
                    EcSlaveCfgDc.OpModeEntry oe = _slave.DcData.OpModes.FirstOrDefault(o => value ? o.IsUserDefined : !o.IsUserDefined);

                    if (oe != null)
                    {
                        // Runs while `Settings.OpMode` still holds the previous mode, so the call
                        // receives both the old mode and the user-defined entry before the switch.
                        if (_userDefined)
                            EcSlaveCfgDc.UpdateUserDefinedOpMode(_slave.DcData.Settings.OpMode, oe);

                        _slave.DcData.Settings.OpMode = oe;
                        _slave.DcData.Write(_slave.DcData.Settings);                        
                    }

                    // update the whole view model
                    Update();
                    OnPropertyChanged("OpModes");
                }
            }
        }

        /// <summary>
        /// Pre defined
        /// </summary>
        public bool IsPreDefined
        {
            get { return ! IsUserDefined; }
            set
            {
                // Acts only when the inverted value would change. It delegates to `IsUserDefined`,
                // so both notifications and the write happen in one place.
                if (IsUserDefined == value)
                {
                    IsUserDefined = ! value;                    
                }
            }
        }



        /// <summary>
        /// 'Enable SyncOut unit' register
        /// </summary>
        public bool UseSyncUnits
        {
            get { return _useSyncUnits; }
            set
            {
                if (_useSyncUnits != value)
                {
                    _useSyncUnits = value;
                    OnPropertyChanged("UseSyncUnits");

                    if (_isOnUpdate)
                        return;

                    // This flag is changed directly on the stored op mode, without the
                    // `ConvertOpMode` round trip the other setters use.
                    if (_slave.DcData.Settings.OpMode.RegHelper.SyncOutEnabled != value)
                    {
                        _slave.DcData.Settings.OpMode.RegHelper.SyncOutEnabled = value;
                        _slave.DcData.Write(_slave.DcData.Settings);
                    }
                }
            }
        }

        /// <summary>
        /// 'Select next SyncUnit' register
        /// </summary>
        public bool UseSyncUnit0
        {
            get { return _useSyncUnit0; }
            set
            {
                if (_useSyncUnit0 != value)
                {
                    _useSyncUnit0 = value;
                    OnPropertyChanged("UseSyncUnit0");

                    if (_isOnUpdate)
                        return;

                    // `ConvertOpMode` produces a working copy that exposes the sync unit fields.
                    // The edited copy is converted back before it is stored.
                    EcSlaveCfgDcV1.OpModeEntry tmpOe = EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);
                    // Enabling sets the unit to `EMaster` and disabling sets it to `EOff`. Later,
                    // `Update` treats any mode other than `EOff` as enabled.
                    EcSlaveCfgDcV1.ECycleTime   ct   = value ? EcSlaveCfgDcV1.ECycleTime.EMaster : EcSlaveCfgDcV1.ECycleTime.EOff;

                    if (tmpOe.SyncUnit0.Mode != ct)
                    {
                        tmpOe.SyncUnit0.Mode      = ct;
                        // Either direction also resets the unit's cycle time to the device's
                        // `CycleTimeUs`, so re-enabling does not keep an earlier custom time.
                        tmpOe.SyncUnit0.CycleTime = (double)_slave.Device.SettingsData.CycleTimeUs;
                        _slave.DcData.Settings.OpMode = EcSlaveCfgDcV1.ConvertOpMode(_slave, tmpOe);
                        _slave.DcData.Write(_slave.DcData.Settings);
                    }
                }
            }
        }

        /// <summary>
        /// 'Select next SyncUnit' register
        /// </summary>
        public bool UseSyncUnit1
        {
            get { return _useSyncUnit1; }
            set
            {
                if (_useSyncUnit1 != value)
                {
                    _useSyncUnit1 = value;
                    OnPropertyChanged("UseSyncUnit1");

                    if (_isOnUpdate)
                        return;

                    // Same round trip as `UseSyncUnit0`, applied to SyncUnit1.
                    EcSlaveCfgDcV1.OpModeEntry tmpOe = EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);
                    EcSlaveCfgDcV1.ECycleTime   ct   = value ? EcSlaveCfgDcV1.ECycleTime.EMaster : EcSlaveCfgDcV1.ECycleTime.EOff;

                    if (tmpOe.SyncUnit1.Mode != ct)
                    {
                        tmpOe.SyncUnit1.Mode      = ct;
                        tmpOe.SyncUnit1.CycleTime = (double)_slave.Device.SettingsData.CycleTimeUs;
                        _slave.DcData.Settings.OpMode = EcSlaveCfgDcV1.ConvertOpMode(_slave, tmpOe);
                        _slave.DcData.Write(_slave.DcData.Settings);
                    }
                }
            }
        }



        /// <summary>
        /// Select the Mode for CycleTime 0
        /// </summary>
        public EcSlaveCfgDcV1.ECycleTime CycleTime0Mode
        {
            get { return _cycleTime0Mode; }
            set
            {
                if (_cycleTime0Mode != value)
                {
                    // The snap has to happen before `_cycleTime0Mode` changes. Example: with a
                    // slave cycle time of 1.0 and a SyncUnit0 time of 2.7, no entry matches 2.7,
                    // the closest is "x 3", and `CycleTime0UserDef` becomes 3.0. Outside `Update`,
                    // that assignment writes the new cycle time while the stored mode is still
                    // `EUserDef`.
                    if (value == EcSlaveCfgDcV1.ECycleTime.EMaster &&
                        _cycleTime0Mode == EcSlaveCfgDcV1.ECycleTime.EUserDef)
                    {
                        // if switching from UserDef to SyncUnitDefault:
                        // We have to fix _cycleTime0UserDef to an appropriate 
                        // value according to the closest SyncUnitDef-Multiplicator.
                        CycleTime0UserDef = FixCycleTime0();                        
                    }

                    _cycleTime0Mode = value;
                    OnPropertyChanged("CycleTime0Mode");

                    if (_isOnUpdate)
                        return;

                    EcSlaveCfgDcV1.OpModeEntry tmpOe = EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);

                    //Set SynUnit0.Mode only
                    if (tmpOe.SyncUnit0.Mode != value)
                    {
                        tmpOe.SyncUnit0.Mode = value;
                        _slave.DcData.Settings.OpMode = EcSlaveCfgDcV1.ConvertOpMode(_slave, tmpOe);
                        _slave.DcData.Write(_slave.DcData.Settings);
                    }
                }
            }
        }

        /// <summary>
        /// Selected multiplicator for CycleTime0-SyncUnit-Mode
        /// </summary>
        public string CycleTime0SyncUnitSelectedMultiplicator
        {
            get { return _cycleTime0SyncUnitSelectedMultiplicator; }
            set
            {
                if (_cycleTime0SyncUnitSelectedMultiplicator != value)
                {
                    _cycleTime0SyncUnitSelectedMultiplicator = value;
                    OnPropertyChanged("CycleTime0SyncUnitSelectedMultiplicator");

                    if (_isOnUpdate)
                        return;

                    EcSlaveCfgDcV1.OpModeEntry tmpOe = EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);
                    // A multiplicator only takes effect while SyncUnit0 runs in `EMaster` mode;
                    // otherwise the choice is cached and nothing is written.
                    if (tmpOe.SyncUnit0.Mode != EcSlaveCfgDcV1.ECycleTime.EMaster)
                        return;

                    double multiplicator = CycleTime0SyncUnitMultiplicators.ElemToDouble(value);
                    // Example: with a slave cycle time of 1.0, selecting "/ 4" gives 0.25 and "x
                    // 5" gives 5.0.
                    double newCycleTime  = CycleTime * multiplicator;

                    // Uses three-decimal equality so that a selection giving the already stored
                    // time causes no write.
                    if (DoubleEquals(tmpOe.SyncUnit0.CycleTime, newCycleTime))
                        return;

                    tmpOe.SyncUnit0.CycleTime = newCycleTime;
                    _slave.DcData.Settings.OpMode = EcSlaveCfgDcV1.ConvertOpMode(_slave, tmpOe);
                    _slave.DcData.Write(_slave.DcData.Settings);
                }
            }
        }

        /// <summary>
        /// SyncUnit0 Cycle-Time in ms to display in SyncUnit0 (SyncUnitDefault) mode
        /// </summary>
        public string CycleTime0SyncUnitInMs
        {
            get
            {
                // Computed from the settings on each read and backed by no field, so `Update`
                // raises its change notification explicitly.
                EcSlaveCfgDcV1.OpModeEntry tmpOe = EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);

                // The cycle time is rounded to two decimals before it is put into the `LangMan`
                // text.
                return string.Format(LangMan[2515].Text, Math.Round(tmpOe.SyncUnit0.CycleTime, 2));
            }
        }


        /// <summary>
        /// User defined Cycle-Time for SyncUnit0 (used in SyncUnit0 and UserDef mode)
        /// </summary>
        public double CycleTime0UserDef
        {
            get { return _cycleTime0UserDef; }
            set
            {
                if (!DoubleEquals(_cycleTime0UserDef, value))
                {
                    // Only the upper bound is checked: value × 1000 must fit in a `UInt32`.
                    // Example: 4294968 × 1000 = 4294968000, which exceeds 4294967295, so the value
                    // is dropped with no notification and the property keeps its old value.
                    if (value * 1000.0 > UInt32.MaxValue)
                    {
                        // value is too high (in microseconds)
                        return;
                    }

                    _cycleTime0UserDef = value;
                    OnPropertyChanged("CycleTime0UserDef");

                    if (_isOnUpdate)
                        return;

                    EcSlaveCfgDcV1.OpModeEntry tmpOe = EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);

                    //set SyncUnit0.CycleTime only
                    if (!DoubleEquals(tmpOe.SyncUnit0.CycleTime, value))
                    {
                        tmpOe.SyncUnit0.CycleTime = value;
                        _slave.DcData.Settings.OpMode = EcSlaveCfgDcV1.ConvertOpMode(_slave, tmpOe);
                        _slave.DcData.Write(_slave.DcData.Settings);
                    }
                }
            }
        }

        /// <summary>
        /// ShiftTime for SyncUnit0
        /// </summary>
        public double ShiftTime0
        {
            get { return _shiftTime0; }
            set
            {
                if (!DoubleEquals(_shiftTime0, value))
                {
                    // The signed range means value × 1000 must lie within `Int32`, so roughly
                    // ±2147483.647 is accepted.
                    if (value * 1000.0 > Int32.MaxValue || value * 1000.0 < Int32.MinValue)
                    {
                        // value is out of range (in microseconds)
                        return;
                    }

                    _shiftTime0 = value;
                    OnPropertyChanged("ShiftTime0");

                    if (_isOnUpdate)
                        return;

                    EcSlaveCfgDcV1.OpModeEntry tmpOe = EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);

                    //set ShiftTime0 register only
                    if (!DoubleEquals(tmpOe.SyncUnit0.ShiftTime, value))
                    {
                        tmpOe.SyncUnit0.ShiftTime = value;
                        _slave.DcData.Settings.OpMode = EcSlaveCfgDcV1.ConvertOpMode(_slave, tmpOe);
                        _slave.DcData.Write(_slave.DcData.Settings);
                    }
                }
            }
        }

        /// <summary>
        /// Select the Mode for CycleTime 1
        /// </summary>
        public EcSlaveCfgDcV1.ECycleTime CycleTime1Mode
        {
            get { return _cycleTime1Mode; }
            set
            {
                // Unlike `CycleTime0Mode`, a change away from `EUserDef` does not snap the
                // user-defined time to a list entry.
                if (_cycleTime1Mode != value)
                {
                    _cycleTime1Mode = value;
                    OnPropertyChanged("CycleTime1Mode");

                    if (_isOnUpdate)
                        return;

                    EcSlaveCfgDcV1.OpModeEntry tmpOe = EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);

                    //Set SynUnit1.Mode only
                    if (tmpOe.SyncUnit1.Mode != value)
                    {
                        tmpOe.SyncUnit1.Mode = value;
                        _slave.DcData.Settings.OpMode = EcSlaveCfgDcV1.ConvertOpMode(_slave, tmpOe);
                        _slave.DcData.Write(_slave.DcData.Settings);
                    }
                }
            }
        }

        /// <summary>
        /// Selected multiplicator for CycleTime1-SyncUnit-Mode
        /// </summary>
        public string CycleTime1SyncUnitSelectedMultiplicator
        {
            get { return _cycleTime1SyncUnitSelectedMultiplicator; }
            set
            {
                if (_cycleTime1SyncUnitSelectedMultiplicator != value)
                {
                    _cycleTime1SyncUnitSelectedMultiplicator = value;
                    OnPropertyChanged("CycleTime1SyncUnitSelectedMultiplicator");

                    if (_isOnUpdate)
                        return;

                    EcSlaveCfgDcV1.OpModeEntry tmpOe = EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);
                    // Applies only in `EMaster` mode. The SyncUnit1 list holds integer factors
                    // only, so the new time is a whole multiple of the slave cycle time.
                    if (tmpOe.SyncUnit1.Mode != EcSlaveCfgDcV1.ECycleTime.EMaster)
                        return;

                    double multiplicator = CycleTime1SyncUnitMultiplicators.ElemToDouble(value);
                    double newCycleTime  = CycleTime * multiplicator;

                    if (DoubleEquals(tmpOe.SyncUnit1.CycleTime, newCycleTime))
                        return;

                    tmpOe.SyncUnit1.CycleTime = newCycleTime;
                    _slave.DcData.Settings.OpMode = EcSlaveCfgDcV1.ConvertOpMode(_slave, tmpOe);
                    _slave.DcData.Write(_slave.DcData.Settings);
                }
            }
        }

        /// <summary>
        /// SyncUnit1 Cycle-Time in ms to display in SyncUnit1 (SyncUnitDefault) mode
        /// </summary>
        public string CycleTime1SyncUnitInMs
        {
            get
            {
                EcSlaveCfgDcV1.OpModeEntry tmpOe = EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);

                // Formats the same `SyncUnit1.CycleTime` with the same text as
                // `CycleTime1SyncUnit0InMs`, so both properties show an identical string.
                return string.Format(LangMan[2526].Text, Math.Round(tmpOe.SyncUnit1.CycleTime, 2));
            }
        }


        /// <summary>
        /// Sets SyncUnit1's time relative to SyncUnit0's time rather than to the slave cycle time;
        /// it is written only while SyncUnit1 is in `ESyncUnit0` mode.
        /// </summary>
        public string CycleTime1SyncUnit0SelectedMultiplicator
        {
            get { return _cycleTime1SyncUnit0SelectedMultiplicator; }
            set
            {
                if (_cycleTime1SyncUnit0SelectedMultiplicator != value)
                {
                    _cycleTime1SyncUnit0SelectedMultiplicator = value;
                    OnPropertyChanged("CycleTime1SyncUnit0SelectedMultiplicator");

                    if (_isOnUpdate)
                        return;

                    EcSlaveCfgDcV1.OpModeEntry tmpOe = EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);
                    if (tmpOe.SyncUnit1.Mode != EcSlaveCfgDcV1.ECycleTime.ESyncUnit0)
                        return;

                    double multiplicator = CycleTime1SyncUnit0Multiplicators.ElemToDouble(value);
                    // Example: with a SyncUnit0 time of 2.0, selecting "x 3" gives 6.0 for
                    // SyncUnit1.
                    double newCycleTime = tmpOe.SyncUnit0.CycleTime * multiplicator;

                    if (DoubleEquals(tmpOe.SyncUnit1.CycleTime, newCycleTime))
                        return;

                    tmpOe.SyncUnit1.CycleTime = newCycleTime;
                    _slave.DcData.Settings.OpMode = EcSlaveCfgDcV1.ConvertOpMode(_slave, tmpOe);
                    _slave.DcData.Write(_slave.DcData.Settings);
                }
            }
        }

        /// <summary>
        /// SyncUnit1 Cycle-Time in ms to display in SyncUnit1 (SyncUnit0Synchronous) mode
        /// </summary>
        public string CycleTime1SyncUnit0InMs
        {
            get
            {
                EcSlaveCfgDcV1.OpModeEntry tmpOe = EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);

                return string.Format(LangMan[2526].Text, Math.Round(tmpOe.SyncUnit1.CycleTime, 2));
            }
        }


        /// <summary>
        /// User defined Cycle-Time for SyncUnit1 (used in SyncUnit0 and UserDef mode)
        /// </summary>
        public double CycleTime1UserDef
        {
            get { return _cycleTime1UserDef; }
            set
            {
                if (!DoubleEquals(_cycleTime1UserDef, value))
                {
                    // Same `UInt32` upper bound as `CycleTime0UserDef`, applied to SyncUnit1.
                    if (value * 1000.0 > UInt32.MaxValue)
                    {
                        // value is too high (in microseconds)
                        return;
                    }

                    _cycleTime1UserDef = value;
                    OnPropertyChanged("CycleTime1UserDef");

                    if (_isOnUpdate)
                        return;

                    EcSlaveCfgDcV1.OpModeEntry tmpOe = EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);

                    //set SyncUnit1.CycleTime only
                    if (!DoubleEquals(tmpOe.SyncUnit1.CycleTime, value))
                    {
                        tmpOe.SyncUnit1.CycleTime = value;
                        _slave.DcData.Settings.OpMode = EcSlaveCfgDcV1.ConvertOpMode(_slave, tmpOe);
                        _slave.DcData.Write(_slave.DcData.Settings);
                    }
                }
            }
        }

        /// <summary>
        /// ShiftTime for SyncUnit1
        /// </summary>
        public double ShiftTime1
        {
            get { return _shiftTime1; }
            set
            {
                if (!DoubleEquals(_shiftTime1, value))
                {
                    // Same `Int32` range check as `ShiftTime0`.
                    if (value * 1000.0 > Int32.MaxValue || value * 1000.0 < Int32.MinValue)
                    {
                        // value is out of range (in microseconds)
                        return;
                    }

                    _shiftTime1 = value;
                    OnPropertyChanged("ShiftTime1");

                    if (_isOnUpdate)
                        return;

                    EcSlaveCfgDcV1.OpModeEntry tmpOe = EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);

                    //set SyncUnit1.ShiftTime only
                    if (!DoubleEquals(tmpOe.SyncUnit1.ShiftTime, value))
                    {
                        tmpOe.SyncUnit1.ShiftTime = value;
                        _slave.DcData.Settings.OpMode = EcSlaveCfgDcV1.ConvertOpMode(_slave, tmpOe);
                        _slave.DcData.Write(_slave.DcData.Settings);
                    }
                }
            }
        }

        #endregion properties

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="deviceVm">Reference to the device view model</param>
        /// <param name="slave">The slave whose DC settings shall be configured</param>
        public CfgDcViewModel(DeviceViewModel deviceVm, EcSlave slave)
        {
            // When `AssertArgument` returns true, construction stops here and leaves `_slave` and
            // all three multiplicator lists unset.
            if (Logger.InternalError.AssertArgument(deviceVm != null, "CfgDcViewModel: deviceVm is null"))
                return;

            if (Logger.InternalError.AssertArgument(slave != null, "CfgDcViewModel: slave is null"))
                return;
            
            _deviceVm = deviceVm;
            _slave    = slave;
            // Nothing is read from the slave yet; the first activation performs the initial
            // `Update`.
            _isRefreshPending = true;
            
            CycleTime0SyncUnitMultiplicators = new MultiplicatorList();
            CycleTime0SyncUnitMultiplicators.AddRange(MultiplicatorStrings0);

            CycleTime1SyncUnitMultiplicators = new MultiplicatorList();
            CycleTime1SyncUnitMultiplicators.AddRange(MultiplicatorStrings1);

            // Both SyncUnit1 properties point to one list instance, so a change to either list
            // shows in both.
            CycleTime1SyncUnit0Multiplicators = CycleTime1SyncUnitMultiplicators;
        }

        #region ViewModelBase implementations

        /// <summary>
        /// View-model has been activated - update the view-model
        /// </summary>
        public override void OnActivation()
        {
            base.OnActivation();

            // The flag is cleared before `Update`, so one activation consumes one pending refresh.
            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                Update();
            }
        }

        public override void OnRefresh()
        {
            // Refreshes unconditionally, unlike activation, which refreshes only when a refresh is
            // pending.
            Update();
        }

        public override void OnGenericDeviceNotification(NotificationCode code, Object data, string msg)
        {
            // Only add-slave and remove-slave are handled; every other code is ignored.
            switch (code)
            {
                case NotificationCode.EOnAddSlave:
                case NotificationCode.EOnRemoveSlave:
                    // A null `MainDialogVm` is treated like an inactive view, so the refresh is
                    // deferred until the next activation.
                    if (_deviceVm.MainDialogVm != null && _deviceVm.MainDialogVm.IsActiveView(this))
                        //is active view - refresh
                        Update();
                    else
                        //not active - refresh pending
                        _isRefreshPending = true;

                    break;
            }
        }

        #endregion

        #region private methods



        private static string[] CreateMultiplicatorStrings()
        {
            // Entry i-1 holds "x i", giving "x 1" at index 0 and "x 1024" at index 1023.
            const int size = 1024;
            string[] strings = new string[size];

            for (int i = 1; i <= size; ++i)
            {
                strings[i - 1] = "x " + i;
            }

            return strings;
        }

        /// <summary>
        /// Update the view-model regarding the current bus configuration
        /// </summary>
        private void Update()
        {
            // Must be set before any property assignment below; otherwise each assignment would
            // write settings back to the slave.
            _isOnUpdate = true;

            // the OpModes list
            ObservableCollection<OpModeEntry> opModes = new ObservableCollection<OpModeEntry>();

            foreach (EcSlaveCfgDc.OpModeEntry ome in _slave.DcData.OpModes)
            {
                // Predefined modes are always listed. User-defined modes appear only when the
                // active op mode is itself user-defined.
                if (_slave.DcData.Settings.OpMode.IsUserDefined || !ome.IsUserDefined)
                {
                    // add element to the combo Box
                    opModes.Add(new OpModeEntry{ Name = ome.Name, Description = ome.Description});
                };
            }

            _opModes = opModes;


            // Converted once, so every value below comes from one snapshot of the settings.
            EcSlaveCfgDcV1.OpModeEntry converted =
                EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);  

            // selected Opmode
            SelectedOpMode = _opModes.FirstOrDefault(
                o => o.SearchKey.Equals(_slave.DcData.Settings.OpMode.SearchKey));

            IsUserDefined  = _slave.DcData.Settings.OpMode.IsUserDefined;

            // sync units enabled
            UseSyncUnits   = _slave.DcData.Settings.OpMode.RegHelper.SyncOutEnabled;

            // SyncUnit 0
            UseSyncUnit0 = converted.SyncUnit0.Mode != EcSlaveCfgDcV1.ECycleTime.EOff;

            // SyncUnit 1
            UseSyncUnit1 = converted.SyncUnit1.Mode != EcSlaveCfgDcV1.ECycleTime.EOff;


            //SyncUnit0.CycleTime-mode
            CycleTime0Mode = converted.SyncUnit0.Mode;


            //SyncUnit0.CycleTime multiplicator
            double cycleTime0multiplicator = 1.0;
            // Example: a SyncUnit0 time of 0.5 with a slave cycle time of 1.0 gives 0.5, which
            // selects "/ 2". In any other mode the factor stays 1.0 and selects "x 1".
            if (converted.SyncUnit0.Mode == EcSlaveCfgDcV1.ECycleTime.EMaster)
                cycleTime0multiplicator = converted.SyncUnit0.CycleTime / CycleTime;
            
            // save the multiplicator string
            CycleTime0SyncUnitSelectedMultiplicator = CycleTime0SyncUnitMultiplicators.DoubleToElem(cycleTime0multiplicator);

            // multiplicator hasn't been accepted
            if (CycleTime0SyncUnitSelectedMultiplicator == null)
            {
                // if the multiplicator hasn't been accepted, and
                // the CycleTime0SyncUnitMode was set: 
                // reject the CycleTime0SyncUnitMode
                CycleTime0Mode = EcSlaveCfgDcV1.ECycleTime.EUserDef;
                CycleTime0SyncUnitSelectedMultiplicator = CycleTime0SyncUnitMultiplicators[0];
            }

            // SyncUnit0.CycleTime to use in User defined mode
            CycleTime0UserDef = converted.SyncUnit0.CycleTime;

            // SyncUnit0.ShiftTime
            ShiftTime0 = converted.SyncUnit0.ShiftTime;


            //SyncUnit1.CycleTime mode
            CycleTime1Mode = converted.SyncUnit1.Mode;


            //SyncUnit1.CycleTime multiplicator
            double cycleTime1multiplicator = 1.0;

            // With integer entries only, a factor such as 0.5 finds no match; the view then falls
            // back to `EUserDef` with "x 1".
            if (converted.SyncUnit1.Mode == EcSlaveCfgDcV1.ECycleTime.EMaster)
                cycleTime1multiplicator = converted.SyncUnit1.CycleTime / CycleTime;


            //save the multiplicator string
            CycleTime1SyncUnitSelectedMultiplicator = CycleTime1SyncUnitMultiplicators.DoubleToElem(cycleTime1multiplicator);

            // multiplicator hasn't been accepted            
            if (CycleTime1SyncUnitSelectedMultiplicator == null)
            {
                // if the multiplicator hasn't been accepted, and
                // the CycleTime1SyncUnitMode was set: 
                // reject the CycleTime1SyncUnitMode
                CycleTime1Mode = EcSlaveCfgDcV1.ECycleTime.EUserDef;
                CycleTime1SyncUnitSelectedMultiplicator = CycleTime1SyncUnitMultiplicators[0];
            }


            //SyncUnit1.CycleTime - Synchronize to SnyUnit0
            double cycleTime1SyncUnit0multiplicator = 1.0;
            // In `EMaster` mode this factor stays 1.0 and "x 1" matches, and in `ESyncUnit0` mode
            // the previous check also uses 1.0. Each mode can therefore fall back to `EUserDef`
            // only through its own check.
            if (converted.SyncUnit1.Mode == EcSlaveCfgDcV1.ECycleTime.ESyncUnit0)
                cycleTime1SyncUnit0multiplicator = converted.SyncUnit1.CycleTime / converted.SyncUnit0.CycleTime;

            //save the multiplicator string
            CycleTime1SyncUnit0SelectedMultiplicator = CycleTime1SyncUnit0Multiplicators.DoubleToElem(cycleTime1SyncUnit0multiplicator);

            // multiplicator hasn't been accepted            
            if (CycleTime1SyncUnit0SelectedMultiplicator == null)
            {
                // if the multiplicator hasn't been accepted, and
                // the CycleTime1SyncUnitMode was set: 
                // reject the CycleTime1SyncUnitMode
                CycleTime1Mode = EcSlaveCfgDcV1.ECycleTime.EUserDef;
                CycleTime1SyncUnit0SelectedMultiplicator = CycleTime1SyncUnit0Multiplicators[0];
            }

            // SyncUnit1.CycleTime to use in User defined mode
            CycleTime1UserDef = converted.SyncUnit1.CycleTime;

            // SyncUnit1.ShiftTime
            ShiftTime1 = converted.SyncUnit1.ShiftTime;



            // Cleared before these notifications. No setter covers the three text properties, so
            // they would otherwise never refresh.
            _isOnUpdate = false;
            
            OnPropertyChanged("CycleTime0SyncUnitInMs");
            OnPropertyChanged("CycleTime1SyncUnitInMs");
            OnPropertyChanged("CycleTime1SyncUnit0InMs");
        }

        /// <summary>
        /// Compares two double values with only 3 digits precision
        /// </summary>
        /// <param name="d1">first value</param>
        /// <param name="d2">second value</param>
        /// <returns>true if both values are equal, false otherwise</returns>
        private static bool DoubleEquals(double d1, double d2)
        {
            // Both values are rounded to at most three decimals through the same format, then
            // compared as text. Example: 0.0625 and 1/16 both give "0.063"; 1.0004 and 1.0 both
            // give "1".
            string s1 = d1.ToString("0.###");
            string s2 = d2.ToString("0.###");
            return s1.Equals(s2);
        }

        /// <summary>
        /// Fix the CycleTime of SyncUnit0 to an re-configurable value
        /// </summary>
        /// <returns>
        /// A Cycle-Time value which is near to the slave's CycleTime0 and
        /// which is available in the acceptor's CycleTime0 selection box.
        /// </returns>
        private double FixCycleTime0()
        {
            EcSlaveCfgDcV1.OpModeEntry tmpOe = EcSlaveCfgDcV1.ConvertOpMode(_slave, _slave.DcData.Settings.OpMode);
            // The current factor, for example 2.7 for a SyncUnit0 time of 2.7 and a slave cycle
            // time of 1.0.
            double multiplicator = tmpOe.SyncUnit0.CycleTime / CycleTime;

            // A factor that matches within three decimals is kept as it is; only a factor with no
            // match is replaced by the nearest entry.
            string newMulti = CycleTime0SyncUnitMultiplicators.DoubleToElem(multiplicator);

            if (newMulti == null)
            {
                newMulti = CycleTime0SyncUnitMultiplicators.GetClosestMultiplicator(multiplicator);
            }

            double factor = CycleTime0SyncUnitMultiplicators.ElemToDouble(newMulti);
            // Converts the chosen factor back into a time: "x 3" with a slave cycle time of 1.0
            // returns 3.0.
            return factor * CycleTime;
        }
        #endregion private methods

        #region Embedded Classes

        /// <summary>
        /// Element for the OpModes list.
        /// </summary>
        public class OpModeEntry
        {
            public string Name        { get; set; }
            public string Description { get; set; }

            /// <summary>
            /// Used to distinguish between equal names with different descriptions
            /// </summary>
            public string SearchKey
            {
                // Name "UserDefined" is its own key; any other entry uses "Name.Description", so
                // names "A" and descriptions "B" give "A.B".
                get { return Name.Equals("UserDefined") ? Name : (Name + "." + Description); }
            }

            public override string ToString()
            {
                // The description is the text the list shows for each op mode.
                return Description;
            }
        }


        /// <summary>
        /// A list having the multiplicator strings
        /// </summary>
        public class MultiplicatorList : List<string>
        {
            /// <summary>
            /// Converts a double value to an element of the multiplicator list
            /// </summary>
            /// <param name="elem">input (double)</param>
            /// <returns>output (the string from the list, which carries the same meaning)</returns>
            /// <remarks>
            /// the method does not compare the strings but the double values.
            /// It uses the method "DoubleEquals" to compare the double values
            /// because this method does not compare the whole values but only
            /// the first three positions after the decimal point.
            /// </remarks>
            public string DoubleToElem(double elem)
            {
                // A linear scan that returns the first entry whose numeric value matches. A null
                // return means no match, and `Update` and `FixCycleTime0` rely on that null.
                foreach (string element in this)
                {
                    if (DoubleEquals(elem, ElemToDouble(element)))
                        return element;
                }

                return null;
            }

            public string GetClosestMultiplicator(double elem)
            {
                // Requires at least one element, since indexing an empty list throws
                // `ArgumentOutOfRangeException`. The first entry seeds the search.
                string result = this[0];
                double minDv = Math.Abs(elem - ElemToDouble(this[0]));

                foreach (string s in this)
                {
                    double dv = Math.Abs(elem - ElemToDouble(s));

                    // The strict less-than keeps the earlier entry on a tie. Example: 2.5 is 0.5
                    // from both "x 2" and "x 3" in the SyncUnit0 list, and "x 2" is returned.
                    if (dv < minDv)
                    {
                        minDv  = dv;
                        result = s;
                    }
                }

                return result;
            }

            /// <summary>
            /// Converts a string multiplicator to a double multiplicator
            /// </summary>
            /// <param name="factor">The input Multiplicator</param>
            /// <returns>The output Multiplicator</returns>
            public double ElemToDouble(string factor)
            {
                double output = 0;
                bool isReversed = false;
                // Null input and strings of two or fewer characters return 0.
                if (factor != null && factor.Length > 2)
                {
                    if (factor[0] == '/')
                        isReversed = true;

                    try
                    {
                        StringBuilder sbFactor = new StringBuilder(factor);
                        // Drops the operator and the space, so "/ 16" leaves "16" to parse.
                        sbFactor.Remove(0, 2);
                        output = Convert.ToInt32(sbFactor.ToString(), 10);
                    }
                    catch
                    {
                        // Any parse failure yields 0. For a "/" entry that then becomes 1 / 0.0,
                        // which is positive infinity.
                        output = 0;
                    }

                    // A "/" prefix inverts the factor: "/ 16" gives 0.0625.
                    if (isReversed)
                        output = 1 / output;
                }
                return output;
            }
        }

        #endregion Embedded Classes
    }
}
