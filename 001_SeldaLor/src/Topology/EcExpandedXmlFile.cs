using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using App.Engine;
using App.Outline;
using EcEniEngine;
using Topology;

namespace App.Diagnostics
{
    /// <summary>
    /// A configuration file of the oldest project format: one network description per device,
    /// each carrying extra device and slave data next to the ENI data. The networks are read with
    /// the session's ENI reader; the extra data goes to the filters.
    /// </summary>
    internal class EcExpandedXmlFile
    {
        /// <summary>
        /// Receives the extra data of each device and slave while the file is read.
        /// </summary>
        public interface IXmlFilter
        {
            void ReadDeviceSettings(EsiContext context, XPathNavigator navigator, ConfigHandle device);

            void ReadSlaveSettings(EsiContext context, XPathNavigator navigator, ConfigHandle device);

            void ReadSlave(EsiContext context, XPathNavigator navigator, EcEniSlave slave);
        }

        private readonly CoreSession session;
        private readonly string defaultVersion;
        private readonly List<IXmlFilter> filters = new List<IXmlFilter>();
        private readonly List<ConfigHandle> devices = new List<ConfigHandle>();

        /// <param name="session">The session the networks are read into.</param>
        /// <param name="defaultVersion">The version a file that names none is taken to have.</param>
        public EcExpandedXmlFile(CoreSession session, string defaultVersion)
        {
            this.session = session;
            this.defaultVersion = defaultVersion;
        }

        public void AddFilter(IXmlFilter filter)
        {
            filters.Add(filter);
        }

        public List<ConfigHandle> GetDevices()
        {
            return devices;
        }

        /// <summary>
        /// Reads every network of the stream. Without skipConfigExpansions the filters get the
        /// device element of each network and then each slave element with the slave read from it,
        /// in file order. False when the stream is no XML or a network cannot be read.
        /// </summary>
        public bool Read(Stream stream, bool skipConfigExpansions)
        {
            devices.Clear();
            XPathNavigator root;
            try
            {
                root = new XPathDocument(XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null })).CreateNavigator();
            }
            catch (XmlException)
            {
                return false;
            }

            var context = new EsiContext();
            context.ReadMode = EsiContext.XmlReadMode.Parsing;
            context.Source = Localization.Messages.N();
            System.Version version;
            if (System.Version.TryParse(defaultVersion, out version))
            {
                context.Version = version;
            }

            XPathNodeIterator networks = root.Select("//" + Localization.Messages.LP());
            while (networks.MoveNext())
            {
                XPathNavigator network = networks.Current;
                ConfigHandle device;
                using (var networkStream = new MemoryStream())
                {
                    using (XmlWriter writer = XmlWriter.Create(networkStream))
                    {
                        // The reader looks for the network below the document element.
                        writer.WriteStartElement(typeof(EcExpandedXmlFile).Name);
                        network.WriteSubtree(writer);
                        writer.WriteEndElement();
                    }

                    networkStream.Position = 0L;
                    device = EniXmlSerializer.LoadNetwork(session, networkStream);
                }

                if (device == null)
                {
                    return false;
                }

                devices.Add(device);
                if (skipConfigExpansions)
                {
                    continue;
                }

                foreach (IXmlFilter filter in filters)
                {
                    filter.ReadDeviceSettings(context, network, device);
                    filter.ReadSlaveSettings(context, network, device);
                }

                // The reader registers the slaves in file order after the master.
                List<EcEniSlave> slaves = device.GetSlaveIds().Keys.Where(slave => !slave.IsRootSlave).ToList();
                XPathNodeIterator slaveNodes = network.Select(Localization.Messages.HR());
                int index = 0;
                while (slaveNodes.MoveNext() && index < slaves.Count)
                {
                    foreach (IXmlFilter filter in filters)
                    {
                        filter.ReadSlave(context, slaveNodes.Current, slaves[index]);
                    }

                    index++;
                }
            }

            return true;
        }
    }
}
