/*
 * Keeps a slave's SoE configuration as a local model that is kept in step with the slave's ENI
 * data. The InitCmds list is the working copy: Read rebuilds it from the ENI init commands, and
 * every add, edit, move or remove changes it and then calls WriteInitCmds. WriteInitCmds has
 * EcListHelper.Update reconcile the local list against the ENI list, and the nested Modifier
 * converts items between the two types in whichever direction is needed. OdEntries is a read-only
 * style snapshot of the ENI object dictionary, built on first access and dropped by Read when the
 * ENI entry count changes. OfflineOdEditor sits on top and stores per-entry edited values as init
 * commands in the slave's SoeData, caching its last lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using EcEniEngine;
using EcResources;
using Logger = EcResources.Logger;

namespace SeldaLor
{
    /// <summary>
    /// One instance serves one slave and is built only through Create. The slave reference and the
    /// Modifier bound to that slave's ENI data are fixed for the instance's lifetime.
    /// </summary>
    public class EcSlaveCfgSoe
    {
        /// <summary>
        /// Supplies the ENI data, the device notifier and the dependency update that WriteInitCmds
        /// triggers.
        /// </summary>
        private readonly EcSlave _slave;
        /// <summary>
        /// Created once in the constructor and passed to EcListHelper.Update on every WriteInitCmds
        /// call, so all reconciling writes go to the same ENI slave.
        /// </summary>
        private readonly Modifier _modifier;
        /// <summary>
        /// Null means "not built yet"; the OdEntries getter fills it on demand, and Read sets it
        /// back to null when the ENI entry count no longer matches.
        /// </summary>
        private List<OdEntry> _odEntries;
        private List<InitCmd> _initCmds;

        /// <summary>
        /// The setter only swaps the list reference and does not touch ENI data; only WriteInitCmds
        /// pushes local changes to the ENI side.
        /// </summary>
        public List<InitCmd> InitCmds
        {
            get { return _initCmds; }
            set { _initCmds = value; }
        }

        public List<OdEntry> OdEntries
        {
            get
            {
                // The list is built at most once until something sets the field back to null,
                // either Read or the setter.
                if (_odEntries == null)
                {
                    // build list once by request
                    _odEntries = new List<OdEntry>();
                    // Each ENI OD entry yields one OdEntry, and each of its sub entries yields one
                    // OdSubEntry linked back to the entry through Parent.
                    foreach (EcEniSlaveSoe.SoeOdEntry soeEntry in _slave.EniSlave.SoeData.OdEntries)
                    {
                        var entry = new OdEntry
                            {
                                Name = soeEntry.Name,
                                Index = soeEntry.Index
                            };
                        foreach (EcEniSlaveSoe.SoeOdSubEntry soeSubEntry in soeEntry.SubEntries)
                        {
                            // The ENI sub entry is handed to the constructor so the conversion
                            // methods can delegate to it later. The plain properties are read once
                            // here, so later ENI changes show up only after a rebuild.
                            var subEntry = new OdSubEntry(soeSubEntry)
                            {
                                Parent = entry,
                                Name = soeSubEntry.Name,
                                SubIndex = soeSubEntry.SubIndex,
                                Value = soeSubEntry.Value,
                                EnumValues = soeSubEntry.EnumValues,
                                ValueAsString = soeSubEntry.ValueAsString,
                                Type = soeSubEntry.Type,
                                TypeAsString = soeSubEntry.TypeAsString
                            };

                            entry.SubEntries.Add(subEntry);
                        }
                        _odEntries.Add(entry);
                    }
                }

                return _odEntries;
            }
            // Assigning null makes the next get rebuild the list from the ENI data.
            set { _odEntries = value; }
        }

        /// <summary>
        /// Requires a slave whose EniSlave is set, because the Modifier constructor throws
        /// ArgumentNullException otherwise.
        /// </summary>
        private EcSlaveCfgSoe(EcSlave slave)
        {
            _slave = slave;
            _modifier = new Modifier(_slave.EniSlave);
            InitCmds = new List<InitCmd>();
        }

        #region Create, Write, Read

        /// <summary>
        /// Returns null instead of an instance when the null check on slave trips, so callers must
        /// test the result.
        /// </summary>
        public static EcSlaveCfgSoe Create(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "Argument 'slave' is null"))
                return null;

            return new EcSlaveCfgSoe(slave);
        }

        /// <summary>
        /// Copies ENI to local. In both branches InitCmds gets a new list object, so a list
        /// reference obtained before the call no longer belongs to this object. Afterwards the OD
        /// cache is dropped when the ENI OD entry count differs from the cached one; a null cache
        /// stays null and is built lazily.
        /// </summary>
        public void Read()
        {
            // Read initialization commands
            if (_slave.EniSlave.SoeData.InitCmds.Count > 0)
            {
                // rebuild list
                InitCmds = new List<InitCmd>();
                foreach (EcEniSlaveSoe.InitCmd eniInitCmd in _slave.EniSlave.SoeData.InitCmds)
                {
                    var initCmd = new InitCmd
                        {
                            Data = eniInitCmd.Data,
                            Comment = eniInitCmd.Comment,
                            Idn = eniInitCmd.Idn,
                            Chn = eniInitCmd.Chn,
                            Fixed = eniInitCmd.Fixed,
                            ManualValue = eniInitCmd.ManualValue
                        };

                    // The two transition enums are converted by numeric value, so their members
                    // must share the same underlying numbers.
                    foreach (EcEniSlaveInitCmd.ETransition eniTransition in eniInitCmd.Transition)
                        initCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)eniTransition);

                    InitCmds.Add(initCmd);
                }
            }
            else
            {
                // An empty ENI list gives an empty local list rather than leaving the previous
                // local commands in place.
                InitCmds = new List<InitCmd>();
            }

            // Check for architecture changes
            if (!(_odEntries == null || _odEntries.Count == _slave.EniSlave.SoeData.OdEntries.Count))
                _odEntries = null;
        }

        /// <summary>
        /// Matches on Idn and Chn only and returns the first hit. It returns null when no ENI
        /// command matches or when either argument trips its null check.
        /// </summary>
        public static EcEniSlaveSoe.InitCmd FindEniInitCmd(EcEniSlave eniSlave, InitCmd initCmd)
        {
            if (Logger.InternalError.AssertArgument((object)eniSlave != null, "Argument 'eniSlave' is null"))
                return null;
            
            if (Logger.InternalError.AssertArgument(initCmd != null, "Argument 'initCmd' is null"))
                return null;
            
            return eniSlave.SoeData.InitCmds.FirstOrDefault(item => item.Idn == initCmd.Idn && item.Chn == initCmd.Chn);
        }

        /// <summary>
        /// Builds a detached ENI command from a local one, copying ManualValue as well; it does not
        /// add the result to any ENI list.
        /// </summary>
        public static EcEniSlaveSoe.InitCmd CreateEniInitCmd(InitCmd initCmd)
        {
            if (Logger.InternalError.AssertArgument(initCmd != null, "Argument 'initCmd' is null"))
                return null;
            
            var eniInitCmd = new EcEniSlaveSoe.InitCmd
                {
                    Chn = initCmd.Chn,
                    Idn = initCmd.Idn,
                    Data = initCmd.Data,
                    Comment = initCmd.Comment,
                    Fixed = initCmd.Fixed,
                    ManualValue = initCmd.ManualValue
                };

            foreach (EcSlaveCfgInitCmd.ETransition eniTransition in initCmd.Transition)
                eniInitCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)eniTransition);

            return eniInitCmd;
        }

        /// <summary>
        /// Despite sharing the name, this overload goes the other way and builds a local InitCmd
        /// from an ENI command.
        /// </summary>
        public static InitCmd CreateEniInitCmd(EcEniSlaveSoe.InitCmd initCmd)
        {
            if (Logger.InternalError.AssertArgument((object)initCmd != null, "Argument 'initCmd' is null"))
                return null;
            
            var eniInitCmd = new InitCmd
                {
                    Chn = initCmd.Chn,
                    Idn = initCmd.Idn,
                    Data = initCmd.Data,
                    Comment = initCmd.Comment,
                    Fixed = initCmd.Fixed,
                    ManualValue = initCmd.ManualValue
                };

            foreach (EcEniSlaveInitCmd.ETransition eniTransition in initCmd.Transition)
                eniInitCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)eniTransition);

            return eniInitCmd;
        }

        #endregion

        #region InitCmd
        /// <summary>
        /// Appends at the end and then syncs the whole list. When the sync fails the method returns
        /// false, but the item stays in the local list.
        /// </summary>
        public bool AddInitCmd(InitCmd initCmd)
        {
            InitCmds.Add(initCmd);
            return WriteInitCmds(InitCmds);
        }

        /// <summary>
        /// The caller edits the item in place beforehand; this only confirms that List.Contains
        /// finds it and then re-syncs the whole list.
        /// </summary>
        public bool EditInitCmd(InitCmd initCmd)
        {
            if (!InitCmds.Contains(initCmd))
                return false;
            
            return WriteInitCmds(InitCmds);
        }

        /// <summary>
        /// This is a dry run that never changes either list. It always refuses for IsSci slaves;
        /// otherwise it needs EcListHelper to allow the move and no item it collects to be Fixed.
        /// </summary>
        public bool CanMoveInitCmd(InitCmd initCmd, int step)
        {
            if (_slave.IsSci)
                return false;
            
            return MoveInitCmd(initCmd, step, true);
        }

        /// <summary>
        /// Performs the move unconditionally and reports a failure only through the assertion. The
        /// IsSci and Fixed checks live only in CanMoveInitCmd.
        /// </summary>
        public void MoveInitCmd(InitCmd initCmd, int step)
        {
            Logger.InternalError.Assert(MoveInitCmd(initCmd, step, false), String.Format("MoveInitCmd({0}, {1}) failed!", initCmd.GenerateName(), step));
        }

        /// <summary>
        /// With checkMoveOnly set, neither list is touched. Otherwise EcListHelper.MoveItem
        /// reorders InitCmds in place and the new order is written to ENI.
        /// </summary>
        private bool MoveInitCmd(InitCmd initCmd, int step, bool checkMoveOnly = false)
        {
            if (Logger.InternalError.AssertArgument(initCmd != null, "Argument 'initCmd' is null"))
                return false;
            
            if (checkMoveOnly)
            {
                var list = new List<InitCmd>();
                
                if (!EcListHelper.CanMoveItem(InitCmds, initCmd, step, list))
                    return false;
                
                // All returns true on an empty collection, so a move that passes over no items is
                // allowed.
                return list.All(item => !item.Fixed);
            }

            if (!EcListHelper.MoveItem(InitCmds, initCmd, step))
                return false;
            
            return WriteInitCmds(InitCmds);
        }

        /// <summary>
        /// Unknown items return false without a write; known ones are removed locally before the
        /// ENI side is reconciled.
        /// </summary>
        public bool RemoveInitCmd(InitCmd initCmd)
        {
            if (!InitCmds.Contains(initCmd))
                return false;
            
            InitCmds.Remove(initCmd);
            return WriteInitCmds(InitCmds);
        }

        /// <summary>
        /// Adopts the caller's list as InitCmds by reference, then wraps both sides in adapters for
        /// EcListHelper.Update. The notification and the dependency update run only when Update
        /// reports a change. A failed Update returns false with no notification, even though
        /// InitCmds has already been replaced.
        /// </summary>
        public bool WriteInitCmds(List<InitCmd> initCmds, bool skipUpdateDependencies = false)
        {
            InitCmds = initCmds;

            bool modified;
            if (!EcListHelper.Update(_modifier, new ItemListInitCmd(InitCmds), new EcEniSlaveSoe.ItemListInitCmd(_slave.EniSlave.SoeData.InitCmds), out modified))
                return false;

            if (modified)
            {
                // Raised only on a real change, so a sync that finds nothing to change stays
                // silent.
                _slave.Device.Notifier.Add(NotificationCode.EOnInitCmdTabChanged);
                _slave.UpdateSlaveDependencies(skipUpdateDependencies);
            }
            return true;
        }

        /// <summary>
        /// Re-runs the slave dependency update without writing anything, for callers that changed
        /// state outside WriteInitCmds.
        /// </summary>
        public void UpdateInitCmds()
        {
            _slave.UpdateSlaveDependencies(false);
        }

        #endregion

        #region Nested : Modifier

        /// <summary>
        /// Callback set for EcListHelper. Each method picks its direction from the runtime types of
        /// its arguments. A local item written into ENI goes through the EniSlave's SoeData
        /// methods, while an ENI item applied locally changes the wrapped local list. Unrecognised
        /// type pairs return false.
        /// </summary>
        public class Modifier : EcListHelper.IItemListModifier
        {
            private readonly EcEniSlave _eniSlave;

            public Modifier(EcEniSlave eniSlave)
            {
                // Throws when the null check trips, so a Modifier never holds a null ENI slave.
                if (Logger.InternalError.AssertArgument((object)eniSlave != null, "Argument 'eniSlave' is null"))
                    throw new ArgumentNullException("eniSlave");
                _eniSlave = eniSlave;
            }

            /// <summary>
            /// A local InitCmd is converted and added to the ENI data whatever list was passed. An
            /// ENI command is added to the local list only when items is the local adapter.
            /// ManualValue keeps its default in both directions.
            /// </summary>
            public bool AddListItem(EcListHelper.IItemList items, EcListHelper.IItem item)
            {
                if (item is InitCmd)
                {
                    var localInitCmd = item as InitCmd;
                    var eniInitCmd = new EcEniSlaveSoe.InitCmd
                    {
                        Fixed = localInitCmd.Fixed,
                        Data = localInitCmd.Data,
                        Comment = localInitCmd.Comment,
                        Idn = localInitCmd.Idn,
                        Chn = localInitCmd.Chn
                    };

                    foreach (EcSlaveCfgInitCmd.ETransition transition in localInitCmd.Transition)
                        eniInitCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)transition);

                    return _eniSlave.SoeData.AddInitCmd(eniInitCmd);
                }

                // Reached only when item is not a local InitCmd, because the first branch catches
                // every local command regardless of the list.
                if (items is ItemListInitCmd && item is EcEniSlaveSoe.InitCmd)
                {
                    var list = items as ItemListInitCmd;
                    var eniInitCmd = item as EcEniSlaveSoe.InitCmd;
                    var localInitCmd = new InitCmd
                    {
                        Fixed = eniInitCmd.Fixed,
                        Data = eniInitCmd.Data,
                        Comment = eniInitCmd.Comment,
                        Idn = eniInitCmd.Idn,
                        Chn = eniInitCmd.Chn
                    };

                    foreach (EcEniSlaveInitCmd.ETransition transition in eniInitCmd.Transition)
                        localInitCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);

                    list.Add(localInitCmd);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Copies every field from src onto dst. ManualValue becomes true when the two Data
            /// values differ under != or src already had it set. The comparison must run before
            /// Data is overwritten below; afterwards the two always compare equal.
            /// </summary>
            public bool EditListItem(EcListHelper.IItem src, EcListHelper.IItem dst)
            {
                if (src is InitCmd && dst is EcEniSlaveSoe.InitCmd)
                {
                    var localInitCmd = src as InitCmd;
                    var eniInitCmd = dst as EcEniSlaveSoe.InitCmd;
                    eniInitCmd.ManualValue = eniInitCmd.Data != localInitCmd.Data || localInitCmd.ManualValue;
                    eniInitCmd.Fixed = localInitCmd.Fixed;
                    eniInitCmd.Comment = localInitCmd.Comment;
                    eniInitCmd.Data = localInitCmd.Data;
                    eniInitCmd.Comment = localInitCmd.Comment;
                    eniInitCmd.Idn = localInitCmd.Idn;
                    eniInitCmd.Chn = localInitCmd.Chn;
                    // Clearing before refilling makes dst's transitions match src exactly instead
                    // of merging the two sets.
                    eniInitCmd.Transition.Clear();

                    foreach (EcSlaveCfgInitCmd.ETransition transition in localInitCmd.Transition)
                        eniInitCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)transition);

                    // The ENI direction reports the result of EditInitCmd; the local direction
                    // below always reports success.
                    return _eniSlave.SoeData.EditInitCmd(eniInitCmd);
                }

                if (src is EcEniSlaveSoe.InitCmd && dst is InitCmd)
                {
                    var eniInitCmd = src as EcEniSlaveSoe.InitCmd;
                    var localInitCmd = dst as InitCmd;
                    localInitCmd.ManualValue = localInitCmd.Data != eniInitCmd.Data || eniInitCmd.ManualValue;
                    localInitCmd.Fixed = eniInitCmd.Fixed;
                    localInitCmd.Comment = eniInitCmd.Comment;
                    localInitCmd.Data = eniInitCmd.Data;
                    localInitCmd.Comment = eniInitCmd.Comment;
                    localInitCmd.Idn = eniInitCmd.Idn;
                    localInitCmd.Chn = eniInitCmd.Chn;
                    localInitCmd.Transition.Clear();

                    foreach (EcEniSlaveInitCmd.ETransition transition in eniInitCmd.Transition)
                        localInitCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);
                       
                    return true;
                }
                return false;
            }

            /// <summary>
            /// The ENI removal goes through SoeData and returns its result; the local removal
            /// always returns true, even when the item was not in the list.
            /// </summary>
            public bool RemoveListItem(EcListHelper.IItemList items, EcListHelper.IItem item)
            {
                if (items is EcEniSlaveSoe.ItemListInitCmd && item is EcEniSlaveSoe.InitCmd)
                {
                    var eniInitCmd = item as EcEniSlaveSoe.InitCmd;
                    return _eniSlave.SoeData.RemoveInitCmd(eniInitCmd);
                }

                if (items is ItemListInitCmd && item is InitCmd)
                {
                    var localInitCmds = items as ItemListInitCmd;
                    var localInitCmd = item as InitCmd;
                    localInitCmds.Remove(localInitCmd);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// ManualValue is excluded, so two commands that differ only in ManualValue compare
            /// equal.
            /// </summary>
            public bool EqualsListItem(EcListHelper.IItem src, EcListHelper.IItem dst)
            {
                return EcListHelper.PropertiesEquals(src, dst, "ManualValue");
            }

            /// <summary>
            /// Applies a new order. On the ENI side each item is cast with as and handed to
            /// MoveInitCmds. On the local side the list is cleared and refilled in src order.
            /// </summary>
            public bool UpdateListItems(EcListHelper.IItem[] src, EcListHelper.IItemList dst)
            {
                if (dst is EcEniSlaveSoe.ItemListInitCmd)
                    return _eniSlave.SoeData.MoveInitCmds(src.Select(item => item as EcEniSlaveSoe.InitCmd));

                if (dst is ItemListInitCmd)
                {
                    var list = dst as ItemListInitCmd;
                    list.Clear();
                    list.AddRange(src.Select(item => item as InitCmd));
                    return true;
                }
                return false;
            }
        }

        #endregion

        #region Nested : ItemLists

        /// <summary>
        /// Adapter over a live List&lt;InitCmd&gt;; every operation changes the wrapped list
        /// itself, which in WriteInitCmds is InitCmds.
        /// </summary>
        public class ItemListInitCmd : EcListHelper.IItemList
        {
            private readonly List<InitCmd> _list;

            public ItemListInitCmd(List<InitCmd> list)
            {
                // Throws when the list check trips, so every adapter wraps a non-null list.
                if (Logger.InternalError.AssertListArgument(list, "Argument 'list' is null"))
                    throw new ArgumentNullException("list");

                _list = list;
            }

            /// <summary>
            /// Indexes the list directly; an index outside 0..Size()-1 throws
            /// ArgumentOutOfRangeException from List.
            /// </summary>
            public EcListHelper.IItem Get(int idx)
            {
                return _list[idx];
            }

            public int Size()
            {
                return _list.Count;
            }

            public void Clear()
            {
                _list.Clear();
            }

            public void Add(InitCmd initCmd)
            {
                _list.Add(initCmd);
            }

            public void AddRange(IEnumerable<InitCmd> initCmd)
            {
                _list.AddRange(initCmd);
            }

            public void Remove(InitCmd initCmd)
            {
                _list.Remove(initCmd);
            }
        }

        #endregion

        #region Nested : InitCmd

        /// <summary>
        /// XmlType gives this class the element type name SoeInitCmd in XML serialization, which
        /// tells it apart from other EcSlaveCfgInitCmd subclasses.
        /// </summary>
        [XmlType("SoeInitCmd")]
        public class InitCmd : EcSlaveCfgInitCmd
        {
            private uint _idn;
            private uint _chn;
            private bool _fixed;
            private bool _manualValue;

            /// <summary>
            /// The Idn text comes from EcEniSlaveSoe.IndexToIsn, and the channel becomes a letter
            /// counted from 'A' (65). For example, Chn 0 gives "-A" and Chn 2 gives "-C".
            /// </summary>
            public override string GenerateName()
            {
                string idn = EcEniSlaveSoe.IndexToIsn(Idn);
                string chn = String.Format("-{0}", (char) (65 + Chn));
                
                return idn + chn;
            }

            public uint Idn
            {
                get { return _idn; }
                set { _idn = value; }
            }

            public uint Chn
            {
                get { return _chn; }
                set { _chn = value; }
            }

            public bool Fixed
            {
                get { return _fixed; }
                set { _fixed = value; }
            }

            public bool ManualValue
            {
                get { return _manualValue; }
                set { _manualValue = value; }
            }

            /// <summary>
            /// Plain numbers joined by a dash: Idn 32 and Chn 1 give "32-1".
            /// </summary>
            public override string ToListItem()
            {
                return String.Concat(Idn, "-", Chn);
            }

            /// <summary>
            /// The base hash, Idn, Chn and Fixed's text are concatenated into one string and
            /// hashed. For example, base 7, Idn 32, Chn 1 and Fixed false hash the string
            /// "7321False". ManualValue is not included.
            /// </summary>
            public override int ToHashItem()
            {
                return (String.Empty + base.ToHashItem() + Idn + Chn + Fixed.ToString()).GetHashCode();
            }
        }

        #endregion

        #region Nested : OdEntry, OdSubEntry

        /// <summary>
        /// Plain container; the constructor starts SubEntries as an empty list, so it is null only
        /// if someone assigns null.
        /// </summary>
        public class OdEntry
        {
            private string _name;
            private uint _index;
            private List<OdSubEntry> _subEntries;

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            /// <summary>
            /// Index of the OD OdEntry
            /// </summary>
            public uint Index
            {
                get { return _index; }
                set { _index = value; }
            }

            public List<OdSubEntry> SubEntries
            {
                get { return _subEntries; }
                set { _subEntries = value; }
            }

            public OdEntry()
            {
                SubEntries = new List<OdSubEntry>();
            }

            public override string ToString()
            {
                return String.Format("{0}, '{1}', SubEntries={2}", Index, Name, SubEntries.Count);
            }
        }

        /// <summary>
        /// Holds a snapshot of one ENI sub entry's properties. The four conversion methods delegate
        /// to the ENI sub entry given to the constructor.
        /// </summary>
        public class OdSubEntry
        {
            private readonly EcEniSlaveSoe.SoeOdSubEntry _soeOdObject;

            private OdEntry _parent;
            private string _name;
            private uint _subIndex;
            private object _value;
            private string _valueAsString;
            private EcEniCoeOdDataType _type;
            private string _typeAsString;
            private IEnumerable<EcEniCoeOdEnumConstant> _enumValues;

            public OdEntry Parent
            {
                get { return _parent; }
                set { _parent = value; }
            }

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public uint SubIndex
            {
                get { return _subIndex; }
                set { _subIndex = value; }
            }

            public object Value
            {
                get { return _value; }
                set { _value = value; }
            }

            public string ValueAsString
            {
                get { return _valueAsString; }
                set { _valueAsString = value; }
            }

            public EcEniCoeOdDataType Type
            {
                get { return _type; }
                set { _type = value; }
            }

            public string TypeAsString
            {
                get { return _typeAsString; }
                set { _typeAsString = value; }
            }

            public IEnumerable<EcEniCoeOdEnumConstant> EnumValues
            {
                get { return _enumValues; }
                set { _enumValues = value; }
            }

            public OdSubEntry(EcEniSlaveSoe.SoeOdSubEntry soeOdObject)
            {
                _soeOdObject = soeOdObject;
            }

            public override string ToString()
            {
                return String.Format("{0}, '{1}', {2}", SubIndex, Name, TypeAsString);
            }

            /// <summary>
            /// All four conversions use the ENI sub entry's own type handling; this class adds no
            /// conversion logic.
            /// </summary>
            public string ValueToByteArrayString(object newValue)
            {
                return _soeOdObject.ValueToByteArrayString(newValue);
            }

            public object ByteArrayStringToValue(string newValue)
            {
                return _soeOdObject.ByteArrayStringToValue(newValue);
            }

            public string ValueToString(object newValue)
            {
                return _soeOdObject.ValueToString(newValue);
            }

            public string ValueToFormattedString(object newValue)
            {
                return _soeOdObject.ValueToFormattedString(newValue);
            }
        }

        #endregion

        #region OfflineOdEditor

        /// <summary>
        /// Helper class to edit SoeInitCmds offline. 
        /// Keeps a list of the init commands of the slave together with their
        /// associated SoeOd entries and cached values.
        /// </summary>
        public class OfflineOdEditor
        {
            /// <summary>
            /// Slave and Chn must be set before any lookup. Only commands whose channel equals Chn
            /// are matched, and changing Chn does not clear the cache; Reset does.
            /// </summary>
            private EcSlave _slave;         // slave from the ENI data
            private uint _chn;              // Channel value
            private List<InitCmdVm> _items; // offline list of SoeInitCmds for the SoeOdEntries

            /// <summary>
            /// Key of the lookup cache, compared by reference in SearchInitCommand.
            /// </summary>
            private OdEntry _lastSoeEntry;  // cached searchable soe entry
            /// <summary>
            /// Count of view items at the last rebuild, compared with the current init command
            /// count to detect changes made elsewhere.
            /// </summary>
            private int _lastCount;         // cached searchable soe entry count
            /// <summary>
            /// Result cached for _lastSoeEntry; null here can mean "known to have no command".
            /// </summary>
            private InitCmdVm _soeItem;     // cached searchable item

            public EcSlave Slave
            {
                get { return _slave; }
                set { _slave = value; }
            }

            /// <summary>
            /// Channel value
            /// </summary>
            public uint Chn
            {
                get { return _chn; }
                set { _chn = value; }
            }

            /// <summary>
            /// List of local data with a value cache hat way we can support list view binding
            /// </summary>
            public List<InitCmdVm> Items
            {
                get { return _items; }
                set { _items = value; }
            }

            /// <summary>
            /// Rebuilds the list of items
            /// </summary>
            private void UpdateHashTable()
            {
                // Despite its name, this rebuilds the Items list from Slave.SoeData.InitCmds. Each
                // command gets a view row holding its data as byte-array text and a parsed value.
                // It does not touch _lastCount or the lookup cache.
                var items = new List<InitCmdVm>();
                foreach (InitCmd item in Slave.SoeData.InitCmds)
                {
                    // Commands with Idn 0 never enter Items, so SearchInitCommand cannot find
                    // them.
                    if (item.Idn == 0)
                        continue;
                    
                    var soeItem = new InitCmdVm
                                  {
                                      SoeInitCmd = item,
                                      ValueAsString = EcTypeConverter.ConvertByteArrayToString(item.Data),
                                      IsEditable = !item.Fixed
                                  };

                    // is the value part of the SoEOd entries 
                    OdEntry odValue = FindSoeOdValue(soeItem);
                    if (odValue != null)
                    {
                        soeItem.SoeOdValue = odValue;
                        // Only the first sub entry's type drives the parsing, even for entries
                        // with several sub entries.
                        soeItem.Value = odValue.SubEntries[0].ByteArrayStringToValue(soeItem.ValueAsString);
                    }
                    else
                    {
                        // no od entry -> special value -> convert to byte array
                        soeItem.Value = EcTypeConverter.ConvertToByteArrayAsString(soeItem.ValueAsString);
                    }
                    items.Add(soeItem);
                }
                Items = items;
            }

            /// <summary>
            /// True when the matching OD entry has more than one sub entry, the same threshold that
            /// makes ConvertSoeOdEntryToString show the list placeholder.
            /// </summary>
            public bool IsSoeList(InitCmdVm soeItem)
            {
                OdEntry odValue = FindSoeOdValue(soeItem);
                if (odValue != null)
                {
                    if (odValue.SubEntries != null)
                    {
                        if (odValue.SubEntries.Count > 1)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Linear scan that returns the first OD entry whose Index equals the command's Idn.
            /// The channel test does not depend on the entry, so a command on another channel gets
            /// null after a full scan.
            /// </summary>
            private OdEntry FindSoeOdValue(InitCmdVm soeItem)
            {
                if (soeItem.SoeInitCmd.Idn == 0)
                {
                    // no idn so special value
                    return null;
                }

                OdEntry odValue = null;
                foreach (OdEntry entry in Slave.SoeData.OdEntries)
                {
                    if (soeItem.SoeInitCmd.Idn == entry.Index && soeItem.SoeInitCmd.Chn == Chn)
                    {
                        odValue = entry;
                        break;
                    }
                }

                return odValue;
            }

            /// <summary>
            /// Clears the list and the cache
            /// </summary>
            public void Reset()
            {
                // Clears the view list and all cache fields, so the next search rebuilds
                // everything.
                _items = null;
                _lastSoeEntry = null;
                _lastCount = 0;
                _soeItem = null;
            }


            /// <summary>
            /// Search the list for the IdentNumber value
            /// </summary>
            public InitCmdVm SearchInitCommand(OdEntry soeEntry)
            {
                // no slave - should no happen
                if (Slave == null)
                    return null;
                
                // no soe entry - should not happen
                if (soeEntry == null)
                    return null;

                // cached entry?
                if (_lastSoeEntry == soeEntry)
                {
                    // A cache hit returns before the count check, so commands added elsewhere stay
                    // unseen until a mutating method or Reset clears the key. The hit includes a
                    // cached null.
                    return _soeItem;
                }

                // update the cache and count our suspects
                if (_items == null || _lastCount != Slave.SoeData.InitCmds.Count)
                {
                    // The list is rebuilt when it was never built or the command count changed. A
                    // same-count change, such as an edited Idn, is not detected here.
                    UpdateHashTable();
                    // Stores the filtered count, while the check above uses the unfiltered one.
                    // For example, three commands with one Idn 0 give 2 here, so the next miss
                    // sees 3 != 2 and rebuilds again.
                    _lastCount = _items.Count;
                }

                // The key is set before searching, so a miss is cached as null too.
                _lastSoeEntry = soeEntry;
                _soeItem = null;

                // find it, look up in our list
                foreach (InitCmdVm item in _items)
                {
                    InitCmd soeInitEntry = item.SoeInitCmd;
                    // A command matches when its Idn equals the OD entry Index and its channel
                    // equals the editor's Chn.
                    if (soeInitEntry != null &&         // should not happen, but validation is always good
                        soeEntry.Index == soeInitEntry.Idn &&  // SoE OdEntry and InitCmd Idn value comparison
                        Chn == soeInitEntry.Chn)        // Channel must match, too.
                    {
                        _soeItem = item;
                        break;
                    }
                }
                // Null means no command with this Idn exists on the editor's channel.
                return _soeItem;
            }

            /// <summary>
            /// Creates a new SoE init command for the given entry
            /// </summary>
            /// <param name="soeEntry">Slave.SoeData.OdEntries[i]</param>
            public InitCmdVm NewInitCommand(OdEntry soeEntry)
            {
                // The new command carries the entry Index as Idn, the editor's channel and only
                // the PreOpToSafeOp transition; Data is left at its default. After adding, the
                // list is rebuilt and the cache cleared so the returned row comes from the fresh
                // list. That row is null when the Index is 0.
                var newItem = new InitCmd
                {
                    Idn = soeEntry.Index, 
                    Chn = Chn, 
                    Comment = "Created via Offline SoE Editor: " + soeEntry.Name
                };
                newItem.Transition.Add(EcSlaveCfgInitCmd.ETransition.PreOpToSafeOp);
                Slave.SoeData.AddInitCmd(newItem);

                UpdateHashTable();

                _lastSoeEntry = null;
                _soeItem = null;

                return SearchInitCommand(soeEntry);
            }

            /// <summary>
            /// Writes a new value to an offline soe item.
            /// </summary>
            public void WriteValue(OdEntry soeOdEntry, object value)
            {
                // A missing command is created on first write, so writing always leaves a command
                // for the entry unless the check below removes it.
                InitCmdVm initCmdVm = SearchInitCommand(soeOdEntry);
                if (initCmdVm == null)
                {
                    // new entry
                    initCmdVm = NewInitCommand(soeOdEntry);
                }

                // The value goes through byte-array text into Data. With an OD entry the first sub
                // entry's type formats it; without one the generic converter is used.
                initCmdVm.Value = value;
                if (initCmdVm.SoeOdValue != null)
                {
                    initCmdVm.ValueAsString = initCmdVm.SoeOdValue.SubEntries[0].ValueToByteArrayString(initCmdVm.Value);
                }
                else
                {
                    initCmdVm.ValueAsString = EcTypeConverter.ConvertToByteArrayAsString(initCmdVm.Value);
                }
                initCmdVm.SoeInitCmd.Data = EcTypeConverter.ConvertStringToByteArray(initCmdVm.ValueAsString);
                // SoeInitCmd is the same object held in SoeData, so Data is already changed;
                // EditInitCmd lets SoeData act on the edit.
                Slave.SoeData.EditInitCmd(initCmdVm.SoeInitCmd);

                // Only values that differ from the ENI default are kept. Writing back a value
                // whose formatted text equals the default ValueAsString deletes the command again.
                if (!ConvertSoeOdEntryToModified(soeOdEntry))
                {
                    // entry is same as the ENI entry, so we got to remove it from the SoeInitCmds list
                    DeleteInitCommand(soeOdEntry);
                }

                // updated our state
                UpdateHashTable();

                // Clearing the key forces the next search to scan the freshly rebuilt list.
                _lastSoeEntry = null;
                _soeItem = null;
            }

            /// <summary>
            /// Removes the item from the list and update the cache.
            /// </summary>
            public void DeleteInitCommand(OdEntry soeEntry)
            {
                // A missing command is a silent no-op; otherwise it is removed from SoeData and
                // the view list and cache are refreshed.
                InitCmdVm soeItem = SearchInitCommand(soeEntry);
                if (soeItem == null)
                {
                    // not in the list
                    return;
                }

                Slave.SoeData.RemoveInitCmd(soeItem.SoeInitCmd);

                UpdateHashTable();

                _lastSoeEntry = null;
                _soeItem = null;
            }

            /// <summary>
            /// Converts the offline value of the entry into an object
            /// </summary>
            public object ConvertSoeOdEntry(OdEntry soeEntry)
            {
                // Returns the edited value when a command exists, otherwise the ENI default. Null
                // or empty sub entries give null.
                if (soeEntry == null || soeEntry.SubEntries == null || soeEntry.SubEntries.Count < 1)
                    return null;

                // search the item
                InitCmdVm soeItem = SearchInitCommand(soeEntry);
                if (soeItem != null)
                {
                    return soeItem.Value;
                }

                // the soe od entry value is the slave default value
                return soeEntry.SubEntries[0].Value;
            }

            /// <summary>
            /// Entries with several sub entries always show the placeholder text. For single
            /// entries an edited value is formatted through the first sub entry; otherwise the
            /// default ValueAsString is shown, or null when the default Value is null.
            /// </summary>
            public string ConvertSoeOdEntryToString(OdEntry soeEntry)
            {
                if (soeEntry == null || soeEntry.SubEntries == null || soeEntry.SubEntries.Count < 1)
                    return null;
                
                if (soeEntry.SubEntries.Count > 1)
                {
                    return "[ VALUE_LIST ]";
                }

                // search the item
                InitCmdVm soeItem = SearchInitCommand(soeEntry);
                if (soeItem != null && soeItem.Value != null)
                {
                    return soeEntry.SubEntries[0].ValueToFormattedString(soeItem.Value);
                }

                // the soe od entry value is the slave default value
                if (soeEntry.SubEntries[0].Value == null)
                    return null;

                return soeEntry.SubEntries[0].ValueAsString;
            }

            /// <summary>
            /// Returns true, if there is an init command for the specific ENI entry in the local list
            /// whose value differs from the default value of the ENI entry.
            /// </summary>
            public bool ConvertSoeOdEntryToModified(OdEntry soeEntry)
            {
                // False when the entry is unusable or has no command. Otherwise the edited value,
                // formatted by the first sub entry, is compared as text with the default
                // ValueAsString. WriteValue relies on this to drop unchanged commands.
                if (soeEntry == null || soeEntry.SubEntries == null || soeEntry.SubEntries.Count < 1)
                    return false;

                // search the item
                InitCmdVm soeItem = SearchInitCommand(soeEntry);
                if (soeItem != null)
                {
                    // value textual representation
                    string one = soeEntry.SubEntries[0].ValueToFormattedString(soeItem.Value);

                    // value textual representation of default slave entry
                    string two = soeEntry.SubEntries[0].ValueAsString;

                    if (!two.Equals(one))
                    {
                        // value was changed, so this differ from the ENI entry
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// One view row per init command with a non-zero Idn. SoeInitCmd refers to the command
            /// object held in SoeData. Value, ValueAsString and IsEditable are cached and refreshed
            /// only by UpdateHashTable or WriteValue.
            /// </summary>
            public class InitCmdVm
            {
                /// <summary>
                /// Associated SoE init command
                /// </summary>
                private EcSlaveCfgSoe.InitCmd _soeInitCmd;

                /// <summary>
                /// Associated SoE Od value entry (ENI)
                /// </summary>
                private OdEntry _soeOdValue;

                /// <summary>
                /// Value cache of the associated SoE Od value entry (ENI)
                /// </summary>
                private object _value;

                /// <summary>
                /// Byte-array text form of the command's Data, the intermediate step between Value
                /// and Data in both directions.
                /// </summary>
                private string _valueAsString;

                /// <summary>
                /// Set to the inverse of the command's Fixed flag when the row is built.
                /// </summary>
                private bool _isEditable;

                public InitCmd SoeInitCmd
                {
                    get { return _soeInitCmd; }
                    set { _soeInitCmd = value; }
                }

                public OdEntry SoeOdValue
                {
                    get { return _soeOdValue; }
                    set { _soeOdValue = value; }
                }

                public object Value
                {
                    get { return _value; }
                    set { _value = value; }
                }

                public string ValueAsString
                {
                    get { return _valueAsString; }
                    set { _valueAsString = value; }
                }

                public bool IsEditable
                {
                    get { return _isEditable; }
                    set { _isEditable = value; }
                }
            }
        }

        #endregion
    }
}
