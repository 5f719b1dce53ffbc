using System;
using System.IO;
using System.Linq;
using System.Text;
using EcEniEngine.Xml.Esi;
using EniImport;
using Logger = EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// The slave information interface (EEPROM) image of a slave: the configuration area with its
    /// checksum, the identity (vendor id, product code, revision, serial number), the bootstrap
    /// mailbox, the EEPROM size and version, and the categories (each a type word and a length
    /// word in words before its data) ended by 0xFFFF. Where the slave's device description (its
    /// ESI file) describes an EEPROM, the image takes its byte size, configuration data, bootstrap
    /// mailbox and categories from it; otherwise the configuration area is zero and there are no
    /// categories.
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
        private const int BootStrapOffset = 0x28;
        private const int BootStrapBytes = 8;
        private const int SizeOffset = 0x7C;
        private const int VersionOffset = 0x7E;
        private const int FirstCategoryOffset = 0x80;

        public static byte[] CreateFromSlave(EcEniSlave slave)
        {
            if (slave == null)
            {
                return null;
            }

            EcEsiInfoEeprom esiEeprom = ReadEsiEeprom(slave);
            int size = DefaultSizeBytes;
            if (esiEeprom != null && esiEeprom.ByteSize >= FirstCategoryOffset + 2)
            {
                size = (int)esiEeprom.ByteSize;
            }
            else if (slave.SettingsData != null && slave.SettingsData.Settings != null && slave.SettingsData.Settings.EepromSize >= FirstCategoryOffset + 2)
            {
                size = (int)slave.SettingsData.Settings.EepromSize;
            }

            byte[] eeprom = new byte[size];
            for (int i = FirstCategoryOffset; i < size; i++)
            {
                eeprom[i] = 0xFF;
            }

            if (esiEeprom != null)
            {
                CopyInto(eeprom, 0, esiEeprom.ConfigData, ConfigAreaBytes);
                CopyInto(eeprom, BootStrapOffset, esiEeprom.BootStrap, BootStrapBytes);
            }
            eeprom[ChecksumOffset] = Crc8(eeprom, ConfigAreaBytes);
            WriteUInt32(eeprom, VendorIdOffset, slave.VendorId);
            WriteUInt32(eeprom, ProductCodeOffset, slave.ProductCode);
            WriteUInt32(eeprom, RevisionNoOffset, slave.RevisionNo);
            WriteUInt32(eeprom, SerialNoOffset, slave.SerialNo);
            // The size word holds the size in KBit minus one.
            WriteUInt16(eeprom, SizeOffset, (ushort)Math.Max(0, size * 8 / 1024 - 1));
            WriteUInt16(eeprom, VersionOffset, 1);
            // The categories in their order, as far as they fit before the end word.
            int offset = FirstCategoryOffset;
            if (esiEeprom != null)
            {
                foreach (EcEsiInfoEeprom.Category category in esiEeprom.Categories)
                {
                    byte[] data = CategoryData(category);
                    int words = (data.Length + 1) / 2;
                    if (offset + 4 + words * 2 + 2 > size)
                    {
                        break;
                    }
                    WriteUInt16(eeprom, offset, (ushort)category.CatNo);
                    WriteUInt16(eeprom, offset + 2, (ushort)words);
                    Array.Copy(data, 0, eeprom, offset + 4, data.Length);
                    if (data.Length % 2 != 0)
                    {
                        eeprom[offset + 4 + data.Length] = 0;
                    }
                    offset += 4 + words * 2;
                }
            }
            // End of the category list.
            WriteUInt16(eeprom, offset, 0xFFFF);
            return eeprom;
        }

        /// <summary>
        /// The EEPROM that the slave's ESI file describes for its device (read by the ESI converter);
        /// null when the file cannot be read or describes none.
        /// </summary>
        private static EcEsiInfoEeprom ReadEsiEeprom(EcEniSlave slave)
        {
            EcEniDevice device = slave.Device;
            string esiName = slave.EsiFileName;
            if (device == null || string.IsNullOrEmpty(esiName))
            {
                return null;
            }
            Stream stream = null;
            try
            {
                stream = EcEniFile.GlobalIoManager.GetReadEsiStream(esiName);
                if (stream == null)
                {
                    return null;
                }
                MemoryStream content = new MemoryStream();
                EcXmlUtility.CopyStream(stream, content);
                EsiXsdConverter converter = new EsiXsdConverter();
                if (!converter.LoadBytes(content.ToArray(), false))
                {
                    return null;
                }
                EcEsiConfigSlave esiSlave = (converter.BuildSlaves(device.EsiDevice) ?? new EcEsiConfigSlave[0])
                    .FirstOrDefault(s => s.Information.ProductCode == slave.ProductCode && s.Information.RevisionNo.GetValueOrDefault() == slave.RevisionNo);
                return esiSlave != null ? esiSlave.Information.Eeprom : null;
            }
            catch (Exception ex)
            {
                Logger.LogManager.GlobalLogger.LogException(esiName, ex);
                return null;
            }
            finally
            {
                if (stream != null)
                {
                    EcEniFile.GlobalIoManager.ReleaseStream(stream);
                }
            }
        }

        /// <summary>
        /// The data of a category: its data bytes, its string (8 bit text), or its 16 or 32 bit value.
        /// </summary>
        private static byte[] CategoryData(EcEsiInfoEeprom.Category category)
        {
            if (category.Data != null)
            {
                return category.Data;
            }
            if (category.DataString != null)
            {
                return Encoding.GetEncoding(28591).GetBytes(category.DataString);
            }
            if (category.DataUdint != null)
            {
                return BitConverter.GetBytes(category.DataUdint.Value);
            }
            if (category.DataUint != null)
            {
                return BitConverter.GetBytes(category.DataUint.Value);
            }
            return new byte[0];
        }

        private static void CopyInto(byte[] eeprom, int offset, byte[] data, int maxLength)
        {
            if (data != null)
            {
                Array.Copy(data, 0, eeprom, offset, Math.Min(data.Length, maxLength));
            }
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
