/*
 * Builds an editable in-memory view of one slave's XML-sourced configuration and records edits to
 * it as change-log entries on the slave's device. Create makes the object for a slave. Read then
 * reloads the source and rebuilds four structures: a flat list of PDO entries with their
 * sub-entries, an input filter tree up to four levels deep, a flat list of output filters, and the
 * slot and module catalogue with the current slot-to-module-entry pairs. Write, ApplySlot and
 * ClearSlot leave those structures untouched; each appends ChangeKind.Code137 records keyed by the
 * slave's unique id and, unless told to skip, asks the device to update dependencies. The nested
 * classes are data holders, and PairMatcher supplies the reference-equality predicates that Read
 * uses to pair slots with module entries.
 */
namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    using global::EcEniEngine;
    using App.Engine;
    using Topology;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// Wraps one EcSlave. Every read goes through the slave's ENI slave XML source, and every edit
    /// goes to the slave's device change log.
    /// </summary>
    public class EcSlaveCfgXml
    {
        /// <summary>
        /// Set once in the constructor and never replaced. Every property, Read and the three edit
        /// methods dereference it.
        /// </summary>
        private readonly EcSlave _slave;

        /// <summary>
        /// Copied from the source's IsConfigured in the constructor. Read does not refresh it, so
        /// it keeps the value seen when the instance was created.
        /// </summary>
        private bool _isSupported;

        /// <summary>
        /// Copied from the source's SourceName in the constructor. Like IsSupported, Read does not
        /// refresh it.
        /// </summary>
        private string _tabName;

        /// <summary>
        /// Starts empty. Read replaces it with a freshly built list rather than clearing it, so a
        /// list obtained before a Read keeps the old entries.
        /// </summary>
        private List<Entry> _entries;

        /// <summary>
        /// Created in the constructor and never replaced. Read assigns new Slots, Modules and Pairs
        /// into this same object.
        /// </summary>
        private XmlSlotMod _slotModData;

        /// <summary>
        /// Created in the constructor. Read writes FilterCollection and NoParentCollection into
        /// whatever object this field holds at that moment.
        /// </summary>
        private XmlFilter _filterData;

        public bool IsSupported
        {
            get
            {
                return this._isSupported;
            }
            private set
            {
                this._isSupported = value;
            }
        }

        public string TabName
        {
            get
            {
                return this._tabName;
            }
            private set
            {
                this._tabName = value;
            }
        }

        /// <summary>
        /// Top-level PDO entries from the last successful Read, in source order. Before any Read it
        /// is an empty list, never null.
        /// </summary>
        public List<Entry> Entries
        {
            get
            {
                return this._entries;
            }
            private set
            {
                this._entries = value;
            }
        }

        /// <summary>
        /// Indicates whether the corresponding parent slave is activated.
        /// </summary>
        public bool IsActivated
        {
            // Evaluated against the live source on every access, with no caching. It yields false
            // when the XML source is null, and the short-circuit stops IsModeActive from being
            // read in that case.
            get
            {
                return this._slave.GetEniSlave().GetXmlSlaveSource() != null && this._slave.GetEniSlave().GetXmlSlaveSource().IsModeActive;
            }
        }

        /// <summary>
        /// Returns false when the slave has no ENI slave. Otherwise the flag test is delegated to
        /// the source's HasFlag with the given bitmask.
        /// </summary>
        internal bool IsCompatible(SlaveConfiguration2.ConfigFlag bitmask)
        {
            if (this._slave.GetEniSlave() == null)
            {
                return false;
            }
            return this._slave.GetEniSlave().GetXmlSlaveSource().HasFlag(bitmask);
        }

        /// <summary>
        /// Only the setter is private. The XmlSlotMod object itself stays the same across Reads, so
        /// a reference held by a caller sees each new set of collections.
        /// </summary>
        public XmlSlotMod SlotModData
        {
            get
            {
                return this._slotModData;
            }
            private set
            {
                this._slotModData = value;
            }
        }

        /// <summary>
        /// Unlike the other data properties, this one has a public setter. Replacing the object
        /// here means the next Read fills the replacement, not the old one.
        /// </summary>
        public XmlFilter FilterData
        {
            get
            {
                return this._filterData;
            }
            set
            {
                this._filterData = value;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        private EcSlaveCfgXml(EcSlave slave)
        {
            // Private so that instances come only from Create, which checks the argument first.
            // Every collection starts empty and non-null, so consumers can enumerate before the
            // first Read.
            this._slave = slave;
            this._slotModData = new EcSlaveCfgXml.XmlSlotMod();
            this._filterData = new EcSlaveCfgXml.XmlFilter();
            this._entries = new List<Entry>();
            // The constructor dereferences GetEniSlave() and its XML source directly, so both must
            // exist when an instance is built.
            this.IsSupported = this._slave.GetEniSlave().GetXmlSlaveSource().IsConfigured;
            this._tabName = this._slave.GetEniSlave().GetXmlSlaveSource().SourceName;
        }

        /// <summary>
        /// Create instance of this class.
        /// </summary>
        public static EcSlaveCfgXml Create(EcSlave slave)
        {
            // AssertArgument receives the condition slave != null. A true result ends creation
            // with null, so callers of Create must handle a null return.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.Vf()))
            {
                return null;
            }
            return new EcSlaveCfgXml(slave);
        }

        /// <summary>
        /// Forwards to the XML source on every call. Nothing here caches the result.
        /// </summary>
        internal List<EcEniSlaveCoe.OdDataType> GetOdDataTypes()
        {
            return this._slave.GetEniSlave().GetXmlSlaveSource().GetOdDataTypes();
        }

        /// <summary>
        /// Read complete XML data.
        /// </summary>
        public bool Read()
        {
            // A failed Reload returns false before any field is assigned, so Entries, filter data
            // and slot data from the previous Read stay intact.
            if (!this._slave.GetEniSlave().GetXmlSlaveSource().Reload())
            {
                return false;
            }
            // Each section is built into a local collection and then assigned as a whole. Entries
            // is published before the filter and slot sections are built.
            List<Entry> entries = new List<Entry>();
            // Each PdoConfig becomes one Entry, and each of its PdoEntryConfigs becomes one
            // SubEntry in the same order. For example, a config with three entries yields an Entry
            // whose SubEntries has Count 3.
            foreach (SlaveConfiguration2.PdoConfig coeInfo in this._slave.GetEniSlave().GetXmlSlaveSource().PdoConfigs)
            {
                var coeEntry = new Entry();
                {
                    coeEntry.Index = coeInfo.Index;
                    coeEntry.Name = coeInfo.Name;
                    // Entry.Visible takes the config's IsMandatory flag, while SubEntry.Visible
                    // below takes each entry's IsEnabled flag.
                    coeEntry.Visible = coeInfo.IsMandatory;
                    foreach (SlaveConfiguration2.PdoEntryConfig singleCoeInfo in coeInfo.Entries)
                    {
                        SubEntry subEntry = new SubEntry();
                        // The back-reference is needed by Write, which uses Parent.Index and the
                        // sub-entry's position in Parent.SubEntries to build its change record.
                        subEntry.Parent = coeEntry;
                        subEntry.Name = singleCoeInfo.Name;
                        subEntry.Type = singleCoeInfo.DataType;
                        subEntry.BitSize = singleCoeInfo.BitSize;
                        // ReadOnly comes from IsSpecialType, and the object Value and string
                        // ValueAsString are filled from two separate source members.
                        subEntry.ReadOnly = singleCoeInfo.IsSpecialType;
                        subEntry.Value = singleCoeInfo.ValueObject;
                        subEntry.ValueAsString = singleCoeInfo.Value;
                        // The options list is stored through SetDataItems as the same reference
                        // the source supplies.
                        subEntry.SetDataItems(singleCoeInfo.Options);
                        subEntry.Visible = singleCoeInfo.IsEnabled;
                        coeEntry.SubEntries.Add(subEntry);
                    }
                    entries.Add(coeEntry);
                }
            }
            this.Entries = entries;
            List<Filter> filterCollection = new List<Filter>();
            // Input groups become a filter tree that is walked explicitly to four levels: top
            // level, child, grandchild and nested. Children of the fourth level are not visited.
            // Each level maps Index to Id, BitOffset to ParentId and IsEnabled to ReadOnly.
            foreach (SlaveConfiguration2.ProcessDataGroup nextFilter in this._slave.GetEniSlave().GetXmlSlaveSource().ProcessDataLayout.Inputs)
            {
                var filter = new Filter();
                {
                    filter.Id = nextFilter.Index;
                    filter.Name = nextFilter.Name;
                    filter.ReadOnly = nextFilter.IsEnabled;
                    filter.ParentId = nextFilter.BitOffset;
                    // Top-level input filters collect no FilterSettings; only the three lower
                    // levels copy their group's PdoConfigs. The filter is added to the list before
                    // its children are filled, which works because the list holds the reference.
                    filterCollection.Add(filter);
                    foreach (SlaveConfiguration2.ProcessDataGroup child in nextFilter.Children)
                    {
                        var childFilter = new Filter();
                        {
                            childFilter.Name = child.Name;
                            childFilter.Id = child.Index;
                            childFilter.ReadOnly = child.IsEnabled;
                            childFilter.ParentId = child.BitOffset;
                            // Each second-level filter is attached to its parent, then gets one
                            // Entry per PdoConfig of its group, mapped the same way as the flat
                            // Entries list.
                            filter.FilterChildrenCollection.Add(childFilter);
                            foreach (SlaveConfiguration2.PdoConfig containerFilterSetting in child.PdoConfigs)
                            {
                                var childSetting = new Entry();
                                {
                                    childSetting.Index = containerFilterSetting.Index;
                                    childSetting.Name = containerFilterSetting.Name;
                                    childSetting.Visible = containerFilterSetting.IsMandatory;
                                    foreach (SlaveConfiguration2.PdoEntryConfig aCoeInfo in containerFilterSetting.Entries)
                                    {
                                        var childSubEntry = new SubEntry();
                                        {
                                            childSubEntry.Name = aCoeInfo.Name;
                                            childSubEntry.BitSize = aCoeInfo.BitSize;
                                            childSubEntry.SetDataItems(aCoeInfo.Options);
                                            childSubEntry.Parent = childSetting;
                                            childSubEntry.ReadOnly = aCoeInfo.IsSpecialType;
                                            childSubEntry.Value = aCoeInfo.ValueObject;
                                            childSubEntry.ValueAsString = aCoeInfo.Value;
                                            childSubEntry.Type = aCoeInfo.DataType;
                                            childSubEntry.Visible = aCoeInfo.IsEnabled;
                                        }
                                        SubEntry subEntry = childSubEntry;
                                        childSetting.SubEntries.Add(subEntry);
                                    }
                                    childFilter.FilterSettings.Add(childSetting);
                                }
                            }
                            // Third-level groups repeat the second-level mapping and hang off the
                            // child filter.
                            foreach (SlaveConfiguration2.ProcessDataGroup child2 in child.Children)
                            {
                                var grandChildFilter = new Filter();
                                {
                                    grandChildFilter.Name = child2.Name;
                                    grandChildFilter.Id = child2.Index;
                                    grandChildFilter.ParentId = child2.BitOffset;
                                    grandChildFilter.ReadOnly = child2.IsEnabled;
                                    childFilter.FilterChildrenCollection.Add(grandChildFilter);
                                    foreach (SlaveConfiguration2.PdoConfig containerFilterSetting2 in child2.PdoConfigs)
                                    {
                                        var grandChildSetting = new Entry();
                                        {
                                            grandChildSetting.Index = containerFilterSetting2.Index;
                                            grandChildSetting.Name = containerFilterSetting2.Name;
                                            grandChildSetting.Visible = containerFilterSetting2.IsMandatory;
                                            foreach (SlaveConfiguration2.PdoEntryConfig bCoeInfo in containerFilterSetting2.Entries)
                                            {
                                                var grandChildSubEntry = new SubEntry();
                                                {
                                                    grandChildSubEntry.Name = bCoeInfo.Name;
                                                    grandChildSubEntry.BitSize = bCoeInfo.BitSize;
                                                    grandChildSubEntry.SetDataItems(bCoeInfo.Options);
                                                    grandChildSubEntry.Parent = grandChildSetting;
                                                    grandChildSubEntry.ReadOnly = bCoeInfo.IsSpecialType;
                                                    grandChildSubEntry.Value = bCoeInfo.ValueObject;
                                                    grandChildSubEntry.ValueAsString = bCoeInfo.Value;
                                                    grandChildSubEntry.Type = bCoeInfo.DataType;
                                                    grandChildSubEntry.Visible = bCoeInfo.IsEnabled;
                                                }
                                                SubEntry subEntry2 = grandChildSubEntry;
                                                grandChildSetting.SubEntries.Add(subEntry2);
                                            }
                                            grandChildFilter.FilterSettings.Add(grandChildSetting);
                                        }
                                    }
                                    // Fourth-level groups repeat the same mapping. They are the
                                    // deepest level read, so their own Children are ignored.
                                    foreach (SlaveConfiguration2.ProcessDataGroup child3 in child2.Children)
                                    {
                                        var nestedFilter = new Filter();
                                        {
                                            nestedFilter.Name = child3.Name;
                                            nestedFilter.Id = child3.Index;
                                            nestedFilter.ParentId = child3.BitOffset;
                                            nestedFilter.ReadOnly = child3.IsEnabled;
                                            grandChildFilter.FilterChildrenCollection.Add(nestedFilter);
                                            foreach (SlaveConfiguration2.PdoConfig containerFilterSetting4 in child3.PdoConfigs)
                                            {
                                                var nestedSetting = new Entry();
                                                {
                                                    nestedSetting.Index = containerFilterSetting4.Index;
                                                    nestedSetting.Name = containerFilterSetting4.Name;
                                                    nestedSetting.Visible = containerFilterSetting4.IsMandatory;
                                                    foreach (SlaveConfiguration2.PdoEntryConfig cCoeInfo in containerFilterSetting4.Entries)
                                                    {
                                                        var nestedSubEntry = new SubEntry();
                                                        {
                                                            nestedSubEntry.Name = cCoeInfo.Name;
                                                            nestedSubEntry.BitSize = cCoeInfo.BitSize;
                                                            nestedSubEntry.SetDataItems(cCoeInfo.Options);
                                                            nestedSubEntry.Parent = nestedSetting;
                                                            nestedSubEntry.ReadOnly = cCoeInfo.IsSpecialType;
                                                            nestedSubEntry.Value = cCoeInfo.ValueObject;
                                                            nestedSubEntry.ValueAsString = cCoeInfo.Value;
                                                            nestedSubEntry.Type = cCoeInfo.DataType;
                                                            nestedSubEntry.Visible = cCoeInfo.IsEnabled;
                                                        }
                                                        SubEntry subEntry5 = nestedSubEntry;
                                                        nestedSetting.SubEntries.Add(subEntry5);
                                                    }
                                                    nestedFilter.FilterSettings.Add(nestedSetting);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Writes into the existing FilterData object rather than replacing it.
            this.FilterData.FilterCollection = filterCollection;
            List<Filter> noParentCollection = new List<Filter>();
            // Output groups become a flat list: each one yields a single Filter with no
            // FilterChildrenCollection. Only its FilterSettings vary with the name test below.
            foreach (SlaveConfiguration2.ProcessDataGroup containerFilterSetting3 in this._slave.GetEniSlave().GetXmlSlaveSource().ProcessDataLayout.Outputs)
            {
                var level0Filter = new Filter();
                level0Filter.Id = containerFilterSetting3.Index;
                level0Filter.ParentId = containerFilterSetting3.BitOffset;
                level0Filter.ReadOnly = containerFilterSetting3.IsEnabled;
                level0Filter.Name = containerFilterSetting3.Name;
                // Single-argument StartsWith compares using the current culture. A group whose
                // name has the prefix supplies its own PdoConfigs as settings.
                if (level0Filter.Name.StartsWith(AppStrings.ResourceStrings.VG()))
                {
                    foreach (SlaveConfiguration2.PdoConfig current in containerFilterSetting3.PdoConfigs)
                    {
                        var entry = new Entry();
                        entry.Index = current.Index;
                        entry.Name = current.Name;
                        entry.Visible = current.IsMandatory;
                        foreach (SlaveConfiguration2.PdoEntryConfig coeInfo2 in current.Entries)
                        {
                            var settingSubEntry = new SubEntry();
                            {
                                settingSubEntry.Name = coeInfo2.Name;
                                settingSubEntry.BitSize = coeInfo2.BitSize;
                                settingSubEntry.SetDataItems(coeInfo2.Options);
                                settingSubEntry.Parent = entry;
                                settingSubEntry.ReadOnly = coeInfo2.IsSpecialType;
                                settingSubEntry.Value = coeInfo2.ValueObject;
                                settingSubEntry.ValueAsString = coeInfo2.Value;
                                settingSubEntry.Type = coeInfo2.DataType;
                                settingSubEntry.Visible = coeInfo2.IsEnabled;
                            }
                            SubEntry subEntry3 = settingSubEntry;
                            entry.SubEntries.Add(subEntry3);
                        }
                        level0Filter.FilterSettings.Add(entry);
                    }
                }
                else
                {
                    // Groups without the prefix take settings only from their first child, and any
                    // later children are ignored. Children[0] requires that such a group has at
                    // least one child.
                    foreach (SlaveConfiguration2.PdoConfig current2 in containerFilterSetting3.Children[0].PdoConfigs)
                    {
                        var entry2 = new Entry();
                        entry2.Index = current2.Index;
                        entry2.Name = current2.Name;
                        entry2.Visible = current2.IsMandatory;
                        foreach (SlaveConfiguration2.PdoEntryConfig coeInfo3 in current2.Entries)
                        {
                            var childSettingSubEntry = new SubEntry();
                            {
                                childSettingSubEntry.Name = coeInfo3.Name;
                                childSettingSubEntry.BitSize = coeInfo3.BitSize;
                                childSettingSubEntry.SetDataItems(coeInfo3.Options);
                                childSettingSubEntry.Parent = entry2;
                                childSettingSubEntry.ReadOnly = coeInfo3.IsSpecialType;
                                childSettingSubEntry.Value = coeInfo3.ValueObject;
                                childSettingSubEntry.ValueAsString = coeInfo3.Value;
                                childSettingSubEntry.Type = coeInfo3.DataType;
                                childSettingSubEntry.Visible = coeInfo3.IsEnabled;
                            }
                            SubEntry subEntry4 = childSettingSubEntry;
                            entry2.SubEntries.Add(subEntry4);
                        }
                        level0Filter.FilterSettings.Add(entry2);
                    }
                }
                noParentCollection.Add(level0Filter);
            }
            // Assigned into the same FilterData object as the input tree.
            this.FilterData.NoParentCollection = noParentCollection;
            List<Module> modules = new List<Module>();
            // Each CoeProfile becomes a Module. Each of its CoeProperties becomes a ModuleEntry,
            // with Text as Name and Segments as the Values that ApplySlot later writes.
            foreach (SlaveConfiguration2.CoeProfile moduleDescription in this._slave.GetEniSlave().GetXmlSlaveSource().CoeDictionary.Profiles)
            {
                var module = new Module();
                {
                    module.Name = moduleDescription.Name;
                    List<ModuleEntry> moduleEntries = new List<ModuleEntry>();
                    foreach (SlaveConfiguration2.CoeProperty nextModule in moduleDescription.Properties)
                    {
                        var newModuleEntry = new ModuleEntry();
                        {
                            // The originating property object is kept as Source so that
                            // PairMatcher can find this entry by reference when Pairs is rebuilt.
                            newModuleEntry.SetSource(nextModule);
                            newModuleEntry.Name = nextModule.Text;
                            newModuleEntry.Values = nextModule.Segments;
                        }
                        ModuleEntry moduleEntry = newModuleEntry;
                        moduleEntries.Add(moduleEntry);
                    }
                    // AsReadOnly wraps the list so consumers cannot add or remove entries through
                    // ModuleEntries.
                    module.ModuleEntries = moduleEntries.AsReadOnly();
                }
                modules.Add(module);
            }
            this.SlotModData.Modules = modules.AsReadOnly();
            List<Slot> slots = new List<Slot>();
            // Each CoeObject becomes a Slot and keeps the object as Source. Slot.SubEntries stays
            // at the empty collection set by its constructor.
            foreach (SlaveConfiguration2.CoeObject nextSlot in this._slave.GetEniSlave().GetXmlSlaveSource().CoeDictionary.Objects)
            {
                var newSlot = new Slot();
                {
                    newSlot.SetSource(nextSlot);
                    newSlot.Index = nextSlot.Index;
                    newSlot.Name = nextSlot.Name;
                }
                Slot item = newSlot;
                slots.Add(item);
            }
            this.SlotModData.Slots = slots.AsReadOnly();
            // Pairs is rebuilt from ObjectValues. For each object-to-property pair, it looks for
            // the slot whose Source is that exact object and the first module entry, across
            // modules in order, whose Source is that exact property. A pair is recorded only when
            // both are found. For example, if pair (A, P) matches slot S and P sits in the second
            // module, then Pairs[S] is that entry.
            Dictionary<Slot, ModuleEntry> dictionary = new Dictionary<Slot, ModuleEntry>();
            using (Dictionary<SlaveConfiguration2.CoeObject, SlaveConfiguration2.CoeProperty>.Enumerator pairEnumerator = this._slave.GetEniSlave().GetXmlSlaveSource().CoeDictionary.ObjectValues.GetEnumerator())
            {
                while (pairEnumerator.MoveNext())
                {
                    // A new matcher is created per pair so that its cached module-entry predicate
                    // is tied to that pair's property.
                    var matcher = new PairMatcher();
                    matcher.pair = pairEnumerator.Current;
                    Slot slot = this.SlotModData.Slots.FirstOrDefault(new Func<Slot, bool>(matcher.MatchesSlot));
                    ModuleEntry moduleEntry2 = null;
                    foreach (Module mod in this.SlotModData.Modules)
                    {
                        // The ?? assignment builds the predicate delegate on the first module only
                        // and reuses it for the rest. The loop stops at the first module that
                        // contains a match.
                        moduleEntry2 = mod.ModuleEntries.FirstOrDefault(matcher.moduleEntryPredicate ?? (matcher.moduleEntryPredicate = new Func<ModuleEntry, bool>(matcher.MatchesModuleEntry)));
                        if (moduleEntry2 != null)
                        {
                            break;
                        }
                    }
                    // Pairs whose object or property has no counterpart in the freshly built slots
                    // or modules are dropped silently.
                    if (slot != null && moduleEntry2 != null)
                    {
                        dictionary.Add(slot, moduleEntry2);
                    }
                }
            }
            // Slot has no Equals or GetHashCode override, so this dictionary is keyed by Slot
            // instance. Lookups must use the Slot objects produced by the same Read.
            this.SlotModData.Pairs = dictionary;
            return true;
        }

        /// <summary>
        /// Write simple subentry.
        /// </summary>
        /// <param name="subEntry"></param>
        /// <param name="newValue"></param>
        /// <param name="skipUpdateDependencies"></param>
        public bool Write(SubEntry subEntry, object newValue, bool skipUpdateDependencies = false)
        {
            // The sub-entry itself is not changed. One record is added with the slave id, the
            // parent entry's Index, the sub-entry's position in the parent's list (-1 if absent),
            // and newValue.ToString(). For example, the third sub-entry of entry 5632 set to 7
            // gives {id, 5632, 2, "7"}. newValue must be non-null for ToString.
            this._slave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code137, new object[]{this._slave.UniqueSlaveId, subEntry.Parent.Index, subEntry.Parent.SubEntries.IndexOf(subEntry), newValue.ToString()});
            // Passing true leaves the dependency update to the caller, for example after a batch
            // of writes. Every path of this method returns true.
            if (!skipUpdateDependencies)
            {
                this._slave.Device.UpdateDependencies(false);
            }
            return true;
        }

        /// <summary>
        /// Set given slot to given module entry.
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="moduleEntry"></param>
        public bool ApplySlot(Slot slot, ModuleEntry moduleEntry, bool skipUpdateDependencies = false)
        {
            // One record is written per value, and the loop index is the value position. A module
            // entry with Values of length 3 gives three records with positions 0, 1 and 2 under
            // the slot's Index. Empty Values writes none but still updates dependencies.
            for (int i = 0; i < moduleEntry.Values.Length; i++)
            {
                this._slave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code137, new object[]{this._slave.UniqueSlaveId, slot.Index, i, moduleEntry.Values[i]});
            }
            // Pairs is not updated here. Within this class, only Read rebuilds it.
            if (!skipUpdateDependencies)
            {
                this._slave.Device.UpdateDependencies(false);
            }
            return true;
        }

        /// <summary>
        /// Clears given slot.
        /// </summary>
        /// <param name="slot"></param>
        public bool ClearSlot(Slot slot, bool skipUpdateDependencies = false)
        {
            // The lookup uses the pairs held by the slave's XmlSlaveData, not this instance's
            // SlotModData. An unpaired slot returns false with no records written and no
            // dependency update.
            if (!this._slave.XmlSlaveData.SlotModData.Pairs.ContainsKey(slot))
            {
                return false;
            }
            // The currently paired entry sets how many positions are reset: one record per element
            // of its Values, each carrying the N() resource string.
            ModuleEntry currentContent = this._slave.XmlSlaveData.SlotModData.Pairs[slot];
            for (int i = 0; i < currentContent.Values.Length; i++)
            {
                this._slave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code137, new object[]{this._slave.UniqueSlaveId, slot.Index, i, AppStrings.ResourceStrings.N()});
            }
            if (!skipUpdateDependencies)
            {
                this._slave.Device.UpdateDependencies(false);
            }
            return true;
        }

        /// <summary>
        /// One PDO configuration with its ordered sub-entries. A sub-entry's position in SubEntries
        /// is the number that Write records.
        /// </summary>
        public class Entry
        {
            public uint Index;

            public string Name;

            private List<SubEntry> _subEntries;

            public bool Visible;

            public List<SubEntry> SubEntries
            {
                get
                {
                    return this._subEntries;
                }
                set
                {
                    this._subEntries = value;
                }
            }

            /// <summary>
            /// SubEntries is never null after construction, so Read and other callers can Add
            /// without checking.
            /// </summary>
            public Entry()
            {
                this.SubEntries = new List<SubEntry>();
            }
        }

        /// <summary>
        /// One value within an Entry. Value and ValueAsString are independent fields, and setting
        /// one does not update the other.
        /// </summary>
        public class SubEntry
        {
            private Entry _parent;

            public string Name;

            public string Type;

            public uint BitSize;

            public bool ReadOnly;

            private object _value;

            private string _valueAsString;

            /// <summary>
            /// Option list held by reference. It stays null until SetDataItems is called.
            /// </summary>
            private List<SlaveConfiguration2.KeyValueOption> _enumInfoItems;

            /// <summary>
            /// Filled from the source's IsEnabled flag in every branch of Read.
            /// </summary>
            public bool Visible;

            public Entry Parent
            {
                get
                {
                    return this._parent;
                }
                set
                {
                    this._parent = value;
                }
            }

            public object Value
            {
                get
                {
                    return this._value;
                }
                set
                {
                    this._value = value;
                }
            }

            public string ValueAsString
            {
                get
                {
                    return this._valueAsString;
                }
                set
                {
                    this._valueAsString = value;
                }
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal List<SlaveConfiguration2.KeyValueOption> GetDataItems()
            {
                return this._enumInfoItems;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal void SetDataItems(List<SlaveConfiguration2.KeyValueOption> value)
            {
                this._enumInfoItems = value;
            }
        }

        /// <summary>
        /// One configurable position from the CoE object list. Its identity is the instance itself,
        /// which is what Pairs and ClearSlot rely on.
        /// </summary>
        public class Slot
        {
            /// <summary>
            /// Holds the source CoeObject. PairMatcher compares it by reference.
            /// </summary>
            private object _content;

            private uint _index;

            private string _name;

            private ReadOnlyCollection<SubEntry> _subEntries;

            [System.Runtime.CompilerServices.SpecialName]
            internal object GetSource()
            {
                return this._content;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal void SetSource(object value)
            {
                this._content = value;
            }

            public uint Index
            {
                get
                {
                    return this._index;
                }
                set
                {
                    this._index = value;
                }
            }

            public string Name
            {
                get
                {
                    return this._name;
                }
                set
                {
                    this._name = value;
                }
            }

            public ReadOnlyCollection<SubEntry> SubEntries
            {
                get
                {
                    return this._subEntries;
                }
                set
                {
                    this._subEntries = value;
                }
            }

            public Slot()
            {
                // Starts as an empty read-only collection. Read never fills it.
                this.SubEntries = new List<SubEntry>().AsReadOnly();
            }
        }

        /// <summary>
        /// A named group of ModuleEntries built from one CoeProfile.
        /// </summary>
        public class Module
        {
            private string _name;

            private ReadOnlyCollection<ModuleEntry> _moduleEntries;

            public string Name
            {
                get
                {
                    return this._name;
                }
                set
                {
                    this._name = value;
                }
            }

            public ReadOnlyCollection<ModuleEntry> ModuleEntries
            {
                get
                {
                    return this._moduleEntries;
                }
                set
                {
                    this._moduleEntries = value;
                }
            }
        }

        /// <summary>
        /// A selectable content for a slot. The length of Values sets how many change records
        /// ApplySlot and ClearSlot write.
        /// </summary>
        public class ModuleEntry
        {
            /// <summary>
            /// Holds the source CoeProperty, compared by reference when Read pairs slots with
            /// entries.
            /// </summary>
            private object _content;

            private string _name;

            private string[] _values;

            [System.Runtime.CompilerServices.SpecialName]
            internal object GetSource()
            {
                return this._content;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal void SetSource(object value)
            {
                this._content = value;
            }

            public string Name
            {
                get
                {
                    return this._name;
                }
                set
                {
                    this._name = value;
                }
            }

            public string[] Values
            {
                get
                {
                    return this._values;
                }
                set
                {
                    this._values = value;
                }
            }
        }

        /// <summary>
        /// Slot and module catalogue plus the current pairing. Read replaces all three collections
        /// together on success.
        /// </summary>
        public class XmlSlotMod
        {
            private ReadOnlyCollection<Slot> _slots;

            private ReadOnlyCollection<Module> _modules;

            /// <summary>
            /// The current module entry for each slot. Only slots that have a matching entry appear
            /// here.
            /// </summary>
            private Dictionary<Slot, ModuleEntry> _moduleEntryPairs;

            public ReadOnlyCollection<Slot> Slots
            {
                get
                {
                    return this._slots;
                }
                set
                {
                    this._slots = value;
                }
            }

            public ReadOnlyCollection<Module> Modules
            {
                get
                {
                    return this._modules;
                }
                set
                {
                    this._modules = value;
                }
            }

            public Dictionary<Slot, ModuleEntry> Pairs
            {
                get
                {
                    return this._moduleEntryPairs;
                }
                set
                {
                    this._moduleEntryPairs = value;
                }
            }

            /// <summary>
            /// Empty, non-null defaults so consumers can enumerate before the first Read.
            /// </summary>
            public XmlSlotMod()
            {
                this.Slots = new List<Slot>().AsReadOnly();
                this.Modules = new List<Module>().AsReadOnly();
                this.Pairs = new Dictionary<Slot, ModuleEntry>();
            }
        }

        /// <summary>
        /// Two filter views: FilterCollection is the nested input tree, and NoParentCollection is
        /// the flat list of output filters.
        /// </summary>
        public class XmlFilter
        {
            private List<Filter> _filterCollection;

            private List<Filter> _noParentCollection;

            public List<Filter> FilterCollection
            {
                get
                {
                    return this._filterCollection;
                }
                set
                {
                    this._filterCollection = value;
                }
            }

            public List<Filter> NoParentCollection
            {
                get
                {
                    return this._noParentCollection;
                }
                set
                {
                    this._noParentCollection = value;
                }
            }

            public XmlFilter()
            {
                this.FilterCollection = new List<Filter>();
                this.NoParentCollection = new List<Filter>();
            }
        }

        /// <summary>
        /// A process-data group. As Read fills it, ParentId carries the group's BitOffset and
        /// ReadOnly carries its IsEnabled flag.
        /// </summary>
        public class Filter
        {
            private string _name;

            private uint _id;

            private uint _parentId;

            private bool _readOnly;

            private List<Filter> _filterChildrenCollection;

            private List<Entry> _filterSettings;

            public string Name
            {
                get
                {
                    return this._name;
                }
                set
                {
                    this._name = value;
                }
            }

            public uint Id
            {
                get
                {
                    return this._id;
                }
                set
                {
                    this._id = value;
                }
            }

            public uint ParentId
            {
                get
                {
                    return this._parentId;
                }
                set
                {
                    this._parentId = value;
                }
            }

            public bool ReadOnly
            {
                get
                {
                    return this._readOnly;
                }
                set
                {
                    this._readOnly = value;
                }
            }

            public List<Filter> FilterChildrenCollection
            {
                get
                {
                    return this._filterChildrenCollection;
                }
                set
                {
                    this._filterChildrenCollection = value;
                }
            }

            public List<Entry> FilterSettings
            {
                get
                {
                    return this._filterSettings;
                }
                set
                {
                    this._filterSettings = value;
                }
            }

            /// <summary>
            /// Both lists start empty, so output filters, which get no children, still expose a
            /// non-null FilterChildrenCollection.
            /// </summary>
            public Filter()
            {
                this.FilterChildrenCollection = new List<Filter>();
                this.FilterSettings = new List<Entry>();
            }
        }

        /// <summary>
        /// Holds one ObjectValues pair for Read and matches slots and module entries to it by
        /// reference.
        /// </summary>
        private sealed class PairMatcher
        {
            public KeyValuePair<SlaveConfiguration2.CoeObject, SlaveConfiguration2.CoeProperty> pair;

            /// <summary>
            /// Lazily set by Read on first use for this pair, so one delegate serves every module
            /// searched.
            /// </summary>
            public Func<ModuleEntry, bool> moduleEntryPredicate;

            internal bool MatchesSlot(Slot item)
            {
                // GetSource returns object, so == here is reference equality: only the exact
                // CoeObject instance matches.
                return item.GetSource() == (object)this.pair.Key;
            }

            internal bool MatchesModuleEntry(ModuleEntry item)
            {
                return item.GetSource() == (object)this.pair.Value;
            }
        }
    }
}
