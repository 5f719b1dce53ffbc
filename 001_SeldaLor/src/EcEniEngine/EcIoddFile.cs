using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ResourceStrings = SeldaLor.AppStrings.ResourceStrings;

namespace EcEniEngine
{
    /// <summary>
    /// An IO-Link device description (IODD, XML) of a device on a port of an EL6224 master: its
    /// identity and the process data and startup commands the port is configured with.
    /// </summary>
    public class EcIoddFile
    {
        private const uint InputPdoIndex = 0x1A00;
        private const uint OutputPdoIndex = 0x1600;
        private const uint InputEntryIndex = 0x6000;
        private const uint OutputEntryIndex = 0x7000;
        private const uint SettingsIndex = 0x8000;
        private const uint SettingsDeviceIdSubIndex = 0x04;
        private const uint SettingsVendorIdSubIndex = 0x05;

        public uint DeviceId { get; private set; }

        public uint VendorId { get; private set; }

        public string DeviceName { get; private set; }

        /// <summary>The input (sync manager 1) and output (sync manager 0) process data of the device.</summary>
        public List<EcEniSlavePdo.Pdo> Pdos { get; private set; }

        /// <summary>Startup commands writing the expected device and vendor id into the port settings.</summary>
        public List<EcEniSlaveCoe.InitCmd> InitCmds { get; private set; }

        private EcIoddFile()
        {
            Pdos = new List<EcEniSlavePdo.Pdo>();
            InitCmds = new List<EcEniSlaveCoe.InitCmd>();
        }

        /// <summary>
        /// True when the file exists and is a readable device description.
        /// </summary>
        public static bool IsValid(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return false;

            EcIoddFile file;
            string errorMessage;
            try
            {
                return Parse(File.ReadAllBytes(path), out file, out errorMessage);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Parses the content of a device description.
        /// </summary>
        /// <param name="content">The XML file content.</param>
        /// <param name="file">The parsed description; null on failure.</param>
        /// <param name="errorMessage">Why parsing failed; empty on success.</param>
        /// <returns>True when the content is XML with a device identity.</returns>
        public static bool Parse(byte[] content, out EcIoddFile file, out string errorMessage)
        {
            file = null;
            errorMessage = string.Empty;

            if (content == null || content.Length == 0)
            {
                errorMessage = "empty IODD file";
                return false;
            }

            XmlDocument doc = new XmlDocument();
            try
            {
                using (MemoryStream stream = new MemoryStream(content))
                {
                    doc.Load(stream);
                }
            }
            catch (XmlException ex)
            {
                errorMessage = ex.Message;
                return false;
            }

            XmlElement identity = Descendants(doc.DocumentElement, "DeviceIdentity").FirstOrDefault();
            if (identity == null)
            {
                errorMessage = "no DeviceIdentity";
                return false;
            }

            uint vendorId;
            uint deviceId;
            if (!uint.TryParse(identity.GetAttribute("vendorId"), out vendorId) || !uint.TryParse(identity.GetAttribute("deviceId"), out deviceId))
            {
                errorMessage = "invalid vendorId or deviceId";
                return false;
            }

            Dictionary<string, string> texts = ReadTexts(doc.DocumentElement);

            EcIoddFile result = new EcIoddFile
            {
                VendorId = vendorId,
                DeviceId = deviceId,
                DeviceName = TextOf(Descendants(identity, "DeviceName").FirstOrDefault(), texts) ?? string.Empty
            };

            // the first process data definition gives the port's process data
            XmlElement processData = Descendants(doc.DocumentElement, "ProcessData").FirstOrDefault();
            if (processData != null)
            {
                EcEniSlavePdo.Pdo pdo = CreatePdo(Descendants(processData, "ProcessDataIn").FirstOrDefault(), texts, false);
                if (pdo != null)
                    result.Pdos.Add(pdo);
                pdo = CreatePdo(Descendants(processData, "ProcessDataOut").FirstOrDefault(), texts, true);
                if (pdo != null)
                    result.Pdos.Add(pdo);
            }

            result.InitCmds.Add(CreateInitCmd(SettingsDeviceIdSubIndex, deviceId));
            result.InitCmds.Add(CreateInitCmd(SettingsVendorIdSubIndex, vendorId));

            file = result;
            return true;
        }

        private static IEnumerable<XmlElement> Descendants(XmlElement parent, string localName)
        {
            if (parent == null)
                return Enumerable.Empty<XmlElement>();
            return parent.GetElementsByTagName("*").OfType<XmlElement>().Where(e => e.LocalName == localName);
        }

        /// <summary>
        /// Text ids of the primary language (the first language collection) and their texts.
        /// </summary>
        private static Dictionary<string, string> ReadTexts(XmlElement root)
        {
            Dictionary<string, string> texts = new Dictionary<string, string>();
            XmlElement language = Descendants(root, "PrimaryLanguage").FirstOrDefault();
            foreach (XmlElement text in Descendants(language, "Text"))
            {
                string id = text.GetAttribute("id");
                if (!string.IsNullOrEmpty(id) && !texts.ContainsKey(id))
                    texts.Add(id, text.GetAttribute("value"));
            }
            return texts;
        }

        private static string TextOf(XmlElement element, Dictionary<string, string> texts)
        {
            if (element == null)
                return null;
            string text;
            return texts.TryGetValue(element.GetAttribute("textId"), out text) ? text : null;
        }

        /// <summary>
        /// One PDO with one entry covering the whole process data of one direction; null when the
        /// direction has no data.
        /// </summary>
        private static EcEniSlavePdo.Pdo CreatePdo(XmlElement data, Dictionary<string, string> texts, bool isOutput)
        {
            uint bitLength;
            if (data == null || !uint.TryParse(data.GetAttribute("bitLength"), out bitLength) || bitLength == 0)
                return null;

            string name = TextOf(Descendants(data, "Name").FirstOrDefault(), texts);
            if (string.IsNullOrEmpty(name))
                name = isOutput ? ResourceStrings.EcEl6224SlavePidoName() : ResourceStrings.EcEl6224SlavePidiName();

            EcEniSlavePdo.Pdo pdo = new EcEniSlavePdo.Pdo
            {
                Index = isOutput ? OutputPdoIndex : InputPdoIndex,
                Name = name,
                Sm = isOutput ? 0x0u : 0x1u,
                IsOutput = isOutput,
                BitLen = bitLength
            };
            pdo.PdoEntries.Add(new EcEniSlavePdo.PdoEntry
            {
                Index = isOutput ? OutputEntryIndex : InputEntryIndex,
                Subindex = 1,
                Name = name,
                BitLen = bitLength,
                Datatype = DataTypeOf(bitLength)
            });
            return pdo;
        }

        private static string DataTypeOf(uint bitLength)
        {
            switch (bitLength)
            {
                case 1: return "BOOL";
                case 8: return "USINT";
                case 16: return "UINT";
                case 32: return "UDINT";
                case 64: return "ULINT";
            }
            if (bitLength < 8)
                return "BIT" + bitLength;
            return string.Format("ARRAY [0..{0}] OF BYTE", (bitLength + 7) / 8 - 1);
        }

        private static EcEniSlaveCoe.InitCmd CreateInitCmd(uint subIndex, uint value)
        {
            EcEniSlaveCoe.InitCmd initCmd = new EcEniSlaveCoe.InitCmd
            {
                Index = SettingsIndex,
                SubIndex = subIndex,
                Ccs = 1,
                Data = BitConverter.GetBytes(value)
            };
            initCmd.Transition.Add(EcEniSlaveInitCmd.ETransition.PreOpToSafeOp);
            return initCmd;
        }
    }
}
