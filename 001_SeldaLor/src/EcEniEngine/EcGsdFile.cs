using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace EcEniEngine
{
    /// <summary>
    /// A PROFIBUS device description file (GSD) as the EL6731 gateway uses it: the slave's ident
    /// number, its diagnosis and channel limits, the C1 response timeout, its modules with their
    /// configuration bytes and the user parameters of the slave and of each module.
    /// </summary>
    /// <remarks>
    /// A GSD file is text: one "Keyword = value" per line, ';' starts a comment, '\' at the end of
    /// a line continues it on the next line, keywords are case-insensitive. A module is written as
    /// <c>Module = "name" cfg-byte[, cfg-byte ...]</c>, optionally followed by a line with its
    /// module reference number, and ends with <c>EndModule</c>.
    /// A user parameter is defined as <c>ExtUserPrmData = reference "name"</c>, a line
    /// <c>type[(bit[-last bit])] default allowed-values</c>, optionally <c>Prm_Text_Ref = n</c>, and
    /// <c>EndExtUserPrmData</c>; its value texts as <c>PrmText = n</c>, lines
    /// <c>Text(value) = "text"</c> and <c>EndPrmText</c>. The slave (outside a module) and each module
    /// place parameters in their parameter data with <c>Ext_User_Prm_Data_Ref(byte offset) = reference</c>.
    /// </remarks>
    public class EcGsdFile
    {
        /// <summary>
        /// One module of the description.
        /// </summary>
        public class Module
        {
            /// <summary>Module reference number; the module's 1-based position when the file gives none.</summary>
            public uint ModuleReference { get; set; }

            public string Name { get; set; }

            /// <summary>Configuration (identifier) bytes of the module.</summary>
            public byte[] Config { get; set; }

            /// <summary>The user parameters of the module, in file order.</summary>
            public List<ExtUserPrmDataRef> ExtUserPrmDataRefs { get; } = new List<ExtUserPrmDataRef>();
        }

        /// <summary>
        /// One user parameter definition (ExtUserPrmData).
        /// </summary>
        public class ExtUserPrmData
        {
            public uint Reference { get; set; }

            public string Name { get; set; }

            /// <summary>Data type name as the file writes it (Unsigned8, Bit, BitArea ...).</summary>
            public string DataType { get; set; }

            /// <summary>First bit of a Bit or BitArea parameter; 0 for the others.</summary>
            public uint BitStart { get; set; }

            public long DefaultValue { get; set; }

            /// <summary>Reference of the value texts (PrmText); null without texts.</summary>
            public uint? PrmTextRef { get; set; }
        }

        /// <summary>
        /// A user parameter placed in the parameter data (Ext_User_Prm_Data_Ref).
        /// </summary>
        public class ExtUserPrmDataRef
        {
            public uint Offset { get; set; }

            public uint Reference { get; set; }
        }

        public uint IdentNumber { get; private set; }

        public byte MaxDiagDataLen { get; private set; }

        public byte MaxInitiatePduLength { get; private set; }

        /// <summary>C1 response timeout in ms (the file gives it in units of 10 ms); 0 when not given.</summary>
        public ushort C1ResponseTimeout { get; private set; }

        public List<Module> Modules { get; private set; }

        /// <summary>The user parameters of the slave, in file order.</summary>
        public List<ExtUserPrmDataRef> ExtUserPrmDataRefs { get; private set; }

        /// <summary>The user parameter definitions by reference.</summary>
        public Dictionary<uint, ExtUserPrmData> ExtUserPrmDataDefinitions { get; private set; }

        /// <summary>The value texts (value to text) by reference.</summary>
        public Dictionary<uint, Dictionary<string, string>> PrmTexts { get; private set; }

        private EcGsdFile()
        {
            Modules = new List<Module>();
            ExtUserPrmDataRefs = new List<ExtUserPrmDataRef>();
            ExtUserPrmDataDefinitions = new Dictionary<uint, ExtUserPrmData>();
            PrmTexts = new Dictionary<uint, Dictionary<string, string>>();
        }

        /// <summary>
        /// Parses the content of a GSD file.
        /// </summary>
        /// <param name="content">File content (8 bit text).</param>
        /// <param name="gsdFile">The parsed file; null on failure.</param>
        /// <param name="resultString">Why parsing failed; empty on success.</param>
        /// <returns>True when the file could be read and names an ident number.</returns>
        public static bool Parse(byte[] content, out EcGsdFile gsdFile, out string resultString)
        {
            gsdFile = null;
            resultString = string.Empty;

            if (content == null || content.Length == 0)
            {
                resultString = "empty GSD file";
                return false;
            }

            EcGsdFile file = new EcGsdFile();
            bool identFound = false;
            Module module = null;
            bool moduleHasReference = false;
            ExtUserPrmData prmData = null;
            Dictionary<string, string> prmText = null;
            ExtUserPrmDataRef prmRef;
            int lineNo = 0;

            foreach (string line in JoinLines(Encoding.GetEncoding(28591).GetString(content)))
            {
                lineNo++;
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                    continue;

                if (prmData != null)
                {
                    if (line.Equals("EndExtUserPrmData", StringComparison.OrdinalIgnoreCase))
                    {
                        if (prmData.DataType != null)
                            file.ExtUserPrmDataDefinitions[prmData.Reference] = prmData;
                        prmData = null;
                    }
                    else if (line.IndexOf('=') < 0)
                    {
                        // a type this reader does not take (no number as default) leaves the
                        // definition out
                        if (prmData.DataType == null)
                            ParsePrmDataType(line, prmData);
                    }
                    else
                    {
                        uint textRef;
                        int eqPos = line.IndexOf('=');
                        if (line.Substring(0, eqPos).Trim().Equals("Prm_Text_Ref", StringComparison.OrdinalIgnoreCase) && TryParseNumber(line.Substring(eqPos + 1), out textRef))
                            prmData.PrmTextRef = textRef;
                    }
                    continue;
                }

                if (prmText != null)
                {
                    string textIndex;
                    long textValue;
                    int eqPos = line.IndexOf('=');
                    if (line.Equals("EndPrmText", StringComparison.OrdinalIgnoreCase))
                        prmText = null;
                    else if (eqPos > 0 && TryParseIndexedKey(line.Substring(0, eqPos), "Text", out textIndex) && TryParseSignedNumber(textIndex, out textValue))
                        prmText[textValue.ToString(CultureInfo.InvariantCulture)] = line.Substring(eqPos + 1).Trim().Trim('"');
                    continue;
                }

                if (module != null)
                {
                    if (line.Equals("EndModule", StringComparison.OrdinalIgnoreCase))
                    {
                        file.Modules.Add(module);
                        module = null;
                        continue;
                    }

                    if (TryParsePrmDataRef(line, out prmRef))
                    {
                        module.ExtUserPrmDataRefs.Add(prmRef);
                        continue;
                    }

                    // the first plain number after the module line is its reference number
                    uint reference;
                    if (!moduleHasReference && line.IndexOf('=') < 0 && TryParseNumber(line, out reference))
                    {
                        module.ModuleReference = reference;
                        moduleHasReference = true;
                    }
                    continue;
                }

                int eq = line.IndexOf('=');
                if (eq < 0)
                    continue;

                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                uint number;

                if (key.Equals("Module", StringComparison.OrdinalIgnoreCase))
                {
                    module = ParseModule(value);
                    if (module == null)
                    {
                        resultString = string.Format("line {0}: invalid module definition", lineNo);
                        return false;
                    }
                    module.ModuleReference = (uint)file.Modules.Count + 1;
                    moduleHasReference = false;
                }
                else if (key.Equals("ExtUserPrmData", StringComparison.OrdinalIgnoreCase))
                {
                    prmData = ParsePrmDataHeader(value);
                    if (prmData == null)
                    {
                        resultString = string.Format("line {0}: invalid ExtUserPrmData definition", lineNo);
                        return false;
                    }
                }
                else if (key.Equals("PrmText", StringComparison.OrdinalIgnoreCase) && TryParseNumber(value, out number))
                {
                    prmText = new Dictionary<string, string>();
                    file.PrmTexts[number] = prmText;
                }
                else if (TryParsePrmDataRef(line, out prmRef))
                {
                    file.ExtUserPrmDataRefs.Add(prmRef);
                }
                else if (key.Equals("Ident_Number", StringComparison.OrdinalIgnoreCase))
                {
                    if (!TryParseNumber(value, out number))
                    {
                        resultString = string.Format("line {0}: invalid Ident_Number", lineNo);
                        return false;
                    }
                    file.IdentNumber = number;
                    identFound = true;
                }
                else if (key.Equals("Max_Diag_Data_Len", StringComparison.OrdinalIgnoreCase) && TryParseNumber(value, out number))
                {
                    file.MaxDiagDataLen = (byte)Math.Min(number, byte.MaxValue);
                }
                else if (key.Equals("Max_Initiate_PDU_Length", StringComparison.OrdinalIgnoreCase) && TryParseNumber(value, out number))
                {
                    file.MaxInitiatePduLength = (byte)Math.Min(number, byte.MaxValue);
                }
                else if (key.Equals("C1_Response_Timeout", StringComparison.OrdinalIgnoreCase) && TryParseNumber(value, out number))
                {
                    file.C1ResponseTimeout = (ushort)Math.Min(number * 10, ushort.MaxValue);
                }
            }

            if (module != null)
            {
                resultString = "Module without EndModule";
                return false;
            }
            if (prmData != null || prmText != null)
            {
                resultString = prmData != null ? "ExtUserPrmData without EndExtUserPrmData" : "PrmText without EndPrmText";
                return false;
            }
            if (!identFound)
            {
                resultString = "no Ident_Number";
                return false;
            }

            gsdFile = file;
            return true;
        }

        /// <summary>
        /// Lines without comments and surrounding blanks, continued lines joined.
        /// </summary>
        private static IEnumerable<string> JoinLines(string text)
        {
            StringBuilder current = new StringBuilder();
            foreach (string rawLine in text.Split('\n'))
            {
                string line = StripComment(rawLine.TrimEnd('\r')).Trim();
                if (line.EndsWith("\\", StringComparison.Ordinal))
                {
                    current.Append(line, 0, line.Length - 1).Append(' ');
                    continue;
                }
                current.Append(line);
                yield return current.ToString().Trim();
                current.Clear();
            }
            if (current.Length > 0)
                yield return current.ToString().Trim();
        }

        private static string StripComment(string line)
        {
            bool inQuotes = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                    inQuotes = !inQuotes;
                else if (line[i] == ';' && !inQuotes)
                    return line.Substring(0, i);
            }
            return line;
        }

        /// <summary>
        /// "name" byte, byte ... ; null when the name or a byte is missing or invalid.
        /// </summary>
        private static Module ParseModule(string value)
        {
            if (!value.StartsWith("\"", StringComparison.Ordinal))
                return null;
            int end = value.IndexOf('"', 1);
            if (end < 0)
                return null;

            List<byte> config = new List<byte>();
            foreach (string part in value.Substring(end + 1).Split(new[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                uint b;
                if (!TryParseNumber(part, out b) || b > byte.MaxValue)
                    return null;
                config.Add((byte)b);
            }
            if (config.Count == 0)
                return null;

            return new Module { Name = value.Substring(1, end - 1), Config = config.ToArray() };
        }

        /// <summary>
        /// reference "name"; null when the reference or the name is missing or invalid.
        /// </summary>
        private static ExtUserPrmData ParsePrmDataHeader(string value)
        {
            int quote = value.IndexOf('"');
            int end = quote < 0 ? -1 : value.IndexOf('"', quote + 1);
            uint reference;
            if (end < 0 || !TryParseNumber(value.Substring(0, quote), out reference))
                return null;
            return new ExtUserPrmData { Reference = reference, Name = value.Substring(quote + 1, end - quote - 1) };
        }

        /// <summary>
        /// type[(bit[-last bit])] default allowed-values; false when the type or the default value
        /// is missing or no number.
        /// </summary>
        private static bool ParsePrmDataType(string line, ExtUserPrmData prmData)
        {
            string type = line;
            string rest = string.Empty;
            uint bitStart = 0;
            int open = line.IndexOf('(');
            int blank = line.IndexOfAny(new[] { ' ', '\t' });
            if (open >= 0 && (blank < 0 || open < blank))
            {
                int close = line.IndexOf(')', open);
                if (close < 0)
                    return false;
                string bits = line.Substring(open + 1, close - open - 1);
                int dash = bits.IndexOf('-');
                if (!TryParseNumber(dash < 0 ? bits : bits.Substring(0, dash), out bitStart))
                    return false;
                type = line.Substring(0, open);
                rest = line.Substring(close + 1);
            }
            else if (blank >= 0)
            {
                type = line.Substring(0, blank);
                rest = line.Substring(blank);
            }

            string[] parts = rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            long defaultValue;
            if (parts.Length == 0 || !TryParseSignedNumber(parts[0], out defaultValue))
                return false;
            prmData.DataType = type.Trim();
            prmData.BitStart = bitStart;
            prmData.DefaultValue = defaultValue;
            return true;
        }

        /// <summary>
        /// Ext_User_Prm_Data_Ref(offset) = reference.
        /// </summary>
        private static bool TryParsePrmDataRef(string line, out ExtUserPrmDataRef prmRef)
        {
            prmRef = null;
            int eq = line.IndexOf('=');
            string offset;
            uint offsetNumber, reference;
            if (eq < 0 || !TryParseIndexedKey(line.Substring(0, eq), "Ext_User_Prm_Data_Ref", out offset) ||
                !TryParseNumber(offset, out offsetNumber) || !TryParseNumber(line.Substring(eq + 1), out reference))
                return false;
            prmRef = new ExtUserPrmDataRef { Offset = offsetNumber, Reference = reference };
            return true;
        }

        /// <summary>
        /// name(index): the index text.
        /// </summary>
        private static bool TryParseIndexedKey(string key, string name, out string index)
        {
            index = null;
            key = key.Trim();
            if (!key.StartsWith(name, StringComparison.OrdinalIgnoreCase) || !key.EndsWith(")", StringComparison.Ordinal))
                return false;
            string rest = key.Substring(name.Length).TrimStart();
            if (!rest.StartsWith("(", StringComparison.Ordinal))
                return false;
            index = rest.Substring(1, rest.Length - 2);
            return true;
        }

        /// <summary>
        /// A number as TryParseNumber reads it, optionally negative.
        /// </summary>
        private static bool TryParseSignedNumber(string text, out long number)
        {
            text = text.Trim();
            bool negative = text.StartsWith("-", StringComparison.Ordinal);
            uint magnitude;
            bool ok = TryParseNumber(negative ? text.Substring(1) : text, out magnitude);
            number = negative ? -(long)magnitude : magnitude;
            return ok;
        }

        /// <summary>
        /// Decimal or 0x-prefixed hexadecimal number.
        /// </summary>
        private static bool TryParseNumber(string text, out uint number)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return uint.TryParse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out number);
            return uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number);
        }
    }
}
