/*
 * Turns a Context's topology and process image into outline sections and blocks, and writes them,
 * together with any notes and end notes, as one XML element. The constructor starts every list
 * empty, so BuildSections has to run before WriteOutline for sections and blocks to appear. Notes
 * and end notes are filled only through their setters. BuildSections clears and refills sections
 * and blocks on each call.
 */
namespace App.Outline
{
    using App.Diagnostics;
    using App.Engine.Codec;
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using Topology;

    internal class OutlineSerializer
    {
        private Context source;
        private List<OutlineSection> sections;
        private List<OutlineBlock> blocks;
        private List<OutlineNote> notes;
        private List<OutlineNote> endNotes;

        public Context GetSource()
        {
            return this.source;
        }

        public void SetSource(Context value)
        {
            this.source = value;
        }

        public List<OutlineSection> GetSections()
        {
            return this.sections;
        }

        public void SetSections(List<OutlineSection> value)
        {
            this.sections = value;
        }

        public List<OutlineBlock> GetBlocks()
        {
            return this.blocks;
        }

        public void SetBlocks(List<OutlineBlock> value)
        {
            this.blocks = value;
        }

        public List<OutlineNote> GetNotes()
        {
            return this.notes;
        }

        public void SetNotes(List<OutlineNote> value)
        {
            this.notes = value;
        }

        public List<OutlineNote> GetEndNotes()
        {
            return this.endNotes;
        }

        public void SetEndNotes(List<OutlineNote> value)
        {
            this.endNotes = value;
        }

        public OutlineSerializer(Context context)
        {
            this.SetSource(context);
            this.SetSections(new List<OutlineSection>());
            this.SetNotes(new List<OutlineNote>());
            this.SetEndNotes(new List<OutlineNote>());
            this.SetBlocks(new List<OutlineBlock>());
        }

        /// <summary>
        /// Each variable keeps its OutlineBlock once created, so later BuildSections calls reuse
        /// the same block objects instead of making new ones.
        /// </summary>
        private void CollectBlocks(Context context, List<OutlineBlock> target, List<ProcessVariable> variables)
        {
            foreach (ProcessVariable variable in variables)
            {
                if (variable.GetBlock() == null)
                {
                    variable.SetBlock(new OutlineBlock(context, variable));
                }
                target.Add(variable.GetBlock());
            }
        }

        public void BuildSections()
        {
            // Counts every allocator, not only the matching ones, so a section's index is its
            // allocator's position in the full list.
            uint num = 0;
            this.GetSections().Clear();
            using (List<IndexAllocator>.Enumerator enumerator = this.GetSource().GetTopology().GetAllocators().GetEnumerator())
            {
                IndexAllocator allocator;
                while (enumerator.MoveNext())
                {
                    allocator = enumerator.Current;
                    // Only Source4 and Source3 allocators make sections; for allocators [Source1,
                    // Source4, Source3] the sections get indices 1 and 2.
                    if ((allocator.GetKind() == SourceKind.Source4) || (allocator.GetKind() == SourceKind.Source3))
                    {
                        OutlineSection item = new OutlineSection(this.GetSource(), allocator);
                        this.GetSections().Add(item);
                        item.SetIndex(num);
                        // Source4 sections draw from the process image inputs, Source3 sections
                        // from the outputs.
                        List<ProcessVariable> list = (allocator.GetKind() == SourceKind.Source4) ? this.GetSource().GetProcessImage().GetInputs() : this.GetSource().GetProcessImage().GetOutputs();
                        using (List<ProcessVariable>.Enumerator variableEnumerator = list.GetEnumerator())
                        {
                            while (variableEnumerator.MoveNext())
                            {
                                ProcessVariable variable = variableEnumerator.Current;
                                // A variable joins the section whose allocator position equals its
                                // section index; variables that match no section are left out of
                                // every section.
                                if (variable.GetSectionIndex() == num)
                                {
                                    item.GetVariables().Add(variable);
                                }
                            }
                        }
                    }
                    // Increments outside the kind check so skipped allocators still use up an
                    // index.
                    num++;
                }
            }
            // Blocks are rebuilt from all inputs and then all outputs, whatever the section they
            // belong to.
            this.GetBlocks().Clear();
            this.CollectBlocks(this.GetSource(), this.GetBlocks(), this.GetSource().GetProcessImage().GetInputs());
            this.CollectBlocks(this.GetSource(), this.GetBlocks(), this.GetSource().GetProcessImage().GetOutputs());
        }

        public void WriteOutline(XmlWriter writer)
        {
            // Writes nothing only when both note lists are null and there are no sections or
            // blocks; an empty but non-null note list still produces an outline element.
            if (((this.GetNotes() == null) && (this.GetEndNotes() == null)) && ((this.GetSections().Count <= 0) && (this.GetBlocks().Count <= 0)))
            {
                return;
            }
            writer.WriteStartElement(Localization.Messages.OutlineTag());
            // Child order is fixed: notes, then end notes, then sections, then blocks, each
            // written in list order.
            if (this.GetNotes() != null)
            {
                foreach (OutlineNote note in this.GetNotes())
                {
                    // Notes and end notes share OutlineNote.WriteXml and differ only in the
                    // element name passed in.
                    note.WriteXml(writer, Localization.Messages.NoteTag());
                }
            }
            if (this.GetEndNotes() != null)
            {
                foreach (OutlineNote endNote in this.GetEndNotes())
                {
                    endNote.WriteXml(writer, Localization.Messages.EndNoteTag());
                }
            }
            if (this.GetSections() != null)
            {
                foreach (OutlineSection section in this.GetSections())
                {
                    section.WriteXml(writer);
                }
            }
            foreach (OutlineBlock block in this.GetBlocks())
            {
                block.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
    }
}
