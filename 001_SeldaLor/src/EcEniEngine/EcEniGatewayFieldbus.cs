using System;
using System.Collections.Generic;
using System.Linq;
using ResourceStrings = SeldaLor.AppStrings.ResourceStrings;

// The field bus gateways: PROFIBUS (EL6731 master, EL6731-0010 slave), CANopen (EL6751 master,
// EL6751-0010 slave) and DeviceNet (EL6752 master, EL6752-0010 slave).
namespace EcEniEngine
{
    #region PROFIBUS

    /// <summary>
    /// Shared base of the PROFIBUS master and slave terminals. Its children are slaves and their
    /// modules, and its settings are read from the slave at construction.
    /// </summary>
    public class EcEniGatewayEl6731Base : EcEniGateway
    {
        public class El6731Settings : GatewaySettings
        {
            public byte StationAddress { get; set; }

            public byte Baudrate { get; set; }

            public ushort SlotTime { get; set; }

            public ushort MinTsdr { get; set; }

            public ushort MaxTsdr { get; set; }

            public byte QuietTime { get; set; }

            public byte SetupTime { get; set; }

            public uint TargetTokenRotationTime { get; set; }

            public byte GapUpdateFactor { get; set; }

            public byte Hsa { get; set; }

            public byte MaxRetryLimit { get; set; }

            public ushort MinSlaveInterval { get; set; }

            public ushort DataControlTime { get; set; }

            public byte OperateDelay { get; set; }

            public uint CycleTime { get; set; }
        }

        /// <summary>
        /// A module of a PROFIBUS slave; its configuration bytes give its inputs and outputs.
        /// </summary>
        public class El6731CatalogDevice : CatalogDevice
        {
            /// <summary>
            /// The 1-based position of the module in its slave's list.
            /// </summary>
            public uint ModuleIndex { get; set; }

            /// <summary>
            /// The configuration bytes, read as GetPdosOfModule describes.
            /// </summary>
            public byte[] Config { get; set; }
        }

        public El6731Settings Settings { get; private set; }

        protected override GatewaySettings BaseSettings
        {
            get { return Settings; }
        }

        protected EcEniGatewayEl6731Base(EcEniSlave slave, EGatewayType type)
            : base(slave, type)
        {
            // Settings is assigned before ReadSettingsFromSlave so that BaseSettings is not null
            // during that call.
            Settings = new El6731Settings { Activated = true };
            ReadSettingsFromSlave();
        }

        public void AddSlave(EcEniGatewayEl6731BaseSlave slave)
        {
            Children.Add(slave);
        }

        public void AddModule(EcEniGatewayEl6731BaseModule module)
        {
            Children.Add(module);
        }

        public override List<CatalogDevice> GetCatalogDevices()
        {
            // The catalog is made of the modules of all slave children, with one group per slave.
            // Slaves without modules add nothing, and module children are not looked at.
            return Children.OfType<EcEniGatewayEl6731BaseSlave>()
                .SelectMany(s => CreateCatalogModulesOfSlave(s.Name, s.Modules))
                .ToList();
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            El6731Settings s = Settings;
            // Activated sits at 0x0001, apart from the bus parameters at 0x1000.
            yield return Field(0x0001, nameof(Settings), nameof(s.Activated), OdDataType.Bool, () => ToOd(s.Activated), v => s.Activated = FromOdBool(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.StationAddress), OdDataType.UInt, () => ToOd(s.StationAddress), v => s.StationAddress = (byte)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.Baudrate), OdDataType.UInt, () => ToOd(s.Baudrate), v => s.Baudrate = (byte)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.SlotTime), OdDataType.UInt, () => ToOd(s.SlotTime), v => s.SlotTime = (ushort)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.MinTsdr), OdDataType.UInt, () => ToOd(s.MinTsdr), v => s.MinTsdr = (ushort)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.MaxTsdr), OdDataType.UInt, () => ToOd(s.MaxTsdr), v => s.MaxTsdr = (ushort)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.QuietTime), OdDataType.UInt, () => ToOd(s.QuietTime), v => s.QuietTime = (byte)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.SetupTime), OdDataType.UInt, () => ToOd(s.SetupTime), v => s.SetupTime = (byte)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.TargetTokenRotationTime), OdDataType.UInt, () => ToOd(s.TargetTokenRotationTime), v => s.TargetTokenRotationTime = (uint)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.GapUpdateFactor), OdDataType.UInt, () => ToOd(s.GapUpdateFactor), v => s.GapUpdateFactor = (byte)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.Hsa), OdDataType.UInt, () => ToOd(s.Hsa), v => s.Hsa = (byte)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.MaxRetryLimit), OdDataType.UInt, () => ToOd(s.MaxRetryLimit), v => s.MaxRetryLimit = (byte)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.MinSlaveInterval), OdDataType.UInt, () => ToOd(s.MinSlaveInterval), v => s.MinSlaveInterval = (ushort)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.DataControlTime), OdDataType.UInt, () => ToOd(s.DataControlTime), v => s.DataControlTime = (ushort)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.OperateDelay), OdDataType.UInt, () => ToOd(s.OperateDelay), v => s.OperateDelay = (byte)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.CycleTime), OdDataType.UInt, () => ToOd(s.CycleTime), v => s.CycleTime = (uint)FromOdUInt(v));
        }

        protected override void OnOdEntriesWritten(bool skipUpdateDependencies)
        {
            UpdateSettings(skipUpdateDependencies);
        }

        /// <summary>
        /// A module's process image follows from its configuration bytes.
        /// </summary>
        public override void UpdateGatewaySlaveDependencies(EcEniGatewayDevice device, bool skipUpdateDependencies = false)
        {
            var module = device as EcEniGatewayEl6731BaseModule;
            var catalogDevice = device != null ? device.CatalogDevice as El6731CatalogDevice : null;
            // Any device other than an El6731 module with an El6731 catalog device keeps its
            // process image unchanged.
            if (module != null && catalogDevice != null)
            {
                // The module's tree entry links it to its slave. A module not yet in the tree gets
                // an empty slave name, so its PDOs are named ".ModuleName".
                SeldaLor.EcTree.IEntry entry = Tree.Entries.FirstOrDefault(e => ReferenceEquals(e.Src, module));
                var parent = entry != null ? entry.Dst as EcEniGatewayDevice : null;
                // Cleared first so that repeated updates replace the process image instead of
                // adding to it.
                module.ProcessImagePdos.Clear();
                module.ProcessImagePdos.AddRange(GetPdosOfModule(Slave, parent != null ? parent.Name : string.Empty, catalogDevice));
            }
            // The base update runs for every device, module or not, after the process image is
            // set.
            base.UpdateGatewaySlaveDependencies(device, skipUpdateDependencies);
        }

        /// <summary>
        /// One catalog entry per module of the slave, numbered from 1; the slave's name is the
        /// group of its modules.
        /// </summary>
        public static List<CatalogDevice> CreateCatalogModulesOfSlave(string slaveName, List<EcEniGatewayEl6731BaseSlave.El6731SlaveModule> modules)
        {
            // Every group has Id "0", so slaves are told apart by name.
            var group = new CatalogDevice { Id = "0", Name = slaveName };
            var result = new List<CatalogDevice>();
            // A null module list gives an empty catalog.
            if (modules == null)
            {
                return result;
            }
            // GetPrmDataOfModule reads gsdFile.Modules[ModuleIndex - 1], so the numbering starts
            // at 1 and follows the order of the modules list.
            uint moduleIndex = 1;
            foreach (EcEniGatewayEl6731BaseSlave.El6731SlaveModule module in modules)
            {
                result.Add(new El6731CatalogDevice
                {
                    Id = module.Id.ToString(),
                    Name = module.Name,
                    Group = group,
                    ModuleIndex = moduleIndex++,
                    Config = module.Config
                });
            }
            return result;
        }

        /// <summary>
        /// The PDOs of a module from its configuration bytes: bits 0-3 give the length - 1, bit 6
        /// word units, bits 4-5 the direction (1 input, 2 output, 3 both).
        /// </summary>
        public static List<EcEniSlavePdo.Pdo> GetPdosOfModule(EcEniSlave slave, string slaveName, El6731CatalogDevice device)
        {
            var pdos = new List<EcEniSlavePdo.Pdo>();
            if (device == null || device.Config == null)
            {
                return pdos;
            }
            uint inputBits = 0;
            uint outputBits = 0;
            foreach (byte config in device.Config)
            {
                // Bits 4-5 of a configuration byte give the direction: 1 input, 2 output, 3 both.
                // A direction of 0 adds to neither sum, and bit 7 is not looked at.
                uint direction = (uint)(config >> 4) & 0x03;
                // Bits 0-3 hold the length minus one, and bit 6 switches the unit from bytes to
                // 16-bit words. 0x23 is an output of (3 + 1) * 8 = 32 bits. 0x73 adds (3 + 1) * 16
                // = 64 bits to both inputs and outputs.
                uint bits = (uint)((config & 0x0F) + 1) * ((config & 0x40) != 0 ? 16u : 8u);
                if ((direction & 0x01) != 0)
                {
                    inputBits += bits;
                }
                if ((direction & 0x02) != 0)
                {
                    outputBits += bits;
                }
            }
            string name = string.Format("{0}.{1}", slaveName, device.Name);
            // All configuration bytes of one module add into a single input PDO and a single
            // output PDO. A direction whose bits total zero gets no PDO.
            if (inputBits > 0)
            {
                // The module index goes into both numbers: module 2 gets input PDO 0x1A02 with
                // entry object 0x6020, and output PDO 0x1602 with 0x7020.
                pdos.Add(CreatePdo(0x1A00 + device.ModuleIndex, 0x6000 + device.ModuleIndex * 0x10, name, inputBits, false));
            }
            if (outputBits > 0)
            {
                pdos.Add(CreatePdo(0x1600 + device.ModuleIndex, 0x7000 + device.ModuleIndex * 0x10, name, outputBits, true));
            }
            return pdos;
        }

        internal static EcEniSlavePdo.Pdo CreatePdo(uint pdoIndex, uint entryIndex, string name, uint bits, bool isOutput)
        {
            var pdo = new EcEniSlavePdo.Pdo { Index = pdoIndex, Name = name, BitLen = bits, IsOutput = isOutput };
            // Each PDO has a single entry at subindex 1 that spans the whole PDO.
            pdo.PdoEntries.Add(new EcEniSlavePdo.PdoEntry { Index = entryIndex, Subindex = 1, Name = name, BitLen = bits });
            return pdo;
        }

        /// <summary>
        /// The parameter data of a slave given by its device description.
        /// </summary>
        public static List<EcEniGatewayEl6731BaseSlave.El6731SlavePrmData> GetPrmDataOfSlave(EcGsdFile gsdFile)
        {
            // A null file gives an empty list.
            return CreatePrmData(gsdFile, gsdFile != null ? gsdFile.ExtUserPrmDataRefs : null);
        }

        /// <summary>
        /// The parameter data of a module given by the slave's device description (the module at
        /// the catalog device's 1-based module index).
        /// </summary>
        public static List<EcEniGatewayEl6731BaseSlave.El6731SlavePrmData> GetPrmDataOfModule(EcGsdFile gsdFile, El6731CatalogDevice device)
        {
            // A ModuleIndex of 0, or one beyond the module count of the file, gives an empty list
            // instead of an index error.
            bool known = gsdFile != null && device != null && device.ModuleIndex >= 1 && device.ModuleIndex <= gsdFile.Modules.Count;
            return CreatePrmData(gsdFile, known ? gsdFile.Modules[(int)device.ModuleIndex - 1].ExtUserPrmDataRefs : null);
        }

        /// <summary>
        /// One entry per placed parameter in file order, with the default value and value texts of
        /// its definition; a parameter without definition is left out.
        /// </summary>
        private static List<EcEniGatewayEl6731BaseSlave.El6731SlavePrmData> CreatePrmData(EcGsdFile gsdFile, List<EcGsdFile.ExtUserPrmDataRef> prmRefs)
        {
            var result = new List<EcEniGatewayEl6731BaseSlave.El6731SlavePrmData>();
            if (prmRefs == null)
            {
                return result;
            }
            // gsdFile is only used past the null check of prmRefs, and both callers pass null
            // references whenever gsdFile is null.
            foreach (EcGsdFile.ExtUserPrmDataRef prmRef in prmRefs)
            {
                EcGsdFile.ExtUserPrmData definition;
                // A reference without a definition is skipped. Position takes result.Count, so
                // positions stay consecutive from 0 even when entries are skipped.
                if (!gsdFile.ExtUserPrmDataDefinitions.TryGetValue(prmRef.Reference, out definition))
                {
                    continue;
                }
                // Without a text reference, or with one the file does not define, texts stays null
                // and EnumValues becomes an empty dictionary.
                Dictionary<string, string> texts = null;
                if (definition.PrmTextRef.HasValue)
                {
                    gsdFile.PrmTexts.TryGetValue(definition.PrmTextRef.Value, out texts);
                }
                result.Add(new EcEniGatewayEl6731BaseSlave.El6731SlavePrmData
                {
                    Id = definition.Reference,
                    Name = definition.Name,
                    TextRef = definition.PrmTextRef.GetValueOrDefault(),
                    Type = definition.DataType,
                    Value = definition.DefaultValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    EnumValues = texts ?? new Dictionary<string, string>(),
                    BitStart = definition.BitStart,
                    Offset = prmRef.Offset,
                    Position = (uint)result.Count
                });
            }
            return result;
        }
    }

    /// <summary>
    /// A PROFIBUS slave below the terminal. Modules and PrmData start empty, and GsdContent stays
    /// null until it is set.
    /// </summary>
    public class EcEniGatewayEl6731BaseSlave : EcEniGatewaySlave
    {
        public class El6731SlaveModule
        {
            public uint Id { get; set; }

            public string Name { get; set; }

            public byte[] Config { get; set; }
        }

        /// <summary>
        /// A module taken from the slave's device description.
        /// </summary>
        public class El6731SlaveModuleGsd : El6731SlaveModule
        {
        }

        public class El6731SlavePrmData
        {
            public uint Id { get; set; }

            public string Name { get; set; }

            public uint TextRef { get; set; }

            public string Type { get; set; }

            public string Value { get; set; }

            public Dictionary<string, string> EnumValues { get; set; }

            public uint BitStart { get; set; }

            public uint Offset { get; set; }

            public uint Position { get; set; }
        }

        public class El6731SlaveSettings
        {
            public ushort StationNo { get; set; }

            public string GsdFile { get; set; }

            public uint IdentNo { get; set; }

            public byte MaxDiagDataLength { get; set; }

            public byte MaxChannelDataLength { get; set; }

            public ushort C1Timeout { get; set; }

            public byte[] GsdContent { get; set; }

            public sbyte ChangeOfDpInputs { get; set; }
        }

        public El6731SlaveSettings Settings { get; private set; }

        public List<El6731SlaveModule> Modules { get; set; }

        public List<El6731SlavePrmData> PrmData { get; set; }

        public EcGsdFile GsdContent { get; set; }

        public EcEniGatewayEl6731BaseSlave(EcEniGatewayEl6731Base gateway)
            : base(gateway)
        {
            Settings = new El6731SlaveSettings();
            Modules = new List<El6731SlaveModule>();
            PrmData = new List<El6731SlavePrmData>();
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            El6731SlaveSettings s = Settings;
            yield return Field(0x8000, nameof(Settings), nameof(s.StationNo), OdDataType.UInt, () => ToOd(s.StationNo), v => s.StationNo = (ushort)FromOdUInt(v));
            yield return Field(0x8000, nameof(Settings), nameof(s.IdentNo), OdDataType.UInt, () => ToOd(s.IdentNo), v => s.IdentNo = (uint)FromOdUInt(v));
            // ChangeOfDpInputs is signed and goes through FromOdInt, unlike the other settings.
            yield return Field(0x8000, nameof(Settings), nameof(s.ChangeOfDpInputs), OdDataType.Int, () => ToOd(s.ChangeOfDpInputs), v => s.ChangeOfDpInputs = (sbyte)FromOdInt(v));
            yield return Field(0x8000, nameof(Settings), nameof(s.MaxDiagDataLength), OdDataType.UInt, () => ToOd(s.MaxDiagDataLength), v => s.MaxDiagDataLength = (byte)FromOdUInt(v));
            yield return Field(0x8000, nameof(Settings), nameof(s.MaxChannelDataLength), OdDataType.UInt, () => ToOd(s.MaxChannelDataLength), v => s.MaxChannelDataLength = (byte)FromOdUInt(v));
            yield return Field(0x8000, nameof(Settings), nameof(s.C1Timeout), OdDataType.UInt, () => ToOd(s.C1Timeout), v => s.C1Timeout = (ushort)FromOdUInt(v));
        }
    }

    /// <summary>
    /// A module placed below a PROFIBUS slave. Its parameter data comes from the slave's device
    /// description.
    /// </summary>
    public class EcEniGatewayEl6731BaseModule : EcEniGatewaySlave
    {
        public List<EcEniGatewayEl6731BaseSlave.El6731SlavePrmData> PrmData { get; set; }

        public EcEniGatewayEl6731BaseModule(EcEniGatewayEl6731Base gateway)
            : base(gateway)
        {
            PrmData = new List<EcEniGatewayEl6731BaseSlave.El6731SlavePrmData>();
        }

        /// <summary>
        /// Takes the parameter data of the module from its slave's device description.
        /// </summary>
        public void LoadCatalogData(EcEniGatewayEl6731BaseSlave parentSlave)
        {
            // Cleared first so that loading again replaces the list. A slave without a device
            // description leaves it empty.
            PrmData.Clear();
            if (parentSlave != null && parentSlave.GsdContent != null)
            {
                PrmData.AddRange(EcEniGatewayEl6731Base.GetPrmDataOfModule(parentSlave.GsdContent, CatalogDevice as EcEniGatewayEl6731Base.El6731CatalogDevice));
            }
        }
    }

    /// <summary>
    /// The PROFIBUS master terminal.
    /// </summary>
    public class EcEniGatewayEl6731 : EcEniGatewayEl6731Base
    {
        public EcEniGatewayEl6731(EcEniSlave slave)
            : base(slave, EGatewayType.EL6731)
        {
        }
    }

    public class EcEniGatewayEl6731Slave : EcEniGatewayEl6731BaseSlave
    {
        public EcEniGatewayEl6731Slave(EcEniGatewayEl6731 gateway)
            : base(gateway)
        {
        }
    }

    public class EcEniGatewayEl6731Module : EcEniGatewayEl6731BaseModule
    {
        public EcEniGatewayEl6731Module(EcEniGatewayEl6731 gateway)
            : base(gateway)
        {
        }
    }

    /// <summary>
    /// The PROFIBUS slave terminal: the modules its master configures fill its process image.
    /// </summary>
    public class EcEniGatewayEl67310010 : EcEniGatewayEl6731Base
    {
        /// <summary>
        /// Module sizes of a slave without device description, in bytes.
        /// </summary>
        private static readonly byte[] ModuleSizes = { 1, 2, 4, 8, 16 };

        /// <summary>
        /// Whether the modules are set through slots of the terminal itself.
        /// </summary>
        public bool SlotModuleInterface { get; set; }

        public EcEniGatewayEl67310010(EcEniSlave slave)
            : base(slave, EGatewayType.EL6731_0010)
        {
        }

        /// <summary>
        /// The standard modules of a slave without device description: byte modules of each size
        /// for inputs and for outputs.
        /// </summary>
        public static void GenerateModulesOfNoGsdSlave(string slaveName, List<EcEniGatewayEl6731BaseSlave.El6731SlaveModule> modules)
        {
            // Modules are appended; the list is not cleared first.
            if (modules == null)
            {
                return;
            }
            uint id = 1;
            foreach (byte direction in new byte[] { 0x10, 0x20 })
            {
                // Sizes must stay within 1-16, the range that the 4 length bits of a configuration
                // byte carry.
                foreach (byte size in ModuleSizes)
                {
                    // The single configuration byte holds the direction and the size minus one.
                    // In16 is 0x10 | 0x0F = 0x1F, 16 bytes of input, and Out8 is 0x20 | 0x07 =
                    // 0x27, 64 output bits. Ids 1-5 are In1-In16 and ids 6-10 are Out1-Out16.
                    modules.Add(new EcEniGatewayEl6731BaseSlave.El6731SlaveModule
                    {
                        Id = id++,
                        Name = string.Format("{0} {1}{2}", slaveName, direction == 0x10 ? "In" : "Out", size),
                        Config = new[] { (byte)(direction | (size - 1)) }
                    });
                }
            }
        }

        protected override IEnumerable<EGatewayFeature> GetFeatures()
        {
            return base.GetFeatures().Concat(new[] { EGatewayFeature.ESmf });
        }

        public override GatewaySlotModuleData ReadSlotModuleData()
        {
            var data = new GatewaySlotModuleData();
            List<CatalogDevice> catalog = GetCatalogDevices();
            var module = new GatewayModule { Name = Name };
            module.ModuleEntries.AddRange(catalog.Select(c => new GatewayModuleEntry { Name = c.Name }));
            data.Modules.Add(module);
            List<EcEniGatewayEl6731BaseModule> modules = Children.OfType<EcEniGatewayEl6731BaseModule>().ToList();
            // The loop runs once past the last module, so the list always ends with one empty slot
            // for placing a new module. Slots are numbered from 1 in the order of Children.
            for (int i = 0; i <= modules.Count; i++)
            {
                // The resource string is used as a format, with the 1-based slot number as its
                // only argument.
                var slot = new GatewaySlot { Index = (uint)i + 1, Name = string.Format(ResourceStrings.TreeNameRedUnknownModule(), i + 1) };
                data.Slots.Add(slot);
                if (i < modules.Count && modules[i].CatalogDevice != null)
                {
                    // The slot is paired with the first catalog entry of the same name. A module
                    // without a catalog device leaves its slot unpaired.
                    data.Pairs[slot] = module.ModuleEntries.FirstOrDefault(e => e.Name == modules[i].CatalogDevice.Name);
                }
            }
            return data;
        }

        public override bool ApplySlot(GatewaySlot slot, GatewayModuleEntry moduleEntry, bool skipUpdateDependencies = false)
        {
            // The catalog entry is matched by name and the first match wins. The module is always
            // placed below the first slave child.
            CatalogDevice catalogDevice = moduleEntry != null ? GetCatalogDevices().FirstOrDefault(c => c.Name == moduleEntry.Name) : null;
            EcEniGatewayEl6731BaseSlave parent = Children.OfType<EcEniGatewayEl6731BaseSlave>().FirstOrDefault();
            // Returns false and changes nothing when the slot, the catalog entry or a slave child
            // is missing.
            if (slot == null || catalogDevice == null || parent == null)
            {
                return false;
            }
            // Clearing with skipUpdateDependencies true keeps the slot at one module and leaves
            // the dependency update to the single call at the end.
            ClearSlot(slot, true);
            var module = new EcEniGatewayEl67310010Module(this) { Name = moduleEntry.Name, CatalogDevice = catalogDevice };
            module.LoadCatalogData(parent);
            AddModule(module);
            // The tree entry's type data is the slot index, and ClearSlot finds the modules of a
            // slot by it.
            Tree.Add(parent, module, slot.Index);
            // This must follow AddModule and Tree.Add, because the update looks up the module's
            // tree entry to name its PDOs after the parent slave. It passes true so that only
            // UpdateGatewayDependencies below applies the caller's flag.
            UpdateGatewaySlaveDependencies(module, true);
            UpdateGatewayDependencies(skipUpdateDependencies);
            return true;
        }

        public override bool ClearSlot(GatewaySlot slot, bool skipUpdateDependencies = false)
        {
            if (slot == null)
            {
                return false;
            }
            // ToList takes a copy because the loop removes entries from Tree.Entries. The method
            // returns true even when the slot held nothing.
            foreach (SeldaLor.EcTree.IEntry entry in Tree.Entries.Where(e => e.TypeDataAsUint == slot.Index && e.Src is EcEniGatewayEl6731BaseModule).ToList())
            {
                Tree.Remove(entry);
                Children.Remove(entry.Src as EcEniGatewayDevice);
            }
            UpdateGatewayDependencies(skipUpdateDependencies);
            return true;
        }
    }

    public class EcEniGatewayEl67310010Slave : EcEniGatewayEl6731BaseSlave
    {
        public EcEniGatewayEl67310010Slave(EcEniGatewayEl67310010 gateway)
            : base(gateway)
        {
        }
    }

    public class EcEniGatewayEl67310010Module : EcEniGatewayEl6731BaseModule
    {
        public EcEniGatewayEl67310010Module(EcEniGatewayEl67310010 gateway)
            : base(gateway)
        {
        }
    }

    #endregion

    #region CANopen

    /// <summary>
    /// The CANopen master terminal, and also the base of the slave terminal, which keeps its
    /// features and catalog.
    /// </summary>
    public class EcEniGatewayEl6751 : EcEniGateway
    {
        public class El6751Settings : GatewaySettings
        {
            public bool Control { get; set; }

            public bool Fixed { get; set; }

            public ushort CanBusParameterSet { get; set; }

            public byte MasterNodeAddress { get; set; }

            public byte Baudrate { get; set; }

            public ushort CobIdSync { get; set; }

            public ushort SyncCycleMultiplier { get; set; }

            public uint BustimingRegisters { get; set; }

            public bool PdoAlignBytes { get; set; }

            public byte TxPdoDelay { get; set; }

            public ushort CanMessageQueueSize { get; set; }

            public byte InputShiftTimeInPercent { get; set; }

            public bool UseAsCanInterface { get; set; }

            public byte TxQueueMessages { get; set; }

            public byte RxQueueMessages { get; set; }

            public byte CanQueue { get; set; }

            public byte QueueMode { get; set; }

            public bool TransactionNumber { get; set; }
        }

        public El6751Settings Settings { get; private set; }

        protected override GatewaySettings BaseSettings
        {
            get { return Settings; }
        }

        public EcEniGatewayEl6751(EcEniSlave slave)
            : this(slave, EGatewayType.EL6751)
        {
        }

        protected EcEniGatewayEl6751(EcEniSlave slave, EGatewayType type)
            : base(slave, type)
        {
            // Settings is assigned before ReadSettingsFromSlave so that BaseSettings is not null
            // during that call. CobIdSync starts at 0x80, the SYNC COB-ID of the CANopen
            // predefined connection set.
            Settings = new El6751Settings { Activated = true, CobIdSync = 0x80 };
            ReadSettingsFromSlave();
        }

        public void AddSlave(EcEniGatewayEl6751Slave slave)
        {
            Children.Add(slave);
        }

        /// <summary>
        /// The catalog entry of a CANopen slave with the given node id.
        /// </summary>
        public static CatalogDevice CreateCatalogSlave(ushort nodeId)
        {
            // Each call builds a new group object, so the group is shared only by name.
            return new CatalogDevice { Id = nodeId.ToString(), Name = ResourceStrings.EC_GN_EL6751_SLAVE, Group = new CatalogDevice { Id = "0", Name = ResourceStrings.EC_GN_EL6751_NODE_GROUP_NAME } };
        }

        /// <summary>
        /// The kinds of device a CANopen network is built from: slaves with their node,
        /// configuration and process data nodes, PDOs, variables, SDOs and filters.
        /// </summary>
        public override List<CatalogDevice> GetCatalogDevices()
        {
            // All groups have Id "0", and the entries get Ids "1" to "9" in list order.
            var nodes = new CatalogDevice { Id = "0", Name = ResourceStrings.EC_GN_EL6751_NODE_GROUP_NAME };
            var pdos = new CatalogDevice { Id = "0", Name = ResourceStrings.EC_GN_EL6751_PDO_GROUP_NAME };
            var variables = new CatalogDevice { Id = "0", Name = ResourceStrings.EC_GN_EL6751_VARIABLE_GROUP_NAME };
            var sdos = new CatalogDevice { Id = "0", Name = ResourceStrings.EC_GN_EL6751_SDO_GROUP_NAME };
            return new List<CatalogDevice>
            {
                new CatalogDevice { Id = "1", Name = ResourceStrings.EC_GN_EL6751_SLAVE, Group = nodes },
                new CatalogDevice { Id = "2", Name = ResourceStrings.EC_GN_EL6751_NODE_NODE, Group = nodes },
                new CatalogDevice { Id = "3", Name = ResourceStrings.EC_GN_EL6751_NODE_CONFIGURATION, Group = nodes },
                new CatalogDevice { Id = "4", Name = ResourceStrings.EC_GN_EL6751_NODE_PROCESS_DATA, Group = nodes },
                new CatalogDevice { Id = "5", Name = ResourceStrings.EC_GN_EL6751_PDO, Group = pdos },
                new CatalogDevice { Id = "6", Name = ResourceStrings.EC_GN_EL6751_RECEIVE_PDO, Group = pdos },
                new CatalogDevice { Id = "7", Name = ResourceStrings.EC_GN_EL6751_VARIABLE, Group = variables },
                new CatalogDevice { Id = "8", Name = ResourceStrings.EC_GN_EL6751_SDO, Group = sdos },
                new CatalogDevice { Id = "9", Name = ResourceStrings.EC_GN_EL6751_FILTER_INSTANCE, Group = nodes }
            };
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            El6751Settings s = Settings;
            yield return Field(0x0001, nameof(Settings), nameof(s.Activated), OdDataType.Bool, () => ToOd(s.Activated), v => s.Activated = FromOdBool(v));
            yield return Field(0x0001, nameof(Settings), nameof(s.Control), OdDataType.Bool, () => ToOd(s.Control), v => s.Control = FromOdBool(v));
            yield return Field(0x0001, nameof(Settings), nameof(s.Fixed), OdDataType.Bool, () => ToOd(s.Fixed), v => s.Fixed = FromOdBool(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.CanBusParameterSet), OdDataType.UInt, () => ToOd(s.CanBusParameterSet), v => s.CanBusParameterSet = (ushort)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.MasterNodeAddress), OdDataType.UInt, () => ToOd(s.MasterNodeAddress), v => s.MasterNodeAddress = (byte)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.Baudrate), OdDataType.UInt, () => ToOd(s.Baudrate), v => s.Baudrate = (byte)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.CobIdSync), OdDataType.UInt, () => ToOd(s.CobIdSync), v => s.CobIdSync = (ushort)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.SyncCycleMultiplier), OdDataType.UInt, () => ToOd(s.SyncCycleMultiplier), v => s.SyncCycleMultiplier = (ushort)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.BustimingRegisters), OdDataType.UInt, () => ToOd(s.BustimingRegisters), v => s.BustimingRegisters = (uint)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.PdoAlignBytes), OdDataType.Bool, () => ToOd(s.PdoAlignBytes), v => s.PdoAlignBytes = FromOdBool(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.TxPdoDelay), OdDataType.UInt, () => ToOd(s.TxPdoDelay), v => s.TxPdoDelay = (byte)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.CanMessageQueueSize), OdDataType.UInt, () => ToOd(s.CanMessageQueueSize), v => s.CanMessageQueueSize = (ushort)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.InputShiftTimeInPercent), OdDataType.UInt, () => ToOd(s.InputShiftTimeInPercent), v => s.InputShiftTimeInPercent = (byte)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.UseAsCanInterface), OdDataType.Bool, () => ToOd(s.UseAsCanInterface), v => s.UseAsCanInterface = FromOdBool(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.TxQueueMessages), OdDataType.UInt, () => ToOd(s.TxQueueMessages), v => s.TxQueueMessages = (byte)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.RxQueueMessages), OdDataType.UInt, () => ToOd(s.RxQueueMessages), v => s.RxQueueMessages = (byte)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.CanQueue), OdDataType.UInt, () => ToOd(s.CanQueue), v => s.CanQueue = (byte)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.QueueMode), OdDataType.UInt, () => ToOd(s.QueueMode), v => s.QueueMode = (byte)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_CAN_SETTINGS, nameof(s.TransactionNumber), OdDataType.Bool, () => ToOd(s.TransactionNumber), v => s.TransactionNumber = FromOdBool(v));
        }

        protected override IEnumerable<EGatewayFeature> GetFeatures()
        {
            return base.GetFeatures().Concat(new[] { EGatewayFeature.EGatewaySlaveEnumeration, EGatewayFeature.EFilterScan });
        }

        protected override void OnOdEntriesWritten(bool skipUpdateDependencies)
        {
            UpdateSettings(skipUpdateDependencies);
        }

        public override OdAction[] GetOdActions()
        {
            // The scan action sits at index 0x0001, subindex 0, next to Activated, Control and
            // Fixed.
            return new[] { new OdAction { Name = EGatewayAction.CanopenScanGateway, OdIndex = 0x0001, OdSubIndex = 0 } };
        }

        /// <summary>
        /// The filters of the gateway with their acceptance ranges.
        /// </summary>
        public override GatewayFilterData ReadFilterData()
        {
            var data = new GatewayFilterData();
            // One read-only root lists each filter child with its OD entries, the acceptance start
            // and end.
            var root = new GatewayFilter { Name = ResourceStrings.EC_GN_EL6751_FILTER_INSTANCE, ReadOnly = true };
            foreach (EcEniGatewayEl6751Filter filter in Children.OfType<EcEniGatewayEl6751Filter>())
            {
                var item = new GatewayFilter { Name = filter.Name };
                item.FilterSettings.AddRange(filter.ReadOdEntries());
                root.FilterChildrenCollection.Add(item);
            }
            data.FilterCollection.Add(root);
            return data;
        }

        /// <summary>
        /// A PDO carries the variables placed below it; its process image is one PDO whose entries
        /// are the variables.
        /// </summary>
        public override void UpdateGatewaySlaveDependencies(EcEniGatewayDevice device, bool skipUpdateDependencies = false)
        {
            var pdo = device as EcEniGatewayEl6751Pdo;
            if (pdo != null)
            {
                pdo.ProcessImagePdos.Clear();
                // Variables follow their position below the PDO, and that order sets their
                // subindices from 1.
                List<EcEniGatewayEl6751Variable> variables = Tree.Entries
                    .Where(e => ReferenceEquals(e.Dst, pdo))
                    .OrderBy(e => e.TypeDataAsUint)
                    .Select(e => e.Src as EcEniGatewayEl6751Variable)
                    .Where(v => v != null)
                    .ToList();
                // A PDO without variables gets no process image PDO.
                if (variables.Count > 0)
                {
                    bool isOutput = pdo.IsReceivePdo;
                    // The low 7 bits of the COB-ID pick the PDO number. COB-ID 0x185 is a transmit
                    // PDO and becomes 0x1A05 with entries in 0x6050. COB-ID 0x205 is a receive PDO
                    // and becomes 0x1605 with entries in 0x7050.
                    var eniPdo = new EcEniSlavePdo.Pdo { Index = (isOutput ? 0x1600u : 0x1A00u) + (pdo.Settings.CobId & 0x7F), Name = pdo.Name, IsOutput = isOutput };
                    uint subIndex = 1;
                    foreach (EcEniGatewayEl6751Variable variable in variables)
                    {
                        uint bits = EcEniGatewayEl6751Variable.GetBitSize(variable.DataType);
                        eniPdo.PdoEntries.Add(new EcEniSlavePdo.PdoEntry { Index = (isOutput ? 0x7000u : 0x6000u) + (pdo.Settings.CobId & 0x7F) * 0x10, Subindex = subIndex++, Name = variable.Name, BitLen = bits });
                        // The PDO length is the sum of its entries: an 8-bit and a 16-bit variable
                        // give subindices 1 and 2 and a total of 24 bits.
                        eniPdo.BitLen += bits;
                    }
                    pdo.ProcessImagePdos.Add(eniPdo);
                }
            }
            base.UpdateGatewaySlaveDependencies(device, skipUpdateDependencies);
        }
    }

    /// <summary>
    /// The CANopen slave terminal.
    /// </summary>
    public class EcEniGatewayEl67510010 : EcEniGatewayEl6751
    {
        public class El67510010Settings : GatewaySettings
        {
            public byte NodeId { get; set; }

            public byte Baudrate { get; set; }

            public uint CycleTime { get; set; }

            public uint ShiftTime { get; set; }

            public uint SyncCycleTime { get; set; }
        }

        /// <summary>
        /// This hides the El6751Settings that the base constructor created. Code that holds the
        /// gateway as EcEniGatewayEl6751 still reaches that object and not this one.
        /// </summary>
        public new El67510010Settings Settings { get; private set; }

        protected override GatewaySettings BaseSettings
        {
            get { return Settings; }
        }

        public EcEniGatewayEl67510010(EcEniSlave slave)
            : base(slave, EGatewayType.EL6751_0010)
        {
            // The base constructor has already run ReadSettingsFromSlave, at a time when this
            // class's Settings, which the BaseSettings override returns, was still null. The
            // settings are therefore created and read again here.
            Settings = new El67510010Settings { Activated = true, NodeId = 1 };
            ReadSettingsFromSlave();
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            El67510010Settings s = Settings;
            yield return Field(0x0001, nameof(Settings), nameof(s.Activated), OdDataType.Bool, () => ToOd(s.Activated), v => s.Activated = FromOdBool(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.NodeId), OdDataType.UInt, () => ToOd(s.NodeId), v => s.NodeId = (byte)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.Baudrate), OdDataType.UInt, () => ToOd(s.Baudrate), v => s.Baudrate = (byte)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.CycleTime), OdDataType.UInt, () => ToOd(s.CycleTime), v => s.CycleTime = (uint)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.ShiftTime), OdDataType.UInt, () => ToOd(s.ShiftTime), v => s.ShiftTime = (uint)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.SyncCycleTime), OdDataType.UInt, () => ToOd(s.SyncCycleTime), v => s.SyncCycleTime = (uint)FromOdUInt(v));
        }

        public override OdAction[] GetOdActions()
        {
            // The slave terminal offers no scan action.
            return new OdAction[0];
        }
    }

    public class EcEniGatewayEl6751Slave : EcEniGatewaySlave
    {
        public class El6751SlaveSettings
        {
            public ushort NodeId { get; set; }

            public ushort GuardTime { get; set; }

            public ushort LifeTimeFactor { get; set; }

            public bool UseHeartbeat { get; set; }

            public ushort SdoTimeout { get; set; }

            public ushort BootTimeout { get; set; }
        }

        public El6751SlaveSettings Settings { get; private set; }

        public EcEniGatewayEl6751Slave(EcEniGatewayEl6751 gateway)
            : base(gateway)
        {
            Settings = new El6751SlaveSettings();
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            El6751SlaveSettings s = Settings;
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_SLAVE, nameof(s.NodeId), OdDataType.UInt, () => ToOd(s.NodeId), v => s.NodeId = (ushort)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_SLAVE, nameof(s.GuardTime), OdDataType.UInt, () => ToOd(s.GuardTime), v => s.GuardTime = (ushort)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_SLAVE, nameof(s.LifeTimeFactor), OdDataType.UInt, () => ToOd(s.LifeTimeFactor), v => s.LifeTimeFactor = (ushort)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_SLAVE, nameof(s.UseHeartbeat), OdDataType.Bool, () => ToOd(s.UseHeartbeat), v => s.UseHeartbeat = FromOdBool(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_SLAVE, nameof(s.SdoTimeout), OdDataType.UInt, () => ToOd(s.SdoTimeout), v => s.SdoTimeout = (ushort)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_SLAVE, nameof(s.BootTimeout), OdDataType.UInt, () => ToOd(s.BootTimeout), v => s.BootTimeout = (ushort)FromOdUInt(v));
        }
    }

    /// <summary>
    /// A node below a CANopen slave that groups its configuration or process data.
    /// </summary>
    public class EcEniGatewayEl6751Node : EcEniGatewaySlave
    {
        public EcEniGatewayEl6751Node(EcEniGatewayEl6751 gateway)
            : base(gateway)
        {
        }
    }

    /// <summary>
    /// A CANopen PDO. Its COB-ID decides the direction and the PDO number in the process image.
    /// </summary>
    public class EcEniGatewayEl6751Pdo : EcEniGatewaySlave
    {
        public class El6751PdoSettings
        {
            public uint CobId { get; set; }

            public byte TransType { get; set; }

            public ushort InhibitTime { get; set; }

            public ushort EventTime { get; set; }

            public bool UseOwnCobId { get; set; }
        }

        public El6751PdoSettings Settings { get; private set; }

        public EcEniGatewayEl6751Pdo(EcEniGatewayEl6751 gateway)
            : base(gateway)
        {
            Settings = new El6751PdoSettings { TransType = 255 };
        }

        /// <summary>
        /// A receive PDO (RPDO) of the slave carries outputs of the master.
        /// </summary>
        public bool IsReceivePdo
        {
            get
            {
                // Bits 7-10 of the COB-ID are the function code. 0x4, 0x6, 0x8 and 0xA are the
                // receive bases 0x200, 0x300, 0x400 and 0x500. COB-ID 0x205 gives 0x4 and is a
                // receive PDO; 0x185 gives 0x3 and is not. Bits above 0x7FF are not looked at.
                uint function = (Settings.CobId & 0x780) >> 7;
                return function == 0x4 || function == 0x6 || function == 0x8 || function == 0xA;
            }
        }

        /// <summary>
        /// The COB-ID of the given PDO of a node after the predefined connection set: transmit
        /// PDOs 1-4 at 0x180/0x280/0x380/0x480, receive PDOs at 0x200/0x300/0x400/0x500, plus the
        /// node id; further PDOs repeat the bases with the node id moved up by 64 each round.
        /// </summary>
        public static uint GenCobId(ushort nodeId, uint pdoNumber, bool receive)
        {
            // PDO number 0 is treated as PDO 1.
            if (pdoNumber == 0)
            {
                pdoNumber = 1;
            }
            uint round = (pdoNumber - 1) / 4;
            uint position = (pdoNumber - 1) % 4;
            uint functionBase = (receive ? 0x200u : 0x180u) + position * 0x100;
            // For node 5, transmit PDO 6: round 1, position 1, so 0x280 + ((5 + 64) & 0x7F) =
            // 0x280 + 0x45 = 0x2C5. The mask keeps the sum within 0-127, so node 100 in round 1
            // gives 164 & 0x7F = 36.
            return functionBase + ((nodeId + round * 64) & 0x7F);
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            El6751PdoSettings s = Settings;
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_PDO, nameof(s.CobId), OdDataType.UInt, () => ToOd(s.CobId), v => s.CobId = (uint)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_PDO, nameof(s.TransType), OdDataType.UInt, () => ToOd(s.TransType), v => s.TransType = (byte)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_PDO, nameof(s.InhibitTime), OdDataType.UInt, () => ToOd(s.InhibitTime), v => s.InhibitTime = (ushort)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_PDO, nameof(s.EventTime), OdDataType.UInt, () => ToOd(s.EventTime), v => s.EventTime = (ushort)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_PDO, nameof(s.UseOwnCobId), OdDataType.Bool, () => ToOd(s.UseOwnCobId), v => s.UseOwnCobId = FromOdBool(v));
        }
    }

    public class EcEniGatewayEl6751Variable : EcEniGatewaySlave
    {
        /// <summary>
        /// The CANopen data type (object index of the type, e.g. 0x0005 for UNSIGNED8).
        /// </summary>
        public uint DataType { get; set; }

        public EcEniGatewayEl6751Variable(EcEniGatewayEl6751 gateway)
            : base(gateway)
        {
        }

        /// <summary>
        /// The size of a CANopen basic data type in bits.
        /// </summary>
        public static uint GetBitSize(uint dataType)
        {
            // Unknown data types count as 8 bits, so they still take one byte in the PDO.
            switch (dataType)
            {
                case 0x0001:
                    return 1;
                case 0x0002:
                case 0x0005:
                    return 8;
                case 0x0003:
                case 0x0006:
                    return 16;
                case 0x0010:
                case 0x0016:
                    return 24;
                case 0x0004:
                case 0x0007:
                case 0x0008:
                    return 32;
                case 0x0011:
                case 0x0015:
                case 0x001B:
                    return 64;
                default:
                    return 8;
            }
        }
    }

    public class EcEniGatewayEl6751Sdo : EcEniGatewaySlave
    {
        public class El6751SdoSettings
        {
            public ushort Index { get; set; }

            public byte SubIndex { get; set; }

            public ushort Length { get; set; }

            public uint Value { get; set; }
        }

        public El6751SdoSettings Settings { get; private set; }

        public EcEniGatewayEl6751Sdo(EcEniGatewayEl6751 gateway)
            : base(gateway)
        {
            Settings = new El6751SdoSettings();
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            El6751SdoSettings s = Settings;
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_SDO, nameof(s.Index), OdDataType.UInt, () => ToOd(s.Index), v => s.Index = (ushort)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_SDO, nameof(s.SubIndex), OdDataType.UInt, () => ToOd(s.SubIndex), v => s.SubIndex = (byte)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_SDO, nameof(s.Length), OdDataType.UInt, () => ToOd(s.Length), v => s.Length = (ushort)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_SDO, nameof(s.Value), OdDataType.UInt, () => ToOd(s.Value), v => s.Value = (uint)FromOdUInt(v));
        }
    }

    /// <summary>
    /// A CANopen filter. ReadFilterData lists its two acceptance values.
    /// </summary>
    public class EcEniGatewayEl6751Filter : EcEniGatewaySlave
    {
        public class El6751FilterSettings
        {
            public uint AcceptanceStart { get; set; }

            public uint AcceptanceEnd { get; set; }
        }

        public El6751FilterSettings Settings { get; private set; }

        public EcEniGatewayEl6751Filter(EcEniGatewayEl6751 gateway)
            : base(gateway)
        {
            Settings = new El6751FilterSettings();
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            El6751FilterSettings s = Settings;
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_FILTER_ACCEPTANCE_CODE, nameof(s.AcceptanceStart), OdDataType.UInt, () => ToOd(s.AcceptanceStart), v => s.AcceptanceStart = (uint)FromOdUInt(v));
            yield return Field(0x1000, ResourceStrings.EC_GN_EL6751_FILTER_ACCEPTANCE_CODE, nameof(s.AcceptanceEnd), OdDataType.UInt, () => ToOd(s.AcceptanceEnd), v => s.AcceptanceEnd = (uint)FromOdUInt(v));
        }
    }

    #endregion

    #region DeviceNet

    /// <summary>
    /// Shared base of the DeviceNet master and slave terminals.
    /// </summary>
    public class EcEniGatewayEl6752Base : EcEniGateway
    {
        public class El6752Settings : GatewaySettings
        {
            public ushort MacId { get; set; }

            public ushort Baudrate { get; set; }

            public ushort IoCycleTime { get; set; }

            public bool QuickConnect { get; set; }
        }

        public class El6752CatalogDevice : CatalogDevice
        {
            /// <summary>
            /// The position of the module in the catalog list of its slave.
            /// </summary>
            public uint ModuleIndex { get; set; }

            /// <summary>
            /// The module itself, whose lengths give the PDO sizes.
            /// </summary>
            public EcEniGatewayEl6752BaseSlave.El6752SlaveModule Module { get; set; }
        }

        public El6752Settings Settings { get; private set; }

        protected override GatewaySettings BaseSettings
        {
            get { return Settings; }
        }

        protected EcEniGatewayEl6752Base(EcEniSlave slave, EGatewayType type)
            : base(slave, type)
        {
            // Settings is assigned before ReadSettingsFromSlave so that BaseSettings is not null
            // during that call.
            Settings = new El6752Settings { Activated = true };
            ReadSettingsFromSlave();
        }

        public void AddSlave(EcEniGatewayEl6752BaseSlave slave)
        {
            Children.Add(slave);
        }

        public void AddModule(EcEniGatewayEl6752BaseModule module)
        {
            Children.Add(module);
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            El6752Settings s = Settings;
            yield return Field(0x0001, nameof(Settings), nameof(s.Activated), OdDataType.Bool, () => ToOd(s.Activated), v => s.Activated = FromOdBool(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.MacId), OdDataType.UInt, () => ToOd(s.MacId), v => s.MacId = (ushort)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.Baudrate), OdDataType.UInt, () => ToOd(s.Baudrate), v => s.Baudrate = (ushort)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.IoCycleTime), OdDataType.UInt, () => ToOd(s.IoCycleTime), v => s.IoCycleTime = (ushort)FromOdUInt(v));
            yield return Field(0x1000, nameof(Settings), nameof(s.QuickConnect), OdDataType.Bool, () => ToOd(s.QuickConnect), v => s.QuickConnect = FromOdBool(v));
        }

        protected override void OnOdEntriesWritten(bool skipUpdateDependencies)
        {
            UpdateSettings(skipUpdateDependencies);
        }

        /// <summary>
        /// The DeviceNet slave without device description the master can configure, listed under
        /// its "-xx10" group, followed by its standard modules.
        /// </summary>
        public override List<CatalogDevice> GetCatalogDevices()
        {
            var modules = new List<EcEniGatewayEl6752BaseSlave.El6752SlaveModule>();
            // These are always the standard modules under the name EL6752, for the slave terminal
            // as well.
            EcEniGatewayEl6752BaseSlave.GenerateModules("EL6752", modules);
            // The slave entry comes first, followed by the ten module entries.
            var result = new List<CatalogDevice> { CreateCatalogSlave("EL6752", 0) };
            result.AddRange(CreateCatalogModulesOfSlave(modules));
            return result;
        }

        /// <summary>
        /// The catalog entry of a DeviceNet slave.
        /// </summary>
        public static CatalogDevice CreateCatalogSlave(string name, int id)
        {
            // The group name is the slave name with "-xx10" appended, and the Id is id as decimal
            // text.
            return new CatalogDevice { Id = id.ToString(), Name = name, Group = new CatalogDevice { Id = "0", Name = name + "-xx10" } };
        }

        /// <summary>
        /// One catalog entry per module of the slave; ModuleIndex is the position in the list.
        /// </summary>
        public static List<CatalogDevice> CreateCatalogModulesOfSlave(List<EcEniGatewayEl6752BaseSlave.El6752SlaveModule> modules)
        {
            var result = new List<CatalogDevice>();
            if (modules == null)
            {
                return result;
            }
            // The group is the slave's catalog entry, built anew here, so the modules show under
            // "EL6752".
            CatalogDevice group = CreateCatalogSlave("EL6752", 0);
            // Unlike the PROFIBUS catalog, ModuleIndex counts from 0 here, so the first module
            // maps to PDO 0x1A00 with entries in 0x6000.
            uint moduleIndex = 0;
            foreach (EcEniGatewayEl6752BaseSlave.El6752SlaveModule module in modules)
            {
                result.Add(new El6752CatalogDevice
                {
                    Id = module.Id.ToString(),
                    Name = module.Name,
                    Group = group,
                    ModuleIndex = moduleIndex++,
                    Module = module
                });
            }
            return result;
        }

        /// <summary>
        /// The PDOs of a module of a DeviceNet slave: one input PDO and one output PDO for the
        /// byte lengths the module has.
        /// </summary>
        public static List<EcEniSlavePdo.Pdo> GetPdosOfModule(EcEniSlave slave, string slaveName, El6752CatalogDevice device)
        {
            var pdos = new List<EcEniSlavePdo.Pdo>();
            if (device == null || device.Module == null)
            {
                return pdos;
            }
            string name = string.Format("{0}.{1}", slaveName, device.Name);
            if (device.Module.InputLength > 0)
            {
                // Lengths are in bytes. Module Out4, position 7 in the standard list, gets PDO
                // 0x1607 with entry object 0x7070 and 32 bits. A module with both lengths gets an
                // input and an output PDO with the same index suffix.
                pdos.Add(EcEniGatewayEl6731Base.CreatePdo(0x1A00 + device.ModuleIndex, 0x6000 + device.ModuleIndex * 0x10, name, device.Module.InputLength * 8, false));
            }
            if (device.Module.OutputLength > 0)
            {
                pdos.Add(EcEniGatewayEl6731Base.CreatePdo(0x1600 + device.ModuleIndex, 0x7000 + device.ModuleIndex * 0x10, name, device.Module.OutputLength * 8, true));
            }
            return pdos;
        }
    }

    /// <summary>
    /// A DeviceNet slave. Startups starts empty and EdsContent stays null until it is set.
    /// </summary>
    public class EcEniGatewayEl6752BaseSlave : EcEniGatewaySlave
    {
        /// <summary>
        /// An I/O module of a DeviceNet slave with its input and output lengths in bytes.
        /// </summary>
        public class El6752SlaveModule
        {
            public uint Id { get; set; }

            public string Name { get; set; }

            public uint InputLength { get; set; }

            public uint OutputLength { get; set; }
        }

        /// <summary>
        /// Module sizes of a slave without device description, in bytes.
        /// </summary>
        private static readonly uint[] ModuleSizes = { 1, 2, 4, 8, 16 };

        /// <summary>
        /// The standard modules of a slave without device description: byte modules of each size
        /// for inputs and for outputs.
        /// </summary>
        public static void CreateModules(SeldaLor.EcGatewaySlave slave, List<El6752SlaveModule> modules)
        {
            GenerateModules(slave.Name, modules);
        }

        internal static void GenerateModules(string slaveName, List<El6752SlaveModule> modules)
        {
            // Modules are appended to the list; a null list leaves nothing to do.
            if (modules == null)
            {
                return;
            }
            uint id = 1;
            // Input modules come first: ids 1-5 are In1-In16 and ids 6-10 are Out1-Out16. Each
            // module has only one nonzero length.
            foreach (bool input in new[] { true, false })
            {
                foreach (uint size in ModuleSizes)
                {
                    modules.Add(new El6752SlaveModule
                    {
                        Id = id++,
                        Name = string.Format("{0} {1}{2}", slaveName, input ? "In" : "Out", size),
                        InputLength = input ? size : 0,
                        OutputLength = input ? 0 : size
                    });
                }
            }
        }

        /// <summary>
        /// A value written to an attribute of the slave when it starts up.
        /// </summary>
        public class El6752SlaveStartup
        {
            public string Name { get; set; }

            public ushort ClassId { get; set; }

            public ushort InstanceId { get; set; }

            public byte AttributeId { get; set; }

            public byte[] Value { get; set; }
        }

        public class El6752SlaveSettings
        {
            public ushort MacId { get; set; }

            public bool CheckVendorId { get; set; }

            public ushort VendorId { get; set; }

            public bool CheckDeviceType { get; set; }

            public ushort DeviceType { get; set; }

            public bool CheckProductCode { get; set; }

            public ushort ProductCode { get; set; }

            public bool CheckRevision { get; set; }

            public ushort Revision { get; set; }

            public bool PolledProduced { get; set; }

            public bool PolledConsumed { get; set; }

            public ushort PolledExpectedPacketRate { get; set; }

            public bool BitStrobedProduced { get; set; }

            public bool BitStrobedConsumed { get; set; }

            public ushort BitStrobedExpectedPacketRate { get; set; }

            public bool StateProduced { get; set; }

            public bool StateConsumed { get; set; }

            public bool StateUseCyclic { get; set; }

            public ushort StateSendRate { get; set; }

            public ushort StateInhibitTime { get; set; }

            public bool StateAcknowledge { get; set; }

            public ushort StateAcknowledgeTimeout { get; set; }

            public ushort StateAcknowledgeRetryLimit { get; set; }

            public ushort MaxStartups { get; set; }

            public bool CouplerState { get; set; }
        }

        public El6752SlaveSettings Settings { get; private set; }

        public List<El6752SlaveStartup> Startups { get; private set; }

        /// <summary>
        /// The device description of the slave.
        /// </summary>
        public EcEdsFile EdsContent { get; set; }

        public EcEniGatewayEl6752BaseSlave(EcEniGatewayEl6752Base gateway)
            : base(gateway)
        {
            Settings = new El6752SlaveSettings();
            Startups = new List<El6752SlaveStartup>();
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            El6752SlaveSettings s = Settings;
            yield return Field(0x1000, nameof(Settings), nameof(s.MacId), OdDataType.UInt, () => ToOd(s.MacId), v => s.MacId = (ushort)FromOdUInt(v));
            // The identity checks sit at 0x1001, polled I/O at 0x1002, bit-strobed I/O at 0x1003,
            // change of state at 0x1004 and startup at 0x1005.
            yield return Field(0x1001, nameof(Settings), nameof(s.CheckVendorId), OdDataType.Bool, () => ToOd(s.CheckVendorId), v => s.CheckVendorId = FromOdBool(v));
            yield return Field(0x1001, nameof(Settings), nameof(s.VendorId), OdDataType.UInt, () => ToOd(s.VendorId), v => s.VendorId = (ushort)FromOdUInt(v));
            yield return Field(0x1001, nameof(Settings), nameof(s.CheckDeviceType), OdDataType.Bool, () => ToOd(s.CheckDeviceType), v => s.CheckDeviceType = FromOdBool(v));
            yield return Field(0x1001, nameof(Settings), nameof(s.DeviceType), OdDataType.UInt, () => ToOd(s.DeviceType), v => s.DeviceType = (ushort)FromOdUInt(v));
            yield return Field(0x1001, nameof(Settings), nameof(s.CheckProductCode), OdDataType.Bool, () => ToOd(s.CheckProductCode), v => s.CheckProductCode = FromOdBool(v));
            yield return Field(0x1001, nameof(Settings), nameof(s.ProductCode), OdDataType.UInt, () => ToOd(s.ProductCode), v => s.ProductCode = (ushort)FromOdUInt(v));
            yield return Field(0x1001, nameof(Settings), nameof(s.CheckRevision), OdDataType.Bool, () => ToOd(s.CheckRevision), v => s.CheckRevision = FromOdBool(v));
            yield return Field(0x1001, nameof(Settings), nameof(s.Revision), OdDataType.UInt, () => ToOd(s.Revision), v => s.Revision = (ushort)FromOdUInt(v));
            yield return Field(0x1002, nameof(Settings), nameof(s.PolledProduced), OdDataType.Bool, () => ToOd(s.PolledProduced), v => s.PolledProduced = FromOdBool(v));
            yield return Field(0x1002, nameof(Settings), nameof(s.PolledConsumed), OdDataType.Bool, () => ToOd(s.PolledConsumed), v => s.PolledConsumed = FromOdBool(v));
            yield return Field(0x1002, nameof(Settings), nameof(s.PolledExpectedPacketRate), OdDataType.UInt, () => ToOd(s.PolledExpectedPacketRate), v => s.PolledExpectedPacketRate = (ushort)FromOdUInt(v));
            yield return Field(0x1003, nameof(Settings), nameof(s.BitStrobedProduced), OdDataType.Bool, () => ToOd(s.BitStrobedProduced), v => s.BitStrobedProduced = FromOdBool(v));
            yield return Field(0x1003, nameof(Settings), nameof(s.BitStrobedConsumed), OdDataType.Bool, () => ToOd(s.BitStrobedConsumed), v => s.BitStrobedConsumed = FromOdBool(v));
            yield return Field(0x1003, nameof(Settings), nameof(s.BitStrobedExpectedPacketRate), OdDataType.UInt, () => ToOd(s.BitStrobedExpectedPacketRate), v => s.BitStrobedExpectedPacketRate = (ushort)FromOdUInt(v));
            yield return Field(0x1004, nameof(Settings), nameof(s.StateProduced), OdDataType.Bool, () => ToOd(s.StateProduced), v => s.StateProduced = FromOdBool(v));
            yield return Field(0x1004, nameof(Settings), nameof(s.StateConsumed), OdDataType.Bool, () => ToOd(s.StateConsumed), v => s.StateConsumed = FromOdBool(v));
            yield return Field(0x1004, nameof(Settings), nameof(s.StateUseCyclic), OdDataType.Bool, () => ToOd(s.StateUseCyclic), v => s.StateUseCyclic = FromOdBool(v));
            yield return Field(0x1004, nameof(Settings), nameof(s.StateSendRate), OdDataType.UInt, () => ToOd(s.StateSendRate), v => s.StateSendRate = (ushort)FromOdUInt(v));
            yield return Field(0x1004, nameof(Settings), nameof(s.StateInhibitTime), OdDataType.UInt, () => ToOd(s.StateInhibitTime), v => s.StateInhibitTime = (ushort)FromOdUInt(v));
            yield return Field(0x1004, nameof(Settings), nameof(s.StateAcknowledge), OdDataType.Bool, () => ToOd(s.StateAcknowledge), v => s.StateAcknowledge = FromOdBool(v));
            yield return Field(0x1004, nameof(Settings), nameof(s.StateAcknowledgeTimeout), OdDataType.UInt, () => ToOd(s.StateAcknowledgeTimeout), v => s.StateAcknowledgeTimeout = (ushort)FromOdUInt(v));
            yield return Field(0x1004, nameof(Settings), nameof(s.StateAcknowledgeRetryLimit), OdDataType.UInt, () => ToOd(s.StateAcknowledgeRetryLimit), v => s.StateAcknowledgeRetryLimit = (ushort)FromOdUInt(v));
            yield return Field(0x1005, nameof(Settings), nameof(s.MaxStartups), OdDataType.UInt, () => ToOd(s.MaxStartups), v => s.MaxStartups = (ushort)FromOdUInt(v));
            yield return Field(0x1005, nameof(Settings), nameof(s.CouplerState), OdDataType.Bool, () => ToOd(s.CouplerState), v => s.CouplerState = FromOdBool(v));
        }
    }

    /// <summary>
    /// A module placed below a DeviceNet slave. Its process image comes from its catalog entry
    /// alone.
    /// </summary>
    public class EcEniGatewayEl6752BaseModule : EcEniGatewaySlave
    {
        public EcEniGatewayEl6752BaseModule(EcEniGatewayEl6752Base gateway)
            : base(gateway)
        {
        }

        /// <summary>
        /// Takes the process image of the module from its catalog entry.
        /// </summary>
        public void LoadCatalogData(EcEniGatewayEl6752BaseSlave parentSlave)
        {
            // Cleared first so that loading again replaces the process image. Without a gateway it
            // stays empty, and without a parent slave the PDOs are named ".ModuleName".
            ProcessImagePdos.Clear();
            if (Gateway != null)
            {
                ProcessImagePdos.AddRange(EcEniGatewayEl6752Base.GetPdosOfModule(Gateway.Slave, parentSlave != null ? parentSlave.Name : string.Empty, CatalogDevice as EcEniGatewayEl6752Base.El6752CatalogDevice));
            }
        }
    }

    /// <summary>
    /// The DeviceNet master terminal.
    /// </summary>
    public class EcEniGatewayEl6752 : EcEniGatewayEl6752Base
    {
        public EcEniGatewayEl6752(EcEniSlave slave)
            : base(slave, EGatewayType.EL6752)
        {
        }
    }

    public class EcEniGatewayEl6752Slave : EcEniGatewayEl6752BaseSlave
    {
        public EcEniGatewayEl6752Slave(EcEniGatewayEl6752 gateway)
            : base(gateway)
        {
        }
    }

    public class EcEniGatewayEl6752Module : EcEniGatewayEl6752BaseModule
    {
        public EcEniGatewayEl6752Module(EcEniGatewayEl6752 gateway)
            : base(gateway)
        {
        }
    }

    /// <summary>
    /// The DeviceNet slave terminal.
    /// </summary>
    public class EcEniGatewayEl67520010 : EcEniGatewayEl6752Base
    {
        public EcEniGatewayEl67520010(EcEniSlave slave)
            : base(slave, EGatewayType.EL6752_0010)
        {
        }
    }

    public class EcEniGatewayEl67520010Slave : EcEniGatewayEl6752BaseSlave
    {
        public EcEniGatewayEl67520010Slave(EcEniGatewayEl67520010 gateway)
            : base(gateway)
        {
        }
    }

    public class EcEniGatewayEl67520010Module : EcEniGatewayEl6752BaseModule
    {
        public EcEniGatewayEl67520010Module(EcEniGatewayEl67520010 gateway)
            : base(gateway)
        {
        }
    }

    #endregion
}
