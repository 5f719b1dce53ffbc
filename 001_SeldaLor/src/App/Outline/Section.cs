/*
 * Wraps a process variable as an output section. The constructor builds one Record per variable
 * element and links the variable and its elements back to the section and the records. Setting
 * Start lays the records out back to back in bits. WriteXml picks the element name from the
 * variable's Region and writes the flags as attributes, then the sequence index, text, child
 * points and records. SyncSources refills a stored variable list from the current one when their
 * layout differs.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using App.Engine.Codec;
using App.Diagnostics;
using Localization;
using Topology;
namespace App.Outline
{
    // Output section of a process variable
    internal class Section
    {
        // Raw data
        private uint start;
        private ProcessVariable source;
        private Context owner;

        // Calculated data
        private List<Record> export;
        /// <summary>
        /// Stays null until it is set. It is written as an attribute only when it has a value.
        /// </summary>
        private uint? limit;
        public ProcessVariable Source { get { return source; } set { source = value; } }
        public Context Owner { get { return owner; } set { owner = value; } }
        public List<Record> Export { get { return export; } private set { export = value; } }
        public uint Start
        {
            get { return start; }
            set
            {
                // Recalculate item offsets
                start = value;
                // For example, Start = 32 with item bit lengths 8 and 16 gives offsets 32 and 40.
                // Record offsets stay at their default until Start is set.
                uint offset = start;
                foreach (Record record in Export) { record.Offset = offset; offset += record.Item.BitLength; }
            }
        }
        public uint? Limit { get { return limit; } set { limit = value; } }

        // Constructor
        public Section(Context context, ProcessVariable variable)
        {
            // Store data
            Owner = context;
            Source = variable;

            // Create list
            Export = new List<Record>();
            // These back-links point to the newest Section. Constructing another Section for the
            // same variable redirects them away from this one.
            variable.Owner = this;
            foreach (VariableElement element in variable.Items) { element.Record = new Record(element); Export.Add(element.Record); }
        }

        // Convert to debug string
        public override string ToString()
        {
            // Only ToString checks for a null Source. WriteXml reads Source without checking it.
            if (Source == null) { return string.Empty; }
            return Messages.mu() + Source.MinValue.ToString() + Messages.mV() + Source.Text + Messages.mv() + Source.Kind.ToString() + Messages.mW() + Start.ToString() + Messages.Kl() + Source.Weight + Messages.KM();
        }

        // Save to XML
        public void WriteXml(XmlWriter writer)
        {
            // Convert type
            string name = Messages.N();
            Region kind = Source.Kind;
            // Regions other than First and Second keep the default element name.
            switch (kind)
            {
                case Region.First: { name = Messages.Li(); break; }
                case Region.Second: { name = Messages.LI(); break; }
            }

            // Write start element
            writer.WriteStartElement(name);
            // The enabled attribute is always passed to the writer helper. The optional flags
            // below are written only when they have a value.
            EniFileWriter.WriteAttribute(writer, Messages.HH(), Source.IsEnabled);

            // Write flags
            if (Source.RequiredFlag.HasValue) { writer.WriteAttributeString(Messages.mw(), Source.RequiredFlag.Value ? Messages.T() : Messages.S()); }
            if (Source.ProhibitedFlag.HasValue) { writer.WriteAttributeString(Messages.mX(), Source.ProhibitedFlag.Value ? Messages.T() : Messages.S()); }
            if (Source.MinValue.HasValue) { writer.WriteAttributeString(Messages.mu(), Source.MinValue.ToString()); }

            // Write limit and description
            if (Limit.HasValue) { writer.WriteAttributeString(Messages.mx(), Limit.ToString()); }
            writer.WriteElementString(Messages.Cp(), EniFileWriter.FormatIndex(Source.Sequence));
            writer.WriteElementString(Messages.Cb(), Source.Text);

            // Write children
            foreach (Point point in Source.Children) { writer.WriteElementString(Messages.mY(), EniFileWriter.FormatIndex(point.Value)); }

            // Write items
            foreach (Record record in Export) { record.WriteXml(writer); }

            // Write end element
            writer.WriteEndElement();
        }

        // Replace the stored sources when their layout differs
        public static void SyncSources(List<ProcessVariable> current, List<ProcessVariable> stored)
        {
            // Check for changes to sources
            if (current.Count == stored.Count)
            {
                // Check for change
                bool changed = false;
                // Compares the lists position by position on sequence, weight, item count and each
                // item's index. Any mismatch marks the list as changed. Lists of different length
                // skip this check and are always replaced.
                for (int i = 0; i < stored.Count; i++)
                {
                    if (stored[i].Sequence != current[i].Sequence) { changed = true; break; }
                    if (stored[i].Weight != current[i].Weight) { changed = true; break; }
                    if (stored[i].Items.Count != current[i].Items.Count) { changed = true; break; }
                    for (int j = 0; j < stored[i].Items.Count; j++) { if (stored[i].Items[j].Index != current[i].Items[j].Index) { changed = true; break; } }
                }

                // Stop if no changes
                if (!changed) { return; }
            }

            // Update list
            stored.Clear();
            // Afterwards stored holds current's entries in the same order, and current itself is
            // left unchanged.
            stored.AddRange(current);
        }
    }
}
