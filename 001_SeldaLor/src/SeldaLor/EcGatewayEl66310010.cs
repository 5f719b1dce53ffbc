using System;
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;
using EcResources;
using Logger = EcResources.Logger;
namespace SeldaLor
{
	// El66310010
	public class EcGatewayEl66310010 : EcGateway
	{
		/// <summary>
		/// Implements <see cref="SeldaLor.EcGatewayEl66310010" />'s ConfigDevice.
		/// </summary>
		public class El66310010ConfigDevice
		{
			/// <summary>
			/// The enum is cast from a plain integer read from the object dictionary, so members
			/// must keep their order: 0 is EDefault, 1 is Version200, and so on.
			/// </summary>
			private EcGatewayEl66310010.El66310010Settings m_Settings;
			private List<EcGatewayEl66310010Slave.El66310010ConfigSlave> m_Slaves;
			private List<EcTree.ConfigEntry> m_Tree;
			/// <summary>
			/// Gets or sets the <see cref="EcGatewayEl66310010.El66310010Settings" />.
			/// </summary>
			/// <value>The settings of the gateway. See <see cref="El66310010Settings" />.</value>
			public EcGatewayEl66310010.El66310010Settings Settings
			{
				get
				{
					return this.m_Settings;
				}
				set
				{
					this.m_Settings = value;
				}
			}

			/// <summary>
			/// Gets or sets the slaves.
			/// </summary>
			/// <value>The slaves  of the gateway.</value>
			public List<EcGatewayEl66310010Slave.El66310010ConfigSlave> Slaves
			{
				get
				{
					return this.m_Slaves;
				}
				set
				{
					this.m_Slaves = value;
				}
			}
			/// <summary>
			/// Gets or sets the tree of the gateway (order of the slaves).
			/// </summary>
			/// <value>The tree of the gateway's slaves.</value>
			public List<EcTree.ConfigEntry> Tree
			{
				get
				{
					return this.m_Tree;
				}
				set
				{
					this.m_Tree = value;
				}
			}
		}

		/// <summary>
		/// Implements <see cref="SeldaLor.EcGatewayEl66310010" />'s Settings.
		/// </summary>
		public class El66310010Settings
		{
			/// <summary>
			/// A new gateway starts inactive.
			/// </summary>
			private bool m_Activated = false;
			private EcGatewayEl66310010.EModuleDapVersion m_ModuleDapVersion;
			private string m_StationName;
			private string m_IpAddress;
			private string m_Subnet;
			private string m_Gateway;
			private List<EcSlaveCfgPdo.Pdo> m_Pdos;
			private List<EcConfiguration.KeyValue<string, string>> m_pdoEntryNames;
			private List<EcSlaveCfgCoe.InitCmd> m_InitCmds;
			/// <summary>
			/// Gets or sets a value indicating whether the gateway is <see cref="Activated" />.
			/// </summary>
			/// <value>
			/// <c>true</c> if the gateway is activated; otherwise, <c>false</c>.
			/// </value>
			public bool Activated
			{
				get
				{
					return this.m_Activated;
				}
				set
				{
					this.m_Activated = value;
				}
			}

			/// <summary>
			/// Gets or sets the MDP version.
			/// </summary>
			/// <value>
			/// The MDP version.
			/// </value>
			public EcGatewayEl66310010.EModuleDapVersion ModuleDapVersion
			{
				get
				{
					return this.m_ModuleDapVersion;
				}
				set
				{
					this.m_ModuleDapVersion = value;
				}
			}

			/// <summary>
			/// Gets or sets the device name.
			/// </summary>
			/// <value>
			/// The device name.
			/// </value>
			public string StationName
			{
				get
				{
					return this.m_StationName;
				}
				set
				{
					this.m_StationName = value;
				}
			}

			/// <summary>
			/// Gets or sets the IP address.
			/// </summary>
			/// <value>
			/// The IP address.
			/// </value>
			public string IpAddress
			{
				get
				{
					return this.m_IpAddress;
				}
				set
				{
					this.m_IpAddress = value;
				}
			}

			/// <summary>
			/// Gets or sets the sub-net mask.
			/// </summary>
			/// <value>
			/// The sub-net mask.
			/// </value>
			public string Subnet
			{
				get
				{
					return this.m_Subnet;
				}
				set
				{
					this.m_Subnet = value;
				}
			}

			/// <summary>
			/// Gets or sets the gateway.
			/// </summary>
			/// <value>
			/// The gateway.
			/// </value>
			public string Gateway
			{
				get
				{
					return this.m_Gateway;
				}
				set
				{
					this.m_Gateway = value;
				}
			}

			/// <summary>
			/// Gets or sets the PDOs.
			/// </summary>
			/// <value>
			/// The PDOs.
			/// </value>
			public List<EcSlaveCfgPdo.Pdo> Pdos
			{
				get
				{
					return this.m_Pdos;
				}
				set
				{
					this.m_Pdos = value;
				}
			}

			/// <summary>
			/// Gets or sets pdo entry names.
			/// </summary>
			/// <value>
			/// The pdo entry names.
			/// </value>
			public List<EcConfiguration.KeyValue<string, string>> PdoEntryNames
			{
				get
				{
					return this.m_pdoEntryNames;
				}
				set
				{
					this.m_pdoEntryNames = value;
				}
			}

			/// <summary>
			/// Gets or sets the initialization commands.
			/// </summary>
			/// <value>
			/// The initialization commands.
			/// </value>
			public List<EcSlaveCfgCoe.InitCmd> InitCmds
			{
				get
				{
					return this.m_InitCmds;
				}
				set
				{
					this.m_InitCmds = value;
				}
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="El66310010Settings" /> class.
			/// </summary>
			public El66310010Settings()
			{
				// The lists start out empty, not null, so the Select calls during rebuild work on
				// fresh settings.
				this.Pdos = new List<EcSlaveCfgPdo.Pdo>();
				this.PdoEntryNames = new List<EcConfiguration.KeyValue<string, string>>();
				this.InitCmds = new List<EcSlaveCfgCoe.InitCmd>();
			}
		}


		#region Public Fields

		public enum EModuleDapVersion
		{
			EDefault,
			Version200,
			Version225,
			Version230Fw02,
			Version231Fw03,
			Version232Fw08,
			Version233Fw10,
			Version233Fw14
		};

		#endregion

		#region Public Methods

		/// <summary>
		/// Determines whether the given <see cref="EcEniSlave" /> is <see cref="IsSupportedGateway(EcEniSlave)" />.
		/// </summary>
		/// <param name="slave">The <see cref="EcEniSlave" />.</param>
		/// <returns>
		///   <c>true</c> if the given <see cref="EcEniSlave" /> is supported; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsSupportedGateway(EcEniSlave slave)
		{
			// A null slave is reported as not supported.
			if (Logger.InternalError.AssertArgument(slave != null, "EcGatewayEl66310010: On <IsSupportedGateway>, given EcEniSlave is null"))
			{
				return false;
			}

			// The gateway type must be supported both globally and by this slave.
			if (!EcEniEngineDefaults.IsSupported(EcEniGateway.EGatewayType.EL6631_0010))
			{
				return false;
			}
			if (!slave.Gateways.IsSupported(EcEniGateway.EGatewayType.EL6631_0010))
			{
				return false;
			}
			return true;
		}

		#endregion

		#region Private Members
		/// <summary>
		/// Mapping between Wrapper <see cref="EcGatewaySlave" /> and Eni <see cref="EcEniGatewaySlave" />.
		/// </summary>
		private Dictionary<EcGatewaySlave, EcEniGatewaySlave> m_ScannedSlaves = new Dictionary<EcGatewaySlave, EcEniGatewaySlave>();

		#endregion

		#region Internal Constructor

		/// <summary>
		/// Creates a new instance of <see cref="EcGatewayEl66310010" />.
		/// </summary>
		/// <param name="h">The <see cref="EcSlave" />.</param>
		internal EcGatewayEl66310010(EcSlave h)
			:
			base(h)
		{
			// initialize settings
			this.Settings = new El66310010Settings();
		}

		#endregion

		#region Public Properties
    
        private El66310010Settings m_Settings;
		/// <summary>
		/// Gets or sets the <see cref="El66310010Settings" />.
		/// </summary>
		/// <value>The settings of the gateway. See <see cref="Settings" />.</value>
		public El66310010Settings Settings
		{
			get
			{
				return this.m_Settings;
			}
			set
			{
				this.m_Settings = value;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// ToString <see cref="EcGatewayEl66310010" />.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}

		/// <summary>
		/// ToTreeName <see cref="EcGatewayEl66310010" />.
		/// </summary>
		public override string ToTreeName()
		{
			return "Generic";
		}

		/// <summary>
		/// Serialize a <see cref="EcGatewayEl66310010" />.
		/// </summary>
		/// <returns></returns>
		public override object Serialize()
		{
			return new El66310010ConfigDevice()
			{
				Settings = this.Settings,
				Slaves = Children.Select(s => s.Serialize() as EcGatewayEl66310010Slave.El66310010ConfigSlave).Where(s => s != null).ToList(),
				Tree = Tree.Serialize() as List<EcTree.ConfigEntry>
			};
		}

		/// <summary>
		/// Deserialize a <see cref="EcGatewayEl66310010" />.
		/// </summary>
		/// <param name="data">The serialized data describing a <see cref="EcGatewayEl66310010"/>.</param>
		public override void Deserialize(object data)
		{
			El66310010ConfigDevice confDevice = data as El66310010ConfigDevice;
			// Data of any other type is ignored, and the current state stays as it was.
			if (confDevice == null)
			{
				return;
			}

			// The settings object is taken by reference, so the deserialized data and this gateway
			// share it.
			this.Settings = confDevice.Settings;

			// Deserialize Gateway Devices
			Children.Clear();
			foreach (var configSlave in confDevice.Slaves)
			{
				EcGatewayEl66310010Slave slave = new EcGatewayEl66310010Slave(this);
				slave.Deserialize(configSlave);
				Children.Add(slave);
			}

			SyncUniqueIdCounter();

			// Deserialize Tree
			var treeDevices = new List<EcTreeDevice>();

			// insert GW
			treeDevices.Add(this);
			// The gateway goes first and its children follow. Tree.Deserialize resolves saved
			// entries against this list.
			treeDevices.AddRange(Children);

			this.Tree = new EcTree();
			this.Tree.Deserialize(confDevice.Tree, treeDevices);

			// rebuild process image
			this.ProcessImage.MarkDirty();
		}

		/// <summary>
		/// Gets whether the gateway given in the EcGateway instance is activated by user.
		/// </summary>
		/// <returns>true if activated, otherwise false</returns>
		public override bool GatewayIsActivated()
		{
			return this.Settings.Activated;
		}

		/// <summary>
		/// Called to rebuild all variables, and write back ENI configuration.
		/// </summary>
		public override void OnRebuildProcessImage(bool force)
		{
			EcEniGatewayEl66310010 eniGateway = this.EniGateway as EcEniGatewayEl66310010;
			if (eniGateway == null)
			{
				return;
			}

			// General
			eniGateway.Settings.Activated = this.Settings.Activated;
			eniGateway.Settings.ModuleDapVersion = this.Settings.ModuleDapVersion;
			eniGateway.Settings.StationName = this.Settings.StationName;
			eniGateway.Settings.IpAddress = this.Settings.IpAddress;
			eniGateway.Settings.Subnet = this.Settings.Subnet;
			eniGateway.Settings.Gateway = this.Settings.Gateway;
			// This block must stay in step with the matching one in ConfigureEsiSlave. Both copy
			// every setting before UpdateSettings is called.
			eniGateway.Settings.Pdos = this.Settings.Pdos.Select(pdo => EcSlaveCfgPdo.ConvertPdo(pdo, true)).ToList();
			eniGateway.Settings.ChangeCompleteVariableName = IsVariableNameChangeActive();
			eniGateway.Settings.PdoEntryNames = EcConfiguration.ConvertKeyValueList(this.Settings.PdoEntryNames);
			eniGateway.Settings.InitCmds = this.Settings.InitCmds.Select(ic => EcSlaveCfgCoe.CreateEniInitCmd(ic)).ToList();

			eniGateway.UpdateSettings(false);

			// build up einiGateway.scannedSlaves
			this.m_ScannedSlaves.Clear();
			eniGateway.Children.Clear();
			eniGateway.Tree.Clear();

			// Entries are appended in sorted order, so the network description gets the modules in
			// slot order.
			foreach (var entry in this.Tree.SortedEntries)
			{
				EcGatewayEl66310010Slave gwSlave = entry.Src as EcGatewayEl66310010Slave;
				if (gwSlave == null)
				{
					continue;
				}

				uint tag = entry.TypeDataAsUint;
				// uint.Parse throws if the catalog Id is not a decimal number.
				uint ident = uint.Parse(gwSlave.CatalogDevice.Id);
				string name = gwSlave.Name;

				// Tag 0 together with ident 0 ends the loop, so no later entry in sort order
				// reaches the network description.
				if (tag == 0 && ident == 0)
				{
					// terminate
					break;
				}

				var eniGwSlave = eniGateway.AppendSlave(tag, ident, name);
				this.m_ScannedSlaves.Add(gwSlave, eniGwSlave);
			}

			// Runs after all modules are appended, so dependency checks see the complete module
			// list.
			Slave.EniSlave.Device.VerifyUpdateDependencies(false);
		}

		/// <summary>
		/// Determines whether this instance can append the specified device.
		/// </summary>
		/// <param name="parent">The parent <see cref="EcTreeDevice" /> to append to.</param>
		/// <param name="subModule">if set to <c>true</c> the submodule will be appended.</param>
		public override bool CanAppend(EcTreeDevice parent, bool subModule)
		{
			// While the gateway is inactive, no modules can be added.
			if (!this.Settings.Activated)
			{
				return false;
			}
			
			// features can't be appended to el66310010
			if (subModule == true)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Appends the specified <see cref="EcTreeDevice" /> to the specified parent <see cref="EcTreeDevice" />.
		/// </summary>
		/// <param name="parent">The parent <see cref="EcTreeDevice" />.</param>
		/// <param name="devices">The <see cref="EcEniGateway.CatalogDevice" />.</param>
		/// <param name="skipUpdateDependencies">if set to <c>true</c> [skip update dependencies].</param>
		public override bool Append(EcTreeDevice parent, EcEniGateway.CatalogDevice[] devices, bool skipUpdateDependencies = false)
		{
			if (devices == null || devices.Length == 0)
			{
				return false;
			}

			var desiredGwDevices = new List<EcGatewaySlave>();

			foreach (EcEniGateway.CatalogDevice device in devices)
			{
				// The first slot follows the parent's tag. A parent with no tree entry starts at
				// slot 1.
				uint nextId = 1;
				var entry = Tree.Entries.FirstOrDefault(e => e.Src == parent);
				if (entry != null)
				{
					nextId = entry.TypeDataAsUint + 1;
				}

				// append device to tree
				EcGatewayEl66310010Slave slave = new EcGatewayEl66310010Slave(this);
				// "{0:0}" prints the tag with no decimals, giving a name such as Slot4_ followed
				// by the catalog name.
				slave.Name = String.Format("Slot{0:0}_{1}", nextId, ((EcEniGatewayEl66310010.El66310010CatalogDevice)device).Name);
				slave.CatalogDevice = device;
				slave.LoadCatalogData(this.Slave.EniSlave);

				
				AddSlave(slave);
				this.ProcessImage.MarkSlaveDirty(slave);
				Tree.Add(this, slave, nextId);

				desiredGwDevices.Add(slave);

				// Each new slave becomes the parent for the next device, so several devices get
				// consecutive slots. With a parent tag of 3, three devices get 4, 5 and 6.
				parent = slave;
			}

			// Listeners are notified once for the whole batch, after every slave is in the tree.
			Slave.Device.Notifier.Add(NotificationCode.EOnAppendGatewayDevice, desiredGwDevices.ToArray());

			return UpdateGatewayDependencies(skipUpdateDependencies);
        }

		/// <summary>
		/// Determines whether this instance can remove the specified device.
		/// </summary>
		/// <param name="parent">The parent <see cref="EcTreeDevice" /> to remove.</param>
		public override bool CanRemove(EcTreeDevice parent)
		{
			// Removal is allowed only while the gateway is active.
			return this.Settings.Activated;
		}

		/// <summary>
		/// Removes the specified <see cref="EcTreeDevice" />.
		/// </summary>
		/// <param name="device">The <see cref="EcTreeDevice" /> to remove.</param>
		/// <param name="skipUpdateDependencies">if set to <c>true</c> [skip update dependencies].</param>
		public override bool Remove(EcTreeDevice device, bool skipUpdateDependencies = false)
		{
			var tEntry = Tree.Entries.FirstOrDefault(e => e.Src == device);
			if (tEntry == null)
			{
				return false;
			}
			
			// The entry is removed from the tree before the child, and the process image is
			// rebuilt for the removed slave.
			this.Tree.Remove(tEntry);
			Children.Remove(tEntry.Src);
			this.ProcessImage.MarkSlaveDirty(tEntry.Src as EcGatewaySlave);

			Slave.Device.Notifier.Add(NotificationCode.EOnRemoveGatewayDevice, tEntry.Src);
            return UpdateGatewayDependencies(skipUpdateDependencies);
		}

		/// <summary>
		/// Determines whether this instance can move the specified source <see cref="EcTreeDevice" />
		/// to destination <see cref="EcTreeDevice" />.
		/// </summary>
		/// <param name="src">The source <see cref="EcTreeDevice" />.</param>
		/// <param name="dst">The destination <see cref="EcTreeDevice" />.</param>
		public override bool CanMove(EcTreeDevice src, EcTreeDevice dst)
		{
			return true;
		}

		/// <summary>
		/// Moves the specified source <see cref="EcTreeDevice" /> to the destination <see cref="EcTreeDevice" />.
		/// </summary>
		/// <param name="src">The source <see cref="EcTreeDevice" />.</param>
		/// <param name="dst">The destination <see cref="EcTreeDevice" />.</param>
		/// <param name="skipUpdateDependencies">if set to <c>true</c> [skip update dependencies].</param>
		public override bool Move(EcTreeDevice src, EcTreeDevice dst, bool skipUpdateDependencies = false)
		{
			var srcEntry = this.Tree.Entries.FirstOrDefault(e => e.Src == src);
			if (srcEntry == null)
			{
				return false;
			}

			var dstEntry = this.Tree.Entries.FirstOrDefault(e => e.Src == dst);
			if (dstEntry == null)
			{
				return false;
			}

			// get current tag of destination and assign to source
			uint tag = dstEntry.TypeDataAsUint;
			// The destination moves up one and the source takes the destination's old tag, so the
			// source sorts just before it. With a destination tag of 5, the source gets 5 and the
			// destination 6. No other entry is renumbered.
			this.Tree.GetEntry(dstEntry).TypeDataAsUint = tag + 1;
			this.Tree.GetEntry(srcEntry).TypeDataAsUint = tag;

			return this.Slave.UpdateSlaveDependencies(skipUpdateDependencies);
		}

		/// <summary>
		/// Determines whether this instance can copy the specified source <see cref="EcTreeDevice" />
		/// to destination <see cref="EcTreeDevice" />
		/// </summary>
		/// <param name="src">The source <see cref="EcTreeDevice" />.</param>
		/// <param name="dst">The destination <see cref="EcTreeDevice" />.</param>
		public override bool CanCopy(EcTreeDevice src, EcTreeDevice dst)
		{
			return true;
		}

		/// <summary>
		/// copies the specified source <see cref="EcTreeDevice" /> to the destination <see cref="EcTreeDevice" />.
		/// </summary>
		/// <param name="src">The source <see cref="EcTreeDevice" />.</param>
		/// <param name="dst">The destination <see cref="EcTreeDevice" />.</param>
		/// <param name="skipUpdateDependencies">if set to <c>true</c> [skip update dependencies].</param>
		public override bool Copy(EcTreeDevice src, EcTreeDevice dst, bool skipUpdateDependencies = false)
		{
			var dstEntry = this.Tree.Entries.FirstOrDefault(e => e.Src == dst);
			if (dstEntry == null)
			{
				return false;
			}

			EcGatewayEl66310010Slave srcSlave = src as EcGatewayEl66310010Slave;
			if (srcSlave == null)
			{
				return false;
			}

			var srcCatDevice = srcSlave.CatalogDevice as EcEniGatewayEl66310010.El66310010CatalogDevice;
			if (srcCatDevice == null)
			{
				return false;
			}

			// The copy goes into the slot right after the destination, using the source module's
			// ident.
			var newId = dstEntry.TypeDataAsUint + 1;
			var name = String.Format("Slot{0:0}_{1}", newId, srcCatDevice.Name);
			return this.AppendSlave(newId, srcCatDevice.IdentNumber, name, skipUpdateDependencies) != null;
		}

		/// <summary>
		/// Call this function to notify the wrapper that an object has changed.
		/// </summary>
		/// <param name="type">The type of the data that has been changed.</param>
		/// <param name="data">The changed data. Each type has a special format that is used by the notification.</param>
		protected override void OnObjectChanged(EcGateway.EObjectType type, object[] data)
		{
			if (type == EObjectType.EWritePdos)
			{
				// Only PDO writes are handled here. The first element must be the PDO list.
				this.WritePdos((List<EcSlaveCfgPdo.Pdo>)data[0]);
			}
		}

		/// <summary>
		/// determines the PDO entries of a slot-module entry
		/// </summary>
		/// <param name="device">the <see cref="EcTreeDevice"/> that points to a module slot in the Gateway Configuration</param>
		/// <returns>PDO entries of the module slot</returns>
		public override List<EcSlaveCfgPdo.Pdo> GetPdosOfSlotModuleEntry(EcTreeDevice device)
		{
			var gwSlave = device as EcGatewayEl66310010Slave;
			if (gwSlave == null)
			{
				return null;
			}
			var eniGwSlave = this.GetProcessImageDevice(gwSlave) as EcEniGatewaySlave;
			if (eniGwSlave != null)
			{
				return eniGwSlave.ProcessImagePdos.Select(pdo => EcSlaveCfgPdo.ConvertPdo(pdo)).ToList();
			}

			// A slave with no process image device yields an empty list. A device of another type
			// yields null.
			return new List<EcSlaveCfgPdo.Pdo>();
		}

		/// <summary>
		/// Get processImageDevice of a Gateway Device
		/// </summary>
		/// <param name="gatewayDevice">the device for which the process image device shall be returned</param>
		/// <returns>the process image device of the gateway device</returns>
		public override EcEniGatewayDevice GetProcessImageDevice(EcGatewayDevice gatewayDevice)
		{
			if (gatewayDevice is EcGateway)
			{
				return this.EniGateway;
			}

			// Only slaves mapped in the last rebuild resolve. Any other slave returns null.
			if (gatewayDevice is EcGatewaySlave && this.m_ScannedSlaves.ContainsKey(gatewayDevice as EcGatewaySlave))
			{
				return this.m_ScannedSlaves[gatewayDevice as EcGatewaySlave];
			}

			return null;
		}

		/// <summary>
		/// Gets the ProcessImage PDOs of a Gateway Slave
		/// </summary>
		/// <param name="gatewaySlave">the gateway slave for which the process image PDOs shall be returned</param>
		/// <returns>a list of process image PDOs of a gateway slave</returns>
		public override List<EcEniSlavePdo.Pdo> GetProcessImagePdosOfSlave(EcGatewaySlave gatewaySlave)
		{
			var pis = new List<EcEniSlavePdo.Pdo>();

			// Unmapped slaves yield an empty list, never null.
			if (this.m_ScannedSlaves.ContainsKey(gatewaySlave))
			{
				pis.AddRange(this.m_ScannedSlaves[gatewaySlave].ProcessImagePdos);
			}

			return pis;
		}

		/// <summary>
		/// Configure an Esi Slave based on the wrapper
		/// </summary>
		/// <param name="slave">Esi slave to configure</param>
		/// <param name="skipUpdateDependencies">if set to <c>true</c> [skip update dependencies].</param>
		public override void ConfigureEsiSlave(EcEniSlave slave, bool skipUpdateDependencies = false)
		{
			// This writes into the gateway of the given slave, not this.EniGateway, and it does
			// not touch the scanned-slave map.
			var eniGateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.EL6631_0010) as EcEniGatewayEl66310010;
			if (eniGateway == null)
			{
				return;
			}

			//General
			eniGateway.Settings.Activated = this.Settings.Activated;
			eniGateway.Settings.ModuleDapVersion = this.Settings.ModuleDapVersion;
			eniGateway.Settings.StationName = this.Settings.StationName;
			eniGateway.Settings.IpAddress = this.Settings.IpAddress;
			eniGateway.Settings.Subnet = this.Settings.Subnet;
			eniGateway.Settings.Gateway = this.Settings.Gateway;
			eniGateway.Settings.Pdos = this.Settings.Pdos.Select(pdo => EcSlaveCfgPdo.ConvertPdo(pdo, true)).ToList();
			eniGateway.Settings.ChangeCompleteVariableName = IsVariableNameChangeActive();
			eniGateway.Settings.PdoEntryNames = EcConfiguration.ConvertKeyValueList(this.Settings.PdoEntryNames);
			eniGateway.Settings.InitCmds = this.Settings.InitCmds.Select(ic => EcSlaveCfgCoe.CreateEniInitCmd(ic)).ToList();

			eniGateway.UpdateSettings(false);

			// Load scanned slaves
			eniGateway.Children.Clear();
			eniGateway.Tree.Clear();

			foreach (var entry in this.Tree.SortedEntries)
			{
				EcGatewayEl66310010Slave gwSlave = entry.Src as EcGatewayEl66310010Slave;
				if (gwSlave == null)
				{
					continue;
				}

				uint tag = entry.TypeDataAsUint;
				uint ident = uint.Parse(gwSlave.CatalogDevice.Id);
				string name = gwSlave.Name;

				if (tag == 0 && ident == 0)
				{
					// terminate
					break;
				}

				eniGateway.AppendSlave(tag, ident, name);
			}

			slave.Device.VerifyUpdateDependencies(false);
		}

		/// <summary>
		/// Import an Esi slave's gateway settings for the wrapper
		/// </summary>
		/// <param name="slave">Esi slave to improt from</param>
		public override void ImportEniSlave(EcEniSlave slave)
		{
			var eniGateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.EL6631_0010) as EcEniGatewayEl66310010;
			if (eniGateway == null)
			{
				return;
			}

			// Update Pdos
			this.Settings.Pdos = eniGateway.Settings.Pdos.Select(pdo => EcSlaveCfgPdo.ConvertPdo(pdo)).ToList();

			// Update InitCmds
			this.Settings.InitCmds = eniGateway.Settings.InitCmds.Select(ic => EcSlaveCfgCoe.CreateEniInitCmd(ic)).ToList();
		}

		/// <summary>
		/// reads the gateway OD entries
		/// </summary>
		/// <returns>a list of Od Entries</returns>
		public override List<EcEniGatewayDevice.OdEntry> ReadOdEntries()
		{
			return this.EniGateway.ReadOdEntries();
		}

		/// <summary>
		/// writes the Od entries of the gateway 
		/// </summary>
		/// <param name="entries">the entries to write</param>
		/// <returns>whether write was successful</returns>
		public override bool WriteOdEntries(List<EcEniGatewayDevice.OdEntry> entries, bool skipUpdateDependencies = false)
		{
			// Tree and children are emptied first, so the result reflects only what the entries
			// describe and no earlier module survives.
			Tree.Clear();
			Children.Clear();

			// General Settings
			Settings.Activated = UInt32.Parse(EcEniGateway.GetOdValue(entries, 0x0001, 0x00, "0")) == 1;
			// The cast is unchecked. A missing entry falls back to "0", giving EDefault, and any
			// other integer is stored as is, even one with no named member.
			Settings.ModuleDapVersion = (EModuleDapVersion)Int32.Parse(EcEniGateway.GetOdValue(entries, 0x8001, 0x00, "0"));
			Settings.StationName = EcEniGateway.GetOdValue(entries, 0x8001, 0x01, String.Empty);
			Settings.IpAddress = EcEniGateway.GetOdValue(entries, 0x8001, 0x02, String.Empty);
			Settings.Subnet = EcEniGateway.GetOdValue(entries, 0x8001, 0x03, String.Empty);
			Settings.Gateway = EcEniGateway.GetOdValue(entries, 0x8001, 0x04, String.Empty);

			// Read Modules
			for (uint index = 0x1000; index < 0x1100; index++)
			{
				uint identHigh = UInt32.Parse(EcEniGateway.GetOdValue(entries, index, 0x00, "0"));
				uint identLow = UInt32.Parse(EcEniGateway.GetOdValue(entries, index, 0x01, "0"));

				// Both halves zero marks an empty slot, which is skipped and not treated as the
				// end of the list.
				if (identHigh == 0 && identLow == 0)
				{
					continue;
				}

				// Object index 0x1000 maps to slot tag 1 and 0x10FF to tag 256, so tags here run
				// from 1 to 256.
				uint tag = (index - 0x1000) + 1;
				// The two halves form the module ident: identHigh 0x0001 and identLow 0x0002 give
				// 0x00010002.
				uint ident = identHigh << 16 | identLow;

				EcEniGatewayEl66310010.El66310010CatalogDevice catalogDevice = this.EniGateway.GetCatalogDevices().FirstOrDefault(cd => uint.Parse(cd.Id) == ident) as EcEniGatewayEl66310010.El66310010CatalogDevice;
				// A module whose ident is not in the catalog gets no slave, and its slot stays
				// empty.
				if (catalogDevice == null)
				{
					continue;
				}

				// Create Slave
				EcGatewayEl66310010Slave subSlave = new EcGatewayEl66310010Slave(this);
				subSlave.Name = String.Format("Slot{0:0}_{1}", tag, catalogDevice.Name);
				subSlave.CatalogDevice = catalogDevice;
				subSlave.LoadCatalogData(this.Slave.EniSlave);
				
				AddSlave(subSlave);
				this.ProcessImage.MarkSlaveDirty(subSlave);
				Tree.Add(this, subSlave, tag);
			}

			return UpdateGatewayDependencies(skipUpdateDependencies);
		}

		/// <summary>
		/// gets all slot module data
		/// </summary>
		/// <returns></returns>
		public override EcEniGatewayDevice.GatewaySlotModuleData ReadSlotModuleData()
		{
			return this.EniGateway.ReadSlotModuleData();
		}

		/// <summary>
		/// Applies the entry to the specified slot.
		/// </summary>
		/// <param name="slot">The slot in the GW to apply.</param>
		/// <param name="moduleEntry">The module that shall be configured.</param>
		/// <returns>
		/// success of the operation
		/// </returns>
		public override bool ApplySlot(EcEniGatewayDevice.GatewaySlot slot, EcEniGatewayDevice.GatewayModuleEntry moduleEntry, bool skipUpdateDependencies = false)
		{
			// The slot is changed in the network description first. Its object dictionary is then
			// read back, and the wrapper is rebuilt from it, so both sides hold the same modules.
			if (!this.EniGateway.ApplySlot(slot, moduleEntry, skipUpdateDependencies))
			{
				return false;
			}

			var entries = this.EniGateway.ReadOdEntries();
			return this.WriteOdEntries(entries, false);
		}

		/// <summary>
		/// Clears the content of the specified slot.
		/// </summary>
		/// <param name="slot">The GW slot.</param>
		/// <returns>
		/// success of the operation
		/// </returns>
		public override bool ClearSlot(EcEniGatewayDevice.GatewaySlot slot, bool skipUpdateDependencies = false)
		{
			// better clear the slot in ENI and then upload the changes
			if (!this.EniGateway.ClearSlot(slot, skipUpdateDependencies))
			{
				// If the network description rejects the clear, the wrapper is left unchanged.
				return false;
			}

			var entries = this.EniGateway.ReadOdEntries();
			return this.WriteOdEntries(entries, false);
		}

		#endregion
        
		#region Internal Functions (only used within assembly)

		/// <summary>
		/// Adds the slave.
		/// </summary>
		/// <param name="slave">The slave.</param>
		public void AddSlave(EcGatewayEl66310010Slave slave)
		{
			this.Children.Add(slave);
		}

		/// <summary>
		/// Appends a slave for the given module to the given slot.
		/// </summary>
		/// <param name="slotNr">The slot number.</param>
		/// <param name="moduleIdent">The ident number of the module.</param>
		/// <param name="name">The name of the new slave.</param>
		/// <param name="skipUpdateDependencies">if set to <c>true</c> [skip update dependencies].</param>
		/// <returns>the appended slave</returns>
		public EcGatewayEl66310010Slave AppendSlave(uint slotNr, uint moduleIdent, string name, bool skipUpdateDependencies = false)
		{
			// append to gateway device
			EcGatewayEl66310010Slave slave = new EcGatewayEl66310010Slave(this);
			slave.Name = name;
			slave.CatalogDevice = this.EniGateway.GetCatalogDevices().FirstOrDefault(cd => uint.Parse(cd.Id) == moduleIdent);
			slave.LoadCatalogData(this.Slave.EniSlave);
			// append slot-module entry in gateway-topology

			AddSlave(slave);
			
			Tree.Add(this, slave, slotNr);
			this.ProcessImage.MarkSlaveDirty(slave);

			// The slave is in the tree and the process image before dependencies are updated.
			UpdateGatewayDependencies(false);
			return slave;
		}

		/// <summary>
		/// Rebuilds the process image after a setting has changed.
		/// </summary>
		public bool UpdateSettings(bool skipUpdateDependencies = false)
		{
			// Rebuild Process Image
			this.ProcessImage.MarkDirty();
            
            // The process image is rebuilt before dependencies are updated, so they see the new
            // variables.
            return UpdateGatewayDependencies(skipUpdateDependencies);
		}

		#endregion

		#region Private Member

		private bool IsVariableNameChangeActive()
		{
			// Without a device, the naming scheme counts as off.
			return (this.Slave.Device != null) ? this.Slave.Device.Emi.MasterGrp[AppStrings.ResourceStrings.GB()].GetAsBoolean(EcEmiProperty.EObject.EValue) : false;
		}

		/// <summary>
		/// When PDOs have been changed, update the process image variable names accordingly.
		/// </summary>
		/// <param name="pdos">The new PDOs .</param>
		internal void WritePdos(List<EcSlaveCfgPdo.Pdo> pdos)
		{
			// Update Settings
			if (!this.Settings.Activated)
			{
				// While inactive, the PDO list is stored whole and no per-entry names are tracked.
				this.Settings.Pdos = pdos;
				this.ProcessImage.MarkDirty();
				return;
			}

			// Store changed variable names
			foreach (var pdo in pdos)
			{
				var eniPdo = this.Slave.EniSlave.PdosData.Pdos.FirstOrDefault(obj => obj.Index == pdo.Index);
				if (eniPdo == null)
				{
					continue;
				}

				foreach (var newPdoEntry in pdo.PdoEntries)
				{
					// Entries with index 0, a missing or zero subindex, or no name carry nothing
					// to store.
					if (newPdoEntry.Index == 0 || newPdoEntry.Subindex.GetValueOrDefault() == 0 || String.IsNullOrEmpty(newPdoEntry.Name))
					{
						continue;
					}

					var entry = eniPdo.PdoEntries.FirstOrDefault(e => e.Index == newPdoEntry.Index && e.Subindex == newPdoEntry.Subindex);
					if (entry == null)
					{
						continue;
					}

					string name = newPdoEntry.Name;
					string showName = entry.Name;
					// With the naming scheme on, custom names are compared, and null counts as
					// empty.
					if (IsVariableNameChangeActive())
					{
						name = newPdoEntry.CustomProcessVariableName ?? String.Empty;
						showName = entry.CustomProcessVariableName ?? String.Empty;
					}

					// Check changed name
					if (showName.Equals(name))
					{
						continue;
					}

					// check parent ename (main or subobject?)
					if (!IsVariableNameChangeActive() && !String.IsNullOrEmpty(newPdoEntry.RootVarName) && !newPdoEntry.RootVarName.Equals(name))
					{
						continue;
					}
					string key = String.Format("{0:x4}:{1:x2}", pdo.Index, newPdoEntry.Index, newPdoEntry.Subindex);

					// Update entry
					var entryName = this.Settings.PdoEntryNames.FirstOrDefault(entry2 => entry2.Key.Equals(key));
					// Any existing pair with this key is replaced, so each key holds only one
					// name.
					if (entryName != null)
					{
						this.Settings.PdoEntryNames.Remove(entryName);
					}
					this.Settings.PdoEntryNames.Add(new EcConfiguration.KeyValue<string, string>(key, name));

					// rebuild process image
					this.ProcessImage.MarkDirty();
				}
			}
		}

		#endregion
	}
}
