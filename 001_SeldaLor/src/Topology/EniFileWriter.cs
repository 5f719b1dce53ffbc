using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using EcEniEngine;

namespace Topology
{
    /// <summary>
    /// Reading and writing of the values in description and configuration files: numbers given
    /// in decimal or with the "#x" hex prefix, booleans, hex binary data, optional attributes and
    /// the copying of streams. Errors are reported against the EsiContext being read.
    /// </summary>
    internal static class EniFileWriter
    {
        #region Numbers

        /// <summary>
        /// Every uint reader in this class except ReadDimension forwards to
        /// EcXmlUtility.ParseHexUInt32. The many names all behave the same way: a name implies no
        /// range and no other format.
        /// </summary>
        public static uint ParseUInt(string text, EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseHexUInt32(text, context, node);
        }

        public static uint ParseUInt32(string text, EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseHexUInt32(text, context, node);
        }

        public static uint ParseUIntValue(string text, EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseHexUInt32(text, context, node);
        }

        public static uint ParseValue(string text, EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseHexUInt32(text, context, node);
        }

        public static uint ParseNumber(string text, EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseHexUInt32(text, context, node);
        }

        public static uint ParseIndex(string text, EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseHexUInt32(text, context, node);
        }

        /// <summary>
        /// ParseEnum does no enum range check of its own. Any int that EcXmlUtility.ParseInt
        /// accepts is returned.
        /// </summary>
        public static int ParseEnum(string text, EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseInt(text, context, node);
        }

        /// <summary>
        /// A signed number, decimal or "#x" hex.
        /// </summary>
        public static int ParseInt(string text, EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseInt(text, context, node);
        }

        public static int ParseInt32(string text, EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseInt(text, context, node);
        }

        /// <summary>
        /// A number with a decimal point; an invalid number is reported and gives 0.
        /// </summary>
        public static double ParseDouble(EsiContext context, string text, XPathNavigator node)
        {
            // Context comes before text here, the reverse of the other Parse methods.
            // NumberStyles.Float with the invariant culture accepts a sign, "." as the decimal
            // point and an exponent such as "1.5e3". Thousands separators are not accepted,
            // whatever the machine culture.
            double result;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                // The offending text itself becomes the report message. The 0 returned afterwards
                // looks the same as a real 0, so a caller can only tell the difference from the
                // reports.
                ReportError(context, node, text);
                return 0;
            }

            return result;
        }

        /// <summary>
        /// Decimal or "#x" hex; an invalid number is reported and gives 0.
        /// </summary>
        public static uint ReadUInt(string text, EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseHexUInt32(text, context, node);
        }

        public static uint ReadUInt(EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseHexUInt32(context, node);
        }

        public static uint ReadUInt32(EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseHexUInt32(context, node);
        }

        public static uint ReadIndex(EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseHexUInt32(context, node);
        }

        public static uint ReadNumber(EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseHexUInt32(context, node);
        }

        public static uint ReadValue(EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseHexUInt32(context, node);
        }

        public static int ReadInt(EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseInt(context, node);
        }

        /// <summary>
        /// Reads a whole-number dimension (decimal or "#x" hex); uint.MaxValue when the node is
        /// missing or its text is no valid dimension, so callers can report it.
        /// </summary>
        public static uint ReadDimension(EsiContext context, XPathNavigator node)
        {
            // Unlike the ParseHexUInt32 readers, this reports nothing itself. uint.MaxValue is its
            // only failure signal.
            if (node == null)
            {
                return uint.MaxValue;
            }

            string text = node.Value == null ? string.Empty : node.Value.Trim();
            uint result;
            // The prefix test ignores case, so "#X1F" and "#x1f" both give 31. "#x" with nothing
            // after it fails the hex parse and gives uint.MaxValue.
            if (text.StartsWith("#x", StringComparison.OrdinalIgnoreCase))
            {
                if (uint.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result))
                {
                    return result;
                }

                return uint.MaxValue;
            }

            double value;
            // Decimal text goes through double, so "12" and "1.2e1" both give 12. Negative values
            // and values of uint.MaxValue or more are rejected, which keeps uint.MaxValue free as
            // the failure value on this path.
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || value < 0 || value >= uint.MaxValue)
            {
                return uint.MaxValue;
            }

            // The cast drops the fraction: "12.9" gives 12, not 13.
            return (uint)value;
        }

        public static uint ReadLimit(string text, EsiContext context, XPathNavigator node)
        {
            return EcXmlUtility.ParseHexUInt32(text, context, node);
        }

        /// <summary>
        /// The text of the child element name, or null when there is none.
        /// </summary>
        public static string ReadElementText(EsiContext context, XPathNavigator node, string name)
        {
            // name is an XPath expression, so it may be a path, and only its first match is used.
            // A null node or no match gives null, while an empty element gives an empty string.
            XPathNavigator child = node == null ? null : node.SelectSingleNode(name);
            return child == null ? null : child.Value;
        }

        /// <summary>
        /// The text in the given language, else the first text of that name.
        /// </summary>
        public static string GetLocalizedText(XPathNavigator node, string name, string language)
        {
            XPathNodeIterator iterator = node.Select(name);
            string first = null;
            while (iterator.MoveNext())
            {
                if (first == null)
                {
                    first = iterator.Current.Value;
                }

                // GetAttribute returns an empty string when LcId is absent. Such elements never
                // match a non-empty language, but they can still be the fallback.
                string lcId = iterator.Current.GetAttribute("LcId", string.Empty);
                // The match is exact, case-sensitive text, so "7" and "#x7" differ here. A null or
                // empty language never matches, and then the first element is returned.
                if (!string.IsNullOrEmpty(language) && lcId == language)
                {
                    return iterator.Current.Value;
                }
            }

            // Null when no element of that name exists.
            return first;
        }

        #endregion

        #region Booleans

        /// <summary>
        /// All boolean readers forward to EcXmlUtility.ParseBoolean. Those that take an EsiContext
        /// pass it on, and the others use the overload without one.
        /// </summary>
        public static bool ParseBool(string text)
        {
            return EcXmlUtility.ParseBoolean(text);
        }

        public static bool ParseBool(EsiContext context, string text)
        {
            return EcXmlUtility.ParseBoolean(context, text);
        }

        public static bool ParseBoolean(string text)
        {
            return EcXmlUtility.ParseBoolean(text);
        }

        public static bool ParseFlag(string text)
        {
            return EcXmlUtility.ParseBoolean(text);
        }

        public static bool ReadBool(EsiContext context, string text)
        {
            return EcXmlUtility.ParseBoolean(context, text);
        }

        public static bool ToBool(string text)
        {
            return EcXmlUtility.ParseBoolean(text);
        }

        public static bool ValueConvert(string text)
        {
            return EcXmlUtility.ParseBoolean(text);
        }

        #endregion

        #region Binary data and text

        public static byte[] DecodeBytes(string text)
        {
            return EcXmlUtility.ParseHexBinary(text);
        }

        public static byte[] ParseBytes(string text)
        {
            return EcXmlUtility.ParseHexBinary(text);
        }

        public static byte[] HexToData(string text)
        {
            return EcXmlUtility.ParseHexBinary(text);
        }

        public static byte[] StringHexaToByteArray(string text)
        {
            return EcXmlUtility.ParseHexBinary(text);
        }

        public static string EncodeBytes(byte[] data)
        {
            return EcXmlUtility.ToHexBinary(data);
        }

        public static string FormatBytes(byte[] data)
        {
            return EcXmlUtility.ToHexBinary(data);
        }

        public static string ToHex(byte[] data)
        {
            return EcXmlUtility.ToHexBinary(data);
        }

        public static string ToHexString(byte[] data)
        {
            return EcXmlUtility.ToHexBinary(data);
        }

        public static string DataToHex(byte[] data)
        {
            return EcXmlUtility.ToHexBinary(data);
        }

        public static string GetHexString(byte[] data)
        {
            return EcXmlUtility.ToHexBinary(data);
        }

        public static string Format(byte[] data)
        {
            return EcXmlUtility.ToHexBinary(data);
        }

        /// <summary>
        /// Null and empty text both give null, not an empty array. Malformed Base64 throws
        /// FormatException instead of being reported. An empty array therefore comes back as null:
        /// ToBase64 gives "" and FromBase64("") gives null.
        /// </summary>
        public static byte[] FromBase64(string text)
        {
            return string.IsNullOrEmpty(text) ? null : Convert.FromBase64String(text);
        }

        public static string ToBase64(byte[] data)
        {
            return data == null ? null : Convert.ToBase64String(data);
        }

        /// <summary>
        /// A number as "#x" hex text.
        /// </summary>
        public static string FormatIndex(uint value)
        {
            return EcXmlUtility.ToHexDec(value);
        }

        public static string FormatValue(uint value)
        {
            return EcXmlUtility.ToHexDec(value);
        }

        public static string FormatDouble(double value)
        {
            // The invariant culture keeps "." as the decimal point, which is the form ParseDouble
            // expects.
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string RemoveWhitespace(string text)
        {
            // char.IsWhiteSpace covers spaces, tabs, line breaks and other Unicode spaces, so "01
            // 02\n03" becomes "010203". Null stays null.
            return text == null ? null : new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        #endregion

        #region Errors

        public static void ReportError(EsiContext context, XPathNavigator node, string message)
        {
            EcXmlUtility.ReportEsiError(context, node, message);
        }

        /// <summary>
        /// ReportWarning, ReportInvalid and LogMissing make the same ReportEsiError call as
        /// ReportError. Their names do not change how the report is classed.
        /// </summary>
        public static void ReportWarning(EsiContext context, XPathNavigator node, string message)
        {
            EcXmlUtility.ReportEsiError(context, node, message);
        }

        public static void ReportInvalid(EsiContext context, XPathNavigator node, string message)
        {
            EcXmlUtility.ReportEsiError(context, node, message);
        }

        /// <summary>
        /// Logs a warning about a slave context's data.
        /// </summary>
        public static void Warn(App.Diagnostics.Context context, string message)
        {
            // This goes to the global logger, not to an EsiContext, so it does not appear among
            // the errors reported for the file being read.
            EcResources.Logger.LogManager.GlobalLogger.LogWarn(message);
        }

        public static void LogMissing(EsiContext context, XPathNavigator node, string message)
        {
            EcXmlUtility.ReportEsiError(context, node, message);
        }

        #endregion

        #region Writing

        /// <summary>
        /// Writes the attribute only when the value is set, as "#x" hex.
        /// </summary>
        public static void WriteHexAttribute(XmlWriter writer, string name, uint? value, string ns = null)
        {
            // Which WriteAttribute overload runs depends on the static type: uint? is written in
            // "#x" hex and int? in decimal. A plain uint converts to a uint? that has a value, so
            // it is always written.
            if (value.HasValue)
            {
                writer.WriteAttributeString(name, ns, EcXmlUtility.ToHexDec(value.Value));
            }
        }

        public static void WriteDecimalAttribute(XmlWriter writer, string name, int? value, string ns = null)
        {
            if (value.HasValue)
            {
                writer.WriteAttributeString(name, ns, value.Value.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Only null suppresses the attribute; an empty string is written as an empty attribute.
        /// This overload takes no namespace.
        /// </summary>
        public static void WriteTextAttribute(XmlWriter writer, string name, string value)
        {
            if (value != null)
            {
                writer.WriteAttributeString(name, value);
            }
        }

        /// <summary>
        /// Writes the attribute only when the value is set, in decimal.
        /// </summary>
        public static void WriteDecimalAttribute(XmlWriter writer, string name, uint? value, string ns = null)
        {
            if (value.HasValue)
            {
                writer.WriteAttributeString(name, ns, value.Value.ToString(CultureInfo.InvariantCulture));
            }
        }

        public static void Write(XmlWriter writer, string name, bool? value)
        {
            EcXmlUtility.WriteOptionalBoolAttr(writer, name, value);
        }

        /// <summary>
        /// Writes the attribute only when the value is set.
        /// </summary>
        public static void WriteAttribute(XmlWriter writer, string name, bool? value, string ns = null)
        {
            EcXmlUtility.WriteOptionalBoolAttr(writer, name, value, ns);
        }

        public static void WriteAttribute(XmlWriter writer, string name, string value)
        {
            WriteTextAttribute(writer, name, value);
        }

        public static void WriteAttribute(XmlWriter writer, string name, uint? value, string ns = null)
        {
            WriteHexAttribute(writer, name, value, ns);
        }

        /// <summary>
        /// Writes the attribute in decimal, only when the value is set.
        /// </summary>
        public static void WriteAttribute(XmlWriter writer, string name, int? value, string ns = null)
        {
            WriteDecimalAttribute(writer, name, value, ns);
        }

        public static void WriteOptionalAttribute(XmlWriter writer, string name, bool? value, string ns = null)
        {
            EcXmlUtility.WriteOptionalBoolAttr(writer, name, value, ns);
        }

        public static void WriteAttributeValue(XmlWriter writer, string name, bool? value)
        {
            EcXmlUtility.WriteOptionalBoolAttr(writer, name, value);
        }

        public static void WriteAttributeValue(XmlWriter writer, string name, uint? value)
        {
            // Unlike WriteAttribute(uint?), this writes the number in decimal rather than "#x"
            // hex.
            if (value.HasValue)
            {
                writer.WriteAttributeString(name, value.Value.ToString(CultureInfo.InvariantCulture));
            }
        }

        public static void WriteBool(XmlWriter writer, string name, bool value)
        {
            EcXmlUtility.WriteOptionalBoolAttr(writer, name, value);
        }

        public static void WriteBoolAttribute(XmlWriter writer, string name, bool value)
        {
            EcXmlUtility.WriteOptionalBoolAttr(writer, name, value);
        }

        public static void WriteBooleanAttribute(XmlWriter writer, string name, bool value)
        {
            EcXmlUtility.WriteOptionalBoolAttr(writer, name, value);
        }

        public static void WriteOptionalBoolean(XmlWriter writer, string name, bool? value)
        {
            EcXmlUtility.WriteOptionalBoolAttr(writer, name, value);
        }

        /// <summary>
        /// Writes the value as an element.
        /// </summary>
        public static void WriteElement(XmlWriter writer, string name, bool value)
        {
            writer.WriteElementString(name, value ? "true" : "false");
        }

        #endregion

        #region Streams

        public static void Copy(Stream input, Stream output)
        {
            EcXmlUtility.CopyStream(input, output);
        }

        public static void CopyStream(Stream input, Stream output)
        {
            EcXmlUtility.CopyStream(input, output);
        }

        /// <summary>
        /// Writes the buffered document to output as it is: the master unit readers (Load, Clone)
        /// read the written bytes back as plain XML.
        /// </summary>
        public static void Compress(Stream input, Stream output)
        {
            EcXmlUtility.CopyStream(input, output);
        }

        public static void CompressFile(Stream input, Stream output)
        {
            Compress(input, output);
        }

        #endregion
    }
}
