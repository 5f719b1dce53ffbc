using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace EcEniEngine
{
    /// <summary>
    /// A PROFIBUS device description file (GSD) as the EL6731 gateway uses it: the slave's ident
    /// number, its diagnosis and channel limits, the C1 response timeout and its modules with
    /// their configuration bytes.
    /// </summary>
    /// <remarks>
    /// A GSD file is text: one "Keyword = value" per line, ';' starts a comment, '\' at the end of
    /// a line continues it on the next line, keywords are case-insensitive. A module is written as
    /// <c>Module = "name" cfg-byte[, cfg-byte ...]</c>, optionally followed by a line with its
    /// module reference number, and ends with <c>EndModule</c>.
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
        }

        public uint IdentNumber { get; private set; }

        public byte MaxDiagDataLen { get; private set; }

        public byte MaxInitiatePduLength { get; private set; }

        /// <summary>C1 response timeout in ms (the file gives it in units of 10 ms); 0 when not given.</summary>
        public ushort C1ResponseTimeout { get; private set; }

        public List<Module> Modules { get; private set; }

        private EcGsdFile()
        {
            Modules = new List<Module>();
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
            int lineNo = 0;

            foreach (string line in JoinLines(Encoding.GetEncoding(28591).GetString(content)))
            {
                lineNo++;
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                    continue;

                if (module != null)
                {
                    if (line.Equals("EndModule", StringComparison.OrdinalIgnoreCase))
                    {
                        file.Modules.Add(module);
                        module = null;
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
