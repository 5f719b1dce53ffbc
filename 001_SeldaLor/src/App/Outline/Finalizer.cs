/*
 * Builds the image's process entries from the master's slave records, the setup's extra entries
 * and the profiles of grouped devices. It pairs each entry with a schedule graph of the PDO
 * templates mapped to it, and stores each pair as a Finalizer in the alignment's requirements.
 * CreateRequirements has to run first: it clears and refills Requirements(), Groups and Markers,
 * and calls CollectEntries to turn device-group profiles into entries. AccumulateCommandLengths
 * then attaches commands to those requirements and sums read and write lengths. ApplyLimits resets
 * every section limit and sets it again from the entries' mapped templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Diagnostics;
using App.Engine.Codec;
using Localization;
using Topology;

namespace App.Outline
{
    /// <summary>
    /// Holds one process entry of the image together with its schedule graph
    /// and the commands that access it.
    /// </summary>
    internal class Finalizer
    {
        /// <summary>
        /// Set only through the constructor, so a requirement stays bound to the entry it was
        /// created for.
        /// </summary>
        private ProcessEntry m_entry = null;
        public ProcessEntry Entry
        {
            get { return m_entry; }
            private set { m_entry = value; }
        }

        private Project m_container = null;
        public Project Container
        {
            get { return m_container; }
            set { m_container = value; }
        }

        private ScheduleGraph m_graph = null;
        public ScheduleGraph Graph
        {
            get { return m_graph; }
            set { m_graph = value; }
        }

        /// <summary>
        /// Commands attached by AssignCommand. The constructor creates an empty list, so callers
        /// can add to it without a null check.
        /// </summary>
        private List<SlaveProperty> m_properties = null;
        public List<SlaveProperty> Properties
        {
            get { return m_properties; }
            set { m_properties = value; }
        }

        private uint m_readLength = 0;
        /// <summary>
        /// The summed data length of all reading commands.
        /// </summary>
        public uint ReadLength
        {
            get { return m_readLength; }
            set { m_readLength = value; }
        }

        private uint m_writeLength = 0;
        /// <summary>
        /// The summed data length of all writing commands.
        /// </summary>
        public uint WriteLength
        {
            get { return m_writeLength; }
            set { m_writeLength = value; }
        }

        /// <summary>
        /// The graph is left null here. CreateRequirements assigns it right after construction, and
        /// ApplyLimits reads Graph.Entries without checking for null.
        /// </summary>
        public Finalizer(Project container, ProcessEntry entry)
        {
            Container = container;
            Entry = entry;
            Properties = new List<SlaveProperty>();
        }

        /// <summary>
        /// Sorts first by Key parsed as an unsigned number, so a non-numeric key makes uint.Parse
        /// throw. Within one key, entries with Index below 10 come before the others. Next, two
        /// ranged entries are ordered by the larger end of their range. SortKey decides last.
        /// Example: keys "2" and "2", indexes 3 and 12, gives -1, because only the first index is
        /// below 10.
        /// </summary>
        private static int Compare(ProcessEntry first, ProcessEntry second)
        {
            uint firstKey = uint.Parse(first.Key);
            uint secondKey = uint.Parse(second.Key);
            if (firstKey > secondKey)
            {
                return 1;
            }
            if (firstKey < secondKey)
            {
                return -1;
            }
            if (first.Index >= 10 && second.Index < 10)
            {
                return 1;
            }
            if (first.Index < 10 && second.Index >= 10)
            {
                return -1;
            }
            // The range tie-break applies only when both entries are ranged. If just one is
            // ranged, the comparison falls through to SortKey.
            if (first.IsRanged && second.IsRanged)
            {
                uint firstMax = Math.Max(first.RangeStart, first.RangeEnd);
                uint secondMax = Math.Max(second.RangeStart, second.RangeEnd);
                if (firstMax > secondMax)
                {
                    return 1;
                }
                if (firstMax < secondMax)
                {
                    return -1;
                }
            }
            if (first.SortKey > second.SortKey)
            {
                return 1;
            }
            if (first.SortKey < second.SortKey)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Creates the process entries and their schedule graphs for the given alignment.
        /// </summary>
        /// <param name="alignment"></param>
        public static void CreateRequirements(BitAlignment alignment)
        {
            // Takes a copy of the slave records, so adding the default record below does not
            // change the master. With no slaves, one default record is added so that there is
            // always at least one entry.
            List<SlaveRecord> slaves = alignment.Container().Master.SlaveRecords.ToList<SlaveRecord>();
            if (slaves.Count == 0)
            {
                slaves.Add(new SlaveRecord { Key = Messages.DefaultKey, Name = Messages.DefaultSlaveName });
            }
            List<ProcessEntry> entries = new List<ProcessEntry>();

            foreach (SlaveRecord slave in slaves)
            {
                // Slave entries get consecutive indexes below 1000: 0, 1, 2 and so on, each one
                // more than the largest such index so far.
                int index = entries.Count > 0 ? entries.Where(e => e.Index < 1000).Max(e => e.Index) + 1 : 0;
                entries.Add(new ProcessEntry
                {
                    Index = (ushort)index,
                    Key = slave.Key,
                    Label = Messages.EntryLabelPrefix + slave.Key
                });
            }

            List<MappingDto> mappings = alignment.Container().Setup.Mappings.ToList<MappingDto>();
            if (alignment.Container().Setup.ExtraEntries.Count > 0)
            {
                foreach (ProcessEntry extra in alignment.Container().Setup.ExtraEntries)
                {
                    // Extra entries must use indexes of 1000 or above, which keeps them clear of
                    // the slave range. A lower index raises an assertion and the entry is skipped.
                    if (extra.Index < 1000)
                    {
                        EcResources.Logger.InternalError.ShowAssertion(string.Format(Messages.InvalidEntryIndex, extra.Index));
                    }
                    else
                    {
                        entries.Add(extra);
                    }
                }
            }

            List<ProcessEntry> added = new List<ProcessEntry>();
            Dictionary<ushort, Profile> profiles = new Dictionary<ushort, Profile>();
            // Appends one entry for each qualifying device group to entries, and records, by entry
            // index, the first group profile that has an extension.
            CollectEntries(alignment, slaves, entries, mappings, added, profiles);

            // Iterates over an array copy so that mappings can be removed during the loop. A
            // mapping is dropped when no context has its slave id, or when no entry has its entry
            // index.
            foreach (MappingDto mapping in mappings.ToArray())
            {
                if (alignment.Container().Contexts.All(c => c.Config.UniqueId != mapping.SlaveId))
                {
                    mappings.Remove(mapping);
                }
                else if (entries.All(e => e.Index != mapping.EntryIndex))
                {
                    mappings.Remove(mapping);
                }
            }

            foreach (Context context in alignment.Container().Contexts)
            {
                List<PdoEntry2> pdoEntries = context.EsiInfo.Templates;
                foreach (PdoEntry2 pdoEntry in pdoEntries)
                {
                    // Every template's offset is reset to 0. It is set again only when its mapping
                    // leads through an entry's key to a slave record, and then it becomes that
                    // record's position in the slave list.
                    pdoEntry.Offset = 0;
                    MappingDto mapping = mappings.FirstOrDefault(m => m.SlaveId == context.Config.UniqueId && m.PdoIndex == pdoEntries.IndexOf(pdoEntry));
                    if (mapping != null)
                    {
                        ProcessEntry entry = entries.FirstOrDefault(e => e.Index == mapping.EntryIndex);
                        if (entry != null)
                        {
                            SlaveRecord slave = slaves.FirstOrDefault(s => s.Key.Equals(entry.Key));
                            if (slave != null)
                            {
                                pdoEntry.Offset = (uint)slaves.IndexOf(slave);
                            }
                        }
                    }
                }
            }

            List<PdoEntry2> allEntries = new List<PdoEntry2>();
            foreach (Context context in alignment.Container().Contexts)
            {
                allEntries.AddRange(context.EsiInfo.Templates);
            }
            Dictionary<PdoEntry2, int> entryIndexes = new Dictionary<PdoEntry2, int>();
            Dictionary<uint, int> firstIndexes = new Dictionary<uint, int>();
            foreach (PdoEntry2 pdoEntry in allEntries)
            {
                // An unmapped template counts as belonging to entry index 0.
                int index = 0;
                Context owner = alignment.Container().Contexts.FirstOrDefault(c => c.EsiInfo.Templates.Any(e => ReferenceEquals(e, pdoEntry)));
                if (owner != null)
                {
                    int position = owner.EsiInfo.Templates.IndexOf(pdoEntry);
                    MappingDto mapping = mappings.FirstOrDefault(m => m.SlaveId == owner.Config.UniqueId && m.PdoIndex == position);
                    if (mapping != null)
                    {
                        index = (int)mapping.EntryIndex;
                    }
                    entryIndexes.Add(pdoEntry, index);
                    // For each context, only the entry index of its first template is kept. This
                    // feeds the sort key below.
                    if (!firstIndexes.ContainsKey(owner.Config.UniqueId))
                    {
                        firstIndexes.Add(owner.Config.UniqueId, index);
                    }
                }
            }

            List<ProcessEntry> sortedEntries = new List<ProcessEntry>();
            // Sorting happens only with more than one slave. With a single slave, the entries keep
            // their insertion order: slave entries first, then extras, then group entries.
            if (slaves.Count > 1)
            {
                foreach (ProcessEntry entry in entries)
                {
                    entry.SortKey = uint.MaxValue;

                    // SortKey becomes the smallest nonzero unique id among contexts whose first
                    // template maps to this entry, or 0 if there is none. Example: contexts 7 and
                    // 3 both starting at entry 1 give SortKey 3 for entry 1.
                    uint sortKey = 0;
                    foreach (KeyValuePair<uint, int> indexPair in firstIndexes)
                    {
                        if (indexPair.Value == entry.Index)
                        {
                            if ((sortKey == 0) || (sortKey > indexPair.Key))
                            {
                                sortKey = indexPair.Key;
                            }
                        }
                    }

                    entry.SortKey = sortKey;
                }

                sortedEntries.AddRange(entries);

                sortedEntries.Sort(Compare);
            }
            else
            {
                sortedEntries.AddRange(entries);
            }

            // The sequence numbers the graphs 0, 1, 2 in sorted order. currentKey tracks the last
            // key that locked a profile.
            uint sequence = 0;
            string currentKey = Messages.DefaultKey;
            alignment.Requirements().Clear();
            List<ScheduleGraph> groups = new List<ScheduleGraph>();
            foreach (ProcessEntry entry in sortedEntries)
            {
                ushort entryIndex = entry.Index;
                List<KeyValuePair<PdoEntry2, int>> assigned = entryIndexes.Where(p => p.Value == entryIndex).ToList();
                Profile profile = new Profile(null);
                profile.Width = entry.Index;
                profile.Label = entry.Label;
                // A profile is locked and hidden when it is the first entry with mapped templates
                // whose key differs from the current key. Example: sorted keys "1","1","2", all
                // with templates, lock the first and third profiles.
                if (assigned.Count > 0 && !entry.Key.Equals(currentKey))
                {
                    profile.IsLocked = true;
                    profile.IsHidden = true;
                    currentKey = entry.Key;
                }
                // This is the reverse of CollectEntries. A ranged entry whose start equals its end
                // is stored as an invisible Priority; otherwise it is stored as a visible MinValue
                // and MaxValue.
                if (entry.IsRanged)
                {
                    profile.IsEnabled = true;
                    if (entry.RangeStart == entry.RangeEnd)
                    {
                        profile.IsVisible = false;
                        profile.Priority = entry.RangeStart;
                    }
                    else
                    {
                        profile.IsVisible = true;
                        profile.MinValue = entry.RangeStart;
                        profile.MaxValue = entry.RangeEnd;
                    }
                }
                // When a group profile was collected for this index, its Sequence and extension
                // Rank carry over into the new profile.
                if (profiles.ContainsKey(entry.Index))
                {
                    Profile source = profiles[entry.Index];
                    profile.Sequence = source.Sequence;
                    profile.Extension = new ProfileExtension(profile);
                    profile.Extension.Rank = source.Extension.Rank;
                }
                // The graph lists the templates mapped to this entry's index, so entry 0 also
                // receives every unmapped template.
                ScheduleGraph graph = new ScheduleGraph
                {
                    Header = profile,
                    Sequence = sequence++,
                    Entries = assigned.Select(p => p.Key).ToList()
                };
                Finalizer requirement = new Finalizer(alignment.Container(), entry);
                requirement.Graph = graph;
                alignment.Requirements().Add(requirement);
                groups.Add(graph);
            }
            // Markers are replaced by the pruned mappings, which leaves out mappings whose slave
            // or entry no longer exists.
            alignment.Groups = groups;
            alignment.Markers().Clear();
            alignment.Markers().AddRange(mappings);
        }

        /// <summary>
        /// Adds a process entry for every group of contexts that carries a valid profile.
        /// </summary>
        public static void CollectEntries(BitAlignment alignment, List<SlaveRecord> slaves, List<ProcessEntry> entries, List<MappingDto> mappings, List<ProcessEntry> added, Dictionary<ushort, Profile> profiles)
        {
            // Groups contexts by device group id and builds a graph headed by the first context's
            // profile, holding the templates of every context in the group. Groups whose header
            // has Width 0 or Sequence 0 are ignored.
            List<ScheduleGraph> graphs =
                (from ScheduleGraph candidate in
                     (from Context context in alignment.Container().Contexts
                      group context by new { GroupId = context.Device.GroupId } into grouping
                      let first = grouping.FirstOrDefault()
                      where first != null
                      select new ScheduleGraph
                      {
                          Header = first.Config.Profile,
                          Sequence = grouping.Key.GroupId,
                          Entries = grouping.SelectMany(c => c.EsiInfo.Templates).ToList()
                      }).ToList()
                 where candidate.Header.Width > 0 && candidate.Header.Sequence != 0
                 select candidate).ToList();

            // The header maps back to an entry: Width becomes Index, Height becomes Key, and
            // IsEnabled marks the entry as ranged. A visible header supplies MinValue and
            // MaxValue, with null read as 0; otherwise Priority sets both ends.
            foreach (ScheduleGraph graph in graphs)
            {
                ProcessEntry entry = new ProcessEntry
                {
                    Index = graph.Header.Width,
                    Key = graph.Header.Height.ToString(),
                    Label = string.IsNullOrEmpty(graph.Header.Label) ? Messages.UnnamedEntry() : graph.Header.Label
                };
                if (graph.Header.IsEnabled)
                {
                    entry.IsRanged = true;
                    if (graph.Header.IsVisible)
                    {
                        entry.RangeStart = graph.Header.MinValue ?? 0;
                        entry.RangeEnd = graph.Header.MaxValue ?? 0;
                    }
                    else
                    {
                        entry.RangeStart = graph.Header.Priority;
                        entry.RangeEnd = graph.Header.Priority;
                    }
                }
                // For each index, the first profile with an extension wins. CreateRequirements
                // later copies its Sequence and Rank.
                if (graph.Header.Extension != null && !profiles.ContainsKey(entry.Index))
                {
                    profiles.Add(entry.Index, graph.Header);
                }
                // A locked, non-ranged, extension-less header with a non-default key reuses an
                // existing entry with the same key, if there is one. The Contains check then keeps
                // that entry from being added again.
                if (graph.Header.IsLocked && !entry.Key.Equals(Messages.DefaultKey) && !graph.Header.IsEnabled && graph.Header.Extension == null)
                {
                    entry = entries.FirstOrDefault(e => e.Key.Equals(entry.Key)) ?? entry;
                }
                if (!entries.Contains(entry))
                {
                    entries.Add(entry);
                    added.Add(entry);
                }
            }
        }

        /// <summary>
        /// Attaches the command to the first requirement whose graph has slots and shares at least
        /// one of them with the command, then stops. A command that matches no graph is not
        /// recorded.
        /// </summary>
        private static void AssignCommand(BitAlignment alignment, ReportWriter report, Command command)
        {
            foreach (Finalizer requirement in alignment.Requirements())
            {
                if (requirement.Graph != null && requirement.Graph.Slots.Count != 0)
                {
                    if (!requirement.Graph.Slots.All(s => !command.Slots.Contains(s)))
                    {
                        requirement.Properties.Add(new SlaveProperty { Report = report, Command = command });
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Assigns the commands to the process entries and sums up their read and write lengths.
        /// </summary>
        /// <param name="alignment"></param>
        public static void AccumulateCommandLengths(BitAlignment alignment)
        {
            // Walks every segment, frame and row. Commands with no slots are skipped because they
            // cannot match any graph.
            foreach (CyclicBlock segment in alignment.Segments())
            {
                foreach (ReportWriter report in segment.Frames)
                {
                    foreach (Command command in report.Rows)
                    {
                        if (command.Slots != null && command.Slots.Count != 0)
                        {
                            AssignCommand(alignment, report, command);
                        }
                    }
                }
            }
            // Lengths are added onto the current totals, which start at 0 for requirements newly
            // built by CreateRequirements. Value10/Value4 count as read, Value11/Value5 as write,
            // and Value12/Value6 as both. Other command types add nothing.
            foreach (Finalizer requirement in alignment.Requirements())
            {
                foreach (SlaveProperty property in requirement.Properties)
                {
                    if (property.Command.CommandType == Code.Value10 || property.Command.CommandType == Code.Value4)
                    {
                        requirement.ReadLength += property.Command.DataLength;
                    }
                    else if (property.Command.CommandType == Code.Value11 || property.Command.CommandType == Code.Value5)
                    {
                        requirement.WriteLength += property.Command.DataLength;
                    }
                    else if (property.Command.CommandType == Code.Value12 || property.Command.CommandType == Code.Value6)
                    {
                        requirement.ReadLength += property.Command.DataLength;
                        requirement.WriteLength += property.Command.DataLength;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the limit of every section whose process variable belongs to a process entry.
        /// </summary>
        /// <param name="alignment"></param>
        public static void ApplyLimits(BitAlignment alignment)
        {
            // All limits of contexts that have a device are cleared first, so a section keeps a
            // limit only if the pass below sets it.
            foreach (Context context in alignment.Container().Contexts)
            {
                if (context.Device != null)
                {
                    foreach (Section section in context.Device.Layout.Sections)
                    {
                        section.Limit = null;
                    }
                }
            }
            foreach (Finalizer requirement in alignment.Requirements())
            {
                foreach (PdoEntry2 pdoEntry in requirement.Graph.Entries)
                {
                    ushort entryIndex = requirement.Entry.Index;
                    // Entry index 0 never sets a limit, so sections of unmapped templates stay
                    // null.
                    if (entryIndex != 0)
                    {
                        // The owning context is found by reference: its EsiInfo must be the same
                        // object as the template's Direction.
                        Context owner = alignment.Container().Contexts.FirstOrDefault(c => ReferenceEquals(c.EsiInfo, pdoEntry.Direction));
                        if (owner != null)
                        {
                            int position = pdoEntry.Direction.Templates.IndexOf(pdoEntry);
                            List<ProcessVariable> variables = new List<ProcessVariable>();
                            variables.AddRange(owner.EsiInfo.Markers);
                            variables.AddRange(owner.EsiInfo.Shapes);
                            foreach (ProcessVariable variable in variables)
                            {
                                if (variable != null && variable.MinValue.HasValue)
                                {
                                    // A variable with MinValue set is linked when its MaxValue,
                                    // with null read as 0, equals the template's position in its
                                    // direction list. Example: a template at position 2 matches a
                                    // variable whose MaxValue is 2, and that variable's section
                                    // gets this entry's index.
                                    if (position == (variable.MaxValue ?? 0))
                                    {
                                        Section section = owner.Device.Layout.Sections.FirstOrDefault(s => ReferenceEquals(s.Source, variable));
                                        if (section != null)
                                        {
                                            section.Limit = entryIndex;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A command together with the report it belongs to.
        /// </summary>
        public class SlaveProperty
        {
            /// <summary>
            /// The report is stored together with the command, so the frame that carries a command
            /// can be found from the requirement.
            /// </summary>
            private ReportWriter m_report = null;
            public ReportWriter Report
            {
                get { return m_report; }
                set { m_report = value; }
            }

            private Command m_command = null;
            public Command Command
            {
                get { return m_command; }
                set { m_command = value; }
            }
        }
    }
}
