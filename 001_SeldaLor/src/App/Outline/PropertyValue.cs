/*
 * Stores a value as a raw byte array tagged with a DataKind and decodes it into typed values on
 * demand. Setters encode through BitConverter or an ASCII or UTF-16 encoder. Getters decode with
 * BitConverter, so multi-byte numbers follow the machine's byte order. Integer getters pass
 * through Widen, which pads or truncates the stored bytes to the requested width, while the TrySet
 * methods pass through StoreBytes, which does the reverse. Value() reads the kind and picks one
 * getter, and ToString formats that result.
 */
using System;
using System.Text;
namespace App.Outline
{
    internal class PropertyValue
    {
        #region Setters & Getters
        /// <summary>
        /// The one buffer all getters and setters share. SetBytes keeps the caller's array itself,
        /// so later writes to that array, or in-place writes by SetBool, SetByte and SetSByte, are
        /// seen by both sides.
        /// </summary>
        private byte[] bytes;
        private DataKind kind;
        public byte[] Bytes()
        {
            return bytes;
        }
        public void SetBytes(byte[] value)
        {
            bytes = value;
        }
        public DataKind Kind()
        {
            return kind;
        }
        public void SetKind(DataKind value)
        {
            kind = value;
        }
        /// <summary>
        /// Only the first byte counts: any nonzero value reads as true, and a null or empty buffer
        /// reads as false.
        /// </summary>
        public bool AsBool()
        {
            if (Bytes() == null || Bytes().Length == 0) return false;
            return (Bytes()[0] != 0);
        }
        public void SetBool(bool value)
        {
            // A buffer of exactly one byte is overwritten in place; any other length is replaced
            // by a fresh one-byte array, so a longer value shrinks to one byte.
            if (Bytes() == null || Bytes().Length != 1) SetBytes(new byte[1]);
            Bytes()[0] = (byte)(value ? 1 : 0);
        }
        public string AsAsciiString()
        {
            if (Bytes() == null) return Localization.Messages.N();
            var encoder = new ASCIIEncoding();
            return encoder.GetString(Bytes());
        }
        public void SetAsciiString(string value)
        {
            if (EcResources.Logger.InternalError.Assert(value != null, Localization.Messages.nP())) return;
            // ASCIIEncoding turns characters above 0x7F into '?' bytes, so non-ASCII text does not
            // survive a round trip.
            ASCIIEncoding utf8 = new ASCIIEncoding();
            SetBytes(utf8.GetBytes(value));
        }
        public string AsUnicodeString()
        {
            if (Bytes() == null) return Localization.Messages.N();
            // UnicodeEncoding reads two bytes per character in little-endian order, the same
            // layout SetUnicodeString writes, with no byte order mark.
            var encoder = new UnicodeEncoding();
            return encoder.GetString(Bytes());
        }
        public void SetUnicodeString(string value)
        {
            if (EcResources.Logger.InternalError.Assert(value != null, Localization.Messages.np())) return;
            UnicodeEncoding utf16 = new UnicodeEncoding();
            SetBytes(utf16.GetBytes(value));
        }
        public float AsSingle()
        {
            // Only an exact 4-byte buffer is decoded; any other length, including an 8-byte
            // double, gives NaN.
            if (Bytes() == null || Bytes().Length != 4) return Single.NaN;
            return BitConverter.ToSingle(Bytes(), 0);
        }
        public void SetSingle(float value)
        {
            SetBytes(BitConverter.GetBytes(value));
        }
        public double AsDouble()
        {
            if (Bytes() == null || Bytes().Length != 8) return Double.NaN;
            return BitConverter.ToDouble(Bytes(), 0);
        }
        public void SetDouble(double value)
        {
            SetBytes(BitConverter.GetBytes(value));
        }
        public byte AsByte()
        {
            // An empty buffer returns 255, the same as a stored 255, so this result alone cannot
            // signal a missing value.
            if (Bytes() == null || Bytes().Length < 1) return Byte.MaxValue;
            return Bytes()[0];
        }
        public void SetByte(byte value)
        {
            if (Bytes() == null || Bytes().Length != 1) SetBytes(new byte[1]);
            Bytes()[0] = value;
        }
        public ushort AsUInt16()
        {
            // Widen zero-extends or truncates to two bytes. On a little-endian machine, a stored
            // {0x34} reads as 52 and {0x34, 0x12, 0x99} reads as 0x1234 (4660). A null or empty
            // buffer gives UInt16.MaxValue.
            byte[] data = Widen(2, false);
            if (data != null) return BitConverter.ToUInt16(data, 0);
            return UInt16.MaxValue;
        }
        public uint AsUInt32()
        {
            byte[] data = Widen(4, false);
            if (data != null) return BitConverter.ToUInt32(data, 0);
            return UInt32.MaxValue;
        }
        public ulong AsUInt64()
        {
            byte[] data = Widen(8, false);
            if (data != null) return BitConverter.ToUInt64(data, 0);
            return UInt64.MaxValue;
        }
        public sbyte AsSByte()
        {
            // Reinterprets the first byte's bits, so 0xFF reads as -1; an empty buffer gives 127.
            if (Bytes() == null || Bytes().Length < 1) return SByte.MaxValue;
            return (sbyte)Bytes()[0];
        }
        public void SetSByte(sbyte value)
        {
            if (Bytes() == null || Bytes().Length != 1) SetBytes(new byte[1]);
            Bytes()[0] = (byte)value;
        }
        public Int16 AsInt16()
        {
            // Widen sign-extends from the last stored byte, so {0x80} becomes {0x80, 0xFF} and
            // reads as -128 on a little-endian machine. A null or empty buffer gives -1, the same
            // as a stored -1.
            byte[] data = Widen(2, true);
            if (data != null) return BitConverter.ToInt16(data, 0);
            return -1;
        }
        public int AsInt32()
        {
            byte[] data = Widen(4, true);
            if (data != null) return BitConverter.ToInt32(data, 0);
            return -1;
        }
        public long AsInt64()
        {
            byte[] data = Widen(8, true);
            if (data != null) return BitConverter.ToInt64(data, 0);
            return -1L;
        }
        /// <summary>
        /// Boxes the decoded value for the current kind, and several kinds share one getter. Kinds
        /// with no case here, such as t, u, V, v and W, reach the default and return the raw array.
        /// </summary>
        public object Value()
        {
            switch (Kind())
            {
                case DataKind.A:
                    return Bytes();
                case DataKind.J:
                    return AsSByte();
                case DataKind.j:
                    return AsInt16();
                case DataKind.K:
                case DataKind.k:
                    return AsInt32();
                case DataKind.L:
                case DataKind.l:
                case DataKind.M:
                case DataKind.m:
                    return AsInt64();
                case DataKind.N:
                    return AsByte();
                case DataKind.n:
                    return AsUInt16();
                case DataKind.O:
                case DataKind.o:
                    return AsUInt32();
                case DataKind.P:
                case DataKind.p:
                case DataKind.Q:
                case DataKind.q:
                case DataKind.R:
                case DataKind.r:
                    return AsUInt64();
                case DataKind.S:
                    return AsSingle();
                case DataKind.s:
                    return AsDouble();
                case DataKind.T:
                    return AsAsciiString();
                case DataKind.U:
                    return AsUnicodeString();
                case DataKind.B:
                case DataKind.b:
                    return AsBool();
                case DataKind.C:
                    return AsByte();
                case DataKind.c:
                case DataKind.I:
                    return AsUInt16();
                case DataKind.D:
                case DataKind.i:
                    return AsUInt32();
                case DataKind.d:
                case DataKind.E:
                case DataKind.e:
                case DataKind.F:
                case DataKind.f:
                case DataKind.G:
                case DataKind.g:
                case DataKind.H:
                case DataKind.h:
                    return AsByte();
                default:
                    return Bytes();
            }
        }
        public override string ToString()
        {
            // A null from Value() is replaced by the Messages.N() result; a raw byte array prints
            // its type name, since arrays use object.ToString.
            return Value() == null ? Localization.Messages.N() : Value().ToString();
        }
        private byte[] Widen(uint size, bool signed)
        {
            // Sizes above 8 are refused; the callers here ask only for 2, 4 or 8.
            if (Bytes() == null || Bytes().Length < 1 ||
                size > 8) return null;
            byte[] outVal = new byte[size];
            // The sign comes from the top bit of the last stored byte, the most significant byte
            // in little-endian order. Filling with 0xFF first means the bytes the copy does not
            // overwrite carry the sign.
            if (signed && ((Bytes()[Bytes().Length - 1] & 0x80) != 0))
            {
                for (int i = 0; i < size; i++)
                    outVal[i] = 0xFF;
            }
            // Copies at most size bytes, keeping the leading bytes and dropping the rest when the
            // buffer is longer than the target.
            Buffer.BlockCopy(Bytes(), 0, outVal, 0, Math.Min(Bytes().Length, (int)size));
            return outVal;
        }
        private bool StoreBytes(byte[] data, uint size)
        {
            // Rejects null, empty or over-long input and any size outside 1 to 8, leaving the
            // current buffer untouched when it returns false.
            if (data == null || data.Length < 1 || data.Length > 8 ||
                size < 1 || size > 8) return false;
            // Allocates a new array rather than reusing the buffer, then copies the leading bytes;
            // any extra bytes stay zero and are not sign-extended. On a little-endian machine,
            // TrySetUInt32(0x12345678, 2) stores {0x78, 0x56}, and TrySetInt32(-1, 8) stores four
            // 0xFF bytes followed by four zeros.
            SetBytes(new byte[size]);
            Buffer.BlockCopy(data, 0, Bytes(), 0, Math.Min(data.Length, (int)size));
            return true;
        }
        /// <summary>
        /// Each TrySet method hands BitConverter's full 8- or 4-byte form to StoreBytes and returns
        /// its result, so false means size was outside 1 to 8.
        /// </summary>
        public bool TrySetUInt64(ulong value, uint size)
        {
            return StoreBytes(BitConverter.GetBytes(value), size);
        }
        public bool TrySetUInt32(uint value, uint size)
        {
            return StoreBytes(BitConverter.GetBytes(value), size);
        }
        public bool TrySetInt64(long value, uint size)
        {
            return StoreBytes(BitConverter.GetBytes(value), size);
        }
        public bool TrySetInt32(int value, uint size)
        {
            return StoreBytes(BitConverter.GetBytes(value), size);
        }
        #endregion
    }
}
