// Stand-in for the EtherCAT bus that the native master reaches through its link layer: an in-memory
// list of slaves (identity, station address, port connections, object dictionary, EEPROM, registers
// with the ESC error counters a disturbed port raises). A test fills it through AddSlave, or the
// settings give it as an ENI/EXI file (Load); CEcMasterDotNet answers its scan, state and mailbox
// calls from it. No network and no hardware are involved. EniConfig reads an ENI in the standard
// element names: the slaves, their process variables and the process image sizes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace EcWrapperDotNet
{
    public static class EcBus
    {
        private static readonly List<EcBusSlave> s_slaves = new List<EcBusSlave>();

        /// <summary>All slaves, in the order they were given; a slave's id is its index here.</summary>
        public static List<EcBusSlave> Slaves
        {
            get { return s_slaves; }
        }

        /// <summary>
        /// Adds a slave. Its port A is connected to port B of the slave added before it, or to the
        /// master when it is the first; set Parent and ParentPort to wire it differently.
        /// </summary>
        public static EcBusSlave AddSlave(string name, uint vendorId, uint productCode, uint revisionNo, ushort stationAddress)
        {
            EcBusSlave slave = new EcBusSlave
            {
                Name = name,
                VendorId = vendorId,
                ProductCode = productCode,
                RevisionNo = revisionNo,
                StationAddress = stationAddress,
                Parent = s_slaves.LastOrDefault(),
                ParentPort = EEscPort.PORT_B
            };
            s_slaves.Add(slave);
            return slave;
        }

        public static void Clear()
        {
            s_slaves.Clear();
        }

        /// <summary>Replaces the bus by the slaves of an ENI or EXI file.</summary>
        public static void Load(string fileName)
        {
            Clear();
            using (FileStream stream = File.OpenRead(fileName))
            {
                foreach (EniSlave eniSlave in EniConfig.Read(stream).Slaves)
                {
                    EcBusSlave slave = AddSlave(eniSlave.Name, eniSlave.VendorId, eniSlave.ProductCode, eniSlave.RevisionNo, eniSlave.PhysAddr);
                    if (eniSlave.PrevPort.HasValue)
                    {
                        slave.Parent = s_slaves.FirstOrDefault(s => s.StationAddress == eniSlave.PrevPhysAddr);
                        slave.ParentPort = eniSlave.PrevPort.Value;
                        if (slave.Parent != null)
                        {
                            // a cable on a port means the parent has that port
                            slave.Parent.PortDescriptor |= (byte)(3 << (2 * (int)slave.ParentPort));
                        }
                    }
                }
            }
        }

        internal static uint IdOf(EcBusSlave slave)
        {
            return (uint)s_slaves.IndexOf(slave);
        }

        internal static EcBusSlave ById(uint slaveId)
        {
            return slaveId < s_slaves.Count ? s_slaves[(int)slaveId] : null;
        }

        /// <summary>
        /// The slaves a frame passes, in auto-increment order: from the master into the first slave,
        /// then through each slave's ports in processing order D, B, C. Switched-off slaves and
        /// everything behind them are missing.
        /// </summary>
        internal static List<EcBusSlave> Reachable()
        {
            List<EcBusSlave> order = new List<EcBusSlave>();
            EcBusSlave first = s_slaves.FirstOrDefault(s => s.Parent == null);
            if (first != null)
            {
                Visit(first, order);
            }
            return order;
        }

        private static void Visit(EcBusSlave slave, List<EcBusSlave> order)
        {
            if (!slave.PoweredOn || !slave.Connected || order.Contains(slave))
            {
                return;
            }
            order.Add(slave);
            foreach (EEscPort port in new[] { EEscPort.PORT_D, EEscPort.PORT_B, EEscPort.PORT_C })
            {
                EcBusSlave child = slave.ChildAt(port);
                if (child != null)
                {
                    Visit(child, order);
                }
            }
        }
    }

    /// <summary>One slave of the in-memory bus.</summary>
    public class EcBusSlave
    {
        private readonly byte[] m_registers = new byte[0x1000];

        public string Name;
        public uint VendorId;
        public uint ProductCode;
        public uint RevisionNo;
        public uint SerialNo;
        public ushort StationAddress;
        public ushort AliasAddress;
        /// <summary>ESC port descriptor (register 0x0007), two bits per port; 0x0F gives ports A and B.</summary>
        public byte PortDescriptor = 0x0F;
        /// <summary>The slave whose port ParentPort this slave's port A is plugged into; null is the master.</summary>
        public EcBusSlave Parent;
        public EEscPort ParentPort;
        public bool PoweredOn = true;
        /// <summary>Whether the cable on port A is plugged in.</summary>
        public bool Connected = true;
        /// <summary>SII EEPROM image; when null, the identity words are given from the fields above.</summary>
        public byte[] Eeprom;
        /// <summary>CoE object dictionary by index; a slave without objects has no CoE mailbox.</summary>
        public SortedDictionary<ushort, EcBusObject> Objects = new SortedDictionary<ushort, EcBusObject>();

        /// <summary>Current AL state (DN_EC_T_STATE value).</summary>
        public ushort AlState = (ushort)DN_EC_T_STATE.eEcatState_INIT;
        public ushort AlStatusCode;

        /// <summary>
        /// A disturbed link at a port: count frames arrive broken there, so the port's invalid-frame
        /// and RX-error counters (registers 0x0300 + 2 * port) go up, stopping at 255 as the ESC's do.
        /// </summary>
        public void DisturbPort(EEscPort port, int count)
        {
            for (int offset = 0x0300 + 2 * (int)port; offset < 0x0302 + 2 * (int)port; offset++)
            {
                m_registers[offset] = (byte)Math.Min(255, m_registers[offset] + count);
            }
        }

        public bool HasPort(EEscPort port)
        {
            return ((PortDescriptor >> (2 * (int)port)) & 3) != 0;
        }

        internal EcBusSlave ChildAt(EEscPort port)
        {
            if (port == EEscPort.PORT_A || !HasPort(port))
            {
                return null;
            }
            return EcBus.Slaves.FirstOrDefault(s => s.Parent == this && s.ParentPort == port);
        }

        /// <summary>Slave ids behind the four ports; the master's id on the port towards it, all ones on a free port.</summary>
        internal uint[] PortSlaveIds()
        {
            uint[] ids = new uint[] { uint.MaxValue, uint.MaxValue, uint.MaxValue, uint.MaxValue };
            if (Connected)
            {
                ids[0] = Parent == null ? CEcWrapperDotNet.s_MASTER_SLAVE_ID : EcBus.IdOf(Parent);
            }
            for (int port = 1; port < 4; port++)
            {
                EcBusSlave child = ChildAt((EEscPort)port);
                if (child != null && child.PoweredOn && child.Connected)
                {
                    ids[port] = EcBus.IdOf(child);
                }
            }
            return ids;
        }

        /// <summary>
        /// ESC DL status (register 0x0110): link and communication bits of each connected port,
        /// the loop-closed bit of each open one.
        /// </summary>
        internal ushort DlStatus()
        {
            uint[] ids = PortSlaveIds();
            int status = 0;
            for (int port = 0; port < 4; port++)
            {
                if (ids[port] != uint.MaxValue)
                {
                    status |= (1 << (4 + port)) | (1 << (9 + 2 * port));
                }
                else
                {
                    status |= 1 << (8 + 2 * port);
                }
            }
            return (ushort)status;
        }

        internal byte[] ReadRegisters(ushort offset, int length)
        {
            m_registers[0x0007] = PortDescriptor;
            WriteWord(0x0010, StationAddress);
            WriteWord(0x0012, AliasAddress);
            WriteWord(0x0110, DlStatus());
            WriteWord(0x0130, AlState);
            WriteWord(0x0134, AlStatusCode);
            byte[] data = new byte[length];
            Array.Copy(m_registers, offset, data, 0, length);
            return data;
        }

        internal void WriteRegisters(ushort offset, byte[] data, int length)
        {
            Array.Copy(data, 0, m_registers, offset, length);
            if (offset <= 0x0010 && offset + length >= 0x0012)
            {
                StationAddress = BitConverter.ToUInt16(m_registers, 0x0010);
            }
            if (offset <= 0x0120 && offset + length > 0x0120)
            {
                // AL control: the slave takes the requested state.
                AlState = (ushort)(m_registers[0x0120] & 0x0F);
            }
        }

        private void WriteWord(int offset, ushort value)
        {
            m_registers[offset] = (byte)value;
            m_registers[offset + 1] = (byte)(value >> 8);
        }

        /// <summary>The EEPROM image: the given one, or configuration area and identity words (vendor, product, revision, serial).</summary>
        internal byte[] EepromImage()
        {
            if (Eeprom != null)
            {
                return Eeprom;
            }
            byte[] image = new byte[128];
            Array.Copy(BitConverter.GetBytes(AliasAddress), 0, image, 0x08, 2);
            Array.Copy(BitConverter.GetBytes(VendorId), 0, image, 0x10, 4);
            Array.Copy(BitConverter.GetBytes(ProductCode), 0, image, 0x14, 4);
            Array.Copy(BitConverter.GetBytes(RevisionNo), 0, image, 0x18, 4);
            Array.Copy(BitConverter.GetBytes(SerialNo), 0, image, 0x1C, 4);
            return image;
        }
    }

    /// <summary>A CoE object of a bus slave.</summary>
    public class EcBusObject
    {
        public ushort Index;
        public string Name;
        /// <summary>7 variable, 8 array, 9 record.</summary>
        public byte ObjectCode;
        public ushort DataType;
        public SortedDictionary<byte, EcBusEntry> Entries = new SortedDictionary<byte, EcBusEntry>();
    }

    /// <summary>An entry (sub-index) of a CoE object.</summary>
    public class EcBusEntry
    {
        public byte SubIndex;
        public string Name;
        public ushort DataType;
        public ushort BitLength;
        /// <summary>Read bits 0-2 and write bits 3-5 for PreOp, SafeOp, Op.</summary>
        public byte Access;
        public bool RxPdoMapping;
        public bool TxPdoMapping;
        public bool Backup;
        public bool Settings;
        public byte[] Value;
    }

    /// <summary>
    /// The slaves, their process variables and the process image sizes an ENI (Config/Slave) or EXI
    /// (ExtendedInfo/Slave) file gives.
    /// </summary>
    internal class EniConfig
    {
        public List<EniSlave> Slaves = new List<EniSlave>();
        public uint InputSize;
        public uint OutputSize;

        public static EniConfig Read(Stream stream)
        {
            XDocument doc = XDocument.Load(stream);
            XElement config = doc.Descendants("Config").FirstOrDefault();
            EniConfig result = new EniConfig();
            XElement image = doc.Descendants("ProcessImage").FirstOrDefault();
            List<EniVariable> inputs = Variables(image?.Element("Inputs"));
            List<EniVariable> outputs = Variables(image?.Element("Outputs"));
            foreach (XElement element in (config ?? doc.Root).Descendants("Slave").Where(e => e.Element("Info") != null))
            {
                XElement info = element.Element("Info");
                EniSlave slave = new EniSlave
                {
                    Name = (string)info.Element("Name"),
                    PhysAddr = (ushort)Number(info.Element("PhysAddr")),
                    VendorId = Number(info.Element("VendorId")),
                    ProductCode = Number(info.Element("ProductCode")),
                    RevisionNo = Number(info.Element("RevisionNo"))
                };
                XElement previous = element.Element("PreviousPort") ?? element.Element("PortConnection");
                if (previous != null && previous.Element("Port") != null)
                {
                    slave.PrevPort = (EEscPort)(((string)previous.Element("Port")).Trim().ToUpperInvariant()[0] - 'A');
                    slave.PrevPhysAddr = (ushort)Number(previous.Element("PhysAddr"));
                }
                XElement processData = element.Element("ProcessData");
                if (processData != null)
                {
                    slave.Inputs = SlaveVariables(inputs, processData, "Recv", "TxPdo");
                    slave.Outputs = SlaveVariables(outputs, processData, "Send", "RxPdo");
                }
                result.Slaves.Add(slave);
            }
            if (image != null)
            {
                result.InputSize = Number(image.Element("Inputs")?.Element("ByteSize"));
                result.OutputSize = Number(image.Element("Outputs")?.Element("ByteSize"));
            }
            return result;
        }

        /// <summary>The variables of the process image's Inputs or Outputs.</summary>
        private static List<EniVariable> Variables(XElement area)
        {
            if (area == null)
            {
                return new List<EniVariable>();
            }
            return area.Elements("Variable").Select(v => new EniVariable
            {
                Name = (string)v.Element("Name"),
                DataType = DefType((string)v.Element("DataType")),
                BitSize = (int)Number(v.Element("BitSize")),
                BitOffs = (int)Number(v.Element("BitOffs"))
            }).ToList();
        }

        /// <summary>
        /// The variables that lie in the slave's process data areas (Recv for inputs, Send for
        /// outputs: BitStart, BitLength). The entries of its assigned PDOs (those with an Sm) follow
        /// one another from the first area's start; a variable at an entry's bit takes the entry's
        /// index and sub-index and its PDO's index.
        /// </summary>
        private static List<EniVariable> SlaveVariables(List<EniVariable> image, XElement processData, string area, string pdo)
        {
            var areas = processData.Elements(area).Select(a => new { Start = Number(a.Element("BitStart")), Length = Number(a.Element("BitLength")) }).ToList();
            List<EniVariable> variables = image.Where(v => areas.Any(a => v.BitOffs >= a.Start && v.BitOffs < a.Start + a.Length)).ToList();
            long bit = areas.Count > 0 ? areas[0].Start : 0;
            foreach (XElement assigned in processData.Elements(pdo).Where(p => p.Attribute("Sm") != null))
            {
                foreach (XElement entry in assigned.Elements("Entry"))
                {
                    EniVariable variable = variables.FirstOrDefault(v => v.BitOffs == bit);
                    if (variable != null && Number(entry.Element("Index")) != 0)
                    {
                        variable.Index = (ushort)Number(entry.Element("Index"));
                        variable.SubIndex = (ushort)Number(entry.Element("SubIndex"));
                        variable.PdoIndex = (ushort)Number(assigned.Element("Index"));
                    }
                    bit += Number(entry.Element("BitLen"));
                }
            }
            return variables;
        }

        private static readonly Dictionary<string, string> s_iecTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "BOOL", "BOOLEAN" }, { "BIT", "BIT1" }, { "SINT", "INTEGER8" }, { "INT", "INTEGER16" }, { "DINT", "INTEGER32" },
            { "LINT", "INTEGER64" }, { "USINT", "UNSIGNED8" }, { "UINT", "UNSIGNED16" }, { "UDINT", "UNSIGNED32" },
            { "ULINT", "UNSIGNED64" }, { "REAL", "REAL32" }, { "LREAL", "REAL64" }
        };

        /// <summary>
        /// The CoE data type code (DN_EC_T_DEFTYPE) of a data type name: an IEC 61131 name (BOOL,
        /// UINT ...) or a CoE one (BOOLEAN, UNSIGNED16, BIT2 ...); 0 (unknown) for any other.
        /// </summary>
        private static ushort DefType(string name)
        {
            string coeName;
            DN_EC_T_DEFTYPE type;
            name = (name ?? string.Empty).Trim();
            return Enum.TryParse("ECT_DEFTYPE_" + (s_iecTypes.TryGetValue(name, out coeName) ? coeName : name), true, out type) ? (ushort)type : (ushort)0;
        }

        /// <summary>A decimal number, or hexadecimal written as #x...; 0 when missing.</summary>
        private static uint Number(XElement element)
        {
            if (element == null)
            {
                return 0;
            }
            string text = element.Value.Trim();
            if (text.StartsWith("#x", StringComparison.OrdinalIgnoreCase))
            {
                return uint.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return (uint)long.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    internal class EniSlave
    {
        public string Name;
        public ushort PhysAddr;
        public uint VendorId;
        public uint ProductCode;
        public uint RevisionNo;
        public EEscPort? PrevPort;
        public ushort PrevPhysAddr;
        public List<EniVariable> Inputs = new List<EniVariable>();
        public List<EniVariable> Outputs = new List<EniVariable>();
    }

    /// <summary>A variable of the process image: name, CoE data type, bits; the PDO entry it maps, when known.</summary>
    internal class EniVariable
    {
        public string Name;
        public ushort DataType;
        public int BitSize;
        public int BitOffs;
        public ushort Index;
        public ushort SubIndex;
        public ushort PdoIndex;
    }
}
