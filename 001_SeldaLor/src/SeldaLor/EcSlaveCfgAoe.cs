using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using EcEniEngine;
using EcWrapperDotNet;
using EcResources;
using Logger = EcResources.Logger;

namespace SeldaLor
{
    /// <summary>
    /// class for SlaveConfiguration TreeNode of type AoE
    /// </summary>
    public class EcSlaveCfgAoe
    {
        // reference to slave
        private readonly EcSlave _slave;

        // AoE ItemListModifier
        private readonly Modifier _modifier;


        // AoE settings
        private AoeSettings _settings;
        public AoeSettings Settings
        {
            get { return _settings; }
            private set { _settings = value; }
        }

        // list with initcommands
        private List<InitCmd> _initCmds;
        public List<InitCmd> InitCmds
        {
            get { return _initCmds; }
            set { _initCmds = value; }
        }


        /// <summary>
        /// The constructor is private; instances come from Create, which also loads the current ENI
        /// data.
        /// </summary>
        private EcSlaveCfgAoe(EcSlave slave)
        {
            this._slave = slave;
            _modifier = new Modifier(_slave.EniSlave);
            InitCmds = new List<InitCmd>();
            Settings = new AoeSettings();
        }

        /// <summary>
        /// Returns null when slave is null; otherwise the new object is already filled from the
        /// ENI.
        /// </summary>
        public static EcSlaveCfgAoe Create(EcSlave slave)
        {
            // check arguments, EcSlave must be not null
            if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.ArgumentError()))
                return null;
            var ret = new EcSlaveCfgAoe(slave);
            ret.Read();
            return ret;
        }

        // updates slave data
        public void Read()
        {
            // Without an ENI slave, both the commands and the settings are left as they are.
            if (_slave.EniSlave == null) return;

            // convert ECAT init commands to AoE initcommands
            List<EcSlaveCfgAoe.InitCmd> initCmds = new List<EcSlaveCfgAoe.InitCmd>();
            // The cfg commands are rebuilt as new objects, so they never share instances with the
            // ENI list.
            foreach (EcEniEngine.EcEniSlaveAoe.InitCmd initCmd in _slave.EniSlave.AoeData.InitCmds)
            {
                EcSlaveCfgAoe.InitCmd cfgInitCmd = new EcSlaveCfgAoe.InitCmd()
                {
                    Data = initCmd.Data,
                    Comment = initCmd.Comment,
                    Fixed = initCmd.Fixed,
                };
                // add transition
                foreach (var trans in initCmd.Transition)
                    cfgInitCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)trans);
                initCmds.Add(cfgInitCmd);
            }

            // set AoE initcommands
            InitCmds = initCmds;

            // Brings the ENI list into line with the freshly built cfg list, so any difference
            // found is applied back to the ENI side through the modifier.
            EcListHelper.Update(_modifier,
                new EcEniSlaveAoe.ItemListInitCmd(_slave.EniSlave.AoeData.InitCmds),
                new ItemListInitCmd(InitCmds));

            // update settings
            Settings.NetId = _slave.EniSlave.AoeData.Settings.NetId;
            Settings.UserdefinedNetId = _slave.EniSlave.AoeData.Settings.UserdefinedNetId;
        }


        /// <summary>
        /// write AoE settings to ENI, if settings are null the current settings are written
        /// </summary>
        /// <param name="settings">desired AoE settings, null to keep the current ones</param>
        /// <returns>true on success</returns>
        public bool Write(EcSlaveCfgAoe.AoeSettings settings = null, bool skipUpdateDependencies = false)
        {
            // A null argument keeps the current Settings, so Write() with no argument pushes the
            // settings already held here.
            if (settings != null)
                Settings = settings;

            // update settings in eni
            CopyFromEni(Settings, _slave.EniSlave.AoeData.Settings);
            // The cfg values are copied into the ENI settings object first, and then that same
            // object is written, so the order of these two steps matters.
            _slave.EniSlave.AoeData.Write(_slave.EniSlave.AoeData.Settings);
            _slave.Device.Notifier.Add(NotificationCode.EOnInitCmdTabChanged);

            _slave.UpdateSlaveDependencies(skipUpdateDependencies);
            return true;
        }

        /// <summary>
        /// write AoE startup commands to ENI
        /// </summary>
        /// <param name="initCmds">list with startup commands</param>
        /// <returns>true on success</returns>
        public bool WriteInitCmds(List<EcSlaveCfgAoe.InitCmd> initCmds, bool skipUpdateDependencies = false)
        {
            // set new AoE Mailbox startup commands
            InitCmds = initCmds;

            bool bChanged;
            // The cfg list is the source and the ENI list the target here, the reverse of the
            // direction used in Read; on failure no notification is raised.
            if (!EcListHelper.Update(_modifier,
                    new ItemListInitCmd(InitCmds),
                    new EcEniSlaveAoe.ItemListInitCmd(_slave.EniSlave.AoeData.InitCmds), out bChanged))
                return false;

            // Listeners are told and dependencies updated only when the ENI list actually changed,
            // so writing an unchanged list stays silent.
            if(bChanged)
            {
                _slave.Device.Notifier.Add(NotificationCode.EOnInitCmdTabChanged);
                _slave.UpdateSlaveDependencies(skipUpdateDependencies);
            }

            return true;
        }

#region EcSlaveCfgAoe specific

        // check AoE settings for changes
        public static bool SettingsChanged(EcSlaveCfgAoe.AoeSettings settings1, EcSlaveCfgAoe.AoeSettings settings2)
        {            
            // Settings are compared property by property, so NetId is compared through the byte[]
            // property.
            return !EcListHelper.PropertiesEquals(settings1, settings2);
        }


        // create cfg AoE settings
        public static EcSlaveCfgAoe.AoeSettings CreateSettings(EcEniSlave eniSlave)
        {
            if (Logger.InternalError.AssertArgument(eniSlave != null, AppStrings.ResourceStrings.EniSlaveArgMsg()))
                return null;

            var settings = new AoeSettings();
            // The argument order picks which overload runs: this call copies from the ENI into the
            // new cfg settings.
            CopyFromEni(eniSlave.AoeData.Settings, settings);
            return settings;
        }

        /// <summary>
        /// copy cfg AoE settings to ENI AoE settings
        /// </summary>
        internal static void CopyFromEni(AoeSettings settings, EcEniSlaveAoe.AoeSettings eniSettings)
        {
            if (Logger.InternalError.AssertArgument(settings != null, AppStrings.ResourceStrings.SettingsArgMsg()))
                return;

            if (Logger.InternalError.AssertArgument(eniSettings != null, AppStrings.ResourceStrings.DstSettingsArgMsg()))
                return;

            // The NetId array reference is copied, not its contents, so both settings objects
            // share one array.
            eniSettings.NetId = settings.NetId;
            eniSettings.UserdefinedNetId = settings.UserdefinedNetId;
        }

        /// <summary>
        /// copy ENI AoE settings to cfg AoE settings
        /// </summary>
        internal static void CopyFromEni(EcEniSlaveAoe.AoeSettings eniSettings, AoeSettings settings)
        {
            if (Logger.InternalError.AssertArgument(eniSettings != null, AppStrings.ResourceStrings.SettingsArgMsg()))
                return;

            if (Logger.InternalError.AssertArgument(settings != null, AppStrings.ResourceStrings.DstSettingsArgMsg()))
                return;

            settings.NetId = eniSettings.NetId;
            settings.UserdefinedNetId = eniSettings.UserdefinedNetId;
        }

        /// <summary>
        /// create ENI init command from init command
        /// </summary>
        /// <param name="initCmd">AoE init command</param>
        /// <returns>ENI AoE Mailbox init command</returns>
        public static EcEniEngine.EcEniSlaveAoe.InitCmd CreateEniInitCmd(EcSlaveCfgAoe.InitCmd initCmd)
        {
            // Returns null for a null command, so callers must check the result.
            if (Logger.InternalError.AssertArgument(initCmd != null, AppStrings.ResourceStrings.EniInitCmdNotFound()))
                return null;

            // create init command for eni
            EcEniSlaveAoe.InitCmd eniInitCmd = new EcEniSlaveAoe.InitCmd
            {
                Data = initCmd.Data,
                Comment = initCmd.Comment,
                Fixed = initCmd.Fixed,
            };

            // add transition
            foreach (EcSlaveCfgInitCmd.ETransition trans in initCmd.Transition)
                eniInitCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)trans);

            return eniInitCmd;
        }


        /// <summary>
        /// add AoE startup command to ENI
        /// </summary>
        /// <param name="initCmd">AoE startup command</param>
        /// <returns>true on success</returns>
        public bool AddInitCmd(EcSlaveCfgAoe.InitCmd initCmd)
        {
            // add init commands to list
            InitCmds.Add(initCmd);

            // write init command list
            return WriteInitCmds(InitCmds);
        }

        /// <summary>
        /// edits an AoE startup command
        /// </summary>
        /// <param name="initCmd">AoE startup command</param>
        /// <returns>true on success</returns>
        public bool EditInitCmd(EcSlaveCfgAoe.InitCmd initCmd)
        {
            // Edits are made directly on an instance already in InitCmds, so only membership is
            // checked before the whole list is rewritten.
            if (!InitCmds.Contains(initCmd))
                return false;

            // write init command list
            return WriteInitCmds(InitCmds);
        }

        // finds AoE ENI init command
        public static EcEniSlaveAoe.InitCmd FindEniInitCmd(EcEniSlave eniSlave, InitCmd initCmd)
        {
            // -----------------------------------------------
            // check arguments

            if (Logger.InternalError.AssertArgument(eniSlave != null, AppStrings.ResourceStrings.FindEniSlaveArgMsg()))
                return null;

            if (Logger.InternalError.AssertArgument(initCmd != null, AppStrings.ResourceStrings.FindInitCmdArgMsg()))
                return null;

            // ------------------------------------------------
            // find

            return eniSlave.AoeData.InitCmds.FirstOrDefault(c =>
                    string.Equals(c.Comment, initCmd.Comment) &&
                    c.Fixed == initCmd.Fixed &&
                    EcListHelper.PropertiesEquals(c, initCmd, AppStrings.ResourceStrings.AoeEqualsHashCodeProperty()));
        }

        /// <summary>
        /// test if AoE init command can moved by a desired step
        /// </summary>
        /// <param name="initCmd">AoE init command</param>
        /// <param name="step">step size</param>
        /// <returns>true on success</returns>
        public bool CanMoveInitCmd(EcSlaveCfgAoe.InitCmd initCmd, int step)
        {
            // test if movement is suppoted only
            return MoveEniInitCmd(initCmd, step, true);
        }

        /// <summary>
        /// move AoE init command by desired ste (+/-), writes ENI
        /// </summary>
        /// <param name="initCmd">AoE init command</param>
        /// <param name="step">step size</param>
        public void MoveInitCmd(EcSlaveCfgAoe.InitCmd initCmd, int step)
        {
            // The move result is only asserted, not returned, so callers should check
            // CanMoveInitCmd first.
            Logger.InternalError.Assert(MoveEniInitCmd(initCmd, step), string.Format(AppStrings.ResourceStrings.AoeMoveInitCmdMsg(), initCmd.GenerateName(), step));
        }

        // move AoE init command
        private bool MoveEniInitCmd(EcSlaveCfgAoe.InitCmd initCmd, int step, bool bTest = false)
        {
            if (Logger.InternalError.AssertArgument(initCmd != null, AppStrings.ResourceStrings.AoeMoveInitCmdArgMsg()))
                return false;

            // In test mode the list is left untouched and nothing is written to the ENI.
            if (bTest)
            {
                // test is action movement is supported
                List<EcSlaveCfgAoe.InitCmd> swappedElems = new List<EcSlaveCfgAoe.InitCmd>();

                // can move action clause
                if (!EcListHelper.CanMoveItem(InitCmds, initCmd, step, swappedElems))
                    return false;

                // check if any swapped cmd is fixed, if so no movement is suppoted
                return swappedElems.All(i => i.Fixed == false);
            }
            else
            {
                // move init command
                if (!EcListHelper.MoveItem(InitCmds, initCmd, step))
                    return false;

                // write init command list
                return WriteInitCmds(InitCmds);
            }
        }

        /// <summary>
        /// removes an AoE startup command
        /// </summary>
        /// <param name="initCmd">AoE startup command</param>
        /// <returns>true on success</returns>
        public bool RemoveInitCmd(EcSlaveCfgAoe.InitCmd initCmd)
        {
            // An unknown command returns false without writing anything to the ENI.
            if (!InitCmds.Contains(initCmd))
                return false;

            // remove init command
            InitCmds.Remove(initCmd);

            // write init command list
            return WriteInitCmds(InitCmds);
        }

        /// <summary>
        /// checks if an init command is in ENI only, because valid configuration has changed
        /// </summary>
        /// <param name="initCmd">cfg init command</param>
        /// <returns>true if generated only, else false</returns>
        public bool IsGeneratedOnlyInitCmd(EcSlaveCfgAoe.InitCmd initCmd)
        {
            // Returns false when no ENI command matches, so a command that exists only in the cfg
            // list never counts as generated-only.
            var eniInitCmd = FindEniInitCmd(_slave.EniSlave, initCmd);
            if (eniInitCmd == null)
                return false;

            return _slave.EniSlave.AoeData.IsGeneratedOnlyInitCmd(eniInitCmd);
        }

#endregion

#region ItemListHelper

        // ---------------------------------------------------------
        // ItemListInitCmd

        /// <summary>
        /// helper to expose startup command as EcListHelper.ItemList
        /// </summary>
        public class ItemListInitCmd : EcListHelper.IItemList
        {
            private readonly List<EcSlaveCfgAoe.InitCmd> _list;

            public ItemListInitCmd(List<EcSlaveCfgAoe.InitCmd> list)
            {
                // check input
                if (Logger.InternalError.AssertListArgument(list, AppStrings.ResourceStrings.AoeNoInitCmdListMsg()))
                    throw new System.ArgumentNullException(AppStrings.ResourceStrings.AoeNoInitCmdListParam());

                _list = list;
            }

            // get item at idx
            public EcListHelper.IItem Get(int idx)
            {
                return _list[idx];
            }

            // get list size
            public int Size()
            {
                return _list.Count;
            }

            // clear list
            public void Clear()
            {
                // clear list
                _list.Clear();
            }

            // add init command to list
            public void Add(EcSlaveCfgAoe.InitCmd initCmd)
            {
                _list.Add(initCmd);
            }

            // add init command to list
            public void AddRange(IEnumerable<InitCmd> initCmd)
            {
                _list.AddRange(initCmd);
            }

            // remove init command from list
            public void Remove(EcSlaveCfgAoe.InitCmd initCmd)
            {
                _list.Remove(initCmd);
            }
        }

        // ---------------------------------------------------------
        // AoE modifier

        /// <summary>
        /// helper for modifiing cfg init commands list
        /// </summary>
        public class Modifier : EcListHelper.IItemListModifier
        {
            // reference to slave
            private readonly EcEniSlave _slave;

            public Modifier(EcEniSlave eniSlave)
            {
                // check input
                if (Logger.InternalError.AssertArgument(eniSlave != null, AppStrings.ResourceStrings.AoeModifierArgMsg()))
                    throw new System.ArgumentNullException(AppStrings.ResourceStrings.AoeModifierParam());

                _slave = eniSlave;
            }

            // add list item
            public bool AddListItem(EcListHelper.IItemList items, EcListHelper.IItem item)
            {
                // --------------------------------------------------------
                // init commands in ENI
                if (item is EcSlaveCfgAoe.InitCmd)
                {
                    var initCmd = item as EcSlaveCfgAoe.InitCmd;
                    EcEniSlaveAoe.InitCmd eniInitCmd = new EcEniSlaveAoe.InitCmd
                    {
                        Fixed = initCmd.Fixed,
                        Data = initCmd.Data,
                        Comment = initCmd.Comment,
                    };
                    // add transitions
                    foreach (EcSlaveCfgInitCmd.ETransition trans in initCmd.Transition)
                        eniInitCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)trans);

                    // add eni init command
                    return _slave.AoeData.AddInitCmd(eniInitCmd);
                }

                // --------------------------------------------------------
                // init commands in cfg
                if (items is EcSlaveCfgAoe.ItemListInitCmd && item is EcEniSlaveAoe.InitCmd)
                {
                    var list = items as EcSlaveCfgAoe.ItemListInitCmd;
                    var initCmd = item as EcEniSlaveAoe.InitCmd;

                    // create cfg init command
                    EcSlaveCfgAoe.InitCmd cfgInitCmd = new EcSlaveCfgAoe.InitCmd
                    {
                        Fixed = initCmd.Fixed,
                        Data = initCmd.Data,
                        Comment = initCmd.Comment
                    };

                    // add transitions
                    foreach(EcEniSlaveInitCmd.ETransition trans in initCmd.Transition)
                        cfgInitCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)trans);

                    // add cfg init command
                    list.Add(cfgInitCmd);

                    return true;
                }

                // Any other pairing of list and item types is reported as not handled.
                return false;
            }

            // edit list item
            public bool EditListItem(EcListHelper.IItem src, EcListHelper.IItem dst)
            {
                // -------------------------------------------------------------
                // init commands, from dst to ENI
                if (src is EcSlaveCfgAoe.InitCmd && dst is EcEniSlaveAoe.InitCmd)
                {
                    EcSlaveCfgAoe.InitCmd initCmd = src as EcSlaveCfgAoe.InitCmd;
                    EcEniSlaveAoe.InitCmd dstInitCmd = dst as EcEniSlaveAoe.InitCmd;

                    // Transitions are cleared before they are copied, so the target ends up with
                    // exactly the source's transitions and no duplicates.
                    dstInitCmd.Fixed = initCmd.Fixed;
                    dstInitCmd.Comment = initCmd.Comment;
                    dstInitCmd.Data = initCmd.Data;
                    dstInitCmd.Comment = initCmd.Comment;
                    dstInitCmd.Transition.Clear();

                    // add transitions
                    foreach (EcSlaveCfgInitCmd.ETransition trans in initCmd.Transition)
                        dstInitCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)trans);

                    // edit eni init command
                    return _slave.AoeData.EditInitCmd(dstInitCmd);
                }

                // -------------------------------------------------------------
                // init commands, from ENI to dst
                if (src is EcEniSlaveAoe.InitCmd && dst is EcSlaveCfgAoe.InitCmd)
                {
                    EcEniSlaveAoe.InitCmd eniInitCmd = src as EcEniSlaveAoe.InitCmd;
                    EcSlaveCfgAoe.InitCmd dstInitCmd = dst as EcSlaveCfgAoe.InitCmd;

                    // This direction only changes the cfg object in memory, so nothing is written
                    // to the ENI.
                    dstInitCmd.Fixed = eniInitCmd.Fixed;
                    dstInitCmd.Comment = eniInitCmd.Comment;
                    dstInitCmd.Data = eniInitCmd.Data;
                    dstInitCmd.Comment = eniInitCmd.Comment;
                    dstInitCmd.Transition.Clear();

                    // add transitions
                    foreach (EcSlaveCfgInitCmd.ETransition trans in eniInitCmd.Transition)
                        dstInitCmd.Transition.Add(trans);

                    return true;
                }

                return false;
            }

            // remove list item
            public bool RemoveListItem(EcListHelper.IItemList items, EcListHelper.IItem item)
            {
                // -------------------------------------------------------------
                // init commands, removes from ENI
                if (items is EcEniSlaveAoe.ItemListInitCmd && item is EcEniSlaveAoe.InitCmd)
                {
                    EcEniSlaveAoe.InitCmd initCmd = item as EcEniSlaveAoe.InitCmd;

                    // remove eni init command
                    return _slave.AoeData.RemoveInitCmd(initCmd);
                }

                // -------------------------------------------------------------
                // init commands, removes from list
                if (items is EcSlaveCfgAoe.ItemListInitCmd && item is EcSlaveCfgAoe.InitCmd)
                {
                    var list = items as EcSlaveCfgAoe.ItemListInitCmd;
                    var initCmd = item as EcSlaveCfgAoe.InitCmd;
                    list.Remove(initCmd);
                    return true;
                }

                return false;
            }

            // equals list item
            public bool EqualsListItem(EcListHelper.IItem src, EcListHelper.IItem dst)
            {
                // Items are compared property by property, using the property name from the
                // resources as the hash key.
                return EcListHelper.PropertiesEquals(src, dst, AppStrings.ResourceStrings.AoeEqualsHashCodeProperty());
            }

            /// <summary>
            /// helper for updating cfg list
            /// </summary>
            public bool UpdateListItems(EcListHelper.IItem[] src, EcListHelper.IItemList dst)
            {
                // update cfgs
                if (dst is EcEniSlaveAoe.ItemListInitCmd)
                    // update nothing
                    return false;

                // update initcmds
                if (dst is EcSlaveCfgAoe.ItemListInitCmd)
                {
                    var list = dst as EcSlaveCfgAoe.ItemListInitCmd;
                    // The cfg list is cleared and refilled in place, so the List held in InitCmds
                    // stays the same instance.
                    list.Clear();
                    // Any src item that is not a cfg InitCmd becomes null in the list because of
                    // the "as" cast.
                    list.AddRange(src.Select(i => i as EcSlaveCfgAoe.InitCmd));
                    return true;
                }

                return false;
            }
        }

#endregion

#region InitCmds / Settings

        // ---------------------------------------------------------
        // AoE init commands

        /// <summary>
        /// neutral init command
        /// </summary>
        [XmlType("AoeInitCmd")]
        public class InitCmd : EcSlaveCfgInitCmd
        {
            // ----------------------------------------------
            // member & properties

            // fixed initialization command, cannot be changed by e.g. slave link
            private bool _fixed;
            public bool Fixed
            {
                get { return _fixed; }
                set { _fixed = value; }
            }

            /// <summary>
            /// helper for list box
            /// </summary>
            public override string ToListItem()
            {
                // A non-empty Comment is shown in the list box; otherwise the base class's display
                // text is used.
                if (!string.IsNullOrEmpty(Comment))
                    return Comment;
                else
                    return base.ToListItem();
            }

            /// <summary>
            /// helper for hashing
            /// </summary>
            public override int ToHashItem()
            {
                // The class name and Fixed are mixed into the hash, so two commands that differ
                // only in Fixed hash differently.
                return (AppStrings.ResourceStrings.AoeClassName() + base.ToHashItem() + Fixed.ToString()).GetHashCode();
            }
        }

        // ---------------------------------------------------------
        // AoE desired settings

        public class AoeSettings
        {
            private byte[] _netId;
            public byte[] NetId
            {
                get { return _netId; }
                set { _netId = value; }
            }

            private bool _userdefinedNetId;
            public bool UserdefinedNetId
            {
                get { return _userdefinedNetId; }
                set { _userdefinedNetId = value; }
            }
        }

#endregion

    }
}
