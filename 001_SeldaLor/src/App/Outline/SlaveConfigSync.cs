/*
 * Keeps an editable copy of a configuration's extra process entries and slave mappings in step
 * with the engine setup held by a ConfigHandle. LoadFromEngine fills Entries and Mappings from
 * config.Master.Setup, adding sizes and flags from the last built process image when there is one.
 * ApplyToEngine does the reverse: it replaces the setup lists with the given lists and saves
 * unless told not to. GetEntries and GetMappings read from the built image instead of the setup,
 * and AddMapping edits Mappings and applies the change at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EcEniEngine;

using SeldaLor.UpgradeV30;

using App.Diagnostics;

using Localization;

using EcResources;
using Logger = EcResources.Logger;

namespace App.Outline
{
    internal class SlaveConfigSync
    {
        /// <summary>
        /// Exclusive upper bound used when limited is true: GetEntries drops entries whose Index is
        /// at or above it, and GetMappings drops mappings whose EntryIndex is at or above it.
        /// </summary>
        public const int AddressLimit = 1000;
        /// <summary>
        /// Floor for GetNextIndex; for example, when the highest limited Index is 3, the next index
        /// 4 is raised to 10.
        /// </summary>
        public const int MinimumIndex = 10;
        public const string DefaultName = "Default";

        /// <summary>
        /// Shared by every instance method; its Master.Setup lists are read and overwritten here,
        /// and its Save persists them.
        /// </summary>
        private readonly ConfigHandle config;

        /// <summary>
        /// The process image last laid out for the network (by its ENI builder); null before one
        /// was built.
        /// </summary>
        private BitAlignment Network
        {
            get { return config.Master.Builder == null ? null : config.Master.Builder.PdoList; }
        }

        /// <summary>
        /// Mutable record of a process entry plus Size, Offset and Flags taken from the process
        /// image. Only Index, Name, Comment, IsEnabled, StartAddress and EndAddress are written
        /// back by ApplyToEngine, so the other values do not survive a round trip through the
        /// setup.
        /// </summary>
        public class SlaveEntry
        {
            private ushort index;
            private string name;
            private string comment;
            private bool isEnabled;
            private uint startAddress;
            private uint endAddress;
            private uint size;
            private uint offset;
            private uint flags;
            /// <summary>
            /// Holds the Finalizer when the entry was built by FromSlaveInfo; FromProcessEntry
            /// leaves it null.
            /// </summary>
            private object source;

            public ushort Index { get { return index; } set { index = value; } }
            public string Name { get { return name; } set { name = value; } }
            public string Comment { get { return comment; } set { comment = value; } }
            public bool IsEnabled { get { return isEnabled; } set { isEnabled = value; } }
            public uint StartAddress { get { return startAddress; } set { startAddress = value; } }
            public uint EndAddress { get { return endAddress; } set { endAddress = value; } }
            public uint Size { get { return size; } set { size = value; } }
            public uint Offset { get { return offset; } set { offset = value; } }
            public uint Flags { get { return flags; } set { flags = value; } }
            public object Source { get { return source; } set { source = value; } }

            internal Finalizer SourceNode
            {
                // A null Source yields null, while a non-null Source that is not a Finalizer makes
                // this cast throw InvalidCastException.
                get { return (Finalizer)Source; }
            }
        }

        /// <summary>
        /// Mirrors a MappingDto under different names: BitOffset holds EntryIndex, SlaveAddress
        /// holds SlaveId and Position holds PdoIndex.
        /// </summary>
        public class SlaveMapping
        {
            private uint bitOffset;
            private uint slaveAddress;
            private int position;

            public uint BitOffset { get { return bitOffset; } set { bitOffset = value; } }
            public uint SlaveAddress { get { return slaveAddress; } set { slaveAddress = value; } }
            public int Position { get { return position; } set { position = value; } }
        }

        private System.Collections.Generic.List<SlaveConfigSync.SlaveEntry> entries;
        /// <summary>
        /// ApplyToEngine replaces this with the caller's list object, so later edits the caller
        /// makes to that list are seen here too.
        /// </summary>
        public System.Collections.Generic.List<SlaveConfigSync.SlaveEntry> Entries { get { return entries; } set { entries = value; } }
        private System.Collections.Generic.List<SlaveConfigSync.SlaveMapping> mappings;
        public System.Collections.Generic.List<SlaveConfigSync.SlaveMapping> Mappings { get { return mappings; } set { mappings = value; } }

        private SlaveConfigSync(ConfigHandle config)
        {
            this.config = config;

            Entries = new System.Collections.Generic.List<SlaveConfigSync.SlaveEntry>();
            Mappings = new System.Collections.Generic.List<SlaveConfigSync.SlaveMapping>();
        }
        public static SlaveConfigSync Create(ConfigHandle config)
        {
            // Instances come only from here; the constructor is private, and null is returned when
            // the AssertArgument check reports true.
            if (Logger.InternalError.AssertArgument(config != null, Messages.NullConfigHandle()))
            {
                return null;
            }

            return new SlaveConfigSync(config);
        }
        #region API (1)

        /// <summary>
        /// Rebuilds both lists from the saved setup and always returns true.
        /// </summary>
        public bool LoadFromEngine()
        {
            // The loop walks this separate list rather than the setup list itself.
            System.Collections.Generic.List<ProcessEntry> processEntries = new System.Collections.Generic.List<ProcessEntry>();
            processEntries.AddRange(config.Master.Setup.ExtraEntries);

            Entries.Clear();
            for (int i = 0; i < processEntries.Count; i++)
            {
                ProcessEntry processEntry = processEntries[i];

                SlaveEntry entry = SlaveConfigSync.FromProcessEntry(processEntry);
                if (Network != null)
                {
                    // The first image requirement whose Entry equals this process entry supplies
                    // the extra values; entries without a match keep Size, Offset and Flags at 0.
                    Finalizer slaveInfo = Network.Requirements().FirstOrDefault(s => s.Entry == processEntry);
                    if (slaveInfo != null)
                    {
                        entry.Size = slaveInfo.ReadLength;
                        entry.Offset = slaveInfo.WriteLength;

                        // Min throws on an empty sequence, hence the count check. Flags becomes
                        // the smallest command offset, so offsets 8, 4 and 12 give 4.
                        if (slaveInfo.Properties.Count > 0)
                        {
                            entry.Flags =
                                slaveInfo.Properties.Min(
                                    p => p.Command.Offset
                                );
                        }
                    }
                }
                this.Entries.Add(entry);
            }

            // Mappings come from the setup even when no process image has been built.
            Mappings.Clear();
            foreach (MappingDto dto in config.Master.Setup.Mappings)
            {
                SlaveMapping mapping = new SlaveMapping();
                mapping.BitOffset = dto.EntryIndex;
                mapping.SlaveAddress = dto.SlaveId;
                mapping.Position = dto.PdoIndex;
                this.Mappings.Add(mapping);
            }

            return true;
        }
        /// <summary>
        /// Adopts the given lists by reference and always returns true; unless skipSave is set, the
        /// result is saved.
        /// </summary>
        public bool ApplyToEngine(List<SlaveEntry> entries, List<SlaveMapping> mappings, bool skipSave = false)
        {
            Entries = entries;
            Mappings = mappings;

            // Clearing first makes the setup hold exactly the given entries, so an empty list
            // empties it.
            config.Master.Setup.ExtraEntries.Clear();
            if (Entries.Count > 0)
            {
                foreach (SlaveEntry entry in Entries)
                {
                    config.Master.Setup.ExtraEntries.Add(
                        new ProcessEntry()
                        {
                            Index = entry.Index,
                            Name = entry.Name,
                            Comment = entry.Comment,

                            IsEnabled = entry.IsEnabled,

                            StartAddress = entry.StartAddress,
                            EndAddress = entry.EndAddress,
                        }
                    );
                }
            }

            config.Master.Setup.Mappings.Clear();
            if (Mappings.Count > 0)
            {
                foreach (SlaveMapping mapping in Mappings)
                {
                    config.Master.Setup.Mappings.Add(
                        new MappingDto()
                        {
                            EntryIndex = mapping.BitOffset,
                            SlaveId = mapping.SlaveAddress,
                            PdoIndex = mapping.Position,
                        }
                    );
                }
            }

            // With skipSave set, the setup lists change in memory but config.Save is not called.
            if (!skipSave)
            {
                config.Save();
            }

            return true;
        }
        /// <summary>
        /// A mapping is keyed by the slave address and position: the first existing mapping with
        /// that pair is removed before the new one is added. The change is then saved through
        /// ApplyToEngine.
        /// </summary>
        public void AddMapping(EcEniSlave slave, int position, uint bitOffset)
        {
            SlaveMapping existing = this.Mappings.FirstOrDefault(m => m.SlaveAddress == slave.Address && m.Position == position);
            if (existing != null)
            {
                this.Mappings.Remove(existing);
            }
            this.Mappings.Add(
                new SlaveMapping()
                {
                    BitOffset = bitOffset,
                    SlaveAddress = slave.Address,
                    Position = position,
                }
            );

            // This also rewrites the setup's ExtraEntries from Entries, not only the mappings.
            ApplyToEngine(Entries, Mappings, false);
        }
        /// <summary>
        /// Reads the built process image rather than the setup or Entries, and returns an empty
        /// list when no image exists. With limited true, an entry with Index 999 is kept and one
        /// with Index 1000 is dropped.
        /// </summary>
        public List<SlaveEntry> GetEntries(bool limited = true)
        {
            List<SlaveEntry> result = new List<SlaveEntry>();

            if (Network == null)
            {
                return result;
            }

            foreach (Finalizer slaveInfo in Network.Requirements())
            {
                if (!limited || slaveInfo.Entry.Index < AddressLimit)
                {
                    // FromSlaveInfo sets Source, so FindSlaves can follow these entries back to
                    // their graph.
                    SlaveEntry entry = SlaveConfigSync.FromSlaveInfo(slaveInfo);
                    entry.Size = slaveInfo.ReadLength;
                    entry.Offset = slaveInfo.WriteLength;
                    if (slaveInfo.Properties.Count > 0)
                    {
                        entry.Flags =
                            slaveInfo.Properties.Min(
                                p => p.Command.Offset
                            );
                    }
                    result.Add(entry);
                }
            }

            return result;
        }
        /// <summary>
        /// Reads mappings from the image's markers. The limit is tested against EntryIndex, which
        /// is the value stored as BitOffset.
        /// </summary>
        public List<SlaveMapping> GetMappings(bool limited = true)
        {
            List<SlaveMapping> result = new List<SlaveMapping>();

            if (Network == null)
            {
                return result;
            }

            foreach (MappingDto dto in Network.Markers())
            {
                if (!limited || dto.EntryIndex < AddressLimit)
                {
                    result.Add(
                        new SlaveMapping()
                        {
                            SlaveAddress = dto.SlaveId,
                            Position = dto.PdoIndex,
                            BitOffset = dto.EntryIndex,
                        }
                    );
                }
            }

            return result;
        }
        /// <summary>
        /// Returns the configuration's slaves whose slave context appears among the activities of
        /// the entry's source graph. Entries made by LoadFromEngine have no Source, so for them the
        /// result is an empty list.
        /// </summary>
        public static List<EcEniSlave> FindSlaves(ConfigHandle config, SlaveEntry entry)
        {
            if (Logger.InternalError.AssertArgument(config != null, Messages.NullConfiguration()))
            {
                return null;
            }
            if (Logger.InternalError.AssertArgument(entry != null, Messages.NullSlaveEntry()))
            {
                return null;
            }

            if (entry.SourceNode == null || entry.SourceNode.Graph == null)
            {
                return new List<EcEniSlave>();
            }

            return config.EniSlaves.Where(
                slave => entry.SourceNode.Graph.Activities.Any(context => context == slave.GetSlaveContext())
            ).ToList();
        }
        /// <summary>
        /// Works from the limited image entries, so indexes at or above AddressLimit never take
        /// part. For example, a highest Index of 57 gives 58, and no entries gives 10.
        /// </summary>
        public ushort GetNextIndex()
        {
            List<SlaveEntry> entries = GetEntries(true);
            if (entries == null)
            {
                return 0;
            }

            int next = entries.Count > 0 ? entries.Max(e => e.Index) : 0;
            next++;
            if (next < MinimumIndex)
            {
                next = MinimumIndex;
            }

            // Limited entries stay below AddressLimit, so next is at most 1000 and fits in a
            // ushort.
            return (ushort)next;
        }
        #endregion API (1)
        #region Convert
        /// <summary>
        /// Copies only the six persisted fields; Source stays null and Size, Offset and Flags stay
        /// 0 until LoadFromEngine fills them.
        /// </summary>
        internal static SlaveConfigSync.SlaveEntry FromProcessEntry(ProcessEntry processEntry)
        {
            return new SlaveConfigSync.SlaveEntry()
            {
                Index = processEntry.Index,
                Name = processEntry.Name,
                Comment = processEntry.Comment,

                IsEnabled = processEntry.IsEnabled,

                StartAddress = processEntry.StartAddress,
                EndAddress = processEntry.EndAddress,
            };
        }
        /// <summary>
        /// Same field copy as FromProcessEntry but taken from the requirement's Entry, with the
        /// requirement itself kept as Source.
        /// </summary>
        internal static SlaveConfigSync.SlaveEntry FromSlaveInfo(Finalizer slaveInfo)
        {
            return new SlaveConfigSync.SlaveEntry()
            {
                Source = slaveInfo,
                Index = slaveInfo.Entry.Index,
                Name = slaveInfo.Entry.Name,
                Comment = slaveInfo.Entry.Comment,

                IsEnabled = slaveInfo.Entry.IsEnabled,

                StartAddress = slaveInfo.Entry.StartAddress,
                EndAddress = slaveInfo.Entry.EndAddress,
            };
        }
        #endregion Convert
    }
}
