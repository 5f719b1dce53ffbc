using System;
using System.Collections.Generic;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// Exposes the slave-to-slave copy links of one device. CopyLinks is a snapshot that Read
    /// rebuilds from the slaves' mappings. The operations change those mappings, not this list, so
    /// call Read again to see their effect.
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
        /// Rebuilds CopyLinks from every slave's ExtraCopyInfo.CopyLinks. It always returns true.
        /// </summary>
        public bool Read()
        {
            this.CopyLinks.Clear();

            // Get copy link variables
            foreach (var eniSlaveX in this.Device.Slaves)
            {
                foreach (
                    var eniSlaveVariableX in eniSlaveX.Mapping.ExtraCopyInfo.CopyLinks)
                {
                    // Find matches with variables at either side
                    var variableInX =
                        eniSlaveX.Mapping.Sm.Outputs.Where(
                            d => d.Slave.Mapping.PhysAddr.PhysAddr == eniSlaveX.Mapping.PhysAddr.PhysAddr).Select(
                                d => d.Offset).FirstOrDefault();

                    uint? pdoIndexInX = null;
                    foreach (var vX in eniSlaveX.VariablesData.Variables)
                    {
                        if (vX.IsInput)
                        {
                            if ((vX.Offset == (eniSlaveVariableX.BitOffsA + variableInX))
                                && (vX.Pdo.BitLen == eniSlaveVariableX.BitSize))
                            {
                                // A single-entry PDO whose entry spans the whole link is treated
                                // as the variable itself, so PdoIndex stays null. Only the first
                                // variable that matches offset and size is considered.
                                if ((vX.Pdo.PdoEntries.Count == 1) && (vX.Pdo.PdoEntries[0].BitLen == eniSlaveVariableX.BitSize))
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
                        = this.Device.Slaves.FirstOrDefault(d => d.Address == eniSlaveVariableX.PhysAddr);
                    if (eniSlaveY != null)
                    {

                        var variableInY =
                            eniSlaveY.Mapping.Sm.Outputs.Where(
                                d => d.Slave.Mapping.PhysAddr.PhysAddr == eniSlaveY.Mapping.PhysAddr.PhysAddr).Select(
                                    d => d.Offset).FirstOrDefault();

                        uint? pdoIndexInY = null;
                        foreach (var vY in eniSlaveY.VariablesData.Variables)
                        {
                            // Destination side matches output variables only, at BitOffsB from
                            // this slave's output SM offset.
                            if (!vY.IsInput)
                            {
                                if (
                                    (vY.Offset == (eniSlaveVariableX.BitOffsB + variableInY)) &&
                                    (vY.Pdo.BitLen == eniSlaveVariableX.BitSize))
                                {
                                    if ((vY.Pdo.PdoEntries.Count == 1) && (vY.Pdo.PdoEntries[0].BitLen == eniSlaveVariableX.BitSize))
                                    {
                                        break;
                                    }
                                    pdoIndexInY = vY.Pdo.Index;
                                    break;
                                }
                            }
                        }


                        // Produce link!
                        this.CopyLinks.Add(
                            new CopyLink()
                                {
                                    Src =
                                        new CopyLinkEntry()
                                            {
                                                PhysAddress =
                                                    eniSlaveVariableX.Slave.Mapping.PhysAddr.PhysAddr,
                                                BitOffset =
                                                    eniSlaveVariableX.BitOffsA,
                                                PdoIndex = pdoIndexInX,
                                            },
                                    Dst =
                                        new CopyLinkEntry()
                                            {
                                                PhysAddress =
                                                    eniSlaveVariableX.PhysAddr,
                                                BitOffset =
                                                    eniSlaveVariableX.BitOffsB,
                                                PdoIndex = pdoIndexInY,
                                            },
                                    Link = eniSlaveVariableX,
                                    BitSize = eniSlaveVariableX.BitSize,
                                    IsReadOnly = eniSlaveVariableX.IsReadOnly,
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
            // The link is stored on the source slave's mapping and names the destination only by
            // its address.
            srcSlave.Mapping.ExtraCopyInfo.CopyLinks.Add(
                new EcEniSlaveVariable(srcSlave.Mapping)
                    {
                        PhysAddr = dstSlave.Address,
                        BitOffsA = srcBitOffs,
                        BitOffsB = dstBitOffs,
                        BitSize = bitSize,
                        IsReadOnly = readOnly
                    });
            // Skipping lets callers add several links and call UpdateDependencies once at the end.
            if (!skipUpdateDependencies)
            {
                this.Device.UpdateDependencies();
            }
        }

        public void ClearLink(CopyLink copyLink)
        {
            // A source address that no slave has makes this a no-op, with no dependency update.
            var slaveSrc = this.Device.Slaves.FirstOrDefault(d => d.Address == copyLink.Src.PhysAddress);
            if (slaveSrc == null) return;

            // Relies on the Link captured by Read. A CopyLink built elsewhere without Link removes
            // nothing.
            slaveSrc.Mapping.ExtraCopyInfo.CopyLinks.Remove(copyLink.Link);
            this.Device.UpdateDependencies();
        }

        /// <summary>
        /// Calls UpdateDependencies even when no slave had links.
        /// </summary>
        public void ClearLinks()
        {
            foreach (var eniSlaveX in this.Device.Slaves)
            {
                eniSlaveX.Mapping.ExtraCopyInfo.CopyLinks.Clear();
            }

            this.Device.UpdateDependencies();
        }

        #endregion // Operations


        #region Copy Links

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
        }

        public class CopyLink
        {
            private EcEniSlaveVariable _Link;

            internal EcEniSlaveVariable Link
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
