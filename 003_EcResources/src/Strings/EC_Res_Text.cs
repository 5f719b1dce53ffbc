//  v3.9.17.0
using System.Collections.Generic;
using System.IO;
using EcResources;
using EcResources.Language;
using EcResources.Logger;
using System.Runtime.InteropServices;

namespace Strings
{
    /// <summary>
    /// A static table of UTF-8 strings stored in one byte array that the static constructor
    /// restores in place. Each GetStringEntryNN returns the string in a fixed byte range, decoding
    /// it on the first call and caching it afterwards. The language manager takes XML element
    /// names, attribute names and default text parts from this table, and LogManager takes message
    /// prefixes and format strings.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal static class StringTable
    {
        /// <summary>
        /// After the static constructor, this holds the restored bytes, and each getter reads its
        /// own range of them.
        /// </summary>
        internal static byte[] encodedBytes;
        /// <summary>
        /// There is one slot per getter, indexed by the getter's number, and null means the entry
        /// has not been decoded yet.
        /// </summary>
        internal static string[] cache;
        /// <summary>
        /// Decodes count bytes from offset as UTF-8 and stores the result in slot MethodIndex, so
        /// later calls return the stored string. Because count is in bytes, text with multi-byte
        /// characters gives a string shorter than count. A range that runs past the array end makes
        /// GetString throw ArgumentOutOfRangeException.
        /// </summary>
        private static string Decode(int MethodIndex, int offset, int count)
        {
            string result = System.Text.Encoding.UTF8.GetString(encodedBytes, offset, count);
            cache[MethodIndex] = result;
            return result;
        }
        /// <summary>
        /// Each getter returns its cached string when present and otherwise decodes its range. The
        /// ranges follow one another without gaps, each starting where the previous one ended. For
        /// example, entry 01 starts at 19 after entry 00's 19 bytes, and entry 03 starts at 24 + 8
        /// = 32.
        /// </summary>
        public static string GetStringEntry00() { return cache[ 0] ?? Decode( 0, 0, 19); }
        public static string GetStringEntry01() { return cache[ 1] ?? Decode( 1, 19, 5); }
        public static string GetStringEntry02() { return cache[ 2] ?? Decode( 2, 24, 8); }
        public static string GetStringEntry03() { return cache[ 3] ?? Decode( 3, 32, 11); }
        public static string GetStringEntry04() { return cache[ 4] ?? Decode( 4, 43, 10); }
        public static string GetStringEntry05() { return cache[ 5] ?? Decode( 5, 53, 4); }
        public static string GetStringEntry06() { return cache[ 6] ?? Decode( 6, 57, 4); }
        public static string GetStringEntry07() { return cache[ 7] ?? Decode( 7, 61, 6); }
        public static string GetStringEntry08() { return cache[ 8] ?? Decode( 8, 67, 27); }
        public static string GetStringEntry09() { return cache[ 9] ?? Decode( 9, 94, 6); }
        public static string GetStringEntry10() { return cache[10] ?? Decode(10, 100, 10); }
        public static string GetStringEntry11() { return cache[11] ?? Decode(11, 110, 2); }
        public static string GetStringEntry12() { return cache[12] ?? Decode(12, 112, 6); }
        public static string GetStringEntry13() { return cache[13] ?? Decode(13, 118, 4); }
        public static string GetStringEntry14() { return cache[14] ?? Decode(14, 122, 2); }
        public static string GetStringEntry15() { return cache[15] ?? Decode(15, 124, 0); }
        public static string GetStringEntry16() { return cache[16] ?? Decode(16, 124, 4); }
        public static string GetStringEntry17() { return cache[17] ?? Decode(17, 128, 3); }
        public static string GetStringEntry18() { return cache[18] ?? Decode(18, 131, 11); }
        public static string GetStringEntry19() { return cache[19] ?? Decode(19, 142, 2); }
        public static string GetStringEntry20() { return cache[20] ?? Decode(20, 144, 4); }
        public static string GetStringEntry21() { return cache[21] ?? Decode(21, 148, 4); }
        public static string GetStringEntry22() { return cache[22] ?? Decode(22, 152, 12); }
        public static string GetStringEntry23() { return cache[23] ?? Decode(23, 164, 1); }
        public static string GetStringEntry24() { return cache[24] ?? Decode(24, 165, 3); }
        public static string GetStringEntry25() { return cache[25] ?? Decode(25, 168, 3); }
        public static string GetStringEntry26() { return cache[26] ?? Decode(26, 171, 3); }
        public static string GetStringEntry27() { return cache[27] ?? Decode(27, 174, 3); }
        public static string GetStringEntry28() { return cache[28] ?? Decode(28, 177, 11); }
        public static string GetStringEntry29() { return cache[29] ?? Decode(29, 188, 5); }
        public static string GetStringEntry30() { return cache[30] ?? Decode(30, 193, 14); }
        public static string GetStringEntry31() { return cache[31] ?? Decode(31, 207, 15); }
        public static string GetStringEntry32() { return cache[32] ?? Decode(32, 222, 15); }
        public static string GetStringEntry33() { return cache[33] ?? Decode(33, 237, 19); }
        public static string GetStringEntry34() { return cache[34] ?? Decode(34, 256, 5); }
        public static string GetStringEntry35() { return cache[35] ?? Decode(35, 261, 1); }
        public static string GetStringEntry36() { return cache[36] ?? Decode(36, 262, 33); }
        public static string GetStringEntry37() { return cache[37] ?? Decode(37, 295, 8); }
        public static string GetStringEntry38() { return cache[38] ?? Decode(38, 303, 3); }
        public static string GetStringEntry39() { return cache[39] ?? Decode(39, 306, 4); }
        public static string GetStringEntry40() { return cache[40] ?? Decode(40, 310, 5); }
        public static string GetStringEntry41() { return cache[41] ?? Decode(41, 315, 8); }
        public static string GetStringEntry42() { return cache[42] ?? Decode(42, 323, 10); }
        public static string GetStringEntry43() { return cache[43] ?? Decode(43, 333, 3); }
        public static string GetStringEntry44() { return cache[44] ?? Decode(44, 336, 31); }
        public static string GetStringEntry45() { return cache[45] ?? Decode(45, 367, 1); }
        public static string GetStringEntry46() { return cache[46] ?? Decode(46, 368, 4); }
        public static string GetStringEntry47() { return cache[47] ?? Decode(47, 372, 7); }
        public static string GetStringEntry48() { return cache[48] ?? Decode(48, 379, 14); }
        public static string GetStringEntry49() { return cache[49] ?? Decode(49, 393, 2); }
        public static string GetStringEntry50() { return cache[50] ?? Decode(50, 395, 1); }
        public static string GetStringEntry51() { return cache[51] ?? Decode(51, 396, 9); }
        public static string GetStringEntry52() { return cache[52] ?? Decode(52, 405, 13); }
        public static string GetStringEntry53() { return cache[53] ?? Decode(53, 418, 3); }
        public static string GetStringEntry54() { return cache[54] ?? Decode(54, 421, 1); }
        public static string GetStringEntry55() { return cache[55] ?? Decode(55, 422, 2); }
        public static string GetStringEntry56() { return cache[56] ?? Decode(56, 424, 35); }
        public static string GetStringEntry57() { return cache[57] ?? Decode(57, 459, 2); }
        public static string GetStringEntry58() { return cache[58] ?? Decode(58, 461, 34); }
        public static string GetStringEntry59() { return cache[59] ?? Decode(59, 495, 4); }
        public static string GetStringEntry60() { return cache[60] ?? Decode(60, 499, 30); }
        public static string GetStringEntry61() { return cache[61] ?? Decode(61, 529, 22); }
        public static string GetStringEntry62() { return cache[62] ?? Decode(62, 551, 2); }
        public static string GetStringEntry63() { return cache[63] ?? Decode(63, 553, 2); }
        public static string GetStringEntry64() { return cache[64] ?? Decode(64, 555, 8); }
        public static string GetStringEntry65() { return cache[65] ?? Decode(65, 563, 1); }
        public static string GetStringEntry66() { return cache[66] ?? Decode(66, 564, 16); }
        public static string GetStringEntry67() { return cache[67] ?? Decode(67, 580, 20); }
        /// <summary>
        /// The last range covers bytes 600 to 613 and ends at 614, which is the array's length.
        /// Adding a string therefore means growing the array, adding a cache slot and appending a
        /// getter after this one.
        /// </summary>
        public static string GetStringEntry68() { return cache[68] ?? Decode(68, 600, 14); }
        /// <summary>
        /// Runs once, before any member of StringTable is first used, so every getter sees restored
        /// bytes and an allocated cache.
        /// </summary>
        static StringTable()
        {
            // There are 69 slots, matching getters 00 to 68, and a getter numbered higher would
            // index past the end.
            StringTable.cache = new string[69];
            // The literal values here are not the bytes that the getters decode; the loop below
            // rewrites them in place first.
            StringTable.encodedBytes = new byte[]{
            0xEF,0xC8,0xED,0xCC,0xCD,0xE2,0xCD,0xC3,0xC3,0xC4,0xC5,0xD3,0x88,0xEB,0xCB,0xC4,0xDE,0x93,
            0x91,0xDC,0xCC,0xCD,0xD3,0xCF,0xC4,0xD6,0xDE,0xD5,0xD9,0xC5,0xFD,0xD1,0xFA,0xF9,0xE7,0xED,
            0xFB,0xEC,0xF8,0xCE,0xED,0xE7,0xE5,0xF3,0xE3,0xF1,0xED,0xF6,0xF3,0xF4,0xF6,0xD7,0xF1,0xFC,
            0xF3,0xF9,0xF7,0xE7,0xF5,0xE9,0xE2,0xFB,0xF5,0xFB,0x8D,0x82,0x8C,0xAC,0x8D,0xAA,0x89,0x8E,
            0xAF,0x82,0x8E,0x80,0x81,0x82,0x96,0xCB,0xAA,0x9A,0x8A,0x8A,0x9B,0xB9,0x95,0x91,0x97,0xDB,
            0x8B,0xC1,0x8B,0xDE,0xBB,0x81,0xA2,0xAE,0xBA,0xBA,0x8B,0xAC,0x98,0xA8,0xBA,0xB7,0xEE,0xB9,
            0xAB,0xAB,0x8D,0xA1,0x96,0xBA,0xB6,0xBE,0x97,0xBB,0x88,0xB8,0xAA,0xA7,0xE0,0xA9,0xE7,0xE7,
            0xE7,0xE6,0x65,0x6E,0x65,0x66,0x4B,0x42,0x68,0x4C,0x56,0x42,0x0E,0x59,0x4B,0x4B,0x4D,0x41,
            0x56,0x58,0x51,0x5D,0x6A,0x4D,0x49,0x58,0x77,0x50,0x62,0x54,0x45,0x58,0x41,0x47,0x69,0x6E,
            0x7B,0x27,0x20,0x4B,0x4E,0x4A,0x4B,0x4D,0x46,0x56,0x54,0x49,0x41,0x57,0x48,0x5F,0x7D,0x7B,
            0x6B,0x78,0x3C,0x58,0x60,0x61,0x7F,0x63,0x53,0x65,0x66,0x7A,0x18,0x22,0x06,0x1D,0x0B,0x1D,
            0x02,0x0C,0x0E,0x43,0x25,0x13,0x14,0x08,0x16,0x2C,0x14,0x0F,0x1D,0x0B,0x10,0x1E,0x10,0x38,
            0x00,0x01,0x1F,0x03,0x5E,0x5E,0x0F,0x45,0x37,0x6B,0x34,0x69,0x35,0x7E,0x31,0x6D,0x3E,0x63,
            0x3B,0x73,0x3B,0x3E,0x3D,0x3C,0x23,0x76,0x15,0x14,0x73,0x3B,0x38,0x7D,0x1A,0x1B,0x6A,0x3C,
            0x3B,0x6D,0x27,0x26,0xFE,0xCE,0xD0,0xDD,0xF5,0xF2,0xE9,0xCE,0xEE,0xC2,0xCE,0xC6,0xD3,0xC6,
            0xC3,0xC0,0xF7,0xDA,0xD6,0xD8,0xD9,0xDA,0xCE,0x93,0xFE,0xDC,0xD1,0xD5,0xFA,0xD6,0xDA,0xD2,
            0xFF,0xEA,0xEF,0xEC,0xFD,0xA7,0xA5,0xE1,0xE3,0xED,0xE7,0xF4,0xE7,0xE0,0xE1,0xEE,0xFF,0xE2,
            0xF6,0xF8,0xF3,0xFA,0xF5,0xF0,0xF3,0xF4,0xF5,0xF7,0xF7,0xFB,0xF8,0xF7,0x8B,0x88,0x83,0x8F,
            0x87,0x83,0x89,0xAB,0x8B,0x8F,0x94,0x84,0x94,0xCD,0xCA,0xCF,0xBF,0x98,0xB4,0x98,0x90,0x98,
            0x89,0x9C,0x95,0x96,0xBD,0x90,0x98,0x96,0x93,0x90,0xB8,0xE5,0x84,0xA6,0xAF,0xAB,0x80,0xAC,
            0xAC,0xA4,0xB5,0xA0,0xA1,0xA2,0xEC,0xEC,0xB3,0xAF,0xBD,0xB4,0xAA,0xB0,0xB3,0xB1,0xA6,0xBA,
            0xA0,0xA5,0xB9,0xB8,0xB8,0xA1,0x43,0x5B,0x6B,0x48,0x5E,0x5B,0x45,0x42,0x4C,0x7F,0x4E,0x2B,
            0x6A,0x46,0x4A,0x42,0x4F,0x5A,0x5F,0x5C,0x4D,0x73,0x5D,0x53,0x55,0x46,0x51,0x56,0x53,0x44,
            0x1A,0x4D,0x67,0x67,0x4D,0x4C,0x4D,0x25,0x22,0x27,0x47,0x60,0x52,0x64,0x75,0x41,0x6D,0x69,
            0x7F,0x52,0x77,0x37,0x59,0x7A,0x68,0x4F,0x77,0x72,0x74,0x5D,0x77,0x79,0x73,0x60,0x0B,0x0C,
            0x0D,0x3A,0x1A,0x1D,0x09,0x0C,0x0F,0x4B,0x47,0x46,0x4F,0x22,0x07,0x37,0x1F,0x08,0x3E,0x10,
            0x12,0x1A,0x35,0x12,0x5C,0x34,0x15,0x05,0x24,0x12,0x15,0x11,0x06,0x2A,0x26,0x2E,0x3B,0x2E,
            0x2B,0x28,0x31,0x10,0x34,0x33,0x23,0x26,0x29,0x6B,0x22,0x36,0x34,0x1C,0x3D,0x0D,0x39,0x2E,
            0x14,0x3A,0x3C,0x34,0x1F,0x38,0x7A,0x12,0xCF,0xDF,0xFA,0xCC,0xCF,0xCB,0xE9,0xC8,0xC1,0xF0,
            0xD4,0xD3,0xC3,0xC6,0xC9,0x8D,0x9D,0xFE,0xDB,0xEB,0xDB,0xCC,0xFA,0xD4,0xDE,0xD6,0xF9,0xDE,
            0x98,0xF8,0xC4,0xD0,0xE4,0xCD,0xE1,0xE5,0xEB,0xA7,0xAB,0xA3,0xDE,0xAD,0xAF,0xC2,0xBC,0xDB,
            0xD0,0xE0,0xF7,0xEB,0xC4,0xD9,0xD7,0xF1,0xE8,0xF8,0xE0,0xFD,0xF1,0xFD,0xB6,0xD2,0xE6,0xE7,
            0x85,0x99,0xD2,0xC9,0xAB,0x97,0x8f,0x88,0x92,0x97,0x89,0x8e,0x88,0xc7,0x8d,0x8b,0xda,0xdc,
            0x83,0xc9,0x83,0xd8,0xc6,0xf7,0xf8,0xd2,0xa3,0xa5,0xb7,0xb4,0xbf,0xa1,0x98,0x8a,0x8b,0x8c,
            0xef,0xc5};

            // Each byte is XORed with its index and with 0xAA, and the cast keeps only the low 8
            // bits. For example, index 300 (0x12C) gets the mask 0x2C ^ 0xAA = 0x86, and index 256
            // gets the same mask as index 0. XOR undoes itself, so running this loop a second time
            // would bring back the stored values; that is why it lives only in the static
            // constructor.
            for (int i = 0; i < encodedBytes.Length; i++)
                encodedBytes[i] = (byte)(encodedBytes[i] ^ i ^ 0xAA);
        }
    }
}

namespace EcResources
{
    ///<summary>
    /// Inteface for language file io operation
    ///</summary>
    public interface IEcResFileIo
    {
        /// <summary>
        /// Returns the names of the text files for one language and file filter. EcLanguageManager
        /// opens each name with GetReadLanguageStream and treats a null set as a failed load, while
        /// an empty set loads nothing and still counts as success.
        /// </summary>
        System.Collections.Generic.HashSet<string> GetLanguageSet(uint languageId, string fileFilter);

        /// <summary>
        /// Get Read Stream for EecLanguageFile; return null if FileStream not supported
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        Stream GetReadLanguageStream(string fileName);            

        /// <summary>
        /// Get Read Stream for LanguageFile; return null if unable to load file
        /// </summary>
        /// <returns></returns>
        Stream GetReadLanguagesStream();

        /// <summary>
        /// Has the same return shape as GetLanguageSet, but takes no language or filter argument.
        /// </summary>
        System.Collections.Generic.HashSet<string> GetEecSet();

        /// <summary>
        /// Get Read Stream for EecFile; return null if FileStream not supported
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        Stream GetReadEecStream(string fileName);

        /// <summary>
        /// Release Stream
        /// </summary>
        /// <param name="stream"></param>
        void ReleaseStream(Stream stream);           
    }

    namespace Logger
    {
        /// <summary>
        /// This is the logging sink contract. LogManager implements it and keeps a list of such
        /// sinks, so managers can be nested inside one another.
        /// </summary>
        public interface ILogger
        {
            /// <summary>
            /// Receives a complete entry. LogManager forwards it to every observer, and
            /// MemoryLogger stores it only if ProcessMessage accepts its level.
            /// </summary>
            void LogMsg(LogEntry logEntry);
            /// <summary>
            /// LogManager passes the level on to each of its observers unchanged.
            /// </summary>
            void SetLogLevel(LogLevel logLevel);
            /// <summary>
            /// Tells whether an entry of this level would be recorded, and LogManager answers true
            /// when any of its observers does.
            /// </summary>
            bool ProcessMessage(LogLevel logLevel);
        }

        /// <summary>
        /// The values are numbered 0 to 4 in declared order, from ELogFile at 0 up to EError at 4.
        /// </summary>
        public enum LogLevel
        {
            /// <summary>
            /// LogException and LogExceptionInDebug send the exception text and stack trace at this
            /// level, separately from the short message.
            /// </summary>
            ELogFile,
            /// <summary>
            /// This is the level for message ids below 4000 and for LogDebug.
            /// </summary>
            EDebug,
            /// <summary>
            /// This is the level for message ids 4000 to 4099 and for LogInfo.
            /// </summary>
            EInfo,
            /// <summary>
            /// This is the level for message ids 4100 to 4199 and for LogWarn.
            /// </summary>
            EWarn,
            /// <summary>
            /// This is the level for message ids 4200 and above, for LogError, and for the main
            /// entry that LogInternal writes when no languages are loaded.
            /// </summary>
            EError
        }
    }
}
