using System;
using System.Text;
using Logger = EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// Raw value of a CoE object dictionary entry with typed views; the CoE twin of EcEniSoeOdValue.
    /// </summary>
    public class EcEniCoeOdValue
    {
        #region [ --- Properties --- ]

        public byte[] RawValue { get { return m_RawValue; } set { m_RawValue = value; } }
        public EcEniCoeOdDataType Type { get { return m_Type; } set { m_Type = value; } }

        #endregion [ --- Properties --- ]



        #region [ --- Member Variables --- ]

        private byte[]              m_RawValue;
        private EcEniCoeOdDataType  m_Type;

        #endregion [ --- Member Variables --- ]



        #region [ --- Public Methods --- ]

        public bool BooleanValue
        {
            // A null or empty raw value reads as false; only the first byte counts, and any
            // nonzero value is true.
            get
            {
                // Delphi int to bool negations
                if (m_RawValue == null || m_RawValue.Length == 0)
                    { return false; }
                return (m_RawValue[0] != 0);
            }
            set
            {
                // The result is always exactly one byte, 1 or 0; any array of another length is
                // replaced.
                if (m_RawValue == null || m_RawValue.Length != 1)
                    { m_RawValue = new byte[1]; }
                m_RawValue[0] = (value) ? (byte)1 : (byte)0;
            }
        }


        public string AsciiStringValue
        {
            get
            {
                // A null raw value gives the za.aoq.d() text instead of null.
                if (m_RawValue == null)
                    { return za.aoq.d(); }
                // Bytes above 0x7F cannot be represented and decode as '?'.
                ASCIIEncoding ascii = new ASCIIEncoding();
                return ascii.GetString(m_RawValue);
            }
            set
            {
                // A null value is reported through the assert, and the raw bytes stay as they
                // were.
                if (Logger.InternalError.Assert(value != null, za.aoq.il()))
                    { return; }
                ASCIIEncoding ascii = new ASCIIEncoding();
                // Characters outside ASCII are stored as '?'.
                m_RawValue = ascii.GetBytes(value);
            }
        }


        public string UnicodeStringValue
        {
            get
            {
                if (m_RawValue == null)
                    { return za.aoq.d(); }
                // UTF-16 little-endian without a byte order mark; a trailing odd byte decodes as a
                // replacement character.
                UnicodeEncoding unicode = new UnicodeEncoding();
                return unicode.GetString(m_RawValue);
            }
            set
            {
                if (Logger.InternalError.Assert(value != null, za.aoq.iM()))
                    { return; }
                UnicodeEncoding unicode = new UnicodeEncoding();
                m_RawValue = unicode.GetBytes(value);
            }
        }


        public float Real32Value
        {
            get
            {
                // Only a raw value of exactly four bytes is read; anything else gives NaN, the
                // same result a stored NaN gives.
                if (m_RawValue == null || m_RawValue.Length != sizeof(Single))
                    { return float.NaN; }
                return BitConverter.ToSingle(m_RawValue, 0);
            }
            set
            {
                m_RawValue = BitConverter.GetBytes(value);
            }
        }
        

        public double Real64Value
        {
            get
            {
                if (m_RawValue == null || m_RawValue.Length != sizeof(double))
                    { return double.NaN; }
                return BitConverter.ToDouble(m_RawValue, 0);
            }
            set
            {
                m_RawValue = BitConverter.GetBytes(value);
            }
        }


        public Byte Uint8Value
        {
            get
            {
                // With no byte the result is 0xFF, which cannot be told apart from a stored 255.
                if (m_RawValue != null && m_RawValue.Length >= sizeof(Byte))
                    { return m_RawValue[0]; }
                return 0xFF;
            }
            set
            {
                if (m_RawValue == null || m_RawValue.Length != sizeof(Byte))
                    { m_RawValue = new byte[1]; }
                m_RawValue[0] = value;
            }
        }


        public UInt16 Uint16Value
        {
            get
            {
                // Shorter raw values are zero-extended and longer ones cut to their first bytes,
                // so {0x34, 0x12, 0x56} reads as 0x1234.
                byte[] bytes = GetRawBytes(sizeof(UInt16), false);
                if (bytes != null)
                    { return BitConverter.ToUInt16(bytes, 0); }
                return 0xFFFF;
            }
        }


        public UInt32 Uint32Value
        {
            get
            {
                byte[] bytes = GetRawBytes(sizeof(UInt32), false);
                if (bytes != null)
                    { return BitConverter.ToUInt32(bytes, 0); }
                return 0xFFFFFFFF;
            }
        }


        public UInt64 Uint64Value
        {
            get
            {
                byte[] bytes = GetRawBytes(sizeof(UInt64), false);
                if (bytes != null)
                    { return BitConverter.ToUInt64(bytes, 0); }
                return 0xFFFFFFFFFFFFFFFF;
            }
        }


        public sbyte Int8Value
        {
            get
            {
                if (m_RawValue != null && m_RawValue.Length >= sizeof(Byte))
                    { return (sbyte)m_RawValue[0]; }
                // A missing byte reads as 127.
                return 0x7F;
            }
            set
            {
                if (m_RawValue == null || m_RawValue.Length != sizeof(Byte))
                    { m_RawValue = new byte[1]; }
                m_RawValue[0] = (Byte)value;
            }
        }


        public Int16 Int16Value
        {
            get
            {
                byte[] bytes = GetRawBytes(sizeof(Int16), true);
                if (bytes != null)
                    { return BitConverter.ToInt16(bytes, 0); }
                return -1;
            }
        }


        public Int32 Int32Value
        {
            get
            {
                // Sign-extended from the last raw byte, so an INTEGER24 {0x00, 0x00, 0x80} gives
                // -8388608. A missing value gives -1, the same as a stored -1.
                byte[] bytes = GetRawBytes(sizeof(Int32), true);
                if (bytes != null)
                    { return BitConverter.ToInt32(bytes, 0); }
                return -1;
            }
        }


        public Int64 Int64Value
        {
            get
            {
                byte[] bytes = GetRawBytes(sizeof(Int64), true);
                if (bytes != null)
                    { return BitConverter.ToInt64(bytes, 0); }
                return -1;
            }
        }


        public object Value
        {
            get
            {
                switch (Type)
                {
                    case EcEniCoeOdDataType.EInteger8:  { return Int8Value; }
                    case EcEniCoeOdDataType.EInteger16: { return Int16Value; }
                    // The 24-bit and 40 to 56-bit types are read through the next wider getter,
                    // which pads them with zeros or, for signed types, by sign.
                    case EcEniCoeOdDataType.EInteger24: { return Int32Value; }
                    case EcEniCoeOdDataType.EInteger32: { return Int32Value; }
                    case EcEniCoeOdDataType.EInteger40: { return Int64Value; }
                    case EcEniCoeOdDataType.EInteger48: { return Int64Value; }
                    case EcEniCoeOdDataType.EInteger56: { return Int64Value; }
                    case EcEniCoeOdDataType.EInteger64: { return Int64Value; }

                    case EcEniCoeOdDataType.EUnsigned8:  { return Uint8Value; }
                    case EcEniCoeOdDataType.EUnsigned16: { return Uint16Value; }
                    case EcEniCoeOdDataType.EUnsigned24: { return Uint32Value; }
                    case EcEniCoeOdDataType.EUnsigned32: { return Uint32Value; }
                    case EcEniCoeOdDataType.EUnsigned40: { return Uint64Value; }
                    case EcEniCoeOdDataType.EUnsigned48: { return Uint64Value; }
                    case EcEniCoeOdDataType.EUnsigned56: { return Uint64Value; }
                    case EcEniCoeOdDataType.EUnsigned64: { return Uint64Value; }

                    case EcEniCoeOdDataType.EReal32: { return Real32Value; }
                    case EcEniCoeOdDataType.EReal64: { return Real64Value; }

                    case EcEniCoeOdDataType.EVisibleString:  { return AsciiStringValue; }
                    case EcEniCoeOdDataType.EUnicodeString:  { return UnicodeStringValue; }

                    case EcEniCoeOdDataType.EBoolean:  { return BooleanValue; }
                    case EcEniCoeOdDataType.EBit:      { return BooleanValue; }

                    case EcEniCoeOdDataType.EByte: { return Uint8Value; }
                    case EcEniCoeOdDataType.EWord: { return Uint16Value; }
                    case EcEniCoeOdDataType.EDword: { return Uint32Value; }

                    case EcEniCoeOdDataType.EBit1: { return Uint8Value; }
                    case EcEniCoeOdDataType.EBit2: { return Uint8Value; }
                    case EcEniCoeOdDataType.EBit3: { return Uint8Value; }
                    case EcEniCoeOdDataType.EBit4: { return Uint8Value; }
                    case EcEniCoeOdDataType.EBit5: { return Uint8Value; }
                    case EcEniCoeOdDataType.EBit6: { return Uint8Value; }
                    case EcEniCoeOdDataType.EBit7: { return Uint8Value; }
                    case EcEniCoeOdDataType.EBit8: { return Uint8Value; }
                    
                    case EcEniCoeOdDataType.EBitArr8:  { return Uint8Value; }
                    case EcEniCoeOdDataType.EBitArr16: { return Uint16Value; }
                    case EcEniCoeOdDataType.EBitArr32: { return Uint32Value; }

                    // Returns the raw array itself, not a copy, and it may be null.
                    default: { return m_RawValue; }
                }
            }
        }

        #endregion [ --- Public Methods --- ]


        #region [ --- Methods --- ]

        public override string ToString()
        {
            // Value is null only for an unlisted type whose raw value is null.
            if (Value == null)
                { return za.aoq.d(); }
            return Value.ToString();
        }


        private byte[] GetRawBytes(uint byteCount, bool isSignedType)
        {
            // Missing or empty raw data gives null, and each caller turns that into its fallback
            // value.
            if (m_RawValue == null || m_RawValue.Length < 1 || byteCount > 8)
                { return null; }

            byte[] bytes = new byte[byteCount];

            // Checking for negatives in signed environments
            if (isSignedType && (m_RawValue[m_RawValue.Length - 1] & 0x80) != 0)
            {
                // The padding is filled first and the copy then overwrites the low bytes, so only
                // the bytes beyond the raw length keep 0xFF.
                for (int cnt = 0; cnt < byteCount; cnt++)
                    { bytes[cnt] = 0xFF; }
            }

            // Copy at max props or bytes to add
            Buffer.BlockCopy(m_RawValue, 0, bytes, 0, Math.Min(m_RawValue.Length, (int)byteCount));

            return bytes;
        }


        private bool SetRawBytes(byte[] bytes, uint byteCount)
        {
            // When the input is rejected, the current raw value stays unchanged.
            if (bytes == null || bytes.Length < 1 || bytes.Length > 8 || byteCount < 1 || byteCount > 8)
                { return false; }
            m_RawValue = new byte[byteCount];
            // Keeps the first byteCount bytes of the BitConverter output and pads with zeros; on a
            // little-endian machine SetUint(0x12345678u, 3) stores {0x78, 0x56, 0x34}.
            Buffer.BlockCopy(bytes, 0, m_RawValue, 0, Math.Min(bytes.Length, (int)byteCount));
            return true;
        }


        public bool SetUint(UInt64 uintVal, uint byteLen)
        {
            return SetRawBytes(BitConverter.GetBytes(uintVal), byteLen);
        }


        public bool SetUint(UInt32 uintVal, uint byteLen)
        {
            return SetRawBytes(BitConverter.GetBytes(uintVal), byteLen);
        }


        /// <summary>
        /// SetInt(-1, 3) stores {0xFF, 0xFF, 0xFF}, which Int32Value sign-extends back to -1.
        /// </summary>
        public bool SetInt(Int64 intVal, uint byteLen)
        {
            return SetRawBytes(BitConverter.GetBytes(intVal), byteLen);
        }


        public bool SetInt(Int32 intVal, uint byteLen)
        {
            return SetRawBytes(BitConverter.GetBytes(intVal), byteLen);
        }

        #endregion [ --- Methods --- ]
    }

}
