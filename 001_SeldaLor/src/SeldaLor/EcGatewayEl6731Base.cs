/*
 * Holds the configuration of an EL6731-type gateway (bus timing values, PDOs, init commands) and
 * mirrors it, together with its tree of slaves and modules, into an ENI gateway object.
 * WriteOdEntries fills Settings from object-dictionary entries, and ImportEniSlave copies PDOs and
 * init commands from an ENI slave. ConfigureEniGateway pushes Settings to the ENI side and
 * rebuilds the ENI tree from this gateway's Tree, recording each design-to-ENI pair in a mapping.
 * OnRebuildProcessImage keeps that mapping in processImageSlaves, which the lookup methods read.
 * Edits mark the process image dirty and then update gateway dependencies. Derived classes supply
 * the concrete ENI slave and module objects through two factory methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using EcEniEngine;
using EcResources;

namespace SeldaLor
{
    public class EcGatewayEl6731Base : EcGateway
    {
        #region Properties

        /// <summary>
        /// Design-side values that ConfigureEniGateway copies one by one onto the ENI gateway's
        /// settings.
        /// </summary>
        public El6731Settings Settings { get; set; }

        #endregion

        #region Members

        /// <summary>
        /// Maps each design slave and module in Tree to the ENI object built for it; modules are
        /// stored here too, under their own key. Filled only by OnRebuildProcessImage, and read by
        /// GetProcessImageDevice, GetProcessImagePdosOfSlave and GetPdosOfSlotModuleEntry.
        /// </summary>
        private readonly Dictionary<EcGatewaySlave, EcEniGatewaySlave> processImageSlaves = new Dictionary<EcGatewaySlave, EcEniGatewaySlave>();

        #endregion

        #region Construction & Destruction

        /// <summary>
        /// Starts with a fresh El6731Settings, so Settings is non-null and carries the defaults
        /// listed in that class.
        /// </summary>
        protected EcGatewayEl6731Base(EcSlave slave) : base(slave)
        {
            Settings = new El6731Settings();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Hides the base member rather than overriding it, so the choice of method follows the
        /// static type of the reference. Returns false when the slave has no Device; otherwise
        /// returns the boolean master-group EMI property keyed by the EmiMasterRedundancy resource
        /// string.
        /// </summary>
        internal new bool IsSuppressed()
        {
            return Slave.Device != null && Slave.Device.Emi.MasterGrp[AppStrings.ResourceStrings.EmiMasterRedundancy()].GetAsBoolean(EcEmiProperty.EObject.EValue);
        }

        public override string ToString()
        {
            return Name;
        }

        public override string ToTreeName()
        {
            return AppStrings.ResourceStrings.TreeNameRedundancy();
        }
        public override bool GatewayIsActivated()
        {
            return Settings.Activated;
        }
        /// <summary>
        /// Ignores force and always rebuilds in full: ConfigureEniGateway clears and refills
        /// processImageSlaves. The lookups only return current ENI objects after this has run.
        /// </summary>
        public override void OnRebuildProcessImage(bool force)
        {
            var eniGateway = EniGateway as EcEniGatewayEl6731Base;
            ConfigureEniGateway(eniGateway, processImageSlaves);
        }

        /// <summary>
        /// Removal is allowed exactly when the gateway is activated; the result depends on nothing
        /// else.
        /// </summary>
        public override bool CanRemove(EcTreeDevice parent)
        {
            // only remove if activated
            return Settings.Activated;
        }
        ///<summary>
        /// Removes the device entirely.
        /// Also calls the update-methods.
        ///</summary>
        public override bool Remove(EcTreeDevice device, bool skipUpdateDependencies = false)
        {
            // The tree entry whose Src is the device gives its parent (Dst) and its slot number; a
            // device with no entry is not removed and the method returns false.
            var entry = Tree.Entries.FirstOrDefault(e => e.Src == device);
            if (entry == null) return false;
            var slotNo = entry.TypeDataAsUint;
            // Other entries are renumbered before this one is removed, starting at the next slot.
            // For example, removing slot 3 shifts slot 4 to 3, slot 5 to 4, and so on. A module is
            // renumbered only among the modules under its own parent.
            if (device is EcGatewayEl6731Module)
            {
                MoveSubsequentModules(entry.Dst, slotNo + 1, -1);
            }
            else
            {
                // A removed slave takes its modules with it: every entry whose Dst is the slave is
                // dropped from Tree and from Children before the following slaves move down.
                var children = Tree.Entries.Where(e => e.Dst == device);
                foreach (var child in children)
                {
                    Tree.Remove(child);
                    Children.Remove(child.Src);
                }
                MoveSubsequentSlaves(device, slotNo + 1, -1);
            }

            Tree.Remove(entry);
            Children.Remove(entry.Src);
            var gatewaySlave = entry.Src as EcGatewaySlave;
            // The process image is marked dirty and a removal notice carrying the removed device
            // is posted before dependencies are updated. The return value comes from
            // UpdateGatewayDependencies.
            ProcessImage.MarkDirty();
            Slave.Device.Notifier.Add(NotificationCode.EOnRemoveGatewayDevice, entry.Src);
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// A slave's PDOs come from its ENI counterpart in processImageSlaves, converted back to
        /// the design PDO type, and so reflect the last rebuild. A module returns its own Pdos list
        /// itself, not a copy. Anything else, including a slave with no ENI counterpart, gives an
        /// empty list.
        /// </summary>
        public override List<EcSlaveCfgPdo.Pdo> GetPdosOfSlotModuleEntry(EcTreeDevice device)
        {
            var gwModule = device as EcGatewayEl6731BaseSlave;
            if (gwModule != null)
            {
                var eniSlave = GetProcessImageDevice(gwModule) as EcEniGatewaySlave;

                if (eniSlave != null)
                {
                    return eniSlave.ProcessImagePdos.Select(pdo => EcSlaveCfgPdo.ConvertPdo(pdo)).ToList();
                }
            }

            var slave = device as EcGatewayEl6731BaseModule;
            if (slave != null)
            {
                return slave.Pdos;
            }

            return new List<EcSlaveCfgPdo.Pdo>();
        }

        /// <summary>
        /// Returns the ENI gateway for a gateway and the mapped ENI object for a slave or module.
        /// Returns null for an unmapped device or a device of any other type.
        /// </summary>
        public override EcEniGatewayDevice GetProcessImageDevice(EcGatewayDevice gatewayDevice)
        {
            if (gatewayDevice is EcGateway)
                return EniGateway;
            
            if (gatewayDevice is EcGatewaySlave && processImageSlaves.ContainsKey(gatewayDevice as EcGatewaySlave))
            {
                return processImageSlaves[gatewayDevice as EcGatewaySlave];
            }

            return null;
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching the ENI slave's PDO
        /// collection. The list is empty when the slave has no mapping.
        /// </summary>
        public override List<EcEniSlavePdo.Pdo> GetProcessImagePdosOfSlave(EcGatewaySlave gatewaySlave)
        {
            var retValue = new List<EcEniSlavePdo.Pdo>();
            if (processImageSlaves.ContainsKey(gatewaySlave))
            {
                retValue.AddRange(processImageSlaves[gatewaySlave].ProcessImagePdos);
            }

            return retValue;
        }

        /// <summary>
        /// Builds the ENI configuration into a local mapping that is thrown away afterwards, so
        /// processImageSlaves is left as it was. The EL6731 gateway is looked up by type on the
        /// given ENI slave.
        /// </summary>
        public override void ConfigureEsiSlave(EcEniSlave slave, bool skipUpdateDependencies = false)
        {
            var slaveMapping = new Dictionary<EcGatewaySlave, EcEniGatewaySlave>();
            var eniGateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.EL6731) as EcEniGatewayEl6731;
            ConfigureEniGateway(eniGateway, slaveMapping);
        }

        /// <summary>
        /// Copies only the PDOs and init commands. The bus timing values and the activation flag
        /// stay unchanged. The method does nothing when the slave has no EL6731 gateway.
        /// </summary>
        public override void ImportEniSlave(EcEniSlave slave)
        {
            var eniGateway = slave.Gateways.GetByType(EcEniGateway.EGatewayType.EL6731) as EcEniGatewayEl6731;
            if (eniGateway == null) return;
            Settings.Pdos = eniGateway.Settings.Pdos.Select(pdo => EcSlaveCfgPdo.ConvertPdo(pdo)).ToList();
            Settings.InitCmds = eniGateway.Settings.InitCmds.Select(cmd => EcSlaveCfgCoe.CreateEniInitCmd(cmd)).ToList();
        }

        public override List<EcEniGatewayDevice.OdEntry> ReadOdEntries()
        {
            return EniGateway.ReadOdEntries();
        }

        /// <summary>
        /// Every value is read as text and parsed with uint.Parse, which throws on text that is not
        /// a non-negative integer. The casts then narrow the value to the property's type; in an
        /// unchecked context they keep only the low bits, so 300 stored as a byte becomes 44.
        /// </summary>
        public override bool WriteOdEntries(List<EcEniGatewayDevice.OdEntry> entries, bool skipUpdateDependencies = false)
        {
            // Index 0x0001, subindex 0 is the activation flag: only the value 1 activates, and any
            // other number deactivates. The bus values that follow sit at index 0x1000, subindices
            // 0 through 14.
            Settings.Activated = uint.Parse(EcEniGateway.GetOdValue(entries, 0x0001, 0, AppStrings.ResourceStrings.PdoMappingRedActive())) == 1;
            Settings.StationAddress = (byte)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 0, AppStrings.ResourceStrings.PdoMappingRedGroupStationAddress()));
            Settings.Baudrate = (byte)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 1, AppStrings.ResourceStrings.PdoMappingRedGroupBaudrate()));
            Settings.SlotTime = (ushort)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 2, AppStrings.ResourceStrings.PdoMappingRedGroupSlotTime()));
            Settings.MinTsdr = (ushort)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 3, AppStrings.ResourceStrings.PdoMappingRedGroupMinTsdr()));
            Settings.MaxTsdr = (ushort)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 4, AppStrings.ResourceStrings.PdoMappingRedGroupMaxTsdr()));
            Settings.QuietTime = (byte)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 5, AppStrings.ResourceStrings.PdoMappingRedGroupQuietTime()));
            Settings.SetupTime = (byte)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 6, AppStrings.ResourceStrings.PdoMappingRedGroupSetupTime()));
            Settings.TargetTokenRotationTime = uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 7, AppStrings.ResourceStrings.PdoMappingRedGroupTTR()));
            Settings.GapUpdateFactor = (byte)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 8, AppStrings.ResourceStrings.PdoMappingRedGroupGUF()));
            Settings.Hsa = (byte)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 9, AppStrings.ResourceStrings.PdoMappingRedGroupHSA()));
            Settings.MaxRetryLimit = (byte)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 10, AppStrings.ResourceStrings.PdoMappingRedGroupMaxRetryLimit()));
            Settings.MinSlaveInterval = (ushort)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 11, AppStrings.ResourceStrings.PdoMappingRedGroupMinSlaveInterval()));
            Settings.DataControlTime = (ushort)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 12, AppStrings.ResourceStrings.PdoMappingRedGroupMaxRetryLimit()));
            Settings.OperateDelay = (byte)uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 13, AppStrings.ResourceStrings.PdoMappingRedActive()));
            Settings.CycleTime = uint.Parse(EcEniGateway.GetOdValue(entries, 0x1000, 14, AppStrings.ResourceStrings.PdoMappingRedGroupCycleTime()));
            // Like Remove and UpdateSettings, this marks the process image dirty before updating
            // dependencies. That dirty mark prompts a rebuild, and the rebuild is what carries the
            // new settings into the ENI gateway.
            ProcessImage.MarkDirty();
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        public override EcEniGatewayDevice.OdAction[] GetOdActions()
        {
            return EniGateway.GetOdActions();
        }

        /// <summary>
        /// Intended for callers that have changed Settings directly. It triggers the same
        /// dirty-mark and dependency update that WriteOdEntries performs.
        /// </summary>
        public bool UpdateSettings(bool skipUpdateDependencies = false)
        {
            ProcessImage.MarkDirty();
            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// The master setting (EMI) whether variable names are changed as a whole.
        /// </summary>
        private bool GetChangeCompleteVariableName()
        {
            // Returns false when the slave has no Device, so the ENI gateway then receives false
            // for ChangeCompleteVariableName.
            return Slave.Device != null &&
                   Slave.Device.Emi.MasterGrp[AppStrings.ResourceStrings.GB()].GetAsBoolean(EcEmiProperty.EObject.EValue);
        }

        /// <summary>
        /// Copies Settings onto the ENI gateway and applies them, then clears the mapping, the ENI
        /// children and the ENI tree, and rebuilds all three from this gateway's Tree. The clearing
        /// is required: without it earlier ENI objects would remain, and Dictionary.Add would throw
        /// on a key already present.
        /// </summary>
        protected void ConfigureEniGateway(EcEniGatewayEl6731Base eniGateway, Dictionary<EcGatewaySlave, EcEniGatewaySlave> piSlaveMapping)
        {
            eniGateway.Settings.Activated = Settings.Activated;
            eniGateway.Settings.StationAddress = Settings.StationAddress;
            eniGateway.Settings.Baudrate = Settings.Baudrate;
            eniGateway.Settings.SlotTime = Settings.SlotTime;
            eniGateway.Settings.MinTsdr = Settings.MinTsdr;
            eniGateway.Settings.MaxTsdr = Settings.MaxTsdr;
            eniGateway.Settings.QuietTime = Settings.QuietTime;
            eniGateway.Settings.SetupTime = Settings.SetupTime;
            eniGateway.Settings.TargetTokenRotationTime = Settings.TargetTokenRotationTime;
            eniGateway.Settings.GapUpdateFactor = Settings.GapUpdateFactor;
            eniGateway.Settings.Hsa = Settings.Hsa;
            eniGateway.Settings.MaxRetryLimit = Settings.MaxRetryLimit;
            eniGateway.Settings.MinSlaveInterval = Settings.MinSlaveInterval;
            eniGateway.Settings.DataControlTime = Settings.DataControlTime;
            eniGateway.Settings.OperateDelay = Settings.OperateDelay;
            eniGateway.Settings.CycleTime = Settings.CycleTime;
            // The PDOs are converted with the flag true here, while ImportEniSlave converts in the
            // other direction without it.
            eniGateway.Settings.Pdos = Settings.Pdos.Select(pdo => EcSlaveCfgPdo.ConvertPdo(pdo, true)).ToList();
            eniGateway.Settings.InitCmds = Settings.InitCmds.Select(cmd => EcSlaveCfgCoe.CreateEniInitCmd(cmd)).ToList();
            eniGateway.Settings.ChangeCompleteVariableName = GetChangeCompleteVariableName();
            eniGateway.Settings.PdoEntryNames = EcConfiguration.ConvertKeyValueList(Settings.PdoEntryNames);
            // The ENI gateway applies its settings before its children are rebuilt. Its tree is
            // then rebuilt from scratch below.
            eniGateway.UpdateSettings(false);

            piSlaveMapping.Clear();
            eniGateway.Children.Clear();
            eniGateway.Tree.Clear();

            // Both passes walk the same sorted entry sequence. The first pass creates ENI slaves;
            // the second creates ENI modules and relies on the mapping the first pass has filled.
            var dependentEntries = Tree.SortedEntries;
            foreach (var entry in dependentEntries)
            {
                var gwSlave = entry.Src as EcGatewayEl6731BaseSlave;
                if (gwSlave != null)
                {
                    uint slotNo = entry.TypeDataAsUint;
                    // A slave entry with slot number 0 ends the whole pass, so no slave entries
                    // after it in sorted order get an ENI counterpart.
                    if (slotNo == 0) break;

                    // The factory method supplies the concrete ENI slave. The next lines set
                    // properties on the result, so the factory must return an object and not null.
                    var eniSlave = CreateEniGatewayEl6731BaseSlave(eniGateway);
                    eniSlave.Name = gwSlave.Name;
                    eniSlave.CatalogDevice = gwSlave.CatalogDevice;
                    eniSlave.Modules = gwSlave.Modules;
                    eniSlave.Settings.StationNo = gwSlave.Settings.StationNo;
                    eniSlave.Settings.GsdFile = gwSlave.Settings.GsdFile;
                    eniSlave.Settings.IdentNo = gwSlave.Settings.IdentNo;
                    eniSlave.Settings.MaxDiagDataLength = gwSlave.Settings.MaxDiagDataLength;
                    eniSlave.Settings.MaxChannelDataLength = gwSlave.Settings.MaxChannelDataLength;
                    eniSlave.Settings.C1Timeout = gwSlave.Settings.C1Timeout;
                    eniSlave.Settings.GsdContent = gwSlave.Settings.GsdContent;
                    eniSlave.Settings.ChangeOfDpInputs = gwSlave.Settings.ChangeOfDpInputs;
                    // Each parameter-data item is copied into a new ENI PrmData object field by
                    // field, after the ENI slave's list is cleared.
                    eniSlave.PrmData.Clear();
                    foreach (var prmData in gwSlave.PrmData)
                    {
                        var prm = new EcEniGatewayEl6731BaseSlave.El6731SlavePrmData()
                        {
                            Id = prmData.Id,
                            Name = prmData.Name,
                            TextRef = prmData.TextRef,
                            Type = prmData.Type,
                            Value = prmData.Value,
                            EnumValues = prmData.EnumValues,
                            BitStart = prmData.BitStart,
                            Offset = prmData.Offset,
                            Position = prmData.Position
                        };

                        eniSlave.PrmData.Add(prm);
                    }
                    eniSlave.GsdContent = gwSlave.GsdContent;
                    eniGateway.AddSlave(eniSlave);
                    // The ENI slave hangs directly under the ENI gateway at the same slot number
                    // it had in the design tree. It is then entered in the mapping so that the
                    // second pass can find it as a parent.
                    eniGateway.Tree.Add(eniGateway, eniSlave, slotNo);
                    eniGateway.UpdateGatewaySlaveDependencies(eniSlave, true);
                    piSlaveMapping.Add(gwSlave, eniSlave);
                }
            }

            foreach (var entry in dependentEntries)
            {
                // Only entries whose parent is a slave with an ENI counterpart are used. The
                // parent's ENI slave is found through the mapping and becomes the module's parent
                // in the ENI tree.
                var gwModule = entry.Dst as EcGatewayEl6731BaseSlave;
                if (gwModule != null)
                {
                    if (piSlaveMapping.ContainsKey(gwModule))
                    {
                        var eniSlave = piSlaveMapping[gwModule] as EcEniGatewayEl6731BaseSlave;
                        var gwModule2 = entry.Src as EcGatewayEl6731BaseModule;
                        if (gwModule2 != null)
                        {
                            uint slotNo = entry.TypeDataAsUint;
                            // As in the first pass, slot number 0 ends the loop, so the remaining
                            // module entries are skipped.
                            if (slotNo == 0) break;

                            var eniModule = CreateEniGatewayEl6731BaseModule(eniGateway);

                            // The ENI module takes a generated name that includes the slot number,
                            // not the design module's name. LoadCatalogData receives the parent
                            // ENI slave, so that slave has to exist before the module is built.
                            eniModule.Name = string.Format(AppStrings.ResourceStrings.TreeNameRedUnknownModule(), slotNo);
                            eniModule.CatalogDevice = gwModule2.CatalogDevice;
                            eniModule.LoadCatalogData(eniSlave);

                            eniModule.PrmData.Clear();
                            foreach (var prmData in gwModule2.PrmData)
                            {
                                var prm = new EcEniGatewayEl6731BaseSlave.El6731SlavePrmData()
                                {
                                    Id = prmData.Id,
                                    Name = prmData.Name,
                                    TextRef = prmData.TextRef,
                                    Type = prmData.Type,
                                    Value = prmData.Value,
                                    EnumValues = prmData.EnumValues,
                                    BitStart = prmData.BitStart,
                                    Offset = prmData.Offset,
                                    Position = prmData.Position
                                };

                                eniModule.PrmData.Add(prm);
                            }
                            eniGateway.AddModule(eniModule);
                            eniGateway.Tree.Add(eniSlave, eniModule, slotNo);
                            eniGateway.UpdateGatewaySlaveDependencies(eniModule, true);
                            // Modules are added to the same mapping as slaves, which lets
                            // GetProcessImageDevice resolve them too.
                            piSlaveMapping.Add(gwModule2, eniModule);
                        }
                    }
                }
            }

            // Dependencies are updated once more after all slaves and modules are in place.
            eniGateway.UpdateGatewayDependencies(false);
        }

        /// <summary>
        /// Returns null here; ConfigureEniGateway uses the result without a check, so a derived
        /// type has to return a real ENI slave bound to the given gateway.
        /// </summary>
        protected virtual EcEniGatewayEl6731BaseSlave CreateEniGatewayEl6731BaseSlave(EcEniGatewayEl6731Base eniGateway)
        {
            return null;
        }

        /// <summary>
        /// Returns null here; the module pass of ConfigureEniGateway needs a non-null result from
        /// an override.
        /// </summary>
        protected virtual EcEniGatewayEl6731BaseModule CreateEniGatewayEl6731BaseModule(EcEniGatewayEl6731Base eniGateway)
        {
            return null;
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Plain value holder for the gateway's bus settings. WriteOdEntries fills it,
        /// ConfigureEniGateway reads it, and ImportEniSlave replaces its two lists.
        /// </summary>
        public class El6731Settings
        {
            #region Properties

            public bool Activated { get; set; }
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
            public List<EcSlaveCfgPdo.Pdo> Pdos { get; set; }
            public List<EcSlaveCfgCoe.InitCmd> InitCmds { get; set; }
            public List<EcConfiguration.KeyValue<string, string>> PdoEntryNames { get; set; }

            #endregion

            #region Construction & Destruction

            /// <summary>
            /// Every new gateway starts with these defaults. The three lists start empty rather
            /// than null, so the Select calls in ConfigureEniGateway and the list conversion can
            /// run before anything is imported.
            /// </summary>
            public El6731Settings()
            {
                StationAddress = 1;
                Baudrate = 9;
                SlotTime = 1000;
                MinTsdr = 11;
                MaxTsdr = 800;
                QuietTime = 9;
                SetupTime = 16;
                TargetTokenRotationTime = 34617;
                GapUpdateFactor = 100;
                Hsa = 126;
                MaxRetryLimit = 4;
                MinSlaveInterval = 10;
                DataControlTime = 4;
                OperateDelay = 0;
                CycleTime = 1000000;
                Pdos = new List<EcSlaveCfgPdo.Pdo>();
                InitCmds = new List<EcSlaveCfgCoe.InitCmd>();
                PdoEntryNames = new List<EcConfiguration.KeyValue<string, string>>();
            }

            #endregion
        }

        #endregion
    }
}
