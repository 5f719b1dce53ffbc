/*
 * Models one placement of a slot definition on a grid frame, with a numeric id, a label and its
 * process data. FromXml builds a placement from an XML element: it reads the frame and slot
 * attributes as positions in the context's Filters and Dependencies lists. WriteXml writes the
 * same attributes back as positions in those lists, so both lists must keep their order between
 * saving and loading. The variables, commands and optional device are read after the attributes
 * are resolved and are written after them.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using App.Engine.Codec;
using App.Engine.Models;
using Localization;
using Topology;

namespace App.Diagnostics
{
    internal class Placement
    {
        private uint id;
        private Grid frame;
        private SlotDefinition slot;
        private string label;
        private PlacementData data;

        /// <summary>
        /// Valor identificador do segmento
        /// </summary>
        public uint Id
        {
            get { return this.id; }
            internal set { this.id = value; }
        }

        /// <summary>
        /// Información da cela a se amosar
        /// </summary>
        public Grid Frame
        {
            get { return this.frame; }
            internal set { this.frame = value; }
        }

        public SlotDefinition Slot
        {
            get { return this.slot; }
            internal set { this.slot = value; }
        }

        /// <summary>
        /// Nome do segmento
        /// </summary>
        public string Label
        {
            get { return this.label; }
            set { this.label = value; }
        }

        /// <summary>
        /// Only a null label falls back to the label format filled with the id and the slot's name,
        /// so an empty string is kept as given.
        /// </summary>
        public Placement(uint id, Grid frame, SlotDefinition slot, string label = null)
        {
            this.Id = id;
            this.Slot = slot;
            this.Frame = frame;
            this.Label = label ?? string.Format(Messages.PlacementLabelFormat(), id, slot.Name);
        }

        /// <summary>
        /// Holds the variables, commands and device of this placement. PlacementList assigns it
        /// from its dictionary keyed by id, so placements that share an id also share one data
        /// object.
        /// </summary>
        internal PlacementData Data
        {
            get { return this.data; }
            set { this.data = value; }
        }

        /// <summary>
        /// Returns an empty string until both slot and frame are set; otherwise returns the slot
        /// title, the separator and the frame name.
        /// </summary>
        public override string ToString()
        {
            if (this.Slot == null || this.Frame == null)
            {
                return string.Empty;
            }

            return this.Slot.Title + Messages.PlacementSeparator() + this.Frame.Name;
        }

        /// <summary>
        /// Each missing attribute is reported and its value stays 0. A missing frame or slot
        /// attribute therefore still selects element 0 when that list is not empty. The method
        /// returns null when a list is null or the position lies outside it, and no process data is
        /// read in that case.
        /// </summary>
        internal static Placement FromXml(EsiContext context, XPathNavigator navigator)
        {
            var id = 0u;
            var value = navigator.GetAttribute(Messages.IdAttribute(), Messages.Empty());
            if (value == string.Empty)
            {
                EniFileWriter.ReportError(context, navigator, Messages.MissingIdAttribute());
            }
            else
            {
                id = EniFileWriter.ParseUInt32(value, context, navigator);
            }

            var frameIndex = 0u;
            value = navigator.GetAttribute(Messages.FrameAttribute(), Messages.Empty());
            if (value == string.Empty)
            {
                EniFileWriter.ReportError(context, navigator, Messages.MissingFrameAttribute());
            }
            else
            {
                frameIndex = EniFileWriter.ParseUInt32(value, context, navigator);
            }

            var slotIndex = 0u;
            value = navigator.GetAttribute(Messages.SlotAttribute(), Messages.Empty());
            if (value == string.Empty)
            {
                EniFileWriter.ReportError(context, navigator, Messages.MissingSlotAttribute());
            }
            else
            {
                slotIndex = EniFileWriter.ParseUInt32(value, context, navigator);
            }

            var label = navigator.GetAttribute(Messages.LabelAttribute(), Messages.Empty());
            // An absent or empty label attribute falls back to the default label format with the
            // parsed id, so loaded placements never use the constructor's fallback.
            if (label == string.Empty)
            {
                label = string.Format(Messages.DefaultLabelFormat(), id);
            }

            Grid frame = null;
            var grids = context.Context.EsiInfo.Filters;
            if (grids == null || frameIndex >= grids.Count)
            {
                // Index errors are reported without the navigator, unlike the attribute errors
                // above.
                EniFileWriter.ReportError(context, null, Messages.InvalidFrameIndex());
            }
            else
            {
                frame = grids[(int)frameIndex];
            }

            SlotDefinition slot = null;
            var slots = context.Context.EsiInfo.Dependencies;
            if (slots == null || slotIndex >= slots.Count)
            {
                EniFileWriter.ReportError(context, null, Messages.InvalidSlotIndex());
            }
            else
            {
                slot = slots[(int)slotIndex];
            }

            if (frame == null || slot == null)
            {
                return null;
            }

            // The command list is created first because LoadAll fills a list it is given.
            var created = new PlacementData
            {
                Commands =
                    new List<CoeCommand>()
            };
            var data = created;
            var secondaryNodes = navigator.Select(Messages.SecondaryVariablesPath());
            data.SecondaryVariables = ProcessVariable.ReadAll(context, Region.Second, secondaryNodes);
            var primaryNodes = navigator.Select(Messages.PrimaryVariablesPath());
            data.PrimaryVariables = ProcessVariable.ReadAll(context, Region.First, primaryNodes);
            var commandNodes = navigator.Select(Messages.CommandsPath());
            CoeCommand.LoadAll(context, data.Commands, commandNodes);
            var deviceNode = navigator.SelectSingleNode(Messages.DevicePath());
            if (deviceNode != null)
            {
                data.Device = CoeDeviceInfo.Resolve(context, deviceNode);
            }

            // The index is built last, after both variable lists, the commands and the optional
            // device are in place, so it receives the complete data.
            data.Index = PlacementIndex.Build(data);
            var placement = new Placement(id, frame, slot, label);
            placement.Data = data;
            return placement;
        }

        private void WriteVariables(XmlWriter writer, List<ProcessVariable> variables)
        {
            foreach (var variable in variables)
            {
                variable.WriteTo(writer);
            }
        }

        /// <summary>
        /// Commands are nested inside two wrapper elements, which are written even when the list is
        /// empty.
        /// </summary>
        private void WriteCommands(XmlWriter writer, List<CoeCommand> commands)
        {
            writer.WriteStartElement(Messages.CommandsElement());
            writer.WriteStartElement(Messages.CommandListElement());
            foreach (var command in commands)
            {
                command.Save(writer);
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Frame and slot are written as their positions in the context's lists, which matches how
        /// FromXml looks them up. Without data, only the attributes are written. Primary variables
        /// come before secondary ones, then the commands, then the device if there is one.
        /// </summary>
        internal void WriteXml(XmlWriter writer, Context context)
        {
            writer.WriteStartElement(Messages.PlacementElement());
            writer.WriteAttributeString(Messages.IdAttribute(), Messages.Empty(), this.Id.ToString());
            var frameIndex = context.EsiInfo.Filters.IndexOf(this.Frame);
            writer.WriteAttributeString(Messages.FrameAttribute(), Messages.Empty(), frameIndex.ToString());
            var slotIndex = context.EsiInfo.Dependencies.IndexOf(this.Slot);
            writer.WriteAttributeString(Messages.SlotAttribute(), Messages.Empty(), slotIndex.ToString());
            writer.WriteAttributeString(Messages.LabelAttribute(), Messages.Empty(), this.Label);
            if (this.Data != null)
            {
                this.WriteVariables(writer, this.Data.PrimaryVariables);
                this.WriteVariables(writer, this.Data.SecondaryVariables);
                this.WriteCommands(writer, this.Data.Commands);
                if (this.Data.Device != null)
                {
                    this.Data.Device.WriteTo(writer);
                }
            }

            writer.WriteEndElement();
        }
    }
}
