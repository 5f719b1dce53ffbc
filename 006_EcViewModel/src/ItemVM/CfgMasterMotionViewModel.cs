using System.Windows.Input;
using SeldaLor;
using EcResources;
using EcViewModel.TreeVM;
using Logger = EcResources.Logger;


namespace EcViewModel.ItemVM
{
	/// <summary>
	/// Configuration settings for the master.
	/// </summary>
	public class CfgMasterMotionViewModel : ViewModelBase
	{
		#region Members

		/// <summary>
		/// Stores reference to the parent device view model.
		/// </summary>
		private readonly DeviceViewModel _deviceVm;

		/// <summary>
		/// Flag used to keep track if view needs to be refreshed on next activation.
		/// </summary>
		private bool _isRefreshPending;

		/// <summary>
		/// Stores reference to the export command
		/// </summary>
		private RelayCommand _exportCommand;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes the new instance of <see cref="CfgMasterMotionViewModel"/> class.
		/// </summary>
		/// <param name="deviceVm">Owner device view model.</param>
		public CfgMasterMotionViewModel(EcViewModel.TreeVM.DeviceViewModel deviceVm)
		{
			// When the assertion reports the argument as invalid the constructor returns early,
			// leaving _deviceVm null, so every property getter below would then throw on first
			// access.
			if (Logger.InternalError.AssertArgument(deviceVm != null, "CfgMasterMotionViewModel: deviceVm is null"))
				return;

			this._deviceVm = deviceVm;
		}

		#endregion

		#region CommandHandlers

		/// <summary>
		/// Get the command that will export the motion demo configuration.
		/// </summary>
		public ICommand ExportCommand
		{
			get
			{
				// No command is created once disposal has begun, so the getter can return null
				// during teardown and bindings must tolerate that.
				if ((this._exportCommand == null) && !this.IsDisposing)
				{
					// The command has no can-execute predicate, so export is always enabled
					// regardless of the current settings.
					this._exportCommand = new RelayCommand(delegate(object param)
					{
						this.ExportMotionDemoConfig();
					});
				}

				return this._exportCommand;
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns device object owning the settings.
		/// </summary>
		public SeldaLor.EcDevice Device
		{
			// All properties read and write straight through to the device's motion settings; this
			// view model keeps no copy of its own, so edits take effect on the device immediately.
			get { return this._deviceVm.Device; }
		}

		/// <summary>
		/// Get/Set EnableRas settings.
		/// </summary>
		public bool EnableRas
		{
			get { return this.Device.MotionData.Settings.EnableRas; }
			set
			{
				// The equality check suppresses change notifications when the binding writes back
				// an unchanged value, avoiding redundant refreshes.
				if (this.Device.MotionData.Settings.EnableRas == value)
					return;

				this.Device.MotionData.Settings.EnableRas = value;
				this.OnPropertyChanged("EnableRas");
			}
		}

		/// <summary>
		/// Get/Set port settings.
		/// </summary>
		public uint Port
		{
			get { return this.Device.MotionData.Settings.Port; }
			set
			{
				if (this.Device.MotionData.Settings.Port == value)
					return;

				this.Device.MotionData.Settings.Port = value;
				this.OnPropertyChanged("Port");
			}
		}

		/// <summary>
		/// Get/Set auxclock settings.
		/// </summary>
		public bool AuxClock
		{
			get { return this.Device.MotionData.Settings.AuxClock; }
			set
			{
				if (this.Device.MotionData.Settings.AuxClock == value)
					return;

				this.Device.MotionData.Settings.AuxClock = value;
				this.OnPropertyChanged("AuxClock");
			}
		}

		/// <summary>
		/// Get/Set CpuAffinity settings.
		/// </summary>
		public uint CpuAffinity
		{
			get { return this.Device.MotionData.Settings.CpuAffinity; }
			set
			{
				if (this.Device.MotionData.Settings.CpuAffinity == value)
					return;

				this.Device.MotionData.Settings.CpuAffinity = value;
				this.OnPropertyChanged("CpuAffinity");
			}
		}

		/// <summary>
		/// Get/Set LinkLayer settings.
		/// </summary>
		public string LinkLayer
		{
			get { return this.Device.MotionData.Settings.LinkLayerMotion; }
			set
			{
				// String comparison here is ordinal value equality, so only a real text change
				// raises LinkLayer; the raised name differs from the underlying LinkLayerMotion
				// field and must match the binding path.
				if (this.Device.MotionData.Settings.LinkLayerMotion == value)
					return;

				this.Device.MotionData.Settings.LinkLayerMotion = value;
				this.OnPropertyChanged("LinkLayer");
			}
		}

		/// <summary>
		/// Get/Set EniPath settings.
		/// </summary>
		public string EniPath
		{
			get { return this.Device.MotionData.Settings.EniPathMotion; }
			set
			{
				if (this.Device.MotionData.Settings.EniPathMotion == value)
					return;

				// The raised name is EniPath, not EniPathMotion, because views bind to this
				// wrapper property.
				this.Device.MotionData.Settings.EniPathMotion = value;
				this.OnPropertyChanged("EniPath");
			}
		}


		/// <summary>
		/// Get/Set PerfMeasurement settings.
		/// </summary>
		public bool PerfMeasurement
		{
			get { return this.Device.MotionData.Settings.PerfMeasurement; }
			set
			{
				if (this.Device.MotionData.Settings.PerfMeasurement == value)
					return;

				this.Device.MotionData.Settings.PerfMeasurement = value;
				this.OnPropertyChanged("PerfMeasurement");
			}
		}
		
		/// <summary>
		/// Get/Set AutoExport settings.
		/// </summary>
		public bool AutoExport
		{
			get { return this.Device.MotionData.Settings.AutoExport; }
			set
			{
				if (this.Device.MotionData.Settings.AutoExport == value)
					return;

				this.Device.MotionData.Settings.AutoExport = value;
				this.OnPropertyChanged("AutoExport");
			}
		}

		/// <summary>
		/// Get/Set verbosity level settings.
		/// </summary>
		public uint VerbosityLevel
		{
			get { return this.Device.MotionData.Settings.VerbosityLevel; }
			set
			{
				if (this.Device.MotionData.Settings.VerbosityLevel == value)
					return;

				this.Device.MotionData.Settings.VerbosityLevel = value;
				this.OnPropertyChanged("VerbosityLevel");
			}
		}
	
		#endregion

		#region Methods

		/// <summary>
		/// Handles dialog activation.
		/// </summary>
		public override void OnActivation()
		{
			base.OnActivation();

			// A CStoM notification received while this view was hidden is deferred to here, so the
			// view is refreshed once when it becomes visible rather than on every notification.
			if (this._isRefreshPending == true)
			{
				this._isRefreshPending = false;
				this.Update();
			}
		}

		/// <summary>
		/// Handles dialog refresh.
		/// </summary>
		public override void OnRefresh()
		{
			// Refresh always re-reads every property, unlike activation which only refreshes when
			// a change was flagged.
			this.Update();
		}

		/// <summary>
		/// Handles generic device notifications.
		/// </summary>
		/// <param name="code">Notification code.</param>
		/// <param name="data">Additional data.</param>
		/// <param name="msg">Notification message.</param>
		public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
		{
			// Only CStoM affects the motion settings; all other codes are ignored.
			if (code == NotificationCode.EOnMotionTabChanged)
			{
				// With no main dialog, or when another view is showing, the refresh is postponed
				// by setting the pending flag instead of updating now.
				if ((this._deviceVm.MainDialogVm != null) && this._deviceVm.MainDialogVm.IsActiveView(this))
				{
					this.Update();
				}
				else
				{
					this._isRefreshPending = true;
				}
			}
		}

		/// <summary>
		/// Updates the dialog state and contents.
		/// </summary>
		private void Update()
		{
			// An empty property name tells WPF bindings that every property changed, so all fields
			// are re-read from the device settings in one pass.
			this.OnPropertyChanged("");
		}

		/// <summary>
		/// Exports the motion demo configuration to the target.
		/// </summary>
		private void ExportMotionDemoConfig()
		{
			// Export is delegated to the device view model, which owns the target connection.
			this._deviceVm.ExportMotionDemoConfig();
		}

		#endregion
	}
}
