using System;

namespace EcEniEngine
{
    /// <summary>
    /// The slave information interface (EEPROM) image of a slave: the configuration area with its
    /// checksum, the identity (vendor id, product code, revision, serial number), the EEPROM
    /// size and version, and no categories.
    /// </summary>
    public static class EcEsiToEeprom
    {
        private const int DefaultSizeBytes = 2048;
        private const int ConfigAreaBytes = 14;
        private const int ChecksumOffset = 14;
        private const int VendorIdOffset = 0x10;
        private const int ProductCodeOffset = 0x14;
        private const int RevisionNoOffset = 0x18;
        private const int SerialNoOffset = 0x1C;
        private const int SizeOffset = 0x7C;
        private const int VersionOffset = 0x7E;
        private const int FirstCategoryOffset = 0x80;

        public static byte[] CreateFromSlave(EcEniSlave slave)
        {
            if (slave == null)
            {
                return null;
            }

            int size = DefaultSizeBytes;
            if (slave.SettingsData != null && slave.SettingsData.Settings != null && slave.SettingsData.Settings.EepromSize >= FirstCategoryOffset + 2)
            {
                size = (int)slave.SettingsData.Settings.EepromSize;
            }

            byte[] eeprom = new byte[size];
            for (int i = FirstCategoryOffset; i < size; i++)
            {
                eeprom[i] = 0xFF;
            }

            eeprom[ChecksumOffset] = Crc8(eeprom, ConfigAreaBytes);
            WriteUInt32(eeprom, VendorIdOffset, slave.VendorId);
            WriteUInt32(eeprom, ProductCodeOffset, slave.ProductCode);
            WriteUInt32(eeprom, RevisionNoOffset, slave.RevisionNo);
            WriteUInt32(eeprom, SerialNoOffset, slave.SerialNo);
            // The size word holds the size in KBit minus one.
            WriteUInt16(eeprom, SizeOffset, (ushort)Math.Max(0, size * 8 / 1024 - 1));
            WriteUInt16(eeprom, VersionOffset, 1);
            // End of the category list.
            WriteUInt16(eeprom, FirstCategoryOffset, 0xFFFF);
            return eeprom;
        }

        /// <summary>
        /// A slave of the device with the identity the image holds; null for an image too short to
        /// hold one.
        /// </summary>
        public static EcEniSlave CreateSlaveFromEeprom(EcEniDevice device, byte[] eeprom)
        {
            if (device == null || eeprom == null || eeprom.Length < SerialNoOffset + 4)
            {
                return null;
            }
            uint vendorId = BitConverter.ToUInt32(eeprom, VendorIdOffset);
            uint productCode = BitConverter.ToUInt32(eeprom, ProductCodeOffset);
            uint revisionNo = BitConverter.ToUInt32(eeprom, RevisionNoOffset);
            EcEniSlave slave = EcEniSlave.CreateSlave(device, vendorId, productCode, revisionNo, false);
            if (slave != null)
            {
                slave.SerialNo = BitConverter.ToUInt32(eeprom, SerialNoOffset);
            }
            return slave;
        }

        /// <summary>
        /// CRC-8 of the configuration area: polynomial x^8+x^2+x+1, start value 0xFF.
        /// </summary>
        private static byte Crc8(byte[] data, int length)
        {
            byte crc = 0xFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ 0x07) : (byte)(crc << 1);
                }
            }
            return crc;
        }

        private static void WriteUInt16(byte[] data, int offset, ushort value)
        {
            data[offset] = (byte)value;
            data[offset + 1] = (byte)(value >> 8);
        }

        private static void WriteUInt32(byte[] data, int offset, uint value)
        {
            WriteUInt16(data, offset, (ushort)value);
            WriteUInt16(data, offset + 2, (ushort)(value >> 16));
        }
    }
}
