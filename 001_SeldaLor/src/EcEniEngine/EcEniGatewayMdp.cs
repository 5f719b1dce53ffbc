using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// The module gateway of a modular device (MDP): its slots and the modules that can be
    /// plugged into them. Slots, modules and assignments are those of the slave's MDP data; this
    /// class presents them in the gateway form.
    /// </summary>
    public class EcEniGatewayMdp : EcEniGateway
    {
        #region Types

        /// <summary>
        /// View over one slot of the slave's MDP data. Index and Name are copied once when the
        /// wrapper is built, while Nr and ImageData are read from the source on every access. A
        /// later rename of the source slot therefore does not show in Name.
        /// </summary>
        public class Slot : GatewaySlot
        {
            internal EcEniSlaveMdp.Slot Source { get; private set; }

            internal Slot(EcEniSlaveMdp.Slot source)
            {
                Source = source;
                Index = source.Nr;
                Name = source.Name;
            }

            public uint Nr
            {
                get { return Source.Nr; }
            }

            public byte[] ImageData
            {
                get { return Source.ImageData; }
            }
        }

        /// <summary>
        /// View over one module entry. Only Name is copied at construction; every other property
        /// reads through to the source entry. SafetyParaMapping hands out the source's own list, so
        /// changes to it change the slave's data.
        /// </summary>
        public class ModuleEntry : GatewayModuleEntry
        {
            internal EcEniSlaveMdp.ModuleEntry Source { get; private set; }

            internal ModuleEntry(EcEniSlaveMdp.ModuleEntry source)
            {
                Source = source;
                Name = source.Name;
            }

            public uint ModuleIdent
            {
                get { return Source.ModuleIdent; }
            }

            public string ModuleName
            {
                get { return Source.ModuleName; }
            }

            public string ModuleType
            {
                get { return Source.ModuleType; }
            }

            public string ModuleClass
            {
                get { return Source.ModuleClass; }
            }

            public string Description
            {
                get { return Source.Description; }
            }

            public byte[] ImageData
            {
                get { return Source.ImageData; }
            }

            public List<EcEniSlavePdo.Pdo> SafetyParaMapping
            {
                get { return Source.SafetyParaMapping; }
            }
        }

        /// <summary>
        /// The module's entries are wrapped once here. Entries added to the source module later do
        /// not appear in ModuleEntries.
        /// </summary>
        public class Module : GatewayModule
        {
            internal EcEniSlaveMdp.Module Source { get; private set; }

            internal Module(EcEniSlaveMdp.Module source)
            {
                Source = source;
                Name = source.Name;
                ModuleEntries.AddRange(source.ModuleEntries.Select(e => new ModuleEntry(e)));
            }

            public byte[] ImageData
            {
                get { return Source.ImageData; }
            }
        }

        /// <summary>
        /// One slot and what is plugged into it. ModuleEntry is null for an empty slot. List text
        /// and hash come from the source, so list comparisons see the same values as the MDP data.
        /// </summary>
        public class SlotModule : EcListHelper.IItem
        {
            internal EcEniSlaveMdp.SlotModule Source { get; private set; }

            internal SlotModule(EcEniSlaveMdp.SlotModule source)
            {
                Source = source;
                Slot = new Slot(source.Slot);
                ModuleEntry = source.ModuleEntry != null ? new ModuleEntry(source.ModuleEntry) : null;
            }

            public string Name
            {
                get { return Source.Name; }
            }

            public Slot Slot { get; private set; }

            public ModuleEntry ModuleEntry { get; private set; }

            public List<uint> RelatedOdEntries
            {
                get { return Source.RelatedOdEntries; }
            }

            public string ToListItem()
            {
                return Source.ToListItem();
            }

            public int ToHashItem()
            {
                return Source.ToHashItem();
            }
        }

        /// <summary>
        /// Takes a copy of the sequence when built. Later changes to the gateway's pairs are not
        /// seen by Get or Size.
        /// </summary>
        public class ItemListSlotModule : EcListHelper.IItemList
        {
            private readonly List<SlotModule> list;

            public ItemListSlotModule(IEnumerable<SlotModule> list)
            {
                this.list = list.ToList();
            }

            public EcListHelper.IItem Get(int idx)
            {
                return list[idx];
            }

            public int Size()
            {
                return list.Count;
            }
        }

        #endregion

        public EcEniGatewayMdp(EcEniSlave slave)
            : base(slave, EGatewayType.MDP)
        {
        }

        private EcEniSlaveMdp Mdp
        {
            get { return Slave.MdpData; }
        }

        #region Slots and modules

        /// <summary>
        /// Every read builds new wrapper objects, so two reads never give the same instances.
        /// Compare slots by Nr, not by reference.
        /// </summary>
        public ReadOnlyCollection<Slot> Slots
        {
            get { return Mdp.Slots.Select(s => new Slot(s)).ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<Module> Modules
        {
            get { return Mdp.Modules.Select(m => new Module(m)).ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<SlotModule> SlotModulePairs
        {
            get { return Mdp.SlotModulePairs.Select(p => new SlotModule(p)).ToList().AsReadOnly(); }
        }

        public bool DownloadSlotConfiguration
        {
            get { return Mdp.DownloadSlotConfiguration; }
        }

        public void SetDownloadSlotConfiguration(bool value)
        {
            Mdp.SetDownloadSlotConfiguration(value);
        }

        public Slot FindSlot(uint slotNr)
        {
            EcEniSlaveMdp.Slot slot = Mdp.FindSlot(slotNr);
            return slot != null ? new Slot(slot) : null;
        }

        public ModuleEntry FindModuleEntry(uint moduleIdent)
        {
            EcEniSlaveMdp.ModuleEntry entry = Mdp.FindModuleEntry(moduleIdent);
            return entry != null ? new ModuleEntry(entry) : null;
        }

        /// <summary>
        /// A null slot or entry returns false without calling the MDP data.
        /// </summary>
        public bool ApplySlot(Slot slot, ModuleEntry moduleEntry, string name)
        {
            return slot != null && moduleEntry != null && Mdp.ApplySlot(slot.Source, moduleEntry.Source, name);
        }

        public bool ApplySlotAndMoveSubsequentAssignments(Slot slot, ModuleEntry moduleEntry, string name, Dictionary<uint, uint> movedAssignments)
        {
            if (slot == null || moduleEntry == null || !Mdp.ApplySlotAndMoveSubsequentAssignments(slot.Source, moduleEntry.Source, movedAssignments))
            {
                return false;
            }
            // The name is set only after a successful apply. A null or empty name leaves the
            // module name as the apply step left it.
            if (!string.IsNullOrEmpty(name))
            {
                Mdp.SetCustomModuleName(slot.Source, name);
            }
            return true;
        }

        public bool ClearSlot(Slot slot, Dictionary<uint, uint> movedAssignments, bool moveSubsequentAssignments)
        {
            return slot != null && Mdp.ClearSlot(slot.Source, movedAssignments, moveSubsequentAssignments);
        }

        public bool MoveModule(Slot src, Slot dst)
        {
            return src != null && dst != null && Mdp.MoveModule(src.Source, dst.Source);
        }

        public bool CopyModule(Slot src, Slot dst)
        {
            return src != null && dst != null && Mdp.CopyModule(src.Source, dst.Source);
        }

        public bool IsModuleAllowed(Slot slot, ModuleEntry moduleEntry)
        {
            return slot != null && moduleEntry != null && Mdp.IsModuleAllowed(slot.Source, moduleEntry.Source);
        }

        public void SetCustomModuleName(Slot slot, string name)
        {
            if (slot != null)
            {
                Mdp.SetCustomModuleName(slot.Source, name);
            }
        }

        /// <summary>
        /// A null slot or module is passed on to the MDP helper as null rather than rejected here.
        /// </summary>
        public static List<uint> CreatePdoIndexList(Slot slot, ModuleEntry module)
        {
            return EcEniSlaveMdp.CreatePdoIndexList(slot != null ? slot.Source : null, module != null ? module.Source : null);
        }

        public static uint RelocatePdoIndex(Slot slot, ModuleEntry module, uint pdoIndex)
        {
            return EcEniSlaveMdp.RelocatePdoIndex(slot != null ? slot.Source : null, module != null ? module.Source : null, pdoIndex);
        }

        public static uint RelocatePdoEntryIndex(Slot slot, ModuleEntry module, uint pdoIndex, uint pdoEntryIndex)
        {
            return EcEniSlaveMdp.RelocatePdoEntryIndex(slot != null ? slot.Source : null, module != null ? module.Source : null, pdoIndex, pdoEntryIndex);
        }

        public static uint RelocateInitCmdIndex(Slot slot, ModuleEntry module, uint initCmdIndex)
        {
            return EcEniSlaveMdp.RelocateInitCmdIndex(slot != null ? slot.Source : null, module != null ? module.Source : null, initCmdIndex);
        }

        /// <summary>
        /// The CoE index an object of the module plugged into the slot gets: the index plus the
        /// slot's CoE increment.
        /// </summary>
        public static uint RelocateCoeIndex(Slot slot, uint coeIndex)
        {
            if (slot == null || slot.Source.Owner == null)
            {
                return coeIndex;
            }
            // The slot number is cut to 16 bits for the lookup, so slot 0x10001 is looked up as 1.
            // With no increment (null) the index comes back unchanged; an increment of 0x10 moves
            // 0x6000 to 0x6010.
            uint? increment = slot.Source.Owner.GetCoeIndexIncrement(coeIndex, (ushort)slot.Nr);
            return coeIndex + increment.GetValueOrDefault();
        }

        #endregion

        #region Gateway

        protected override IEnumerable<EGatewayFeature> GetFeatures()
        {
            // The base features always stay; copy and move are added on top of them.
            return base.GetFeatures().Concat(new[] { EGatewayFeature.CopyModule, EGatewayFeature.MoveModule });
        }

        protected override IEnumerable<OdField> GetOdFields()
        {
            // Each field reads through its getter and writes through its setter. Activated is
            // stored only in this object, while DownloadSlotConfiguration is written to the MDP
            // data.
            yield return Field(0x0001, nameof(Slave.MdpData), nameof(Activated), OdDataType.Bool, () => ToOd(Activated), v => Activated = FromOdBool(v));
            yield return Field(0x8000, nameof(Slave.MdpData), nameof(DownloadSlotConfiguration), OdDataType.Bool, () => ToOd(DownloadSlotConfiguration), v => SetDownloadSlotConfiguration(FromOdBool(v)));
        }

        /// <summary>
        /// Whether the module configuration is in use; a deactivated gateway keeps its slots.
        /// </summary>
        public bool Activated { get; set; } = true;

        public override GatewaySlotModuleData ReadSlotModuleData()
        {
            var data = new GatewaySlotModuleData();
            // The slots are read once and reused. The pair lookup below must hand out the same
            // wrapper instances that go into data.Slots, because a fresh Slots read would give
            // keys that are not in the list.
            List<Slot> slots = Slots.ToList();
            data.Slots.AddRange(slots);
            data.Modules.AddRange(Modules);
            // Empty slots get no pair.
            foreach (SlotModule pair in SlotModulePairs.Where(p => p.ModuleEntry != null))
            {
                // Matched by Nr because pair.Slot is a different wrapper instance than the ones in
                // the list.
                Slot slot = slots.FirstOrDefault(s => s.Nr == pair.Slot.Nr);
                if (slot != null)
                {
                    data.Pairs[slot] = pair.ModuleEntry;
                }
            }
            return data;
        }

        public override bool ApplySlot(GatewaySlot slot, GatewayModuleEntry moduleEntry, bool skipUpdateDependencies = false)
        {
            // A slot or entry from another gateway type casts to null, and the call then returns
            // false.
            var mdpSlot = slot as Slot;
            var mdpEntry = moduleEntry as ModuleEntry;
            // The entry's own name becomes the module's name.
            if (!ApplySlot(mdpSlot, mdpEntry, mdpEntry != null ? mdpEntry.Name : null))
            {
                return false;
            }
            // Dependencies are updated only after a successful apply; skipUpdateDependencies
            // leaves that to the caller.
            UpdateGatewayDependencies(skipUpdateDependencies);
            return true;
        }

        public override bool ClearSlot(GatewaySlot slot, bool skipUpdateDependencies = false)
        {
            // Clearing through the gateway never moves later assignments and collects no moved
            // assignments (null).
            if (!ClearSlot(slot as Slot, null, false))
            {
                return false;
            }
            UpdateGatewayDependencies(skipUpdateDependencies);
            return true;
        }

        #endregion
    }
}
