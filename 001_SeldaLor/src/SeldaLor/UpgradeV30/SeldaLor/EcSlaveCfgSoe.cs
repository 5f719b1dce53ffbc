/*
 * Keeps a working copy of one slave's SoE init commands and object dictionary entries, loaded
 * lazily from the slave's ENI data, and writes init command changes back to it. Read builds both
 * lists the first time; later calls bring the existing init command list in line with the ENI
 * through EcListHelper.Update and ListItemModifier. The add, edit, move and remove methods change
 * the local InitCmds list, then call WriteInitCmds, which runs the same update the other way
 * round. When that update reports a change, WriteInitCmds raises a device notification and updates
 * slave dependencies. OdEntries are filled only while null, and each OdEntry hands value
 * conversions to the ENI entry it wraps.
 */
namespace SeldaLor.UpgradeV30.SeldaLor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using global::App.Engine;
    using global::EcEniEngine;
    using EcResources;
    using Logger = EcResources.Logger;

    public class EcSlaveCfgSoe
    {
        /// <summary>
        /// Source of the ENI slave (fetched again through GetEniSlave on each read and write) and
        /// of the device whose notifier WriteInitCmds uses.
        /// </summary>
        private readonly EcSlave mSlave;
        /// <summary>
        /// Created once in the constructor and bound to the ENI slave returned at that moment; its
        /// add, edit and remove calls go to that instance's SoeData.
        /// </summary>
        private readonly ListItemModifier mSoeItemListModifier;
        
        /// <summary>
        /// Null means not loaded yet; the property getters call Read in that case.
        /// </summary>
        private List<InitCmd> mInitCmds;
        private List<OdEntry> mOdEntries;

        /// <summary>
        /// The getter is lazy, so the first access also loads OdEntries if they are still null. The
        /// setter replaces the list without touching the ENI; WriteInitCmds uses it to install the
        /// caller's list.
        /// </summary>
        public List<InitCmd> InitCmds
        {
            get
            {
                if (mInitCmds == null)
                {
                    Read();
                }

                return mInitCmds;
            }
            set
            {
                mInitCmds = value;
            }
        }

        public List<OdEntry> OdEntries
        {
            get
            {
                if (mOdEntries == null)
                {
                    Read();
                }

                return mOdEntries;
            }

            set
            {
                mOdEntries = value;
            }
        }

        /// <summary>
        /// Private so that instances come from Create, which checks the slave before construction.
        /// </summary>
        private EcSlaveCfgSoe(EcSlave slave)
        {
            this.mSlave = slave;
            // GetEniSlave is called here, so the ENI slave must already exist when this object is
            // created.
            this.mSoeItemListModifier = new ListItemModifier(slave, this.mSlave.GetEniSlave());
        }

        /// <summary>
        /// The assert helper's true result is treated as a failed check, so a null slave logs an
        /// internal error and yields null instead of throwing.
        /// </summary>
        public static EcSlaveCfgSoe Create(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.SlaveCfgSoe_Create_NullArgument()))
            {
                return null;
            }

            return new EcSlaveCfgSoe(slave);
        }

        /// <summary>
        /// Reads the SoE init commands and object dictionary entries from the EniSlave.
        /// </summary>
        public void Read()
        {
            // first, read the SoE init commands
            if (mInitCmds == null)
            {
                // First load: each ENI init command becomes a new local InitCmd with the same
                // fields, kept in the ENI order.
                mInitCmds = new List<InitCmd>();

                foreach (var enIInitCmd in this.mSlave.GetEniSlave().SoeData.InitCmds)
                {
                    var initCmd = new InitCmd
                    {
                        Data = enIInitCmd.Data,
                        Comment = enIInitCmd.Comment,
                        Idn = enIInitCmd.Idn,
                        Chn = enIInitCmd.Chn,
                        Fixed = enIInitCmd.Fixed
                    };

                    foreach (var transition in enIInitCmd.Transition)
                    {
                        // The cast keeps the numeric enum value, so both ETransition enums must
                        // use the same numbering for transitions to survive the copy.
                        initCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);
                    }

                    this.mInitCmds.Add(initCmd);
                }
            }
            else
            {
                // On later reads the ENI list is the source and the local list the target, the
                // reverse of WriteInitCmds. Existing local objects are edited, added or removed in
                // place through ListItemModifier, so references that callers hold stay valid.
                EcListHelper.Update(this.mSoeItemListModifier, new EcEniSlaveSoe.ItemListInitCmd(this.mSlave.GetEniSlave().SoeData.InitCmds), new InitCmdList(this.InitCmds));
            }

            // second, read the OD
            if (mOdEntries == null)
            {
                // Entries are only built while the list is null; later Read calls leave existing
                // OdEntry objects as they are.
                mOdEntries = new List<OdEntry>();

                foreach (var enIodEntry in this.mSlave.GetEniSlave().SoeData.OdEntries)
                {
                    // The ENI entry is passed in so the OdEntry can use it later for value
                    // conversions.
                    var odEntry = new OdEntry(enIodEntry)
                    {
                        Name = enIodEntry.Name,
                        Index = enIodEntry.Index,
                        IndexToWrite = enIodEntry.GenerateIndexToWrite(), //SoE specific index (IDN)
                        ValueAsString = enIodEntry.ValueAsString,
                        Value = enIodEntry.Value,
                    };

                    // The choice options come from the ENI entry's value segments and are later
                    // returned by GetLinks.
                    odEntry.SetLinks(enIodEntry.GetValueSegments());

                    this.mOdEntries.Add(odEntry);
                }
            }
        }

        /// <summary>
        /// Matches on the Idn and Chn pair only. With duplicates the first ENI command in list
        /// order wins, and with no match, or a failed argument check, the result is null.
        /// </summary>
        internal static EcEniSlaveSoe.InitCmd FindMatchingInitCmd(EcEniSlave eniSlave, InitCmd amsInitCmd)
        {
            if (Logger.InternalError.AssertArgument(eniSlave != null, AppStrings.ResourceStrings.SlaveCfgSoe_FindMatchingInitCmd_EniSlave())) return null;
            if (Logger.InternalError.AssertArgument(amsInitCmd != null, AppStrings.ResourceStrings.SlaveCfgSoe_FindMatchingInitCmd_InitCmd())) return null;

            return eniSlave.SoeData.InitCmds.FirstOrDefault(x => x.Idn == amsInitCmd.Idn && x.Chn == amsInitCmd.Chn);
        }

        /// <summary>
        /// Builds a new ENI command that is not added to any ENI list; the caller decides what to
        /// do with it.
        /// </summary>
        internal static EcEniSlaveSoe.InitCmd ToEniInitCmd(InitCmd initCmd)
        {
            if (Logger.InternalError.AssertArgument(initCmd != null, AppStrings.ResourceStrings.SlaveCfgSoe_ToEniInitCmd_InitCmd())) return null;

            var newInitCmd = new EcEniSlaveSoe.InitCmd
            {
                Chn = initCmd.Chn,
                Idn = initCmd.Idn,
                Data = initCmd.Data,
                Comment = initCmd.Comment,
                Fixed = initCmd.Fixed
            };

            foreach (var tranistion in initCmd.Transition)
            {
                newInitCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)tranistion);
            }

            return newInitCmd;
        }

        /// <summary>
        /// Reverse of ToEniInitCmd: returns a new local copy, or null after logging when the input
        /// is null.
        /// </summary>
        internal static InitCmd FromEngineInitCmd(EcEniSlaveSoe.InitCmd initCmd)
        {
            if (Logger.InternalError.AssertArgument(initCmd != null, AppStrings.ResourceStrings.SlaveCfgSoe_ToEniInitCmd_InitCmd())) return null;

            var newInitCmd = new InitCmd
            {
                Chn = initCmd.Chn,
                Idn = initCmd.Idn,
                Data = initCmd.Data,
                Comment = initCmd.Comment,
                Fixed = initCmd.Fixed
            };

            foreach (var tranistion in initCmd.Transition)
            {
                newInitCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)tranistion);
            }

            return newInitCmd;
        }

        /// <summary>
        /// Appends at the end, without a duplicate check, then writes the whole list. The item
        /// stays in the local list whatever the write returns.
        /// </summary>
        public bool AddInitCmd(InitCmd initCmd)
        {
            this.InitCmds.Add(initCmd);

            return this.WriteInitCmds(this.InitCmds);
        }

        /// <summary>
        /// The caller changes the command object in place beforehand; this only checks that the
        /// object is in the list (List.Contains, so by Equals) and lets the list update find the
        /// changed properties.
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
        /// Dry run that changes neither list; it applies the same rules, including the fixed rule,
        /// as a real move.
        /// </summary>
        public bool CanMoveInitCmd(InitCmd initCmd, int step)
        {
            return this.MoveInitCmdCore(initCmd, step, true);
        }

        /// <summary>
        /// Failure is only logged through the assert, with the command name and step in the
        /// message; nothing is returned to the caller.
        /// </summary>
        public void MoveInitCmd2(InitCmd initCmd, int step)
        {
            Logger.InternalError.Assert( this.MoveInitCmdCore(initCmd, step, false),
                string.Format(AppStrings.ResourceStrings.SlaveCfgSoe_MoveInitCmd2_MoveFailed(), initCmd.GenerateName(), step));
        }

        [Obsolete("MoveInitCmd is deprecated, please use MoveInitCmd2 instead.")]
        public bool MoveInitCmd(InitCmd initCmd, int step, bool tryOnly = false)
        {
            return this.MoveInitCmdCore(initCmd, step, tryOnly);
        }

        /// <summary>
        /// With tryOnly set, EcListHelper reports whether the move is possible and collects in
        /// cmdsMoved the commands it would shift. The move is refused if any of those has Fixed
        /// set. Without tryOnly, the dry run runs first, so the fixed rule also guards real moves.
        /// </summary>
        private bool MoveInitCmdCore(InitCmd initCmd, int step, bool tryOnly = false)
        {
            if (Logger.InternalError.AssertArgument(initCmd != null, AppStrings.ResourceStrings.SlaveCfgSoe_MoveInitCmd_InitCmd())) return false;

            if (tryOnly)
            {
                var cmdsMoved = new List<InitCmd>();

                // try to move the items and return the failure
                if (!EcListHelper.CanMoveItem(this.InitCmds, initCmd, step, cmdsMoved))
                {
                    return false;
                }

                // never move a fixed command
                return cmdsMoved.All(x => !x.Fixed);
            }
            else
            {
                // try to move the items and return the failure
                if (!this.MoveInitCmdCore(initCmd, step, true) || !EcListHelper.MoveItem(this.InitCmds, initCmd, step))
                {
                    return false;
                }

                // write the data to the ENI
                return this.WriteInitCmds(this.InitCmds);
            }
        }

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
        /// Installs the given list as InitCmds, then updates the ENI list from it, with the local
        /// list as the source. The out flag tells whether any ENI item was added, edited or
        /// removed. A failed update returns false, with the local list already replaced.
        /// </summary>
        public bool WriteInitCmds(List<InitCmd> initCmds, bool skipUpdateDependencies = false)
        {
            this.InitCmds = initCmds;

            bool changedInitCmds;

            // Write the InitCmds back to the ENI
            if (!EcListHelper.Update(this.mSoeItemListModifier,
                new InitCmdList(this.InitCmds),
                new EcEniSlaveSoe.ItemListInitCmd(this.mSlave.GetEniSlave().SoeData.InitCmds),
                out changedInitCmds))
            {
                return false;
            }

            if (changedInitCmds)
            {
                // Listeners get the notification before slave dependencies are updated, and
                // neither step runs when nothing changed.
                this.mSlave.Device.GetEventNotifier().Notify(NotificationCode.EOnInitCmdTabChanged, null);
                this.mSlave.UpdateSlaveDependencies(skipUpdateDependencies);
            }

            return true;
        }

        /// <summary>
        /// Callbacks EcListHelper uses to change items. Each method checks the runtime types of the
        /// list and item, so one instance serves both directions: local to ENI, and ENI to local.
        /// </summary>
        internal class ListItemModifier : EcListHelper.IItemListModifier
        {
            private readonly EcSlave mSlave;
            private readonly EcEniSlave mEniSlave;

            public ListItemModifier(EcSlave slave, EcEniSlave eniSlave)
            {
                // Unlike Create, a null slave or ENI slave here throws ArgumentNullException after
                // the assert logs it.
                if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.SlaveCfgSoe_ItemListModifier_Slave()))
                {
                    throw new ArgumentNullException(AppStrings.ResourceStrings.SlaveCfgSoe_ItemListModifier_SlaveParam());
                }

                if (Logger.InternalError.AssertArgument(eniSlave != null, AppStrings.ResourceStrings.SlaveCfgSoe_ItemListModifier_EniSlave()))
                {
                    throw new ArgumentNullException(AppStrings.ResourceStrings.SlaveCfgSoe_ItemListModifier_EniSlaveParam());
                }

                this.mSlave = slave;
                this.mEniSlave = eniSlave;
            }

            /// <summary>
            /// A local InitCmd is converted and added to the bound ENI slave's SoeData, whatever
            /// itemList is, and SoeData's result is returned. An ENI command is converted and
            /// appended to an InitCmdList. Any other pairing returns false.
            /// </summary>
            public bool AddListItem(EcListHelper.IItemList itemList, EcListHelper.IItem item)
            {
                if (item is InitCmd)
                {
                    var initCmdItem = item as InitCmd;
                    var initCmd = new EcEniSlaveSoe.InitCmd 
                    { 
                        Fixed = initCmdItem.Fixed, 
                        Data = initCmdItem.Data, 
                        Comment = initCmdItem.Comment, 
                        Idn = initCmdItem.Idn, 
                        Chn = initCmdItem.Chn 
                    };

                    foreach (var transition in initCmdItem.Transition)
                    {
                        initCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)transition);
                    }

                    return this.mEniSlave.SoeData.AddInitCmd(initCmd);
                }
                else if (itemList is InitCmdList && item is EcEniSlaveSoe.InitCmd)
                {
                    var soeItemList = itemList as InitCmdList;
                    var initCmdItem = item as EcEniSlaveSoe.InitCmd;

                    var initCmd = new InitCmd
                    {
                        Fixed = initCmdItem.Fixed,
                        Data = initCmdItem.Data,
                        Comment = initCmdItem.Comment,
                        Idn = initCmdItem.Idn,
                        Chn = initCmdItem.Chn
                    };

                    foreach (var transition in initCmdItem.Transition)
                    {
                        initCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);
                    }

                    soeItemList.Add(initCmd);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Copies every field from source to destination. Transitions are cleared and refilled,
            /// so their count and order follow the source exactly.
            /// </summary>
            public bool EditListItem(EcListHelper.IItem srcItem, EcListHelper.IItem dstItem)
            {
                if (srcItem is InitCmd && dstItem is EcEniSlaveSoe.InitCmd)
                {
                    var initCmdSrc = srcItem as InitCmd;
                    var initCmdDst = dstItem as EcEniSlaveSoe.InitCmd;

                    initCmdDst.Fixed = initCmdSrc.Fixed;
                    initCmdDst.Comment = initCmdSrc.Comment;
                    initCmdDst.Data = initCmdSrc.Data;
                    initCmdDst.Comment = initCmdSrc.Comment;
                    initCmdDst.Idn = initCmdSrc.Idn;
                    initCmdDst.Chn = initCmdSrc.Chn;

                    initCmdDst.Transition.Clear();
                    
                    foreach (var transition in initCmdSrc.Transition)
                    {
                        initCmdDst.Transition.Add((EcEniSlaveInitCmd.ETransition)transition);
                    }

                    // Only the ENI direction reports the change to SoeData and passes on its
                    // result; the local direction always returns true.
                    return this.mEniSlave.SoeData.EditInitCmd(initCmdDst);
                }
                else if (srcItem is EcEniSlaveSoe.InitCmd && dstItem is InitCmd)
                {
                    var initCmdSrc = srcItem as EcEniSlaveSoe.InitCmd;
                    var initCmdDst = dstItem as InitCmd;

                    initCmdDst.Fixed = initCmdSrc.Fixed;
                    initCmdDst.Comment = initCmdSrc.Comment;
                    initCmdDst.Data = initCmdSrc.Data;
                    initCmdDst.Comment = initCmdSrc.Comment;
                    initCmdDst.Idn = initCmdSrc.Idn;
                    initCmdDst.Chn = initCmdSrc.Chn;

                    initCmdDst.Transition.Clear();

                    foreach (var transition in initCmdSrc.Transition)
                    {
                        initCmdDst.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);
                    }

                    return true;
                }

                return false;
            }

            /// <summary>
            /// ENI items are removed through SoeData, which gives the result. Local items are
            /// removed from the wrapped list, and true is returned even if the item was not found.
            /// </summary>
            public bool RemoveListItem(EcListHelper.IItemList itemList, EcListHelper.IItem item)
            {
                if (itemList is EcEniSlaveSoe.ItemListInitCmd && item is EcEniSlaveSoe.InitCmd)
                {
                    var initCmd = item as EcEniSlaveSoe.InitCmd;
                    return this.mEniSlave.SoeData.RemoveInitCmd(initCmd);
                }
                else if (itemList is InitCmdList && item is InitCmd)
                {
                    var soeItemList = itemList as InitCmdList;
                    var initCmd = item as InitCmd;

                    soeItemList.RemoveItem(initCmd);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Two items count as equal when their properties match, leaving out the properties
            /// named in the resource string. This decides whether EcListHelper has to edit an item.
            /// </summary>
            public bool EqualsListItem(EcListHelper.IItem item1, EcListHelper.IItem item2)
            {
                return EcListHelper.PropertiesEquals(item1, item2, AppStrings.ResourceStrings.SlaveCfgSoe_ItemListModifier_PropertiesToSkip());
            }

            /// <summary>
            /// Reordering is allowed only on the local list. It is cleared and refilled in the
            /// given order, and any item that is not an InitCmd becomes a null entry through the as
            /// cast.
            /// </summary>
            public bool UpdateListItems(EcListHelper.IItem[] items, EcListHelper.IItemList itemList)
            {
                // do not allow updating on Eni items
                if(itemList is EcEniSlaveSoe.ItemListInitCmd)
                {
                    return false;
                }
                else if(itemList is InitCmdList)
                {
                    var soeItemList = itemList as InitCmdList;
                    soeItemList.Clear();
                    soeItemList.AddRange(items.Select(x => x as InitCmd));
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Wraps the list by reference, without copying, so every change made through this wrapper
        /// changes the caller's list, for example the object's InitCmds.
        /// </summary>
        internal class InitCmdList : EcListHelper.IItemList
        {
            private readonly List<InitCmd> mInitCmds;

            public InitCmdList(List<InitCmd> initCmds)
            {
                // A failed list check throws instead of keeping a bad list.
                if (Logger.InternalError.AssertListArgument(initCmds, AppStrings.ResourceStrings.SlaveCfgSoe_ItemList_InitCmds()))
                {
                    throw new ArgumentNullException(AppStrings.ResourceStrings.SlaveCfgSoe_ItemList_InitCmdsParam());
                }
                this.mInitCmds = initCmds;
            }

            public EcListHelper.IItem Get(int index)
            {
                return this.mInitCmds[index];
            }

            public int Size()
            {
                return this.mInitCmds.Count;
            }

            public void Clear()
            {
                this.mInitCmds.Clear();
            }

            public void Add(InitCmd initCmd)
            {
                this.mInitCmds.Add(initCmd);
            }

            public void AddRange(IEnumerable<InitCmd> initCmds)
            {
                this.mInitCmds.AddRange(initCmds);
            }

            public void RemoveItem(InitCmd initCmd)
            {
                this.mInitCmds.Remove(initCmd);
            }
        }

        /// <summary>
        /// Fixes the XML element name used when this type is serialized.
        /// </summary>
        [XmlType("SoeInitCmd")]
        public class InitCmd : EcSlaveCfgInitCmd
        {
            private uint mIdn;
            private uint mChn;
            private bool mFixed;

            /// <summary>
            /// Splits Idn into bit 15 (read or write), bits 12 to 14 (atFlag) and bits 0 to 11
            /// (number), and shows Chn as a letter counted from 'A'. Example: Idn 0x9005 has bit 15
            /// set, so it is a write; (0x9005 &gt;&gt; 12) &amp; 7 = 9 &amp; 7 = 1; the number is
            /// 5; Chn 1 gives 'B'.
            /// </summary>
            public override string GenerateName()
            {
                var operation = (this.Idn & 0x8000) > 0 ? AppStrings.ResourceStrings.General_Operation_Write() : AppStrings.ResourceStrings.General_Operation_Read();
                var atFlag = (this.Idn >> 12) & 0x7;
                var idn = (this.Idn & 0xFFF);

                return string.Format(AppStrings.ResourceStrings.SlaveCfgSoe_InitCmd_GenerateName(), operation, atFlag, idn, (char)(65 + this.Chn));
            }

            public uint Idn
            {
                get { return this.mIdn; }
                set { this.mIdn = value; }
            }

            public uint Chn
            {
                get { return this.mChn; }
                set { this.mChn = value; }
            }

            public bool Fixed
            {
                get { return this.mFixed; }
                set { this.mFixed = value; }
            }

            public override string ToListItem()
            {
                return string.Format(AppStrings.ResourceStrings.SlaveCfgSoe_InitCmd_ToListItem(), Idn, Chn);
            }
            
            /// <summary>
            /// Builds the hash from the prefix, the base hash item and Idn, Chn and Fixed joined as
            /// text, so a change to any of these changes the value.
            /// </summary>
            public override int ToHashItem()
            {
                return (AppStrings.ResourceStrings.SlaveCfgSoe_InitCmd_HashPrefix() + base.ToHashItem() + Idn.ToString() + Chn.ToString() + Fixed.ToString()).GetHashCode();
            }
        }

        /// <summary>
        /// Holds name, index and value as separate copies, so the setters change only this object.
        /// Conversions go to the wrapped ENI entry, which must be non-null, and the internal
        /// constructor leaves that to the code in this class.
        /// </summary>
        public class OdEntry
        {
            private readonly EcEniSlaveSoe.SoeOdEntry mEniOdEntry;

            private string mName;
            private uint mIndex;
            /// <summary>
            /// Set from GenerateIndexToWrite during Read and can differ from Index.
            /// </summary>
            private string mIndexToWrite;
            private object mValue;
            private string mValueAsString;
            private IEnumerable<ChoiceOption> mAllowedValues;

            public string Name
            {
                get { return this.mName; }
                set { this.mName = value; }
            }

            public uint Index
            {
                get { return this.mIndex; }
                set { this.mIndex = value; }
            }

            public string IndexToWrite
            {
                get { return this.mIndexToWrite; }
                set { this.mIndexToWrite = value; }
            }

            public object Value
            {
                get { return this.mValue; }
                set { this.mValue = value; }
            }

            public string ValueAsString
            {
                get { return this.mValueAsString; }
                set { this.mValueAsString = value; }
            }

            /// <summary>
            /// Returns whatever SetLinks last stored; null until SetLinks is called.
            /// </summary>
            internal IEnumerable<ChoiceOption> GetLinks()
            {
                return this.mAllowedValues;
            }

            internal void SetLinks(IEnumerable<ChoiceOption> allowedValues)
            {
                this.mAllowedValues = allowedValues;
            }

            internal OdEntry(EcEniSlaveSoe.SoeOdEntry eniOdEntry)
            {
                this.mEniOdEntry = eniOdEntry;
            }

            /// <summary>
            /// The conversion methods only return results from the ENI entry; they do not change
            /// Value or ValueAsString.
            /// </summary>
            public string ValueToByteArrayString(object newValue)
            {
                return this.mEniOdEntry.ValueToByteArrayString(newValue);
            }

            public object ByteArrayStringToValue(string newValue)
            {
                return this.mEniOdEntry.ByteArrayStringToValue(newValue);
            }

            public string ValueToString(object newValue)
            {
                return this.mEniOdEntry.ValueToString(newValue);
            }

            public string ValueToFormattedString(object newValue)
            {
                return this.mEniOdEntry.ValueToFormattedString(newValue);
            }
        }
    }
}
