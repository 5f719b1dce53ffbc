/*
 * Builds device-level views of three kinds of configuration: copy links that move bits from one
 * slave to another, trace (monitor) variables, and the combined variables of all slaves. Each view
 * is created through a static Create that checks the device, and its public list is refilled only
 * by Read, which pulls from the device's slave locator or its slaves. Edit methods do not touch
 * these lists; they add a change-log entry of a given kind and, in most cases, call
 * UpdateDependencies(false) on the device. Static helpers map between the view objects and the
 * topology's LinkRecord and VariableRecord types, and TraceComparison prints the stored copy links
 * next to a topology's links for checking.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using static App.Engine.Tracing;
using App.Outline;
using static App.Outline.ProcessImageMapper;
using EcResources;
using Topology;
using Logger = EcResources.Logger;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    //******************************************************************************************************************************
    public class EcDeviceCfgSlaveToSlave
    {
        /// <summary>
        /// One end of a copy link: the slave's physical address, a bit offset counted from that
        /// slave's first input or output variable (see CalcAbsoluteBitOffset), and an optional PDO
        /// index.
        /// </summary>
        public class CopyLinkEntry
        {
            public uint PhysAddress { get; set; }
            public uint BitOffset { get; set; }
            /// <summary>
            /// Null when no PDO index is set; both ToCopyLink and ToRecord copy it unchanged.
            /// </summary>
            public uint? PdoIndex { get; set; }
        }

        /// <summary>
        /// A copy of BitSize bits from the Src entry to the Dst entry.
        /// </summary>
        public class CopyLink
        {
            public CopyLinkEntry Src { get; set; }
            public CopyLinkEntry Dst { get; set; }
            public uint BitSize { get; set; }
            /// <summary>
            /// Mapped to and from LinkRecord.IsInput by ToCopyLink and ToRecord.
            /// </summary>
            public bool IsReadOnly { get; set; }

            public override string ToString()
            {
                // Example: Src 0x1001 bit 8, Dst 0x1002 bit 16, 4 bits gives
                // "0x00001001:8->0x00001002:16:[4]". PdoIndex and IsReadOnly are not part of the
                // text, so TraceComparison treats two links that differ only in those as
                // IDENTICAL.
                return String.Format("0x{0:X8}:{1}->0x{2:X8}:{3}:[{4}]", Src.PhysAddress, Src.BitOffset, Dst.PhysAddress, Dst.BitOffset, BitSize);
            }
        }

        /// <summary>
        /// Supplies the slaves, the change log and the slave locator used by every method here.
        /// </summary>
        private readonly EcDevice _Device;

        /// <summary>
        /// Filled only by Read; ApplyLink and ClearLink record changes but leave this list as it
        /// is.
        /// </summary>
        public List<CopyLink> CopyLinks { get; set; }
        //==============================================================================================================================
        private EcDeviceCfgSlaveToSlave(EcDevice device)
        {
            _Device = device;
            CopyLinks = new List<CopyLink>();
        }

        //==============================================================================================================================
        public static EcDeviceCfgSlaveToSlave Create(EcDevice device)
        {
            // Returns null when AssertArgument returns true for the null-device check.
            if (Logger.InternalError.AssertArgument(device != null, "device must not be null"))
                return null;

            return new EcDeviceCfgSlaveToSlave(device);
        }

        //==============================================================================================================================
        public bool Read()
        {
            // Cleared first so that calling Read again replaces the links instead of appending
            // duplicates.
            CopyLinks.Clear();

            // Adds one CopyLink per topology link, in the order the topology returns them; a link
            // without a source or destination makes ToCopyLink return null, and that null is added
            // as it is.
            foreach (var otherPin in _Device.GetEniSlaveLocator().GetTopo().GetOtherPins())
            {
                CopyLinks.Add(ToCopyLink(otherPin));
            }

            // Returns true on every path.
            return true;
        }

        //==============================================================================================================================
        public void ApplyLinkWithAbsoluteOffsets(EcSlave srcSlave, EcSlave dstSlave, uint srcBitOffs, uint dstBitOffs, uint bitSize, bool readOnly, 
            bool skipUpdateDependencies = false)
        {
            // Base of the source side is the Offset of the lowest input variable; 0 when the slave
            // has no input variables. Example: inputs at 64 and 96 give base 64, so an absolute
            // offset of 72 becomes relative 8.
            uint srcBase = srcSlave.VariablesData.Variables.OrderBy(x => x.Offset).Where(x => x.IsInput).Select(x => x.Offset).FirstOrDefault();
            // The destination side uses output variables (IsInput false) for its base.
            uint dstBase = dstSlave.VariablesData.Variables.OrderBy(x => x.Offset).Where(x => !x.IsInput).Select(x => x.Offset).FirstOrDefault();
            // Absolute offsets are expected at or above the bases; the uint subtraction otherwise
            // wraps around.
            ApplyLinkWithRelativeOffsets(srcSlave, dstSlave, srcBitOffs - srcBase, dstBitOffs - dstBase, bitSize, readOnly, skipUpdateDependencies);
        }

        //==============================================================================================================================
        public void ApplyLinkWithRelativeOffsets(EcSlave srcSlave, EcSlave dstSlave, uint srcBitOffs, uint dstBitOffs, uint bitSize, bool readOnly, 
            bool skipUpdateDependencies = false)
        {
            // Records the link as a Code34 change with both slave ids, the relative offsets, the
            // size and the read-only flag.
            _Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code34, new object[] { srcSlave.UniqueSlaveId, dstSlave.UniqueSlaveId, srcBitOffs, dstBitOffs, bitSize, readOnly });
            // Passing true leaves UpdateDependencies uncalled, so a caller applying several links
            // can call it once at the end.
            if (!skipUpdateDependencies)
                _Device.UpdateDependencies(false);
        }

        //==============================================================================================================================
        public void ClearLink(CopyLink copyLink)
        {
            if (Logger.InternalError.AssertArgument(copyLink != null, "copyLink is null"))
                return;

            // The source slave is found by physical address; when none matches, the method returns
            // without logging anything.
            EcSlave srcSlave = _Device.Slaves.FirstOrDefault(x => x.Address == copyLink.Src.PhysAddress);
            if (srcSlave== null)
                return;

            // Only the source slave and the source bit offset go into the Code35 entry; the
            // destination is not recorded.
            _Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code35, new object[] { srcSlave.UniqueSlaveId, copyLink.Src.BitOffset });
            _Device.UpdateDependencies(false);
        }

        //==============================================================================================================================
        public uint CalcAbsoluteBitOffset(CopyLinkEntry copyLinkEntry, bool isInput)
        {
            // An unknown address returns 0, which is also a valid offset, so callers cannot tell
            // the two apart from the result.
            EcSlave slave = _Device.Slaves.FirstOrDefault(x => x.Address == copyLinkEntry.PhysAddress);
            if (slave == null)
                return 0;

            // isInput selects the lowest input or the lowest output variable as the base; with no
            // matching variable the base is 0. Example: outputs at 128 and 160, entry offset 4 and
            // isInput false give 132.
            uint baseBitOffset = slave.VariablesData.Variables.OrderBy(x => x.Offset).Where(x => x.IsInput == isInput).Select(x => x.Offset).FirstOrDefault();
            // Reverses the subtraction done in ApplyLinkWithAbsoluteOffsets.
            return baseBitOffset +  copyLinkEntry.BitOffset;
        }

        //==============================================================================================================================
        internal static CopyLink ToCopyLink(LinkRecord otherPin)
        {
            // Each check returns null when AssertArgument returns true for it.
            if (Logger.InternalError.AssertArgument(otherPin != null, "link is null"))
                return null;

            if (Logger.InternalError.AssertArgument(otherPin.Source != null, "source entry is null"))
                return null;

            if (Logger.InternalError.AssertArgument(otherPin.Destination != null, "destination entry is null"))
                return null;

            // Index becomes PhysAddress, SubIndex becomes BitOffset, BitLength becomes BitSize and
            // IsInput becomes IsReadOnly.
            return new CopyLink
                                {
                                    Src = new CopyLinkEntry {PhysAddress = otherPin.Source.Index, BitOffset= otherPin.Source.SubIndex, PdoIndex=otherPin.Source.PdoIndex},
                                    Dst = new CopyLinkEntry {PhysAddress = otherPin.Destination.Index, BitOffset= otherPin.Destination.SubIndex, PdoIndex=otherPin.Destination.PdoIndex},
                                    BitSize = otherPin.BitLength,
                                    IsReadOnly = otherPin.IsInput
                                };
        }

        //==============================================================================================================================
        internal static LinkRecord ToRecord(CopyLink copyLink)
        {
            if (Logger.InternalError.AssertArgument(copyLink != null, "link is null"))
                return null;

            if (Logger.InternalError.AssertArgument(copyLink.Src != null, "source entry is null"))
                return null;

            if (Logger.InternalError.AssertArgument(copyLink.Dst != null, "destination entry is null"))
                return null;

            // The reverse of ToCopyLink, field for field, so a round trip keeps every value.
            LinkRecord otherPin = new LinkRecord();

            EntryRecord phys2Link = new EntryRecord();
            phys2Link.Index = copyLink.Src.PhysAddress;
            phys2Link.SubIndex = copyLink.Src.BitOffset;
            phys2Link.PdoIndex = copyLink.Src.PdoIndex;
            otherPin.Source = phys2Link;

            EntryRecord data = new EntryRecord();
            data.Index = copyLink.Dst.PhysAddress;
            data.SubIndex = copyLink.Dst.BitOffset;
            data.PdoIndex = copyLink.Dst.PdoIndex;
            otherPin.Destination = data;

            otherPin.BitLength = copyLink.BitSize;
            otherPin.IsInput = copyLink.IsReadOnly;
            return otherPin;
        }

        //==============================================================================================================================
        private int Comparison(CopyLink x, CopyLink y)
        {
            // Orders by Src.BitOffset only, ascending. Equal offsets return 0, and Array.Sort is
            // not stable, so links that share an offset can come out in any order.
            if (x.Src.BitOffset > y.Src.BitOffset)
                return 1;

            if (x.Src.BitOffset < y.Src.BitOffset)
                return -1;

            return 0;
        }

        //==============================================================================================================================
        private List<string> CreateSortedStringListFromCopyLinks(List<CopyLink> copyLinks)
        {
            // lets sort copylinks by src address and if two links have the same src by the bit-offset.
            SortedDictionary<uint, List<CopyLink>> copyLinksSortedByPhyAddress = new SortedDictionary<uint, List<CopyLink>>();
            // Groups links by Src.PhysAddress; SortedDictionary keeps the addresses in ascending
            // order.
            foreach (var item in copyLinks)
            {
                if (copyLinksSortedByPhyAddress.ContainsKey(item.Src.PhysAddress))
                    copyLinksSortedByPhyAddress[item.Src.PhysAddress].Add(item);
                else
                    copyLinksSortedByPhyAddress.Add(item.Src.PhysAddress, new List<CopyLink>() { item });
            }

            // lets sort the copy links with the same phys address by copy link bit-offset and not by phys address.
            foreach (uint addr in copyLinksSortedByPhyAddress.Keys.ToArray())
            {
                // The keys are copied with ToArray on the loop line because assigning to the
                // dictionary while enumerating its live key collection would throw.
                CopyLink[] values = copyLinksSortedByPhyAddress[addr].ToArray();
                Array.Sort(values, Comparison);
                copyLinksSortedByPhyAddress[addr] = values.ToList();
            }

            // create a listof strings.
            List<string> listOfStrings = new List<string>();
            // The result is ordered by source address, then by source bit offset; an empty input
            // gives an empty list.
            foreach (uint key in copyLinksSortedByPhyAddress.Keys)
            {
                foreach (var item in copyLinksSortedByPhyAddress[key].ToArray())
                {
                    listOfStrings.Add(item.ToString());
                }
            }

            return listOfStrings;
        }

        //==============================================================================================================================
        internal void TraceComparison(ConfigHandle topoHandle)
        {
            // Output goes to the System.Diagnostics trace listeners.
            Trace.WriteLine("=== VerifyLinks() ===");

            // Compares CopyLinks from the last Read with the links currently held by topoHandle's
            // topology.
            var srcStringList = CreateSortedStringListFromCopyLinks(CopyLinks);
            var dstStringList = CreateSortedStringListFromCopyLinks(topoHandle.GetTopo().GetOtherPins().Select(ToCopyLink).ToList());


            // Runs to the longer list's length, and the shorter side is padded with empty strings.
            for (int idx = 0; idx < Math.Max(srcStringList.Count, dstStringList.Count); idx++)
            {
                string srcString = idx < srcStringList.Count ? srcStringList[idx] : "";
                string dstString = idx < dstStringList.Count ? dstStringList[idx] : "";

                // Rows are compared by position, so one extra link near the start shifts every
                // later row and marks it DIFFERENT.
                string verifyString = srcString.Equals(dstString) ? "IDENTICAL" : "DIFFERENT";

                Trace.WriteLine("SRC=" + srcString + "        DST=" + dstString + "        STATUS=" + verifyString);
            }
            Trace.WriteLine("=== END ===");
        }
    }

    //******************************************************************************************************************************
    public class EcDeviceCfgTraceData
    {
        /// <summary>
        /// One trace variable, taken from a monitor subscription.
        /// </summary>
        public class Variable
        {
            public string Name { get; set; }
            public uint BitOffset { get; set; }
            public uint BitSize { get; set; }
            public string DataType { get; set; }
            public bool IsInput { get; set; }
        }

        public EcDevice Device { get { return _Device; } }
        /// <summary>
        /// Replaced as a whole by Read; starts as an empty list, not null.
        /// </summary>
        public ReadOnlyCollection<Variable> Variables { get; set; }

        private readonly EcDevice _Device;
        //==============================================================================================================================
        private EcDeviceCfgTraceData(EcDevice device)
        {
            _Device = device;
            Variables = new List<Variable>().AsReadOnly();
        }

        //==============================================================================================================================
        public static EcDeviceCfgTraceData Create(EcDevice device)
        {
            if (Logger.InternalError.AssertArgument(device != null, "device is null"))
                return null;

            return new EcDeviceCfgTraceData(device);
        }

        //==============================================================================================================================
        public bool Read()
        {
            List<Variable> variables = new List<Variable>();

            // With no locator, Read returns true and leaves the previous Variables unchanged.
            if (_Device.GetEniSlaveLocator() == null)
                return true;

            foreach (var traceData in _Device.GetEniSlaveLocator().GetTrace().GetMonitorSubscriptions())
            {
                Variable variable = new Variable
                                        {
                                            Name = traceData.Name,
                                            BitOffset = traceData.BitOffset,
                                            BitSize = traceData.BitSize,
                                            DataType = traceData.DataType,
                                            IsInput = false
                                        };
                variables.Add(variable);
            }

            // Assigned only after the whole loop, so a failure part way through leaves the old
            // list.
            Variables = variables.AsReadOnly();
            return true;
        }


        //==============================================================================================================================
        internal static VariableRecord FindEntry(ConfigHandle topoHandle, Variable variable)
        {
            if (Logger.InternalError.AssertArgument(topoHandle != null, "topoHandle is null"))
                return null;

            if (Logger.InternalError.AssertArgument(variable != null, "variable is null"))
                return null;

            // Matches by BitOffset alone and returns the first match. The !variable.IsInput test
            // depends only on the argument, so a variable with IsInput true never finds an entry.
            return topoHandle.GetTrace().GetMonitorSubscriptions().FirstOrDefault(item => (item.BitOffset == variable.BitOffset && !variable.IsInput));
        }

        //==============================================================================================================================
        internal static VariableRecord ToEntry(Variable variable)
        {
            if (Logger.InternalError.AssertArgument(variable != null, "variable must not be null"))
                return null;

            // Name, BitOffset, BitSize and DataType are copied; IsInput is not.
            VariableRecord traceData = new VariableRecord();
            traceData.Name = variable.Name;
            traceData.BitOffset = variable.BitOffset;
            traceData.BitSize = variable.BitSize;
            traceData.DataType = variable.DataType;
            return traceData;
        }

        //==============================================================================================================================
        public bool AddVariable(Variable variable)
        {
            // Add, Edit and Remove only log a change of kind Code23, Code24 or Code26 and always
            // return true; Variables stays as it is until the next Read.
            _Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code23, new object[] { variable });
            _Device.UpdateDependencies(false);
            return true;
        }

        //==============================================================================================================================
        public bool EditVariable(Variable variable)
        {
            _Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code24, new object[] { variable });
            _Device.UpdateDependencies(false);
            return true;
        }

        //==============================================================================================================================
        public bool MoveVariable(Variable variable, int step, bool tryOnly = false)
        {
            // A null locator or no matching entry makes MoveVariable return false before anything
            // is logged.
            VariableRecord traceData = FindEntry(_Device.GetEniSlaveLocator(), variable);
            if (traceData == null)
                return false;

            // Looks up the entry returned by FindEntry in the same subscription list; -1 returns
            // false.
            int currentIndex = _Device.GetEniSlaveLocator().GetTrace().GetMonitorSubscriptions().IndexOf(traceData);
            if (currentIndex == -1)
                return false;

            // With tryOnly, the move is only tested through TryMoveMonitorSubscription, and no
            // change is logged.
            if (tryOnly)
                return _Device.GetEniSlaveLocator().GetTrace().TryMoveMonitorSubscription(currentIndex, step, true);

            // The step is stored with the variable in the Code25 entry.
            _Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code25, new object[] { variable, step });
            _Device.UpdateDependencies(false);
            return true;
        }



        //==============================================================================================================================
        public bool RemoveVariable(Variable variable)
        {
            // Code26 is the removal entry, logged with the variable it names.
            _Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code26, new object[] { variable });
            _Device.UpdateDependencies(false);
            return true;
        }
    }

    //******************************************************************************************************************************
    public class EcDeviceCfgVariables
    {
        /// <summary>
        /// Used only by Read, which reads the device's slaves.
        /// </summary>
        private readonly EcDevice _Device;

        /// <summary>
        /// Read sets this; it starts as an empty list.
        /// </summary>
        public ReadOnlyCollection<EcSlaveCfgVariables.Variable> Variables { get; set; }
        //==============================================================================================================================
        private EcDeviceCfgVariables(EcDevice device)
        {
            _Device = device;
            Variables = new List<EcSlaveCfgVariables.Variable>().AsReadOnly();
        }

        /// <summary>
        /// Builds a temporary instance, reads it and returns its list, which later device changes
        /// do not refresh.
        /// </summary>
        public static ReadOnlyCollection<EcSlaveCfgVariables.Variable> CreateVariables(EcDevice device)
        {
            if (Logger.InternalError.AssertArgument(device != null, "device is null"))
                return null;

            var deviceCfgVariables = new EcDeviceCfgVariables(device);
            deviceCfgVariables.Read();
            return deviceCfgVariables.Variables;

        }

        //==============================================================================================================================
        public static EcDeviceCfgVariables Create(EcDevice device)
        {
            if (Logger.InternalError.AssertArgument(device != null, "device argument is null"))
                return null;

            return new EcDeviceCfgVariables(device);
        }

        //==============================================================================================================================
        public bool Read()
        {
            List<EcSlaveCfgVariables.Variable> variables = new List<EcSlaveCfgVariables.Variable>();

            // Concatenates each slave's variables in slave order; nothing is filtered out and
            // duplicates are kept.
            foreach (var slave in _Device.Slaves)
            {
                variables.AddRange(slave.VariablesData.Variables);
            }

            Variables = variables.AsReadOnly();
            // Returns true on every path.
            return true;
        }
    }
}
