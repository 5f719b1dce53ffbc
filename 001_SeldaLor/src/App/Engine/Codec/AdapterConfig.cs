/*
 * Holds one network adapter's settings and converts them to and from an XML config element. Load
 * builds an instance from the element's three auto attributes. In full read mode it also reads the
 * MAC, enabled flag, static addresses and hostname through Read. In every mode it appends each
 * entry element as an EoeCommand. WriteXml emits the same element, writing the address block only
 * when StaticAddressing is set and passing each entry to EoeCommand.WriteXml. Read derives
 * StaticAddressing from whichever address values it found, so writing and then loading in full
 * mode keeps the flag in step with the data.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using App.Diagnostics;
using App.Engine.Models;
using Topology;

namespace App.Engine.Codec
{
    internal class AdapterConfig
    {
        #region Fields

        private Context m_node;
        private bool m_autoAddress;
        private bool m_autoDns;
        private bool m_autoGateway;
        private bool m_enabled;
        /// <summary>
        /// When true, WriteXml emits the IP, mask, gateway, DNS and hostname elements. Read sets it
        /// whenever any of those five is found, and nothing here clears it.
        /// </summary>
        private bool m_staticAddressing;
        /// <summary>
        /// Decides whether a MAC element is written. The constructor's zeroed six-byte array exists
        /// either way, so this flag, not a null check, marks a real MAC.
        /// </summary>
        private bool m_hasMacAddress;
        private byte[] m_macAddress;
        private System.Net.IPAddress m_ipAddress;
        private System.Net.IPAddress m_subnetMask;
        private System.Net.IPAddress m_gateway;
        private System.Net.IPAddress m_dnsServer;
        private string m_hostname;
        /// <summary>
        /// Entry commands in document order, written after every other child element and read in
        /// every read mode.
        /// </summary>
        private List<EoeCommand> m_entries;

        #endregion

        #region Properties

        public Context Node()
        {
            return m_node;
        }
        public void SetNode(Context value)
        {
            m_node = value;
        }

        public bool AutoAddress()
        {
            return m_autoAddress;
        }
        public void SetAutoAddress(bool value)
        {
            m_autoAddress = value;
        }

        public bool AutoDns()
        {
            return m_autoDns;
        }
        public void SetAutoDns(bool value)
        {
            m_autoDns = value;
        }

        public bool AutoGateway()
        {
            return m_autoGateway;
        }
        public void SetAutoGateway(bool value)
        {
            m_autoGateway = value;
        }

        public bool Enabled()
        {
            return m_enabled;
        }
        public void SetEnabled(bool value)
        {
            m_enabled = value;
        }

        public bool StaticAddressing()
        {
            return m_staticAddressing;
        }
        public void SetStaticAddressing(bool value)
        {
            m_staticAddressing = value;
        }

        public bool HasMacAddress()
        {
            return m_hasMacAddress;
        }
        public void SetHasMacAddress(bool value)
        {
            m_hasMacAddress = value;
        }

        public byte[] MacAddress()
        {
            return m_macAddress;
        }
        protected void SetMacAddress(byte[] value)
        {
            m_macAddress = value;
        }

        public System.Net.IPAddress IpAddress()
        {
            return m_ipAddress;
        }
        public void SetIpAddress(System.Net.IPAddress value)
        {
            m_ipAddress = value;
        }

        public System.Net.IPAddress SubnetMask()
        {
            return m_subnetMask;
        }
        public void SetSubnetMask(System.Net.IPAddress value)
        {
            m_subnetMask = value;
        }

        public System.Net.IPAddress Gateway()
        {
            return m_gateway;
        }
        public void SetGateway(System.Net.IPAddress value)
        {
            m_gateway = value;
        }

        public System.Net.IPAddress DnsServer()
        {
            return m_dnsServer;
        }
        public void SetDnsServer(System.Net.IPAddress value)
        {
            m_dnsServer = value;
        }

        public string Hostname()
        {
            return m_hostname;
        }
        public void SetHostname(string value)
        {
            m_hostname = value;
        }

        public List<EoeCommand> Entries()
        {
            return m_entries;
        }
        public void SetEntries(List<EoeCommand> value)
        {
            m_entries = value;
        }

        #endregion

        #region Constructors / Destructor

        /// <summary>
        /// Defaults are enabled, no MAC (six zero bytes with HasMacAddress false), no static
        /// addressing and an empty entry list. Outside full read mode, Load leaves these defaults
        /// in place for everything except the auto flags and the entries.
        /// </summary>
        public AdapterConfig(Context node)
        {
            // initialize variables
            SetEnabled(true);

            SetNode(node);

            // Six bytes matches the only length Read accepts for a decoded MAC.
            SetMacAddress(new byte[6]);

            SetEntries(new List<EoeCommand>());
        }

        #endregion

        #region Methods

        /// <summary>
        /// Skips null addresses, so a static config with only some values set writes only those
        /// elements.
        /// </summary>
        private void WriteIp(XmlWriter xmlWriter, System.Net.IPAddress ipAddress, string elementName)
        {
            if (ipAddress == null)
            {
                return;
            }

            // write
            xmlWriter.WriteElementString(elementName, ipAddress.ToString());
        }
        /// <summary>
        /// Returns null both when the element is absent and when its text is not a valid IP
        /// address. Read then simply keeps the current value in either case.
        /// </summary>
        private System.Net.IPAddress ReadIp(XPathNavigator navigator, string elementName)
        {
            // select element
            XPathNavigator elementNavigator = navigator.SelectSingleNode(elementName);

            // no element
            if (elementNavigator == null)
            {
                return null;
            }

            System.Net.IPAddress ipAddress;

            if (!System.Net.IPAddress.TryParse(elementNavigator.Value, out ipAddress))
            {
                return null;
            }

            return ipAddress;
        }

        /// <summary>
        /// Writes the three auto flags as attributes before any child element, because XmlWriter
        /// requires attributes to come before content. After the MAC, enabled and address elements,
        /// each entry is written through EoeCommand.WriteXml, and the element is then closed.
        /// </summary>
        public void WriteXml(XmlWriter xmlWriter)
        {
            // write
            xmlWriter.WriteStartElement(Localization.Messages.ConfigTag());
            EniFileWriter.WriteAttribute(xmlWriter, Localization.Messages.AutoAddressTag(), new bool?(AutoAddress()));
            EniFileWriter.WriteAttribute(xmlWriter, Localization.Messages.AutoDnsTag(), new bool?(AutoDns()));
            EniFileWriter.WriteAttribute(xmlWriter, Localization.Messages.AutoGatewayTag(), new bool?(AutoGateway()));

            // mac address, optional
            if (HasMacAddress() && (MacAddress() != null))
            {
                // Written only when the flag is set and the array exists, so the default zeroed
                // array is never emitted unless HasMacAddress was set.
                xmlWriter.WriteElementString(Localization.Messages.MacAddressTag(), EniFileWriter.EncodeBytes(MacAddress()));
            }
            // Enabled is always written, as the bool text True or False.
            xmlWriter.WriteElementString(Localization.Messages.EnabledTag(), Enabled().ToString());

            // static addressing, optional
            if (StaticAddressing())
            {
                // These elements appear only under static addressing. With it off, any IP, mask,
                // gateway, DNS or hostname values held in memory are left out of the output.
                WriteIp(xmlWriter, IpAddress(), Localization.Messages.IpAddressTag());
                WriteIp(xmlWriter, SubnetMask(), Localization.Messages.SubnetMaskTag());
                WriteIp(xmlWriter, Gateway(), Localization.Messages.GatewayTag());
                WriteIp(xmlWriter, DnsServer(), Localization.Messages.DnsServerTag());

                if (Hostname() != null)
                {
                    xmlWriter.WriteElementString(Localization.Messages.HostnameTag(), Hostname());
                }
            }

            // entries
            foreach (EoeCommand component in Entries())
            {
                // write
                component.WriteXml(xmlWriter);
            }

            // write
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Applies the full-mode details to the fresh instance that Load created. Each value is set
        /// only when it is found and valid, so anything missing keeps the constructor default.
        /// </summary>
        private void Read(XPathNavigator navigator)
        {
            // read
            XPathNavigator readNavigator = navigator.SelectSingleNode(Localization.Messages.MacAddressTag());

            // mac address
            if (readNavigator != null)
            {
                byte[] connectionPoint = EniFileWriter.DecodeBytes(readNavigator.Value);

                // A MAC is accepted only when it decodes to exactly six bytes. For example, a
                // five-byte value leaves HasMacAddress false and the zeroed default in place, so
                // it is not written back.
                if ((connectionPoint != null) && (connectionPoint.Length == 6))
                {
                    SetHasMacAddress(true);
                    SetMacAddress(connectionPoint);
                }
            }

            // enabled
            readNavigator = navigator.SelectSingleNode(Localization.Messages.EnabledTag());

            // enabled
            if (readNavigator != null)
            {
                SetEnabled(EniFileWriter.ParseBool(readNavigator.Value));
            }

            // ip address
            System.Net.IPAddress ipAddress = ReadIp(navigator, Localization.Messages.IpAddressTag());
            if (ipAddress != null)
            {
                SetIpAddress(ipAddress);
            }

            // subnet mask
            ipAddress = ReadIp(navigator, Localization.Messages.SubnetMaskTag());
            if (ipAddress != null)
            {
                SetSubnetMask(ipAddress);
            }

            // gateway
            ipAddress = ReadIp(navigator, Localization.Messages.GatewayTag());
            if (ipAddress != null)
            {
                SetGateway(ipAddress);
            }

            // dns server
            ipAddress = ReadIp(navigator, Localization.Messages.DnsServerTag());
            if (ipAddress != null)
            {
                SetDnsServer(ipAddress);
            }

            // hostname
            readNavigator = navigator.SelectSingleNode(Localization.Messages.HostnameTag());

            if (readNavigator != null)
            {
                SetHostname(readNavigator.Value);
            }

            // set flag
            if (IpAddress() != null || SubnetMask() != null || Gateway() != null || DnsServer() != null || Hostname() != null)
            {
                // Static addressing is inferred rather than stored. Finding any one of the five
                // values, for example only a hostname, turns it on, matching WriteXml's rule of
                // emitting these elements only under that flag.
                SetStaticAddressing(true);
            }
        }

        /// <summary>
        /// Builds a config from its element under the given settings context. Each auto attribute
        /// is parsed only when present, because GetAttribute returns an empty string for a missing
        /// attribute. Absent ones stay false.
        /// </summary>
        public static AdapterConfig Load(EsiContext settings, XPathNavigator navigator)
        {
            // create
            AdapterConfig assignResourceV41 = new AdapterConfig(settings.GetContext());

            // read
            string value = navigator.GetAttribute(Localization.Messages.AutoAddressTag(), Localization.Messages.NamespaceUri());

            if (value != string.Empty)
            {
                assignResourceV41.SetAutoAddress(EniFileWriter.ParseBool(settings, value));
            }

            // read
            value = navigator.GetAttribute(Localization.Messages.AutoDnsTag(), Localization.Messages.NamespaceUri());

            if (value != string.Empty)
            {
                assignResourceV41.SetAutoDns(EniFileWriter.ParseBool(settings, value));
            }

            // read
            value = navigator.GetAttribute(Localization.Messages.AutoGatewayTag(), Localization.Messages.NamespaceUri());

            if (value != string.Empty)
            {
                assignResourceV41.SetAutoGateway(EniFileWriter.ParseBool(settings, value));
            }

            // read details in full mode only
            if (settings.GetReadMode() == EsiContext.XmlReadMode.Full)
            {
                // Other read modes skip the MAC, enabled flag, addresses and hostname, leaving
                // Enabled true and StaticAddressing false.
                assignResourceV41.Read(navigator);
            }

            // get
            XPathNodeIterator iterator = navigator.Select(Localization.Messages.EntryTag());

            // Entries are read in every mode, in document order, each through
            // EoeCommand.ReadEntry.
            while (iterator.MoveNext())
            {
                // read
                EoeCommand component = EoeCommand.ReadEntry(settings, iterator.Current);

                // add
                assignResourceV41.Entries().Add(component);
            }

            // done
            return assignResourceV41;
        }

        #endregion
    }
}
