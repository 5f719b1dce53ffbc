/*
 * Base gateway slave that keeps its owning gateway, its own PDO and CoE init-command lists, a
 * name, an address and a catalog device. Its unique id comes from the gateway's counter and is
 * also its starting address. Feature checks and lookups of the process image device go to the
 * gateway. UpdateSlaveDependencies marks the slave dirty in the gateway's process image and then
 * drives dependency updates on the ENI device and the owning tree slave.
 */
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;

namespace SeldaLor
{
    public class EcGatewaySlave : EcGatewayDevice
    {
        private EcGateway gateway;
        public EcGateway Gateway
        {
            get { return this.gateway; }
            protected set { this.gateway = value; }
        }

        private List<EcSlaveCfgPdo.Pdo> pdos;
        public List<EcSlaveCfgPdo.Pdo> Pdos
        {
            get { return this.pdos; }
            protected set { this.pdos = value; }
        }

        private List<EcSlaveCfgCoe.InitCmd> initCmds;
        public List<EcSlaveCfgCoe.InitCmd> InitCmds
        {
            get { return this.initCmds; }
            protected set { this.initCmds = value; }
        }

        private string name;
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        private uint address;
        public uint Address
        {
            get { return this.address; }
            set { this.address = value; }
        }

        private EcEniEngine.EcEniGateway.CatalogDevice catalogDevice;
        public EcEniEngine.EcEniGateway.CatalogDevice CatalogDevice
        {
            get { return this.catalogDevice; }
            set { this.catalogDevice = value; }
        }

        public EcGatewaySlave(EcGateway gateway)
        {
            this.Gateway = gateway;
            this.Pdos = new List<EcSlaveCfgPdo.Pdo>();
            this.InitCmds = new List<EcSlaveCfgCoe.InitCmd>();
            this.Name = "Slave";
            // The constructor reads gateway.NextUniqueId, so a null gateway throws
            // NullReferenceException here; Address starts equal to UniqueId.
            UniqueId = gateway.NextUniqueId;
            this.Address = UniqueId;
        }

        public override string ToString()
        {
            return "Slave #" + UniqueId + " (Slave)";
        }

        public override string ToTreeName()
        {
            return "Slave #" + UniqueId;
        }

        public override bool GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature feature)
        {
            EcEniGatewayDevice eniDevice = Gateway.GetProcessImageDevice(this);
            // If the gateway has no ENI device for this slave, every feature is reported as
            // unsupported.
            if (eniDevice == null) { return false; }

            return eniDevice.GatewayIsSupported(feature);
        }

        public override EcEniGatewayDevice GetProcessImageDevice(EcGatewayDevice gatewayDevice)
        {
            // The lookup always uses this slave, whatever device is passed in.
            return Gateway.GetProcessImageDevice(this);
        }

        public bool UpdateSlaveDependencies(bool skipUpdateDependencies = false)
        {
            // Runs first, so the next read of the process image rebuilds with this slave's
            // changes.
            this.Gateway.ProcessImage.MarkSlaveDirty(this);

            this.Gateway.Slave.EniSlave.Device.UpdateDependencies();
            // When skip is true, only UpdateDependencies runs; verification, OnUpdateDependency
            // and the notification are skipped, and the method returns true.
            if (skipUpdateDependencies)
            {
                return true;
            }

            this.Gateway.Slave.EniSlave.Device.VerifyUpdateDependencies(false);
            this.Gateway.Slave.OnUpdateDependency();

            // The predicate is true for each child that is not the gateway's own slave. If no
            // child is that slave, including when there are no children, the method returns false
            // without notifying. For example, with children A and B and neither of them the
            // gateway slave, the result is false; if one of them is that slave, Notify runs and
            // the result is true.
            if (this.Gateway.Slave.Device.Children.All(ShouldModulesUpdateDependencies))
            {
                return false;
            }

            this.Gateway.Slave.Device.Notifier.Notify();
            return true;
        }

        private bool ShouldModulesUpdateDependencies(EcTreeDevice device)
        {
            // Casting both sides to object forces a reference comparison and bypasses any
            // overloaded equality operator.
            return !((object)device == (object)this.Gateway.Slave);
        }
    }
}
