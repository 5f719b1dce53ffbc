/*
 * Presents one gateway slave's address, name and catalog details for data binding, writing address
 * and name edits straight into the EcGatewaySlave it wraps. Catalog fields are read live from the
 * slave, but the name is cached in _deviceName and is only re-read from the slave by Update.
 * Update runs on the first activation, because the constructor marks a refresh as pending. After
 * that, master or XML slave change notifications either refresh it at once, when this view is
 * active, or leave a pending flag for the next activation. After OnDispose every getter falls back
 * to an empty or default value, and every setter does nothing.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;
using SeldaLor;
using EcEniEngine;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
	public class CfgGatewaySlaveGeneralViewModel : ViewModelBase
	{
		/// <summary>
		/// Fallback image that LoadGatewaySlaveImage returns when the catalog supplies no usable
		/// image; it is shared by all instances.
		/// </summary>
		protected static BitmapImage DefaultImg = ViewModelSettings.ConfigDeviceIcon;

		#region Properties

		public EcGatewaySlave GatewaySlave { get; private set; }
		public GatewayDeviceViewModel Gateway { get; private set; }
		/// <summary>
		/// Set by the constructor and by notifications that arrive while this view is inactive;
		/// OnActivation clears it and runs Update.
		/// </summary>
		private bool _isRefreshPending = false;
		/// <summary>
		/// The setter compares against this cache rather than against GatewaySlave.Name, so it has
		/// to be resynced in Update.
		/// </summary>
		private string _deviceName;

		/// <summary>
		/// The getter gives an empty string when there is no slave. The setter ignores text that is
		/// not a uint and ignores zero: "abc", "-1" and "0" leave the address unchanged, while "5"
		/// sets it to 5.
		/// </summary>
		public string PhysAddrAsStr
		{
			get { return (PhysAddrEnabled == false) ? "" : PhysAddr.ToString(); }
			set
			{
				uint value2;
				if (uint.TryParse(value, out value2))
				{
					if (value2 != 0) PhysAddr = value2;
				}
			}
		}
		public uint PhysAddr
		{
			// uint.MaxValue stands for "no address" when no slave is attached.
			get { return (PhysAddrEnabled == false) ? uint.MaxValue : GatewaySlave.Address; }
			set
			{
				if (GatewaySlave == null) return;
				if (GatewaySlave.Address == value) return;
				GatewaySlave.Address = value;
				OnPropertyChanged("PhysAddr");
			}
		}
		public bool PhysAddrEnabled
		{
			get
			{
				if (GatewaySlave == null) return false;
				return true;
			}
		}
		public bool ShowPhysAddr
		{
			get
			{
				if (GatewaySlave == null) return true;
				// Returns true when there is no slave, or when the gateway does not report the
				// ConfigurableSlaveAddress feature.
				return GatewaySlave.GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.ConfigurableSlaveAddress) == false;
			}
		}
		public string DeviceName
		{
			get
			{
				return (GatewaySlave == null) ? "" : _deviceName;
			}
			set
			{
				if (GatewaySlave == null) return;
				if (_deviceName != value)
				{
					_deviceName = value;
					GatewaySlave.Name = value;

					// set dependencies
					GatewaySlave.UpdateSlaveDependencies(false);
					OnPropertyChanged("DeviceName");
				}
			}
		}
		public bool DeviceNameIsReadOnly
		{
			get
			{
				if (GatewaySlave == null) return false;
				// The name becomes read-only exactly when the gateway reports
				// ConfigurableSlaveNameSelection.
				return GatewaySlave.GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.ConfigurableSlaveNameSelection);
			}
		}
		public string DeviceDescription
		{
			// This getter and the three below return an empty string whenever the slave or its
			// catalog device (or, for DeviceGroup, the group) is missing.
			get { return (GatewaySlave == null || GatewaySlave.CatalogDevice == null) ? "" : GatewaySlave.CatalogDevice.Description; }
		}
		public string DeviceType
		{
			get { return (GatewaySlave == null || GatewaySlave.CatalogDevice == null) ? "" : GatewaySlave.CatalogDevice.Name; }
		}
		public string DeviceGroup
		{
			get { return (GatewaySlave == null || GatewaySlave.CatalogDevice == null || GatewaySlave.CatalogDevice.Group == null) ? "" : GatewaySlave.CatalogDevice.Group.Name; }
		}
		public string DeviceIdent
		{
			get { return (GatewaySlave == null || GatewaySlave.CatalogDevice == null) ? "" : GatewaySlave.CatalogDevice.Id; }
		}
		
		#endregion

		#region CTor

		public CfgGatewaySlaveGeneralViewModel(GatewayDeviceViewModel gateway, EcGatewaySlave gatewaySlave)
		{
			Gateway = gateway;
			GatewaySlave = gatewaySlave;
			// gatewaySlave is dereferenced here, so passing null throws a NullReferenceException.
			_deviceName = gatewaySlave.Name;
			// Forces the first OnActivation to run Update.
			_isRefreshPending = true;
		}
		protected override void OnDispose()
		{
			// Clearing both references turns the setters into no-ops and makes the getters return
			// their empty defaults.
			Gateway = null;
			GatewaySlave = null;
			base.OnDispose();
		}
		#endregion

		#region ViewModelBase

		public override void OnActivation()
		{
			if (_isRefreshPending==false) return;
			_isRefreshPending = false;
			Update();
		}
		public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
		{
			// Ignores notifications after disposal (Gateway is null) and while no main dialog
			// exists.
			if (Gateway == null || Gateway.DeviceVm.MainDialogVm==null) return;
			if (code == NotificationCode.EMasterStateChanged || code==NotificationCode.EOnXmlSlaveChanged)
			{
				// Only the active view refreshes immediately; otherwise the refresh waits for the
				// next OnActivation.
				if (Gateway.DeviceVm.MainDialogVm.IsActiveView(this)) Update();
				else _isRefreshPending = true;
			}
		}

		/// <summary>
		/// Converts the catalog device's image bytes with EcUtility.ArrayToImage; falls back to
		/// DefaultImg when there is no catalog device or the conversion yields null.
		/// </summary>
		public static BitmapImage LoadGatewaySlaveImage(EcGatewaySlave gatewaySlave)
		{
			BitmapImage catalogueImage = (gatewaySlave.CatalogDevice != null) ? EcUtility.ArrayToImage(gatewaySlave.CatalogDevice.Image) : null;
			if (catalogueImage != null)
			{
				return catalogueImage;
			}
			return DefaultImg;
		}
		#endregion
		

		/// <summary>
		/// Re-reads the name from the slave and raises change events for the name and catalog
		/// fields; PhysAddr is not re-announced here.
		/// </summary>
		private void Update()
		{
			_deviceName = GatewaySlave.Name;
			OnPropertyChanged("DeviceName");
			OnPropertyChanged("DeviceDescription");
			OnPropertyChanged("DeviceType");
			OnPropertyChanged("DeviceGroup");
			OnPropertyChanged("DeviceIdent");
		}
	}
}
