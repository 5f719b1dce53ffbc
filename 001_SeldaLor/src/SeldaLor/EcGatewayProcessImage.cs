/*
 * Caches a gateway's activation flag, PDO list and CoE init commands, copied from the process
 * image of the matching ENI gateway after the gateway has been asked to rebuild. MarkDirty and
 * MarkSlaveDirty set a dirty flag. While auto rebuild is enabled, which it is from construction
 * on, each getter rebuilds lazily before it returns. If a rebuild fails, the code raises a core
 * notification, logs the exception and clears the flag, so reads do not retry until something
 * marks the image dirty again. Per-slave pending flags are kept in a dictionary keyed by slave.
 */
using System;
using System.Collections.Generic;
using EcEniEngine;

namespace SeldaLor
{
    public class EcGatewayProcessImage
    {
        private readonly EcGateway gateway;
        /// <summary>
        /// Holds one SlaveImage per slave, created on first use by GetSlaveImage; no entry is
        /// removed in this class.
        /// </summary>
        private readonly Dictionary<EcGatewaySlave, SlaveImage> DictSlaveCache;

        private bool activated;
        private List<EcSlaveCfgPdo.Pdo> pdos;
        private List<EcSlaveCfgCoe.InitCmd> coeInitCmds;
        private bool autoRebuildEnabled;
        private bool isDirty;

        internal bool IsAutoRebuildEnabled()
        {
            return this.autoRebuildEnabled;
        }

        internal void SetAutoRebuildEnabled(bool value)
        {
            this.autoRebuildEnabled = value;
        }

        public bool IsDirty
        {
            get
            {
                return this.isDirty;
            }
            private set
            {
                this.isDirty = value;
            }
        }

        public EcGatewayProcessImage(EcGateway gateway)
        {
            // The constructor throws when AssertArgument returns true for the null check.
            if (EcResources.Logger.InternalError.AssertArgument(gateway != null, AppStrings.ResourceStrings.GatewayNullAssertion()))
            {
                throw new ArgumentNullException("gateway");
            }

            this.gateway = gateway;
            this.DictSlaveCache = new Dictionary<EcGatewaySlave, SlaveImage>();
            // Enabled from the start, so any getter call after a change applies that change
            // through AutoRebuild.
            this.SetAutoRebuildEnabled(true);
        }

        public bool IsActivated()
        {
            // Rebuilds first if dirty, so the flag reflects pending changes.
            this.AutoRebuild();
            return this.activated;
        }

        public List<EcSlaveCfgPdo.Pdo> GetPdos()
        {
            this.AutoRebuild();

            // The field is still null before the first successful rebuild; handing out an empty
            // list keeps callers from getting null.
            if (this.pdos == null)
            {
                this.pdos = new List<EcSlaveCfgPdo.Pdo>();
            }

            return this.pdos;
        }

        public List<EcSlaveCfgCoe.InitCmd> GetCoeInitCmds()
        {
            this.AutoRebuild();

            if (this.coeInitCmds == null)
            {
                this.coeInitCmds = new List<EcSlaveCfgCoe.InitCmd>();
            }

            return this.coeInitCmds;
        }

        /// <summary>
        /// Does nothing when auto rebuild is disabled or nothing is dirty; otherwise it runs
        /// Rebuild inside a performance trace and discards its bool result.
        /// </summary>
        public void AutoRebuild()
        {
            if (!this.IsAutoRebuildEnabled())
            {
                // auto rebuild disabled
                return;
            }

            if (!this.IsDirty)
            {
                // no need to rebuild
                return;
            }

            EcPerfMon.Trace("Rebuild", () => { this.Rebuild(); });
        }

        /// <summary>
        /// The force flag only goes to OnRebuildProcessImage; after that call succeeds, the ENI
        /// image is always copied again in full.
        /// </summary>
        public bool Rebuild(bool force = false)
        {
            try
            {
                this.gateway.OnRebuildProcessImage(force);
            }
            catch (Exception exception)
            {
                this.gateway.Slave.Device.AppInstance.RaiseCoreNotification(SeldaLorCode.EErrInternal, exception.Message);
                EcResources.Logger.LogManager.GlobalLogger.LogException("Rebuild process image", exception);
                // The older activated flag, PDOs and init commands stay cached after a failure.
                this.IsDirty = false;
                return false;
            }

            var gatewayType = EcGatewayList.GatewayTypeFromType(this.gateway.GetType());
            // The ENI gateway of the same type on this gateway's ENI slave supplies the freshly
            // built image.
            var eniGateway = this.gateway.Slave.EniSlave.Gateways.GetByType(gatewayType);
            var imageFromEniFile = eniGateway.ProcessImage;

            this.activated = imageFromEniFile.IsActivated();

            // New lists replace the cached ones, so lists handed out earlier by GetPdos or
            // GetCoeInitCmds no longer track the cache.
            this.pdos = new List<EcSlaveCfgPdo.Pdo>();
            foreach (EcEniSlavePdo.Pdo eniPdo in imageFromEniFile.GetPdos())
            {
                var pdo = EcSlaveCfgPdo.ConvertPdo(eniPdo);
                pdo.MdpGenerated = false;  // these are eni-generated generic pdos, so we set mdpGenerated to false
                this.pdos.Add(pdo);
            }

            this.coeInitCmds = new List<EcSlaveCfgCoe.InitCmd>();
            foreach (EcEniSlaveCoe.InitCmd cmd in imageFromEniFile.GetCoeInitCmds())
            {
                EcSlaveCfgCoe.InitCmd initCmd = EcSlaveCfgCoe.CreateEniInitCmd(cmd);
                this.coeInitCmds.Add(initCmd);
            }

            // Reached only after every PDO and init command has been copied.
            this.IsDirty = false;

            return true;
        }

        private SlaveImage GetSlaveImage(EcGatewaySlave gatewaySlave)
        {
            // Creates the entry lazily, so every slave passed in gets a record.
            if (!this.DictSlaveCache.ContainsKey(gatewaySlave))
            {
                this.DictSlaveCache[gatewaySlave] = new SlaveImage();
            }

            return this.DictSlaveCache[gatewaySlave];
        }

        /// <summary>
        /// mark the slave as modified
        /// </summary>
        internal void MarkSlaveDirty(EcGatewaySlave gatewaySlave)
        {
            // Sets the slave's pending flag and also marks the whole image dirty, so the next
            // getter call rebuilds.
            this.GetSlaveImage(gatewaySlave).SetPending(true);
            this.IsDirty = true;
        }

        internal void MarkDirty()
        {
            this.IsDirty = true;
        }

        /// <summary>
        /// Per-slave record of a pending flag and an ENI slave reference.
        /// </summary>
        private class SlaveImage
        {
            private bool pending;
            private EcEniSlave eniSlave;

            public bool IsPending()
            {
                return this.pending;
            }

            public void SetPending(bool value)
            {
                this.pending = value;
            }

            public EcEniSlave GetEniSlave()
            {
                return this.eniSlave;
            }

            public void SetEniSlave(EcEniSlave value)
            {
                this.eniSlave = value;
            }
        }
    }
}
