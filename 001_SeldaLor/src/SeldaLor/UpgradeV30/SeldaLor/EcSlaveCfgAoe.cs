/*
 * Keeps an editable copy of a slave's AoE init commands and settings and synchronizes it with the
 * ENI slave's AoeData. Create builds the object and calls Read, which converts every native
 * command into an InitCmd and copies the settings. Callers then change InitCmds or Settings and
 * push them back through Write, WriteInitCmds or the add, edit, move and remove helpers. List
 * synchronization goes through EcListHelper.Update, with an InitCmdList wrapping InitCmds on one
 * side and the native ItemListInitCmd on the other. InitCmdListModifier carries out each item step
 * in whichever direction the item types show, and successful list changes raise
 * EOnInitCmdTabChanged before the slave's dependencies are updated.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using EcEniEngine;
using EcResources;
using Logger = EcResources.Logger;

namespace SeldaLor.UpgradeV30.SeldaLor
{
    public class EcSlaveCfgAoe
    {
        private readonly EcSlave _mSlave;
        /// <summary>
        /// Built once for the slave and its ENI slave; Read and WriteInitCmds reuse the same
        /// modifier for both sync directions.
        /// </summary>
        private readonly InitCmdListModifier _mAoeDataList;

        public AoeSettings Settings { get; private set; }
        /// <summary>
        /// Replaced as a whole by Read and WriteInitCmds, so a list passed to WriteInitCmds becomes
        /// this instance's working list, and later AddInitCmd or RemoveInitCmd calls change that
        /// same list object.
        /// </summary>
        public System.Collections.Generic.List<InitCmd> InitCmds { get; set; }

        /// <summary>
        /// Private so instances come through Create, which fills them with Read; before that
        /// InitCmds is empty and Settings holds default values.
        /// </summary>
        private EcSlaveCfgAoe(EcSlave pSlave)
        {
            _mSlave = pSlave;
            _mAoeDataList = new InitCmdListModifier(pSlave, _mSlave.GetEniSlave());

            InitCmds = new System.Collections.Generic.List<InitCmd>();
            Settings = new AoeSettings();
        }

        public static EcSlaveCfgAoe Create(EcSlave slave)
        {
            // A true result from AssertArgument ends Create with null, so callers must handle a
            // null configuration.
            if (Logger.InternalError.AssertArgument(slave != null, "Coding error: The parameter slave can not be null."))
            {
                return null;
            }

            EcSlaveCfgAoe cfg = new EcSlaveCfgAoe(slave);
            cfg.Read();
            return cfg;
        }

        public void Read()
        {
            // Without an ENI slave there is nothing to read; InitCmds and Settings keep whatever
            // they held before.
            if (_mSlave.GetEniSlave() == null)
            {
                return;
            }

            // Builds into a fresh list and swaps it in afterwards, so a caller still holding the
            // previous InitCmds list keeps it unchanged.
            System.Collections.Generic.List<InitCmd> initCmds = new System.Collections.Generic.List<InitCmd>();
            foreach (global::EcEniEngine.EcEniSlaveAoe.InitCmd cmd in _mSlave.GetEniSlave().AoeData.InitCmds)
            {
                InitCmd cfgCmd = new InitCmd {Data = cmd.Data, Comment = cmd.Comment, Fixed = cmd.Fixed};
                foreach (global::EcEniEngine.EcEniSlaveInitCmd.ETransition transition in cmd.Transition)
                {
                    // The cast converts between the two ETransition enums by underlying number,
                    // not by name, so both enums must keep matching numeric values.
                    cfgCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition) transition);
                }
                initCmds.Add(cfgCmd);
            }
            InitCmds = initCmds;

            // The native list is passed first and the InitCmdList second, the reverse of
            // WriteInitCmds; the modifier's type checks pick the native-to-config branches in this
            // direction.
            EcListHelper.Update(_mAoeDataList, new global::EcEniEngine.EcEniSlaveAoe.ItemListInitCmd(_mSlave.GetEniSlave().AoeData.InitCmds), new InitCmdList(InitCmds));

            // Only these two fields are copied; the Settings object itself is kept, so references
            // callers hold to it see the new values.
            Settings.NetId = _mSlave.GetEniSlave().AoeData.Settings.NetId;
            Settings.UserdefinedNetId = _mSlave.GetEniSlave().AoeData.Settings.UserdefinedNetId;
        }

        public bool Write(AoeSettings settings = null, bool skipUpdateDependencies = false)
        {
            // Passing null writes the current Settings; a non-null argument replaces the Settings
            // object by reference, not by copy.
            if (settings != null)
            {
                Settings = settings;
            }

            // Copying first is needed so AoeData.Write sees the new NetId and UserdefinedNetId.
            CopySettings(Settings, _mSlave.GetEniSlave().AoeData.Settings);
            _mSlave.GetEniSlave().AoeData.Write(_mSlave.GetEniSlave().AoeData.Settings);

            // The notification and dependency update run on every call, whether or not a value
            // changed, and the method always returns true.
            _mSlave.Device.GetEventNotifier().Notify(NotificationCode.EOnInitCmdTabChanged, null);

            _mSlave.UpdateSlaveDependencies(skipUpdateDependencies);

            return true;
        }

        public bool WriteInitCmds(System.Collections.Generic.List<InitCmd> initCmds, bool skipUpdateDependencies = false)
        {
            // The caller's list is kept by reference, not copied.
            InitCmds = initCmds;
            // store to slave
            bool changed;
            // Config list first and native list second, so differences found here are applied to
            // AoeData through the modifier; a false result returns early with no notification.
            if (!EcListHelper.Update(_mAoeDataList, new InitCmdList(InitCmds), new global::EcEniEngine.EcEniSlaveAoe.ItemListInitCmd(_mSlave.GetEniSlave().AoeData.InitCmds), out changed))
            {
                return false;
            }
            // Nothing is raised when the lists already matched, so writing the same list again
            // stays silent.
            if (changed)
            {
                _mSlave.Device.GetEventNotifier().Notify(NotificationCode.EOnInitCmdTabChanged, null);
                _mSlave.UpdateSlaveDependencies(skipUpdateDependencies);
            }

            return true;
        }

        static public bool SettingsChanged(AoeSettings settings1, AoeSettings settings2)
        {
            // PropertiesEquals is called with no exclusion list, so a difference in NetId or
            // UserdefinedNetId counts as a change.
            return !EcListHelper.PropertiesEquals(settings1, settings2, null);
        }
        #region convert
        /// <summary>
        /// Builds a new AoeSettings from the native settings; a true result from AssertArgument
        /// returns null instead.
        /// </summary>
        internal static AoeSettings ReadSettings(global::EcEniEngine.EcEniSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "Coding error: The parameter slave can not be null."))
            {
                return null;
            }
            AoeSettings cfg = new AoeSettings();
            CopySettings(slave.AoeData.Settings, cfg);
            return cfg;
        }

        /// <summary>
        /// Config-to-native direction, used by Write; the overload below is the reverse, used by
        /// ReadSettings. Only NetId and UserdefinedNetId are copied.
        /// </summary>
        internal static void CopySettings(AoeSettings source, global::EcEniEngine.EcEniSlaveAoe.AoeSettings target)
        {
            if (Logger.InternalError.AssertArgument(source != null, "Coding error: The parameter source can not be null."))
            {
                return;
            }
            if (Logger.InternalError.AssertArgument(target != null, "Coding error: The parameter target can not be null."))
            {
                return;
            }
            target.NetId = source.NetId;
            target.UserdefinedNetId = source.UserdefinedNetId;
        }

        internal static void CopySettings(global::EcEniEngine.EcEniSlaveAoe.AoeSettings source, AoeSettings target)
        {
            if (Logger.InternalError.AssertArgument(source != null, "Coding error: The parameter source can not be null."))
            {
                return;
            }
            if (Logger.InternalError.AssertArgument(target != null, "Coding error: The parameter target can not be null."))
            {
                return;
            }
            target.NetId = source.NetId;
            target.UserdefinedNetId = source.UserdefinedNetId;
        }

        /// <summary>
        /// Produces a new native command with the same Fixed, Data, Comment and transitions; the
        /// source is left unchanged.
        /// </summary>
        internal static global::EcEniEngine.EcEniSlaveAoe.InitCmd ToNativeInitCmd(InitCmd source)
        {
            if (Logger.InternalError.AssertArgument(source != null, "Coding error: The parameter source can not be null."))
            {
                return null;
            }

            global::EcEniEngine.EcEniSlaveAoe.InitCmd target = new global::EcEniEngine.EcEniSlaveAoe.InitCmd

            {
                Fixed = source.Fixed,
                Data = source.Data,
                Comment = source.Comment
            };
            foreach (EcSlaveCfgInitCmd.ETransition transition in source.Transition)
            {
                target.Transition.Add((global::EcEniEngine.EcEniSlaveInitCmd.ETransition)transition);
            }
            return target;
        }
        #endregion
        #region Init Commands

        /// <summary>
        /// The command is appended before writing and stays in InitCmds even when WriteInitCmds
        /// returns false.
        /// </summary>
        public bool AddInitCmd(InitCmd initCmd)
        {
            InitCmds.Add(initCmd);
            return WriteInitCmds(InitCmds);
        }

        /// <summary>
        /// The changes must already be on the instance held in InitCmds; List.Contains uses InitCmd
        /// equality, and the whole list is then written so the changed fields reach AoeData.
        /// </summary>
        public bool EditInitCmd(InitCmd initCmd)
        {
            if (!InitCmds.Contains(initCmd))
            {
                return false;
            }
            return WriteInitCmds(InitCmds);
        }
        

        /// <summary>
        /// Returns the first native command that matches, or null when none does; with duplicates
        /// only the earliest one is found.
        /// </summary>
        internal static global::EcEniEngine.EcEniSlaveAoe.InitCmd FindNativeInitCmd(global::EcEniEngine.EcEniSlave slave, InitCmd initCmd)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "Coding error: The parameter slave can not be null."))
            {
                return null;
            }
            if (Logger.InternalError.AssertArgument(initCmd != null, "Coding error: The parameter initCmd can not be null."))
            {
                return null;
            }

            // Commands are matched by Comment, Fixed and their other properties, as the list's
            // items are compared.
            return slave.AoeData.InitCmds.FirstOrDefault(cmd => string.Equals(cmd.Comment, initCmd.Comment) &&
                                                         cmd.Fixed == initCmd.Fixed &&
                                                         EcListHelper.PropertiesEquals(cmd, initCmd, new [] {"InitCmd"}));
        }
        

        /// <summary>
        /// Dry run: tryOnly is true, so nothing moves and nothing is written.
        /// </summary>
        public bool CanMoveInitCmd(InitCmd initCmd, int step)
        {
            return CanMoveInitCmd2(initCmd, step, true);
        }

        /// <summary>
        /// The move happens inside the Assert argument, because CanMoveInitCmd2 with its default
        /// tryOnly of false performs and writes it; dropping the Assert call would also drop the
        /// move.
        /// </summary>
        public void MoveInitCmd2(InitCmd initCmd, int step)
        {
            Logger.InternalError.Assert(CanMoveInitCmd2(initCmd, step), string.Format("Internal error: initCmd \"{0}\" with step {1} could not be moved.", initCmd.GenerateName(), step));
        }

        /// <summary>
        /// Despite its name, this performs the move when tryOnly is false and only checks it when
        /// true.
        /// </summary>
        [Obsolete("MoveInitCmd is deprecated, please use MoveInitCmd2 instead.")]
        public bool MoveInitCmd(InitCmd initCmd, int step, bool tryOnly = false)
        {
            return CanMoveInitCmd2(initCmd, step, tryOnly);
        }

        private bool CanMoveInitCmd2(InitCmd initCmd, int step, bool tryOnly = false)
        {
            if (Logger.InternalError.AssertArgument(initCmd != null, "Coding error: The parameter initCmd can not be null."))
            {
                return false;
            }

            // CanMoveItem fills allAffectedCmds with the commands the move would touch, and a
            // single Fixed one among them blocks the move; an empty affected list passes, since
            // All is true on an empty sequence.
            if (tryOnly)
            {
                System.Collections.Generic.List<InitCmd> allAffectedCmds = new System.Collections.Generic.List<InitCmd>();
                if (!EcListHelper.CanMoveItem(InitCmds, initCmd, step, allAffectedCmds))
                {
                    return false;
                }
                return allAffectedCmds.All(cmd => !cmd.Fixed);
            }
            // The Fixed check is made only on the tryOnly path; here the list is reordered in
            // place and then written to AoeData.
            if (!EcListHelper.MoveItem(InitCmds, initCmd, step))
            {
                return false;
            }
            return WriteInitCmds(InitCmds);
        }

        public bool RemoveInitCmd(InitCmd initCmd)
        {
            // Removing a command not in InitCmds returns false without writing or notifying.
            if (!InitCmds.Contains(initCmd))
            {
                return false;
            }
            InitCmds.Remove(initCmd);
            return WriteInitCmds(InitCmds);
        }

        public bool IsGeneratedOnlyInitCmd(InitCmd initCmd)
        {
            // A command with no native match counts as not generated-only.
            global::EcEniEngine.EcEniSlaveAoe.InitCmd cmd = FindNativeInitCmd(_mSlave.GetEniSlave(), initCmd);
            if (cmd == null)
            {
                return false;
            }
            return _mSlave.GetEniSlave().AoeData.IsGeneratedOnlyInitCmd(cmd);
        }
        #endregion Init Commands
        #region Helper classes
        /// <summary>
        /// Presents a List&lt;InitCmd&gt; to EcListHelper; it wraps the given list by reference, so
        /// Clear, Add and Remove change InitCmds directly.
        /// </summary>
        internal class InitCmdList : EcListHelper.IItemList
        {
            private readonly System.Collections.Generic.List<InitCmd> _mInitCmbmdList;

            public InitCmdList(System.Collections.Generic.List<InitCmd> initCmbmdList)
            {
                // A true result from AssertListArgument makes the constructor throw.
                if (Logger.InternalError.AssertListArgument(initCmbmdList))
                {
                    throw new ArgumentNullException("initCmbmdList");
                }
                _mInitCmbmdList = initCmbmdList;
            }

            public EcListHelper.IItem Get(int idx)
            {
                // An index out of range throws from the List indexer.
                return this._mInitCmbmdList[idx];
            }

            public int Size()
            {
                return _mInitCmbmdList.Count;
            }

            public void Clear()
            {
                _mInitCmbmdList.Clear();
            }

            public void Add(InitCmd cmd)
            {
                _mInitCmbmdList.Add(cmd);
            }

            public void AddRange(System.Collections.Generic.IEnumerable<InitCmd> cmds)
            {
                _mInitCmbmdList.AddRange(cmds);
            }

            public void Remove(InitCmd cmd)
            {
                _mInitCmbmdList.Remove(cmd);
            }
        }

        /// <summary>
        /// Performs each item step EcListHelper asks for; every method decides the direction from
        /// the runtime types of its arguments and returns false for any pairing it does not handle.
        /// </summary>
        internal class InitCmdListModifier : EcListHelper.IItemListModifier
        {
            private readonly EcSlave _mSlave;
            private readonly global::EcEniEngine.EcEniSlave _mEniSlave;

            public InitCmdListModifier(EcSlave slave, global::EcEniEngine.EcEniSlave eniSlave)
            {
                if (Logger.InternalError.AssertArgument(slave != null, "Coding error: The parameter slave can not be null."))
                {
                    throw new ArgumentNullException("slave");
                }
                if (Logger.InternalError.AssertArgument(eniSlave != null, "Coding error: The parameter aoeData can not be null."))
                {
                    throw new ArgumentNullException("eniSlave");
                }
                _mSlave = slave;
                _mEniSlave = eniSlave;
            }

            public bool AddListItem(EcListHelper.IItemList list, EcListHelper.IItem item)
            {
                // A config item is converted to a new native command and added to AoeData, whose
                // result is returned; the list argument is not used in this branch.
                if (item is InitCmd)
                {
                    InitCmd cfgItem = item as InitCmd;
                    global::EcEniEngine.EcEniSlaveAoe.InitCmd cmd = new global::EcEniEngine.EcEniSlaveAoe.InitCmd
                    {
                        Fixed = cfgItem.Fixed,
                        Data = cfgItem.Data,
                        Comment = cfgItem.Comment
                    };
                    foreach (EcSlaveCfgInitCmd.ETransition transition in cfgItem.Transition)
                    {
                        cmd.Transition.Add((global::EcEniEngine.EcEniSlaveInitCmd.ETransition)transition);
                    }
                    return _mEniSlave.AoeData.AddInitCmd(cmd);
                }
                else if (list is InitCmdList && item is global::EcEniEngine.EcEniSlaveAoe.InitCmd)
                {
                    // A native item going into the config list is added as a new InitCmd copy, and
                    // the result is true without touching AoeData.
                    InitCmdList guiList = list as InitCmdList;
                    global::EcEniEngine.EcEniSlaveAoe.InitCmd coeItem = item as global::EcEniEngine.EcEniSlaveAoe.InitCmd;
                    InitCmd initCmd = new InitCmd
                    {
                        Fixed = coeItem.Fixed,
                        Data = coeItem.Data,
                        Comment = coeItem.Comment
                    };
                    foreach (global::EcEniEngine.EcEniSlaveInitCmd.ETransition transition in coeItem.Transition)
                    {
                        initCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);
                    }
                    guiList.Add(initCmd);
                    return true;
                }
                return false;
            }

            public bool EditListItem(EcListHelper.IItem sourceItem, EcListHelper.IItem targetItem)
            {
                // Config to native: fields are overwritten and the transition list is cleared
                // before refilling, so no old transitions remain; AoeData.EditInitCmd decides the
                // result.
                if (sourceItem is InitCmd && targetItem is global::EcEniEngine.EcEniSlaveAoe.InitCmd)
                {
                    InitCmd sourceCmb = sourceItem as InitCmd;
                    global::EcEniEngine.EcEniSlaveAoe.InitCmd targetCmb = targetItem as global::EcEniEngine.EcEniSlaveAoe.InitCmd;
                    targetCmb.Fixed = sourceCmb.Fixed;
                    targetCmb.Comment = sourceCmb.Comment;
                    targetCmb.Data = sourceCmb.Data;
                    targetCmb.Comment = sourceCmb.Comment;
                    targetCmb.Transition.Clear();
                    foreach (EcSlaveCfgInitCmd.ETransition transition in sourceCmb.Transition)
                    {
                        targetCmb.Transition.Add((global::EcEniEngine.EcEniSlaveInitCmd.ETransition)transition);
                    }
                    return _mEniSlave.AoeData.EditInitCmd(targetCmb);
                }
                // Native to config: only the InitCmd object changes, so this branch always returns
                // true.
                if (sourceItem is global::EcEniEngine.EcEniSlaveAoe.InitCmd && targetItem is InitCmd)
                {
                    global::EcEniEngine.EcEniSlaveAoe.InitCmd sourceCmb = sourceItem as global::EcEniEngine.EcEniSlaveAoe.InitCmd;
                    InitCmd targetCmb = targetItem as InitCmd;
                    targetCmb.Fixed = sourceCmb.Fixed;
                    targetCmb.Comment = sourceCmb.Comment;
                    targetCmb.Data = sourceCmb.Data;
                    targetCmb.Comment = sourceCmb.Comment;
                    targetCmb.Transition.Clear();
                    foreach (global::EcEniEngine.EcEniSlaveInitCmd.ETransition transition in sourceCmb.Transition)
                    {
                        targetCmb.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);
                    }
                    return true;
                }
                return false;
            }

            public bool RemoveListItem(EcListHelper.IItemList list, EcListHelper.IItem item)
            {
                // Removal from the native list goes through AoeData, while removal from the config
                // list only changes the wrapped List.
                if (list is global::EcEniEngine.EcEniSlaveAoe.ItemListInitCmd && item is global::EcEniEngine.EcEniSlaveAoe.InitCmd)
                {
                    global::EcEniEngine.EcEniSlaveAoe.InitCmd cmbItem = item as global::EcEniEngine.EcEniSlaveAoe.InitCmd;
                    return _mEniSlave.AoeData.RemoveInitCmd(cmbItem);
                }
                if (list is InitCmdList && item is InitCmd)
                {
                    InitCmdList guiList = list as InitCmdList;
                    InitCmd cmbItem = item as InitCmd;
                    guiList.Remove(cmbItem);
                    return true;
                }

                return false;
            }

            public bool EqualsListItem(EcListHelper.IItem item1, EcListHelper.IItem item2)
            {
                // Items are equal when their properties match, with the "InitCmd" name excluded;
                // FindNativeInitCmd uses the same exclusion.
                return EcListHelper.PropertiesEquals(item1, item2, new [] {"InitCmd"});
            }

            public bool UpdateListItems(EcListHelper.IItem[] source, EcListHelper.IItemList target)
            {
                // Returning false refuses wholesale replacement of the native list; only the
                // config list can be rebuilt here.
                if (target is global::EcEniEngine.EcEniSlaveAoe.ItemListInitCmd)
                {
                    return false;
                }
                if (target is InitCmdList)
                {
                    InitCmdList guiList = target as InitCmdList;
                    guiList.Clear();
                    // The as cast turns any source item that is not an InitCmd into a null entry.
                    guiList.AddRange(source.Select(item =>  item as InitCmd));
                    return true;
                }
                return false;
            }
        }
        #endregion
        #region defines
        /// <summary>
        /// XmlType gives this nested class the XML type name AoeInitCmd.
        /// </summary>
        [XmlType("AoeInitCmd")]
        public class InitCmd : EcSlaveCfgInitCmd
        {
            private bool _mFixed;

            /// <summary>
            /// A Fixed command blocks any move check in which it is affected, and the flag takes
            /// part in FindNativeInitCmd matching and in ToHashItem.
            /// </summary>
            public bool Fixed
            {
                get { return _mFixed; }
                set { _mFixed = value; }
            }

            public override string ToListItem()
            {
                // A non-empty Comment is the display text; an empty or null one falls back to the
                // base text.
                if (!string.IsNullOrEmpty(Comment))
                {
                    return Comment;
                }
                return base.ToListItem();
            }


            public override int ToHashItem()
            {
                // Concatenates the type name, the base hash and Fixed into one string before
                // hashing; for example "InitCmd" + 42 + true gives "InitCmd42True", so two
                // commands differing only in Fixed hash different strings.
                return (GetType().Name + base.ToHashItem() + Fixed).GetHashCode();
            }

        }

        /// <summary>
        /// Copied field by field to and from the native settings by CopySettings and compared by
        /// properties in SettingsChanged.
        /// </summary>
        public class AoeSettings
        {
            private byte [] _mNetId;
            private bool _mUserdefinedNetId;

            /// <summary>
            /// The array is stored and returned as given, with no copy, so changing its bytes
            /// changes these settings.
            /// </summary>
            public byte[] NetId
            {
                get { return _mNetId; }
                set { _mNetId = value; }
            }

            public bool UserdefinedNetId
            {
                get { return _mUserdefinedNetId; }
                set { _mUserdefinedNetId = value; }
            }
        }

        #endregion
    }
}
