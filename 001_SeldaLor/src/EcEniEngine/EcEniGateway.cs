using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// Byte order of a value in a gateway object dictionary.
    /// </summary>
    public enum ByteOrder
    {
        LittleEndian,
        BigEndian
    }

    /// <summary>
    /// A gateway an EtherCAT slave carries: a bus master (or module system) whose devices are
    /// mapped into the slave's process image. The gateway keeps its devices (Children) and their
    /// topology (Tree); its settings hold the PDOs and init commands of the slave, which
    /// UpdateSettings writes into the slave.
    /// </summary>
    public class EcEniGateway : EcEniGatewayDevice
    {
        #region Types

        public enum EGatewayType
        {
            Unknown,
            BK1120,
            EL6224,
            EL6631_0010,
            EL6731,
            EL6731_0010,
            EL6751,
            EL6751_0010,
            EL6752,
            EL6752_0010,
            MDP
        }

        /// <summary>
        /// An entry of the device catalog of a gateway: a device type that can be added below the
        /// gateway. Group is the catalog entry the type is listed under.
        /// </summary>
        public class CatalogDevice
        {
            public string Id { get; set; }

            public string Name { get; set; }

            public string Description { get; set; }

            public CatalogDevice Group { get; set; }

            public byte[] Image { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }

        public static class Literals
        {
            /// <summary>
            /// Default of a value given as unsigned decimal text.
            /// </summary>
            public const string FORMAT_UNSIGNEDDECIMAL = "0";
        }

        /// <summary>
        /// The settings every gateway has: activation, the PDOs and init commands of the slave and
        /// the names its PDO entries get.
        /// </summary>
        public class GatewaySettings
        {
            public bool Activated { get; set; }

            public bool ChangeCompleteVariableName { get; set; }

            public List<EcEniSlavePdo.Pdo> Pdos { get; set; }

            public List<EcEniSlaveCoe.InitCmd> InitCmds { get; set; }

            public Dictionary<string, string> PdoEntryNames { get; set; }

            public GatewaySettings()
            {
                Pdos = new List<EcEniSlavePdo.Pdo>();
                InitCmds = new List<EcEniSlaveCoe.InitCmd>();
                PdoEntryNames = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// The process image the gateway gives its slave: the PDOs and CoE init commands of its
        /// settings.
        /// </summary>
        public class GatewayProcessImage
        {
            private readonly EcEniGateway gateway;

            internal GatewayProcessImage(EcEniGateway gateway)
            {
                this.gateway = gateway;
            }

            public bool IsActivated()
            {
                return gateway.BaseSettings == null || gateway.BaseSettings.Activated;
            }

            public List<EcEniSlavePdo.Pdo> GetPdos()
            {
                return gateway.BaseSettings != null ? gateway.BaseSettings.Pdos.ToList() : new List<EcEniSlavePdo.Pdo>();
            }

            public List<EcEniSlaveCoe.InitCmd> GetCoeInitCmds()
            {
                return gateway.BaseSettings != null ? gateway.BaseSettings.InitCmds.ToList() : new List<EcEniSlaveCoe.InitCmd>();
            }
        }

        #endregion

        public EGatewayType Type { get; private set; }

        public GatewayProcessImage ProcessImage { get; private set; }

        public EcEniSlave Slave { get; private set; }

        public List<EcEniGatewayDevice> Children { get; private set; }

        public SeldaLor.EcTree Tree { get; private set; }

        protected EcEniGateway(EcEniSlave slave, EGatewayType type)
        {
            Gateway = this;
            Slave = slave;
            Type = type;
            Name = slave.Type;
            Children = new List<EcEniGatewayDevice>();
            Tree = new SeldaLor.EcTree();
            ProcessImage = new GatewayProcessImage(this);
        }

        /// <summary>
        /// The settings of the gateway; derived gateways return their own settings object.
        /// </summary>
        protected virtual GatewaySettings BaseSettings
        {
            get { return null; }
        }

        /// <summary>
        /// Takes the PDOs and init commands the slave has as the start settings.
        /// </summary>
        protected void ReadSettingsFromSlave()
        {
            GatewaySettings settings = BaseSettings;
            if (settings == null)
            {
                return;
            }
            if (Slave.PdosData != null)
            {
                settings.Pdos = Slave.PdosData.Pdos.ToList();
            }
            if (Slave.CoeData != null && Slave.CoeData.InitCmds != null)
            {
                settings.InitCmds = Slave.CoeData.InitCmds.ToList();
            }
        }

        /// <summary>
        /// Writes the PDOs and init commands of the settings into the slave and updates the
        /// process image of the devices.
        /// </summary>
        public virtual void UpdateSettings(bool skipUpdateDependencies = false)
        {
            GatewaySettings settings = BaseSettings;
            if (settings != null)
            {
                WritePdosToSlave(settings.Pdos);
                WriteInitCmdsToSlave(settings.InitCmds);
            }
            UpdateGatewayDependencies(skipUpdateDependencies);
        }

        public void UpdateSettings()
        {
            UpdateSettings(false);
        }

        private void WritePdosToSlave(List<EcEniSlavePdo.Pdo> pdos)
        {
            if (pdos == null || Slave.PdosData == null)
            {
                return;
            }
            if (pdos.Select(p => p.ToHashItem()).SequenceEqual(Slave.PdosData.Pdos.Select(p => p.ToHashItem())))
            {
                return;
            }
            foreach (bool isOutput in new[] { true, false })
            {
                List<EcEniSlavePdo.Pdo> list = pdos.Where(p => p.IsOutput == isOutput).ToList();
                Slave.PdosData.WritePdos(list,
                    list.ToDictionary(p => p, p => p.Excluded),
                    list.ToDictionary(p => p, p => p.PdoEntries),
                    isOutput);
            }
        }

        private void WriteInitCmdsToSlave(List<EcEniSlaveCoe.InitCmd> initCmds)
        {
            if (initCmds == null || Slave.CoeData == null || Slave.CoeData.InitCmds == null)
            {
                return;
            }
            if (initCmds.Select(c => c.ToHashItem()).SequenceEqual(Slave.CoeData.InitCmds.Select(c => c.ToHashItem())))
            {
                return;
            }
            Slave.CoeData.RemoveNonFixedInitCmds();
            foreach (EcEniSlaveCoe.InitCmd initCmd in initCmds.Where(c => !c.Fixed))
            {
                Slave.CoeData.AddInitCmd(initCmd);
            }
        }

        #region Devices

        /// <summary>
        /// Brings the process image of all devices up to date.
        /// </summary>
        public virtual void UpdateGatewayDependencies(bool skipUpdateDependencies = false)
        {
            foreach (EcEniGatewayDevice device in Children.ToList())
            {
                UpdateGatewaySlaveDependencies(device, true);
            }
            if (!skipUpdateDependencies && Slave.Device != null)
            {
                Slave.Device.UpdateDependencies();
            }
        }

        public void UpdateGatewayDependencies()
        {
            UpdateGatewayDependencies(false);
        }

        /// <summary>
        /// Brings the process image of one device up to date.
        /// </summary>
        public virtual void UpdateGatewaySlaveDependencies(EcEniGatewayDevice device, bool skipUpdateDependencies = false)
        {
            if (!skipUpdateDependencies && Slave.Device != null)
            {
                Slave.Device.UpdateDependencies();
            }
        }

        /// <summary>
        /// The device catalog of the gateway.
        /// </summary>
        public virtual List<CatalogDevice> GetCatalogDevices()
        {
            return new List<CatalogDevice>();
        }

        /// <summary>
        /// Whether the catalog device may be added below the parent device (as a sub module or
        /// as a device of its own): it has to be an entry of this gateway's catalog.
        /// </summary>
        public virtual bool IsCatalogDeviceAllowed(EcEniGatewayDevice parent, CatalogDevice device, bool subModule)
        {
            if (parent == null || device == null)
            {
                return false;
            }
            return GetCatalogDevices().Any(d => d.Id == device.Id && d.Name == device.Name);
        }

        public virtual GatewayFilterData ReadFilterData()
        {
            return null;
        }

        public virtual GatewaySlotModuleData ReadSlotModuleData()
        {
            return null;
        }

        public virtual bool ApplySlot(GatewaySlot slot, GatewayModuleEntry moduleEntry, bool skipUpdateDependencies = false)
        {
            return false;
        }

        public virtual bool ClearSlot(GatewaySlot slot, bool skipUpdateDependencies = false)
        {
            return false;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The value of the sub entry at index/subIndex, or defaultValue when the entries do not
        /// have it.
        /// </summary>
        public static string GetOdValue(List<OdEntry> entries, uint index, uint subIndex, string defaultValue)
        {
            if (entries == null)
            {
                return defaultValue;
            }
            OdEntry entry = entries.FirstOrDefault(e => e.Index == index);
            if (entry == null || subIndex >= entry.SubEntries.Count)
            {
                return defaultValue;
            }
            return entry.SubEntries[(int)subIndex].Value ?? defaultValue;
        }

        /// <summary>
        /// The value of the sub entry as a decimal number; a value given in hex text ("0x...") is
        /// read in the given byte order.
        /// </summary>
        public static string GetOdValue(List<OdEntry> entries, uint index, uint subIndex, ByteOrder byteOrder)
        {
            string value = GetOdValue(entries, index, subIndex, "0");
            if (!value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return value;
            }
            byte[] bytes = EcXmlUtility.ParseHexBinary(value.Substring(2));
            if (byteOrder == ByteOrder.LittleEndian)
            {
                Array.Reverse(bytes);
            }
            ulong number = 0;
            foreach (byte b in bytes)
            {
                number = (number << 8) | b;
            }
            return number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "baseName number" where the number starts at the given one and counts up until the name
        /// is not used yet.
        /// </summary>
        public static string GenerateDeviceName(string baseName, int number, IEnumerable<string> existingNames)
        {
            var names = new HashSet<string>(existingNames ?? Enumerable.Empty<string>());
            string name;
            do
            {
                name = string.Format("{0} {1}", baseName, number++);
            }
            while (names.Contains(name));
            return name;
        }

        #endregion
    }

    /// <summary>
    /// The gateways an EtherCAT slave carries.
    /// </summary>
    public class EcEniGatewayList
    {
        public EcEniSlave Slave { get; private set; }

        public List<EcEniGateway> Gateways { get; private set; }

        public EcEniGatewayList(EcEniSlave slave)
        {
            Slave = slave;
            Gateways = new List<EcEniGateway>();
            if (slave == null || !EcEniEngineDefaults.EnableGatewayMasters)
            {
                return;
            }
            foreach (EcEniGateway gateway in CreateGateways(slave))
            {
                if (gateway != null)
                {
                    Gateways.Add(gateway);
                }
            }
        }

        /// <summary>
        /// The gateways of the slave: the module gateway for a modular device, a bus gateway for
        /// the gateway terminals.
        /// </summary>
        private static IEnumerable<EcEniGateway> CreateGateways(EcEniSlave slave)
        {
            if (slave.IsSupported(EcEniSlave.EFeature.EMdp))
            {
                yield return new EcEniGatewayMdp(slave);
            }
            if (slave.VendorId != EcEniSlave.VendorIdBeckhoff)
            {
                yield break;
            }
            // The slave variants (-0010) carry the same product code as the master terminals and
            // differ in the revision number.
            bool slaveVariant = (slave.RevisionNo >> 16) == 0x0010;
            switch (slave.ProductCode)
            {
                case 0x04602C22:
                    yield return new EcEniGatewayBk1120(slave);
                    break;
                case 0x18503052:
                    yield return new EcEniGatewayEl6224(slave);
                    break;
                case 0x19E73052:
                    if (slaveVariant)
                    {
                        yield return new EcEniGatewayEl66310010(slave);
                    }
                    break;
                case 0x1A4B3052:
                    yield return slaveVariant ? (EcEniGateway)new EcEniGatewayEl67310010(slave) : new EcEniGatewayEl6731(slave);
                    break;
                case 0x1A5F3052:
                    yield return slaveVariant ? (EcEniGateway)new EcEniGatewayEl67510010(slave) : new EcEniGatewayEl6751(slave);
                    break;
                case 0x1A603052:
                    yield return slaveVariant ? (EcEniGateway)new EcEniGatewayEl67520010(slave) : new EcEniGatewayEl6752(slave);
                    break;
            }
        }

        public EcEniGateway GetByType(EcEniGateway.EGatewayType type)
        {
            return Gateways.FirstOrDefault(g => g.Type == type);
        }

        public bool IsSupported(EcEniGateway.EGatewayType type)
        {
            return GetByType(type) != null;
        }
    }
}
