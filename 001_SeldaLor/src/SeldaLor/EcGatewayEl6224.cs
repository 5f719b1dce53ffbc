/*
 * Keeps an EL6224 gateway's editable model and its ENI counterpart in step. OnUpdateDependency
 * runs its work once per instance: it adds one child slave for each ENI tree entry backed by an
 * ENI EL6224 slave, keyed by that entry's type data, and seeds Settings from the ENI PDOs and init
 * commands. OnRebuildProcessImage and ConfigureEsiSlave push Settings and each child's identity
 * fields to an ENI gateway, matching tree entries by type data, and fill _processImageDevices,
 * which the PDO lookup methods read. WriteOdEntries copies the other way, from ENI slaves onto the
 * children. Serialize and Deserialize round-trip Settings, children and tree through
 * El6224ConfigDevice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EcEniEngine;
using EcResources;
using Logger = EcResources.Logger;

namespace SeldaLor
{
	public class EcGatewayEl6224 : EcGateway
	{
		#region Helper Classes

		/// <summary>
		/// Snapshot produced by Serialize and read back by Deserialize; Slaves holds only children
		/// whose own Serialize returned an El6224ConfigSlave.
		/// </summary>
		public class El6224ConfigDevice
		{
			#region Props

			public El6224Settings Settings { get; set; }
			public List<EcGatewayEl6224Slave.El6224ConfigSlave> Slaves { get; set; }
			public List<EcTree.ConfigEntry> Tree { get; set; }

			#endregion
		}

		public class El6224Settings
		{
			/// <summary>
			/// Starts every list empty so the Select projections in OnRebuildProcessImage and
			/// ConfigureEsiSlave have a list to read even before any data is loaded.
			/// </summary>
			public El6224Settings()
			{
				Pdos = new List<EcSlaveCfgPdo.Pdo>();
				PdoEntryNames = new List<EcConfiguration.KeyValue<string, string>>();
				InitCmds = new List<EcSlaveCfgCoe.InitCmd>();
			}

			#region Props

			public bool Activated { get; set; }
			public List<EcSlaveCfgPdo.Pdo> Pdos { get; set; }
			public List<EcConfiguration.KeyValue<string, string>> PdoEntryNames { get; set; }
			public List<EcSlaveCfgCoe.InitCmd> InitCmds { get; set; }

			#endregion
		}

		#endregion

		#region Fields, Props

		/// <summary>
		/// Set on the first OnUpdateDependency call and never reset, so children are built from the
		/// ENI tree only once and later calls just run the base method.
		/// </summary>
		private bool _addNew;
		/// <summary>
		/// Maps each child to the ENI slave whose tree entry has the same type data. Until a
		/// rebuild fills it, GetProcessImageDevice returns null for children and
		/// GetProcessImagePdosOfSlave returns an empty list.
		/// </summary>
		private readonly Dictionary<EcGatewaySlave, EcEniGatewaySlave> _processImageDevices = new Dictionary<EcGatewaySlave, EcEniGatewaySlave>();

		public El6224Settings Settings { get; set; }

		#endregion

		#region Constructor, Destructor

		internal EcGatewayEl6224(EcSlave slave)
		: base(slave)
		{
			Settings = new El6224Settings();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Checks run in order, a non-null argument, engine support for EL6224, then the slave's
		/// own gateway list, and the first failing one returns false; when AssertArgument returns
		/// true, false comes back before slave is dereferenced.
		/// </summary>
		public static bool IsSupportedGateway(EcEniSlave slave)
		{
			if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.aGc()))
				return false;

			if (!EcEniEngineDefaults.IsSupported(EcEniGateway.EGatewayType.EL6224))
				return false;

			if (!slave.Gateways.IsSupported(EcEniGateway.EGatewayType.EL6224))
				return false;

			return true;
		}

		/// <summary>
		/// True only when a device is attached and its master group property under the resource key
		/// reads true; it selects the custom-variable naming mode in WritePdos and is passed to the
		/// ENI settings.
		/// </summary>
		private bool MappingChangeCompleteToVariable()
		{
			return Slave.Device != null &&
			       Slave.Device.Emi.MasterGrp[AppStrings.ResourceStrings.GB()].GetAsBoolean(EcEmiProperty.EObject.EValue);
		}

		public override string ToString()
		{
			return Name;
		}

		public override string ToTreeName()
		{
			return AppStrings.ResourceStrings.pZ();
		}

		public override Object Serialize()
		{
			// Settings is stored by reference, not copied; children whose Serialize result is not
			// an El6224ConfigSlave are dropped.
			var result = new El6224ConfigDevice
				{
					Settings = Settings,
					Slaves = Children
						.Select(c => c.Serialize() as EcGatewayEl6224Slave.El6224ConfigSlave)
						.Where(c => c != null)
						.ToList(),
					Tree = Tree.Serialize() as List<EcTree.ConfigEntry>
				};
			return result;
		}

		public override void Deserialize(Object data)
		{
			var devData = data as El6224ConfigDevice;
			// Anything other than an El6224ConfigDevice, including null, leaves the current state
			// untouched.
			if (devData == null)
				return;

			Settings = devData.Settings;

			// Existing children are discarded first so the list holds exactly the serialized
			// slaves, and SyncUniqueIdCounter runs only after all of them are added.
			Children.Clear();
			foreach (var slave in devData.Slaves)
			{
				var s = new EcGatewayEl6224Slave(this);
				s.Deserialize(slave);
				Children.Add(s);
			}
			SyncUniqueIdCounter();

			// The tree is rebuilt from a fresh EcTree given this gateway followed by its children
			// as the devices its entries can refer to.
			var l = new List<EcTreeDevice> { this };
			l.AddRange(Children);
			Tree = new EcTree();
			Tree.Deserialize(devData.Tree, l);
			ProcessImage.MarkDirty();
		}

		#region Gateway

		public override bool GatewayIsActivated()
		{
			return Settings.Activated;
		}

		#endregion

		#region EcGateway

		public override void OnUpdateDependency()
		{
			base.OnUpdateDependency();

			if (!_addNew)
			{
				_addNew = true;

				// Only entries backed by ENI EL6224 slaves become children, each named and
				// registered with that entry's type data.
				foreach (var e in EniGateway.Tree.SortedEntries)
				{
					if (!(e.Src is EcEniGatewayEl6224Slave))
						continue;

					var typeData = e.TypeDataAsUint;
					// In the default unchecked context a type data of 0x80000000 becomes
					// -2147483648 here and is cast back to 0x80000000 when registered in the tree.
					AdjustChildrenByProcessImage((Int32)typeData);
				}

				// Assumes EniGateway is an EcEniGatewayEl6224, since the direct cast throws
				// otherwise.
				Settings.Pdos = ((EcEniGatewayEl6224)EniGateway).Settings.Pdos.Select(EcSlaveCfgPdo.ConvertPdo).ToList();
				Settings.InitCmds = ((EcEniGatewayEl6224)EniGateway).Settings.InitCmds.Select(EcSlaveCfgCoe.CreateEniInitCmd).ToList();
			}
		}

		public override void OnRebuildProcessImage(Boolean force)
		{
			var gateway = EniGateway as EcEniGatewayEl6224;

			if (gateway == null) return;

			// Settings are written into the ENI gateway before UpdateSettings applies them; PDOs
			// are converted with the second argument true.
			gateway.Settings.Activated = Settings.Activated;
			gateway.Settings.Pdos = Settings.Pdos
			                          .Select(p => EcSlaveCfgPdo.ConvertPdo(p, true))
			                          .ToList();
			gateway.Settings.ChangeCompleteVariableName = MappingChangeCompleteToVariable();
			gateway.Settings.PdoEntryNames = EcConfiguration.ConvertKeyValueList(Settings.PdoEntryNames);
			gateway.Settings.InitCmds = Settings.InitCmds.Select(EcSlaveCfgCoe.CreateEniInitCmd).ToList();
			gateway.UpdateSettings(); // apply settings

			// Each child takes the first ENI tree entry with equal type data; on a match the
			// child's identity and content are copied, catalog data is reloaded, and the pair is
			// recorded.
			_processImageDevices.Clear();
			foreach (var entry in Tree.SortedEntries)
			{
				var ecSlave = entry.Src as EcGatewayEl6224Slave;
                if (ecSlave != null)
                {
                    var typeData = entry.TypeDataAsUint;
                    var res = gateway.Tree.Entries.FirstOrDefault(e => e.TypeDataAsUint == typeData);
                    if (res != null)
                    {
                        var eniSlave = res.Src as EcEniGatewayEl6224Slave;
                        if (eniSlave != null)
                        {
                            eniSlave.Content = ecSlave.Content;
                            eniSlave.DeviceId = ecSlave.DeviceId;
                            eniSlave.VendorId = ecSlave.VendorId;
                            eniSlave.DeviceName = ecSlave.DeviceName;
                            eniSlave.Filename = ecSlave.Filename;
                            eniSlave.LoadCatalogData();
                            _processImageDevices.Add(ecSlave, eniSlave);
                        }
                    }
                }
			}
			Slave.EniSlave.Device.VerifyUpdateDependencies(false);
		}

		/// <summary>
		/// Returns null for anything that is not an EL6224 child, but an empty list for a child
		/// with no recorded process image device, for example before OnRebuildProcessImage has run.
		/// </summary>
		public override List<EcSlaveCfgPdo.Pdo> GetPdosOfSlotModuleEntry(EcTreeDevice device)
		{
			var gwSlotModule = device as EcGatewayEl6224Slave;
			if (gwSlotModule == null)
				return null;

			// return all PDOs of the process image device
			var processImagePdevice = GetProcessImageDevice(gwSlotModule) as EcEniGatewaySlave;
			if (processImagePdevice != null)
				return processImagePdevice.ProcessImagePdos.Select(p => EcSlaveCfgPdo.ConvertPdo(p)).ToList();
			return new List<EcSlaveCfgPdo.Pdo>();
		}

		/// <summary>
		/// The gateway itself maps to EniGateway, a recorded child to its ENI slave, anything else
		/// to null.
		/// </summary>
		public override EcEniGatewayDevice GetProcessImageDevice(EcGatewayDevice gatewayDevice)
		{
			if (gatewayDevice is EcGateway)
				return EniGateway;
			if (gatewayDevice is EcGatewaySlave && _processImageDevices.ContainsKey(gatewayDevice as EcGatewaySlave))
				return _processImageDevices[gatewayDevice as EcGatewaySlave];
			return null;
		}

		/// <summary>
		/// Returns a new list each call, so callers can change it without altering the ENI slave's
		/// PDO collection.
		/// </summary>
		public override List<EcEniSlavePdo.Pdo> GetProcessImagePdosOfSlave(EcGatewaySlave gatewaySlave)
		{
			var processImagePdos = new List<EcEniSlavePdo.Pdo>();
			if (_processImageDevices.ContainsKey(gatewaySlave))
				processImagePdos.AddRange(_processImageDevices[gatewaySlave].ProcessImagePdos);
			return processImagePdos;
		}

        protected override void OnObjectChanged(EcGateway.EObjectType type, object[] data)
        {
            // Only EWritePdos is handled, and data[0] must be a List of Pdo for the cast to
            // succeed.
            if (type == EcGateway.EObjectType.EWritePdos)
            {
                WritePdos((List<EcSlaveCfgPdo.Pdo>)data[0]);
            }
        }

        /// <summary>
        /// Same copy as OnRebuildProcessImage but aimed at the given slave's EL6224 gateway; the
        /// map is cleared and refilled only when that gateway is this device's own EniGateway, so
        /// configuring another slave leaves it intact.
        /// </summary>
        public override void ConfigureEsiSlave(EcEniSlave slave, Boolean skipUpdateDependencies = false)
		{
			var gateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.EL6224) as EcEniGatewayEl6224;

			if (gateway == null) return;

			gateway.Settings.Activated = Settings.Activated;
			gateway.Settings.Pdos = Settings.Pdos
			                          .Select(p => EcSlaveCfgPdo.ConvertPdo(p, true))
			                          .ToList();
			gateway.Settings.ChangeCompleteVariableName = MappingChangeCompleteToVariable();
			gateway.Settings.PdoEntryNames = EcConfiguration.ConvertKeyValueList(Settings.PdoEntryNames);
			gateway.Settings.InitCmds = Settings.InitCmds.Select(EcSlaveCfgCoe.CreateEniInitCmd).ToList();
			gateway.UpdateSettings(); // apply settings

			if (ReferenceEquals(gateway, EniGateway))
				_processImageDevices.Clear();
			foreach (var entry in Tree.SortedEntries)
			{
				var ecSlave = entry.Src as EcGatewayEl6224Slave;
                if (ecSlave != null)
                {
                    var typeData = entry.TypeDataAsUint;
                    var res = gateway.Tree.Entries.FirstOrDefault(e => e.TypeDataAsUint == typeData);
                    if (res != null)
                    {
                        var eniSlave = res.Src as EcEniGatewayEl6224Slave;
                        if (eniSlave != null)
                        {
                            eniSlave.Content = ecSlave.Content;
                            eniSlave.DeviceId = ecSlave.DeviceId;
                            eniSlave.VendorId = ecSlave.VendorId;
                            eniSlave.DeviceName = ecSlave.DeviceName;
                            eniSlave.Filename = ecSlave.Filename;
                            eniSlave.LoadCatalogData();
                            if (ReferenceEquals(gateway, EniGateway))
                                _processImageDevices.Add(ecSlave, eniSlave);
                        }
                    }
                }
			}
			slave.Device.VerifyUpdateDependencies(false);
		}


		public override List<EcEniGatewayDevice.OdEntry> ReadOdEntries()
		{
			return EniGateway.ReadOdEntries();
		}


		/// <summary>
		/// The ENI gateway is written first and any failure returns false before local state
		/// changes; Activated is then read back into Settings.
		/// </summary>
		public override bool WriteOdEntries(List<EcEniGatewayDevice.OdEntry> entries, Boolean skipUpdateDependencies = false)
		{
			var gateway = EniGateway as EcEniGatewayEl6224;
			if (gateway == null)
				return false;

			if (!gateway.WriteOdEntries(entries, false))
				return false;

			Settings.Activated = gateway.Settings.Activated;

			// With this feature identity data flows the opposite way to OnRebuildProcessImage,
			// from ENI slaves onto matching children, and each child is marked dirty alone rather
			// than the whole image.
			if (GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.AccelerateProcessImageUpdates))
			{
				foreach (var entry in gateway.Tree.SortedEntries)
				{
					var ecSlave = entry.Src as EcEniGatewayEl6224Slave;
                    if (ecSlave != null)
                    {
                        var typeData = entry.TypeDataAsUint;
                        var res = Tree.Entries.FirstOrDefault(e => e.TypeDataAsUint == typeData);
                        if (res != null)
                        {
                            var eniSlave = res.Src as EcGatewayEl6224Slave;
                            if (eniSlave != null)
                            {
                                eniSlave.Content = ecSlave.Content;
                                eniSlave.DeviceId = ecSlave.DeviceId;
                                eniSlave.VendorId = ecSlave.VendorId;
                                eniSlave.DeviceName = ecSlave.DeviceName;
                                eniSlave.Filename = ecSlave.Filename;
                                eniSlave.LoadCatalogData();
                                ProcessImage.MarkSlaveDirty(eniSlave);
                            }
                        }
                    }
				}
			}

			return UpdateGatewayDependencies(skipUpdateDependencies);
		}

		public override EcEniGatewayDevice.OdAction[] GetOdActions()
		{
			return EniGateway.GetOdActions();
		}

		#endregion

		/// <summary>
		/// Registers the child in the tree under typeId reinterpreted as uint, after marking it
		/// dirty so the process image picks it up.
		/// </summary>
		private void AdjustChildrenByProcessImage(Int32 typeId)
		{
			var s = new EcGatewayEl6224Slave(this)
				        {
					        Name = String.Format(AppStrings.ResourceStrings.yN(), typeId)
				        };
			s.LoadCatalogData();
			Children.Add(s);
			ProcessImage.MarkSlaveDirty(s);
			Tree.Add(this, s, (uint)typeId);
		}

		public bool UpdateSettings(bool skipUpdateDependencies = false)
		{
			ProcessImage.MarkDirty();

			return UpdateGatewayDependencies(skipUpdateDependencies);
		}

		/// <summary>
		/// When not activated the list simply replaces Settings.Pdos; otherwise only renamed
		/// entries found in the slave's PDO data are recorded in PdoEntryNames, keyed by PDO index,
		/// entry index and subindex.
		/// </summary>
		internal void WritePdos(List<EcSlaveCfgPdo.Pdo> pdos)
		{
			if (!Settings.Activated)
			{
				Settings.Pdos = pdos;
				ProcessImage.MarkDirty();
				return;
			}

			foreach(var pdo in pdos)
			{
				var eldPdo = Slave.EniSlave.PdosData.Pdos.FirstOrDefault(p => p.Index == pdo.Index);
				if (eldPdo == null)
					continue;

				foreach (var pdoEntry in pdo.PdoEntries)
				{
					// Entries with index 0, a null or zero subindex, or no name are skipped.
					if (pdoEntry.Index == 0 || (pdoEntry.Subindex ?? 0) == 0 || String.IsNullOrEmpty(pdoEntry.Name))
						continue; // not a child

					var eldPdoEntry = eldPdo.PdoEntries.FirstOrDefault(p =>
						p.Index == pdoEntry.Index && p.Subindex == pdoEntry.Subindex);
					if (eldPdoEntry == null)
						continue;

					var eldName = pdoEntry.Name;
					var codeName = eldPdoEntry.Name;

					// In this mode custom variable names are compared, both falling back to the
					// same resource string, so two missing names compare equal and the entry is
					// skipped.
					if (MappingChangeCompleteToVariable())
					{
						eldName = pdoEntry.CustomProcessVariableName ?? AppStrings.ResourceStrings.N();
						codeName = eldPdoEntry.CustomProcessVariableName ?? AppStrings.ResourceStrings.N();
					}

					if (codeName.Equals(eldName))
						continue; // already known to gateway

					// Outside that mode an entry with a root variable name is stored only when
					// that name equals the new name.
					if (!MappingChangeCompleteToVariable() && !String.IsNullOrEmpty(pdoEntry.RootVarName) &&
					    !pdoEntry.RootVarName.Equals(eldName))
						continue; // not matching user type

					var key = String.Format(AppStrings.ResourceStrings.yS(), pdo.Index, pdoEntry.Index, pdoEntry.Subindex);

					// Removing any entry with the same key first keeps at most one name per key,
					// so the latest write wins.
					var existing = Settings.PdoEntryNames.FirstOrDefault(kvp => kvp.Key.Equals(key));
					if (existing != null)
						Settings.PdoEntryNames.Remove(existing);
					Settings.PdoEntryNames.Add(new EcConfiguration.KeyValue<string, string>(key, eldName));
					ProcessImage.MarkDirty();
				}
			}
		}

		#endregion
	}
}
