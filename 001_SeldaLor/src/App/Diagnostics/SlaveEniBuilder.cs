/*
 * Holds one slave's timing and process-variable data for the ENI builder. ComputeTimings, reached
 * through RefreshSubObjects, does nothing unless the slave has script entries. It gets Size,
 * Delay, Length and Window from the master's base cycle time and the selected timing entry through
 * CalculateCycleTimes, then derives CycleTime, Sequence and Index. BuildEntries and MapEntries
 * rebuild the input and output entries from the source's markers and shapes, expanding repeated
 * variables into numbered copies. WriteSlaveXml writes a timing element, and EscInfo holds the
 * reference-clock flag EniFileBuilder sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using App.Engine;
using App.Engine.Codec;
using App.Outline;
using Localization;

namespace App.Diagnostics
{
    class SlaveEniBuilder
    {

        public ChannelGroup Slave { get; set; }

        public bool IsEnabled { get; set; }

        public uint CycleTime { get; set; }

        public int Sequence { get; set; }

        public int Index { get; set; }

        public uint Size { get; set; }

        public int Delay { get; set; }

        public uint Length { get; set; }

        public int Window { get; set; }

        public List<ProcessVariable> InputEntries { get; protected set; }

        public List<ProcessVariable> OutputEntries { get; protected set; }

        /// <summary>
        /// The context of the slave the timing belongs to.
        /// </summary>
        public Context Context
        {
            get { return this.Slave.Source.Source; }
        }

        /// <summary>
        /// The auto-increment address the ENI builder gave the slave (0, -1, -2 ...).
        /// </summary>
        public int StationAddress { get; set; }

        /// <summary>
        /// The number of the group the slave is tagged with; 0 when ungrouped.
        /// </summary>
        public uint ConfigTag { get; set; }

        public BitAlignment PdoMapper { get; set; }

        /// <summary>
        /// Created in the constructor and only replaceable from inside this class.
        /// </summary>
        public EscInfo Esc { get; private set; }


        public SlaveEniBuilder(ChannelGroup slave)
        {


            this.Slave = slave;

            this.InputEntries = new List<ProcessVariable>();
            this.OutputEntries = new List<ProcessVariable>();
            this.Esc = new EscInfo(this);

        }


        /// <summary>
        /// Recomputes the timing values from the slave's selected timing entry.
        /// </summary>
        public void RefreshSubObjects()
        {
            this.ComputeTimings();
        }

        /// <summary>
        /// Rebuilds the input and output entries from the slave's process variables for the
        /// selected timing entry.
        /// </summary>
        public void BuildEntries()
        {
            this.InputEntries.Clear();
            this.OutputEntries.Clear();
            // Without a selected timing entry both lists end empty, since MapEntries dereferences
            // Selected.
            if (this.Slave.Selected == null)
            {
                return;
            }

            // Markers feed the input entries and shapes feed the output entries. SyncSources
            // merges each collected list into its target.
            this.MapEntries(this.Slave.Source.Markers, this.InputEntries);
            this.MapEntries(this.Slave.Source.Shapes, this.OutputEntries);
        }

        public void WriteSlaveXml(System.Xml.XmlWriter writer)
        {
            this.WriteSlaveXml(this.Context.Project, writer);
        }

        public bool IsConfigured()
        {

            return this.Slave.HasPrimaryChannel();
        }

        /// <summary>
        /// An unset Mode counts as false.
        /// </summary>
        public bool ResolveFlag()
        {
            if (!this.Slave.Mode.HasValue)
            {

                return false;
            }

            return this.Slave.Mode.Value;
        }


        /// <summary>
        /// Length is first raised to at least Size, so the uint subtraction for Sequence cannot
        /// wrap. Example: Size 1000, Length 3000, Window 50 gives Sequence 2050; with Length 800 it
        /// becomes 1000 and Sequence 50.
        /// </summary>
        public void ComputeTimings()
        {

            if (!this.Slave.Source.HasScriptEntries)
            {

                return;
            }

            this.CalculateCycleTimes();
            this.IsEnabled = this.ResolveFlag();
            if (this.Length < this.Size)
            {
                this.Length = this.Size;
            }
            this.CycleTime = this.Size;
            this.Sequence = (int)(this.Length - this.Size + this.Window);
            int? lowLimit = this.Slave.Selected.LowLimit;
            // CycleTime takes the entry's Weight only when LowLimit is exactly 0; otherwise it
            // stays Size.
            this.CycleTime = (lowLimit.HasValue && lowLimit.Value == 0) ? this.Slave.Selected.Weight : this.Size;
            this.Index = this.Slave.Selected.Priority;

            // Entries are remapped here without first clearing the lists, so SyncSources decides
            // what the existing targets keep.
            this.MapEntries(this.Slave.Source.Markers, this.InputEntries);
            this.MapEntries(this.Slave.Source.Shapes, this.OutputEntries);
        }


        /// <summary>
        /// The calculator starts from the master's base cycle time and time base. When the slave's
        /// address is nonzero and a slave record's key equals that address as a decimal string, the
        /// record's cycle time and scale replace them.
        /// </summary>
        private void CalculateCycleTimes()
        {
            Project project;
            project = this.Slave.Source.Source.Project;
            Context context;
            context = this.Slave.Source.Source;
            ConfigHandle.CycleTimeCalculator calculator;
            calculator = new ConfigHandle.CycleTimeCalculator(project.Master.BaseCycleTime, project.Master.TimeBase);
            uint address;
            address = project.GetAddress(context);
            uint baseTime;
            int? factor;
            SlaveRecord record;
            if (address != (uint)0)
            {

                record = project.Master.SlaveRecords.FirstOrDefault(candidate => candidate.Key.Equals(address.ToString()));

                if (record != null)
                {

                    calculator.Set(record.CycleTime, record.Scale);
                }

            }

            // The calculator's cycle time is multiplied by 1000 to give the base time used below.
            baseTime = calculator.GetCycleTime() * 1000;
            factor = this.Slave.Selected.LowLimit;
            // The calculator's factor replaces LowLimit when that factor is nonzero and LowLimit
            // is null, 0 or 1.
            if (calculator.GetFactor() != 0 && (factor == null || factor.Value == 0 || factor.Value == 1))
            {

                factor = calculator.GetFactor();
            }

            // A positive factor multiplies the base time and a negative one divides it. Example:
            // base 1,000,000 with factor 2 gives 2,000,000, and with factor -4 gives 250,000.
            if (factor != null && factor.Value != 0)
            {
                this.Size = 0;
                if (factor > 0)
                {
                    this.Size = baseTime * (uint)Math.Abs(factor.Value);
                }

                else if (factor < 0)
                {
                    this.Size = baseTime / (uint)Math.Abs(factor.Value);
                }

            }

            else if (this.IsConfigured() && this.Slave.Selected.Weight > 0)
            {
                this.Size = this.Slave.Selected.Weight;
            }

            else
            {
                this.Size = baseTime;
            }

            // Delay is the entry's Priority plus the base time scaled by HighLimit in the same
            // multiply or divide way. A HighLimit of 0 adds nothing.
            this.Delay = this.Slave.Selected.Priority;
            factor = this.Slave.Selected.HighLimit;
            if (factor != null)
            {

                if (factor > 0)
                {
                    this.Delay = this.Delay + (int)((long)baseTime * Math.Abs(factor.Value));
                }

                else if (factor < 0)
                {
                    this.Delay = this.Delay + (int)((long)baseTime / Math.Abs(factor.Value));
                }

            }

            // A positive Cutoff multiplies Size, while a negative one multiplies the base time by
            // its magnitude. A null or zero Cutoff uses the entry's Lifetime.
            factor = this.Slave.Selected.Cutoff;
            if (factor != null && factor.Value != 0)
            {
                this.Length = 0;
                if (factor.Value > 0)
                {
                    this.Length = this.Size * (uint)Math.Abs(factor.Value);
                }

                if (factor.Value < 0)
                {
                    this.Length = baseTime * (uint)Math.Abs(factor.Value);
                }

            }

            else
            {
                this.Length = this.Slave.Selected.Lifetime;
            }

            this.Window = this.Slave.Selected.Rank;
        }


        /// <summary>
        /// The copy count is level.Value, falling back to the variable's MinCount. The result is
        /// empty when that count or MaxCount is missing.
        /// </summary>
        private List<ProcessVariable> ExpandEntries(SyncTimingEntry.TimingItem item, SyncTimingEntry.TimingItem.Level level, ProcessVariable variable)
        {

            int index;
            List<ProcessVariable> result;
            result = new List<ProcessVariable>();

            int? count;
            count = level.Value ?? variable.MinCount;

            if (!count.HasValue || !variable.MaxCount.HasValue)
            {

                return result;
            }

            for (index = 0; (index < count.Value); index++)
            {

                ProcessVariable copy;
                copy = variable.DeepCopy();
                copy.Text = string.Format(Messages.ExpandedNameFormat(), copy.Text, index);
                // On each copy, MinCount carries the timing item's id, and Sequence is offset by
                // the copy's index.
                copy.MinCount = (int)item.Id;
                copy.Sequence = copy.Sequence + (uint)index;

                if (copy.Items != null && copy.Items.Count > 0)
                {

                    VariableElement[] elements;
                    elements = copy.Items.ToArray();

                    copy.Items.Clear();

                    foreach (VariableElement element in elements)
                    {

                        VariableElement clone;
                        clone = element.Clone();

                        int shift;
                        shift = index * variable.MaxCount.Value;
                        // Element indices move by index times MaxCount. Example: MaxCount 4 puts
                        // copy 2's element 1 at index 9.
                        clone.Index = clone.Index + (uint)shift;

                        copy.Items.Add(clone);
                    }
                }

                result.Add(copy);
            }

            return result;
        }


        private List<ProcessVariable> CollectEntries(SyncTimingEntry.TimingItem item, List<ProcessVariable> variables)
        {

            List<ProcessVariable> result;
            result = new List<ProcessVariable>();

            foreach (SyncTimingEntry.TimingItem.Level level in item.Levels)
            {

                ProcessVariable variable;
                // A level with no variable whose Sequence equals its Tag is skipped.
                variable = variables.FirstOrDefault(candidate => candidate.Sequence == level.Tag);

                if (variable != null)
                {

                    // This assignment happens before ExpandEntries, which falls back to MinCount
                    // when level.Value is null.
                    variable.MinCount = (int)item.Id;

                    List<ProcessVariable> expanded;
                    expanded = this.ExpandEntries(item, level, variable);

                    // When expansion gives nothing, the original variable is used unexpanded.
                    if (expanded.Count > 0)
                    {
                        result.AddRange(expanded);
                    }

                    else
                    {
                        result.Add(variable);
                    }
                }
            }

            return result;
        }


        private void MapEntries(List<ProcessVariable> source, List<ProcessVariable> target)
        {

            List<ProcessVariable> collected;
            collected = new List<ProcessVariable>();

            // Entries of all slots of the selected timing entry are concatenated in slot order
            // before one sync into the target.
            foreach (SyncTimingEntry.TimingItem item in this.Slave.Selected.Slots)
            {

                List<ProcessVariable> entries;
                entries = this.CollectEntries(item, source);
                collected.AddRange(entries);
            }

            App.Outline.Section.SyncSources(collected, target);
        }


        public void WriteSlaveXml(Project project, System.Xml.XmlWriter writer)
        {
            // Without script entries or a primary channel, only a reference flag is written. It
            // goes inside a timing element, and only when the master lacks the third capability;
            // the flag is false when the context's options are suppressed.
            if (!this.Slave.Source.HasScriptEntries || !this.Slave.HasPrimaryChannel())
            {

                if (!project.Master.Supports(SoeElements.Capability.Third))
                {

                    writer.WriteStartElement(Messages.TimingElement());
                    if (!this.Slave.Source.Source.Options.IsSuppressed)
                    {

                        writer.WriteElementString(Messages.ReferenceFlagElement(), this.Slave.IsModified ? Messages.TrueText() : Messages.FalseText());
                    }

                    else
                    {

                        writer.WriteElementString(Messages.ReferenceFlagElement(), Messages.FalseText());
                    }

                    writer.WriteEndElement();
                }

                return;
            }

            // The full element puts the reference flag first, again only without the third
            // capability. It then adds the enabled flag, cycle time, sequence and index as decimal
            // text.
            writer.WriteStartElement(Messages.TimingElement());
            if (!project.Master.Supports(SoeElements.Capability.Third))
            {

                writer.WriteElementString(Messages.ReferenceFlagElement(), this.Slave.IsModified ? Messages.TrueText() : Messages.FalseText());
            }

            writer.WriteElementString(Messages.EnabledElement(), this.IsEnabled ? Messages.TrueText() : Messages.FalseText());
            writer.WriteElementString(Messages.CycleTimeElement(), this.CycleTime.ToString());
            writer.WriteElementString(Messages.SequenceElement(), this.Sequence.ToString());
            writer.WriteElementString(Messages.IndexElement(), this.Index.ToString());
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// The slave's clock as seen by the ENI builder: whether it can be and whether it is the
    /// reference clock.
    /// </summary>
    internal class EscInfo
    {
        /// <summary>
        /// The slave builder whose channel group this reference-clock state describes.
        /// </summary>
        private readonly SlaveEniBuilder owner;

        public EscInfo(SlaveEniBuilder owner)
        {
            this.owner = owner;
        }

        public bool IsReferenceClock { get; set; }

        /// <summary>
        /// A slave whose distributed clock is enabled and that has a primary channel.
        /// </summary>
        public bool IsReferenceCandidate()
        {
            return this.owner.Slave.IsEnabled && this.owner.Slave.HasPrimaryChannel();
        }

        /// <summary>
        /// The clock settings changed, so the reference clock has to be chosen again.
        /// </summary>
        public void Invalidate()
        {
            this.IsReferenceClock = false;
        }
    }
}
