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

        public EoeMailbox GetEoe()
        {
            return this.Eoe;
        }

        public SoeMailbox GetSoe()
        {
            return this.Soe;
        }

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

            XPathNavigator coe = nav.SelectSingleNode(Messages.HeaderCoeElement());
            if (coe != null)
            {
                CoeCommand.LoadAll(context, header.Coe.InitCommands, coe.Select(Messages.ElemCommand()));
            }

            return header;
        }

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.HeaderElement());
            EniFileWriter.WriteBool(writer, Messages.HeaderActiveAttribute(), this.IsActive);
            writer.WriteStartElement(Messages.HeaderCoeElement());
            foreach (CoeCommand command in this.Coe.InitCommands)
            {
                command.Save(writer);
            }

            writer.WriteEndElement();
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

        public List<InitCmdRecord> GetInitCmds()
        {
            return this.InitCommands;
        }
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
