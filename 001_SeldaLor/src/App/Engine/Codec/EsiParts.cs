namespace App.Engine.Codec
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.XPath;
    using App.Engine.Models;
    using Topology;
    using Messages = global::Localization.Messages;

    /// <summary>
    /// The mailbox part of a device description: whether it is active and its CoE init commands.
    /// </summary>
    internal class HeaderInfo
    {
        /// <summary>
        /// Names of the mailbox-state attribute, the protocol elements of the EoE, SoE and AoE
        /// parts and the attributes the CoE flags and the EoE and AoE settings are kept in.
        /// </summary>
        private const string MailboxStateAttribute = "MailboxState";
        private const string EoeElement = "EoE";
        private const string SoeElement = "SoE";
        private const string AoeElement = "AoE";
        private const string SdoInfoAttribute = "SdoInfo";
        private const string PdoUploadAttribute = "PdoUpload";
        private const string PdoAssignAttribute = "PdoAssign";
        private const string PdoConfigAttribute = "PdoConfig";
        private const string CompleteAccessAttribute = "CompleteAccess";
        private const string DiagHistoryAttribute = "DiagHistory";
        private const string MacAddressAttribute = "MacAddress";
        private const string UserdefinedMacAddressAttribute = "UserdefinedMacAddress";
        private const string TimeStampSupportedAttribute = "TimeStampSupported";
        private const string VirtualSwitchPortEnabledAttribute = "VirtualSwitchPortEnabled";
        private const string IpAddressAssignedAttribute = "IpAddressAssigned";
        private const string EoESetIpRequestAttribute = "EoESetIpRequest";
        private const string DnsNameAttribute = "DnsName";
        private const string IpAddressAttribute = "IpAddress";
        private const string SubnetMaskAttribute = "SubnetMask";
        private const string DefaultGatewayAttribute = "DefaultGateway";
        private const string DnsServerIpAddressAttribute = "DnsServerIpAddress";
        private const string NetIdAttribute = "NetId";
        private const string UserDefinedNetIdAttribute = "UserDefinedNetId";

        public HeaderInfo()
        {
            this.Coe = new CoeMailbox();
        }

        public bool IsActive { get; set; }

        public CoeMailbox Coe { get; private set; }

        /// <summary>
        /// Whether the device supports polling the mailbox state (an FMMU of type MBoxState).
        /// </summary>
        public bool MailboxState { get; set; }

        public bool HasMailboxState()
        {
            return this.MailboxState;
        }

        /// <summary>
        /// The EoE part of the mailbox; null when the device has no EoE.
        /// </summary>
        public EoeMailbox Eoe { get; set; }

        /// <summary>
        /// The SoE part of the mailbox; null when the device has no SoE.
        /// </summary>
        public SoeMailbox Soe { get; set; }

        /// <summary>
        /// The AoE part of the mailbox; null when the device has no AoE.
        /// </summary>
        public AoeMailbox Aoe { get; set; }

        public AoeMailbox GetAoe()
        {
            return this.Aoe;
        }

        internal static HeaderInfo Read(EsiContext context, XPathNavigator nav)
        {
            if (nav == null)
            {
                return null;
            }

            HeaderInfo header = new HeaderInfo();
            string text = nav.GetAttribute(Messages.HeaderActiveAttribute(), string.Empty);
            if (text != string.Empty)
            {
                header.IsActive = EniFileWriter.ParseBool(context, text);
            }

            header.MailboxState = ReadFlag(context, nav, MailboxStateAttribute);
            XPathNavigator coe = nav.SelectSingleNode(Messages.HeaderCoeElement());
            if (coe != null)
            {
                CoeCommand.LoadAll(context, header.Coe.InitCommands, coe.Select(Messages.ElemCommand()));
                header.Coe.SdoInfo = ReadFlag(context, coe, SdoInfoAttribute);
                header.Coe.PdoUpload = ReadFlag(context, coe, PdoUploadAttribute);
                header.Coe.PdoAssign = ReadFlag(context, coe, PdoAssignAttribute);
                header.Coe.PdoConfig = ReadFlag(context, coe, PdoConfigAttribute);
                header.Coe.CompleteAccess = ReadFlag(context, coe, CompleteAccessAttribute);
                header.Coe.DiagHistory = ReadFlag(context, coe, DiagHistoryAttribute);
            }

            XPathNavigator eoe = nav.SelectSingleNode(EoeElement);
            if (eoe != null)
            {
                header.Eoe = new EoeMailbox();
                string mac = eoe.GetAttribute(MacAddressAttribute, string.Empty);
                if (mac != string.Empty)
                {
                    header.Eoe.MacAddress = EniFileWriter.DecodeBytes(mac);
                }

                header.Eoe.UserdefinedMacAddress = ReadFlag(context, eoe, UserdefinedMacAddressAttribute);
                header.Eoe.TimeStampSupported = ReadFlag(context, eoe, TimeStampSupportedAttribute);
                header.Eoe.VirtualSwitchPortEnabled = ReadFlag(context, eoe, VirtualSwitchPortEnabledAttribute);
                header.Eoe.IpAddressAssigned = ReadFlag(context, eoe, IpAddressAssignedAttribute);
                header.Eoe.EoESetIpRequest = ReadFlag(context, eoe, EoESetIpRequestAttribute);
                string name = eoe.GetAttribute(DnsNameAttribute, string.Empty);
                header.Eoe.DnsName = name != string.Empty ? name : null;
                header.Eoe.IpAddress = ReadAddress(eoe, IpAddressAttribute);
                header.Eoe.SubnetMask = ReadAddress(eoe, SubnetMaskAttribute);
                header.Eoe.DefaultGateway = ReadAddress(eoe, DefaultGatewayAttribute);
                header.Eoe.DnsServerIpAddress = ReadAddress(eoe, DnsServerIpAddressAttribute);
                EoeCommand.LoadAll(context, header.Eoe.InitCommands, eoe.Select(Messages.EntryTag()));
            }

            XPathNavigator soe = nav.SelectSingleNode(SoeElement);
            if (soe != null)
            {
                header.Soe = new SoeMailbox();
                InitCmdRecord.LoadAll(context, header.Soe.InitCommands, soe.Select(Messages.EntryTag()));
            }

            XPathNavigator aoe = nav.SelectSingleNode(AoeElement);
            if (aoe != null)
            {
                header.Aoe = new AoeMailbox();
                string netId = aoe.GetAttribute(NetIdAttribute, string.Empty);
                if (netId != string.Empty)
                {
                    header.Aoe.NetId = EniFileWriter.DecodeBytes(netId);
                }

                header.Aoe.UserDefinedNetId = ReadFlag(context, aoe, UserDefinedNetIdAttribute);
                AoeCommand.LoadAll(context, header.Aoe.InitCommands, aoe.Select(Messages.EntryTag()));
            }

            return header;
        }

        /// <summary>
        /// False when the attribute is absent.
        /// </summary>
        private static bool ReadFlag(EsiContext context, XPathNavigator nav, string name)
        {
            string text = nav.GetAttribute(name, string.Empty);
            return text != string.Empty && EniFileWriter.ParseBool(context, text);
        }

        /// <summary>
        /// Null when the attribute is absent or holds no address.
        /// </summary>
        private static System.Net.IPAddress ReadAddress(XPathNavigator nav, string name)
        {
            System.Net.IPAddress address;
            return System.Net.IPAddress.TryParse(nav.GetAttribute(name, string.Empty), out address) ? address : null;
        }

        private static void WriteFlag(XmlWriter writer, string name, bool value)
        {
            if (value)
            {
                EniFileWriter.WriteBool(writer, name, true);
            }
        }

        private static void WriteAddress(XmlWriter writer, string name, System.Net.IPAddress address)
        {
            if (address != null)
            {
                writer.WriteAttributeString(name, address.ToString());
            }
        }

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.HeaderElement());
            EniFileWriter.WriteBool(writer, Messages.HeaderActiveAttribute(), this.IsActive);
            WriteFlag(writer, MailboxStateAttribute, this.MailboxState);
            writer.WriteStartElement(Messages.HeaderCoeElement());
            WriteFlag(writer, SdoInfoAttribute, this.Coe.SdoInfo);
            WriteFlag(writer, PdoUploadAttribute, this.Coe.PdoUpload);
            WriteFlag(writer, PdoAssignAttribute, this.Coe.PdoAssign);
            WriteFlag(writer, PdoConfigAttribute, this.Coe.PdoConfig);
            WriteFlag(writer, CompleteAccessAttribute, this.Coe.CompleteAccess);
            WriteFlag(writer, DiagHistoryAttribute, this.Coe.DiagHistory);
            foreach (CoeCommand command in this.Coe.InitCommands)
            {
                command.Save(writer);
            }

            writer.WriteEndElement();
            if (this.Eoe != null)
            {
                writer.WriteStartElement(EoeElement);
                if (this.Eoe.MacAddress != null)
                {
                    writer.WriteAttributeString(MacAddressAttribute, EniFileWriter.EncodeBytes(this.Eoe.MacAddress));
                }

                WriteFlag(writer, UserdefinedMacAddressAttribute, this.Eoe.UserdefinedMacAddress);
                WriteFlag(writer, TimeStampSupportedAttribute, this.Eoe.TimeStampSupported);
                WriteFlag(writer, VirtualSwitchPortEnabledAttribute, this.Eoe.VirtualSwitchPortEnabled);
                WriteFlag(writer, IpAddressAssignedAttribute, this.Eoe.IpAddressAssigned);
                WriteFlag(writer, EoESetIpRequestAttribute, this.Eoe.EoESetIpRequest);
                if (this.Eoe.DnsName != null)
                {
                    writer.WriteAttributeString(DnsNameAttribute, this.Eoe.DnsName);
                }

                WriteAddress(writer, IpAddressAttribute, this.Eoe.IpAddress);
                WriteAddress(writer, SubnetMaskAttribute, this.Eoe.SubnetMask);
                WriteAddress(writer, DefaultGatewayAttribute, this.Eoe.DefaultGateway);
                WriteAddress(writer, DnsServerIpAddressAttribute, this.Eoe.DnsServerIpAddress);
                foreach (EoeCommand command in this.Eoe.InitCommands)
                {
                    command.WriteXml(writer);
                }

                writer.WriteEndElement();
            }

            if (this.Soe != null)
            {
                writer.WriteStartElement(SoeElement);
                foreach (InitCmdRecord command in this.Soe.InitCommands)
                {
                    command.WriteXml(writer);
                }

                writer.WriteEndElement();
            }

            if (this.Aoe != null)
            {
                writer.WriteStartElement(AoeElement);
                if (this.Aoe.NetId != null)
                {
                    writer.WriteAttributeString(NetIdAttribute, EniFileWriter.EncodeBytes(this.Aoe.NetId));
                }

                WriteFlag(writer, UserDefinedNetIdAttribute, this.Aoe.UserDefinedNetId);
                foreach (AoeCommand command in this.Aoe.InitCommands)
                {
                    command.WriteXml(writer);
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// The CoE part of the mailbox: the init commands sent to the device.
    /// </summary>
    internal class CoeMailbox
    {
        public CoeMailbox()
        {
            this.InitCommands = new List<CoeCommand>();
        }

        public List<CoeCommand> InitCommands { get; private set; }

        public bool SdoInfo { get; set; }

        public bool PdoUpload { get; set; }

        public bool PdoAssign { get; set; }

        public bool PdoConfig { get; set; }

        public bool CompleteAccess { get; set; }

        public bool DiagHistory { get; set; }

        public bool SupportsSdoInfo()
        {
            return this.SdoInfo;
        }

        public bool SupportsPdoUpload()
        {
            return this.PdoUpload;
        }

        public bool SupportsPdoAssign()
        {
            return this.PdoAssign;
        }

        public bool SupportsPdoConfig()
        {
            return this.PdoConfig;
        }

        public bool SupportsCompleteAccess()
        {
            return this.CompleteAccess;
        }

        public bool SupportsDiagHistory()
        {
            return this.DiagHistory;
        }
    }

    /// <summary>
    /// The EoE part of the mailbox: the EoE settings of the device and its EoE init commands.
    /// </summary>
    internal class EoeMailbox
    {
        public EoeMailbox()
        {
            this.MacAddress = new byte[6];
            this.InitCommands = new List<EoeCommand>();
        }

        /// <summary>
        /// Six bytes; edited in place by the callers.
        /// </summary>
        public byte[] MacAddress { get; set; }

        public bool UserdefinedMacAddress { get; set; }

        public bool TimeStampSupported { get; set; }

        public bool VirtualSwitchPortEnabled { get; set; }

        public bool IpAddressAssigned { get; set; }

        public bool EoESetIpRequest { get; set; }

        public string DnsName { get; set; }

        public System.Net.IPAddress IpAddress { get; set; }

        public System.Net.IPAddress SubnetMask { get; set; }

        public System.Net.IPAddress DefaultGateway { get; set; }

        public System.Net.IPAddress DnsServerIpAddress { get; set; }

        public List<EoeCommand> InitCommands { get; private set; }
    }

    /// <summary>
    /// The SoE part of the mailbox: the SoE init commands of the device.
    /// </summary>
    internal class SoeMailbox
    {
        public SoeMailbox()
        {
            this.InitCommands = new List<InitCmdRecord>();
        }

        public List<InitCmdRecord> InitCommands { get; private set; }
    }

    /// <summary>
    /// The AoE part of the mailbox: the AoE init commands of the device.
    /// </summary>
    internal class AoeMailbox
    {
        public AoeMailbox()
        {
            this.InitCommands = new List<AoeCommand>();
        }

        public List<AoeCommand> InitCommands { get; private set; }

        /// <summary>
        /// The net id configured for the device; used only when UserDefinedNetId is set, otherwise
        /// the description's device id applies.
        /// </summary>
        public byte[] NetId { get; set; }

        public bool UserDefinedNetId { get; set; }

        public List<AoeCommand> GetInitCmds()
        {
            return this.InitCommands;
        }
    }

    /// <summary>
    /// Presence markers of the optional mailbox protocols (null: not supported).
    /// </summary>
    internal class MailboxProtocolSet
    {
        public object Voe { get; set; }

        public object Foe { get; set; }
    }

    /// <summary>
    /// Further mailbox features of a device (null: not supported).
    /// </summary>
    internal class MailboxFeatures
    {
        public object Bootstrap { get; set; }
    }

    /// <summary>
    /// Further device data kept as the XML it was read from and written back unchanged.
    /// </summary>
    internal class DeviceMetadata
    {
        public EsiSlaveInfo Owner { get; private set; }

        public XmlDocument Document { get; private set; }

        internal static DeviceMetadata Read(EsiContext context, XPathNavigator nav, EsiSlaveInfo owner)
        {
            if (nav == null)
            {
                return null;
            }

            DeviceMetadata metadata = new DeviceMetadata();
            metadata.Owner = owner;
            metadata.Document = new XmlDocument();
            using (XmlWriter writer = metadata.Document.CreateNavigator().AppendChild())
            {
                nav.WriteSubtree(writer);
            }

            return metadata;
        }

        internal void WriteXml(XmlWriter writer)
        {
            this.Document.CreateNavigator().WriteSubtree(writer);
        }
    }

    /// <summary>
    /// A limit that applies to one target id (for example the sync unit of a sync manager).
    /// </summary>
    /// <summary>
    /// The sync unit (Index) a sync manager direction (Kind: Kind1 outputs, Kind2 inputs) is bound
    /// to; see EsiSlaveInfo.Bindings.
    /// </summary>
    internal class Binding
    {
        public uint? Index { get; set; }

        public App.Engine.TypeKind Kind { get; set; }
    }

    internal class SectionRule
    {
        public uint? TargetId { get; set; }

        public uint? Limit { get; set; }

        internal static List<SectionRule> ReadAll(EsiContext context, XPathNodeIterator itr, EsiSlaveInfo owner)
        {
            List<SectionRule> rules = new List<SectionRule>();
            while (itr.MoveNext())
            {
                SectionRule rule = new SectionRule();
                string text = itr.Current.GetAttribute(Messages.RuleTargetAttribute(), string.Empty);
                if (text != string.Empty)
                {
                    rule.TargetId = EniFileWriter.ParseUInt32(text, context, itr.Current);
                }

                if (itr.Current.Value != string.Empty)
                {
                    rule.Limit = EniFileWriter.ReadUInt32(context, itr.Current);
                }

                rules.Add(rule);
            }

            return rules;
        }

        internal static void WriteAll(XmlWriter writer, List<SectionRule> rules)
        {
            foreach (SectionRule rule in rules)
            {
                writer.WriteStartElement(Messages.RuleElement());
                EniFileWriter.WriteAttribute(writer, Messages.RuleTargetAttribute(), rule.TargetId);
                if (rule.Limit.HasValue)
                {
                    writer.WriteString(rule.Limit.Value.ToString());
                }

                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// Text form of a StepKind: its number.
    /// </summary>
    internal static class StepKindConverter
    {
        public static string ToText(StepKind kind)
        {
            return ((int)kind).ToString();
        }

        /// <summary>
        /// Text that is no StepKind number leaves the given kind unchanged.
        /// </summary>
        public static StepKind Parse(StepKind kind, string text)
        {
            int value;
            if (int.TryParse(text, out value) && Enum.IsDefined(typeof(StepKind), value))
            {
                return (StepKind)value;
            }

            return kind;
        }
    }

    /// <summary>
    /// A file that belongs to a device description: its name (symbol), its parsed document and,
    /// for dictionary files, the dictionary read from it.
    /// </summary>
    internal class EsiEntry
    {
        public string Symbol { get; set; }

        public XPathNavigator Navigator { get; set; }

        public DictionaryDefinition Definition { get; set; }
    }

    internal class EsiEntryList : List<EsiEntry>
    {
        /// <summary>
        /// The first entry with this symbol, or null.
        /// </summary>
        public EsiEntry Find(string symbol)
        {
            return this.Find(entry => entry.Symbol == symbol);
        }
    }

    /// <summary>
    /// One device read from a description file, with the files linked to it.
    /// </summary>
    internal class Category2
    {
        public Category2()
        {
            this.Files = new EsiEntryList();
            this.ModuleFiles = new EsiEntryList();
            this.ExtensionFiles = new EsiEntryList();
            this.ValueItems = new List<App.Outline.Label>();
            this.NameItems = new List<App.Outline.Label>();
            this.LabelItems = new List<App.Outline.Label>();
        }

        public XPathNavigator Navigator { get; set; }

        public EsiEntryList Files { get; private set; }

        public EsiEntryList ModuleFiles { get; private set; }

        public EsiEntryList ExtensionFiles { get; private set; }

        public List<App.Outline.Label> ValueItems { get; private set; }

        public List<App.Outline.Label> NameItems { get; private set; }

        public List<App.Outline.Label> LabelItems { get; private set; }

        public EsiEntryList GetFiles()
        {
            return this.Files;
        }

        public EsiEntryList GetModuleFiles()
        {
            return this.ModuleFiles;
        }

        public EsiEntryList GetExtensionFiles()
        {
            return this.ExtensionFiles;
        }

        /// <summary>
        /// The module and dictionary files of the device.
        /// </summary>
        public EsiEntryList GetEntries()
        {
            return this.ModuleFiles;
        }

        public List<App.Outline.Label> Values()
        {
            return this.ValueItems;
        }

        public List<App.Outline.Label> Names()
        {
            return this.NameItems;
        }

        public List<App.Outline.Label> Labels()
        {
            return this.LabelItems;
        }
    }
}
