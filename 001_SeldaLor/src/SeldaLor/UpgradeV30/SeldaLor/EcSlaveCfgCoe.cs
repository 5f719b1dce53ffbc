/*
 * Presents one EcSlave's ENI CoE data as editable lists of InitCmd objects and as a lazily built
 * tree of OdEntry and OdSubEntry objects. Init commands are copied from the ENI slave on first
 * access. Add, edit, move and remove change the local list first, then call WriteInitCmds, which
 * hands both lists to EcListHelper.Update with a CoeListModifier to push the differences into the
 * ENI data. When something changed, WriteInitCmds raises a notification and updates the slave's
 * dependencies. Read runs the same sync in the other direction, from the ENI data into the local
 * list. ENI init commands that the CoE data reports as generated-only are left in place when edits
 * or removals reach them.
 */
namespace SeldaLor.UpgradeV30.SeldaLor
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Serialization;
    using global::EcEniEngine;
    using App.Outline;
    
    /// <summary>
    /// Helper Class for the Slave Configuration
    /// </summary>
    public class EcSlaveCfgCoe
    {
        /// <summary>
        /// The slave whose ENI CoE data is read and written. Every access goes through
        /// GetEniSlave() at the time of use.
        /// </summary>
        private readonly EcSlave _slave;
        /// <summary>
        /// Created once in the constructor and bound to the ENI slave returned at that moment. It
        /// is reused by every Read and WriteInitCmds call.
        /// </summary>
        private readonly CoeListModifier _adapter;

        /// <summary>
        /// Null means the init commands have not been copied yet. The InitCmds getter and Read both
        /// fill it on demand.
        /// </summary>
        private List<InitCmd> _initCmds;
        /// <summary>
        /// Null means the OD snapshot must be rebuilt on the next OdEntries access. Read resets it
        /// to null when the ENI entry count no longer matches.
        /// </summary>
        private List<OdEntry> _odEntries;

        /// <summary>
        /// The getter never returns null after the first access, because Read creates the list when
        /// the field is empty.
        /// </summary>
        public List<InitCmd> InitCmds {
            get {
                if (this._initCmds == null)
                {
                    this.Read();
                }

                return this._initCmds;
            }

            // Replaces the local list outright. WriteInitCmds uses this setter before syncing, so
            // the list passed in becomes the one later operations modify.
            set {
                this._initCmds = value;
            }
        }

        /// <summary>
        /// Builds a detached snapshot of the ENI object dictionary on first access. Each ENI entry
        /// and sub entry is copied into a new OdEntry or OdSubEntry. Later changes to these copies
        /// are not written back.
        /// </summary>
        public List<OdEntry> OdEntries {
            get {
                if (this._odEntries == null)
                {
                    this._odEntries = new List<OdEntry>();
                    foreach (var eniOdEntry in this._slave.GetEniSlave().CoeData.OdEntries)
                    {
                        var odEntry = new OdEntry
                        {
                            Name = eniOdEntry.Name,
                            Index = eniOdEntry.Index,
                        };

                        foreach (var eniOdSubEntry in eniOdEntry.SubEntries)
                        {
                            // The ENI sub entry is kept inside the copy so the value conversion
                            // methods further down can delegate to it.
                            var odSubEntry = new OdSubEntry(eniOdSubEntry)
                                {
                                    Parent = odEntry,
                                    Name = eniOdSubEntry.Name,
                                    SubIndex = eniOdSubEntry.SubIndex,
                                    Value = eniOdSubEntry.Value,
                                    TypeAsString = eniOdSubEntry.TypeAsString,
                                    Unit = eniOdSubEntry.Unit,
                                };
                            // The enum labels, flags and data type have internal setters only, so
                            // they are assigned here instead of in the object initializer.
                            odSubEntry.SetFlagItems(eniOdSubEntry.GetEnumValues());
                            odSubEntry.ValueAsString = eniOdSubEntry.ValueAsString;
                            odSubEntry.SetDataType(eniOdSubEntry.GetDataType());
                            odSubEntry.SetFlags(eniOdSubEntry.Flags);
                            odSubEntry.FlagsAsString = eniOdSubEntry.FlagsAsString;
                            odEntry.SubEntries.Add(odSubEntry);
                        }

                        this._odEntries.Add(odEntry);
                    }
                }

                return this._odEntries;
            }

            set {
                this._odEntries = value;
            }
        }

        /// <summary>
        /// Private so that instances come only from Create, which checks the slave argument first.
        /// </summary>
        private EcSlaveCfgCoe(EcSlave slave)
        {
            this._slave = slave;
            this._adapter = new CoeListModifier(
                this._slave,
                this._slave.GetEniSlave());
        }

        /// <summary>
        /// Returns null instead of throwing when the slave argument check fails, so callers must
        /// handle a null result.
        /// </summary>
        public static EcSlaveCfgCoe Create(EcSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave"))
            {
                return null;
            }

            return new EcSlaveCfgCoe(slave);
        }

        /// <summary>
        /// On the first call, copies every ENI init command into a new local list. On later calls,
        /// passes the ENI list as source and the wrapped local list as target to
        /// EcListHelper.Update, so the modifier's ENI-to-local branches apply. Either way, it then
        /// decides whether the OD snapshot must be dropped.
        /// </summary>
        public void Read()
        {
            if (this._initCmds == null)
            {
                this._initCmds = new List<InitCmd>();
                foreach (var eniInitCmd in this._slave.GetEniSlave().CoeData.InitCmds)
                {
                    var initCmd = new InitCmd
                        {
                            Fixed = eniInitCmd.Fixed,
                            CompleteAccess = eniInitCmd.CompleteAccess,
                            Ccs = eniInitCmd.Ccs,
                            Index = eniInitCmd.Index,
                            SubIndex = eniInitCmd.SubIndex,
                            Data = eniInitCmd.Data,
                            Comment = eniInitCmd.Comment,
                        };
                    foreach (var transition in eniInitCmd.Transition)
                    {
                        // The cast converts by underlying numeric value, so the two ETransition
                        // enums must keep matching numbers for each state transition.
                        initCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);
                    }

                    this._initCmds.Add(initCmd);    
                }
            }
            else
            {
                // The local list is already non-null here, so reading InitCmds does not re-enter
                // Read.
                EcListHelper.Update(this._adapter, new EcEniSlaveCoe.ItemListInitCmd(this._slave.GetEniSlave().CoeData.InitCmds), new InitCmdListWrapper(this.InitCmds));
            }

            // The snapshot is invalidated only by a change in the number of entries. For example,
            // 5 cached entries against 6 in the ENI data clears it, but edits that keep the count
            // at 5 leave the old copies in use.
            if (this._odEntries != null && this._odEntries.Count != this._slave.GetEniSlave().CoeData.OdEntries.Count)
            {
                this._odEntries = null;
            }
        }

        /// <summary>
        /// Matches only on Index and SubIndex and returns the first hit. Returns null when nothing
        /// matches or when either argument check fails.
        /// </summary>
        internal static EcEniSlaveCoe.InitCmd FindEniInitCmd(EcEniSlave parentSlave, InitCmd initCmd)
        {
            if (EcResources.Logger.InternalError.AssertArgument(parentSlave != null, "parentEniSlave"))
            {
                return null;
            }

            if (EcResources.Logger.InternalError.AssertArgument(initCmd != null, "initCmd"))
            {
                return null;
            }

            // For example, a local command with Index 0x1C12 and SubIndex 0 maps to the first ENI
            // command carrying 0x1C12 and 0. Two ENI commands with the same pair cannot be told
            // apart here.
            return parentSlave.CoeData.InitCmds.FirstOrDefault(eniInitCmd => eniInitCmd.Index == initCmd.Index && eniInitCmd.SubIndex == initCmd.SubIndex);
        }

        /// <summary>
        /// Converts a <see cref="InitCmd"/> to a <see cref="EcEniSlaveCoe.InitCmd"/>; this method does <b>not</b> lookup an existing ENI equivalent.
        /// </summary>
        internal static EcEniSlaveCoe.InitCmd ToEniInitCmd(InitCmd initCmd)
        {
            if (EcResources.Logger.InternalError.AssertArgument(initCmd != null, "initCmd"))
            {
                return null;
            }

            var eniInitcmd = new EcEniSlaveCoe.InitCmd
            {
                Fixed = initCmd.Fixed,
                CompleteAccess = initCmd.CompleteAccess,
                Ccs = initCmd.Ccs,
                Index = initCmd.Index,
                SubIndex = initCmd.SubIndex,
                Data = initCmd.Data,
                Comment = initCmd.Comment,
            };
            foreach (var transition in initCmd.Transition)
            {
                eniInitcmd.Transition.Add((EcEniSlaveInitCmd.ETransition)transition);
            }

            return eniInitcmd;
        }

        /// <summary>
        /// Converts an <see cref="EcEniSlaveCoe.InitCmd"/> to a <see cref="InitCmd"/>; this method does <b>not</b> lookup an existing ENI equivalent.
        /// </summary>
        internal static InitCmd ToInitCmd(EcEniSlaveCoe.InitCmd initCmd)
        {
            if (EcResources.Logger.InternalError.AssertArgument(initCmd != null, "initCmd"))
            {
                return null;
            }

            var result = new InitCmd
                {
                    Fixed = initCmd.Fixed,
                    CompleteAccess = initCmd.CompleteAccess,
                    Ccs = initCmd.Ccs,
                    Index = initCmd.Index,
                    SubIndex = initCmd.SubIndex,
                    Data = initCmd.Data,
                    Comment = initCmd.Comment,
                };
            foreach (var transition in initCmd.Transition)
            {
                result.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);
            }

            return result;
        }

        /// <summary>
        /// Add a new Initcmd 
        /// </summary>
        public bool AddInitCmd(InitCmd initCmd)
        {
            this.InitCmds.Add(initCmd);
            return this.WriteInitCmds(this.InitCmds);
        }

        /// <summary>
        /// Edit an existing InitCmd
        /// </summary>
        public bool EditInitCmd(InitCmd initCmd)
        {
            if (!this.InitCmds.Contains(initCmd))
            {
                return false;
            }

            return this.WriteInitCmds(this.InitCmds);
        }

        /// <summary>
        /// Can the Init Cmd be moved by x steps?
        /// </summary>
        public bool CanMoveInitCmd(InitCmd initCmd, int step)
        {
            return this.MoveInitCmdCore(initCmd, step, true);
        }

        /// <summary>
        /// Move the init Cmd by the given number of steps
        /// </summary>
        public void MoveInitCmd2(InitCmd initCmd, int step)
        {
            EcResources.Logger.InternalError.Assert(this.MoveInitCmdCore(initCmd, step), string.Format("Moving InitCmd '{0}' by {1} failed", initCmd != null ? initCmd.GenerateName() : null, step));
        }

        /// <summary>
        /// Move the init Cmd by the given number of steps
        /// </summary>
        ///  <param name="tryOnly">if set, the method will not execute a move but only return if the 
        /// move would be possible.</param>
        [System.Obsolete("MoveInitCmd is deprecated, please use MoveInitCmd2 instead.")]
        public bool MoveInitCmd(InitCmd initCmd, int step, bool tryOnly = false)
        {
            return this.MoveInitCmdCore(initCmd, step, tryOnly);
        }

        /// <summary>
        /// Shared by all move entry points. The try branch asks EcListHelper whether the move is
        /// possible and rejects it if any affected command is Fixed. The real branch moves the item
        /// and syncs the list; the Fixed check runs only in the try branch.
        /// </summary>
        private bool MoveInitCmdCore(InitCmd initCmd, int step, bool tryOnly = false)
        {
            if (EcResources.Logger.InternalError.AssertArgument(initCmd != null, "initCmd"))
            {
                return false;
            }

            if (tryOnly)
            {
                var changedItems = new List<InitCmd>();

                // CanMoveItem fills changedItems with the commands it reports as affected by the
                // move. The Fixed test below looks only at that collected set.
                if (!EcListHelper.CanMoveItem(this.InitCmds, initCmd, step, changedItems))
                {
                    return false;
                }

                if (changedItems.Any(cmd => cmd.Fixed)) // Must not change 'Fixed' InitCmds
                {
                    return false;
                }

                return true;
            }
            else
            {
                // After a successful move the whole list is synced. A sync failure is returned as
                // false even though the local order has already changed.
                if (!EcListHelper.MoveItem(this.InitCmds, initCmd, step))
                {
                    return false;
                }

                return this.WriteInitCmds(this.InitCmds);
            }
        }

        /// <summary>
        /// Remove an Init Cmd
        /// </summary>
        public bool RemoveInitCmd(InitCmd initCmd)
        {
            if (!this.InitCmds.Contains(initCmd))
            {
                return false;
            }

            this.InitCmds.Remove(initCmd);
            return this.WriteInitCmds(this.InitCmds);
        }

        /// <summary>
        /// Applies changes made to a given list of <see cref="InitCmd"/>s. New items may be added. 
        /// </summary>
        public bool WriteInitCmds(List<InitCmd> initCmds, bool skipUpdateDependencies = false)
        {
            this.InitCmds = initCmds;
            bool hasChanged;
            if (!EcListHelper.Update(this._adapter, new InitCmdListWrapper(this.InitCmds), new EcEniSlaveCoe.ItemListInitCmd(this._slave.GetEniSlave().CoeData.InitCmds), out hasChanged))
            {
                return false;
            }

            if (hasChanged)
            {
                this._slave.Device.GetEventNotifier().Notify(NotificationCode.EOnInitCmdTabChanged, null);
                this._slave.UpdateSlaveDependencies(skipUpdateDependencies);
            }

            return true;
        }

        /// <summary>
        /// Returns false when the command has no ENI counterpart with the same Index and SubIndex.
        /// Otherwise asks the ENI CoE data about the matched command.
        /// </summary>
        public bool IsGeneratedOnlyInitCmd(InitCmd initCmd)
        {
            var eniInitCmd = FindEniInitCmd(this._slave.GetEniSlave(), initCmd);
            if (eniInitCmd == null)
            {
                return false;
            }

            return this._slave.GetEniSlave().CoeData.IsGeneratedOnlyInitCmd(eniInitCmd);
        }

        /// <summary>
        /// Exposes a List&lt;InitCmd&gt; through the IItemList interface that EcListHelper works
        /// on. Every operation acts directly on the wrapped list, so changes made through the
        /// wrapper appear in the list owned by EcSlaveCfgCoe.
        /// </summary>
        internal class InitCmdListWrapper : EcListHelper.IItemList
        {
            private readonly List<InitCmd> _list;

            public InitCmdListWrapper(List<InitCmd> list)
            {
                // Throws instead of returning when the list check fails, because a wrapper without
                // a list could not serve any call.
                if (EcResources.Logger.InternalError.AssertListArgument(list, "list"))
                {
                    throw new System.ArgumentNullException("list");
                }

                this._list = list;
            }

            /// <summary>
            /// Relies on the base class EcSlaveCfgInitCmd making InitCmd usable as an
            /// EcListHelper.IItem.
            /// </summary>
            public EcListHelper.IItem Get(int index)
            {
                return this._list[index];
            }

            public int Size()
            {
                return this._list.Count;
            }

            public void Clear()
            {
                this._list.Clear();
            }

            public void Add(InitCmd initCmd)
            {
                this._list.Add(initCmd);
            }

            public void AddRange(IEnumerable<InitCmd> initCmds)
            {
                this._list.AddRange(initCmds);
            }

            public void Remove(InitCmd initCmd)
            {
                this._list.Remove(initCmd);
            }
        }

        /// <summary>
        /// Carries out the item-level changes that EcListHelper.Update asks for, in both
        /// directions. Each method picks its direction from the runtime types of its arguments:
        /// local InitCmd objects go to the ENI CoE data, and ENI InitCmd objects go to the local
        /// wrapper. Any other combination returns false.
        /// </summary>
        internal class CoeListModifier : EcListHelper.IItemListModifier
        {
            private readonly EcSlave _slave;
            private readonly EcEniSlave _eniSlave;

            public CoeListModifier(EcSlave slave, EcEniSlave eniSlave)
            {
                if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave"))
                {
                    throw new System.ArgumentNullException("slave");
                }

                if (EcResources.Logger.InternalError.AssertArgument(eniSlave != null, "eniSlave"))
                {
                    throw new System.ArgumentNullException("eniSlave");
                }

                this._slave = slave;
                this._eniSlave = eniSlave;
            }

            /// <summary>
            /// When the new item is a local command, it is copied into a new ENI command and added
            /// through CoeData.AddInitCmd, and that call's result is returned. When the new item is
            /// an ENI command and the list is the local wrapper, a local copy is appended and true
            /// is returned.
            /// </summary>
            public bool AddListItem(EcListHelper.IItemList list, EcListHelper.IItem newItem)
            {
                if (newItem is InitCmd)
                {
                    var newInitCmd = newItem as InitCmd;

                    var newEniInitCmd = new EcEniSlaveCoe.InitCmd
                    {
                        Fixed = newInitCmd.Fixed,
                        CompleteAccess = newInitCmd.CompleteAccess,
                        Ccs = newInitCmd.Ccs,
                        Index = newInitCmd.Index,
                        SubIndex = newInitCmd.SubIndex,
                        Data = newInitCmd.Data,
                        Comment = newInitCmd.Comment,
                    };
                    foreach (var transition in newInitCmd.Transition)
                    {
                        newEniInitCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)transition);
                    }

                    return this._eniSlave.CoeData.AddInitCmd(newEniInitCmd);
                }
                else if (list is InitCmdListWrapper && newItem is EcEniSlaveCoe.InitCmd)
                {
                    var initCmdList = list as InitCmdListWrapper;
                    var newEniInitCmd = newItem as EcEniSlaveCoe.InitCmd;

                    var newInitCmd = new InitCmd
                        {
                            Fixed = newEniInitCmd.Fixed,
                            CompleteAccess = newEniInitCmd.CompleteAccess,
                            Ccs = newEniInitCmd.Ccs,
                            Index = newEniInitCmd.Index,
                            SubIndex = newEniInitCmd.SubIndex,
                            Data = newEniInitCmd.Data,
                            Comment = newEniInitCmd.Comment,
                        };
                    foreach (var transition in newEniInitCmd.Transition)
                    {
                        newInitCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);
                    }

                    initCmdList.Add(newInitCmd);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// The item types decide the direction: a local item paired with an ENI item writes
            /// into the ENI data, and the reverse pairing writes into the local object. For
            /// generated-only ENI commands, the method reports success without changing them, so
            /// the sync treats them as handled. In the second branch the parameter names are
            /// reused, with eniItem holding the local object being overwritten.
            /// </summary>
            public bool EditListItem(EcListHelper.IItem uiItem, EcListHelper.IItem eniItem)
            {
                if (uiItem is InitCmd && eniItem is EcEniSlaveCoe.InitCmd)
                {
                    var uiInitCmd = uiItem as InitCmd;
                    var eniInitCmd = eniItem as EcEniSlaveCoe.InitCmd;
                    if (this._eniSlave.CoeData.IsGeneratedOnlyInitCmd(eniInitCmd))
                    {
                        return true;
                    }

                    eniInitCmd.Fixed = uiInitCmd.Fixed;
                    eniInitCmd.CompleteAccess = uiInitCmd.CompleteAccess;
                    eniInitCmd.Ccs = uiInitCmd.Ccs;
                    eniInitCmd.Index = uiInitCmd.Index;
                    eniInitCmd.SubIndex = uiInitCmd.SubIndex;
                    eniInitCmd.Comment = uiInitCmd.Comment;
                    eniInitCmd.Data = uiInitCmd.Data;
                    // Cleared before refilling so that transitions removed on the source side do
                    // not remain on the target.
                    eniInitCmd.Transition.Clear();
                    foreach (var transition in uiInitCmd.Transition)
                    {
                        eniInitCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)transition);
                    }

                    // Fields are assigned on the ENI object before EditInitCmd is called, so the
                    // ENI data sees the finished state.
                    return this._eniSlave.CoeData.EditInitCmd(eniInitCmd);
                }
                else if (uiItem is EcEniSlaveCoe.InitCmd && eniItem is InitCmd)
                {
                    var uiInitCmd = uiItem as EcEniSlaveCoe.InitCmd;
                    var eniInitCmd = eniItem as InitCmd;

                    eniInitCmd.Fixed = uiInitCmd.Fixed;
                    eniInitCmd.CompleteAccess = uiInitCmd.CompleteAccess;
                    eniInitCmd.Ccs = uiInitCmd.Ccs;
                    eniInitCmd.Index = uiInitCmd.Index;
                    eniInitCmd.SubIndex = uiInitCmd.SubIndex;
                    eniInitCmd.Comment = uiInitCmd.Comment;
                    eniInitCmd.Data = uiInitCmd.Data;
                    eniInitCmd.Transition.Clear();
                    foreach (var transition in uiInitCmd.Transition)
                    {
                        eniInitCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Generated-only ENI commands are not removed, but true is still returned so the sync
            /// continues. A local command is removed from the wrapper and always reported as
            /// success.
            /// </summary>
            public bool RemoveListItem(EcListHelper.IItemList list, EcListHelper.IItem item)
            {
                if (item is EcEniSlaveCoe.InitCmd)
                {
                    var eniInitTmd = item as EcEniSlaveCoe.InitCmd;
                    if (this._eniSlave.CoeData.IsGeneratedOnlyInitCmd(eniInitTmd))
                    {
                        return true;
                    }

                    return this._eniSlave.CoeData.RemoveInitCmd(eniInitTmd);
                }
                else if (list is InitCmdListWrapper && item is InitCmd)
                {
                    var initCmdList = list as InitCmdListWrapper;
                    var initCmd = item as InitCmd;
                    initCmdList.Remove(initCmd);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Delegates the comparison to EcListHelper.PropertiesEquals and passes the name
            /// "Parent" as its extra argument.
            /// </summary>
            public bool EqualsListItem(EcListHelper.IItem a, EcListHelper.IItem b)
            {
                return EcListHelper.PropertiesEquals(a, b, "Parent");
            }

            /// <summary>
            /// Applies an ordering to a whole list. For the ENI side, the ordered items are handed
            /// to CoeData.MoveInitCmds. For the local wrapper, the list is cleared and refilled in
            /// the given order.
            /// </summary>
            public bool UpdateListItems(EcListHelper.IItem[] eniList, EcListHelper.IItemList list)
            {
                if (list is EcEniSlaveCoe.ItemListInitCmd)
                {
                    // The as-cast turns items of any other type into null in the sequence given to
                    // MoveInitCmds.
                    this._eniSlave.CoeData.MoveInitCmds(eniList.Select(item => item as EcEniSlaveCoe.InitCmd));
                    return true;
                }
                else if (list is InitCmdListWrapper)
                {
                    var initCmdList = list as InitCmdListWrapper;
                    initCmdList.Clear();
                    // The same as-cast applies here, so items that are not local InitCmd objects
                    // enter the list as null.
                    initCmdList.AddRange(eniList.Select(item => item as InitCmd));
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        
        /// <summary>
        /// Gives the type the XML name CoeInitCmd for XmlSerializer.
        /// </summary>
        [XmlType("CoeInitCmd")]
        public class InitCmd : EcSlaveCfgInitCmd
        {
            private bool _fixed;
            private bool _completeAccess;
            private uint _ccs;
            private uint _index;
            private uint _subIndex;
            
            public bool Fixed
            { 
              get { return this._fixed; }
              set { this._fixed = value; }
            }

            public bool CompleteAccess
            {
                get { return this._completeAccess; }
                set { this._completeAccess = value; }
            }

            public uint Ccs
            {
                get { return this._ccs; }
                set { this._ccs = value; }
            }

            public uint Index
            {
                get { return this._index; }
                set { this._index = value; }
            }
            
            public uint SubIndex
            {
                get { return this._subIndex; }
                set { this._subIndex = value; }
            }

            public InitCmd()
            {
                // New commands start with Ccs 1 unless the caller sets another value.
                this.Ccs = 1;
            }

            /// <summary>
            /// Formats Index and SubIndex as lowercase hex without padding. For example, Index
            /// 0x1C12 with SubIndex 0 gives "0x1c12.0x0". The same text is returned by ToListItem.
            /// </summary>
            public override string GenerateName()
            {
                return string.Format(CultureInfo.InvariantCulture, "0x{0:x}.0x{1:x}", this.Index, this.SubIndex);
            }

            public override string ToListItem()
            {
                return string.Format(CultureInfo.InvariantCulture, "0x{0:x}.0x{1:x}", this.Index, this.SubIndex);
            }

            /// <summary>
            /// Joins the base hash, the two bools as "True" or "False", and the three numbers into
            /// one string without separators, then hashes that string. For example, base 42, Fixed
            /// false, CompleteAccess true, Ccs 1, Index 4096 and SubIndex 0 give
            /// "42FalseTrue140960".
            /// </summary>
            public override int ToHashItem()
            {
                return (
                        (string.Empty + 
                        base.ToHashItem() + 
                        this.Fixed.ToString() + 
                        this.CompleteAccess.ToString() + 
                        this.Ccs +
                        this.Index +
                        this.SubIndex)).GetHashCode();
            }
        }

        /// <summary>
        /// One object dictionary index with its sub entries, as copied by the OdEntries getter.
        /// </summary>
        public class OdEntry
        {
            private string _name;
            private uint _index;
            private List<OdSubEntry> _subEntries;
            
            public string Name
            {
                get { return this._name; }
                set { this._name = value; }
            }

            public uint Index
            {
                get { return this._index; }
                set { this._index = value; }
            }

            public List<OdSubEntry> SubEntries
            {
                get { return this._subEntries; }
                set { this._subEntries = value; }
            }

            public OdEntry()
            {
                // Starts with an empty list so the OdEntries builder can add sub entries directly.
                this.SubEntries = new List<OdSubEntry>();
            }

            public override string ToString()
            {
                // For example, Index 0x1000 named "Device type" with one sub entry gives "Index
                // 0x1000: 'Device type' (1 SubEntries)".
                return string.Format(CultureInfo.InvariantCulture, "Index 0x{0:x}: '{1}' ({2} SubEntries)", this.Index, this.Name, this.SubEntries.Count);
            }
        }

        /// <summary>
        /// Copy of one ENI object dictionary sub entry. Display values are plain properties, while
        /// data type, flags and enum labels are reachable only inside the assembly. Value
        /// conversions are delegated to the ENI sub entry passed to the constructor.
        /// </summary>
        public class OdSubEntry
        {
            /// <summary>
            /// Set only by the internal constructor. All four conversion methods below depend on
            /// it.
            /// </summary>
            private readonly EcEniSlaveCoe.CoeOdSubEntry _odSubEntry;
            private OdEntry _odEntry;
            private string _name;
            private uint _subIndex;
            private object _value;
            private string _unit;
            private string _valueAsString;
            private DataKind _dataType;
            private string _typeAsString;
            private List<EcEniSlaveCoe.ECoeOdFlags> _flags;
            private string _flagsAsString;
            private IEnumerable<Label> _flagItems;

            /// <summary>
            /// Back reference to the owning entry, set by the OdEntries builder.
            /// </summary>
            public OdEntry Parent
            {
                get { return this._odEntry; }
                set { this._odEntry = value; }
            }

            public string Name
            {
                get { return this._name; }
                set { this._name = value; }
            }

            public uint SubIndex
            {
                get { return this._subIndex; }
                set { this._subIndex = value; }
            }

            public object Value
            {
                get { return this._value;  }
                set { this._value = value; }
            }

            public string Unit
            {
                get { return this._unit; }
                set { this._unit = value; }
            }

            public string ValueAsString
            {
                get { return this._valueAsString; }
                set { this._valueAsString = value; }
            }

            internal DataKind GetDataType()
            {
                return this._dataType;
            }

            internal void SetDataType(DataKind dataType)
            {
                this._dataType = dataType;
            }

            public string TypeAsString
            {
                get { return this._typeAsString; }
                set { this._typeAsString = value; }
            }

            internal List<EcEniSlaveCoe.ECoeOdFlags> GetFlags()
            {
                return this._flags;
            }

            internal void SetFlags(List<EcEniSlaveCoe.ECoeOdFlags> flags)
            {
                this._flags = flags;
            }

            public string FlagsAsString
            {
                get { return this._flagsAsString; }
                set { this._flagsAsString = value; }
            }

            internal IEnumerable<Label> GetFlagItems()
            {
                return this._flagItems;
            }

            internal void SetFlagItems(IEnumerable<Label> flagItems)
            {
                this._flagItems = flagItems;
            }

            /// <summary>
            /// Internal, so sub entries are created only inside this assembly, such as by the
            /// OdEntries getter.
            /// </summary>
            internal OdSubEntry(EcEniSlaveCoe.CoeOdSubEntry odSubEntry)
            {
                this._odSubEntry = odSubEntry;
            }
            public override string ToString()
            {
                // For example, SubIndex 1 named "Value" with type "UDINT" gives "0x1: 'Value'
                // (UDINT)".
                return string.Format(CultureInfo.InvariantCulture, "0x{0:x}: '{1}' ({2})", this.SubIndex, this.Name, this.TypeAsString);
            }

            /// <summary>
            /// Forwards to the ENI sub entry, so the result follows that entry's data type and not
            /// the copied fields here.
            /// </summary>
            public string ValueToByteArrayString(object newValue)
            {
                return this._odSubEntry.ValueToByteArrayString(newValue);
            }

            public object ByteArrayStringToValue(string newValue)
            {
                return this._odSubEntry.ByteArrayStringToValue(newValue);
            }

            public string ValueToString(object newValue)
            {
                return this._odSubEntry.ValueToString(newValue);
            }

            public string ValueToFormattedString(object newValue)
            {
                return this._odSubEntry.ValueToFormattedString(newValue);
            }
        }
    }
}
