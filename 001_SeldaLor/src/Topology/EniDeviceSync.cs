using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;

using App.Outline;
using EcEniEngine;
using SeldaLor.UpgradeV30.SeldaLor;
using EcResources.Logger;
using EcSlaveCfgSettings = SeldaLor.EcSlaveCfgSettings;


namespace Topology
{

    /// <summary>
    /// Writes device cfg data to ENI class structure
    /// </summary>
    class EniDeviceSync
    {
        #region [Members]

        /// <summary>
        /// The ec device as source for data to write
        /// </summary>
        private readonly EcDevice device;

        /// <summary>
        /// Cached ENI slave information to get more performance during ENI writing
        /// </summary>
        private Dictionary<EcEniSlave, EcSlave> eniSlaveCache;

        /// <summary>
        /// slaves that were changed and need update
        /// </summary>
        private readonly Dictionary<EcSlave, SlaveMapEntry> slaveCache;

        private ConfigHandle eniConfig;
        private ConfigHandle GetEni() { return this.eniConfig; }
        private void SetEni(ConfigHandle value) { this.eniConfig = value; }

        private bool isStructureDirty;
        internal bool GetIsStructureDirty() { return this.isStructureDirty; }
        internal void SetIsStructureDirty(bool value) { this.isStructureDirty = value; }

        private bool isSyncRequired;
        public bool GetIsSyncRequired() { return this.isSyncRequired; }

        private void SetIsSyncRequired(bool value) { this.isSyncRequired = value; }

        #endregion


        #region [Constructor]

        /// <summary>
        /// Initializes a new instance of the <see cref="EniDeviceSync"/> class
        /// </summary>
        /// <param name="dev">The ec device as source for data to write</param>
        public EniDeviceSync(EcDevice dev)
        {
            if (EcResources.Logger.InternalError.AssertArgument(dev != null, "dev"))
            {
                throw new ArgumentNullException("dev");
            }

            this.device = dev;
            this.eniSlaveCache = new Dictionary<EcEniSlave, EcSlave>();
            this.slaveCache = new Dictionary<EcSlave, SlaveMapEntry>();
            this.SetIsStructureDirty(true);
        }
        #endregion

        #region [Set Master Data]
        /// <summary>
        /// Set ENI master data
        /// </summary>
        /// <param name="eniMaster">Eni master data object</param>
        private void SetMasterData(ConfigHandle eniMaster)
        {
            // avoid overwriting unused properties (e.g. not supported)
            if (!string.IsNullOrEmpty(this.device.Emi.MasterGrp[00].Value))
            {
                eniMaster.GetMasterSettings().SetRedundancy(this.device.Emi.MasterGrp[00].GetAsBoolean(EcEmiProperty.EObject.EValue));
            }

            if (!string.IsNullOrEmpty(this.device.Emi.MasterGrp[01].Value))
            {
                eniMaster.GetMasterSettings().SetMasterOptions((ConfigHandle.MasterOptions)this.device.Emi.MasterGrp[01].GetAsUint32(EcEmiProperty.EObject.EValue));
            }

            if (!string.IsNullOrEmpty(this.device.Emi.MasterGrp[02].Value))
            {
                eniMaster.GetMasterSettings().SetDeviceOptions((ConfigHandle.DeviceOptions)this.device.Emi.MasterGrp[02].GetAsUint32(EcEmiProperty.EObject.EValue));
            }

            if (!string.IsNullOrEmpty(this.device.Emi.MasterGrp[03].Value))
            {
                eniMaster.GetMasterSettings().SetByteAlignProcessImage(this.device.Emi.MasterGrp[03].GetAsBoolean(EcEmiProperty.EObject.EValue));
            }

            if (!string.IsNullOrEmpty(this.device.Emi.MasterGrp[04].Value))
            {
                eniMaster.GetMasterSettings().SetWordAlignFrames(this.device.Emi.MasterGrp[04].GetAsBoolean(EcEmiProperty.EObject.EValue));
            }

            if (!string.IsNullOrEmpty(this.device.Emi.MasterGrp[05].Value))
            {
                eniMaster.GetMasterSettings().SetEtherTypeUdp(this.device.Emi.MasterGrp[05].GetAsBoolean(EcEmiProperty.EObject.EValue));
            }

            eniMaster.GetMasterSettings().SetDcSupported(this.device.Emi.DcGrp.Visible);

            // A feature that is set and turned off adds its flag to the master settings; a feature
            // turned on or not set leaves the flags as they are.
            if (!string.IsNullOrEmpty(this.device.Emi.FeaturesGrp[00].Value))
            {
                if (!this.device.Emi.FeaturesGrp[00].GetAsBoolean(EcEmiProperty.EObject.EValue))
                {
                    ConfigHandle.MasterSettings settings = eniMaster.GetMasterSettings();
                    settings.SetDisabledProtocols(settings.GetDisabledProtocols() | ConfigHandle.DisabledProtocols.a);
                }
            }

            if (!string.IsNullOrEmpty(this.device.Emi.FeaturesGrp[01].Value))
            {
                if (!this.device.Emi.FeaturesGrp[01].GetAsBoolean(EcEmiProperty.EObject.EValue))
                {
                    ConfigHandle.MasterSettings settings = eniMaster.GetMasterSettings();
                    settings.SetDisabledProtocols(settings.GetDisabledProtocols() | ConfigHandle.DisabledProtocols.B);
                }
            }

            if (!string.IsNullOrEmpty(this.device.Emi.FeaturesGrp[02].Value))
            {
                if (!this.device.Emi.FeaturesGrp[02].GetAsBoolean(EcEmiProperty.EObject.EValue))
                {
                    ConfigHandle.MasterSettings settings = eniMaster.GetMasterSettings();
                    settings.SetDisabledProtocols(settings.GetDisabledProtocols() | ConfigHandle.DisabledProtocols.b);
                }
            }

            if (!string.IsNullOrEmpty(this.device.Emi.FeaturesGrp[03].Value))
            {
                if (!this.device.Emi.FeaturesGrp[03].GetAsBoolean(EcEmiProperty.EObject.EValue))
                {
                    ConfigHandle.MasterSettings settings = eniMaster.GetMasterSettings();
                    settings.SetDisabledProtocols(settings.GetDisabledProtocols() | ConfigHandle.DisabledProtocols.C);
                }
            }

            if (!string.IsNullOrEmpty(this.device.Emi.FeaturesGrp[04].Value))
            {
                if (!this.device.Emi.FeaturesGrp[04].GetAsBoolean(EcEmiProperty.EObject.EValue))
                {
                    ConfigHandle.MasterSettings settings = eniMaster.GetMasterSettings();
                    settings.SetDisabledProtocols(settings.GetDisabledProtocols() | ConfigHandle.DisabledProtocols.c);
                }
            }

            // forced update of eni master to avoid e.g. crashes because of missing slave index
            eniMaster.SetMasterSettings(eniMaster.GetMasterSettings(), false);
        }
        #endregion

        #region [Get Cached Eni Slave]

        /// <summary>
        /// Gets the eni slave.
        /// </summary>
        /// <param name="eniSlave">The eni slave.</param>
        /// <returns>requested EcSlave object. null in case of error</returns>
        public EcSlave FindSlaveForEniSlave(EcEniSlave eniSlave)
        {
            if (EcResources.Logger.InternalError.Assert(eniSlave != null, "ENI slave null"))
            {
                return null;
            }

            // verify that values matches with current dependency tree structure
            // if not, re-calculate dependencies on top of ENI source
            if (this.GetIsSyncRequired())
            {
                this.ResolvePendingSync();

                // After a sync the ENI slave objects may have been replaced, so the caller's
                // instance is looked up again in the new cache by address, or by the root flag for
                // the root slave.
                uint address = eniSlave.Address;
                List<EcEniSlave> eniSlaves = (from entry in this.eniSlaveCache select entry.Key).ToList();
                eniSlave = eniSlave.IsRootSlave
                    ? eniSlaves.FirstOrDefault(s => s.IsRootSlave)
                    : eniSlaves.FirstOrDefault(s => s.Address == address);

                if (EcResources.Logger.InternalError.Assert(eniSlave != null, string.Format("ENI slave with uniqueID=0x{0:X8} null", address)))
                {
                    return null;
                }
            }

            // get unique ENI slave
            if (eniSlave.IsRootSlave)
            {
                // The root slave is found by its flag rather than by key, because each update
                // creates a new root ENI slave instance.
                return (from entry in this.eniSlaveCache where entry.Key.IsRootSlave select entry.Value).FirstOrDefault();
            }

            // check if slave is available
            if (!this.eniSlaveCache.ContainsKey(eniSlave))
            {
                return null;
            }

            // get eni slave
            return this.eniSlaveCache[eniSlave];
        }

        #endregion

        #region [Static Members]

        /// <summary>
        /// Gets the underlaying master of slave
        /// </summary>
        /// <param name="slave">The slave.</param>
        /// <returns>requested master. null in case of error</returns>
        public static EcSlave GetParentSlave(EcSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "dev"))
            {
                return null;
            }

            // get corresponding eni slave
            EcEniSlave eniSlave = slave.Device.GetEniManager().FindEniSlave(slave);

            // A slave without an ENI slave or without a parent yields null; only slaves linked
            // under a master have a parent slave.
            if (eniSlave == null || eniSlave.Parent == null)
            {
                // there is no parent and therefore not underlaying master
                return null;
            }

            // return master ec slave object
            return slave.Device.GetEniManager().FindSlaveForEniSlave(eniSlave.Parent);
        }

        /// <summary>
        /// Determines whether the specified slave belongs to ethernet configuration
        /// </summary>
        /// <param name="slave">The slave.</param>
        /// <returns>True if it belongs to ethernet configuration. Otherwise false</returns>
        public static bool HasRootParent(EcSlave slave)
        {
            // get underlaying master
            EcSlave master = EniDeviceSync.GetParentSlave(slave);

            // check if master is root slave and thus 'false'
            return (master != null && master.IsRootSlave);
        }
        #endregion

        #region [Public Utility Methods]

        /// <summary>
        /// Gets the connected ec master slave
        /// </summary>
        /// <returns>requested master slave. null in case of error</returns>
        public EcSlave FindConfiguredSlave()
        {
            // check ENI object because it will be created by update dependencies in case of null
            if (EcResources.Logger.InternalError.AssertArgument(this.GetEni() != null, "Eni"))
            {
                return null;
            }

            // verify that values matches with current dependency tree structure
            // if not, re-calculate dependencies on top of ENI source
            this.ResolvePendingSync();

            // check if master was created
            if (this.GetEni().GetRootSlave() == null)
            {
                return null;
            }

            // get corresponding ec slave of master =disabled=
            return (from s in this.device.Slaves where this.IsMasterSlave(s) select s).FirstOrDefault();
        }

        /// <summary>
        /// Gets the eni file ready slave objects 
        /// </summary>
        /// <returns>ready slave objects</returns>
        public ConfigHandle GetConfigSynced()
        {
            // verify that values matches with current dependency tree structure
            // if not, re-calculate dependencies on top of ENI source
            this.ResolvePendingSync();

            return this.GetEni();
        }

        /// <summary>
        /// Gets The eni slave by a given unique id.
        /// </summary>
        /// <param name="uniqueId">Unique id.</param>
        /// <returns>requested slave. null in case of error</returns>
        public EcEniSlave FindEniSlaveByUniqueId(uint uniqueId)
        {
            // check ENI object because it will be created by update dependencies in case of null
            if (EcResources.Logger.InternalError.AssertArgument(this.GetEni() != null, "Eni"))
            {
                return null;
            }

            // verify that values matches with current dependency tree structure
            // if not, re-calculate dependencies on top of ENI source
            this.ResolvePendingSync();

            // find corresponding ec slave object
            EcSlave foundSlave = (from s in this.device.Slaves where s.UniqueId == uniqueId select s).FirstOrDefault();
            if (foundSlave == null)
            {
                return null;
            }

            // get appropriate eni object
            return (from eniEntry in this.GetEni().GetSlaves() where eniEntry.Address == foundSlave.Address select eniEntry).FirstOrDefault();
        }

        /// <summary>
        /// Get The eni slave by ec slave object
        /// </summary>
        /// <param name="slave">Ec slave object</param>
        /// <returns>requested slave. null in case of error</returns>
        public EcEniSlave FindEniSlave(EcSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave"))
            {
                return null;
            }
            // check ENI object because it will be created by update dependencies in case of null
            if (EcResources.Logger.InternalError.AssertArgument(this.GetEni() != null, "Eni"))
            {
                return null;
            }

            // verify that values matches with current dependency tree structure
            // if not, re-calculate dependencies on top of ENI source
            this.ResolvePendingSync();

            // root slave can be found a little bit faster
            if (slave.IsRootSlave)
            {
                return this.GetEni().GetRootSlave();
            }

            // get appropriate eni object
            return (from eniEntry in this.GetEni().GetSlaves() where eniEntry.Address == slave.Address select eniEntry).FirstOrDefault();
        }

        /// <summary>
        /// Gets all ec slave objects
        /// </summary>
        /// <returns>all slave objects present in ENI structure</returns>
        public List<EcSlave> GetSlavesInEniOrder()
        {
            // check ENI object because it will be created by update dependencies in case of null
            if (EcResources.Logger.InternalError.AssertArgument(this.GetEni() != null, "Eni"))
            {
                return null;
            }

            ReadOnlyCollection<EcSlave> slaves = this.device.Slaves;
            List<EcSlave> result = new List<EcSlave>();
            // Slaves appear in ENI order; ENI slaves without a device slave at the same address
            // are skipped.
            foreach (EcEniSlave eniSlave in this.GetEni().GetAllSlaves())
            {
                SeldaLor.UpgradeV30.SeldaLor.EcSlave slave = (from s in slaves where s.GetEniSlave().Address == eniSlave.Address select s).FirstOrDefault();
                if (slave != null)
                {
                    result.Add(slave);
                }
            }
            return result;
        }

        /// <summary>
        /// Sorts the specified slave list according to eni order
        /// </summary>
        /// <param name="entrys">The entrys.</param>
        public void ReorderSlaves(List<EcSlave> entrys)
        {
            // check input
            if (EcResources.Logger.InternalError.AssertListArgument(entrys, "entrys"))
            {
                return;
            }

            // check ENI object because it will be created by update dependencies in case of null
            if (EcResources.Logger.InternalError.AssertArgument(this.GetEni() != null, "Eni"))
            {
                return;
            }

            // save current order to copy array
            SeldaLor.UpgradeV30.SeldaLor.EcSlave[] entryArrary = entrys.ToArray();

            // Sort according to eni order
            entrys.Clear();
            foreach (EcEniSlave eniSlave in this.GetEni().GetAllSlaves())
            {
                SeldaLor.UpgradeV30.SeldaLor.EcSlave slave = (from s in entryArrary where (s.GetEniSlave().Address == eniSlave.Address) select s).FirstOrDefault();

                if (slave != null)
                {
                    entrys.Add(slave);
                }
            }

            // check if there are some entries that are not present in ENI order
            // e.g. after new scan everything in front of master
            foreach (SeldaLor.UpgradeV30.SeldaLor.EcSlave slaveToAdd in entryArrary)
            {
                if (!entrys.Any(s => s.GetEniSlave().Address == slaveToAdd.Address))
                {
                    entrys.Add(slaveToAdd);
                }
            }
        }

        #endregion

        #region [Conversion Methods]

        /// <summary>
        /// Create and initialize default eni slave for a given ec slave
        /// </summary>
        /// <param name="slave">Ec Slave</param>
        /// <returns>initialized eni slave. null in case of error</returns>
        public EcEniSlave CopyEniSlave(EcSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave"))
            {
                return null;
            }

            // set cached esi dir as second priority, because esi folder option has first priority and "not set" by default
            this.GetEni().GetSession().CopyModulesCache(slave.GetEniSlave().GetEniDocument().GetSession());

            // backup eni.Enabled because it will be temporarily set to false by eni.CreateSlave()
            ConfigHandle tempEni = slave.GetEniSlave().GetEniDocument();

            // create default eni slave
            ConfigHandle.Attach(slave.GetEniSlave(), this.GetEni());
            EcEniSlave eniSlave = slave.GetEniSlave().Copy();


            // restore original eni object
            ConfigHandle.Attach(slave.GetEniSlave(), tempEni);
            return eniSlave;
        }

        /// <summary>
        /// Convert list of eni slave to device slaves
        /// </summary>
        /// <param name="entrys">List of eni slaves</param>
        /// <returns>List of ec slaves with corresponding address</returns>
        public IEnumerable<EcSlave> ToDeviceSlaves(IEnumerable<EcEniSlave> entrys)
        {
            if (EcResources.Logger.InternalError.AssertListArgument(entrys, "entrys"))
            {
                return null;
            }

            // check null
            if (entrys == null)
            {
                return null;
            }

            // create list
            EcDevice dev = this.device;
            List<EcSlave> slaves = new List<EcSlave>();
            foreach (EcEniSlave eniSlave in entrys)
            {
                SeldaLor.UpgradeV30.SeldaLor.EcSlave slave = (from s in dev.Slaves where s.Address == eniSlave.Address select s).FirstOrDefault();

                if (slave != null)
                {
                    slaves.Add(slave);
                }
            }
            return slaves;
        }

        /// <summary>
        /// Convert list of ec slaves to eni slaves
        /// </summary>
        /// <param name="entrys">List of ec slaves</param>
        /// <returns>List of eni slaves corresponding with address</returns>
        public IEnumerable<EcEniSlave> ToDeviceSlaves(IEnumerable<EcSlave> entrys)
        {
            // check null
            if (entrys == null)
            {
                return null;
            }

            // create list
            List<EcEniSlave> eniSlaves = new List<EcEniSlave>();
            foreach (EcSlave slave in entrys)
            {
                // get corresponding eni entry
                EcEniSlave eniSlave = this.FindEniSlave(slave);
                if (eniSlave != null)
                {
                    eniSlaves.Add(eniSlave);
                }
            }
            return eniSlaves;
        }
        #endregion

        #region [Save Methods]

        /// <summary>
        /// Saves eni to specified stream
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <returns>True if save operation successed. Otherwise false</returns>
        public bool LoadFromStream(Stream stream)
        {
            // check inputs
            if (EcResources.Logger.InternalError.AssertArgument(stream != null, "stream"))
            {
                return false;
            }

            // check ENI object because it will be created by update dependencies in case of null
            if (EcResources.Logger.InternalError.AssertArgument(this.GetEni() != null, "Eni"))
            {
                return false;
            }

            // update dependencies before saving
            this.UpdateDependencies(false);

            // save eni to stream
            return this.GetEni().GenerateEni(stream);
        }

        /// <summary>
        /// Sets all slave configuration settings to eni object
        /// </summary>
        /// <returns>True if succeed. Otherwise false</returns>
        public bool BuildTreeFromConfig()
        {
            // check ENI object because it will be created by update dependencies in case of null
            if (EcResources.Logger.InternalError.AssertArgument(this.GetEni() != null, "Eni"))
            {
                return false;
            }
            // The modified flag is reset before the tree is rebuilt from the ENI's own settings.
            this.GetEni().SetDirty(false);

            // get settings source
            ConfigHandle.TopologyLinkList settingsSource = ConfigHandle.TopologyLinkList.Create(this.GetEni());

            return this.BuildTree(settingsSource);
        }

        /// <summary>
        /// Write settings from stream to eni object
        /// </summary>
        /// <param name="settingsSource">Settings source</param>
        /// <returns>True if succeed. Otherwise false</returns>
        public bool BuildTree(ConfigHandle.TopologyLinkList settingsSource)
        {

            // check inputs
            if (EcResources.Logger.InternalError.AssertArgument(settingsSource != null, "settingsSource"))
            {
                return false;
            }

            // create new tree object as workspace
            SeldaLor.UpgradeV30.SeldaLor.EcTree vec = new SeldaLor.UpgradeV30.SeldaLor.EcTree();

            // iterate through all script entries
            foreach (ConfigHandle.TopologyLinkList.TopologyLink scriptEntry in settingsSource.GetLinks())
            {
                // store result of GetParrentObject
                EcTreeDevice ecSrc = null;

                // search the src
                if (scriptEntry.GetKind() == ConfigHandle.TopologyLinkList.LinkKind.B)
                {
                    // root slave
                    ecSrc = this.device;
                }
                else if (scriptEntry.GetKind() == ConfigHandle.TopologyLinkList.LinkKind.a)
                {
                    // search for master
                    SeldaLor.UpgradeV30.SeldaLor.EcSlave ec = (from s in this.device.Slaves where s.Address == scriptEntry.GetParentAddress() select s).FirstOrDefault();
                    if (ec == null)
                    {
                        continue;
                    }
                    ecSrc = ec;
                }

                // search for appropriate slave object
                SeldaLor.UpgradeV30.SeldaLor.EcSlave slave = (from s in this.device.Slaves where s.Address == scriptEntry.GetAddress() select s).FirstOrDefault();

                // check result
                if (slave != null)
                {
                    // distinguish special cases
                    // master
                    if (scriptEntry.GetKind() == ConfigHandle.TopologyLinkList.LinkKind.b)
                    {
                        // attach root slave
                        SeldaLor.UpgradeV30.SeldaLor.EcSlave.SlavePort.PortName portName = SeldaLor.UpgradeV30.SeldaLor.EcSlave.SlavePort.PortName.EPortUndef;
                        uint[] typeData = new uint[] { vec.GenNextGroupId(SeldaLor.UpgradeV30.SeldaLor.EcTree.EntryType.EHcSlave), uint.MaxValue, (uint)portName };
                        vec.Add(new SeldaLor.UpgradeV30.SeldaLor.EcTree.Entry()
                        {
                            Dst = this.device,
                            Src = slave,
                            Type = SeldaLor.UpgradeV30.SeldaLor.EcTree.EntryType.EHcSlave,
                            TypeDataAsUintArray = typeData
                        });
                        continue;
                    }

                    // slave (normal case)
                    uint port = SeldaLor.UpgradeV30.SeldaLor.EcTree.PortNameToPort(scriptEntry.GetParentPort());
                    // Entries whose port name maps to uint.MaxValue are skipped instead of being
                    // linked.
                    if (port == uint.MaxValue)
                    {
                        continue;
                    }
                    vec.Add(ecSrc, slave, port);
                }
            }

            // set new tree and create dependencies on top of it
            this.device.Tree = vec;
            this.device.UpdateDependencies(false);

            return true;
        }
        #endregion

        #region [Update Dependencies]

        /// <summary>
        /// Check if dependency update is needed and invoke update
        /// </summary>
        public void ResolvePendingSync()
        {
            // A sync runs only when the structure is dirty and a slave has been marked for update;
            // the structure-dirty flag is never cleared by this code.
            if (!this.GetIsStructureDirty())
            {
                return;
            }

            if (!this.GetIsSyncRequired())
            {
                return;
            }

            this.UpdateDependencies(false);
        }

        /// <summary>
        /// Creates and initiates the eni master. Created instance always mark as ROOT slave
        /// </summary>
        /// <returns>Slave with ESI default values</returns>
        private EcSlave CreateRootSlave(ConfigHandle eni)
        {
            // set default eni slave of device
            this.device.SetDefaultEniSlave(eni.GetRootSlave());

            // create rootslave
            EcSlave rootSlave = EcSlave.CreateFromEniSlave(this.device, eni.GetRootSlave());
            // The root slave always gets unique id 0 and the default port physics before init, and
            // takes the ENI master name as its display name.
            rootSlave.IsRootSlave = true;
            rootSlave.UniqueId = 0;

            // default port physics
            rootSlave.GetEniSlave().ParsePortPhysics("YYYY");

            // perform init
            rootSlave.Init();

            // set name to master name as display string
            rootSlave.GetEniSlave().Name = eni.GetName();

            return rootSlave;
        }

        /// <summary>
        /// Complete update of all references of ENI and EC3D objects
        /// Each slave item that has modified tracking value (see: MarkSlaveForUpdate) 
        /// will be updated. Direct infuence to difference value represantation.
        /// </summary>
        /// <returns>True if succeeded. Otherwise false</returns>
        public bool UpdateDependencies(bool forceUpdate = false)
        {
            // we need to confirm that we are working in the insideThread
            if (!EcDevice.CheckThreadAccess())
            {
                return false;
            }

            this.device.GetProjectFile().RaiseCoreCode(SeldaLorCode.EStatUpdateDependenciesStarted, this.device);
            // A forced update marks every slave dirty, so every ENI slave is rebuilt instead of
            // taken from the cache.
            if (forceUpdate)
            {
                foreach (EcSlave slave in this.device.Slaves)
                {
                    this.MarkSlaveForUpdate(slave);
                }
            }

            // get (known) root slave
            ConfigHandle eni = ConfigHandle.CreateWithDevice(this.device.GetSlaveRepository());
            // Without an ENI object from the slave repository nothing is built and the previous
            // state stays untouched.
            if (eni == null)
            {
                return false;
            }

            // mapping ec slaveobject to eni slave
            Dictionary<EcSlave, EcEniSlave> mapEcEmiSlaveToEniSlave = new Dictionary<EcSlave, EcEniSlave>();
            Dictionary<EcEniSlave, EcSlave> mapEniSlaveToEcSlave = new Dictionary<EcEniSlave, EcSlave>();

            try
            {
                this.SetMasterData(eni); // fill eni master group
                eni.SetName(this.device.Name); // set master name as display name

                // initialize master with settings from ComponentInfo
                EcDeviceCfgSettings.WriteToNative(this.device.SettingsData.Settings, eni.GetMasterSettings());
                eni.SetMasterSettings(eni.GetMasterSettings(), false); // update modifications now (only settings that changed)

                // Trace variables are cleared first so the list matches the device trace data
                // exactly.
                eni.GetTrace().Clear();
                foreach (EcDeviceCfgTraceData.Variable traceVariable in this.device.TraceData.Variables)
                {
                    eni.GetTrace().Add(EcDeviceCfgTraceData.ToNativeArg(traceVariable));
                }

                // create (default) master (root slave) 
                EcSlave rootSlave = this.CreateRootSlave(eni);
                mapEcEmiSlaveToEniSlave.Add(rootSlave, eni.GetRootSlave());
                mapEniSlaveToEcSlave.Add(eni.GetRootSlave(), rootSlave);

                // create cache element for slave
                Dictionary<EcSlave, EcEniSlave> cacheEcSlaveAndEniSlave = new Dictionary<EcSlave, EcEniSlave>();

                // iterate over all slaves in tree
                foreach (EcTreeDevice child in this.device.Children)
                {
                    SeldaLor.UpgradeV30.SeldaLor.EcSlave slave = child as SeldaLor.UpgradeV30.SeldaLor.EcSlave;

                    // Slaves in a disabled or disconnected subtree get no ENI slave and so never
                    // enter the maps; they are collected into the disabled and unconnected lists
                    // further down.
                    if (slave != null && !this.device.Tree.IsSubTreeMember(child, EcTree.EntryType.EDisabled) && !this.device.Tree.IsSubTreeMember(child, EcTree.EntryType.EDisconnected))
                    {
                        eni.GetSession().CopyModulesCache(slave.GetEniSlave().GetEniDocument().GetSession());

                        slave.GetEniSlave().GetEniDocument().SetDirty(false);

                        // search cache for device
                        SlaveMapEntry cacheElement = this.GetCacheElement(slave);

                        // Create new Eni Entry or use it from the cache? 
                        // In special cases the ENI object can be 'null' 
                        // even if the cached element has been found.
                        if (cacheElement.GetIsDirty() || cacheElement.GetEniSlave() == null)
                        {
                            cacheElement.SetEniSlave(this.CreateDefaultEniSlave(eni, slave));
                            cacheElement.GetEniSlave().Name = slave.Name;
                            cacheElement.GetEniSlave().Address = slave.Address;

                            cacheEcSlaveAndEniSlave.Add(slave, cacheElement.GetEniSlave());
                            cacheElement.SetIsDirty(false);
                        }
                        else
                        {
                            // copy and patch eni master
                            ConfigHandle.Attach(cacheElement.GetEniSlave(), eni);

                            // remove all state data
                            cacheElement.GetEniSlave().ResetGroupSettings();
                            cacheElement.GetEniSlave().ResetPhysicalTreeNode();
                        }

                        mapEcEmiSlaveToEniSlave.Add(slave, cacheElement.GetEniSlave());
                        mapEniSlaveToEcSlave.Add(cacheElement.GetEniSlave(), slave);
                    }
                }

                // do not continue if there is no slave at all
                if (mapEcEmiSlaveToEniSlave.Count > 0)
                {
                    foreach (EcTree.Entry treeEntry in this.device.Tree.SortedEntries)
                    {
                        // only of type master, slave or hc-slave will be used here
                        if (treeEntry.Type != EcTree.EntryType.EMaster
                            && treeEntry.Type != EcTree.EntryType.ESlave
                            && treeEntry.Type != EcTree.EntryType.EHcSlave)
                        {
                            // The loop stops at the first entry that is not master, slave or
                            // hc-slave rather than skipping it, which relies on SortedEntries
                            // putting these three types ahead of all other types.
                            break;
                        }

                        SeldaLor.UpgradeV30.SeldaLor.EcSlave slave = treeEntry.Src as SeldaLor.UpgradeV30.SeldaLor.EcSlave;

                        if (slave != null)
                        {
                            // A slave whose destination is the device itself is a top-level node:
                            // a plain entry becomes a master of the ENI, while an hc-slave entry
                            // is attached as a detached hc node.
                            if (treeEntry.Dst == this.device && treeEntry.Type != EcTree.EntryType.EHcSlave)
                            {
                                // add as master (plugged into the root slave)
                                eni.GetRootSlave().AppendSlave(mapEcEmiSlaveToEniSlave[slave]);
                                eni.AddSlave(mapEcEmiSlaveToEniSlave[slave], false);
                            }
                            else if (treeEntry.Dst == this.device && treeEntry.Type == EcTree.EntryType.EHcSlave)
                            {
                                // add as detached hc node
                                mapEcEmiSlaveToEniSlave[slave].AddAsDetachedHcNode();
                            }
                            else if (treeEntry.Dst is SeldaLor.UpgradeV30.SeldaLor.EcSlave parentSlave)
                            {
                                // linkage EtherCAT in dependency tree
                                if (parentSlave.IsRootSlave)
                                {
                                    // overwrite link information
                                    parentSlave = rootSlave;
                                }

                                // AppendSlave is first called with true and only when that returns
                                // true is it called again with false; the second call depends on
                                // the first succeeding, so the order of the two calls must be
                                // kept.
                                if (mapEcEmiSlaveToEniSlave[parentSlave].AppendSlave(mapEcEmiSlaveToEniSlave[slave], EcTree.EniPortNameFromPort(treeEntry.TypeDataAsUint), true))
                                {
                                    mapEcEmiSlaveToEniSlave[parentSlave].AppendSlave(mapEcEmiSlaveToEniSlave[slave], EcTree.EniPortNameFromPort(treeEntry.TypeDataAsUint), false);
                                }
                            }
                        }
                    }
                }


                // flag must be stored locally
                // w8 reason: append slave will do a modification and device will be set to dirty!
                bool updateFlag = eni.GetSession().HideErrors;

                // store current update count to restore later on
                ConfigHandle.UpdateMode updated = eni.GetUpdateMode();

                // disable forced modification updates 
                // prevents extremly slow behavior
                eni.GetSession().HideErrors = true;
                eni.SetDirty(false);

                // copy all XML data from ec slaves to eni slave clones
                foreach (KeyValuePair<EcSlave, EcEniSlave> kvp in cacheEcSlaveAndEniSlave)
                {
                    EniDeviceSync.WriteSlaveConfig(kvp.Key, kvp.Value);
                }

                // now fill missing slave configuration
                eni.SetDirty(false);

                // reset update flag
                eni.GetSession().HideErrors = updateFlag;

                // restore modification count               
                eni.SetUpdateMode(updated);

                // get ENI groups and check if any member list is available
                // e.g. comes from project file and has been updated before dependencies created
                // !! consider the alias devices after the appendslave 
                List<EcSlave> slaves = (from s in mapEcEmiSlaveToEniSlave select s.Key).ToList();
                foreach (EcDeviceCfgGroups.Group group in this.device.GroupsData.Groups)
                {
                    // A group is written only when its first member is among the mapped slaves,
                    // and the ENI group refers to that member; a group with an empty member list
                    // is skipped.
                    EcSlave groupMember = group.Members.Count > 0 ? slaves.FirstOrDefault(s => s.UniqueId == group.Members[0]) : null;
                    if (groupMember != null)
                    {
                        // create slave group that refers to eni master
                        ConfigHandle.EniGroup saveGroup = new ConfigHandle.EniGroup();
                        saveGroup.Head = mapEcEmiSlaveToEniSlave[groupMember];
                        saveGroup.MemberCount = (uint)group.Members.Count;

                        // save group
                        saveGroup.PinGroup = group.PinGroup;
                        // The flag set here is true only when the PDI input and output offsets
                        // differ.
                        saveGroup.HasPdiOffsets = group.PdiInOffset != group.PdiOutOffset;
                        saveGroup.PdiOffset = group.PdiInOffset;
                        saveGroup.PdiInOffset = group.PdiInOffset;
                        saveGroup.PdiOutOffset = group.PdiOutOffset;
                        saveGroup.HcIdent = group.HcIdentificationValue;
                        saveGroup.Name = group.Name;
                        saveGroup.MsuId = group.MsuId;
                        saveGroup.TaskId = group.TaskId;
                        eni.AddGroup(saveGroup, false);
                    }
                }

                // delete all existing copy links
                eni.GetTopo().Clear();

                // save copy link
                foreach (EcDeviceCfgSlaveToSlave.CopyLink scLink in this.device.SlaveToSlaveData.CopyLinks)
                {
                    EcSlave src = (from s in this.device.Slaves where s.UniqueId == scLink.Src.UniqueId select s).FirstOrDefault();
                    EcSlave dst = (from s in this.device.Slaves where s.UniqueId == scLink.Dst.UniqueId select s).FirstOrDefault();

                    {
                        if (src != null && dst != null)
                        {
                            // get source and dest copy link. Warning: dstEni can be null
                            EcEniSlave srcEni = (from eniEntry in eni.GetSlaves() where eniEntry.Address == src.Address select eniEntry).FirstOrDefault();
                            EcEniSlave dstEni = (from eniEntry in eni.GetSlaves() where eniEntry.Address == dst.Address select eniEntry).FirstOrDefault();

                            // A copy link is written only when both its source and destination
                            // slave exist on the device and both are present in the ENI slave
                            // list; other links are dropped silently.
                            if (srcEni != null && dstEni != null)
                            {
                                eni.GetTopo().Add(srcEni, dstEni, scLink.Src.BitOffset, scLink.Dst.BitOffset, scLink.BitSize,
                                    scLink.IsReadOnly, false);
                            }
                        }
                    }
                }

                // save cyclic cfg
                eni.GetSlaveConfigSync().Entries.Clear();
                foreach (EcDeviceCfgCyclicTasks.MasterSyncUnit msu in this.device.CyclicTasksData.MasterSyncUnits)
                {
                    eni.GetSlaveConfigSync().Entries.Add(EcDeviceCfgCyclicTasks.ConvertSyncUnitToEni(msu));
                }

                eni.GetSlaveConfigSync().Mappings.Clear();
                foreach (EcDeviceCfgCyclicTasks.SyncUnitPair sup in this.device.CyclicTasksData.SyncUnitPairs)
                {
                    eni.GetSlaveConfigSync().Mappings.Add(EcDeviceCfgCyclicTasks.ConvertSyncUnitPairToEni(sup));
                }

                eni.GetSlaveConfigSync().ApplyToEngine(eni.GetSlaveConfigSync().Entries, eni.GetSlaveConfigSync().Mappings, false);

                // Handle disabled slaves
                this.device.DisabledSlaves.Clear();
                if (this.device.Tree.Entries.Count > 0)
                {
                    // Every entry in the subtree under a disabled entry is added, so slaves
                    // attached behind a disabled slave are treated as disabled too.
                    foreach (EcTree.Entry disabledEntry in (from entry in this.device.Tree.Entries where entry.Type == EcTree.EntryType.EDisabled select entry).ToList())
                    {
                        // add all attached elements also
                        foreach (EcTree.Entry subEntry in this.device.Tree.BuildSubTree(disabledEntry).Entries)
                        {
                            // The cast yields null for any subtree entry whose source is not a
                            // slave, and that null is added to the list as is.
                            this.device.DisabledSlaves.Add(subEntry.Src as SeldaLor.UpgradeV30.SeldaLor.EcSlave);
                        }
                    }
                }

                // Handle unconnected slaves
                // clear list before filling
                this.device.UnconnectedSlaves.Clear();
                // An ENI slave is counted as unconnected when it is not the root, not disabled and
                // did not end up in the ENI slave list, i.e. no tree entry linked it to a master.
                if (this.device.Tree.Entries.Count > 0 || mapEniSlaveToEcSlave.Count > 1)
                {
                    //verify that the list is not empty
                    foreach (KeyValuePair<EcEniSlave, EcSlave> kvp in mapEniSlaveToEcSlave)
                    {
                        // The root slave is always in the map, so a count above one means at least
                        // one real slave was mapped.
                        if (!kvp.Key.IsRootSlave && !kvp.Value.IsDisabled && !eni.GetSlaves().Any(s => s == kvp.Key))
                        {

                            // add slave to unconnected device list
                            this.device.UnconnectedSlaves.Add(kvp.Value);

                        }
                    }
                    //add the detached devices
                    foreach (EcTreeDevice child in this.device.Children)
                    {
                        SeldaLor.UpgradeV30.SeldaLor.EcSlave detachedSlave = child as SeldaLor.UpgradeV30.SeldaLor.EcSlave;
                        if (detachedSlave != null && this.device.Tree.IsSubTreeMember(child, EcTree.EntryType.EDisconnected))
                        {
                            // add slave to unconnected device list
                            this.device.UnconnectedSlaves.Add(detachedSlave);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // report exception
                this.device.GetProjectFile().RaiseCoreCode(SeldaLorCode.EErrInternal, e.Message);

                // log exception
                EcResources.Logger.LogManager.GlobalLogger.LogException("EcConfiguration:UpdateDependencies", e);

                // reset sync flag
                this.SetIsSyncRequired(false);

                // in case of any exception return false;
                return false;
            }

            // The caches and the ENI handle are replaced only after the whole build succeeded; on
            // an exception the previous cache and handle stay in place while the sync flag is
            // still cleared, so a failed build is not retried until a slave is marked again.
            this.eniSlaveCache = mapEniSlaveToEcSlave;
            this.SetEni(eni);
            this.SetIsSyncRequired(false);

            this.device.VerifyDependencies();

            this.device.GetProjectFile().RaiseCoreCode(SeldaLorCode.EStatOnVerifyDependencies, this.device);
            this.device.GetProjectFile().RaiseCoreCode(SeldaLorCode.EStatUpdateDependenciesStopped, this.device);

            // in case we are not loading device (e.g. while copying slaves)
            // we need to avoid device
            if (!this.device.Configuration.Loading)
            {
                this.GetEni().SetLocked(true);
            }

            // restore modified flag after dependency creation and force update of groups
            eni.SetDirty(false);

            // clear security flag
            if (!this.device.Configuration.Loading)
            {
                this.GetEni().SetLocked(false);
            }

            // while the loading device by loading the version '?' and higher from xml files, 
            // the nameSet in the EcDeviceCfg have to be updated.
            this.device.OnUpdateDependency();

            // update device stationAddress attribute
            this.device.UpdateStationAddress();

            return true;
        }

        /// <summary>
        /// Fill ENI cache object
        /// </summary>
        /// <param name="slave">The slave.</param>
        /// <returns>Cache element of the slave</returns>
        private SlaveMapEntry GetCacheElement(EcSlave slave)
        {
            // check if there is no entry for requested device
            if (!this.slaveCache.ContainsKey(slave))
            {
                this.slaveCache[slave] = new SlaveMapEntry();
            }

            return this.slaveCache[slave];
        }



        /// <summary>
        /// Create default eni slave for a given slave
        /// </summary>
        /// <param name="eni">The eni object to attach the new slave to.</param>
        /// <param name="slave">The slave.</param>
        /// <returns>ENI slave with default values. null in case of error.</returns>
        private EcEniSlave CreateDefaultEniSlave(ConfigHandle eni, EcSlave slave)
        {
            //  search device and create new default eni element
            EcEniSlave defaultEniSlave = slave.GetEniSlave().GetEniDocument().GetSession().EsiSlaveCache.FindEsiSlave(slave.VendorId, slave.ProductCode, slave.RevisionNo, true, true);
            ConfigHandle inputEni = defaultEniSlave.GetEniDocument();

            // set fault object as parent of this object
            ConfigHandle.Attach(defaultEniSlave, eni);
            EcEniSlave eniSlave = defaultEniSlave.Copy();

            // check if there was no esi file available
            // On-Line create will use default port info, but would lead to an ENI import error
            if (eniSlave.PortPhysics.Length == 0)
            {
                eniSlave.ParsePortPhysics(slave.GetEniSlave().PortPhysics);
            }

            // remove fault object
            ConfigHandle.Attach(defaultEniSlave, inputEni);

            return eniSlave;
        }

        private static void WriteSlaveConfig(EcSlave slave, EcEniSlave eniSlave)
        {
            // Slaves without valid ESI information keep their default configuration; nothing from
            // the device slave is copied.
            if (!eniSlave.IsEsiInfoValid)
            {
                return;
            }

            // basic slave configuration
            if (EcSlaveCfgSettings.SettingsChanged(slave.SettingsData.Settings, EcSlaveCfgSettings.CreateSettings(eniSlave)))
            {
                eniSlave.SettingsData.Write(slave.GetEniSlave().SettingsData.Settings, false);
                eniSlave.GetEniDocument().SetDirty(false);
            }

            if (EcEniEngineDefaults.EnableXmlSlaveSupport)
            {
                if (slave.GetXmlValues() != null
                    && eniSlave.GetXmlSlaveSource() != null && eniSlave.GetXmlSlaveSource().IsConfigured)
                {
                    // check if mailbox configuration has been changed
                    if (EcListHelper.StringDictionaryChanged(slave.GetXmlValues().GetSettings(), eniSlave.GetXmlSlaveSource().Settings))
                    {
                        EcListHelper.CopyStringDictionary(slave.GetXmlValues().GetSettings(), eniSlave.GetXmlSlaveSource().Settings);
                        eniSlave.GetEniDocument().SetDirty(true);
                    }
                }
            }

            // dc specific infos
            if (slave.SupportsFeature(EcEniSlave.EFeature.EDc))
            {
                if (EcSlaveCfgDc.SettingsChanged(slave.DcData.Settings2, EcSlaveCfgDc.BuildSettings2(eniSlave)))
                {
                    eniSlave.DcData.Write2(slave.GetEniSlave().DcData.Settings2, false);
                    eniSlave.GetEniDocument().SetDirty(false);
                }
            }

            // mailbox download settings
            if (slave.SupportsFeature(EcEniSlave.EFeature.EMdp))
            {
                // create generic settings info
                if (EcSlaveCfgMdp.SettingsChanged(slave.MdpData.Settings, EcSlaveCfgMdp.Read(eniSlave)))
                {
                    eniSlave.MdpData.SetDownloadSlotConfiguration(slave.GetEniSlave().MdpData.DownloadSlotConfiguration);
                }

                EcListHelper.Update(new EcSlaveCfgMdp.SlotModuleListModifier(slave, eniSlave), new EcSlaveCfgMdp.SlotModuleList(slave.MdpData.SlotModulePairs), new EcEniSlaveMdp.ItemListSlotModule(eniSlave.MdpData.SlotModulePairs));
                eniSlave.GetEniDocument().SetDirty(false);
            }

            bool requiresReconstruct;
            EcSlaveCfgPdo.PdoListModifier AddEmiPdo = new EcSlaveCfgPdo.PdoListModifier(slave, eniSlave);

            if (EcListHelper.Update(AddEmiPdo, new EcSlaveCfgPdo.PdoItemList(slave.PdosData.Pdos), new EcEniSlavePdo.ItemListPdo(eniSlave.PdosData.Pdos),
                                    out requiresReconstruct))
            {
                eniSlave.GetEniDocument().SetDirty(false);

                // a reconstruct pass is needed as not all elements are available in the first pass
                // this is needed when working with PDO which are referenced in Aliasspaces
                if (requiresReconstruct)
                {
                    EcListHelper.Update(AddEmiPdo, new EcSlaveCfgPdo.PdoItemList(slave.PdosData.Pdos), new EcEniSlavePdo.ItemListPdo(eniSlave.PdosData.Pdos));
                }
            }

            eniSlave.GetEniDocument().SetDirty(false);
            EcListHelper.Update(new EcSlaveCfgPdo.SyncUnitListModifier(slave, eniSlave), new EcSlaveCfgPdo.SyncUnitItemList(slave.PdosData.SyncUnits), new EcEniSlavePdo.ItemListSyncUnit(eniSlave.PdosData.SyncUnits));
            eniSlave.GetEniDocument().SetDirty(false);

            // coe specific settings
            if (slave.SupportsFeature(EcEniSlave.EFeature.ECoe))
            {
                EcListHelper.Update(new EcSlaveCfgCoe.CoeListModifier(slave, eniSlave), new EcSlaveCfgCoe.InitCmdListWrapper(slave.CoeData.InitCmds), new EcEniSlaveCoe.ItemListInitCmd(eniSlave.CoeData.InitCmds));
                eniSlave.GetEniDocument().SetDirty(false);
            }

            // soe specific settings
            if (slave.SupportsFeature(EcEniSlave.EFeature.ESoe))
            {
                EcListHelper.Update(new EcSlaveCfgSoe.ListItemModifier(slave, eniSlave), new EcSlaveCfgSoe.InitCmdList(slave.SoeData.InitCmds), new EcEniSlaveSoe.ItemListInitCmd(eniSlave.SoeData.InitCmds));
                eniSlave.GetEniDocument().SetDirty(false);
            }

            // aoe specific settings
            if (slave.SupportsFeature(EcEniSlave.EFeature.EAoe))
            {
                // create aoe settings
                if (EcSlaveCfgAoe.SettingsChanged(slave.AoeData.Settings, EcSlaveCfgAoe.ReadSettings(eniSlave)))
                {
                    eniSlave.AoeData.Write(slave.GetEniSlave().AoeData.Settings);
                }

                EcListHelper.Update(new EcSlaveCfgAoe.InitCmdListModifier(slave, eniSlave), new EcSlaveCfgAoe.InitCmdList(slave.AoeData.InitCmds), new EcEniSlaveAoe.ItemListInitCmd(eniSlave.AoeData.InitCmds));
                eniSlave.GetEniDocument().SetDirty(false);
            }

            // eoe specific settings
            if (slave.SupportsFeature(EcEniSlave.EFeature.EEoe))
            {
                if (EcSlaveCfgEoe.SettingsChanged(slave.EoeData.Settings, EcSlaveCfgEoe.LoadSettings(slave, eniSlave)))
                {
                    eniSlave.EoeData.Write(slave.GetEniSlave().EoeData.Settings);
                    eniSlave.GetEniDocument().SetDirty(false);
                }
            }

            // Variables
            EcListHelper.Update(new EcSlaveCfgVariables.VariableListModifier(slave, eniSlave), new EcSlaveCfgVariables.ConfigVariableItemList(slave.VariablesData.ConfigVariables), new EcEniSlaveVariables.ItemListVariable(eniSlave.VariablesData.Variables));
            // Variables are updated before aliases, which refer to them.
            EcListHelper.Update(new EcSlaveCfgVariables.AliasListModifier(slave, eniSlave), new EcSlaveCfgVariables.ConfigAliasItemList(slave.VariablesData.ConfigAliasList), new EcEniSlaveVariables.ItemListAliasVariable(eniSlave.VariablesData.AliasList));
        }

        /// <summary>
        /// Sets slave object as changed
        /// </summary>
        /// <param name="slave">Slave object as ready for write</param>
        internal void MarkSlaveForUpdate(EcSlave slave)
        {
            // Marking a slave both rebuilds its ENI slave on the next pass and requests that pass.
            this.GetCacheElement(slave).SetIsDirty(true);
            this.SetIsSyncRequired(true);
        }

        /// <summary>
        /// Determines whether [is root slave] [the specified slave].
        /// </summary>
        /// <param name="slave">The slave.</param>
        /// <returns>
        /// 	<c>true</c> if [is root slave] [the specified slave]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsMasterSlave(SeldaLor.UpgradeV30.SeldaLor.EcSlave slave)
        {
            // The master slave is the device slave whose address equals the address of the ENI's
            // configured master.
            return slave.Address == this.GetEni().GetRootSlave().Address;
        }
        #endregion

        #region [Element members between complete dependency updates]
        /// <summary>
        /// Cached element of eni write object
        /// </summary>
        private class SlaveMapEntry
        {
            private bool isDirty;

            public bool GetIsDirty() { return isDirty; }

            public void SetIsDirty(bool value) { isDirty = value; }

            private EcEniSlave eniSlave;

            public EcEniSlave GetEniSlave() { return eniSlave; }

            public void SetEniSlave(EcEniSlave value) { eniSlave = value; }
        }
        #endregion
    }
}
