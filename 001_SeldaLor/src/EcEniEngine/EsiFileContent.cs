using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using App.Engine.Codec;

namespace EcEniEngine
{
    /// <summary>
    /// A device description file read as a whole, with the position of the device meant in it and
    /// the files it refers to.
    /// </summary>
    internal class EsiFileContent
    {
        /// <summary>
        /// Elements naming module files (the same element the description file parser records as
        /// an info reference), object dictionary files and diagnosis files.
        /// </summary>
        private const string ModuleReferenceElement = "InfoReference";
        private const string ObjectDictionaryReferenceElement = "DictionaryFile";
        private const string DiagFileReferenceElement = nameof(DiagFileReferenceElement);

        public string FileName { get; private set; }

        public uint DeviceIdx { get; private set; }

        public XmlDocument Document { get; private set; }

        public EsiFileContent(string fileName, uint deviceIdx, XmlDocument document)
        {
            FileName = fileName;
            DeviceIdx = deviceIdx;
            Document = document;
        }

        /// <summary>
        /// The device part meant (the DeviceIdx-th device of the file's device list) as the
        /// engine's description part; null when the file has no such device.
        /// </summary>
        internal Category2 ToCategory()
        {
            XPathNodeIterator devices = Document.CreateNavigator().Select("/*/Descriptions/Devices/Device");
            int idx = 0;
            while (devices.MoveNext())
            {
                if (idx++ == DeviceIdx)
                {
                    var category = new Category2 { Navigator = devices.Current.Clone() };
                    // The module file a modular device names is linked as its module entry (as
                    // App.Engine.EsiCache.LinkFilesWithCache links it): its modules are read from it.
                    XPathNavigator moduleFile = category.Navigator.SelectSingleNode(Localization.Messages.ExtensionNodeXPath() + "/" + Localization.Messages.ModuleFileXPath());
                    if (moduleFile != null)
                    {
                        string symbol = Topology.EniFileWriter.RemoveWhitespace(moduleFile.Value);
                        category.ModuleFiles.Add(new EsiEntry { Symbol = symbol, Navigator = ReadModuleSection(symbol) });
                    }
                    return category;
                }
            }
            return null;
        }

        /// <summary>
        /// The module section of a module file beside this file; null when it cannot be read.
        /// </summary>
        private XPathNavigator ReadModuleSection(string symbol)
        {
            Stream stream = EcEniFile.GlobalIoManager.GetReadRelativeFileStream(symbol, FileName);
            if (stream == null)
            {
                return null;
            }
            try
            {
                return new XPathDocument(stream).CreateNavigator().SelectSingleNode("//" + Localization.Messages.ModuleSectionName());
            }
            finally
            {
                EcEniFile.GlobalIoManager.ReleaseStream(stream);
            }
        }

        public List<EsiFileReference> GetModuleReferences()
        {
            return GetReferences(ModuleReferenceElement);
        }

        public List<EsiFileReference> GetObjectDictionaryReferences()
        {
            return GetReferences(ObjectDictionaryReferenceElement);
        }

        public List<EsiFileReference> GetDiagFileReferences()
        {
            return GetReferences(DiagFileReferenceElement);
        }

        /// <summary>
        /// Each named file once, in document order.
        /// </summary>
        private List<EsiFileReference> GetReferences(string elementName)
        {
            return Document.GetElementsByTagName(elementName).Cast<XmlNode>()
                .Select(n => EcXmlUtility.FixPlatformPath(n.InnerText.Trim()))
                .Where(n => n.Length > 0)
                .Distinct()
                .Select(n => new EsiFileReference(n))
                .ToList();
        }
    }

    internal class EsiFileReference
    {
        public string ReferenceName { get; private set; }

        public EsiFileReference(string referenceName)
        {
            ReferenceName = referenceName;
        }
    }
}
