using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ResourceStrings = SeldaLor.AppStrings.ResourceStrings;

// The bus gateways: terminals that are the master (or a slave) of another field bus and map its
// devices into their EtherCAT process image. Each keeps its settings, the devices behind it
// (Children, with their place in Tree) and the PDOs each device contributes.
namespace EcEniEngine
{
    #region Slot gateways (BK1120, EL6631-0010)

    /// <summary>
    /// A gateway whose devices are modules plugged into numbered slots; the slots appear in the
    /// object dictionary from 0x1000 on, each with the module ident split into two halves.
    /// </summary>
    public class EcEniGatewaySlotted : EcEniGateway
    {
        /// <summary>
        /// Number of slots (0x1000 to 0x10FF).
        /// </summary>
        public const uint SlotCount = 0x100;

        /// <summary>
        /// Slot n is at index FirstSlotIndex + n - 1, so slot 1 is 0x1000 and slot 0x100 is 0x10FF.
        /// </summary>
        public const uint FirstSlotIndex = 0x1000;

        protected EcEniGatewaySlotted(EcEniSlave slave, EGatewayType type)
            : base(slave, type)
        {
        }

        /// <summary>
        /// Adds a device for the module of the given ident to the slot.
        /// </summary>
        protected T AppendModule<T>(T device, uint slotNr, uint moduleIdent, string name) where T : EcEniGatewaySlave
        {
            // Name and catalog entry are set before the device goes into the tree, because
            // UpdateGatewaySlaveDependencies reads CatalogDevice to build the PDOs. The ident is
            // matched against the catalog Id as a decimal string. If no entry matches,
            // CatalogDevice is null and the module gets no PDOs.
            device.Name = name;
            device.CatalogDevice = GetCatalogDevices().FirstOrDefault(c => c.Id == moduleIdent.ToString());
            Children.Add(device);
            Tree.Add(this, device, slotNr);
            // Only this device is updated here. The gateway-wide update is left to the caller, so
            // that several modules can be added before one update.
            UpdateGatewaySlaveDependencies(device, true);
            return device;
        }

        private uint GetModuleIdent(uint slotNr)
        {
            // Only the first entry of the slot counts. A free slot, a missing catalog entry or a
            // non-numeric Id gives 0.
            SeldaLor.EcTree.IEntry entry = Tree.Entries.FirstOrDefault(e => e.TypeDataAsUint == slotNr);
            if (entry == null)
            {
                return 0;
            }
            var device = entry.Src as EcEniGatewayDevice;
            uint ident;
            return device != null && device.CatalogDevice != null && uint.TryParse(device.CatalogDevice.Id, out ident) ? ident : 0;
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            // The highest slot in use, or 0 with no entries, in which case no slot fields are
            // yielded.
            uint lastSlot = Tree.Entries.Select(e => e.TypeDataAsUint).DefaultIfEmpty(0u).Max();
            for (uint slot = 1; slot <= lastSlot && slot <= SlotCount; slot++)
            {
                // The for variable is shared by all iterations, so each getter needs its own copy.
                // Without it, a getter run after the loop moved on would read a later slot.
                uint slotNr = slot;
                string entryName = string.Format(ResourceStrings.SlotNrTerminalMaskD(), slotNr, string.Empty);
                // Both halves share one index, so they become sub entries 0 and 1 of that slot.
                // Ident 0x00120034 gives 0x12 here and 0x34 below. Neither can be written.
                yield return Field(FirstSlotIndex + slotNr - 1, entryName, nameof(CatalogDevice), OdDataType.UInt, () => ToOd(GetModuleIdent(slotNr) >> 16), null);
                yield return Field(FirstSlotIndex + slotNr - 1, entryName, nameof(CatalogDevice), OdDataType.UInt, () => ToOd(GetModuleIdent(slotNr) & 0xFFFF), null);
            }
        }

        protected override IEnumerable<EGatewayFeature> GetFeatures()
        {
            return base.GetFeatures().Concat(new[] { EGatewayFeature.ESmf });
        }

        /// <summary>
        /// The slots, the modules of the catalog and the module plugged into each used slot.
        /// </summary>
        public override GatewaySlotModuleData ReadSlotModuleData()
        {
            var data = new GatewaySlotModuleData();
            uint lastSlot = Tree.Entries.Select(e => e.TypeDataAsUint).DefaultIfEmpty(0u).Max();
            // The catalog is listed once as a single module, and slots are paired with its entries
            // by name.
            var entries = GetCatalogDevices().Select(c => new GatewayModuleEntry { Name = c.Name }).ToList();
            var module = new GatewayModule { Name = Name };
            module.ModuleEntries.AddRange(entries);
            data.Modules.Add(module);
            // The loop runs one slot past the last used one, so there is always a free slot to
            // plug into, capped at SlotCount. With no modules this is slot 1 only; with slot 0x100
            // used it stops at 0x100.
            for (uint slot = 1; slot <= Math.Min(lastSlot + 1, SlotCount); slot++)
            {
                var gatewaySlot = new GatewaySlot { Index = slot, Name = string.Format(ResourceStrings.SlotNrTerminalMaskD(), slot, string.Empty) };
                data.Slots.Add(gatewaySlot);
                SeldaLor.EcTree.IEntry treeEntry = Tree.Entries.FirstOrDefault(e => e.TypeDataAsUint == slot);
                var device = treeEntry != null ? treeEntry.Src as EcEniGatewayDevice : null;
                if (device != null && device.CatalogDevice != null)
                {
                    // Catalog entries with equal names cannot be told apart; the first one wins.
                    GatewayModuleEntry entry = entries.FirstOrDefault(e => e.Name == device.CatalogDevice.Name);
                    if (entry != null)
                    {
                        data.Pairs[gatewaySlot] = entry;
                    }
                }
            }
            return data;
        }

        public override bool ApplySlot(GatewaySlot slot, GatewayModuleEntry moduleEntry, bool skipUpdateDependencies = false)
        {
            if (slot == null || moduleEntry == null)
            {
                return false;
            }
            // The module is looked up by name. If the name is unknown or its Id is not numeric,
            // nothing changes.
            CatalogDevice catalogDevice = GetCatalogDevices().FirstOrDefault(c => c.Name == moduleEntry.Name);
            uint ident;
            if (catalogDevice == null || !uint.TryParse(catalogDevice.Id, out ident))
            {
                return false;
            }
            // Clearing first keeps one module per slot. Its dependency update is skipped so the
            // gateway is updated only once, below.
            ClearSlot(slot, true);
            // CreateModule is virtual, so each gateway creates its own device type.
            CreateModule(slot.Index, ident, moduleEntry.Name);
            UpdateGatewayDependencies(skipUpdateDependencies);
            return true;
        }

        public override bool ClearSlot(GatewaySlot slot, bool skipUpdateDependencies = false)
        {
            if (slot == null)
            {
                return false;
            }
            // The matches are copied first because Tree.Remove changes Tree.Entries during the
            // loop.
            foreach (SeldaLor.EcTree.IEntry entry in Tree.Entries.Where(e => e.TypeDataAsUint == slot.Index).ToList())
            {
                Tree.Remove(entry);
                Children.Remove(entry.Src as EcEniGatewayDevice);
            }
            UpdateGatewayDependencies(skipUpdateDependencies);
            return true;
        }

        /// <summary>
        /// Creates the device of a module; derived gateways create their own device type.
        /// </summary>
        protected virtual EcEniGatewaySlave CreateModule(uint slotNr, uint moduleIdent, string name)
        {
            return AppendModule(new EcEniGatewaySlave(this), slotNr, moduleIdent, name);
        }

        /// <summary>
        /// The process image of a module is given by its catalog entry.
        /// </summary>
        public override void UpdateGatewaySlaveDependencies(EcEniGatewayDevice device, bool skipUpdateDependencies = false)
        {
            var slaveDevice = device as EcEniGatewaySlave;
            if (slaveDevice != null)
            {
                // The list is cleared first, so a repeated update replaces the PDOs instead of
                // adding them twice.
                slaveDevice.ProcessImagePdos.Clear();
                slaveDevice.ProcessImagePdos.AddRange(GetPdosOfCatalogDevice(Slave, slaveDevice.CatalogDevice));
            }
            base.UpdateGatewaySlaveDependencies(device, skipUpdateDependencies);
        }

        /// <summary>
        /// Copies of the PDOs a catalog entry describes.
        /// </summary>
        internal static List<EcEniSlavePdo.Pdo> GetPdosOfCatalogDevice(EcEniSlave slave, CatalogDevice catalogDevice)
        {
            var module = catalogDevice as ModuleCatalogDevice;
            // A missing slave, or a catalog entry without PDOs (including null), yields an empty
            // list.
            if (slave == null || module == null)
            {
                return new List<EcEniSlavePdo.Pdo>();
            }
            // Clones, so that changing a device's PDOs leaves the catalog entry as it is.
            return module.Pdos.Select(p => p.Clone()).ToList();
        }

        /// <summary>
        /// A catalog entry of a module with the PDOs the module brings into the process image.
        /// </summary>
        public class ModuleCatalogDevice : CatalogDevice
        {
            public List<EcEniSlavePdo.Pdo> Pdos { get; private set; }

            public ModuleCatalogDevice()
            {
                Pdos = new List<EcEniSlavePdo.Pdo>();
            }
        }
    }

    /// <summary>
    /// The EtherCAT coupler of a K-bus: the K-bus terminals are its modules.
    /// </summary>
    public class EcEniGatewayBk1120 : EcEniGatewaySlotted
    {
        public class Bk1120CatalogDevice : ModuleCatalogDevice
        {
            public string TerminalAbbreviation { get; set; }

            public uint TerminalIdent { get; set; }

            /// <summary>
            /// The upper half of the ident.
            /// </summary>
            public uint TerminalType
            {
                // Ident 0x00120034 gives type 0x12 and sub type 0x34.
                get { return TerminalIdent >> 16; }
            }

            /// <summary>
            /// The lower half of the ident.
            /// </summary>
            public uint TerminalSubType
            {
                get { return TerminalIdent & 0xFFFF; }
            }
        }

        public class Bk1120Settings : GatewaySettings
        {
            public bool CheckAtStartup { get; set; }
        }

        /// <summary>
        /// GetCatalogDevices hands out this list itself, so entries added by callers become part of
        /// the catalog.
        /// </summary>
        private readonly List<CatalogDevice> catalog = new List<CatalogDevice>();

        public Bk1120Settings Settings { get; private set; }

        protected override GatewaySettings BaseSettings
        {
            get { return Settings; }
        }

        public EcEniGatewayBk1120(EcEniSlave slave)
            : base(slave, EGatewayType.BK1120)
        {
            // Settings is assigned before ReadSettingsFromSlave so that BaseSettings is not null
            // during that call.
            Settings = new Bk1120Settings { Activated = true };
            ReadSettingsFromSlave();
        }

        /// <summary>
        /// The terminals known to the coupler; none are described here, terminals found on the
        /// bus are added as they are scanned.
        /// </summary>
        public override List<CatalogDevice> GetCatalogDevices()
        {
            return catalog;
        }

        public CatalogDevice GetCatalogDeviceFromTerminalData(uint terminalIdent)
        {
            return catalog.FirstOrDefault(c => c.Id == terminalIdent.ToString());
        }

        public EcEniGatewayBk1120Slave AppendSlave(uint slotNr, uint moduleIdent, string name)
        {
            return AppendModule(new EcEniGatewayBk1120Slave(this), slotNr, moduleIdent, name);
        }

        protected override EcEniGatewaySlave CreateModule(uint slotNr, uint moduleIdent, string name)
        {
            return AppendSlave(slotNr, moduleIdent, name);
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            // Both settings share index 0x0001 as sub entries 0 and 1. WriteOdEntries matches by
            // position, so the order of these fields is part of the format. The slot fields follow
            // from 0x1000.
            yield return Field(0x0001, nameof(Settings), nameof(Settings.Activated), OdDataType.Bool, () => ToOd(Settings.Activated), v => Settings.Activated = FromOdBool(v));
            yield return Field(0x0001, nameof(Settings), nameof(Settings.CheckAtStartup), OdDataType.Bool, () => ToOd(Settings.CheckAtStartup), v => Settings.CheckAtStartup = FromOdBool(v));
            foreach (OdField field in base.GetOdFields())
            {
                yield return field;
            }
        }

        /// <summary>
        /// Written settings are applied through UpdateSettings instead of the base handling.
        /// </summary>
        protected override void OnOdEntriesWritten(bool skipUpdateDependencies)
        {
            UpdateSettings(skipUpdateDependencies);
        }
    }

    public class EcEniGatewayBk1120Slave : EcEniGatewaySlave
    {
        public EcEniGatewayBk1120Slave(EcEniGatewayBk1120 gateway)
            : base(gateway)
        {
        }

        public static List<EcEniSlavePdo.Pdo> GetPdosOfModule(EcEniSlave slave, EcEniGatewayBk1120.Bk1120CatalogDevice catalogDevice)
        {
            return EcEniGatewaySlotted.GetPdosOfCatalogDevice(slave, catalogDevice);
        }
    }

    /// <summary>
    /// The PROFINET device terminal: the submodules of the PROFINET controller's view are its
    /// modules.
    /// </summary>
    public class EcEniGatewayEl66310010 : EcEniGatewaySlotted
    {
        public class El66310010CatalogDevice : ModuleCatalogDevice
        {
            public uint IdentNumber { get; set; }

            public uint ModuleIdentNumber { get; set; }

            public uint SubModuleIdentNumber { get; set; }
        }

        public class El66310010Settings : GatewaySettings
        {
            public SeldaLor.EcGatewayEl66310010.EModuleDapVersion ModuleDapVersion { get; set; }

            public string StationName { get; set; }

            public string IpAddress { get; set; }

            public string Subnet { get; set; }

            public string Gateway { get; set; }
        }

        private readonly List<CatalogDevice> catalog = new List<CatalogDevice>();

        public El66310010Settings Settings { get; private set; }

        protected override GatewaySettings BaseSettings
        {
            get { return Settings; }
        }

        public EcEniGatewayEl66310010(EcEniSlave slave)
            : base(slave, EGatewayType.EL6631_0010)
        {
            // The strings start empty so their getters never hand null to the object dictionary.
            Settings = new El66310010Settings { Activated = true, StationName = string.Empty, IpAddress = string.Empty, Subnet = string.Empty, Gateway = string.Empty };
            ReadSettingsFromSlave();
        }

        public override List<CatalogDevice> GetCatalogDevices()
        {
            return catalog;
        }

        public EcEniGatewayEl66310010Slave AppendSlave(uint slotNr, uint moduleIdent, string name)
        {
            return AppendModule(new EcEniGatewayEl66310010Slave(this), slotNr, moduleIdent, name);
        }

        protected override EcEniGatewaySlave CreateModule(uint slotNr, uint moduleIdent, string name)
        {
            return AppendSlave(slotNr, moduleIdent, name);
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            // Sub entries of 0x8001 are numbered in this order (0 to 4); reordering them shifts
            // which text goes into which setting.
            yield return Field(0x0001, nameof(Settings), nameof(Settings.Activated), OdDataType.Bool, () => ToOd(Settings.Activated), v => Settings.Activated = FromOdBool(v));
            // The enum is stored as its integer value. A written value is parsed as long and cast,
            // without checking that it is defined.
            yield return Field(0x8001, nameof(Settings), nameof(Settings.ModuleDapVersion), OdDataType.UInt, () => ToOd((long)Settings.ModuleDapVersion), v => Settings.ModuleDapVersion = (SeldaLor.EcGatewayEl66310010.EModuleDapVersion)FromOdInt(v));
            yield return Field(0x8001, nameof(Settings), nameof(Settings.StationName), OdDataType.String, () => Settings.StationName, v => Settings.StationName = v);
            yield return Field(0x8001, nameof(Settings), nameof(Settings.IpAddress), OdDataType.String, () => Settings.IpAddress, v => Settings.IpAddress = v);
            yield return Field(0x8001, nameof(Settings), nameof(Settings.Subnet), OdDataType.String, () => Settings.Subnet, v => Settings.Subnet = v);
            yield return Field(0x8001, nameof(Settings), nameof(Settings.Gateway), OdDataType.String, () => Settings.Gateway, v => Settings.Gateway = v);
            foreach (OdField field in base.GetOdFields())
            {
                yield return field;
            }
        }

        protected override void OnOdEntriesWritten(bool skipUpdateDependencies)
        {
            UpdateSettings(skipUpdateDependencies);
        }
    }

    public class EcEniGatewayEl66310010Slave : EcEniGatewaySlave
    {
        public EcEniGatewayEl66310010Slave(EcEniGatewayEl66310010 gateway)
            : base(gateway)
        {
        }

        public static List<EcEniSlavePdo.Pdo> GetPdosOfModule(EcEniSlave slave, EcEniGatewayEl66310010.El66310010CatalogDevice catalogDevice)
        {
            return EcEniGatewaySlotted.GetPdosOfCatalogDevice(slave, catalogDevice);
        }
    }

    #endregion

    #region IO-Link master (EL6224)

    /// <summary>
    /// The IO-Link master: one device per port, described by the device description file loaded
    /// for it.
    /// </summary>
    public class EcEniGatewayEl6224 : EcEniGateway
    {
        /// <summary>
        /// Number of IO-Link ports.
        /// </summary>
        public const uint PortCount = 4;

        public GatewaySettings Settings { get; private set; }

        protected override GatewaySettings BaseSettings
        {
            get { return Settings; }
        }

        public EcEniGatewayEl6224(EcEniSlave slave)
            : base(slave, EGatewayType.EL6224)
        {
            Settings = new GatewaySettings { Activated = true };
            ReadSettingsFromSlave();
            // The four port devices exist from construction on. Ports are numbered 1 to 4 in the
            // tree.
            for (uint port = 1; port <= PortCount; port++)
            {
                var device = new EcEniGatewayEl6224Slave(this) { Name = string.Format("{0} {1}", ResourceStrings.EcEl6224SlaveName(), port) };
                Children.Add(device);
                Tree.Add(this, device, port);
            }
        }

        protected override IEnumerable<EGatewayFeature> GetFeatures()
        {
            return base.GetFeatures().Concat(new[] { EGatewayFeature.AccelerateProcessImageUpdates });
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            yield return Field(0x0001, nameof(Settings), nameof(Settings.Activated), OdDataType.Bool, () => ToOd(Settings.Activated), v => Settings.Activated = FromOdBool(v));
        }

        protected override void OnOdEntriesWritten(bool skipUpdateDependencies)
        {
            UpdateSettings(skipUpdateDependencies);
        }

        /// <summary>
        /// The process image of a port device is the PDO set its description gives.
        /// </summary>
        public override void UpdateGatewaySlaveDependencies(EcEniGatewayDevice device, bool skipUpdateDependencies = false)
        {
            var port = device as EcEniGatewayEl6224Slave;
            if (port != null)
            {
                port.ProcessImagePdos.Clear();
                // The description's PDOs are cloned, so changes to the process image leave
                // port.Pdos as it is.
                port.ProcessImagePdos.AddRange(port.Pdos.Select(p => p.Clone()));
            }
            base.UpdateGatewaySlaveDependencies(device, skipUpdateDependencies);
        }
    }

    public class EcEniGatewayEl6224Slave : EcEniGatewaySlave
    {
        /// <summary>
        /// The device description file of the IO-Link device.
        /// </summary>
        public byte[] Content { get; set; }

        public uint DeviceId { get; set; }

        public uint VendorId { get; set; }

        public string DeviceName { get; set; }

        public string Filename { get; set; }

        public List<EcEniSlavePdo.Pdo> Pdos { get; private set; }

        public List<EcEniSlaveCoe.InitCmd> InitCmds { get; private set; }

        public EcEniGatewayEl6224Slave(EcEniGatewayEl6224 gateway)
            : base(gateway)
        {
            Pdos = new List<EcEniSlavePdo.Pdo>();
            InitCmds = new List<EcEniSlaveCoe.InitCmd>();
            CatalogDevice = CreateEmptyCatalogDevice();
        }

        public static EcEniGateway.CatalogDevice CreateEmptyCatalogDevice()
        {
            // Id "0" marks a port that has no description loaded.
            return new EcEniGateway.CatalogDevice { Id = "0", Name = ResourceStrings.EcEl6224SlaveName(), Description = string.Empty };
        }

        /// <summary>
        /// Takes the device identity from the loaded description: the catalog entry names the
        /// device and its ids.
        /// </summary>
        public void LoadCatalogData()
        {
            // Without content the port is reset fully, including its PDOs and init commands.
            if (Content == null || Content.Length == 0)
            {
                CatalogDevice = CreateEmptyCatalogDevice();
                Pdos.Clear();
                InitCmds.Clear();
                return;
            }
            // Pdos and InitCmds are left as they are here. With no DeviceName, the name comes from
            // the file, so "Sensor.xml" gives "Sensor".
            CatalogDevice = new EcEniGateway.CatalogDevice
            {
                Id = DeviceId.ToString(),
                Name = string.IsNullOrEmpty(DeviceName) ? Path.GetFileNameWithoutExtension(Filename ?? string.Empty) : DeviceName,
                Description = Filename
            };
        }

        public override EcEniGatewayDevice.OdAction[] GetOdActions()
        {
            // This targets sub entry 0 of 0x1000, which is the Filename field, so starting the
            // action runs LoadFile.
            var action = new OdAction { Name = EGatewayAction.LoadModuleFile, OdIndex = 0x1000, OdSubIndex = 0 };
            action.AddInfo["Name"] = ResourceStrings.EcEl6224SlaveName();
            action.AddInfo["Extensions"] = "*.xml";
            return new[] { action };
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            yield return Field(0x1000, nameof(Filename), nameof(Filename), OdDataType.String, () => Filename ?? string.Empty, v => LoadFile(v));
            yield return Field(0x1000, nameof(Filename), nameof(DeviceName), OdDataType.String, () => DeviceName ?? string.Empty, null);
        }

        private void LoadFile(string fileName)
        {
            // An empty name unloads the description.
            if (string.IsNullOrEmpty(fileName))
            {
                Content = null;
                Filename = null;
            }
            else if (!string.Equals(fileName, Filename) && File.Exists(fileName))
            {
                Content = File.ReadAllBytes(fileName);
                Filename = fileName;
            }
            // Runs in every case, so the catalog entry always follows the state left above.
            LoadCatalogData();
        }
    }

    #endregion
}
