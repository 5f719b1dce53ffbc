using System;
using System.Collections.Generic;
using System.Linq;
using App.Outline;

namespace EcEniEngine
{
    /// <summary>
    /// Exposes the slave-to-slave copy links of one device. CopyLinks is a snapshot that Read
    /// rebuilds from the copy links of the device's network document. The operations change those
    /// links, not this list, so call Read again to see their effect.
    /// </summary>
    public class EcEniDeviceSlaveToSlave
    {
        #region Properties

        #region Device

        private EcEniDevice _Device;

        public EcEniDevice Device
        {
            get { return this._Device; }
            protected set { this._Device = value; }
        }

        #endregion // Device
        #region CopyLinks

        private List<CopyLink> _CopyLinks;

        public List<CopyLink> CopyLinks
        {
            get { return this._CopyLinks; }
            protected set { this._CopyLinks = value; }
        }


        #endregion // CopyLinks

        /// <summary>
        /// PDO details of the links applied by PDO (ApplyLinkWithPdoInfo2); the document's links
        /// keep only addresses and bit offsets.
        /// </summary>
        private readonly Dictionary<ProcessImageMapper.LinkRecord, PdoInfo[]> _PdoInfos = new Dictionary<ProcessImageMapper.LinkRecord, PdoInfo[]>();

        #endregion // Properties


        #region Initialization
        private EcEniDeviceSlaveToSlave(EcEniDevice d)
        {
            this.Device = d;
            this.CopyLinks = new List<CopyLink>();
        }

        /// <summary>
        /// Returns null rather than throwing when AssertArgument reports the device check, so
        /// callers must test the result.
        /// </summary>
        public static EcEniDeviceSlaveToSlave Create(EcEniDevice device)
        {
            if (
                EcResources.Logger.InternalError.AssertArgument(device != null, EcResources.StringTable.ENG_EEEDSTSEE_01))
            {
                return null;
            }

            var iiidi = new EcEniDeviceSlaveToSlave(device);

            return iiidi;
        }

        /// <summary>
        /// Rebuilds CopyLinks from the document's copy links, slave by slave. It always returns true.
        /// </summary>
        public bool Read()
        {
            this.CopyLinks.Clear();

            // Get copy link variables
            foreach (var eniSlaveX in this.Device.Slaves)
            {
                foreach (
                    var eniSlaveVariableX in this.Device.Document.GetTopo().GetOtherPins().Where(d => d.Source.Index == eniSlaveX.Address))
                {
                    // Find matches with variables at either side (offsets are relative to the
                    // slave's first input, as ApplyLinkWithAbsoluteOffsets stores them)
                    var variableInX =
                        eniSlaveX.VariablesData.Variables.OrderBy(d => d.Offset).Where(
                            d => d.IsInput).Select(
                                d => d.Offset).FirstOrDefault();

                    uint? pdoIndexInX = null;
                    foreach (var vX in eniSlaveX.VariablesData.Variables)
                    {
                        if (vX.IsInput)
                        {
                            if ((vX.Offset == (eniSlaveVariableX.Source.SubIndex + variableInX))
                                && (vX.Pdo.BitLen == eniSlaveVariableX.BitLength))
                            {
                                // A single-entry PDO whose entry spans the whole link is treated
                                // as the variable itself, so PdoIndex stays null. Only the first
                                // variable that matches offset and size is considered.
                                if ((vX.Pdo.PdoEntries.Count == 1) && (vX.Pdo.PdoEntries[0].BitLen == eniSlaveVariableX.BitLength))
                                {
                                    break;
                                }
                                pdoIndexInX = vX.Pdo.Index;
                                break;
                            }
                        }
                    }


                    // Links whose destination address matches no slave of this device are left out
                    // of CopyLinks but stay in the mapping.
                    var eniSlaveY
                        = this.Device.Slaves.FirstOrDefault(d => d.Address == eniSlaveVariableX.Destination.Index);
                    if (eniSlaveY != null)
                    {

                        var variableInY =
                            eniSlaveY.VariablesData.Variables.OrderBy(d => d.Offset).Where(
                                d => !d.IsInput).Select(
                                    d => d.Offset).FirstOrDefault();

                        uint? pdoIndexInY = null;
                        foreach (var vY in eniSlaveY.VariablesData.Variables)
                        {
                            // Destination side matches output variables only, at BitOffsB from
                            // this slave's output SM offset.
                            if (!vY.IsInput)
                            {
                                if (
                                    (vY.Offset == (eniSlaveVariableX.Destination.SubIndex + variableInY)) &&
                                    (vY.Pdo.BitLen == eniSlaveVariableX.BitLength))
                                {
                                    if ((vY.Pdo.PdoEntries.Count == 1) && (vY.Pdo.PdoEntries[0].BitLen == eniSlaveVariableX.BitLength))
                                    {
                                        break;
                                    }
                                    pdoIndexInY = vY.Pdo.Index;
                                    break;
                                }
                            }
                        }


                        // PDO details exist only for links applied by PDO.
                        PdoInfo[] pdoInfos;
                        this._PdoInfos.TryGetValue(eniSlaveVariableX, out pdoInfos);

                        // Produce link!
                        this.CopyLinks.Add(
                            new CopyLink()
                                {
                                    Src =
                                        new CopyLinkEntry()
                                            {
                                                PhysAddress =
                                                    eniSlaveVariableX.Source.Index,
                                                BitOffset =
                                                    eniSlaveVariableX.Source.SubIndex,
                                                PdoIndex = pdoIndexInX ?? eniSlaveVariableX.Source.PdoIndex,
                                                PdoInfo = pdoInfos != null ? pdoInfos[0] : null,
                                            },
                                    Dst =
                                        new CopyLinkEntry()
                                            {
                                                PhysAddress =
                                                    eniSlaveVariableX.Destination.Index,
                                                BitOffset =
                                                    eniSlaveVariableX.Destination.SubIndex,
                                                PdoIndex = pdoIndexInY ?? eniSlaveVariableX.Destination.PdoIndex,
                                                PdoInfo = pdoInfos != null ? pdoInfos[1] : null,
                                            },
                                    Link = eniSlaveVariableX,
                                    BitSize = eniSlaveVariableX.BitLength,
                                    IsReadOnly = eniSlaveVariableX.IsInput,
                                });
                    }
                }
            }

            return true;
        }

        #endregion // Initialization


        #region Operations

        /**
         * Register link between slaves given absolute input/output offsets
         * Absolute offset = SM offset + PDO offset
         */
        public void ApplyLinkWithAbsoluteOffsets(EcEniSlave srcSlave, EcEniSlave dstSlave, uint srcBitOffs, uint dstBitOffs, uint bitSize,
                                                  bool readOnly = false, bool skipUpdateDependencies = false)
        {
            // Lowest input offset in the source slave, or 0 when it has no inputs. With the first
            // input at 96, a srcBitOffs of 104 becomes 8. srcBitOffs below it makes the uint
            // difference wrap, and the same applies to dstBitOffs.
            var firstInputVarInSrc =
                srcSlave.VariablesData.Variables.OrderBy(d => d.Offset).Where(d => d.IsInput).Select(d => d.Offset).FirstOrDefault();

            var firstOutputVarInDst =
                dstSlave.VariablesData.Variables.OrderBy(d => d.Offset).Where(d => !d.IsInput).Select(d => d.Offset).FirstOrDefault();

            this.ApplyLinkWithRelativeOffsets(srcSlave, dstSlave, srcBitOffs-firstInputVarInSrc, dstBitOffs-firstOutputVarInDst, bitSize, readOnly,
                                              skipUpdateDependencies);

        }

        /**
         * Register link between slaves given input relative input/output offsets
         * Relative to SM offset (output address)
         */
        public void ApplyLinkWithRelativeOffsets(EcEniSlave srcSlave, EcEniSlave dstSlave, uint srcBitOffs, uint dstBitOffs, uint bitSize,
                                                  bool readOnly = false, bool skipUpdateDependencies = false)
        {
            // The link is stored in the device's network document and names both slaves only by
            // their addresses.
            this.Device.Document.GetTopo().Add(srcSlave, dstSlave, srcBitOffs, dstBitOffs, bitSize, readOnly, skipUpdateDependencies);
            // Skipping lets callers add several links and call UpdateDependencies once at the end.
            if (!skipUpdateDependencies)
            {
                this.Device.UpdateDependencies();
            }
        }

        /// <summary>
        /// Register a link between slaves given by PDO details; a null PDO info (e.g. a link
        /// sourced at the master) starts at the first input/output of the slave. The PDO details
        /// are kept with the link.
        /// </summary>
        public void ApplyLinkWithPdoInfo2(EcEniSlave srcSlave, EcEniSlave dstSlave, PdoInfo srcPdoInfo, PdoInfo dstPdoInfo, uint bitSize,
                                          bool inCycle, bool readOnly, bool skipUpdateDependencies = false)
        {
            this.ApplyLinkWithRelativeOffsets(srcSlave, dstSlave, CalcRelativeBitOffset(srcSlave, srcPdoInfo, true),
                                              CalcRelativeBitOffset(dstSlave, dstPdoInfo, false), bitSize, readOnly, true);

            ProcessImageMapper.LinkRecord link = this.Device.Document.GetTopo().GetOtherPins().Last();
            link.Source.PdoIndex = srcPdoInfo != null ? (uint?)srcPdoInfo.PdoIndex : null;
            link.Destination.PdoIndex = dstPdoInfo != null ? (uint?)dstPdoInfo.PdoIndex : null;
            this._PdoInfos[link] = new[] { srcPdoInfo, dstPdoInfo };

            if (!skipUpdateDependencies)
            {
                this.Device.UpdateDependencies();
            }
        }

        /// <summary>
        /// Bit offset of the variable that the PDO info names, relative to the slave's first
        /// input (isInput) or output variable, as ApplyLinkWithRelativeOffsets takes it. An entry
        /// index selects the entry (plus the alias offset); a PDO index alone selects the PDO's
        /// first entry. 0 when nothing matches.
        /// </summary>
        private static uint CalcRelativeBitOffset(EcEniSlave slave, PdoInfo pdoInfo, bool isInput)
        {
            if (slave == null || pdoInfo == null)
                return 0;

            uint pdoEntryIndex;
            uint pdoEntrySubIndex;
            if (pdoInfo.PdoEntryIndex != null)
            {
                pdoEntryIndex = pdoInfo.PdoEntryIndex.Value;
                pdoEntrySubIndex = pdoInfo.PdoEntrySubIndex ?? 0;
            }
            else
            {
                var pdo = (isInput ? slave.PdosData.InputPdos : slave.PdosData.OutputPdos).FirstOrDefault(p => p.Index == pdoInfo.PdoIndex);
                if (pdo == null || pdo.PdoEntries.Count == 0)
                    return 0;
                pdoEntryIndex = pdo.PdoEntries[0].Index;
                pdoEntrySubIndex = pdo.PdoEntries[0].Subindex ?? 0;
            }

            var variable = slave.VariablesData.Variables.FirstOrDefault(
                v => v.IsInput == isInput && v.PdoIndex == pdoInfo.PdoIndex && v.PdoEntryIndex == pdoEntryIndex && v.PdoEntrySubIndex == pdoEntrySubIndex);
            if (variable == null)
                return 0;

            var firstVar = slave.VariablesData.Variables.OrderBy(d => d.Offset).Where(d => d.IsInput == isInput).Select(d => d.Offset).FirstOrDefault();
            return variable.Offset - firstVar + (pdoInfo.PdoEntryIndex != null ? (pdoInfo.AliasOffset ?? 0) : 0);
        }

        public void ClearLink(CopyLink copyLink)
        {
            // A source address that no slave has makes this a no-op, with no dependency update.
            var slaveSrc = this.Device.Slaves.FirstOrDefault(d => d.Address == copyLink.Src.PhysAddress);
            if (slaveSrc == null) return;

            // Relies on the Link captured by Read. A CopyLink built elsewhere without Link removes
            // nothing.
            this.Device.Document.GetTopo().GetOtherPins().Remove(copyLink.Link);
            if (copyLink.Link != null) this._PdoInfos.Remove(copyLink.Link);
            this.Device.UpdateDependencies();
        }

        /// <summary>
        /// Calls UpdateDependencies even when no slave had links.
        /// </summary>
        public void ClearLinks()
        {
            // Links sourced at the master are cleared too.
            this.Device.Document.GetTopo().Clear();
            this._PdoInfos.Clear();

            this.Device.UpdateDependencies();
        }

        #endregion // Operations


        #region Copy Links

        /// <summary>
        /// Results of the checks of in-cycle (event driven) slave-to-slave copies.
        /// </summary>
        public enum EInCycleCode
        {
            EEventUnsupported,
            EPayloadWordsUnsupported,
            EInvalidEventSlaveSource,
            EInvalidEventSlaveDest
        }

        /// <summary>
        /// Turns in-cycle check results into texts (registered in the translator manager).
        /// </summary>
        public interface ITranslator : EcResources.EcTranslatorManager.ITranslator
        {
            string Get(EInCycleCode code, string defValue);
        }

        /// <summary>
        /// PDO details of one end of a copy link.
        /// </summary>
        public class PdoInfo
        {
            public uint PdoIndex { get; set; }

            public uint? PdoEntryIndex { get; set; }

            public uint? PdoEntrySubIndex { get; set; }

            public uint? AliasOffset { get; set; }
        }

        public class CopyLinkEntry
        {
            private uint _PhysAddress;

            public uint PhysAddress
            {
                get { return this._PhysAddress; }
                set { this._PhysAddress = value; }
            }

            private uint _BitOffset;

            public uint BitOffset
            {
                get { return this._BitOffset; }
                set { this._BitOffset = value; }
            }

            private uint? _PdoIndex;

            /// <summary>
            /// Null when the matched variable is a whole single-entry PDO or when no variable
            /// matched.
            /// </summary>
            public uint? PdoIndex
            {
                get { return _PdoIndex; }
                set { _PdoIndex = value; }
            }

            /// <summary>
            /// PDO details of the end; null when the link was not applied by PDO.
            /// </summary>
            public PdoInfo PdoInfo { get; set; }
        }

        public class CopyLink
        {
            private ProcessImageMapper.LinkRecord _Link;

            internal ProcessImageMapper.LinkRecord Link
            {
                get { return this._Link; }
                set { this._Link = value; }
            }

            private CopyLinkEntry _Src;

            public CopyLinkEntry Src
            {
                get { return this._Src; }
                set { this._Src = value; }
            }

            private CopyLinkEntry _Dst;

            public CopyLinkEntry Dst
            {
                get { return this._Dst; }
                set { this._Dst = value; }
            }

            private uint _BitSize;

            public uint BitSize
            {
                get { return this._BitSize; }
                set { this._BitSize = value; }
            }

            private bool _IsReadOnly;

            public bool IsReadOnly
            {
                get { return this._IsReadOnly; }
                set { this._IsReadOnly = value; }
            }

            /// <summary>
            /// Argument order in the string-table format: source address, source offset,
            /// destination address, destination offset, size.
            /// </summary>
            public override string ToString()
            {
                return
                    string.Format(EcResources.StringTable.ENG_EEEDSTSTS_01, Src.PhysAddress, Src.BitOffset, Dst.PhysAddress,
                                  Dst.BitOffset, BitSize);
            }
        }

        #endregion Copy links
    }
}
