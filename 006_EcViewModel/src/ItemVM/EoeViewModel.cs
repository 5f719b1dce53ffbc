/*
 * Edits a slave's EoE settings object in place for data binding. Each setter acts only when the
 * value actually changes. It then raises change events for itself and for the computed properties
 * that depend on it, and calls SetDirty, which writes the whole settings object back through the
 * slave's EoeData. The subnet mask is derived from the first octet of the IP address until a mask
 * is known to be manual. Refresh is deferred until activation for notifications that arrive while
 * the view is inactive. DnsName validation through IDataErrorInfo checks the raw, unfiltered text.
 */
using System.ComponentModel;
using System.Linq;
using SeldaLor;
using EcEniEngine;

namespace EcViewModel.ItemVM
{
	public class EoeViewModel : ViewModelBase, IDataErrorInfo
	{
		/// <summary>
		/// PortMode maps these values onto IpAddressAssigned by integer comparison, so they must
		/// stay 0 (not assigned) and 1 (assigned).
		/// </summary>
		public enum EPortMode
		{
			ESwitchPort=0,
			EIpPort=1,
		}
		private readonly MainDialogViewModel _mainVm;
		private readonly EcSlave _slave;
		/// <summary>
		/// Taken from _slave.EoeData.Settings in the constructor; every setter mutates this object,
		/// and SetDirty writes it back.
		/// </summary>
		private readonly EcSlaveCfgEoe.EoeSettings _eoeInfo;
		private bool _isRefreshPending;
		/// <summary>
		/// Once true, the SubnetMask getter stops deriving a mask from the IP address. Set by the
		/// constructor when a mask already exists, or by the setter.
		/// </summary>
		private bool _manualSubnetMask;
		/// <summary>
		/// Keeps the text exactly as typed, so validation can report characters that DnsName
		/// filtered out.
		/// </summary>
		private string _dnsNameNoFilter;

		public string VirtualMacId
		{
			get
			{
				return EcEoEHelper.MacAddressToString(_eoeInfo.MacAddress);
			}
			set
			{
				// Bytes are copied into the existing MacAddress array, so the settings object
				// keeps the same array instance.
				var newValue = EcEoEHelper.MacAddressFromString(value);
				if (!_eoeInfo.MacAddress.SequenceEqual(newValue))
				{
					for (int i = 0; i < newValue.Length; i++)
					{
						_eoeInfo.MacAddress[i] = newValue[i];
					}
					OnPropertyChanged("VirtualMacId");
					SetDirty();
				}
			}
		}
		public bool AutoVirtualMacId
		{
			// Inverted mapping: an automatic MAC ID means the address is not user-defined.
			get { return !_eoeInfo.UserdefinedMacAddress; }
			set 
			{
				if ((!_eoeInfo.UserdefinedMacAddress) != value)
				{
					_eoeInfo.UserdefinedMacAddress = !value;
					OnPropertyChanged("AutoVirtualMacId");
					OnPropertyChanged("VirtualMacId");
					SetDirty();
				}
			}
		}
		public bool TimeStampRequested
		{
			get { return _eoeInfo.TimeStampSupported; }
			set
			{
				if (_eoeInfo.TimeStampSupported != value)
				{
					_eoeInfo.TimeStampSupported = value;
					OnPropertyChanged("TimeStampRequested");
					SetDirty();
				}
			}
		}
		public bool VirtualEthernetPort
		{
			get { return _eoeInfo.VirtualSwitchPortEnabled; }
			set 
			{
				if (_eoeInfo.VirtualSwitchPortEnabled != value)
				{
					_eoeInfo.VirtualSwitchPortEnabled = value;
					OnPropertyChanged("VirtualEthernetPort");
					// Both computed properties below read VirtualEthernetPort, so their bindings
					// must be told it changed.
					OnPropertyChanged("OverwriteIpSettingsEnabled");
					OnPropertyChanged("CboOverwriteIpSettingsEnabled");
					SetDirty();
				}
			}

		}
		public string DnsName
		{
			get { return _eoeInfo.DnsName; }
			set 
			{ 
				if(value==null) return;
				// The raw text is stored first so that validation can see it. The filter keeps
				// only printable ASCII from '!' to '~', so "my host" is saved as "myhost".
				DnsNameNoFilter = value;
				var filteredValue = new string(value.Where(c => (c >= '!') && (c <= '~')).ToArray());
				if (_eoeInfo.DnsName != filteredValue)
				{
					_eoeInfo.DnsName = filteredValue;
					OnPropertyChanged("DnsName");
					SetDirty();
				}
			}
		}
		public string DnsNameNoFilter
		{
			get { return _dnsNameNoFilter; }
			set 
			{
				if(value==null) return;
				if (_dnsNameNoFilter != value)
				{
					_dnsNameNoFilter = value;
					OnPropertyChanged("DnsNameNoFilter");
				}
			}
		}
		public EPortMode PortMode
		{
			get 
			{
				if (!_eoeInfo.IpAddressAssigned) return EPortMode.ESwitchPort;
				else return EPortMode.EIpPort;
			}
			set
			{
				// Example: IpAddressAssigned true (1) with value EIpPort (1) means no change;
				// EIpPort while it is false (0) flips the flag.
				if ((_eoeInfo.IpAddressAssigned?1:0) != ((int)value))
				{
					_eoeInfo.IpAddressAssigned =!_eoeInfo.IpAddressAssigned;
					OnPropertyChanged("PortMode");
					OnPropertyChanged("CboOverwriteIpSettingsEnabled");
					SetDirty();
				}
			}
		}
		public bool CboOverwriteIpSettingsEnabled
		{
			get
			{
				return VirtualEthernetPort && _eoeInfo.IpAddressAssigned;
			}
		}
		public bool OverwriteIpSettings
		{
			get { return _eoeInfo.EoESetIpRequest; }
	
			set
			{
				if (_eoeInfo.EoESetIpRequest != value)
				{
					_eoeInfo.EoESetIpRequest = value;
					OnPropertyChanged("OverwriteIpSettings");
					OnPropertyChanged("OverwriteIpSettingsEnabled");
					SetDirty();
				}
			}
		}
		public bool OverwriteIpSettingsEnabled
		{
			get
			{
				if (!VirtualEthernetPort) return false;
				return OverwriteIpSettings;
			}
		}
		public string IpAddress
		{

			get { return _eoeInfo.IpAddress; }
			set
			{
				if (_eoeInfo.IpAddress != value)
				{
					_eoeInfo.IpAddress = value;
					OnPropertyChanged("IpAddress");
					// SubnetMask is raised as well, because its getter may derive a new mask from
					// the changed address.
					OnPropertyChanged("SubnetMask");
					SetDirty();
				}
			}
		}
		public string SubnetMask
		{
			get
			{
				if (!_manualSubnetMask)
				{
					string[] ipNumbers = IpAddress.Split('.');
					if (ipNumbers[0] != "")
					{
						uint firstNumber = System.Convert.ToUInt32(ipNumbers[0]);
						if (firstNumber > 0 && firstNumber <= 127)
						{
							_eoeInfo.SubnetMask = "255.0.0.0";
						}
						else if (firstNumber >= 128 && firstNumber <= 191)
						{
							_eoeInfo.SubnetMask = "255.255.0.0";
						}
						else if (firstNumber >= 191 && firstNumber <= 223)
						{
							_eoeInfo.SubnetMask = "255.255.255.0";
						}
					}
				}
				return _eoeInfo.SubnetMask;
			}
			set
			{
				if (_eoeInfo.SubnetMask != value)
				{
					_eoeInfo.SubnetMask = value;
					// After a manual edit, the mask is never derived again for the lifetime of
					// this view model.
					_manualSubnetMask = true;
					OnPropertyChanged("SubnetMask");
					SetDirty();
				}
			}
		}
		public string DefaultGateway
		{
			get
			{
				return _eoeInfo.DefaultGateway;
			}
			set
			{
				if (_eoeInfo.DefaultGateway != value)
				{
					_eoeInfo.DefaultGateway = value;
					OnPropertyChanged("DefaultGateway");
					SetDirty();
				}
			}
		}
		public string DnsServer
		{
			get
			{
				return _eoeInfo.DnsServerIpAddress;
			}
			set
			{
				if (_eoeInfo.DnsServerIpAddress != value)
				{
					_eoeInfo.DnsServerIpAddress = value;
					OnPropertyChanged("DnsServer");
					SetDirty();
				}
			}
		}
		
		public EoeViewModel(MainDialogViewModel mainVm, EcSlave slave)
		{
			_mainVm = mainVm;
			_slave = slave;
			_eoeInfo = _slave.EoeData.Settings;
			_isRefreshPending = true;
			// An existing mask counts as manual, so it is not replaced by the derived one.
			if (!string.IsNullOrEmpty(_eoeInfo.SubnetMask))
			{
				_manualSubnetMask = true;
			}
		}
		
		public override void OnActivation()
		{
			OnActivationInternal();
		}
		public override void OnRefresh()

		{
			// Forces a pending refresh, so Update runs even when nothing was marked.
			_isRefreshPending = true;
			OnActivationInternal();
		}
		private void OnActivationInternal()
		{
			if (_isRefreshPending)
			{
				_isRefreshPending = false;
				Update();
			}
		}
		public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
		{
			if (code == NotificationCode.EMasterStateChanged || code == NotificationCode.ESlaveStateChanged)
			{
				// With no main view model, the refresh is always deferred.
				if (_mainVm != null && _mainVm.IsActiveView(this)) Update();
				else _isRefreshPending = true;
			}
		}
		/// <summary>
		/// Raising PropertyChanged with an empty name is the WPF convention for "all properties
		/// changed", so every binding re-reads.
		/// </summary>
		private void Update()
		{
			// refresh all fields
			OnPropertyChanged("");
		}
		/// <summary>
		/// The whole settings object is written back on every single change.
		/// </summary>
		private void SetDirty()
		{
			if (_slave != null)
			{
				_slave.EoeData.Write(_eoeInfo, false);
			}
		}
		#region IDataErrorInfo, ValidatesOnExceptions

		/// <summary>
		/// Returns null, so no object-level error is reported.
		/// </summary>
		public string Error
		{
			get
			{
				return null;
			}
		}
		/// <summary>
		/// Only DnsName is validated, and only while OverwriteIpSettingsEnabled is true. Any raw
		/// character outside '!'..'~', such as the space in "my host", returns the localized
		/// message.
		/// </summary>
		public string this[string propertyName]
		{
			get
			{
				// Check for errors in string argument
				if(propertyName.Equals("DnsName") && DnsNameNoFilter!=null && OverwriteIpSettingsEnabled)
				{
					if (DnsNameNoFilter.Any(c => ((c < '!') || (c > '~'))))
					{
						return LangMan[2626].Text;
					}
				}
				return null;
			}
		}

		#endregion
	}
}
