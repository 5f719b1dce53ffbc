using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using LogManager = EcResources.Logger.LogManager;

namespace EcEniEngine
{
    /// <summary>
    /// Writes the slave definitions of a network as a C header: per slave its identity (vendor
    /// id, product code, revision, station address) and the bit offset and size of each of its
    /// process variables, as #define constants named after slave and variable.
    /// </summary>
    public static class EcEsiToCGenerator
    {
        /// <summary>
        /// Writes the header file; false when the device is missing or the file cannot be written.
        /// </summary>
        public static bool Generate(EcEniDevice device, string fileName)
        {
            if (device == null || string.IsNullOrEmpty(fileName))
                return false;

            string guard = Identifier(Path.GetFileName(fileName));
            StringBuilder text = new StringBuilder();
            text.AppendLine("#ifndef " + guard);
            text.AppendLine("#define " + guard);
            text.AppendLine();

            foreach (EcEniSlave slave in device.Slaves)
            {
                string prefix = Identifier(string.IsNullOrEmpty(slave.Name) ? "SLAVE_" + slave.Address.ToString(CultureInfo.InvariantCulture) : slave.Name);
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "/* {0} */", (slave.Name ?? string.Empty).Replace("*/", "* /")));
                Define(text, prefix + "_VENDOR_ID", slave.VendorId);
                Define(text, prefix + "_PRODUCT_CODE", slave.ProductCode);
                Define(text, prefix + "_REVISION_NO", slave.RevisionNo);
                Define(text, prefix + "_STATION_ADDRESS", slave.Address);
                if (slave.VariablesData != null)
                {
                    foreach (EcEniSlaveVariables.Variable variable in slave.VariablesData.Variables.Where(v => !v.IsAlignmentEntry && !string.IsNullOrEmpty(v.Name)))
                    {
                        string name = prefix + "_" + (variable.IsInput ? "IN_" : "OUT_") + Identifier(variable.Name);
                        Define(text, name + "_BIT_OFFSET", variable.Offset);
                        Define(text, name + "_BIT_SIZE", variable.Size);
                    }
                }
                text.AppendLine();
            }

            text.AppendLine("#endif /* " + guard + " */");

            try
            {
                File.WriteAllText(fileName, text.ToString(), Encoding.ASCII);
            }
            catch (Exception e)
            {
                if (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
                {
                    LogManager.GlobalLogger.LogException(fileName, e);
                    return false;
                }
                throw;
            }
            return true;
        }

        private static void Define(StringBuilder text, string name, uint value)
        {
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "#define {0} 0x{1:X8}", name, value));
        }

        /// <summary>
        /// Upper case letters, digits and '_'; every other character becomes '_', and a leading
        /// digit gets a '_' in front.
        /// </summary>
        private static string Identifier(string name)
        {
            StringBuilder id = new StringBuilder();
            foreach (char c in name ?? string.Empty)
            {
                id.Append(c < 128 && char.IsLetterOrDigit(c) ? char.ToUpperInvariant(c) : '_');
            }
            if (id.Length == 0 || char.IsDigit(id[0]))
                id.Insert(0, '_');
            return id.ToString();
        }
    }
}
