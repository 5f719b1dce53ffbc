// Stand-in for CEcWrapperDotNet, the static part of the .NET wrapper of the native EtherCAT master:
// its constants and the conversions between process data / mailbox bytes and typed values.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace EcWrapperDotNet
{
    public class CEcWrapperDotNet
    {
        /// <summary>Slave id of the master itself (its object dictionary, the port neighbour of the first slave).</summary>
        public static readonly uint s_MASTER_SLAVE_ID = 0x10000;
        /// <summary>Flag of a port neighbour id: the master's redundancy port.</summary>
        public static readonly uint s_MASTER_RED_SLAVE_ID = 0x20000;
        /// <summary>Flag of a port neighbour id: a junction redundancy line; the low 16 bits are the station address.</summary>
        public static readonly uint s_JUNCTION_RED_FLAG = 0x40000;
        /// <summary>Version of this wrapper, bytes from high to low: leading field, major, minor, patch.</summary>
        public static readonly uint s_EC_VERSION = 0x01000000;
        /// <summary>Signature the init parameters must carry.</summary>
        public static readonly uint s_ATECAT_SIGNATURE = 0xEC000000 | (s_EC_VERSION >> 8);

        public static ECError GetSizeOfObject(object obj, out uint size)
        {
            size = 0;
            if (obj == null)
            {
                return ECError.EC_E_INVALIDPARM;
            }
            size = (uint)Marshal.SizeOf(obj);
            return ECError.EC_E_NOERROR;
        }

        /// <summary>Fills obj, an instance of a fixed-layout class, from the bytes of a mailbox upload.</summary>
        public static ECError CreateObjectFromBytes(byte[] data, ref object obj)
        {
            if (data == null || obj == null)
            {
                return ECError.EC_E_INVALIDPARM;
            }
            if (data.Length < Marshal.SizeOf(obj))
            {
                return ECError.EC_E_INVALIDSIZE;
            }
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.PtrToStructure(handle.AddrOfPinnedObject(), obj);
            }
            finally
            {
                handle.Free();
            }
            return ECError.EC_E_NOERROR;
        }

        /// <summary>The bytes of a fixed-layout object, as CreateObjectFromBytes reads them back.</summary>
        internal static byte[] GetBytesOfObject(object obj)
        {
            byte[] data = new byte[Marshal.SizeOf(obj)];
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(obj, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return data;
        }

        public static ECError ReadPdBytesFromAddress(IntPtr address, uint offset, uint size, out byte[] data)
        {
            data = new byte[size];
            if (address == IntPtr.Zero)
            {
                return ECError.EC_E_INVALIDPARM;
            }
            Marshal.Copy(new IntPtr(address.ToInt64() + offset), data, 0, (int)size);
            return ECError.EC_E_NOERROR;
        }

        /// <summary>Copies bitLength bits from bitOffset (least significant bit first) into a new array.</summary>
        public static ECError ReadPdBitsFromBytes(byte[] data, uint bitOffset, uint bitLength, out byte[] result)
        {
            result = new byte[(bitLength + 7) / 8];
            if (data == null || bitOffset + bitLength > data.Length * 8L)
            {
                return ECError.EC_E_INVALIDSIZE;
            }
            CopyBits(data, bitOffset, result, 0, bitLength);
            return ECError.EC_E_NOERROR;
        }

        public static ECError ReadValueFromBytes(byte[] data, uint bitOffset, uint bitLength, DN_EC_T_DEFTYPE type, out object value)
        {
            value = null;
            byte[] bytes;
            ECError result = ReadPdBitsFromBytes(data, bitOffset, bitLength, out bytes);
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            value = FromBytes(type, bytes);
            return value == null ? ECError.EC_E_INVALIDPARM : ECError.EC_E_NOERROR;
        }

        public static ECError WriteValueToBytes(byte[] data, uint bitOffset, uint bitLength, DN_EC_T_DEFTYPE type, object value)
        {
            byte[] bytes;
            ECError result = ConvValueToBytes(type, value, out bytes);
            if (result != ECError.EC_E_NOERROR)
            {
                return result;
            }
            if (data == null || bitOffset + bitLength > data.Length * 8L || bitLength > bytes.Length * 8L)
            {
                return ECError.EC_E_INVALIDSIZE;
            }
            CopyBits(bytes, 0, data, bitOffset, bitLength);
            return ECError.EC_E_NOERROR;
        }

        /// <summary>Little-endian bytes of a value of the given type; strings as their characters.</summary>
        public static ECError ConvValueToBytes(DN_EC_T_DEFTYPE type, object value, out byte[] data)
        {
            data = null;
            if (value == null)
            {
                return ECError.EC_E_INVALIDPARM;
            }
            try
            {
                switch (type)
                {
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_VARSTRING:
                        data = Encoding.UTF8.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                        return ECError.EC_E_NOERROR;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNICODE_STRING:
                        data = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                        return ECError.EC_E_NOERROR;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_REAL32:
                        data = BitConverter.GetBytes(Convert.ToSingle(value, CultureInfo.InvariantCulture));
                        return ECError.EC_E_NOERROR;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_REAL64:
                        data = BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                        return ECError.EC_E_NOERROR;
                }
                if (value is byte[])
                {
                    data = (byte[])value;
                    return ECError.EC_E_NOERROR;
                }
                int size = ByteSize(type);
                if (size == 0)
                {
                    return ECError.EC_E_INVALIDPARM;
                }
                ulong raw = value is bool ? ((bool)value ? 1ul : 0ul)
                    : IsSigned(type) ? (ulong)Convert.ToInt64(value, CultureInfo.InvariantCulture)
                    : Convert.ToUInt64(value, CultureInfo.InvariantCulture);
                data = new byte[size];
                for (int i = 0; i < size; i++)
                {
                    data[i] = (byte)(raw >> (8 * i));
                }
                return ECError.EC_E_NOERROR;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return ECError.EC_E_INVALIDPARM;
            }
        }

        public static string ConvValueToString(DN_EC_T_DEFTYPE type, object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The typed value a text gives (decimal, or hexadecimal with 0x or #x); null when it gives none.</summary>
        public static object ConvValueFromString(DN_EC_T_DEFTYPE type, string text)
        {
            if (text == null)
            {
                return null;
            }
            text = text.Trim();
            try
            {
                switch (type)
                {
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_VARSTRING:
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNICODE_STRING:
                        return text;
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BOOLEAN:
                        if (text == "1" || text == "0")
                        {
                            return text == "1";
                        }
                        return bool.Parse(text);
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_REAL32:
                        return float.Parse(text, CultureInfo.InvariantCulture);
                    case DN_EC_T_DEFTYPE.ECT_DEFTYPE_REAL64:
                        return double.Parse(text, CultureInfo.InvariantCulture);
                }
                int size = ByteSize(type);
                if (size == 0)
                {
                    return null;
                }
                bool hex = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || text.StartsWith("#x", StringComparison.OrdinalIgnoreCase);
                if (hex || !IsSigned(type))
                {
                    ulong raw = hex ? ulong.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                        : ulong.Parse(text, CultureInfo.InvariantCulture);
                    if (size < 8 && raw >> (8 * size) != 0)
                    {
                        return null;
                    }
                    return FromBytes(type, BitConverter.GetBytes(raw));
                }
                long signed = long.Parse(text, CultureInfo.InvariantCulture);
                long limit = size < 8 ? 1L << (8 * size - 1) : long.MaxValue;
                if (size < 8 && (signed < -limit || signed >= limit))
                {
                    return null;
                }
                return FromBytes(type, BitConverter.GetBytes(signed));
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                return null;
            }
        }

        /// <summary>The value of the given type that little-endian bytes hold; null for a type without one.</summary>
        private static object FromBytes(DN_EC_T_DEFTYPE type, byte[] bytes)
        {
            switch (type)
            {
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BOOLEAN:
                    return (bytes[0] & 1) != 0;
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_REAL32:
                    return BitConverter.ToSingle(Padded(bytes, 4), 0);
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_REAL64:
                    return BitConverter.ToDouble(Padded(bytes, 8), 0);
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_VARSTRING:
                    int length = Array.IndexOf(bytes, (byte)0);
                    return Encoding.UTF8.GetString(bytes, 0, length < 0 ? bytes.Length : length);
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNICODE_STRING:
                    return Encoding.Unicode.GetString(bytes).TrimEnd('\0');
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_OCTETSTRING:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_ARRAY_OF_INT:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_ARRAY_OF_SINT:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_ARRAY_OF_DINT:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_ARRAY_OF_UDINT:
                    return bytes;
            }
            int size = ByteSize(type);
            if (size == 0)
            {
                return null;
            }
            ulong value = BitConverter.ToUInt64(Padded(bytes, 8), 0);
            if (size < 8)
            {
                value &= (1ul << (8 * size)) - 1;
            }
            if (IsSigned(type))
            {
                int shift = 64 - 8 * size;
                long signed = ((long)(value << shift)) >> shift;
                switch (size)
                {
                    case 1: return (sbyte)signed;
                    case 2: return (short)signed;
                    case 3:
                    case 4: return (int)signed;
                    default: return signed;
                }
            }
            switch (size)
            {
                case 1: return (byte)value;
                case 2: return (ushort)value;
                case 3:
                case 4: return (uint)value;
                default: return value;
            }
        }

        private static byte[] Padded(byte[] bytes, int length)
        {
            byte[] result = new byte[Math.Max(length, bytes.Length)];
            Array.Copy(bytes, result, bytes.Length);
            return result;
        }

        private static bool IsSigned(DN_EC_T_DEFTYPE type)
        {
            switch (type)
            {
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER8:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER16:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER24:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER32:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER40:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER48:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER56:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER64:
                    return true;
            }
            return false;
        }

        /// <summary>Byte size of an integer-like type; 0 for the others.</summary>
        private static int ByteSize(DN_EC_T_DEFTYPE type)
        {
            switch (type)
            {
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BOOLEAN:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER8:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED8:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BYTE:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BITARR8:
                    return 1;
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER16:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED16:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_WORD:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BITARR16:
                    return 2;
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER24:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED24:
                    return 3;
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER32:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED32:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_DWORD:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_BITARR32:
                    return 4;
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER40:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED40:
                    return 5;
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER48:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED48:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_TIME_OF_DAY:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_TIME_DIFFERENCE:
                    return 6;
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER56:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED56:
                    return 7;
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_INTEGER64:
                case DN_EC_T_DEFTYPE.ECT_DEFTYPE_UNSIGNED64:
                    return 8;
            }
            if (type >= DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT1 && type <= DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT16)
            {
                return type <= DN_EC_T_DEFTYPE.ECT_DEFTYPE_BIT8 ? 1 : 2;
            }
            return 0;
        }

        internal static void CopyBits(byte[] source, uint sourceBit, byte[] target, uint targetBit, uint bitLength)
        {
            for (uint i = 0; i < bitLength; i++)
            {
                uint from = sourceBit + i;
                uint to = targetBit + i;
                bool set = (source[from / 8] & (1 << (int)(from % 8))) != 0;
                if (set)
                {
                    target[to / 8] |= (byte)(1 << (int)(to % 8));
                }
                else
                {
                    target[to / 8] &= (byte)~(1 << (int)(to % 8));
                }
            }
        }
    }
}
