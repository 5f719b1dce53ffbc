/*
 * Holds the SoE side of one EtherCAT slave: it records which mailbox and SoE features the slave's
 * ESI header supports, turns the configured SoE init command records into editable InitCmd
 * wrappers, and lists IDN entries from the slave's offline dictionary. Create must run first
 * because it sets the feature flags and builds the object; Read then fills InitCmds and clears the
 * cached IDN list so OdEntries rebuilds it on next access. Each InitCmd keeps its source record in
 * InfoCommandObject, and the add, edit, move and remove methods change the underlying records and
 * mark the ENI document as changed. None of these methods rebuild InitCmds, so only a new Read
 * shows their changes in that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Slaves.Core;
using App.Engine.Models;
using Topology;
using App.Engine;
using App.Diagnostics;

namespace EcEniEngine
{
    /// <summary>
    /// Owns the slave reference, the wrapped init command list and the lazily built IDN entry
    /// cache.
    /// </summary>
    public class EcEniSlaveSoe
    {
        #region EcSoe

        /// <summary>
        /// Each member is a single bit, so element masks combine with OR; for example EName |
        /// EValue gives 0x42.
        /// </summary>
        [Flags]
        public enum EcSoeElementFlags : byte { EDataState = 0x01, EName = 0x02, EAttribute = 0x04, EUnit = 0x08, EMin = 0x10, EMax = 0x20, EValue = 0x40, EDefaultValue = 0x80 };

        /// <summary>
        /// Requests and their responses come in pairs: a read request 0x01 is answered by 0x02, and
        /// a write request 0x03 by 0x04.
        /// </summary>
        public enum EcSoeOpCode : byte { EReadReq = 0x01, EReadRsp = 0x02, EWriteReq = 0x03, EWriteRsp = 0x04 };

        #endregion EcSoe

        #region EcSoeInitCmd

        /// <summary>
        /// Exposes the read-only init command collection through the list helper's IItemList
        /// interface. Get and Size pass straight through to the collection, so an index outside
        /// 0..Size()-1 throws from the collection itself.
        /// </summary>
        public class ItemListInitCmd : EcListHelper.IItemList
        {
            readonly System.Collections.ObjectModel.ReadOnlyCollection<InitCmd> mList;
            public ItemListInitCmd(System.Collections.ObjectModel.ReadOnlyCollection<InitCmd> list)
            {
                // When the list assertion returns true, construction stops with
                // ArgumentNullException, so no adapter is ever built around a list the assertion
                // rejected.
                if (EcResources.Logger.InternalError.AssertListArgument(list, "")) { throw new ArgumentNullException(); }
                mList = list;
            }
            public EcListHelper.IItem Get(int idx)
            {
                return this.mList[idx];
            }
            public int Size()
            {
                return this.mList.Count;
            }
        }
        /// <summary>
        /// Editable copy of one SoE init command. Read fills it from an InitCmdRecord, and the
        /// record stays reachable through InfoCommandObject so edits can be written back to it.
        /// </summary>
        public class InitCmd : EcEniSlaveInitCmd
        {
            uint mIdn;
            public uint Idn
            {
                get { return mIdn; }
                set { mIdn = value; }
            }
            uint mChn;
            public uint Chn
            {
                get { return mChn; }
                set { mChn = value; }
            }

            object mInfoCommandObject;
            public object InfoCommandObject
            {
                get { return this.mInfoCommandObject; }
                set { this.mInfoCommandObject = value; }
            }

            /// <summary>
            /// A null InfoCommandObject casts to null. The edit and move methods treat that as a
            /// wrapper that is not tied to any record, while any other object type throws
            /// InvalidCastException.
            /// </summary>
            internal InitCmdRecord GetInfoCommand()
            {
                return (InitCmdRecord)this.InfoCommandObject;
            }

            /// <summary>
            /// Mirrors the record's Active flag. CanMoveInitCmd refuses to move a command onto a
            /// position whose record is active.
            /// </summary>
            bool mFixed;
            public bool Fixed
            {
                get { return this.mFixed; }
                set { this.mFixed = value; }
            }

            /// <summary>
            /// The command's data was entered by hand (not taken from the object dictionary).
            /// </summary>
            public bool ManualValue { get; set; }

            public override string ToListItem()
            {
                return String.Format("[IDN: {0}] [CHN: {1}]", Idn, Chn);
            }
            /// <summary>
            /// Builds the hash from a string that joins the base hash, Idn, Chn and Fixed with no
            /// separators. For example, Idn 35, Chn 1 and Fixed true add "351True" after the base
            /// part.
            /// </summary>
            public override int ToHashItem()
            {
                return ("COLLECTION" + base.ToHashItem() + Idn + Chn + Fixed.ToString()).GetHashCode();
            }
        }
        #endregion EcSoeInitCmd

        #region EcEniSoeOdEntry
        /// <summary>
        /// SoE Od Entry
        /// 
        /// </summary>
        public class SoeOdEntry
        {
            /// <summary>
            /// The dictionary entry that every value conversion below is based on; it is set by
            /// SetOdObject when the entries are listed.
            /// </summary>
            Entry2 mOdEntry;

            internal Entry2 GetOdObject()
            {
                return this.mOdEntry;
            }
            internal void SetOdObject(Entry2 odEntry)
            {
                this.mOdEntry = odEntry;
            }
            string mName;
            public string Name
            {
                get { return mName; }
                set { mName = value; }
            }
            uint mIndex;
            public uint Index
            {
                get { return mIndex; }
                set { mIndex = value; }
            }

            /// <summary>
            /// The parts are printed as decimal numbers, so Index 0x8FFF gives "P-0-4095".
            /// </summary>
            public string GenerateIndexToWrite()
            {
                // Determine if operationdatat or parameter
                uint isOperationParameter = Index & 0x8000;
                // Bit 15 picks the prefix, bits 12 to 14 give the block number and bits 0 to 11
                // the IDN. For example, Index 0x8023 gives "P-0-35" and Index 0x1005 gives
                // "S-1-5".
                uint blockNumber = (Index >> 12) & 0x07;
                uint idn = Index & 0x0FFF;

                return String.Format("{0}-{1}-{2}",
                    (isOperationParameter == 0) ? "S" : "P",
                    blockNumber,
                    idn);
            }

            /// <summary>
            /// The value and its text are stored separately, and EnumerateOdEntryList fills them
            /// from the same dictionary entry. Setting one of them does not update the other.
            /// </summary>
            object mValue;
            public object Value
            {
                get { return this.mValue; }
                set { this.mValue = value; }
            }
            string mValueAsString;
            public string ValueAsString
            {
                get { return this.mValueAsString; }
                set { this.mValueAsString = value; }
            }
            /// <summary>
            /// The named value options of the entry. A null value makes SoeOdSubEntry.EnumValues
            /// return null.
            /// </summary>
            IEnumerable<ChoiceOption> mSizes;

            internal IEnumerable<ChoiceOption> GetValueSegments()
            {
                return this.mSizes;
            }
            internal void SetValueSegments(IEnumerable<ChoiceOption> sizes)
            {
                this.mSizes = sizes;
            }

            /// <summary>
            /// The four conversions pass the stored dictionary entry to ValueConverter, so they
            /// only reflect the entry's type after SetOdObject has run.
            /// </summary>
            public string ValueToByteArrayString(object newValue)
            {
                return ValueConverter.FormatAsHex(this.GetOdObject(), newValue);
            }
            public string ValueToString(object newValue)
            {
                return ValueConverter.FormatBufferValue(this.GetOdObject(), newValue);
            }
            public object ByteArrayStringToValue(string newValue)
            {
                return ValueConverter.EvaluateWithText(this.GetOdObject(), newValue);
            }
            public string ValueToFormattedString(object newValue)
            {
                return ValueConverter.FormatStoredBytes(this.GetOdObject(), newValue);
            }

            List<SoeOdSubEntry> mSubEntries;
            /// <summary>
            /// The elements of the IDN shown as sub entries: the value (sub index 0).
            /// </summary>
            public List<SoeOdSubEntry> SubEntries
            {
                get
                {
                    // The list is built on first access with a single sub entry that reads through
                    // to this entry. Later calls return the same list instance.
                    if (this.mSubEntries == null)
                    {
                        this.mSubEntries = new List<SoeOdSubEntry> { new SoeOdSubEntry(this) };
                    }
                    return this.mSubEntries;
                }
            }
        }

        /// <summary>
        /// One element of an SoE OD entry; the conversions go through the entry's dictionary entry.
        /// </summary>
        public class SoeOdSubEntry
        {
            /// <summary>
            /// The sub entry holds no data of its own. Name, value and conversions are read from
            /// the parent on every access, so changes to the parent show at once.
            /// </summary>
            readonly SoeOdEntry mEntry;

            public SoeOdSubEntry(SoeOdEntry entry)
            {
                this.mEntry = entry;
            }
            public string Name
            {
                get { return this.mEntry.Name; }
            }
            public uint SubIndex
            {
                // Always 0, because an IDN is shown as a single element.
                get { return 0; }
            }
            public object Value
            {
                get { return this.mEntry.Value; }
            }
            public string ValueAsString
            {
                get { return this.mEntry.ValueAsString; }
            }
            /// <summary>
            /// The named values; null when there are none.
            /// </summary>
            public IEnumerable<EcEniCoeOdEnumConstant> EnumValues
            {
                get
                {
                    IEnumerable<ChoiceOption> options = this.mEntry.GetValueSegments();
                    // Each call makes a new list of freshly built constants. For example, two
                    // options give a two-item list, each with its label and value.
                    return options == null ? null : options.Select(o => new EcEniCoeOdEnumConstant { Name = o.Label(), Value = o.Value() }).ToList();
                }
            }
            /// <summary>
            /// The data type (the register kinds follow the order of EcEniSoeOdDataType).
            /// </summary>
            public EcEniCoeOdDataType Type
            {
                get
                {
                    // A missing dictionary entry, or an entry without a value part, is reported as
                    // ENoEntry rather than as an error.
                    if (this.mEntry.GetOdObject() == null || this.mEntry.GetOdObject().Value() == null)
                    {
                        return EcEniCoeOdDataType.ENoEntry;
                    }
                    EcEniCoeOdDataType type;
                    // The numeric data type is cast to the SoE enum, and that member's name is
                    // then parsed as a CoE type. A name with no CoE match gives EUnknown, while a
                    // number with no SoE member becomes its digits, which Enum.TryParse accepts as
                    // a numeric value.
                    return Enum.TryParse(((EcEniSoeOdDataType)this.mEntry.GetOdObject().Value().DataType()).ToString(), out type) ? type : EcEniCoeOdDataType.EUnknown;
                }
            }
            public string TypeAsString
            {
                get { return this.Type.GetName(); }
            }
            public string ValueToByteArrayString(object newValue)
            {
                return this.mEntry.ValueToByteArrayString(newValue);
            }
            public string ValueToString(object newValue)
            {
                return this.mEntry.ValueToString(newValue);
            }
            public object ByteArrayStringToValue(string newValue)
            {
                return this.mEntry.ByteArrayStringToValue(newValue);
            }
            public string ValueToFormattedString(object newValue)
            {
                return this.mEntry.ValueToFormattedString(newValue);
            }
        }

        /// <summary>
        /// The IDN text of an index ("S-0-35", "P-1-5").
        /// </summary>
        public static string IndexToIsn(uint index)
        {
            // A temporary entry is built only to reuse its formatting; for example, index 0x0023
            // gives "S-0-35".
            return new SoeOdEntry { Index = index }.GenerateIndexToWrite();
        }
        #endregion EcEniSoeOdEntry

        #region EcSoeSlave
        /// <summary>
        /// The slave being wrapped. It is set once in the constructor, and every method reads the
        /// slave context through it.
        /// </summary>
        EcEniSlave mSlave;
        public EcEniSlave Slave
        {
            get { return this.mSlave; }
            private set { this.mSlave = value; }
        }

        /// <summary>
        /// Holds the wrappers built by Read. It is an empty list until Read finds configured
        /// commands.
        /// </summary>
        ReadOnlyCollection<InitCmd> mInitCmds;
        public ReadOnlyCollection<InitCmd> InitCmds
        {
            get { return this.mInitCmds; }
            set { this.mInitCmds = value; }
        }

        /// <summary>
        /// Private, so instances come only from Create, which also sets the slave's feature flags.
        /// </summary>
        EcEniSlaveSoe(EcEniSlave slave)
        {
            Slave = slave;
            InitCmds = new List<InitCmd>().AsReadOnly();
        }
        public static EcEniSlaveSoe Create(EcEniSlave slave)
        {
            // When the assertion on the slave returns true, Create returns null instead of an
            // object, so callers must check for null.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "")) { return null; }
            EcEniSlaveSoe obj = new EcEniSlaveSoe(slave);
            // A slave whose ESI has no header still gets an object, but no feature flags are
            // added.
            if (slave.GetSlaveContext().EsiInfo.Header == null) { return obj; }
            // The mailbox feature is added before the SoE check, so a header without an SoE
            // section still marks the slave as having a mailbox.
            slave.Features.Add(EcEniSlave.EFeature.EMailBox);
            if (slave.GetSlaveContext().EsiInfo.Header.HasMailboxState()) { slave.Features.Add(EcEniSlave.EFeature.EMailBoxState); }
            if (slave.GetSlaveContext().EsiInfo.Header.Soe == null) { return obj; }
            slave.Features.Add(EcEniSlave.EFeature.ESoe);
            // The offline dictionary feature is added only when the first ESI node has a body with
            // at least one object.
            if (slave.GetSlaveContext().EsiInfo.FirstNode != null)
                if (slave.GetSlaveContext().EsiInfo.FirstNode.Body != null)
                    if (slave.GetSlaveContext().EsiInfo.FirstNode.Body.Objects.Count > 0)
                    { slave.Features.Add(EcEniSlave.EFeature.ESoeOfflineOd); }
            return obj;
        }
        /// <summary>
        /// Rebuilds the init command wrappers from the configuration's SoE mailbox and then clears
        /// the IDN entry cache.
        /// </summary>
        public void Read()
        {
            // Read Init Cmds.
            if (Slave.GetSlaveContext().Configuration.GetMailbox().GetSoe().GetInitCmds() != null)
            {
                List<EcEniSlaveSoe.InitCmd> list = new List<EcEniSlaveSoe.InitCmd>();
                foreach (Record soeInitCmd in Slave.GetSlaveContext().Configuration.GetMailbox().GetSoe().GetInitCmds())
                {
                    // Records whose Data() is null are skipped, so the wrapper list can be shorter
                    // than the record list.
                    if (soeInitCmd.Data() != null)
                    {
                        InitCmdRecord initCmd = soeInitCmd.Data();
                        // Field mapping: Active becomes Fixed, Address becomes Data, Priority
                        // becomes Idn and Position becomes Chn, and the record itself is kept for
                        // later write-back.
                        InitCmd cmd = new InitCmd()
                        {
                            Fixed = initCmd.Active(),
                            Data = initCmd.Address(),
                            Comment = initCmd.GetTitle(),
                            Idn = initCmd.Priority(),
                            Chn = initCmd.Position(),
                            InfoCommandObject = initCmd
                        };
                        // Each page kind is cast to a transition by its numeric value, so the two
                        // enums must keep matching values.
                        foreach (BlockKind el in initCmd.GetPages()) { cmd.Transition.Add((EcEniSlaveInitCmd.ETransition)el); }
                        list.Add(cmd);
                    }
                }
                // InitCmds is replaced only when the configuration supplies a list; otherwise the
                // previous wrappers stay.
                InitCmds = list.AsReadOnly();
            }
            // Read OdEntries.
            this.mOdEntries = null;
        }

        #region EcSoeOdEntry
        /// <summary>
        /// Cache of IDN entries, where null means not built yet. Read resets it to null, and
        /// OdEntries rebuilds it on the next access.
        /// </summary>
        List<SoeOdEntry>mOdEntries;
        public List<SoeOdEntry> OdEntries
        {
            get
            {
                if (this.mOdEntries == null)
                {
                    this.mOdEntries = EnumerateOdEntryList();
                }
                return this.mOdEntries;
            }
        }
        /// <summary>
        /// Returns an empty list, never null, when there is no profile body, no objects or no built
        /// dictionary. That empty list is cached until Read clears it.
        /// </summary>
        List<SoeOdEntry> EnumerateOdEntryList()
        {
            List<SoeOdEntry> list = new List<SoeOdEntry>();
            if (Slave.GetSlaveContext().Configuration.CoeProfile != null)
            {
                if (Slave.GetSlaveContext().Configuration.CoeProfile.Body != null)
                {
                    if (Slave.GetSlaveContext().Configuration.CoeProfile.Body.Objects.Count > 0)
                    {
                        // Load Od from offline list.
                        DictionaryBuilder offlineOd = new DictionaryBuilder(Slave);
                        ObjectDictionary odList = offlineOd.Build(false);
                        // A null dictionary leaves the list empty rather than failing.
                        if (odList != null)
                        {
                            // Add Od entries to list.
                            foreach (KeyValuePair<uint, Entry2> idx in odList.Entries())
                            {
                                // One entry is made per dictionary entry, in the order that
                                // Entries() yields them, and each keeps its dictionary entry for
                                // later conversions.
                                SoeOdEntry soeOd = new SoeOdEntry();
                                soeOd.Name = idx.Value.Name();
                                soeOd.Index = idx.Value.Index();
                                soeOd.Value = ValueConverter.ReadValue(idx.Value);
                                soeOd.ValueAsString = ValueConverter.FormatValue(idx.Value);
                                soeOd.SetValueSegments(ValueConverter.GetOptions(idx.Value));
                                soeOd.SetOdObject(idx.Value);
                                list.Add(soeOd);
                            }
                        }
                    }
                }
            }
            return list;
        }
        #endregion EcSoeOdEntry

        #region Method InitCmds
        /// <summary>
        /// The drive channels of the slave: channel 0 and every channel an init command names, in
        /// ascending order.
        /// </summary>
        public IEnumerable<uint> GetChannels()
        {
            // The sorted set removes duplicates and keeps ascending order, and channel 0 is always
            // present. For example, commands on channels 2, 0 and 2 give 0, 2.
            var channels = new SortedSet<uint> { 0 };
            if (InitCmds != null)
            {
                foreach (InitCmd initCmd in InitCmds)
                {
                    channels.Add(initCmd.Chn);
                }
            }
            return channels;
        }

        /// <summary>
        /// Appends a new record to the SoE init command list of the ESI header. The given wrapper
        /// is not linked to the new record, and InitCmds does not change until Read runs again.
        /// </summary>
        public bool AddInitCmd(InitCmd initCmd)
        {
            List<InitCmdRecord> initCmdList = Slave.GetSlaveContext().EsiInfo.Header.Soe.InitCommands;
            // Without a list, nothing is added and nothing is marked as changed.
            if (initCmdList == null) { return false; }
            InitCmdRecord newSoeInitCmd = new InitCmdRecord();
            newSoeInitCmd.SetActive(initCmd.Fixed);
            newSoeInitCmd.SetPosition(initCmd.Chn);
            newSoeInitCmd.SetPriority(initCmd.Idn);
            newSoeInitCmd.SetPayload(initCmd.Data);
            newSoeInitCmd.SetLabel(initCmd.Comment);
            foreach (EcEniSlaveInitCmd.ETransition trans in initCmd.Transition) { newSoeInitCmd.GetPages().Add((BlockKind)trans); }
            initCmdList.Add(newSoeInitCmd);
            Slave.GetEniDocument().SetChanged();
            return true;
        }
        /// <summary>
        /// Writes the wrapper's channel, IDN, data, comment and transitions back to its record.
        /// Fixed is not written back, because SetActive is not called here.
        /// </summary>
        public bool EditInitCmd(InitCmd initCmd)
        {
            if (initCmd.GetInfoCommand() == null) { return false; }
            InitCmdRecord oldSoeInitCmd = initCmd.GetInfoCommand();
            oldSoeInitCmd.SetPosition(initCmd.Chn);
            oldSoeInitCmd.SetPriority(initCmd.Idn);
            oldSoeInitCmd.SetPayload(initCmd.Data);
            oldSoeInitCmd.SetLabel(initCmd.Comment);
            // The pages are cleared before the current transitions are added, so transitions
            // removed in the wrapper also leave the record.
            oldSoeInitCmd.GetPages().Clear();
            foreach (EcEniSlaveInitCmd.ETransition trans in initCmd.Transition) { oldSoeInitCmd.GetPages().Add((BlockKind)trans); }
            Slave.GetEniDocument().SetChanged();
            return true;
        }
        /// <summary>
        /// Returns true only when the record is in the list, the target index srcIndex + step is in
        /// range, and the record there is not active. For example, with three records, source 2 and
        /// step 1 give index 3, which is out of range, so the result is false.
        /// </summary>
        public bool CanMoveInitCmd(InitCmd initCmd, int step)
        {
            List<InitCmdRecord> initCmdList = Slave.GetSlaveContext().EsiInfo.Header.Soe.InitCommands;
            if (initCmdList == null) { return false; }
            if (initCmd.GetInfoCommand() == null) { return false; }
            InitCmdRecord soeInitCmd = initCmd.GetInfoCommand();
            int srcIndex = initCmdList.IndexOf(soeInitCmd);
            if (srcIndex == -1) { return false; }
            bool validDstIndex = (((srcIndex + step) >= 0) && ((srcIndex + step) < initCmdList.Count));
            // The && stops before the indexer when the target index is invalid, so no out-of-range
            // read happens.
            bool destIsFixed = validDstIndex && initCmdList[srcIndex + step].Active();
            return validDstIndex && !destIsFixed;
        }
        /// <summary>
        /// Swaps the record with the one at srcIndex + step. It checks neither range nor Active, so
        /// CanMoveInitCmd should approve the step first; an index outside the list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool MoveInitCmd(InitCmd initCmd, int step)
        {
            List<InitCmdRecord> initCmdList = Slave.GetSlaveContext().EsiInfo.Header.Soe.InitCommands;
            if (initCmdList == null) { return false; }
            if (initCmd.GetInfoCommand() == null) { return false; }
            InitCmdRecord soeInitCmd = initCmd.GetInfoCommand();
            int srcIndex = initCmdList.IndexOf(soeInitCmd);
            if (srcIndex == -1) { return false; }
            InitCmdRecord tempSoeInitCmd = initCmdList[srcIndex];
            initCmdList[srcIndex] = initCmdList[srcIndex + step];
            initCmdList[srcIndex + step] = tempSoeInitCmd;
            Slave.GetEniDocument().SetChanged();
            return true;
        }
        /// <summary>
        /// The given commands become the stored list in their order; stored commands not given
        /// leave the list.
        /// </summary>
        public bool MoveInitCmds(IEnumerable<InitCmd> initCmds)
        {
            List<InitCmdRecord> initCmdList = Slave.GetSlaveContext().EsiInfo.Header.Soe.InitCommands;
            if (initCmdList == null) { return false; }
            // ToList runs the query before Clear, because the Contains filter needs the old
            // contents. Wrappers that are null, unlinked or point to records not in the list are
            // dropped, and a wrapper given twice puts its record in the list twice.
            List<InitCmdRecord> ordered = initCmds.Where(c => c != null && c.GetInfoCommand() != null && initCmdList.Contains(c.GetInfoCommand())).Select(c => c.GetInfoCommand()).ToList();
            initCmdList.Clear();
            initCmdList.AddRange(ordered);
            Slave.GetEniDocument().SetChanged();
            return true;
        }
        /// <summary>
        /// Removes the record from the configuration's InitCommands. The document is marked as
        /// changed only when the record was actually there, and a missing configuration or an
        /// absent record gives false.
        /// </summary>
        public bool RemoveInitCmd(InitCmd initCmd)
        {
            InitCmdRecord soeInitCmd = initCmd.GetInfoCommand();
            CommandQueue initCmdCollection = Slave.GetSlaveContext().Configuration;
            if (initCmdCollection == null) { return false; }
            if (initCmdCollection.InitCommands.Remove(soeInitCmd)) { Slave.GetEniDocument().SetChanged(); return true; }
            return false;
        }
        #endregion Method InitCmds
        #endregion EcSoeSlave
    }
}
