/*
 * Builds the XML configuration document for a project. Build resets its run state and walks the
 * project's contexts. It gives each slave builder an auto-increment address, a group tag and a
 * mailbox channel index, then picks a reference clock. Next it lays out process data through
 * BitAlignment and has every device rebuild its entries. Copy infos made by AddCopyInfos are held
 * both in command lists and in a per-address map, so ApplyCopyOffsets can shift them once offsets
 * are known and MergeCopyInfos can fuse contiguous ones. The Add*Entry methods each append one
 * command to a given frame; those that read PrimaryPdo or BusDevices see what the last Build left
 * there. WriteDocument serializes the mailbox config, the slaves, the cyclic blocks and the
 * layout, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using App.Engine;
using App.Engine.Codec;
using App.Outline;
using Topology;
using Localization;


namespace App.Diagnostics
{
    class EniFileBuilder
    {

        public const uint Zero = 0;


        /// <summary>
        /// How many more slaves belong to the group opened most recently. AssignGroupTag counts it
        /// down, and Build resets it to 0.
        /// </summary>
        private uint remainingInGroup;

        /// <summary>
        /// Number of the last group opened. It is incremented before use, so the first group is
        /// tagged 1 and 0 stays free to mean ungrouped.
        /// </summary>
        private uint groupCounter;


        public Project SlaveContext { get; set; }

        public ConfigDocument MailboxConfig { get; set; }

        public List<App.Diagnostics.SlaveEniBuilder> BusDevices { get; set; }

        /// <summary>
        /// The layout made by Build through BitAlignment.Create. It is null until Build runs, and
        /// WriteDocument and the copy-info passes dereference it.
        /// </summary>
        public BitAlignment PdoList { get; set; }

        /// <summary>
        /// The slave SelectReferenceClock chose as reference clock, or null when no device
        /// qualified. AddSecondaryEntry and AddTertiaryEntry read its StationAddress without a null
        /// check.
        /// </summary>
        public App.Diagnostics.SlaveEniBuilder PrimaryPdo { get; set; }

        public List<App.Outline.Report> SyncManagers { get; set; }


        /// <summary>
        /// Keyed by segment owner address. The same CopyInfo objects sit in the command lists, so offsets
        /// applied through this map show up in the commands too.
        /// </summary>
        private readonly Dictionary<uint, List<CopyInfo>> copyInfos =
            new Dictionary<uint, List<CopyInfo>>();


        /// <summary>
        /// Registers this builder as the project's builder and creates a mailbox config for the
        /// same project. The device list starts empty until Build fills it.
        /// </summary>
        public EniFileBuilder(Project project)
        {

            this.SlaveContext = project;
            project.Builder = this;
            this.MailboxConfig = new ConfigDocument(this.SlaveContext);
            this.BusDevices = new List<App.Diagnostics.SlaveEniBuilder>();
            this.SyncManagers = new List<App.Outline.Report>();

        }


        /// <summary>
        /// Converts a bit offset to bytes by passing it through BitAlignment.AlignToByte and
        /// dividing by 8. It then subtracts 10 when the master supports both capabilities. Example:
        /// 96 bits gives 12 bytes, or 2 bytes with both capabilities.
        /// </summary>
        private uint GetFrameOffset(uint bits)
        {

            return BitAlignment.AlignToByte(bits) / 8 - (uint)(this.SlaveContext.Master.Supports(SoeElements.Capability.First | SoeElements.Capability.Second) ? 10 : 0);
        }


        /// <summary>
        /// Appends a fixed command for all three levels, addressed to slave 0 with 4 data bytes. It
        /// reads no builder state, so its result does not depend on Build.
        /// </summary>
        public void AddPrimaryEntry(ReportWriter frame)
        {

            Command command;
            command = new Command();
            command.States = new List<LevelKind>
                               {
                                   LevelKind.Level1,
                                   LevelKind.Level2,
                                   LevelKind.Level3
                               };
            command.Comment = Messages.PrimaryEntryComment();
            command.CommandType = Code.Value0;
            command.SlaveAddress = 0;
            command.Offset = 2304;
            command.DataLength = 4;
            command.Mode = Mode.Value3;

            frame.Rows.Add(command);
        }


        /// <summary>
        /// Targets the reference-clock slave's auto-increment address, so PrimaryPdo must be set by
        /// Build first. Unlike the primary entry, it leaves DataLength unset.
        /// </summary>
        public void AddSecondaryEntry(ReportWriter frame)
        {

            Command command;
            command = new Command();
            command.States = new List<LevelKind>
                               {
                                   LevelKind.Level1,
                                   LevelKind.Level2,
                                   LevelKind.Level3
                               };
            command.Comment = Messages.SecondaryEntryComment();
            command.CommandType = Code.Value13;
            command.SlaveAddress = (ushort)this.PrimaryPdo.StationAddress;
            command.Offset = 2320;
            command.Mode = Mode.Value4;

            frame.Rows.Add(command);
        }


        /// <summary>
        /// Uses the same target and offset as the secondary entry, but with a different command
        /// type and mode.
        /// </summary>
        public void AddTertiaryEntry(ReportWriter frame)
        {

            Command command;
            command = new Command();
            command.States = new List<LevelKind>
                               {
                                   LevelKind.Level1,
                                   LevelKind.Level2,
                                   LevelKind.Level3
                               };
            command.Comment = Messages.TertiaryEntryComment();
            command.CommandType = Code.Value2;
            command.SlaveAddress = (ushort)this.PrimaryPdo.StationAddress;
            command.Offset = 2320;
            command.Mode = Mode.Value5;

            frame.Rows.Add(command);
        }


        /// <summary>
        /// Addresses the command to the bus device whose configured address equals the master
        /// device's address.
        /// </summary>
        public void AddPdoAssignments(ReportWriter frame)
        {

            Command command;
            command = new Command();
            command.States = new List<LevelKind>
                               {
                                   LevelKind.Level1,
                                   LevelKind.Level2,
                                   LevelKind.Level3
                               };
            command.Comment = Messages.PdoAssignmentComment();
            command.CommandType = Code.Value0;
            command.Offset = 2384;
            command.Mode = Mode.Value5;


            // The loop does not stop at a match. With several matches the last one wins; with
            // none, SlaveAddress keeps the Command default.
            foreach (App.Diagnostics.SlaveEniBuilder device in this.BusDevices)
            {
                if (device.Context.Configuration.Address == this.SlaveContext.Master.Device.Address)
                {
                    command.SlaveAddress = (ushort)device.StationAddress;


                }
            }

            frame.Rows.Add(command);
        }


        /// <summary>
        /// Only levels 2 and 3 get this command. It is added only when a reference clock was chosen
        /// and the master device reports optional commands; otherwise the frame is left unchanged.
        /// </summary>
        public void AddOptionalEntry(ReportWriter frame)
        {

            if (this.PrimaryPdo != null)
            {
                if (this.SlaveContext.Master.Device.HasOptionalCommands)
                {

                    Command command;
                    command = new Command();
                    command.States = new List<LevelKind>
                                       {
                                           LevelKind.Level2,
                                           LevelKind.Level3
                                       };
                    command.Comment = Messages.OptionalEntryComment();
                    command.CommandType = Code.Value7;
                    command.SlaveAddress = 0;
                    command.Offset = 2348;
                    command.DataLength = 4;
                    command.Mode = Mode.Value6;


                    frame.Rows.Add(command);
                }
            }
        }


        /// <summary>
        /// This command is addressed by a logical address rather than by a slave address and
        /// offset.
        /// </summary>
        public void AddCycleEntry(ReportWriter frame)
        {

            Command command;
            command = new Command();
            command.States = new List<LevelKind>
                               {
                                   LevelKind.Level1,
                                   LevelKind.Level2,
                                   LevelKind.Level3
                               };
            command.Comment = Messages.CycleEntryComment();
            command.CommandType = Code.Value10;
            command.LogicalAddress = 150994944;
            command.Mode = Mode.Value8;

            frame.Rows.Add(command);
        }


        public void AddCountEntry(ReportWriter frame)
        {

            Command command;
            command = new Command();
            command.States = new List<LevelKind>
                               {
                                   LevelKind.Level1,
                                   LevelKind.Level2,
                                   LevelKind.Level3
                               };
            command.Comment = Messages.CountEntryComment();
            command.CommandType = Code.Value7;
            command.SlaveAddress = 0;
            command.Offset = 304;
            command.DataLength = 2;
            command.Mode = Mode.Value7;

            int count;
            // Counts only non-optional devices, the same ones Build gave an auto-increment
            // address. Example: five devices with one optional gives 4.
            count = this.BusDevices.Count(device => !device.Context.Config.IsOptional);

            command.Count = count;

            frame.Rows.Add(command);
        }


        /// <summary>
        /// The data length comes from the caller, and Count is set to 0 explicitly.
        /// </summary>
        public void AddOffsetEntry(ReportWriter frame, uint length)
        {

            Command command;
            command = new Command();
            command.States = new List<LevelKind>
                               {
                                   LevelKind.Level1,
                                   LevelKind.Level2,
                                   LevelKind.Level3
                               };
            command.Comment = Messages.OffsetEntryComment();
            command.CommandType = Code.Value0;
            command.SlaveAddress = 0;
            command.Offset = 16724;
            command.DataLength = length;
            command.Count = 0;
            command.Mode = Mode.Value9;

            frame.Rows.Add(command);
        }


        /// <summary>
        /// For each layout candidate of kind Group1 or Group2, adds the segment's offset to the
        /// destination bit of every copy info registered under the owner's address. IsApplied makes
        /// the shift happen once per copy info even when several segments share an owner. Example:
        /// segments at offsets 32 and 64 for the same owner move a destination of 8 to 40, not 104.
        /// </summary>
        private void ApplyCopyOffsets()
        {

            foreach (MappingSlot segment in this.PdoList.Candidates().Where(candidate => candidate.Kind == GroupKind.Group2 || candidate.Kind == GroupKind.Group1))
            {

                uint address;
                address = segment.Owner.Configuration.Address;
                List<CopyInfo> infos;
                if (this.copyInfos.TryGetValue(address, out infos))
                {

                    foreach (CopyInfo info in infos)
                    {

                        // Because the map shares objects with the commands, this shift also shows
                        // up in each command's CopyInfos.
                        if (!info.IsApplied)
                        {
                            info.DestinationBit = info.DestinationBit + segment.Offset;
                            info.IsApplied = true;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Sorts each command's copy infos by source bit, then fuses neighbours that are contiguous
        /// in both source and destination. Example: (src 0, dst 16, size 8) and (src 8, dst 24,
        /// size 4) become (src 0, dst 16, size 12). Build runs this after ApplyCopyOffsets because
        /// the destination bits compared here must already be shifted.
        /// </summary>
        private void MergeCopyInfos()
        {

            foreach (CyclicBlock block in this.PdoList.Segments())
            {

                foreach (ReportWriter frame in block.Frames)
                {

                    foreach (Command command in frame.Rows)
                    {

                        // The sort yields a new list, but its CopyInfo objects are the same ones
                        // held in the copyInfos map.
                        command.CopyInfos = command.CopyInfos.OrderBy(info => (int)info.SourceBit).ToList();

                        for (int position = 0; (position < command.CopyInfos.Count); position++)
                        {

                            // The last entry has no neighbour, so it is never compared.
                            if ((position + 1) < command.CopyInfos.Count)
                            {

                                CopyInfo current;
                                current = command.CopyInfos[position];

                                CopyInfo next;
                                next = command.CopyInfos[position + 1];

                                if ((current.SourceBit + current.BitSize == next.SourceBit) &&
                                    (current.DestinationBit + current.BitSize == next.DestinationBit))
                                {

                                    // The grown entry is the shared object, so its new size is
                                    // also visible through the map. The removed neighbour is
                                    // dropped only from this command's list.
                                    current.BitSize = current.BitSize + next.BitSize;
                                    command.CopyInfos.RemoveAt(position + 1);
                                    // Steps back so the grown entry is compared again with its new
                                    // neighbour. This way a run of three contiguous pieces
                                    // collapses into one.
                                    position--;
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Only commands of type Value10 or Value12 get copy infos. For each member segment and
        /// each range of that segment's owner, one copy info is made. Its size is range.Limit, its
        /// source is the segment offset plus range.Length, and its destination is range.Offset.
        /// Example: offset 16, Length 4, Limit 8, Offset 100 gives source 20, size 8, destination
        /// 100.
        /// </summary>
        private void AddCopyInfos(Chunk group, Command command)
        {

            if ((command.CommandType != Code.Value10) && (command.CommandType != Code.Value12))
            {
                return;
            }

            foreach (MappingSlot segment in group.Members)
            {

                foreach (RangeSpec range in segment.Owner.Ranges)
                {

                    CopyInfo info;
                    info = new CopyInfo();

                    info.BitSize = range.Limit;
                    info.SourceBit = segment.Offset + range.Length;

                    info.DestinationBit = range.Offset;

                    CopyInfo entry;
                    entry = info;
                    // The same object goes into the command and into the address map. Later offset
                    // shifts through the map therefore reach the command too.
                    command.CopyInfos.Add(entry);

                    if (!this.copyInfos.ContainsKey(segment.Owner.Configuration.Address))
                    {
                        this.copyInfos[segment.Owner.Configuration.Address] = new List<CopyInfo>();
                    }

                    this.copyInfos[segment.Owner.Configuration.Address].Add(entry);
                }
            }
        }


        /// <summary>
        /// Builds one command covering a whole group of segments; a null group adds nothing.
        /// </summary>
        internal void AddDeviceEntry(ReportWriter frame, Chunk group)
        {

            if (group == null)
            {

                return;
            }

            Chunk layout;
            layout = group;

            Command command;
            command = new Command();
            command.Segments = new List<MappingSlot>();
            command.States = new List<LevelKind>
                               {
                                   LevelKind.Level2,
                                   LevelKind.Level3
                               };
            command.Segments.AddRange(group.Members);

            // Group kinds not listed here leave CommandType at the Command default.
            switch (group.Kind)
            {
                case GroupKind.Group1:
                    command.CommandType = Code.Value12;
                    break;
                case GroupKind.Group3:
                    command.CommandType = Code.Value10;
                    break;
                case GroupKind.Group2:
                    command.CommandType = Code.Value11;
                    break;
            }

            command.Comment = Messages.DeviceEntryPrefix() + CommandNames.Describe(command.CommandType) + Messages.EntrySuffix();

            // Integer division truncates, so a bit offset of 203 gives logical address 25.
            command.LogicalAddress = (uint)(layout.LogicalBitOffset / 8);

            command.DataLength = BitAlignment.AlignToByte(group.DataLength) / 8;

            // Count takes the group's working counter. Input and output offsets both come from
            // GetFrameOffset of the group's bit offset.
            command.Count = (int)group.WorkingCounter;
            command.InputOffset = this.GetFrameOffset(group.BitOffset);

            command.OutputOffset = command.InputOffset;
            command.Mode = Mode.Value1;

            // Copy infos are attached before the row is appended. Only the types accepted by
            // AddCopyInfos receive any.
            this.AddCopyInfos(group, command);
            frame.Rows.Add(command);
        }


        /// <summary>
        /// Builds a single-segment command addressed to the mapping owner's configured address.
        /// </summary>
        internal void AddMappingEntry(ReportWriter frame, MappingSlot segment)
        {

            Command command;
            command = new Command();
            command.Segments = new List<MappingSlot> { segment };
            command.States = new List<LevelKind>
                               {
                                   LevelKind.Level2,
                                   LevelKind.Level3
                               };

            VariableBlock mapping;
            mapping = segment.Mapping;

            App.Outline.Section section;
            section = mapping.Sections.FirstOrDefault();
            // Nothing is added when the mapping has no section, or when the first section's
            // MinValue is missing or not a valid index into the owner's ESI groups.
            if (section == null)
            {
                return;
            }

            uint size;

            if (!section.Source.MinValue.HasValue ||
                section.Source.MinValue.Value >= mapping.Owner.EsiInfo.Groups.Count)
            {
                return;
            }

            List<IndexAllocator> syncManagers;
            syncManagers = mapping.Owner.EsiInfo.Groups;

            // The command offset is the Size of the ESI group that the section's MinValue indexes.
            size = syncManagers[(int)section.Source.MinValue.Value].Size;

            // A mapping in Region.Second gets Value12, and every other region gets Value10. No
            // copy infos are attached on this path.
            command.CommandType = mapping.Region == Region.Second ? Code.Value12 : Code.Value10;
            command.Comment = Messages.MappingEntryPrefix() + CommandNames.Describe(command.CommandType) + Messages.EntrySuffix();
            command.SlaveAddress = mapping.Owner.Configuration.Address;
            command.Offset = size;
            command.DataLength = BitAlignment.AlignToByte(mapping.BitLength) / 8;
            command.Count = 1;
            command.InputOffset = this.GetFrameOffset(mapping.BitOffset);
            command.OutputOffset = command.InputOffset;
            command.Mode = Mode.Value2;

            frame.Rows.Add(command);
        }


        /// <summary>
        /// A slave whose group size is nonzero opens a new group. That slave and the next
        /// groupSize-1 slaves get the group's number as ConfigTag, and later slaves get 0. Example:
        /// group sizes 2, 0, 0 give tags 1, 1, 0.
        /// </summary>
        private void AssignGroupTag(App.Diagnostics.SlaveEniBuilder slave)
        {

            uint groupSize;
            groupSize = slave.Context.Config.GroupSize;

            if (groupSize > 0)
            {
                // The DebugAssert call checks that no group is still open. When it returns true,
                // the method returns early and the slave keeps its previous ConfigTag.
                if (EcResources.Logger.InternalError.DebugAssert(this.remainingInGroup == 0, null))
                {

                    return;
                }
                this.groupCounter++;

                this.remainingInGroup = groupSize;
            }

            slave.ConfigTag = this.remainingInGroup == 0 ? 0 : this.groupCounter;

            if (this.remainingInGroup > 0)
            {
                this.remainingInGroup--;
            }
        }


        public void Build()
        {

            Project project;
            project = this.SlaveContext;

            // The mailbox config is reloaded first. The device list and copy-info map are then
            // cleared, so a repeated Build starts from scratch.
            if (this.MailboxConfig != null)
            {
                this.MailboxConfig.Reload();
            }

            List<App.Diagnostics.SlaveEniBuilder> devices;
            devices = this.BusDevices;
            devices.Clear();

            this.copyInfos.Clear();

            int autoIncrementAddress;
            autoIncrementAddress = 0;

            uint mailboxIndex;
            mailboxIndex = 0;

            uint kindCount;
            kindCount = 0;

            uint pollingCount;
            pollingCount = 0;

            // Group counters and the reference clock are reset as well, so tags and PrimaryPdo
            // reflect only this run.
            this.PrimaryPdo = null;

            this.remainingInGroup = 0;
            this.groupCounter = 0;

            BitAlignment alignment;
            foreach (Context context in project.Contexts)
            {

                App.Diagnostics.SlaveEniBuilder slave;
                slave = context.Builder;

                // Counts contexts whose config kinds include Kind3. The count is passed to the
                // layout and, if nonzero, to the layout version's minor version.
                if (context.Config.Kinds.IndexOf(TypeKind.Kind3) != -1)
                {
                    kindCount++;
                }

                this.AssignGroupTag(slave);

                if (context.EsiInfo.Header != null)
                {
                    // Polling is counted only for slaves with an ESI header whose MailboxPolling
                    // is explicitly true.
                    if (context.Configuration.MailboxPolling.HasValue)
                    {
                        if (context.Configuration.MailboxPolling.Value)
                        {
                            pollingCount++;
                        }
                    }
                }

                if (!slave.Context.Config.IsOptional)
                {
                    // Non-optional slaves get 0, -1, -2 and so on in project order. Optional
                    // slaves keep their old value and use up no number. Example: required,
                    // optional, required gives 0, unchanged, -1.
                    slave.StationAddress = autoIncrementAddress--;
                }

                slave.RefreshSubObjects();

                if (slave.Context.EsiInfo.Header != null)
                {
                    // Only slaves with an ESI header and SyncMode 0 get a mailbox channel index,
                    // numbered 0, 1, 2 and so on. Other slaves with a header have theirs cleared
                    // to null.
                    if (slave.Context.Config.SyncMode == 0)
                    {
                        slave.Context.Configuration.MailboxChannelIndex = mailboxIndex++;
                    }

                    else
                    {
                        slave.Context.Configuration.MailboxChannelIndex = null;
                    }
                }

                this.BusDevices.Add(slave);
            }

            // Runs after the loop so every device is already in BusDevices. It sets PrimaryPdo.
            this.SelectReferenceClock();

            this.PdoList = BitAlignment.Create(project);
            alignment = this.PdoList;

            alignment.Layout(kindCount);

            foreach (App.Diagnostics.SlaveEniBuilder device in this.BusDevices)
            {
                // Each device gets the new layout before its entries are rebuilt.
                device.PdoMapper = alignment;
                device.BuildEntries();
            }

            // The copy-info passes come after sizes are resolved. Shifting runs before merging
            // because merging compares shifted destination bits.
            alignment.ResolveCommandSizes();

            this.ApplyCopyOffsets();

            this.MergeCopyInfos();

            // The requirements are the ones BitAlignment.Create made, whose groups the layout
            // gave their slots; creating them again here would drop those slots.
            Finalizer.AccumulateCommandLengths(alignment);
            Finalizer.ApplyLimits(alignment);


            // The layout version exists only when some slave has Kind3; otherwise it is removed
            // from the mailbox config.
            if (kindCount > 0)
            {

                if (this.MailboxConfig.Layout == null)
                {
                    this.MailboxConfig.Layout = new App.Outline.Version();
                }

                this.MailboxConfig.Layout.MinorVersion(kindCount);
                this.MailboxConfig.Layout.MajorVersion(150994944);
            }

            else
            {
                this.MailboxConfig.Layout = null;
            }

            if (pollingCount > 0)
            {

                if (this.MailboxConfig.Footer == null)
                {
                    this.MailboxConfig.Footer = new Limits();
                }

                // After Reset, the minimum is raised by the polling count and the maximum by 20
                // per polling slave. Example: 3 polling slaves add 3 and 60.
                this.MailboxConfig.Footer.Reset();
                this.MailboxConfig.Footer.Minimum(this.MailboxConfig.Footer.Minimum() + pollingCount);
                this.MailboxConfig.Footer.Maximum(this.MailboxConfig.Footer.Maximum() + (20 * pollingCount));
            }

            else
            {
                this.MailboxConfig.Footer = null;
            }
        }


        /// <summary>
        /// The first device with an Esc that passes IsReferenceCandidate becomes the reference
        /// clock and PrimaryPdo. The found flag makes every later device skip the check.
        /// </summary>
        private void SelectReferenceClock()
        {

            bool found;
            found = false;

            foreach (App.Diagnostics.SlaveEniBuilder device in this.BusDevices)
            {

                if (!found)
                {

                    if (device.Esc != null)
                    {

                        if (device.Esc.IsReferenceCandidate())
                        {

                            device.Esc.IsReferenceClock = true;
                            found = true;

                            this.PrimaryPdo = device;

                            // PrimaryPdo is already set when this error is reported, and the early
                            // return skips the oversampling check.
                            if (!this.SlaveContext.Master.Device.SupportsDc)
                            {
                                this.SlaveContext.Services.AddError(EcEniEngine.EcEniEngineCode.EErrMasterHasNoDcSupport, new object[] { device.Context.Config.Name });
                                return;
                            }

                            if (!device.Context.Config.SupportsOversampling && device.Context.Config.UsesOversampling)
                            {
                                this.SlaveContext.Services.AddError(EcEniEngine.EcEniEngineCode.EWrnDcOversamplingNotSupported, new object[] { device.Context.Config.Name });
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Build must run first, because PdoList and BusDevices are read here. The header comment
        /// carries the assembly version only when the engine defaults ask for it.
        /// </summary>
        public void WriteDocument(XmlWriter writer)
        {

            writer.WriteStartDocument();
            writer.WriteComment(EcEniEngine.EcEniEngineDefaults.WriteVersionStringToEni
                                ? string.Format(Messages.VersionCommentFormat(), EcEniEngine.EcEniEngineDefaults.AssemblyVersionString)
                                : Messages.DefaultComment());

            writer.WriteStartElement(Messages.RootElement());
            writer.WriteAttributeString(Messages.NamespacePrefix(), Messages.SchemaAttribute(), Messages.SchemaNamespace(), Messages.SchemaLocation());
            writer.WriteAttributeString(Messages.VersionAttribute(), Messages.VersionValue());
            writer.WriteStartElement(Messages.ConfigElement());

            this.MailboxConfig.WriteXml(writer);

            foreach (App.Diagnostics.SlaveEniBuilder device in this.BusDevices)
            {
                device.WriteSlaveXml(writer);
            }

            foreach (CyclicBlock block in this.PdoList.Segments())
            {
                block.WriteXml(writer);
            }

            this.PdoList.WriteLayout(writer);

            writer.WriteEndElement();
        }
    }
}
