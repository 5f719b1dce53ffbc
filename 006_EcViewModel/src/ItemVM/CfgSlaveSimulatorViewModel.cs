/*
 * Binds a slave's simulator settings page. Each editable property reads from
 * Slave.SimulatorData.Settings and, on an actual change, writes the value back, persists the whole
 * settings object through Write, and raises a change notification. RunTypes and Ports are fixed
 * option lists for the run type and previous-port selectors. Update fills the previous port and
 * address from the slave topology unless a custom previous port is set. It is deferred through
 * _isRefreshPending while this view is inactive, and runs on the next activation.
 */
using System.Collections.ObjectModel;
using SeldaLor;
using EcViewModel.TreeVM;
using EcEniEngine;
using EcResources;
using Logger = EcResources.Logger;

namespace EcViewModel.ItemVM
{
    public class CfgSlaveSimulatorViewModel : ViewModelBase
    {
        #region Members

        readonly SlaveViewModel _slaveVm;
        /// <summary>
        /// Set when a relevant notification arrives while this view is inactive; OnActivation
        /// consumes it.
        /// </summary>
        bool _isRefreshPending;

        #endregion

        #region Constructor / destructor

        /// <summary>
        /// Creates an instance of the <see cref="CfgSlaveSimulatorViewModel"/> class.
        /// </summary>
        /// <param name="slaveVm">Slave view model this <see cref="CfgSlaveSimulatorViewModel"/> instance belongs to.</param>
        public CfgSlaveSimulatorViewModel(SlaveViewModel slaveVm)
        {
            if (Logger.InternalError.AssertArgument(slaveVm != null, "CfgSlaveSimulatorViewModel: slaveVm is null"))
                return;
            _slaveVm = slaveVm;
			
			// OwnApp compares against the literal "Custom", so this list entry and that check must
			// stay in agreement.
			RunTypes = new ObservableCollection<string>
			{
				"None",
				"DS402",
				"Custom"
			};
            // "N.C." is also the value Update assigns when the slave has no parent.
            Ports = new ObservableCollection<string>
            {
                "B",
                "C",
                "D",
                "N.C."
            };
        }

        #endregion

        #region Properties

        public EcSlave Slave
        {
            get { return _slaveVm.Slave; }
        }

        /// <summary>
        /// Assigning the current value does nothing; otherwise the value is stored, persisted and
        /// announced, in that order.
        /// </summary>
        public bool IsSimulated
        {
            get { return Slave.SimulatorData.Settings.IsSimulated; }
            set
            {
                if (Slave.SimulatorData.Settings.IsSimulated == value)
                    return;
                Slave.SimulatorData.Settings.IsSimulated = value;
                Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
                OnPropertyChanged("IsSimulated");
            }
        }

        public bool PowerOff
        {
            get { return Slave.SimulatorData.Settings.PowerOff; }
            set
            {
                if (Slave.SimulatorData.Settings.PowerOff == value)
                    return;
                Slave.SimulatorData.Settings.PowerOff = value;
                Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
                OnPropertyChanged("PowerOff");
            }

        }

        public bool IgnoreDownloadError
        {
            get { return Slave.SimulatorData.Settings.IgnoreDownloadError; }
            set
            {
                if (Slave.SimulatorData.Settings.IgnoreDownloadError == value)
                    return;
                Slave.SimulatorData.Settings.IgnoreDownloadError = value;
                Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
                OnPropertyChanged("IgnoreDownloadError");
            }

        }

        /// <summary>
        /// Read-only and derived from the ENI slave's CoE feature, so it has no setter and is
        /// refreshed only by the blanket notification in Update.
        /// </summary>
        public bool IsCoeSupported
        {
            get { return Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoe); }
        }

        public bool CustomPreviousPort
        {
            get { return Slave.SimulatorData.Settings.CustomPreviousPort; }
            set
            {
                if (Slave.SimulatorData.Settings.CustomPreviousPort == value)
                    return;
                Slave.SimulatorData.Settings.CustomPreviousPort = value;
                Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
                OnPropertyChanged("CustomPreviousPort");
            }
        }

        public ObservableCollection<string> RunTypes { get; }

        /// <summary>
        /// Also notifies OwnApp, because that property is computed from the run type and has no
        /// backing field of its own.
        /// </summary>
        public string SelectedRunType
        {
            get { return Slave.SimulatorData.Settings.SelectedRunType; }
            set
            {
                if (Slave.SimulatorData.Settings.SelectedRunType != value)
                {
                    Slave.SimulatorData.Settings.SelectedRunType = value;
                    Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
                    OnPropertyChanged("SelectedRunType");
                    OnPropertyChanged("OwnApp");
                }
            }
        }

        public ObservableCollection<string> Ports { get; }

        public string SelectedPreviousPort
        {
            get { return Slave.SimulatorData.Settings.PreviousPort; }
            set
            {
                if (Slave.SimulatorData.Settings.PreviousPort != value)
                {
                    Slave.SimulatorData.Settings.PreviousPort = value;
                    Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
                    OnPropertyChanged("SelectedPreviousPort");
                }
            }
        }

        /// <summary>
        /// Update also assigns this property, so values derived from the topology are persisted to
        /// settings just like user edits.
        /// </summary>
        public uint PreviousAddr
        {
            get { return Slave.SimulatorData.Settings.PreviousAddr; }
            set
            {
                if (Slave.SimulatorData.Settings.PreviousAddr != value)
                {
                    Slave.SimulatorData.Settings.PreviousAddr = value;
                    Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
                    OnPropertyChanged("PreviousAddr");
                }
            }
        }

        public string ApplicationName
        {
            get { return Slave.SimulatorData.Settings.ApplicationName; }
            set
            {
                if (Slave.SimulatorData.Settings.ApplicationName != value)
                {
                    Slave.SimulatorData.Settings.ApplicationName = value;
                    Slave.SimulatorData.Write(Slave.SimulatorData.Settings, false);
                    OnPropertyChanged("ApplicationName");
                }
            }
        }

		public bool OwnApp
		{
			get
			{
                // True only for an exact, case-sensitive "Custom"; "None" and "DS402" both yield
                // false.
                if (SelectedRunType.Equals("Custom"))
					return true;
				return false;
			}
		}

		#endregion

        #region ViewModelBase overrides

        public override void OnActivation()
        {
            base.OnActivation();
            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                Update();
            }
        }

        public override void OnRefresh()
        {
            Update();
        }

        /// <summary>
        /// Same deferral rule as the register view: update now when active, otherwise mark pending.
        /// </summary>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            if (code == NotificationCode.EOnSimulatorTabChanged || code == NotificationCode.ESlaveStateChanged)
            {
                if (_slaveVm.MainDialogVm != null && _slaveVm.MainDialogVm.IsActiveView(this))
                {
                    Update();
                    return;
                }
                _isRefreshPending = true;
            }
        }

        #endregion

        #region ICommand Handler

        /// <summary>
        /// With a custom previous port, the user's port and address are kept untouched. Otherwise
        /// the parent's address and the parent port this slave is connected to are copied in
        /// through the persisting setters. A parent port other than B, C or D leaves the selected
        /// port unchanged. With no parent, the port becomes "N.C." and the address is left as it
        /// was.
        /// </summary>
        void Update()
        {
            if (Slave.SimulatorData.Settings.CustomPreviousPort == false)
            {
                var parentSlave = _slaveVm.Slave.GetParentSlave();
                if (parentSlave != null)
                {
                    PreviousAddr = parentSlave.Address;
                    var parentSlavePort = parentSlave.Device.Tree.GetConnectedSlavePort(parentSlave, _slaveVm.Slave);
                    switch (parentSlavePort.Name)
                    {
                        case EcSlave.SlavePort.PortName.EPortB:
                            SelectedPreviousPort = "B";
                            break;
                        case EcSlave.SlavePort.PortName.EPortC:
                            SelectedPreviousPort = "C";
                            break;
                        case EcSlave.SlavePort.PortName.EPortD:
                            SelectedPreviousPort = "D";
                            break;
                    }
                    // A root parent overrides the address just assigned, so the stored previous
                    // address is 0.
                    if (parentSlave.IsRootSlave)
                        PreviousAddr = 0;
                }
                else
                {
                    SelectedPreviousPort = "N.C.";
                }
            }
            OnPropertyChanged(string.Empty);
        }

        #endregion
    }
}
