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
        public const int AddressLimit = 1000;
        public const int MinimumIndex = 10;
        public const string DefaultName = "Default";

        private readonly ConfigHandle config;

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

            /// <summary>
            /// Throws InvalidCastException if Source holds something other than a SlaveInfo. It is
            /// null for entries that were not built from a SlaveInfo.
            /// </summary>
            internal SlaveInfo SourceNode
            {
                get { return (SlaveInfo)Source; }
            }
        }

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
            if (Logger.InternalError.AssertArgument(config != null, Messages.NullConfigHandle()))
            {
                return null;
            }

            return new SlaveConfigSync(config);
        }
        #region API (1)

        public bool LoadFromEngine()
        {
            System.Collections.Generic.List<ProcessEntry> processEntries = new System.Collections.Generic.List<ProcessEntry>();
            processEntries.AddRange(config.Model.AppConfig.ProcessEntries);

            Entries.Clear();
            for (int i = 0; i < processEntries.Count; i++)
            {
                ProcessEntry processEntry = processEntries[i];

                SlaveEntry entry = SlaveConfigSync.FromProcessEntry(processEntry);
                if (config.Model.Engine.Network != null)
                {
                    SlaveInfo slaveInfo = config.Model.Engine.Network.SlaveInfos.FirstOrDefault(s => s.Entry == processEntry);
                    if (slaveInfo != null)
                    {
                        entry.Size = slaveInfo.Size;
                        entry.Offset = slaveInfo.Offset;

                        // Min throws on an empty sequence, so Flags keeps 0 when there are no
                        // properties.
                        if (slaveInfo.Properties.Count > 0)
                        {
                            // Flags holds the lowest byte offset among the slave's properties.
                            entry.Flags =
                                slaveInfo.Properties.Min(
                                    p => p.Address.ByteOffset
                                );
                        }
                    }
                }
                this.Entries.Add(entry);
            }

            Mappings.Clear();
            foreach (MappingDto dto in config.Model.AppConfig.Mappings)
            {
                SlaveMapping mapping = new SlaveMapping();
                mapping.BitOffset = dto.BitOffset;
                mapping.SlaveAddress = dto.SlaveAddress;
                mapping.Position = dto.Position;
                this.Mappings.Add(mapping);
            }

            return true;
        }
        public bool ApplyToEngine(List<SlaveEntry> entries, List<SlaveMapping> mappings, bool skipSave = false)
        {
            Entries = entries;
            Mappings = mappings;

            config.Model.AppConfig.ProcessEntries.Clear();
            if (Entries.Count > 0)
            {
                foreach (SlaveEntry entry in Entries)
                {
                    config.Model.AppConfig.ProcessEntries.Add(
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

            config.Model.AppConfig.Mappings.Clear();
            if (Mappings.Count > 0)
            {
                foreach (SlaveMapping mapping in Mappings)
                {
                    config.Model.AppConfig.Mappings.Add(
                        new MappingDto()
                        {
                            BitOffset = mapping.BitOffset,
                            SlaveAddress = mapping.SlaveAddress,
                            Position = mapping.Position,
                        }
                    );
                }
            }

            // Callers batching several changes can pass skipSave and save once at the end.
            if (!skipSave)
            {
                config.Save();
            }

            return true;
        }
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

            ApplyToEngine(Entries, Mappings, false);
        }
        public List<SlaveEntry> GetEntries(bool limited = true)
        {
            List<SlaveEntry> result = new List<SlaveEntry>();

            if (config.Model.Engine.Network == null)
            {
                return result;
            }

            foreach (SlaveInfo slaveInfo in config.Model.Engine.Network.SlaveInfos)
            {
                if (!limited || slaveInfo.Entry.Index < AddressLimit)
                {
                    // Source is set here, so these entries can be passed to FindSlaves.
                    SlaveEntry entry = SlaveConfigSync.FromSlaveInfo(slaveInfo);
                    entry.Size = slaveInfo.Size;
                    entry.Offset = slaveInfo.Offset;
                    if (slaveInfo.Properties.Count > 0)
                    {
                        entry.Flags =
                            slaveInfo.Properties.Min(
                                p => p.Address.ByteOffset
                            );
                    }
                    result.Add(entry);
                }
            }

            return result;
        }
        public List<SlaveMapping> GetMappings(bool limited = true)
        {
            List<SlaveMapping> result = new List<SlaveMapping>();

            if (config.Model.Engine.Network == null)
            {
                return result;
            }

            foreach (MappingDto dto in config.Model.Engine.Network.Mappings)
            {
                if (!limited || dto.BitOffset < AddressLimit)
                {
                    result.Add(
                        new SlaveMapping()
                        {
                            SlaveAddress = dto.SlaveAddress,
                            Position = dto.Position,
                            BitOffset = dto.BitOffset,
                        }
                    );
                }
            }

            return result;
        }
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

            // Entries built by LoadFromEngine have no Source, so for them this always yields an
            // empty list, never null.
            if (entry.SourceNode == null || entry.SourceNode.Group == null)
            {
                return new List<EcEniSlave>();
            }

            // A slave belongs to the entry when its context appears in the entry's group contexts.
            return config.EniSlaves.Where(
                slave => entry.SourceNode.Group.Contexts.Any(context => context == slave.GetSlaveContext())
            ).ToList();
        }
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

            return (ushort)next;
        }
        #endregion API (1)
        #region Convert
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
        internal static SlaveConfigSync.SlaveEntry FromSlaveInfo(SlaveInfo slaveInfo)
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
