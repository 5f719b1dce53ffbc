/*
 * Keeps a list of link records, each routing a bit range in one slave's process image to another
 * slave, built from the range lists stored in each slave's context. BuildMappings clears and
 * rebuilds MappingRecords from those ranges and looks up a PDO index on each side.
 * AddSlaveMapping, AddPdoEntry, RemoveMappingRecord and ClearMappings edit the per-slave range
 * lists and then call Configuration.Update. They do not touch MappingRecords, so BuildMappings has
 * to run again before the list reflects their changes.
 */
using App.Diagnostics;
using EcEniEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Outline
{
    internal class ProcessImageMapper
    {
        public ConfigHandle Configuration { get; protected set; }

        public List<LinkRecord> MappingRecords { get; protected set; }

        private ProcessImageMapper(ConfigHandle configuration)
        {
            Configuration = configuration;
            MappingRecords = new List<LinkRecord>();
        }

        public static ProcessImageMapper Create(ConfigHandle configuration)
        {
            // When AssertArgument returns true, Create returns null instead of an instance, so
            // callers must check the result.
            if (EcResources.Logger.InternalError.AssertArgument(configuration != null, Localization.Messages.InvalidArgument()))
            {
                return null;
            }
            return new ProcessImageMapper(configuration);
        }

        public bool BuildMappings()
        {
            // Clearing first keeps repeated rebuilds from piling up duplicate records.
            MappingRecords.Clear();
            foreach (EcEniSlave inputSlave in Configuration.GetSlaves())
            {
                foreach (RangeSpec entry in inputSlave.GetSlaveContext().Ranges)
                {
                    // The input base is the Start of the first layout section owned by this
                    // slave's address, or 0 if there is none; it does not change across ranges but
                    // is recomputed for each one.
                    uint inputBase = (from item in inputSlave.GetSlaveContext().Device.Layout.Sections where item.Owner.Configuration.Address == inputSlave.GetSlaveContext().Configuration.Address select item.Start).FirstOrDefault();
                    uint? inputPdoIndex = null;
                    foreach (EcEniSlaveVariables.Variable variable in inputSlave.VariablesData.Variables)
                    {
                        // A range stores its input offset in Length, relative to the base. For
                        // example, base 96 and Length 8 match an input variable at offset 104
                        // whose PDO bit length equals the range's Limit.
                        if (variable.IsInput && variable.Offset == entry.Length + inputBase && variable.Pdo.BitLen == entry.Limit)
                        {
                            // When the PDO has exactly one entry as long as the range, the index
                            // stays null. Either way the search stops at the first matching
                            // variable.
                            if (variable.Pdo.PdoEntries.Count == 1 && variable.Pdo.PdoEntries[0].BitLen == entry.Limit)
                            {
                                break;
                            }
                            inputPdoIndex = variable.Pdo.Index;
                            break;
                        }
                    }
                    // Start holds the destination slave's address; a range whose destination is
                    // not among the configured slaves yields no record.
                    EcEniSlave outputSlave = (from slave in Configuration.GetSlaves() where slave.Address == entry.Start select slave).FirstOrDefault();
                    if (outputSlave != null)
                    {
                        uint outputBase = (from item in outputSlave.GetSlaveContext().Device.Layout.Sections where item.Owner.Configuration.Address == outputSlave.GetSlaveContext().Configuration.Address select item.Start).FirstOrDefault();
                        uint? outputPdoIndex = null;
                        foreach (EcEniSlaveVariables.Variable variable in outputSlave.VariablesData.Variables)
                        {
                            if (!variable.IsInput && variable.Offset == entry.Offset + outputBase && variable.Pdo.BitLen == entry.Limit)
                            {
                                if (variable.Pdo.PdoEntries.Count == 1 && variable.Pdo.PdoEntries[0].BitLen == entry.Limit)
                                {
                                    break;
                                }
                                outputPdoIndex = variable.Pdo.Index;
                                break;
                            }
                        }
                        // The source Index is the address of the slave owning the range, and
                        // IsInput takes the range's IsValid flag, which AddPdoEntry sets from
                        // isFixed.
                        MappingRecords.Add(new LinkRecord
                        {
                            Source = new EntryRecord
                            {
                                Index = entry.Source.Configuration.Address,
                                SubIndex = entry.Length,
                                PdoIndex = inputPdoIndex
                            },
                            Destination = new EntryRecord
                            {
                                Index = entry.Start,
                                SubIndex = entry.Offset,
                                PdoIndex = outputPdoIndex
                            },
                            Entry = entry,
                            BitLength = entry.Limit,
                            IsInput = entry.IsValid
                        });
                    }
                }
            }
            return true;
        }

        public void AddSlaveMapping(EcEniSlave inputSlave, EcEniSlave outputSlave, uint inputOffset, uint outputOffset, uint bitLen, bool isFixed = false, bool isIntialUpdate = false)
        {
            // Absolute offsets become relative to the lowest input or output variable offset, or
            // to 0 when there is none. For example, lowest input 128 and inputOffset 136 give 8.
            uint inputBase = (from variable in inputSlave.VariablesData.Variables orderby variable.Offset where variable.IsInput select variable.Offset).FirstOrDefault();
            uint outputBase = (from variable in outputSlave.VariablesData.Variables orderby variable.Offset where !variable.IsInput select variable.Offset).FirstOrDefault();
            AddPdoEntry(inputSlave, outputSlave, inputOffset - inputBase, outputOffset - outputBase, bitLen, isFixed, isIntialUpdate);
        }

        public void AddPdoEntry(EcEniSlave inputSlave, EcEniSlave outputSlave, uint inputOffset, uint outputOffset, uint bitLen, bool isFixed = false, bool isIntialUpdate = false)
        {
            List<RangeSpec> entries = inputSlave.GetSlaveContext().Ranges;
            RangeSpec entry = new RangeSpec(inputSlave.GetSlaveContext());
            // RangeSpec fields are reused: Start is the destination address, Length the input
            // offset, Offset the output offset, Limit the bit length and IsValid the fixed flag.
            entry.Start = outputSlave.Address;
            entry.Length = inputOffset;
            entry.Offset = outputOffset;
            entry.Limit = bitLen;
            entry.IsValid = isFixed;
            entries.Add(entry);
            // With isIntialUpdate set, the entry is added but Configuration.Update is left to the
            // caller.
            if (isIntialUpdate)
            {
                return;
            }
            Configuration.Update();
        }

        public void RemoveMappingRecord(LinkRecord record)
        {
            // The owning slave is found through Source.Index. If it is missing, nothing is removed
            // and no update runs.
            EcEniSlave inputSlave = (from slave in Configuration.GetSlaves() where slave.Address == record.Source.Index select slave).FirstOrDefault();
            if (inputSlave == null)
            {
                return;
            }
            // The record keeps the RangeSpec it was built from, so that exact range is taken out
            // of the slave's list.
            inputSlave.GetSlaveContext().Ranges.Remove(record.Entry);
            Configuration.Update();
        }

        public void ClearMappings()
        {
            // Every slave's range list is emptied before a single Update runs.
            foreach (EcEniSlave slave in Configuration.GetSlaves())
            {
                slave.GetSlaveContext().Ranges.Clear();
            }
            Configuration.Update();
        }

        /// <summary>
        /// Index is a slave address, SubIndex an offset relative to that slave's base, and PdoIndex
        /// is null when no multi-entry PDO matched.
        /// </summary>
        public class EntryRecord
        {
            public uint Index { get; set; }

            public uint SubIndex { get; set; }

            public uint? PdoIndex { get; set; }
        }

        public class LinkRecord
        {
            internal RangeSpec Entry { get; set; }

            public EntryRecord Source { get; set; }

            public EntryRecord Destination { get; set; }

            public uint BitLength { get; set; }

            public bool IsInput { get; set; }

            public override string ToString()
            {
                // Formats the source address and offset, the destination address and offset, and
                // the bit length with a localized pattern.
                return string.Format(Localization.Messages.LinkRecordFormat(), Source.Index, Source.SubIndex, Destination.Index, Destination.SubIndex, BitLength);
            }
        }
    }
}
