/*
 * Keeps an EtherCAT engine device (mEniDevice) in step with the configured device (mDevice) and
 * maps slaves between the two models. Rebuild builds a fresh engine device from the device's ENI
 * file. It copies master settings, the root and each enabled, connected child slave, reusing a
 * cached engine slave unless the slave was marked dirty. It then wires the slaves as mDevice.Tree
 * describes, copies groups, links and cyclic tasks, and recomputes the disabled and unconnected
 * slave lists. SetSlaveDirty marks work, and AutoRebuild, called by most lookups, rebuilds only
 * when auto rebuild is on and the image is dirty. Lookups pair slaves mainly by Address, with the
 * root matched by its root flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using EcEniEngine;

namespace SeldaLor.UpgradeV30.SeldaLor
{
    /// <summary>
    /// EtherCAT process image.
    /// </summary>
    public class EcProcessImage
    {
        /// <summary>
        /// The configured device this image belongs to; it supplies the slaves, tree, groups and
        /// settings that Rebuild reads, and it is never reassigned.
        /// </summary>
        private readonly EcDevice mDevice;
        /// <summary>
        /// Engine device produced by the last successful Rebuild. It stays null until then, because
        /// IsDirty starts false and nothing here builds at construction. Most lookups below return
        /// null while it is unset.
        /// </summary>
        private EcEniEngine.EcEniDevice mEniDevice;

        /// <summary>
        /// Maps each engine slave of mEniDevice, root included, back to the EcSlave it was built
        /// from. Rebuild swaps in a whole new map only on success, so a failed rebuild leaves the
        /// previous mapping in place.
        /// </summary>
        private Dictionary<EcEniSlave, EcSlave> mSlaveCache;

        /// <summary>
        /// Per-slave record that lets Rebuild reuse an engine slave across rebuilds. SetSlaveDirty
        /// raises Rebuild, and Rebuild clears it after ExecSlaveSettings has applied the slave's
        /// settings.
        /// </summary>
        private class SlaveCacheInfo
        {
            private bool mRebuild;
            private EcEniSlave mEniSlave;
            public bool Rebuild { get { return mRebuild; } set { mRebuild = value; } }
            public EcEniSlave EniSlave { get { return mEniSlave; } set { mEniSlave = value; } }
        }

        /// <summary>
        /// Keyed by the EcSlave object. Entries are created lazily by FindSlaveCacheEntry and are
        /// not removed anywhere in this class.
        /// </summary>
        private readonly Dictionary<EcSlave, SlaveCacheInfo> mSlaveCacheInfos;

        /// <summary>
        /// Despite its name, this flag only gates AutoRebuild; explicit calls to Rebuild ignore it.
        /// It starts true.
        /// </summary>
        private bool mRebuildDeviceTree;

        /// <summary>
        /// Gets or sets a value indicating whether the process image is rebuilt automatically.
        /// </summary>
        internal bool AutoRebuildEnabled
        {
            // When this is false, AutoRebuild returns at once, so lookups keep working on the last
            // built engine device even while IsDirty is true.
            get { return mRebuildDeviceTree; }
            set { mRebuildDeviceTree = value; }
        }

        /// <summary>
        /// Gets a value indicating whether process image is dirty or not.
        /// </summary>
        public bool IsDirty { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="device">EtherCAT device</param>
        /// <seealso cref="EcDevice" />
        public EcProcessImage(EcDevice device)
        {
            // The device argument is required: the constructor throws when the assert helper
            // reports the null check as failed, instead of returning a half-built image.
            if (EcResources.Logger.InternalError.AssertArgument(device != null, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.EcProcessImageCtor)))
            {
                throw new ArgumentNullException(Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.EcProcessImageCtorArgumentNullException));
            }
            mDevice = device;
            // Both caches start empty and mEniDevice stays null, so GetSlave on an engine slave
            // finds nothing until the first successful Rebuild.
            mSlaveCache = new Dictionary<EcEniSlave, EcSlave>();
            mSlaveCacheInfos = new Dictionary<EcSlave, SlaveCacheInfo>();
            mRebuildDeviceTree = true;
        }

        /// <summary>
        /// Copies master and feature options from the device's Emi groups into the new engine
        /// device's settings. A property with an empty Value is skipped, so the value from the ENI
        /// file stays in force.
        /// </summary>
        private void SettingsProcessImage(EcEniDevice device)
        {
            if (!string.IsNullOrEmpty(mDevice.Emi.MasterGrp[Security.SeldaLorSecurityManager.EcString.EcMasterGrpByteAlignProcessImageProperty].Value))
            {
                device.SettingsData.ByteAlignProcessImage = mDevice.Emi.MasterGrp[Security.SeldaLorSecurityManager.EcString.EcMasterGrpByteAlignProcessImageProperty].GetAsBoolean();
            }
            if (!string.IsNullOrEmpty(mDevice.Emi.MasterGrp[Security.SeldaLorSecurityManager.EcString.EcMasterGrpProcessImageLayoutProperty].Value))
            {
                // The stored number is cast straight to the layout enum; no range check is made
                // here.
                device.SettingsData.ProcessImageLayout = (EcEniDevice.SettingsProcessImageLayout)mDevice.Emi.MasterGrp[Security.SeldaLorSecurityManager.EcString.EcMasterGrpProcessImageLayoutProperty].GetAsUint32();
            }
            if (!string.IsNullOrEmpty(mDevice.Emi.MasterGrp[Security.SeldaLorSecurityManager.EcString.EcMasterGrpCyclicFrameLayoutProperty].Value))
            {
                device.SettingsData.CyclicFrameLayout = (EcEniDevice.SettingsCyclicFrameLayoutMode)mDevice.Emi.MasterGrp[Security.SeldaLorSecurityManager.EcString.EcMasterGrpCyclicFrameLayoutProperty].GetAsUint32();
            }
            if (!string.IsNullOrEmpty(mDevice.Emi.MasterGrp[Security.SeldaLorSecurityManager.EcString.EcMasterGrpNdBytesAlignEthercatFramesProperty].Value))
            {
                device.SettingsData.WordAlignEthercatDatagrams = mDevice.Emi.MasterGrp[Security.SeldaLorSecurityManager.EcString.EcMasterGrpNdBytesAlignEthercatFramesProperty].GetAsBoolean();
            }
            if (!string.IsNullOrEmpty(mDevice.Emi.MasterGrp[Security.SeldaLorSecurityManager.EcString.EcMasterGrpEthertypePropertyProperty].Value))
            {
                device.SettingsData.EtherTypeUdp = mDevice.Emi.MasterGrp[Security.SeldaLorSecurityManager.EcString.EcMasterGrpEthertypePropertyProperty].GetAsBoolean();
            }
            if (!string.IsNullOrEmpty(mDevice.Emi.MasterGrp[Security.SeldaLorSecurityManager.EcString.EcMasterGrpAutoRemoveDcSyncMasterCommandsProperty].Value))
            {
                device.SettingsData.RemoveDcNopCommand = mDevice.Emi.MasterGrp[Security.SeldaLorSecurityManager.EcString.EcMasterGrpAutoRemoveDcSyncMasterCommandsProperty].GetAsBoolean();
            }
            // DC support is not read from a property; it follows whether the DC group is visible,
            // and it is set on every call.
            device.SettingsData.DcSupported = mDevice.Emi.DcGrp.Visible;
            if (!string.IsNullOrEmpty(mDevice.Emi.FeaturesGrp[Security.SeldaLorSecurityManager.EcString.EcFeiatureGrpEnableAoeProperty].Value))
            {
                // A protocol is disabled only when its feature property is present and reads
                // false. This method only ORs flags into DisabledProtocols and never clears any,
                // so protocols the file already disables stay disabled.
                if (!mDevice.Emi.FeaturesGrp[Security.SeldaLorSecurityManager.EcString.EcFeiatureGrpEnableAoeProperty].GetAsBoolean())
                {
                    device.SettingsData.DisabledProtocols |= EcEniDevice.EProtocols.EAoe;
                }
            }
            if (!string.IsNullOrEmpty(mDevice.Emi.FeaturesGrp[Security.SeldaLorSecurityManager.EcString.EcFeatureGrpEnableEoeProperty].Value))
            {
                if (!mDevice.Emi.FeaturesGrp[Security.SeldaLorSecurityManager.EcString.EcFeatureGrpEnableEoeProperty].GetAsBoolean())
                {
                    device.SettingsData.DisabledProtocols |= EcEniDevice.EProtocols.EEoe;
                }
            }
            if (!string.IsNullOrEmpty(mDevice.Emi.FeaturesGrp[Security.SeldaLorSecurityManager.EcString.EcFeatureGrpEnableFoeProperty].Value))
            {
                if (!mDevice.Emi.FeaturesGrp[Security.SeldaLorSecurityManager.EcString.EcFeatureGrpEnableFoeProperty].GetAsBoolean())
                {
                    device.SettingsData.DisabledProtocols |= EcEniDevice.EProtocols.EFoe;
                }
            }
            if (!string.IsNullOrEmpty(mDevice.Emi.FeaturesGrp[Security.SeldaLorSecurityManager.EcString.EcFeatureGrpEnableSoeProperty].Value))
            {
                if (!mDevice.Emi.FeaturesGrp[Security.SeldaLorSecurityManager.EcString.EcFeatureGrpEnableSoeProperty].GetAsBoolean())
                {
                    device.SettingsData.DisabledProtocols |= EcEniDevice.EProtocols.ESoe;
                }
            }
            if (!string.IsNullOrEmpty(mDevice.Emi.FeaturesGrp[Security.SeldaLorSecurityManager.EcString.EcFeatureGrpEnableVoeProperty].Value))
            {
                if (!mDevice.Emi.FeaturesGrp[Security.SeldaLorSecurityManager.EcString.EcFeatureGrpEnableVoeProperty].GetAsBoolean())
                {
                    device.SettingsData.DisabledProtocols |= EcEniDevice.EProtocols.EVoe;
                }
            }
            // The edited SettingsData is handed back through SettingsUpdate; the direct field
            // writes above are made on the settings object and are applied by this call.
            device.SettingsUpdate(device.SettingsData, false);
        }

        /// <summary>
        /// Gets slave cache entry.
        /// </summary>
        /// <param name="eniSlave">slave from eni device tree.</param>
        /// <returns>slave cache entry.</returns>
        public EcSlave GetSlave(EcEniEngine.EcEniSlave eniSlave)
        {
            // A null argument yields null rather than an exception.
            if (EcResources.Logger.InternalError.Assert(eniSlave != null, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.GetSlaveWithEniSlaveParam)))
            {
                return null;
            }
            // After a rebuild the caller's engine slave may belong to the discarded engine device
            // and no longer be a cache key. So it is re-resolved against the current keys: the
            // root by its flag, any other slave by Address. For example, a stale engine slave with
            // Address 1002 is replaced by the current key whose Address is 1002.
            if (IsDirty)
            {
                AutoRebuild();
                // The address is saved first because eniSlave is overwritten on the next line and
                // would be null in the log message if resolution fails.
                var address = eniSlave.Address;
                var mEniSlaveFoundKeys = (from pair in mSlaveCache
                                          select pair.Key).ToList();

                // If several keys share an address, the first one the dictionary enumerates wins.
                eniSlave = eniSlave.IsRootSlave ? (from eniSlavepart in mEniSlaveFoundKeys where eniSlavepart.IsRootSlave select eniSlavepart).FirstOrDefault() : (from eniSlavepart in mEniSlaveFoundKeys where eniSlavepart.Address == eniSlave.Address select eniSlavepart).FirstOrDefault();
                if (EcResources.Logger.InternalError.Assert(eniSlave != null, string.Format(Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.GetSlaveNullWithEniSlaveParam), address)))
                {
                    return null;
                }
            }
            // The root is matched by flag rather than by key identity. On a cache with no root
            // entry, FirstOrDefault yields a default pair whose Value is null, so null is
            // returned.
            if (eniSlave.IsRootSlave)
            {
                return (from slavepart in mSlaveCache where slavepart.Key.IsRootSlave select slavepart).FirstOrDefault().Value;
            }
            // A non-root engine slave that is not a key of the current cache maps to null rather
            // than throwing.
            if (!mSlaveCache.ContainsKey(eniSlave))
            {
                return null;
            }
            return mSlaveCache[eniSlave];
        }

        /// <summary>
        /// Get parent slave of this slave
        /// </summary>
        /// <param name="slave">The slave to process</param>
        /// <returns>The parent slave node or null if root slave</returns>
        public static EcSlave GetParentSlave(EcSlave slave)
        {
            // A static helper that goes through the slave's own device image, not necessarily this
            // instance. A null slave gives null.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.GetParentSlaveEcSlaveParam)))
            {
                return null;
            }
            // Takes two steps: the EcSlave overload finds the engine slave by Address, then the
            // engine-slave overload maps its Parent back to an EcSlave. Either step can yield
            // null.
            var eniSlave = slave.Device.ProcessImage.GetSlave(slave);
            if (eniSlave == null || eniSlave.Parent == null)
            {
                return null;
            }
            return slave.Device.ProcessImage.GetSlave(eniSlave.Parent);
        }

        /// <summary>
        /// Retrieves if the parent slave is the first slave or not.
        /// </summary>
        /// <param name="slave">The slave to process</param>
        /// <returns>True if the parent node slave is the first slave or not</returns>
        public static bool IsFirstSlave(EcSlave slave)
        {
            // True only for a slave whose parent is the root, that is, one attached directly below
            // the master. It is false for the root itself, whose parent is null, and for deeper
            // slaves.
            var parent = GetParentSlave(slave);
            return parent != null && parent.IsRootSlave;
        }

        /// <summary>
        /// Retrieves the reference clock slave.
        /// </summary>
        /// <returns>Reference clock slave or <b>NULL</b> if no reference clock was selected.</returns>
        public EcSlave GetReferenceClock()
        {
            // This checks for a built engine device before AutoRebuild runs, so it never triggers
            // the first build itself.
            if (EcResources.Logger.InternalError.AssertArgument(mEniDevice != null, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.GetReferenceClockMethod)))
            {
                return null;
            }
            AutoRebuild();
            if (mEniDevice.SettingsData.ReferenceClock == null)
            {
                return null;
            }
            // The reference clock is stored as an engine slave, so it is mapped back to the
            // configured slave by Address; no match gives null.
            return (from s in mDevice.Slaves where s.Address == mEniDevice.SettingsData.ReferenceClock.Address select s).FirstOrDefault();
        }

        /// <summary>
        /// Gets eni device.
        /// </summary>
        /// <returns>Eni device.</returns>
        public EcEniEngine.EcEniDevice GetDevice()
        {
            // This may return null when no rebuild has succeeded yet, because AutoRebuild does
            // nothing while IsDirty is false.
            AutoRebuild();
            return mEniDevice;
        }

        /// <summary>
        /// Gets eni slave.
        /// </summary>
        /// <param name="uniqueId">unique slave identifier.</param>
        /// <returns>Eni slave.</returns>
        public EcEniEngine.EcEniSlave GetSlave(uint uniqueId)
        {
            if (EcResources.Logger.InternalError.AssertArgument(mEniDevice != null, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.GetSlaveMethod)))
            {
                return null;
            }
            AutoRebuild();
            // Resolves in two hops: UniqueId finds the configured slave, and its Address then
            // selects the engine slave. An unknown id gives null.
            var slave = (from s in mDevice.Slaves where s.UniqueId == uniqueId select s).FirstOrDefault();
            if (slave == null)
            {
                return null;
            }
            return (from s in mEniDevice.Slaves where s.Address == slave.Address select s).FirstOrDefault();
        }

        /// <summary>
        /// Gets eni slave.
        /// </summary>
        /// <param name="slave">ethercat slave.</param>
        /// <returns>Eni slave.</returns>
        public EcEniEngine.EcEniSlave GetSlave(EcSlave slave)
        {
            // Both a slave and a built engine device are required; either missing gives null.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.GetSlave_EcSlaveMethod)))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.AssertArgument(mEniDevice != null, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.GetSlaveMethod)))
            {
                return null;
            }
            AutoRebuild();
            // The root maps to the engine device's RootSlave object directly, with no Address
            // comparison.
            if (slave.IsRootSlave)
            {
                return mEniDevice.RootSlave;
            }
            return (from s in mEniDevice.Slaves where s.Address == slave.Address select s).FirstOrDefault();
        }

        /// <summary>
        /// Returns a list of slaves in the bus order.
        /// </summary>
        /// <returns>List of slaves in the bus order.</returns>
        public List<EcSlave> GetSlavesInBusOrder()
        {
            // Unlike most lookups, this does not call AutoRebuild, so it reflects the last build
            // even while the image is dirty.
            if (EcResources.Logger.InternalError.AssertArgument(mEniDevice != null, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.GetSlavesInBusOrderMethod)))
            {
                return null;
            }
            var slaves = mDevice.Slaves;
            var result = new List<EcSlave>();
            foreach (var item in mEniDevice.SlavesInBusOrder)
            {
                // Matching uses each configured slave's own engine slave address. A bus entry with
                // no configured counterpart is skipped, and configured slaves absent from the bus
                // list are left out, unlike in SortSlavesInBusOrder.
                var slave = (from s in slaves where s.EniSlave.Address == item.Address select s).FirstOrDefault();
                if (slave != null)
                {
                    result.Add(slave);
                }
            }
            return result;
        }

        /// <summary>
        /// Sorts given list of slaves into bus order.
        /// </summary>
        /// <remarks>Each slave that is not in the eni device tree will be appended to the end.</remarks>
        /// <param name="slaves">List of slaves.</param>
        public void SortSlavesInBusOrder(List<EcSlave> slaves)
        {
            // On a failed list check or with no built engine device, the list is left untouched.
            if (EcResources.Logger.InternalError.AssertListArgument(slaves, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.SortSlavesInBusOrderParam)))
            {
                return;
            }
            if (EcResources.Logger.InternalError.AssertArgument(mEniDevice != null, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.SortSlavesInBusOrderMethod)))
            {
                return;
            }

            // The input is copied first and the caller's list is cleared and refilled in place, so
            // any references to that list object see the sorted result.
            var curSlaves = slaves.ToArray();
            slaves.Clear();

            // First pass: slaves that appear in the engine bus order, taken in that order.
            foreach (var item in mEniDevice.SlavesInBusOrder)
            {
                var slave = (from s in curSlaves where s.EniSlave.Address == item.Address select s).FirstOrDefault();
                if (slave != null)
                {
                    slaves.Add(slave);
                }
            }
            // Second pass: any remaining slave whose address is not yet in the list is appended in
            // its original relative order. For example, input C, A, X with bus order A, B, C,
            // where X is not on the bus, becomes A, C, X.
            foreach (var slave in curSlaves)
            {
                if (!slaves.Any(s => s.EniSlave.Address == slave.Address))
                {
                    slaves.Add(slave);
                }
            }
        }

        /// <summary>
        /// Creates eni slave instance from the given ethercat slave entry.
        /// </summary>
        /// <param name="slave">ethercat slave entry.</param>
        /// <returns>Created eni slave instance or <b>NULL</b> in case of an error.</returns>
        public EcEniEngine.EcEniSlave CreateSlave(EcSlave slave)
        {
            // This relies on a built mEniDevice; only the slave argument is checked.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.CreateSlaveMethod)))
            {
                return null;
            }
            // The modules cache of the slave's source application instance is copied into this
            // engine device's instance before the copy is made.
            mEniDevice.AppInstance.CopyModulesCache(slave.EniSlave.Device.AppInstance);
            var eniDevice = slave.EniSlave.Device;
            // The slave's engine slave is moved to mEniDevice only for the Copy call, so the copy
            // is made in the context of this device. It is then moved back to its original device,
            // leaving the source slave as it was.
            EcEniDevice.ChangeSlaveDevice(slave.EniSlave, mEniDevice);
            var result = slave.EniSlave.Copy();
            EcEniDevice.ChangeSlaveDevice(slave.EniSlave, eniDevice);
            return result;
        }

        /// <summary>
        /// Converts list of eni slaves into list of ethercat slaves.
        /// </summary>
        /// <param name="eniSlaves">list of eni slaves</param>
        /// <returns>list of ethercat slaves.</returns>
        public IEnumerable<EcSlave> ConvertEniSlaves(IEnumerable<EcEniEngine.EcEniSlave> eniSlaves)
        {
            // A failed list check gives null; the explicit null test below repeats it for the case
            // where the helper does not report one.
            if (EcResources.Logger.InternalError.AssertListArgument(eniSlaves, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.ConvertEniSlavesMethodParam)))
            {
                return null;
            }
            if (eniSlaves == null)
            {
                return null;
            }
            var device = mDevice;
            var result = new List<EcSlave>();
            foreach (var item in eniSlaves)
            {
                // Each engine slave is matched to a configured slave by Address. Unmatched items
                // are dropped, and the output keeps the input order.
                var slave = (from s in device.Slaves where s.Address == item.Address select s).FirstOrDefault();
                if (slave != null)
                {
                    result.Add(slave);
                }
            }
            return result;
        }

        /// <summary>
        /// Converts list of ethercat slaves into list of eni slaves.
        /// </summary>
        /// <param name="slaves">list of ethercat slaves</param>
        /// <returns>list of eni slaves.</returns>
        public IEnumerable<EcEniEngine.EcEniSlave> ConvertSlaves(IEnumerable<EcSlave> slaves)
        {
            // A null input gives null without logging, unlike ConvertEniSlaves.
            if (slaves == null)
            {
                return null;
            }
            var result = new List<EcEniEngine.EcEniSlave>();
            foreach (var slave in slaves)
            {
                // Each call goes through GetSlave(EcSlave), which calls AutoRebuild. Only the
                // first call can actually rebuild, since a successful rebuild clears IsDirty. Null
                // items and unmatched slaves are skipped.
                var eniSlave = GetSlave(slave);
                if (eniSlave != null)
                {
                    result.Add(eniSlave);
                }
            }
            return result;
        }

        /// <summary>
        /// Generates ENI xml content to the specified stream.
        /// </summary>
        /// <param name="outStream">Output stream.</param>
        /// <returns><b>True</b> on success, otherwise <b>False</b>.</returns>
        /// <remarks>
        /// Eni device tree needs to be up to date to call this method!<br />
        /// Note that the device still must exist!<br />
        /// The eni device tree can be updated with RebuildDeviceTree() method.
        /// </remarks>
        public bool GenerateEni(Stream outStream)
        {
            // A null stream or an unbuilt engine device makes this return false before anything is
            // rebuilt.
            if (EcResources.Logger.InternalError.AssertArgument(outStream != null, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.GenerateEniMethodParam)))
            {
                return false;
            }
            if (EcResources.Logger.InternalError.AssertArgument(mEniDevice != null, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.GenerateEni_EcEniMethod)))
            {
                return false;
            }
            // Rebuild runs unconditionally here, not just when dirty, so the ENI reflects the
            // current configuration.
            Rebuild(false);
            // If that rebuild fails, mEniDevice still holds the previous build, and the ENI is
            // written from it.
            return mEniDevice.GenerateEni(outStream);
        }

        /// <summary>
        /// Rebuilds the eni device tree.
        /// </summary>
        /// <returns><b>True</b> on success, otherwise <b>False</b>.</returns>
        /// <seealso cref="Rebuild" />
        public bool RebuildDeviceTree()
        {
            // This works in the opposite direction from Rebuild: it takes the topology held by the
            // engine device and writes it back into mDevice.Tree.
            if (EcResources.Logger.InternalError.AssertArgument(mEniDevice != null, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.RebuildDeviceTreeMethod)))
            {
                return false;
            }
            // Dependencies are verified first, so the tree is derived from an up-to-date engine
            // device.
            mEniDevice.VerifyUpdateDependencies(false);
            var eniTree = EcEniEngine.EcEniDevice.EniDeviceTree.FromEcDevice(mEniDevice);
            return RebuildDeviceTree(eniTree);
        }

        /// <summary>
        /// Rebuilds the eni device tree with the given tree.
        /// </summary>
        /// <param name="eniTree">The new eni device tree</param>
        /// <returns><b>True</b> on success, otherwise <b>False</b>.</returns>
        /// <seealso cref="Rebuild" />
        public bool RebuildDeviceTree(EcEniEngine.EcEniDevice.EniDeviceTree eniTree)
        {
            // Rebuilds mDevice.Tree from engine tree entries, matching slaves by Address. Entries
            // whose slave or parent slave is not configured are skipped, not reported.
            if (EcResources.Logger.InternalError.AssertArgument(eniTree != null, Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.RebuildDeviceTreeWithParams)))
            {
                return false;
            }
            // A fresh tree is built and swapped in at the end, so entries are never added to the
            // existing tree.
            var tree = new EcTree();
            var entries = eniTree.SortedEntries;
            foreach (var entry in entries)
            {
                EcTreeDevice parentDevice = null;
                // Master entries hang off the device itself. Slave entries need their parent
                // slave, looked up by ParentSlave address, and are skipped when it is missing.
                if (entry.Type == EcEniEngine.EcEniDevice.EniDeviceTree.EntryType.EMaster)
                {
                    parentDevice = mDevice;
                }
                else if (entry.Type == EcEniEngine.EcEniDevice.EniDeviceTree.EntryType.ESlave)
                {
                    var parentSlave = (from s in mDevice.Slaves where s.Address == entry.ParentSlave select s).FirstOrDefault();
                    if (parentSlave == null)
                    {
                        continue;
                    }
                    parentDevice = parentSlave;
                }
                var slave = (from s in mDevice.Slaves where s.Address == entry.Slave select s).FirstOrDefault();
                if (slave == null) continue;
                // A hot-connect entry is stored against the device with a newly generated group
                // id, uint.MaxValue and an undefined port as its type data. The parent resolved
                // above is not used for it.
                if (entry.Type == EcEniEngine.EcEniDevice.EniDeviceTree.EntryType.EHcSlave)
                {
                    var ecPortName = EcSlave.SlavePort.PortName.EPortUndef;
                    var typeData = new uint[] { tree.GenNextGroupId(EcTree.EntryType.EHcSlave), uint.MaxValue, (uint)ecPortName };
                    tree.Add(new EcTree.Entry() { Dst = mDevice, Src = slave, Type = EcTree.EntryType.EHcSlave, TypeDataAsUintArray = typeData });
                }
                else
                {
                    // A port name that does not convert gives uint.MaxValue, and that entry is
                    // left out of the tree.
                    var port = EcTree.PortNameToPort(entry.ParentPort);
                    if (port != uint.MaxValue)
                    {
                        tree.Add(parentDevice, slave, port);
                    }
                }
            }
            // The new tree replaces the old one outright, and dependencies are then updated
            // against it.
            mDevice.Tree = tree;
            mDevice.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Called when process image needs an auto rebuild.
        /// </summary>
        public void AutoRebuild()
        {
            // A rebuild needs both switches: auto rebuild enabled and the image marked dirty by
            // SetSlaveDirty.
            if (!mRebuildDeviceTree)
            {
                return;
            }
            if (!IsDirty)
            {
                return;
            }
            Rebuild(false);
        }

        /// <summary>
        /// Builds a new root EcSlave for the engine root on every rebuild and points
        /// mDevice.RootSlave at that root.
        /// </summary>
        private EcSlave CopyRoot(EcEniEngine.EcEniDevice eniDevice)
        {
            mDevice.RootSlave = eniDevice.RootSlave;
            var slave = EcSlave.CreateSlave(mDevice, eniDevice.RootSlave);
            slave.IsRootSlave = true;
            // The root always gets UniqueId 0 and the root flag, which the root-matching code
            // elsewhere relies on.
            slave.UniqueId = 0;
            slave.EniSlave.ParsePortPhysics(Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.EcRootSlavePortPhysics));
            slave.Init();
            // The name comes from the engine device, which Rebuild has already set to mDevice.Name
            // before calling this.
            slave.EniSlave.Name = eniDevice.Name;
            return slave;
        }

        /// <summary>
        /// Rebuilds the process image.
        /// </summary>
        /// <param name="force"><b>True</b> to perform rebuilding without checking.</param>
        /// <returns><b>True</b> on success, otherwise <b>False</b>.</returns>
        public bool Rebuild(bool force = false)
        {
            // Off the owning thread this returns false at once and changes no state, so IsDirty
            // stays set.
            if (!EcDevice.CheckThreadAccess())
            {
                return false;
            }
            var dstAppInstance = mDevice.AppInstance;
            dstAppInstance.ReportSmartFail(SeldaLorCode.EEcCProcessImageRebuildBegin, mDevice);
            // Force marks every slave dirty, so each engine slave is rebuilt from the ESI cache
            // and gets its settings reapplied instead of being reused. Without force, Rebuild
            // still runs in full but reuses clean cached engine slaves.
            if (force)
            {
                foreach (var item in mDevice.Slaves)
                {
                    SetSlaveDirty(item);
                }
            }
            // Each rebuild starts from a fresh engine device read from the device's ENI file. If
            // that fails, false is returned and the current cache and engine device stay
            // unchanged.
            var eniDevice = EcEniEngine.EcEniDevice.CreateDevice(mDevice.EniFile);
            if (eniDevice == null)
            {
                return false;
            }
            // slaveMap goes from configured to engine slave and drives the wiring and group steps.
            // dictShallowSlaveCache is its inverse and becomes mSlaveCache only if the whole build
            // succeeds.
            var slaveMap = new Dictionary<EcSlave, EcEniEngine.EcEniSlave>();
            var dictShallowSlaveCache = new Dictionary<EcEniEngine.EcEniSlave, EcSlave>();
            try
            {
                // Emi options go in first, then the name, then the converted device settings, and
                // SettingsUpdate then applies the combined result.
                SettingsProcessImage(eniDevice);
                eniDevice.Name = mDevice.Name;
                EcDeviceCfgSettings.ConvertSettings(mDevice.SettingsData.Settings, eniDevice.SettingsData);
                eniDevice.SettingsUpdate(eniDevice.SettingsData, false);
                // The file's trace variables are cleared, so the engine device ends up with
                // exactly the configured variables.
                eniDevice.TraceData.ClearVariables();
                foreach (var item in mDevice.TraceData.Variables)
                {
                    eniDevice.TraceData.AddVariable(EcDeviceCfgTraceData.CreateEniVariable(item));
                }
                // The root enters both maps first, so tree entries that target it can be resolved
                // below.
                var rootSlave = CopyRoot(eniDevice);
                slaveMap.Add(rootSlave, eniDevice.RootSlave);
                dictShallowSlaveCache.Add(eniDevice.RootSlave, rootSlave);
                var changedSlaves = new Dictionary<EcSlave, EcEniEngine.EcEniSlave>();
                foreach (var child in mDevice.Children)
                {
                    var slave = child as EcSlave;
                    if (slave == null)
                    {
                        continue;
                    }
                    // Slaves in a disabled or disconnected subtree get no engine slave. They are
                    // collected into DisabledSlaves and UnconnectedSlaves near the end.
                    if (mDevice.Tree.IsSubTreeMember(child, EcTree.EntryType.EDisabled) || mDevice.Tree.IsSubTreeMember(child, EcTree.EntryType.EDisconnected))
                    {
                        continue;
                    }
                    // The slave's current engine device is brought up to date before its data is
                    // read or reused.
                    eniDevice.AppInstance.CopyModulesCache(slave.EniSlave.Device.AppInstance);
                    slave.EniSlave.Device.VerifyUpdateDependencies(false);
                    var cacheEntry = FindSlaveCacheEntry(slave);
                    // A slave is rebuilt from the ESI cache when it is marked dirty or has never
                    // been built; only these go into changedSlaves for settings transfer.
                    // Otherwise the cached engine slave is moved onto the new device and its group
                    // and physical-tree data reset, since both are re-added below.
                    if (cacheEntry.Rebuild || cacheEntry.EniSlave == null)
                    {
                        cacheEntry.EniSlave = FindSlave(eniDevice, slave);
                        cacheEntry.EniSlave.Name = slave.Name;
                        cacheEntry.EniSlave.Address = slave.Address;
                        changedSlaves.Add(slave, cacheEntry.EniSlave);
                    }
                    else
                    {
                        EcEniDevice.ChangeSlaveDevice(cacheEntry.EniSlave, eniDevice);
                        cacheEntry.EniSlave.ResetGroupSettings();
                        cacheEntry.EniSlave.ResetPhysicalTreeNode();
                    }
                    // Dictionary.Add throws on a repeated key; such an exception ends in the catch
                    // below, and the rebuild fails.
                    slaveMap.Add(slave, cacheEntry.EniSlave);
                    dictShallowSlaveCache.Add(cacheEntry.EniSlave, slave);
                }
                if (slaveMap.Count > 0)
                {
                    // The tree is walked in sorted order. The loop stops at the first entry that
                    // is not a master, slave or hot-connect entry, so entries sorted after it are
                    // not processed.
                    var mEniDeviceSortedEntries = mDevice.Tree.SortedEntries;
                    foreach (var entry in mEniDeviceSortedEntries)
                    {
                        if (entry.Type != EcTree.EntryType.EMaster && entry.Type != EcTree.EntryType.ESlave && entry.Type != EcTree.EntryType.EHcSlave)
                        {
                            break;
                        }
                        var src = entry.Src as EcSlave;
                        if (src != null)
                        {
                            // Slaves attached to the device become top-level engine slaves, and
                            // hot-connect entries on the device become detached hot-connect nodes.
                            // Every other entry is appended to its parent's engine slave at the
                            // port held in TypeDataAsUint.
                            if (entry.Dst == mDevice && entry.Type != EcTree.EntryType.EHcSlave)
                            {
                                eniDevice.AddSlave(slaveMap[src], false);
                            }
                            else if (entry.Dst == mDevice && entry.Type == EcTree.EntryType.EHcSlave)
                            {
                                slaveMap[src].AddAsDetachedHcNode();
                            }
                            else
                            {
                                var dst = entry.Dst as EcSlave;
                                if (dst != null)
                                {
                                    // CopyRoot makes a new root EcSlave on each rebuild, while the
                                    // tree may still point at an earlier root object. So any root
                                    // target is redirected to this build's root, which is the one
                                    // present in slaveMap.
                                    if (dst.IsRootSlave)
                                    {
                                        dst = rootSlave;
                                    }
                                    if (slaveMap[dst].AppendSlave(slaveMap[src], EcTree.PortNameFromPort(entry.TypeDataAsUint), true))
                                    {
                                        slaveMap[dst].AppendSlave(slaveMap[src], EcTree.PortNameFromPort(entry.TypeDataAsUint), false);
                                    }
                                }
                            }
                        }
                    }
                }
                // Error display and dependency mode are saved, and errors are hidden while
                // settings are transferred. Both are restored afterwards, on the success path.
                var hideErrors = eniDevice.AppInstance.HideErrors;
                var updateDependencyMode = eniDevice.UpdateDependencyMode;
                eniDevice.AppInstance.HideErrors = true;
                eniDevice.VerifyUpdateDependencies(false);
                // Settings are transferred only to newly built engine slaves; reused ones keep
                // what they already had. The flag is cleared so the next rebuild reuses them.
                foreach (var item in changedSlaves)
                {
                    ExecSlaveSettings(item.Key, item.Value);
                    FindSlaveCacheEntry(item.Key).Rebuild = false;
                }
                eniDevice.VerifyUpdateDependencies(false);
                eniDevice.AppInstance.HideErrors = hideErrors;
                eniDevice.UpdateDependencyMode = updateDependencyMode;
                var mEniSlaveFoundKeys = (from pair in slaveMap
                                          select pair.Key).ToList();
                foreach (var item in mDevice.GroupsData.Groups)
                {
                    // A group is headed by the included slave whose UniqueId equals its first
                    // member. A group whose head was excluded, for example because it is disabled,
                    // is not added.
                    var slave = (from s in mEniSlaveFoundKeys where s.UniqueId == item.Members[0] select s).FirstOrDefault();
                    if (slave != null)
                    {
                        // Separate in and out offsets are used only when the two differ, and
                        // PdiOffset always takes the input offset. For example, in 0 and out 16
                        // give separate offsets with PdiOffset 0, while in 8 and out 8 give a
                        // single offset of 8.
                        var group = new EcEniEngine.EcEniDevice.GroupMember()
                        {
                            HeadSlave = slaveMap[slave],
                            GroupMemberCnt = (uint)item.Members.Count,
                            PinGroup = item.PinGroup,
                            UseSeparateInOutOffset = (item.PdiInOffset != item.PdiOutOffset),
                            PdiOffset = item.PdiInOffset,
                            PdiInOffset = item.PdiInOffset,
                            PdiOutOffset = item.PdiOutOffset,
                            HcIdentificationValue = item.HcIdentificationValue,
                            Name = item.Name,
                            MsuId = item.MsuId,
                            TaskId = item.TaskId,
                        };
                        eniDevice.GroupAdd(group, false);
                    }
                }
                // Links are resolved by UniqueId among configured slaves, then by Address among
                // engine slaves. A link whose endpoint did not make it into the new engine device
                // is dropped without a report.
                eniDevice.SlaveToSlaveData.ClearLinks();
                foreach (var item in mDevice.SlaveToSlaveData.CopyLinks)
                {
                    var srcSlave = (from s in mDevice.Slaves where s.UniqueId == item.Src.UniqueId select s).FirstOrDefault();
                    var dstSlave = (from s in mDevice.Slaves where s.UniqueId == item.Dst.UniqueId select s).FirstOrDefault();
                    if (srcSlave != null && dstSlave != null)
                    {
                        var mNewSrcSlave = (from s in eniDevice.Slaves where s.Address == srcSlave.Address select s).FirstOrDefault();
                        var mNewDstSlave = (from s in eniDevice.Slaves where s.Address == dstSlave.Address select s).FirstOrDefault();
                        if (mNewSrcSlave != null && mNewDstSlave != null)
                        {
                            eniDevice.SlaveToSlaveData.ApplyLinkWithRelativeOffsets(mNewSrcSlave, mNewDstSlave, item.Src.BitOffset, item.Dst.BitOffset, item.BitSize, item.IsReadOnly, false);
                        }
                    }
                }
                // Sync units and pairs are replaced by converted copies of the configured ones,
                // then committed together through Write.
                eniDevice.CyclicTasksData.MasterSyncUnits.Clear();
                foreach (var item in mDevice.CyclicTasksData.MasterSyncUnits)
                {
                    eniDevice.CyclicTasksData.MasterSyncUnits.Add(EcDeviceCfgCyclicTasks.ConvertMasterSyncUnit(item));
                }
                eniDevice.CyclicTasksData.SyncUnitPairs.Clear();
                foreach (var item in mDevice.CyclicTasksData.SyncUnitPairs)
                {
                    eniDevice.CyclicTasksData.SyncUnitPairs.Add(EcDeviceCfgCyclicTasks.ConvertSyncUnitPair(item));
                }
                eniDevice.CyclicTasksData.Write(eniDevice.CyclicTasksData.MasterSyncUnits, eniDevice.CyclicTasksData.SyncUnitPairs, false);
                // Recomputed on every build: every entry in the subtree under each disabled entry
                // is listed as a disabled slave.
                mDevice.DisabledSlaves.Clear();
                if (mDevice.Tree.Entries.Count > 0)
                {
                    var entryList = (from entry in mDevice.Tree.Entries where entry.Type == EcTree.EntryType.EDisabled select entry).ToList();
                    foreach (var item in entryList)
                    {
                        var subTree = mDevice.Tree.BuildSubTree(item);
                        if (subTree != null)
                        {
                            foreach (var entry in subTree.Entries)
                            {
                                mDevice.DisabledSlaves.Add(entry.Src as EcSlave);
                            }
                        }
                    }
                }
                // A slave counts as unconnected when it was included but its engine slave never
                // joined eniDevice.Slaves, because no tree entry wired it in, or when it sits
                // under a disconnected subtree. With no tree entries and only the root in the
                // cache, the list stays empty.
                mDevice.UnconnectedSlaves.Clear();
                if (mDevice.Tree.Entries.Count > 0 || dictShallowSlaveCache.Count > 1)
                {
                    foreach (var item in dictShallowSlaveCache)
                    {
                        if (!item.Key.IsRootSlave && !item.Value.IsDisabled)
                        {
                            if (!(from slave in eniDevice.Slaves where slave == item.Key select slave).Any())
                            {
                                mDevice.UnconnectedSlaves.Add(item.Value);
                            }
                        }
                    }
                    foreach (var item in mDevice.Children)
                    {
                        var slave = item as EcSlave;
                        if (slave != null && mDevice.Tree.IsSubTreeMember(item, EcTree.EntryType.EDisconnected))
                        {
                            mDevice.UnconnectedSlaves.Add(slave);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // A failure is reported and logged, and IsDirty is cleared, so AutoRebuild will
                // not retry until a slave is marked dirty again. The previous mSlaveCache and
                // mEniDevice stay in use.
                var mAppInstance = mDevice.AppInstance;
                mAppInstance.ReportSmartFail(SeldaLorCode.EEcCReportException, exp.Message);
                EcResources.Logger.LogManager.GlobalLogger.LogException(Security.SeldaLorSecurityManager.GetSecureString(Security.SeldaLorSecurityManager.EcString.RebuildMethodLogName), exp);
                IsDirty = false;
                return false;
            }
            // This is the commit point: the new cache and engine device replace the old ones
            // together, and only after every step above has succeeded.
            mSlaveCache = dictShallowSlaveCache;
            mEniDevice = eniDevice;
            IsDirty = false;
            mDevice.VerifyDependencies();
            var mainAppInstance = mDevice.AppInstance;
            mainAppInstance.ReportSmartFail(SeldaLorCode.EEcCProcessImageUpdated, mDevice);
            var dstAppInstance2 = mDevice.AppInstance;
            dstAppInstance2.ReportSmartFail(SeldaLorCode.EEcCProcessImageRebuildEnd, mDevice);
            // The final verification runs with IsFinalRebuild set, except while a configuration is
            // loading. The flag is reset right afterwards.
            if (!mDevice.Configuration.Loading)
            {
                mEniDevice.IsFinalRebuild = true;
            }
            mEniDevice.VerifyUpdateDependencies(false);
            if (!mDevice.Configuration.Loading)
            {
                mEniDevice.IsFinalRebuild = false;
            }
            // Dependents are notified and station addresses updated only after the new engine
            // device is in place.
            mDevice.OnUpdateDependency();
            mDevice.UpdateStationAddress();
            return true;
        }

        /// <summary>
        /// A new entry has Rebuild false and a null EniSlave, and Rebuild treats that null as
        /// needing a fresh build.
        /// </summary>
        private SlaveCacheInfo FindSlaveCacheEntry(EcSlave slave)
        {
            if (!mSlaveCacheInfos.ContainsKey(slave))
            {
                mSlaveCacheInfos[slave] = new SlaveCacheInfo();
            }
            return mSlaveCacheInfos[slave];
        }

        /// <summary>
        /// Looks up the ESI slave by vendor id, product code and revision, then copies it into the
        /// new engine device using the same temporary device switch as CreateSlave. If the cache
        /// returns null, the next line throws and Rebuild's catch reports the failure.
        /// </summary>
        private EcEniEngine.EcEniSlave FindSlave(EcEniEngine.EcEniDevice eniDevice, EcSlave slaveDevice)
        {
            var slave = slaveDevice.EniSlave.Device.AppInstance.EsiSlaveCache.FindEsiSlave(slaveDevice.VendorId, slaveDevice.ProductCode, slaveDevice.RevisionNo, true, true);
            var oldDevice = slave.Device;
            EcEniDevice.ChangeSlaveDevice(slave, eniDevice);
            var result = slave.Copy();
            // When the ESI copy has no port physics, those of the slave's current engine slave are
            // used.
            if (result.PortPhysics.Length == 0)
            {
                result.ParsePortPhysics(slaveDevice.EniSlave.PortPhysics);
            }
            EcEniDevice.ChangeSlaveDevice(slave, oldDevice);
            return result;
        }

        /// <summary>
        /// Transfers a configured slave's data to its newly built engine slave section by section,
        /// and does nothing without valid ESI info. Settings sections are compared and written only
        /// when they differ, while list sections are reconciled through EcListHelper.Update.
        /// Dependencies are verified between sections so later sections see updated values.
        /// </summary>
        private static void ExecSlaveSettings(EcSlave src, EcEniEngine.EcEniSlave dst)
        {
            if (!dst.IsEsiInfoValid)
            {
                return;
            }

            #region SlaveSettings
            // The comparison uses src's configuration data, but the values written come from src's
            // own engine slave.
            if (EcSlaveCfgSettings.SettingsChanged(src.SettingsData.Settings, EcSlaveCfgSettings.CreateSettings(dst)))
            {
                dst.SettingsData.Write(src.EniSlave.SettingsData.Settings, false);
                dst.Device.VerifyUpdateDependencies(false);
            }
            #endregion

            #region XmlSlaveData
            if (EcEniEngine.EcEniEngineDefaults.EnableXmlSlaveSupport)
            {
                // XML slave data is copied only when the global switch allows it and both sides
                // have supported data.
                if (src.XmlSlaveData != null && dst.XmlSlaveData != null && dst.XmlSlaveData.IsSupported)
                {
                    if (EcEniEngine.EcListHelper.StringDictionaryChanged(src.XmlSlaveData.Values, dst.XmlSlaveData.Values))
                    {
                        EcEniEngine.EcListHelper.CopyStringDictionary(src.XmlSlaveData.Values, dst.XmlSlaveData.Values);
                        dst.Device.VerifyUpdateDependencies(true);
                    }
                }
            }
            #endregion

            #region DcSettings
            // DC, MDP, CoE, SoE, AoE and EoE sections run only for features that src reports as
            // supported by its engine slave.
            if (src.IsSupportedByEniSlave(EcEniSlave.EFeature.EDc))
            {
                if (EcSlaveCfgDc.SettingsChanged(src.DcData.Settings2, EcSlaveCfgDc.CreateSettings2(dst)))
                {
                    dst.DcData.Write2(src.EniSlave.DcData.Settings2, false);
                    dst.Device.VerifyUpdateDependencies(false);
                }
            }
            #endregion

            #region Mdp
            if (src.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp))
            {
                // A changed download slot configuration is copied, and the slot-module pairs are
                // reconciled whether or not it changed.
                if (EcSlaveCfgMdp.SettingsChanged(src.MdpData.Settings, EcSlaveCfgMdp.CreateSettings(dst)))
                {
                    dst.MdpData.SetDownloadSlotConfiguration(src.EniSlave.MdpData.DownloadSlotConfiguration);
                }
                var modifierSm = new EcSlaveCfgMdp.Modifier(src, dst);
                EcEniEngine.EcListHelper.Update(modifierSm, new EcSlaveCfgMdp.ItemListSlotModule(src.MdpData.SlotModulePairs), new EcEniSlaveMdp.ItemListSlotModule(dst.MdpData.SlotModulePairs));
                dst.Device.VerifyUpdateDependencies(false);
            }
            #endregion

            #region Pdo
            var modifierPdo = new EcSlaveCfgPdo.Modifier(src, dst);
            bool transferRealSize;
            // When the PDO update reports a change and sets transferRealSize, the lists are
            // reconciled a second time after dependencies have been re-verified.
            if (EcEniEngine.EcListHelper.Update(modifierPdo, new EcSlaveCfgPdo.ItemListPdo(src.PdosData.Pdos), new EcEniSlavePdo.ItemListPdo(dst.PdosData.Pdos), out transferRealSize))
            {
                dst.Device.VerifyUpdateDependencies(false);
                if (transferRealSize)
                {
                    EcEniEngine.EcListHelper.Update(modifierPdo, new EcSlaveCfgPdo.ItemListPdo(src.PdosData.Pdos), new EcEniSlavePdo.ItemListPdo(dst.PdosData.Pdos));
                }
            }
            // Dependencies are verified after the PDO step even when nothing changed.
            dst.Device.VerifyUpdateDependencies(false);
            #endregion

            #region Pdo SyncUnits
            var modifierSu = new EcSlaveCfgPdo.ModifierSu(src, dst);
            EcEniEngine.EcListHelper.Update(modifierSu, new EcSlaveCfgPdo.ItemListSyncUnit(src.PdosData.SyncUnits), new EcEniSlavePdo.ItemListSyncUnit(dst.PdosData.SyncUnits));
            dst.Device.VerifyUpdateDependencies(false);
            #endregion

            #region InitCmds Coe
            if (src.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoe))
            {
                var modifierCoe = new EcSlaveCfgCoe.Modifier(src, dst);
                EcEniEngine.EcListHelper.Update(modifierCoe, new EcSlaveCfgCoe.ItemListInitCmd(src.CoeData.InitCmds), new EcEniSlaveCoe.ItemListInitCmd(dst.CoeData.InitCmds));
                dst.Device.VerifyUpdateDependencies(false);
            }
            #endregion

            #region InitCmds Soe
            if (src.IsSupportedByEniSlave(EcEniSlave.EFeature.ESoe))
            {
                var modifierSoe = new EcSlaveCfgSoe.Modifier(src, dst);
                EcEniEngine.EcListHelper.Update(modifierSoe, new EcSlaveCfgSoe.ItemListInitCmd(src.SoeData.InitCmds), new EcEniSlaveSoe.ItemListInitCmd(dst.SoeData.InitCmds));
                dst.Device.VerifyUpdateDependencies(false);
            }
            #endregion

            #region AoeData
            if (src.IsSupportedByEniSlave(EcEniSlave.EFeature.EAoe))
            {
                if (EcSlaveCfgAoe.SettingsChanged(src.AoeData.Settings, EcSlaveCfgAoe.CreateSettings(dst)))
                {
                    dst.AoeData.Write(src.EniSlave.AoeData.Settings);
                }
                var modifierAoe = new EcSlaveCfgAoe.Modifier(src, dst);
                EcEniEngine.EcListHelper.Update(modifierAoe, new EcSlaveCfgAoe.ItemListInitCmd(src.AoeData.InitCmds), new EcEniSlaveAoe.ItemListInitCmd(dst.AoeData.InitCmds));
                dst.Device.VerifyUpdateDependencies(false);
            }
            #endregion

            #region EoeData
            if (src.IsSupportedByEniSlave(EcEniSlave.EFeature.EEoe))
            {
                if (EcSlaveCfgEoe.SettingsChanged(src.EoeData.Settings, EcSlaveCfgEoe.CreateSettings(src, dst)))
                {
                    dst.EoeData.Write(src.EniSlave.EoeData.Settings);
                    dst.Device.VerifyUpdateDependencies(false);
                }
            }
            #endregion

            // Configured variables and alias lists are reconciled last, after every other section.
            var modifierVars = new EcSlaveCfgVariables.Modifier(src, dst);
            EcEniEngine.EcListHelper.Update(modifierVars, new EcSlaveCfgVariables.ItemListVariable(src.VariablesData.ConfigVariables), new EcEniSlaveVariables.ItemListVariable(dst.VariablesData.Variables));

            var modifierAliasVars = new EcSlaveCfgVariables.ModifierAliasList(src, dst);
            EcEniEngine.EcListHelper.Update(modifierAliasVars, new EcSlaveCfgVariables.ItemListAliasVariable(src.VariablesData.ConfigAliasList), new EcEniSlaveVariables.ItemListAliasVariable(dst.VariablesData.AliasList));
        }

        /// <summary>
        /// Marks one slave for a fresh build from ESI on the next Rebuild and flags the image
        /// dirty, which is what lets AutoRebuild act.
        /// </summary>
        internal void SetSlaveDirty(EcSlave slave)
        {
            FindSlaveCacheEntry(slave).Rebuild = true;
            IsDirty = true;
        }
    }
}
