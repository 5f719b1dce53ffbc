/*
 * Keeps a device's list of slave-to-slave copy links. Each link names a source and a destination
 * slave by unique id, gives a bit offset or PDO location for each side, and has a bit size. The
 * ApplyLink overloads and ApplyLinkWithPdoInfo build or take a CopyLink, append it, post an apply
 * notification on the device's notifier and, unless told to skip, ask the device to update its
 * dependencies. ClearLink and ClearLinks reverse this with a clear notification.
 * CalcAbsoluteBitOffset turns one link end back into an absolute bit offset by looking up the
 * slave's variables.
 */
namespace SeldaLor
{
    using System.Collections.Generic;
    using System.Linq;

    public class EcDeviceCfgSlaveToSlave
    {
        #region PdoInfo
        /// <summary>
        /// Copied field by field into a CopyLinkEntry. PdoIndex is not nullable here, so any end
        /// given a PdoInfo gets a PdoIndex and CalcAbsoluteBitOffset never falls back to its
        /// bit-offset search for that end.
        /// </summary>
        public class PdoInfo
        {
            public uint PdoIndex { get; set; }

            public uint? PdoEntryIndex { get; set; }

            public uint? PdoEntrySubIndex { get; set; }

            /// <summary>
            /// Extra bits added to the variable's offset, but only when both PdoIndex and
            /// PdoEntryIndex are set on the link end.
            /// </summary>
            public uint? AliasOffset { get; set; }
        }
        #endregion // PdoInfo

        #region EcCopyLinkEntry
        public class CopyLinkEntry
        {
            /// <summary>
            /// Unique id of the slave this end belongs to, or 0 when the slave passed in was null.
            /// </summary>
            public uint UniqueId { get; set; }

            /// <summary>
            ///     Ethercat bit-offset like found in xtg files.
            /// </summary>
            public uint BitOffset { get; set; }

            /// <summary>
            ///     Pdo-index used to determine this link & offset.
            /// </summary>
            /// <example>The 0x1A00 of 0x1A00:03.</example>
            public uint? PdoIndex { get; set; }

            /// <summary>
            ///     Pdo-entry index used to determine this link & offset.
            /// </summary>
            /// <example>The 0x6000 of 0x1A00:03.</example>
            public uint? PdoEntryIndex { get; set; }

            /// <summary>
            ///     Pdo-subindex used to determine this link & offset.
            /// </summary>
            /// <example>The 0x3 of 0x1A00:03.</example>
            public uint? PdoEntrySubIndex { get; set; }

            public uint? AliasOffset { get; set; }
        }
        #endregion // EcCopyLinkEntry

        #region EcSlaveToSlaveCopyLink
        public class CopyLink
        {
            /// <summary>
            ///     Source of ethercat signal which will copied.
            /// </summary>
            public CopyLinkEntry Src { get; set; }

            /// <summary>
            ///     Destination where the ethercat signal will copied to.
            /// </summary>
            public CopyLinkEntry Dst { get; set; }

            /// <summary>
            ///     Bit-size of the signal which will be copied.
            /// </summary>
            public uint BitSize { get; set; }

            /// <summary>
            /// Only the ApplyLink and ApplyLink2 path sets this; ApplyLinkWithPdoInfo leaves it
            /// false.
            /// </summary>
            public bool IsReadOnly { get; set; }

            /// <summary>
            /// The first ApplyLink overload always stores false here; ApplyLink2 and
            /// ApplyLinkWithPdoInfo take it from the caller.
            /// </summary>
            public bool InCycle { get; set; }

            #region Overrides
            public override string ToString()
            {
                return string.Format("({0}:{1})->({2}:{3} size: {4}", Src.UniqueId, Src.BitOffset,
                    Dst.UniqueId, Dst.BitOffset, BitSize);
            }
            #endregion // Overrides
        }
        #endregion // EcSlaveToSlaveCopyLink

        /// <summary>
        /// Backing list used by every add and remove method here. The public setter can replace it,
        /// and the methods then work on whatever list is current.
        /// </summary>
        private List<EcDeviceCfgSlaveToSlave.CopyLink> copyLinks;

        public List<EcDeviceCfgSlaveToSlave.CopyLink> CopyLinks
        {
            get { return this.copyLinks; }
            set { this.copyLinks = value; }
        }

        /// <summary>
        /// Owning device, used for its notifier, its slave list and its dependency updates.
        /// </summary>
        private readonly EcDevice dev;

        /// <summary>
        /// Private, so instances come from Create; the list starts empty rather than null.
        /// </summary>
        private EcDeviceCfgSlaveToSlave(EcDevice device)
        {
            this.dev = device;

            this.CopyLinks = new List<EcDeviceCfgSlaveToSlave.CopyLink>();
        }

        /// <summary>
        /// Returns null instead of an instance when the argument helper flags a null device.
        /// </summary>
        public static EcDeviceCfgSlaveToSlave Create(EcDevice device)
        {
            if (EcResources.Logger.InternalError.AssertArgument(
                device != null, 
                "Device is 'null'"))
            {
                return null;
            }

            return new EcDeviceCfgSlaveToSlave(device);
        }

        /// <summary>
        /// Passes inCycle as false and otherwise forwards everything to ApplyLink2.
        /// </summary>
        public void ApplyLink(
            EcSlave srcSlave,
            EcSlave dstSlave,
            uint srcBitOffs,
            uint dstBitOffs,
            PdoInfo srcPdoInfo,
            PdoInfo dstPdoInfo,
            uint bitSize,
            bool readOnly,
            bool skipUpdateDependencies = false)
        {
            this.ApplyLink2(
                srcSlave,
                dstSlave,
                srcBitOffs,
                dstBitOffs,
                srcPdoInfo,
                dstPdoInfo,
                false,
                bitSize,
                readOnly,
                skipUpdateDependencies);
        }

        /// <summary>
        /// Builds a link from slaves and explicit bit offsets, then hands it to the CopyLink
        /// overload of ApplyLink, so adding, notifying and the dependency update all happen there.
        /// A null slave yields UniqueId 0 on that end. A null PdoInfo leaves that end's PDO fields
        /// null, so only its BitOffset locates it later.
        /// </summary>
        public void ApplyLink2(
            EcSlave srcSlave,
            EcSlave dstSlave,
            uint srcBitOffs,
            uint dstBitOffs,
            PdoInfo srcPdoInfo,
            PdoInfo dstPdoInfo,
            bool inCycle,
            uint bitSize,
            bool readOnly,
            bool skipUpdateDependencies = false)
        {
            var copyLink = new EcDeviceCfgSlaveToSlave.CopyLink
            {
                Src = new EcDeviceCfgSlaveToSlave.CopyLinkEntry
                {
                    UniqueId = (srcSlave != null ? srcSlave.UniqueId : 0),
                    BitOffset = srcBitOffs,
                },
                Dst = new EcDeviceCfgSlaveToSlave.CopyLinkEntry
                {
                    UniqueId = (dstSlave != null ? dstSlave.UniqueId : 0),
                    BitOffset = dstBitOffs
                },
                BitSize = bitSize,
                IsReadOnly = readOnly,
                InCycle = inCycle
            };

            if (srcPdoInfo != null)
            {
                copyLink.Src.PdoIndex = srcPdoInfo.PdoIndex;
                copyLink.Src.PdoEntryIndex = srcPdoInfo.PdoEntryIndex;
                copyLink.Src.PdoEntrySubIndex = srcPdoInfo.PdoEntrySubIndex;
                copyLink.Src.AliasOffset = srcPdoInfo.AliasOffset;
            }
            if (dstPdoInfo != null)
            {
                copyLink.Dst.PdoIndex = dstPdoInfo.PdoIndex;
                copyLink.Dst.PdoEntryIndex = dstPdoInfo.PdoEntryIndex;
                copyLink.Dst.PdoEntrySubIndex = dstPdoInfo.PdoEntrySubIndex;
                copyLink.Dst.AliasOffset = dstPdoInfo.AliasOffset;
            }

            ApplyLink(copyLink, skipUpdateDependencies);
        }

        /// <summary>
        /// Appends without checking for duplicates or null, then posts EOnApplySlaveLink with the
        /// link. skipUpdateDependencies only suppresses the UpdateDependencies call; the link is
        /// still added and the notification still posted.
        /// </summary>
        public void ApplyLink(
            EcDeviceCfgSlaveToSlave.CopyLink copyLink,
            bool skipUpdateDependencies = false)
        {
            this.CopyLinks.Add(copyLink);

            this.dev.Notifier.Add(NotificationCode.EOnApplySlaveLink, copyLink);

            if (!skipUpdateDependencies)
            {
                this.dev.UpdateDependencies(false);
            }
        }

        /// <summary>
        /// Builds a link located only by PDO info, so BitOffset stays 0 on both ends and IsReadOnly
        /// stays false. It repeats the add, notify and update steps of ApplyLink directly instead
        /// of calling it.
        /// </summary>
        public void ApplyLinkWithPdoInfo(
            EcSlave srcSlave,
            EcSlave dstSlave,
            PdoInfo srcPdoInfo,
            PdoInfo dstPdoInfo,
            uint bitSize,
            bool inCycle = false,
            bool skipUpdateDependencies = false)
        {
            var copyLink = new EcDeviceCfgSlaveToSlave.CopyLink
            {
                BitSize = bitSize,
                Src = new EcDeviceCfgSlaveToSlave.CopyLinkEntry
                {
                    UniqueId = (srcSlave != null ? srcSlave.UniqueId : 0),
                },
                Dst = new EcDeviceCfgSlaveToSlave.CopyLinkEntry
                {
                    UniqueId = (dstSlave != null ? dstSlave.UniqueId : 0),
                },
                InCycle = inCycle
            };

            if (srcPdoInfo != null)
            {
                copyLink.Src.PdoIndex = srcPdoInfo.PdoIndex;
                copyLink.Src.PdoEntryIndex = srcPdoInfo.PdoEntryIndex;
                copyLink.Src.PdoEntrySubIndex = srcPdoInfo.PdoEntrySubIndex;
                copyLink.Src.AliasOffset = srcPdoInfo.AliasOffset;
            }
            if (dstPdoInfo != null)
            {
                copyLink.Dst.PdoIndex = dstPdoInfo.PdoIndex;
                copyLink.Dst.PdoEntryIndex = dstPdoInfo.PdoEntryIndex;
                copyLink.Dst.PdoEntrySubIndex = dstPdoInfo.PdoEntrySubIndex;
                copyLink.Dst.AliasOffset = dstPdoInfo.AliasOffset;
            }

            this.CopyLinks.Add(copyLink);
            this.dev.Notifier.Add(NotificationCode.EOnApplySlaveLink, copyLink);

            if (!skipUpdateDependencies)
            {
                this.dev.UpdateDependencies(false);
            }
        }

        /// <summary>
        /// Removes by reference. If the link is not in the list, nothing is removed, but the clear
        /// notification and the dependency update still happen.
        /// </summary>
        public void ClearLink(
            EcDeviceCfgSlaveToSlave.CopyLink copyLink)
        {
            if (EcResources.Logger.InternalError.AssertArgument(
                copyLink != null, 
                "CopyLink is 'null'")) return;

            this.CopyLinks.Remove(copyLink);
            this.dev.Notifier.Add(NotificationCode.EOnClearSlaveLink, copyLink);
            this.dev.UpdateDependencies(false);
        }

        public void ClearLinks()
        {
            // Iterates over a snapshot, because removing items from a List while enumerating it
            // directly would throw.
            foreach (var link in this.CopyLinks.ToArray())
            {
                this.CopyLinks.Remove(link);
                this.dev.Notifier.Add(NotificationCode.EOnClearSlaveLink, link);
            }

            // Dependencies are updated once after all removals, even when the list was already
            // empty.
            this.dev.UpdateDependencies(false);
        }

        /// <summary>
        /// Returns 0 when the slave, PDO or variable can't be found, so a caller can't tell a miss
        /// from a real offset of 0. isInput matters only in the branch where PdoIndex is set and
        /// PdoEntryIndex is not.
        /// </summary>
        public uint CalcAbsoluteBitOffset(CopyLinkEntry copyLinkEntry, bool isInput)
        {
            var slave = this.dev.Slaves.FirstOrDefault(sl => sl.UniqueId == copyLinkEntry.UniqueId);
            if (slave == null)
            {
                return 0;
            }

            // Index and entry index select one variable; a missing AliasOffset counts as 0.
            if (copyLinkEntry.PdoIndex != null
                && copyLinkEntry.PdoEntryIndex != null)
            {
                {
                    // A null subindex on the link matches variables with subindex 0. For example,
                    // an absolute variable offset of 64 plus an AliasOffset of 3 returns 67.
                    var variable = slave.VariablesData.Variables.FirstOrDefault(var =>
                        var.PdoIndex == copyLinkEntry.PdoIndex
                        && var.PdoEntryIndex == copyLinkEntry.PdoEntryIndex
                        && var.PdoEntrySubIndex == (copyLinkEntry.PdoEntrySubIndex ?? 0));
                    if (variable == null)
                    {
                        return 0;
                    }

                    var offsCalc = new EcSlaveCfgVariables.OffsetCalculator();
                    return offsCalc.CalcAbsoluteBitOffset(variable) + (copyLinkEntry.AliasOffset ?? 0);
                }
            }

            // Only the PDO is known, so this takes the first PDO with that index whose IsOutput
            // differs from isInput, then uses the variable of that PDO's first entry. AliasOffset
            // is not added in this branch.
            if (copyLinkEntry.PdoIndex != null && copyLinkEntry.PdoEntryIndex == null)
            {
                var pdo = slave.PdosData.Pdos.FirstOrDefault(
                    p => p.IsOutput != isInput && p.Index == copyLinkEntry.PdoIndex);
                if (pdo == null || pdo.PdoEntries.Count == 0)
                {
                    return 0;
                }

                var pdoEntry = pdo.PdoEntries[0];

                var variable = slave.VariablesData.Variables.FirstOrDefault(var =>
                    var.PdoIndex == pdo.Index
                    && var.PdoEntryIndex == pdoEntry.Index
                    && var.PdoEntrySubIndex == (pdoEntry.Subindex ?? 0));
                if (variable == null)
                {
                    return 0;
                }

                var offsCalc = new EcSlaveCfgVariables.OffsetCalculator();
                return offsCalc.CalcAbsoluteBitOffset(variable);
            }


            // With no PdoIndex, the end is located by its stored BitOffset, which must exactly
            // equal some variable's Offset; that variable's absolute offset is returned.
            var var2 = slave.VariablesData.Variables.FirstOrDefault(
                v => v.Offset == copyLinkEntry.BitOffset);
            if (var2 == null)
            {
                return 0;
            }

            var offsCalc2 = new EcSlaveCfgVariables.OffsetCalculator();
            return offsCalc2.CalcAbsoluteBitOffset(var2);
        }
    }
}
