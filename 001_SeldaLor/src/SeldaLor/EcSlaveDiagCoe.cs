namespace SeldaLor
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using Logger = EcResources.Logger;

    /// <summary>
    /// Online CoE access (SDO upload/download, object list) to a slave or, with address 0, to the
    /// master itself.
    /// </summary>
    public class EcSlaveDiagCoe
    {
        private readonly EcDevice m_device;
        private readonly uint m_address;

        private EcSlaveDiagCoe(EcDevice device, uint address)
        {
            m_device = device;
            m_address = address;
            OdIndices = new ReadOnlyCollection<ushort>(new ushort[0]);
            OdSubIndexCounts = new Dictionary<ushort, byte>();
        }

        /// <summary>
        /// Indices of the objects read by ReadOdEnties.
        /// </summary>
        public ReadOnlyCollection<ushort> OdIndices { get; private set; }

        /// <summary>
        /// Highest sub index of each object read by ReadOdEnties (when sub indices were read).
        /// </summary>
        public Dictionary<ushort, byte> OdSubIndexCounts { get; private set; }

        public static EcSlaveDiagCoe Create(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "slave"))
            {
                return null;
            }

            return new EcSlaveDiagCoe(slave.Device, slave.Address);
        }

        public static EcSlaveDiagCoe CreateForDevice(EcDevice device)
        {
            if (Logger.InternalError.AssertArgument(device != null, "device"))
            {
                return null;
            }

            return new EcSlaveDiagCoe(device, 0);
        }

        /// <summary>
        /// SDO upload of bitSize bits (at least one byte) of the entry.
        /// </summary>
        public bool Read(uint index, uint subIndex, uint bitSize, bool completeAccess, out byte[] data)
        {
            data = null;
            if (m_device.GetMasterUnit() == null)
            {
                return false;
            }

            uint length = (bitSize + 7) / 8;
            return m_device.GetMasterUnit().TryReadMailbox(m_address, (ushort)index, (byte)subIndex, length == 0 ? 1 : length, completeAccess, out data);
        }

        /// <summary>
        /// SDO download of the data to the entry.
        /// </summary>
        public bool Write(uint index, uint subIndex, uint bitSize, bool completeAccess, byte[] data)
        {
            if (m_device.GetMasterUnit() == null)
            {
                return false;
            }

            return m_device.GetMasterUnit().WriteMailbox(m_address, (ushort)index, (byte)subIndex, completeAccess, data);
        }

        /// <summary>
        /// Reads the object list; unless indicesOnly, also the highest sub index (sub index 0) of each
        /// object.
        /// </summary>
        public bool ReadOdEnties(bool indicesOnly, bool completeAccess, bool reload)
        {
            if (m_device.GetMasterUnit() == null)
            {
                return false;
            }

            ushort[] indices = m_device.GetMasterUnit().GetOdIndexList(m_address);
            if (indices == null)
            {
                return false;
            }

            var counts = new Dictionary<ushort, byte>();
            if (!indicesOnly)
            {
                foreach (ushort index in indices)
                {
                    byte[] data;
                    if (Read(index, 0, 8, false, out data) && data.Length > 0)
                    {
                        counts[index] = data[0];
                    }
                }
            }

            OdIndices = new List<ushort>(indices).AsReadOnly();
            OdSubIndexCounts = counts;
            return true;
        }

        /// <summary>
        /// Writes the objects read by ReadOdEnties as a device profile dictionary (ESI form).
        /// </summary>
        public bool ExportOd(Stream stream, bool indent)
        {
            if (stream == null)
            {
                return false;
            }

            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = indent, CloseOutput = false }))
            {
                writer.WriteStartElement("DeviceProfile");
                writer.WriteStartElement("Dictionary");
                writer.WriteStartElement("Objects");
                foreach (ushort index in OdIndices)
                {
                    writer.WriteStartElement("Object");
                    writer.WriteElementString("Index", "#x" + index.ToString("X4", CultureInfo.InvariantCulture));
                    writer.WriteElementString("Name", index.ToString("X4", CultureInfo.InvariantCulture));
                    byte count;
                    if (OdSubIndexCounts.TryGetValue(index, out count))
                    {
                        writer.WriteElementString("SubIndexCount", count.ToString(CultureInfo.InvariantCulture));
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            return true;
        }
    }
}
