/*
 * Builds a slot/module configuration view over a slave's MDP gateway and forwards edits back to
 * that gateway. Create copies the gateway's modules, module entries and slots into wrapper objects
 * that keep a link to their gateway object and to this owner. Read then rebuilds SlotModulePairs
 * by matching each gateway pair to these wrappers by slot number and module ident, and a slot's
 * assigned module is looked up in that list on each access. Edit methods hand the stored gateway
 * objects to the gateway, and WriteSlotModulePairs turns wrapper pairs back into gateway pairs.
 * When the slave has no MDP gateway, Create yields empty collections and most methods return
 * false, null or an empty result.
 */
namespace SeldaLor
{
    using static EcEniEngine.EcEniGateway; /* EGatewayType */
    using EcWrapperDotNet;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Serialization;
    #region Configuration
    public class EcSlaveCfgMdp
    {
        #region Fields
        /// <summary>
        /// The slave whose gateways are searched for the MDP gateway on each GetGateway call; set
        /// once by the private constructor.
        /// </summary>
        EcSlave slave;

        #region Properties
        public EcSlave Slave { get { return slave; } }
        #endregion Properties


        #endregion Fields



        #region Accessors
        // no type validation is required, since GatewayType.EGateway_MDP is provided explicitly
        internal EcGatewayMdp GetGateway() { return slave.Gateways.GetByType(EGatewayType.MDP) as EcGatewayMdp; }
        #region Properties
        /// <summary>
        /// Replaced as a whole by Create; the wrappers in it are the instances that SlotModulePairs
        /// refers to.
        /// </summary>
        public ReadOnlyCollection<Slot> Slots { get; set; }
        public ReadOnlyCollection<Module> Modules { get; set; }
        /// <summary>
        /// Replaced as a whole by Read, cleared in place by ClearAllSlots and renamed in place by
        /// SetCustomModuleName; the ApplySlot, ClearSlot, MoveModule and CopyModule methods here do
        /// not change it.
        /// </summary>
        public List<SlotModule> SlotModulePairs { get; set; }
        /// <summary>
        /// Read copies the flag from the gateway, and UpdateSettings copies it back.
        /// </summary>
        public MdpSettings Settings { get; set; }
        #endregion Properties
        #endregion Accessors





        #region Structs / Classes
        /// <summary>
        /// Wrapper for one gateway slot: number, name and image are copied from the gateway slot,
        /// while the assigned module entry is looked up in the owner on every access.
        /// </summary>
        public class Slot
        {
            #region Fields
            /// <summary>
            /// Set by Create; without it ModuleEntry is always null.
            /// </summary>
            EcSlaveCfgMdp owner;
            /// <summary>
            /// The gateway slot that ApplySlot, ClearSlot, the relocate methods and the other
            /// delegating calls pass on; null for slots not built by Create.
            /// </summary>
            EcGatewayMdp.Slot gatewaySlot;

            #region Accessors
            /* there are two ways to access the underlying mdp impl, because
             * the property provides a public interface and methods can be
             * provided to hide the intended interface user (developer) within
             * the EcEti.dll */
            
            // explicit/internal method
            internal EcGatewayMdp.Slot GetGatewaySlot() { return gatewaySlot; }

            // property with get accessor
            #region Properties
            public EcGatewayMdp.Slot GatewaySlot { get { return GetGatewaySlot(); } }
            #endregion Properties
            #endregion Accessors
            #endregion Fields

            
            
            #region Accessors
            // internal method to initialize
            internal EcSlaveCfgMdp GetOwner() { return owner; }
            /// <summary>
            /// Create calls this so the slot can find its pair in the owner's SlotModulePairs.
            /// </summary>
            internal void SetOwner(EcSlaveCfgMdp owner) { this.owner = owner; }
            internal void SetGatewaySlot(EcGatewayMdp.Slot gatewaySlot) { this.gatewaySlot = gatewaySlot; }
            #region Properties
            public uint Nr { get; set; }
            public string Name { get; set; }
            public Byte[] ImageData { get; set; }
            /// <summary>
            /// True only when a pair in the owner's SlotModulePairs refers to this very Slot
            /// instance, since Slot does not override equality.
            /// </summary>
            public Boolean IsModuleAssigned { get { return ModuleEntry != null; } }
            /// <summary>
            /// With no owner the slot reports no module; otherwise the first matching pair's entry
            /// is returned, found by a scan of SlotModulePairs.
            /// </summary>
            public ModuleEntry ModuleEntry { get { if (GetOwner() == null) return null; else return GetOwner().GetAssignedModuleOfSlot(this); } }
            #endregion Properties
            #endregion Accessors
        }



        /// <summary>
        /// Groups the module entries of one gateway module; Create fills it with the entries that
        /// are of MDP type.
        /// </summary>
        public class Module
        {
            #region Fields
            EcSlaveCfgMdp owner;

            #region Accessors
            // internal method to initialize
            internal EcSlaveCfgMdp GetOwner() { return owner; }
            internal void SetOwner(EcSlaveCfgMdp owner) { this.owner = owner; }
            #region Properties
            public String Name { get; set; }
            public Byte[] ImageData { get; set; }
            public ReadOnlyCollection<ModuleEntry> ModuleEntries { get; set; }
            #endregion Properties
            #endregion Accessors
            #endregion Fields




            public Module()
            {
                // Starts empty so ModuleEntries is not null before Create assigns the filled list.
                ModuleEntries = new List<EcSlaveCfgMdp.ModuleEntry>().AsReadOnly();
            }
        }



        /// <summary>
        /// Wrapper for one gateway module entry, with its fields copied by Create and a link to the
        /// gateway entry and to the containing Module.
        /// </summary>
        public class ModuleEntry
        {
            #region Fields
            Module module;
            /// <summary>
            /// Passed on by ApplySlot, IsModuleAllowed and the PDO helpers; when null,
            /// WriteSlotModulePairs falls back to a lookup by ModuleIdent.
            /// </summary>
            EcGatewayMdp.ModuleEntry gatewayEntry;

            #region Accessors
            // internal methods to initialize
            internal void SetModule(Module module) { this.module = module; }
            internal void SetGatewayEntry(EcGatewayMdp.ModuleEntry gatewayEntry) { this.gatewayEntry = gatewayEntry; }
            internal Module GetModule() { return module; }
            #region Properties
            
            /* Hint: there are two ways to access the underlying mdp impl, because
             * the property provides a public interface and methods can be
             * provided to hide the intended interface user (developer) within
             * the EcEti.dll */

            // property with get accessor
            public EcGatewayMdp.ModuleEntry GatewayModuleEntry { get { return GetGatewayEntry(); } }

            public String Name { get; set; }
            /// <summary>
            /// Key used by Read, FindModuleEntry and CheckMdpModulesForChangeSlave to match
            /// entries.
            /// </summary>
            public uint ModuleIdent { get; set; }
            public String ModuleName { get; set; }
            public String ModuleType { get; set; }
            public String ModuleClass { get; set; }
            public String Description { get; set; }
            public Byte[] ImageData { get; set; }
            public List<EcSlaveCfgPdo.Pdo> SafetyParaMapping { get; set; }
            #endregion Properties

            // explicit/internal method
            internal EcGatewayMdp.ModuleEntry GetGatewayEntry() { return gatewayEntry; }
            #endregion Accessors
            #endregion Fields
        }
        
        
        
        /// <summary>
        /// A slot-to-entry assignment with an optional custom name, shaped for list display through
        /// ToListItem and ToHashItem.
        /// </summary>
        public class SlotModule : EcEniEngine.EcListHelper.IItem
        {
            #region Properties
            public String Name { get; set; }
            public Slot Slot { get; set; }
            public ModuleEntry ModuleEntry { get; set; }
            public List<uint> RelatedOdEntries { get; set; }
            #endregion Properties



            #region ListViewHelper
            /// <summary>
            /// A missing slot or entry prints as 0; slot 3 with ident 0x1234 gives "#3   -&gt;
            /// #00001234".
            /// </summary>
            public string ToListItem()
            {
                return string.Format(
                    "#{0}   ->  #{1:X8}",
                    Slot != null ? Slot.Nr : 0,
                    ModuleEntry != null ? ModuleEntry.ModuleIdent : 0
                    );
            }

            /// <summary>
            /// Hashes name, slot number and ident joined with no separator, the ident in decimal
            /// here; name "A", slot 2, ident 5 hashes the string "A25", and a null name adds
            /// nothing.
            /// </summary>
            public int ToHashItem()
            {
                return string.Format("{0}{1}{2}",
                    String.IsNullOrEmpty(Name) ? string.Empty : Name,
                    Slot != null ? Slot.Nr : 0,
                    ModuleEntry != null ? ModuleEntry.ModuleIdent : 0
                    ).GetHashCode();
            }
            #endregion ListViewHelper
        }



        /// <summary>
        /// Local copy of gateway settings, synchronised through Read and UpdateSettings.
        /// </summary>
        public class MdpSettings
        {
            #region Properties

            /// <summary>
            ///  Should the slot configuration (parameter flag, etc.) be altered?
            /// </summary>
            public bool DownloadSlotCfg { get; set; }

            #endregion Properties

        }
        #endregion Structs / Classes







        #region Methods
        /// <summary>
        /// Private so instances come only from Create; the empty collections keep every property
        /// non-null even before Create fills them.
        /// </summary>
        private EcSlaveCfgMdp(EcSlave slave)
        {
#region Initialize properties
            this.slave = slave;

            Slots = new List<EcSlaveCfgMdp.Slot>().AsReadOnly();
            Modules = new List<EcSlaveCfgMdp.Module>().AsReadOnly();
            SlotModulePairs = new List<SlotModule>();
            Settings = new MdpSettings();
#endregion Initialize properties
        }

        /// <summary>
        /// Builds the wrappers once from the gateway; call Read afterwards to load the current
        /// assignments, since SlotModulePairs starts empty.
        /// </summary>
        public static EcSlaveCfgMdp Create(EcSlave slave)
        {
            // AssertArgument reports the failed check and returns true, in which case no
            // configuration is built.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, CustomMessages.Create(Labels.ParamSlave, Permissions.MayNotBeNull)))
                return null;

            var retVal = new EcSlaveCfgMdp(slave);

            List<EcSlaveCfgMdp.Module> modules = new List<Module>();
            List<EcSlaveCfgMdp.Slot> slots = new List<EcSlaveCfgMdp.Slot>();

            /* The slave might not be of MDP type. Then write back empty structures
             * and return */
            if (retVal.GetGateway() == null)
            {
                // A slave without an MDP gateway still gets a usable object with empty Modules and
                // Slots.
                retVal.Modules = modules.AsReadOnly();
                retVal.Slots = slots.AsReadOnly();

                return retVal;
            }

            // Each gateway module becomes one Module owned by the new configuration.
            foreach (EcGatewayMdp.Module module in retVal.GetGateway().Modules)
            {
                EcSlaveCfgMdp.Module m = new Module()
                {
                    ImageData = module.ImageData,
                    Name = module.Name
                };
                m.SetOwner(retVal);

                List<EcSlaveCfgMdp.ModuleEntry> entries = new List<ModuleEntry>();
                foreach (EcEniEngine.EcEniGatewayDevice.GatewayModuleEntry entry in module.ModuleEntries)
                {
                    // Entries not of the MDP entry type are skipped, so a Module may hold fewer
                    // entries than its gateway module.
                    EcGatewayMdp.ModuleEntry _entry1 = entry as EcGatewayMdp.ModuleEntry;
                    
                    if (_entry1 != null)
                    {
                        EcSlaveCfgMdp.ModuleEntry _entry2;
                            
                        _entry2 = new ModuleEntry()
                            {
                                ImageData           = _entry1.ImageData,
                                Name                = _entry1.Name,
                                ModuleIdent         = _entry1.ModuleIdent,
                                ModuleName          = _entry1.ModuleName,
                                ModuleType          = _entry1.ModuleType,
                                ModuleClass         = _entry1.ModuleClass,
                                Description         = _entry1.Description,
                                SafetyParaMapping   = _entry1.SafetyParaMapping
                            };
                        // Both links are set so later calls can reach the containing Module and
                        // the gateway entry.
                        _entry2.SetModule(m);
                        _entry2.SetGatewayEntry(_entry1);
                        entries.Add(_entry2);
                    }
                }
                m.ModuleEntries = entries.AsReadOnly();
                modules.Add(m);
            }
            retVal.Modules = modules.AsReadOnly();

            foreach (EcGatewayMdp.Slot slot in retVal.GetGateway().Slots)
            {
                EcSlaveCfgMdp.Slot s = new Slot()
                {
                    ImageData = slot.ImageData,
                    Nr = slot.Nr,
                    Name = slot.Name
                };
                s.SetOwner(retVal);
                // Without this link the delegating methods would pass a null gateway slot.
                s.SetGatewaySlot(slot);
                slots.Add(s);
            }
            retVal.Slots = slots.AsReadOnly();

            return retVal;
        }

        /// <summary>
        /// Gives access to the gateway object; null when the slave has no MDP gateway.
        /// </summary>
        public EcGatewayMdp GetImpl()
        {
            return GetGateway();
        }

        /// <summary>
        /// Read current MDP configuration from slave
        /// </summary>
        public void Read()
        {
            // Built in a new list and assigned at the end, so a caller holding the old
            // SlotModulePairs list keeps the old contents.
            var slot_module_pairs = new List<SlotModule>();

            /* The slave might not be of MDP type. Then return empty structures */
            if (GetGateway() == null)
            {
                SlotModulePairs = slot_module_pairs;
                Settings.DownloadSlotCfg = false;
                return;
            }

            // A gateway pair is kept only when its slot number matches a wrapper slot and its
            // ident matches a wrapper entry; others are dropped.
            foreach (EcGatewayMdp.SlotModule pair in GetGateway().SlotModulePairs)
            {
                Slot slot = FindSlot(pair.Slot.Nr);
                if (slot != null)
                {
                    // With the same ident in several modules, the entry of the first module in
                    // Modules is used.
                    ModuleEntry moduleEntry = FindModuleEntry(pair.ModuleEntry.ModuleIdent);
                    if (moduleEntry != null)
                    {
                        slot_module_pairs.Add(new SlotModule()
                        {
                            Slot = slot,
                            ModuleEntry = moduleEntry,
                            Name = pair.Name,
                            RelatedOdEntries = pair.RelatedOdEntries
                        });
                    }
                }

            }

            // Without a gateway, Read also resets the list to empty and DownloadSlotCfg to false.
            SlotModulePairs = slot_module_pairs;
            Settings.DownloadSlotCfg = GetGateway().Settings.DownloadSlotCfg;
        }

        /// <summary>
        /// Ordinal, case-sensitive match on ModuleType; returns the first match in module order,
        /// then entry order, or null.
        /// </summary>
        public ModuleEntry FindModuleEntry(String moduleType)
        {
            return Modules.SelectMany(m => m.ModuleEntries).FirstOrDefault(x => x.ModuleType.Equals(moduleType));
        }

        /// <summary>
        /// First entry with the ident across all modules, or null if none.
        /// </summary>
        public ModuleEntry FindModuleEntry(UInt32 moduleIdent)
        {
            return Modules.SelectMany(m => m.ModuleEntries).FirstOrDefault(x => x.ModuleIdent == moduleIdent);
        }

        /// <summary>
        /// First slot with that number, or null.
        /// </summary>
        public Slot FindSlot(UInt32 slotNr)
        {
            return Slots.FirstOrDefault(x => x.Nr == slotNr);
        }

        /// <summary>
        /// Compares Slot references, so only wrappers from this configuration match; returns null
        /// when the slot has no pair.
        /// </summary>
        public ModuleEntry GetAssignedModuleOfSlot(Slot slot)
        {
            return SlotModulePairs.Where(pair => pair.Slot == slot).Select(pair => pair.ModuleEntry).FirstOrDefault();
        }

        /// <summary>
        /// Returns the name of the first pair for the slot, which may be null, or an empty string
        /// when the slot has no pair.
        /// </summary>
        public String GetCustomModuleNameOfSlot(Slot slot)
        {
            foreach (SlotModule pair in SlotModulePairs)
            {
                if (pair.Slot == slot)
                {
                    return pair.Name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the position in Slots, not the slot number, of the last slot with a module, or
        /// -1 if none; with three slots where only the second is assigned the result is 1.
        /// </summary>
        public int GetLastUsedSlotIdx()
        {
            int index = 0;
            int lastModuleAssigned = -1;
            foreach (Slot slot in Slots)
            {
                // Each check scans SlotModulePairs again through the slot's owner.
                if (slot.IsModuleAssigned)
                    lastModuleAssigned = index;
                index++;
            }
            return lastModuleAssigned;
        }

        public bool ApplySlot(Slot slot, ModuleEntry moduleEntry, bool skipUpdateDependencies = false)
        {
            // No custom name and no moved assignments are passed on.
            return this.ApplySlot(slot, moduleEntry, null, skipUpdateDependencies);
        }

        public bool ApplySlot(Slot slot, ModuleEntry moduleEntry, string name, bool skipUpdateDependencies = false)
        {
            return this.ApplySlot(slot, moduleEntry, name, null, skipUpdateDependencies);
        }

        public bool ApplySlot(Slot slot, ModuleEntry moduleEntry, string name, Dictionary<uint,uint> movedAssignments, bool skipUpdateDependencies = false)
        {
            // Without a gateway nothing is applied and false is returned; otherwise the gateway's
            // result is returned.
            if (GetGateway() == null)
            {
                return false;
            }
            // Uses the gateway objects stored by Create, so slot and entry should come from this
            // configuration.
            return GetGateway().ApplySlot(slot.GetGatewaySlot(), moduleEntry.GetGatewayEntry(), name, movedAssignments, skipUpdateDependencies);
        }

        public bool ClearSlot(Slot slot, bool moveSubsequentAssignments = false)
        {
            if (GetGateway() == null)
            {
                return false;
            }
            // The flag is passed to the gateway along with the gateway slot.
            return GetGateway().ClearSlot(slot.GetGatewaySlot(), moveSubsequentAssignments);
        }

        public bool ClearAllSlots(bool skipUpdateDependencies = false)
        {
            if (GetGateway() == null)
                return false;
            // The local list is emptied in place before the now empty list is written to the
            // gateway.
            SlotModulePairs.Clear();
            return WriteSlotModulePairs(SlotModulePairs, skipUpdateDependencies);
        }

        public bool MoveModule(Slot src, Slot dst)
        {
            if (GetGateway() == null)
                return false;
            // Delegates with the stored gateway slots of both wrappers.
            return GetGateway().MoveModule(src.GetGatewaySlot(), dst.GetGatewaySlot());
        }

        public bool CopyModule(Slot src, Slot dst)
        {
            if (GetGateway() == null)
                return false;
            return GetGateway().CopyModule(src.GetGatewaySlot(), dst.GetGatewaySlot());
        }

        public bool IsModuleAllowed(Slot slot, ModuleEntry moduleEntry)
        {
            if (GetGateway() == null)
            {
                return false;
            }
            return GetGateway().IsModuleAllowed(slot.GetGatewaySlot(), moduleEntry.GetGatewayEntry());
        }

        public void SetCustomModuleName(Slot slot, string name, bool skipUpdateDependencies = false)
        {
            if (GetGateway() == null)
                return;

            // Only the first pair for the slot is renamed; when the slot has no pair nothing is
            // renamed or written.
            SlotModule slotModulePair = SlotModulePairs.Where(pair => pair.Slot == slot).FirstOrDefault();
            if (slotModulePair != null)
            {
                slotModulePair.Name = name;

                // The write result is not returned to the caller.
                WriteSlotModulePairs(SlotModulePairs, skipUpdateDependencies);
            }
        }

        public bool UpdateSettings()
        {           
            if (GetGateway() == null)
                return false;
            // The local flag is copied to the gateway before the gateway applies its settings.
            GetGateway().Settings.DownloadSlotCfg = Settings.DownloadSlotCfg;
            return GetGateway().UpdateSettings();
        }

        /// <summary>
        /// Determines the variable descriptions of CoE/SoE process variables on the specified <paramref name="slot" />.
        /// return null, if an internal error occurred.
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="online">if true, then all CoE or SoE indices are included and the image data contains the current values.</param>
        public List<EcSlaveCfgVariables.Variable> GetProcessVariables(Slot slot, bool online)
        {
            // Returns null only when the slave field is null; a missing gateway or an empty slot
            // gives an empty list instead.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, CustomMessages.Create(Labels.MemberSlave, Permissions.MayNotBeNull)))
            { return null; }

            if (GetGateway() == null)
            { return new List<EcSlaveCfgVariables.Variable>(); }

            // A slot whose ModuleEntry is null, such as an unassigned slot, yields an empty list.
            if (slot.ModuleEntry == null)
            { return new List<EcSlaveCfgVariables.Variable>(); }

            return Evaluate(slave, slot, slot.ModuleEntry, online);
        }

        static List<EcSlaveCfgVariables.Variable> Evaluate(EcSlave slave, Slot slot, ModuleEntry module, bool online)
        {
            // Passes the gateway slot and gateway entry to the gateway's static variable lookup.
            return EcGatewayMdp.GetVariablesForModule(slave, slot.GetGatewaySlot(), module.GetGatewayEntry(), online);
        }

        /// <param name="moduleAssignments">
        /// Maps module identifications to module entries.
        /// </param>
        public void AssignModuleEntries(Dictionary<uint,uint> moduleAssignments)
        {
            if (GetGateway() == null)
                return;

            // Without a gateway the dictionary is ignored.
            GetGateway().AssignModuleEntries(moduleAssignments);
        }

        public static List<uint> CreatePdoIndexList(Slot slot, ModuleEntry module)
        {
            // Null is returned when either argument is null; the gateway objects themselves are
            // not checked here.
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, CustomMessages.Create(Labels.ArgSlot, Permissions.MayNotBeNull)))
            { return null; }

            if (EcResources.Logger.InternalError.AssertArgument(module != null, CustomMessages.Create(Labels.ArgModuleEntry, Permissions.MayNotBeNull)))
            { return null; }

            return EcGatewayMdp.CreatePdoIndexList(slot.GetGatewaySlot(), module.GetGatewayEntry());
        }

        public bool WriteSlotModulePairs(List<SlotModule> slotModulePairs, bool skipUpdateDependencies = false)
        {
            if (GetGateway() == null)
                return false;

            // Gateway pairs are built fresh on each call; the gateway list is not edited in place.
            List<EcGatewayMdp.SlotModule> slotModules = new List<EcGatewayMdp.SlotModule>();
            foreach (var pair in slotModulePairs)
            {
                // The stored gateway slot or entry is used when present, otherwise it is looked up
                // on the gateway by slot number or ident.
                EcGatewayMdp.SlotModule slotModule = new EcGatewayMdp.SlotModule()
                    {
                        // Slot and ModuleEntry is only a lazy reference. Assume that the implementations would have been
                        // created and registered accordingly.
                        Name = pair.Name, Slot = pair.Slot.GetGatewaySlot() != null ? pair.Slot.GetGatewaySlot() : GetGateway().FindSlot(pair.Slot.Nr), ModuleEntry = pair.ModuleEntry.GetGatewayEntry() != null ? pair.ModuleEntry.GetGatewayEntry() : GetGateway().FindModuleEntry(pair.ModuleEntry.ModuleIdent)
                    };

                // A null list is left unset on the gateway pair; a non-null one is copied into a
                // new list, so later changes to the wrapper's list are not seen there.
                if (pair.RelatedOdEntries != null)
                {
                    slotModule.RelatedOdEntries = new List<uint>();
                    slotModule.RelatedOdEntries.AddRange(pair.RelatedOdEntries);
                }
                slotModules.Add(slotModule);
            }

            // The result of the gateway write is returned, or false when there is no gateway.
            return GetGateway().WriteSlotModulePairs(slotModules, skipUpdateDependencies);
        }

        public static uint RelocatePdoIndex(Slot slot, ModuleEntry module, uint pdoIndex)
        {
            // Returns 0 when the slot, module or their gateway objects are missing; the same null
            // checks guard the other relocate methods.
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, CustomMessages.Create(Labels.ArgSlot, Permissions.MayNotBeNull)))
            { return 0; }
            if (EcResources.Logger.InternalError.AssertArgument(slot.GetGatewaySlot() != null, CustomMessages.Create(Labels.ParamSlot, Permissions.MayNotBeNull)))
            { return 0; }
            if (EcResources.Logger.InternalError.AssertArgument(module != null, CustomMessages.Create(Labels.ArgModuleEntry, Permissions.MayNotBeNull)))
            { return 0; }
            if (EcResources.Logger.InternalError.AssertArgument(module.GetGatewayEntry() != null, CustomMessages.Create(Labels.ParamModuleEntry, Permissions.MayNotBeNull)))
            { return 0; }

            // The gateway maps the PDO index for this slot and entry pair.
            return EcGatewayMdp.RelocatePdoIndex(slot.GetGatewaySlot(), module.GetGatewayEntry(), pdoIndex);
        }

        /// <summary>
        /// Relocate the index of a PDO entry for a particular slot/module.
        /// </summary>
        public static uint RelocatePdoEntryIndex(Slot slot, ModuleEntry module, uint pdoIndex, uint pdoEntryIndex)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, CustomMessages.Create(Labels.ArgSlot, Permissions.MayNotBeNull)))
            { return 0; }
            if (EcResources.Logger.InternalError.AssertArgument(slot.GetGatewaySlot() != null, CustomMessages.Create(Labels.ParamSlot, Permissions.MayNotBeNull)))
            { return 0; }
            if (EcResources.Logger.InternalError.AssertArgument(module != null, CustomMessages.Create(Labels.ArgModuleEntry, Permissions.MayNotBeNull)))
            { return 0; }
            if (EcResources.Logger.InternalError.AssertArgument(module.GetGatewayEntry() != null, CustomMessages.Create(Labels.ParamModuleEntry, Permissions.MayNotBeNull)))
            { return 0; }

            return EcGatewayMdp.RelocatePdoEntryIndex(slot.GetGatewaySlot(), module.GetGatewayEntry(), pdoIndex, pdoEntryIndex);
        }

        public static uint RelocateCoeIndex(Slot slot, uint coeIndex)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, CustomMessages.Create(Labels.ArgSlot, Permissions.MayNotBeNull)))
            { return 0; }
            if (EcResources.Logger.InternalError.AssertArgument(slot.GetGatewaySlot() != null, CustomMessages.Create(Labels.ParamSlot, Permissions.MayNotBeNull)))
            { return 0; }

            // Only the slot is needed, since the gateway maps the CoE index by slot alone.
            return EcGatewayMdp.RelocateCoeIndex(slot.GetGatewaySlot(), coeIndex);
        }


        /// <summary>
        /// Turns gateway slot payloads into this configuration's Slot wrappers and passes them to
        /// the device notifier; other ids and null data forward nothing.
        /// </summary>
        internal void OnNotification(NotificationCode id, object data = null)
        {
            /* look up relevant slot and forward object instance */
            if (data != null)
                if (id == NotificationCode.EOnAssignAndMoveSlot || id == NotificationCode.EOnAssignSlot || id == NotificationCode.EOnClearAndMoveSlot || id == NotificationCode.EOnClearSlot)
                {
                    // For the assign and clear codes the payload is an object array holding the
                    // gateway slot and a handle, and the handle is forwarded as is.
                    object[] payload = (object[])data;
                    EcGatewayMdp.Slot slot = (EcGatewayMdp.Slot)payload[0];
                    object handle = payload[1];
                    // Matched by slot number; an unknown number forwards a null slot.
                    Slot ecSlot = FindSlot(slot.Nr);
                    slave.Device.Notifier.Add(id, new object[2] { ecSlot, handle });
                }
            
            if (data != null)
                if (id == NotificationCode.EOnMoveModule || id == NotificationCode.EOnCopyModule)
                {
                    // For move and copy the payload is a list of gateway slots, mapped to wrappers
                    // in the same order.
                    List<EcGatewayMdp.Slot> slots = (List<EcGatewayMdp.Slot>)data;
                    List<Slot> ecSlots = new List<Slot>();
                    foreach (EcGatewayMdp.Slot slot in slots)
                    {
                        Slot ecSlot = FindSlot(slot.Nr);
                        ecSlots.Add(ecSlot);
                    }
                    slave.Device.Notifier.Add(id, ecSlots);
                }
        }

        /// <summary>
        /// Checks whether there are MDP modules assigned, which are not existing for a given revision of the slave. 
        /// </summary>
        /// <returns>Returns "false" when a module entry is missing. Returns "true" if for all assigned MDP modules a corresponding entry exists. </returns>
        public bool CheckMdpModulesForChangeSlave(uint revisionNo, out ModuleEntry firstMissingModuleEntry)
        {
            firstMissingModuleEntry = null;

            // A slave for the same device, vendor and product code but the given revision is
            // created to read its MDP module entries.
            EcSlave newSlave = EcSlave.CreateSlave(Slave.Device, Slave.VendorId, Slave.ProductCode, revisionNo);
            // No slave data means nothing can be compared, so the check passes.
            if (newSlave == null)
                return true; // Just accept there are no MDP modules which are missing, since we have no information available for the new slave. 

            // The feature test is made on the current slave, not on the new one.
            if (Slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.EMdp))
            {
                List<ModuleEntry> entries = new List<ModuleEntry>();
                foreach (Module module in newSlave.GetMdpConfig().Modules)
                {
                    entries.AddRange(module.ModuleEntries);
                }

                foreach(SlotModule slotModule in Slave.GetMdpConfig().SlotModulePairs)
                {
                    // The first pair whose ident is absent from every entry of the new revision
                    // stops the check; with pairs 0x10 and 0x20 and new entries holding only 0x10,
                    // the pair for 0x20 is reported and false returned.
                    if (entries.All(x => (x.ModuleIdent != slotModule.ModuleEntry.ModuleIdent)))
                    {
                        firstMissingModuleEntry = slotModule.ModuleEntry;
                        return false;
                    }
                }
            }

            return true;
        }
        #endregion Methods
    }
    #endregion Configuration
}
