/*
 * Keeps a configuration-side copy of a slave's MDP slots, modules and module entries, plus the
 * list of slot-to-module assignments, all mirrored from the slave's ENI data. Create copies
 * modules, entries and slots once. Read then rebuilds the assignment pairs and settings from the
 * ENI data and syncs the lists through EcListHelper.Update. ApplySlot, ClearSlot, MoveModule,
 * CopyModule and UpdateSettings change the ENI data directly, raise a device notification and then
 * call UpdateSlaveDependencies. WriteSlotModulePairs pushes the local pair list back into the ENI
 * data through SlotModuleListModifier. A Slot does not store its module: it looks it up through
 * its owner's SlotModulePairs, so that list decides what counts as assigned on this side.
 */
namespace SeldaLor.UpgradeV30.SeldaLor
{
    using global::EcEniEngine;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class EcSlaveCfgMdp
    {
        /// <summary>
        /// The slave whose ENI MDP data is both the source for Create and Read and the target of
        /// every change method.
        /// </summary>
        private readonly EcSlave _slave;
        /// <summary>
        /// Null when the slave had no ENI slave at construction. Read and WriteSlotModulePairs hand
        /// it to EcListHelper.Update, which calls its methods to add, edit and remove pairs on
        /// either side.
        /// </summary>
        private readonly SlotModuleListModifier _listModifier;
        /// <summary>
        /// Set whole by Create in the order of the ENI slots. GetLastUsedSlotIdx reports positions
        /// in this order, not slot numbers.
        /// </summary>
        private ReadOnlyCollection<Slot> _slots;
        private ReadOnlyCollection<Module> _modules;
        /// <summary>
        /// The local assignment list that Slot.ModuleEntry and IsModuleAssigned read. ApplySlot,
        /// ClearSlot, MoveModule and CopyModule do not touch it themselves; only Read,
        /// ClearAllSlots, SetCustomModuleName and WriteSlotModulePairs change it.
        /// </summary>
        private List<SlotModule> _slotModulePairs;
        private MdpSettings _settings;

        public EcSlave Slave => _slave;

        public ReadOnlyCollection<Slot> Slots
        {
            get { return _slots; }
            set { _slots = value; }
        }

        public ReadOnlyCollection<Module> Modules
        {
            get { return _modules; }
            set { _modules = value; }
        }

        public List<SlotModule> SlotModulePairs
        {
            get { return _slotModulePairs; }
            set { _slotModulePairs = value; }
        }

        public MdpSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        /// <summary>
        /// Private so that instances come only from Create. It starts with empty collections so
        /// callers see empty lists rather than null even when the slave has no MDP data.
        /// </summary>
        private EcSlaveCfgMdp(EcSlave slave)
        {
            _slave = slave;
            // The list modifier is bound to this slave's ENI slave here, when there is one, and is
            // used for every sync in either direction.
            _listModifier = _slave.GetEniSlave() != null ? new SlotModuleListModifier(slave, _slave.GetEniSlave()) : null;
            // Empty read-only lists make FindSlot and FindModuleEntry return null instead of
            // throwing before Create fills them.
            Slots = new List<Slot>().AsReadOnly();
            Modules = new List<Module>().AsReadOnly();
            SlotModulePairs = new List<SlotModule>();
            Settings = new MdpSettings();
        }

        /// <summary>
        /// Returns null when the null-argument assertion reports a failure. Otherwise it returns a
        /// config that, when the ENI slave supports MDP, holds copies of all modules with their
        /// entries and all slots. Assignment pairs are not filled here; Read builds them.
        /// </summary>
        public static EcSlaveCfgMdp Create(EcSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "Parameter \"slave\" must not be null"))
            {
                return null;
            }

            EcSlaveCfgMdp mdpCfg = new EcSlaveCfgMdp(slave);

            // Without an ENI slave or the MDP feature, the config keeps its empty Slots and
            // Modules, so every lookup on it finds nothing.
            if (slave.GetEniSlave() == null || !slave.GetEniSlave().IsSupported(EcEniSlave.EFeature.EMdp))
            {
                return mdpCfg;
            }

            List<Module> modules = new List<Module>();
            foreach (EcEniSlaveMdp.Module module in slave.GetEniSlave().MdpData.Modules)
            {
                var cfgModule = new Module
                {
                    ImageData = module.ImageData,
                    Name = module.Name
                };
                // The back link to the config is set before the entries are built, so each entry's
                // parent module already has its owner.
                cfgModule.SetOwner(mdpCfg);
                List<ModuleEntry> moduleEntries = new List<ModuleEntry>();
                foreach (EcEniSlaveMdp.ModuleEntry moduleEntry in module.ModuleEntries)
                {
                    var cfgModuleEntry = new ModuleEntry
                    {
                        ImageData = moduleEntry.ImageData,
                        Name = moduleEntry.Name,
                        ModuleIdent = moduleEntry.ModuleIdent,
                        ModuleName = moduleEntry.ModuleName,
                        ModuleType = moduleEntry.ModuleType,
                        ModuleClass = moduleEntry.ModuleClass,
                        Description = moduleEntry.Description
                    };
                    // Each copied entry keeps both its parent module and the ENI entry it came
                    // from. IsModuleAllowed and CreatePdoIndexList pass that ENI entry on.
                    cfgModuleEntry.SetModule(cfgModule);
                    cfgModuleEntry.SetMdpModuleEntry(moduleEntry);
                    moduleEntries.Add(cfgModuleEntry);
                }
                // The entry list is exposed read-only, so callers cannot add entries to a module
                // after Create.
                cfgModule.ModuleEntries = moduleEntries.AsReadOnly();
                modules.Add(cfgModule);
            }
            mdpCfg.Modules = modules.AsReadOnly();

            List<Slot> slots = new List<Slot>();
            foreach (EcEniSlaveMdp.Slot slot in slave.GetEniSlave().MdpData.Slots)
            {
                var cfgSlot = new Slot
                {
                    ImageData = slot.ImageData,
                    Nr = slot.Nr,
                    Name = slot.Name
                };
                // The owner link is what Slot.ModuleEntry uses to find the slot's assignment. The
                // ENI slot is kept for IsModuleAllowed and PDO index lists.
                cfgSlot.SetOwner(mdpCfg);
                cfgSlot.SetMdpSlot(slot);
                slots.Add(cfgSlot);
            }
            mdpCfg.Slots = slots.AsReadOnly();

            return mdpCfg;
        }

        /// <summary>
        /// Rebuilds SlotModulePairs from the ENI pairs, matching each pair to a local slot by
        /// number and a local entry by ident. ENI pairs with no local match are dropped silently:
        /// for example, an ENI pair for slot 3 is skipped when Slots has no slot with Nr 3.
        /// </summary>
        public void Read()
        {
            List<SlotModule> slotModules = new List<SlotModule>();
            foreach (EcEniSlaveMdp.SlotModule pair in _slave.GetEniSlave().MdpData.SlotModulePairs)
            {
                // Lookup goes by number rather than by reference because local slots are separate
                // copies of the ENI slots.
                Slot slot = FindSlot(pair.Slot.Nr);
                if (slot == null)
                {
                    continue;
                }
                // When two entries share an ident, FirstOrDefault picks the first one in module
                // order, then entry order.
                ModuleEntry moduleEntry = FindModuleEntry(pair.ModuleEntry.ModuleIdent);
                if (moduleEntry == null)
                {
                    continue;
                }
                slotModules.Add(new SlotModule
                {
                    Slot = slot,
                    ModuleEntry = moduleEntry,
                    Name = pair.Name,
                    RelatedOdEntries = pair.RelatedOdEntries
                });
            }
            // This assigns a new list object. A SlotModuleList built earlier around the old list
            // no longer reflects SlotModulePairs.
            SlotModulePairs = slotModules;
            // Only the download-slot-configuration flag is taken over into the settings.
            Settings = Read(_slave.GetEniSlave());

            // The ENI list is passed first and the local list second, the reverse of the order
            // WriteSlotModulePairs uses. The modifier checks the runtime types of items to tell
            // the two sides apart.
            EcListHelper.Update(_listModifier,
                new EcEniSlaveMdp.ItemListSlotModule(_slave.GetEniSlave().MdpData.SlotModulePairs),
                new SlotModuleList(SlotModulePairs));
        }

        /// <summary>
        /// True when PropertiesEquals reports that the two settings objects differ in any compared
        /// property.
        /// </summary>
        public static bool SettingsChanged(MdpSettings settings1, MdpSettings settings2)
        {
            return !EcListHelper.PropertiesEquals(settings1, settings2, null);
        }

        /// <summary>
        /// Returns null when the assertion on eniSlave reports a failure; otherwise a new settings
        /// object holding the ENI download-slot flag.
        /// </summary>
        internal static MdpSettings Read(EcEniSlave eniSlave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(eniSlave != null, "Parameter \"eniSlave\" must not be null"))
            {
                return null;
            }
            return new MdpSettings
            {
                DownloadSlotCfg = eniSlave.MdpData.DownloadSlotConfiguration
            };
        }

        /// <summary>
        /// Flattens all entries of all modules in order and returns the first whose ModuleType is
        /// equal under ordinal, case-sensitive string comparison, or null when none matches.
        /// </summary>
        public ModuleEntry FindModuleEntry(string moduleType)
        {
            return Modules.SelectMany(module => module.ModuleEntries).FirstOrDefault(e => e.ModuleType.Equals(moduleType));
        }

        /// <summary>
        /// Same flattened search by ident; the first match wins and null means no entry has that
        /// ident.
        /// </summary>
        public ModuleEntry FindModuleEntry(uint moduleIdent)
        {
            return Modules.SelectMany(module => module.ModuleEntries).FirstOrDefault(e => e.ModuleIdent == moduleIdent);
        }

        /// <summary>
        /// Linear search by slot number; returns null when no slot matches.
        /// </summary>
        public Slot FindSlot(uint slotNr)
        {
            return Slots.FirstOrDefault(e => e.Nr == slotNr);
        }

        /// <summary>
        /// Matches pairs by reference to the Slot object. The first pair wins when several exist,
        /// and null means the slot is unassigned.
        /// </summary>
        public ModuleEntry GetAssignedModuleOfSlot(Slot slot)
        {
            return SlotModulePairs.Where(mapping => mapping.Slot == slot).Select(mapping => mapping.ModuleEntry).FirstOrDefault();
        }

        /// <summary>
        /// Returns an empty string when no pair exists for the slot, but returns the pair's Name as
        /// stored, which may itself be null.
        /// </summary>
        public string GetCustomModuleNameOfSlot(Slot slot)
        {
            foreach (SlotModule slotModule in SlotModulePairs)
            {
                if (slotModule.Slot == slot)
                {
                    return slotModule.Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the position in Slots of the last slot that has a module, or -1 when none does.
        /// Example: three slots with Nr 1, 2, 5 where the first and third are assigned gives 2, not
        /// 5. Each IsModuleAssigned call scans every pair, so the cost is slots times pairs.
        /// </summary>
        public int GetLastUsedSlotIdx()
        {
            int slotIdx = 0;
            int lastUsedSlotIdx = -1;
            foreach (Slot slot in Slots)
            {
                if (slot.IsModuleAssigned)
                {
                    lastUsedSlotIdx = slotIdx;
                }
                slotIdx++;
            }
            return lastUsedSlotIdx;
        }

        /// <summary>
        /// The null name means the ENI custom module name is left unchanged.
        /// </summary>
        public bool ApplySlot(Slot slot, ModuleEntry moduleEntry, bool skipUpdateDependencies = false)
        {
            return ApplySlot(slot, moduleEntry, (string)null, skipUpdateDependencies);
        }

        public bool ApplySlot(Slot slot, ModuleEntry moduleEntry, string name, bool skipUpdateDependencies = false)
        {
            return ApplySlot(slot, moduleEntry, name, null, skipUpdateDependencies);
        }

        /// <summary>
        /// Finds the ENI slot by number and the ENI entry by ident, and returns false if either is
        /// missing or the ENI apply fails. Any moves the ENI call records go into movedAssignments,
        /// which the caller can read afterwards. The result is the return value of
        /// UpdateSlaveDependencies.
        /// </summary>
        public bool ApplySlot(Slot slot, ModuleEntry moduleEntry, string name, Dictionary<uint, uint> movedAssignments, bool skipUpdateDependencies = false)
        {
            EcEniSlaveMdp.Slot slotToChange = _slave.GetEniSlave().MdpData.FindSlot(slot.Nr);
            EcEniSlaveMdp.ModuleEntry appliedModuleEntry = _slave.GetEniSlave().MdpData.FindModuleEntry(moduleEntry.ModuleIdent);

            if (slotToChange == null || appliedModuleEntry == null)
            {
                return false;
            }

            // A dictionary supplied by the caller is not cleared, so entries already in it also
            // count toward choosing the move notification below.
            if (movedAssignments == null)
            {
                movedAssignments = new Dictionary<uint, uint>();
            }

            if (!_slave.GetEniSlave().MdpData.ApplySlotAndMoveSubsequentAssignments(slotToChange, appliedModuleEntry, movedAssignments))
            {
                return false;
            }

            // The custom name is written only after a successful apply, so a failed apply never
            // renames a slot.
            if (name != null)
            {
                _slave.GetEniSlave().MdpData.SetCustomModuleName(slotToChange, name);
            }

            // A non-empty move dictionary selects EOnAssignAndMoveSlot; otherwise EOnAssignSlot is
            // sent. Both carry the slot and the slave.
            _slave.Device.GetEventNotifier().Notify(
                movedAssignments.Count > 0 ? NotificationCode.EOnAssignAndMoveSlot : NotificationCode.EOnAssignSlot,
                new object[] { slot, _slave });
            return _slave.UpdateSlaveDependencies(skipUpdateDependencies);
        }

        /// <summary>
        /// Resolves the ENI slot by number and returns false if it is missing or the ENI clear
        /// fails. moveSubsequentAssignments is passed on unchanged, and a fresh dictionary collects
        /// the moves. Dependencies are always updated after a successful clear, with no option to
        /// skip.
        /// </summary>
        public bool ClearSlot(Slot slot, bool moveSubsequentAssignments = false)
        {
            EcEniSlaveMdp.Slot slotToChange = _slave.GetEniSlave().MdpData.FindSlot(slot.Nr);
            if (slotToChange == null)
            {
                return false;
            }
            Dictionary<uint, uint> movedAssignments = new Dictionary<uint, uint>();
            if (!(_slave.GetEniSlave().MdpData.ClearSlot(slotToChange, movedAssignments, moveSubsequentAssignments)))
            {
                return false;
            }
            // With zero recorded moves the plain EOnClearSlot is sent; any move selects
            // EOnClearAndMoveSlot.
            _slave.Device.GetEventNotifier().Notify(
                movedAssignments.Count > 0 ? NotificationCode.EOnClearAndMoveSlot : NotificationCode.EOnClearSlot,
                new object[] { slot, _slave });
            return _slave.UpdateSlaveDependencies(false);
        }

        /// <summary>
        /// Clears SlotModulePairs in place, so any SlotModuleList wrapping the same list sees it
        /// empty as well. The empty list is then written through WriteSlotModulePairs, whose result
        /// this returns.
        /// </summary>
        public bool ClearAllSlots(bool skipUpdateDependencies = false)
        {
            SlotModulePairs.Clear();
            return WriteSlotModulePairs(SlotModulePairs, skipUpdateDependencies);
        }

        /// <summary>
        /// The source slot is resolved through its own owner's slave, so src may belong to another
        /// config, while dst is always resolved in this slave. Returns true after a successful ENI
        /// move even if UpdateSlaveDependencies fails.
        /// </summary>
        public bool MoveModule(Slot src, Slot dst)
        {
            // src.Owner() must be set; Create sets it for every slot it builds.
            EcEniSlaveMdp.Slot eniSrc = src.Owner().Slave.GetEniSlave().MdpData.FindSlot(src.Nr);
            EcEniSlaveMdp.Slot eniDst = _slave.GetEniSlave().MdpData.FindSlot(dst.Nr);

            if (eniSrc == null || eniDst == null)
            {
                return false;
            }

            if (!_slave.GetEniSlave().MdpData.MoveModule(eniSrc, eniDst))
            {
                return false;
            }

            // Unlike assign and clear, this notification passes a list of the two slots rather
            // than an object array.
            _slave.Device.GetEventNotifier().Notify(NotificationCode.EOnMoveModule, new List<Slot> { src, dst });
            _slave.UpdateSlaveDependencies(false);
            return true;
        }

        /// <summary>
        /// Resolves source and destination the same way as MoveModule, and also ignores the result
        /// of UpdateSlaveDependencies.
        /// </summary>
        public bool CopyModule(Slot src, Slot dst)
        {
            EcEniSlaveMdp.Slot eniSrc = src.Owner().Slave.GetEniSlave().MdpData.FindSlot(src.Nr);
            EcEniSlaveMdp.Slot eniDst = _slave.GetEniSlave().MdpData.FindSlot(dst.Nr);

            if (eniSrc == null || eniDst == null)
            {
                return false;
            }

            if (!_slave.GetEniSlave().MdpData.CopyModule(eniSrc, eniDst))
            {
                return false;
            }

            _slave.Device.GetEventNotifier().Notify(NotificationCode.EOnCopyModule, new List<Slot> { src, dst });
            _slave.UpdateSlaveDependencies(false);
            return true;
        }

        /// <summary>
        /// Uses the ENI objects stored on the slot and entry by Create, so the check is made
        /// against ENI data rather than local state.
        /// </summary>
        public bool IsModuleAllowed(Slot slot, ModuleEntry moduleEntry)
        {
            return _slave.GetEniSlave().MdpData.IsModuleAllowed(slot.GetMdpSlot(), moduleEntry.GetMdpModuleEntry());
        }

        /// <summary>
        /// Renames only the first pair found for the slot and does nothing when the slot is
        /// unassigned. The whole list is then written back, and the write's success flag is
        /// discarded.
        /// </summary>
        public void SetCustomModuleName(Slot slot, string name, bool skipUpdateDependencies = false)
        {
            SlotModule pair = SlotModulePairs.FirstOrDefault(p => p.Slot == slot);
            if (pair == null)
            {
                return;
            }
            pair.Name = name;
            WriteSlotModulePairs(SlotModulePairs, skipUpdateDependencies);
        }

        /// <summary>
        /// Writes Settings.DownloadSlotCfg into the ENI data and signals an init command table
        /// change with no arguments. It returns true whatever the dependency update reports.
        /// </summary>
        public bool UpdateSettings()
        {
            _slave.GetEniSlave().MdpData.SetDownloadSlotConfiguration(Settings.DownloadSlotCfg);
            _slave.Device.GetEventNotifier().Notify(NotificationCode.EOnInitCmdTabChanged, null);
            _slave.UpdateSlaveDependencies(false);
            return true;
        }

        /// <summary>
        /// Returns an empty list for an unassigned slot, and null when the assertion on _slave
        /// reports a failure.
        /// </summary>
        public List<EcSlaveCfgVariables.Variable> GetProcessVariables(Slot slot)
        {
            if (EcResources.Logger.InternalError.AssertArgument(_slave != null, "Member \"_slave\" must not be null"))
            {
                return null;
            }
            if (slot.ModuleEntry == null)
            {
                return new List<EcSlaveCfgVariables.Variable>();
            }
            return GetProcessVariables(_slave, slot, slot.ModuleEntry);
        }

        /// <summary>
        /// Returns the slave's variables whose PdoIndex occurs in the PDO index list for this slot
        /// and entry, in the slave's variable order. If the index list held the same value twice, a
        /// matching variable would be added twice. Returns null when an argument assertion reports
        /// a failure.
        /// </summary>
        private static List<EcSlaveCfgVariables.Variable> GetProcessVariables(EcSlave slave, Slot slot, ModuleEntry moduleEntry)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "Parameter \"slave\" must not be null"))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, "Parameter \"slot\" must not be null"))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.AssertArgument(moduleEntry != null, "Parameter \"moduleEntry\" must not be null"))
            {
                return null;
            }

            List<EcSlaveCfgVariables.Variable> processVariables = new List<EcSlaveCfgVariables.Variable>();
            List<uint> pdoIndexList = EcEniSlaveMdp.CreatePdoIndexList(slot.GetMdpSlot(), moduleEntry.GetMdpModuleEntry());
            // Example: for an index list [0x1600, 0x1A00], a variable with PdoIndex 0x1A00 is kept
            // once and one with 0x1601 is skipped.
            foreach (EcSlaveCfgVariables.Variable processVariable in slave.VariablesData.Variables)
            {
                foreach (uint pdoIndex in pdoIndexList)
                {
                    if (processVariable.PdoIndex != pdoIndex)
                    {
                        continue;
                    }

                    processVariables.Add(processVariable);
                }
            }
            return processVariables;
        }

        /// <summary>
        /// Returns null when the slave has no name or when no process variables belong to the slot
        /// and entry.
        /// </summary>
        private string CreateDefaultSlotName(Slot slot, ModuleEntry moduleEntry)
        {
            if (string.IsNullOrEmpty(_slave.Name))
            {
                return null;
            }

            List<EcSlaveCfgVariables.Variable> variables = GetProcessVariables(_slave, slot, moduleEntry);
            if (variables == null || variables.Count == 0)
            {
                return null;
            }

            // The first variable of this slave whose name splits on dots into exactly four parts
            // gives the second part. Example: "A.B.C.D" returns "B", while "A.B.C" is passed over.
            foreach (EcSlaveCfgVariables.Variable variable in variables)
            {
                if (variable.Name != null && variable.Slave == _slave)
                {
                    string[] splittedName = variable.Name.Split('.');
                    if (splittedName.Length == 4)
                    {
                        return splittedName[1];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Keys are slot numbers and values are module idents. All slots are cleared first with the
        /// dependency update skipped. Then each non-zero assignment is applied through ApplySlot,
        /// which updates dependencies on every call. Pairs are handled in dictionary enumeration
        /// order.
        /// </summary>
        public void AssignModuleEntries(Dictionary<uint, uint> moduleAssignments)
        {
            ClearAllSlots(true);

            foreach (var moduleAssignment in moduleAssignments)
            {
                // Assignment value 0 is allowed.
                // It means no module was assigned.
                if (moduleAssignment.Value != 0)
                {
                    Slot slot = FindSlot(moduleAssignment.Key);
                    ModuleEntry moduleEntry = FindModuleEntry(moduleAssignment.Value);
                    if (slot != null && moduleEntry != null)
                    {
                        // A generated name from process variables is preferred; the formatted
                        // fallback is used when none is found.
                        string name = CreateDefaultSlotName(slot, moduleEntry);
                        if (name == null)
                        {
                            // Example: slot Nr 2 with ModuleType "X" gives "... 2.X".
                            name = string.Format("... {0}.{1}", slot.Nr, moduleEntry.ModuleType);
                        }
                        ApplySlot(slot, moduleEntry, name);
                    }
                    else
                    {
                        // An unknown slot or ident raises a project error with the slave address
                        // and the module ident, and processing continues with the remaining
                        // assignments.
                        _slave.Device.GetProjectFile().RaiseCoreCode(SeldaLorCode.EErrNoEsiModuleFoundInCache, new object[]
                        {
                            _slave.Address,
                            moduleAssignment.Value
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Public static wrapper that builds the index list from the slot's and entry's stored ENI
        /// objects. It returns null when either argument assertion reports a failure.
        /// </summary>
        public static List<uint> CreatePdoIndexList(Slot slot, ModuleEntry module)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, "Parameter \"slot\" must not be null"))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.AssertArgument(module != null, "Parameter \"module\" must not be null"))
            {
                return null;
            }

            return EcEniSlaveMdp.CreatePdoIndexList(slot.GetMdpSlot(), module.GetMdpModuleEntry());
        }

        /// <summary>
        /// Stores the given list by reference as SlotModulePairs, then syncs it into the ENI pairs
        /// with the local list passed first. Returns false if the sync fails, and dependencies are
        /// then left untouched. Dependencies are updated only when the sync reports a change, and
        /// that update's result is not returned.
        /// </summary>
        public bool WriteSlotModulePairs(List<SlotModule> slotModulePairs, bool skipUpdateDependencies = false)
        {
            SlotModulePairs = slotModulePairs;

            bool changed;
            if (!EcListHelper.Update(_listModifier,
                new SlotModuleList(SlotModulePairs),
                new EcEniSlaveMdp.ItemListSlotModule(_slave.GetEniSlave().MdpData.SlotModulePairs), out changed))
            {
                return false;
            }

            if (changed)
            {
                _slave.UpdateSlaveDependencies(skipUpdateDependencies);
            }

            return true;
        }

        /// <summary>
        /// Adapts a local pair list to EcListHelper without copying it, so ClearItems, AddItem,
        /// AddItems and RemoveItem change the caller's list, normally SlotModulePairs itself.
        /// </summary>
        internal class SlotModuleList : EcListHelper.IItemList
        {
            private readonly List<SlotModule> _slotModulePairs;

            public SlotModuleList(List<SlotModule> slotModulePairs)
            {
                // Throws ArgumentNullException when the list-argument assertion reports a problem,
                // so a SlotModuleList is never built around a list it rejects.
                if (EcResources.Logger.InternalError.AssertListArgument(slotModulePairs, "Parameter \"slotModulePairs\" must not contain null items"))
                {
                    throw new ArgumentNullException("Parameter \"slotModulePairs\" must not contain null items");
                }

                _slotModulePairs = slotModulePairs;
            }

            public EcListHelper.IItem Get(int idx)
            {
                // An out-of-range index throws ArgumentOutOfRangeException from the List indexer.
                return _slotModulePairs[idx];
            }

            public int Size()
            {
                return _slotModulePairs.Count;
            }

            public void ClearItems()
            {
                _slotModulePairs.Clear();
            }

            public void AddItem(SlotModule item)
            {
                _slotModulePairs.Add(item);
            }

            public void AddItems(IEnumerable<SlotModule> items)
            {
                _slotModulePairs.AddRange(items);
            }

            public void RemoveItem(SlotModule item)
            {
                // SlotModule does not override Equals, so Remove takes out the first element that
                // is the same object.
                _slotModulePairs.Remove(item);
            }
        }

        /// <summary>
        /// One modifier serves both sync directions: each method checks the runtime types of the
        /// list and item to decide whether to change ENI data or the local list.
        /// </summary>
        internal class SlotModuleListModifier : EcListHelper.IItemListModifier
        {
            private readonly EcSlave _slave;
            private readonly EcEniSlave _eniSlave;

            public SlotModuleListModifier(EcSlave slave, EcEniSlave eniSlave)
            {
                if (EcResources.Logger.InternalError.AssertArgument(slave != null, "Parameter \"slave\" must not be null"))
                {
                    throw new ArgumentNullException("Parameter \"slave\" must not be null");
                }
                if (EcResources.Logger.InternalError.AssertArgument(eniSlave != null, "Parameter \"eniSlave\" must not be null"))
                {
                    throw new ArgumentNullException("Parameter \"eniSlave\" must not be null");
                }

                _slave = slave;
                _eniSlave = eniSlave;
            }

            /// <summary>
            /// A local SlotModule item is applied to the ENI data whatever list it came with. An
            /// ENI pair added to a SlotModuleList becomes a new local pair. Any other combination
            /// returns false.
            /// </summary>
            public bool AddListItem(EcListHelper.IItemList items, EcListHelper.IItem item)
            {
                if (item is SlotModule)
                {
                    SlotModule slotModulePair = item as SlotModule;

                    // Local and ENI objects are distinct, so the match goes by slot number and
                    // module ident.
                    EcEniSlaveMdp.Slot slot = _eniSlave.MdpData.FindSlot(slotModulePair.Slot.Nr);
                    EcEniSlaveMdp.ModuleEntry moduleEntry = _eniSlave.MdpData.FindModuleEntry(slotModulePair.ModuleEntry.ModuleIdent);

                    if (slot == null || moduleEntry == null)
                    {
                        return false;
                    }
                    return _eniSlave.MdpData.ApplySlot(slot, moduleEntry, slotModulePair.Name);
                }

                if (items is SlotModuleList && item is EcEniSlaveMdp.SlotModule)
                {
                    SlotModuleList listSlotModulePairs = items as SlotModuleList;
                    EcEniSlaveMdp.SlotModule eniSlotModulePair = item as EcEniSlaveMdp.SlotModule;

                    // Local objects are looked up through _slave.MdpData rather than through the
                    // ENI data, so the new pair refers to the slave's configuration objects.
                    Slot slot = _slave.MdpData.FindSlot(eniSlotModulePair.Slot.Nr);
                    if (slot == null)
                    {
                        return false;
                    }
                    ModuleEntry moduleEntry = _slave.MdpData.FindModuleEntry(eniSlotModulePair.ModuleEntry.ModuleIdent);
                    if (moduleEntry == null)
                    {
                        return false;
                    }

                    listSlotModulePairs.AddItem(new SlotModule
                        {
                            Slot = slot,
                            ModuleEntry = moduleEntry,
                            Name = eniSlotModulePair.Name,
                            RelatedOdEntries = eniSlotModulePair.RelatedOdEntries
                        });
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Local-to-ENI edits change only the ENI custom name; slot and module must still
            /// resolve, or the edit fails.
            /// </summary>
            public bool EditListItem(EcListHelper.IItem listItem, EcListHelper.IItem rootItem)
            {
                if (listItem is SlotModule && rootItem is EcEniSlaveMdp.SlotModule)
                {
                    SlotModule slotModulePair = listItem as SlotModule;
                    EcEniSlaveMdp.Slot slot = _eniSlave.MdpData.FindSlot(slotModulePair.Slot.Nr);
                    if (slot == null)
                    {
                        return false;
                    }
                    EcEniSlaveMdp.ModuleEntry moduleEntry = _eniSlave.MdpData.FindModuleEntry(slotModulePair.ModuleEntry.ModuleIdent);
                    if (moduleEntry == null)
                    {
                        return false;
                    }

                    _eniSlave.MdpData.SetCustomModuleName(slot, slotModulePair.Name);
                    return true;
                }

                // ENI-to-local edits overwrite slot, module and name of the existing local pair.
                // Unlike AddListItem, RelatedOdEntries is left as it was.
                if (listItem is EcEniSlaveMdp.SlotModule && rootItem is SlotModule)
                {
                    EcEniSlaveMdp.SlotModule eniSlotModulePair = listItem as EcEniSlaveMdp.SlotModule;
                    SlotModule slotModulePair = rootItem as SlotModule;

                    Slot slot = _slave.MdpData.FindSlot(eniSlotModulePair.Slot.Nr);
                    if (slot == null)
                    {
                        return false;
                    }
                    ModuleEntry moduleEntry = _slave.MdpData.FindModuleEntry(eniSlotModulePair.ModuleEntry.ModuleIdent);
                    if (moduleEntry == null)
                    {
                        return false;
                    }

                    slotModulePair.Slot = slot;
                    slotModulePair.ModuleEntry = moduleEntry;
                    slotModulePair.Name = eniSlotModulePair.Name;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// ENI pairs are removed by clearing their slot with no move dictionary and no moving
            /// of later assignments. Local pairs are removed from the wrapped list.
            /// </summary>
            public bool RemoveListItem(EcListHelper.IItemList items, EcListHelper.IItem item)
            {
                if (items is EcEniSlaveMdp.ItemListSlotModule && item is EcEniSlaveMdp.SlotModule)
                {
                    EcEniSlaveMdp.SlotModule eniSlotModulePair = item as EcEniSlaveMdp.SlotModule;
                    return _eniSlave.MdpData.ClearSlot(eniSlotModulePair.Slot, null, false);
                }

                if (items is SlotModuleList && item is SlotModule)
                {
                    SlotModuleList listSlotModulePairs = items as SlotModuleList;
                    SlotModule slotModulePair = item as SlotModule;

                    listSlotModulePairs.RemoveItem(slotModulePair);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Items count as equal when PropertiesEquals finds their compared properties equal.
            /// </summary>
            public bool EqualsListItem(EcListHelper.IItem item1, EcListHelper.IItem item2)
            {
                return EcListHelper.PropertiesEquals(item1, item2, null);
            }

            /// <summary>
            /// Bulk replacement is refused for the ENI list by returning false. For a local list,
            /// the contents are replaced by rootItems cast with as, so any root item that is not a
            /// SlotModule is added as null.
            /// </summary>
            public bool UpdateListItems(EcListHelper.IItem[] rootItems, EcListHelper.IItemList itemList)
            {
                if (itemList is EcEniSlaveMdp.ItemListSlotModule)
                {
                    return false;
                }

                if (itemList is SlotModuleList)
                {
                    SlotModuleList listSlotModulePairs = itemList as SlotModuleList;
                    listSlotModulePairs.ClearItems();
                    listSlotModulePairs.AddItems(rootItems.Select(item => item as SlotModule));
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Local copy of an ENI slot. The assigned module is not stored here but looked up through
        /// the owner on each access.
        /// </summary>
        public class Slot
        {
            private EcSlaveCfgMdp _mdpCfg;
            private EcEniSlaveMdp.Slot _slot;
            private uint _nr;
            private string _name;
            private byte[] _imageData;

            internal EcSlaveCfgMdp Owner()
            {
                return _mdpCfg;
            }

            internal void SetOwner(EcSlaveCfgMdp mdpCfg)
            {
                _mdpCfg = mdpCfg;
            }

            internal EcEniSlaveMdp.Slot GetMdpSlot()
            {
                return _slot;
            }

            internal void SetMdpSlot(EcEniSlaveMdp.Slot slot)
            {
                _slot = slot;
            }

            public uint Nr
            {
                get { return _nr; }
                set { _nr = value; }
            }

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public byte[] ImageData
            {
                get { return _imageData; }
                set { _imageData = value; }
            }

            /// <summary>
            /// Each read scans the owner's pairs through ModuleEntry.
            /// </summary>
            public bool IsModuleAssigned
            {
                get { return ModuleEntry != null; }
            }

            public ModuleEntry ModuleEntry
            {
                // Returns null when no owner is set, so a Slot built outside Create always reports
                // no module.
                get { return (Owner() != null) ? Owner().GetAssignedModuleOfSlot(this) : null; }
            }
        }

        /// <summary>
        /// Local copy of an ENI module that groups the entries Create built for it.
        /// </summary>
        public class Module
        {
            private EcSlaveCfgMdp _mdpCfg;
            private string _name;
            private byte[] _imageData;
            private ReadOnlyCollection<ModuleEntry> _moduleEntries;

            internal EcSlaveCfgMdp Owner()
            {
                return _mdpCfg;
            }

            internal void SetOwner(EcSlaveCfgMdp mdpCfg)
            {
                _mdpCfg = mdpCfg;
            }

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public byte[] ImageData
            {
                get { return _imageData; }
                set { _imageData = value; }
            }

            public ReadOnlyCollection<ModuleEntry> ModuleEntries
            {
                get { return _moduleEntries; }
                set { _moduleEntries = value; }
            }

            /// <summary>
            /// Starts with an empty read-only entry list, so ModuleEntries is never null for a new
            /// module.
            /// </summary>
            public Module()
            {
                ModuleEntries = new List<ModuleEntry>().AsReadOnly();
            }
        }

        /// <summary>
        /// Local copy of an ENI module entry with links to its parent Module and its source ENI
        /// entry. ModuleIdent is the key used to match it to ENI data.
        /// </summary>
        public class ModuleEntry
        {
            private EcEniSlaveMdp.ModuleEntry _moduleEntry;
            private Module _module;
            private string _name;
            private uint _moduleIdent;
            private string _moduleName;
            private string _moduleType;
            private string _moduleClass;
            private string _description;
            private byte[] _imageData;

            internal EcEniSlaveMdp.ModuleEntry GetMdpModuleEntry()
            {
                return _moduleEntry;
            }

            internal void SetMdpModuleEntry(EcEniSlaveMdp.ModuleEntry moduleEntry)
            {
                _moduleEntry = moduleEntry;
            }

            internal Module GetModule()
            {
                return _module;
            }

            internal void SetModule(Module module)
            {
                _module = module;
            }

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public uint ModuleIdent
            {
                get { return _moduleIdent; }
                set { _moduleIdent = value; }
            }

            public string ModuleName
            {
                get { return _moduleName; }
                set { _moduleName = value; }
            }

            public string ModuleType
            {
                get { return _moduleType; }
                set { _moduleType = value; }
            }

            public string ModuleClass
            {
                get { return _moduleClass; }
                set { _moduleClass = value; }
            }

            public string Description
            {
                get { return _description; }
                set { _description = value; }
            }

            public byte[] ImageData
            {
                get { return _imageData; }
                set { _imageData = value; }
            }
        }

        /// <summary>
        /// One slot-to-module assignment on the local side and the item type the local sync list
        /// holds.
        /// </summary>
        public class SlotModule : EcListHelper.IItem
        {
            public string Name { get; set; }
            public Slot Slot { get; set; }
            public ModuleEntry ModuleEntry { get; set; }
            public List<uint> RelatedOdEntries { get; set; }

            /// <summary>
            /// Formats the slot number as four hex digits and the ident in hex, using 0 when no
            /// entry is set. Example: Nr 3 and ident 0x1A give "slot: 0x0003, module: #x1A".
            /// </summary>
            public string ToListItem()
            {
                return string.Format("slot: 0x{0:X4}, module: #x{1:X}", Slot.Nr, ModuleEntry != null ? ModuleEntry.ModuleIdent : 0);
            }

            public int ToHashItem()
            {
                // Hashes the concatenated text of name, decimal slot number and ident, so
                // different pairs can collide: empty name with Nr 1 and ident 23 gives "123", the
                // same as Nr 12 and ident 3. RelatedOdEntries is not part of the hash.
                return ("" + (string.IsNullOrEmpty(Name) ? "" : Name) + Slot.Nr + (ModuleEntry != null ? ModuleEntry.ModuleIdent : 0)).GetHashCode();
            }
        }

        /// <summary>
        /// Holds the single download-slot-configuration flag that Read fills from ENI data and
        /// UpdateSettings writes back.
        /// </summary>
        public class MdpSettings
        {
            private bool _downloadSlotCfg;

            public bool DownloadSlotCfg
            {
                get { return _downloadSlotCfg; }
                set { _downloadSlotCfg = value; }
            }
        }
    }
}
