/*
 * Builds an editable view of a modular slave's slots and modules, and relocates object indices by
 * slot position. Create copies the slave's module groups and slots into read-only Module,
 * ModuleEntry and Slot lists once. Read then pairs each placement in the slave context with its
 * Slot and ModuleEntry to build SlotModulePairs. The editing methods change the slave's group
 * link, call ApplyModule to rebuild the placements, and then raise FwiChangeNotification. None of
 * the editing methods updates SlotModulePairs itself; only Read does, so Slot.IsModuleAssigned and
 * the name lookups reflect the last Read. The static Relocate/Compute methods shift PDO, PDO entry
 * and init command indices by the slot's position or group level times the group's strides.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EcResources.Logger;
using App.Diagnostics;
using App.Engine;
using App.Engine.Codec;
using App.Engine.Models;
using SeldaLor;

namespace EcEniEngine
{
    /// <summary>
    /// Holds the modular layout of one slave. Slots and Modules are fixed by Create, while
    /// SlotModulePairs and DownloadSlotConfiguration are refreshed by Read.
    /// </summary>
    public class EcEniSlaveMdp
    {
        /// <summary>
        /// Set once by the private constructor; every editing and lookup method goes through this
        /// slave's group link and context.
        /// </summary>
        public EcEniSlave Slave { get; private set; }
        /// <summary>
        /// Stays empty for non-modular slaves; filled once in Create from the slave's group link.
        /// </summary>
        public ReadOnlyCollection<Slot> Slots { get; set; }
        public ReadOnlyCollection<Module> Modules { get; set; }
        /// <summary>
        /// Rebuilt only by Read. Slot.ModuleEntry, Slot.IsModuleAssigned and
        /// GetCustomModuleNameOfSlot all scan this list.
        /// </summary>
        public ReadOnlyCollection<SlotModule> SlotModulePairs { get; set; }
        /// <summary>
        /// Snapshot of the SdoCfgMap storage flag taken in Read; SetDownloadSlotConfiguration
        /// writes the flag but does not change this property.
        /// </summary>
        public bool DownloadSlotConfiguration { get; set; }

        /// <summary>
        /// Starts every collection empty, so a non-modular slave yields empty lists rather than
        /// nulls.
        /// </summary>
        private EcEniSlaveMdp(EcEniSlave slave)
        {
            Slave = slave;
            Slots = new List<Slot>().AsReadOnly();
            Modules = new List<Module>().AsReadOnly();
            SlotModulePairs = new List<EcEniSlaveMdp.SlotModule>().AsReadOnly();
        }

        /// <summary>
        /// Returns null when the slave check fails. For a modular slave, each module group becomes
        /// a Module holding one ModuleEntry per binding, and each slot config becomes a Slot whose
        /// Owner is the new object.
        /// </summary>
        public static EcEniSlaveMdp Create(EcEniSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.SlaveArgumentNull())) { return null; }

            var mdp = new EcEniSlaveMdp(slave);
            // A non-modular slave returns here with empty Slots and Modules; Read then finds no
            // slot for any placement.
            if (!slave.GetSlaveContext().EsiInfo.IsModular) { return mdp; }

            var modules = new List<Module>();
            // Each group yields one Module; its caption and anchor data become the module's name
            // and image.
            foreach (BindingList moduleGroup in slave.GetCopyState())
            {
                var module = new Module
                {
                    Owner = mdp,
                    ImageData = moduleGroup.GetAnchorData(),
                    Name = moduleGroup.GetCaption()
                };
                var moduleEntries = new List<ModuleEntry>();
                foreach (App.Engine.Binding moduleClassCfg in moduleGroup)
                {
                    // Ident, name, type and class are copied from the binding's item. SourceModule
                    // keeps the binding itself, because FindModuleEntry, the relocation methods
                    // and InsertBinding read it again later.
                    var moduleEntry = new ModuleEntry
                    {
                        Owner = module,
                        ImageData = moduleClassCfg.ResolveData(),
                        ModuleClassImageData = moduleClassCfg.GetSectionData(),
                        Name = moduleClassCfg.GetLabel(),
                        ModuleIdent = moduleClassCfg.GetItem().Id,
                        ModuleName = moduleClassCfg.GetItem().Name,
                        ModuleType = moduleClassCfg.GetItem().Title,
                        ModuleClass = moduleClassCfg.GetItem().GroupKey,
                        Description = moduleClassCfg.GetComment(),
                        SourceModule = moduleClassCfg,
                        SafetyParaMapping = moduleClassCfg.GetItem().SafetyParaMapping
                            .Select(pdo => EcEniSlavePdo.CreatePdo(pdo, null)).ToList()
                    };
                    moduleEntries.Add(moduleEntry);
                }
                // Entries are attached only after the inner loop has built them all, so each
                // module's collection is complete when assigned.
                module.ModuleEntries = moduleEntries.AsReadOnly();
                modules.Add(module);
            }
            mdp.Modules = modules.AsReadOnly();

            var slots = new List<Slot>();
            // Each slot keeps its config as SourceSlot; its index and group supply the position
            // and strides used by relocation.
            foreach (SlaveSlot slotConfig in slave.GetGroupLink())
            {
                var slot = new Slot
                {
                    Owner = mdp,
                    ImageData = slotConfig.GetPayload(),
                    Nr = slotConfig.GetIndex(),
                    Name = slotConfig.GetName(),
                    SourceSlot = slotConfig
                };
                slots.Add(slot);
            }
            mdp.Slots = slots.AsReadOnly();

            return mdp;
        }

        /// <summary>
        /// Pairs each placement with the slot whose Nr equals the placement Id and with the module
        /// entry whose ident equals the placement's Slot.Id. Placements missing either match are
        /// skipped without an error.
        /// </summary>
        public void Read()
        {
            var slotModules = new List<SlotModule>();
            // Offsets are computed once and shared by every CreateRelatedOdEntries call in the
            // loop.
            var odEntryList = Slave.GetSlaveContext().Placements.ComputeOffsets();
            foreach (Placement assignment in Slave.GetSlaveContext().Placements)
            {
                var slot = FindSlot(assignment.Id);
                if (slot == null) { continue; }

                var moduleEntry = FindModuleEntry(assignment.Slot.Id);
                if (moduleEntry == null) { continue; }

                var slotModule = new SlotModule
                {
                    SourceEntry = assignment,
                    Slot = slot,
                    ModuleEntry = moduleEntry,
                    Name = assignment.Label,
                    RelatedOdEntries = CreateRelatedOdEntries(odEntryList, assignment, slot.Nr)
                };
                slotModules.Add(slotModule);
            }
            SlotModulePairs = slotModules.AsReadOnly();
            DownloadSlotConfiguration = Slave.GetSlaveContext().Configuration.IsStorageEnabled(CommandQueue.CoeStorageArea.SdoCfgMap);
        }

        /// <summary>
        /// For each object in the placement's device body, takes the layout offset of this slot on
        /// axis 0 if the object FollowsColumn, else axis 1, and adds it to the object index.
        /// Example: object index 0x8000 with offset 0x20 gives 0x8020.
        /// </summary>
        private List<uint> CreateRelatedOdEntries(List<PlacementList.LayoutOffset> odEntryList, Placement assignment, uint slotNr)
        {
            var relatedOdEntries = new List<uint>();
            var safetyMapping = assignment.Slot.Device;
            // A module without device data, or without a body, has no related entries, so an empty
            // list is returned.
            if (safetyMapping == null || safetyMapping.Body == null) { return relatedOdEntries; }

            foreach (var safetyMappingPair in safetyMapping.Body.Objects.ToList())
            {
                var safetyOdEntry = odEntryList.FirstOrDefault(odEntry =>
                    odEntry.Index == slotNr &&
                    (int)odEntry.Axis == (safetyMappingPair.Value.FollowsColumn ? 0 : 1));
                // Objects for which no offset matches this slot and axis are left out of the
                // result.
                if (safetyOdEntry == null) { continue; }

                var odIndex = safetyMappingPair.Value.Index + safetyOdEntry.Offset;
                relatedOdEntries.Add(odIndex);
            }

            return relatedOdEntries;
        }

        /// <summary>
        /// Linear search in module order, then entry order; returns the first entry whose binding's
        /// item Id matches, or null.
        /// </summary>
        public EcEniSlaveMdp.ModuleEntry FindModuleEntry(uint moduleIdent)
        {
            foreach (var module in Modules)
            {
                foreach (var moduleEntry in module.ModuleEntries)
                {
                    if (moduleEntry.SourceModule.GetItem().Id == moduleIdent) { return moduleEntry; }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches the item Title with String.Equals, which is ordinal and case-sensitive; returns
        /// the first match or null.
        /// </summary>
        public EcEniSlaveMdp.ModuleEntry FindModuleEntry(string moduleType)
        {
            foreach (var module in Modules)
            {
                foreach (var moduleEntry in module.ModuleEntries)
                {
                    if (moduleEntry.SourceModule.GetItem().Title.Equals(moduleType)) { return moduleEntry; }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first slot with this number, or null when there is none.
        /// </summary>
        public EcEniSlaveMdp.Slot FindSlot(uint slotNr)
        {
            return Slots.FirstOrDefault(slot => slot.Nr == slotNr);
        }

        /// <summary>
        /// Compares Slot references, so only Slot objects taken from this instance's Slots list can
        /// match.
        /// </summary>
        public EcEniSlaveMdp.ModuleEntry GetAssignedModuleOfSlot(EcEniSlaveMdp.Slot slot)
        {
            foreach (var slotModule in SlotModulePairs)
            {
                if (slotModule.Slot == slot) { return slotModule.ModuleEntry; }
            }
            return null;
        }

        /// <summary>
        /// Returns the name stored with the slot's pair in the last Read, or an empty string when
        /// the slot has no pair.
        /// </summary>
        public string GetCustomModuleNameOfSlot(EcEniSlaveMdp.Slot slot)
        {
            foreach (var slotModule in SlotModulePairs)
            {
                if (slotModule.Slot == slot) { return slotModule.Name; }
            }
            return "";
        }

        /// <summary>
        /// Returns the zero-based position in Slots, not the slot Nr. Example: four slots with
        /// modules at positions 0 and 2 return 2; no assigned slot returns -1.
        /// </summary>
        public int GetLastUsedSlotIdx()
        {
            int idx = 0;
            int lastUsedIdx = -1;
            foreach (var slot in Slots)
            {
                if (slot.IsModuleAssigned) { lastUsedIdx = idx; }
                ++idx;
            }
            return lastUsedIdx;
        }

        /// <summary>
        /// Inserts the module at the slot's index with no name. The flag passed is whether the slot
        /// already holds a module, and movedAssignments is handed through and may be null. A failed
        /// insert returns false before placements are rebuilt.
        /// </summary>
        public bool ApplySlotAndMoveSubsequentAssignments(EcEniSlaveMdp.Slot slot, EcEniSlaveMdp.ModuleEntry moduleEntry,
            Dictionary<uint, uint> movedAssignments = null)
        {
            if (!Slave.GetGroupLink().InsertBinding(slot.SourceSlot.GetIndex(), moduleEntry.SourceModule,
                              null, slot.IsModuleAssigned, movedAssignments))
            {
                return false;
            }
            ApplyModule();
            Slave.GetEniDocument().FwiChangeNotification();

            return true;
        }

        /// <summary>
        /// Like ApplySlotAndMoveSubsequentAssignments, but it passes a custom name, passes false
        /// for the flag and gives no moved-assignment map.
        /// </summary>
        public bool ApplySlot(EcEniSlaveMdp.Slot slot, EcEniSlaveMdp.ModuleEntry moduleEntry, string name)
        {
            if (!Slave.GetGroupLink().InsertBinding(slot.SourceSlot.GetIndex(), moduleEntry.SourceModule,
                              name, false, null))
            {
                return false;
            }
            ApplyModule();
            Slave.GetEniDocument().FwiChangeNotification();

            return true;
        }

        /// <summary>
        /// Clears the binding at the slot's index; moveSubsequentAssignments and movedAssignments
        /// are passed through to ClearBinding unchanged.
        /// </summary>
        public bool ClearSlot(EcEniSlaveMdp.Slot slot, Dictionary<uint, uint> movedAssignments = null, bool moveSubsequentAssignments = false)
        {
            if (!Slave.GetGroupLink().ClearBinding(slot.SourceSlot.GetIndex(), moveSubsequentAssignments, movedAssignments))
            {
                return false;
            }
            ApplyModule();
            Slave.GetEniDocument().FwiChangeNotification();

            return true;
        }

        /// <summary>
        /// Only moves from an assigned slot to an empty one; both checks use SlotModulePairs from
        /// the last Read. The moved-assignment map is local and is discarded after the call.
        /// </summary>
        public bool MoveModule(EcEniSlaveMdp.Slot src, EcEniSlaveMdp.Slot dst)
        {
            if (!src.IsModuleAssigned) { return false; }
            if (dst.IsModuleAssigned) { return false; }

            var movedAssignments = new Dictionary<uint, uint>();
            if (!Slave.GetGroupLink().MoveBinding(src.SourceSlot, dst.SourceSlot, movedAssignments))
            {
                return false;
            }
            ApplyModule();
            Slave.GetEniDocument().FwiChangeNotification();

            return true;
        }

        /// <summary>
        /// Inserts the source's module at dst.Nr with the flag set to true. ApplyModule must run
        /// before Move, because Move reads the rebuilt placements and their offsets for the
        /// destination slot.
        /// </summary>
        public bool CopyModule(EcEniSlaveMdp.Slot src, EcEniSlaveMdp.Slot dst)
        {
            if (!src.IsModuleAssigned) { return false; }

            // Looks the entry up again by the source binding's item Id, so the inserted binding
            // comes from this instance's Modules.
            var moduleEntry = FindModuleEntry(src.ModuleEntry.SourceModule.GetItem().Id);
            if (moduleEntry == null) { return false; }

            var movedAssignments = new Dictionary<uint, uint>();
            if (!Slave.GetGroupLink().InsertBinding(dst.Nr, moduleEntry.SourceModule,
                              null, true, movedAssignments))
            {
                return false;
            }
            ApplyModule();
            Move(src, dst);
            Slave.GetEniDocument().FwiChangeNotification();

            return true;
        }

        /// <summary>
        /// Carries the source slot's custom name to the destination, and copies the source's
        /// unlocked init commands whose index equals a device object index of the source module.
        /// Each copy is rebased from the source slot's offset to the destination's.
        /// </summary>
        private void Move(Slot src, Slot dst)
        {
            // Reads the name through the slave's MdpData rather than through this instance
            // directly.
            var customName = src.Owner.Slave.MdpData.GetCustomModuleNameOfSlot(src);
            if (!string.IsNullOrEmpty(customName))
            {
                // The name is set on dst only when no slot that reports an assigned module already
                // has this name through GetCustomModuleNameOfSlot.
                var lastFreeSlot = Slots.Where(s => s.IsModuleAssigned).Any(s => GetCustomModuleNameOfSlot(s).Equals(customName));
                if (!lastFreeSlot)
                {
                    SetCustomModuleName(dst, customName);
                }
            }
            var epair1 = src.Owner.Slave.GetSlaveContext().Placements;
            var epair2 = dst.Owner.Slave.GetSlaveContext().Placements;

            var odEntryList1 = epair1.ComputeOffsets();
            var odEntryList2 = epair2.ComputeOffsets();

            // Only the placement whose Id equals the source slot number is processed.
            foreach (Placement epair1Assignment in epair1)
            {
                if (epair1Assignment.Id != src.Nr) { continue; }

                var safetyMapping = epair1Assignment.Data.Device;
                // If the source module has no device data or body, the whole method returns here
                // and no init commands are copied.
                if (safetyMapping == null || safetyMapping.Body == null) { return; }

                foreach (var safetyMappingPair in safetyMapping.Body.Objects.ToList())
                {
                    // Both offsets are looked up on the same axis, which is chosen the same way as
                    // in CreateRelatedOdEntries.
                    var odEntry1 = odEntryList1.FirstOrDefault(odEntry =>
                        odEntry.Index == src.Nr &&
                        (int)odEntry.Axis == (safetyMappingPair.Value.FollowsColumn ? 0 : 1));
                    var odEntry2 = odEntryList2.FirstOrDefault(odEntry =>
                        odEntry.Index == dst.Nr &&
                        (int)odEntry.Axis == (safetyMappingPair.Value.FollowsColumn ? 0 : 1));

                    if (odEntry1 == null || odEntry2 == null) { continue; }

                    // ToArray takes a snapshot, so adding copies to the destination list does not
                    // disturb this enumeration even when source and destination share one slave.
                    foreach (var i in src.Owner.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.ToArray())
                    {
                        // GetLengthLimit holds the command's object index (CreateInitCmd maps it
                        // to Index), so only unlocked commands for this object are copied.
                        if (i.GetIsLocked() || i.GetLengthLimit() != safetyMappingPair.Value.Index)
                        {
                            continue;
                        }

                        var ni = new CoeCommand();
                        ni.SetLengthLimit(i.GetLengthLimit());
                        ni.SetOffset(i.GetOffset());
                        ni.SetPayload(i.GetData());
                        ni.SetLabel(i.GetTitle());
                        ni.SetIsEnabled(i.GetIsEnabled());
                        foreach (var at in i.GetPages())
                        {
                            ni.GetPages().Add(at);
                        }
                        // Rebases the copied index. Example: 0x8010 with source offset 0x10 and
                        // destination offset 0x30 becomes 0x8030.
                        ni.SetLengthLimit(ni.GetLengthLimit() - odEntry1.Offset);
                        ni.SetLengthLimit(ni.GetLengthLimit() + odEntry2.Offset);
                        dst.Owner.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Add(ni);
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to the slot config's MatchesItem check against the entry's item.
        /// </summary>
        public bool IsModuleAllowed(EcEniSlaveMdp.Slot slot, EcEniSlaveMdp.ModuleEntry moduleEntry)
        {
            return slot.SourceSlot.MatchesItem(moduleEntry.SourceModule.GetItem());
        }

        /// <summary>
        /// Names only the first slot config that has a setting and the slot's index. ApplyModule
        /// and the notification run even when no config matched.
        /// </summary>
        public void SetCustomModuleName(EcEniSlaveMdp.Slot slot, string name)
        {
            foreach (SlaveSlot slotConfig in Slave.GetGroupLink())
            {
                if (slotConfig.HasSetting() && slotConfig.GetIndex() == slot.Nr)
                {
                    slotConfig.GetSetting().SetName(name);
                    break;
                }
            }

            ApplyModule();
            Slave.GetEniDocument().FwiChangeNotification();
        }

        /// <summary>
        /// Changes the stored flag and notifies; the DownloadSlotConfiguration property keeps its
        /// old value until the next Read.
        /// </summary>
        public void SetDownloadSlotConfiguration(bool value)
        {
            Slave.GetSlaveContext().Configuration.EnableStorage(CommandQueue.CoeStorageArea.SdoCfgMap, value);
            Slave.GetEniDocument().FwiChangeNotification();
        }

        /// <summary>
        /// Rebuilds the context's placements from the group link's current bindings. The SdoCfgMap
        /// commands are regenerated only when a generated-once list exists. Every editing method
        /// calls this after a successful change.
        /// </summary>
        private void ApplyModule()
        {
            // Placements is emptied before CollectRecords refills it from the group link.
            Slave.GetSlaveContext().Placements.Clear();
            Slave.GetGroupLink().CollectRecords(Slave.GetSlaveContext().Placements);

            if (Slave.GetSlaveContext() != null && Slave.GetSlaveContext().Configuration.GetGeneratedOnlyOnceInitSdoCfgMapCmds() != null)
            {
                Slave.GetSlaveContext().Configuration.UpdateSdoCfgMapCmds();
            }

            // Each assignment gets its module data (variables, commands, object dictionary) built from
            // its module, once per slot.
            foreach (Placement placement in Slave.GetSlaveContext().Placements)
            {
                Slave.GetSlaveContext().Placements.EnsurePlacement(placement);
            }
        }

        /// <summary>
        /// Walks the module's secondary variables first, then its primary ones, relocating each
        /// Sequence for this slot. Returns null when an argument check fails.
        /// </summary>
        public static List<uint> CreatePdoIndexList(EcEniSlaveMdp.Slot slot,
            EcEniSlaveMdp.ModuleEntry module)
        {
            if (EcResources.Logger.InternalError.Assert(slot != null, AppStrings.ResourceStrings.PdoIndexListSlotNull())) { return null; }
            if (EcResources.Logger.InternalError.Assert(module != null && module.SourceModule != null, AppStrings.ResourceStrings.PdoIndexListModuleNull())) { return null; }

            var pdoIndexList = new List<uint>();
            var rxpdos_txpdos = new List<List<ProcessVariable>> { module.SourceModule.GetItem().SecondaryVariables, module.SourceModule.GetItem().PrimaryVariables };
            foreach (var pdos in rxpdos_txpdos)
            {
                foreach (var pdo in pdos)
                {
                    var pdoIndex = ComputeRelocatedPdoIndex(slot, pdo);
                    // A relocated index of 0 is left out of the list.
                    if (pdoIndex > 0)
                    {
                        pdoIndexList.Add(pdoIndex);
                    }
                }
            }

            return pdoIndexList;
        }

        /// <summary>
        /// Finds the PDO by Sequence, searching secondary then primary variables, then finds its
        /// entry by index. Any failed check or lookup returns 0, so 0 also means not found.
        /// </summary>
        public static uint RelocatePdoEntryIndex(EcEniSlaveMdp.Slot slot,
            EcEniSlaveMdp.ModuleEntry module, uint pdoIndex, uint pdoEntryIndex)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, AppStrings.ResourceStrings.RelocatePdoEntrySlotNull())) { return 0; }
            if (EcResources.Logger.InternalError.AssertArgument(module != null && module.SourceModule != null, AppStrings.ResourceStrings.RelocatePdoEntryModuleNull())) { return 0; }

            var pdos = new List<ProcessVariable>();
            pdos.AddRange(module.SourceModule.GetItem().SecondaryVariables);
            pdos.AddRange(module.SourceModule.GetItem().PrimaryVariables);
            var pdo = pdos.FirstOrDefault(p => p.Sequence == pdoIndex);
            if (pdo == null) { return 0; }

            var pdoEntry = pdo.Items.FirstOrDefault(pe => pe.GetIndex() == pdoEntryIndex);
            if (pdoEntry == null) { return 0; }

            return ComputeRelocatedPdoEntryIndex(slot, module, pdoEntry);
        }

        /// <summary>
        /// A slot-dependent entry moves by the slot's zero-based position times EntryColumnStride.
        /// A group-dependent entry moves by the group Level times EntryRowStride. DependOnSlot is
        /// checked first. Example: 0x6000 in slot index 3 with stride 0x10 gives 0x6020.
        /// </summary>
        internal static uint ComputeRelocatedPdoEntryIndex(Slot slot,
            ModuleEntry module, VariableElement pdoEntry)
        {
            var nrOfSlots = slot.SourceSlot.GetIndex() - 1;
            var nrOfModulesWithDiff = slot.SourceSlot.GetGroup().Level;

            if (pdoEntry.DependOnSlot)
            {
                return pdoEntry.GetIndex() + ((uint)nrOfSlots * slot.SourceSlot.GetGroup().EntryColumnStride);
            }
            if (pdoEntry.DependOnSlotGroup)
            {
                return pdoEntry.GetIndex() + (nrOfModulesWithDiff * slot.SourceSlot.GetGroup().EntryRowStride);
            }

            return pdoEntry.GetIndex();
        }

        /// <summary>
        /// Finds the PDO by Sequence in secondary then primary variables; returns 0 on a failed
        /// check or when no PDO matches.
        /// </summary>
        public static uint RelocatePdoIndex(EcEniSlaveMdp.Slot slot, EcEniSlaveMdp.ModuleEntry module, uint pdoIndex)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, AppStrings.ResourceStrings.RelocatePdoSlotNull())) { return 0; }
            if (EcResources.Logger.InternalError.AssertArgument(module != null && module.SourceModule != null, AppStrings.ResourceStrings.RelocatePdoModuleNull())) { return 0; }

            var pdos = new List<ProcessVariable>();
            pdos.AddRange(module.SourceModule.GetItem().SecondaryVariables);
            pdos.AddRange(module.SourceModule.GetItem().PrimaryVariables);
            var pdo = pdos.FirstOrDefault(p => p.Sequence == pdoIndex);
            if (pdo == null) { return 0; }

            return ComputeRelocatedPdoIndex(slot, pdo);
        }

        /// <summary>
        /// IsNegated shifts by position times VariableColumnStride, and IsExact by Level times
        /// VariableRowStride; IsNegated wins if both are set. Example: Sequence 0x1A00 in slot
        /// index 2 with stride 1 gives 0x1A01.
        /// </summary>
        internal static uint ComputeRelocatedPdoIndex(Slot slot, ProcessVariable pdo)
        {
            var nrOfSlots = slot.SourceSlot.GetIndex() - 1;
            var nrOfModulesWithDiff = slot.SourceSlot.GetGroup().Level;

            if (pdo.IsNegated)
            {
                return pdo.Sequence + ((uint)nrOfSlots * slot.SourceSlot.GetGroup().VariableColumnStride);
            }
            if (pdo.IsExact)
            {
                return pdo.Sequence + (nrOfModulesWithDiff * slot.SourceSlot.GetGroup().VariableRowStride);
            }

            return pdo.Sequence;
        }

        /// <summary>
        /// Matches the command whose GetLengthLimit equals the index; returns 0 on a failed check
        /// or no match.
        /// </summary>
        public static uint RelocateInitCmdIndex(EcEniSlaveMdp.Slot slot,
            EcEniSlaveMdp.ModuleEntry module, uint initCmdIndex)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, AppStrings.ResourceStrings.RelocateInitCmdSlotNull())) { return 0; }
            if (EcResources.Logger.InternalError.AssertArgument(module != null && module.SourceModule != null, AppStrings.ResourceStrings.RelocateInitCmdModuleNull())) { return 0; }

            var initCmd = module.SourceModule.GetItem().Commands.FirstOrDefault(i => i.GetLengthLimit() == initCmdIndex);
            if (initCmd == null) { return 0; }

            return ComputeRelocatedInitCmdIndex(slot, initCmd);
        }

        /// <summary>
        /// GetIsVisible selects the column stride times the slot position, and GetIsExpanded
        /// selects Level times the row stride; otherwise the index is unchanged.
        /// </summary>
        internal static uint ComputeRelocatedInitCmdIndex(Slot slot, CoeCommand i)
        {
            var nrOfSlots = slot.SourceSlot.GetIndex() - 1;
            var nrOfModulesWithDiff = slot.SourceSlot.GetGroup().Level;

            if (i.GetIsVisible())
            {
                return i.GetLengthLimit() + ((uint)nrOfSlots * slot.SourceSlot.GetGroup().EntryColumnStride);
            }
            if (i.GetIsExpanded())
            {
                return i.GetLengthLimit() + (nrOfModulesWithDiff * slot.SourceSlot.GetGroup().EntryRowStride);
            }

            return i.GetLengthLimit();
        }

        /// <summary>
        /// isInput selects PrimaryVariables, else SecondaryVariables. A matching PDO that is
        /// neither IsNegated nor IsExact does not end the search unless skipDependOn is set.
        /// Returns the first qualifying placement Id, or null.
        /// </summary>
        public uint? GetSlotNumberForPdoIndex(uint pdoIndex, bool isInput, bool skipDependOn = false)
        {
            foreach (var slotModule in SlotModulePairs)
            {
                var pdos = isInput ? slotModule.SourceEntry.Data.PrimaryVariables : slotModule.SourceEntry.Data.SecondaryVariables;
                foreach (var pdo in pdos)
                {
                    if (pdo == null || pdoIndex != pdo.Sequence) { continue; }

                    var dependsOn = (pdo.IsNegated || pdo.IsExact);
                    if (skipDependOn || dependsOn)
                    {
                        return slotModule.SourceEntry.Id;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Chains the slot lookup with GetModuleIdentOfSlotNumber; null when either step finds
        /// nothing.
        /// </summary>
        public uint? GetModuleIdentForPdoIndex(uint pdoIndex, bool isInput, bool skipDependOn = false)
        {
            var slotNr = GetSlotNumberForPdoIndex(pdoIndex, isInput, skipDependOn);
            if (!slotNr.HasValue) { return null; }

            return GetModuleIdentOfSlotNumber(slotNr.Value);
        }

        /// <summary>
        /// Same search as GetSlotNumberForPdoIndex, but over device object keys, with FollowsColumn
        /// or FollowsRow as the dependency test.
        /// </summary>
        public uint? GetSlotNumberForCoeIndex(uint coeObjectIndex, bool skipDependOn = false)
        {
            foreach (var slotModule in SlotModulePairs)
            {
                var coeInfo = slotModule.SourceEntry.Data.Device;
                if (coeInfo != null && coeInfo.Body != null &&
                    coeInfo.Body.Objects != null &&
                    coeInfo.Body.Objects.ContainsKey(coeObjectIndex))
                {
                    var coeAttribute = coeInfo.Body.Objects[coeObjectIndex];
                    if (skipDependOn || coeAttribute.FollowsColumn || coeAttribute.FollowsRow)
                    {
                        return slotModule.SourceEntry.Id;
                    }
                }
            }
            return null;
        }

        public uint? GetModuleIdentForCoeIndex(uint coeObjectIndex, bool skipDependOn = false)
        {
            var slotNr = GetSlotNumberForCoeIndex(coeObjectIndex, skipDependOn);
            if (!slotNr.HasValue) { return null; }

            return GetModuleIdentOfSlotNumber(slotNr.Value);
        }

        /// <summary>
        /// The placement Id returned by the slot-number lookups equals Slot.Nr here, because Read
        /// found each Slot through FindSlot(placement Id). Returns the placement's module Id, the
        /// value matched against entries in Read.
        /// </summary>
        public uint? GetModuleIdentOfSlotNumber(uint slotNr)
        {
            var slotModule = SlotModulePairs.FirstOrDefault(sm => sm.Slot.Nr == slotNr);
            if (slotModule == null) { return null; }

            return slotModule.SourceEntry.Slot.Id;
        }

        /// <summary>
        /// Searches all placements with data, not only the paired ones, for the first PDO with this
        /// Sequence. Only slot- or group-dependent PDOs get an increment, taken from the filter
        /// config whose slot range contains slotNb.
        /// </summary>
        public uint? GetPdoIndexIncrement(uint pdoIndex, ushort slotNb, bool isInput)
        {
            var config = Slave.GetSlaveContext();

            // The PDOs of the modules placed in the slots.
            var pdo = config.Placements.Where(placement => placement.Data != null)
                .SelectMany(placement => isInput ? placement.Data.PrimaryVariables : placement.Data.SecondaryVariables)
                .FirstOrDefault(p => p.Sequence == pdoIndex);
            if (pdo == null) { return null; }

            if ((pdo.IsNegated || pdo.IsExact) && config.EsiInfo.Filters != null)
            {
                uint? increment = null;
                // Slot numbers count from 1, so the first config's range starts at 1.
                var moduleModulo = (uint)1;
                foreach (Grid mc in config.EsiInfo.Filters)
                {
                    // moduleModulo is the first slot number covered by the current module config;
                    // the config whose range of Quantity slots contains slotNb supplies the
                    // increment. Example: counts 4 and 8 cover slots 1-4 and 5-12, so slotNb 6
                    // matches the second.
                    if (moduleModulo + mc.Quantity > slotNb)
                    {
                        // IsNegated takes priority and selects the column stride; IsExact selects
                        // the row stride.
                        if (pdo.IsNegated)
                        {
                            increment = mc.VariableColumnStride;
                        }
                        else if (pdo.IsExact)
                        {
                            increment = mc.VariableRowStride;
                        }
                        break;
                    }
                    moduleModulo += mc.Quantity;
                }
                // If slotNb lies beyond every slot's range, there is no increment (null).
                return increment;
            }

            return null;
        }

        /// <summary>
        /// Looks the index up in the first node's body objects. FollowsColumn selects the entry
        /// column stride, and otherwise FollowsRow selects the entry row stride, from the config
        /// covering slotNb. Returns null on missing data.
        /// </summary>
        public uint? GetCoeIndexIncrement(uint coeIndex, ushort slotNb)
        {
            var config = Slave.GetSlaveContext();
            if (config == null || config.EsiInfo.FirstNode == null
                || config.EsiInfo.Filters == null)
            {
                return null;
            }

            var mlc = config.EsiInfo.FirstNode.Body;
            if (mlc == null) { return null; }
            if (!mlc.Objects.ContainsKey(coeIndex)) { return null; }

            var coe = mlc.Objects[coeIndex];
            var isModCoe = coe.FollowsColumn;
            var isEcatCoe = coe.FollowsRow;

            // Objects that follow neither axis never get an increment.
            if (!isModCoe && !isEcatCoe) { return null; }

            // No increment (null) when slotNb falls outside every slot range.
            uint? increment = null;

            var AssignmentObjects = new List<ProcessVariable>();
            foreach (Placement assignment in Slave.GetSlaveContext().Placements)
            {
                AssignmentObjects.AddRange(assignment.Data.PrimaryVariables);
                AssignmentObjects.AddRange(assignment.Data.SecondaryVariables);
            }
            // A CoE index that also appears as a PDO of any assigned module uses the regular
            // increment; otherwise the "remain" increment of the matching config applies. A slot
            // description holds one index increment per axis, which serves as both.
            bool isRelevantInMlca = AssignmentObjects.Any(o => o.Sequence == coeIndex);

            // Same range walk as GetPdoIndexIncrement. Example: quantities 2 and 3 with slotNb 4:
            // 1 + 2 = 3 is not above 4, so modulo becomes 3; 3 + 3 = 6 is above 4, so the second
            // config supplies the increment.
            uint moduleModulo = 1;
            foreach (Grid mc in config.EsiInfo.Filters)
            {
                if (moduleModulo + mc.Quantity > slotNb)
                {
                    if (isModCoe)
                    {
                        increment = isRelevantInMlca ? mc.EntryColumnStride : mc.EntryColumnStride;
                    }
                    else
                    {
                        increment = isRelevantInMlca ? mc.EntryRowStride : mc.EntryRowStride;
                    }
                    break;
                }
                moduleModulo += mc.Quantity;
            }

            return increment;
        }

        /// <summary>
        /// Converts each generated-once SdoCfgMap command of the configuration into an InitCmd, in
        /// list order.
        /// </summary>
        public List<EcEniSlaveCoe.InitCmd> GetModuleDefaultInitCommands()
        {
            var context = Slave.GetSlaveContext();
            var initCommands = new List<EcEniSlaveCoe.InitCmd>();
            foreach (CoeCommand i in context.Configuration.GetGeneratedOnlyOnceInitSdoCfgMapCmds())
            {
                initCommands.Add(CreateInitCmd(i));
            }
            return initCommands;
        }

        /// <summary>
        /// Returns an empty list when the pair has no placement or the placement's data has no
        /// command list.
        /// </summary>
        public List<EcEniSlaveCoe.InitCmd> GetInitCommandsOfSlotModule(EcEniSlaveMdp.SlotModule slotModule)
        {
            var initCommands = new List<EcEniSlaveCoe.InitCmd>();

            if (slotModule.SourceEntry != null)
            {
                var caseObjectList = slotModule.SourceEntry.Data.Commands;
                if (caseObjectList != null)
                {
                    initCommands.AddRange(caseObjectList
                        .Select(co => CreateInitCmd(co)));
                }
            }

            return initCommands;
        }

        /// <summary>
        /// Maps fields one to one: GetLengthLimit to Index, GetOffset to SubIndex, GetIsLocked to
        /// Fixed, GetIsEnabled to CompleteAccess, GetSortOrder to Ccs. Each page value is cast to
        /// ETransition, keeping its numeric value.
        /// </summary>
        private static EcEniSlaveCoe.InitCmd CreateInitCmd(CoeCommand i)
        {
            var initCmd = new EcEniSlaveCoe.InitCmd
            {
                Index = i.GetLengthLimit(),
                SubIndex = i.GetOffset(),
                Data = i.GetData(),
                Fixed = i.GetIsLocked(),
                CompleteAccess = i.GetIsEnabled(),
                Comment = i.GetTitle(),
                Ccs = i.GetSortOrder(),
            };
            foreach (var t in i.GetPages())
            {
                initCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)t);
            }

            return initCmd;
        }

        /// <summary>
        /// Exposes a fixed list of pairs through IItemList's Get and Size for the list helper.
        /// </summary>
        public class ItemListSlotModule : EcListHelper.IItemList
        {
            private readonly ReadOnlyCollection<SlotModule> slotModuleList;

            public ItemListSlotModule(ReadOnlyCollection<SlotModule> list)
            {
                // Throws ArgumentNullException when AssertListArgument reports the list as
                // invalid.
                if (EcResources.Logger.InternalError.AssertListArgument(list, AppStrings.ResourceStrings.SlotModuleListInvalid()))
                {
                    throw new ArgumentNullException(AppStrings.ResourceStrings.SlotModuleListParameter());
                }
                slotModuleList = list;
            }

            public EcListHelper.IItem Get(int idx)
            {
                // An index outside 0 to Size() - 1 makes the ReadOnlyCollection indexer throw
                // ArgumentOutOfRangeException.
                return slotModuleList[idx];
            }

            public int Size()
            {
                return slotModuleList.Count;
            }
        }

        /// <summary>
        /// Nr is the slot's number, the key used by FindSlot and Read. SourceSlot is the config
        /// whose index and group drive relocation and binding changes.
        /// </summary>
        public class Slot
        {
            internal EcEniSlaveMdp Owner { get; set; }
            internal SlaveSlot SourceSlot { get; set; }

            public uint Nr { get; set; }
            public string Name { get; set; }
            public byte[] ImageData { get; set; }

            /// <summary>
            /// Recomputed on each access by scanning the owner's SlotModulePairs, so it reflects
            /// the last Read.
            /// </summary>
            public bool IsModuleAssigned
            {
                get { return ModuleEntry != null; }
            }

            public EcEniSlaveMdp.ModuleEntry ModuleEntry
            {
                get
                {
                    // A slot without an owner reports no module.
                    if (Owner == null) { return null; }
                    return Owner.GetAssignedModuleOfSlot(this);
                }
            }
        }

        /// <summary>
        /// One module group from Create; ModuleEntries holds the group's bindings in enumeration
        /// order.
        /// </summary>
        public class Module
        {
            internal EcEniSlaveMdp Owner { get; set; }

            public string Name { get; set; }
            public byte[] ImageData { get; set; }

            public ReadOnlyCollection<ModuleEntry> ModuleEntries { get; set; }

            /// <summary>
            /// Starts with an empty collection so a module is never left without one.
            /// </summary>
            public Module()
            {
                ModuleEntries = new List<ModuleEntry>().AsReadOnly();
            }
        }

        /// <summary>
        /// One selectable module binding. The copied ident, name, type and class are fixed at
        /// Create, while SourceModule is read live by the lookups.
        /// </summary>
        public class ModuleEntry
        {
            internal EcEniSlaveMdp.Module Owner { get; set; }
            internal App.Engine.Binding SourceModule { get; set; }

            public string Name { get; set; }

            public uint ModuleIdent { get; set; }
            public string ModuleName { get; set; }
            public string ModuleType { get; set; }
            public string ModuleClass { get; set; }
            public string Description { get; set; }
            public byte[] ImageData { get; set; }
            public byte[] ModuleClassImageData { get; set; }

            public List<EcEniSlavePdo.Pdo> SafetyParaMapping { get; set; }

            public ModuleEntry()
            {
                SafetyParaMapping = new List<EcEniSlavePdo.Pdo>();
            }
        }

        /// <summary>
        /// Links one placement with its slot and module entry as built by Read; Name is the
        /// placement's label.
        /// </summary>
        public class SlotModule : EcListHelper.IItem
        {
            internal Placement SourceEntry { get; set; }

            public string Name { get; set; }
            public EcEniSlaveMdp.Slot Slot { get; set; }
            public EcEniSlaveMdp.ModuleEntry ModuleEntry { get; set; }

            /// <summary>
            /// Object indices rebased to this slot, as computed by CreateRelatedOdEntries.
            /// </summary>
            public List<uint> RelatedOdEntries { get; set; }

            /// <summary>
            /// Left-aligns the slot number in five characters and appends the ident in decimal, or
            /// 0 with no entry. Example: Nr 3 and ident 0x1234 give "3    4660".
            /// </summary>
            public string ToListItem()
            {
                return string.Format("{0,-5}{1}", Slot.Nr, (uint)(ModuleEntry != null ? ModuleEntry.ModuleIdent : 0));
            }

            /// <summary>
            /// Hashes the concatenated name, slot number and ident with string.GetHashCode.
            /// Example: empty name, Nr 3 and ident 7 hash the string "37".
            /// </summary>
            public int ToHashItem()
            {
                return $"{"" + (string.IsNullOrEmpty(Name) ? "" : Name)}{Slot.Nr}{(uint)(ModuleEntry != null ? ModuleEntry.ModuleIdent : 0)}".GetHashCode();
            }
        }
    }
}
