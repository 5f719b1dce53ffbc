using System.Collections.Generic;
using System.Xml.Serialization;

namespace SeldaLor
{
    /// <summary>Offers structures for the serialization/deserialization</summary>
    public class EcConfigVariantFile
    {
        /// <summary>Root element for the serialization</summary>
        public class ConfigVariants
        {
            /// <summary>General section</summary>
            public GeneralConfig General { get; set; }

            /// <summary>Group of Configs</summary>
            public List<Config> Configs { get; set; }
        }

        /// <summary>General section</summary>
        public class GeneralConfig
        {
            /// <summary>Global renumbering of the bus</summary>
            public bool RenumberBus { get; set; }

            /// <summary>Specified export directory for ecc, net.xml and eni.xml</summary>
            public string ExportPath { get; set; }

            /// <summary>Generate only one EtherCAT configuration</summary>
            public bool ExportEcc { get; set; }
        }

        /// <summary>Config section containing specific information about the config like the name for the config and the cycle time</summary>
        public class Config
        {
            /// <summary>Display name of the EtherCAT configurations withing the device</summary>
            public string Name { get; set; }

            /// <summary>Cycle Time in Hz</summary>
            public uint CycleTime { get; set; }

            /// <summary>Slave selection</summary>
            public Slaves Slaves { get; set; }
        }

        /// <summary>Slave selection type</summary>
        public class Slaves
        {
            /// <summary>Exclude list which contains PhysAddr of slaves which will be excluded from exporting</summary>
            public List<Entry> Exclude { get; set; }

            /// <summary>Include list which contains Names of groups to be included while all remaining slaves will be excluded</summary>
            public List<Entry> Include { get; set; }
        }

        /// <summary>Entry element for slave selection</summary>
        public class Entry
        {
            /// <summary>Specify the group name when nested in include list otherwise it's just ignored</summary>
            [XmlAttribute]
            public string Name { get; set; }

            /// <summary>Matching physical addresses; stationaddress:positionaddress</summary>
            public string PhysAddr { get; set; }
        }
    }
}
