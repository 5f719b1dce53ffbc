/*
 * Moves a slave's CoE configuration between editor-side objects and the ENI slave's CoE data: the
 * settings, the init commands and the object dictionary (OD). Read pulls the PdoConfig setting and
 * the init commands from the ENI side into this object, and Write pushes the settings back. Every
 * init-command change ends in WriteInitCmds, which hands the editor list and the ENI list to
 * EcListHelper.Update, with the Modifier class converting items in either direction. The OD is
 * exposed as lazily built OdEntry/OdSubEntry copies, which FilterOdEntriesByFlags can narrow by
 * access flags. OfflineOdEditor sits on a slave's CoE data and presents OD values as editable,
 * storing a changed value as an Id 0 init command and removing that command again when the value
 * formats the same as the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;
using EcResources;
using System.Xml.Serialization;
using Logger = EcResources.Logger;

namespace SeldaLor
{
    /// <summary>
    /// Holds the editor-side CoE state of one EcSlave. Settings and InitCmds are separate objects
    /// that reach the ENI slave only through Write and WriteInitCmds, while OdEntries is built from
    /// the ENI data on first access.
    /// </summary>
    public class EcSlaveCfgCoe
    {
        /// <summary>
        /// Write replaces this reference when it is given a non-null argument. Read instead fills
        /// the existing instance in place, so references taken earlier see values read later.
        /// </summary>
        public CoeSettings Settings { get; private set; }

        /// <summary>
        /// Replaced by a new list on each Read that passes its checks, and by WriteInitCmds. The
        /// ENI side changes only when WriteInitCmds runs, either directly or through the add, edit,
        /// move and remove methods.
        /// </summary>
        public List<InitCmd> InitCmds { get; set; }

        /// <summary>
        /// Built on first read from the ENI slave's OD and then cached. Read drops the cache only
        /// when the ENI entry count differs, and the setter can replace it directly.
        /// </summary>
        public List<OdEntry> OdEntries
        {
            get
            {
                if (odEntries == null)
                {
                    odEntries = new List<OdEntry>();
                    
                    // Each ENI entry becomes a new OdEntry, and each of its sub entries becomes a
                    // new OdSubEntry whose fields are copied once. Later changes on the ENI side
                    // are not seen until the cache is dropped.
                    foreach (EcEniSlaveCoe.CoeOdEntry e in eniSlaveParent.EniSlave.CoeData.OdEntries)
                    {
                        OdEntry newObj = new OdEntry()
                        {
                            Name = e.Name,
                            Index = e.Index
                        };
                        foreach (EcEniSlaveCoe.CoeOdSubEntry s in e.SubEntries)
                        {
                            // The ENI sub entry is also passed to the constructor so that the
                            // value conversion methods of OdSubEntry can delegate to it.
                            OdSubEntry newObjSub = new OdSubEntry(s)
                            {
                                Parent = newObj,
                                

                                Name = s.Name,
                                SubIndex = s.SubIndex,
                                Value = s.Value,
                                MinValue = s.MinValue,
                                MaxValue = s.MaxValue,
                                Unit = s.Unit,
                                EnumValues = s.EnumValues,
                                ValueAsString = s.ValueAsString,
                                Type = s.Type,
                                BitSize = s.BitSize,
                                TypeAsString = s.TypeAsString,
                                Flags = s.Flags,
                                FlagsAsString = s.FlagsAsString
                            };

                            newObj.SubEntries.Add(newObjSub);
                        }
                        odEntries.Add(newObj);
                    }
                }
                return odEntries;
            }
            set { odEntries = value; }
        }

        /// <summary>
        /// Owning slave; its EniSlave supplies all CoE data read and written by this instance.
        /// </summary>
        private readonly EcSlave eniSlaveParent;

        /// <summary>
        /// Created once per instance and passed to EcListHelper.Update in WriteInitCmds to
        /// translate between editor and ENI init commands.
        /// </summary>
        private readonly Modifier itemListModifier;

        /// <summary>
        /// Backing field for OdEntries; null means the entries are rebuilt on the next access.
        /// </summary>
        private List<OdEntry> odEntries;

        private EcSlaveCfgCoe(EcSlave slave)
        {
            eniSlaveParent = slave;
            // Modifier's constructor throws ArgumentNullException when its check on the ENI slave
            // fails, so construction needs a slave whose EniSlave is already set.
            itemListModifier = new Modifier(eniSlaveParent.EniSlave);

            // Starts with empty settings and no commands; nothing is loaded from the ENI slave
            // until Read is called.
            Settings = new CoeSettings();
            InitCmds = new List<InitCmd>();
        }

        /// <summary>
        /// Factory method
        /// </summary>
        /// <param name="slave"></param>
        /// <returns></returns>
        public static EcSlaveCfgCoe Create(EcSlave slave)
        {
            // The check comes before construction because the constructor dereferences the slave
            // at once. When the check reports a failure, null is returned instead of an instance,
            // so callers must handle null.
            if (Logger.InternalError.AssertArgument(slave != null, Tr._("Slave parameter must not by null.")))
                return null;
            return new EcSlaveCfgCoe(slave);
        }

        public void Read()
        {
            // ReadSettings writes into this existing instance, so Settings keeps the same object
            // across reads.
            CoeSettings old = Settings;

            // Settings 
            if (eniSlaveParent.EniSlave == null
                || !eniSlaveParent.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoe))
                return;

            // Reached only when an ENI slave exists and supports CoE. Otherwise Read returns with
            // Settings, InitCmds and the OD cache untouched.
            ReadSettings(eniSlaveParent, eniSlaveParent.EniSlave.CoeData.Settings, old);

            // InitCmds 
            InitCmds = new List<InitCmd>();
            // Each ENI command becomes a new editor InitCmd through the CreateEniInitCmd overload
            // that takes an ENI command, so the editor list never shares command objects with the
            // ENI list.
            if (eniSlaveParent.EniSlave.CoeData.InitCmds.Count > 0)
            {
                foreach (EcEniSlaveCoe.InitCmd initCmd in eniSlaveParent.EniSlave.CoeData.InitCmds)
                {
                    InitCmds.Add(CreateEniInitCmd(initCmd));
                }
            }

            //reset only when count of ods has changed
            if (odEntries != null) 
                if (odEntries.Count != eniSlaveParent.EniSlave.CoeData.OdEntries.Count)
                    odEntries = null;
        }

        /// <summary>
        /// Copies Settings into the ENI CoE settings and stores them, then raises the init-command
        /// tab notification and updates slave dependencies. It always returns true.
        /// </summary>
        public bool Write(CoeSettings settings = null, bool skipUpdateDependencies = false)
        {
            // A null argument keeps the current Settings. A non-null one replaces the reference
            // rather than being copied into the existing object.
            if (settings != null)
                Settings = settings;

            // Settings
            WriteSettings(Settings, eniSlaveParent.EniSlave.CoeData.Settings);
            // CoeData.Write receives the ENI settings object that WriteSettings has just filled,
            // so these two calls must stay in this order.
            eniSlaveParent.EniSlave.CoeData.Write(eniSlaveParent.EniSlave.CoeData.Settings);

            // update controls in EcSlaveTabPanels color of tab header
            eniSlaveParent.Device.Notifier.Add(NotificationCode.EOnInitCmdTabChanged);

            eniSlaveParent.UpdateSlaveDependencies(skipUpdateDependencies);

            return true;
        }

        public static bool SettingsChanged(CoeSettings settings1, CoeSettings settings2)
        {
            return !EcListHelper.PropertiesEquals(settings1, settings2);
        }

        /// <summary>
        /// Builds a fresh CoeSettings from an ENI slave without touching any EcSlaveCfgCoe
        /// instance. Null is returned when the ENI slave check fails.
        /// </summary>
        public static CoeSettings CreateSettings(EcSlave slave, EcEniSlave eniSlave)
        {
            if (Logger.InternalError.AssertArgument(eniSlave != null, Tr._("Eni Slave parameter must not by null.")))
                return null;
            CoeSettings settings = new CoeSettings();
            ReadSettings(slave, eniSlave.CoeData.Settings, settings);
            return settings;
        }

        /// <summary>
        /// ReadSettings and WriteSettings mirror each other and copy only PdoConfig. Any new
        /// setting must be added to both to survive a Read/Write round trip.
        /// </summary>
        internal static void ReadSettings(EcSlave slaveParent, EcEniSlaveCoe.CoeSettings from, CoeSettings to)
        {
            if (Logger.InternalError.AssertArgument(from != null, Tr._("From value must not by null.")))
                return;
            if (Logger.InternalError.AssertArgument(to != null, Tr._("To value must not by null.")))
                return;
            to.PdoConfig = from.PdoConfig;
        }

        internal static void WriteSettings(CoeSettings from, EcEniSlaveCoe.CoeSettings to)
        {
            if (Logger.InternalError.AssertArgument(from != null, Tr._("From value must not by null.")))
                return;
            if (Logger.InternalError.AssertArgument(to != null, Tr._("To value must not by null.")))
                return;
            to.PdoConfig = from.PdoConfig;
        }

        /// <summary>
        /// Finds the ENI counterpart by the triple Id, Index and SubIndex and returns the first
        /// match or null. For example, an editor command with Id 0, Index 4096 and SubIndex 2
        /// matches the first ENI command with those three values, even if its Data or transitions
        /// differ.
        /// </summary>
        public static EcEniSlaveCoe.InitCmd FindEniInitCmd(EcEniSlave eniSlave, InitCmd initCmd)
        {
            if (Logger.InternalError.AssertArgument(eniSlave != null, Tr._("Eni Slave parameter must not by null.")))
                return null;
            if (Logger.InternalError.AssertArgument(initCmd != null, Tr._("Init cmd value must not by null.")))
                return null;

            return eniSlave.CoeData.InitCmds.FirstOrDefault(
                                p => p.Id == initCmd.Id
                                    && p.Index == initCmd.Index
                                    && p.SubIndex == initCmd.SubIndex);
        }

        /// <summary>
        /// Converts an editor command into a new ENI command field by field. Transitions are
        /// converted by numeric enum cast, so each maps to the ENI member with the same underlying
        /// value.
        /// </summary>
        public static EcEniSlaveCoe.InitCmd CreateEniInitCmd(InitCmd initCmd)
        {
            if (Logger.InternalError.AssertArgument(initCmd != null, Tr._("Init cmd value must not by null.")))
                return null;
            EcEniSlaveCoe.InitCmd eniInitCmd = new EcEniEngine.EcEniSlaveCoe.InitCmd()
            {
                Fixed = initCmd.Fixed,
                CompleteAccess = initCmd.CompleteAccess,
                Ccs = initCmd.Ccs,
                Index = initCmd.Index,
                SubIndex = initCmd.SubIndex,
                Data = initCmd.Data,
                Comment = initCmd.Comment,
                Id = initCmd.Id
            };
            foreach (EcSlaveCfgInitCmd.ETransition tr in initCmd.Transition)
            {
                eniInitCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)tr);
            }
            return eniInitCmd;
        }

        /// <summary>
        /// Reverse of the overload above; Read uses it to build the editor list from the ENI
        /// commands.
        /// </summary>
        public static InitCmd CreateEniInitCmd(EcEniSlaveCoe.InitCmd initCmd)
        {
            if (Logger.InternalError.AssertArgument(initCmd != null, Tr._("Init cmd value must not by null.")))
                return null;
            InitCmd eniInitCmd = new InitCmd()
            {
                Fixed = initCmd.Fixed,
                CompleteAccess = initCmd.CompleteAccess,
                Ccs = initCmd.Ccs,
                Index = initCmd.Index,
                SubIndex = initCmd.SubIndex,
                Data = initCmd.Data,
                Comment = initCmd.Comment,
                Id = initCmd.Id,
            };
            foreach (EcEniSlaveInitCmd.ETransition tr in initCmd.Transition)
            {
                eniInitCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)tr);
            }
            return eniInitCmd;
        }

        /// <summary>
        /// Appends to the editor list and then syncs the whole list to the ENI side; the result is
        /// that of WriteInitCmds.
        /// </summary>
        public bool AddInitCmd(InitCmd initCmd)
        {
            InitCmds.Add(initCmd);
            return WriteInitCmds(InitCmds);
        }

        /// <summary>
        /// The command is expected to be changed in place already; this method only checks that it
        /// is in the list and then syncs. It returns false without syncing when List.Contains does
        /// not find the command.
        /// </summary>
        public bool EditInitCmd(InitCmd initCmd)
        {
            if (!InitCmds.Contains(initCmd))
                return false;
            return WriteInitCmds(InitCmds);
        }

        /// <summary>
        /// SCI slaves never allow moves. For other slaves the move is only simulated, and nothing
        /// is written.
        /// </summary>
        public bool CanMoveInitCmd(InitCmd initCmd, int step)
        {
            if (eniSlaveParent.IsSci == true)
                return false;
            return TestInitCmdMove(initCmd, step, true);
        }

        /// <summary>
        /// Performs the move and writes the list. A failed move is reported only through the
        /// internal-error assertion; nothing is returned to the caller.
        /// </summary>
        public void MoveInitCmd(InitCmd initCmd, int step)
        {
            Logger.InternalError.Assert(TestInitCmdMove(initCmd, step),
                                        string.Format("Init cmd '{0}' cannot move {1} steps!",
                                       initCmd.GenerateName(), step));
        }
        
        /// <summary>
        /// With justTest set, EcListHelper.CanMoveItem simulates the move and fills
        /// listItemsForTest, and the move is allowed only if none of those commands is Fixed.
        /// Without it, the list is reordered in place by MoveItem and then synced.
        /// </summary>
        private bool TestInitCmdMove(InitCmd initCmd, int step, bool justTest = false)
        {
            if (Logger.InternalError.AssertArgument(initCmd != null, Tr._("Init cmd value must not by null.")))
                return false;

            if (justTest == true)
            {
                // only test 
                //just test whole set of move items to check if is can be move
                List<InitCmd> listItemsForTest = new List<InitCmd>();
                if (EcListHelper.CanMoveItem(InitCmds, initCmd, step, listItemsForTest) == false)
                {
                    return false;
                }
                else
                {
                    // check if all are not fixed
                    return listItemsForTest.All(cmd => cmd.Fixed == false);
                }
            }
            else
            {
                // make real moving 
                if (EcListHelper.MoveItem(InitCmds, initCmd, step) == false)
                    return false;
            }
            // Reached only for a real move: the test branch returns earlier, so a simulation never
            // writes anything.
            return WriteInitCmds(InitCmds);
        }

        public bool RemoveInitCmd(InitCmd initCmd)
        {
            if (!InitCmds.Contains(initCmd))
                return false;
            // Removal happens in the editor list first; WriteInitCmds then finds the difference
            // and removes the ENI counterpart through Modifier.RemoveListItem.
            InitCmds.Remove(initCmd);
            return WriteInitCmds(InitCmds);
        }

        /// <summary>
        /// Central sync point for add, edit, move and remove. It adopts the given list as InitCmds,
        /// tells every gateway, then lets EcListHelper.Update apply the differences to the ENI
        /// command list through itemListModifier. It returns false only when that update fails.
        /// </summary>
        public bool WriteInitCmds(List<InitCmd> initCmds, bool skipUpdateDependencies = false)
        {
            // The given list becomes InitCmds itself, so the ItemListInitCmd wrapper below works
            // on the same list the caller holds.
            InitCmds = initCmds;

            // gateways
            foreach (EcGateway gateway in eniSlaveParent.Gateways.Gateways)
            {
                // Gateways get the list before the ENI side is updated, so they see the editor
                // list as passed in, not the result of the sync.
                gateway.RaiseObjectChanged(EcGateway.EObjectType.EWriteInitCmds, new object[] { initCmds });
            }
			bool isUpdated;
            // The ItemListInitCmd constructor throws ArgumentNullException when its list check
            // fails, so this call can throw instead of returning false.
            if (EcListHelper.Update(itemListModifier,
                                    new ItemListInitCmd(InitCmds),
                                    new EcEniSlaveCoe.ItemListInitCmd(eniSlaveParent.EniSlave.CoeData.InitCmds), out isUpdated) == false)
                return false;

            // The tab notification and the dependency update run only when Update reports a
            // change, so a list that already matches the ENI side raises neither.
            if (isUpdated == true)
            {
                // update controls in EcSlaveTabPanels color of tab header
                eniSlaveParent.Device.Notifier.Add(NotificationCode.EOnInitCmdTabChanged);

                eniSlaveParent.UpdateSlaveDependencies(skipUpdateDependencies);
            }

            return true;
        }

        public void UpdateInitCmds() 
        {
            // Forces the dependency update with skipping turned off, without syncing any command
            // list.
            eniSlaveParent.UpdateSlaveDependencies(false);
        }

        public bool IsGeneratedOnlyInitCmd(InitCmd initCmd)
        {
          
            // Editor commands hold no direct link to ENI commands, so the ENI command is looked up
            // by Id, Index and SubIndex. The result is false when none matches.
            EcEniSlaveCoe.InitCmd eniInitCmd = FindEniInitCmd(eniSlaveParent.EniSlave, initCmd);
            if (eniInitCmd == null)
                return false;
            
            return eniSlaveParent.EniSlave.CoeData.IsGeneratedOnlyInitCmd(eniInitCmd);
        }

        /// <summary>
        /// Returns new OdEntry objects holding only the entries and sub entries that carry at least
        /// one of the given flags. The OdSubEntry objects themselves are shared, so their Parent
        /// still points to the original entry, not to the copy. Null is returned when either list
        /// check fails.
        /// </summary>
        public static List<OdEntry> FilterOdEntriesByFlags(List<OdEntry> odEntries, EcEniSlaveCoe.ECoeOdFlags[] flags)
        {
            if (Logger.InternalError.AssertListArgument(odEntries, "odEntries"))
                return null;
            if (Logger.InternalError.AssertListArgument(flags, "flags"))
                return null;

            var result = new List<OdEntry>();
            
            foreach (OdEntry odEntry in odEntries)
            {
                if (HideOdEntry(odEntry, flags) == false)
                {
                    // A fresh entry with its own SubEntries list, so filtering never changes the
                    // lists of the input entries.
                    OdEntry copyOdEntry = new EcSlaveCfgCoe.OdEntry()
                    {
                        Index = odEntry.Index,
                        Name = odEntry.Name,
                        SubEntries = new List<EcSlaveCfgCoe.OdSubEntry>()
                    };
                    int idx = 0;
                    foreach (OdSubEntry subOdEntry in odEntry.SubEntries)
                    {
                        // The first sub entry is always kept for a shown entry. For example, with
                        // flags {A} and sub entries 0:{B}, 1:{A}, 2:{B}, the entry is shown
                        // because 1 matches, and its copy holds 0 and 1 but not 2.
                        if (idx++ == 0 || HideOdSubEntry(subOdEntry, flags) == false)
                        {
                            copyOdEntry.SubEntries.Add(subOdEntry);
                        }
                    }
                    result.Add(copyOdEntry);
                }
            }

            return result;
        }

        /// <summary>
        /// An entry is hidden when flags are given and none of its sub entries, the first one
        /// included, passes HideOdSubEntry. An entry with no sub entries is then hidden too, and
        /// with no flags nothing is hidden.
        /// </summary>
        private static bool HideOdEntry(OdEntry odEntry, EcEniSlaveCoe.ECoeOdFlags[] flags)
        {
            //[Show only] selected flag & complete container 
            //Pokud je cA zaškrtnuto a pod containerem je aspoò jeden children podporující complete acces ze seznamu vybraných, tak má být vidìt celý container.
            //2. Pokud je zaškrtnuto cA a pod containerem nejsou dìti s complete access - container zmizí
            if (flags != null && flags.Length > 0)
            {
                bool subIndexEqualsFlags = false;
                foreach (OdSubEntry subEntry in odEntry.SubEntries)
                {
                    // there is a subitem with different flags, so parent must be shown
                    if (HideOdSubEntry(subEntry, flags) == false)
                    {
                        subIndexEqualsFlags = true;
                        break;
                    }
                }
                if (subIndexEqualsFlags == false)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A sub entry is shown when its Flags list contains any of the selected flags. A null or
        /// empty flags array shows everything.
        /// </summary>
        private static bool HideOdSubEntry(OdSubEntry subEntry, EcEniSlaveCoe.ECoeOdFlags[] flags)
        {
            // if subindex has at last one flag selected, so show subIndex
            if (flags != null && flags.Length > 0
                && flags.Any(f => subEntry.Flags.Contains(f)) == false)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Editor-side settings with a single nullable PdoConfig value, copied as is to and from
        /// the ENI settings.
        /// </summary>
        public class CoeSettings
        {
            public bool? PdoConfig { get; set; }
        }

        /// <summary>
        /// Adapter that lets EcListHelper read and change a List&lt;InitCmd&gt;. It wraps the list
        /// passed in, so Clear, Add and Remove change that same list.
        /// </summary>
        public class ItemListInitCmd : EcListHelper.IItemList
        {
            private readonly List<InitCmd> itemList;
            public ItemListInitCmd(List<InitCmd> list)
            {
                // A failed check throws here instead of returning null as most other checks in
                // this file do.
                if (Logger.InternalError.AssertListArgument(list, "list"))
                    throw new ArgumentNullException("ItemListInitCmd - List");
                itemList = list;
            }

            public EcListHelper.IItem Get(int idx)
            {
                // The index goes straight to the list, so an index outside 0 to Size()-1 throws.
                return itemList[idx];
            }

            public int Size()
            {
                return itemList.Count;
            }

            public void Clear()
            {
                itemList.Clear();
            }

            public void Add(InitCmd initCmd)
            {
                itemList.Add(initCmd);
            }

            public void AddRange(IEnumerable<InitCmd> initCmd)
            {
                itemList.AddRange(initCmd);
            }

            public void Remove(InitCmd initCmd)
            {
                itemList.Remove(initCmd);
            }
        }

        /// <summary>
        /// Callback set used by EcListHelper.Update. Each method picks its direction from the
        /// runtime types of its arguments: an editor InitCmd goes into the ENI slave's CoE data, or
        /// an ENI InitCmd goes into an ItemListInitCmd. Any other combination of types returns
        /// false.
        /// </summary>
        public class Modifier : EcListHelper.IItemListModifier
        {
            private readonly EcEniEngine.EcEniSlave eniSlave;


            public Modifier(EcEniEngine.EcEniSlave eniSlave)
            {
                // Throws instead of returning, so a Modifier never exists without an ENI slave.
                if (Logger.InternalError.AssertArgument(eniSlave != null, "File Access over Ethercat curently not supported."))
                    throw new ArgumentNullException("eniSlave");
                this.eniSlave = eniSlave;
            }

            public bool AddListItem(EcListHelper.IItemList items, EcListHelper.IItem item)
            {
                // from Gui item to Eni item
                if (item is InitCmd)
                {
                    // Editor to ENI: a new ENI command is built field by field and added through
                    // CoeData.AddInitCmd, whose result is returned.
                    InitCmd initCmd = item as InitCmd;
                    EcEniSlaveCoe.InitCmd newItem = new EcEniSlaveCoe.InitCmd()
                    {
                        Fixed = initCmd.Fixed,
                        CompleteAccess = initCmd.CompleteAccess,
                        Ccs = initCmd.Ccs,
                        Index = initCmd.Index,
                        SubIndex = initCmd.SubIndex,
                        Data = initCmd.Data,
                        Comment = initCmd.Comment,
                        Id = initCmd.Id
                    };
                    foreach (EcSlaveCfgInitCmd.ETransition tr in initCmd.Transition)
                    {
                        newItem.Transition.Add((EcEniSlaveInitCmd.ETransition)tr);
                    }
                    return eniSlave.CoeData.AddInitCmd(newItem);
                }
                else
                    // from Eni item to GUI temporary item list
                    if ((items is ItemListInitCmd) && (item is EcEniSlaveCoe.InitCmd))
                    {
                        // ENI to editor: a new editor command is appended to the wrapped list, and
                        // this path always reports success.
                        ItemListInitCmd itemListInitCmd = items as ItemListInitCmd;
                        EcEniSlaveCoe.InitCmd initCmd = item as EcEniSlaveCoe.InitCmd;
                        InitCmd newItem = new InitCmd()
                        {
                            Fixed = initCmd.Fixed,
                            CompleteAccess = initCmd.CompleteAccess,
                            Ccs = initCmd.Ccs,
                            Index = initCmd.Index,
                            SubIndex = initCmd.SubIndex,
                            Data = initCmd.Data,
                            Comment = initCmd.Comment,
                            Id = initCmd.Id
                        };
                        foreach (EcEniSlaveCoe.InitCmd.ETransition tr in initCmd.Transition)
                        {
                            newItem.Transition.Add((EcSlaveCfgInitCmd.ETransition)tr);
                        }
                        itemListInitCmd.Add(newItem);
                        return true;
                    }
                    else
                        return false;
            }

            public bool EditListItem(EcListHelper.IItem src, EcListHelper.IItem dst)
            {
                // from Gui item to Eni item
                if (src is InitCmd && dst is EcEniSlaveCoe.InitCmd)
                {
                    InitCmd initCmdSrc = src as InitCmd;
                    EcEniSlaveCoe.InitCmd initCmdDst = dst as EcEniSlaveCoe.InitCmd;

                    // Commands the ENI data reports as generated-only are left unchanged but
                    // reported as done, so the sync carries on past them.
                    if (eniSlave.CoeData.IsGeneratedOnlyInitCmd(initCmdDst))
                        return true;

                    initCmdDst.Fixed = initCmdSrc.Fixed;
                    initCmdDst.CompleteAccess = initCmdSrc.CompleteAccess;
                    initCmdDst.Ccs = initCmdSrc.Ccs;
                    initCmdDst.Index = initCmdSrc.Index;
                    initCmdDst.SubIndex = initCmdSrc.SubIndex;
                    initCmdDst.Comment = initCmdSrc.Comment;
                    initCmdDst.Data = initCmdSrc.Data;

                    initCmdDst.Id = initCmdSrc.Id;

                    // Transitions are cleared before copying, so the destination ends with exactly
                    // the source set rather than a union of both.
                    initCmdDst.Transition.Clear();
                    foreach (EcSlaveCfgInitCmd.ETransition tr in initCmdSrc.Transition)
                    {
                        initCmdDst.Transition.Add((EcEniSlaveInitCmd.ETransition)tr);
                    }

                    return eniSlave.CoeData.EditInitCmd(initCmdDst);
                }
                else
                    // from Eni item to GUI temporary item list
                    if (src is EcEniSlaveCoe.InitCmd && dst is InitCmd)
                    {
                        EcEniSlaveCoe.InitCmd initCmdSrc = src as EcEniSlaveCoe.InitCmd;
                        InitCmd initCmdDst = dst as InitCmd;

                        // The same field copy in reverse, into the editor command. This direction
                        // has no generated-only check.
                        initCmdDst.Fixed = initCmdSrc.Fixed;
                        initCmdDst.CompleteAccess = initCmdSrc.CompleteAccess;
                        initCmdDst.Ccs = initCmdSrc.Ccs;
                        initCmdDst.Index = initCmdSrc.Index;
                        initCmdDst.SubIndex = initCmdSrc.SubIndex;
                        initCmdDst.Comment = initCmdSrc.Comment;
                        initCmdDst.Data = initCmdSrc.Data;

                        initCmdDst.Id = initCmdSrc.Id;

                        initCmdDst.Transition.Clear();
                        foreach (EcEniSlaveCoe.InitCmd.ETransition tr in initCmdSrc.Transition)
                        {
                            initCmdDst.Transition.Add((EcSlaveCfgInitCmd.ETransition)tr);
                        }

                        return true;
                    }
                    else
                        return false;
            }

            public bool RemoveListItem(EcListHelper.IItemList items, EcListHelper.IItem item)
            {
                // from Gui item to Eni item
                if (item is EcEniSlaveCoe.InitCmd)
                {
                    EcEniSlaveCoe.InitCmd initCmd = item as EcEniSlaveCoe.InitCmd;
                    // Generated-only ENI commands are kept but reported as removed, in the same
                    // way as in EditListItem.
                    if (eniSlave.CoeData.IsGeneratedOnlyInitCmd(initCmd))
                        return true;
                    return eniSlave.CoeData.RemoveInitCmd(initCmd);
                }
                else
                    // from Eni item to GUI temporary item list
                    if ((items is ItemListInitCmd) && (item is InitCmd))
                    {
                        ItemListInitCmd itemListInitCmd = items as ItemListInitCmd;
                        InitCmd initCmd = item as InitCmd;
                        // List.Remove drops only the first item equal to the given one.
                        itemListInitCmd.Remove(initCmd);
                        return true;
                    }
                    else
                        return false;
            }

            public bool EqualsListItem(EcListHelper.IItem src, EcListHelper.IItem dst)
            {
                // Items compare by their properties, skipping the properties named in the
                // pipe-separated list.
                return EcListHelper.PropertiesEquals(src, dst, "IsSelected|IsEditable|ECoeOdEntry|CoeAdapter|CoeInitCmd");
 
            }

            public bool UpdateListItems(EcListHelper.IItem[] src, EcListHelper.IItemList dst)
            {
                // from Gui item to Eni item
                if (dst is EcEniSlaveCoe.ItemListInitCmd)
                {
                    // Reorders the ENI commands to the order of src. Each element is cast with as,
                    // so any element that is not an ENI command reaches MoveInitCmds as null.
                    eniSlave.CoeData.MoveInitCmds(src.Select(p => p as EcEniSlaveCoe.InitCmd));
                    return true;
                }
                else
                    // from Eni item to GUI temporary item list
                    if (dst is ItemListInitCmd)
                    {
                        ItemListInitCmd itemListInitCmd = dst as ItemListInitCmd;
                        // Editor side: the list is rebuilt in src order by clearing and re-adding,
                        // and any element that is not an editor command becomes a null entry.
                        itemListInitCmd.Clear();
                        itemListInitCmd.AddRange(src.Select(p => p as InitCmd));
                        return true;
                    }
                    else
                        return false;
            }
        }

        /// <summary>
        /// XmlSerializer writes this class under the type name CoeInitCmd. Id is exposed to list
        /// helpers through GetItemId.
        /// </summary>
        [XmlType("CoeInitCmd")]
        public class InitCmd : EcSlaveCfgInitCmd, EcListHelper.IItemId
        {
            /// <summary>
            /// When TRUE. This InitCmd is not editable. 
            /// </summary>
            public bool Fixed { get; set; }

            /// <summary>
            /// Each InitCmd in the Master may have the Complete access flag set which allows auto generating 
            /// InitCmd for each OD subindex but with the same value.
            /// </summary>
            public bool CompleteAccess { get; set; }

            /// <summary>
            /// Command to be executed.
            /// </summary>
            public uint Ccs { get; set; }

            /// <summary>
            /// Destination index of this command (according to CoE).
            /// </summary>
            public uint Index { get; set; }

            /// <summary>
            /// Destination subindex of this command (according to CoE).
            /// </summary>
            public uint SubIndex { get; set; }

            // --- implements EcListHelper.IItemId ---
            public uint Id { get; set; }
            // --- implements EcListHelper.IItemId ---

            public InitCmd()
            {
                // New commands default to Ccs 1. An object initializer that sets Ccs overwrites
                // this value, because it runs after the constructor.
                Ccs = 1;
            }

            public override string GenerateName()
            {
                // With the default format, Index 4096 and SubIndex 2 give the name 4096:2.
                return String.Format(Tr._("{0}:{1}"), Index, SubIndex);
            }

            // --- implements EcListHelper.IItemId ---
            public uint GetItemId()
            {
                return Id;
            }
            // --- implements EcListHelper.IItemId ---

            public override string ToListItem()
            {
                return string.Format(Tr._("{0}:{1}: IsGenerated: {2}"), Index, SubIndex, Id); 
            }

            public override int ToHashItem()
            {
                // Everything after the prefix is appended to a string, so the numbers are joined
                // as text, not summed. For example, Ccs 1, Index 4096, SubIndex 2 and Id 0 append
                // 1409620 after the True/False texts of the two flags.
                return (Tr._("InitCmdItemEntry:") + base.ToHashItem() + 
                    Fixed.ToString() + CompleteAccess.ToString() + 
                    Ccs + Index + SubIndex +
                    Id).GetHashCode();
            }

        } 

        /// <summary>
        /// Editor copy of one OD index with its sub entries. The constructor starts the sub-entry
        /// list empty rather than null.
        /// </summary>
        public class OdEntry
        {
            public string Name { get; set; }

            public uint Index { get; set; }

            public List<OdSubEntry> SubEntries { get; set; }

            public OdEntry()
            {
                SubEntries = new List<OdSubEntry>();
            }

            public override string ToString()
            {
                return String.Format(Tr._("{0} : {1} : SubEntriesCount={2}"), Index, Name, SubEntries.Count);
            }
        }

        /// <summary>
        /// Snapshot of one ENI sub entry. Its properties are plain copies set by whoever creates
        /// it, while the conversion methods go to the ENI object given to the constructor.
        /// </summary>
        public class OdSubEntry
        {
            private readonly EcEniEngine.EcEniSlaveCoe.CoeOdSubEntry baseOdSubEntry;

            // --------
            /// <summary>
            /// Parent.
            /// </summary>
            public OdEntry Parent { get; set; }

            /// <summary>
            /// Name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Sub Index.
            /// </summary>
            public uint SubIndex { get; set; }

            /// <summary>
            /// Value.
            /// </summary>
            public object Value { get; set; }

            /// <summary>
            /// Minimal value.
            /// </summary>
            public object MinValue { get; set; }

            /// <summary>
            /// Maximal value.
            /// </summary>
            public object MaxValue { get; set; }

            /// <summary>
            /// Unit.
            /// </summary>
            public string Unit { get; set; }

            /// <summary>
            /// Value as string.
            /// </summary>
            public string ValueAsString { get; set; }

            /// <summary>
            /// Data type.
            /// </summary>
            public EcEniCoeOdDataType Type { get; set; }

            /// <summary>
            /// Data type bit length.
            /// </summary>
            public uint BitSize { get; set; }

            /// <summary>
            /// Data type as string.
            /// </summary>
            public string TypeAsString { get; set; }

            /// <summary>
            /// PDO flags.
            /// </summary>
            public List<EcEniEngine.EcEniSlaveCoe.ECoeOdFlags> Flags { get; set; }

            /// <summary>
            /// PDO flags as string.
            /// </summary>
            public string FlagsAsString { get; set; }

            /// <summary>
            /// Enum values, null if there are no.
            /// </summary>
            public IEnumerable<EcEniCoeOdEnumConstant> EnumValues { get; set; }
            // --------

            public OdSubEntry(EcEniEngine.EcEniSlaveCoe.CoeOdSubEntry coeOdObject)
            {
                // Kept only for the four conversion methods below. They use this object, not the
                // copied properties, so changing Type or BitSize here does not change how values
                // convert.
                baseOdSubEntry = coeOdObject;
            }

            public override string ToString()
            {
                return String.Format(Tr._("SubIndex={0} : Name={1} : Type={2}"),
                    SubIndex, Name, TypeAsString);
            }

            public string ValueToByteArrayString(object newValue)
            {
                return baseOdSubEntry.ValueToByteArrayString(newValue);
            }

            public object ByteArrayStringToValue(string newValue)
            {
                return baseOdSubEntry.ByteArrayStringToValue(newValue);
            }

            public string ValueToString(object newValue)
            {
                return baseOdSubEntry.ValueToString(newValue);
            }

            public string ValueToFormattedString(object newValue)
            {
                return baseOdSubEntry.ValueToFormattedString(newValue);
            }
        }

        /// <summary>
        /// OfflineOdEditor simulate RO and RW mode on OD as part of CoE settings in GUI.
        /// Values are read from the OD, changed values are stored as init commands.
        /// </summary>
        public class OfflineOdEditor
        {
            /// <summary>
            /// Set through Slave before other calls; SearchInitCommand returns null while it is
            /// unset.
            /// </summary>
            private EcSlave slave = null;
            /// <summary>
            /// Wrappers rebuilt by ReloadInitCmds; null means the next lookup that misses the cache
            /// rebuilds them.
            /// </summary>
            private List<InitCmdVm> initCmdItems = null;
            
            /// <summary>
            /// Single-entry cache for SearchInitCommand. It holds the sub entry last searched,
            /// compared by reference, together with its result, which may be null.
            /// </summary>
            private OdSubEntry lastCoeEntry = null;
            /// <summary>
            /// Wrapper count stored after a reload triggered by SearchInitCommand. It is compared
            /// with the slave's command count to decide whether to reload.
            /// </summary>
            private int lastInitCmdCount = 0;
            private InitCmdVm lastInitCmdItem = null;
            
            public EcSlave Slave { get { return slave; } set { slave = value; } }

            public List<InitCmdVm> Items { get { return initCmdItems; } set { initCmdItems = value; } }



            

            /// <summary>
            /// Rebuilds Items from the slave commands that have Id 0, no complete access and a
            /// nonzero Index. Other commands never appear in Items, so SearchInitCommand never
            /// returns them.
            /// </summary>
            private void ReloadInitCmds()
            {
                List<InitCmdVm> vm = new List<InitCmdVm>();
                foreach (InitCmd item in Slave.CoeData.InitCmds)
                {
                    // only InitCmds with rest CoE accesss
                    if (item.Id == 0 && item.CompleteAccess == false && item.Index != 0)
                    {
                        // create wrapper
                        InitCmdVm wrapper = new InitCmdVm()
                        {
                            // init
                            CoeInitCmd = item,
                            // string = initcmd data
                            ValueAsString = EcTypeConverter.ConvertByteArrayToString(item.Data)
                        };

                        // search for accompanying CoE entry
                        OdSubEntry coeEntry = ReloadFromInitCmd(wrapper);
                        // A linked command gets its Value parsed from the byte text by its sub
                        // entry. An unlinked one gets the generic conversion from EcTypeConverter.
                        if (coeEntry != null && wrapper.CoeInitCmd.CompleteAccess == false)
                        {
                            // link to CoE entry
                            wrapper.CoeOdValue = coeEntry;

                            // and object = initcmd data
                            wrapper.Value = coeEntry.ByteArrayStringToValue(wrapper.ValueAsString);
                        }
                        else
                        {
                            // object = AsString
                            wrapper.Value = EcTypeConverter.ConvertToByteArrayAsString(wrapper.ValueAsString);
                        }

                        vm.Add(wrapper);
                    }
                }
                // wrappers are created
                Items = vm;
            }

            /// <summary>
            /// Finds the OD sub entry a command targets. The first entry with the same Index
            /// decides, and the loop stops there whether or not a sub entry matches. SubIndex 0
            /// takes the first sub entry in the list, and any other SubIndex needs an exact match:
            /// Index 4096 with SubIndex 3 returns the sub entry with SubIndex 3 of entry 4096, or
            /// null if that entry has none.
            /// </summary>
            private OdSubEntry ReloadFromInitCmd(InitCmdVm wrapper)
            {
                //only init commands without id are linkable with CoE entry
                if (wrapper.CoeInitCmd.Id != 0)
                    return null;

                //check if index is set
                if (wrapper.CoeInitCmd.Index == 0)
                    return null;


                OdSubEntry result = null;
                foreach (OdEntry coeEntry in Slave.CoeData.OdEntries)
                {
                    // search for index
                    if (wrapper.CoeInitCmd.Id == 0
                        && wrapper.CoeInitCmd.Index == coeEntry.Index)
                    {
                        // and description search subindex
                        if (wrapper.CoeInitCmd.SubIndex == 0)
                        {
                            // if there is no subitem, select first one 
                            result = coeEntry.SubEntries?.FirstOrDefault();
                            break;
                        }
                        else
                            if (coeEntry.SubEntries == null)
                                break;
                            else
                                foreach (OdSubEntry subEntry in coeEntry.SubEntries)
                                {
                                    if (wrapper.CoeInitCmd.SubIndex == subEntry.SubIndex)
                                    {
                                        result = subEntry;
                                        break;
                                    }
                                }
                        break;
                    }
                }
                return result;
            }

            public void Reset()
            {
                // Drops the wrappers so that the next lookup missing the single-entry cache
                // rebuilds them.
                Items = null;
            }

            /// <summary>
            /// Checks all slave commands, not only the wrapped ones. A command on the entry's
            /// parent Index and SubIndex that has complete access, or an Id above 0, makes the
            /// entry read-only.
            /// </summary>
            public bool IsEditable(OdSubEntry coeEntry)
            {
                // disable edit mode for init commands with complete access on whole OD object
                if (Slave.CoeData.InitCmds.Any(p => p.CompleteAccess == true
                    && p.Index == coeEntry.Parent.Index
                    && p.SubIndex == coeEntry.SubIndex))
                {
                    return false;
                }

                // disable edit mode for fixed init commands which are editable using CiA402 dialog
                if (Slave.CoeData.InitCmds.Any(p => p.Id > 0 // must be a fixed init command
                    && p.Index == coeEntry.Parent.Index
                    && p.SubIndex == coeEntry.SubIndex))
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Search init command in init command list of slave. Returns null if it cannot be found.
            /// 
            /// Any changes in OD must be stored as an init command so every item in CoE grid know its init command 
            /// counterpart.
            /// </summary>
            /// <param name="coeEntry"></param>
            /// <returns></returns>
            public InitCmdVm SearchInitCommand(OdSubEntry coeEntry)
            {
                if (Slave == null)
                    return null;

                if (coeEntry == null)
                    return null;

                // caching last result
                if (lastCoeEntry == coeEntry)
                    return lastInitCmdItem;

                //reload when there are no items or the count of init commands has changed
                if (Items == null 
                    || lastInitCmdCount != Slave.CoeData.InitCmds.Count)
                {
                    // A reload happens when the wrappers are missing or the slave's command count
                    // differs from the stored count. A change that keeps the count, such as a new
                    // value, does not trigger one, so the editing methods below call
                    // ReloadInitCmds themselves.
                    ReloadInitCmds();
                    lastInitCmdCount = Items.Count;
                }

                // The entry is cached before the search, so a miss is cached as null. Repeated
                // lookups of the same entry then return null until an editing method clears the
                // cache.
                lastCoeEntry = coeEntry;

                // search for init command by Index and SubIndex
                lastInitCmdItem = null;
                foreach (InitCmdVm item in Items)
                {
                    // Fixed commands and commands the ENI slave reports as generated by CiA402 are
                    // skipped, so entries covered by them never resolve to a wrapper here.
                    if (item.CoeInitCmd.Fixed == false
                        && EcEniSlaveCoe.IsGeneratedByCia402(Slave.EniSlave, item.CoeInitCmd.Index, item.CoeInitCmd.SubIndex) == false)
                    {
                        InitCmd init = item.CoeInitCmd;
                        if (init != null
                            && init.CompleteAccess == false
                            && coeEntry.Parent.Index == init.Index
                            && coeEntry.SubIndex == init.SubIndex)
                        {
                            lastInitCmdItem = item;
                            break;
                        }
                    }
                }

                // result can be null.
                return lastInitCmdItem;
            }

            public InitCmdVm NewInitCommand(OdSubEntry coeEntry)
            {
                // The new command has Id 0, the default Ccs and the entry's parent Index and
                // SubIndex. It therefore passes the filter in ReloadInitCmds and can be linked
                // back to this entry.
                InitCmd newInitCmd = new InitCmd()
                {
                    Index = coeEntry.Parent.Index,
                    SubIndex = coeEntry.SubIndex,
                    Comment = Tr._("CoE entry ") + coeEntry.Name
                };
                // PreOp-to-SafeOp is the only transition given to commands created here.
                newInitCmd.Transition.Add(EcSlaveCfgInitCmd.ETransition.PreOpToSafeOp);
                Slave.CoeData.AddInitCmd(newInitCmd);

                ReloadInitCmds();


                //invalidate cache
                lastCoeEntry = null;
                // The cache still holds this entry's earlier miss, so it is cleared before
                // searching again. The returned wrapper can still be null if the search filters
                // skip the new command.
                lastInitCmdItem = null;

                return SearchInitCommand(coeEntry);
            }

            /// <summary>
            /// Stores value as the entry's override. It finds or creates the command, turns the
            /// value into byte text and then into Data, and saves it. It deletes the command again
            /// when the formatted value equals the entry's default text.
            /// </summary>
            public void WriteValue(OdSubEntry coeOdEntry, object value)
            {
                InitCmdVm initCmdVm = SearchInitCommand(coeOdEntry);
                if (initCmdVm == null)
                {
                    // create and add new initCmd for CoE entry (lastCoeEntry)
                    initCmdVm = NewInitCommand(coeOdEntry);
                }

                // Value is stored exactly as given; the byte text and Data are derived from it
                // below.
                initCmdVm.Value = value;
                if (initCmdVm.CoeOdValue != null)
                {
                    // A linked sub entry converts through its ENI entry; without a link the
                    // generic converter is used, matching the split in ReloadInitCmds.
                    initCmdVm.ValueAsString = initCmdVm.CoeOdValue.ValueToByteArrayString(initCmdVm.Value);
                }
                else
                {
                    initCmdVm.ValueAsString = EcTypeConverter.ConvertToByteArrayAsString(initCmdVm.Value);
                }

                // update base part of InitCmd - byte array representation
                initCmdVm.CoeInitCmd.Data = EcTypeConverter.ConvertStringToByteArray(initCmdVm.ValueAsString);

                // Data is set before EditInitCmd so the saved command carries the new bytes. The
                // modification check that follows hits the cache set by the search above and
                // compares this same wrapper: if the default text is 5 and the new value also
                // formats as 5, the command is deleted.
                Slave.CoeData.EditInitCmd(initCmdVm.CoeInitCmd);

                // if after edit value is the same as entry default value, init cmd is deleted 
                if (ConvertCoeOdEntryToModified(coeOdEntry) == false)
                {
                    // delete init command
                    DeleteInitCommand(coeOdEntry);
                }

                // invalidate data
                ReloadInitCmds();

                //invalidate cache
                lastCoeEntry = null;
                // Cleared so the next lookup searches the wrappers that were just reloaded instead
                // of returning a wrapper that may no longer exist.
                lastInitCmdItem = null;
            }

            /// <summary>
            /// Removes the entry's override so its default value shows again. Nothing happens when
            /// no wrapper is found, which includes entries covered by Fixed or CiA402-generated
            /// commands.
            /// </summary>
            public void DeleteInitCommand(OdSubEntry coeEntry)
            {
                // revert to default value

                InitCmdVm initCmd = SearchInitCommand(coeEntry);
                if (initCmd == null)
                {
                    return;
                }
                // remove
                Slave.CoeData.RemoveInitCmd(initCmd.CoeInitCmd);

                // invalidate data
                ReloadInitCmds();

                // invalidate cache
                lastCoeEntry = null;
                lastInitCmdItem = null;
            }

            /// <summary>
            /// This method returns value of coe entry, usual unformated value.
            /// If there is any initCmd for this coe entry, value is taken from this initCmd.
            /// Otherwise value is taken from default coe entry
            /// </summary>
            /// <param name="coeEntry"></param>
            /// <returns></returns>
            public object ConvertCoeOdEntry(OdSubEntry coeEntry)
            {
                // The override comes first: a wrapper's Value wins even when it is null. Otherwise
                // the entry's default is returned, or null for a null entry.
                InitCmdVm initCmdItem = SearchInitCommand(coeEntry);
                if (initCmdItem != null)
                {
                    return initCmdItem.Value;
                }
                else
                {
                    if (coeEntry == null)
                        return null;
                    return coeEntry.Value;
                }
            }

            /// <summary>
            /// This method convert value of coe entry to formatted string.
            /// If there is any initCmd for this coe entry, value is taken from this initCmd.
            /// Otherwise value is taken from default coe entry
            /// </summary>
            /// <param name="coeEntry"></param>
            /// <returns></returns>
            public string ConvertCoeOdEntryToString(OdSubEntry coeEntry)
            {
                InitCmdVm initCmdItem = SearchInitCommand(coeEntry);
                // Override values are formatted through the entry's conversion, while defaults
                // return the stored ValueAsString. A null entry or null default yields the
                // translated Unknown value text.
                if (initCmdItem != null && initCmdItem.Value != null)
                {
                    return coeEntry.ValueToFormattedString(initCmdItem.Value);
                }
                else
                {
                    if (coeEntry == null || coeEntry.Value == null)
                        return Tr._("Unknown value");
                    return coeEntry.ValueAsString;
                }
            }

            /// <summary>
            /// An entry counts as modified only when it has a wrapper and the formatted override
            /// differs from the entry's ValueAsString. Without a wrapper the entry is unmodified.
            /// </summary>
            public bool ConvertCoeOdEntryToModified(OdSubEntry coeEntry)
            {
                InitCmdVm initCmdItem = SearchInitCommand(coeEntry);
                if (initCmdItem != null)
                {
                    string orig = coeEntry.ValueAsString;
                    // orig is the entry's default text and conv is the override formatted as
                    // ConvertCoeOdEntryToString shows it. string.Equals compares them ordinally,
                    // so case or spacing differences count as a change.
                    string conv = coeEntry.ValueToFormattedString(initCmdItem.Value);
                    if (orig.Equals(conv) == false)
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Pairs one command with its value in two forms: Value as an object and ValueAsString
            /// as byte text, which is the source for the command's Data. CoeOdValue is the linked
            /// sub entry, or null, and decides how the two forms are converted.
            /// </summary>
            public class InitCmdVm
            {
                private InitCmd coeInitCmd;
                
                private OdSubEntry coeOdValue;
                private object value;
                private string valueAsString;

                public InitCmd CoeInitCmd { get => coeInitCmd; set => coeInitCmd = value; }
                public OdSubEntry CoeOdValue { get => coeOdValue; set => coeOdValue = value; }
                public object Value { get => value; set => this.value = value; }
                public string ValueAsString { get => valueAsString; set => valueAsString = value; }
            }
        }
    }
}
