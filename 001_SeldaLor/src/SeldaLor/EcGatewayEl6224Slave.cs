/*
 * Models one device behind an EL6224 gateway as a configuration slave. Its PDOs, init commands,
 * identity and catalog entry are all derived from stored IODD content. Deserialize restores the
 * stored fields and then calls LoadCatalogData, which parses the content (or installs a fixed
 * fallback when there is none) and ends with FillCatalogDevice. WriteOdEntries works the other
 * way: it hands the entries to the matching process-image device, then copies that device's
 * content, identity, PDOs and init commands back. After that it refreshes the catalog, marks the
 * slave dirty and updates gateway dependencies. ReadOdEntries and GetOdActions simply forward to
 * the process-image device, returning null if there is none.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using EcEniEngine;

namespace SeldaLor
{
    public class EcGatewayEl6224Slave : EcGatewaySlave
    {
        /// <summary>
        /// Data carrier returned by Serialize and accepted by Deserialize. DeviceId, VendorId and
        /// DeviceName are not stored here; they are recomputed from Content when the object is
        /// loaded.
        /// </summary>
        public class El6224ConfigSlave
        {
            public uint UniqueId { get; set; }                  // The unique id within the gateway
            public byte[] Content { get; set; }                 // The byte content of the IODD file describing one slave device in full detail
            public string Filename { get; set; }
            public string Name { get; set; }
        }

        private byte[] _content;
        private uint _deviceId;
        private uint _vendorId;
        private string _deviceName;
        private string _filename;

        public byte[] Content { get { return _content; } set { _content = value; } }
        public uint DeviceId { get { return _deviceId; } set { _deviceId = value; } }
        public uint VendorId { get { return _vendorId; } set { _vendorId = value; } }
        public string DeviceName { get { return _deviceName; } set { _deviceName = value; } }
        public string Filename { get { return _filename; } set { _filename = value; } }

        /// <summary>
        /// The slave starts with a resource-string name and an empty catalog device. Pdos and
        /// InitCmds are only filled later, by LoadCatalogData or WriteOdEntries.
        /// </summary>
        public EcGatewayEl6224Slave(EcGatewayEl6224 gateway)
            : base(gateway)
        {
            Name = AppStrings.ResourceStrings.EcEl6224SlaveName();
            CatalogDevice = EcEniGatewayEl6224Slave.CreateEmptyCatalogDevice();
        }

        public override string ToString()
        {
            return Name;
        }

        public override string ToTreeName()
        {
            // Example layout: prefix, then UniqueId, then separator, then Name.
            return AppStrings.ResourceStrings.EcEl6224SlaveTreeNamePrefix()
                + UniqueId +
                AppStrings.ResourceStrings.EcEl6224SlaveTreeNameSeparator()
                + Name;
        }

        public override object Serialize()
        {
            return new El6224ConfigSlave { UniqueId = UniqueId, Content = Content, Filename = Filename, Name = Name };
        }

        public override void Deserialize(object data)
        {
            // A payload of the wrong type, or a gateway whose ENI object is not an EL6224, leaves
            // the slave unchanged without reporting an error.
            var el6224 = data as El6224ConfigSlave;
            if (el6224 == null)
                return;

            var el6224Gateway = Gateway.EniGateway as EcEniGatewayEl6224;
            if (el6224Gateway == null)
                return;

            UniqueId = el6224.UniqueId;
            Content = el6224.Content;
            Filename = el6224.Filename;
            Name = el6224.Name;

            // Must run after the assignments above, because it rebuilds PDOs, init commands and
            // identity from the restored Content.
            LoadCatalogData();
        }

        public override List<EcEniGatewayDevice.OdEntry> ReadOdEntries()
        {
            var gatewayDevice = this.Gateway.GetProcessImageDevice(this);
            return gatewayDevice != null ? gatewayDevice.ReadOdEntries() : null;
        }

        public override bool WriteOdEntries(List<EcEniGatewayDevice.OdEntry> entries, bool skipUpdateDependencies = false)
        {
            // Returns false if the process-image device is missing or is not the EL6224 slave
            // type.
            var device = this.Gateway.GetProcessImageDevice(this) as EcEniGatewayEl6224Slave;
            if (device == null)
                return false;

            // On failure this slave keeps its previous state; values are mirrored only after the
            // device accepts the entries.
            if (!device.WriteOdEntries(entries, false))
                return false;

            Content = device.Content;
            DeviceId = device.DeviceId;
            VendorId = device.VendorId;
            DeviceName = device.DeviceName;
            Filename = device.Filename;
            // PDOs and init commands are replaced wholesale, converting each device object into
            // the configuration type.
            Pdos.Clear();
            foreach (var pdo in device.Pdos)
            {
                Pdos.Add(EcSlaveCfgPdo.ConvertPdo(pdo));
            }
            InitCmds.Clear();
            foreach (var initCmd in device.InitCmds)
            {
                InitCmds.Add(EcSlaveCfgCoe.CreateEniInitCmd(initCmd));
            }
            FillCatalogDevice();

            // Dirty marking comes before the dependency update, and the method returns that
            // update's result.
            Gateway.ProcessImage.MarkSlaveDirty(this);

            return Gateway.UpdateGatewayDependencies(skipUpdateDependencies);
        }

        public override EcEniGatewayDevice.OdAction[] GetOdActions()
        {
            var device = this.Gateway.GetProcessImageDevice(this) as EcEniGatewayEl6224Slave;
            return device != null ? device.GetOdActions() : null;
        }

        public void LoadCatalogData()
        {
            // Clearing first keeps a reload from duplicating entries. If parsing fails the lists
            // stay empty, while DeviceId, VendorId and DeviceName keep their earlier values.
            Pdos.Clear();
            InitCmds.Clear();

            byte[] content = Content;
            if (content == null)
            {
                // Fallback if content not assigned
                var txPdo = new EcEniSlavePdo.Pdo();
                // The fallback adds input PDO 0x1A00 on Sm 1, output PDO 0x1600 on Sm 0, and one
                // init command for 0x8000:1. Identity fields are left untouched.
                txPdo.Index = 0x1A00;
                txPdo.Name = AppStrings.ResourceStrings.EcEl6224SlavePidiName();
                txPdo.Sm = 0x1;
                txPdo.IsOutput = false;
                Pdos.Add(EcSlaveCfgPdo.ConvertPdo(txPdo));

                var rxPdo = new EcEniSlavePdo.Pdo();
                rxPdo.Index = 0x1600;
                rxPdo.Name = AppStrings.ResourceStrings.EcEl6224SlavePidoName();
                rxPdo.Sm = 0x0;
                rxPdo.IsOutput = true;
                Pdos.Add(EcSlaveCfgPdo.ConvertPdo(rxPdo));

                var initCmd = new EcEniSlaveCoe.InitCmd();
                initCmd.Index = 0x8000;
                initCmd.SubIndex = 0x1;
                InitCmds.Add(EcSlaveCfgCoe.CreateEniInitCmd(initCmd));

                FillCatalogDevice();
                return;
            }

            EcIoddFile file;
            string errorMessage;
            if (!EcIoddFile.Parse(content, out file, out errorMessage))
            {
                // The failure is reported through the engine's Notify using the gateway slave's
                // name. The method then returns without calling FillCatalogDevice, so the catalog
                // keeps its prior values.
                Gateway.Slave.EniSlave.Device.AppInstance.EniEngine.Notify(EcEniEngineCode.FileParseFailed, Gateway.Slave.Name, AppStrings.ResourceStrings.EcEl6224IoddFile(), errorMessage);
                return;
            }

            DeviceId = file.DeviceId;
            VendorId = file.VendorId;
            DeviceName = file.DeviceName;

            foreach (var eniPdo in file.Pdos)
            {
                Pdos.Add(EcSlaveCfgPdo.ConvertPdo(eniPdo));
            }
            foreach (var eniInitCmd in file.InitCmds)
            {
                InitCmds.Add(EcSlaveCfgCoe.CreateEniInitCmd(eniInitCmd));
            }

            FillCatalogDevice();
        }

        #region PRIVATE
        private void FillCatalogDevice()
        {
            // Catalog Id is formatted from VendorId and DeviceId, and Name from DeviceName and
            // DeviceId. Description and group name come straight from Filename and DeviceName.
            CatalogDevice.Id = string.Format(AppStrings.ResourceStrings.EcEl6224SlaveDeviceFormat(), VendorId, DeviceId);
            CatalogDevice.Name = string.Format(AppStrings.ResourceStrings.EcEl6224SlaveNameFormat(), DeviceName, DeviceId);
            CatalogDevice.Description = Filename;
            CatalogDevice.Group.Name = DeviceName;
        }
        #endregion
    }
}
