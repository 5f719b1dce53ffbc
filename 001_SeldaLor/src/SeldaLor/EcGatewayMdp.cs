/*
 * Keeps a local model of one slave's MDP gateway and keeps it in step with the EcEniGatewayMdp
 * object of the slave's Eni slave. The local model holds the cached slots, the modules with their
 * module entries, the slot-to-module assignments and the settings. The constructor caches slots
 * and modules once. Edits such as ApplySlot, ClearSlot, MoveModule and CopyModule change the Eni
 * gateway first, then post notifications and rerun the slave's dependency update.
 * OnUpdateDependency rebuilds SlotModulePairs from the Eni pairs and redraws the diagram tree.
 * Both directions of reconciliation go through EcListHelper.Update, using ItemListSlotModule and
 * the Modifier callbacks, whose action depends on which side is the source and which is the
 * target.
 */
using EcEniEngine;
using EcEniEngine.Xml.Ebi;
using EcResources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaLor
{
    /// <summary>
    /// Slot and Module objects created here keep a back reference to this gateway. That reference
    /// lets Slot.ModuleEntry be answered from this object's SlotModulePairs.
    /// </summary>
    public class EcGatewayMdp : EcGateway
    {
        #region Properties

        /// <summary>
        /// Kept for the life of the object and handed to ApplyToEniSlave on every process image
        /// rebuild. ConfigureEsiSlave passes a fresh map instead.
        /// </summary>
        readonly Dictionary<EcGatewaySlave, EcEniGatewaySlave> m_GatewaySlaveEniGatewaySlaveMap = new Dictionary<EcGatewaySlave, EcEniGatewaySlave>();
        /// <summary>
        /// Bound to this slave and its own Eni slave. OnUpdateDependency and WriteSlotModulePairs
        /// use it to reconcile local pairs with that Eni gateway. ImportEniSlave and
        /// ApplyToEniSlave build their own Modifier for other pairings.
        /// </summary>
        readonly Modifier m_EniSlaveModifier;
        /// <summary>
        /// Signature of SlotModulePairs as of the last diagram rebuild or diagram read. It starts
        /// without pairs, which builds the same text as an empty pair list, so UpdateDiagram does
        /// nothing until pairs appear.
        /// </summary>
        PairSignature m_LastSlotModulePairsData = new PairSignature();
        /// <summary>
        /// Filled once by the constructor and never rebuilt. FindSlot and ApplySlot match against
        /// it by slot number.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<Slot> Slots { get; set; }
        /// <summary>
        /// Filled once by the constructor. FindModuleEntry searches the entries of all modules in
        /// this order.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<Module> Modules { get; set; }
        /// <summary>
        /// Current slot-to-module assignments. The list object is replaced, not edited, by
        /// OnUpdateDependency and WriteSlotModulePairs, so a reference taken earlier may no longer
        /// be the live list.
        /// </summary>
        public List<SlotModule> SlotModulePairs { get; set; }
        public MdpSettings Settings { get; set; }

        #endregion Properties

        #region Public Functions

        public static bool IsSupportedGateway(EcEniSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "Parameter slave is null."))
            {
                return false;
            }

            // Check if gateway type is supported.
            if (!EcEniEngineDefaults.IsSupported(EcEniGateway.EGatewayType.MDP))
            {
                return false;
            }

            // Check if gateway type is supported.
            if (!slave.Gateways.IsSupported(EcEniGateway.EGatewayType.MDP))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts with empty collections and default settings, so a slave whose Eni slave has no
        /// MDP gateway still gets a usable, empty gateway. Otherwise it copies the Eni modules and
        /// slots into local objects that point back to both this gateway and their Eni
        /// counterparts.
        /// </summary>
        internal EcGatewayMdp(EcSlave slave)
            : base(slave)
        {
            // Initialize EcEni-Engine
            m_EniSlaveModifier = new Modifier(slave, Slave.EniSlave);

            // Initialize object
            Slots = new List<Slot>().AsReadOnly();
            Modules = new List<Module>().AsReadOnly();
            SlotModulePairs = new List<SlotModule>();
            Settings = new MdpSettings();

            // Load cache data from EcEni-Engine
            var eniGatewayMdp = Slave.EniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            // No Eni MDP gateway: Slots and Modules stay empty, and every later lookup returns
            // null.
            if (eniGatewayMdp == null)
            {
                return;
            }

            // Create modules to cache with module entries to cache
            var modules = new List<Module>();
            // Each Eni module becomes a local Module. Only those of its entries that are MDP
            // module entries are copied; entries of any other type are dropped.
            foreach (EcEniGatewayMdp.Module eniModule in eniGatewayMdp.Modules)
            {
                var module = new Module
                {
                    ImageData = eniModule.ImageData,
                    Name = eniModule.Name
                };
                module.SetGateway(this);

                var moduleEntries = new List<ModuleEntry>();
                foreach (EcEniGatewayDevice.GatewayModuleEntry eniModuleEntry in eniModule.ModuleEntries)
                {
                    var mdpEniModuleEntry = eniModuleEntry as EcEniGatewayMdp.ModuleEntry;
                    if (mdpEniModuleEntry != null)
                    {
                        // SafetyParaMapping is converted PDO by PDO through
                        // EcSlaveCfgPdo.ConvertPdo into a new list, and a null mapping stays null.
                        var moduleEntry = new ModuleEntry
                        {
                            ImageData = mdpEniModuleEntry.ImageData,
                            Name = mdpEniModuleEntry.Name,
                            ModuleIdent = mdpEniModuleEntry.ModuleIdent,
                            ModuleName = mdpEniModuleEntry.ModuleName,
                            ModuleType = mdpEniModuleEntry.ModuleType,
                            ModuleClass = mdpEniModuleEntry.ModuleClass,
                            Description = mdpEniModuleEntry.Description,
                            SafetyParaMapping = mdpEniModuleEntry.SafetyParaMapping != null ? mdpEniModuleEntry.SafetyParaMapping.Select(x => EcSlaveCfgPdo.ConvertPdo(x)).ToList() : null
                        };
                        // The link to the Eni entry is what IsModuleAllowed, CreatePdoIndexList
                        // and the Relocate helpers pass down to the Eni gateway.
                        moduleEntry.SetEniModuleEntry(mdpEniModuleEntry);
                        moduleEntry.SetModule(module);
                        moduleEntries.Add(moduleEntry);
                    }
                }

                // ModuleEntries is typed as the base entry list. FindModuleEntry and
                // CheckMdpModulesForChangeSlave cast the entries back to the local ModuleEntry.
                module.ModuleEntries = moduleEntries.Cast<EcEniGatewayDevice.GatewayModuleEntry>().ToList();
                modules.Add(module);
            }

            Modules = modules.AsReadOnly();

            // Create slots to cache
            var slots = new List<Slot>();
            // Slots keep the Eni order. GetLastUsedSlotIdx reports positions in this order, not
            // slot numbers.
            foreach (EcEniGatewayMdp.Slot eniSlot in eniGatewayMdp.Slots)
            {
                var slot = new Slot
                {
                    ImageData = eniSlot.ImageData,
                    Nr = eniSlot.Nr,
                    Name = eniSlot.Name,
                };
                slot.SetGateway(this);
                // The Eni slot link feeds PDO index lists, PDO and CoE relocation, and
                // IsModuleAllowed.
                slot.SetEniSlot(eniSlot);
                slots.Add(slot);
            }

            Slots = slots.AsReadOnly();
        }

        public override String ToString()
        {
            return Name;
        }

        public override string ToTreeName()
        {
            return "MDP";
        }

        /// <summary>
        /// Children whose Serialize result is not an MdpConfigSlave are filtered out and not
        /// stored.
        /// </summary>
        public override Object Serialize()
        {
            return new MdpConfigDevice
            {
                Settings = Settings,
                Slaves = Children.Select(x => x.Serialize() as EcGatewayMdpSlave.MdpConfigSlave).Where(x => x != null).ToList(),
                Tree = Tree.Serialize() as List<EcTree.ConfigEntry>
            };
        }

        /// <summary>
        /// Restores the state in a fixed order. Settings are restored and the download flag is
        /// pushed to the Eni gateway. Child slaves are then recreated and the unique id counter is
        /// synced once they exist. The tree is rebuilt with this gateway and its children as the
        /// objects that entries can refer to. Last, the slot-module pairs are derived from the tree
        /// and written to the Eni gateway.
        /// </summary>
        public override void Deserialize(Object data)
        {
            MdpConfigDevice configDevice = data as MdpConfigDevice;
            if (configDevice == null)
            {
                // Data of any other type leaves settings, children and tree unchanged.
                return;
            }
            Settings = configDevice.Settings;

            // Update EcEniEngine
            var eniGatewayMdp = Slave.EniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            if (eniGatewayMdp != null)
            {
                eniGatewayMdp.SetDownloadSlotConfiguration(Settings.DownloadSlotCfg);
            }

            // Old children are dropped before the saved ones are recreated, so Children holds only
            // what the config lists.
            Children.Clear();
            foreach (EcGatewayMdpSlave.MdpConfigSlave configSlave in configDevice.Slaves)
            {
                EcGatewayMdpSlave eniSlave = new EcGatewayMdpSlave(this);
                eniSlave.Deserialize(configSlave);
                Children.Add(eniSlave);
            }

            SyncUniqueIdCounter();

            // Update diagram
            List<EcTreeDevice> children = new List<EcTreeDevice>();
            children.Add(this);
            children.AddRange(Children);
            // A fresh tree is needed because ReadSlotModulePairsFromDiagram reads assignments back
            // from it right after.
            Tree = new EcTree();
            Tree.Deserialize(configDevice.Tree, children);
            // Also stores the pair signature, so the next UpdateDiagram sees no change and keeps
            // the restored tree instead of rebuilding it.
            ReadSlotModulePairsFromDiagram();
        }

        /// <summary>
        /// Depends only on the local Deactivated flag. WriteOdEntries sets that flag, and replacing
        /// Settings (OnUpdateDependency, Deserialize) can change it.
        /// </summary>
        public override bool GatewayIsActivated()
        {
            // Check if gateway is deactivated
            if (Settings.Deactivated)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pushes the local pairs and settings into this slave's own Eni slave.
        /// </summary>
        public override void OnRebuildProcessImage(bool force)
        {
            ApplyToEniSlave(Slave.EniSlave, m_GatewaySlaveEniGatewaySlaveMap);
        }

        /// <summary>
        /// Same push as OnRebuildProcessImage, but into the given Eni slave; the map filled along
        /// the way is discarded.
        /// </summary>
        public override void ConfigureEsiSlave(EcEniSlave slave, bool skipUpdateDependencies = false)
        {
            var map = new Dictionary<EcGatewaySlave, EcEniGatewaySlave>();
            ApplyToEniSlave(slave, map);
        }
        /// <summary>
        /// Copies from the given Eni slave into the MDP gateway found on this object's slave.
        /// Settings go first: UpdateSettings writes the download flag back to this slave's Eni
        /// gateway and updates dependencies. The imported pairs are then merged into the local
        /// list, and WriteSlotModulePairs pushes that list to this slave's Eni gateway.
        /// </summary>
        public override void ImportEniSlave(EcEniSlave slave)
        {
            EcEniSlave eniSlave = slave;
            EcSlave slv = Slave;
            var eniGatewayMdp = eniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            // The imported slave has no MDP gateway, so there is nothing to copy.
            if (eniGatewayMdp == null)
            {
                return;
            }
            var gatewayMdp = slv.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
            if (gatewayMdp == null)
            {
                return;
            }

            // Copy settings
            gatewayMdp.Settings.DownloadSlotCfg = eniGatewayMdp.DownloadSlotConfiguration;
            // Its false result, when no Eni gateway exists, is not checked here.
            gatewayMdp.UpdateSettings();

            // Copy 
            EcListHelper.Update(new Modifier(slv, slv.EniSlave), new EcEniGatewayMdp.ItemListSlotModule(eniGatewayMdp.SlotModulePairs), new ItemListSlotModule(gatewayMdp.SlotModulePairs));
            gatewayMdp.WriteSlotModulePairs(gatewayMdp.SlotModulePairs);
        }

        /// <summary>
        /// Applies three ordered phases read from the EBI slave: removals, then additions, then
        /// name edits. An unreadable slot number or module ident in any phase returns false at
        /// once. Changes already applied in earlier entries or phases are kept.
        /// </summary>
        public override bool ImportEbiSlave(EcEbiSlave slave)
        {
            EcEbiSlave ebiSlave = slave;

            EcGatewayMdp mdpGateway = Slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
            if (mdpGateway == null)
            {
                return false;
            }

            // Handle data to remove
            foreach (Dictionary<string, string> entryMap in ebiSlave.Mdp.DataToRemove)
            {
                // Read slot nr
                uint slotNr;
                // Slot numbers are read as hex values from the slot node. A failure ends the whole
                // import with false.
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entryMap, EbiXsd.Node.Slot, EbiXsd.Field.NrHex, false, out slotNr))
                {
                    return false;
                }

                // Get matching slot
                bool gotSlot = false;
                // The slot counts as removable only if some pair already assigns a module to that
                // slot number. The loop breaks right after the clear, so enumeration does not go
                // on after the assignment changed.
                foreach (SlotModule slotModule in mdpGateway.SlotModulePairs)
                {
                    if (slotModule.Slot.Nr == slotNr)
                    {
                        Slot mdpSlot = mdpGateway.FindSlot(slotNr);
                        if (mdpSlot == null)
                        {
                            break;
                        }
                        // Uses the default of not moving later assignments; this clear runs its
                        // own dependency update.
                        mdpGateway.ClearSlot(mdpSlot);
                        gotSlot = true;
                        break;
                    }
                }

                // A slot with nothing to remove only logs an error; the import goes on with the
                // next entry.
                if (!gotSlot)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, EbiMsgs.MsgEbiCfgConnotRemoveMdpModuleNotPresent);
                }
            }

            // Handle data to add
            foreach (Dictionary<string, string> entryMap in ebiSlave.Mdp.DataToAdd)
            {
                // Read slot nr
                uint slotNr;
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entryMap, EbiXsd.Node.Slot, EbiXsd.Field.NrHex, false, out slotNr))
                {
                    return false;
                }

                // Read module ident
                uint moduleIdent;
                // The module ident uses the B variant of the hex reader.
                if (!EcEniBuilderConfig.ReadValueAsHexIntB(ebiSlave, entryMap, EbiXsd.Node.Slot, EbiXsd.Field.ModuleIdentHex, false, out moduleIdent))
                {
                    return false;
                }

                // Read slot name
                String name;
                // A failed name read is not an error here. The name becomes null and is passed on
                // as such through ApplySlot to the Eni gateway.
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entryMap, EbiXsd.Node.Slot, EbiXsd.Field.Name, true, out name))
                {
                    name = null;
                }

                // Get mdp objects
                Slot mdpSlot = mdpGateway.FindSlot(slotNr);
                ModuleEntry moduleEntry = mdpGateway.FindModuleEntry(moduleIdent);

                // Check if slot exists and is not used by a module and module entry exists
                if (mdpSlot != null && !mdpSlot.IsModuleAssigned && moduleEntry != null)
                {
                    mdpGateway.ApplySlot(mdpSlot, moduleEntry, name);
                    continue;
                }

                // Check if slot exists
                if (mdpSlot == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, EbiMsgs.MsgEbiCfgCanotAddMdpModuleSlotNotExistent);
                    return false;
                }

                // Check if slot not used by a module
                if (mdpSlot.IsModuleAssigned)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, EbiMsgs.MsgEbiCfgCanotAddMdpModuleSlotAlsoUsed);
                    return false;
                }

                // Check if module entry exists
                if (moduleEntry == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, EbiMsgs.MsgEbiCfgCanotAddMdpModuleModuleNotExistent);
                    return false;
                }
            }

            // Handle data to edit
            foreach (Dictionary<string, string> entryMap in ebiSlave.Mdp.DataToEdit)
            {
                // Read slot nr
                uint slotNr;
                // Edit entries are read from the SlotEdit node, not the Slot node used by the
                // other phases.
                if (!EcEniBuilderConfig.ReadValueAsHexInt(ebiSlave, entryMap, EbiXsd.Node.SlotEdit, EbiXsd.Field.NrHex, false, out slotNr))
                {
                    return false;
                }

                // Read slot name
                String name;
                // A missing name becomes EcString.EmptyString.
                if (!EcEniBuilderConfig.ReadValue(ebiSlave, entryMap, EbiXsd.Node.SlotEdit, EbiXsd.Field.Name, true, out name))
                {
                    name = EcString.EmptyString;
                }

                // Get mdp objects
                Slot mdpSlot = mdpGateway.FindSlot(slotNr);

                // Check if slot exists, is used by a module and name is provided
                if (mdpSlot != null && mdpSlot.IsModuleAssigned && !String.IsNullOrEmpty(name))
                {
                    mdpGateway.SetCustomModuleName(mdpSlot, name);
                    continue;
                }

                // Check if slot exists
                if (mdpSlot == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, EbiMsgs.MsgEbiCfgConnotEditMdpModuleSlotNotExistent);
                    return false;
                }

                // Check if slot is used by a module
                if (!mdpSlot.IsModuleAssigned)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, EbiMsgs.MsgEbiCfgConnotEditMdpModuleSlotNotUsedByModule);
                    return false;
                }

                // Check if name is provided
                if (name == null)
                {
                    EcEniBuilderConfig.LogError(ebiSlave, EbiMsgs.MsgEbiCfgConnotEditMdpModuleNameIsNotSet);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the local pairs from the Eni gateway and redraws the diagram. Each Eni pair is
        /// matched to cached objects by slot number and module ident. Pairs whose slot or entry is
        /// not in the cache are skipped silently.
        /// </summary>
        public override void OnUpdateDependency()
        {
            var slotModulePairs = new List<SlotModule>();
            var eniGatewayMdp = Slave.EniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            if (eniGatewayMdp == null)
            {
                return;
            }
            foreach (EcEniGatewayMdp.SlotModule eniSlotModule in eniGatewayMdp.SlotModulePairs)
            {
                var slot = FindSlot(eniSlotModule.Slot.Nr);
                if (slot == null)
                {
                    continue;
                }

                var moduleEntry = FindModuleEntry(eniSlotModule.ModuleEntry.ModuleIdent);
                if (moduleEntry == null)
                {
                    continue;
                }

                // RelatedOdEntries is taken over by reference from the Eni pair.
                slotModulePairs.Add(new SlotModule()
                {
                    Slot = slot,
                    ModuleEntry = moduleEntry,
                    Name = eniSlotModule.Name,
                    RelatedOdEntries = eniSlotModule.RelatedOdEntries
                });
            }
            // Replaces the list object; earlier references to SlotModulePairs no longer see
            // changes.
            SlotModulePairs = slotModulePairs;

            // A fresh settings object carries only DownloadSlotCfg from the Eni gateway, so
            // Deactivated returns to its default false here.
            Settings = CreateSettings(Slave.EniSlave);

            // Update diagram
            UpdateDiagram();
            // Source is the Eni pair list and target the just-built local list. UpdateDiagram runs
            // before and after it, so any change the merge makes to the local list is redrawn.
            // When nothing changed, the second call finds an equal signature and returns.
            EcListHelper.Update(m_EniSlaveModifier, new EcEniGatewayMdp.ItemListSlotModule(eniGatewayMdp.SlotModulePairs), new ItemListSlotModule(SlotModulePairs));
            UpdateDiagram();
        }

        public override void OnAfterUpdateDependency()
        {

        }

        public override List<EcEniGatewayDevice.OdEntry> ReadOdEntries()
        {
            return EniGateway.ReadOdEntries();
        }

        public override bool WriteOdEntries(List<EcEniGatewayDevice.OdEntry> entries, bool skipUpdateDependencies = false)
        {
            // The entry at index 0x00000001, subindex 0, is parsed as an unsigned decimal. Only 0
            // sets Deactivated; any other number clears it. UInt32.Parse throws on text that is
            // not a number.
            Settings.Deactivated = (UInt32.Parse(EcEniGateway.GetOdValue(entries, 0x00000001, 0x00, EcEniGateway.Literals.FORMAT_UNSIGNEDDECIMAL)) == 0) ? true : false;
            // Only the value 1 at index 0x00008000 turns DownloadSlotCfg on; 0, 2 or any other
            // number turns it off. Both flags change only the local Settings before the dependency
            // update.
            Settings.DownloadSlotCfg = (UInt16.Parse(EcEniGateway.GetOdValue(entries, 0x00008000, 0x00, EcEniGateway.Literals.FORMAT_UNSIGNEDDECIMAL)) == 1) ? true : false;

            return UpdateGatewayDependencies(skipUpdateDependencies);
        }

        public override EcEniGatewayDevice.GatewaySlotModuleData ReadSlotModuleData()
        {
            return EniGateway.ReadSlotModuleData();
        }

        /// <summary>
        /// Overload for Eni objects. It maps the Eni slot and entry to the cached Slot and
        /// ModuleEntry by slot number and module ident. The assignment gets an EcString.EmptyString
        /// name and no moved-assignment map. A wrong object type or a failed lookup returns false.
        /// </summary>
        public override bool ApplySlot(EcEniGatewayDevice.GatewaySlot slot, EcEniGatewayDevice.GatewayModuleEntry moduleEntry, bool skipUpdateDependencies = false)
        {
            EcEniGatewayMdp.Slot mdpSlot = slot as EcEniGatewayMdp.Slot;
            if (mdpSlot == null)
            {
                return false;
            }
            EcEniGatewayMdp.ModuleEntry mdpModuleEntry = moduleEntry as EcEniGatewayMdp.ModuleEntry;
            if (mdpModuleEntry == null)
            {
                return false;
            }
            Slot slot2 = FindSlot(mdpSlot.Nr);
            if (slot2 == null)
            {
                return false;
            }
            ModuleEntry modEntry = FindModuleEntry(mdpModuleEntry.ModuleIdent);
            if (modEntry == null)
            {
                return false;
            }

            return ApplySlot(slot2, modEntry, EcString.EmptyString, null, skipUpdateDependencies);
        }

        /// <summary>
        /// Maps the Eni slot to the cached Slot by number and clears it through the Slot overload.
        /// That overload's second parameter means moving later assignments and defaults to false.
        /// Dependencies are always updated there.
        /// </summary>
        public override bool ClearSlot(EcEniGatewayDevice.GatewaySlot slot, bool skipUpdateDependencies = false)
        {
            // Cast parameter
            EcEniGatewayMdp.Slot mdpSlot = slot as EcEniGatewayMdp.Slot;

            // Check cast didn't fail
            if (mdpSlot == null)
            {
                return false;
            }

            var curSlot = Slots.FirstOrDefault(x => x.Nr == mdpSlot.Nr);
            if (curSlot == null)
            {
                return false;
            }
            return ClearSlot(curSlot);
        }

        /// <summary>
        /// Anything other than an MDP gateway, including null, allows UI changes. An MDP gateway
        /// allows them only when it supports the PreDefinedTopologyAvailable feature.
        /// </summary>
        public static bool AreUiChangesEnabled(EcGateway gateway)
        {
            EcGatewayMdp mdpgateway = gateway as EcGatewayMdp;
            if (mdpgateway == null)
            {
                return true;
            }

            //Pre-Defined Topology Available?
            if (mdpgateway.GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.PreDefinedTopologyAvailable))
            {
                return true;
            }

            return false;
        }

        public static bool SettingsChanged(MdpSettings settings1, MdpSettings settings2)
        {
            // Compares the two settings objects property by property and returns the negation.
            return !EcListHelper.PropertiesEquals(settings1, settings2);
        }

        /// <summary>
        /// Reads only the download flag from the Eni gateway, so Deactivated is always false in the
        /// result. A null slave, or one without an MDP gateway, gives null.
        /// </summary>
        public static MdpSettings CreateSettings(EcEniSlave eniSlave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(eniSlave != null, "Parameter eniSlave is null."))
            {
                return null;
            }
            var eniGatewayMdp = eniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            if (eniGatewayMdp == null)
            {
                return null;
            }

            return new MdpSettings()
            {
                DownloadSlotCfg = eniGatewayMdp.DownloadSlotConfiguration
            };
        }

        /// <summary>
        /// Searches the entries of all modules in module order and returns the first match. Equals
        /// is called on each entry's ModuleType, so every entry visited needs a non-null
        /// ModuleType.
        /// </summary>
        public ModuleEntry FindModuleEntry(String moduleType)
        {
            return Modules
                .SelectMany(x => x.ModuleEntries.Cast<ModuleEntry>())
                .FirstOrDefault(x => x.ModuleType.Equals(moduleType));
        }

        /// <summary>
        /// If several entries share an ident, the first in module order wins. No match gives null.
        /// </summary>
        public ModuleEntry FindModuleEntry(UInt32 moduleIdent)
        {
            return Modules
                .SelectMany(x => x.ModuleEntries.Cast<ModuleEntry>())
                .FirstOrDefault(x => x.ModuleIdent == moduleIdent);
        }

        public Slot FindSlot(UInt32 slotNr)
        {
            return Slots.FirstOrDefault(x => x.Nr == slotNr);
        }

        /// <summary>
        /// Matches the pair by reference, so the slot must be the very object from Slots. A
        /// different Slot with the same Nr finds nothing.
        /// </summary>
        public ModuleEntry GetAssignedModuleOfSlot(Slot slot)
        {
            return SlotModulePairs
                .Where(x => x.Slot == slot)
                .Select(x => x.ModuleEntry)
                .FirstOrDefault();
        }

        /// <summary>
        /// A slot without a pair gives EcString.EmptyString, not null.
        /// </summary>
        public String GetCustomModuleNameOfSlot(Slot slot)
        {
            foreach (SlotModule slotModule in SlotModulePairs)
            {
                if (slotModule.Slot == slot)
                {
                    return slotModule.Name;
                }
            }
            return EcString.EmptyString;
        }

        /// <summary>
        /// Returns the position in Slots of the last slot with an assigned module, or -1 if none
        /// has one. Example: slots with numbers 1, 2, 3 and modules in the first and third give 2.
        /// Each IsModuleAssigned call scans SlotModulePairs again.
        /// </summary>
        public int GetLastUsedSlotIdx()
        {
            int i = 0;
            int idx = -1;
            foreach (Slot slot in Slots)
            {
                if (slot.IsModuleAssigned)
                {
                    idx = i;
                }
                ++i;
            }
            return idx;
        }

        public bool ApplySlot(Slot slot, ModuleEntry moduleEntry, bool skipUpdateDependencies = false)
        {
            // No name is given; null goes on to the Eni gateway.
            return ApplySlot(slot, moduleEntry, null, skipUpdateDependencies);
        }

        public bool ApplySlot(Slot slot, ModuleEntry moduleEntry, String name, bool skipUpdateDependencies = false)
        {
            return ApplySlot(slot, moduleEntry, name, null, skipUpdateDependencies);
        }

        /// <summary>
        /// Works on the Eni layer and does not edit SlotModulePairs itself. The Eni gateway applies
        /// the module and moves later assignments, recording the moves in movedAssignments.
        /// Dependencies are then verified, and the new slot contents become visible to the local
        /// model through the dependency update at the end.
        /// </summary>
        public bool ApplySlot(Slot slot, ModuleEntry moduleEntry, String name, Dictionary<UInt32, UInt32> movedAssignments, bool skipUpdateDependencies = false)
        {
            // Find ENI objects matching NIC objects
            EcEniGatewayMdp mdp = Slave.EniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            if (mdp == null)
            {
                return false;
            }
            EcEniGatewayMdp.Slot eniSlot = mdp.FindSlot(slot.Nr);
            EcEniGatewayMdp.ModuleEntry eniModuleEntry = mdp.FindModuleEntry(moduleEntry.ModuleIdent);
            // A slot number or ident unknown to the Eni gateway gives false before anything
            // changes.
            if (eniSlot == null || eniModuleEntry == null)
            {
                return false;
            }

            // Update ENI layer
            if (movedAssignments == null)
            {
                // With a caller-supplied map, the caller sees which assignments were moved.
                // Without one, a private map only decides which notification code is sent.
                movedAssignments = new Dictionary<UInt32, UInt32>();
            }
            if (!mdp.ApplySlotAndMoveSubsequentAssignments(eniSlot, eniModuleEntry, name, movedAssignments))
            {
                return false;
            }

            // Update dependencies
            Slave.EniSlave.Device.UpdateDependencyMode = EcEniDevice.EUpdateDependencyMode.EMinimal;
            Slave.EniSlave.Device.VerifyUpdateDependencies(false);
            Slave.EniSlave.Device.UpdateDependencyMode = EcEniDevice.EUpdateDependencyMode.EDefault;
            Slave.EniSlave.Device.VerifyUniquePdoEntries(Slave.EniSlave.Device.Slaves, false);
            Slave.EniSlave.Device.VerifyUniqueVariableNames(Slave.EniSlave.Device.Slaves, false);

            // Notify CecNotifier
            Slave.Device.Notifier.Add(NotificationCode.EOnAppendGatewayDevice, new object[] { this, slot.Nr });

            // Notify EcAppEventHandler
            Slave.Device.Notifier.Add(movedAssignments.Count > 0 ? NotificationCode.EOnAssignAndMoveSlot : NotificationCode.EOnAssignSlot, new Object[] { slot, Slave });

            // The result of this dependency update becomes the method's result.
            return Slave.UpdateSlaveDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// Clears the slot in the Eni gateway and lets the dependency update refresh the local
        /// pairs. When moveSubsequentAssignments is true, the Eni gateway may shift later
        /// assignments, which picks the clear-and-move notification.
        /// </summary>
        public bool ClearSlot(Slot slot, bool moveSubsequentAssignments = false)
        {
            // Find Eni objects matching NIC objects
            var mdp = Slave.EniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            if (mdp == null)
            {
                return false;
            }
            EcEniGatewayMdp.Slot eniSlot = mdp.FindSlot(slot.Nr);
            if (eniSlot == null)
            {
                return false;
            }

            // Update ENI layer
            Dictionary<UInt32, UInt32> movedAssignments = new Dictionary<UInt32, UInt32>();
            if (!mdp.ClearSlot(eniSlot, movedAssignments, moveSubsequentAssignments))
            {
                return false;
            }

            // Notify CecNotifier
            Slave.Device.Notifier.Add(NotificationCode.EOnRemoveGatewayDevice, new object[] { this, slot.Nr });
            // Notify EcAppEventHandler
            Slave.Device.Notifier.Add(movedAssignments.Count > 0 ? NotificationCode.EOnClearAndMoveSlot : NotificationCode.EOnClearSlot, new Object[] { slot, Slave });

            return Slave.UpdateSlaveDependencies(false);
        }

        /// <summary>
        /// Empties the live list in place. The write then removes each Eni pair through
        /// Modifier.RemoveListItem, which clears the Eni slot without moving anything.
        /// </summary>
        public bool ClearAllSlots(bool skipUpdateDependencies = false)
        {
            // Clear nic object
            SlotModulePairs.Clear();

            // Update eni and dependencies
            return WriteSlotModulePairs(SlotModulePairs, skipUpdateDependencies);
        }

        /// <summary>
        /// The source slot may belong to another gateway and is looked up in its own Eni gateway.
        /// The move is carried out by this gateway's Eni object. Once the Eni move succeeds, the
        /// method returns true whatever the dependency update reports.
        /// </summary>
        public bool MoveModule(Slot src, Slot dst)
        {
            // Find Eni objects matching NIC objects
            EcEniGatewayMdp srceni = src.GetGateway().Slave.EniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            if (srceni == null)
            {
                return false;
            }
            EcEniGatewayMdp dsteni = Slave.EniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            if (dsteni == null)
            {
                return false;
            }
            EcEniGatewayMdp.Slot srceniSlot = srceni.FindSlot(src.Nr);
            EcEniGatewayMdp.Slot dsteniSlot = dsteni.FindSlot(dst.Nr);
            // Both slot numbers must exist in their Eni gateways, or nothing changes.
            if (srceniSlot == null || dsteniSlot == null)
            {
                return false;
            }

            // Update ENI layer
            if (!dsteni.MoveModule(srceniSlot, dsteniSlot))
            {
                return false;
            }

            // Notify EcAppEventHandler
            Slave.Device.Notifier.Add(NotificationCode.EOnMoveModule, new List<Slot>() { src, dst });

            // Update NIC layer
            Slave.UpdateSlaveDependencies(false);

            // For test scripts (nic only)
            EcTestScriptManager.Rec(EcTestScriptManager.EcCmd.EMoveModule, delegate ()
            {
                return new Object[] { Slave.Address, src.Nr, dst.Nr };
            });

            return true;
        }

        /// <summary>
        /// Same flow as MoveModule, but the Eni gateway copies the source slot's module and leaves
        /// the source in place.
        /// </summary>
        public bool CopyModule(Slot src, Slot dst)
        {
            // Find Eni objects matching NIC objects
            EcEniGatewayMdp srceni = src.GetGateway().Slave.EniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            if (srceni == null)
            {
                return false;
            }
            EcEniGatewayMdp dsteni = Slave.EniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            if (dsteni == null)
            {
                return false;
            }
            EcEniGatewayMdp.Slot srceniSlot = srceni.FindSlot(src.Nr);
            EcEniGatewayMdp.Slot dsteniSlot = dsteni.FindSlot(dst.Nr);
            if (srceniSlot == null || dsteniSlot == null)
            {
                return false;
            }

            // Update ENI layer
            if (!dsteni.CopyModule(srceniSlot, dsteniSlot))
            {
                return false;
            }

            // Notify EcAppEventHandler
            Slave.Device.Notifier.Add(NotificationCode.EOnCopyModule, new List<Slot>() { src, dst });

            // Update NIC layer
            Slave.UpdateSlaveDependencies(false);

            // For test scripts (nic only)
            EcTestScriptManager.Rec(EcTestScriptManager.EcCmd.ECopyModule, delegate ()
            {
                return new Object[] { Slave.Address, src.Nr, dst.Nr };
            });

            return true;
        }

        /// <summary>
        /// Passes the cached objects' Eni links to the Eni gateway. A slave without an MDP gateway
        /// allows nothing.
        /// </summary>
        public bool IsModuleAllowed(Slot slot, ModuleEntry moduleEntry)
        {
            EcEniGatewayMdp eni = Slave.EniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            if (eni == null)
            {
                return false;
            }
            return eni.IsModuleAllowed(slot.GetEniSlot(), moduleEntry.GetEniModuleEntry());
        }

        /// <summary>
        /// Does nothing for a slot without a pair. Otherwise it renames the pair object inside the
        /// live list and writes that same list. The write carries the new name to the Eni gateway
        /// and updates dependencies if anything changed.
        /// </summary>
        public void SetCustomModuleName(Slot slot, String name, bool skipUpdateDependencies = false)
        {
            // Find SlotModulePair
            var slotModule = SlotModulePairs.FirstOrDefault(x => x.Slot == slot);
            if (slotModule == null)
            {
                return;
            }

            // Update NIC object
            slotModule.Name = name;

            // Write list
            WriteSlotModulePairs(SlotModulePairs, skipUpdateDependencies);
        }

        /// <summary>
        /// Pushes only DownloadSlotCfg to the Eni gateway; Deactivated stays local. It then posts
        /// the init command table notification and updates dependencies, and returns true even if
        /// that update fails.
        /// </summary>
        public bool UpdateSettings()
        {
            // Find Eni objects matching NIC objects
            EcEniGatewayMdp mdp = Slave.EniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            if (mdp == null)
            {
                return false;
            }

            mdp.SetDownloadSlotConfiguration(Settings.DownloadSlotCfg);

            // Notify CecNotifier
            Slave.Device.Notifier.Add(NotificationCode.EOnInitCmdTabChanged, null);

            // Update NIC layer
            Slave.UpdateSlaveDependencies(false);

            return true;

        }

        /// <summary>
        /// Copies the local state into the given Eni slave, which may differ from this slave's own.
        /// The method needs the ExpectedVariables feature and an MDP gateway on both this slave's
        /// Eni slave and the target. Otherwise it returns with the target unchanged.
        /// </summary>
        void ApplyToEniSlave(EcEniSlave slave, Dictionary<EcGatewaySlave, EcEniGatewaySlave> map)
        {
            EcSlave slv = Slave;
            if (!slv.IsSupportedByEniSlave(EcEniSlave.EFeature.ExpectedVariables))
            {
                return;
            }

            var eniGatewayMdp = slv.EniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            if (eniGatewayMdp == null)
            {
                return;
            }

            var eniGatewayMdpReset = slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            if (eniGatewayMdpReset == null)
            {
                return;
            }

            // Copy settings
            if (SettingsChanged(Settings, CreateSettings(slave)))
            {
                eniGatewayMdpReset.SetDownloadSlotConfiguration(eniGatewayMdp.DownloadSlotConfiguration);
            }

            // Source is the local pair list and target the target's Eni pairs. The Modifier is
            // bound to this slave and the target Eni slave, so adds and removals land in the
            // target.
            EcListHelper.Update(new Modifier(slv, slave), new ItemListSlotModule(SlotModulePairs), new EcEniGatewayMdp.ItemListSlotModule(eniGatewayMdpReset.SlotModulePairs));


            // Update dependencies in case slave identifiers changed (not supported by all gateways)
            slave.Device.VerifyUpdateDependencies(false);
        }

        /// <summary>
        /// A slot without a module gives an empty list, not null. A null Slave gives null.
        /// </summary>
        public List<EcSlaveCfgVariables.Variable> GetProcessVariables(Slot slot, bool online)
        {
            if (EcResources.Logger.InternalError.AssertArgument(Slave != null, "Slave object is null"))
            {
                return null;
            }

            if (slot.ModuleEntry == null)
            {
                return new List<EcSlaveCfgVariables.Variable>();
            }

            return GetVariablesForModule(Slave, slot, slot.ModuleEntry, online);
        }

        /// <summary>
        /// Builds the PDO index list from the slot's and the entry's Eni objects. It keeps each
        /// variable whose PdoIndex appears in that list, in the order of the variable source. With
        /// online set, the variables come from freshly created diagnosis variables; otherwise from
        /// the slave's configured variables. Any null argument gives null.
        /// </summary>
        static internal List<EcSlaveCfgVariables.Variable> GetVariablesForModule(EcSlave slave, Slot slot, ModuleEntry moduleEntry, bool online)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "Slave object is null / gateway not set"))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, "Slot object is null"))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.AssertArgument(moduleEntry != null, "Module entry object is null"))
            {
                return null;
            }

            List<EcSlaveCfgVariables.Variable> variables = new List<EcSlaveCfgVariables.Variable>();

            System.Collections.Generic.List<uint> list = EcEniGatewayMdp.CreatePdoIndexList(slot.GetEniSlot(), moduleEntry.GetEniModuleEntry());
            var currentVariables = online ? EcSlaveDiagVariables.CreateVariables(slave) : slave.VariablesData.Variables;
            foreach (EcSlaveCfgVariables.Variable variable in currentVariables)
            {
                foreach (UInt32 pdoIndexNew in list)
                {
                    if (variable.PdoIndex == pdoIndexNew)
                    {
                        variables.Add(variable);
                    }
                }
            }

            return variables;
        }

        /// <summary>
        /// Takes a module name from this slave's online variables. It uses the first variable whose
        /// name splits on '.' into exactly four parts and returns the second part. Example: a name
        /// P.Q.R.S yields Q, while P.Q.R is skipped. An unnamed slave, no variables, or no matching
        /// name gives null.
        /// </summary>
        String ReadModuleNameFromVariables(Slot slot, ModuleEntry moduleEntry)
        {
            if (String.IsNullOrEmpty(Slave.Name))
            {
                return null;
            }

            List<EcSlaveCfgVariables.Variable> variables = GetVariablesForModule(Slave, slot, moduleEntry, true);
            if (variables == null || variables.Count == 0)
            {
                return null;
            }


            // Try to read name from hardware variables
            foreach (EcSlaveCfgVariables.Variable variable in variables)
            {
                if (variable.Name != null && variable.Slave == Slave)
                {
                    String[] split = variable.Name.Split(new Char[] { '.' });
                    if (split.Length == 4)
                    {
                        return split[1];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds all assignments from a map of slot number to module ident. Every slot is
        /// cleared first, so slots missing from the map end up empty. Each applied slot runs its
        /// own dependency update.
        /// </summary>
        public void AssignModuleEntries(Dictionary<uint, UInt32> moduleAssignments)
        {
            // Clear all slots
            ClearAllSlots(false);

            // Assign modules
            foreach (KeyValuePair<uint, UInt32> la in moduleAssignments)
            {
                // Skip empty module assignment
                if (la.Value == 0x00000000)
                {
                    continue;
                }

                // Get mdp slot object
                Slot slot = FindSlot(la.Key);

                // Get mdp module entry object
                ModuleEntry moduleEntry = FindModuleEntry(la.Value);

                // Check if slot and module entry exists
                if (slot != null && moduleEntry != null)
                {
                    // Try to read a name from hardware variables
                    String name = ReadModuleNameFromVariables(slot, moduleEntry);
                    // Falls back to a default name formatted from the slot number and the entry's
                    // ModuleType.
                    if (name == null)
                    {
                        // Apply default name
                        name = String.Format(EcGuiResources.EC_GUI_CFG_TAGATEWAYMDP_COMBOBOXMODULENAME_DEFAULT, slot.Nr, moduleEntry.ModuleType);
                    }

                    // Apply slot
                    ApplySlot(slot, moduleEntry, name, false);
                    continue;
                }

                // Log problem
                Slave.Device.AppInstance.RaiseCoreNotification(SeldaLorCode.EErrNoEsiModuleFoundInCache, Slave.Address, la.Value);
            }
        }

        /// <summary>
        /// Checks for nulls, then asks the Eni gateway for the PDO indices that the slot and entry
        /// pair produces. A null argument gives null.
        /// </summary>
        public static List<uint> CreatePdoIndexList(Slot slot, ModuleEntry module)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, "Parameter slot is null"))
            {
                return null;
            }

            if (EcResources.Logger.InternalError.AssertArgument(module != null, "Parameter module is null"))
            {
                return null;
            }

            return EcEniGatewayMdp.CreatePdoIndexList(slot.GetEniSlot(), module.GetEniModuleEntry());
        }

        /// <summary>
        /// Returns 0 whenever the slot, the module or either Eni link is missing, so callers cannot
        /// tell that case from a relocated index of 0.
        /// </summary>
        public static uint RelocatePdoIndex(Slot slot, ModuleEntry module, uint pdoIndex)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, "Parameter slot is null."))
            {
                return 0;
            }

            if (EcResources.Logger.InternalError.AssertArgument(slot.GetEniSlot() != null, "Parameter slot is null."))
            {
                return 0;
            }

            if (EcResources.Logger.InternalError.AssertArgument(module != null, "Parameter module is null."))
            {
                return 0;
            }

            if (EcResources.Logger.InternalError.AssertArgument(module.GetEniModuleEntry() != null, "Parameter module is null."))
            {
                return 0;
            }

            return EcEniGatewayMdp.RelocatePdoIndex(slot.GetEniSlot(), module.GetEniModuleEntry(), pdoIndex);
        }

        /// <summary>
        /// Same guards as RelocatePdoIndex, returning 0 on any missing piece; the relocation itself
        /// is done by the Eni gateway.
        /// </summary>
        public static uint RelocatePdoEntryIndex(Slot slot, ModuleEntry module, uint pdoIndex, uint pdoEntryIndex)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, "Parameter slot is null."))
            {
                return 0;
            }

            if (EcResources.Logger.InternalError.AssertArgument(slot.GetEniSlot() != null, "Parameter slot is null."))
            {
                return 0;
            }

            if (EcResources.Logger.InternalError.AssertArgument(module != null, "Parameter module is null."))
            {
                return 0;
            }

            if (EcResources.Logger.InternalError.AssertArgument(module.GetEniModuleEntry() != null, "Parameter module is null."))
            {
                return 0;
            }

            return EcEniGatewayMdp.RelocatePdoEntryIndex(slot.GetEniSlot(), module.GetEniModuleEntry(), pdoIndex, pdoEntryIndex);
        }

        /// <summary>
        /// A null slot or missing Eni slot gives 0; otherwise the Eni gateway relocates the CoE
        /// index for that slot.
        /// </summary>
        public static uint RelocateCoeIndex(Slot slot, uint coeIndex)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slot != null && slot.GetEniSlot() != null, "Parameter slot is null."))
            {
                return 0;
            }

            return EcEniGatewayMdp.RelocateCoeIndex(slot.GetEniSlot(), coeIndex);
        }

        /// <summary>
        /// Checks whether a slave with the same vendor and product but the given revision offers
        /// every module ident this slave has assigned. The first assigned entry it lacks goes to
        /// firstMissingModuleEntry and the result is false. The result is true when no such slave
        /// can be created, when ExpectedVariables is not supported, or when either side has no MDP
        /// gateway.
        /// </summary>
        public bool CheckMdpModulesForChangeSlave(uint revisionNo, out ModuleEntry firstMissingModuleEntry)
        {
            firstMissingModuleEntry = null;

            // Find slave for selected revision number
            EcSlave slv = EcSlave.CreateSlave(Slave.Device, Slave.VendorId, Slave.ProductCode, revisionNo);
            if (slv == null)
            {
                return true;
            }

            // Check if expected variables are supported
            if (Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ExpectedVariables))
            {
                EcGatewayMdp mdpOld = Slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
                EcGatewayMdp mdpNew = slv.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
                if (mdpOld != null && mdpNew != null)
                {
                    var modules = new List<ModuleEntry>();
                    foreach (Module modl in mdpNew.Modules)
                    {
                        modules.AddRange(modl.ModuleEntries.Cast<ModuleEntry>());
                    }

                    foreach (SlotModule slotModule in mdpOld.SlotModulePairs)
                    {
                        if (modules.All(x => x.ModuleIdent != slotModule.ModuleEntry.ModuleIdent))
                        {
                            firstMissingModuleEntry = slotModule.ModuleEntry;
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Makes the given list the live SlotModulePairs before the Eni reconcile, so the local
        /// side is replaced even when that reconcile then fails. Dependencies are updated only when
        /// the reconcile reports a change. Their result does not affect the true returned.
        /// </summary>
        public bool WriteSlotModulePairs(List<SlotModule> slotModulePairs, bool skipUpdateDependencies = false)
        {
            // Get Eni object matching NIC object
            EcEniGatewayMdp eni = Slave.EniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            if (eni == null)
            {
                return false;
            }

            // Update NIC object
            SlotModulePairs = slotModulePairs;

            // Update ENI object
            bool changed;
            if (!EcListHelper.Update(m_EniSlaveModifier, new ItemListSlotModule(SlotModulePairs), new EcEniGatewayMdp.ItemListSlotModule(eni.SlotModulePairs), out changed))
            {
                return false;
            }

            // Update dependencies
            if (changed)
            {
                Slave.UpdateSlaveDependencies(skipUpdateDependencies);
            }

            return true;
        }

        /// <summary>
        /// Records slot number, module ident and name for each pair in list order. Order matters,
        /// since the records are concatenated in sequence.
        /// </summary>
        PairSignature CreatePairSignature()
        {
            PairSignature slotModulePairsData = new PairSignature();

            List<PairSignature.SlotModuleRecord> slotModulePairsData2 = new List<PairSignature.SlotModuleRecord>();
            foreach (SlotModule slotModule in this.SlotModulePairs)
            {
                PairSignature.SlotModuleRecord slotModulePairData = new PairSignature.SlotModuleRecord();
                slotModulePairData.SetName(slotModule.Name);
                slotModulePairData.SetNr(slotModule.Slot.Nr);
                slotModulePairData.SetModuleIdent(slotModule.ModuleEntry.ModuleIdent);
                slotModulePairsData2.Add(slotModulePairData);
            }
            slotModulePairsData.SetPairs(slotModulePairsData2.ToArray());

            return slotModulePairsData;
        }

        /// <summary>
        /// Rebuilds the tree and Children only when the pair signature differs from the stored one.
        /// An old tree entry with the same slot number and module ident keeps its existing
        /// EcGatewayMdpSlave, with the new name. Any other pair gets a new child loaded by module
        /// ident. The signature is stored only after the rebuild.
        /// </summary>
        void UpdateDiagram()
        {
            PairSignature LastSlotModulePairsData = CreatePairSignature();
            if (m_LastSlotModulePairsData.IsSameAs(LastSlotModulePairsData))
            {
                return;
            }


            // The clone keeps the old entries reachable after Tree.Clear, so their child objects
            // can be reused.
            EcTree treeOld = Tree.Clone() as EcTree;

            // Update diagram
            Tree.Clear();
            Children.Clear();
            foreach (SlotModule slotModule in this.SlotModulePairs)
            {
                String name = slotModule.Name;
                uint slotNr = slotModule.Slot.Nr;
                uint moduleIdent = slotModule.ModuleEntry.ModuleIdent;

                // Search slave in diagram
                EcGatewayMdpSlave slave;
                var entryOld = treeOld != null ? treeOld.Entries.FirstOrDefault(l => l.TypeDataAsUint == slotNr) : null;
                if (entryOld != null && ((EcGatewayMdpSlave)entryOld.Src).ModuleIdent == moduleIdent)
                {
                    slave = (EcGatewayMdpSlave)entryOld.Src;
                    slave.Name = name;
                    Children.Add(slave);
                }
                else
                {
                    slave = new EcGatewayMdpSlave(this);
                    slave.Name = name;
                    slave.LoadEsiData(moduleIdent);
                    Children.Add(slave);
                }
                // The slot number is stored as the entry's type data. Entry lookups here and
                // ReadSlotModulePairsFromDiagram read it back through TypeDataAsUint.
                Tree.Add(this, slave, slotNr);
            }

            m_LastSlotModulePairsData = LastSlotModulePairsData;
        }

        /// <summary>
        /// Derives the pairs from the tree in SortedEntries order. Entries not backed by an
        /// EcGatewayMdpSlave are skipped, as are those whose slot number or ident is not in the
        /// cache. The result is written to the Eni gateway, and the signature is stored so the next
        /// UpdateDiagram keeps this tree.
        /// </summary>
        void ReadSlotModulePairsFromDiagram()
        {
            List<SlotModule> slotModulePairs = new List<SlotModule>();
            foreach (EcTree.IEntry entry in Tree.SortedEntries)
            {
                EcGatewayMdpSlave slave = entry.Src as EcGatewayMdpSlave;
                if (slave == null)
                {
                    continue;
                }

                uint slotNr = entry.TypeDataAsUint;
                uint moduleIdent = slave.ModuleIdent;
                String name = slave.Name;

                Slot slot = FindSlot(slotNr);
                ModuleEntry moduleEntry = FindModuleEntry(moduleIdent);
                if (slot != null && moduleEntry != null)
                {
                    SlotModule slotModule = new SlotModule()
                    {
                        Name = name,
                        Slot = slot,
                        ModuleEntry = moduleEntry,
                        RelatedOdEntries = null
                    };
                    slotModulePairs.Add(slotModule);
                }
            }

            WriteSlotModulePairs(slotModulePairs);

            m_LastSlotModulePairsData = CreatePairSignature();
        }
        #endregion Public Functions
        #region Type Definition

        /// <summary>
        /// Shape persisted by Serialize and read by Deserialize: settings, serialized child slaves
        /// and tree entries.
        /// </summary>
        public class MdpConfigDevice
        {
            public MdpSettings Settings { get; set; }
            public List<EcGatewayMdpSlave.MdpConfigSlave> Slaves { get; set; }
            public List<EcTree.ConfigEntry> Tree { get; set; }
        }

        /// <summary>
        /// Wraps a list without copying it, so changes made through it by EcListHelper go straight
        /// into the wrapped list, such as a gateway's SlotModulePairs. A null list makes the
        /// constructor throw ArgumentNullException.
        /// </summary>
        public class ItemListSlotModule : EcListHelper.IItemList
        {
            readonly List<SlotModule> m_List;

            public ItemListSlotModule(List<SlotModule> list)
            {
                if (EcResources.Logger.InternalError.AssertListArgument((System.Collections.IEnumerable)list, "list argument must not be null."))
                {
                    throw new ArgumentNullException("list");
                }

                m_List = list;
            }

            public EcListHelper.IItem Get(int idx)
            {
                return m_List[idx];
            }

            public int Size()
            {
                return m_List.Count;
            }

            public void Clear()
            {
                m_List.Clear();
            }

            public void Add(SlotModule slotModule)
            {
                m_List.Add(slotModule);
            }

            public void AddRange(IEnumerable<SlotModule> slotModule)
            {
                m_List.AddRange(slotModule);
            }

            public void Remove(SlotModule slotModule)
            {
                m_List.Remove(slotModule);
            }
        }

        /// <summary>
        /// Callbacks EcListHelper uses to reconcile local and Eni pair lists. Each method tells the
        /// direction from the runtime types of its arguments. The local gateway is looked up
        /// through m_Slave on every call, and the Eni gateway through m_EniSlave.
        /// </summary>
        public class Modifier : EcListHelper.IItemListModifier
        {
            EcGatewayMdp GetGateway()
            {
                return m_Slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
            }

            EcEniGatewayMdp GetEniGateway()
            {
                return m_EniSlave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcEniGatewayMdp;
            }

            readonly EcSlave m_Slave;
            readonly EcEniSlave m_EniSlave;

            /// <summary>
            /// Both arguments are required, and a null one throws ArgumentNullException. The Eni
            /// slave need not belong to the given slave, as in ApplyToEniSlave.
            /// </summary>
            public Modifier(EcSlave slave, EcEniSlave eniSlave)
            {
                if (EcResources.Logger.InternalError.AssertArgument(slave != null, "Parameter slave is null."))
                {
                    throw new ArgumentNullException("slave");
                }
                if (EcResources.Logger.InternalError.AssertArgument(eniSlave != null, "Parameter eniSlave is null."))
                {
                    throw new ArgumentNullException("eniSlave");
                }

                m_Slave = slave;
                m_EniSlave = eniSlave;
            }

            /// <summary>
            /// A local pair item is applied to the Eni gateway by slot number and module ident with
            /// its name; the items argument is not looked at in that case. An Eni pair item is
            /// turned into a local pair and added to a local list. Any other combination, or a
            /// failed lookup, returns false.
            /// </summary>
            public bool AddListItem(EcListHelper.IItemList items, EcListHelper.IItem item)
            {
                if (item is SlotModule)
                {
                    SlotModule slotModule = item as SlotModule;
                    EcEniGatewayMdp.Slot eniSlot = GetEniGateway().FindSlot(slotModule.Slot.Nr);
                    EcEniGatewayMdp.ModuleEntry eniModuleEntry = GetEniGateway().FindModuleEntry(slotModule.ModuleEntry.ModuleIdent);
                    if (eniSlot == null || eniModuleEntry == null)
                    {
                        return false;
                    }
                    return GetEniGateway().ApplySlot(eniSlot, eniModuleEntry, slotModule.Name);
                }
                // Handle items of type list
                else if (items is ItemListSlotModule && item is EcEniGatewayMdp.SlotModule)
                {
                    ItemListSlotModule items2 = items as ItemListSlotModule;
                    EcEniGatewayMdp.SlotModule eniSlotModule = item as EcEniGatewayMdp.SlotModule;
                    Slot slot = GetGateway().FindSlot(eniSlotModule.Slot.Nr);
                    if (slot == null)
                    {
                        return false;
                    }
                    ModuleEntry moduleEntry = GetGateway().FindModuleEntry(eniSlotModule.ModuleEntry.ModuleIdent);
                    if (moduleEntry == null)
                    {
                        return false;
                    }
                    items2.Add(new SlotModule()
                    {
                        Slot = slot,
                        ModuleEntry = moduleEntry,
                        Name = eniSlotModule.Name,
                        RelatedOdEntries = eniSlotModule.RelatedOdEntries
                    });

                    return true;
                }
                return false;
            }

            /// <summary>
            /// Local to Eni: only the custom name is passed on; the entry lookup only confirms the
            /// ident exists. Eni to local: the local pair's slot, entry and name are replaced with
            /// the cached objects, and RelatedOdEntries is left as it was.
            /// </summary>
            public bool EditListItem(EcListHelper.IItem src, EcListHelper.IItem dst)
            {
                if (src is SlotModule && dst is EcEniGatewayMdp.SlotModule)
                {
                    SlotModule slotModuleSrc = src as SlotModule;
                    EcEniGatewayMdp.Slot eniSlotSrc = GetEniGateway().FindSlot(slotModuleSrc.Slot.Nr);
                    if (eniSlotSrc == null)
                    {
                        return false;
                    }
                    EcEniGatewayMdp.ModuleEntry eniModuleEntrySrc = GetEniGateway().FindModuleEntry(slotModuleSrc.ModuleEntry.ModuleIdent);
                    if (eniModuleEntrySrc == null)
                    {
                        return false;
                    }

                    GetEniGateway().SetCustomModuleName(eniSlotSrc, slotModuleSrc.Name);

                    return true;
                }
                else if (src is EcEniGatewayMdp.SlotModule && dst is SlotModule)
                {
                    EcEniGatewayMdp.SlotModule eniSlotModuleSrc = src as EcEniGatewayMdp.SlotModule;
                    SlotModule slotModuleDst = dst as SlotModule;
                    Slot slotDst = GetGateway().FindSlot(eniSlotModuleSrc.Slot.Nr);
                    if (slotDst == null)
                    {
                        return false;
                    }
                    ModuleEntry moduleEntryDst = GetGateway().FindModuleEntry(eniSlotModuleSrc.ModuleEntry.ModuleIdent);
                    if (moduleEntryDst == null)
                    {
                        return false;
                    }
                    slotModuleDst.Slot = slotDst;
                    slotModuleDst.ModuleEntry = moduleEntryDst;
                    slotModuleDst.Name = eniSlotModuleSrc.Name;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// An Eni pair is removed by clearing its slot in the Eni gateway, with no
            /// moved-assignment map and no moving. A local pair is just taken out of the list.
            /// </summary>
            public bool RemoveListItem(EcListHelper.IItemList items, EcListHelper.IItem item)
            {
                if (items is EcEniGatewayMdp.ItemListSlotModule && item is EcEniGatewayMdp.SlotModule)
                {
                    EcEniGatewayMdp.SlotModule eniSlotModuleSrc = item as EcEniGatewayMdp.SlotModule;
                    return GetEniGateway().ClearSlot(eniSlotModuleSrc.Slot, null, false);
                }
                else if (items is ItemListSlotModule && item is SlotModule)
                {
                    ItemListSlotModule items2 = items as ItemListSlotModule;
                    SlotModule slotModule = item as SlotModule;
                    items2.Remove(slotModule);
                    return true;
                }
                return false;
            }

            public bool EqualsListItem(EcListHelper.IItem src, EcListHelper.IItem dst)
            {
                return EcListHelper.PropertiesEquals(src, dst);
            }

            /// <summary>
            /// Bulk replacement is refused for an Eni target. A local target list is cleared and
            /// refilled with the source items cast to SlotModule.
            /// </summary>
            public bool UpdateListItems(EcListHelper.IItem[] src, EcListHelper.IItemList dst)
            {
                // Don't update EcEniEngine
                if (dst is EcEniGatewayMdp.ItemListSlotModule)
                {
                    return false;
                }
                // Update EcGui
                else if (dst is ItemListSlotModule)
                {
                    ItemListSlotModule items2 = dst as ItemListSlotModule;
                    items2.Clear();
                    items2.AddRange(src.Select(k => k as SlotModule));
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Local slot. Its assignment is not stored but looked up in the owning gateway's pairs on
        /// every read.
        /// </summary>
        public class Slot : EcEniGatewayDevice.GatewaySlot
        {
            EcGatewayMdp m_Gateway;
            EcEniGatewayMdp.Slot m_EniSlot;

            internal EcGatewayMdp GetGateway()
            {
                return m_Gateway;
            }
            internal void SetGateway(EcGatewayMdp value)
            {
                m_Gateway = value;
            }
            internal EcEniGatewayMdp.Slot GetEniSlot()
            {
                return m_EniSlot;
            }
            internal void SetEniSlot(EcEniGatewayMdp.Slot value)
            {
                m_EniSlot = value;
            }

            public UInt32 Nr { get; set; }
            public byte[] ImageData { get; set; }
            /// <summary>
            /// Without a gateway, ModuleEntry is null, so the slot reads as unassigned.
            /// </summary>
            public bool IsModuleAssigned
            {
                get { return ModuleEntry != null; }
            }
            public ModuleEntry ModuleEntry
            {
                get
                {
                    if (GetGateway() == null)
                    {
                        return null;
                    }
                    return GetGateway().GetAssignedModuleOfSlot(this);
                }
            }
        }

        public class Module : EcEniGatewayDevice.GatewayModule
        {
            EcGatewayMdp m_Gateway;

            internal EcGatewayMdp GetGateway()
            {
                return m_Gateway;
            }
            internal void SetGateway(EcGatewayMdp value)
            {
                m_Gateway = value;
            }

            public byte[] ImageData { get; set; }
        }

        /// <summary>
        /// Local copy of an Eni MDP module entry. It also keeps links to its Eni entry and to the
        /// Module it belongs to.
        /// </summary>
        public class ModuleEntry : EcEniGatewayDevice.GatewayModuleEntry
        {
            EcEniGatewayMdp.ModuleEntry m_EniModuleEntry;
            Module m_Module;

            internal EcEniGatewayMdp.ModuleEntry GetEniModuleEntry()
            {
                return m_EniModuleEntry;
            }
            internal void SetEniModuleEntry(EcEniGatewayMdp.ModuleEntry value)
            {
                m_EniModuleEntry = value;
            }
            internal Module GetModule()
            {
                return m_Module;
            }
            internal void SetModule(Module value)
            {
                m_Module = value;
            }

            public UInt32 ModuleIdent { get; set; }
            public String ModuleName { get; set; }
            public String ModuleType { get; set; }
            public String ModuleClass { get; set; }
            public String Description { get; set; }
            public byte[] ImageData { get; set; }
            public List<EcSlaveCfgPdo.Pdo> SafetyParaMapping { get; set; }
        }

        /// <summary>
        /// One slot-to-module assignment as EcListHelper sees it, with local Slot and ModuleEntry
        /// objects.
        /// </summary>
        public class SlotModule : EcListHelper.IItem
        {
            public String Name { get; set; }
            public Slot Slot { get; set; }
            public ModuleEntry ModuleEntry { get; set; }
            public List<UInt32> RelatedOdEntries { get; set; }

            public String ToListItem()
            {
                // Concatenates slot number and module ident in decimal, using 0 for a missing
                // side. Example: slot 2 with ident 305 gives "2305".
                return String.Format("{0}{1}", (Slot != null ? Slot.Nr : 0x00000000), (ModuleEntry != null ? ModuleEntry.ModuleIdent : 0x00000000));
            }

            public int ToHashItem()
            {
                // Same key as ToListItem with the name in front, hashed; a null or empty name adds
                // EcString.EmptyString.
                return String.Format("{0}{1}{2}", EcString.EmptyString + (String.IsNullOrEmpty(Name) ? EcString.EmptyString : Name), (Slot != null ? Slot.Nr : 0x00000000), (ModuleEntry != null ? ModuleEntry.ModuleIdent : 0x00000000)).GetHashCode();
            }
        }

        /// <summary>
        /// Deactivated stays local to this object. DownloadSlotCfg is what gets pushed to and read
        /// from the Eni gateway.
        /// </summary>
        public class MdpSettings
        {
            public bool Deactivated { get; set; }
            public bool DownloadSlotCfg { get; set; }
        }
        #endregion Type Definition

        /// <summary>
        /// Snapshot of the pair list used to tell whether the diagram must be rebuilt. Two
        /// snapshots match when their concatenated record texts are equal, so the order of pairs
        /// counts. Example: slot 1, ident 5, name A builds "15A".
        /// </summary>
        private class PairSignature
        {
            private PairSignature.SlotModuleRecord[] m_SlotModulePairs;

            public PairSignature.SlotModuleRecord[] GetPairs()
            {
                return m_SlotModulePairs;
            }
            public void SetPairs(PairSignature.SlotModuleRecord[] value)
            {
                m_SlotModulePairs = value;
            }

            private String BuildSignature()
            {
                String text = EcString.EmptyString;

                if (GetPairs() != null)
                {
                    text += GetPairs().Aggregate(EcString.EmptyString, (current, pair) => current + pair.ToSignature());
                }

                return text;
            }

            public bool IsSameAs(EcGatewayMdp.PairSignature aData)
            {
                // Check if data is the same
                if (aData == null)
                {
                    // A null argument counts as the same, so the caller skips the rebuild.
                    return true;
                }

                return BuildSignature().Equals(aData.BuildSignature());
            }

            /// <summary>
            /// Plain record of one pair for signature building, with no link to the live objects.
            /// </summary>
            public class SlotModuleRecord
            {
                private uint m_SlotNr;
                [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Only used for private stuff.")]
                public uint GetNr()
                {
                    return m_SlotNr;
                }
                [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Only used for private stuff.")]
                public void SetNr(uint value)
                {
                    m_SlotNr = value;
                }


                private uint m_ModuleIdent;
                [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Only used for private stuff.")]
                public uint GetModuleIdent()
                {
                    return m_ModuleIdent;
                }
                [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Only used for private stuff.")]
                public void SetModuleIdent(uint value)
                {
                    m_ModuleIdent = value;
                }

                private String m_SlotName;
                [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors"), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Only used for private stuff.")]
                public String GetName()
                {
                    return m_SlotName;
                }
                [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors"), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Only used for private stuff.")]
                public void SetName(String value)
                {
                    m_SlotName = value;
                }

                public String ToSignature()
                {
                    // Joins slot number, ident and name with no separator after a leading
                    // EcString.EmptyString; a null name adds nothing.
                    return String.Format("{0}{1}{2}{3}", EcString.EmptyString, GetNr(), GetModuleIdent(), GetName());
                }

            }
        }
    }
}
