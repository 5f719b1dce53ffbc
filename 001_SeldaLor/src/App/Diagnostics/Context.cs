namespace App.Diagnostics
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.XPath;
    using App.Engine;
    using App.Engine.Codec;
    using App.Engine.Models;
    using App.Outline;
    using Topology;
    using Messages = global::Localization.Messages;

    /// <summary>
    /// Everything the engine keeps for one slave: its device description (EsiInfo), its
    /// configuration, the vendor file it came from, its module placements and its options.
    /// </summary>
    internal class Context
    {
        public Context(Project project)
        {
            this.Project = project;
            this.Config = new SlaveConfig();
            this.File = new FileEntry();
            this.Options = new ContextOptions();
            this.EsiInfo = new EsiSlaveInfo(this);
            this.Configuration = new CommandQueue(this);
            this.Config.Profile = this.Configuration.Profile;
            this.Placements = new PlacementList(this);
            this.Ranges = new List<RangeSpec>();
            this.Device = new DeviceState(this);
            this.Eni = new EniPart();
        }

        /// <summary>
        /// What the process image layout keeps for the slave: its group, the schedule graph it is
        /// placed in, its priority and the sections its process variables are exported in.
        /// </summary>
        public DeviceState Device { get; private set; }

        public Project Project { get; set; }

        public SlaveConfig Config { get; private set; }

        public EsiSlaveInfo EsiInfo { get; set; }

        public CommandQueue Configuration { get; private set; }

        public FileEntry File { get; set; }

        /// <summary>
        /// The ENI part of the slave (its auto-increment address, the ENI data it was read from and
        /// the sync manager init commands of it); empty for a slave not read from an ENI.
        /// </summary>
        public EniPart Eni { get; set; }

        public ContextOptions Options { get; private set; }

        public PlacementList Placements { get; private set; }

        /// <summary>
        /// The bit ranges of the slave's process data that are copied into the process image.
        /// </summary>
        public List<RangeSpec> Ranges { get; private set; }

        /// <summary>
        /// The ENI builder of this slave, set while an ENI is built; made again once the description's
        /// DC modes are read (a builder asked for while they are read stands over an empty group).
        /// </summary>
        public SlaveEniBuilder Builder
        {
            get
            {
                if (this.builder == null || (this.EsiInfo.Script != null && this.builder.Slave != this.EsiInfo.Script))
                {
                    this.builder = new SlaveEniBuilder(this.EsiInfo.Script ?? new ChannelGroup(this.EsiInfo));
                }

                return this.builder;
            }

            set
            {
                this.builder = value;
            }
        }

        private SlaveEniBuilder builder;

        /// <summary>
        /// The icon of the slave, written with the description when a signature is requested.
        /// </summary>
        public byte[] Signature { get; set; }

        /// <summary>
        /// Refreshes what is derived from the configured process variables: their bit lengths.
        /// </summary>
        public void Update()
        {
            foreach (ProcessVariable variable in this.Configuration.RxPdos)
            {
                variable.RecomputeWeight();
            }

            foreach (ProcessVariable variable in this.Configuration.TxPdos)
            {
                variable.RecomputeWeight();
            }
        }

        public void UpdateInitCmds()
        {
            this.Update();
        }

        /// <summary>
        /// Fills the configured process variables from the description: with Mandatory the
        /// mandatory ones, otherwise every one (Default keeps the description's sync manager
        /// assignment, so an optional one comes unassigned). With keepExisting a direction that is
        /// already configured is left as it is.
        /// </summary>
        public void ApplySelection(PdoSelection mode, bool keepExisting)
        {
            SelectInto(this.EsiInfo.Shapes, this.Configuration.RxPdos, mode, keepExisting);
            SelectInto(this.EsiInfo.Markers, this.Configuration.TxPdos, mode, keepExisting);
            this.Update();
        }

        /// <summary>
        /// Copies the description's process variables (with their sync manager assignment) into
        /// the configuration, replacing what it held.
        /// </summary>
        public void CopySmPdoDefs()
        {
            this.ApplySelection(PdoSelection.Default, false);
        }

        private static void SelectInto(List<ProcessVariable> source, List<ProcessVariable> target, PdoSelection mode, bool keepExisting)
        {
            if (source == null || (keepExisting && target.Count > 0))
            {
                return;
            }

            target.Clear();
            foreach (ProcessVariable variable in source)
            {
                if (mode != PdoSelection.Mandatory || variable.RequiredFlag == true)
                {
                    target.Add(variable.DeepCopy());
                }
            }
        }

        public void SetIconAsBytes(byte[] icon)
        {
            this.Signature = icon;
        }

        /// <summary>
        /// The element of the slave's configuration (its module placements and the CoE storage
        /// areas in use) and the element of one storage area in it.
        /// </summary>
        private const string ConfigurationElement = "Configuration";
        private const string StorageAreaElement = "StorageArea";

        /// <summary>
        /// Writes the vendor file entry, the device description and the configuration (with the
        /// configured process variables); with withSignature the icon goes into the description too.
        /// </summary>
        public void Serialize(XmlWriter writer, bool withSignature)
        {
            this.File.WriteXml(writer);
            this.EsiInfo.WriteTo(writer, withSignature);
            writer.WriteStartElement(ConfigurationElement);
            foreach (CommandQueue.CoeStorageArea area in System.Enum.GetValues(typeof(CommandQueue.CoeStorageArea)))
            {
                if (this.Configuration.IsStorageEnabled(area))
                {
                    writer.WriteElementString(StorageAreaElement, area.ToString());
                }
            }

            this.Placements.SavePlacements(writer);
            ProcessVariable.WriteAll(writer, this.Configuration.RxPdos);
            ProcessVariable.WriteAll(writer, this.Configuration.TxPdos);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The inverse of Serialize. Returns null when the node or its vendor file entry or device
        /// description is missing.
        /// </summary>
        internal static Context Parse(EsiContext esiContext, XPathNavigator nav)
        {
            if (nav == null)
            {
                return null;
            }

            XPathNavigator fileNode = nav.SelectSingleNode(Messages.IdTag());
            XPathNavigator slaveNode = nav.SelectSingleNode(Messages.ElemSlave());
            if (fileNode == null || slaveNode == null)
            {
                return null;
            }

            Context context = new Context(esiContext.Master);
            context.File.ReadXml(esiContext, fileNode);
            context.File.Kind = new Category2();
            context.File.Kind.Navigator = slaveNode;
            Context previous = esiContext.Context;
            esiContext.Context = context;
            context.EsiInfo.LoadFromDocument(esiContext, context.File);
            // The placements refer to the slots and modules of the description read above.
            XPathNavigator configurationNode = nav.SelectSingleNode(ConfigurationElement);
            if (configurationNode != null)
            {
                XPathNodeIterator areas = configurationNode.Select(StorageAreaElement);
                while (areas.MoveNext())
                {
                    CommandQueue.CoeStorageArea area;
                    if (System.Enum.TryParse(areas.Current.Value, out area))
                    {
                        context.Configuration.EnableStorage(area, true);
                    }
                }

                context.Configuration.RxPdos.AddRange(ProcessVariable.ReadAll(esiContext, Region.Second, configurationNode.Select(Messages.LI())));
                context.Configuration.TxPdos.AddRange(ProcessVariable.ReadAll(esiContext, Region.First, configurationNode.Select(Messages.Li())));
                XPathNavigator placementsNode = configurationNode.SelectSingleNode(Messages.PlacementsElement());
                if (placementsNode != null)
                {
                    context.Placements.LoadPlacements(esiContext, placementsNode.Select(Messages.PlacementElement()));
                }
            }

            esiContext.Context = previous;
            return context;
        }
    }

    /// <summary>
    /// The layout state of one slave while the process image is laid out.
    /// </summary>
    internal class DeviceState
    {
        private uint? groupId;

        public DeviceState(Context owner)
        {
            this.Owner = owner;
            this.Layout = new DeviceLayout(owner);
        }

        public Context Owner { get; private set; }

        /// <summary>
        /// The group the slave belongs to; unless set, the sequence of the slave's group profile
        /// (0 when it has none).
        /// </summary>
        public uint GroupId
        {
            get
            {
                if (this.groupId.HasValue)
                {
                    return this.groupId.Value;
                }

                return this.Owner.Config.Profile != null ? this.Owner.Config.Profile.Sequence : 0u;
            }

            set
            {
                this.groupId = value;
            }
        }

        public DeviceLayout Layout { get; private set; }

        /// <summary>
        /// The schedule graph the slave's slots were collected in.
        /// </summary>
        public ScheduleGraph Group { get; set; }

        /// <summary>
        /// Slots of slaves with a higher priority come first within a kind.
        /// </summary>
        public uint Priority { get; set; }
    }

    /// <summary>
    /// The sections the slave's process variables (configured and described) are exported in.
    /// </summary>
    internal class DeviceLayout
    {
        public DeviceLayout(Context owner)
        {
            this.Owner = owner;
        }

        public Context Owner { get; private set; }

        public List<App.Outline.Section> Sections
        {
            get
            {
                IEnumerable<ProcessVariable> variables = this.Owner.Configuration.TxPdos
                    .Concat(this.Owner.Configuration.RxPdos)
                    .Concat(this.Owner.EsiInfo.Markers ?? new List<ProcessVariable>())
                    .Concat(this.Owner.EsiInfo.Shapes ?? new List<ProcessVariable>());
                return variables.Where(v => v != null && v.Owner != null && ReferenceEquals(v.Owner.Owner, this.Owner)).Select(v => v.Owner).Distinct().ToList();
            }
        }
    }

    /// <summary>
    /// Which of the description's process variables a new slave is configured with.
    /// </summary>
    internal enum PdoSelection
    {
        Default,
        Mandatory,
        All
    }

    /// <summary>
    /// The configured identity of a slave: name, addresses, the port it hangs on and its links.
    /// </summary>
    internal class SlaveConfig
    {
        public SlaveConfig()
        {
            this.PreviousPort = new PortLink();
            this.Kinds = new List<TypeKind>();
            this.CopyLinks = new List<ProcessImageMapper.LinkRecord>();
            this.MdpLinks = new List<ProcessImageMapper.LinkRecord>();
        }

        public string Name { get; set; }

        public uint PhysAddress { get; set; }

        public uint UniqueId { get; set; }

        public bool IsImportedSafetySlave { get; set; }

        /// <summary>
        /// Whether the slave's inputs and outputs may share one combined (LRW) command slot.
        /// </summary>
        public bool UsesLrw { get; set; }

        public PortLink PreviousPort { get; set; }

        /// <summary>
        /// The number of slaves of the group this slave heads; 0 when it heads none.
        /// </summary>
        public uint GroupSize { get; set; }

        public uint SyncMode { get; set; }

        public bool IsOptional { get; set; }

        public bool SupportsOversampling { get; set; }

        public bool UsesOversampling { get; set; }

        public List<TypeKind> Kinds { get; private set; }

        /// <summary>
        /// The mailbox profile of the slave (the same object as its configuration's Profile).
        /// </summary>
        public Profile Profile { get; set; }

        public List<ProcessImageMapper.LinkRecord> CopyLinks { get; private set; }

        public List<ProcessImageMapper.LinkRecord> MdpLinks { get; private set; }
    }

    /// <summary>
    /// The port of the previous slave a slave is plugged into.
    /// </summary>
    internal class PortLink
    {
        public uint Address { get; set; }

        public ModeCode Port { get; set; }
    }

    /// <summary>
    /// The ENI part of a slave.
    /// </summary>
    internal class EniPart
    {
        public EniPart()
        {
            this.InitCommands = new List<SyncMgrConfig>();
            this.Data = new byte[0];
        }

        public int AutoIncAddress { get; set; }

        public byte[] Data { get; set; }

        public List<SyncMgrConfig> InitCommands { get; private set; }
    }

    internal class ContextOptions
    {
        public bool IsSuppressed { get; set; }

        public FlagKind Flag { get; set; }

        public bool IsFlagged { get; set; }
    }

    /// <summary>
    /// The configuration of one slave: its address, its process variables, the headers (aliases)
    /// of its variables, its mailbox profile and which CoE storage areas are in use.
    /// </summary>
    internal class CommandQueue
    {
        public enum CoeStorageArea
        {
            ApplyEntries,
            AssignOffsets,
            ClearDictionary,
            Commands,
            Objects,
            SdoCfgMap,
            Variables
        }

        private readonly HashSet<CoeStorageArea> enabledAreas = new HashSet<CoeStorageArea>();

        public CommandQueue(Context owner)
        {
            this.Owner = owner;
            this.RxPdos = new List<ProcessVariable>();
            this.TxPdos = new List<ProcessVariable>();
            this.Headers = new List<FileHeader>();
            this.InitCommands = new List<InitCmdRecord>();
            this.SdoCfgMapCommands = new List<CoeCommand>();
            this.Profile = new Profile(this);
            this.Version = new VersionedEntry();
        }

        public Context Owner { get; private set; }

        public uint Address { get; set; }

        public uint? MailboxChannelIndex { get; set; }

        /// <summary>
        /// Whether the mailbox is polled; null when polling is not configured.
        /// </summary>
        public bool? MailboxPolling { get; set; }

        public List<ProcessVariable> RxPdos { get; private set; }

        public List<ProcessVariable> TxPdos { get; private set; }

        public List<FileHeader> Headers { get; private set; }

        /// <summary>
        /// The SoE init commands of the slave.
        /// </summary>
        public List<InitCmdRecord> InitCommands { get; private set; }

        /// <summary>
        /// The CoE init commands generated once for the slot configuration map.
        /// </summary>
        public List<CoeCommand> SdoCfgMapCommands { get; private set; }

        public Profile Profile { get; set; }

        public VersionedEntry Version { get; set; }

        public CoeDeviceInfo CoeProfile { get; set; }

        /// <summary>
        /// True when the slave is linked to a port of a previous slave (Version holds that slave's
        /// address, Version.Key the port); false for a slave that starts a new line.
        /// </summary>
        public bool HasPreviousPort { get; set; }

        /// <summary>
        /// How the mailbox sync managers of the slave are run (as described, buffered or mailbox).
        /// </summary>
        public EcEniEngine.EcEniSlaveSettings.SyncManagerModes SyncManagerMode { get; set; }

        /// <summary>
        /// The index a record created now for the slave gets: the number of init commands queued.
        /// </summary>
        public uint CurrentIndex()
        {
            return (uint)this.InitCommands.Count;
        }

        /// <summary>
        /// Set when the slave's process variables are edited in the description lists
        /// (EsiInfo.Shapes/Markers) instead of the configured ones (RxPdos/TxPdos).
        /// </summary>
        public bool UsesDescriptionPdos { get; set; }

        public bool IsUsed()
        {
            return this.UsesDescriptionPdos;
        }

        /// <summary>
        /// The patches queued for the slave's configuration.
        /// </summary>
        public List<EcEniEngine.EcEniSlavePatch.Entry> Patches { get; } = new List<EcEniEngine.EcEniSlavePatch.Entry>();

        private ConfiguredMailbox mailbox;

        /// <summary>
        /// The configured mailbox of the slave: the init commands of each protocol and the AoE
        /// net id.
        /// </summary>
        public ConfiguredMailbox GetMailbox()
        {
            if (this.mailbox == null)
            {
                this.mailbox = new ConfiguredMailbox(this.Owner);
            }

            return this.mailbox;
        }

        public CoeDeviceInfo GetCoeDeviceInfo()
        {
            return this.CoeProfile;
        }

        public List<CoeCommand> GetGeneratedOnlyOnceInitSdoCfgMapCmds()
        {
            return this.SdoCfgMapCommands;
        }

        /// <summary>
        /// Removes the CoE init commands of the slave's mailbox that are not fixed and returns how
        /// many were removed.
        /// </summary>
        public uint RemoveNonFixedInitSdoInitCmds()
        {
            List<CoeCommand> commands = this.CoeInitCommands();
            if (commands == null)
            {
                return 0u;
            }

            return (uint)commands.RemoveAll(command => !command.GetIsLocked());
        }

        public bool RemoveSdoInitCmd(CoeCommand command)
        {
            List<CoeCommand> commands = this.CoeInitCommands();
            return commands != null && commands.Remove(command);
        }

        private List<CoeCommand> CoeInitCommands()
        {
            if (this.Owner.EsiInfo.Header == null)
            {
                return null;
            }

            return this.Owner.EsiInfo.Header.Coe.InitCommands;
        }

        /// <summary>
        /// Rebuilds the CoE init commands generated once for the slot configuration. With the
        /// slot configuration download (SdoCfgMap) enabled, the configured module ident list
        /// (object 0xF030) is written in the PreOp to SafeOp transition: sub-index 0 cleared, one
        /// sub-index per slot up to the last assigned one with the ident of its module (0 for an
        /// empty slot), then sub-index 0 set to the number of slots.
        /// </summary>
        public void UpdateSdoCfgMapCmds()
        {
            this.SdoCfgMapCommands.Clear();
            if (!this.IsStorageEnabled(CoeStorageArea.SdoCfgMap) || this.Owner.Placements.Count == 0)
            {
                return;
            }

            uint count = this.Owner.Placements.Max(placement => placement.Id);
            this.SdoCfgMapCommands.Add(CreateSdoCfgMapCmd(0u, new byte[] { 0 }));
            for (uint slot = 1u; slot <= count; slot++)
            {
                Placement placement = this.Owner.Placements.FirstOrDefault(candidate => candidate.Id == slot);
                uint ident = placement != null && placement.Slot != null ? placement.Slot.Id : 0u;
                this.SdoCfgMapCommands.Add(CreateSdoCfgMapCmd(slot, System.BitConverter.GetBytes(ident)));
            }

            this.SdoCfgMapCommands.Add(CreateSdoCfgMapCmd(0u, new byte[] { (byte)count }));
        }

        private static CoeCommand CreateSdoCfgMapCmd(uint subIndex, byte[] data)
        {
            CoeCommand command = new CoeCommand();
            command.SetIsLocked(true);
            command.SetLengthLimit(0xF030u);
            command.SetOffset(subIndex);
            command.SetPayload(data);
            command.GetPages().Add(BlockKind.Block2);
            return command;
        }

        public bool IsStorageEnabled(CoeStorageArea area)
        {
            return this.enabledAreas.Contains(area);
        }

        public void EnableStorage(CoeStorageArea area, bool enable)
        {
            if (enable)
            {
                this.enabledAreas.Add(area);
            }
            else
            {
                this.enabledAreas.Remove(area);
            }
        }
    }

    /// <summary>
    /// The configured mailbox of a slave. The init command lists are views over the mailbox
    /// parts of the slave's description (EsiInfo.Header): each call wraps the commands held there,
    /// so commands are added or removed through the description's lists; a list is null when the
    /// description has no such part.
    /// </summary>
    internal class ConfiguredMailbox
    {
        private readonly Context owner;
        private readonly ConfiguredAoe aoe;

        public ConfiguredMailbox(Context owner)
        {
            this.owner = owner;
            this.aoe = new ConfiguredAoe(owner);
        }

        public ConfiguredAoe GetAoe()
        {
            return this.aoe;
        }

        public ConfiguredCoe GetCoe()
        {
            return new ConfiguredCoe(this.owner);
        }

        public ConfiguredEoe GetEoe()
        {
            return new ConfiguredEoe(this.owner);
        }

        public ConfiguredSoe GetSoe()
        {
            return new ConfiguredSoe(this.owner);
        }
    }

    internal class ConfiguredCoe
    {
        private readonly Context owner;

        public ConfiguredCoe(Context owner)
        {
            this.owner = owner;
        }

        public List<Slaves.Core.CoeCommandWrapper> GetInitCmds()
        {
            HeaderInfo header = this.owner == null ? null : this.owner.EsiInfo.Header;
            if (header == null || header.Coe == null)
            {
                return null;
            }

            // The commands generated once for the slot configuration follow the mailbox's own.
            return header.Coe.InitCommands.Concat(this.owner.Configuration.SdoCfgMapCommands).Select(command => new Slaves.Core.CoeCommandWrapper(command)).ToList();
        }
    }

    internal class ConfiguredEoe
    {
        private readonly Context owner;

        public ConfiguredEoe(Context owner)
        {
            this.owner = owner;
        }

        public List<Slaves.Core.EoeCommandWrapper> GetInitCmds()
        {
            HeaderInfo header = this.owner == null ? null : this.owner.EsiInfo.Header;
            if (header == null || header.Eoe == null)
            {
                return null;
            }

            return header.Eoe.InitCommands.Select(command => new Slaves.Core.EoeCommandWrapper(command)).ToList();
        }
    }

    internal class ConfiguredSoe
    {
        private readonly Context owner;

        public ConfiguredSoe(Context owner)
        {
            this.owner = owner;
        }

        public List<Slaves.Core.Record> GetInitCmds()
        {
            HeaderInfo header = this.owner == null ? null : this.owner.EsiInfo.Header;
            if (header == null || header.Soe == null)
            {
                return null;
            }

            return header.Soe.InitCommands.Select(command => new Slaves.Core.Record(command)).ToList();
        }
    }

    /// <summary>
    /// The configured AoE part: the init commands and the net id (used only when user defined;
    /// otherwise the description's device id applies), both kept in the description's AoE part.
    /// </summary>
    internal class ConfiguredAoe
    {
        private readonly Context owner;

        public ConfiguredAoe(Context owner)
        {
            this.owner = owner;
        }

        public List<Slaves.Core.AoeCommandWrapper> GetInitCmds()
        {
            HeaderInfo header = this.owner == null ? null : this.owner.EsiInfo.Header;
            if (header == null || header.Aoe == null)
            {
                return null;
            }

            return header.Aoe.InitCommands.Select(command => new Slaves.Core.AoeCommandWrapper(command)).ToList();
        }

        /// <summary>
        /// The AoE part of the description; null when the device has none.
        /// </summary>
        private AoeMailbox Part()
        {
            HeaderInfo header = this.owner == null ? null : this.owner.EsiInfo.Header;
            return header == null ? null : header.Aoe;
        }

        public byte[] GetNetId()
        {
            return this.Part() != null ? this.Part().NetId : null;
        }

        public void SetNetId(byte[] value)
        {
            if (this.Part() != null)
            {
                this.Part().NetId = value;
            }
        }

        public bool IsUserDefinedNetId()
        {
            return this.Part() != null && this.Part().UserDefinedNetId;
        }

        public void SetUserDefinedNetId(bool value)
        {
            if (this.Part() != null)
            {
                this.Part().UserDefinedNetId = value;
            }
        }
    }

    /// <summary>
    /// The network the slaves belong to: their contexts and the master settings.
    /// </summary>
    internal class Project
    {
        public Project()
        {
            this.Contexts = new List<Context>();
            this.Master = new ProjectMaster();
            this.Services = new ProjectServices();
            this.SlotCache = new SlotListCache();
            this.Setup = new ProjectSetup();
            this.Platform = new ProjectPlatform();
            this.Challenge = string.Empty;
        }

        /// <summary>
        /// What the user set up for the process image: the scheduled sync units (extra process
        /// entries) and which slave sync unit goes to which of them.
        /// </summary>
        public ProjectSetup Setup { get; private set; }

        /// <summary>
        /// The target platform the configuration is built for (id 3 unless set).
        /// </summary>
        public ProjectPlatform Platform { get; set; }

        /// <summary>
        /// The challenge text written into the private data of the configuration.
        /// </summary>
        public string Challenge { get; set; }

        /// <summary>
        /// The reference bytes written into the private data; null writes the default reference.
        /// </summary>
        public byte[] Address { get; set; }

        public List<Context> Contexts { get; private set; }

        public ProjectMaster Master { get; private set; }

        public ProjectServices Services { get; private set; }

        public SlotListCache SlotCache { get; private set; }

        /// <summary>
        /// The ENI builder working on the project, set while an ENI is built.
        /// </summary>
        public EniFileBuilder Builder { get; set; }

        /// <summary>
        /// The station address of the slave with this context, or 0 when the context is not part
        /// of the project.
        /// </summary>
        public uint GetAddress(Context context)
        {
            if (context == null || !this.Contexts.Contains(context))
            {
                return 0u;
            }

            return context.Configuration.Address;
        }
    }

    /// <summary>
    /// The platform a configuration is built for: its id, whether it compares extended, and the
    /// key/value variables written with the configuration.
    /// </summary>
    internal class ProjectPlatform
    {
        public ProjectPlatform()
        {
            this.Id = 3;
            this.Variables = new PlatformVariables();
        }

        public uint Id { get; set; }

        public bool IsExtended { get; set; }

        public PlatformVariables Variables { get; set; }
    }

    internal class PlatformVariables
    {
        public PlatformVariables()
        {
            this.Items = new List<KeyValuePair<string, string>>();
        }

        public List<KeyValuePair<string, string>> Items { get; private set; }
    }

    /// <summary>
    /// The user's process image setup of a project.
    /// </summary>
    internal class ProjectSetup
    {
        public ProjectSetup()
        {
            this.ExtraEntries = new List<ProcessEntry>();
            this.Mappings = new List<MappingDto>();
        }

        /// <summary>
        /// The scheduled (master) sync units the user added; they use Index 1000 or above.
        /// </summary>
        public List<ProcessEntry> ExtraEntries { get; private set; }

        public List<MappingDto> Mappings { get; private set; }
    }

    /// <summary>
    /// Assigns the sync unit at PdoIndex of the slave SlaveId to the process entry EntryIndex.
    /// </summary>
    internal class MappingDto
    {
        public uint SlaveId { get; set; }

        public int PdoIndex { get; set; }

        public uint EntryIndex { get; set; }
    }

    /// <summary>
    /// Collects the engine errors found while a project is built, and passes each on to whoever
    /// listens.
    /// </summary>
    internal class ProjectServices
    {
        public ProjectServices()
        {
            this.Errors = new List<KeyValuePair<EcEniEngine.EcEniEngineCode, object[]>>();
        }

        public event System.Action<EcEniEngine.EcEniEngineCode, object[]> ErrorAdded;

        public List<KeyValuePair<EcEniEngine.EcEniEngineCode, object[]>> Errors { get; private set; }

        public void AddError(EcEniEngine.EcEniEngineCode code, params object[] args)
        {
            this.Errors.Add(new KeyValuePair<EcEniEngine.EcEniEngineCode, object[]>(code, args));
            if (this.ErrorAdded != null)
            {
                this.ErrorAdded(code, args);
            }
        }
    }

    /// <summary>
    /// The master settings of a project: cycle time, its time base, the per-slave records and the
    /// capabilities the master supports.
    /// </summary>
    internal class ProjectMaster
    {
        public ProjectMaster()
        {
            this.SlaveRecords = new List<SlaveRecord>();
            this.Device = new MasterDevice();
            this.Encoding = new FrameEncoding();
            this.Extents = new List<Extent>();
        }

        public uint BaseCycleTime { get; set; }

        public uint? TimeBase { get; set; }

        public SoeElements.Capability Capabilities { get; set; }

        public List<SlaveRecord> SlaveRecords { get; private set; }

        public MasterDevice Device { get; private set; }

        public FrameEncoding Encoding { get; private set; }

        public List<Extent> Extents { get; private set; }

        public Feature.FeatureFlags Features { get; set; }

        public Feature.LayoutMode LayoutMode { get; set; }

        public bool WordAligned { get; set; }

        public bool SkipPrimaryCommand { get; set; }

        public bool ForceAlignment { get; set; }

        public bool AlignFooter { get; set; }

        public bool HasTrailer { get; set; }

        /// <summary>
        /// Set while the project is built for an offline configuration: sections that only make
        /// sense on a running master are left out.
        /// </summary>
        public bool IsOffline { get; set; }

        /// <summary>
        /// True when any of the given features is set.
        /// </summary>
        public bool HasFeature(Feature.FeatureFlags features)
        {
            return (this.Features & features) != 0;
        }

        public bool Supports(SoeElements.Capability capability)
        {
            return (this.Capabilities & capability) != 0;
        }
    }

    /// <summary>
    /// How the master's frames carry the distributed clock data.
    /// </summary>
    internal class FrameEncoding
    {
        public enum EncodingKind
        {
            Single,
            Dual,
            Quad
        }

        public EncodingKind Kind { get; set; }

        public bool HasStatus { get; set; }

        public bool IsWide { get; set; }
    }

    internal static class Feature
    {
        [System.Flags]
        public enum FeatureFlags
        {
            None = 0,
            ExtendedFrames = 1,
            ExtendedHeader = 2,
            LateCountCommands = 4,
            NoBankAlignment = 8,
            NoFrameBalancing = 16
        }

        public enum LayoutMode
        {
            Default,
            Grouped
        }
    }

    /// <summary>
    /// A reserved extent of the process image.
    /// </summary>
    internal class Extent
    {
        public uint BitLength { get; set; }
    }

    internal class MasterDevice
    {
        public uint Address { get; set; }

        public bool HasOptionalCommands { get; set; }

        public bool SupportsDc { get; set; }
    }

    /// <summary>
    /// Per-slave timing values, keyed by the decimal text of the slave address.
    /// </summary>
    internal class SlaveRecord
    {
        public string Key { get; set; }

        /// <summary>
        /// The display name of the record.
        /// </summary>
        public string Name { get; set; }

        public uint? CycleTime { get; set; }

        public uint? Scale { get; set; }
    }

    internal static class SoeElements
    {
        [System.Flags]
        public enum Capability
        {
            None = 0,
            First = 1,
            Second = 2,
            Third = 4
        }

        [System.Flags]
        public enum Element
        {
            None = 0,
            DeviceLayout = 1
        }
    }
}
