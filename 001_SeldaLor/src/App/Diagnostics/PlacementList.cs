/*
 * Keeps the project's placements together with a dictionary from placement id to PlacementData, so
 * every placement with the same id shares one data object. EnsurePlacement builds that data from
 * the slot's template the first time an id is seen. LoadPlacements rebuilds the dictionary from
 * XML, and SavePlacements reattaches dictionary data to each placement before writing it. Moving
 * is done in two steps: MovePlacement rekeys the data and records a pending move, then ApplyMove
 * shifts addresses by the layout offsets from ComputeOffsets. ClearPending ends a round of moves.
 * Removal drops the data and deletes init commands tied to the placement's device objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using App.Engine.Codec;
using App.Engine.Models;
using Localization;
using Topology;

namespace App.Diagnostics
{
    /// <summary>
    /// Lista de segmentos usados en un proxecto
    /// </summary>
    internal class PlacementList : List<Placement>
    {
        /// <summary>
        /// Data shared by all placements with the same id; MovePlacement rekeys entries and
        /// PruneUnreferenced drops entries no placement uses.
        /// </summary>
        private readonly Dictionary<uint, PlacementData> dataById;
        /// <summary>
        /// Maps a source id to its target id from MovePlacement until ApplyMove handles it or
        /// ClearPending clears it.
        /// </summary>
        private readonly Dictionary<uint, uint> pendingMoves;
        /// <summary>
        /// Header init commands already shifted in this round of moves. A command whose shifted
        /// limit now equals another object's index is therefore not shifted again until
        /// ClearPending.
        /// </summary>
        private readonly List<CoeCommand> movedCommands;
        private Context owner;

        public Context Owner
        {
            get { return this.owner; }
            set { this.owner = value; }
        }

        public PlacementList(Context owner)
        {
            this.Owner = owner;
            this.dataById = new Dictionary<uint, PlacementData>();
            this.pendingMoves = new Dictionary<uint, uint>();
            this.movedCommands = new List<CoeCommand>();
        }

        private static void CopyVariables(List<ProcessVariable> target, List<ProcessVariable> source)
        {
            foreach (var variable in source)
            {
                target.Add(variable.DeepCopy());
            }
        }

        /// <summary>
        /// Each copy is stamped with the placement id through SetVersion; MoveCommands restamps it
        /// with the target id.
        /// </summary>
        private static void CopyCommands(List<CoeCommand> target, List<CoeCommand> source, uint id)
        {
            foreach (var command in source)
            {
                var copy = command.Clone2();
                copy.SetVersion(id);
                target.Add(copy);
            }
        }

        /// <summary>
        /// Returns true when data for the id already existed and false when it was created now.
        /// Either way the placement ends up pointing at the shared entry. Placeholders are replaced
        /// before the index is built, so the index sees the final names. The slot's device is
        /// stored through Merge, or as null when the slot has none.
        /// </summary>
        internal bool EnsurePlacement(Placement placement)
        {
            var alreadyKnown = true;
            var id = placement.Id;
            if (!dataById.ContainsKey(id))
            {
                var primary = new List<ProcessVariable>();
                CopyVariables(primary, placement.Slot.PrimaryVariables);
                var secondary = new List<ProcessVariable>();
                CopyVariables(secondary, placement.Slot.SecondaryVariables);
                var commands = new List<CoeCommand>();
                CopyCommands(commands, placement.Slot.Commands, id);
                var device = placement.Slot.Device;
                dataById[id] = new PlacementData
                {
                    PrimaryVariables = primary,
                    SecondaryVariables = secondary,
                    Commands = commands,
                    Device = device != null ? device.Merge() : null,
                };
                ResolvePlaceholders(placement, dataById[id]);
                dataById[id].Index = PlacementIndex.Build(dataById[id]);
                alreadyKnown = false;
            }

            placement.Data = dataById[id];
            return alreadyKnown;
        }

        /// <summary>
        /// The level name comes from the first tag whose Level equals the frame's level. The grid
        /// name comes from FindSegment called with the placement id. Either name stays empty when
        /// nothing is found, and its placeholder is then left in the text.
        /// </summary>
        private void ResolvePlaceholders(Placement placement, PlacementData data)
        {
            var levelName = Messages.Empty();
            var entry =
                this.Owner
                    .EsiInfo
                    .Filters
                    .Tags
                    .FirstOrDefault(tag => tag.Level == placement.Frame.Level);
            if (entry != null)
            {
                levelName = entry.Name;
            }

            var gridName = Messages.Empty();
            var grid = this.Owner.EsiInfo.Filters.FindSegment(placement.Id);
            if (grid != null)
            {
                gridName = grid.Name;
            }

            // Primary and secondary variables are combined only to walk them in one loop; the
            // entries are the same objects, so edits reach data.
            var variables = new List<ProcessVariable>();
            variables.AddRange(data.PrimaryVariables);
            variables.AddRange(data.SecondaryVariables);
            foreach (var variable in variables)
            {
                variable.Text = this.ReplacePlaceholders(levelName, gridName, variable.Text);
                foreach (var element in variable.Items)
                {
                    element.Name = this.ReplacePlaceholders(levelName, gridName, element.Name);
                }
            }

            foreach (var command in data.Commands)
            {
                command.SetLabel(this.ReplacePlaceholders(levelName, gridName, command.GetTitle()));
            }

            if (data.Device == null || data.Device.Body == null)
            {
                return;
            }

            foreach (var pair in data.Device.Body.Objects)
            {
                pair.Value.Name = this.ReplacePlaceholders(levelName, gridName, pair.Value.Name);
                if (pair.Value.DefaultValue != null)
                {
                    foreach (var marker in pair.Value.DefaultValue.SubItems)
                    {
                        marker.Name = this.ReplacePlaceholders(levelName, gridName, marker.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty text is returned as it is. Each placeholder is replaced only when its name
        /// is non-empty. For example, with levelName "A" and an empty gridName, only the level
        /// placeholder becomes "A" and the grid placeholder stays literally in the text.
        /// </summary>
        private string ReplacePlaceholders(string levelName, string gridName, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            if (!string.IsNullOrEmpty(levelName))
            {
                text = text.Replace(Messages.LevelPlaceholder(), levelName);
            }

            if (!string.IsNullOrEmpty(gridName))
            {
                text = text.Replace(Messages.GridPlaceholder(), gridName);
            }

            return text;
        }

        /// <summary>
        /// Elimina do diccionario interno aqueles segmentos que non están usados en ningún proxecto
        /// </summary>
        internal void PruneUnreferenced()
        {
            // Counts are reset first so that earlier runs do not add up.
            foreach (var pair in this.dataById)
            {
                pair.Value.ReferenceCount = 0;
            }

            foreach (var placement in this)
            {
                // Placements whose id has no entry are skipped and are not counted.
                if (this.dataById.ContainsKey(placement.Id))
                {
                    this.dataById[placement.Id].ReferenceCount++;
                }
            }

            // ToList takes a snapshot because removing from a Dictionary while enumerating it
            // throws.
            foreach (var pair in this.dataById.Where(entry => entry.Value.ReferenceCount == 0).ToList())
            {
                this.dataById.Remove(pair.Key);
            }
        }

        /// <summary>
        /// Engade un novo segmento ao listado de segmentos
        /// </summary>
        public bool TryAddPlacement(uint id, uint slotId, string label = null)
        {
            // The grid is found from the placement id and the slot from its Id. The new placement
            // goes to Owner.Placements without data; EnsurePlacement must be called to create its
            // data.
            var grid = this.Owner.EsiInfo.Filters.FindSegment(id);
            var slot = this.Owner.EsiInfo.Dependencies.FirstOrDefault(candidate => candidate.Id == slotId);
            if (grid != null && slot != null)
            {
                var placement = new Placement(id, grid, slot, label);
                this.Owner.Placements.Add(placement);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Elimina o segmento
        /// </summary>
        public void RemovePlacement(uint id)
        {
            // Only ids that have data are handled. RemoveCommands still works after the entry is
            // removed, because it reads the device from the placement in the list, not from the
            // dictionary.
            if (this.dataById.ContainsKey(id))
            {
                this.dataById.Remove(id);
                this.RemoveCommands(id);
            }
        }

        /// <summary>
        /// Obtén un listado coa dimensións dos segmentos
        /// </summary>
        public List<LayoutOffset> ComputeOffsets()
        {
            // Indexes are numbered from 1 across all grids in Filters order, each grid giving
            // Quantity indexes, and each index gets one horizontal and one vertical entry. The
            // horizontal values use the global position index-1. For grid A (Quantity 2,
            // EntryColumnStride 16, VariableColumnStride 8) followed by grid B (Quantity 1),
            // indexes 1 and 2 get offsets 0 and 16 and sizes 0 and 8. Index 3 uses position 2 with
            // B's strides. The vertical values depend only on the grid's level and row strides.
            var offsets = new List<LayoutOffset>();

            var next = 1u;
            foreach (var grid in this.Owner.EsiInfo.Filters)
            {
                for (uint i = 0; i < grid.Quantity; i++)
                {
                    var index = next++;
                    var position = index - 1;

                    var level = grid.Level;
                    offsets.Add(new LayoutOffset
                    {
                        Index = index,
                        Axis = LayoutOffset.Axis2.Horizontal,
                        Offset = position * grid.EntryColumnStride,
                        Size = position * grid.VariableColumnStride,
                    });
                    offsets.Add(new LayoutOffset
                    {
                        Index = index,
                        Axis = LayoutOffset.Axis2.Vertical,
                        Offset = level * grid.EntryRowStride,
                        Size = level * grid.VariableRowStride,
                    });
                }
            }

            return offsets;
        }

        /// <summary>
        /// Handles the first pending move whose target is this placement's id. MoveSlotCommands
        /// runs first, while the device objects still have their old indexes, because it matches
        /// init commands against those indexes before MoveConnectors changes them. Each storage
        /// area that is enabled then shifts its own addresses.
        /// </summary>
        public void ApplyMove(Placement placement)
        {
            var offsets = this.ComputeOffsets();
            foreach (var move in this.pendingMoves)
            {
                if (move.Value == placement.Id)
                {
                    this.MoveSlotCommands(offsets, placement, move.Key, move.Value);
                    if (this.Owner.Configuration.IsStorageEnabled(CommandQueue.CoeStorageArea.Variables))
                    {
                        this.MoveVariables(offsets, placement.Data.SecondaryVariables, move.Key, move.Value);
                        this.MoveVariables(offsets, placement.Data.PrimaryVariables, move.Key, move.Value);
                    }

                    if (this.Owner.Configuration.IsStorageEnabled(CommandQueue.CoeStorageArea.Commands))
                    {
                        this.MoveCommands(offsets, placement, move.Key, move.Value);
                    }

                    if (this.Owner.Configuration.IsStorageEnabled(CommandQueue.CoeStorageArea.Objects))
                    {
                        this.MoveConnectors(offsets, placement, move.Key, move.Value);
                    }

                    // The move is removed and the method returns at once, so the enumeration does
                    // not go on after the dictionary changes.
                    this.pendingMoves.Remove(move.Key);
                    return;
                }
            }
        }

        /// <summary>
        /// Negated variables use the horizontal offsets and the rest use the vertical ones, and a
        /// variable is left alone when either index has no entry. Sequence and child values shift
        /// by the difference in Size, while item indexes shift by the difference in Offset. For
        /// example, with from.Size 8 and to.Size 24, a Sequence of 10 becomes 2 and then 26.
        /// </summary>
        private void MoveVariables(List<LayoutOffset> offsets, List<ProcessVariable> variables, uint sourceId, uint targetId)
        {
            foreach (var variable in variables)
            {
                var axis = variable.IsNegated ? LayoutOffset.Axis2.Horizontal : LayoutOffset.Axis2.Vertical;
                var from = offsets.FirstOrDefault(offset => offset.Index == sourceId && offset.Axis == axis);
                var to = offsets.FirstOrDefault(offset => offset.Index == targetId && offset.Axis == axis);
                if (from != null && to != null)
                {
                    variable.Sequence = variable.Sequence - from.Size;
                    variable.Sequence = variable.Sequence + to.Size;
                    foreach (var element in variable.Items)
                    {
                        element.Index = element.Index - from.Offset;
                        element.Index = element.Index + to.Offset;
                    }

                    foreach (var point in variable.Children)
                    {
                        point.Value = point.Value - from.Size;
                        point.Value = point.Value + to.Size;
                    }
                }
            }
        }

        /// <summary>
        /// The axis follows GetIsVisible. Each command is restamped with the target id and its
        /// length limit moves by the difference in Offset.
        /// </summary>
        private void MoveCommands(List<LayoutOffset> offsets, Placement placement, uint sourceId, uint targetId)
        {
            foreach (var command in placement.Data.Commands)
            {
                var axis = command.GetIsVisible() ? LayoutOffset.Axis2.Horizontal : LayoutOffset.Axis2.Vertical;
                var from = offsets.FirstOrDefault(offset => offset.Index == sourceId && offset.Axis == axis);
                var to = offsets.FirstOrDefault(offset => offset.Index == targetId && offset.Axis == axis);
                if (from != null && to != null)
                {
                    command.SetVersion(targetId);
                    command.SetLengthLimit(command.GetLengthLimit() - from.Offset);
                    command.SetLengthLimit(command.GetLengthLimit() + to.Offset);
                }
            }
        }

        private void MoveConnectors(List<LayoutOffset> offsets, Placement placement, uint sourceId, uint targetId)
        {
            if (placement.Data.Device == null || placement.Data.Device.Body == null)
            {
                return;
            }

            var connectors = placement.Data.Device.Body.Objects;
            // Iterates a snapshot because each moved connector is removed and added again under
            // its new address. All moved connectors are removed before any is added again, so a
            // new address may equal the old address of a connector not yet moved.
            var moved = new List<ObjectDefinition>();
            foreach (var pair in connectors.ToList())
            {
                // Objects that follow a column use the horizontal offsets, and the others use the
                // vertical ones.
                var axis = pair.Value.FollowsColumn ? LayoutOffset.Axis2.Horizontal : LayoutOffset.Axis2.Vertical;
                var from = offsets.FirstOrDefault(offset => offset.Index == sourceId && offset.Axis == axis);
                var to = offsets.FirstOrDefault(offset => offset.Index == targetId && offset.Axis == axis);
                if (from != null && to != null)
                {
                    pair.Value.Index = pair.Value.Index - from.Offset;
                    pair.Value.Index = pair.Value.Index + to.Offset;
                    connectors.Remove(pair.Key);
                    moved.Add(pair.Value);
                }
            }

            foreach (var connector in moved)
            {
                connectors.Add(connector.Index, connector);
            }
        }

        /// <summary>
        /// For each device object with offsets for both ids, header init commands that are not
        /// enabled and whose length limit equals the object's current index are shifted by the
        /// difference in Offset. Each shifted command is recorded in movedCommands so it is shifted
        /// at most once per round.
        /// </summary>
        private void MoveSlotCommands(List<LayoutOffset> offsets, Placement placement, uint sourceId, uint targetId)
        {
            var device = placement.Data.Device;
            if (device == null || device.Body == null)
            {
                return;
            }

            foreach (var pair in device.Body.Objects.ToList())
            {
                var axis = pair.Value.FollowsColumn ? LayoutOffset.Axis2.Horizontal : LayoutOffset.Axis2.Vertical;
                var from = offsets.FirstOrDefault(offset => offset.Index == sourceId && offset.Axis == axis);
                var to = offsets.FirstOrDefault(offset => offset.Index == targetId && offset.Axis == axis);
                if (from != null && to != null)
                {
                    foreach (var command in this.Owner.EsiInfo.Header.Coe.InitCommands)
                    {
                        if (!command.GetIsEnabled() && command.GetLengthLimit() == pair.Value.Index && !this.movedCommands.Contains(command))
                        {
                            command.SetLengthLimit(command.GetLengthLimit() - from.Offset);
                            command.SetLengthLimit(command.GetLengthLimit() + to.Offset);
                            this.movedCommands.Add(command);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends a round of moves, so commands can be shifted again and no move stays pending.
        /// </summary>
        public void ClearPending()
        {
            this.movedCommands.Clear();
            this.pendingMoves.Clear();
        }

        /// <summary>
        /// Does nothing when the header, its Coe part or its init command list is missing. Only the
        /// first placement with the id is used. Commands that are not enabled and whose length
        /// limit equals the index of a device object are collected first and then removed, because
        /// the list cannot change while it is enumerated. Objects whose axis has no offset for the
        /// id are skipped.
        /// </summary>
        private void RemoveCommands(uint id)
        {
            if (this.Owner.EsiInfo.Header == null || this.Owner.EsiInfo.Header.Coe == null || this.Owner.EsiInfo.Header.Coe.InitCommands == null)
            {
                return;
            }

            foreach (var placement in this)
            {
                if (placement.Id == id)
                {
                    var device = placement.Data.Device;
                    if (device == null || device.Body == null)
                    {
                        return;
                    }

                    var offsets = this.ComputeOffsets();
                    foreach (var pair in device.Body.Objects.ToList())
                    {
                        var axis = pair.Value.FollowsColumn ? LayoutOffset.Axis2.Horizontal : LayoutOffset.Axis2.Vertical;
                        if (offsets.FirstOrDefault(offset => offset.Index == id && offset.Axis == axis) == null)
                        {
                            continue;
                        }

                        var obsolete = new List<CoeCommand>();
                        foreach (var command in this.Owner.EsiInfo.Header.Coe.InitCommands)
                        {
                            if (!command.GetIsEnabled() && command.GetLengthLimit() == pair.Value.Index)
                            {
                                obsolete.Add(command);
                            }
                        }

                        foreach (var command in obsolete)
                        {
                            this.Owner.EsiInfo.Header.Coe.InitCommands.Remove(command);
                        }
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Remuda o segmento por outro
        /// </summary>
        public void MovePlacement(uint sourceId, uint targetId)
        {
            // An unknown source id is ignored. Dictionary.Add throws when the source already has a
            // pending move or the target already has data. Recording the move first leaves
            // dataById unchanged when that Add throws.
            if (!this.dataById.ContainsKey(sourceId))
            {
                return;
            }

            var data = this.dataById[sourceId];
            this.pendingMoves.Add(sourceId, targetId);
            this.dataById.Remove(sourceId);
            this.dataById.Add(targetId, data);
        }

        internal void LoadPlacements(EsiContext context, XPathNodeIterator iterator)
        {
            // The dictionary is rebuilt from the file; placements sharing an id keep the last one read.
            this.dataById.Clear();
            while (iterator.MoveNext())
            {
                var placement = Placement.FromXml(context, iterator.Current);
                if (placement == null)
                {
                    continue;
                }

                // Placements are appended to the list, and the dictionary points each id at the
                // data of its placement.
                this.Add(placement);
                this.dataById[placement.Id] = placement.Data;
            }
        }

        internal void SavePlacements(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.PlacementsElement());
            foreach (var placement in this)
            {
                // TryGetValue leaves data null when the id has no entry; WriteXml then writes only
                // the attributes.
                PlacementData data;
                this.dataById.TryGetValue(placement.Id, out data);
                placement.Data = data;
                placement.WriteXml(writer, this.Owner);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// One entry per placement index and axis. Offset shifts entry, command and object
        /// addresses, and Size shifts variable sequences and child values.
        /// </summary>
        public class LayoutOffset
        {
            private uint index;
            private Axis2 axis;
            private uint offset;
            private uint size;

            public uint Index
            {
                get { return this.index; }
                set { this.index = value; }
            }

            public Axis2 Axis
            {
                get { return this.axis; }
                set { this.axis = value; }
            }

            public uint Offset
            {
                get { return this.offset; }
                set { this.offset = value; }
            }

            public uint Size
            {
                get { return this.size; }
                set { this.size = value; }
            }

            public enum Axis2
            {
                Horizontal = 0,
                Vertical = 1,
            }
        }
    }
}
