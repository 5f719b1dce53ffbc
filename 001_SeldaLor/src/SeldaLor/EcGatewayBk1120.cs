#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using EcEniEngine;
using EcResources.Logger;

#endregion

namespace SeldaLor
{
	/// <summary>
	/// BK1120 gateway
	/// </summary>
	public class EcGatewayBk1120 : EcGateway
	{
		/// <summary>
		/// BK1120 configuration device
		/// </summary>
		public class Bk1120ConfigDevice
		{
			/// <summary>
			/// Gateway settings
			/// </summary>
			private Bk1120Settings _settings;

			/// <summary>
			/// Slaves
			/// </summary>
			private List<EcGatewayBk1120Slave.Bk1120ConfigSlave> _slaves;

			/// <summary>
			/// Tree
			/// </summary>
			private List<EcTree.ConfigEntry> _tree;

			/// <summary>
			/// Settings
			/// </summary>
			public Bk1120Settings Settings { get { return _settings; } set { _settings = value; } }

			/// <summary>
			/// Slaves
			/// </summary>
			public List<EcGatewayBk1120Slave.Bk1120ConfigSlave> Slaves { get { return _slaves; } set { _slaves = value; }  }

			/// <summary>
			/// Tree
			/// </summary>
			public List<EcTree.ConfigEntry> Tree { get { return _tree; } set { _tree = value; } }
		}

		/// <summary>
		/// BK1120 gateway settings
		/// </summary>
		public class Bk1120Settings
		{
			/// <summary>
			/// Activated
			/// </summary>
			private bool _activated;

			/// <summary>
			/// Check at startup
			/// </summary>
			private bool _checkAtStartup;

			/// <summary>
			/// Process data
			/// </summary>
			private List<EcSlaveCfgPdo.Pdo> _pdos;

			/// <summary>
			/// Initialization commands
			/// </summary>
			private List<EcSlaveCfgCoe.InitCmd> _initCmds;

			/// <summary>
			/// Activated
			/// </summary>
			public bool Activated { get { return _activated; } set { _activated = value; } }

			/// <summary>
			/// Check at startup
			/// </summary>
			public bool CheckAtStartup { get { return _checkAtStartup; } set { _checkAtStartup = value; } }

			/// <summary>
			/// Process data
			/// </summary>
			public List<EcSlaveCfgPdo.Pdo> Pdos { get { return _pdos; } set { _pdos = value; } }

			/// <summary>
			/// Initialization commands
			/// </summary>
			public List<EcSlaveCfgCoe.InitCmd> InitCmds { get { return _initCmds; } set { _initCmds = value; } }

			/// <summary>
			/// Constructor
			/// </summary>
			public Bk1120Settings()
			{
				// Both lists start empty rather than null, so the Select calls on them in the
				// rebuild and export paths do not throw on a new instance.
				Pdos = new List<EcSlaveCfgPdo.Pdo>();
				InitCmds = new List<EcSlaveCfgCoe.InitCmd>();
			}
		}

		/// <summary>
		/// Settings
		/// </summary>
		private Bk1120Settings _settings;

		/// <summary>
		/// Settings
		/// </summary>
		public Bk1120Settings Settings { get { return _settings; } set { _settings = value; } }

		/// <summary>
		/// Map gateway slaves to process image devices
		/// </summary>
		private Dictionary<EcGatewaySlave, EcEniGatewaySlave> _gatMap = new Dictionary<EcGatewaySlave, EcEniGatewaySlave>();

		/// <summary>
		/// Check if supported gateway
		/// </summary>
		/// <returns>Result</returns>
		public static bool IsSupportedGateway(EcEniSlave slave)
		{
			// A null slave is reported and counts as unsupported.
			if (EcResources.Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.ErrorGatewayIsNullInConstructor()))
				return false;

			// Both the engine and the slave's own gateway list must support BK1120.
			if (!EcEniEngineDefaults.IsSupported(EcEniGateway.EGatewayType.BK1120))
				return false;

			if (!slave.Gateways.IsSupported(EcEniGateway.EGatewayType.BK1120))
				return false;

			return true;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="slave">Slave</param>
		internal EcGatewayBk1120(EcSlave slave) : base(slave) 
		{
			Settings = new Bk1120Settings();
		}

		/// <summary>
		/// Convert to string
		/// </summary>
		/// <returns>String</returns>
		public override string ToString()
		{
			return this.Name;
		}

		/// <summary>
		/// Convert to tree view name
		/// </summary>
		/// <returns>Tree view name</returns>
		public override string ToTreeName()
		{
			return AppStrings.ResourceStrings.GatewayBK1120N();
		}

		/// <summary>
		/// Serialize
		/// </summary>
		/// <returns>Gateway device</returns>
		public override object Serialize()
		{
			Bk1120ConfigDevice device = new Bk1120ConfigDevice()
			{
				Settings = this.Settings,
				Slaves = this.Children.Select(n => n.Serialize() as EcGatewayBk1120Slave.Bk1120ConfigSlave).Where(n => n != null).ToList(),
				Tree = this.Tree.Serialize() as List<EcTree.ConfigEntry>,
			};
			return device;
		}

		/// <summary>
		/// Deserialize
		/// </summary>
		/// <param name="data">Gateway device</param>
		public override void Deserialize(object data)
		{
			// Supported?
			Bk1120ConfigDevice device = data as Bk1120ConfigDevice;
			// Data of any other type is ignored and leaves the current state unchanged.
			if (device == null)
				return;

			// Settings
			this.Settings = device.Settings;

			// Slaves
			this.Children.Clear();
			foreach (EcGatewayBk1120Slave.Bk1120ConfigSlave s in device.Slaves)
			{
				EcGatewayBk1120Slave slave = new EcGatewayBk1120Slave(this);
				slave.Deserialize(s);
				this.Children.Add(slave);
			}
			// Runs after every child is added, so ids handed out later cannot collide with the ids
			// that were just loaded.
			this.SyncUniqueIdCounter();

			// Tree
			List<EcTreeDevice> treeDevices = new List<EcTreeDevice>();
			// The gateway and its slaves must all be in the list before the tree is deserialized,
			// because tree entries are resolved against these devices.
			treeDevices.Add(this);
			treeDevices.AddRange(this.Children);
			this.Tree = new EcTree();
			this.Tree.Deserialize(device.Tree, treeDevices);

			// The process image is not rebuilt now, its data is marked as dirty
			// so that it gets rebuilt the next time it is needed
			ProcessImage.MarkDirty();
		}

		/// <summary>
		/// Gateway is activated?
		/// </summary>
		/// <returns>Result</returns>
		public override bool GatewayIsActivated()
		{
			return Settings.Activated;
		}

		/// <summary>
		/// We need to rebuild process image because of a setting has changed
		/// </summary>
		/// <param name="force">Force rebuild</param>
		public override void OnRebuildProcessImage(bool force)
		{
			// Cast
			EcEniGatewayBk1120 eniGateway = EniGateway as EcEniGatewayBk1120;
			if (eniGateway == null)
				return;

			// Update settings
			eniGateway.Settings.Activated = Settings.Activated;
			eniGateway.Settings.CheckAtStartup = Settings.CheckAtStartup;
			// The settings are copied into the ENI gateway before the slots so that UpdateSettings
			// works from the current values.
			eniGateway.Settings.Pdos = Settings.Pdos.Select(n => EcSlaveCfgPdo.ConvertPdo(n, true)).ToList();
			eniGateway.Settings.InitCmds = Settings.InitCmds.Select(n => EcSlaveCfgCoe.CreateEniInitCmd(n)).ToList();
			eniGateway.UpdateSettings(false);

			// Add required process image devices for gateway slaves
			_gatMap.Clear();
			eniGateway.Children.Clear();
			eniGateway.Tree.Clear();
			// Slots are appended in sorted tree order, so the order of the process image devices
			// follows the slot numbers and not the order of the children.
			foreach (var treeEntry in Tree.SortedEntries)
			{
				// Cast
				EcGatewayBk1120Slave slave = treeEntry.Src as EcGatewayBk1120Slave;
				if (slave == null)
					continue;

				// Get data
				uint slotNr = (uint)treeEntry.TypeDataAsUint;
				// uint.Parse throws when the catalog id is not a decimal number, which aborts the
				// rebuild partway through, after the children and tree have already been cleared.
				uint moduleIdent = uint.Parse(slave.CatalogDevice.Id);
				string name = (string)slave.Name;
				// A slot whose number and module ident are both zero ends the loop, and every
				// later slot in sorted order is left out of the process image and the map.
				if (slotNr == 0 && moduleIdent == 0)
					break;

				// First add process image device to create submodule entries
				EcEniGatewayBk1120Slave gatewayDevice = eniGateway.AppendSlave(slotNr, moduleIdent, name);

				// Store in map
				_gatMap.Add(slave, gatewayDevice);
			}

			// Update dependencies
			Slave.EniSlave.Device.VerifyUpdateDependencies(false);
		}

		/// <summary>
		/// Can append?
		/// </summary>
		/// <param name="parent">Parent</param>
		/// <param name="subModule">Sub module</param>
		/// <returns>Result</returns>
		public override bool CanAppend(EcTreeDevice parent, bool subModule)
		{
			if (!Settings.Activated)
				return false;

			if (subModule)
				return false;

			return true;
		}

		/// <summary>
		/// Append device
		/// </summary>
		/// <param name="parent">Parent</param>
		/// <param name="devices">Devices or null if connect device</param>
		/// <param name="skipUpdateDependencies">Skip update dependencies</param>
		public override bool Append(EcTreeDevice parent, EcEniGateway.CatalogDevice[] devices, bool skipUpdateDependencies = false)
		{
			// No devices
			if (devices == null || devices.Length == 0)
				return false;

			// Prepare
			List<EcGatewaySlave> appendedSlaves = new List<EcGatewaySlave>();

			// Loop slots
			foreach (EcEniGateway.CatalogDevice device in devices)
			{
				// Get slot nr
				uint slotNr = 1;
				// The new slot goes directly after the parent's slot number; with no matching
				// parent entry it becomes slot 1. Inside the loop each appended slave becomes the
				// next parent, so three devices placed after slot 2 get slots 3, 4 and 5.
				var item2 = Tree.Entries.FirstOrDefault(n => n.Src == parent);
				if (item2 != null)
					slotNr = item2.TypeDataAsUint + 1;

				// Modular input terminal
				EcGatewayBk1120Slave gatewaySlave = new EcGatewayBk1120Slave(this)
				{
					Name = string.Format(AppStrings.ResourceStrings.SlotNrTerminalMaskD(), slotNr, ((EcEniGatewayBk1120.Bk1120CatalogDevice)device).TerminalAbbreviation),
					CatalogDevice = device,
				};
				gatewaySlave.LoadCatalogData(Slave.EniSlave);
				AddSlave(gatewaySlave);

				// First add process image device to create submodule entries
				ProcessImage.MarkSlaveDirty(gatewaySlave);

				// Add to tree
				Tree.Add(this, gatewaySlave, slotNr);

				// Add to appended slaves
				appendedSlaves.Add(gatewaySlave);

				// Next parent in tree
				parent = gatewaySlave;
			}

			// Call notification directly because of process image update
			Slave.Device.Notifier.Add(NotificationCode.EOnAppendGatewayDevice, appendedSlaves.ToArray());

			// Update dependencies
			return UpdateGatewayDependencies(skipUpdateDependencies);
		}

		/// <summary>
		/// Can remove?
		/// </summary>
		/// <param name="parent">Parent</param>
		/// <returns>Result</returns>
		public override bool CanRemove(EcTreeDevice parent)
		{
			return Settings.Activated;
		}

		/// <summary>
		/// Remove device
		/// </summary>
		/// <param name="device">Device</param>
		/// <param name="skipUpdateDependencies">Skip update dependencies</param>
		public override bool Remove(EcTreeDevice device, bool skipUpdateDependencies = false)
		{
			// Get tree entry
			var entry = Tree.Entries.FirstOrDefault(n => n.Src == device);
			if (entry == null)
				return false;

			// Remove tree entry and child
			Tree.Remove(entry);
			Children.Remove(entry.Src);

			// Clear process image
			ProcessImage.MarkDirty();

			// Call notification directly because of process image update
			Slave.Device.Notifier.Add(NotificationCode.EOnRemoveGatewayDevice, entry.Src);

			// Update dependencies
			return UpdateGatewayDependencies(skipUpdateDependencies);
		}

		/// <summary>
		/// Can move device?
		/// </summary>
		/// <param name="src">Source</param>
		/// <param name="dst">Destination</param>
		/// <returns>Result</returns>
		public override bool CanMove(EcTreeDevice src, EcTreeDevice dst)
		{
			return true;
		}

		/// <summary>
		/// Move device
		/// </summary>
		/// <param name="src">Source</param>
		/// <param name="dst">Destination</param>
		/// <param name="skipUpdateDependencies">Skip update dependencies</param>
		/// <returns>Result</returns>
		public override bool Move(EcTreeDevice src, EcTreeDevice dst, bool skipUpdateDependencies = false)
		{
			// Get src entry
			var entry = Tree.Entries.FirstOrDefault(n => n.Src == src);
			if (entry == null)
				return false;

			// Get dst entry
			var entry2 = Tree.Entries.FirstOrDefault(n => n.Src == dst);
			if (entry2 == null)
				return false;

			// Exchange entries
			uint id = entry2.TypeDataAsUint;
			// The destination moves up by one and the source takes its old number, so the source
			// ends up directly before the destination. Other entries are not renumbered, so a
			// third entry already holding id + 1 ends up sharing that number.
			Tree.GetEntry(entry2).TypeDataAsUint = id + 1;
			Tree.GetEntry(entry).TypeDataAsUint = id;

			// Update dependencies
			return Slave.UpdateSlaveDependencies(skipUpdateDependencies);
		}

		/// <summary>
		/// Can copy device?
		/// </summary>
		/// <param name="src">Source</param>
		/// <param name="dst">Destination</param>
		/// <returns>Result</returns>
		public override bool CanCopy(EcTreeDevice src, EcTreeDevice dst)
		{
			return true;
		}

		/// <summary>
		/// Copy device
		/// </summary>
		/// <param name="src">Source</param>
		/// <param name="dst">Destination</param>
		/// <param name="skipUpdateDependencies">Skip update dependencies</param>
		/// <returns>Result</returns>
		public override bool Copy(EcTreeDevice src, EcTreeDevice dst, bool skipUpdateDependencies = false)
		{
			// Get dst entry
			var entry2 = Tree.Entries.FirstOrDefault(n => n.Src == dst);
			if (entry2 == null)
				return false;

			// Source is gateway slot?
			EcGatewayBk1120Slave srcGatewaySlave = src as EcGatewayBk1120Slave;
			if (srcGatewaySlave == null)
				return false;

			// Get terminal
			EcEniGatewayBk1120.Bk1120CatalogDevice terminal = srcGatewaySlave.CatalogDevice as EcEniGatewayBk1120.Bk1120CatalogDevice;
			if (terminal == null)
				return false;

			// Append slave
			uint slotNr = entry2.TypeDataAsUint + 1;
			string name = string.Format(AppStrings.ResourceStrings.SlotNrTerminalMaskD(), slotNr, terminal.TerminalAbbreviation);
			return AppendSlave(slotNr, terminal.TerminalIdent, name, skipUpdateDependencies) != null;
		}

		/// <summary>
		/// Object was changed
		/// </summary>
		/// <param name="type">Type</param>
		/// <param name="data">Data</param>
		protected override void OnObjectChanged(EObjectType type, object[] data)
		{
			switch(type)
			{
				// Pdos write
				case EObjectType.EWritePdos:
					// data[0] must be a PDO list; any other type throws InvalidCastException.
					List<EcSlaveCfgPdo.Pdo> pdos = (List<EcSlaveCfgPdo.Pdo>)data[0];

					// Update settings
					if (!Settings.Activated)
					{
						Settings.Pdos = pdos;

						// Rebuild process image
						ProcessImage.MarkDirty();
					}
					break;
			}
		}

		/// <summary>
		/// Get PDOs of slot module entry
		/// </summary>
		/// <param name="device">Slot</param>
		/// <returns>PDOs or null</returns>
		public override List<EcSlaveCfgPdo.Pdo> GetPdosOfSlotModuleEntry(EcTreeDevice device)
		{
			// Cast
			EcGatewayBk1120Slave bk1120Slave = device as EcGatewayBk1120Slave;
			if (bk1120Slave == null)
				return null;

			// Return PDOs
			EcEniGatewaySlave gatewaySlave = GetProcessImageDevice(bk1120Slave) as EcEniGatewaySlave;
			if (gatewaySlave != null)
				return gatewaySlave.ProcessImagePdos.Select(n => EcSlaveCfgPdo.ConvertPdo(n)).ToList();

			// No device found, return empty list
			return new List<EcSlaveCfgPdo.Pdo>();
		}

		/// <summary>
		/// Get process image device for gateway device
		/// </summary>
		/// <param name="gatewayDevice">Gateway device</param>
		/// <returns>Device or null if not added</returns>
		public override EcEniGatewayDevice GetProcessImageDevice(EcGatewayDevice gatewayDevice)
		{
			// The gateway itself maps to the whole ENI gateway. A slave maps only after
			// OnRebuildProcessImage has filled the map, and returns null before that.
			if (gatewayDevice is EcGateway)
				return EniGateway;
			if (gatewayDevice is EcGatewaySlave && _gatMap.ContainsKey((EcGatewaySlave)gatewayDevice))
				return _gatMap[(EcGatewaySlave)gatewayDevice];
			return null;
		}

		/// <summary>
		/// Get process image PDOs for gateway device
		/// </summary>
		/// <param name="gatewaySlave">Gateway slave</param>
		/// <returns>PDOs or null</returns>
		public override List<EcEniSlavePdo.Pdo> GetProcessImagePdosOfSlave(EcGatewaySlave gatewaySlave)
		{
			List<EcEniSlavePdo.Pdo> result = new List<EcEniSlavePdo.Pdo>();
			if (_gatMap.ContainsKey(gatewaySlave))
				result.AddRange(_gatMap[gatewaySlave].ProcessImagePdos);
			return result;
		}

		/// <summary>
		/// Configure ESI slave
		/// </summary>
		/// <param name="slave">ESI slave</param>
		/// <param name="skipUpdateDependencies">Skip update dependencies</param>
		public override void ConfigureEsiSlave(EcEniEngine.EcEniSlave slave, bool skipUpdateDependencies = false)
		{
			// Get
			EcEniGatewayBk1120 gatewayBk1120 = slave.Gateways.GetByType(EcEniGateway.EGatewayType.BK1120) as EcEniGatewayBk1120;
			if (gatewayBk1120 == null)
				return;

			// Update settings
			gatewayBk1120.Settings.Activated = Settings.Activated;
			gatewayBk1120.Settings.CheckAtStartup = Settings.CheckAtStartup;
			gatewayBk1120.Settings.Pdos = Settings.Pdos.Select(n => EcSlaveCfgPdo.ConvertPdo(n, true)).ToList();
			gatewayBk1120.Settings.InitCmds = Settings.InitCmds.Select(n => EcSlaveCfgCoe.CreateEniInitCmd(n)).ToList();
			gatewayBk1120.UpdateSettings(false);

			// Add slots
			gatewayBk1120.Children.Clear();
			gatewayBk1120.Tree.Clear();
			foreach (var treeEntry in Tree.SortedEntries)
			{
				// Cast
				EcGatewayBk1120Slave slave2 = treeEntry.Src as EcGatewayBk1120Slave;
				if (slave2 == null)
					continue;

				// Get data
				uint slotNr = (uint)treeEntry.TypeDataAsUint;
				uint moduleIdent = uint.Parse(slave2.CatalogDevice.Id);
				string name = (string)slave2.Name;
				// Uses the same zero/zero stop rule as OnRebuildProcessImage, so the exported
				// configuration and the process image list the same slots.
				if (slotNr == 0 && moduleIdent == 0)
					break;

				// Append gateway device
				gatewayBk1120.AppendSlave(slotNr, moduleIdent, name);
			}

			// Update dependencies
			slave.Device.VerifyUpdateDependencies(false);
		}

		/// <summary>
		/// Import ESI slave
		/// </summary>
		/// <param name="slave">Slave</param>
		public override void ImportEniSlave(EcEniEngine.EcEniSlave slave)
		{
			// Get
			EcEniGatewayBk1120 gatewayBk1120 = slave.Gateways.GetByType(EcEniGateway.EGatewayType.BK1120) as EcEniGatewayBk1120;
			if (gatewayBk1120 == null)
				return;

			// Import settings
			Settings.Pdos = gatewayBk1120.Settings.Pdos.Select(n => EcSlaveCfgPdo.ConvertPdo(n)).ToList();
			Settings.InitCmds = gatewayBk1120.Settings.InitCmds.Select(n => EcSlaveCfgCoe.CreateEniInitCmd(n)).ToList();
		}

		/// <summary>
		/// Read OD entries
		/// </summary>
		/// <returns>Entries</returns>
		public override List<EcEniGatewayDevice.OdEntry> ReadOdEntries()
		{
			return EniGateway.ReadOdEntries();
		}

		/// <summary>
		/// Write OD entries
		/// </summary>
		/// <param name="entries">Entries</param>
		/// <param name="skipUpdateDependencies">Skip update dependencies</param>
		/// <returns>Result</returns>
		public override bool WriteOdEntries(List<EcEniGatewayDevice.OdEntry> entries, bool skipUpdateDependencies = false)
		{
			// Prepare
			Tree.Clear();
			// Tree and children are cleared first because the entries fully replace the slot
			// configuration; anything not present in the entries is lost.
			Children.Clear();

			// Read enable
			Settings.Activated = uint.Parse(EcEniGateway.GetOdValue(entries, 0x0001, 0, AppStrings.ResourceStrings.EniDefaultString())) == 1;
			Settings.CheckAtStartup = uint.Parse(EcEniGateway.GetOdValue(entries, 0x0001, 1, AppStrings.ResourceStrings.EniDefaultString())) == 1;
			
			// Read entries
			for (uint index = 0x1000; index < (0x1000 + 0x100); index++)
			{
				// Read
				uint ident1 = uint.Parse(EcEniGateway.GetOdValue(entries, index, 0, AppStrings.ResourceStrings.EniDefaultString()));
				// Subindex 0 holds the high part of the module ident and subindex 1 the low part;
				// they are combined as (ident1 << 16) | ident2, so 0x2332 and 0x0000 give
				// 0x23320000.
				uint ident2 = uint.Parse(EcEniGateway.GetOdValue(entries, index, 1, AppStrings.ResourceStrings.EniDefaultString()));
				// A slot whose two subentries are both zero holds no module and is skipped, which
				// leaves a gap in the slot numbering rather than shifting later slots down.
				if (ident1 == 0 && ident2 == 0)
					continue;

				// Get slot number
				uint slot = (index - 0x1000) + 1;

				// Get ident
				uint ident = (uint)((ident1 << 16) | ident2);

				// Get terminal
				EcEniGatewayBk1120.Bk1120CatalogDevice t = EniGateway.GetCatalogDevices().FirstOrDefault(n => uint.Parse(n.Id) == ident) as EcEniGatewayBk1120.Bk1120CatalogDevice;
				// A slot whose ident matches no catalog device is dropped without error, so the
				// rebuilt tree can hold fewer slots than the entries describe.
				if (t == null)
					continue;

				// Add
				EcGatewayBk1120Slave gatewaySlave = new EcGatewayBk1120Slave(this)
				{
					Name = string.Format(AppStrings.ResourceStrings.SlotNrTerminalMaskD(), slot, t.TerminalAbbreviation),
					CatalogDevice = t,
				};
				gatewaySlave.LoadCatalogData(Slave.EniSlave);
				AddSlave(gatewaySlave);
				ProcessImage.MarkSlaveDirty(gatewaySlave);
				Tree.Add(this, gatewaySlave, slot);
			}

			// Update dependencies
			return UpdateGatewayDependencies(skipUpdateDependencies);
		}

		/// <summary>
		/// Read slot module data
		/// </summary>
		/// <returns>Data</returns>
		public override EcEniGatewayDevice.GatewaySlotModuleData ReadSlotModuleData()
		{
			return EniGateway.ReadSlotModuleData();
		}

		/// <summary>
		/// Apply slot
		/// </summary>
		/// <param name="slot">Slot</param>
		/// <param name="moduleEntry">Module entry</param>
		/// <param name="skipUpdateDependencies">Skip update dependencies</param>
		/// <returns>Result</returns>
		public override bool ApplySlot(EcEniGatewayDevice.GatewaySlot slot, EcEniGatewayDevice.GatewayModuleEntry moduleEntry, bool skipUpdateDependencies = false)
		{
			if (!EniGateway.ApplySlot(slot, moduleEntry, skipUpdateDependencies))
				return false;
			List<EcEniGatewayDevice.OdEntry> entries = EniGateway.ReadOdEntries();
			// The local slot tree is rebuilt from the ENI gateway's object dictionary, so both
			// describe the same slots. The skip flag is not passed on, so dependencies are
			// updated.
			return WriteOdEntries(entries);
		}

		/// <summary>
		/// Clear slot
		/// </summary>
		/// <param name="slot">Slot</param>
		/// <param name="skipUpdateDependencies">Skip update dependencies</param>
		/// <returns>Result</returns>
		public override bool ClearSlot(EcEniGatewayDevice.GatewaySlot slot, bool skipUpdateDependencies = false)
		{
			if (!EniGateway.ClearSlot(slot, skipUpdateDependencies))
				return false;
			List<EcEniGatewayDevice.OdEntry> entries = EniGateway.ReadOdEntries();
			return WriteOdEntries(entries);
		}

		/// <summary>
		/// Get OD actions
		/// </summary>
		/// <returns>OD actions</returns>
		public override EcEniGatewayDevice.OdAction[] GetOdActions()
		{
			return EniGateway.GetOdActions();
		}

		/// <summary>
		/// Run OD action
		/// </summary>
		/// <param name="action">Action</param>
		/// <param name="args">Args</param>
		/// <param name="skipUpdateDependencies">Skip update dependencies</param>
		/// <returns>Result</returns>
		public override bool RunOdAction(EcEniGatewayDevice.OdAction action, string[] args = null, bool skipUpdateDependencies = false)
		{
			// Only the module configuration import is handled; every other action returns false.
			if (action.Name == EcEniGatewayDevice.EGatewayAction.ImportModuleConfiguration)
				if (ImportModuleConfiguration(skipUpdateDependencies))
					return true;
			return false;
		}

		/// <summary>
		/// Add slave
		/// </summary>
		/// <param name="slave">Slave</param>
		public void AddSlave(EcGatewayBk1120Slave slave)
		{
			// Add
			Children.Add(slave);
		}

		/// <summary>
		/// Append slave
		/// </summary>
		/// <param name="slotNr">Slot number</param>
		/// <param name="moduleIdent">Module ident</param>
		/// <param name="name">Name</param>
		/// <param name="skipUpdateDependencies">Skip update dependencies</param>
		/// <returns>Slave</returns>
		public EcGatewayBk1120Slave AppendSlave(uint slotNr, uint moduleIdent, string name, bool skipUpdateDependencies = false)
		{
			// Modular input terminal
			EcGatewayBk1120Slave gatewaySlave = new EcGatewayBk1120Slave(this)
			{
				Name = name,
				CatalogDevice = EniGateway.GetCatalogDevices().FirstOrDefault(n => uint.Parse(n.Id) == moduleIdent),
			};
			gatewaySlave.LoadCatalogData(Slave.EniSlave);
			AddSlave(gatewaySlave);

			// Add to tree
			Tree.Add(this, gatewaySlave, slotNr);

			// First add process image device to create submodule entries
			ProcessImage.MarkSlaveDirty(gatewaySlave);

			// Update dependencies
			UpdateGatewayDependencies(false);

			// Return
			return gatewaySlave;
		}

		/// <summary>
		/// Update settings
		/// </summary>
		/// <param name="skipUpdateDependencies">Skip update dependencies</param>
		/// <returns>Success</returns>
		public bool UpdateSettings(bool skipUpdateDependencies = false)
		{
			// We need to rebuild the external gateway process image data
			ProcessImage.MarkDirty();
			return UpdateGatewayDependencies(skipUpdateDependencies);
		}

		/// <summary>
		/// Import module configuration from gateway slots
		/// </summary>
		/// <param name="skipUpdateDependencies">Skip update dependencies</param>
		/// <returns>Success</returns>
		private bool ImportModuleConfiguration(bool skipUpdateDependencies = false)
		{
			// Get
			Dictionary<uint, uint> modules = Slave.Device.ReadModuleEntries(Slave);
			if (modules == null)
				return false;

			// We need to activate this gateway even if gateway is not supported on target because we assume that this action is done by the user and
			// he knows that he can install the project on a different firmware version
			{
				// Activate
				if (Settings.Activated == false)
				{
					Settings.Activated = true;
					UpdateSettings();
				}
			}

			// Get last found slot
			uint lastTypeData = 0;
			Dictionary<uint, EcEniGateway.CatalogDevice> slotIds = new Dictionary<uint, EcEniGateway.CatalogDevice>();
			foreach (var c in modules)
			{
				// Cast
				EcEniGatewayBk1120 bk1120Eni = EniGateway as EcEniGatewayBk1120;
				if (bk1120Eni == null)
					continue;

				// Check if supported
				var slotPattern = bk1120Eni.GetCatalogDeviceFromTerminalData(c.Value);
				if (slotPattern == null)
					continue;
				slotIds[c.Key] = slotPattern;
				// The last slot is the key of the last supported module in enumeration order,
				// which is not necessarily the largest key.
				lastTypeData = c.Key;
			}

			// Add internal stop terminal
			if (lastTypeData > 0)
			{
				// Stop terminal pattern
				EcEniGatewayBk1120.Bk1120CatalogDevice slotPattern = EniGateway.GetCatalogDevices().FirstOrDefault(n => uint.Parse(n.Id) == 0x23320000) as EcEniGatewayBk1120.Bk1120CatalogDevice;
				if (slotPattern != null)
					slotIds[(uint)(lastTypeData + 1)] = slotPattern;
			}

			// Clear
			Tree.Clear();
			Children.Clear();

			// Import existing
			foreach (var s in slotIds)
			{
				// Get data
				uint slotNr = s.Key;
				EcEniGatewayBk1120.Bk1120CatalogDevice slotPattern = s.Value as EcEniGatewayBk1120.Bk1120CatalogDevice;

				// Add
				if (slotPattern != null)
				{
					EcGatewayBk1120Slave gatewaySlave = new EcGatewayBk1120Slave(this)
					{
						Name = string.Format(AppStrings.ResourceStrings.SlotNrTerminalMaskD(), slotNr, slotPattern.TerminalAbbreviation),
						CatalogDevice = slotPattern,
					};
					gatewaySlave.LoadCatalogData(Slave.EniSlave);
					AddSlave(gatewaySlave);
					ProcessImage.MarkSlaveDirty(gatewaySlave);
					Tree.Add(this, gatewaySlave, slotNr);
				}
			}

			// Update dependencies
			return UpdateGatewayDependencies(skipUpdateDependencies);
		}
	}
}
