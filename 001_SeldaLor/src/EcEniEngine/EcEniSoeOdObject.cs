using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Text;
using System.Xml.Serialization;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// One entry of a drive parameter dictionary, owned by a parent dictionary, with its index,
    /// name, data type, bit size and value.
    /// </summary>
    public class EcEniSoeOdObject
    {
        private EcEniSoeOd m_SoeOd;
        private uint m_dwIndex;
        private string m_strName;
        private uint m_dwSoEDataTypeIdx;
        private EcEniSoeOdEnumDtor m_SoeOdEnumDescription;
        private EcEniSoeOdValue m_Value;
        private uint m_dwBitSize;
        internal EcEniSoeOd Parent
        {
            get
            {
                return m_SoeOd;
            }
            set
            {
                m_SoeOd = value;
            }
        }
        public uint Index
        {
            get
            {
                return m_dwIndex;
            }
            set
            {
                m_dwIndex = value;
            }
        }
        public string GenerateIndexToWrite()
        {
            int nIsIndirect;
            int nIndirIdx;
            int nSubIdx;

            // Bit 15 selects the "P" prefix, clear gives "S"; it is only tested against zero, so
            // the mask value itself never reaches the output.
            nIsIndirect = (int)(Index & 0x8000);
            // Bits 12..14 become a single hex digit 0..7, so the digit never reaches 8 or above.
            nIndirIdx = (int)((Index >> 12) & 0x07);
            // The low 12 bits print as exactly three hex digits; bits above 15 are dropped by the
            // masks and never show up in the text.
            nSubIdx = (int)(Index & 0x0FFF);

            // Example: Index 0x8025 gives "P0025", and Index 0x3010 gives "S3010".
            return string.Format("{0}{1:X1}{2:X3}", (nIsIndirect).Equals(0) ? "S" : "P", nIndirIdx, nSubIdx);
        }
        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = value;
            }
        }
        public uint SoEDataTypeIdx
        {
            get
            {
                return m_dwSoEDataTypeIdx;
            }
            set
            {
                m_dwSoEDataTypeIdx = value;
            }
        }
        public EcEniSoeOdEnumDtor SoeOdEnumDescription
        {
            get
            {
                return m_SoeOdEnumDescription;
            }
            set
            {
                m_SoeOdEnumDescription = value;
            }
        }
        public EcEniSoeOdValue Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = value;
            }
        }
        public uint BitSize
        {
            get
            {
                return m_dwBitSize;
            }
            set
            {
                m_dwBitSize = value;
            }
        }
        /// <summary>
        /// Value is always created here, so a new entry never has a null Value, but Name stays null
        /// until it is set.
        /// </summary>
        public EcEniSoeOdObject(EcEniSoeOd od)
        {
            Parent = od;
            Value = new EcEniSoeOdValue();
        }
        /// <summary>
        /// Reads all entries for this class
        /// </summary>
        /// <remarks>
        /// This function reads all possible entries for this class. 
        /// </remarks>   
        public virtual void UpdateEntriesFromSlave(byte chn, uint size)
        {

        }
        /// <summary>
        /// Reads first entry for this class
        /// </summary>
        /// <remarks>
        /// This function reads all possible entries for this class. 
        /// </remarks>   
        public virtual bool UpdateEntryFromSlave(byte chn, uint size)
        {
            return false;
        }
        /// <summary>
        /// Writes all entries for this class
        /// </summary>
        /// <remarks>
        /// This function writes all entries for this class. 
        /// </remarks>   
        public virtual bool UpdateEntryToSlave(byte chn, out uint errorCode, out string errorText)
        {
            errorCode = 0;
            errorText = "";
            return false;
        }
        /// <summary>
        /// Returns null while Name has not been set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Turns a byte buffer from the slave into text and cuts it at the first NUL terminator;
        /// null or empty input gives an empty string.
        /// </summary>
        public virtual string ConvertMasterString(byte[] text, bool isUnicode)
        {
            if (text == null || text.Length.Equals(0))
            {
                return String.Empty;
            }
            if (isUnicode)
            {
                Encoding encIn = Encoding.Unicode;
                Encoding encOut = Encoding.UTF8;

                // UTF-16 input is turned into UTF-8 bytes before ASCII decoding, so plain ASCII
                // characters survive and anything else becomes '?'.
                text = Encoding.Convert(encIn, encOut, text);
            }
            ASCIIEncoding enc = new ASCIIEncoding();

            string resText = enc.GetString(text);
            // Only the text before the first NUL is kept, so padding bytes after the terminator
            // are dropped.
            if (resText.IndexOf('\0') != -1)
            {
                return resText.Substring(0, resText.IndexOf('\0'));
            }
            else
            {
                return resText;
            }
        }
    }
}
