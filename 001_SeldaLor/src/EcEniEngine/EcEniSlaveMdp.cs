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
    public class EcEniSlaveMdp
    {
        public EcEniSlave Slave { get; private set; }
        public ReadOnlyCollection<Slot> Slots { get; set; }
        public ReadOnlyCollection<Module> Modules { get; set; }
        public ReadOnlyCollection<SlotModule> SlotModulePairs { get; set; }
        public bool DownloadSlotConfiguration { get; set; }

        private EcEniSlaveMdp(EcEniSlave slave)
        {
            Slave = slave;
            Slots = new List<Slot>().AsReadOnly();
            Modules = new List<Module>().AsReadOnly();
            SlotModulePairs = new List<EcEniSlaveMdp.SlotModule>().AsReadOnly();
        }

        public static EcEniSlaveMdp Create(EcEniSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.SlaveArgumentNull())) { return null; }

            var mdp = new EcEniSlaveMdp(slave);
            // Devices that are not modular get an object with empty slot and module lists.
            if (!slave.GetSlaveContext().GetDevice().IsMdp()) { return mdp; }

            var modules = new List<Module>();
            foreach (ModuleClassGroup moduleGroup in slave.GetCopyState())
            {
                var module = new Module
                {
                    Owner = mdp,
                    ImageData = moduleGroup.GetImageData(),
                    Name = moduleGroup.GetName()
                };
                var moduleEntries = new List<ModuleEntry>();
                foreach (ModuleClassConfig moduleClassCfg in moduleGroup)
                {
                    var moduleEntry = new ModuleEntry
                    {
                        Owner = module,
                        ImageData = moduleClassCfg.GetImageData(),
                        ModuleClassImageData = moduleClassCfg.GetClassImageData(),
                        Name = moduleClassCfg.GetName(),
                        ModuleIdent = moduleClassCfg.GetModule().GetModuleIdent(),
                        ModuleName = moduleClassCfg.GetModule().GetModuleName(),
                        ModuleType = moduleClassCfg.GetModule().GetModuleType(),
                        ModuleClass = moduleClassCfg.GetModule().GetModuleClass(),
                        Description = moduleClassCfg.GetDescription(),
                        SourceModule = moduleClassCfg,
                        SafetyParaMapping = moduleClassCfg.GetModule().GetSafetyParaMapping()
                            .Select(pdo => EcEniSlavePdo.CreatePdo(pdo, null)).ToList()
                    };
                    moduleEntries.Add(moduleEntry);
                }
                module.ModuleEntries = moduleEntries.AsReadOnly();
                modules.Add(module);
            }
            mdp.Modules = modules.AsReadOnly();

            var slots = new List<Slot>();
            foreach (SlotConfig slotConfig in slave.GetGroupLink())
            {
                var slot = new Slot
                {
                    Owner = mdp,
                    ImageData = slotConfig.GetImageData(),
                    Nr = slotConfig.GetNumber(),
                    Name = slotConfig.GetName(),
                    SourceSlot = slotConfig
                };
                slots.Add(slot);
            }
            mdp.Slots = slots.AsReadOnly();

            return mdp;
        }

        public void Read()
        {
            var slotModules = new List<SlotModule>();
            var odEntryList = Slave.GetSlaveContext().Configuration.GetSlotAssignments().GetOdEntries();
            // Assignments whose slot number or module ident is not known to this model are
            // skipped, so SlotModulePairs can hold fewer items than the assignment list.
            foreach (SlotAssignment assignment in Slave.GetSlaveContext().Configuration.GetSlotAssignments())
            {
                var slot = FindSlot(assignment.GetSlotNr());
                if (slot == null) { continue; }

                var moduleEntry = FindModuleEntry(assignment.GetModule().GetModuleIdent());
                if (moduleEntry == null) { continue; }

                var slotModule = new SlotModule
                {
                    SourceEntry = assignment,
                    Slot = slot,
                    ModuleEntry = moduleEntry,
                    Name = assignment.GetCustomName(),
                    RelatedOdEntries = CreateRelatedOdEntries(odEntryList, assignment, slot.Nr)
                };
                slotModules.Add(slotModule);
            }
            SlotModulePairs = slotModules.AsReadOnly();
            DownloadSlotConfiguration = Slave.GetSlaveContext().GetDevice().GetMdpConfig().GetDownloadSlotConfiguration();
        }

        private List<uint> CreateRelatedOdEntries(List<SlotAssignmentList.OdEntry> odEntryList, SlotAssignment assignment, uint slotNr)
        {
            var relatedOdEntries = new List<uint>();
            var safetyMapping = assignment.GetModuleData().GetBaseModule().GetCoeInfo();
            if (safetyMapping == null || safetyMapping.GetObjectDictionary() == null) { return relatedOdEntries; }

            foreach (var safetyMappingPair in safetyMapping.GetObjectDictionary().GetObjects().ToList())
            {
                var safetyOdEntry = odEntryList.FirstOrDefault(odEntry =>
                    odEntry.GetSlotNr() == slotNr &&
                    (int)odEntry.GetKind() == (safetyMappingPair.Value.IsModApp() ? 0 : 1));
                if (safetyOdEntry == null) { continue; }

                // The object's declared index plus the slot's offset gives the index it actually
                // has on the device.
                var odIndex = safetyMappingPair.Value.GetIndex() + safetyOdEntry.GetIndexOffset();
                relatedOdEntries.Add(odIndex);
            }

            return relatedOdEntries;
        }

        public EcEniSlaveMdp.ModuleEntry FindModuleEntry(uint moduleIdent)
        {
            foreach (var module in Modules)
            {
                foreach (var moduleEntry in module.ModuleEntries)
                {
                    // The first entry with a matching ident wins when several modules share it.
                    if (moduleEntry.SourceModule.GetModule().GetModuleIdent() == moduleIdent) { return moduleEntry; }
                }
            }
            return null;
        }

        public EcEniSlaveMdp.ModuleEntry FindModuleEntry(string moduleType)
        {
            foreach (var module in Modules)
            {
                foreach (var moduleEntry in module.ModuleEntries)
                {
                    // Equals throws if a module has a null type.
                    if (moduleEntry.SourceModule.GetModule().GetModuleType().Equals(moduleType)) { return moduleEntry; }
                }
            }
            return null;
        }

        public EcEniSlaveMdp.Slot FindSlot(uint slotNr)
        {
            return Slots.FirstOrDefault(slot => slot.Nr == slotNr);
        }

        public EcEniSlaveMdp.ModuleEntry GetAssignedModuleOfSlot(EcEniSlaveMdp.Slot slot)
        {
            foreach (var slotModule in SlotModulePairs)
            {
                if (slotModule.Slot == slot) { return slotModule.ModuleEntry; }
            }
            return null;
        }

        public string GetCustomModuleNameOfSlot(EcEniSlaveMdp.Slot slot)
        {
            foreach (var slotModule in SlotModulePairs)
            {
                if (slotModule.Slot == slot) { return slotModule.Name; }
            }
            // A slot with no pair gives an empty string rather than null, so callers can compare
            // it directly.
            return "";
        }

        public int GetLastUsedSlotIdx()
        {
            int idx = 0;
            int lastUsedIdx = -1;
            foreach (var slot in Slots)
            {
                // Returns the 0-based position in Slots of the last occupied slot, or -1 when none
                // is occupied; this is a list position, not a slot number.
                if (slot.IsModuleAssigned) { lastUsedIdx = idx; }
                ++idx;
            }
            return lastUsedIdx;
        }

        public bool ApplySlotAndMoveSubsequentAssignments(EcEniSlaveMdp.Slot slot, EcEniSlaveMdp.ModuleEntry moduleEntry,
            Dictionary<uint, uint> movedAssignments = null)
        {
            // The slot's current state is passed along so the group link can decide whether later
            // assignments must be shifted; the moves are reported in movedAssignments.
            if (!Slave.GetGroupLink().AssignModuleToSlot(slot.SourceSlot.GetNumber(), moduleEntry.SourceModule,
                              null, slot.IsModuleAssigned, movedAssignments))
            {
                return false;
            }
            // Every successful change rebuilds the slot assignment section from the group link
            // before the document is notified, so listeners see the new state.
            ApplyModule();
            Slave.GetEniDocument().FwiChangeNotification();

            return true;
        }

        public bool ApplySlot(EcEniSlaveMdp.Slot slot, EcEniSlaveMdp.ModuleEntry moduleEntry, string name)
        {
            if (!Slave.GetGroupLink().AssignModuleToSlot(slot.SourceSlot.GetNumber(), moduleEntry.SourceModule,
                              name, false, null))
            {
                return false;
            }
            ApplyModule();
            Slave.GetEniDocument().FwiChangeNotification();

            return true;
        }

        public bool ClearSlot(EcEniSlaveMdp.Slot slot, Dictionary<uint, uint> movedAssignments = null, bool moveSubsequentAssignments = false)
        {
            if (!Slave.GetGroupLink().ClearSlot(slot.SourceSlot.GetNumber(), moveSubsequentAssignments, movedAssignments))
            {
                return false;
            }
            ApplyModule();
            Slave.GetEniDocument().FwiChangeNotification();

            return true;
        }

        public bool MoveModule(EcEniSlaveMdp.Slot src, EcEniSlaveMdp.Slot dst)
        {
            // Moving needs an occupied source and a free destination; otherwise nothing changes
            // and false is returned.
            if (!src.IsModuleAssigned) { return false; }
            if (dst.IsModuleAssigned) { return false; }

            var movedAssignments = new Dictionary<uint, uint>();
            if (!Slave.GetGroupLink().MoveModuleAssignment(src.SourceSlot, dst.SourceSlot, movedAssignments))
            {
                return false;
            }
            ApplyModule();
            Slave.GetEniDocument().FwiChangeNotification();

            return true;
        }

        public bool CopyModule(EcEniSlaveMdp.Slot src, EcEniSlaveMdp.Slot dst)
        {
            if (!src.IsModuleAssigned) { return false; }

            var moduleEntry = FindModuleEntry(src.ModuleEntry.SourceModule.GetModule().GetModuleIdent());
            if (moduleEntry == null) { return false; }

            var movedAssignments = new Dictionary<uint, uint>();
            if (!Slave.GetGroupLink().AssignModuleToSlot(dst.Nr, moduleEntry.SourceModule,
                              null, true, movedAssignments))
            {
                return false;
            }
            ApplyModule();
            // Move must run after ApplyModule, because it reads the destination's od entry offsets
            // from the rebuilt assignment section.
            Move(src, dst);
            Slave.GetEniDocument().FwiChangeNotification();

            return true;
        }

        private void Move(Slot src, Slot dst)
        {
            var customName = src.Owner.Slave.MdpData.GetCustomModuleNameOfSlot(src);
            if (!string.IsNullOrEmpty(customName))
            {
                // The name is carried over only when no assigned slot, the source included,
                // already holds it; the caller assigns the destination before this runs, so the
                // check covers the current state.
                var lastFreeSlot = Slots.Where(s => s.IsModuleAssigned).Any(s => GetCustomModuleNameOfSlot(s).Equals(customName));
                if (!lastFreeSlot)
                {
                    SetCustomModuleName(dst, customName);
                }
            }
            var epair1 = src.Owner.Slave.GetSlaveContext().Configuration.GetSlotAssignments();
            var epair2 = dst.Owner.Slave.GetSlaveContext().Configuration.GetSlotAssignments();

            var odEntryList1 = epair1.GetOdEntries();
            var odEntryList2 = epair2.GetOdEntries();

            foreach (SlotAssignment epair1Assignment in epair1)
            {
                if (epair1Assignment.GetSlotNr() != src.Nr) { continue; }

                var safetyMapping = epair1Assignment.GetModuleData().GetCoeInfo();
                // This returns from the whole method, not just this assignment, when the module
                // has no object dictionary.
                if (safetyMapping == null || safetyMapping.GetObjectDictionary() == null) { return; }

                foreach (var safetyMappingPair in safetyMapping.GetObjectDictionary().GetObjects().ToList())
                {
                    var odEntry1 = odEntryList1.FirstOrDefault(odEntry =>
                        odEntry.GetSlotNr() == src.Nr &&
                        (int)odEntry.GetKind() == (safetyMappingPair.Value.IsModApp() ? 0 : 1));
                    var odEntry2 = odEntryList2.FirstOrDefault(odEntry =>
                        odEntry.GetSlotNr() == dst.Nr &&
                        (int)odEntry.GetKind() == (safetyMappingPair.Value.IsModApp() ? 0 : 1));

                    if (odEntry1 == null || odEntry2 == null) { continue; }

                    // ToArray snapshots the list because the destination device can be the same
                    // one, and adding to a list while enumerating it would throw.
                    foreach (var i in src.Owner.Slave.GetSlaveContext().GetDevice().GetMailbox().GetCoe().GetInitCmds().ToArray())
                    {
                        // Fixed commands are not copied, and only commands whose index matches a
                        // dictionary object of the module are duplicated.
                        if (i.IsFixed() || i.GetIndex() != safetyMappingPair.Value.GetIndex())
                        {
                            continue;
                        }

                        var ni = new CoeCommand();
                        ni.SetLengthLimit(i.GetIndex());
                        ni.SetOffset(i.GetSubIndex());
                        ni.SetPayload(i.GetData());
                        ni.SetLabel(i.GetComment());
                        ni.SetIsEnabled(i.IsCompleteAccess());
                        foreach (var at in i.GetTransitions())
                        {
                            ni.GetPages().Add(at);
                        }
                        // The source slot's offset is removed and the destination's added, so a
                        // command at source offset 0x10 and destination offset 0x30 moves up by
                        // 0x20.
                        ni.SetLengthLimit(ni.GetLengthLimit() - odEntry1.GetIndexOffset());
                        ni.SetLengthLimit(ni.GetLengthLimit() + odEntry2.GetIndexOffset());
                        dst.Owner.Slave.GetSlaveContext().GetDevice().GetMailbox().GetCoe().GetInitCmds().Add(ni);
                    }
                }
            }
        }

        public bool IsModuleAllowed(EcEniSlaveMdp.Slot slot, EcEniSlaveMdp.ModuleEntry moduleEntry)
        {
            return slot.SourceSlot.IsModuleAllowed(moduleEntry.SourceModule.GetModule());
        }

        public void SetCustomModuleName(EcEniSlaveMdp.Slot slot, string name)
        {
            foreach (SlotConfig slotConfig in Slave.GetGroupLink())
            {
                // Only the first assigned slot config with this number is renamed; if the slot has
                // no module, nothing is renamed but the document is still rebuilt and notified.
                if (slotConfig.HasAssignedModule() && slotConfig.GetNumber() == slot.Nr)
                {
                    slotConfig.GetAssignedModule().SetName(name);
                    break;
                }
            }

            ApplyModule();
            Slave.GetEniDocument().FwiChangeNotification();
        }

        public void SetDownloadSlotConfiguration(bool value)
        {
            Slave.GetSlaveContext().GetDevice().GetMdpConfig().SetDownloadSlotConfiguration(value);
            Slave.GetEniDocument().FwiChangeNotification();
        }

        private void ApplyModule()
        {
            // The section is cleared first so the refill does not leave assignments that no longer
            // exist.
            Slave.GetSlaveContext().Configuration.GetSlotAssignments().Clear();
            Slave.GetGroupLink().FillSlotConfigurationSection(Slave.GetSlaveContext().Configuration.GetSlotAssignments());

            if (Slave.GetSlaveContext() != null && Slave.GetSlaveContext().GetCoeSettings().GetDefaultInitCommands() != null)
            {
                // Default start-up commands are refreshed between the two fills, after the slot
                // section is rebuilt and before the object dictionary section is filled.
                Slave.GetSlaveContext().GetCoeSettings().GetDefaultInitCommands().Update();
            }

            Slave.GetGroupLink().FillObjectDictionarySection(Slave.GetSlaveContext().Configuration.GetSlotAssignments(), Slave.GetCopyState());
        }

        public static List<uint> CreatePdoIndexList(EcEniSlaveMdp.Slot slot,
            EcEniSlaveMdp.ModuleEntry module)
        {
            if (EcResources.Logger.InternalError.Assert(slot != null, AppStrings.ResourceStrings.PdoIndexListSlotNull())) { return null; }
            if (EcResources.Logger.InternalError.Assert(module != null && module.SourceModule != null, AppStrings.ResourceStrings.PdoIndexListModuleNull())) { return null; }

            var pdoIndexList = new List<uint>();
            // Rx PDOs are listed before Tx PDOs, and callers see the indices in that order.
            var rxpdos_txpdos = new List<List<ProcessVariable>> { module.SourceModule.GetModule().GetRxPdos(), module.SourceModule.GetModule().GetTxPdos() };
            foreach (var pdos in rxpdos_txpdos)
            {
                foreach (var pdo in pdos)
                {
                    var pdoIndex = ComputeRelocatedPdoIndex(slot, pdo);
                    // A result of 0 is taken as "no index" and dropped, so a PDO whose relocated
                    // index is 0 never appears in the list.
                    if (pdoIndex > 0)
                    {
                        pdoIndexList.Add(pdoIndex);
                    }
                }
            }

            return pdoIndexList;
        }

        public static uint RelocatePdoEntryIndex(EcEniSlaveMdp.Slot slot,
            EcEniSlaveMdp.ModuleEntry module, uint pdoIndex, uint pdoEntryIndex)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, AppStrings.ResourceStrings.RelocatePdoEntrySlotNull())) { return 0; }
            if (EcResources.Logger.InternalError.AssertArgument(module != null && module.SourceModule != null, AppStrings.ResourceStrings.RelocatePdoEntryModuleNull())) { return 0; }

            var pdos = new List<ProcessVariable>();
            pdos.AddRange(module.SourceModule.GetModule().GetRxPdos());
            pdos.AddRange(module.SourceModule.GetModule().GetTxPdos());
            var pdo = pdos.FirstOrDefault(p => p.Sequence == pdoIndex);
            if (pdo == null) { return 0; }

            var pdoEntry = pdo.Items.FirstOrDefault(pe => pe.GetIndex() == pdoEntryIndex);
            if (pdoEntry == null) { return 0; }

            return ComputeRelocatedPdoEntryIndex(slot, module, pdoEntry);
        }

        internal static uint ComputeRelocatedPdoEntryIndex(Slot slot,
            ModuleEntry module, VariableElement pdoEntry)
        {
            // Slot numbers count from 1, so slot 1 gets no module shift; a slot number of 0 would
            // wrap this uint around instead of going negative.
            var nrOfSlots = slot.SourceSlot.GetNumber() - 1;
            var nrOfModulesWithDiff = slot.SourceSlot.GetSlotDefinition().GetModulesWithDiffCount();

            // Module increment wins when both flags are set; an entry with neither flag keeps its
            // index unchanged.
            if (pdoEntry.DependOnSlot)
            {
                // Worked example: entry index 0x6000 in slot 3 with a module index increment of
                // 0x10 gives 0x6000 + 2 * 0x10 = 0x6020.
                return pdoEntry.GetIndex() + ((uint)nrOfSlots * slot.SourceSlot.GetSlotDefinition().GetModuleIndexIncrement());
            }
            if (pdoEntry.DependOnSlotGroup)
            {
                // The diagnostic shift scales with the slot definition's modules-with-diff count,
                // not with the slot position, so every slot of one definition gets the same
                // diagnostic shift.
                return pdoEntry.GetIndex() + (nrOfModulesWithDiff * slot.SourceSlot.GetSlotDefinition().GetDiagIndexIncrement());
            }

            return pdoEntry.GetIndex();
        }

        public static uint RelocatePdoIndex(EcEniSlaveMdp.Slot slot, EcEniSlaveMdp.ModuleEntry module, uint pdoIndex)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, AppStrings.ResourceStrings.RelocatePdoSlotNull())) { return 0; }
            if (EcResources.Logger.InternalError.AssertArgument(module != null && module.SourceModule != null, AppStrings.ResourceStrings.RelocatePdoModuleNull())) { return 0; }

            var pdos = new List<ProcessVariable>();
            pdos.AddRange(module.SourceModule.GetModule().GetRxPdos());
            pdos.AddRange(module.SourceModule.GetModule().GetTxPdos());
            var pdo = pdos.FirstOrDefault(p => p.Sequence == pdoIndex);
            if (pdo == null) { return 0; }

            return ComputeRelocatedPdoIndex(slot, pdo);
        }

        internal static uint ComputeRelocatedPdoIndex(Slot slot, ProcessVariable pdo)
        {
            // Same 1-based rule as for PDO entries: slot 1 keeps the declared index.
            var nrOfSlots = slot.SourceSlot.GetNumber() - 1;
            var nrOfModulesWithDiff = slot.SourceSlot.GetSlotDefinition().GetModulesWithDiffCount();

            if (pdo.IsNegated)
            {
                // PDOs use the PDO increments of the slot definition, while entries and start-up
                // commands use the index increments, so the two must not be swapped.
                return pdo.Sequence + ((uint)nrOfSlots * slot.SourceSlot.GetSlotDefinition().GetModulePdoIncrement());
            }
            if (pdo.IsExact)
            {
                return pdo.Sequence + (nrOfModulesWithDiff * slot.SourceSlot.GetSlotDefinition().GetDiagPdoIncrement());
            }

            return pdo.Sequence;
        }

        public static uint RelocateInitCmdIndex(EcEniSlaveMdp.Slot slot,
            EcEniSlaveMdp.ModuleEntry module, uint initCmdIndex)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, AppStrings.ResourceStrings.RelocateInitCmdSlotNull())) { return 0; }
            if (EcResources.Logger.InternalError.AssertArgument(module != null && module.SourceModule != null, AppStrings.ResourceStrings.RelocateInitCmdModuleNull())) { return 0; }

            var initCmd = module.SourceModule.GetModule().GetInitCmds().FirstOrDefault(i => i.GetIndex() == initCmdIndex);
            if (initCmd == null) { return 0; }

            return ComputeRelocatedInitCmdIndex(slot, initCmd);
        }

        internal static uint ComputeRelocatedInitCmdIndex(Slot slot, CoeCommand i)
        {
            // Start-up commands are shifted by the same rule and the same index increments as PDO
            // entries.
            var nrOfSlots = slot.SourceSlot.GetNumber() - 1;
            var nrOfModulesWithDiff = slot.SourceSlot.GetSlotDefinition().GetModulesWithDiffCount();

            if (i.GetIsVisible())
            {
                return i.GetLengthLimit() + ((uint)nrOfSlots * slot.SourceSlot.GetSlotDefinition().GetModuleIndexIncrement());
            }
            if (i.GetIsExpanded())
            {
                return i.GetLengthLimit() + (nrOfModulesWithDiff * slot.SourceSlot.GetSlotDefinition().GetDiagIndexIncrement());
            }

            return i.GetLengthLimit();
        }

        public uint? GetSlotNumberForPdoIndex(uint pdoIndex, bool isInput, bool skipDependOn = false)
        {
            foreach (var slotModule in SlotModulePairs)
            {
                var pdos = isInput ? slotModule.SourceEntry.GetModuleData().GetInputPdos() : slotModule.SourceEntry.GetModuleData().GetOutputPdos();
                foreach (var pdo in pdos)
                {
                    if (pdo == null || pdoIndex != pdo.GetIndex()) { continue; }

                    var dependsOn = (pdo.IsModuleIncrement() || pdo.IsDiagIncrement());
                    // Without skipDependOn, a PDO that matches the index but does not shift with
                    // module or diagnosis is ignored and the search goes on.
                    if (skipDependOn || dependsOn)
                    {
                        return slotModule.SourceEntry.GetSlotNr();
                    }
                }
            }
            return null;
        }

        public uint? GetModuleIdentForPdoIndex(uint pdoIndex, bool isInput, bool skipDependOn = false)
        {
            var slotNr = GetSlotNumberForPdoIndex(pdoIndex, isInput, skipDependOn);
            if (!slotNr.HasValue) { return null; }

            return GetModuleIdentOfSlotNumber(slotNr.Value);
        }

        public uint? GetSlotNumberForCoeIndex(uint coeObjectIndex, bool skipDependOn = false)
        {
            foreach (var slotModule in SlotModulePairs)
            {
                var coeInfo = slotModule.SourceEntry.GetModuleData().GetCoeInfo();
                if (coeInfo != null && coeInfo.GetObjectDictionary() != null &&
                    coeInfo.GetObjectDictionary().GetObjects() != null &&
                    coeInfo.GetObjectDictionary().GetObjects().ContainsKey(coeObjectIndex))
                {
                    var coeAttribute = coeInfo.GetObjectDictionary().GetObjects()[coeObjectIndex];
                    // Without skipDependOn, only module- or diagnosis-dependent objects count as
                    // belonging to a slot.
                    if (skipDependOn || coeAttribute.IsModApp() || coeAttribute.IsEcatApp())
                    {
                        return slotModule.SourceEntry.GetSlotNr();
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

        public uint? GetModuleIdentOfSlotNumber(uint slotNr)
        {
            var slotModule = SlotModulePairs.FirstOrDefault(sm => sm.Slot.Nr == slotNr);
            if (slotModule == null) { return null; }

            return slotModule.SourceEntry.GetModule().GetModuleIdent();
        }

        public uint? GetPdoIndexIncrement(uint pdoIndex, ushort slotNb, bool isInput)
        {
            var config = Slave.GetSlaveContext();

            var pdo = (isInput ? config.GetSlaveConfig().GetModuleInputPdos() : config.GetSlaveConfig().GetModuleOutputPdos())
                .FirstOrDefault(p => p.GetIndex() == pdoIndex);
            if (pdo == null) { return null; }

            // Only PDOs flagged to shift per module or per diagnosis have an increment; others
            // return null.
            if ((pdo.IsModuleIncrement() || pdo.IsDiagIncrement()) && config.GetDevice() != null && config.GetDevice().GetMdpConfig() != null)
            {
                var increment = config.GetDevice().GetMdpConfig().GetPdoIncrement();
                var moduleModulo = (uint)1;
                foreach (MdpModuleConfig mc in config.GetDevice().GetMdpConfig())
                {
                    // moduleModulo is the first slot number covered by the current module config;
                    // the config whose range of GetSlotCount slots contains slotNb supplies the
                    // increment. Example: counts 4 and 8 cover slots 1-4 and 5-12, so slotNb 6
                    // matches the second.
                    if (moduleModulo + mc.GetSlotCount() > slotNb)
                    {
                        if (pdo.IsModuleIncrement())
                        {
                            increment = mc.GetModuleIncrement();
                        }
                        else if (pdo.IsDiagIncrement())
                        {
                            increment = mc.GetDiagIncrement();
                        }
                        break;
                    }
                    moduleModulo += mc.GetSlotCount();
                }
                // If slotNb lies beyond every config's range, the device-wide PDO increment read
                // above is returned unchanged.
                return increment;
            }

            return null;
        }

        public uint? GetCoeIndexIncrement(uint coeIndex, ushort slotNb)
        {
            var config = Slave.GetSlaveContext();
            if (config == null || config.GetSlaveConfig() == null || config.GetSlaveConfig().GetCoeMandatory() == null
                || config.GetDevice() == null || config.GetDevice().GetMdpConfig() == null)
            {
                return null;
            }

            var mlc = config.GetSlaveConfig().GetCoeMandatory().GetDictionary();
            if (mlc == null) { return null; }
            if (!mlc.GetObjects().ContainsKey(coeIndex)) { return null; }

            var coe = mlc.GetObjects()[coeIndex];
            var isModCoe = coe.IsModApp();
            var isEcatCoe = coe.IsEcatApp();

            // Objects that are neither module- nor diagnosis-dependent have no increment.
            if (!isModCoe && !isEcatCoe) { return null; }

            // Default when slotNb falls outside every module config range.
            uint increment = isModCoe ? config.GetDevice().GetMdpConfig().GetCoeModuleIncrement() : config.GetDevice().GetMdpConfig().GetCoeDiagIncrement();

            var AssignmentObjects = new List<ProcessVariable>();
            foreach (SlotAssignment assignment in Slave.GetSlaveContext().Configuration.GetSlotAssignments())
            {
                AssignmentObjects.AddRange(assignment.GetModuleData().GetInputPdos());
                AssignmentObjects.AddRange(assignment.GetModuleData().GetOutputPdos());
            }
            // A CoE index that also appears as a PDO of any assigned module uses the regular
            // increment; otherwise the "remain" increment of the matching config applies.
            bool isRelevantInMlca = AssignmentObjects.Any(o => o.Sequence == coeIndex);

            uint moduleModulo = 1;
            foreach (MdpModuleConfig mc in config.GetDevice().GetMdpConfig())
            {
                if (moduleModulo + mc.GetSlotCount() > slotNb)
                {
                    if (isModCoe)
                    {
                        increment = isRelevantInMlca ? mc.GetModuleIncrement() : mc.GetModuleRemainIncrement();
                    }
                    else
                    {
                        increment = isRelevantInMlca ? mc.GetDiagIncrement() : mc.GetDiagRemainIncrement();
                    }
                    break;
                }
                moduleModulo += mc.GetSlotCount();
            }

            return increment;
        }

        public List<EcEniSlaveCoe.InitCmd> GetModuleDefaultInitCommands()
        {
            var context = Slave.GetSlaveContext();
            var initCommands = new List<EcEniSlaveCoe.InitCmd>();
            foreach (CoeCommand i in context.GetCoeSettings().GetDefaultInitCommands().GetInitCmdList())
            {
                initCommands.Add(CreateInitCmd(i));
            }
            return initCommands;
        }

        public List<EcEniSlaveCoe.InitCmd> GetInitCommandsOfSlotModule(EcEniSlaveMdp.SlotModule slotModule)
        {
            var initCommands = new List<EcEniSlaveCoe.InitCmd>();

            if (slotModule.SourceEntry != null)
            {
                var caseObjectList = slotModule.SourceEntry.GetModuleData().GetInitCmds();
                if (caseObjectList != null)
                {
                    initCommands.AddRange(caseObjectList
                        .Select(co => CreateInitCmd(co)));
                }
            }

            return initCommands;
        }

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

        public class ItemListSlotModule : EcListHelper.IItemList
        {
            private readonly ReadOnlyCollection<SlotModule> slotModuleList;

            public ItemListSlotModule(ReadOnlyCollection<SlotModule> list)
            {
                if (EcResources.Logger.InternalError.AssertListArgument(list, AppStrings.ResourceStrings.SlotModuleListInvalid()))
                {
                    throw new ArgumentNullException(AppStrings.ResourceStrings.SlotModuleListParameter());
                }
                slotModuleList = list;
            }

            public EcListHelper.IItem Get(int idx)
            {
                return slotModuleList[idx];
            }

            public int Size()
            {
                return slotModuleList.Count;
            }
        }

        public class Slot
        {
            internal EcEniSlaveMdp Owner { get; set; }
            internal SlotConfig SourceSlot { get; set; }

            public uint Nr { get; set; }
            public string Name { get; set; }
            public byte[] ImageData { get; set; }

            public bool IsModuleAssigned
            {
                // Each call searches SlotModulePairs, so the result is only as current as the last
                // Read.
                get { return ModuleEntry != null; }
            }

            public EcEniSlaveMdp.ModuleEntry ModuleEntry
            {
                get
                {
                    if (Owner == null) { return null; }
                    return Owner.GetAssignedModuleOfSlot(this);
                }
            }
        }

        public class Module
        {
            internal EcEniSlaveMdp Owner { get; set; }

            public string Name { get; set; }
            public byte[] ImageData { get; set; }

            public ReadOnlyCollection<ModuleEntry> ModuleEntries { get; set; }

            public Module()
            {
                ModuleEntries = new List<ModuleEntry>().AsReadOnly();
            }
        }

        public class ModuleEntry
        {
            internal EcEniSlaveMdp.Module Owner { get; set; }
            internal ModuleClassConfig SourceModule { get; set; }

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

        public class SlotModule : EcListHelper.IItem
        {
            internal SlotAssignment SourceEntry { get; set; }

            public string Name { get; set; }
            public EcEniSlaveMdp.Slot Slot { get; set; }
            public EcEniSlaveMdp.ModuleEntry ModuleEntry { get; set; }

            public List<uint> RelatedOdEntries { get; set; }

            public string ToListItem()
            {
                // The slot number is left-aligned in five columns; a missing module shows as ident
                // 0.
                return string.Format("{0,-5}{1}", Slot.Nr, (uint)(ModuleEntry != null ? ModuleEntry.ModuleIdent : 0));
            }

            public int ToHashItem()
            {
                // The hash includes the custom name, so renaming a module changes the item's hash
                // even when slot and module stay the same.
                return $"{"" + (string.IsNullOrEmpty(Name) ? "" : Name)}{Slot.Nr}{(uint)(ModuleEntry != null ? ModuleEntry.ModuleIdent : 0)}".GetHashCode();
            }
        }
    }
}
