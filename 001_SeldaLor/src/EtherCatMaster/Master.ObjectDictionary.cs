/*
 * Keeps one snapshot of the master's bus state behind a lock, and reads a slave's CoE object
 * dictionary into recording groups. ObjectDictionary.Dispatch applies a CommandKind under
 * syncLock, either replacing currentState wholesale or mutating it in place. It remembers what
 * changed and raises the matching Master notifications only after the lock is released.
 * ObjectDictionaryReader runs in a fixed order: it builds an index-to-position mapping, reads the
 * two index ranges through one shared transfer buffer, releases that buffer, then reorders the
 * groups and links channels. Progress-bar cancellation can end the read at any stage.
 */
using EniImport;
using EtherCatMaster;
using SeldaLor;
using EcEniEngine;
using EcWrapperDotNet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EtherCatMaster
{
    internal partial class Master : IDisposable, IDeviceMonitor
    {
        public partial class ObjectDictionary
        {
            /// <summary>
            /// Applies one command to currentState. args must hold exactly the boxed types each
            /// case casts to: unboxing is exact, so an int passed where a uint is cast throws
            /// InvalidCastException, and too few arguments throw IndexOutOfRangeException. In both
            /// cases nothing is notified.
            /// </summary>
            public void Dispatch(Master master, CommandKind command, params object[] args)
            {
                // These flags carry the outcome out of the lock, so handlers reached through
                // RaiseNotification never run while syncLock is held.
                var stateReplaced = false;
                var masterStateChanged = false;
                lock (syncLock)
                {
                    switch (command)
                    {
                        case CommandKind.Reset:
                            // Reset works in place and raises no notification.
                            currentState.Reset();
                            break;
                        case CommandKind.SetCurrentState:
                            // SetCurrentState replaces the snapshot unconditionally, ignoring
                            // timestamps, and then restarts the freshness clock.
                            currentState = (MasterSnapshot)args[0];
                            stateReplaced = true;
                            SetLastUpdated(DateTime.Now);
                            break;
                        case CommandKind.ProcessSlaveStateA:
                        case CommandKind.ProcessSlaveStateB:
                            {
                                MasterSnapshot snapshot = (MasterSnapshot)args[0];
                                // A snapshot is accepted only if its Timestamp is not older than
                                // the last accepted update; an equal time is accepted. The A and B
                                // commands behave identically.
                                if (GetLastUpdated().CompareTo(snapshot.Timestamp) <= 0)
                                {
                                    currentState = snapshot;
                                    stateReplaced = true;
                                    // The local clock at apply time is stored, not
                                    // snapshot.Timestamp. For example, applying a snapshot stamped
                                    // t=3s at t=5s causes a later snapshot stamped t=4s to be
                                    // rejected.
                                    SetLastUpdated(DateTime.Now);
                                }
                                break;
                            }
                        case CommandKind.SyncSlaveState:
                            {
                                MasterSnapshot snapshot = (MasterSnapshot)args[0];
                                if (GetLastUpdated().CompareTo(snapshot.Timestamp) <= 0)
                                {
                                    // SyncSlaveState merges into the current snapshot instead of
                                    // replacing it. Master info is copied whenever the snapshot is
                                    // fresh, but a notification follows only if the bus state
                                    // actually differs. LastUpdated is left unchanged.
                                    currentState.BusState.SetMasterInfo(snapshot.BusState.GetMasterInfo());
                                    if (currentState.BusState.state != snapshot.BusState.state)
                                    {
                                        currentState.BusState.state = snapshot.BusState.state;
                                        masterStateChanged = true;
                                    }
                                }
                                break;
                            }
                        case CommandKind.SetMasterState:
                            {
                                EcEtherCatState newState = (EcEtherCatState)args[0];
                                // The comparison makes a repeated SetMasterState with the same
                                // state a silent no-op.
                                if (currentState.BusState.state != newState)
                                {
                                    currentState.BusState.state = newState;
                                    masterStateChanged = true;
                                }
                                break;
                            }
                        case CommandKind.SetCurrentEntry:
                            // This copies into the existing snapshot, so stateReplaced stays false
                            // and the EProcessDataChanged branch below fires.
                            currentState.CopyFrom((MasterSnapshot)args[0]);
                            break;
                        case CommandKind.ReadFrame:
                            // ReadFrame and WriteFrame expect (uint, bool, uint). The Extended
                            // variants add a fourth uint, and ReadFrameWithPayload adds an
                            // arbitrary object as the fifth argument.
                            currentState.MarkVariableActive(master, (uint)args[0], (bool)args[1], (uint)args[2]);
                            break;
                        case CommandKind.WriteFrame:
                            currentState.ClearVariableActive(master, (uint)args[0], (bool)args[1], (uint)args[2]);
                            break;
                        case CommandKind.Flush:
                            currentState.ClearAllVariableFlags(master);
                            break;
                        case CommandKind.ReadFrameExtended:
                            currentState.MarkVariableChanged(master, (uint)args[0], (bool)args[1], (uint)args[2], (uint)args[3]);
                            break;
                        case CommandKind.WriteFrameExtended:
                            currentState.ClearVariableChanged(master, (uint)args[0], (bool)args[1], (uint)args[2], (uint)args[3]);
                            break;
                        case CommandKind.ReadFrameWithPayload:
                            currentState.AddVariableTrigger(master, (uint)args[0], (bool)args[1], (uint)args[2], (uint)args[3], args[4]);
                            break;
                        case CommandKind.ReadEntry:
                            currentState.UpdateVariableTrigger(master, (uint)args[0], args[1]);
                            break;
                        case CommandKind.ReleaseMailbox:
                            currentState.ClearStationTriggers((uint)args[0]);
                            break;
                    }
                }

                // Replacement by SetCurrentState reports both master and slave state changes.
                // Replacement by a ProcessSlaveState command reports slave state only. A snapshot
                // rejected as stale reports nothing.
                if (stateReplaced)
                {
                    if (command == CommandKind.SetCurrentState)
                    {
                        master.RaiseNotification(NotificationCode.EMasterStateChanged, currentState.BusState.state, null);
                        master.RaiseNotification(NotificationCode.ESlaveStateChanged, null, null);
                    }
                    else if (command == CommandKind.ProcessSlaveStateA || command == CommandKind.ProcessSlaveStateB)
                    {
                        master.RaiseNotification(NotificationCode.ESlaveStateChanged, null, null);
                    }
                }
                else if (command == CommandKind.SetCurrentEntry)
                {
                    master.RaiseNotification(NotificationCode.EProcessDataChanged, null, null);
                }
                // This is independent of the branch above and is set only by SyncSlaveState or
                // SetMasterState, so at most one EMasterStateChanged is raised per call.
                if (masterStateChanged)
                {
                    master.RaiseNotification(NotificationCode.EMasterStateChanged, currentState.BusState.state, null);
                }
            }

            /// <summary>
            /// GetValue and SetValue both forward slaveId to HandleRequest under the slave-state
            /// keys and unbox the result as uint. Any other result type throws
            /// InvalidCastException.
            /// </summary>
            public uint GetValue(uint slaveId)
            {
                return (uint)HandleRequest(DictionaryKey.ReadSlaveState, new object[] { slaveId });
            }

            public uint SetValue(uint slaveId)
            {
                return (uint)HandleRequest(DictionaryKey.WriteSlaveState, new object[] { slaveId });
            }

            /// <summary>
            /// Returns BusState.slaveCount, read under the same lock Dispatch uses, so it never
            /// sees a half-applied command.
            /// </summary>
            public uint WorkingCounter
            {
                get
                {
                    lock (syncLock)
                    {
                        return currentState.BusState.slaveCount;
                    }
                }
            }

            /// <summary>
            /// Guards every read and write of currentState inside this class.
            /// </summary>
            private readonly object syncLock = new object();

            /// <summary>
            /// Starts as an empty snapshot, so Reset and the in-place commands work before any
            /// state has been supplied.
            /// </summary>
            private MasterSnapshot currentState = new MasterSnapshot();

            /// <summary>
            /// Request keys for HandleRequest. Only ReadSlaveState and WriteSlaveState are used in
            /// this class.
            /// </summary>
            public enum DictionaryKey
            {
                ReadMasterState,
                WriteMasterState,
                ReadSlaveState,
                WriteSlaveState,
                ReadCounter,
                WriteCounter,
                ReadErrorCount,
                WriteErrorCount,
                ReadLinkState,
                WriteLinkState,
                ReadBuffer,
                WriteBuffer,
                ReadTimeout,
                WriteTimeout,
                ReadMode,
                WriteMode,
                ReadFlags,
                WriteFlags,
                ReadVersion,
                WriteVersion,
                ReadLimit
            }

            /// <summary>
            /// Selects the branch in Dispatch. Values not handled by the switch fall through
            /// without any change or notification.
            /// </summary>
            public enum CommandKind
            {
                Reset,
                SetCurrentState,
                SetMasterState,
                SetCurrentEntry,
                ProcessSlaveStateA,
                SyncSlaveState,
                ProcessSlaveStateB,
                ReadFrame,
                WriteFrame,
                Flush,
                ReadFrameExtended,
                WriteFrameExtended,
                ReadFrameWithPayload,
                ReleaseMailbox,
                ReadEntry
            }
        }

        /// <summary>
        /// Reads objects from a slave through the owning Master's bus service and mailbox settings.
        /// It keeps no state of its own between calls.
        /// </summary>
        private class ObjectDictionaryReader
        {
            private readonly Master master;

            public ObjectDictionaryReader(Master owner)
            {
                master = owner;
            }

            /// <summary>
            /// Returns null if the user cancels at any of the three outer progress steps or if no
            /// transfer buffer is available. The buffer is released on every path after it has been
            /// allocated. Cancelling inside ReadObjectRange still returns the groups collected so
            /// far, because only the outer Update results are checked here.
            /// </summary>
            public List<RecordingGroup> ReadObjectDictionary(uint slaveId, bool useStationAddress)
            {
                using (EcProgressBar progress = EcProgressBar.Create(3))
                {
                    List<RecordingGroup> groups = new List<RecordingGroup>();
                    if (!progress.Update())
                    {
                        return null;
                    }
                    Dictionary<uint, uint> mapping = new Dictionary<uint, uint>();
                    // The mapping must be built before the ranges are read, because
                    // ReadObjectRange copies positions from it into TriggerIndex.
                    MapSubIndices(slaveId, useStationAddress, mapping);
                    IntPtr buffer;
                    if (!master.TryAllocateTransferBuffer(256u, out buffer))
                    {
                        return null;
                    }
                    if (!progress.Update())
                    {
                        master.ReleaseTransferBuffer(buffer);
                        return null;
                    }
                    // The transmit pass reads indices 6656–7167 and runs first; the second pass
                    // reads 5632–6143. Both append to the same list, which SortByMapping reorders
                    // afterwards.
                    ReadObjectRange(buffer, slaveId, useStationAddress, mapping, groups, true);
                    if (!progress.Update())
                    {
                        master.ReleaseTransferBuffer(buffer);
                        return null;
                    }
                    ReadObjectRange(buffer, slaveId, useStationAddress, mapping, groups, false);
                    master.ReleaseTransferBuffer(buffer);
                    SortByMapping(mapping, groups);
                    FillEntryLinks(groups);
                    return groups;
                }
            }

            /// <summary>
            /// Within each group, a named and typed channel whose Index equals 240 becomes the link
            /// target. It stays the target for the following channels that lack a name or unit,
            /// until the next named and typed channel resets it. For example, in [A(240), B(no
            /// unit), C(no unit), D(8)], B and C link to A, while A and D link to nothing.
            /// </summary>
            private static void FillEntryLinks(List<RecordingGroup> groups)
            {
                List<ChannelSelection> selections = new List<ChannelSelection>();
                foreach (var group in groups)
                {
                    RecorderChannel linkTarget = null;
                    foreach (var channel in group.Channels)
                    {
                        // Channels missing a name or unit neither set nor clear the target, so
                        // they inherit whatever target is current.
                        if (!string.IsNullOrEmpty(channel.Name) && !string.IsNullOrEmpty(channel.Unit))
                        {
                            if (channel.Index == 240u)
                            {
                                linkTarget = channel;
                            }
                            else
                            {
                                linkTarget = null;
                            }
                        }
                        // A channel is never linked to itself. The target's own entry gets a null
                        // Secondary.
                        selections.Add(new ChannelSelection
                        {
                            Primary = channel,
                            Secondary = (object)channel != (object)linkTarget ? linkTarget : null
                        });
                    }
                }
                // Returns early when nothing is linked, so channels are left untouched.
                if (selections.All(item => item.Secondary == null))
                {
                    return;
                }
                foreach (var group in groups)
                {
                    foreach (var channel in group.Channels)
                    {
                        // Lookup is by reference, so two channels with equal values cannot pick up
                        // each other's selection.
                        ChannelSelection selection = selections.FirstOrDefault(item => (object)item.Primary == (object)channel);
                        if (selection != null && selection.Secondary != null)
                        {
                            // A linked channel becomes a single bit at the target's BitOffset, and
                            // both channels are commented with the target's name.
                            selection.Primary.Name = Localization.Messages.px();
                            selection.Primary.BitOffset = selection.Secondary.BitOffset;
                            selection.Primary.BitLength = 1u;
                            selection.Primary.Comment = selection.Secondary.Name;
                            selection.Secondary.Comment = selection.Secondary.Name;
                        }
                    }
                }
            }

            private void ReadObjectDescription(IntPtr buffer, uint slaveId, RecordingGroup group)
            {
                DN_EC_T_COE_OBDESC objectDesc;
                // group.SampleCount holds the object index here, as set in ReadObjectRange. On a
                // nonzero status the formatted default name is kept.
                if (master.BusService.GetObjectDescription(buffer, slaveId, (ushort)group.SampleCount, out objectDesc, master.GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout)) != 0)
                {
                    return;
                }
                // TrimEnd with an empty array strips trailing white space. A null description name
                // replaces the default with null.
                group.Name = ((objectDesc.pchObName != null) ? objectDesc.pchObName.TrimEnd(new char[0]) : null);
            }

            /// <summary>
            /// channel.BitOffset and BitLength carry the entry index and subindex at this point,
            /// and Index carries the mapped bit length. On a nonzero status all of these defaults
            /// stay.
            /// </summary>
            private void ReadEntryDescription(IntPtr buffer, uint slaveId, RecorderChannel channel)
            {
                DN_EC_T_COE_ENTRYDESC entryDesc;
                if (master.BusService.GetEntryDescription(buffer, slaveId, (ushort)channel.BitOffset, (byte)channel.BitLength, 15, out entryDesc, master.GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout)) != 0)
                {
                    return;
                }
                // A one-bit mapping of an 8-bit Unsigned8 entry is kept at one bit, so that case
                // does not count as a length mismatch later.
                if (channel.Index != entryDesc.wBitLen)
                {
                    EcEniCoeOdDataType reportedType = DataTypeMapper.ToOdDataType((DN_EC_T_DEFTYPE)entryDesc.wDataType);
                    if (channel.Index == 1u && entryDesc.wBitLen == 8 && reportedType == EcEniCoeOdDataType.EUnsigned8)
                    {
                        entryDesc.wBitLen = 1;
                    }
                }
                EcEniCoeOdDataType dataType = DataTypeMapper.ToOdDataType((DN_EC_T_DEFTYPE)entryDesc.wDataType);
                channel.Name = ((entryDesc.szObName != null) ? entryDesc.szObName.TrimEnd(new char[0]) : null);
                // Index now holds the reported bit length, which may differ from the mapped one.
                // ReadObjectRange reconciles the two afterwards.
                channel.Index = (uint)entryDesc.wBitLen;
                channel.Unit = EcEniCoeOdDataTypeHelper.GetNameWithBitLen(dataType, entryDesc.wBitLen);
            }

            /// <summary>
            /// Returns every index from first to last inclusive, in ascending order. When the slave
            /// supplies a non-empty object list, the result keeps only the indices present in that
            /// list.
            /// </summary>
            private ushort[] GetIndexRange(uint slaveId, ushort first, ushort last)
            {
                List<ushort> candidates = new List<ushort>();
                for (ushort index = first; index <= last; index++)
                {
                    candidates.Add(index);
                }
                ushort[] available = master.FetchOdList(slaveId);
                // With no list available, the whole range is probed, and objects the slave lacks
                // are skipped later when ReadIndexList returns null.
                if (available == null || available.Length == 0)
                {
                    return candidates.ToArray();
                }
                List<ushort> filtered = new List<ushort>();
                foreach (ushort candidate in candidates)
                {
                    if (available.Any(value => value == candidate))
                    {
                        filtered.Add(candidate);
                    }
                }
                return filtered.ToArray();
            }

            /// <summary>
            /// Builds one RecordingGroup per readable object in the chosen range, with one channel
            /// per mapped entry. The loop stops on a progress cancel, and a cancel seen during
            /// entry reads returns without adding the current group.
            /// </summary>
            private void ReadObjectRange(IntPtr buffer, uint slaveId, bool useStationAddress, Dictionary<uint, uint> mapping, List<RecordingGroup> groups, bool transmit)
            {
                ushort[] indices;
                if (!transmit)
                {
                    indices = GetIndexRange(slaveId, 5632, 6143);
                }
                else
                {
                    indices = GetIndexRange(slaveId, 6656, 7167);
                }
                using (EcProgressBar progress = EcProgressBar.Create(indices.Length))
                {
                    Dictionary<ushort, List<uint>> cache = new Dictionary<ushort, List<uint>>();
                    for (int i = 0; i < indices.Length; i++)
                    {
                        ushort index = indices[i];
                        if (!progress.Update())
                        {
                            break;
                        }
                        // A null list means the object could not be read, so no group is created
                        // for that index.
                        List<uint> entries = master.ReadIndexList(cache, slaveId, useStationAddress, index, ObjectListKind.Entry);
                        if (entries == null)
                        {
                            continue;
                        }
                        RecordingGroup group = new RecordingGroup
                        {
                            Name = string.Format(Localization.Messages.aET(), index),
                            SampleCount = index,
                            IsRunning = transmit,
                            Channels = new List<RecorderChannel>()
                        };
                        ReadObjectDescription(buffer, slaveId, group);
                        if (mapping.ContainsKey(index))
                        {
                            // TriggerIndex receives the position recorded by MapSubIndices.
                            // Unmapped objects keep the default value.
                            group.TriggerIndex = mapping[index];
                        }
                        // bitLengths is kept parallel to group.Channels, one entry per channel, so
                        // the reconciliation loop below can index both by the same position.
                        List<byte> bitLengths = new List<byte>();
                        foreach (uint entry in entries)
                        {
                            // On a little-endian host, the low byte is the bit length, the next
                            // byte is the subindex, and the upper 16 bits are the entry index. For
                            // example, 0x70000210 unpacks to index 0x7000, subindex 2 and 16 bits.
                            byte[] bytes = BitConverter.GetBytes(entry);
                            ushort entryIndex = BitConverter.ToUInt16(bytes, 2);
                            byte subIndex = bytes[1];
                            byte bitLength = bytes[0];
                            // An entry with index 0 and subindex 0 becomes a gap channel with no
                            // unit, and no description is requested for it.
                            if (entryIndex == 0 && subIndex == 0)
                            {
                                group.Channels.Add(new RecorderChannel
                                {
                                    Name = Localization.Messages.N(),
                                    BitOffset = 0u,
                                    BitLength = 0u,
                                    Unit = null,
                                    Index = bitLength
                                });
                                bitLengths.Add(bitLength);
                            }
                            else
                            {
                                RecorderChannel channel = new RecorderChannel
                                {
                                    Name = string.Format(Localization.Messages.aP(), entryIndex, subIndex),
                                    BitOffset = entryIndex,
                                    BitLength = subIndex,
                                    Unit = EcEniCoeOdDataTypeHelper.GetName(EcEniCoeOdDataType.EUnknown, 0),
                                    Index = bitLength
                                };
                                ReadEntryDescription(buffer, slaveId, channel);
                                group.Channels.Add(channel);
                                bitLengths.Add(bitLength);
                                if (EcProgressBar.WasCancelPressed())
                                {
                                    return;
                                }
                            }
                        }
                        // Where the reported length of a channel differs from its mapped length,
                        // the channel may span the unnamed gap channels that follow it.
                        for (int position = 0; position < group.Channels.Count; position++)
                        {
                            if (group.Channels[position].Index != bitLengths[position])
                            {
                                RecorderChannel current = group.Channels[position];
                                List<RecorderChannel> followers = new List<RecorderChannel>();
                                for (int next = position + 1; next < group.Channels.Count; next++)
                                {
                                    RecorderChannel candidate = group.Channels[next];
                                    // Following channels are collected only while they are
                                    // typeless and uncommented, so the run stops at the first real
                                    // entry or at an already-claimed gap.
                                    if (!IsTypeless(candidate) || !string.IsNullOrEmpty(candidate.Comment))
                                    {
                                        break;
                                    }
                                    followers.Add(candidate);
                                }
                                long mappedBits = bitLengths[position];
                                // If the mapped bits plus the gaps' lengths equal the reported
                                // length, the channel shrinks to its mapped length and the gaps
                                // are tagged with its name. For example, 16 mapped bits plus a
                                // 16-bit gap match a 32-bit entry. Otherwise the channel is left
                                // as reported.
                                if (mappedBits + followers.Sum(item => (long)item.Index) == current.Index)
                                {
                                    current.Comment = current.Name;
                                    current.Index = bitLengths[position];
                                    foreach (RecorderChannel follower in followers)
                                    {
                                        follower.Comment = current.Name;
                                    }
                                }
                            }
                        }
                        groups.Add(group);
                        if (EcProgressBar.WasCancelPressed())
                        {
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// A channel with a null or empty Unit counts as typeless. This covers gap channels,
            /// whose Unit is null.
            /// </summary>
            private static bool IsTypeless(RecorderChannel channel)
            {
                return string.IsNullOrEmpty(channel.Unit);
            }

            /// <summary>
            /// Reads the list at 7168 and, for each position whose value is 3 or 4, reads the list
            /// at 7184 plus that position. Every index found there is mapped to the position. For
            /// example, the values [1,2,3,4] lead to reads at 7186 and 7187, which map to positions
            /// 2 and 3.
            /// </summary>
            private void MapSubIndices(uint slaveId, bool useStationAddress, Dictionary<uint, uint> mapping)
            {
                List<uint> syncManagerTypes = master.ReadIndexList(null, slaveId, useStationAddress, 7168, ObjectListKind.Index);
                if (syncManagerTypes == null)
                {
                    return;
                }
                for (int syncManager = 0; syncManager < syncManagerTypes.Count; syncManager++)
                {
                    if (syncManagerTypes[syncManager] == 3u || syncManagerTypes[syncManager] == 4u)
                    {
                        int assignIndex = 7184 + syncManager;
                        List<uint> assigned = master.ReadIndexList(null, slaveId, useStationAddress, (ushort)assignIndex, ObjectListKind.SubIndex);
                        if (assigned != null)
                        {
                            foreach (uint entry in assigned)
                            {
                                // The first position that lists an index wins. Later duplicates
                                // are ignored.
                                if (!mapping.ContainsKey(entry))
                                {
                                    mapping[entry] = (uint)(assignIndex - 7184);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Mapped groups are ordered by where their index appears in the mapping's enumeration
            /// order. Unmapped groups follow in their existing order. For example, with the mapping
            /// keys [0x1A01, 0x1A00] and the groups [0x1A00, 0x1A01, 0x1A05], the result is
            /// [0x1A01, 0x1A00, 0x1A05].
            /// </summary>
            private static void SortByMapping(Dictionary<uint, uint> mapping, List<RecordingGroup> groups)
            {
                List<RecordingGroup> unmapped = new List<RecordingGroup>();
                SortedList<int, RecordingGroup> ordered = new SortedList<int, RecordingGroup>();
                foreach (RecordingGroup group in groups)
                {
                    int? position = default(int?);
                    for (int i = 0; i < mapping.Count; i++)
                    {
                        if (mapping.ElementAt(i).Key == group.SampleCount)
                        {
                            position = i;
                            break;
                        }
                    }
                    if (position.HasValue)
                    {
                        // SortedList.Add throws on a duplicate position. Each position is unique
                        // here because the mapping keys are unique and each index produces at most
                        // one group per range.
                        ordered.Add(position.Value, group);
                    }
                    else
                    {
                        unmapped.Add(group);
                    }
                }
                groups.Clear();
                groups.AddRange(ordered.Select(pair => pair.Value));
                groups.AddRange(unmapped);
            }
        }

        public enum ProcessImageSource
        {
            Idle,
            Init,
            PreOp,
            SafeOp,
            Op
        }

        public enum NotificationSource
        {
            Inactive,
            Active
        }

        /// <summary>
        /// Carries one notification's state, type, payload, context, parameters and message text.
        /// </summary>
        public class NotificationArgs
        {
            public NotificationSource State { get; set; }

            public DN_NotifyType NotifyType { get; set; }

            public object Payload { get; set; }

            public object Context { get; set; }

            public string[] Parameters { get; set; }

            public string Message { get; set; }
        }

        public enum ObjectListKind
        {
            Index,
            SubIndex,
            Entry
        }

        public enum LinkDirection
        {
            None,
            Input,
            Output
        }

        /// <summary>
        /// Groups a named byte array with a parallel mask array.
        /// </summary>
        public class NamedBuffer
        {
            public string Name { get; set; }

            public byte[] Data { get; set; }

            public byte[] Mask { get; set; }
        }
    }
}
