using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// Number, binary and boolean conversions of the description files (hex values are written
    /// with the "#x" prefix), stream helpers and command line helpers.
    /// </summary>
    public static class EcXmlUtility
    {
        /// <summary>
        /// Platforms that cannot be told apart more finely map to Win; the Unix case decides
        /// between Linux and Mac.
        /// </summary>
        public enum EOsPlatform
        {
            Win,
            WindowsCE,
            Linux,
            Mac
        }

        private const string HexPrefix = "#x";

        public static EOsPlatform GetOsPlatform()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.WinCE:
                    return EOsPlatform.WindowsCE;
                case PlatformID.MacOSX:
                    return EOsPlatform.Mac;
                case PlatformID.Unix:
                    // Mono reports macOS as Unix; its system folder tells the two apart.
                    return Directory.Exists("/System/Library") ? EOsPlatform.Mac : EOsPlatform.Linux;
                // Every PlatformID not named above, including the Win32 values and Xbox, is
                // treated as Windows.
                default:
                    return EOsPlatform.Win;
            }
        }

        #region Parsing

        /// <summary>
        /// Parses "#x"-prefixed text as hex and any other text as decimal; null when the text is
        /// empty or not a number.
        /// </summary>
        private static ulong? TryParseHexDec(string value, bool signed)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            string text = value.Trim();
            ulong result;
            if (text.StartsWith(HexPrefix, StringComparison.OrdinalIgnoreCase))
            {
                // Hex text takes no sign, and the prefix ignores case, so "#X1f" and "#x1F" both
                // give 31.
                if (ulong.TryParse(text.Substring(HexPrefix.Length), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out result))
                    return result;
                return null;
            }
            // Decimal text is tried as unsigned first, so values above long.MaxValue still parse
            // without a sign.
            if (ulong.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return result;
            // Negative decimals only pass when signed, and come back as two's complement: "-1"
            // gives 0xFFFFFFFFFFFFFFFF, which casts to uint 4294967295 or int -1. Text beyond the
            // 64-bit range fails both tries.
            long signedResult;
            if (signed && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out signedResult))
                return (ulong)signedResult;
            return null;
        }

        private static ulong ParseHexDec(string value, bool signed, EcSerializationInfo serInfo, XPathNavigator node)
        {
            ulong? result = TryParseHexDec(value, signed);
            if (result == null)
            {
                ReportEsiError(serInfo, node, string.Format("Invalid number '{0}'", value));
                // An invalid number is reported and then read as 0, so callers cannot tell it
                // apart from a literal "0".
                return 0;
            }
            return result.Value;
        }

        private static string NodeValue(XPathNavigator node)
        {
            return node == null ? null : node.Value;
        }

        public static uint ParseHexInt(string value)
        {
            return ParseHexInt(value, null, null);
        }

        public static uint ParseHexInt(string value, EcSerializationInfo serInfo, XPathNavigator node)
        {
            // The cast keeps only the low 32 bits: "#x100000000" gives 0, and "-1" gives
            // 0xFFFFFFFF.
            return (uint)ParseHexDec(value, true, serInfo, node);
        }

        public static uint ParseHexInt(EcSerializationInfo serInfo, XPathNavigator node)
        {
            return ParseHexInt(NodeValue(node), serInfo, node);
        }

        public static uint ParseHexUInt32(string value)
        {
            return ParseHexUInt32(value, null, null);
        }

        public static uint ParseHexUInt32(string value, EcSerializationInfo serInfo, XPathNavigator node)
        {
            return (uint)ParseHexDec(value, false, serInfo, node);
        }

        public static uint ParseHexUInt32(EcSerializationInfo serInfo, XPathNavigator node)
        {
            return ParseHexUInt32(NodeValue(node), serInfo, node);
        }

        /// <summary>
        /// Like ParseHexUInt32, but an empty or invalid text gives null.
        /// </summary>
        public static uint? ParseHexUInt32B(string value)
        {
            return ParseHexUInt32B(value, null, null);
        }

        /// <summary>
        /// Unlike the other overloads, this never reports an error, whatever serInfo and node hold;
        /// wider values are also cut to 32 bits.
        /// </summary>
        public static uint? ParseHexUInt32B(string value, EcSerializationInfo serInfo, XPathNavigator node)
        {
            ulong? result = TryParseHexDec(value, false);
            return result == null ? (uint?)null : (uint)result.Value;
        }

        public static ulong ParseHexUInt64(string value)
        {
            return ParseHexUInt64(value, null, null);
        }

        public static ulong ParseHexUInt64(string value, EcSerializationInfo serInfo, XPathNavigator node)
        {
            return ParseHexDec(value, false, serInfo, node);
        }

        public static long ParseHexInt64(string value, EcSerializationInfo serInfo, XPathNavigator node)
        {
            return (long)ParseHexDec(value, true, serInfo, node);
        }

        public static uint ParseUint(string value)
        {
            return ParseUint(value, null, null);
        }

        public static uint ParseUint(string value, EcSerializationInfo serInfo, XPathNavigator node)
        {
            return (uint)ParseHexDec(value, false, serInfo, node);
        }

        public static uint ParseUint(EcSerializationInfo serInfo, XPathNavigator node)
        {
            return ParseUint(NodeValue(node), serInfo, node);
        }

        public static int ParseInt(string value, EcSerializationInfo serInfo, XPathNavigator node)
        {
            return (int)ParseHexDec(value, true, serInfo, node);
        }

        public static int ParseInt(EcSerializationInfo serInfo, XPathNavigator node)
        {
            return ParseInt(NodeValue(node), serInfo, node);
        }

        /// <summary>
        /// "true" and "1" are true; anything else is false.
        /// </summary>
        public static bool ParseBoolean(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            string text = value.Trim();
            // The match on "true" ignores case, but "1" must match exactly after trimming; "yes"
            // or "2" give false.
            return text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("1");
        }

        public static bool ParseBoolean(EcSerializationInfo serInfo, string value)
        {
            return ParseBoolean(value);
        }

        /// <summary>
        /// Two hex digits per byte; an odd trailing digit is ignored.
        /// </summary>
        public static byte[] ParseHexBinary(string value)
        {
            if (value == null)
                return null;

            // Whitespace anywhere is dropped first, so "0A 1b" gives { 0x0A, 0x1B } and "ABC"
            // gives { 0xAB }.
            string text = new string(value.Where(c => !char.IsWhiteSpace(c)).ToArray());
            byte[] data = new byte[text.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                // A non-hex pair makes byte.Parse throw a FormatException; an empty text gives an
                // empty array.
                data[i] = byte.Parse(text.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            }
            return data;
        }

        public static byte[] EncodeImage(string value)
        {
            return ParseHexBinary(value);
        }

        /// <summary>
        /// Image data given inline as hex binary, or as a file beside the description file.
        /// </summary>
        public static byte[] ParseImage(EcSerializationInfo serInfo, string imageType, string value, string sourceName)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            try
            {
                // An existing file wins over hex text, so a value that is also a file name is read
                // as a file.
                string file = FixPlatformPath(value);
                if (!Path.IsPathRooted(file) && !string.IsNullOrEmpty(sourceName))
                {
                    // A relative path is resolved against the folder of the description file, not
                    // the working folder.
                    file = Path.Combine(Path.GetDirectoryName(sourceName) ?? string.Empty, file);
                }
                if (File.Exists(file))
                {
                    return File.ReadAllBytes(file);
                }
                // The original value is parsed, not the path made for the file lookup.
                return ParseHexBinary(value);
            }
            catch (Exception)
            {
                ReportEsiError(serInfo, null, string.Format("Invalid image '{0}'", value));
                return null;
            }
        }

        #endregion

        #region Writing

        public static string ToHexBinary(byte[] data)
        {
            if (data == null)
                return string.Empty;

            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
            {
                // Lowercase with no prefix, which ParseHexBinary reads back unchanged.
                sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        public static string ToHexDec(uint value)
        {
            // Uppercase with the prefix, e.g. 255 gives "#xFF", which TryParseHexDec reads back.
            return HexPrefix + value.ToString("X", CultureInfo.InvariantCulture);
        }

        public static string ToHexDec(ulong value)
        {
            return HexPrefix + value.ToString("X", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the attribute only when the value is set.
        /// </summary>
        public static void WriteOptionalBoolAttr(XmlWriter writer, string name, bool? value, string ns = null)
        {
            if (value.HasValue)
            {
                writer.WriteAttributeString(name, ns, value.Value ? "true" : "false");
            }
        }

        #endregion

        #region Errors

        /// <summary>
        /// Logs an error of a description file with its source and, where known, its line.
        /// </summary>
        public static void ReportEsiError(EcSerializationInfo serInfo, XPathNavigator node, string message)
        {
            string source = serInfo != null ? serInfo.CurrentXmlSource : null;
            IXmlLineInfo lineInfo = node as IXmlLineInfo;
            // Line and column are added only when the navigator carries line info, e.g. "Invalid
            // number 'x' (12:5)".
            if (lineInfo != null && lineInfo.HasLineInfo())
            {
                message = string.Format("{0} ({1}:{2})", message, lineInfo.LineNumber, lineInfo.LinePosition);
            }
            LogManager.GlobalLogger.LogError(string.IsNullOrEmpty(source) ? message : source + ": " + message);
        }

        #endregion

        #region Streams and files

        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[32768];
            int read;
            // Copies from the current position of both streams until Read returns 0; neither
            // stream is rewound or flushed here.
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Looks for the gzip magic bytes at the current position and puts the position back.
        /// </summary>
        public static bool IsStreamGzipCompressed(Stream stream)
        {
            // A non-seekable stream gives false even if it holds gzip data, because the position
            // could not be put back.
            if (stream == null || !stream.CanSeek)
                return false;

            long position = stream.Position;
            int b1 = stream.ReadByte();
            int b2 = stream.ReadByte();
            stream.Position = position;
            // On a stream with fewer than two bytes left, ReadByte returns -1, so the result is
            // false.
            return b1 == 0x1F && b2 == 0x8B;
        }

        public static string FixPlatformPath(string path)
        {
            return EcResources.EcResFileIo.FixPlatformPath(path);
        }

        public static bool StringContainsOnlyAsciiChars(string value)
        {
            // Null and empty strings count as ASCII.
            return value == null || value.All(c => c < 128);
        }

        public static void OpenFileWithDefaultApp(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return;

            try
            {
                // UseShellExecute is needed to open a document with its associated application
                // rather than run it as a program.
                Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                // Failures are logged rather than thrown.
                LogManager.GlobalLogger.LogException(fileName, e);
            }
        }

        #endregion

        #region Command line

        /// <summary>
        /// Finds "NAME" or "NAME=value" among the arguments, ignoring case and a leading '/' or '-'.
        /// </summary>
        private static string FindCmdLineParam(string[] args, string name)
        {
            if (args == null || string.IsNullOrEmpty(name))
                return null;

            foreach (string arg in args)
            {
                if (arg == null)
                    continue;
                // Every leading '/' and '-' is removed, so "--name" and "/-name" match too.
                string text = arg.TrimStart('/', '-');
                if (text.Equals(name, StringComparison.OrdinalIgnoreCase) ||
                    text.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
                {
                    // The first matching argument wins, so later duplicates are ignored.
                    return text;
                }
            }
            return null;
        }

        public static bool CmdLineIsParamSet(string[] args, string name)
        {
            return FindCmdLineParam(args, name) != null;
        }

        /// <summary>
        /// The text after '=', an empty text for a bare "NAME", or null when the parameter is not set.
        /// </summary>
        public static string CmdLineGetParamValue(string[] args, string name)
        {
            string param = FindCmdLineParam(args, name);
            if (param == null)
                return null;
            int pos = param.IndexOf('=');
            // The split is at the first '=', so "NAME=a=b" gives "a=b".
            return pos < 0 ? string.Empty : param.Substring(pos + 1);
        }

        #endregion
    }
}
