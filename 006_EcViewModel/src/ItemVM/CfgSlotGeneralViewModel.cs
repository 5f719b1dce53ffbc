using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
	/// <summary>
	/// The view model of the MDP gateway slot "General" dialog.
	/// </summary>
	public class CfgSlotGeneralViewModel : ViewModelBase
	{
		#region ViewModel interface

		/// <summary>
		/// The MDP gateway slot.
		/// </summary>
		/// <value>The reference to the gateway slot.</value>
		public EcGatewayMdp.Slot SlotVm { get; private set; }

		/// <summary>
		/// The parent view model of MDP master or MDP slave type.
		/// </summary>
		/// <value>The parent view model.</value>
		public MdpSlaveViewModel ParentVm { get; private set; }

		/// <summary>
		/// The MDP master's vendor Id.
		/// </summary>
		/// <value>The vendor Id as string.</value>
		public string SlaveVendor
		{
			get
			{
				if (ParentVm != null)
				{
					var vd = ParentVm.ViewModels["General"] as CfgSlaveGeneralViewModel;
					return vd == null ? "" : vd.SlaveVendor;
				}
				return "";
			}
		}

		/// <summary>
		/// The MDP master's product code.
		/// </summary>
		/// <value>The product code as string.</value>
		public string SlaveEsi
		{
			get
			{
				if (ParentVm != null)
				{
					var vd = ParentVm.ViewModels["General"] as CfgSlaveGeneralViewModel;
					return vd == null ? "" : vd.SlaveEsi;
				}
				return "";
			}
		}

		/// <summary>
		/// The MDP gateway slot's name.
		/// </summary>
		/// <value>The slot name.</value>
		public string SlotName
		{
			get
			{
				if (SlotVm == null)
					return "";

				// The name has the form "prefix: name". The two characters after the colon, the
				// colon and a space, are skipped, so "Slot 1: AI4" gives "AI4". A name with no
				// colon is returned unchanged.
				var tokens = ((EcEniEngine.EcEniGatewayDevice.GatewaySlot)SlotVm).Name;
				var pos = tokens.IndexOf(':');
				return pos == -1 ? tokens : tokens.Substring(pos + 2);
			}
		}

		/// <summary>
		/// The MDP gateway slot's number.
		/// </summary>
		/// <value>The slot number is a string 000..007.</value>
		public string SlotNr
		{
			// Pads the slot number to three digits, so 3 becomes "003".
			get { return SlotVm == null ? "" : string.Format("{0:000}", SlotVm.Nr); }
		}

		/// <summary>
		/// The MDP gateway's user defined module name.
		/// </summary>
		/// <value>The module name.</value>
		public string CustomModuleName
		{
			get
			{
				// The name is read from the gateway on each get, not from the cached field, and is
				// empty when no module is assigned.
				return SlotVm == null || !SlotVm.IsModuleAssigned ? "" : Gateway.GetCustomModuleNameOfSlot(SlotVm);
			}
			set
			{
				if (SlotVm == null)
					return;

				// Empty or null input is ignored, so the user cannot clear the name. The
				// comparison uses the cached value, which is loaded in the constructor, reloaded
				// in Update and changed here.
				if (_customModuleName != value && !string.IsNullOrEmpty(value))
				{
					_customModuleName = value;
					// Writes through to the gateway before raising the change notification, so
					// bindings re-read the stored value.
					Gateway.SetCustomModuleName(SlotVm, value, false);
					OnPropertyChanged("CustomModuleName");
				}

			}
		}

		/// <summary>
		/// The MDP gateway's user defined module name is enabled or not.
		/// </summary>
		/// <value>The enable flag.</value>
		public bool IsCustomModuleNameEnabled
		{
			// Editing is allowed only for a slot with an assigned module, which matches when the
			// getter returns a non-empty name.
			get { return SlotVm == null || !SlotVm.IsModuleAssigned ? false : true; }
		}

		/// <summary>
		/// The MDP gateway's module name.
		/// </summary>
		/// <value>The module name.</value>
		public string ModuleName
		{
			get
			{
				return SlotVm == null || SlotVm.ModuleEntry == null ? "" : SlotVm.ModuleEntry.ModuleName;
			}
		}

		/// <summary>
		/// The MDP gateway's module type.
		/// </summary>
		/// <value>The module type.</value>
		public string ModuleType
		{
			get
			{
				return SlotVm == null || SlotVm.ModuleEntry == null ? "" : SlotVm.ModuleEntry.ModuleType;
			}
		}

		/// <summary>
		/// The MDP gateway's module class.
		/// </summary>
		/// <value>The module class.</value>
		public string ModuleClass
		{
			get
			{
				return SlotVm == null || SlotVm.ModuleEntry == null ? "" : SlotVm.ModuleEntry.ModuleClass;
			}
		}

		/// <summary>
		/// The MDP gateway's module Id.
		/// </summary>
		/// <value>The module Id as string.</value>
		public string ModuleIdent
		{
			get
			{
                // Shows the ident in hex and in decimal, for example "0x00001234 (4660)".
                return SlotVm == null || SlotVm.ModuleEntry == null ? "" : string.Format("0x{0:X8} ({0})", SlotVm.ModuleEntry.ModuleIdent);
			}
		}

		#endregion

		/// <summary>
		/// The user defined module name.
		/// </summary>
		private string _customModuleName;

		/// <summary>
		/// A back reference to this gateways Gateway.
		/// </summary>
		/// <value>The reference to the gateway.</value>
		private EcGatewayMdp Gateway
		{
			get
			{
				// Looks up the MDP gateway of the parent device on each access. It throws once
				// OnDispose has cleared ParentVm.
				return ParentVm.Slave.Gateways.GetByType(EcEniEngine.EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
			}
		}

		/// <summary>
		/// Constructs an MDP gateway slot view model.
		/// </summary>
		/// <param name="parentVm">The parent view model of MDP master or MDP slave type.</param>
		/// <param name="slotVm">The slot instance.</param>
		public CfgSlotGeneralViewModel(MdpSlaveViewModel parentVm, EcGatewayMdp.Slot slotVm)
		{
			ParentVm = parentVm;
			SlotVm = slotVm;
			// Caches the current name so the setter can detect changes. This requires a non-null
			// parentVm.
			_customModuleName = Gateway.GetCustomModuleNameOfSlot(SlotVm);
			// The first activation always refreshes the view.
			_isRefreshPending = true;
		}

        /// <summary>
        /// Disposes the MDP gateway slot general view model.
        /// </summary>
        protected override void OnDispose()
        {
            // Dropping the references makes every getter that checks for null return empty values
            // after disposal.
            ParentVm = null;
            SlotVm = null;
            base.OnDispose();
        }

		/// <summary>
		/// The method is called when the view became active.
		/// </summary>
		public override void OnActivation()
		{
			// The flag is cleared before Update so that a notification raised during the update
			// can set it again.
			if (_isRefreshPending)
			{
				_isRefreshPending = false;
				Update();
			}
		}

		/// <summary>
		/// The method is called on notifications.
		/// </summary>
		/// <param name="code">The notification code.</param>
		/// <param name="data">Notification specific data.</param>
		/// <param name="msg">Notification message.</param>
		public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
		{
			// After disposal, or with no main dialog, notifications are ignored.
			if (ParentVm == null || ParentVm.DeviceVm.MainDialogVm == null)
				return;

			if (code == NotificationCode.EOnMdpTabChanged || code == NotificationCode.EOnMdpTabChanged)
			{
				// An inactive view defers the refresh to its next activation instead of updating
				// now.
				if (ParentVm.DeviceVm.MainDialogVm.IsActiveView(this))
					Update();
				else
					_isRefreshPending = true;
			}
		}

		/// <summary>
		/// Updates the view.
		/// </summary>
		private void Update()
		{
			// Reloads the cached custom name and re-raises all module fields and the custom name.
			_customModuleName = Gateway.GetCustomModuleNameOfSlot(SlotVm);
			OnPropertyChanged("ModuleName");
			OnPropertyChanged("ModuleType");
			OnPropertyChanged("ModuleClass");
			OnPropertyChanged("ModuleIdent");
			OnPropertyChanged("CustomModuleName");
			OnPropertyChanged("IsCustomModuleNameEnabled");
		}

		/// <summary>
		/// Data needs to be updated.
		/// </summary>
		private bool _isRefreshPending;
	}
}
