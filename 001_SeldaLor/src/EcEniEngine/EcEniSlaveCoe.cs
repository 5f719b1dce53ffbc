/*
 * Holds the CoE side of one EcEniSlave and works on the slave context that the slave exposes.
 * Create turns the description header into feature flags, Read copies init commands and diagnosis
 * messages from the configuration, and OdEntries builds object dictionary entries from the
 * configuration's device info on first use. The init-command methods edit the header's
 * InitCommands list or the configuration's command queue, then mark the ENI document changed.
 * GenerateOd and ExportOdToXml turn entries back into dictionary objects and data types;
 * ExportOdToXml writes its result as indented XML. Nested types carry the entries, init commands,
 * settings, unit texts and default data-type tables.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using App.Diagnostics;
using App.Engine.Codec;
using App.Engine.Models;
using App.Outline;
using Slaves.Core;
using Topology;
using SeldaLor;
using ValueConverter = Topology.ValueConverter;

namespace EcEniEngine
{
    /// <summary>
    /// An instance is bound to one slave for life. Every lookup goes through
    /// Slave.GetSlaveContext() at the time of access, so the class keeps nothing from the
    /// description or configuration except InitCmds, DiagMessages, Settings and the cached
    /// dictionary entries.
    /// </summary>
    public class EcEniSlaveCoe
    {
        /// <summary>
        /// Cache behind OdEntries; null means not built yet. Read sets it back to null, so the next
        /// OdEntries access rebuilds from the current configuration.
        /// </summary>
        private List<CoeOdEntry> _odEntries;

        /// <summary>
        /// Returns the slave which contains this CoE settings.
        /// </summary>
        public EcEniSlave Slave { get; private set; }

        /// <summary>
        /// Returns the InitCmds for the slave.
        /// </summary>
        public ReadOnlyCollection<InitCmd> InitCmds { get; set; }

        /// <summary>
        /// Return the list of <see cref="CoeOdEntry"/> instances.
        /// </summary>
        public List<CoeOdEntry> OdEntries
        {
            get
            {
                // The null-coalescing assignment builds the list once. An empty result is still a
                // non-null list and stays cached, so a slave without a dictionary is not searched
                // again until Read clears the cache. Callers get the cached list itself and can
                // change it.
                return _odEntries ?? (_odEntries = BuildOdEntries());
            }
        }

        /// <summary>
        /// Returns the list with all diagnosis messages.
        /// The key of the dictionary is the message ID and the value is the message text.
        /// </summary>
        public Dictionary<uint, string> DiagMessages { get; private set; }

        /// <summary>
        /// Returns the profile number for this slave.
        /// </summary>
        public EProfileNo ProfileNo
        {
            get
            {
                // Without a first node in the description the slave has no profile. With one, its
                // Mode alone picks the profile, and every mode other than the two listed gives
                // ENone.
                if (Slave.GetSlaveContext().EsiInfo.FirstNode != null)
                {
                    switch (Slave.GetSlaveContext().EsiInfo.FirstNode.Mode)
                    {
                        case Direction.Second: // CANopen
                            return EProfileNo.ECia402;

                        case Direction.Third:
                            return EProfileNo.EMdp5001; // MDP

                        default:
                            return EProfileNo.ENone;
                    }
                }

                return EProfileNo.ENone;
            }
        }


        /// <summary>
        /// Returns the number of channels.
        /// </summary>
        public uint? ChannelCount
        {
            get
            {
                // The channel count is the first node's Code as the description gives it. Null,
                // not zero, tells callers that the description has no first node.
                if (Slave.GetSlaveContext().EsiInfo.FirstNode != null)
                {
                    return Slave.GetSlaveContext().EsiInfo.FirstNode.Code;
                }
                else
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Instances come only from Create(). They start with an empty, read-only InitCmd list and
        /// an empty message table, so neither property is ever null before Read().
        /// </summary>
        /// <summary>
        /// CoE settings of the slave (kept here; written with Write).
        /// </summary>
        public CoeSettings Settings { get; private set; }

        /// <summary>
        /// Reads nothing from the slave context. Create adds the feature flags afterwards, and Read
        /// fills in the configuration data later still.
        /// </summary>
        private EcEniSlaveCoe(EcEniSlave slave)
        {
            Slave = slave;
            // A new CoeSettings has PdoConfig null, so by default the description decides. Write
            // replaces this object with a clone.
            Settings = new CoeSettings();
            List<InitCmd> cmds = new List<InitCmd>();
            // Read swaps in a new wrapped list rather than changing this one, so the read-only
            // wrapper never has to be mutated.
            InitCmds = cmds.AsReadOnly();
            DiagMessages = new Dictionary<uint,string>();
        }


        /// <summary>
        /// Create a new <see cref="EcEniSlaveCoe"/> instance from the ENI database.
        /// In addition, the <see cref="EcEniSlave.EFeature"/> attribute is also extended if needed.
        /// </summary>
        public static EcEniSlaveCoe Create(EcEniSlave slave)
        {
            // The logger call's result serves as the failure signal. When it is true the slave is
            // missing and Create returns null, so callers must check the result before use.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, @"slave != null"))
            {
                return null;
            }

            // From here on an instance is returned on every path; the checks below only decide
            // which features the slave gets. Each stage needs the one before it: no header means
            // no mailbox feature at all, and a header without a Coe part stops after the mailbox
            // features.
            EcEniSlaveCoe coe = new EcEniSlaveCoe(slave);
            // check whether mailbox support is present at all
            if (slave.GetSlaveContext().EsiInfo.Header == null)
            {
                return coe;
            }

            // mark slave as mailbox supporting
            slave.Features.Add(EcEniSlave.EFeature.EMailBox);
            // Mailbox state support is read from the header and does not depend on whether a Coe
            // part is present.
            if (slave.GetSlaveContext().EsiInfo.Header.HasMailboxState())
            {
                slave.Features.Add(EcEniSlave.EFeature.EMailBoxState);
            }

            if (slave.GetSlaveContext().EsiInfo.Header.Coe == null)
            {
                return coe;
            }

            // mark slave as CoE supporting
            slave.Features.Add(EcEniSlave.EFeature.ECoe);
            // Each Supports query of the header's Coe part maps to exactly one feature. The six
            // checks are independent of one another, so any combination of these features can
            // result.
            if (slave.GetSlaveContext().EsiInfo.Header.Coe.SupportsSdoInfo())
            {
                slave.Features.Add(EcEniSlave.EFeature.ECoeSdoInfo);
            }
            if (slave.GetSlaveContext().EsiInfo.Header.Coe.SupportsPdoUpload())
            {
                slave.Features.Add(EcEniSlave.EFeature.ECoePdoUpload);
            }
            if (slave.GetSlaveContext().EsiInfo.Header.Coe.SupportsPdoAssign())
            {
                slave.Features.Add(EcEniSlave.EFeature.ECoePdoAssign);
            }
            if (slave.GetSlaveContext().EsiInfo.Header.Coe.SupportsPdoConfig())
            {
                slave.Features.Add(EcEniSlave.EFeature.ECoePdoConfig);
            }
            if (slave.GetSlaveContext().EsiInfo.Header.Coe.SupportsCompleteAccess())
            {
                slave.Features.Add(EcEniSlave.EFeature.ECoeCompleteAccess); 
            }
            if (slave.GetSlaveContext().EsiInfo.Header.Coe.SupportsDiagHistory())
            {
                slave.Features.Add(EcEniSlave.EFeature.ECoeDiagHistory);
            }
            // read the od data as well
            if (slave.GetSlaveContext().EsiInfo.IsOverrideProfileUsed())
            {
                // always use profile dictionary
                if (slave.GetSlaveContext().EsiInfo.FirstNode != null 
                    && slave.GetSlaveContext().EsiInfo.FirstNode.Body != null)
                {
                    // With the override profile, a first node with a body is enough, even if that
                    // body lists no objects. The device branch below also needs at least one
                    // object.
                    slave.Features.Add(EcEniSlave.EFeature.ECoeOfflineOd);
                }
            }
            else
            {
                // always use device dictionary (if available)
                if (slave.GetSlaveContext().EsiInfo.FirstNode != null 
                    && slave.GetSlaveContext().EsiInfo.FirstNode.Body != null 
                    && slave.GetSlaveContext().EsiInfo.FirstNode.Body.Objects.Count > 0)
                {
                    // Example: a device description whose first node has a body but zero objects
                    // gets no ECoeOfflineOd here, while the same data under the override profile
                    // would get it.
                    slave.Features.Add(EcEniSlave.EFeature.ECoeOfflineOd);
                }
            }

            // The features go into the slave's own collection; the returned object holds nothing
            // that this method computed.
            return coe;
        }


        /// <summary>
        /// Translates the flag record of one dictionary sub item into an ECoeOdFlags list.
        /// BuildOdEntries calls it for each sub item, and ToInfoOdFlags later folds the list back
        /// into access and PDO-mapping settings.
        /// </summary>
        internal static List<ECoeOdFlags> GetCoeOdFlags(FileFlags srcFlags)
        {
            // Returns null, not an empty list, when the flags are missing. ToInfoOdFlags treats a
            // null list as default flags.
            if (EcResources.Logger.InternalError.Assert(srcFlags != null, @"srcFlags != null"))
            {
                return null;
            }

            // The list is built in enum order and holds each flag at most once. IsHidden maps to
            // ERxPdoMapping and IsReadOnly maps to ETxPdoMapping. The Created, Modified and
            // Accessed stamps give PreOp, SafeOp and Op access, with Warning meaning read and
            // Failure meaning write. Example: Created Pending, Modified Warning and Accessed
            // Failure yield EPreOpAccessRead, EPreOpAccessWrite, ESafeOpAccessRead and
            // EOpAccessWrite.
            List<ECoeOdFlags> dstFlags = new List<ECoeOdFlags>();
            if (srcFlags.IsHidden)
            {
                dstFlags.Add(ECoeOdFlags.ERxPdoMapping);
            }
            if (srcFlags.IsReadOnly)
            {
                dstFlags.Add(ECoeOdFlags.ETxPdoMapping);
            }
            // The read-write stamp sets both the read flag and the write flag for the same state.
            if (srcFlags.Created == DateStamp.Warning || srcFlags.Created == DateStamp.Pending)
            {
                dstFlags.Add(ECoeOdFlags.EPreOpAccessRead);
            }
            if (srcFlags.Created == DateStamp.Failure || srcFlags.Created == DateStamp.Pending)
            {
                dstFlags.Add(ECoeOdFlags.EPreOpAccessWrite);
            }
            if (srcFlags.Modified == DateStamp.Warning || srcFlags.Modified == DateStamp.Pending)
            {
                dstFlags.Add(ECoeOdFlags.ESafeOpAccessRead);
            }
            if (srcFlags.Modified == DateStamp.Failure || srcFlags.Modified == DateStamp.Pending)
            {
                dstFlags.Add(ECoeOdFlags.ESafeOpAccessWrite);
            }
            if (srcFlags.Accessed == DateStamp.Warning || srcFlags.Accessed == DateStamp.Pending)
            {
                dstFlags.Add(ECoeOdFlags.EOpAccessRead);
            }
            if (srcFlags.Accessed == DateStamp.Failure || srcFlags.Accessed == DateStamp.Pending)
            {
                dstFlags.Add(ECoeOdFlags.EOpAccessWrite);
            }
            // Archived and temporary are three-state values. Null and false both leave the flag
            // out; only true adds EBackup or ESetting.
            if (srcFlags.IsArchived.HasValue)
            {
                if (srcFlags.IsArchived.Value)
                {
                    dstFlags.Add(ECoeOdFlags.EBackup);
                }
            }
            if (srcFlags.IsTemporary.HasValue)
            {
                if (srcFlags.IsTemporary.Value)
                {
                    dstFlags.Add(ECoeOdFlags.ESetting);
                }
            }

            return dstFlags;
        }

        /// <summary>
        /// Fill in the specific E/NI information into the ENI container
        /// </summary>
        public void Read()
        {
            // Read is the step that fills the instance from the configuration. When the
            // configuration has no init-command list, InitCmds keeps its previous value, which is
            // the empty list after Create, instead of being cleared.
            if (Slave.GetSlaveContext().Configuration.GetMailbox().GetCoe().GetInitCmds() != null)
            {
                List<InitCmd> cmds = new List<InitCmd>();
                // Wrappers without a command are skipped, so InitCmds can be shorter than the
                // configuration list. The remaining commands keep their order.
                foreach (CoeCommandWrapper item in Slave.GetSlaveContext().Configuration.GetMailbox().GetCoe().GetInitCmds())
                {
                    if (item.GetCommand() != null)
                    {
                        CoeCommand src = item.GetCommand();
                        // Fixed comes from IsLocked, CompleteAccess from IsEnabled, Ccs from
                        // SortOrder, Index from LengthLimit, SubIndex from Offset and Comment from
                        // Title. AddInitCmd and EditInitCmd write the same pairs back, so both
                        // directions must change together. Id is not set here and stays 0.
                        // InfoCommandObject is how EditInitCmd, the move methods and RemoveInitCmd
                        // reach this command again.
                        InitCmd dst = new InitCmd
                        {
                            Fixed = src.GetIsLocked(),
                            CompleteAccess = src.GetIsEnabled(),
                            Ccs = src.GetSortOrder(),
                            Index = src.GetLengthLimit(),
                            SubIndex = src.GetOffset(),
                            Data = src.GetData(),
                            Comment = src.GetTitle(),

                            // remember the source object...
                            InfoCommandObject = src,
                        };
                        // Transitions are cast from BlockKind to ETransition by numeric value, so
                        // both enums must keep matching values. AddInitCmd and EditInitCmd cast
                        // the other way.
                        foreach (BlockKind transition in src.GetPages())
                        {
                            dst.Transition.Add((EcEniSlaveInitCmd.ETransition)transition);
                        }

                        cmds.Add(dst);
                    }
                }
                // A new read-only list replaces the old one. An ItemListInitCmd or caller still
                // holding the previous collection keeps seeing the old commands.
                InitCmds = cmds.AsReadOnly();
            }

            if ((Slave.GetSlaveContext().EsiInfo.FirstNode != null) && (Slave.GetSlaveContext().EsiInfo.FirstNode.Entries != null))
            {
                // Diagnosis messages are replaced only when the description's first node has an
                // entry table; otherwise the previous table stays.
                DiagMessages = Slave.GetSlaveContext().EsiInfo.FirstNode.Entries;
            }

            // Dropping the cache makes the next OdEntries access rebuild the dictionary entries,
            // so entries from before this Read are not served afterwards.
            _odEntries = null;
        }


        /// <summary>
        /// Returns the Body of the configuration's CoE device info, or null when there is no device
        /// info. Body itself may also be null.
        /// </summary>
        internal DictionaryDefinition GetOdDictionary()
        {
            if (Slave.GetSlaveContext().Configuration.GetCoeDeviceInfo() == null)
            {
                return null;
            }
            return Slave.GetSlaveContext().Configuration.GetCoeDeviceInfo().Body;
        }


        /// <summary>
        /// Builds the entries behind OdEntries. It needs device info with a body holding at least
        /// one object. Otherwise, or when OdReader returns no folder, the result is an empty list
        /// rather than null.
        /// </summary>
        private List<CoeOdEntry> BuildOdEntries()
        {
            List<CoeOdEntry> coeOdEntries = new List<CoeOdEntry>();
            if ((Slave.GetSlaveContext().Configuration.GetCoeDeviceInfo() != null)
                && (Slave.GetSlaveContext().Configuration.GetCoeDeviceInfo().Body != null)
                && (Slave.GetSlaveContext().Configuration.GetCoeDeviceInfo().Body.Objects.Count > 0))
            {
                // OdReader reads the slave's dictionary into a Folder whose records become entries
                // and whose segments become sub-entries. The description's info dictionary is
                // fetched once here and used only for limits.
                OdReader coeOdMngr = new OdReader(Slave);
                EcInfoOd infoOd = Slave.GetInfoOd();
                Folder coeOdCol = coeOdMngr.BuildDictionary(false);
                if (coeOdCol != null)
                {
                    foreach (KeyValuePair<uint, FileRecord> pair in coeOdCol.Entries)
                    {
                        // Record fields map as follows: Key to Index, Checksum to BitSize,
                        // IsCompressed to DependOnSlot and IsEncrypted to DependOnSlotGroup.
                        // Entries appear in the order the folder enumerates them.
                        CoeOdEntry entry = new CoeOdEntry();
                        entry.Name = pair.Value.Name;
                        entry.Index = pair.Value.Key;
                        entry.BitSize = pair.Value.Checksum;
                        entry.DependOnSlot = pair.Value.IsCompressed;
                        entry.DependOnSlotGroup = pair.Value.IsEncrypted;
                        foreach (KeyValuePair<uint, Segment> pair2 in pair.Value.Segments)
                        {
                            Segment subItem = pair2.Value;

                            // Description becomes Name, Offset becomes SubIndex and Alignment
                            // becomes BitSize. The value, unit, enum labels, type name and data
                            // kind are all derived from the same segment.
                            CoeOdSubEntry subEntry = new CoeOdSubEntry();
                            subEntry.Name = subItem.Description;
                            subEntry.SubIndex = subItem.Offset;

                            subEntry.Value = ValueConverter.ReadValue(subItem);
                            subEntry.Unit = UnitHelper.FormatUnit(subItem.OptionalId);
                            subEntry.SetEnumValues(ValueConverter.GetOptions(subItem));
                            subEntry.ValueAsString = ValueConverter.FormatValue(subItem);
                            subEntry.SetDataType(subItem.Header.Kind());
                            subEntry.TypeAsString = ValueConverter.GetTypeName(subItem);
                            // FlagsAsString is the raw flag record's own ToString, not a rendering
                            // of the converted list stored in Flags.
                            subEntry.Flags = GetCoeOdFlags(subItem.Flags);
                            subEntry.FlagsAsString = subItem.Flags.ToString();
                            subEntry.BitSize = subItem.Alignment;
                            // The segment is kept for later use. GetValueBytes in GenerateOd
                            // returns null without it, and the value conversion methods of
                            // CoeOdSubEntry pass it to ValueConverter.
                            subEntry.SetSourceInfo(subItem);
                            // limits from the description's dictionary: the object's own for
                            // sub index 0 of a simple object, else the sub item's of that name
                            EcInfoOdObject infoObject;
                            if (infoOd != null && infoOd.Objects.TryGetValue(entry.Index, out infoObject) && infoObject.Info != null)
                            {
                                // A simple object's sub index other than 0 gets no limits. For a
                                // record, the first sub item with a matching name is used. A name
                                // with no match, or a match without Info, leaves MinValue and
                                // MaxValue null.
                                EcInfoOdObjectInfo limits = infoObject.Info.SubItems.Count == 0
                                    ? (subEntry.SubIndex == 0 ? infoObject.Info : null)
                                    : infoObject.Info.SubItems.Where(si => si.Name == subEntry.Name).Select(si => si.Info).FirstOrDefault();
                                if (limits != null)
                                {
                                    subEntry.MinValue = limits.MinValue;
                                    subEntry.MaxValue = limits.MaxValue;
                                }
                            }

                            entry.SubEntries.Add(subEntry);
                        }

                        coeOdEntries.Add(entry);
                    }
                }
            }

            return coeOdEntries;
        }


        /// <summary>
        /// The object dictionary of the given entries as a description dictionary: objects the
        /// slave's description has are taken from it (with its data types); the others are built
        /// from the entries (a simple object from its one sub index 0, else a record of its sub
        /// entries) with their current values as defaults.
        /// </summary>
        public EcInfoOd GenerateOd(List<CoeOdEntry> odEntries)
        {
            // The description's data types are copied first. AddSimpleDataType and the record step
            // below then find those names already present and keep the description's definitions.
            EcInfoOd source = Slave.GetInfoOd();
            EcInfoOd od = new EcInfoOd();
            if (source != null)
            {
                foreach (KeyValuePair<string, EcInfoOdDataType> dataType in source.DataTypes)
                {
                    od.DataTypes.Add(dataType.Key, dataType.Value);
                }
            }
            // A null entry list gives a dictionary that holds only the copied data types and no
            // objects.
            if (odEntries == null)
            {
                return od;
            }

            foreach (CoeOdEntry entry in odEntries)
            {
                // When two entries share an index, the first one wins and later ones are skipped.
                if (od.Objects.ContainsKey(entry.Index))
                {
                    continue;
                }
                EcInfoOdObject obj;
                // An object the description already has is taken as it is, so the entry's current
                // values are not used as defaults for it.
                if (source != null && source.Objects.TryGetValue(entry.Index, out obj))
                {
                    od.Objects.Add(entry.Index, obj);
                    continue;
                }

                // A new object is attached to od and copies name, size and slot dependencies from
                // the entry. Its Info starts empty and receives default data below.
                obj = new EcInfoOdObject(od)
                {
                    Index = entry.Index,
                    Name = entry.Name,
                    BitSize = entry.BitSize,
                    DependOnSlot = entry.DependOnSlot,
                    DependOnSlotGroup = entry.DependOnSlotGroup,
                    Info = new EcInfoOdObjectInfo()
                };
                // The simple case applies only when there is exactly one sub-entry and it has sub
                // index 0. Example: sub indexes {0} give a simple object, while {0, 1, 2} or a
                // lone sub index 1 give a record type.
                if (entry.SubEntries.Count == 1 && entry.SubEntries[0].SubIndex == 0)
                {
                    CoeOdSubEntry sub = entry.SubEntries[0];
                    obj.TypeName = AddSimpleDataType(od, sub);
                    obj.Info.DefaultData = GetValueBytes(sub);
                    obj.Flags = ToInfoOdFlags(sub.Flags);
                }
                else
                {
                    // The record type is named from the index in at least four upper-case hex
                    // digits, so index 0x2000 gives DT2000. Its BitSize is the entry's own, not
                    // the sum of the sub-entries.
                    EcInfoOdDataTypeComplex complex = new EcInfoOdDataTypeComplex(od) { Name = string.Format("DT{0:X4}", entry.Index), BitSize = entry.BitSize };
                    uint bitOffs = 0;
                    foreach (CoeOdSubEntry sub in entry.SubEntries)
                    {
                        complex.SubItems[sub.SubIndex] = new EcInfoOdDataTypeSubItem(complex)
                        {
                            SubIndex = sub.SubIndex,
                            Name = sub.Name,
                            TypeName = AddSimpleDataType(od, sub),
                            BitSize = sub.BitSize,
                            BitOffs = bitOffs,
                            Flags = ToInfoOdFlags(sub.Flags)
                        };
                        // Bit offsets add up in list order, not by sub index. Example: sub-entries
                        // of 8, 16 and 32 bits get offsets 0, 8 and 24. A repeated sub index
                        // overwrites the earlier sub item in the type.
                        bitOffs += sub.BitSize;
                        // Defaults for each sub-entry are stored by name next to the type, through
                        // GetValueBytes. Sub-entries without a source segment therefore get null
                        // defaults.
                        obj.Info.SubItems.Add(new EcInfoOdSubItem(obj.Info) { Name = sub.Name, Info = new EcInfoOdObjectInfo { DefaultData = GetValueBytes(sub) } });
                    }
                    // If a type with this name already exists, for instance one copied from the
                    // description, the new record type is dropped and the object refers to the
                    // existing one.
                    if (!od.DataTypes.ContainsKey(complex.Name))
                    {
                        od.DataTypes.Add(complex.Name, complex);
                    }
                    obj.TypeName = complex.Name;
                }
                od.Objects.Add(entry.Index, obj);
            }
            return od;
        }

        /// <summary>
        /// The constants of an enum data type of the slave's description as "value = name" texts;
        /// null when the description has no such enum type.
        /// </summary>
        public static string[] CoeGetEnumConstants(EcEniSlave slave, string datatype)
        {
            // Returns null for a null slave, a slave without an info dictionary, an empty type
            // name, an unknown name, or a type that is not an enum. Each constant becomes its Enum
            // value, " = " and its Text; for example, 1 and On give "1 = On".
            EcInfoOd od = slave == null ? null : slave.GetInfoOd();
            EcInfoOdDataType dataType;
            if (od == null || string.IsNullOrEmpty(datatype) || !od.DataTypes.TryGetValue(datatype, out dataType))
            {
                return null;
            }
            EcInfoOdDataTypeEnum enumType = dataType as EcInfoOdDataTypeEnum;
            return enumType == null ? null : enumType.Constants.Select(c => string.Format("{0} = {1}", c.Enum, c.Text)).ToArray();
        }

        private static string AddSimpleDataType(EcInfoOd od, CoeOdSubEntry sub)
        {
            // Registers the sub-entry's type name as a simple type, sized by that sub-entry's
            // BitSize. If the name is already known, the first size stays. A null or empty name is
            // not registered but is still returned, so the object's TypeName can be empty.
            string name = sub.TypeAsString;
            if (!string.IsNullOrEmpty(name) && !od.DataTypes.ContainsKey(name))
            {
                od.DataTypes.Add(name, new EcInfoOdDataTypeSimple(od) { Name = name, BitSize = sub.BitSize });
            }
            return name;
        }

        private static byte[] GetValueBytes(CoeOdSubEntry sub)
        {
            // A value and a source segment are both required; entries from
            // ConvertEniOdToCoeOdEntries carry no segment. The value is formatted as a hex string
            // through the segment and then parsed back into bytes. An empty hex string also yields
            // null.
            if (sub.Value == null || sub.GetSourceInfo() == null)
            {
                return null;
            }
            string hex = sub.ValueToByteArrayString(sub.Value);
            return string.IsNullOrEmpty(hex) ? null : ValueConverter.HexToBytesSafe(hex);
        }

        private static EcInfoOdFlags ToInfoOdFlags(List<ECoeOdFlags> flags)
        {
            // Defaults are set before the null check, so a null list yields default flags rather
            // than null.
            EcInfoOdFlags result = new EcInfoOdFlags();
            result.InitDefaults();
            if (flags == null)
            {
                return result;
            }
            // Read and write rights are pooled over PreOp, SafeOp and Op. Example:
            // EPreOpAccessRead together with EOpAccessWrite yields ERw. A list with no access
            // flags at all yields ERo, the same as read-only.
            bool canRead = flags.Contains(ECoeOdFlags.EPreOpAccessRead) || flags.Contains(ECoeOdFlags.ESafeOpAccessRead) || flags.Contains(ECoeOdFlags.EOpAccessRead);
            bool canWrite = flags.Contains(ECoeOdFlags.EPreOpAccessWrite) || flags.Contains(ECoeOdFlags.ESafeOpAccessWrite) || flags.Contains(ECoeOdFlags.EOpAccessWrite);
            result.Access.AccessFlags = canWrite ? (canRead ? EcInfoOdAccessFlags.ERw : EcInfoOdAccessFlags.EWo) : EcInfoOdAccessFlags.ERo;
            bool rx = flags.Contains(ECoeOdFlags.ERxPdoMapping);
            bool tx = flags.Contains(ECoeOdFlags.ETxPdoMapping);
            // Both mapping flags give ETxOrRxPdo, one flag gives its own direction, and none gives
            // ENone.
            result.PdoMapping = rx && tx ? EcInfoOdPdoMapping.ETxOrRxPdo : rx ? EcInfoOdPdoMapping.ERxPdo : tx ? EcInfoOdPdoMapping.ETxPdo : EcInfoOdPdoMapping.ENone;
            // Backup and Setting are only ever switched on here. Without the flag, they keep
            // whatever InitDefaults set.
            if (flags.Contains(ECoeOdFlags.EBackup))
            {
                result.Backup = true;
            }
            if (flags.Contains(ECoeOdFlags.ESetting))
            {
                result.Setting = true;
            }
            return result;
        }

        /// <summary>
        /// The entries of a CoE object dictionary in the form OdEntries gives them.
        /// </summary>
        public List<CoeOdEntry> ConvertEniOdToCoeOdEntries(EcEniCoeOd eniOd)
        {
            // A null dictionary yields an empty list. Objects and their entries appear in the
            // order their value collections enumerate.
            List<CoeOdEntry> coeOdEntries = new List<CoeOdEntry>();
            if (eniOd == null)
            {
                return coeOdEntries;
            }
            foreach (EcEniCoeOdObject obj in eniOd.Objects.Values)
            {
                CoeOdEntry entry = new CoeOdEntry
                {
                    Name = obj.Name,
                    Index = obj.Index,
                    BitSize = obj.BitSize,
                    DependOnSlot = obj.DependOnSlot,
                    DependOnSlotGroup = obj.DependOnSlotGroup
                };
                foreach (EcEniCoeOdEntry odEntry in obj.Entries.Values)
                {
                    // The flag list is built in the same enum order that GetCoeOdFlags produces. A
                    // missing flag record gives an empty list, not null, while FlagsAsString
                    // becomes null.
                    List<ECoeOdFlags> flags = new List<ECoeOdFlags>();
                    if (odEntry.Flags != null)
                    {
                        if (odEntry.Flags.RxPdoMapping) flags.Add(ECoeOdFlags.ERxPdoMapping);
                        if (odEntry.Flags.TxPdoMapping) flags.Add(ECoeOdFlags.ETxPdoMapping);
                        AddAccessFlags(flags, odEntry.Flags.PreOpAccess, ECoeOdFlags.EPreOpAccessRead, ECoeOdFlags.EPreOpAccessWrite);
                        AddAccessFlags(flags, odEntry.Flags.SafeOpAccess, ECoeOdFlags.ESafeOpAccessRead, ECoeOdFlags.ESafeOpAccessWrite);
                        AddAccessFlags(flags, odEntry.Flags.OpAccess, ECoeOdFlags.EOpAccessRead, ECoeOdFlags.EOpAccessWrite);
                        if (odEntry.Flags.Backup == true) flags.Add(ECoeOdFlags.EBackup);
                        if (odEntry.Flags.Setting == true) flags.Add(ECoeOdFlags.ESetting);
                    }
                    // No source segment is attached, so GetValueBytes and the segment-based
                    // conversion methods have nothing to work with for these sub-entries. The
                    // value, text, type name and enum constants come from EcTypeConverter instead.
                    CoeOdSubEntry subEntry = new CoeOdSubEntry
                    {
                        Name = odEntry.Name,
                        SubIndex = odEntry.SubIndex,
                        Value = EcTypeConverter.ConvertCoeOdEntry(odEntry),
                        Unit = UnitHelper.FormatUnit(odEntry.Unit),
                        ValueAsString = EcTypeConverter.ConvertCoeOdEntryToString(odEntry),
                        TypeAsString = EcTypeConverter.ConvertCoeOdEntryToType(odEntry),
                        Flags = flags,
                        FlagsAsString = odEntry.Flags != null ? odEntry.Flags.ToString() : null,
                        BitSize = odEntry.BitSize,
                        EnumValues = EcTypeConverter.ConvertEnumConstants(odEntry)
                    };
                    // Type is set only when the entry has a value. Otherwise the Type getter falls
                    // back to converting the data kind, which nothing in this method sets.
                    if (odEntry.Value != null)
                    {
                        subEntry.Type = odEntry.Value.Type;
                    }
                    entry.SubEntries.Add(subEntry);
                }
                coeOdEntries.Add(entry);
            }
            return coeOdEntries;
        }

        private static void AddAccessFlags(List<ECoeOdFlags> flags, EcEniCoeOdAccessFlags access, ECoeOdFlags read, ECoeOdFlags write)
        {
            // EReadWrite adds both flags, EReadOnly and EWriteOnly add one each, and any other
            // access value adds none.
            if (access == EcEniCoeOdAccessFlags.EReadOnly || access == EcEniCoeOdAccessFlags.EReadWrite) flags.Add(read);
            if (access == EcEniCoeOdAccessFlags.EWriteOnly || access == EcEniCoeOdAccessFlags.EReadWrite) flags.Add(write);
        }

        /// <summary>
        /// Takes over a copy of the given settings; the network is updated unless
        /// skipUpdateDependencies is set.
        /// </summary>
        public bool Write(CoeSettings settings, bool skipUpdateDependencies = false)
        {
            // Returns false for null settings and leaves the current ones untouched.
            if (EcResources.Logger.InternalError.AssertArgument(settings != null, @"settings != null"))
            {
                return false;
            }
            // A clone is stored, so later changes to the caller's object do not reach this slave.
            // MemberwiseClone is shallow, which is enough while CoeSettings holds only a nullable
            // bool.
            Settings = settings.Clone();
            // With skipUpdateDependencies set, the ENI document's UpdateDependencies is not
            // called, which leaves that step to the caller.
            if (!skipUpdateDependencies)
            {
                Slave.GetEniDocument().UpdateDependencies();
            }
            return true;
        }

        /// <summary>
        /// Add an InitCmd (only if it is not already in the list)
        /// </summary>
        /// <param name="initCmd">InitCommand object</param>
        /// <returns>true, if AddInitCmd succeeds</returns>
        public bool AddInitCmd(InitCmd initCmd)
        {
            // New commands go into the description header's InitCommands list, so the header and
            // its Coe part must exist. A null list makes the call return false.
            List<CoeCommand> infoCommands = Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands;
            if (infoCommands == null)
            {
                return false; // our EcEni (XML version?) has a problem...
            }

            // The duplicate test looks at the configuration's command list and matches only by
            // Index and SubIndex, read as LengthLimit and Offset. A match also returns true, so a
            // caller cannot tell an added command from one already present.
            if (   Slave.GetSlaveContext().Configuration.GetMailbox() != null 
                && Slave.GetSlaveContext().Configuration.GetMailbox().GetCoe() != null 
                && Slave.GetSlaveContext().Configuration.GetMailbox().GetCoe().GetInitCmds() != null 
                && Slave.GetSlaveContext().Configuration.GetMailbox().GetCoe().GetInitCmds().Any(item => (item.GetCommand() != null)
                && (item.GetCommand().GetLengthLimit() == initCmd.Index)
                && (item.GetCommand().GetOffset() == initCmd.SubIndex)))
            {
                return true; // this IC is already in the list and we can skip it..
            }

            // The field pairs mirror Read: Fixed to IsLocked, Index to LengthLimit, SubIndex to
            // Offset, Ccs to SortOrder, Data to the payload, Comment to the label and
            // CompleteAccess to IsEnabled.
            CoeCommand newInitCmd = new CoeCommand();
            newInitCmd.SetIsLocked(initCmd.Fixed);
            newInitCmd.SetLengthLimit(initCmd.Index);
            newInitCmd.SetOffset(initCmd.SubIndex);
            newInitCmd.SetSortOrder(initCmd.Ccs);
            newInitCmd.SetPayload(initCmd.Data);
            newInitCmd.SetLabel(initCmd.Comment);
            newInitCmd.SetIsEnabled(initCmd.CompleteAccess);
            foreach (EcEniSlaveInitCmd.ETransition transition in initCmd.Transition)
            {
                newInitCmd.GetPages().Add((BlockKind)transition);
            }
            // InitCmds of this object is not changed by this call; only the header list grows.
            infoCommands.Add(newInitCmd);

            // SetChanged marks the ENI document as modified.
            Slave.GetEniDocument().SetChanged();
            return true;
        }


        /// <summary>
        /// Edit an InitCmd
        /// </summary>
        /// <param name="initCmd">InitCommand object</param>
        /// <returns>true, if EditInitCmd succeeds</returns> 
        public bool EditInitCmd(InitCmd initCmd)
        {
            // Only commands that carry their source object, as Read sets it, can be edited. Others
            // raise an assertion and return false.
            if (initCmd.GetInfoCommand() == null)
            {
                EcResources.Logger.InternalError.ShowAssertion((string)null);
                return false;
            }

            // The source command is changed in place, so every holder of it sees the edit. Fixed
            // is not written back, so the lock state stays as it was.
            CoeCommand initCmdInfo = initCmd.GetInfoCommand();
            initCmdInfo.SetLengthLimit(initCmd.Index);
            initCmdInfo.SetOffset(initCmd.SubIndex);
            initCmdInfo.SetSortOrder(initCmd.Ccs);
            initCmdInfo.SetPayload(initCmd.Data);
            initCmdInfo.SetLabel(initCmd.Comment);
            initCmdInfo.SetIsEnabled(initCmd.CompleteAccess);
            // Clearing first makes the command's transitions equal the InitCmd's list, including
            // any that were removed.
            initCmdInfo.GetPages().Clear(); // delete the transitions...
            foreach (EcEniSlaveInitCmd.ETransition transition in initCmd.Transition)
            {
                initCmdInfo.GetPages().Add((BlockKind)transition);
            }

            Slave.GetEniDocument().SetChanged();
            return true;
        }


        /// <summary>
        /// Checks whether an InitCmd can be moved
        /// </summary>
        /// <param name="initCmd">InitCommand object</param>
        /// <returns>true, if the InitCmd can be moved by the given step</returns>
        public bool CanMoveInitCmd(InitCmd initCmd, int step)
        {
            // This has the same precondition as AddInitCmd: the header and its Coe part must
            // exist.
            List<CoeCommand> infoCommands = Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands;
            if (infoCommands == null)
            {
                return false; // our EcEni (XML version?) has a problem...
            }

            if (initCmd.GetInfoCommand() == null)
            {
                return false;
            }

            CoeCommand info = initCmd.GetInfoCommand();

            // The command is located by IndexOf on the header list. A command from another list,
            // or one already removed, gives -1 and therefore false.
            int idx = infoCommands.IndexOf(info);
            if (idx == -1)
            {
                return false;
            }

            // The target slot must be inside the list and hold an unlocked command; the moving
            // command's own lock is not checked. Example: with three commands, idx 2 and step 1
            // give 3, which is out of range; idx 1 and step -1 need command 0 to be unlocked.
            return (idx + step >= 0) && (idx + step < infoCommands.Count) && !infoCommands[idx + step].GetIsLocked();
        }


        /// <summary>
        /// Move multiple InitCommands 
        /// </summary>
        /// <param name="initCmds">InitCommand objects to be moved</param>
        /// <returns>true, if MoveInitCmds are properly iterated true</returns>
        public bool MoveInitCmds(IEnumerable<InitCmd> initCmds)
        {
            // Rebuilds the header list so that it holds exactly the matched commands, in the order
            // the caller gives. Commands the caller does not name are dropped from the list, and
            // caller items without a match are ignored.
            List<CoeCommand> originalInfoCmds = Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands;
            List<CoeCommand> cmdsToBeMoved = new List<CoeCommand>();
            foreach (InitCmd initCmd in initCmds)
            {
                // A command matches by Index and SubIndex when it is unlocked, or when it is
                // locked and its title equals the item's Comment. The first match is taken, so two
                // items with the same index pair pick the same command.
                CoeCommand infoCmd = originalInfoCmds.FirstOrDefault(info => (info.GetLengthLimit() == initCmd.Index) && (info.GetOffset() == initCmd.SubIndex) && (!info.GetIsLocked() || info.GetTitle().Equals(initCmd.Comment)));
                if (infoCmd != null)
                {
                    cmdsToBeMoved.Add(infoCmd);
                }
            }

            // The matches were gathered into a separate list first, because the lookup above also
            // reads the InitCommands list that is cleared here.
            Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Clear();
            foreach (CoeCommand cmd in cmdsToBeMoved)
            {
                Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Add(cmd);
            }
            // UpdateInitCmds lets the slave context take over the new order. The method returns
            // true in every case, even when nothing matched.
            Slave.GetSlaveContext().UpdateInitCmds();

            Slave.GetEniDocument().SetChanged();

            return true;
        }


        /// <summary>
        /// Move an InitCmd
        /// </summary>
        /// <param name="initCmd">InitCommand object</param>
        /// <returns>true, if MoveInitCmd succeeds</returns>
        public bool MoveInitCmd(InitCmd initCmd, int step)
        {
            // The header and its Coe part must exist.
            List<CoeCommand> infoCommands = Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands;
            if (infoCommands == null)
            {
                return false; // our EcEni (XML version?) has a problem...
            }

            if (initCmd.GetInfoCommand() == null)
            {
                return false;
            }

            CoeCommand info = initCmd.GetInfoCommand();

            int idx = infoCommands.IndexOf(info);
            if (idx == -1)
            {
                return false;
            }

            // Only the target range is checked here; unlike CanMoveInitCmd, no lock is tested.
            if ((idx + step < 0) || (idx + step >= infoCommands.Count))
            {
                return false;
            }

            // The two slots are swapped, so a step larger than one exchanges two commands instead
            // of shifting the ones between them. Example: [A, B, C] with A moved by 2 becomes [C,
            // B, A].
            CoeCommand temp = infoCommands[idx];
            infoCommands[idx] = infoCommands[idx + step];
            infoCommands[idx + step] = temp;

            Slave.GetEniDocument().SetChanged();

            return true;
        }


        /// <summary>
        /// Remove all non-fixed InitCmds.
        /// </summary>
        /// <returns>number of removed InitCmds</returns>
        public uint RemoveNonFixedInitCmds()
        {
            // Without a configuration queue there is nothing to remove, and 0 is returned.
            CommandQueue cw = Slave.GetSlaveContext().Configuration;
            if (cw == null)
            {
                return 0;
            }

            // The queue removes the unlocked commands itself and reports how many it removed. The
            // ENI document is marked changed only when at least one command went.
            uint deletedCmds = cw.RemoveNonFixedInitSdoInitCmds();
            if (deletedCmds > 0)
            {
                Slave.GetEniDocument().SetChanged();
            }
            return deletedCmds;
        }


        /// <summary>
        /// Remove an InitCmd object instance.
        /// </summary>
        /// <param name="initCmd">InitCommand Object</param>
        /// <returns>true, if RemoveInitCmd succeeds</returns>
        public bool RemoveInitCmd(InitCmd initCmd)
        {
            // The source command is read before the queue check. An InitCmd not created by Read
            // has no source command, so null is passed on to the queue, whose result decides the
            // return value.
            CoeCommand infoCmd = initCmd.GetInfoCommand();
            CommandQueue cw = Slave.GetSlaveContext().Configuration;
            if (cw == null)
            {
                return false;
            }

            if (cw.RemoveSdoInitCmd(infoCmd))
            {
                Slave.GetEniDocument().SetChanged();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Determine if an InitCmd will be generated only once
        /// </summary>
        /// <param name="initCmd">InitCmd to check</param>
        public bool IsGeneratedOnlyInitCmd(InitCmd initCmd)
        {
            // Two sources are used. Slaves with the EMdp feature and the SdoCfgMap storage area
            // enabled consult the configuration's list of commands generated only once; all other
            // slaves compare against the description header's commands.
            if (Slave.IsSupported(EcEniSlave.EFeature.EMdp) && Slave.GetSlaveContext().Configuration.IsStorageEnabled(CommandQueue.CoeStorageArea.SdoCfgMap))
            {
                List<CoeCommand> onlyOnceCmds = Slave.GetSlaveContext().Configuration.GetGeneratedOnlyOnceInitSdoCfgMapCmds();
                if (onlyOnceCmds == null)
                {
                    return false;
                }
                // The configuration command with the same Index and SubIndex is looked up; when
                // there is no such command, the answer is false.
                CoeCommandWrapper initSdoSdo = Slave.GetSlaveContext().Configuration.GetMailbox().GetCoe().GetInitCmds().FirstOrDefault(item => ((item.GetCommand() != null)
                && (item.GetCommand().GetLengthLimit() == initCmd.Index)
                && (item.GetCommand().GetOffset() == initCmd.SubIndex)));
                if (initSdoSdo == null)
                {
                    return false;
                }
                // Returns true when the matching command is not in the generated-only-once list.
                return !onlyOnceCmds.Contains(initSdoSdo.GetCommand());
            }
            else
            {
                List<CoeCommand> infoCommands = Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands;
                if (infoCommands == null)
                {
                    return false;//invalid ENI
                }
                // Returns true when the description header has no command with that Index and
                // SubIndex; lock and title are not considered.
                return !infoCommands.Any(info => (info.GetLengthLimit() == initCmd.Index) && (info.GetOffset() == initCmd.SubIndex));
            }
        }

        /// <summary>
        /// Determine if a data object is generated by CiA 402
        /// </summary>
        /// <param name="slave"> EcEni slave component </param>
        /// <param name="index"> The index of the data object </param>
        /// <param name="subIndex"> The sub-index of the data object</param>
        /// <returns> True the data object is generated, otherwise false </returns>
        public static bool IsGeneratedByCia402(EcEniSlave slave, uint index, uint subIndex)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, @"slave != null"))
            {
                return false;
            }

            // The profile is taken from the parent context's first node, not from the slave's own.
            // It counts here only when its Mode is Direction.Second, the same mode that ProfileNo
            // maps to ECia402.
            CoeDeviceInfo cia402 = slave.GetSlaveContext().EsiInfo.GetParentContext().EsiInfo.FirstNode;

            if (cia402 == null || cia402.Mode != Direction.Second)
            {
                return false;
            }

            if (OdIndexHelper.IsPdoCommunicationParameterIndex(index) == false)
            {
                return false;
            }

            // Within a PDO communication parameter index, only sub indexes 1 and 2 are reported as
            // generated; sub index 0 or 3, for example, gives false.
            if (subIndex == 1)
            {
                return true;
            }

            if (subIndex == 2)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get all used OD data types as list
        /// </summary>
        /// <returns> List with OdDataType objects </returns>
        public static List<OdDataType> CoeGenOdDataTypes(EcEniSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, @"slave != null"))
            {
                return null;
            }

            // take the data types from the device description
            CoeDeviceInfo devInfo = slave.GetSlaveContext().Configuration.GetCoeDeviceInfo();
            // Device layouts are used when there is at least one; otherwise the fixed default list
            // is returned. The result is therefore null only for a null slave.
            if ((devInfo != null) && (devInfo.Body != null) && (devInfo.Body.Layouts.Count > 0))
            {
                return OdDataType.FromOdDictionary(devInfo.Body.Layouts);
            }
            else
            {
                // build the list manually
                return OdDataType.BuildListWithDefaultDataTypes();
            }
        }

        /// <summary>
        /// Builds a fresh profile dictionary from the given records and writes it to path. Each
        /// record becomes one object, either simple or, with several segments or a prefixed
        /// description, a record object with sub items.
        /// </summary>
        internal void ExportOdToXml(List<FileRecord> pdoEntries, string path)
        {
            DictionaryDefinition profileDictionary = new DictionaryDefinition();
            // Data types are created first. CreateDataTypesForCustomPdos uses the same size sum as
            // the record branch below, so the record object sizes here match the type depths
            // registered there.
            CreateDataTypesForCustomPdos(pdoEntries, profileDictionary);
            foreach (FileRecord entry in pdoEntries)
            {
                ObjectDefinition objectIndex = new ObjectDefinition(profileDictionary);
                objectIndex.Index = entry.Key;
                objectIndex.Name = entry.Name;

                DefaultValueDefinition defaultValue = new DefaultValueDefinition();
                // Segments[0] is the segment stored under key 0. The object's default data, type
                // and size come from it, and the type name carries that segment's size in bytes;
                // for example, an Alignment of 16 gives a count of 2.
                defaultValue.DefaultData = entry.Segments.Count > 0 ? entry.Segments[0].Header.Bytes() : null;
                objectIndex.DefaultValue = defaultValue;
                objectIndex.DataType = entry.Segments.Count > 0 ? DataKindExtensions.ToDisplayString(entry.Segments[0].Header.Kind(), (int)entry.Segments[0].Alignment / 8) : null;
                objectIndex.BitSize = entry.Segments.Count > 0 ? entry.Segments[0].Alignment : 0u;
                // The flags also come from the key-0 segment, so every record needs a segment
                // under that key.
                objectIndex.Flags = OdReader.CreateEntryFlags(entry.Segments[0].Flags);

                // A record with one segment is added right away as a simple object. If its key-0
                // description starts with EntryPrefix, it also goes through the record branch
                // below, which then changes the object already in the dictionary.
                if (entry.Segments.Count == 1)
                {
                    profileDictionary.Objects.Add(objectIndex.Index, objectIndex);
                }
                // In the record branch, the object loses its own default data and its size starts
                // at 8 bits before the segments are added. Its data type name is DataTypePrefix
                // plus the index formatted with IndexFormat in upper case, matching the record
                // type name from CreateDataTypesForCustomPdos.
                if (entry.Segments.Count > 1 || entry.Segments[0].Description.StartsWith(AppStrings.ResourceStrings.EntryPrefix))
                {
                    objectIndex.DefaultValue.DefaultData = null;
                    objectIndex.BitSize = 8;
                    objectIndex.DataType = AppStrings.ResourceStrings.DataTypePrefix + objectIndex.Index.ToString(AppStrings.ResourceStrings.IndexFormat).ToUpper();

                    foreach (KeyValuePair<uint, Segment> pair in entry.Segments)
                    {
                        SubItemDefinition arraySubItem = new SubItemDefinition(objectIndex.DefaultValue);
                        arraySubItem.Name = pair.Value.Description;
                        DefaultValueDefinition subItemDefault = new DefaultValueDefinition();
                        subItemDefault.DefaultData = pair.Value.Header.Bytes();
                        arraySubItem.DefaultValue = subItemDefault;

                        string typeName = DataKindExtensions.ToDisplayString(pair.Value.Header.Kind(), 0);
                        // Types outside the bit family add their Alignment, while bit-family names
                        // add the width from GetCoeBitLengthEquivalent. Example: the starting 8
                        // bits plus segments of 8 and 16 bits give 32 before byte alignment.
                        if (!typeName.StartsWith(AppStrings.ResourceStrings.BitTypePrefix))
                        {
                            objectIndex.BitSize = objectIndex.BitSize + pair.Value.Alignment;
                        }
                        else
                        {
                            objectIndex.BitSize = objectIndex.BitSize + GetCoeBitLengthEquivalent(typeName);
                        }
                        objectIndex.DefaultValue.SubItems.Add(arraySubItem);
                    }
                    objectIndex.BitSize = BitAlignment.AlignToByte(objectIndex.BitSize);

                    // Looks for an earlier object with the same size, the same sub item count and
                    // the same first four characters of type name; only the first such object is
                    // compared. If none of the sub item default values differ under !=, the new
                    // record type is removed from the layouts and the existing type is reused.
                    int matchCount = 0;
                    foreach (ObjectDefinition existing in profileDictionary.Objects.Values)
                    {
                        if (existing.DefaultValue != null
                            && existing.BitSize == objectIndex.BitSize
                            && existing.DefaultValue.SubItems.Count == objectIndex.DefaultValue.SubItems.Count
                            && objectIndex.DataType[0] == existing.DataType[0]
                            && objectIndex.DataType[1] == existing.DataType[1]
                            && objectIndex.DataType[2] == existing.DataType[2]
                            && objectIndex.DataType[3] == existing.DataType[3])
                        {
                            for (int i = 0; i < existing.DefaultValue.SubItems.Count; i++)
                            {
                                if (existing.DefaultValue.SubItems[i].DefaultValue != objectIndex.DefaultValue.SubItems[i].DefaultValue)
                                {
                                    break;
                                }
                                matchCount++;
                            }

                            // The single-segment prefixed case is excluded because that object was
                            // added above and could find itself as the candidate.
                            if (matchCount == existing.DefaultValue.SubItems.Count
                                && !(entry.Segments.Count == 1 && entry.Segments[0].Description.StartsWith(AppStrings.ResourceStrings.EntryPrefix)))
                            {
                                RemoveDataType(profileDictionary, objectIndex.DataType);
                                objectIndex.DataType = existing.DataType;
                            }
                            break;
                        }
                    }

                    // The ContainsKey check keeps the single-segment prefixed object from being
                    // added a second time.
                    if (!profileDictionary.Objects.ContainsKey(objectIndex.Index))
                    {
                        profileDictionary.Objects.Add(objectIndex.Index, objectIndex);
                    }
                }
                else if (objectIndex.DefaultValue.DefaultData == null)
                {
                    // A simple object without default data loses its default value element
                    // altogether.
                    objectIndex.DefaultValue = null;
                }
            }
            string filename = path;
            // The output is indented by two spaces. XmlWriter.Create creates or overwrites the
            // file at path, and disposing the writer at the end of the using block flushes and
            // closes it.
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.Indent = true;
            xmlSettings.IndentChars = @"  ";
            using (XmlWriter streamWriter = XmlWriter.Create(filename,xmlSettings))
            {
                streamWriter.WriteStartDocument();
                profileDictionary.WriteTo(streamWriter);
                streamWriter.WriteEndDocument();
            } 
        }

        private void CreateDataTypesForCustomPdos(List<FileRecord> pdoEntries, DictionaryDefinition profileDictionary)
        {
            // The index counter numbers the record elements and is not reset between records, so
            // element keys keep rising across the whole export.
            uint index = 0;
            foreach (FileRecord entry in pdoEntries)
            {
                int enumCount = 0;
                // A record type is made for several segments, a prefixed key-0 description, or
                // key-0 labels. Otherwise only a primitive type for the key-0 segment is
                // registered.
                if (entry.Segments.Count > 1 || entry.Segments[0].Description.StartsWith(AppStrings.ResourceStrings.EntryPrefix) || entry.Segments[0].Labels != null)
                {
                    int position = 0;
                    uint bitOffset = 0;
                    RecordType recordType = new RecordType(profileDictionary);
                    // The record type name is built the same way as the object data type in
                    // ExportOdToXml, so the two refer to each other.
                    recordType.Name = AppStrings.ResourceStrings.DataTypePrefix + entry.Key.ToString(AppStrings.ResourceStrings.IndexFormat).ToUpper();

                    // The size sum starts at 8 bits and is computed the same way as in
                    // ExportOdToXml. It becomes the record depth and, for the named record types,
                    // the base for the array size.
                    uint bitSize = 8;
                    foreach (Segment subEntry in entry.Segments.Values)
                    {
                        string typeName = DataKindExtensions.ToDisplayString(subEntry.Header.Kind(), 0);
                        if (!typeName.StartsWith(AppStrings.ResourceStrings.BitTypePrefix))
                        {
                            bitSize += subEntry.Alignment;
                        }
                        else
                        {
                            bitSize += GetCoeBitLengthEquivalent(typeName);
                        }
                    }
                    bitSize = BitAlignment.AlignToByte(bitSize);

                    foreach (Segment subEntry in entry.Segments.Values)
                    {
                        // Each segment's type name carries its byte count. A name not yet known is
                        // registered as a primitive type, except ExcludedTypeName. Names with
                        // ArrayTypePrefix instead get an array type from CreateArrayType, plus a
                        // primitive of the element base type.
                        string subTypeName = DataKindExtensions.ToDisplayString(subEntry.Header.Kind(), (int)subEntry.Alignment / 8);
                        PrimitiveType primitive = new PrimitiveType(profileDictionary);
                        primitive.Depth = subEntry.Alignment;
                        primitive.Name = subTypeName;

                        if (!profileDictionary.Layouts.Keys.Contains(subTypeName))
                        {
                            if (primitive.Name != AppStrings.ResourceStrings.ExcludedTypeName && !primitive.Name.StartsWith(AppStrings.ResourceStrings.ArrayTypePrefix))
                            {
                                profileDictionary.Layouts.Add(subTypeName, primitive);
                            }
                            else if (primitive.Name.StartsWith(AppStrings.ResourceStrings.ArrayTypePrefix))
                            {
                                PageLayout arrayType = CreateArrayType(subEntry, profileDictionary);
                                if (!profileDictionary.Layouts.Keys.Contains(((LayoutItem)arrayType).Name))
                                {
                                    profileDictionary.Layouts.Add(((LayoutItem)arrayType).Name, arrayType);
                                }
                                primitive.Name = arrayType.FamilyName;
                                // The element primitive gets the depth of one element, which is
                                // the array depth divided by the element count. Example: a kind u
                                // segment of 64 bits gives 4 elements and a 16-bit primitive.
                                primitive.Depth = arrayType.Depth / arrayType.PageSizes[0].Tma;
                                if (!profileDictionary.Layouts.Keys.Contains(primitive.Name))
                                {
                                    profileDictionary.Layouts.Add(primitive.Name, primitive);
                                }
                            }
                        }

                        index++;
                        // Each segment becomes an element with its own type, name, sub index and
                        // size. The branches below then set offsets and may rename the type.
                        StructDefinition element = new StructDefinition(recordType);
                        element.TypeName = subTypeName;
                        element.Flags = new ObjectFlags();
                        element.Name = subEntry.Description;
                        element.SubIndex = subEntry.Offset;
                        element.BitSize = subEntry.Alignment;

                        if (subEntry.Labels != null)
                        {
                            // Enum types are named from a counter that runs per record, plus the
                            // bit size. Sizes up to 9 bits use EnumSizeSeparator and larger sizes
                            // use EnumSizeSeparatorWide. Example: the first labelled 8-bit element
                            // in a record uses counter 0 with EnumSizeSeparator.
                            if (element.BitSize <= 9)
                            {
                                element.TypeName = AppStrings.ResourceStrings.EnumTypePrefix + enumCount + AppStrings.ResourceStrings.EnumSizeSeparator + element.BitSize;
                            }
                            else
                            {
                                element.TypeName = AppStrings.ResourceStrings.EnumTypePrefix + enumCount + AppStrings.ResourceStrings.EnumSizeSeparatorWide + element.BitSize;
                            }
                            enumCount++;

                            EnumerationType enumType = new EnumerationType(profileDictionary);
                            // The enum base type takes the key-0 segment's kind but this segment's
                            // byte count.
                            enumType.BaseType = DataKindExtensions.ToDisplayString(entry.Segments[0].Header.Kind(), (int)subEntry.Alignment / 8);
                            enumType.Depth = subEntry.Alignment;
                            enumType.Name = element.TypeName;

                            int itemIndex = 0;
                            // Items are numbered 0, 1, 2 and so on in label order; the labels' own
                            // numbers are not used.
                            foreach (Label label in subEntry.Labels.Items)
                            {
                                ColumnInfo item = new ColumnInfo();
                                item.Name = label.Text;
                                item.Index = itemIndex;
                                enumType.Items.Add(item);
                                itemIndex++;
                            }

                            if (!profileDictionary.Layouts.Keys.Contains(element.TypeName))
                            {
                                profileDictionary.Layouts.Add(element.TypeName, enumType);
                            }

                            // Position 0 keeps no offset, position 1 is placed at 16, and later
                            // positions follow on from the running bitOffset. Example: an 8-bit
                            // element at position 1 gets 16 and moves bitOffset to 24; a 4-bit
                            // element at position 2 then gets 24 and moves it to 28.
                            if (position == 1)
                            {
                                element.BitOffset = 16;
                                bitOffset = element.BitOffset + element.BitSize;
                            }
                            else if (position > 1)
                            {
                                element.BitOffset = bitOffset;
                                bitOffset += element.BitSize;
                            }

                            if (!recordType.Elements.Keys.Contains(index))
                            {
                                recordType.Elements.Add(index, element);
                            }
                        }
                        else if (recordType.Name.Equals(AppStrings.ResourceStrings.RecordTypeName1)
                            || recordType.Name.Equals(AppStrings.ResourceStrings.RecordTypeName2)
                            || recordType.Name.Equals(AppStrings.ResourceStrings.RecordTypeName3)
                            || recordType.Name.Equals(AppStrings.ResourceStrings.RecordTypeName4)
                            || recordType.Name.Equals(AppStrings.ResourceStrings.RecordTypeName5))
                        {
                            // For the named record types, position 0 is kept as its own element
                            // and position 1 stands for all remaining segments as one array. Later
                            // positions add no elements.
                            if (position == 0 && !recordType.Elements.Keys.Contains(index))
                            {
                                recordType.Elements.Add(index, element);
                            }

                            if (position == 1)
                            {
                                PageSize arraySize = new PageSize();
                                // The array length is the segment count minus the key-0 segment.
                                arraySize.Tma = (uint)(entry.Segments.Count - 1);
                                arraySize.Ima = 1;

                                string arrayTypeName = AppStrings.ResourceStrings.DataTypePrefix + entry.Key.ToString(AppStrings.ResourceStrings.IndexFormat).ToUpper() + AppStrings.ResourceStrings.ArrayTypeSuffix;
                                PageLayout arrayType = new PageLayout(profileDictionary);
                                arrayType.FamilyName = DataKindExtensions.ToDisplayString(subEntry.Header.Kind(), 0);
                                // The array spans the record size minus the 8 starting bits and
                                // the key-0 segment. Example: with an 8-bit key-0 segment, the
                                // array starts at bit 16 and covers bitSize minus 16 bits.
                                arrayType.Depth = bitSize - 8 - entry.Segments[0].Alignment;
                                arrayType.Name = arrayTypeName;
                                arrayType.PageSizes[0] = arraySize;

                                // The element loses its sub index and takes the fixed
                                // ArrayElementName, since it stands for several sub items.
                                element.SubIndex = null;
                                element.Name = AppStrings.ResourceStrings.ArrayElementName;
                                element.BitOffset = 8 + entry.Segments[0].Alignment;
                                element.TypeName = arrayTypeName;
                                element.BitSize = bitSize - 8 - entry.Segments[0].Alignment;

                                if (!recordType.Elements.Keys.Contains(index))
                                {
                                    recordType.Elements.Add(index, element);
                                }
                                if (!profileDictionary.Layouts.Keys.Contains(((LayoutItem)arrayType).Name))
                                {
                                    profileDictionary.Layouts.Add(((LayoutItem)arrayType).Name, arrayType);
                                }
                            }
                        }
                        else
                        {
                            // For other records, a non-bit element that would start inside a byte
                            // is moved to the next byte boundary, unless its type is
                            // UnalignedTypeName. Example: a bitOffset of 27 gains 5 and becomes
                            // 32.
                            if (position > 1
                                && bitOffset % 8 != 0
                                && element.TypeName != AppStrings.ResourceStrings.UnalignedTypeName
                                && !element.TypeName.StartsWith(AppStrings.ResourceStrings.BitTypePrefix))
                            {
                                bitOffset += 8 - bitOffset % 8;
                            }

                            // Position 1 again starts at 16. Position 0 gets no offset and does
                            // not advance bitOffset.
                            if (position == 1)
                            {
                                element.BitOffset = 16;
                            }
                            else if (position > 1)
                            {
                                element.BitOffset = bitOffset;
                            }

                            if (position >= 1)
                            {
                                // Bit-family elements take their width from the type name rather
                                // than from Alignment, and the running offset is advanced past
                                // each element.
                                if (element.TypeName.StartsWith(AppStrings.ResourceStrings.BitTypePrefix))
                                {
                                    element.BitSize = GetCoeBitLengthEquivalent(element.TypeName);
                                }
                                bitOffset = element.BitOffset + element.BitSize;
                            }

                            if (!recordType.Elements.Keys.Contains(index))
                            {
                                recordType.Elements.Add(index, element);
                            }
                        }

                        // Flags are set after the branches and replace the empty ObjectFlags set
                        // above. This also happens for elements that the named-record branch did
                        // not add.
                        element.Flags = OdReader.CreateEntryFlags(subEntry.Flags);
                        position++;
                    }

                    // The record depth is the byte-aligned sum. A type already registered under
                    // the same name keeps its first definition.
                    recordType.Depth = bitSize;
                    if (!profileDictionary.Layouts.Keys.Contains(recordType.Name))
                    {
                        profileDictionary.Layouts.Add(recordType.Name, recordType);
                    }
                }
                else
                {
                    // For simple records, only a primitive type for the key-0 segment is
                    // registered, named with its byte count and sized by its Alignment.
                    PrimitiveType primitive = new PrimitiveType(profileDictionary);
                    primitive.Name = entry.Segments.Count > 0 ? DataKindExtensions.ToDisplayString(entry.Segments[0].Header.Kind(), (int)entry.Segments[0].Alignment / 8) : null;
                    primitive.Depth = entry.Segments.Count > 0 ? entry.Segments[0].Alignment : 0u;
                    if (!profileDictionary.Layouts.Keys.Contains(primitive.Name))
                    {
                        profileDictionary.Layouts.Add(primitive.Name, primitive);
                    }
                }
            }
        }

        private PageLayout CreateArrayType(Segment segment, DictionaryDefinition profileDictionary)
        {
            // Each supported kind fixes the element width and the base type name; any other kind
            // returns null.
            DataKind kind = segment.Header.Kind();
            uint elementBits;
            string baseType;
            switch (kind)
            {
                case DataKind.t:
                    elementBits = 8;
                    baseType = AppStrings.ResourceStrings.OctetStringBaseType;
                    break;
                case DataKind.U:
                    elementBits = 16;
                    baseType = AppStrings.ResourceStrings.UnicodeStringBaseType;
                    break;
                case DataKind.V:
                    elementBits = 8;
                    baseType = AppStrings.ResourceStrings.SIntArrayBaseType;
                    break;
                case DataKind.u:
                    elementBits = 16;
                    baseType = AppStrings.ResourceStrings.IntArrayBaseType;
                    break;
                case DataKind.v:
                    elementBits = 32;
                    baseType = AppStrings.ResourceStrings.DIntArrayBaseType;
                    break;
                case DataKind.W:
                    elementBits = 32;
                    baseType = AppStrings.ResourceStrings.UDIntArrayBaseType;
                    break;
                default:
                    return null;
            }

            PageSize arraySize = new PageSize();
            // The element count is the segment size divided by the element width, rounded down by
            // integer division. Example: a kind U segment of 128 bits gives 8 elements of 16 bits
            // and a name from ToDisplayString(U, 8).
            arraySize.Tma = segment.Alignment / elementBits;
            arraySize.Ima = 0;

            PageLayout arrayType = new PageLayout(profileDictionary);
            arrayType.FamilyName = baseType;
            arrayType.Depth = segment.Alignment;
            arrayType.Name = DataKindExtensions.ToDisplayString(kind, (int)segment.Alignment / (int)elementBits);
            arrayType.PageSizes[0] = arraySize;
            return arrayType;
        }

        private uint GetCoeBitLengthEquivalent(string entry)
        {
            // Maps the names Bit1Name to Bit8Name to widths 1 to 8 by exact comparison. Any other
            // name gives 0, so such an element adds nothing to the size sums.
            if (entry.Equals(AppStrings.ResourceStrings.Bit1Name))
            {
                return 1;
            }
            if (entry.Equals(AppStrings.ResourceStrings.Bit2Name))
            {
                return 2;
            }
            if (entry.Equals(AppStrings.ResourceStrings.Bit3Name))
            {
                return 3;
            }
            if (entry.Equals(AppStrings.ResourceStrings.Bit4Name))
            {
                return 4;
            }
            if (entry.Equals(AppStrings.ResourceStrings.Bit5Name))
            {
                return 5;
            }
            if (entry.Equals(AppStrings.ResourceStrings.Bit6Name))
            {
                return 6;
            }
            if (entry.Equals(AppStrings.ResourceStrings.Bit7Name))
            {
                return 7;
            }
            if (entry.Equals(AppStrings.ResourceStrings.Bit8Name))
            {
                return 8;
            }
            return 0;
        }

        private void RemoveDataType(DictionaryDefinition profileDictionary, string dataTypeName)
        {
            // Searches by the layout item's Name, not by key, and removes only the first match.
            // Returning right after Remove means the loop never continues over the changed
            // collection.
            foreach (KeyValuePair<string, LayoutItem> pair in profileDictionary.Layouts)
            {
                if (pair.Value.Name == dataTypeName)
                {
                    profileDictionary.Layouts.Remove(pair.Key);
                    return; 
                }                                  
            }
        }

        /// <summary>
        /// ItemList InitCmd provides all InitCmds as Index/SubIndex comment lines
        /// </summary>
        public class ItemListInitCmd : EcListHelper.IItemList
        {
            /// <summary>
            /// Keeps the collection it was given, so a later Read that replaces InitCmds does not
            /// change this list.
            /// </summary>
            readonly ReadOnlyCollection<InitCmd> 
                    m_initCmds;

            /// <summary>
            /// Creates the InitCmd string item list.
            /// </summary>
            public ItemListInitCmd(ReadOnlyCollection<InitCmd> list)
            {
                // The assertion result decides: when it reports a problem, the constructor throws
                // ArgumentNullException.
                if (EcResources.Logger.InternalError.AssertListArgument(list, @"list"))
                {
                    throw new System.ArgumentNullException("list");
                }
                m_initCmds = list;
            }

            /// <summary>
            /// Retrieves a string list entry of the InitCmds.
            /// </summary>
            /// <param name="idx">the index of the requested list entry.</param>
            public EcListHelper.IItem Get(int idx)
            {
                // Returns the command itself as the list item. An index outside 0 to Size() - 1
                // throws from the collection.
                return m_initCmds[idx];
            }

            /// <summary>
            /// Retrieves the size of the list of InitCmds.
            /// </summary>
            public int Size()
            {
                return m_initCmds.Count;
            }
        }

        /// <summary>
        /// Represents an engineering InitCmd of a slave.
        /// </summary>
        public class InitCmd : EcEniSlaveInitCmd
        {
            private bool m_fixed;
            private bool m_completeAccess;
            private uint m_ccs;
            private uint m_index;
            private uint m_subIndex;
            private object m_infoCommandObject;

            /// <summary>
            /// Fixed
            /// </summary>
            public bool Fixed
            {
                get
                {
                    return m_fixed;
                }
                set
                {
                    m_fixed = value;
                }
            }

            /// <summary>
            /// Complete Access
            /// </summary>
            public bool CompleteAccess
            {
                get
                {
                    return m_completeAccess;
                }
                set
                {
                    m_completeAccess = value;
                }
            }

            /// <summary>
            /// CCS
            /// </summary>
            public uint Ccs
            {
                get
                {
                    return m_ccs;
                }
                set
                {
                    m_ccs = value;
                }
            }

            /// <summary>
            /// Index
            /// </summary>
            public uint Index
            {
                get
                {
                    return m_index;
                }
                set
                {
                    m_index = value;
                }
            }

            /// <summary>
            /// SubIndex
            /// </summary>
            public uint SubIndex
            {
                get
                {
                    return m_subIndex;
                }
                set
                {
                    m_subIndex = value;
                }
            }

            /// <summary>
            /// InfoCommand Object (pointer to the original CoE command)
            /// </summary>
            public object InfoCommandObject
            {
                get
                {
                    return m_infoCommandObject;
                }
                set
                {
                    m_infoCommandObject = value;
                }
            }

            /// <summary>
            /// Returns null when the command was not created by Read. A stored value of any type
            /// other than CoeCommand makes the cast throw.
            /// </summary>
            internal CoeCommand GetInfoCommand()
            {
                return (CoeCommand)InfoCommandObject;
            }


            /// <summary>
            /// Number of the command, unique in the slave's list (0 when none was given).
            /// </summary>
            public uint Id { get; set; }

            /// <summary>
            /// Ccs starts at 1 for new commands; Read overwrites it with the stored sort order.
            /// </summary>
            public InitCmd()
            {
                Ccs = 1;
            }


            public override string ToListItem()
            {
                // Example: Index 0x2000 and SubIndex 3 give <0x2000,::3>.
                return String.Format(@"<0x{0:X4},::{1}>", Index, SubIndex);
            }


            public override int ToHashItem()
            {
                // The hash text joins the Unspecified resource string, the base hash, Fixed,
                // CompleteAccess, Ccs, Index and SubIndex. Id and InfoCommandObject do not take
                // part here.
                return (AppStrings.ResourceStrings.Unspecified + base.ToHashItem() + Fixed.ToString() + CompleteAccess.ToString() + Ccs + Index + SubIndex).GetHashCode();
            }
        }


        /// <summary>
        /// The CoE settings of a slave.
        /// </summary>
        public class CoeSettings
        {
            /// <summary>
            /// Whether the PDO configuration is downloaded by CoE; null means as the description
            /// says.
            /// </summary>
            public bool? PdoConfig { get; set; }

            public CoeSettings Clone()
            {
                // MemberwiseClone copies the fields one by one. With a nullable bool as the only
                // state, the clone is fully independent of the source.
                return (CoeSettings)this.MemberwiseClone();
            }
        }

        /// <summary>
        /// Helper class for converting and translating units and dimensions
        /// </summary>
        public class UnitHelper
        {
            /// <summary>
            /// Both tables map a single byte code to a resource text. FormatUnit looks up the top
            /// byte in Dimensions and the next two bytes in Units. A code absent from a table is
            /// not an error; FormatUnit then falls back to the number.
            /// </summary>
            static readonly Dictionary<uint, string>
                    Dimensions = new Dictionary<uint,string>()
                    {
                        { 0x00, AppStrings.ResourceStrings.Unspecified },
                        { 0x12, AppStrings.ResourceStrings.Rotation },
                        { 0x0f, AppStrings.ResourceStrings.Mass },
                        { 0x0c, AppStrings.ResourceStrings.Velocity },
                        { 0x09, AppStrings.ResourceStrings.Length },
                        { 0x06, AppStrings.ResourceStrings.Acceleration },
                        { 0x03, AppStrings.ResourceStrings.Temperature },
                        { 0x02, AppStrings.ResourceStrings.Time },
                        { 0x01, AppStrings.ResourceStrings.Current },
                        { 0xff, AppStrings.ResourceStrings.Other_Dimensions },
                        { 0xfe, AppStrings.ResourceStrings.dimensionless },
                        { 0xfd, AppStrings.ResourceStrings.relative },
                        { 0xfa, AppStrings.ResourceStrings.OperationalResistance },
                        { 0xf7, AppStrings.ResourceStrings.Height },
                        { 0xf4, AppStrings.ResourceStrings.Area },
                        { 0xf1, AppStrings.ResourceStrings.Volume },
                        { 0xee, AppStrings.ResourceStrings.EncoderPulses },
                    },
                    Units = new Dictionary<uint, string>()
                    {
                        { 0x00, AppStrings.ResourceStrings.Unspecified },
                        { 0x01, AppStrings.ResourceStrings.relative },
                        { 0x02, AppStrings.ResourceStrings.Meter },
                        { 0x03, AppStrings.ResourceStrings.Cycles },
                        { 0x04, AppStrings.ResourceStrings.Second },
                        { 0x05, AppStrings.ResourceStrings.Kilo },
                        { 0x06, AppStrings.ResourceStrings.Mega },
                        { 0x07, AppStrings.ResourceStrings.UnitName07 },
                        { 0x10, AppStrings.ResourceStrings.Newton },
                        { 0x11, AppStrings.ResourceStrings.Steps },
                        { 0x20, AppStrings.ResourceStrings.Watt },
                        { 0x21, AppStrings.ResourceStrings.Joule },
                        { 0x22, AppStrings.ResourceStrings.Ohm },
                        { 0x23, AppStrings.ResourceStrings.Bar },
                        { 0x24, AppStrings.ResourceStrings.Celsius },
                        { 0x25, AppStrings.ResourceStrings.Pascal },
                        { 0x26, AppStrings.ResourceStrings.Liter },
                        { 0x27, AppStrings.ResourceStrings.Item },
                        { 0x28, AppStrings.ResourceStrings.Quantity },
                        { 0x29, AppStrings.ResourceStrings.Volt },
                        { 0x2a, AppStrings.ResourceStrings.Ampere },
                        { 0x2B, AppStrings.ResourceStrings.Velocity },
                        { 0x2C, AppStrings.ResourceStrings.UnitName2C },
                        { 0x2D, AppStrings.ResourceStrings.UnitName2D },
                        { 0x2E, AppStrings.ResourceStrings.UnitName2E },
                        { 0x2F, AppStrings.ResourceStrings.UnitName2F },
                        { 0x30, AppStrings.ResourceStrings.UnitName30 },
                        { 0x31, AppStrings.ResourceStrings.UnitName31 },
                        { 0x32, AppStrings.ResourceStrings.UnitName32 },
                        { 0x33, AppStrings.ResourceStrings.UnitName33 },
                        { 0x40, AppStrings.ResourceStrings.Hertz },
                        { 0x41, AppStrings.ResourceStrings.eHertz },
                        { 0x42, AppStrings.ResourceStrings.Counts },
                        { 0x43, AppStrings.ResourceStrings.Gigabit },
                        { 0x44, AppStrings.ResourceStrings.Megabit },
                        { 0x45, AppStrings.ResourceStrings.EncoderPulses },
                        { 0x46, AppStrings.ResourceStrings.Bit },
                        { 0x47, AppStrings.ResourceStrings.rpm },
                        { 0x48, AppStrings.ResourceStrings.Time },
                        { 0x49, AppStrings.ResourceStrings.Other_Dimensions },
                        { 0x4A, AppStrings.ResourceStrings.EncoderPulses },
                        { 0x4B, AppStrings.ResourceStrings.Byte },
                        { 0x4C, AppStrings.ResourceStrings.UnitName4C },
                        { 0x4E, AppStrings.ResourceStrings.UnitName4E },
                        { 0x4F, AppStrings.ResourceStrings.Mass },
                        { 0x50, AppStrings.ResourceStrings.Tesla },
                        { 0x51, AppStrings.ResourceStrings.Weber },
                        { 0x52, AppStrings.ResourceStrings.OperationalResistance },
                        { 0x53, AppStrings.ResourceStrings.Lumen },
                        { 0x54, AppStrings.ResourceStrings.Lux },
                        { 0x55, AppStrings.ResourceStrings.Candela },
                        { 0x56, AppStrings.ResourceStrings.UnitName56 },
                        { 0x57, AppStrings.ResourceStrings.UnitName57 },
                        { 0x58, AppStrings.ResourceStrings.UnitName58 },
                        { 0x59, AppStrings.ResourceStrings.UnitName59 },
                        { 0x5A, AppStrings.ResourceStrings.UnitName5A },
                        { 0x5B, AppStrings.ResourceStrings.UnitName5B },
                        { 0x5C, AppStrings.ResourceStrings.UnitName5C },
                        { 0x5D, AppStrings.ResourceStrings.UnitName5D },
                        { 0x5E, AppStrings.ResourceStrings.UnitName5E },
                        { 0x5F, AppStrings.ResourceStrings.UnitName5F }
                    };


            internal static string FormatUnit(uint? unit)
            {
                if (unit != null)
                {
                    try
                    {
                        // Bits 24 to 31 pick the dimension, bits 16 to 23 the unit and bits 8 to
                        // 15 an optional divisor unit; the low byte is ignored. Example:
                        // 0x00040000 gives Dimensions[0x00] followed by Units[0x04], with no
                        // divisor.
                        byte dim1 = (byte)(unit.Value >> 24);
                        byte dim2 = (byte)(unit.Value >> 16);
                        byte unit2 = (byte)(unit.Value >> 8);
                        string temp = Dimensions[dim1] + Units[dim2];
                        if (unit2 != 0)
                        {
                            // A non-zero third byte appends a slash and that unit. Example:
                            // 0x00020400 gives Dimensions[0x00] and Units[0x02], then "/" and
                            // Units[0x04].
                            temp += @"/" + Units[unit2];
                        }

                        return temp;
                    }
                    catch (KeyNotFoundException)
                    {
                    }

                    // Any code absent from a table lands here, and the raw value is returned in
                    // decimal. Example: 0x13000000 has no dimension entry and gives 318767104.
                    return unit.ToString();
                }
                else
                {
                    // A null unit gives the Unspecified text, the same text that code 0 has in
                    // both tables.
                    return AppStrings.ResourceStrings.Unspecified;
                }
            }
        }


        /// <summary>
        /// Represents one entry of the CoE object dictionary.
        /// </summary>
        public class CoeOdSubEntry
        {
            /// <summary>
            /// The segment the entry was built from. In this file it is set only by BuildOdEntries
            /// through SetSourceInfo, and it is passed to every ValueConverter call below.
            /// </summary>
            private Segment m_sourceInfo;
            private string  m_name;
            private uint    m_subIndex;
            private object  m_value;
            private string  m_unit;
            private string  m_valueAsString;
            private DataKind m_type;
            private string  m_typeAsString;
            private List<ECoeOdFlags>   m_flags;
            private string  m_flagsAsString;
            /// <summary>
            /// Labels from the source segment. EnumValues converts them when no constants were set
            /// directly.
            /// </summary>
            private IEnumerable<Label> m_list;
            private uint m_bitsize;

            internal Segment GetSourceInfo()
            {
                return m_sourceInfo;
            }
            internal void SetSourceInfo(Segment subitem)
            {
                m_sourceInfo = subitem;
            }
            /// <summary>
            /// Display name
            /// </summary>
            public string Name
            {
                get
                {
                    return m_name;
                }
                set
                {
                    m_name = value;
                }
            }
            /// <summary>
            /// Sub-index
            /// </summary>
            public uint SubIndex
            {
                get
                {
                    return m_subIndex;
                }
                set
                {
                    m_subIndex = value;
                }
            }
            /// <summary>
            /// Default value
            /// </summary>
            public object Value
            {
                get
                {
                    return m_value;
                }
                set
                {
                    m_value = value;
                }
            }
            /// <summary>
            /// Unit
            /// </summary>
            public string Unit
            {
                get
                {
                    return m_unit;
                }
                set
                {
                    m_unit = value;
                }
            }
            /// <summary>
            /// Value as string
            /// </summary>
            public string ValueAsString
            {
                get
                {
                    return m_valueAsString;
                }
                set
                {
                    m_valueAsString = value;
                }
            }
            internal DataKind GetDataType()
            {
                return m_type;
            }
            internal void SetDataType(DataKind type)
            {
                m_type = type;
            }
            /// <summary>
            /// TypeAsString
            /// </summary>
            public string TypeAsString
            {
                get
                {
                    return m_typeAsString;
                }
                set
                {
                    m_typeAsString = value;
                }
            }
            /// <summary>
            /// Flags
            /// </summary>
            public List<ECoeOdFlags> Flags
            {
                get
                {
                    return m_flags;
                }
                set
                {
                    m_flags = value;
                }
            }
            /// <summary>
            /// Flags as string
            /// </summary>
            public string FlagsAsString
            {
                get
                {
                    return m_flagsAsString;
                }
                set
                {
                    m_flagsAsString = value;
                }
            }
            /// <summary>
            /// Strings describing of several predefined values.
            /// </summary>
            internal IEnumerable<Label> GetEnumValues()
            {
                return m_list;
            }
            /// <summary>
            /// The predefined values (name and number); null when there are none.
            /// </summary>
            public IEnumerable<EcEniCoeOdEnumConstant> EnumValues
            {
                get
                {
                    // Constants set through the setter take precedence. Otherwise the labels are
                    // turned into new constants on each read, so two reads give two separate
                    // lists.
                    if (m_enumConstants != null)
                    {
                        return m_enumConstants;
                    }
                    return m_list == null ? null : m_list.Select(l => new EcEniCoeOdEnumConstant { Name = l.Text, Value = l.Number }).ToList();
                }
                set
                {
                    m_enumConstants = value;
                }
            }
            private IEnumerable<EcEniCoeOdEnumConstant> m_enumConstants;
            private EcEniCoeOdDataType? m_coeType;
            /// <summary>
            /// Minimum value given by the description; null when it gives none.
            /// </summary>
            public object MinValue { get; set; }
            /// <summary>
            /// Maximum value given by the description; null when it gives none.
            /// </summary>
            public object MaxValue { get; set; }
            /// <summary>
            /// Data type
            /// </summary>
            public EcEniCoeOdDataType Type
            {
                // An explicitly set type wins; otherwise the type is derived from the data kind
                // given to SetDataType.
                get { return m_coeType ?? ToCoeOdDataType(m_type); }
                set { m_coeType = value; }
            }
            /// <summary>
            /// The data type for a data kind; the kinds are those of the default type table
            /// (DataTypeEntry.BuildDefaultEntries: boolean 1, byte 30 ... array of udint 611).
            /// </summary>
            private static EcEniCoeOdDataType ToCoeOdDataType(DataKind kind)
            {
                // Each kind maps to one data type, and any kind not listed gives ENoEntry.
                switch (kind)
                {
                    case DataKind.B: return EcEniCoeOdDataType.EBoolean;
                    case DataKind.b: return EcEniCoeOdDataType.EBit;
                    case DataKind.C: return EcEniCoeOdDataType.EByte;
                    case DataKind.c: return EcEniCoeOdDataType.EWord;
                    case DataKind.D: return EcEniCoeOdDataType.EDword;
                    case DataKind.d: return EcEniCoeOdDataType.EBit1;
                    case DataKind.E: return EcEniCoeOdDataType.EBit2;
                    case DataKind.e: return EcEniCoeOdDataType.EBit3;
                    case DataKind.F: return EcEniCoeOdDataType.EBit4;
                    case DataKind.f: return EcEniCoeOdDataType.EBit5;
                    case DataKind.G: return EcEniCoeOdDataType.EBit6;
                    case DataKind.g: return EcEniCoeOdDataType.EBit7;
                    case DataKind.H: return EcEniCoeOdDataType.EBit8;
                    case DataKind.h: return EcEniCoeOdDataType.EBitArr8;
                    case DataKind.I: return EcEniCoeOdDataType.EBitArr16;
                    case DataKind.i: return EcEniCoeOdDataType.EBitArr32;
                    case DataKind.J: return EcEniCoeOdDataType.EInteger8;
                    case DataKind.j: return EcEniCoeOdDataType.EInteger16;
                    case DataKind.K: return EcEniCoeOdDataType.EInteger24;
                    case DataKind.k: return EcEniCoeOdDataType.EInteger32;
                    case DataKind.L: return EcEniCoeOdDataType.EInteger40;
                    case DataKind.l: return EcEniCoeOdDataType.EInteger48;
                    case DataKind.M: return EcEniCoeOdDataType.EInteger56;
                    case DataKind.m: return EcEniCoeOdDataType.EInteger64;
                    case DataKind.N: return EcEniCoeOdDataType.EUnsigned8;
                    case DataKind.n: return EcEniCoeOdDataType.EUnsigned16;
                    case DataKind.O: return EcEniCoeOdDataType.EUnsigned24;
                    case DataKind.o: return EcEniCoeOdDataType.EUnsigned32;
                    case DataKind.P: return EcEniCoeOdDataType.EUnsigned40;
                    case DataKind.p: return EcEniCoeOdDataType.EUnsigned48;
                    case DataKind.Q: return EcEniCoeOdDataType.EUnsigned56;
                    case DataKind.r: return EcEniCoeOdDataType.EUnsigned64;
                    case DataKind.S: return EcEniCoeOdDataType.EReal32;
                    case DataKind.s: return EcEniCoeOdDataType.EReal64;
                    case DataKind.T: return EcEniCoeOdDataType.EVisibleString;
                    case DataKind.t: return EcEniCoeOdDataType.EOctetString;
                    case DataKind.U: return EcEniCoeOdDataType.EUnicodeString;
                    case DataKind.q: return EcEniCoeOdDataType.ETimeOfDay;
                    case DataKind.R: return EcEniCoeOdDataType.ETimeDifference;
                    case DataKind.u: return EcEniCoeOdDataType.EArrayOfInteger16;
                    case DataKind.V: return EcEniCoeOdDataType.EArrayOfInteger8;
                    case DataKind.v: return EcEniCoeOdDataType.EArrayOfInteger32;
                    case DataKind.W: return EcEniCoeOdDataType.EArrayOfUnsigned32;
                    default: return EcEniCoeOdDataType.ENoEntry;
                }
            }
            internal void SetEnumValues(IEnumerable<Label> values)
            {
                m_list = values;
            }
            /// <summary>
            /// BitSize
            /// </summary>
            public uint BitSize
            {
                get
                {
                    return m_bitsize;
                }
                set
                {
                    m_bitsize = value;
                }
            }
            /// <summary>
            /// Converts it into a string
            /// </summary>
            public override string ToString()
            {
                return String.Format(@"{0}: {1} (Type: {2})", SubIndex, Name, TypeAsString);
            }
            /// <summary>
            /// Converts Value to byte array string
            /// </summary>
            public string ValueToByteArrayString(object newValue)
            {
                // All four converters delegate to ValueConverter with the source segment, which is
                // null for entries that did not come from BuildOdEntries.
                return ValueConverter.FormatAsHex(GetSourceInfo(), newValue);
            }
            /// <summary>
            /// Converts object to its byte array string, and to its string 
            /// </summary>
            public object ByteArrayStringToValue(string newValue)
            {
                return ValueConverter.EvaluateWithText(GetSourceInfo(), newValue);
            }
            /// <summary>
            /// Converts Value to its string
            /// </summary>
            public string ValueToString(object newValue)
            {
                return ValueConverter.FormatBufferValue(GetSourceInfo(), newValue);
            }
            /// <summary>
            /// Converts hexadecimal number to string
            /// </summary>
            public string ValueToFormattedString(object newValue)
            {
                return ValueConverter.FormatStoredBytes(GetSourceInfo(), newValue);
            }
        }


        /// <summary>
        /// Represents one entry of the CoE object dictionary.
        /// </summary>
        public class CoeOdEntry
        {
            private string m_name;
            private uint m_index;
            private uint m_bitsize;
            private bool m_dependOnSlot;
            private bool m_dependOnSlotGroup;
            private List<CoeOdSubEntry> m_subEntries;
            /// <summary>
            /// Display name
            /// </summary>
            public string Name
            {
                get
                {
                    return m_name;
                }
                set
                {
                    m_name = value;
                }
            }
            /// <summary>
            /// Index
            /// </summary>
            public uint Index
            {
                get
                {
                    return m_index;
                }
                set
                {
                    m_index = value;
                }
            }
            /// <summary>
            /// BitSize
            /// </summary>
            public uint BitSize
            {
                get
                {
                    return m_bitsize;
                }
                set
                {
                    m_bitsize = value;
                }
            }
            /// <summary>
            /// Depends on slot
            /// </summary>
            public bool DependOnSlot
            {
                get
                {
                    return m_dependOnSlot;
                }
                set
                {
                    m_dependOnSlot = value;
                }
            }
            /// <summary>
            /// Depends on slot group
            /// </summary>
            public bool DependOnSlotGroup
            {
                get
                {
                    return m_dependOnSlotGroup;
                }
                set
                {
                    m_dependOnSlotGroup = value;
                }
            }
            /// <summary>
            /// Sub-entries
            /// </summary>
            public List<CoeOdSubEntry> SubEntries
            {
                get
                {
                    return m_subEntries;
                }
                set
                {
                    m_subEntries = value;
                }
            }
            /// <summary>
            /// C'tor
            /// </summary>
            public CoeOdEntry()
            {
                // SubEntries starts as an empty list, so BuildOdEntries and
                // ConvertEniOdToCoeOdEntries can add to it right away. The setter does accept
                // null.
                SubEntries = new List<CoeOdSubEntry>();
            }
            /// <summary>
            /// Converts it into a string
            /// </summary>
            public override string ToString()
            {
                // Example: index 0x2000 named Settings with three sub-entries gives <0x2000>
                // Settings (#SubEntries: 3).
                return String.Format(@"<0x{0:X4}> {1} (#SubEntries: {2})", Index, Name, SubEntries.Count);
            }
        }


        /// <summary>
        /// Pairs a data kind's display name, taken without a count, with a number. The default
        /// table lists one pair per kind.
        /// </summary>
        internal class DataTypeEntry
        {
            string m_name;
            uint m_size;

            public string GetTypeName()
            {
                return m_name;
            }
            public void SetTypeName(string name)
            {
                m_name = name;
            }
            public uint GetTypeSize()
            {
                return m_size;
            }
            public void SetTypeSize(uint size)
            {
                m_size = size;
            }

            private static DataTypeEntry Create(DataKind kind, uint size)
            {
                DataTypeEntry item = new DataTypeEntry();
                item.SetTypeName(DataKindExtensions.ToDisplayString(kind, 0));
                item.SetTypeSize(size);
                return item;
            }

            /// <summary>
            /// Every call builds a fresh list, so callers can change it freely.
            /// </summary>
            public static List<DataTypeEntry> BuildDefaultEntries()
            {
                return new List<DataTypeEntry>
                {
                    Create(DataKind.B,          1),
                    Create(DataKind.C,            30),
                    Create(DataKind.c,            31),
                    Create(DataKind.D,           32),
                    Create(DataKind.d,            48),
                    Create(DataKind.E,            49),
                    Create(DataKind.e,            50),
                    Create(DataKind.F,            51),
                    Create(DataKind.f,            52),
                    Create(DataKind.G,            53),
                    Create(DataKind.g,            54),
                    Create(DataKind.H,            55),
                    Create(DataKind.h,         45),
                    Create(DataKind.I,        46),
                    Create(DataKind.i,        47),
                    Create(DataKind.J,         2),
                    Create(DataKind.j,        3),
                    Create(DataKind.K,       16),
                    Create(DataKind.k,        4),
                    Create(DataKind.L,       18),
                    Create(DataKind.l,       19),
                    Create(DataKind.M,       20),
                    Create(DataKind.m,       21),
                    Create(DataKind.N,        5),
                    Create(DataKind.n,       6),
                    Create(DataKind.O,      22),
                    Create(DataKind.o,       7),
                    Create(DataKind.P,      24),
                    Create(DataKind.p,      25),
                    Create(DataKind.Q,      26),
                    Create(DataKind.r,      27),
                    Create(DataKind.S,           8),
                    Create(DataKind.s,          17),
                    Create(DataKind.T,    9),
                    Create(DataKind.t,     10),
                    Create(DataKind.U,   11),
                    Create(DataKind.q,       12),
                    Create(DataKind.R,  13),
                    Create(DataKind.u,     608),
                    Create(DataKind.V,    609),
                    Create(DataKind.v,    610),
                    Create(DataKind.W,   611)
                };
            }
        }

        public class OdDataType
        {
            private string m_name;
            private uint m_size;

            /// <summary>
            /// Gets or sets the type name of the object dictionaries data types.
            /// </summary>
            public String Name
            {
                get { return m_name; }
                set { m_name = value; }
            }

            /// <summary>
            /// Returns the bit size of the data type.
            /// </summary>
            public UInt32 BitSize
            {
                get { return m_size; }
                set { m_size = value; }
            }

            /// <summary>
            /// Converts it into a string
            /// </summary>
            public override string ToString()
            {
                return Name;
            }

            private static OdDataType Create(DataKind kind, uint size)
            {
                OdDataType item = new OdDataType();
                item.Name = DataKindExtensions.ToDisplayString(kind, 0);
                item.BitSize = size;
                return item;
            }


            /// <summary>
            /// This overload puts the element count into the display name; the default list uses it
            /// for the sized string types.
            /// </summary>
            private static OdDataType Create(DataKind kind, int count, uint size)
            {
                OdDataType item = new OdDataType();
                item.Name = DataKindExtensions.ToDisplayString(kind, count);
                item.BitSize = size;
                return item;
            }


            /// <summary>
            /// Builds all OdData from predefined data.
            /// </summary>
            public static List<OdDataType> BuildListWithDefaultDataTypes()
            {
                // The fixed fallback list gives each kind with its size in bits, plus the three
                // string kinds in a few fixed lengths. A fresh list is built on every call.
                return new List<OdDataType>
                {
                    Create(DataKind.B,          1),
                    Create(DataKind.b,              1),
                    Create(DataKind.C,             8),
                    Create(DataKind.c,            16),
                    Create(DataKind.D,           32),
                    Create(DataKind.d,             1),
                    Create(DataKind.E,             2),
                    Create(DataKind.e,             3),
                    Create(DataKind.F,             4),
                    Create(DataKind.f,             5),
                    Create(DataKind.G,             6),
                    Create(DataKind.g,             7),
                    Create(DataKind.H,             8),
                    Create(DataKind.h,          8),
                    Create(DataKind.I,        16),
                    Create(DataKind.i,        32),
                    Create(DataKind.J,         8),
                    Create(DataKind.j,       16),
                    Create(DataKind.K,       24),
                    Create(DataKind.k,       32),
                    Create(DataKind.L,       40),
                    Create(DataKind.l,       48),
                    Create(DataKind.M,       56),
                    Create(DataKind.m,       64),
                    Create(DataKind.N,        8),
                    Create(DataKind.n,      16),
                    Create(DataKind.O,      24),
                    Create(DataKind.o,      32),
                    Create(DataKind.P,      40),
                    Create(DataKind.p,      48),
                    Create(DataKind.Q,      56),
                    Create(DataKind.r,      64),
                    Create(DataKind.S,          32),
                    Create(DataKind.s,          64),
                    Create(DataKind.q,       48),
                    Create(DataKind.R,  48),
                    Create(DataKind.T,    2,  24),
                    Create(DataKind.T,    8,  72),
                    Create(DataKind.t,      2,  24),
                    Create(DataKind.t,      8,  72),
                    Create(DataKind.U,    2,  48),
                    Create(DataKind.U,    8, 144),
                    Create(DataKind.U,   16, 272),
                    Create(DataKind.U,   32, 528)
                };
            }


            /// <summary>
            /// Builds all OdData from object dictionary.
            /// </summary>
            internal static List<OdDataType> FromOdDictionary(LayoutHelper typesDict)
            {
                // Each layout becomes one entry, with its key as Name and its Depth as BitSize, in
                // the layouts' enumeration order.
                List<OdDataType> types = new List<OdDataType>();
                foreach (OdDataType dataType in typesDict.Select(pair => new OdDataType
                {
                    Name    = pair.Key,
                    BitSize = pair.Value.Depth
                }))
                {
                    types.Add(dataType);
                }

                return types;
            }
        }

        /// <summary>
        /// The flags which are specified for the CoE OD entries and sub-entries.
        /// </summary>
        public enum ECoeOdFlags
        {
            /// <summary>
            /// The object is mapping able in RxPDOs
            /// </summary>
            ERxPdoMapping = 0,
            /// <summary>
            /// The object is mapping able in TxPDOs
            /// </summary>
            ETxPdoMapping = 1,
            /// <summary>
            /// The object is read access supported in PreOp
            /// </summary>
            EPreOpAccessRead = 2,
            /// <summary>
            /// The object is write access supported in PreOp
            /// </summary>
            EPreOpAccessWrite = 3,
            /// <summary>
            /// The object is read access supported in SafeOp
            /// </summary>
            ESafeOpAccessRead = 4,
            /// <summary>
            /// The object is write access supported in SafeOp
            /// </summary>
            ESafeOpAccessWrite = 5,
            /// <summary>
            /// The object is read access supported in Op
            /// </summary>
            EOpAccessRead = 6,
            /// <summary>
            /// The object is write access supported in Op
            /// </summary>
            EOpAccessWrite = 7,
            /// <summary>
            /// The backup flag of the CoE sub-entry is set.
            /// </summary>
            EBackup = 8,
            /// <summary>
            /// The setting flag of the CoE sub-entry is set.
            /// </summary>
            ESetting = 9,
            /// <summary>
            /// The object is read and written with complete access.
            /// </summary>
            ECompleteAccess = 10,
            /// <summary>
            /// The object is not read or written with complete access.
            /// </summary>
            ENoCompleteAccess = 11,
        }


        /// <summary>
        /// The predefined profile numbers
        /// </summary>
        public enum EProfileNo
        {
            /// <summary>
            /// No standardized profile.
            /// </summary>
            ENone = 0,

            /// <summary>
            /// CiA 402 device
            /// </summary>
            ECia402 = 402,
            
            /// <summary>
            /// MDP 5001 device
            /// </summary>
            EMdp5001 = 5001,
        }
    }
}
