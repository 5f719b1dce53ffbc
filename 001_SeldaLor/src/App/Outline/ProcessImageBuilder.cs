/*
 * Builds one slave's process image from its template and its slot placements. Build walks the
 * placements and offsets each one's variables, entries and object dictionary by its row and column
 * strides. It then renames the variables, groups them by pattern index, pads each group and syncs
 * the result into InputVariables and OutputVariables. Which steps run depends on the
 * CoeStorageArea flags the slave includes. Build only marks the merged object dictionary dirty,
 * and the Model getter rebuilds it later from the template and every placement.
 */
namespace App.Outline
{
    using App.Diagnostics;
    using App.Engine;
    using App.Engine.Codec;
    using App.Engine.Models;
    using EcEniEngine;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Topology;

    internal class ProcessImageBuilder
    {
        /// <summary>
        /// Set by Build when the slave includes ClearDictionary; consumed and reset by the Model
        /// getter.
        /// </summary>
        private bool modelDirty;
        /// <summary>
        /// Merged object dictionary; stays null until RebuildModel runs, and may stay null if the
        /// template has no DeviceInfo and no placement contributes objects and layouts.
        /// </summary>
        private CoeDeviceInfo model;
        private Context project;
        private List<ProcessVariable> inputVariables;
        private List<ProcessVariable> outputVariables;
        /// <summary>
        /// Entries collected by the last Build that included ApplyEntries; other Builds leave the
        /// previous contents in place.
        /// </summary>
        private List<CoeCommand> entries;

        public Context Project
        {
            get { return this.project; }
            set { this.project = value; }
        }

        public List<ProcessVariable> InputVariables
        {
            get { return this.inputVariables; }
            protected set { this.inputVariables = value; }
        }

        public List<ProcessVariable> OutputVariables
        {
            get { return this.outputVariables; }
            protected set { this.outputVariables = value; }
        }

        public List<CoeCommand> Entries
        {
            get { return this.entries; }
            protected set { this.entries = value; }
        }

        /// <summary>
        /// Lazily rebuilt: the first read after a Build that flagged the dictionary triggers
        /// RebuildModel, and later reads return the cached model until the next such Build.
        /// </summary>
        public CoeDeviceInfo Model
        {
            get
            {
                if (modelDirty)
                {
                    // The flag is cleared before rebuilding, so an exception inside RebuildModel
                    // is not retried on the next read.
                    this.modelDirty = false;
                    RebuildModel();
                }
                return this.model;
            }
        }

        public ProcessImageBuilder(Context context)
        {
            Project = context;
            // All three lists start empty, so callers can read them before the first Build without
            // null checks.
            InputVariables = new List<ProcessVariable>();
            this.OutputVariables = new List<ProcessVariable>();
            Entries = new List<CoeCommand>();
        }

        /// <summary>
        /// Runs the whole pipeline once per call. Entries are reset to the template prototype's
        /// entries and then extended with each placement's entries. Variables from the template and
        /// from each placement are grouped by pattern index; template variables go first, under
        /// DefaultPatternIndex. Padding is applied and the target lists are synced only at the end,
        /// after every placement has been shifted.
        /// </summary>
        public void Build()
        {
            PlacementList placements = Project.Slave.Placements;
            // Unreferenced placements are pruned first, so none of them is shifted, grouped or
            // merged below.
            placements.PruneUnreferenced();

            if (Project.Slave.Includes(CommandQueue.CoeStorageArea.ApplyEntries))
            {
                this.Entries.Clear();
                if (Project.Template.Prototype != null && Project.Template.Prototype.Storage != null)
                {
                    this.Entries.AddRange(Project.Template.Prototype.Storage.Entries);
                }
            }

            if (Project.Slave.Includes(CommandQueue.CoeStorageArea.ClearDictionary))
            {
                // The dictionary is only flagged here; the actual merge happens in RebuildModel on
                // the next Model read.
                this.modelDirty = true;
            }

            // Sorted by pattern index, so the padded groups are later concatenated in ascending
            // pattern order.
            SortedDictionary<uint, List<ProcessVariable>> inputGroups = new SortedDictionary<uint, List<ProcessVariable>>();
            SortedDictionary<uint, List<ProcessVariable>> outputGroups = new SortedDictionary<uint, List<ProcessVariable>>();
            if (Project.Slave.Includes(CommandQueue.CoeStorageArea.AssignOffsets))
            {
                AddToGroup(Project.Template.DefaultPatternIndex, inputGroups, Project.Template.InputVariables);
                AddToGroup(Project.Template.DefaultPatternIndex, outputGroups, Project.Template.OutputVariables);
            }

            // Shifts
            foreach (Placement placement in placements)
            {
                SlotDefinition slot = placement.Slot;
                // Placements for which EnsurePlacement returns false get their data offset in
                // place by row and column. The others go through ApplyMove instead and keep their
                // current offsets.
                if (!placements.EnsurePlacement(placement))
                {
                    if (Project.Slave.Includes(CommandQueue.CoeStorageArea.AssignOffsets))
                    {
                        ShiftVariables(placement, placement.Data.InputVariables);
                        ShiftVariables(placement, placement.Data.OutputVariables);
                    }
                    if (Project.Slave.Includes(CommandQueue.CoeStorageArea.ApplyEntries))
                    {
                        this.ShiftEntries(placement);
                    }

                    if (Project.Slave.Includes(CommandQueue.CoeStorageArea.ClearDictionary))
                    {
                        this.ShiftObjectDictionary(placement);
                    }
                }
                else
                {
                    placements.ApplyMove(placement);
                }

                // Renaming runs for every placement, shifted or moved, and replaces the longer
                // name ShiftVariables wrote.
                if (Project.Slave.Includes(CommandQueue.CoeStorageArea.AssignOffsets))
                {
                    RenameVariables(placement, placement.Data.InputVariables);
                    RenameVariables(placement, placement.Data.OutputVariables);
                }

                if (Project.Slave.Includes(CommandQueue.CoeStorageArea.AssignOffsets))
                {
                    if (placement.Data.InputVariables != null)
                    {
                        // Every placement variable is marked active before grouping, because
                        // SumWeights counts only active variables when sizing the padding.
                        placement.Data.InputVariables.ForEach(x => x.IsActive = true);
                    }
                    AddToGroup(slot.PatternIndex, inputGroups, placement.Data.InputVariables);
                    if (placement.Data.OutputVariables != null)
                    {
                        placement.Data.OutputVariables.ForEach(x => x.IsActive = true);
                    }
                    AddToGroup(slot.PatternIndex, outputGroups, placement.Data.OutputVariables);
                }

                if (Project.Slave.Includes(CommandQueue.CoeStorageArea.ApplyEntries) && placement.Data.Entries != null)
                {
                    this.Entries.AddRange(placement.Data.Entries);
                }
            }

            // Pending state is cleared only after the loop, so EnsurePlacement and ApplyMove above
            // still see it for every placement.
            placements.ClearPending();

            if (Project.Slave.Includes(CommandQueue.CoeStorageArea.AssignOffsets))
            {
                // Inputs are padded as Region.Second and outputs as Region.First; the region
                // chooses the padding style and source kind in AddPadding and CreatePadding.
                AddPadding(inputGroups, Region.Second, this.InputVariables);
                AddPadding(outputGroups, Region.First, this.OutputVariables);
            }
        }

        /// <summary>
        /// Null or empty lists create no group at all. Variables with IsFixed set are left out of
        /// the group, so they are neither counted for padding nor synced into the target lists.
        /// </summary>
        private void AddToGroup(uint patternIndex, SortedDictionary<uint, List<ProcessVariable>> groups, List<ProcessVariable> variables)
        {
            if (variables == null || variables.Count <= 0)
            {
                return;
            }
            if (!groups.ContainsKey(patternIndex))
            {
                groups[patternIndex] = new List<ProcessVariable>();
            }
            groups[patternIndex].AddRange(variables.Where(x => x.IsFixed == false));
        }

        /// <summary>
        /// Offsets a placement's variables in place by its grid position. Row is zero-based (Id 1
        /// gives row 0), or the compact index when CompactIndexing is on. Example: Id 3,
        /// VariableRowStride 16, no compaction: row 2, so a negated variable with Sequence 100
        /// becomes 132. Element offsets and child positions are shifted the same way with their own
        /// flags and strides.
        /// </summary>
        private void ShiftVariables(Placement placement, List<ProcessVariable> variables)
        {
            if (variables == null)
            {
                return;
            }
            uint row = placement.Id - 1u;
            uint column = placement.Frame.Column;
            foreach (ProcessVariable variable in variables)
            {
                if (variable.IsNegated)
                {
                    variable.Sequence = variable.Sequence + (this.Project.CompactIndexing ? this.GetCompactIndex(row + 1u) : row) * placement.Frame.VariableRowStride;
                }
                if (variable.IsExact)
                {
                    variable.Sequence = variable.Sequence + column * placement.Frame.VariableColumnStride;
                }
                // This label/slot/name text is temporary: RenameVariables later keeps only the
                // part after the last dot.
                variable.Text = string.Format(Localization.Messages.VariableNameFormat, placement.Label, placement.Slot.Name, variable.Text);
                foreach (VariableElement element in variable.Items)
                {
                    if (element.FollowsRow)
                    {
                        // Element offsets use the entry strides, while the variable's own sequence
                        // and its child points use the variable strides.
                        element.Offset = element.Offset + (this.Project.CompactIndexing ? this.GetCompactIndex(row + 1u) : row) * placement.Frame.EntryRowStride;
                    }
                    if (element.FollowsColumn)
                    {
                        element.Offset = element.Offset + column * placement.Frame.EntryColumnStride;
                    }
                }
                foreach (Point point in variable.Children)
                {
                    if (point.FollowsRow)
                    {
                        point.Position = point.Position + (this.Project.CompactIndexing ? this.GetCompactIndex(row + 1u) : row) * placement.Frame.VariableRowStride;
                    }
                    if (point.FollowsColumn)
                    {
                        point.Position = point.Position + column * placement.Frame.VariableColumnStride;
                    }
                }
            }
        }

        /// <summary>
        /// Counts the positions before the given 1-based position that hold a placement id, walking
        /// the pattern's grids slot by slot. Example: placement ids {1, 3}, index 3: position 1 is
        /// occupied (count 1), position 2 is empty, and position 3 matches, so it returns 1 instead
        /// of row 2. If the index lies beyond every slot of the pattern, the index itself is
        /// returned unchanged.
        /// </summary>
        private uint GetCompactIndex(uint index)
        {
            uint position = 1u;
            uint compactIndex = 0u;
            // Obtenim els identificadors de plantilla
            List<uint> ids = Project.Slave.Placements.Select(x => x.Id).ToList();
            App.Engine.Codec.Section pattern = Project.Template.Pattern;
            foreach (Grid grid in pattern)
            {
                for (uint i = 0u; i < grid.SlotCount; i = i + 1u)
                {
                    if (position == index)
                    {
                        return compactIndex;
                    }
                    if (ids.Any(x => x == position))
                    {
                        compactIndex++;
                    }
                    position += 1u;
                }
            }
            return index;
        }

        /// <summary>
        /// Keeps only the text after the last dot and prefixes the placement label. Example:
        /// "L.Slot.Speed" gives "Speed" before formatting. Text without a dot is kept whole,
        /// because LastIndexOf returns -1 and the substring starts at 0.
        /// </summary>
        private void RenameVariables(Placement placement, List<ProcessVariable> variables)
        {
            if (variables == null)
            {
                return;
            }
            foreach (ProcessVariable variable in variables)
            {
                string shortName = variable.Text.Substring(variable.Text.LastIndexOf('.') + 1);
                variable.Text = string.Format(Localization.Messages.ShortNameFormat, placement.Label, shortName);
            }
        }

        /// <summary>
        /// Offsets an entry's length limit by the entry strides: rows for visible entries, columns
        /// for expanded ones. Unlike ShiftVariables, the row here is always Id minus one; compact
        /// indexing is not applied.
        /// </summary>
        private void ShiftEntries(Placement placement)
        {
            if (placement.Data.Entries == null)
            {
                return;
            }
            uint row = placement.Id - 1u;
            uint column = placement.Frame.Column;
            foreach (CoeCommand entry in placement.Data.Entries)
            {
                if (entry.GetIsVisible())
                {
                    entry.SetLengthLimit(entry.GetLengthLimit() + row * placement.Frame.EntryRowStride);
                }
                if (entry.GetIsExpanded())
                {
                    entry.SetLengthLimit(entry.GetLengthLimit() + column * placement.Frame.EntryColumnStride);
                }
            }
        }

        /// <summary>
        /// Re-keys a placement's object dictionary after shifting each object's index. Objects
        /// whose index matches the sequence of one of the placement's original variables use the
        /// variable strides; all other objects use the entry strides.
        /// </summary>
        private void ShiftObjectDictionary(Placement placement)
        {
            if (placement.Data.DeviceInfo == null || placement.Data.DeviceInfo.Body == null)
            {
                return;
            }
            // Obtenim la llista de objectes gràfics creats per engine
            List<ProcessVariable> variables = new List<ProcessVariable>();
            variables.AddRange(placement.Data.Original.OutputVariables);
            variables.AddRange(placement.Data.Original.InputVariables);
            uint row = placement.Id - 1u;
            uint column = placement.Frame.Column;
            ConnectorCollection objects = placement.Data.DeviceInfo.Body.Objects;
            // The loop runs over a snapshot, because keys are removed and added in the collection
            // while iterating.
            foreach (KeyValuePair<uint, ObjectDefinition> pair in objects.ToList())
            {
                if (variables.Any(x => x.Sequence == pair.Value.Index))
                {
                    if (pair.Value.FollowsRow)
                    {
                        pair.Value.Index = pair.Value.Index + row * placement.Frame.VariableRowStride;
                    }
                    if (pair.Value.FollowsColumn)
                    {
                        pair.Value.Index = pair.Value.Index + column * placement.Frame.VariableColumnStride;
                    }
                }
                else
                {
                    if (pair.Value.FollowsRow)
                    {
                        pair.Value.Index = pair.Value.Index + row * placement.Frame.EntryRowStride;
                    }
                    if (pair.Value.FollowsColumn)
                    {
                        pair.Value.Index = pair.Value.Index + column * placement.Frame.EntryColumnStride;
                    }
                }
                // An object whose index changed is moved to its new key. If that key is already
                // taken, the object is dropped from the dictionary and a duplicate warning is
                // published instead.
                if (pair.Key != pair.Value.Index)
                {
                    objects.Remove(pair.Key);
                    if (objects.ContainsKey(pair.Value.Index))
                    {
                        // Error: a dos formes diferents hi ha la mateixa clau de component wan od
                        Project.Engine.Root.Publish(EcEniEngineCode.EWrnDuplicateOdObj, new object[] { placement.Slot.Name, pair.Value.Index, Project.Slave.Name });
                    }
                    else
                    {
                        objects.Add(pair.Value.Index, pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one placement's objects and layouts into the shared model, creating an empty model
        /// when none exists yet. Placements with no objects or no layouts contribute nothing. On a
        /// duplicate object key the first one wins and a warning is published; a duplicate layout
        /// key is skipped silently.
        /// </summary>
        private void MergeObjectDictionary(Placement placement)
        {
            CoreRoot root = Project.Engine.Root;

            CoeDeviceInfo deviceInfo = placement.Data.DeviceInfo;
            if (deviceInfo == null || deviceInfo.Body == null || deviceInfo.Body.Objects.Count == 0
                || deviceInfo.Body.Layouts.Count == 0)
            {
                return;
            }

            DictionaryDefinition body = deviceInfo.Body;
            if (this.model == null)
            {
                this.model = new CoeDeviceInfo
                {
                    Body = new DictionaryDefinition()
                };
            }
            foreach (KeyValuePair<uint, ObjectDefinition> pair in body.Objects)
            {
                ObjectDefinition definition = pair.Value;
                if (this.model.Body.Objects.ContainsKey(pair.Key))
                {
                    // Key duplicada
                    root.Publish(EcEniEngineCode.EWrnDuplicateOdObj, new object[] { placement.Slot.Name, definition.Index, Project.Slave.Name });
                }
                else
                {
                    this.model.Body.Objects.Add(pair.Key, pair.Value);
                }
            }

            foreach (KeyValuePair<string, LayoutItem> pair in body.Layouts)
            {
                LayoutItem item = pair.Value;
                if (!this.model.Body.Layouts.ContainsKey(pair.Key))
                {
                    this.model.Body.Layouts.Add(pair.Key, item);
                }
            }
        }

        /// <summary>
        /// Sums the Weight of variables that are active and have a MinValue. The total is the
        /// occupied size that AddPadding rounds up to the line boundary.
        /// </summary>
        private uint SumWeights(List<ProcessVariable> variables)
        {
            uint total = 0u;
            foreach (ProcessVariable variable in variables)
            {
                if (variable.MinValue.HasValue && variable.IsActive)
                {
                    total += variable.Weight;
                }
            }
            return total;
        }

        /// <summary>
        /// Returns null, after publishing an error, when the template's allocators have no index
        /// for the region's source kind (Source4 for Region.First, Source3 otherwise). The found
        /// index is stored in MinCount, the padding style in Sequence, and a single element at
        /// offset 0 carries the length.
        /// </summary>
        private ProcessVariable CreatePadding(Region region, uint length, uint sequence)
        {
            CoreRoot root = Project.Engine.Root;
            ProcessVariable padding = new ProcessVariable(region)
            {
                IsEnabled = true,
                RequiredFlag = true,
                IsActive = true
            };
            int styleIndex = IndexAllocator.IndexOfUsage(Project.Template.Allocators, (region == Region.First) ? SourceKind.Source4 : SourceKind.Source3);
            if (styleIndex == -1)
            {
                root.Publish((region == Region.First) ? EcEniEngineCode.EErrNoDefaultTextStyleName : EcEniEngineCode.EErrNoDefaultTextStyleNameForTooltip, new object[] { Project.Slave.Name });
                return null;
            }
            padding.MinCount = (uint)styleIndex;
            padding.Sequence = sequence;
            padding.Text = Localization.Messages.PaddingName;
            VariableElement element = new VariableElement();
            padding.Items.Add(element);
            element.Length = length;
            element.Offset = 0u;
            return padding;
        }

        /// <summary>
        /// True only for an active variable with exactly one element, at offset 0.
        /// </summary>
        public static bool IsSingleZeroBit(ProcessVariable variable)
        {
            return variable.IsActive && variable.Items.Count == 1 && variable.Items[0].Offset == 0u;
        }

        /// <summary>
        /// Returns null when the template has no DeviceInfo. Otherwise it returns a clone with a
        /// body guaranteed to exist. When the template has a body, the clone gets a new layout set
        /// built from the template's layouts, and only the template objects that are not virtual
        /// are added.
        /// </summary>
        private CoeDeviceInfo CreateBaseModel()
        {
            CoeDeviceInfo template = Project.Template.DeviceInfo;
            if (template == null)
            {
                return null;
            }
            CoeDeviceInfo copy = template.Clone();
            if (copy.Body == null)
            {
                copy.Body = new DictionaryDefinition();
            }
            if (template.Body != null)
            {
                copy.Body.Layouts = new LayoutHelper(template.Body.Layouts);
                foreach (KeyValuePair<uint, ObjectDefinition> pair in template.Body.Objects)
                {
                    if (!pair.Value.IsVirtual)
                    {
                        copy.Body.Objects.Add(pair.Key, pair.Value);
                    }
                }
            }
            return copy;
        }

        /// <summary>
        /// Objectes agrupats SETSALÍNS
        /// </summary>
        /// <param name="groups">Col·lecció amb id del patró de columna setsalíni com a clau i llista d'objectes gràfics com a valor</param>
        /// <param name="region">Setsalíni de capçalera o de peu</param>
        /// <param name="target">Col·lecció d'objectes gràfics amb setsalíni</param>
        private void AddPadding(SortedDictionary<uint, List<ProcessVariable>> groups, Region region, List<ProcessVariable> target)
        {
            // Groups are concatenated in ascending pattern index, each followed by its padding if
            // any.
            List<ProcessVariable> all = new List<ProcessVariable>();

            foreach (KeyValuePair<uint, List<ProcessVariable>> pair in groups)
            {
                uint patternIndex = pair.Key;
                List<ProcessVariable> variables = pair.Value;
                // Groups whose pattern index has no SizeSpec are passed through without padding.
                if (patternIndex < Project.Template.Pattern.Items.Count)
                {
                    SizeSpec size = Project.Template.Pattern.Items[(int)patternIndex];
                    uint bits = this.SumWeights(variables);
                    // Si no hi ha tamany de línia no es pot calcular el tamany del setsalíni
                    if (!size.LineSize.HasValue)
                    {
                        EniFileWriter.Warn(Project, Localization.Messages.MissingLineSize);
                        // A missing line size is warned about and then treated as one.
                        size.LineSize = 1u;
                    }
                    // The line size is converted to bits before rounding. Example: LineSize 2
                    // gives a boundary argument of 16; if 13 weighted bits round up to 16, a
                    // padding of length 3 is added.
                    uint paddingLength = BitAlignment.RoundUp(bits, size.LineSize.Value * 8u) - bits;
                    if (paddingLength > 0u)
                    {
                        uint? style = (region == Region.First) ? size.OutputPaddingStyle : size.InputPaddingStyle;
                        if (!style.HasValue)
                        {
                            // Without a padding style the group stays unpadded; only a warning is
                            // emitted.
                            EniFileWriter.Warn(Project, Localization.Messages.MissingPaddingStyle);
                        }
                        else
                        {
                            // Crear objecte gràfic setsalíni

                            ProcessVariable padding = this.CreatePadding(region, paddingLength, style.Value);
                            if (padding != null)
                            {
                                variables.Add(padding);
                            }
                        }
                    }
                }

                all.AddRange(variables);
            }

            // The combined list is handed to Section.SyncSources together with the target list.
            Section.SyncSources(all, target);
        }

        /// <summary>
        /// Elimina de la taula un objecte gràfic d'etiquetatge
        /// </summary>
        /// <param name="entry">Objecte gràfic d'etiquetatge</param>
        /// <returns>Cert si s'ha eliminat, fals en cas contrari</returns>
        internal bool RemoveEntry(CoeCommand entry)
        {
            PlacementList placements = Project.Slave.Placements;
            if (placements == null)
            {
                return false;
            }

            // The owning placement is found by matching its Id against the entry's GetVersion
            // value.
            Placement placement = placements.FirstOrDefault(x => x.Id == entry.GetVersion());
            if (placement == null)
            {
                return false;
            }

            // Removal edits the placement's own entry list. The builder's Entries list reflects it
            // only after the next Build that includes ApplyEntries.
            List<CoeCommand> entryList = placement.Data.Entries;
            if (entryList != null)
            {
                if (entryList.Remove(entry))
                {
                    return true;
                }
                else
                {
                    // Busquem per posició i mida
                    CoeCommand match = entryList.Find(x => x.GetLengthLimit() == entry.GetLengthLimit() && x.GetOffset() == entry.GetOffset());
                    if (match != null)
                    {
                        return entryList.Remove(match);
                    }
                }
            }
            return false;
        }

        internal uint RemoveDisabledEntries()
        {
            PlacementList placements = Project.Slave.Placements;
            if (placements == null)
            {
                return 0;
            }

            uint removed = 0u;
            foreach (Placement placement in placements)
            {
                List<CoeCommand> entryList = placement.Data.Entries;
                if (entryList != null)
                {
                    // Disabled entries are collected first and removed afterwards, so the list is
                    // never modified while being searched.
                    List<CoeCommand> disabled = entryList.FindAll(x => x.GetIsEnabled() == false);
                    foreach (CoeCommand entry in disabled)
                    {
                        if (entryList.Remove(entry))
                        {
                            removed++;
                        }
                    }
                }
            }
            return removed;
        }

        private void RebuildModel()
        {
            // Without ClearDictionary the previous model is left as it is, possibly null.
            if (!Project.Slave.Includes(CommandQueue.CoeStorageArea.ClearDictionary))
            {
                return;
            }

            // The model restarts from the template copy, so objects merged by an earlier rebuild
            // are discarded before the placements are merged again.
            this.model = this.CreateBaseModel();
            PlacementList placements = Project.Slave.Placements;
            foreach (Placement placement in placements)
            {
                this.MergeObjectDictionary(placement);
            }
        }
    }
}
